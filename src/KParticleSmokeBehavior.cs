/*
 * Attaches a smoke particle effect as a child of its owning object and shapes it from editable
 * properties: offset, flow direction, width and drawing order. BehaviorSetup registers these
 * properties with their matching actions, plus Active and a hidden Depth Index. It then reuses a
 * child named after the behavior, or it instantiates the prefab from Resources, parents it, copies
 * the owner's layer and sets its rotation and sort order. PropertyUpdated maps each changed
 * property onto the child's transform, renderers or ParticleSystem, and the public setters store
 * values under the names it switches on. Selection plays a one-second preview, and deselection
 * stops it and restores the saved emission flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class KParticleSmokeBehavior : KParticleBaseBehavior {
    public string prefabName = "Particles/Prefabs/Smoke_1";
    public KDirection flowDirection = KDirection.Left;

    /// <summary>
    /// Root emission flag captured on selection and restored on deselection.
    /// </summary>
    bool emissionEnabled = false;

    /// <summary>
    /// Applied to the Width slider after it is divided by 1000 to get the child's X scale.
    /// </summary>
    float sliderMultiplier = 3.0f;
    
    public KParticleSmokeBehavior() {

    }

    protected override void BehaviorSetup() {
        base.BehaviorSetup();
        attributeMask = KBehavior.BehaviorAttribute.Sounds;          //Type of behavior and parent object, will control how the behavior is combined and controlled
        behaviorName = "Smoke Particle Effect";  //Name of behavior.
        behaviorClassName = "KParticleSmokeBehavior";  //Name of behavior class.
        version = new int[] { 2, 0, 0 };              //Version of behavior.

        AddCategoryIcon(behaviorName, "Behaviors/b_smoke.png");

        AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true));

        //Add properties and actions
        AddAction("SetEffectActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true));

        // Extra options for the Offset editor; the same dictionary instance is passed to both the
        // property and its action.
        Dictionary<string, object> posDict = new Dictionary<string, object>();
        posDict.Add("display", "Position");
        posDict.Add("update_rate_x", 0.01f);
        posDict.Add("update_rate_y", 0.01f);

        AddProperty("Offset", new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_offset", new Vector3(0, 0, 0), posDict));
        AddAction("SetOffset", new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_set_offset", new Vector3(0, 0, 0), posDict));

        AddProperty("Flow Direction", new KProperty(KProperty.KPropertyGUI.Angle, behaviorName, "lbl_dsp_flow_dir", 90.0f));
        AddAction("SetFlowDirection", new KProperty(KProperty.KPropertyGUI.Angle, behaviorName, "lbl_dsp_set_flow_dir", 90.0f));

        // Width default 8 maps to an X scale of 0.024 in PropertyUpdated.
        AddProperty("Width", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_width", 8f));

        AddAction("SetWidth", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_width", 8f));

        // Hidden text property defaulting to "unset"; its change only re-runs UpdateSortOrder,
        // which does not read the stored text.
        KProperty depth = new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", "unset");
        depth.showInInspector = false;
        AddProperty("Depth Index", depth);
        AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", "unset"));
        
        Vector3 pos = Vector3.zero;
        
        KObject obj = ThisObject;
        if (obj) {
            pos = obj.gameObject.transform.position;
        }

        if (transform.Find(behaviorName) == null) {
            particlePrefab = (GameObject)Instantiate(Resources.Load(prefabName), pos, Quaternion.identity);
            // Parenting keeps the smoke with the owner and lets transform.Find locate it by name
            // on a later setup; the copied layer keeps it on the owner's layer.
            particlePrefab.transform.parent = gameObject.transform;
            particlePrefab.layer = gameObject.layer;
            particlePrefab.name = behaviorName;

            // Both calls read particlePrefab, so they must follow its assignment;
            // ResetFlowDirection also reads the Flow Direction property registered above.
            ResetFlowDirection();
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
                    // Emission is switched and the systems played or stopped only when the root
                    // has its own ParticleSystem.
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
            
            case "Offset":
                if (particlePrefab) {
                    // Offset becomes the child's localPosition, so it is measured in the owner's
                    // local space.
                    Vector3 loff = (Vector3)GetProperty("Offset").value;
                    if (particlePrefab != null) {
                        particlePrefab.transform.localPosition = loff;
                    }
                }
                break;

            case "Flow Direction":
                ResetFlowDirection();
                break;
            case "Width":
                if (particlePrefab) {
                    // Width becomes the child's X scale: the default 8 gives 8 / 1000 * 3 = 0.024,
                    // and 100 gives 0.3; the Y and Z scale keep their current values.
                    float scaledWidth = (float)GetProperty("Width").value / 1000f;
                    scaledWidth *= sliderMultiplier;
                    if (particlePrefab != null) {
                        Vector3 localScale = particlePrefab.transform.localScale;
                        localScale.x = scaledWidth;
                        particlePrefab.transform.localScale = localScale;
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
    /// Sets each renderer in the smoke one sorting step above the owner's renderer (owner 2 gives
    /// 3) so it draws in front; if the owner has no Renderer, nothing changes.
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
    /// Tilts the prefab 90 degrees about X, then spins it about Z by the angle plus 90; the default
    /// 90 gives a 180 degree spin.
    /// </summary>
    void ResetFlowDirection() {
        float angle = (float)GetProperty("Flow Direction").value;
        particlePrefab.transform.localRotation = Quaternion.AngleAxis(angle + 90.0f, Vector3.forward) * Quaternion.Euler(90, 0, 0);
    }


    /// <summary>
    /// Adds nothing to the base removal handling.
    /// </summary>
    protected override void OnBehaviorRemoved() {
        base.OnBehaviorRemoved();
    }

    /// <summary>
    /// Stores the emission flag first, because deselection writes it back after the preview.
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
    /// Plays every nested system and schedules InterimStop by its string name one second later; the
    /// string must match the method name.
    /// </summary>
    public void PlayParticleSystemRecursivelyOnce() {
        RunParticleSystemRecursively();
        Invoke("InterimStop", 1.0f);
    }

    /// <summary>
    /// Stops the preview only when the behavior itself is not running.
    /// </summary>
    void InterimStop() {
        if (!behaviorRunning) {
            StopParticleSystemRecursively();
        }
    }

    /// <summary>
    /// Calls Stop on the root and each nested ParticleSystem; no-op without a child.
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
    /// Calls Play on the root and each nested ParticleSystem; no-op without a child.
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
    /// Setters hand values to SetProperty under the names PropertyUpdated switches on.
    /// </summary>
    public void SetEffectActive(bool val) {
        SetProperty("Active", val);
    }

    public void SetFlowDirection(float dir) {
        SetProperty("Flow Direction", dir);
    }

    public void SetWidth(float f) {
        SetProperty("Width", f);
    }

    public void SetColor(Color c) {
        SetProperty("Color", c);
    }

    public void SetOffset(Vector3 _offset) {
        SetProperty("Offset", _offset);
    }
}
