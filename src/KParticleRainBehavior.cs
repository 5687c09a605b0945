/*
 * Attaches a rain-drop particle effect to its owning object and drives it from editable
 * properties. BehaviorSetup registers the Active, Color, Number Of Particles and hidden Depth
 * Index properties with their matching actions. It then either reuses a child already named after
 * the behavior or instantiates the prefab from Resources at the owner's position. PropertyUpdated
 * is where a changed property reaches the ParticleSystem, and the public setters store values
 * under the names it switches on. Selecting the object plays every nested particle system as a
 * short preview, and deselecting stops them and restores the emission flag captured at selection.
 */
using UnityEngine;

public class KParticleRainBehavior : KParticleBaseBehavior {
    public string prefabName = "Particles/Prefabs/Rain_Drops_Effect_1";
    /// <summary>
    /// Emission rate reached at a slider value of 100; the Number Of Particles slider scales it
    /// linearly.
    /// </summary>
    int maxParticles = 300;

    /// <summary>
    /// Snapshot of the root system's emission flag, taken in OnObjectSelected and written back in
    /// OnObjectDeselected so a selection preview leaves the configured state as it was.
    /// </summary>
    bool emissionEnabled = false;

    public KParticleRainBehavior() {

    }

    protected override void BehaviorSetup() {
        base.BehaviorSetup();
        attributeMask = KBehavior.BehaviorAttribute.Sounds;          //Type of behavior and parent object, will control how the behavior is combined and controlled
        behaviorName = "Rain Drops Effect";  //Name of behavior.
        behaviorClassName = "KParticleRainBehavior";  //Name of behavior class.
        version = new int[] { 2, 0, 0 };              //Version of behavior.

        AddCategoryIcon(behaviorName, "Behaviors/b_rain.png");


        AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true));

        //Add properties and actions
        AddAction("SetEffectActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true));
        
        AddProperty("Color", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_color", Color.white));
        
        AddAction("SetColor", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_set_color", Color.white));
        
        AddProperty("Number Of Particles", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_num_part", 50f));

        AddAction("SetNumberOfParticles", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_num_part", 50f));

        // Depth Index is a hidden text property defaulting to "unset"; a change to it only
        // triggers UpdateSortOrder, which does not read the stored text.
        KProperty depth = new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", "unset");
        depth.showInInspector = false;
        AddProperty("Depth Index", depth);
        AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", "unset"));
        
        Vector3 pos = Vector3.zero;
        
        KObject obj = ThisObject;
        if (obj) {
            pos = obj.gameObject.transform.position;
        }

        // Reuse a child already named after the behavior instead of creating a second effect; a
        // new instance is given that name so a lookup by name can match it.
        if (transform.Find(behaviorName) == null) {
            particlePrefab = (GameObject)Instantiate(Resources.Load(prefabName), pos, Quaternion.identity);
            particlePrefab.name = behaviorName;

            UpdateSortOrder();
        } else {
            particlePrefab = transform.Find(behaviorName).gameObject;
        }

    }

    public override void PropertyUpdated(string propertyName) {
        base.PropertyUpdated(propertyName);

        // Guarded so a null name, or one with no registered property, is never passed on.
        if (propertyName != null && GetProperty(propertyName) != null)
            ApplyPropertyToMembersIfNecessary(propertyName, GetProperty(propertyName).value);

        switch (propertyName) {
            case "Color":
                if (particlePrefab) {
                    ParticleSystem sys = particlePrefab.GetComponent<ParticleSystem>();
                    if (sys) {
                        var main = sys.main;
                        main.startColor = (Color)GetProperty("Color").value;
                    }
                }
                break;
            case "Active":
                if (particlePrefab) {
                    ParticleSystem sys = particlePrefab.GetComponent<ParticleSystem>();
                    // Emission is switched and the nested systems played or stopped only when the
                    // root object has its own ParticleSystem.
                    bool enable = (bool)GetProperty("Active").value;
                    if (sys) {
                        var em = sys.emission;
                        em.enabled = enable;
                        if (enable) {
                            RunParticleSystemRecursively();
                        } else {
                            StopParticleSystemRecursively();
                        }
                    }
                }
                break;
            case "Number Of Particles":
                if (particlePrefab) {
                    // The slider is a percentage of maxParticles: 50 gives 50 / 100 * 300 = 150
                    // particles per second, and 100 gives 300.
                    float rate = (float)GetProperty("Number Of Particles").value / 100f;
                    rate *= maxParticles;
                    
                    if (particlePrefab != null) {
                        ParticleSystem sys = particlePrefab.GetComponent<ParticleSystem>();
                        var em = sys.emission;

                        em.rateOverTime = rate;
                    }
                }
                break;
            case "Depth Index":
                UpdateSortOrder();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Puts every renderer in the effect one sorting step above the owner's renderer, so owner
    /// order 4 gives 5 and the drops draw in front of it; if the owner has no Renderer, the orders
    /// are left unchanged.
    /// </summary>
    void UpdateSortOrder() {
        Renderer[] rends = particlePrefab.GetComponentsInChildren<Renderer>();

        foreach (Renderer rend in rends) {
            if (gameObject != null && gameObject.GetComponent<Renderer>() != null) {
                rend.sortingOrder = gameObject.GetComponent<Renderer>().sortingOrder + 1;
            }

        }

    }


    /// <summary>
    /// Saves the emission flag before the preview starts, so OnObjectDeselected can put it back.
    /// </summary>
    public void OnObjectSelected() {

        if (particlePrefab != null) {
            ParticleSystem sys = particlePrefab.GetComponent<ParticleSystem>();
            if (sys) {
                var em = sys.emission;
                emissionEnabled = em.enabled;
            }
        }
        

        PlayParticleSystemRecursivelyOnce();
    }

    /// <summary>
    /// Starts every nested system and schedules InterimStop one second later; Invoke finds the
    /// method by its string name, so renaming InterimStop without updating the string drops the
    /// stop.
    /// </summary>
    public void PlayParticleSystemRecursivelyOnce() {
        RunParticleSystemRecursively();
        Invoke("InterimStop", 1.0f);
    }

    /// <summary>
    /// Ends the preview only when the behavior is not running, so a live effect keeps playing.
    /// </summary>
    void InterimStop() {
        if (!behaviorRunning) {
            StopParticleSystemRecursively();
        }
    }

    /// <summary>
    /// Stops the root and each nested ParticleSystem under the prefab; does nothing while no prefab
    /// exists.
    /// </summary>
    public void StopParticleSystemRecursively() {
        if (particlePrefab != null) {
            ParticleSystem[] systems = particlePrefab.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem system in systems) {
                system.Stop();
            }
        }
    }

    /// <summary>
    /// Halts all systems, then restores the emission flag saved at selection.
    /// </summary>
    public void OnObjectDeselected() {
        StopParticleSystemRecursively();

        if (particlePrefab != null) {
            ParticleSystem sys = particlePrefab.GetComponent<ParticleSystem>();
            if (sys) {
                var em = sys.emission;
                em.enabled = emissionEnabled;
            }
        }
    }

    public void RunParticleSystemRecursively() {
        if (particlePrefab != null) {
            ParticleSystem[] systems = particlePrefab.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem system in systems) {
                system.Play();
            }
        }
    }

    /// <summary>
    /// Each setter stores the value under the property name that PropertyUpdated reacts to.
    /// </summary>
    public void SetNumberOfParticles(float f) {
        SetProperty("Number Of Particles", f);
    }

    public void SetEffectActive(bool val) {
        SetProperty("Active", val);
    }

    public void SetColor(Color c) {
        SetProperty("Color", c);
    }
}
