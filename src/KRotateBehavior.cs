/*
 * Spins the object about the Z axis at a speed given in revolutions per minute, in the direction
 * chosen by "direction", while the behavior runs and "Active" is on. The Set, Increase and
 * Decrease actions and the Is conditions all read or write the same three properties, which
 * FixedUpdate reads on each physics step.
 */
using UnityEngine;
using System.Collections.Generic;

public class KRotateBehavior : KBehavior {

	protected override void BehaviorSetup ()
	{
		behaviorName = "Rotate";
		attributeMask = BehaviorAttribute.AdditionalFunctionality;

		behaviorClassName = "KRotateBehavior";
		version = new int[] {2, 0, 0};

		AddCategoryIcon (behaviorName, "Behaviors/b_rotate.png");

		AddProperty ("Active", new KProperty (KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true));
		AddAction ("SetActive", new KProperty (KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true));
		AddCondition ("IsActive", new KProperty (KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", null));

		Dictionary<string, object> speedPropParam = new Dictionary<string, object> ();
		speedPropParam.Add ("lowerBound", 1f);
		speedPropParam.Add ("upperBound", 22.36f);
		speedPropParam.Add ("stepSize", 0.01f);
		speedPropParam.Add ("units", "rpm");
		// 22.36 squared is about 500, the same cap IncreaseSpeed applies.
		speedPropParam.Add ("mathFunc", "SpeedMathFunc");

		AddProperty ("speed", new KProperty (KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_rpm", 60f, speedPropParam)); 
		AddAction ("SetSpeed", new KProperty (KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_rpm", 60f, speedPropParam)); 
		AddCondition ("IsSpeedGreaterThan", new KProperty (KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_rpm_gr", null, speedPropParam));
		AddCondition ("IsSpeedLessThan", new KProperty (KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_rpm_ls", null, speedPropParam));
		AddAction ("IncreaseSpeed", new KProperty (KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_inc_rpm", 60f, speedPropParam));
		AddAction ("DecreaseSpeed", new KProperty (KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_dec_rpm", 60f, speedPropParam));

		Dictionary<string, object> directionPropParam = new Dictionary<string, object> ();
		string[] directionPropOptions = { "Counter Clockwise", "Clockwise" };
		directionPropParam.Add ("listMembers", directionPropOptions);

		AddProperty ("direction", new KProperty (KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_dir", "Counter Clockwise", directionPropParam));
		AddAction ("SetDirection", new KProperty (KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_set_dir", "Counter Clockwise", directionPropParam));

	}

	/// <summary>
	/// Squares and rounds in one direction and takes the square root in the other, so 60 maps to
	/// about 7.75 and 7.75 maps back to 60.
	/// </summary>
	public float SpeedMathFunc (float value, bool inverse)
	{
		if (!inverse) {
			return Mathf.RoundToInt (Mathf.Pow (value, 2));
		} else {
			return Mathf.Sqrt (value);
		}
	}

	void FixedUpdate ()
	{
		if (!behaviorRunning || !(bool)GetProperty ("Active").value) {
			return;
		}

		// Multiplying rpm by 6 gives degrees per second, since one turn is 360 degrees in 60
		// seconds; 60 rpm is 360 degrees per second.
		float rotSpeed = (float)GetProperty ("speed").value * 6;
		if (rotSpeed == 0) {
			return;
		}

		if ((string)GetProperty ("direction").value == "Clockwise") {
			// Positive rotation about Z turns counter-clockwise, so clockwise negates it.
			rotSpeed *= (-1f);
		}

		transform.Rotate (Vector3.forward * rotSpeed * Time.fixedDeltaTime);
	}

	public void SetSpeed (float value)
	{
		SetProperty ("speed", value);
	}

	public void SetDirection (string dir)
	{
		SetProperty ("direction", dir);
	}

	public void SetActive (bool b)
	{
		SetProperty ("Active", b);
	}

	public void IncreaseSpeed (float value)
	{
		float currentSpeed = (float)GetProperty ("speed").value;
		currentSpeed += value;
		// Capped at 500 rpm, the square of the slider's upper bound.
		if (currentSpeed > 500) {
			currentSpeed = 500;
		}
		SetProperty ("speed", currentSpeed);
	}

	public void DecreaseSpeed (float value)
	{
		float currentSpeed = (float)GetProperty ("speed").value;
		currentSpeed -= value;
		// Floored at 1 rpm, the slider's lower bound.
		if (currentSpeed < 1) {
			currentSpeed = 1;
		}
		SetProperty ("speed", currentSpeed);
	}

	public bool IsActive (bool b)
	{
		// True when "Active" equals the given value, so one condition can test for either state.
		return (bool)GetProperty ("Active").value == b;
	}

	public bool IsSpeedGreaterThan (float f)
	{
		return (float)GetProperty ("speed").value > f; 
	}

	public bool IsSpeedLessThan (float f)
	{
		return (float)GetProperty ("speed").value < f;
	}
}
