/*
 * Attaches a rocket-exhaust particle effect as a child of its owning object, and offsets and
 * points it from editable properties. BehaviorSetup registers Active, Offset and Flow Direction
 * with their matching actions. It then reuses a child named after the behavior, or it instantiates
 * the prefab from Resources, parents it, copies the owner's layer and applies the initial flow
 * direction. PropertyUpdated forwards each changed property to the child's transform or
 * ParticleSystem, and the public setters store values under the names it switches on. Selecting
 * the object runs a one-second preview of every nested system, and deselecting stops them and
 * restores the saved emission flag.
 */
using UnityEngine;

public class KParticleRocketFireBehavior : KParticleBaseBehavior {
    public string prefabName = "Particles/Prefabs/Rocket_1";
    public KDirection flowDirection = KDirection.Left;

    /// <summary>
    /// Root emission flag captured on selection and restored on deselection.
    /// </summary>
    bool emissionEnabled = false;

    public KParticleRocketFireBehavior() {

    }

    protected override void BehaviorSetup() {
        base.BehaviorSetup();
        attributeMask = KBehavior.BehaviorAttribute.Sounds;          //Type of behavior and parent object, will control how the behavior is combined and controlled
        behaviorName = "Rocket Fire Particle Effect";  //Name of behavior.
        behaviorClassName = "KParticleRocketFireBehavior";  //Name of behavior class.
        version = new int[] { 2, 0, 0 };              //Version of behavior.

        AddCategoryIcon(behaviorName, "Behaviors/b_rocket.png");

        AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true));

        //Add properties and actions
        AddAction("SetEffectActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true));

        // Offset is applied as the child's localPosition, so it is measured in the owner's local
        // space.
        AddProperty("Offset", new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_offset", new Vector3(0, 0, 0)));
        AddAction("SetOffset", new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_set_offset", new Vector3(0, 0, 0)));

        // Flow Direction is an angle in degrees, default 90, that ResetFlowDirection turns into
        // the child's local rotation.
        AddProperty("Flow Direction", new KProperty(KProperty.KPropertyGUI.Angle, behaviorName, "lbl_dsp_flow_dir", 90.0f));
        AddAction("SetFlowDirection", new KProperty(KProperty.KPropertyGUI.Angle, behaviorName, "lbl_dsp_set_flow_dir", 90.0f));
        
        Vector3 pos = Vector3.zero;
        
        KObject obj = ThisObject;
        if (obj) {
            pos = obj.gameObject.transform.position;
        }

        if (transform.Find(behaviorName) == null) {
            particlePrefab = (GameObject)Instantiate(Resources.Load(prefabName), pos, Quaternion.identity);
            // Parenting makes the effect follow the owner and lets transform.Find locate it by
            // name on a later setup; the copied layer keeps it on the owner's layer.
            particlePrefab.transform.parent = gameObject.transform;
            particlePrefab.layer = gameObject.layer;
            particlePrefab.name = behaviorName;

            // Needs particlePrefab assigned and Flow Direction registered first, because
            // ResetFlowDirection reads both.
            ResetFlowDirection();
        } else {
            particlePrefab = transform.Find(behaviorName).gameObject;
        }

    }

    public override void PropertyUpdated(string propertyName) {
        base.PropertyUpdated(propertyName);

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
                    bool enable = (bool)GetProperty("Active").value;
                    if (sys) {
                        var em = sys.emission;
                        em.enabled = enable;
                    }
                    // Unlike the emission switch, play or stop runs even when the root has no
                    // ParticleSystem, acting on any nested systems it finds.
                    if (enable) {
                        RunParticleSystemRecursively();
                    } else {
                        StopParticleSystemRecursively();
                    }
                }
                break;
            
            case "Offset":
                if (particlePrefab) {
                    Vector3 loff = (Vector3)GetProperty("Offset").value;
                    if (particlePrefab != null) {
                        particlePrefab.transform.localPosition = loff;
                    }
                }
                break;

            case "Flow Direction":
                ResetFlowDirection();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Tilts the prefab 90 degrees about X, then spins it about Z by the angle plus 90; the default
    /// 90 gives a 180 degree spin, and 0 gives 90.
    /// </summary>
    void ResetFlowDirection() {
        float angle = (float)GetProperty("Flow Direction").value;
        particlePrefab.transform.localRotation = Quaternion.AngleAxis(angle + 90.0f, Vector3.forward) * Quaternion.Euler(90, 0, 0);
    }

    /// <summary>
    /// Records the emission flag before previewing so deselection can restore it.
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
    /// Plays all nested systems and calls InterimStop after one second by its string name, so that
    /// name must stay in step with the method.
    /// </summary>
    public void PlayParticleSystemRecursivelyOnce() {
        RunParticleSystemRecursively();
        Invoke("InterimStop", 1.0f);
    }

    /// <summary>
    /// Leaves the effect playing when the behavior is running; otherwise it ends the preview.
    /// </summary>
    void InterimStop () {
        if (!behaviorRunning) {
            StopParticleSystemRecursively();
        }
    }

    /// <summary>
    /// Calls Stop on the root and every nested ParticleSystem under the child.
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
    /// Stops everything, then writes back the emission flag saved on selection.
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
    /// Calls Play on the root and every nested ParticleSystem; skipped while no child exists.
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
    /// Setters route values through SetProperty under the names PropertyUpdated handles.
    /// </summary>
    public void SetEffectActive(bool val) {
        SetProperty("Active", val);
    }

    public void SetFlowDirection(float dir) {
        SetProperty("Flow Direction", dir);
    }

    public void SetColor(Color c) {
        SetProperty("Color", c);
    }

    public void SetOffset(Vector3 _offset) {
        SetProperty("Offset", _offset);
    }
}
