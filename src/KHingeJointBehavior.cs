/*
 * Joins this object to another scene object with a HingeJoint2D and draws a line between the two.
 * Setting the Join To name runs PropertyUpdated, which creates, reuses or removes the joint and
 * copies the motor settings into it. The JoinTo, UnJoin and motor actions all work by setting
 * properties. Leaving play makes the partner kinematic and destroys the joint, and Update makes
 * the partner dynamic again once play is running. The line renderer sits on a child object that is
 * created or found in setup and redraws on each frame it is enabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class KHingeJointBehavior : KBehavior
{

    /// <summary>
    /// Lives on the child holder, not on this object.
    /// </summary>
    LineRenderer lineRenderer;
    GameObject lineRendererHolder;


    KObject joinObj;
    HingeJoint2D joint;

    protected override void BehaviorSetup()
    {
        attributeMask = BehaviorAttribute.AdditionalFunctionality | BehaviorAttribute.RigidBodyPhysics;
        behaviorClassName = "KHingeJointBehavior";
        version = new int[]{2, 0, 0};
        // Setup reuses a child with the same name when one exists, so running it again does not
        // add a second holder and line.
        if (transform.Find(string.Format("{0} {1}", behaviorClassName, behaviorName)) == null)
        {
            lineRendererHolder = new GameObject();
            lineRendererHolder.transform.SetParent(this.transform);
            lineRendererHolder.transform.localPosition = Vector3.zero;
            lineRendererHolder.name = string.Format("{0} {1}", behaviorClassName, behaviorName);
            lineRenderer = lineRendererHolder.AddComponent<LineRenderer>();
            Material mat = Resources.Load("JointBehaviorLineMaterial", typeof(Material)) as Material;
            lineRenderer.material = mat;
        }
        else
        {
            lineRendererHolder= transform.Find(string.Format("{0} {1}", behaviorClassName, behaviorName)).gameObject;
            lineRenderer = lineRendererHolder.GetComponent<LineRenderer>();
        }

        AddCategoryIcon(behaviorClassName, "Behaviors/b_join.png");


        Dictionary<string, object> joinOptions = new Dictionary<string, object>
        {
            { "useSceneObjects", true },
            { "removeSelf", true },
            { "removeParent", true },
            { "allowNone", true }
        };
        // The default is null, so no partner and no joint exist until a name is chosen.
        AddProperty("Join To", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_join", null, 
			joinOptions));
		AddAction("JoinTo", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_join", null, joinOptions));
        
		AddAction("UnJoin", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_unjoin"));


		AddProperty("UseMotor", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_motor", true));
		AddAction("SetUseMotor", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_motor", false));



        Dictionary<string, object> motorSpeedOptions = new Dictionary<string, object>
        {
            { "lowerBound", -1000f },
            { "upperBound", 1000f },
            { "stepSize", 1f },
            { "units", "N" }
        };
		AddProperty("MotorSpeed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_motor_speed", 500f,
			motorSpeedOptions));
		AddAction("SetMotorSpeed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_motor_speed", 500f,
			motorSpeedOptions));
		AddAction("ChangeMotorSpeed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_change_motor", 500f,
			motorSpeedOptions));



		AddCondition("UsingMotor", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_using_motor", false));
		AddCondition("MotorSpeedGreaterThan", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_motor_speed_gr", false));
		AddCondition("MotorSpeedLessThan", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_motor_speed_ls", false));





		AddProperty("CollideConnected", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_collide_connected", false));
		AddAction("SetCollideConnected", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_collide_connected"));
        



        Dictionary<string, object> pathWidthOptions = new Dictionary<string, object>
        {
            { "lowerBound", 0.01f },
            { "upperBound", 0.1f },
            { "stepSize", 0.01f },
            { "units", "m" }
        };
        // PathWidth is multiplied by 10 when drawn, so the 0.01 to 0.1 range gives line widths of
        // 0.1 to 1.
        AddProperty("ShowPathPlay", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_show_join", true));
        AddProperty("PathWidth", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_join_width", 0.01f,
            pathWidthOptions));
        AddProperty("PathColor", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_join_color", Color.blue));

    }

    protected override void RuntimeToggledLogic()
    {
        if (!behaviorRunning)
        {
            if (joint == null)
            {
                // The joint is destroyed just below, so this choice reflects whether a joint
                // existed at the moment play stopped.
                lineRenderer.enabled = false;
            }
            else
            {
                lineRenderer.enabled = true;
            }
            if (joint != null)
            {
                // A kinematic body is not moved by physics; Update clears this flag once play runs
                // again.
                joint.connectedBody.isKinematic = true;
                // Unhooked first, so a join later in this frame, as on a restart, adds a new joint
                // instead of adopting this one before it is destroyed.
                joint.connectedBody = null;
                Destroy(joint);
                joint = null;
            }
        }
        else
        {
            // During play, the line needs both the ShowPathPlay setting and a live joint.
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

    void Update()
    {
        // When the Join To name finds no object, DrawLine leaves the line as it was.
        if (lineRenderer.enabled)
        {
            DrawLine();
        }

        if (behaviorRunning)
        {
            // Undoes the kinematic setting made when play stopped; once the partner is dynamic,
            // this check does nothing.
            if (joint != null && joint.connectedBody.isKinematic)
            {
                joint.connectedBody.isKinematic = false;
            }
        }
    }





    public void DrawLine()
    {
        KObject obj = KBaseEnviromentManager.GetInstance().GetObject((string)GetProperty("Join To").value);
        if (obj != null)
        {
            lineRenderer.sortingLayerName = "Lines";
            lineRenderer.positionCount = 2;
            lineRenderer.startColor = (Color)GetProperty("PathColor").value;
            lineRenderer.endColor = (Color)GetProperty("PathColor").value;
            lineRenderer.startWidth = (float)GetProperty("PathWidth").value * 10;
            lineRenderer.endWidth = (float)GetProperty("PathWidth").value * 10;
            lineRenderer.SetPosition(0, new Vector3(transform.position.x, transform.position.y, transform.position.z));
            lineRenderer.SetPosition(1, new Vector3(obj.gameObject.transform.position.x, obj.gameObject.transform.position.y, obj.transform.position.z));
        }
    }

    public override void PropertyUpdated(string propertyName)
    {
        if (propertyName == "Join To")
        {
            if (GetProperty("Join To") != null)
            {
                KObject obj = KBaseEnviromentManager.GetInstance().GetObject((string)GetProperty("Join To").value);
                // A name that finds no object, null included, hides the line and removes the
                // joint. It returns before any motor setting is touched.
                if (obj == null)
                {
                    lineRenderer.enabled = false;
                    // Unhooked first, as when play stops.
                    if (joint != null)
                    {
                        joint.connectedBody = null;
                    }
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
                else
                {
                    lineRenderer.enabled = true;
                }
                // Adopts a HingeJoint2D already on this object that is connected to the new
                // partner, so rejoining does not stack joints. If none matches, the current joint,
                // if any, is reconnected. Only when there is no joint at all is a new one added.
                HingeJoint2D[] existingJoints = this.gameObject.GetComponents<HingeJoint2D>();
                foreach (HingeJoint2D existingJoint in existingJoints)
                {
                    if (existingJoint.connectedBody != null && existingJoint.connectedBody.gameObject == obj.gameObject)
                    {
                        joint = existingJoint;
                    }
                }
                if (joint == null)
                {
                    joint = this.gameObject.AddComponent<HingeJoint2D>();
                }
                joint.connectedBody = obj.GetComponent<Rigidbody2D>();
                // The anchor is placed on the partner in its local units: the offset between the
                // two local positions divided by the partner's scale. Example: this object at (4,
                // 2) and the partner at (1, 0) with scale (2, 2) give (1.5, 1).
                Vector3 connectedAnchor = this.gameObject.transform.localPosition - obj.transform.localPosition;
                connectedAnchor.x /= obj.gameObject.transform.localScale.x;
                connectedAnchor.y /= obj.gameObject.transform.localScale.y;
                joint.connectedAnchor = new Vector2(connectedAnchor.x, connectedAnchor.y);
                // JointMotor2D is a struct, so it is copied, changed and written back; assigning
                // joint.motor.motorSpeed directly does not compile.
                JointMotor2D motor = joint.motor;
				motor.motorSpeed = (float)GetProperty("MotorSpeed").value;
                joint.motor = motor;
                joint.useMotor = (bool)GetProperty("UseMotor").value;
            }
        }

        // UseMotor and MotorSpeed both refresh the speed and the switch together, so either change
        // leaves the joint matching both properties. With no joint, the values are only stored.
        if (propertyName == "UseMotor")
        {
            if (joint != null)
            {
                JointMotor2D motor = joint.motor;
				motor.motorSpeed = (float)GetProperty("MotorSpeed").value;
                joint.motor = motor;
                joint.useMotor = (bool)GetProperty("UseMotor").value;
            }
        }
        if (propertyName == "MotorSpeed")
        {
            if (joint != null)
            {
                JointMotor2D motor = joint.motor;
				motor.motorSpeed = (float)GetProperty("MotorSpeed").value;
                joint.motor = motor;
                joint.useMotor = (bool)GetProperty("UseMotor").value;
            }
        }
        if (propertyName == "CollideConnected")
        {
            if (joint != null)
            {
				joint.enableCollision = (bool)GetProperty("CollideConnected").value;
            }
        }
    }

    /// <summary>
    /// These conditions read the joint; with no joint the motor counts as off.
    /// </summary>
    public bool UsingMotor(bool rightValue)
    {
        return (joint != null && joint.useMotor) == rightValue;
    }

    /// <summary>
    /// Compares the joint's live motor speed, not the stored property.
    /// </summary>
    public bool MotorSpeedGreaterThan(float rightValue)
    {
        if (joint != null && joint.motor.motorSpeed > rightValue)
        {
            return true;
        }
        return false;

    }

    public bool MotorSpeedLessThan(float rightValue)
    {
        if (joint != null && joint.motor.motorSpeed < rightValue)
        {
            return true;
        }
        return false;
    }

    public void SetMotorSpeed(float val)
    {
        SetProperty("MotorSpeed", val);
    }

    public void ChangeMotorSpeed(float val)
    {
        // Adds to the stored value: a MotorSpeed of 500 plus an action value of 200 stores 700.
        SetProperty("MotorSpeed", (float)GetProperty("MotorSpeed").value + val);
    }

    public void SetUseMotor(bool val)
    {
        SetProperty("UseMotor", val);
    }
    public void JoinTo(KSceneObject obj)
    {
        // Stores the object's name; DrawLine and PropertyUpdated look the partner up by that name.
        SetProperty("Join To", obj.name);
    }

    public void UnJoin()
    {
        // A null name matches no object, so PropertyUpdated removes the joint.
        SetProperty("Join To", null);
    }

    public void SetCollideConnected(bool val)
    {
        SetProperty("CollideConnected", val);
    }



    protected override void OnBehaviorRemoved()
    {
        // Tears down what this behaviour set up: the drawing child, the joint through UnJoin, and
        // the duplication flag on the scene object.
        Destroy(gameObject.GetComponent<LineRenderer>());
        // Deferred Destroy does not run in edit mode, as in PropertyUpdated.
        if (!Application.isPlaying)
        {
            DestroyImmediate(lineRendererHolder);
        }
        else
        {
            Destroy(lineRendererHolder);
        }
        UnJoin();
        gameObject.GetComponent<KSceneObject>().AllowNewDuplication = true;
    }
}
