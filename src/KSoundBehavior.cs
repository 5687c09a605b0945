/*
 * Plays a sound on this object through an AudioSource that is created on first use and wrapped in
 * an AudioData record. BehaviorSetup registers hidden AudioUUID and SoundName properties, loads a
 * first clip and starts a half-second timeout. The timeout removes the behavior unless
 * PropertyUpdated receives a non-empty SoundName first. That name becomes behaviorName, and
 * InitWithTrueName then registers the volume, loop and group properties and actions. Clips come
 * from AudioManager by lowercase behavior name or from Resources under Sfx by AudioUUID, and
 * PropertyUpdated copies property values onto the AudioSource.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GalnoVo;

public class KSoundBehavior : KBehavior {

    private AudioClip clip;
    /// <summary>
    /// Set once, on the first non-empty SoundName. Timeout reads it, and it keeps InitWithTrueName
    /// from running twice.
    /// </summary>
    private bool nameConfirmed;
    private bool inited;
    private AudioData audioData;
    /// <summary>
    /// UUID used for the last Resources load. It starts empty, so a null AudioUUID, which
    /// CheckAudioClip maps to empty, does not by itself force a reload.
    /// </summary>
    private string lastUUID = string.Empty;

    public KSoundBehavior() {}

    /// <summary>
    /// Setting the clip also assigns it to the AudioSource, creating the source on first use
    /// through AudioData.
    /// </summary>
    AudioClip Clip {
        get {
            return clip;
        }
        set {
            clip = value;
            AudioData.Source.clip = clip;
        }
    }

    /// <summary>
    /// On first access this adds an AudioSource component with playOnAwake off and wraps it with
    /// type Sfx and loop false. Every later access returns the same instance.
    /// </summary>
    AudioData AudioData {
        get {
            if(audioData == null) {
                audioData = new AudioData(null, global::AudioData.Types.Sfx, false);
                audioData.Source = gameObject.AddComponent<AudioSource>();
                audioData.Source.clip = clip;
                audioData.Source.playOnAwake = false;
            }
            return audioData;
        }
    }

    /// <summary>
    /// Reading this also creates the AudioSource if none exists yet.
    /// </summary>
    public AudioData CurrentAudioData {
        get {
            return AudioData;
        }
    }

    protected override void BehaviorSetup () {
        attributeMask = BehaviorAttribute.Sounds;
        behaviorClassName = "KSoundBehavior";
        version = new[] { 2, 0, 0 };
        AddCategoryIcon(behaviorName, "Behaviors/b_sound.png");
        // AudioUUID defaults to null and SoundName to empty; both are hidden from the inspector.
        KProperty audioUUIDProperty = new KProperty(KProperty.KPropertyGUI.Text, "Appearance", "AudioUUID", null);
        audioUUIDProperty.showInInspector = false;
        AddProperty("AudioUUID", audioUUIDProperty);
        KProperty soundNameProperty = new KProperty(KProperty.KPropertyGUI.Text, "Appearance", "SoundName", string.Empty);
        soundNameProperty.showInInspector = false;
        AddProperty("SoundName", soundNameProperty);
        // Loads an initial clip before the real name is known. InitWithTrueName checks again once
        // behaviorName has been replaced.
        CheckAudioClip();
        StartCoroutine(Timeout());
    }

    /// <summary>
    /// Half a second after setup, this destroys the AudioSource and this component unless a
    /// SoundName has been confirmed.
    /// </summary>
    private IEnumerator Timeout() {
        yield return new WaitForSeconds(0.5f);
        if(!nameConfirmed) {
            Remove();
        }
    }

    /// <summary>
    /// Runs once, from PropertyUpdated. Volume is stored on a 0 to 100 scale and divided by 100
    /// when applied; the change sliders span -100 to 100 for relative adjustments.
    /// </summary>
    private void InitWithTrueName() {
        // General Properties
        Dictionary<string, object> normalizedSlider = new Dictionary<string, object>();
        normalizedSlider.Add("lowerBound", 0f);
        normalizedSlider.Add("upperBound", 100f);
        normalizedSlider.Add("stepSize", 1f);
        Dictionary<string, object> stringList = new Dictionary<string, object>();
        stringList.Add("listMembers", new[] {"Sfx", "Music"});
        Dictionary<string, object> changeSlider = new Dictionary<string, object>();
        changeSlider.Add("lowerBound", -100f);
        changeSlider.Add("upperBound", 100f);
        changeSlider.Add("stepSize", 1f);
        AddProperty("Volume", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_sound_volume", 100f));
        AddProperty("Loop", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_sound_loop", false));
        AddProperty("Volume Group", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_volume_group", "Sfx", stringList));
        // Behavior Specific
        AddAction("PlaySound", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_play_sound"));
        AddAction("StopSound", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_stop_sound"));
        AddAction("SetLoop", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_loop", false));
        AddAction("SetVolume", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_volume", 0f, normalizedSlider));
        AddAction("ChangeVolume", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_change_volume", 0f, changeSlider));
        AddAction("ChangeVolumeOverTime", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_change_volume_over_time", 0f, changeSlider));
        AddAction("SetVolumeGroup", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_play_set_volume_group", "Sfx", stringList));

        // Rechecks the clip now that behaviorName holds the sound name used by the AudioManager
        // lookup.
        CheckAudioClip();
        inited = true;
    }

    /// <summary>
    /// Stopping the behavior halts playback first; both branches then refresh the clip.
    /// </summary>
    protected override void RuntimeToggledLogic () {
        if(!behaviorRunning) {
            AudioData.Source.Stop();
            CheckAudioClip();
        } else {
            CheckAudioClip();
        }
    }

    /// <summary>
    /// Reports the clip as a Sound asset keyed by AudioUUID, or an empty set when AudioUUID is
    /// null.
    /// </summary>
    public override HashSet<KAsset> AssetList() {
        string clipName = (string)(GetProperty("AudioUUID").value);
        HashSet<KAsset> assets = new HashSet<KAsset>();
        if(clipName != null) {
            assets.Add(new KAsset(clipName, KAsset.AssetType.Sound));
        }
        return assets;
    }

    /// <summary>
    /// Works in two steps. With no clip, AudioManager is asked by lowercase behavior name. Then, if
    /// the UUID differs from lastUUID or there is still no clip, Sfx/&lt;uuid&gt; is loaded from
    /// Resources and the UUID is remembered. A changed UUID therefore replaces even a clip that
    /// AudioManager found.
    /// </summary>
    private void CheckAudioClip() {
        object audioUUID = GetProperty("AudioUUID").value;
        var newUUID = string.Empty;
        if(audioUUID != null) {
            newUUID = audioUUID.ToString();
        }
        // Unity's object-to-bool conversion is false both for null and for destroyed clips.
        if(!Clip) {
            Clip = AudioManager.I.GetSoundByName(behaviorName.ToLower());
        }
        if(!lastUUID.Equals(newUUID) || !Clip) {
            Clip = Resources.Load<AudioClip>(string.Format("{0}/{1}", "Sfx", newUUID));
            lastUUID = newUUID;
        }
    }

    public override void PropertyUpdated(string propertyName) {
        switch(propertyName) {
        case "Loop":
            AudioData.Source.loop = bool.Parse(GetProperty("Loop").value.ToString());
            break;
        case "Volume":
            // Maps 0 to 100 onto 0 to 1 and clamps it, so 150 gives 1 and -20 gives 0.
            AudioData.Source.volume = Mathf.Clamp01(float.Parse(GetProperty("Volume").value.ToString())/100f);
            break;
        case "Volume Group":
            // The string must be an enum name, Sfx or Music, or Enum.Parse throws.
            AudioData.Type = (AudioData.Types)System.Enum.Parse(typeof(AudioData.Types), GetProperty("Volume Group").value.ToString());
            break;
        case "AudioUUID":
            CheckAudioClip();
            break;
        case "SoundName":
            // Only the first non-empty name takes effect; later SoundName changes leave
            // behaviorName as it is.
            if(!nameConfirmed && !string.IsNullOrEmpty(GetProperty("SoundName").value.ToString())) {
                behaviorName = GetProperty("SoundName").value.ToString();
                InitWithTrueName();
                nameConfirmed = true;
            }
            break;
        default:
            break;
        }
    }

    private IEnumerator DelayPropertyUpdated() {
        while(!nameConfirmed) {
            yield return null;
        }
    }

    /// <summary>
    /// Toggle's the sound on and off.
    /// </summary>
    public void ToggleSound() {
        if(AudioData.Source.isPlaying) {
            StopSound();
        } else {
            PlaySound();
        }
    }

    /// <summary>
    /// Reading AudioData here creates an AudioSource first if none exists, and that source is then
    /// destroyed with this component.
    /// </summary>
    public void Remove() {
        Destroy(AudioData.Source);
        Destroy(this);
    }

    /// <summary>
    /// Plays the sound.
    /// </summary>
    public void PlaySound() {
        // With no clip yet, DelayPlay checks every frame and calls PlaySound again once a clip is
        // set.
        if(!Clip) {
            StartCoroutine(DelayPlay());
        } else {
            AudioData.Source.Play();
        }
    }

    private IEnumerator DelayPlay() {
        while(!Clip) {
            yield return null;
        }
        PlaySound();
    }

    /// <summary>
    /// Stops the sound.
    /// </summary>
    public void StopSound() {
        // Loop is cleared before Stop and then restored from the Loop property, so the source's
        // loop flag ends up matching the property.
        AudioData.Source.loop = false;
        AudioData.Source.Stop();
        AudioData.Source.loop = bool.Parse(GetProperty("Loop").value.ToString());
    }

    /// <summary>
    /// Sets the loop.
    /// </summary>
    public void SetLoop(bool b) {
        SetProperty("Loop", b);
    }

    /// <summary>
    /// Sets the volume.
    /// </summary>
    public void SetVolume(float f) {
        SetProperty("Volume", f);
    }

    /// <summary>
    /// Changes the volume.
    /// </summary>
    public void ChangeVolume(float f) {
        // Adds f to the stored volume without bounding it. For example, 80 plus 30 stores 110,
        // which the clamp in PropertyUpdated applies as 1.
        SetProperty("Volume", (float.Parse(GetProperty("Volume").value.ToString()) + f));
    }

    /// <summary>
    /// Changes the volume over time.
    /// </summary>
    public void ChangeVolumeOverTime(float f) {
        // Scales f by frame time, so repeated per-frame calls change the volume by f per second.
        // For example, f=-50 at 0.02 seconds lowers it by 1.
        var change = f * Time.deltaTime;
        SetProperty("Volume", (float.Parse(GetProperty("Volume").value.ToString()) + change));
    }

    /// <summary>
    /// Sets the volume group.
    /// </summary>
    public void SetVolumeGroup(string s) {
        SetProperty("Volume Group", s);
    }
}

/// <summary>
/// A mutable record pairing an AudioSource with its volume group type and a loop flag.
/// KSoundBehavior assigns its Source and Type.
/// </summary>
public class AudioData {
    public AudioSource Source;
    public Types Type;
    public bool Loop;

    public AudioData(AudioSource source, Types type, bool loop) {
        Source = source;
        Type = type;
        Loop = loop;
    }

    /// <summary>
    /// The 'Volume Group' list strings must match these names for Enum.Parse to succeed.
    /// </summary>
    public enum Types {
        Sfx = 0,
        Music = 1
    }
}
