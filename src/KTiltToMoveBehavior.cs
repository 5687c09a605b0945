using System.Collections.Generic;
using UnityEngine;
using GalnoVo;

/// <summary>
/// Moves a 2D rigidbody from device tilt; with "Physics" off it sets velocity each frame, with it
/// on it adds force in FixedUpdate.
/// </summary>
public class KTiltToMoveBehavior : KBehavior
{
	Vector3 accelerometerOffsetVector;
	Vector3 translateVector;
	protected override void BehaviorSetup()
	{
		behaviorName = "Tilt To Move";

		attributeMask = BehaviorAttribute.AdditionalFunctionality;

		behaviorClassName = "KTiltToMoveBehavior";

		version = new int[] { 2, 0, 0 };
		physicsEnabled = true;

		AddCategoryIcon(behaviorName, "Behaviors/b_tilt.png");

		AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true));
		AddAction("SetActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true));
		AddCondition("IsActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", null));

		Dictionary<string, object> deviceOrientationLists = new Dictionary<string, object>();
		deviceOrientationLists.Add("listMembers", new string[] { "Facing up", "Tilted towards user" });

		KProperty prop = new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_dev_orient", "Facing up",
																	deviceOrientationLists);
		AddProperty("Device Orientation", prop);

		Dictionary<string, object> movementDirectionLists = new Dictionary<string, object>();
		movementDirectionLists.Add("listMembers", new string[] { "All Directions", "Up/Down, Left/Right", "Left & Right", "Up & Down", "None" });

		AddProperty("Movement Directions", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_move_dir", "All Directions",
																			movementDirectionLists));
		AddAction("SetDirections", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_set_move_dir", "All Directions",
																			movementDirectionLists));
		AddCondition("IsDirections", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_dir", null,
																			movementDirectionLists));

		AddProperty("Affects Orientation", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_affect_orient", true));
		AddAction("SetAffectsOrientation", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_affect_orient", true));
		AddCondition("DoesAffectOrientation", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_is_affect_orient", null));

		prop = new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_physics", false);
		AddProperty("Physics", prop);



		Dictionary<string, object> speedSliderParams = new Dictionary<string, object>();
		speedSliderParams.Add("lowerBound", 0.1f);
		// The slider passes through SpeedMathFunc, so the inspector scale and the stored speed
		// differ by a square or a square root.
		speedSliderParams.Add("upperBound", 7.072f);
		speedSliderParams.Add("stepSize", 0.01f);
		speedSliderParams.Add("units", "m/s");
		speedSliderParams.Add("mathFunc", "SpeedMathFunc");
		AddProperty("Speed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_speed", 0.5f, speedSliderParams));
		AddAction("SetSpeed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_speed", 0.5f, speedSliderParams));
		AddCondition("IsSpeedGreaterThan", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_gr_speed", null, speedSliderParams));
		AddCondition("IsSpeedLessThan", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_ls_speed", null, speedSliderParams));
	}
	/// <summary>
	/// Maps between slider position and stored speed: inverse gives the square root, otherwise the
	/// square. Example: 2 squared is 4, and the square root of 4 is 2.
	/// </summary>
	public float SpeedMathFunc(float value, bool inverse)
	{
		if (inverse) {
			return Mathf.Sqrt(value);
		} else {
			return Mathf.Pow(value, 2.0f);
		}
	}

	protected override void RuntimeToggledLogic()
	{
		if (behaviorRunning)
		{
			// Rotation is frozen so that only UpdateAngle turns the object, not collisions.
			GetComponent<Rigidbody2D>().freezeRotation = true;
			// The tilt at start is kept as the neutral pose; only "Tilted towards user" subtracts
			// it.
			accelerometerOffsetVector = Input.acceleration;
		}
	}

	private Vector3 deadZone = new Vector3(0.1f, 0.1f, 0.1f);

	public override void PropertyUpdated(string propertyName)
	{
		// Without physics Update stops writing velocity once inactive, so the body is stopped here.
		if (propertyName == "Active" && behaviorRunning && !(bool)GetProperty("Active").value && !(bool)GetProperty("Physics").value)
			GetComponent<Rigidbody2D>().velocity = Vector2.zero;
	}

	private void UpdateAngle() {
		if (translateVector == Vector3.zero) return;

		// The turn rate is ten times the stored speed, and the lerp step is capped at 1 so a long
		// frame snaps to the target instead of overshooting.
		float speed = 10 * (float)GetProperty("Speed").value;

		// Adding and then subtracting the position leaves only translateVector, which gives the
		// facing direction in the XY plane.
		Quaternion rotation = Quaternion.LookRotation(Vector3.forward, transform.position + translateVector - transform.position);
		float step = Mathf.Min(speed * Time.deltaTime, 1);

		transform.rotation = Quaternion.Lerp(transform.rotation, rotation, step);
	}

	private void Update()
	{
		if (!behaviorRunning || !(bool)GetProperty("Active").value) return;

		// Cleared every frame so that no stale tilt carries over once the device is flat.
		translateVector = Vector3.zero;
		if (((string)GetProperty("Device Orientation").value).Equals("Facing up")) {
			Vector3 tmpVector = Input.acceleration;
			 translateVector = new Vector3(tmpVector.x, tmpVector.y, 0);
		 }
		 else {
			Vector3 tmpVector = Input.acceleration - accelerometerOffsetVector;
			// When the device is held towards the user, forward tilt shows up on z, so -z is used
			// as screen up.
			translateVector = new Vector3(tmpVector.x, -tmpVector.z, 0);
		}

		// Deal with deadzones
		translateVector.x = (Mathf.Abs(translateVector.x) > deadZone.x) ? translateVector.x : 0;
		// Tilt at or below 0.1 on an axis counts as none, which stops drift from sensor noise.
		translateVector.y = (Mathf.Abs(translateVector.y) > deadZone.y) ? translateVector.y : 0;

		// Apply speed
		float speed = (float)GetProperty("Speed").value;

		translateVector *= speed;

		// Single-axis modes also zero that axis of the live velocity, so physics forces cannot
		// push the object off the allowed line.
		if (GetProperty("Movement Directions").value.Equals("Left & Right")) {
			translateVector.y = 0;

			Vector3 vel = gameObject.GetComponent<Rigidbody2D>().velocity;
			vel.y = 0;
			gameObject.GetComponent<Rigidbody2D>().velocity = vel;
		}
		else if (GetProperty("Movement Directions").value.Equals("Up & Down")) {
			translateVector.x = 0;

			Vector3 vel = gameObject.GetComponent<Rigidbody2D>().velocity;
			vel.x = 0;
			gameObject.GetComponent<Rigidbody2D>().velocity = vel;
		}
		else if (GetProperty("Movement Directions").value.Equals("Up/Down, Left/Right")) {
			// The "Up/Down, Left/Right" mode keeps only the stronger axis; on a tie, x is dropped.
			if (Mathf.Abs(translateVector.x) > Mathf.Abs(translateVector.y)) {
				translateVector.y = 0;
			}
			else {
				translateVector.x = 0;
			}
		}

		// Final scale: for "Facing up" with speed 0.5 and a tilt x of 0.4, velocity x becomes 0.4
		// × 0.5 × 10 = 2.
		translateVector *= 10;

		// Update the speed facing
		if ((bool)GetProperty("Affects Orientation").value) UpdateAngle();

		// Cleared after UpdateAngle, so "None" still turns the object towards the tilt but never
		// moves it.
		if (GetProperty("Movement Directions").value.Equals("None")) translateVector = Vector3.zero;

		if (!(bool)GetProperty("Physics").value) {
			GetComponent<Rigidbody2D>().velocity = translateVector;
		}
	}

	private void FixedUpdate()
	{
		if (!behaviorRunning) return;

		// Repeated in the physics step because AddForce and collisions can bring back the locked
		// axis between frames.
		if (GetProperty("Movement Directions").value.Equals("Left & Right")) {
			Vector3 vel = gameObject.GetComponent<Rigidbody2D>().velocity;
			vel.y = 0;
			gameObject.GetComponent<Rigidbody2D>().velocity = vel;
		}
		else if (GetProperty("Movement Directions").value.Equals("Up & Down")) {
			Vector3 vel = gameObject.GetComponent<Rigidbody2D>().velocity;
			vel.x = 0;
			gameObject.GetComponent<Rigidbody2D>().velocity = vel;
		}

		// translateVector comes from the latest Update; it is applied as force on each physics
		// step while active, as Update stops refreshing it once inactive.
		if ((bool)GetProperty("Physics").value && (bool)GetProperty("Active").value) {
			GetComponent<Rigidbody2D>().AddForce(translateVector);
		}
	}

	/// ACTIONS AND CONDITIONS

	/**
		* Assigns the speed of this behavior
		* @param f
		* sets the speed of the behavior
		*/
	public void SetSpeed(float f)
	{
		SetProperty("Speed", f);
	}

	/**
		* Assigns the direction(s) the behavior can move in
		* @param dir
		* Directions the behavior may move in
		*/
	public void SetDirections(string dir)
	{
		SetProperty("Movement Directions", dir);
	}

	/**
		* If true, the behavior can affect the object's orientation
		* @param b
		* Sets the status of the orientation property
		*/
	public void SetAffectsOrientation(bool b)
	{
		SetProperty("Affects Orientation", b);
	}

	public void SetActive(bool b) {
		SetProperty("Active", b);
	}

	public bool IsActive(bool b) {
		return (bool)GetProperty("Active").value == b;
	}

	/**
	 * Returns whether the behavior affects the orientation of the object or not
	 * @param b
	 * True if the behavior is set to orient the object, false if it does not affect orientation
	 * @return
	 * True if the behavior is true, false if it is not
	 */
	public bool DoesAffectOrientation(bool b)
	{
		return (bool)GetProperty("Affects Orientation").value == b;
	}

	/**
	 * Function to check if the speed of the behavior is greater than the specified speed
	 * @param f
	 * The speed to be checked against
	 * @return
	 * Returns true if the current speed is greater than f, false if not
	 */
	public bool IsSpeedGreaterThan(float f)
	{
		return (float)GetProperty("Speed").value > f;
	}

	/**
	 * Function to check if the speed of the behavior is less than the specified speed
	 * @param f
	 * The speed to be checked against
	 * @return
	 * Returns true if the current speed is less than f, false if not
	 */
	public bool IsSpeedLessThan(float f)
	{
		return (float)GetProperty("Speed").value < f;
	}

	/**
	 * Checks to see if the movement directions of the behavior matches the specified
	 * string
	 * @param s
	 * String value for the directions
	 * @return
	 * True if s matches the movement directions, false if not
	 */
	public bool IsDirections(string s)
	{
		// Plain string equality, so the value has to match a list member exactly, including case.
		return ((string)GetProperty("Movement Directions").value).Equals(s);
	}
}
