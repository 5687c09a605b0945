/*
 * Joins this object to another scene object with a HingeJoint2D and can turn the hinge with its
 * motor toward a chosen angle. The target is stored by name in Join To. PropertyUpdated looks it
 * up, reuses or adds the joint and sets its anchor, and a name that finds no object removes the
 * joint. Update draws a line between the two objects through a LineRenderer on a child object and,
 * while running, recomputes the motor speed each frame. Leaving runtime destroys the joint;
 * entering it records the starting angle offset and decides whether the line shows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class KElbowJointBehavior : KBehavior
{
    /// <summary>
    /// The renderer lives on a separate child object, which a later setup finds again by name.
    /// </summary>
    private LineRenderer lineRenderer;
    private GameObject lineRendererHolder;

    //my joint
    private KObject joinObj;
    private HingeJoint2D joint;
    /// <summary>
    /// Target angle; Update keeps it in radians, while PropertyUpdated stores the raw degree value
    /// until the next frame.
    /// </summary>
    private float motorToAngle;
    /// <summary>
    /// Angle in radians from this object to the joined body, taken when runtime starts and
    /// subtracted from the target.
    /// </summary>
    private float angleDiff;

    //MEMBER METHODS ==============================================================
    protected override void BehaviorSetup()
    {
        attributeMask = BehaviorAttribute.Singular | BehaviorAttribute.Unique;
        behaviorClassName = "KElbowJointBehavior";
        version = new int[] { 2, 0, 0 };

        // Reusing a child with this name keeps repeated setups from adding a second line holder.
        if (transform.Find(string.Format("{0} {1}", behaviorClassName, behaviorName)) == null)
        {
            lineRendererHolder = new GameObject();
            lineRendererHolder.transform.SetParent(transform);
            lineRendererHolder.transform.localPosition = Vector3.zero;
            lineRendererHolder.name = string.Format("{0} {1}", behaviorClassName, behaviorName);
            lineRenderer = lineRendererHolder.AddComponent<LineRenderer>();
            Material lineMaterial = Resources.Load("JointBehaviorLineMaterial", typeof(Material)) as Material;
            lineRenderer.material = lineMaterial;
        }
        else
        {
            lineRendererHolder = transform.Find(string.Format("{0} {1}", behaviorClassName, behaviorName)).gameObject;
            lineRenderer = lineRendererHolder.GetComponent<LineRenderer>();
        }

        AddCategoryIcon(behaviorClassName, "Behaviors/b_join.png");

        // One options dictionary is handed to both the property and the JoinTo action, so both get
        // the same list settings.
        Dictionary<string, object> joinCustomElements = new Dictionary<string, object> {
            {"useSceneObjects", true},
            {"removeSelf", true},
            {"removeParent", true},
            {"allowNone",  true}
        };

        AddProperty("Join To", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_join", null, joinCustomElements));
        AddAction("UnJoin", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_unjoin"));
        AddAction("JoinTo", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_join", null, joinCustomElements));

        AddProperty("UseMotor", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_use_angle", true));
        AddAction("SetUseMotor", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_use_set_angle", false));

        Dictionary<string, object> speedCustomElements = new Dictionary<string, object> {
            {"lowerBound", -1000f},
            {"upperBound", 1000f},
            {"stepSize", 1f},
            {"units",  "N"}
        };

        // Strength range 1 to 5; Update turns it into a motor gain of 300 + 600 × strength, so 1
        // gives 900 and 5 gives 3300.
        Dictionary<string, object> powerCustomElements = new Dictionary<string, object> {
            {"lowerBound", 1f},
            {"upperBound", 5f},
            {"stepSize", .1f},
            {"units",  "N"}
        };

        AddProperty("MotorToAngle", new KProperty(KProperty.KPropertyGUI.Angle, behaviorName, "lbl_dsp_to_angle", 0f));
        AddProperty("MotorToAngleStrength", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_strenght", 1f, powerCustomElements));
        AddAction("SetMotorAngle", new KProperty(KProperty.KPropertyGUI.Angle, behaviorName, "lbl_dsp_set_to_angle", 0f));
        AddAction("SetMotorAnglePower", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_strength", 1f, powerCustomElements));
        AddCondition("UsingMotor", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_use_angle", false));

        Dictionary<string, object> widthCustomElements = new Dictionary<string, object> {
            {"lowerBound", .01f},
            {"upperBound", .1f},
            {"stepSize", .01f},
            {"units",  "m"}
        };

        AddProperty("CollideConnected", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_collide_connected", false));
        AddAction("SetCollideConnected", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_collide_connected"));

        AddProperty("ShowPathPlay", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_show_join", true));
        AddProperty("PathWidth", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_join_width", .01f, widthCustomElements));
        AddProperty("PathColor", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_join_color", Color.blue));
    }

    /// <summary>
    /// Called when the behavior is toggled between runtime and design-time mode
    /// </summary>
    protected override void RuntimeToggledLogic()
    {
        // if turning off behavior remove the joint
        if (!behaviorRunning)
        {
            // Outside runtime the line is enabled so the link shows while editing; DrawLine turns
            // it off if the target cannot be found.
            lineRenderer.enabled = true;

            if (joint != null)
            {
                // Unhooked first, so a join later in this frame, as on a restart, adds a new joint
                // instead of adopting this one before it is destroyed.
                joint.connectedBody = null;
                if (!Application.isPlaying)
                {
                    // Destroy is deferred and does not run outside play mode, so the edit-mode
                    // path removes the joint at once.
                    DestroyImmediate(joint);
                }
                else
                {
                    Destroy(joint);
                }
                joint = null;
            }
        }
        // if turning on work out the angle offset and the line visibility
        else
        {
            if (joint != null)
            {
                // Example: a joined body 1 unit straight above gives offset (0, 1) and angleDiff =
                // Atan2(1, 0) = π/2. The joint must still have a connected body here.
                Vector3 offSetPos = joint.connectedBody.gameObject.transform.localPosition - transform.localPosition;
                angleDiff = Mathf.Atan2(offSetPos.y, offSetPos.x);
            }

            // At runtime the line shows only when ShowPathPlay is on and a joint exists.
            if ((bool)GetProperty("ShowPathPlay").value && joint != null)
            {
                lineRenderer.enabled = true;
            }
            else
            {
                lineRenderer.enabled = false;
            }
        }
    }

    //line rendering
    private void Update()
    {
        // The line is redrawn each frame while enabled so it follows both objects as they move.
        if (lineRenderer.enabled)
        {
            DrawLine();
        }

        if (behaviorRunning && joint)
        {
            JointMotor2D motor = joint.motor;
            // The property is in degrees; the motor math below works in radians.
            motorToAngle = (float)GetProperty("MotorToAngle").value * Mathf.Deg2Rad;

            // The target direction is the chosen angle turned back by a quarter turn and by the
            // starting offset, as a unit vector.
            Vector2 trueTarget = new Vector2(Mathf.Cos(motorToAngle - (Mathf.PI / 2) - angleDiff), Mathf.Sin(motorToAngle - (Mathf.PI / 2) - angleDiff));
            float jointAngleRad = joint.jointAngle * Mathf.Deg2Rad;
            Vector2 currentAngle = new Vector2(Mathf.Cos(jointAngleRad), Mathf.Sin(jointAngleRad));

            // The dot product of two unit vectors is the cosine of the gap between them: 1 when
            // aligned, 0 at a right angle, -1 when opposite.
            float dif = Vector2.Dot(trueTarget, currentAngle);
            // Example with strength 1, old speed 100 and dif 1: 100 × 0.3 + 1 × 900 = 930. With
            // dif 0 the speed becomes 0.
            motor.motorSpeed *= (dif * .3f); //extra breaks around the end
            motor.motorSpeed += dif * (300f + ((float)GetProperty("MotorToAngleStrength").value * 600f));

            joint.motor = motor;
            joint.useMotor = (bool)GetProperty("UseMotor").value;
            // Keeps Unity from recomputing the anchor set in PropertyUpdated.
            joint.autoConfigureConnectedAnchor = false;
        }

        //physics engine behaviors
        if (behaviorRunning)
        {
            // A kinematic joined body would not be moved by the joint, so it is made dynamic every
            // frame while running.
            if (joint != null && joint.connectedBody.isKinematic)
            {
                joint.connectedBody.isKinematic = false;
            }
        }
    }

    /// <summary>
    /// Draws the line showing where it goes to
    /// </summary>
    public void DrawLine()
    {
        // Join To holds an object name, which is looked up on every draw.
        KObject o = KBaseEnviromentManager.GetInstance().GetObject((string)GetProperty("Join To").value);

        //if the joinobj is null dont do it
        if (o == null)
        {
            lineRenderer.enabled = false;
        }

        if (o != null)
        {
            // Both ends use world positions and share the same colour and width.
            lineRenderer.sortingLayerName = "Lines";
            lineRenderer.positionCount = 2;
            lineRenderer.startColor = (Color)GetProperty("PathColor").value;
            lineRenderer.endColor = (Color)GetProperty("PathColor").value;
            lineRenderer.startWidth = (float)GetProperty("PathWidth").value * 10;
            lineRenderer.endWidth = (float)GetProperty("PathWidth").value * 10;
            lineRenderer.SetPosition(0, this.transform.position);
            lineRenderer.SetPosition(1, o.gameObject.transform.position);
        }
    }

    /// <summary>
    /// whenever the value is updated
    /// </summary>
    /// <param name="propertyName">the name of the value that was updated</param>
    public override void PropertyUpdated(string propertyName)
    {
        // if we are joining to something
        if (propertyName == "Join To" && GetProperty("Join To") != null)
        {
            KObject o = KBaseEnviromentManager.GetInstance().GetObject((string)GetProperty("Join To").value);

            //if the joinobj is null dont do it
            if (o == null)
            {
                // A name that finds no object removes the joint and hides the line.
                lineRenderer.enabled = false;

                // unhooked first, as when play stops
                if (joint != null)
                {
                    joint.connectedBody = null;
                }
                // destoy it
                if (!Application.isPlaying)
                {
                    DestroyImmediate(joint);
                }
                else
                {
                    Destroy(joint);
                }
                joint = null;
                return;
            }

            lineRenderer.enabled = true;

            // An existing hinge already connected to this target is adopted, so joining the same
            // object again adds no second joint. If none matches, a joint already held is
            // repointed, and a new one is added only when none is held.
            HingeJoint2D[] allMyJoints = gameObject.GetComponents<HingeJoint2D>();
            foreach (HingeJoint2D currJoint in allMyJoints)
            {
                if (currJoint.connectedBody != null && currJoint.connectedBody.gameObject == o.gameObject)
                {
                    joint = currJoint;
                }
            }

            //if not make one
            if (joint == null)
            {
                joint = gameObject.AddComponent<HingeJoint2D>();
            }

            joint.connectedBody = o.GetComponent<Rigidbody2D>();

            //set joint
            Vector3 diff = gameObject.transform.localPosition - o.transform.localPosition;
            // The anchor is in the joined body's local units: this object at (2, 0) and a target
            // at (0, 0) with x scale 2 give an anchor of (1, 0).
            diff.x = diff.x / o.gameObject.transform.localScale.x;
            diff.y = diff.y / o.gameObject.transform.localScale.y;
            joint.connectedAnchor = new Vector2(diff.x, diff.y);

            // The motor is copied and written back unchanged; only useMotor takes its value from
            // the property.
            JointMotor2D motor = joint.motor;
            joint.motor = motor;
            joint.useMotor = (bool)GetProperty("UseMotor").value;



        }
        if (propertyName == "UseMotor" && joint != null)
        {
            JointMotor2D motor = joint.motor;
            joint.motor = motor;
            joint.useMotor = (bool)GetProperty("UseMotor").value;
        }

        if (propertyName == "MotorToAngle" && joint != null)
        {
            // Keeps degrees here; Update reads the property again and converts it.
            motorToAngle = (float)GetProperty("MotorToAngle").value;
            JointMotor2D motor = joint.motor;
            joint.motor = motor;
            joint.useMotor = (bool)GetProperty("UseMotor").value;

        }

        if (propertyName == "CollideConnected" && joint != null)
        {
            joint.enableCollision = (bool)GetProperty("CollideConnected").value;
        }
    }

    /// <summary>
    /// am i useing the motor
    /// </summary>
    public bool UsingMotor(bool rightValue)
    {
        // With no joint the motor counts as off, so UsingMotor(false) is true.
        return (joint != null && joint.useMotor) == rightValue;
    }

    /// <summary>
    /// sets the motor to an angle
    /// </summary>
    public void SetMotorAngle(float val)
    {
        SetProperty("MotorToAngle", val);
    }

    /// <summary>
    /// sets the strength of the motor to the angle
    /// </summary>
    public void SetMotorAnglePower(float val)
    {
        SetProperty("MotorToAngleStrength", val);
    }

    /// <summary>
    /// sets the collideConnected flag
    /// </summary>
    public void SetCollideConnected(bool val)
    {
        SetProperty("CollideConnected", val);
    }

    /// <summary>
    /// sets the useMotor flag
    /// </summary>
    public void SetUseMotor(bool val)
    {
        SetProperty("UseMotor", val);
    }

    public void JoinTo(KSceneObject obj)
    {
        // Stores only the name; PropertyUpdated does the lookup and the joint setup.
        SetProperty("Join To", obj.name);
    }

    public void UnJoin()
    {
        SetProperty("Join To", null);
    }

    //removed
    protected override void OnBehaviorRemoved()
    {
        // Targets a LineRenderer on this object itself, not the one on the child holder, which is
        // removed with the holder below.
        Destroy(gameObject.GetComponent<LineRenderer>());
        // Deferred Destroy does not run in edit mode, as in RuntimeToggledLogic.
        if (!Application.isPlaying)
        {
            DestroyImmediate(lineRendererHolder);
        }
        else
        {
            Destroy(lineRendererHolder);
        }
        // Clearing Join To runs PropertyUpdated for that property.
        UnJoin();
        gameObject.GetComponent<KSceneObject>().AllowNewDuplication = true;

    }
}
