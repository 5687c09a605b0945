using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using TMPro;


public class K8DirectionMoveBehavior : KBehavior 
{
	Vector2 moveVector;

	KVirtualJoystick joystick;

	Vector2 translateVector;
	Vector2 rawVector;

	const string LEFT_JOYSTICK = "Left Joystick (WASD)";
	const string RIGHT_JOYSTICK = "Right Joystick (Arrows)";

	const string PRESS_RIGHT = "Right is pressed";
	const string PRESS_LEFT = "Left is pressed";
	const string PRESS_UP = "Up is pressed";
	const string PRESS_DOWN = "Down is pressed";

	bool wasJoystickBeingDragged = false;

	protected override void BehaviorSetup()
	{
		attributeMask = BehaviorAttribute.AdditionalFunctionality;
		behaviorName = "Control Pad";
		behaviorClassName = "K8DirectionMoveBehavior";
		AddCategoryIcon (behaviorName, "Behaviors/b_8direction.png");
		version = new int[] {2,0,0};

		Dictionary<string, object> value = new Dictionary<string, object>();
		value.Add("lowerBound", .1f);
		value.Add("upperBound", 7.072f);
		value.Add("stepSize", .01f);
		value.Add("units", "m/s");
		value.Add("mathFunc", "SpeedMathFunc");
	    AddProperty("Speed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_speed", 2.5f, value));
		AddAction ("SetSpeed", new KProperty (KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_speed", 2.5f, value));
		AddCondition ("IsSpeedGreaterThan", new KProperty (KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_gr_speed", null, value));
		AddCondition ("IsSpeedLessThan", new KProperty (KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_ls_speed", null, value));


		Dictionary<string, object> dirValue = new Dictionary<string, object>();
		dirValue.Add("listMembers", new string[] {"All Directions", "Up/Down, Left/Right","Left & Right", "Up & Down"} );

		AddProperty("Directions", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_dir", "All Directions", dirValue));
		AddAction ("SetDirections", new KProperty (KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_set_dir", "All Directions", dirValue));
		AddCondition ("IsDirections", new KProperty (KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_dir", null, dirValue));

		AddProperty("Modify Angle", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_change_angle", false));
		AddAction ("SetModifyAngle", new KProperty (KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_angle", false));
		AddCondition ("IsModifyAngle", new KProperty (KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_change_angle", null));

		KProperty physics = new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_physics", false);
		AddProperty("Physics", physics);

		Dictionary<string, object> controlsValue = new Dictionary<string, object>();
		controlsValue.Add("listMembers", new string[] { LEFT_JOYSTICK, RIGHT_JOYSTICK, "None"} );
		KProperty defaultControls = new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_controls", LEFT_JOYSTICK, controlsValue);
		AddProperty("Default Controls", defaultControls);
		AddProperty("visibleWhenNotActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_visible", true));
		AddProperty("positionAtTouchLocation", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_center_touch", false));
		AddProperty("anyTouchActivatesControl", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_touch_any", true));

		Dictionary<string, object> scaleValue = new Dictionary<string, object>();
		scaleValue.Add("lowerBound", 1f);
		scaleValue.Add("upperBound", 2f);
		scaleValue.Add("stepSize", .01f);
		scaleValue.Add("units", " unit");

		AddProperty("scale", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_scale", 1f, scaleValue));

		AddProperty("JoystickActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_joy_active", true));
		AddCondition("IsJoystickActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_joy_active", null));
		AddAction("SetJoystickActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_joy_active" ));		
		AddProperty("Color", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_joy_color",Color.white));

		Dictionary<string, object> pressedValue = new Dictionary<string, object>();
		pressedValue.Add("listMembers", new string[] { PRESS_RIGHT, PRESS_LEFT, PRESS_UP, PRESS_DOWN} );
		AddCondition("DirectionPressed", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_dir_press", PRESS_RIGHT, pressedValue));
	}

	/// <summary>
	/// Slider mapping for "Speed". When inverse is true it turns the stored value into the slider
	/// position; otherwise it turns a slider position into the stored value.
	/// </summary>
	public float SpeedMathFunc(float value, bool inverse) 
	{
		if (inverse)
			return Mathf.Sqrt(value);
		
		// Speed is stored squared: the slider shows sqrt(Speed) and writes back its square. A
		// slider reading of 2 stores 4, and the top bound 7.072 stores about 50.
		return Mathf.Pow(value, 2);
	}


	private KVirtualJoystick CreateJoystick() {
		GameObject joy = Instantiate(Resources.Load("Editor Prefabs/VirtualJoystick")) as GameObject;
		joy.transform.parent = KBaseEnviromentManager.GetInstance ().UIObjects.transform;
		// Layer 8 must match the layer the UI camera picks on, or touches will miss the pad.
		joy.layer = KConstants.SceneUILayer; // UI layer, for picking w the camera
		joy.name = (string)GetProperty("Default Controls").value;
		joy.GetComponent<Canvas>().worldCamera = KBaseEnviromentManager.GetInstance ().UIObjects.transform.parent.GetComponent<Camera>();
		TextMeshProUGUI text = joy.transform.FindDeepChild ("Text").GetComponent<TextMeshProUGUI> ();
		if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
			text.gameObject.SetActive(false);
		if((string)GetProperty("Default Controls").value == LEFT_JOYSTICK)
			text.text = "AWSD";
		else
			text.text = "ARROWS";
		// Kept inactive until SetupJoystick positions, scales and activates it.
		joy.SetActive (false); // turn off until we get to the correct start/stop point
		KVirtualJoystick vj = joy.GetComponent<KVirtualJoystick>();
		vj.Name = joy.name;
		return vj;
	}

	public override void PropertyUpdated(string propertyName)
	{
		if (propertyName == "Default Controls")
		{
			if (((string)this.GetProperty("Default Controls").value) != "None")
			{
				Transform t = KBaseEnviromentManager.GetInstance().UIObjects.transform.Find((string)this.GetProperty("Default Controls").value);
				// Joysticks are found under UIObjects by name, which is the chosen control label.
				// An existing one with that name is reused rather than a second one being created.
				// The previous joystick is released when the selection changes.
				if (t == null && joystick == null)
					joystick = CreateJoystick();
				else if(t != null && joystick == null)
					joystick = t.gameObject.GetComponent<KVirtualJoystick>();
				else if(t != null && !joystick.Name.Equals((string)this.GetProperty("Default Controls").value))
				{
					joystick.Release();
					joystick = t.gameObject.GetComponent<KVirtualJoystick>();
				}
				else if(!joystick.Name.Equals((string)this.GetProperty("Default Controls").value))
				{
					joystick.Release();
					joystick = CreateJoystick();
				}
			}
			else
			{
				// For "None" the old joystick is released, but the field keeps the reference.
				if(joystick != null)
					joystick.Release();
			}
		}else if(propertyName == "visibleWhenNotActive")
		{
			if(joystick != null)
				joystick.VisibleWhenNotActive = (bool)GetProperty("visibleWhenNotActive").value;
		}
		else if( propertyName == "positionAtTouchLocation")
		{
			if(joystick != null)
				joystick.PositionAtTouchLocation = (bool)GetProperty("positionAtTouchLocation").value;
		}
		else if( propertyName == "anyTouchActivatesControl")
		{
			if(joystick != null)
				joystick.AnyTouchActivatesControl = (bool)GetProperty("anyTouchActivatesControl").value;
		}
		else if(propertyName == "JoystickActive" && behaviorRunning)
		{
			if(joystick != null)
				joystick.gameObject.SetActive ((bool)GetProperty("JoystickActive").value);
			// Without physics Update stops writing velocity once inactive, so the body is stopped here.
			if(!(bool)GetProperty("JoystickActive").value && !(bool)GetProperty("Physics").value)
				GetComponent<Rigidbody2D> ().velocity = Vector2.zero;
		}
		else if (propertyName == "Color" && behaviorRunning)
		{
			// A null Color is reset to white first, because the cast below would throw on null.
			if (GetProperty ("Color").value == null)
				this.SetProperty ("Color", Color.white);
			if (joystick != null)
			{
				// opacity needs to be adjusted to match the smallstepsui background. oddly, the editor background is lighter color than our environment.
				if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
					joystick.SetColor((Color)GetProperty ("Color").value);
				else
				{
					Color c = (Color)GetProperty("Color").value;
					// On non-mobile platforms the chosen alpha is replaced with 0.5.
					c.a = .5f;
					joystick.SetColor(c);
				}
			}
		}
		else if(propertyName == "scale" && behaviorRunning)
		{
			if(joystick != null)
				joystick.transform.localScale = new Vector3(0.24f * (float)GetProperty("scale").value, 0.24f  * (float)GetProperty("scale").value, 1f );
		}
	}


	protected override void RuntimeToggledLogic()
	{
		// Rotation is frozen so collisions can't spin the body. Turning happens only through
		// UpdateAngle.
		GetComponent<Rigidbody2D>().freezeRotation = true;

		
		if(behaviorRunning)
		{
			if(joystick != null)
			{
				StartCoroutine(SetupJoystick());
			}
		}
		else
		{
			if(joystick != null)
			{
				joystick.gameObject.SetActive(false);
				// Touch-positioning is switched off on stop. SetupJoystick restores it from the
				// property on the next start.
				joystick.PositionAtTouchLocation = false;
			}
		}
	}

	// this is called from a start coroutine. I determined setting joystick and gameobject activity back and forth fixes a big
	// in that if you leave and come back to a stage the old joystick will dictate movement until you move the new one
	IEnumerator SetupJoystick()
	{
		// The off, wait, on sequence lets the object re-initialise. Without it, after leaving and
		// returning to a stage, a stale joystick keeps driving movement until the new one is
		// moved.
		joystick.gameObject.SetActive (false);
		yield return new WaitForFixedUpdate(); // wait a frame
		// Another pad may have released the shared joystick on switching its controls.
		if (joystick == null)
			PropertiesUpdated ();
		joystick.gameObject.SetActive (true);
		float ortSize = environmentManager.cameraBehavior.ViewportSize ();
		float propertyScale = (float)GetProperty ("scale").value;
		float origOrtSize = environmentManager.initialCameraOrthoSize * 10f; // joystick scale based on *10, as we converted ribbit from cameraOrthoSizeMultiple to actual orthoSize float.
		// this is used to help the joystick control size since orthosize is % of width which varies significantly across different aspect ratios
		float orientCoef = environmentManager.ViewportRect ().width;
		if (environmentManager.systemBehavior.Orientation.Equals ("Portrait") && Application.isMobilePlatform) {
			orientCoef /= Mathf.Max (Screen.width, Screen.height);
		} else {
			orientCoef /= Mathf.Min (Screen.width, Screen.height);
			// the landscape ipad never touches the bottom and won't have as much edge available
			if(environmentManager.systemBehavior.Orientation.Equals("Landscape"))
				orientCoef -= .24f; // joystick scale
		}

		// move the joystick depending on the control
		if((string)GetProperty("Default Controls").value == LEFT_JOYSTICK)
		{
			// The left pad pivots on its bottom-left corner and sits at negative x. The right pad
			// pivots bottom-right and sits at positive x. Both sit at the same fixed negative y.
			joystick.transform.localPosition = new Vector3(-ortSize/10.0f * orientCoef, -ortSize / 15.0f, 4f);
			joystick.GetComponent<RectTransform>().pivot = new Vector2(.0f, 0);
		}else
		{
			joystick.transform.localPosition = new Vector3(ortSize/10.0f * orientCoef, -ortSize / 15.0f, 4f);
			joystick.GetComponent<RectTransform>().pivot = new Vector2(1f, 0);
		}

		// ortSize/origOrtSize: scale joystick by current orthoSize compared to original ortho, then * propertyScale.
		// debugs: background size = 2.48. position = .4 from initial set point. -.8 and .8. posY is constant (doesn't vary w aspect ratio)
		// posX is multiplied by ortSize/10
		joystick.transform.localScale = new Vector3(0.24f * ortSize/origOrtSize * propertyScale, 0.24f  * ortSize/origOrtSize * propertyScale, 1f );
		joystick.VisibleWhenNotActive = (bool)GetProperty("visibleWhenNotActive").value;
		joystick.PositionAtTouchLocation = (bool)GetProperty("positionAtTouchLocation").value;
		joystick.gameObject.SetActive ((bool)GetProperty ("JoystickActive").value);
		if ((bool)GetProperty ("Physics").value) {
			// The fixed mass is set only when no KPhysicsBehavior is present, so that behavior's
			// own mass takes priority.
			if (gameObject.GetComponent<KPhysicsBehavior> () == null)
				gameObject.GetComponent<Rigidbody2D> ().mass = .3162278f;
		}
		// Set on every start, so the body always responds to velocity and forces while running.
		gameObject.GetComponent<Rigidbody2D> ().isKinematic = false;		
	}



	private void DefaultControlInput() 
	{
		float speed = (float)GetProperty("Speed").value;
		if(joystick != null)
		{
			if(joystick.Dragging)
			{
				// rawVector holds the unscaled axes. DirectionPressed compares them against 0.2,
				// which acts as a dead zone.
				rawVector = new Vector2(joystick.AxisX, joystick.AxisY);

				translateVector = new Vector2(speed * joystick.AxisX, speed * joystick.AxisY);
				wasJoystickBeingDragged = true;
			}
			else
			{
				// make it stop moving
				if(!(bool)GetProperty("Physics").value && wasJoystickBeingDragged)
				{
					GetComponent<Rigidbody2D> ().velocity = Vector2.zero;
					wasJoystickBeingDragged = false;
				}
			}
		}

		if((string)GetProperty("Default Controls").value == LEFT_JOYSTICK)
		{
			if (Input.GetKey (KeyCode.W))
			{
				translateVector += Vector2.up * speed;
				// rawVector records only the last key checked, in the order W, S, A, D, so D beats
				// A and A beats S. translateVector still sums every held key.
				rawVector = Vector2.up;
			}

			if (Input.GetKey (KeyCode.S))
			{
				translateVector += -Vector2.up * speed;
				rawVector = -Vector2.up;
			}

			if (Input.GetKey (KeyCode.A))
			{
				translateVector += -Vector2.right * speed;

				rawVector = -Vector2.right;
			}

			if (Input.GetKey (KeyCode.D))
			{
				translateVector += (Vector2.right) * speed;
				rawVector = Vector2.right;
			}

			if(!(bool)GetProperty("Physics").value)
			{
				// Without physics, velocity is set directly in Update and never decays, so
				// releasing any key stops the body. Keys still held push it again on the next
				// frame.
				if (Input.GetKeyUp (KeyCode.W) || Input.GetKeyUp (KeyCode.S) || Input.GetKeyUp (KeyCode.A) || Input.GetKeyUp (KeyCode.D))
					GetComponent<Rigidbody2D> ().velocity = Vector2.zero;
			}
		}
		else if((string)GetProperty("Default Controls").value == RIGHT_JOYSTICK)
		{
			if (Input.GetKey (KeyCode.UpArrow))
			{
				translateVector += Vector2.up * speed;
				rawVector = Vector2.up;
			}

			if (Input.GetKey (KeyCode.DownArrow))
			{
				translateVector += -Vector2.up * speed;
				rawVector = -Vector2.up;
			}

			if (Input.GetKey (KeyCode.LeftArrow))
			{
				translateVector += -Vector2.right * speed;
				rawVector = -Vector2.right;
			}

			if (Input.GetKey (KeyCode.RightArrow))
			{
				translateVector += Vector2.right * speed;
				rawVector = Vector2.right;
			}
			if(!(bool)GetProperty("Physics").value)
			{
				if (Input.GetKeyUp (KeyCode.UpArrow) || Input.GetKeyUp (KeyCode.DownArrow) || Input.GetKeyUp (KeyCode.LeftArrow) || Input.GetKeyUp (KeyCode.RightArrow))
					GetComponent<Rigidbody2D> ().velocity = Vector2.zero;
			}
		}		
	}

	// modifies angle to match move direction. changes based on speed value
	private void UpdateAngle ()
	{
		if (translateVector == Vector2.zero) {
			return;
		}

		// speed of turning
		float turnSpeed = (float)GetProperty ("Speed").value * 10f;
		 
		// Getting the angle of the move vector, converting it to degrees
		float angle = Mathf.Atan2(translateVector.y, translateVector.x) * Mathf.Rad2Deg;

		// Calling it target rotation
		Quaternion targetRotation = Quaternion.Euler (0, 0, angle - 90);

		// Lerp delta between the current rotation and the target rotation,
		// based on your turnSpeed variable and the elapsed time since the last frame
		float step = Mathf.Min(turnSpeed * Time.deltaTime, 1f);

		// Set rotation of our player object
		transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, step);
	}

	void Update ()
	{
		// When JoystickActive is false, keyboard input is ignored too, not just the on-screen pad.
		if (!behaviorRunning || !(bool)GetProperty("JoystickActive").value)
			return;


		// Both vectors are cleared every frame. Keys and joystick add into translateVector, so
		// holding opposite keys cancels out, and a joystick push plus a key adds both.
		translateVector = Vector2.zero;
		rawVector = Vector2.zero;
		DefaultControlInput();

		if(GetProperty("Directions").value.Equals("Left & Right"))
			translateVector.y = 0;
		if(GetProperty("Directions").value.Equals("Up & Down"))
			translateVector.x = 0;
		if(GetProperty("Directions").value.Equals("Up/Down, Left/Right"))
		{
			// On a tie the x component is dropped, so an exact diagonal becomes vertical movement.
			if(Mathf.Abs(translateVector.x ) > Mathf.Abs(translateVector.y))
				translateVector.y = 0;
			else 
				translateVector.x = 0;			
		}

		// Scaling happens after the direction limits, so the axis comparison below uses unscaled
		// values. With Speed 2.5 and the joystick fully right, the velocity comes out as (25, 0).
		translateVector *= 10f;
		if ((bool)GetProperty ("Modify Angle").value) {
			UpdateAngle ();
		}

		// A zero vector leaves velocity alone, so stopping depends on the key-up and drag-end
		// resets.
		if(!(bool)GetProperty("Physics").value && translateVector != Vector2.zero)
		{
			GetComponent<Rigidbody2D> ().velocity = translateVector;
			
		}
	}
	private void FixedUpdate()
	{
		if(!behaviorRunning)
			return;
		// translateVector is written in Update and read here, so the force uses the last Update's
		// value. Update returns early while JoystickActive is false, so no force is applied then.
		if((bool)GetProperty("Physics").value && (bool)GetProperty("JoystickActive").value)
		{
			GetComponent<Rigidbody2D> ().AddForce(translateVector);
			
		}
	}

	protected override void OnBehaviorRemoved()
	{
		if(joystick != null)
			joystick.Release();
	}

	//ACTION: SET SPEED
	public void SetSpeed (float f)
	{
		SetProperty ("Speed", f);
	}

	//ACTION: SET DIRECTIONS
	public void SetDirections(string dir)
	{
		print (dir);
		SetProperty ("Directions", dir);
	}

	//ACTION: SET MODIFY ANGLE
	public void SetModifyAngle(bool angle)
	{
		SetProperty ("Modify Angle", angle);
	}

	public void SetJoystickActive(bool b)
	{
		SetProperty ("JoystickActive", b);
	}

	//CONDITIONAL: IS JOYSTICK ACTIVE
	public bool IsJoystickActive(bool b)
	{
		return (bool)GetProperty ("JoystickActive").value == b;
	}


	//CONDITIONAL: IS MODIFY ANGLE
	public bool IsModifyAngle(bool b)
	{
		return (bool)GetProperty ("Modify Angle").value == b;
	}

	//CONDITIONAL: IS SPEED GREATER THAN
	public bool IsSpeedGreaterThan (float f)
	{
		return (float)GetProperty ("Speed").value > f;
	}


	//CONDITIONAL: IS SPEED LESS THAN
	public bool IsSpeedLessThan (float f)
	{
		return (float)GetProperty ("Speed").value < f;
	}

	//Conditional: is directions
	public bool IsDirections(string s)
	{
		return (string)GetProperty ("Directions").value == s;
	}

	//CONDITIONAL: DIRECTION PRESSED
	public bool DirectionPressed(string s)
	{
		switch (s) {
		case PRESS_RIGHT:
			return rawVector.x > .2f;
		case PRESS_LEFT:
			return rawVector.x < -.2f;
		case PRESS_UP:
			return rawVector.y > .2f;
		case PRESS_DOWN:
			return rawVector.y < -.2f;
		}

		// Any label outside the four PRESS_ constants counts as not pressed.
		return false;
	}

}
