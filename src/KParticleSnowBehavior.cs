/*
 * Attaches a snow particle effect to its owning object and drives it from editable properties.
 * BehaviorSetup registers Active, Color, Number Of Particles and a hidden Depth Index with their
 * matching actions. It then reuses a child named after the behavior, or it instantiates the prefab
 * from Resources at the owner's position, names it and sets its sort order. PropertyUpdated
 * applies each changed property to the ParticleSystem or its renderers, and the public setters
 * store values under the names it switches on. Selection plays all nested systems for a one-second
 * preview, and deselection stops them and restores the emission flag saved at selection.
 */
using UnityEngine;

public class KParticleSnowBehavior : KParticleBaseBehavior {
    public string prefabName = "Particles/Prefabs/Snow_1";
    /// <summary>
    /// Emission rate at a slider value of 100; lower slider values scale it linearly.
    /// </summary>
    int maxParticles = 300;

    /// <summary>
    /// Root emission flag captured in OnObjectSelected and written back in OnObjectDeselected.
    /// </summary>
    bool emissionEnabled = false;

    public KParticleSnowBehavior() {

    }

    protected override void BehaviorSetup() {
        base.BehaviorSetup();
        attributeMask = KBehavior.BehaviorAttribute.Sounds;          //Type of behavior and parent object, will control how the behavior is combined and controlled
        behaviorName = "Snow Particle Effect";  //Name of behavior.
        behaviorClassName = "KParticleSnowBehavior";  //Name of behavior class.
        version = new int[] { 2, 0, 0 };              //Version of behavior.

        AddCategoryIcon(behaviorName, "Behaviors/b_snow.png");

        AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true));

        //Add properties and actions
        AddAction("SetEffectActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true));
        
        AddProperty("Color", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_color", Color.white));
        
        AddAction("SetColor", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_set_color", Color.white));
        
        AddProperty("Number Of Particles", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_num_part", 50f));

        AddAction("SetNumberOfParticles", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_num_part", 50f));

        // Hidden text property defaulting to "unset"; a change to it only calls UpdateSortOrder,
        // which ignores the stored text.
        KProperty depth = new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", "unset");
        depth.showInInspector = false;
        AddProperty("Depth Index", depth);
        AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", "unset"));
        
        Vector3 pos = Vector3.zero;
        
        KObject obj = ThisObject;
        if (obj) {
            pos = obj.gameObject.transform.position;
        }

        // Reuse an existing child with the behavior's name rather than create a second effect; a
        // new instance takes that name for later lookups.
        if (transform.Find(behaviorName) == null) {
            particlePrefab = (GameObject)Instantiate(Resources.Load(prefabName), pos, Quaternion.identity);
            particlePrefab.name = behaviorName;

            // Runs after particlePrefab is assigned, because it reads the prefab's renderers.
            UpdateSortOrder();
        } else {
            particlePrefab = transform.Find(behaviorName).gameObject;
        }

    }

    public override void PropertyUpdated(string propertyName) {
        base.PropertyUpdated(propertyName);

        // Guarded so a null or unregistered name is never passed on.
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
                    // root has its own ParticleSystem.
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
                    // The slider is a percentage of maxParticles: 25 gives 25 / 100 * 300 = 75
                    // flakes per second, and the default 50 gives 150.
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
    /// Puts every renderer in the snow one sorting step above the owner's renderer, for example
    /// owner 0 gives 1; without an owner Renderer, the orders stay as they are.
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
    /// Saves the emission flag before previewing so OnObjectDeselected can restore it.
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
    /// Plays all nested systems and schedules InterimStop by its string name after one second; the
    /// string must match the method name.
    /// </summary>
    public void PlayParticleSystemRecursivelyOnce() {
        RunParticleSystemRecursively();
        Invoke("InterimStop", 1.0f);
    }

    /// <summary>
    /// Ends the preview unless the behavior is running.
    /// </summary>
    void InterimStop() {
        if (!behaviorRunning) {
            StopParticleSystemRecursively();
        }
    }

    /// <summary>
    /// Calls Stop on the root and each nested ParticleSystem; no-op while no prefab exists.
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

    /// <summary>
    /// Calls Play on the root and each nested ParticleSystem; no-op while no prefab exists.
    /// </summary>
    public void RunParticleSystemRecursively() {
        if (particlePrefab != null) {
            ParticleSystem[] systems = particlePrefab.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem system in systems) {
                system.Play();
            }
        }
    }

    /// <summary>
    /// Setters store values under the property names PropertyUpdated reacts to.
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
