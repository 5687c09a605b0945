/*
 * Runs a scene object's Rigidbody2D from behavior properties. BehaviorSetup registers the
 * properties, actions and conditions and caches the rigidbody, so it must run before the other
 * methods. RuntimeToggledLogic copies all property values onto the body when running starts, and
 * PropertyUpdated keeps mass, drag, angular drag and gravity in step with later edits. Force and
 * torque actions only store a magnitude. FixedUpdate applies each nonzero stored value on every
 * physics step, and EventManagerTick clears them all, so a force lasts from its action call until
 * the next tick.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Property values are read back through GetProperty and parsed or cast on each use, so a
/// property's stored type must match the cast at that point.
/// </summary>
public class KPhysicsBehavior : KBehavior {
	
	/// <summary>
	/// Pending world-space force magnitudes, one per direction. FixedUpdate multiplies each by a
	/// fixed axis, so a negative value pushes the opposite way: applyForceUp = -5 pushes down with
	/// 5.
	/// </summary>
	private float applyForceUp;
	private float applyForceDown;
	private float applyForceLeft;
	private float applyForceRight;

	/// <summary>
	/// Same as the world forces, but passed to AddRelativeForce.
	/// </summary>
	private float applyRelativeForceUp;
	private float applyRelativeForceDown;
	private float applyRelativeForceLeft;
	private float applyRelativeForceRight;

	/// <summary>
	/// Counterclockwise torque is passed as it is and clockwise torque is negated, so positive
	/// input turns the named way.
	/// </summary>
	private float applyTorqueCounterClockwise;
	private float applyTorqueClockwise;

	/// <summary>
	/// FixedUpdate passes these to the same AddTorque call as the non-relative pair.
	/// </summary>
	private float applyRelativeTorqueCounterClockwise;
	private float applyRelativeTorqueClockwise;

	/// <summary>
	/// Read from the properties when running starts. FixedUpdate rebuilds the rigidbody constraints
	/// from them on every step.
	/// </summary>
	private bool lock_x_pos;
	private bool lock_y_pos;
	private bool lock_rot;
	public Vector3 lockPosition;

	/// <summary>
	/// Set at the end of BehaviorSetup. Every method that touches the body directly uses this
	/// reference.
	/// </summary>
	private Rigidbody2D rigibody;
	
	public KPhysicsBehavior() {
		
	}
	
	override protected void BehaviorSetup() {
		behaviorName = "Physics";		
		attributeMask = (
			BehaviorAttribute.MultipleBehaviors
			| BehaviorAttribute.DragAndDrop
		);
		behaviorClassName = "KPhysicsBehavior";
		version = new int[]{2, 0, 0};

		physicsEnabled = true;
		AddCategoryIcon (behaviorName, "Behaviors/b_physics.png");

		// The mass slider holds the raw value from 1 to 1000. The rigidbody gets the converted
		// value from GetMass, not this number.
		var slider_mass_opts = new Dictionary<string, object>();
		slider_mass_opts.Add("lowerBound", 1f);
		slider_mass_opts.Add("upperBound", 1000f);
		slider_mass_opts.Add("stepSize", 1f);
		slider_mass_opts.Add("units", "kg");

		var slider_drag_opts = new Dictionary<string, object>();
		slider_drag_opts.Add("lowerBound", 0f);
		slider_drag_opts.Add("upperBound", 48f);
		slider_drag_opts.Add("stepSize", 0.0208333f);

		var slider_ang_drag_opts = new Dictionary<string, object>();
		slider_ang_drag_opts.Add("lowerBound", 0f);
		slider_ang_drag_opts.Add("upperBound", 10f);
		slider_ang_drag_opts.Add("stepSize", 0.001f);

		// The default slider value of 1 gives a rigidbody mass of sqrt(0.1), about 0.316.
		AddProperty("Mass", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_mass", 1f, slider_mass_opts));
		AddProperty("Drag", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_drag", 0f, slider_drag_opts));
		AddProperty("Angular Drag", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_ang_drag", 0.05f, slider_ang_drag_opts));
		AddProperty("Lock Rotation", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_lock_rot", false));
		AddProperty("Lock X Position", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_lock_x", false));
		AddProperty("Lock Y Position", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_lock_y", false));
		
		var bool_gravity_opts = new Dictionary<string, object>();
		// "On"/"Off" label the two states of the gravity bool. In RuntimeToggledLogic and
		// PropertyUpdated, true maps to gravityScale 1 and false to 0.
		bool_gravity_opts.Add("listMembers", new string[]{"On", "Off"});
		
		AddProperty("Gravity", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_gravity", true, bool_gravity_opts));
		AddAction   ("SetGravity", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_gravity", true, bool_gravity_opts));
		// A condition has no default value; IsGravity compares the stored property with the chosen
		// bool.
		AddCondition ("IsGravity", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_gravity", null, bool_gravity_opts));

		var opts = new Dictionary<string, object>();
		opts.Add("units", "N");
		
		// ChangeMass steps by -10 to 10. The result is clamped to the mass slider's own bounds,
		// not to these.
		var slider_add_value_opts = new Dictionary<string, object>();
		slider_add_value_opts.Add("lowerBound", -10f);
		slider_add_value_opts.Add("upperBound", 10f);
		slider_add_value_opts.Add("stepSize", 1f);
		slider_add_value_opts.Add("units", "kg");
		
		// One ±3 range, in steps of 0.5, is shared by ChangeDrag and ChangeAngularDrag.
		var slider_change_value_opts = new Dictionary<string, object>();
		slider_change_value_opts.Add("lowerBound", -3f);
		slider_change_value_opts.Add("upperBound", 3f);
		slider_change_value_opts.Add("stepSize", 0.5f);
		slider_change_value_opts.Add("units", "n");
		
		// The Set actions reuse the property sliders, so their input stays within the property's
		// range.
		AddAction("SetMass", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_mass", null, slider_mass_opts));
		AddAction("SetDrag", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_drag", null, slider_drag_opts));
        AddAction("SetAngularDrag", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_angular_drag", null, slider_ang_drag_opts));
		AddAction("ChangeMass", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_change_mass", null, slider_add_value_opts));
		AddAction("ChangeDrag", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_change_drag", null, slider_change_value_opts));
        AddAction("ChangeAngularDrag", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_change_angular_drag", null, slider_change_value_opts));
		
		// Numbers typed here in newtons end up in the stored-force fields through the matching Add
		// methods.
		AddAction("AddForceUp", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_force_up", null, opts));
		AddAction("AddForceLeft", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_force_left", null, opts));
		AddAction("AddForceRight", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_force_right", null, opts));
        AddAction("AddForceDown", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_force_down", null, opts));
		AddAction("AddTorqueCounterClockwise", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_torque_counter", null, opts));
		AddAction("AddTorqueClockwise", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_torque_clock", null, opts));
        // KPropertyGUI.None gives this action no input. ResetVelocity takes no parameter.
        AddAction("ResetVelocity", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_reset_vel", null, opts));
		
		AddAction("AddRelativeForceUp", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_rel_up", null, opts));
		AddAction("AddRelativeForceLeft", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_rel_left", null, opts));
		AddAction("AddRelativeForceRight", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_rel_right", null, opts));
        AddAction("AddRelativeForceDown", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_rel_down", null , opts));
		AddAction("AddRelativeTorqueCounterClockwise", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_rel_torque_counter", null, opts));
		AddAction("AddRelativeTorqueClockwise", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_rel_torque_clock", null, opts));
		
		var velocity_opts = new Dictionary<string, object>();
		velocity_opts.Add("units", "m/s");
		
		// Vector3 input. The z component is dropped when the value meets the 2D velocity.
		AddAction("SetVelocity", new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_set_vel", null, velocity_opts));
		AddAction("AccelerateByVelocity", new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_acc_vel", null, velocity_opts));
		
		AddCondition("IsVelocityHigherThan", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_vel_gr", null, velocity_opts));
		AddCondition("IsVelocityLessThan", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_vel_ls", null,velocity_opts));
		
		// When this object owns a group, collisions between its own collider and each child's
		// collider are ignored, so grouped parts do not push each other apart.
		if(KBaseEnviromentManager.GetInstance().groupManager != null) {
			if(KBaseEnviromentManager.GetInstance().groupManager.IsGroupOwner(gameObject)) {
				// Enumerating a Transform visits only its direct children, not deeper descendants.
				foreach(Transform t in gameObject.transform) {
					if(gameObject.GetComponent<Collider2D>() != null && t.GetComponent<Collider2D>() != null) {
						Physics2D.IgnoreCollision(gameObject.GetComponent<Collider2D>(), t.GetComponent<Collider2D>());
					}
				}
			}
		}

		rigibody = GetComponent<Rigidbody2D>();
	}
	
	/// <summary>
	/// Copies every property onto the rigidbody only when running is switched on. Switching off
	/// changes nothing here.
	/// </summary>
	override protected void RuntimeToggledLogic() {
		if(behaviorRunning) {
			rigibody.mass = GetMass();
			rigibody.drag = float.Parse(GetProperty("Drag").value.ToString());
			rigibody.angularDrag = float.Parse(GetProperty("Angular Drag").value.ToString());
			rigibody.freezeRotation = (bool) GetProperty("Lock Rotation").value;
			if((bool) GetProperty("Gravity").value) {
				rigibody.gravityScale = 1;
			}
			else {
				rigibody.gravityScale = 0;
			}
			lock_x_pos = (bool)GetProperty("Lock X Position").value;
			lock_y_pos = (bool)GetProperty("Lock Y Position").value;
			lock_rot = (bool)GetProperty("Lock Rotation").value;
			// Snapshot of the position at the moment running starts.
			lockPosition = transform.position;
		}
	}
	
	/// <summary>
	/// Compresses the slider range with a square root: slider 1000 gives sqrt(100) = 10, and slider
	/// 10 gives 1.
	/// </summary>
	private float GetMass() {
		string massStr = GetProperty("Mass").value.ToString();
		return Mathf.Sqrt( float.Parse(massStr) * 0.1f);
	}
	
	/// <summary>
	/// Only these four properties are pushed live. The lock flags change only at the next start of
	/// running.
	/// </summary>
	override public void PropertyUpdated(string propertyName) {
		switch(propertyName) {
			case "Mass":
			rigibody.mass = GetMass();
			break;
			
			case "Drag":
			rigibody.drag = float.Parse(GetProperty("Drag").value.ToString());
			break;

			case "Angular Drag":
			rigibody.angularDrag = float.Parse(GetProperty("Angular Drag").value.ToString());
			break;
			
			case "Gravity":
			if((bool) GetProperty("Gravity").value) {
				rigibody.gravityScale = 1;
			}
			else {
				rigibody.gravityScale = 0;
			}
			break;
		}
	}
	
	void FixedUpdate () {
		// While not running, stored forces stay in their fields and are not applied.
		if(!behaviorRunning) return;
		
		// A zero value means "nothing pending" and skips the call.
		if(applyForceUp != 0) {
			this.ThisSceneObject.AddForce(Vector2.up * applyForceUp);
		}
		
		if(applyForceDown != 0) {
			this.ThisSceneObject.AddForce(-Vector2.up * applyForceDown);
		}
		
		if(applyForceLeft != 0) {
			this.ThisSceneObject.AddForce(-Vector2.right * applyForceLeft);
		}
		
		if(applyForceRight != 0) {
			this.ThisSceneObject.AddForce(Vector2.right * applyForceRight);
		}
		
		if(applyRelativeForceUp != 0) {
			this.ThisSceneObject.AddRelativeForce(Vector2.up * applyRelativeForceUp);
		}
		
		if(applyRelativeForceDown != 0) {
			this.ThisSceneObject.AddRelativeForce(-Vector2.up * applyRelativeForceDown);
		}
		
		if(applyRelativeForceLeft != 0) {
			this.ThisSceneObject.AddRelativeForce(-Vector2.right * applyRelativeForceLeft);
		}
		
		if(applyRelativeForceRight != 0) {
			this.ThisSceneObject.AddRelativeForce(Vector2.right * applyRelativeForceRight);
		}
		
		if(applyTorqueCounterClockwise != 0) {
			this.ThisSceneObject.AddTorque(applyTorqueCounterClockwise);
		}
		
		if(applyTorqueClockwise != 0) {
			this.ThisSceneObject.AddTorque(-applyTorqueClockwise);
		}

		if(applyRelativeTorqueCounterClockwise != 0) {
			this.ThisSceneObject.AddTorque(applyRelativeTorqueCounterClockwise);
		}
		
		if(applyRelativeTorqueClockwise != 0) {
			this.ThisSceneObject.AddTorque(-applyRelativeTorqueClockwise);
		}

		// Starting from None on every step means a cleared lock flag also removes its freeze, and
		// the constraints always match the three flags.
		rigibody.constraints = RigidbodyConstraints2D.None;
		if(lock_x_pos) {
			rigibody.constraints |= RigidbodyConstraints2D.FreezePositionX;
		}
		if(lock_y_pos) {
			rigibody.constraints |= RigidbodyConstraints2D.FreezePositionY;
		}
		if(lock_rot) {
			// This replaces the freezeRotation value set in RuntimeToggledLogic with the lock_rot
			// flag on each step.
			rigibody.constraints |= RigidbodyConstraints2D.FreezeRotation;
		}
	}
	
	/// <summary>
	/// Clears every pending force and torque. A force set by an action is applied on every
	/// FixedUpdate until this runs.
	/// </summary>
	override public void EventManagerTick() {
		applyForceUp = 0f;
		applyForceDown = 0f;
		applyForceLeft = 0f;
		applyForceRight = 0f;
		
		applyRelativeForceUp = 0f;
		applyRelativeForceDown = 0f;
		applyRelativeForceLeft = 0f;
		applyRelativeForceRight = 0f;
		
		applyTorqueCounterClockwise = 0f;
		applyTorqueClockwise = 0f;
		
		applyRelativeTorqueCounterClockwise = 0f;
		applyRelativeTorqueClockwise = 0f;
	}

	/// <summary>
	/// SetProperty is expected to lead to PropertyUpdated, which updates the rigidbody.
	/// </summary>
	public void SetMass(float f) {
		SetProperty("Mass", f);
	}
	public void SetDrag(float f) {
		SetProperty("Drag", f);
	}
	public void SetAngularDrag(float f) {
		SetProperty("Angular Drag", f);
	}
	/// <summary>
	/// Adds to the raw slider value and clamps to the Mass options: 995 + 10 is clamped to 1000.
	/// The options must contain both bounds, since unboxing a missing (null) bound throws.
	/// </summary>
	public void ChangeMass(float f) {
		SetProperty("Mass", Mathf.Clamp((float)GetProperty("Mass").value + f, (float)GetProperty("Mass").GetOptionalParameter("lowerBound"), (float)GetProperty("Mass").GetOptionalParameter("upperBound")));
	}
	/// <summary>
	/// Drag at 47 + 3 is clamped to 48, and 1 - 3 to 0.
	/// </summary>
	public void ChangeDrag(float f) {
		SetProperty("Drag", Mathf.Clamp((float)GetProperty("Drag").value + f, (float)GetProperty("Drag").GetOptionalParameter("lowerBound"), (float)GetProperty("Drag").GetOptionalParameter("upperBound")));
	}
	/// <summary>
	/// Angular drag at 9 + 3 is clamped to 10.
	/// </summary>
	public void ChangeAngularDrag(float f) {
		SetProperty("Angular Drag", Mathf.Clamp((float)GetProperty("Angular Drag").value + f, (float)GetProperty("Angular Drag").GetOptionalParameter("lowerBound"), (float)GetProperty("Angular Drag").GetOptionalParameter("upperBound")));
	}
	public void SetGravity(bool b) {
		SetProperty("Gravity", b);
	}
	/// <summary>
	/// Each Add method overwrites rather than adds: two calls before a physics step leave only the
	/// last value.
	/// </summary>
	public void AddForceUp(float power) {
		applyForceUp = power;
	}
	public void AddForceDown(float power) {
		applyForceDown = power;
	}
	public void AddForceLeft(float power) {
		applyForceLeft = power;
	}
	public void AddForceRight(float power) {
		applyForceRight = power;
	}
	public void AddRelativeForceUp(float power) {
		applyRelativeForceUp = power;
	}
    public void AddRelativeForceDown(float power) {
		applyRelativeForceDown = power;
	}
	public void AddRelativeForceLeft(float power) {
		applyRelativeForceLeft = power;
	}
	public void AddRelativeForceRight(float power) {
		applyRelativeForceRight = power;
	}
	public void AddTorqueCounterClockwise(float power) {
		applyTorqueCounterClockwise = power;
	}
	public void AddTorqueClockwise(float power) {
		applyTorqueClockwise = power;
	}
	public void AddRelativeTorqueCounterClockwise(float power) {
		applyRelativeTorqueCounterClockwise = power;
	}
	public void AddRelativeTorqueClockwise(float power) {
		applyRelativeTorqueClockwise = power;
	}
	/// <summary>
	/// Stops both linear and angular motion on the rigidbody at once.
	/// </summary>
	public void ResetVelocity() {
		rigibody.velocity = Vector2.zero;
		rigibody.angularVelocity = 0f;
	}
	
	public void SetVelocity(Vector3 v) {
		this.ThisSceneObject.Velocity = v;
	}
	
	/// <summary>
	/// Adds the vector scaled by frame time: v = (10, 0, 0) with deltaTime 0.02 adds 0.2 to x for
	/// each call.
	/// </summary>
	public void AccelerateByVelocity(Vector3 v) {
		this.ThisSceneObject.Velocity += (Vector2)v * Time.deltaTime;
	}
	
	public bool IsGravity(bool b) {
		return (bool)GetProperty("Gravity").value == b;
	}
	
	/// <summary>
	/// Both tests are strict, so a speed exactly equal to f passes neither.
	/// </summary>
	public bool IsVelocityHigherThan(float f) {
		return this.ThisSceneObject.Velocity.magnitude > f;
	}
	public bool IsVelocityLessThan(float f) {
		return this.ThisSceneObject.Velocity.magnitude < f;
	}
}
