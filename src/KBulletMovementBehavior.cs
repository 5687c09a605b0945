/*
 * Moves a scene object in a straight line at a set speed and angle while runtime is on, using its
 * own velocity instead of physics forces. BehaviorSetup registers properties, actions and
 * conditions with KBehavior, and the public methods below share those keys' names because
 * InvokeMethod finds them by name. Starting runtime builds the velocity from Speed and Angle.
 * FixedUpdate then adds Acceleration and moves the object each step. With bounce on, a collision
 * reflects the velocity, restores the speed of the last reset and steps the object back to its
 * previous position.
 */
using System.Collections.Generic;
using UnityEngine;

public class KBulletMovementBehavior : KBehavior {
    /// <summary>
    /// Velocity in units per second that FixedUpdate applies. It is zero while runtime is off.
    /// </summary>
    private Vector2 velocity;
    /// <summary>
    /// Magnitude at the last ResetVelocity. Bounces rescale to it, so speed gained from
    /// Acceleration is lost on each bounce.
    /// </summary>
    private float oldMagnitude;
    /// <summary>
    /// Position before the latest FixedUpdate move. A bounce restores it to pull the object back
    /// out of the solid.
    /// </summary>
    private Vector2 lastGoodPos;

    protected override void BehaviorSetup() {
        behaviorName = "Bullet Movement";
        attributeMask = BehaviorAttribute.AdditionalFunctionality;
        behaviorClassName = "KBulletMovementBehavior";
        version = new int[] { 2, 0, 0 };
        physicsEnabled = true;
        // Init creates the icon dictionary before calling BehaviorSetup, so this call must stay
        // inside BehaviorSetup.
        AddCategoryIcon(behaviorName, "Behaviors/b_bullet.png");

        // Property Updates
        AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true));
        AddAction("SetActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true));
        AddCondition("IsActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", null));
        Dictionary<string, object> speedSliderInfo = new Dictionary<string, object> {
            { "lowerBound", 0.0f }, { "upperBound", 7.072f }, { "stepSize", .01f }, { "units", "m/s" },
            { "mathFunc", "SpeedMathFunc" }
        };
        AddProperty("Speed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_speed", 6.0f, speedSliderInfo));
        AddAction("SetSpeed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_speed", 6.0f, speedSliderInfo));
        AddCondition("IsSpeedGreaterThan", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_gr_speed", null, speedSliderInfo));
        AddCondition("IsSpeedLessThan", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_ls_speed", null, speedSliderInfo));
        Dictionary<string, object> angleSpinnerInfo = new Dictionary<string, object> {
            { "units", "degrees" }
        };
        AddProperty("Angle", new KProperty(KProperty.KPropertyGUI.Angle, behaviorName, "lbl_dsp_dir", 0.0f, angleSpinnerInfo));
        AddAction("SetAngle", new KProperty(KProperty.KPropertyGUI.Angle, behaviorName, "lbl_dsp_set_dir", 0.0f, angleSpinnerInfo));
        AddProperty("Acceleration", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_acceleration", 0.0f, speedSliderInfo));
        AddAction("SetAcceleration", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_acceleration", 0.0f, speedSliderInfo));
        AddProperty("Bounce Off Solids", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_bounce", false));
        AddAction("SetBounceOffSolids", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_bounce", false));
        AddCondition("IsBounce", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_bounce", null));
        AddProperty("Modify Angle", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_change_angle", false));
        AddAction("SetModifyAngle", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_angle", false));
        AddCondition("IsModifyAngle", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_change_angle", null));

        // Commands
        AddAction("MirrorVelocity", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_mirror_vel"));
        AddAction("ResetVelocity", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_reset_vel"));
    }

    /// <summary>
    /// Forward squares and inverse takes the root. For example, 2 gives 4 and 4 gives 2, and the
    /// upper bound 7.072 squares to about 50.
    /// </summary>
    public float SpeedMathFunc(float value, bool inverse) {
        if (inverse) {
            return Mathf.Sqrt(value);
        } else {
            return Mathf.Pow(value, 2);
        }
    }

    /// <summary>
    /// SetRuntime calls this only when the running state changes. Starting rebuilds velocity from
    /// the stored properties, and stopping clears it.
    /// </summary>
    protected override void RuntimeToggledLogic() {
        if (behaviorRunning) {
            ResetVelocity();
        } else {
            velocity = Vector2.zero;
        }
    }

    void OnCollisionEnter2D(Collision2D collision) {
        
        bool bounce = (bool)GetProperty("Bounce Off Solids").value;
        if (bounce) {
            ContactPoint2D contact = collision.contacts[0];
            
            // We need to also update the angle direction when bouncing
            // Or just snap to the correct angle if its fully set
            bool modAngle = !(bool)GetProperty("Modify Angle").value;
            velocity = Vector3.Reflect(new Vector3(velocity.x, velocity.y, 0), new Vector3(contact.normal.x, contact.normal.y, 0));
            if (modAngle) {
                velocity = -Vector3.Reflect(new Vector3(collision.relativeVelocity.x, collision.relativeVelocity.y, 0), new Vector3(contact.normal.x, contact.normal.y, 0));
            }
            
            // Only the direction of the reflection is kept. For example, a reflected (0, -3) with
            // oldMagnitude 6 becomes (0, -6).
            velocity = velocity.normalized * oldMagnitude;
            transform.localPosition = lastGoodPos;
        }
    }

	void FixedUpdate () {
        // The casts throw if Active or Acceleration holds a non-matching type.
        if (!behaviorRunning || !(bool)GetProperty("Active").value) {
            return;
        }
        
        float accel = (float)GetProperty("Acceleration").value;
        // Acceleration is added once per fixed step, not scaled by time. With speed 6 and
        // acceleration 0.1, ten steps give 7. A zero velocity stays zero, because its normalized
        // form is zero.
        velocity = velocity + (accel * velocity.normalized);
        lastGoodPos = transform.localPosition;
        // Inside FixedUpdate, Time.deltaTime is the fixed timestep.
        ThisSceneObject.MovePosition((Vector2)transform.localPosition + (velocity * Time.deltaTime));
        // Clearing the physics velocity and rotation leaves this behavior's own velocity as the
        // only motion.
        ThisSceneObject.Velocity = Vector2.zero;
        GetComponent<Rigidbody2D>().angularVelocity = 0;
        GetComponent<Rigidbody2D>().freezeRotation = true;
	}

    public void ResetVelocity() {
        float speed = (float)GetProperty("Speed").value;
        float angle = (float)GetProperty("Angle").value;
        // Rotates the right vector by the angle in degrees around Z. For example, Speed 6 and
        // Angle 90 give (0, 6).
        Vector3 direction = (Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.right);
        velocity = direction * speed;
        oldMagnitude = velocity.magnitude;
    }

    #region KBehaviors
    public void SetAcceleration(float f) {
        SetProperty("Acceleration", f);
    }

    public void SetModifyAngle(bool b) {
        SetProperty("Modify Angle", b);
    }

    public void SetBounceOffSolids(bool b) {
        SetProperty("Bounce Off Solids", b);
    }

    /// <summary>
    /// Rebuilds velocity at once, which drops any speed gained from Acceleration.
    /// </summary>
    public void SetSpeed(float f) {
        SetProperty("Speed", f);
        ResetVelocity();
    }
    public void SetAngle(float f) {
        SetProperty("Angle", f);
        ResetVelocity();
    }
    /// <summary>
    /// Reverses direction at the same magnitude. oldMagnitude is left unchanged.
    /// </summary>
    public void MirrorVelocity() {
        velocity *= -1;
    }

    public void SetActive(bool b) {
        SetProperty("Active", b);
    }

    /// <summary>
    /// Conditions compare the stored value with the argument, so IsActive(false) is true while the
    /// behavior is inactive.
    /// </summary>
    public bool IsActive(bool b) {
        return (bool)GetProperty("Active").value == b;
    }

    public bool IsModifyAngle(bool b) {
        return (bool)GetProperty("Modify Angle").value == b;
    }

    public bool IsBounce(bool b) {
        return (bool)GetProperty("Bounce Off Solids").value == b;
    }

    public bool IsSpeedGreaterThan(float f) {
        return (float)GetProperty("Speed").value > f;
    }

    public bool IsSpeedLessThan(float f) {
        return (float)GetProperty("Speed").value < f;
    }
    #endregion
}
