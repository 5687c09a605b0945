/*
 * Moves the object's Rigidbody2D toward or away from another scene object, chosen by name, each
 * frame. BehaviorSetup registers the editable properties, actions and conditions, and the effect
 * and condition methods read or write that property store. Update rebuilds translateVector from
 * the target offset, applies the axis limits and the two zones, then scales it by speed. Without
 * Physics, Update writes that vector straight into the body's velocity. With Physics, Update only
 * damps the current velocity and FixedUpdate adds translateVector as a force, so the field is
 * shared state between the two loops.
 */
using System.Collections.Generic;
using UnityEngine;

// Move Towards

public class KMoveBehavior : KBehavior
{

	/// <summary>
	/// Rebuilt from zero at the start of every Update and read by FixedUpdate, so it always holds
	/// the last frame's result.
	/// </summary>
	Vector3 translateVector = Vector3.zero;
	/// <summary>
	/// Running rates of change for Mathf.SmoothDamp on the x and y velocity. They must persist
	/// between frames because SmoothDamp updates them through ref on each call.
	/// </summary>
	float walkDeaccelerationVolx = 0.0f;
	float walkDeaccelerationVoly = 0.0f;
	/// <summary>
	/// Looked up once at setup and used in Update only when this object and the target sit on
	/// different layers.
	/// </summary>
	private GameObject sceneCamera;

	protected override void BehaviorSetup ()
	{
		
		attributeMask = BehaviorAttribute.AdditionalFunctionality;
		behaviorName = "Move Towards";
		behaviorClassName = "KMoveBehavior";
		version = new int[3]{2, 0, 0};

		physicsEnabled = true;

		AddCategoryIcon(behaviorName, "Behaviors/b_move_towards.png");

		AddProperty("Active", 	new KProperty(KProperty.KPropertyGUI.Bool, 		behaviorName, "lbl_dsp_active", true));
		AddAction 	("SetActive", new KProperty(KProperty.KPropertyGUI.Bool, 	behaviorName, "lbl_dsp_set_active", true));
		AddCondition("IsActive", 	new KProperty(KProperty.KPropertyGUI.Bool, 		behaviorName, "lbl_dsp_active", null));

		Dictionary<string,object> settings = new Dictionary<string,object>();
		settings.Add("useSceneObjects", true);
		settings.Add("removeSelf", true);
		settings.Add("allowNone", true);
		AddProperty("Object", 						new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_obj", null, settings));
		AddAction ("SetObject", 					new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_set_obj", null, settings));
		AddCondition("IsFollowingObject", 			new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_is_obj", null, settings));
		
		Dictionary<string,object> speedSettings = new Dictionary<string,object>();
		speedSettings.Add("lowerBound", 0.1f);
		speedSettings.Add("upperBound", 7.072f );
		speedSettings.Add("stepSize", 0.01f);
		speedSettings.Add("units", "m/s");
		// Names SpeedMathFunc below by string, so renaming that method breaks the link.
		speedSettings.Add("mathFunc", "SpeedMathFunc");
		AddProperty("Speed", 						new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_speed", 0.5f, speedSettings));
		AddAction ("SetSpeed", 						new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_speed", 0.5f, speedSettings));
		AddCondition("IsSpeedGreaterThan", 			new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_gr_speed", null, speedSettings));
		AddCondition("IsSpeedLessThan", 			new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_ls_speed", null, speedSettings));
		
		AddProperty("Rotate", 						new KProperty(KProperty.KPropertyGUI.Bool,  	behaviorName, "lbl_dsp_rotate", false));
		AddAction ("SetRotate", 					new KProperty(KProperty.KPropertyGUI.Bool,  	behaviorName, "lbl_dsp_set_rotate", false));
		AddCondition("DoesRotate", 					new KProperty(KProperty.KPropertyGUI.Bool, 	behaviorName, "lbl_dsp_rotate", null));

		AddProperty("Physics", 						new KProperty(KProperty.KPropertyGUI.Bool, 	behaviorName, "lbl_dsp_physics", false));
		
		Dictionary<string,object> directionSettings = new Dictionary<string,object>();
		directionSettings.Add("listMembers", new string[] {"Towards", "Away"});
		AddProperty("Direction", 					new KProperty(KProperty.KPropertyGUI.List,  	behaviorName, "lbl_dsp_movement", "Towards", directionSettings));
		AddAction ("SetDirection", 					new KProperty(KProperty.KPropertyGUI.List,  	behaviorName, "lbl_dsp_set_movement", "Towards", directionSettings));
		AddCondition("IsDirection", 					new KProperty(KProperty.KPropertyGUI.List,  	behaviorName, "lbl_dsp_movement", null, directionSettings));

		Dictionary<string,object> directionsSettings = new Dictionary<string,object>();
		directionsSettings.Add("listMembers", new string[] {"All Directions", "Up/Down, Left/Right", "Left & Right", "Up & Down"});
		AddProperty("Directions", 					new KProperty(KProperty.KPropertyGUI.List,  	behaviorName, "lbl_dsp_dir", "All Directions", directionsSettings));
		AddAction ("SetDirections", 					new KProperty(KProperty.KPropertyGUI.List,  	behaviorName, "lbl_dsp_set_dir", "All Directions", directionsSettings));
		AddCondition("IsDirections", 					new KProperty(KProperty.KPropertyGUI.List,  	behaviorName, "lbl_dsp_dir", null, directionsSettings));

		Dictionary<string,object> zoneSettings = new Dictionary<string,object>();
		zoneSettings.Add("lowerBound", 0.1f);
		zoneSettings.Add("upperBound", 50.0f );
		zoneSettings.Add("stepSize", 0.05f);
		zoneSettings.Add("units", "m");
		zoneSettings.Add("infinite", true);
		AddProperty("Active Zone", 						new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_active_zone", 10.0f, zoneSettings));
		AddAction ("SetActiveZone", 					new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_active_zone", 10.0f, zoneSettings));
		AddCondition("IsActiveZoneGreaterThan", 			new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_active_gr", null, zoneSettings));
		AddCondition("IsActiveZoneLessThan", 			new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_active_ls", null, zoneSettings));

		AddProperty("Inactive Zone", 						new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_inactive_zone", 0.25f, zoneSettings));
		AddAction ("SetInactiveZone", 					new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_inactive_zone", 0.25f, zoneSettings));
		AddCondition("IsInactiveZoneGreaterThan", 			new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_inactive_gr", null, zoneSettings));
		AddCondition("IsInactiveZoneLessThan", 			new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_inactive_ls", null, zoneSettings));
	
		sceneCamera = GameObject.Find ("_Scene UI Root (2D)/Scene Camera");
	}

	/// <summary>
	/// Squares the value going one way and takes the square root going back, so the two calls undo
	/// each other for non-negative values: 0.5 gives 0.25, and 0.25 with inverse gives 0.5.
	/// </summary>
	public float SpeedMathFunc (float value, bool inverse)
	{
		if(inverse) {
			return Mathf.Sqrt(value);
		} else {
			return Mathf.Pow(value, 2.0f);
		}
	}

	/// <summary>
	/// Of all the properties, only "Active" is handled here.
	/// </summary>
	public override void PropertyUpdated (string propertyName)
	{
		// Without physics Update stops writing velocity once inactive, so the body is stopped here.
		if(propertyName == "Active" && behaviorRunning && !(bool)GetProperty("Active").value && !(bool)GetProperty("Physics").value) {
			GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		}
	}
	
	#region Runtime toggling logic
	protected override void RuntimeToggledLogic ()
	{
		// Stops the physics engine from turning the body, so Orientated is the only thing that
		// changes its facing.
		GetComponent<Rigidbody2D>().freezeRotation = true;
	}
	# endregion

	/// <summary>
	/// Turns the object so its up axis points along the body's velocity. This is called from Update
	/// before this frame's velocity is written, so it follows last frame's motion. The blend step
	/// is capped at 1: speed 0.5 with deltaTime 0.02 gives 10 * 0.5 * 0.02 = 0.1, which covers a
	/// tenth of the remaining angle each frame.
	/// </summary>
	private void Orientated ()
	{
		float speedVal = 10 * (float)GetProperty("Speed").value;
		Quaternion velocityRot = Quaternion.LookRotation (Vector3.forward, GetComponent<Rigidbody2D>().velocity);
		float step = Mathf.Min (speedVal * Time.deltaTime, 1);
		
 		transform.rotation = Quaternion.Lerp (transform.rotation, velocityRot, step);

	}

	// Update is called once per frame
	void Update ()
	{

		// Clearing this first means the early returns below leave no stale force for FixedUpdate
		// to apply.
		translateVector = Vector3.zero;

		if(!behaviorRunning || !(bool)GetProperty("Active").value) {
			return;
		}

		// Resolves the target by its stored name on every frame. A missing or unset target returns
		// null and stops this frame's work.
		KObject followObject = KBaseEnviromentManager.GetInstance().GetObject((string)GetProperty("Object").value);
		if(followObject == null) {
			return;
		}

		// When the two layers differ, each position is projected to the screen through the camera
		// for its own layer, then both are brought back through Camera.main, so the offset is
		// measured in one space.
		if (gameObject.layer != followObject.gameObject.layer) {

			Vector3 curr;
			// Convert to screen space
			if (gameObject.layer == KConstants.SceneDefaultLayer || gameObject.layer == 11 || gameObject.layer == 12) {
				curr = Camera.main.WorldToScreenPoint (transform.position);
			} else {
				 curr = sceneCamera.GetComponent<Camera>().WorldToScreenPoint (transform.position);
			}

			Vector3 target;
			// Convert to screen space
			if (followObject.gameObject.layer == KConstants.SceneDefaultLayer || followObject.gameObject.layer == 11 || followObject.gameObject.layer == 12) {
				target = Camera.main.WorldToScreenPoint (followObject.gameObject.transform.position);
			} else {
				target = sceneCamera.GetComponent<Camera>().WorldToScreenPoint (followObject.gameObject.transform.position);
			}

			// Convert the objects back to UI world space
			curr = Camera.main.ScreenToWorldPoint (curr);
			target = Camera.main.ScreenToWorldPoint (target);
			translateVector = target - curr;
		} else {
			// Update the move on to the next object,
			translateVector = followObject.gameObject.transform.position - transform.position;
		}

		// Limits movement to one axis or the dominant one. With "Up/Down, Left/Right", an offset
		// of (3, -5) becomes (0, -5). On a tie the x part is the one cleared.
		if((string)GetProperty("Directions").value == "Left & Right") {
			translateVector.y = 0;
		}
		if((string)GetProperty("Directions").value == "Up & Down") {
			translateVector.x = 0;
		}
		if((string)GetProperty("Directions").value == "Up/Down, Left/Right") {
			if(Mathf.Abs(translateVector.x) > Mathf.Abs(translateVector.y)) {
				translateVector.y = 0;
			} else {
				translateVector.x = 0;
			}
		}
		
		// Both zones are scaled by 10, like the speed below. The checks compare each axis
		// separately, so the zones are boxes rather than circles. With the defaults (2.5 and 100),
		// an offset of (50, 3) is outside the inactive box because x is 50, and inside the active
		// box, so the object moves.
		float followActiveDistance = (float)GetProperty("Active Zone").value * 10.0f;
		float followInactiveDistance = (float)GetProperty("Inactive Zone").value * 10.0f;

		if(Mathf.Abs(translateVector.x) < followInactiveDistance && Mathf.Abs(translateVector.y) < followInactiveDistance) {
			translateVector = Vector3.zero;
		} else if(Mathf.Abs(translateVector.x) < followActiveDistance && Mathf.Abs(translateVector.y) < followActiveDistance) {
			float speed = (float)GetProperty ("Speed").value;
			
            // Direction is kept and the length set to Speed. After the later multiply by 10, a
            // speed of 0.5 gives a vector of length 5.
            translateVector = translateVector.normalized * speed;
			
			// "Away" flips the vector, so the object flees along the same line it would otherwise
			// approach on.
			if((string)GetProperty("Direction").value == "Away") {
				translateVector *= -1;
			}

            if ((bool)GetProperty ("Rotate").value)
				Orientated();
		} else {
			// Beyond the active box, the object stops steering toward the target.
			translateVector = Vector3.zero;
		}
		
		translateVector *= 10.0f;

		if(!(bool)GetProperty("Physics").value) {
			// Without physics the velocity is overwritten every frame, so collisions and outside
			// forces have no lasting effect.
			gameObject.GetComponent<Rigidbody2D> ().velocity = translateVector;
		} else {
			// In physics mode Update never applies translateVector. It eases the existing velocity
			// toward zero over about one second, while FixedUpdate supplies the push.
			float walkDeaccelerationTime = 1;
			
			Vector3 tempVelocityVec = GetComponent<Rigidbody2D>().velocity;
 			tempVelocityVec.x = Mathf.SmoothDamp(GetComponent<Rigidbody2D>().velocity.x, 0, ref walkDeaccelerationVolx, walkDeaccelerationTime);
 			tempVelocityVec.y = Mathf.SmoothDamp(GetComponent<Rigidbody2D>().velocity.y, 0, ref walkDeaccelerationVoly, walkDeaccelerationTime);
			GetComponent<Rigidbody2D>().velocity = tempVelocityVec;
		}
	}

	// Update is called once per physics frame
	void FixedUpdate ()
	{
		// Applies the force only in physics mode, using whatever translateVector the latest Update
		// left.
		if(!behaviorRunning) {
			return;
		}

		if((bool)GetProperty("Physics").value) {
			gameObject.GetComponent<Rigidbody2D>().AddForce(translateVector);
		}
	}
	
	#region Effects / Conditions
	// Effect
	public void SetObject(KSceneObject obj) {
		// Stores only the name. Update resolves it again each frame, so a renamed object stops
		// being followed.
		SetProperty("Object", obj.Name);
	}
	
	// Effect
	public void SetDirection(string dir) {
		SetProperty("Direction", dir);
	}
	
	// Effect
	public void SetDirections(string dir) {
		SetProperty("Directions", dir);
	}
	
	// Effect
	public void SetActive(bool b) {
		SetProperty("Active", b);
	}
	
	// Effect
	public void SetSpeed(float f) {
		SetProperty("Speed", f);
	}
	
	// Effect
	public void SetRotate(bool b) {
		SetProperty("Rotate", b);
	}
	
	// Effect
	public void SetActiveZone(float f) {
		SetProperty("Active Zone", f);
	}
	
	// Effect
	public void SetInactiveZone(float f) {
		SetProperty("Inactive Zone", f);
	}
	
	// Condition
	public bool IsFollowingObject(KSceneObject obj) {
		// Returns false when no target is set or no object with the stored name exists. Otherwise
		// it compares the resolved object with obj.
		KSceneObject followObject = (KSceneObject)KBaseEnviromentManager.GetInstance().GetObject((string)GetProperty("Object").value);
		if(followObject == null) {
			return false;
		}
		return followObject == obj;
	}

	// Condition
	public bool IsActive(bool b) {
		return (bool)GetProperty("Active").value == b;
	}
	
	// Condition
	public bool DoesRotate(bool b) {
		return (bool)GetProperty("Rotate").value == b;
	}
	
	// Condition
	public bool IsSpeedGreaterThan(float f) {
		// The comparison is strict, so a speed equal to f fails both this check and
		// IsSpeedLessThan.
		return (float)GetProperty("Speed").value > f;
	}
	
	// Condition
	public bool IsSpeedLessThan(float f) {
		return (float)GetProperty("Speed").value < f;
	}

	// Condition
	public bool IsDirections(string s) {
		// string.Equals is ordinal and case-sensitive, so the argument must match a list member
		// exactly.
		return ((string)GetProperty("Directions").value).Equals(s);
	}

	// Condition
	public bool IsDirection(string s) {
		return ((string)GetProperty("Direction").value).Equals(s);
	}

	// Condition
	public bool IsActiveZoneGreaterThan(float f) {
		// Compares the raw slider value, not the value scaled by 10 that Update uses.
		return (float)GetProperty("Active Zone").value > f;
	}
	
	// Condition
	public bool IsActiveZoneLessThan(float f) {
		return (float)GetProperty("Active Zone").value < f;
	}

	// Condition
	public bool IsInactiveZoneGreaterThan(float f) {
		return (float)GetProperty("Inactive Zone").value > f;
	}
	
	// Condition
	public bool IsInactiveZoneLessThan(float f) {
		return (float)GetProperty("Inactive Zone").value < f;
	}
	# endregion
}
