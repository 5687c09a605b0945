/*
 * Holds scene-wide settings and the runtime and input conditions. Background color, background
 * image and orientation are stored as properties and pushed to the environment manager in
 * PropertyUpdated. The timing conditions read state that RuntimeToggledLogic resets when running
 * starts. totalTimeRunning grows in EventManagerTick, sceneJustStarted stays true until the first
 * EventManagerLateTick, and RepeatAfterTime starts one coroutine per distinct interval that pulses
 * a flag in timerRepeat. Input conditions forward each call to the environment manager singleton,
 * and RestartScene stops and reruns the scene, waiting for that singleton if it isn't there yet.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class KSystemBehavior : KBehavior
{
    /// <summary>
    /// True from the start of a run until the first late tick; SceneStart reports it.
    /// </summary>
    protected bool sceneJustStarted;
    /// <summary>
    /// Maps each RepeatAfterTime interval to a flag that its coroutine raises for one frame per
    /// cycle; rebuilt empty when running starts.
    /// </summary>
    protected Dictionary<float, bool> timerRepeat;
    /// <summary>
    /// Seconds since the run started, summed from frame times in EventManagerTick.
    /// </summary>
    protected float totalTimeRunning;

    /// <summary>
    /// 1.3 when Orientation is Portrait; 1 for Landscape, for any other value, or before the
    /// property has been added.
    /// </summary>
    public float ScaleMult
    {
        get
        {
            if (GetProperty("Orientation") == null)
                return 1f;

            return GetProperty("Orientation").value.Equals("Portrait") ? 1.3f : 1f;
        }
    }

    public string Orientation
    {
        // Unlike ScaleMult there is no fallback here, so the Orientation property has to exist.
        get { return GetProperty("Orientation").value.ToString(); }
    }

    protected override void BehaviorSetup()
    {
        attributeMask = BehaviorAttribute.ObjectBase;

        behaviorName = "System";
        behaviorClassName = "KSystemBehavior";
        version = new int[] { 2, 0, 0 };

        // category icons
        AddCategoryIcon("Runtime", "Behaviors/Runtime.png");
        AddCategoryIcon("Global", "Behaviors/Global.png");
        AddCategoryIcon("Listener", "Behaviors/Listen.png");
        AddProperty("backgroundColor", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "backgroundColor", Color.white));
        AddAction("SetBackgroundColor", new KProperty(KProperty.KPropertyGUI.Color, "Global", "lbl_dsp_set_back_color"));
        KProperty backImageProp = new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "BackgroundImageUUID", null);
        backImageProp.showInInspector = false;
        AddProperty("BackgroundImageUUID", backImageProp);

        // Orientation defaults to Landscape, and the list offers only Portrait and Landscape.
        Dictionary<string, object> orientationUI = new Dictionary<string, object>();
        orientationUI.Add("listMembers", new string[] { "Portrait", "Landscape" });
        AddProperty("Orientation", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_orientation", "Landscape", orientationUI));
        AddAction("RestartScene", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_restart_scene", null));
        // conditions
        Dictionary<string, object> textUI = new Dictionary<string, object>();
        textUI.Add("update_rate", .01f);
        AddCondition("SceneStart", new KProperty(KProperty.KPropertyGUI.None, "Runtime", "lbl_dsp_scene_start", null));
        AddCondition("RanLongerThan", new KProperty(KProperty.KPropertyGUI.Number, "Runtime", "lbl_dsp_ran_long", null, textUI));
        AddCondition("RanShorterThan", new KProperty(KProperty.KPropertyGUI.Number, "Runtime", "lbl_dsp_ran_short", null, textUI));
        AddCondition("RepeatAfterTime", new KProperty(KProperty.KPropertyGUI.Number, "Runtime", "lbl_dsp_repeat_every", null, textUI));
        AddCondition("EveryFrame", new KProperty(KProperty.KPropertyGUI.None, "Runtime", "lbl_dsp_every_frame", null));

        Dictionary<string, object> keyUI = new Dictionary<string, object>();
        keyUI.Add("inputType", "keyboard");
        AddCondition("KeyPressed", new KProperty(KProperty.KPropertyGUI.Input, "Listener", "lbl_dsp_key_press", null, keyUI));
        AddCondition("KeyDown", new KProperty(KProperty.KPropertyGUI.Input, "Listener", "lbl_dsp_key_down", null, keyUI));
        AddCondition("KeyUp", new KProperty(KProperty.KPropertyGUI.Input, "Listener", "lbl_dsp_key_up", null, keyUI));

        Dictionary<string, object> clickUI = new Dictionary<string, object>();
        clickUI.Add("inputType", "mouse");
        AddCondition("Clicked", new KProperty(KProperty.KPropertyGUI.Input, "Listener", "lbl_dsp_click", null, clickUI));
        AddCondition("ClickDown", new KProperty(KProperty.KPropertyGUI.Input, "Listener", "lbl_dsp_click_down", null, clickUI));
        AddCondition("ClickUp", new KProperty(KProperty.KPropertyGUI.Input, "Listener", "lbl_dsp_click_up", null, clickUI));

        Dictionary<string, object> scrollUI = new Dictionary<string, object>();
        scrollUI.Add("lowerBound", 0f);
        scrollUI.Add("upperBound", 1f);
        scrollUI.Add("stepSize", .001f);
        // Scroll conditions take a sensitivity from 0 to 1 in steps of 0.001, default 0.01, which
        // is passed unchanged to the environment manager.
        AddCondition("ScrollUp", new KProperty(KProperty.KPropertyGUI.Slider, "Listener", "lbl_dsp_scroll_up", 0.01f, scrollUI));
        AddCondition("ScrollDown", new KProperty(KProperty.KPropertyGUI.Slider, "Listener", "lbl_dsp_scroll_down", 0.01f, scrollUI));

        Dictionary<string, object> axisUI = new Dictionary<string, object>();
        axisUI.Add("inputType", "axis");
        AddCondition("JoyAxis", new KProperty(KProperty.KPropertyGUI.Input, "Listener", "lbl_dsp_joy_axis", null, axisUI));

        Dictionary<string, object> joyUI = new Dictionary<string, object>();
        joyUI.Add("inputType", "joystick");
        AddCondition("JoyPressed", new KProperty(KProperty.KPropertyGUI.Input, "Listener", "lbl_dsp_joy_press", null, joyUI));
        AddCondition("JoyDown", new KProperty(KProperty.KPropertyGUI.Input, "Listener", "lbl_dsp_joy_down", null, joyUI));
        AddCondition("JoyUp", new KProperty(KProperty.KPropertyGUI.Input, "Listener", "lbl_dsp_joy_up", null, joyUI));

        // Resets
        SetBackground(null);
    }

    /// <summary>
    /// Puts the background back to white with no image; the empty UUID is the case PropertyUpdated
    /// treats as having no image.
    /// </summary>
    public void InitialState()
    {
        SetProperty("backgroundColor", Color.white);
        SetProperty("BackgroundImageUUID", string.Empty);
    }

    public override void PropertyUpdated(string propertyName)
    {
        switch (propertyName)
        {
            case "backgroundColor":
                var color = (Color)GetProperty("backgroundColor").value;
                KBaseEnviromentManager.GetInstance().SetBackgroundColor(color);
                break;
            case "BackgroundImageUUID":
                var assetUuid = (string)GetProperty("BackgroundImageUUID").value;
                // A null or empty UUID never loads a texture.
                if (string.IsNullOrEmpty(assetUuid))
                {
                    // Automatically clear out background image if behavior loaded and project loaded that does not have background image
                    if (KSavedStateManager.GetInstance().IsLoading && !behaviorRunning)
                    {
                        Color currentBackgroundColor = KBaseEnviromentManager.GetInstance().CurrentBackgroundColor();
                        // Clearing is skipped when the current color is black; otherwise the image
                        // is dropped and the color read beforehand is set again.
                        if (currentBackgroundColor != Color.black)
                        {
                            KBaseEnviromentManager.GetInstance().SetBackgroundImage(null);
                            KBaseEnviromentManager.GetInstance().SetBackgroundColor(currentBackgroundColor);
                        }
                    }
                }
                else
                {
                    // A non-empty UUID is loaded from Resources under Sprites; if no texture is
                    // found, the load gives null and that null is handed on as the background
                    // image.
                    SetBackground(assetUuid);
                }
                break;
            case "Orientation":
                string orientation = (string)GetProperty("Orientation").value;

                // Set the orientation for the A/V component so the background image is correct
                environmentManager.SetBackgroundOrientation(orientation, behaviorRunning);

                break;
        }
    }

    /// <summary>
    /// Subclasses may override the lookup; this version reads the texture from Resources at
    /// Sprites/ followed by the UUID.
    /// </summary>
    protected virtual void SetBackground(string asset_uuid)
    {
        var texture = Resources.Load<Texture2D>(string.Format("Sprites/{0}", asset_uuid));
        KBaseEnviromentManager.GetInstance().SetBackgroundImage(texture);
    }

    public override void EventManagerTick()
    {
        // Example: sixty ticks of 1/60 s each add one second to the total.
        totalTimeRunning += Time.deltaTime;
    }

    public override void EventManagerLateTick()
    {
        // Cleared on the first late tick, so SceneStart is true only until then.
        sceneJustStarted = false;
    }

    /// <summary>
    /// One cycle per interval: the flag is true for one frame, then false for the wait. With a time
    /// of 2 it rises about every 2 seconds plus a frame, and the loop ends once running stops.
    /// </summary>
    protected IEnumerator SetTimerRepeat(float time)
    {
        while (behaviorRunning)
        {
            timerRepeat[time] = true;
            yield return null;
            timerRepeat[time] = false;
            yield return new WaitForSeconds(time);
        }
    }

    protected override void RuntimeToggledLogic()
    {
        if (behaviorRunning)
        {
            // Starting a run resets the clock, the start flag and all repeat timers.
            sceneJustStarted = true;
            totalTimeRunning = 0f;
            timerRepeat = new Dictionary<float, bool>();
        }
        else
        {
            // Stopping ends every coroutine started here, both the repeat timers and any
            // WaitForInit still pending.
            StopAllCoroutines();
        }
    }

    #region Conditions
    public bool EveryFrame()
    {
        return true;
    }

    public bool SceneStart()
    {
        return sceneJustStarted;
    }

    /// <summary>
    /// Both comparisons are strict: at exactly 3 seconds, RanLongerThan(3) and RanShorterThan(3)
    /// are both false.
    /// </summary>
    public bool RanLongerThan(float secs)
    {
        return totalTimeRunning > secs;
    }

    public bool RanShorterThan(float secs)
    {
        return totalTimeRunning < secs;
    }

    /// <summary>
    /// Keys are the exact float value, so each distinct interval gets its own coroutine and flag;
    /// this uses the dictionary made when running started.
    /// </summary>
    public bool RepeatAfterTime(float secs)
    {
        if (!timerRepeat.ContainsKey(secs))
        {
            timerRepeat.Add(secs, false);
            StartCoroutine(SetTimerRepeat(secs));
            // The timer has already raised its flag while starting; that is seen from the next frame.
            return false;
        }
        return timerRepeat[secs];
    }
    #endregion


    #region Listeners
    /// <summary>
    /// Each listener asks the environment manager singleton afresh on every call and returns its
    /// answer unchanged; the mouse conditions take a KeyCode for the button.
    /// </summary>
    public bool KeyPressed(KeyCode key)
    {
        return KBaseEnviromentManager.GetInstance().KeyPressed(key);
    }

    public bool KeyDown(KeyCode key)
    {
        return KBaseEnviromentManager.GetInstance().KeyDown(key);
    }

    public bool KeyUp(KeyCode key)
    {
        return KBaseEnviromentManager.GetInstance().KeyUp(key);
    }

    public bool Clicked(KeyCode key)
    {
        return KBaseEnviromentManager.GetInstance().Clicked(key);
    }

    public bool ClickDown(KeyCode key)
    {
        return KBaseEnviromentManager.GetInstance().ClickDown(key);
    }

    public bool ClickUp(KeyCode key)
    {
        return KBaseEnviromentManager.GetInstance().ClickUp(key);
    }

    public bool ScrollUp(float sensitivity)
    {
        return KBaseEnviromentManager.GetInstance().ScrollUp(sensitivity);
    }

    public bool ScrollDown(float sensitivity)
    {
        return KBaseEnviromentManager.GetInstance().ScrollDown(sensitivity);
    }

    public bool JoyAxis(string dir)
    {
        return KBaseEnviromentManager.GetInstance().JoyAxis(dir);
    }

    public bool JoyPressed(string button)
    {
        return KBaseEnviromentManager.GetInstance().JoyPressed(button);
    }

    public bool JoyDown(string button)
    {
        return KBaseEnviromentManager.GetInstance().JoyDown(button);
    }

    public bool JoyUp(string button)
    {
        return KBaseEnviromentManager.GetInstance().JoyUp(button);
    }
    #endregion

    /// <summary>
    /// The setters only store property values; applying them to the scene is done in
    /// PropertyUpdated.
    /// </summary>
    public void SetBackgroundColor(Color c)
    {
        SetProperty("backgroundColor", c);
    }

    public void SetBackgroundImageUUID(string uuid)
    {
        SetProperty("BackgroundImageUUID", uuid);
    }

    /// <summary>
    /// A restart is a stop followed by a run; with no cached manager the work is deferred to
    /// WaitForInit.
    /// </summary>
    public void RestartScene()
    {
        if (environmentManager != null)
        {
            environmentManager.Stop();
            environmentManager.Run();
        }
        else
        {
            StartCoroutine(WaitForInit());
        }
    }

    protected IEnumerator WaitForInit()
    {
        // Polls once per frame until the singleton exists, then caches it so later restarts go
        // straight through.
        while (KBaseEnviromentManager.GetInstance() == null)
        {
            yield return null;
        }

        environmentManager = KBaseEnviromentManager.GetInstance();
        environmentManager.Stop();
        environmentManager.Run();
    }
}
