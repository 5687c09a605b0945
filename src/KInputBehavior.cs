/*
 * Samples the keys that the event manager reports as in use once per frame and answers queries
 * about them, and also reads the scroll wheel, joystick axes and joystick buttons straight from
 * Unity's Input. RuntimeToggledLogic fetches that key list and picks the first connected joystick;
 * until it has run, Update returns early and the key lists stay empty. Update rebuilds three lists
 * each frame: keys held, keys that went down and keys that went up. The Key and Click methods only
 * search those lists, so they answer for the latest Update, not the live input state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class KInputBehavior : KBehavior {

	/// <summary>
	/// Keys held during the last Update; KeyPressed and Clicked search it.
	/// </summary>
	private List<KeyCode> keysPressed;
	private List<KeyCode> keysPressedDown;
	private List<KeyCode> keysPressedUp;
	/// <summary>
	/// Update checks only these keys, so a key missing from this list always reads as not pressed,
	/// held, down or up.
	/// </summary>
	private List<KeyCode> keyCodesToCheck;

	private string[] joysticks;
	private string activeJoystick;
	/// <summary>
	/// A JoyAxis reading must exceed this in the asked direction; for example 0.005 counts as
	/// centred and 0.02 as pushed.
	/// </summary>
	private float deadZone = 0.01f;

	/// <summary>
	/// Controller names matched in order against the active joystick's name; the first match
	/// decides the button name suffix.
	/// </summary>
	private List<string> supportedJoysticks = new List<string>(4) {"Xbox 360", "Xbox One", "PLAYSTATION(R)3","PLAYSTATION(R)4"};
	
	protected override void BehaviorSetup() {

		attributeMask = BehaviorAttribute.ObjectBase;

		behaviorName = "Input";
		behaviorClassName = "KInputBehavior";

		version = new int[] {2, 0, 0};

		AddCategoryIcon("Keyboard", "Behaviors/b_rotate.png");
		AddCategoryIcon("Mouse", "Behaviors/b_rotate.png");

		keysPressed = new List<KeyCode>();
		keysPressedDown = new List<KeyCode>();
		keysPressedUp = new List<KeyCode>();
	}

	protected override void RuntimeToggledLogic() {
		keyCodesToCheck = KEventManager.GetInstance().EventKeys();

		joysticks = Input.GetJoystickNames();

		// Only the first reported joystick is used; with none, activeJoystick is empty and every
		// Joy button query returns false.
		if(joysticks != null && joysticks.Length > 0)
			activeJoystick = joysticks[0];
		else
			activeJoystick = string.Empty;
	}

	private void Update() {

		// While stopped, the lists keep whatever the last running frame put in them.
		if(!behaviorRunning)
			return;
		
		if (keyCodesToCheck == null || keyCodesToCheck.Count == 0)
			return;

		// Clearing first makes each list describe one frame: a held key is added again every
		// frame, while down and up entries last for a single frame.
		keysPressed.Clear();
		keysPressedDown.Clear();
		keysPressedUp.Clear();
		
		foreach (KeyCode key in keyCodesToCheck) {
			if(Input.GetKey(key))
				keysPressed.Add(key);
			if(Input.GetKeyDown(key))
				keysPressedDown.Add(key);
			if(Input.GetKeyUp(key))
				keysPressedUp.Add(key);
		}
	}

	private bool TestForInput(KeyCode key, List<KeyCode> keys) {

		foreach (KeyCode code in keys) {
			if(code == key)
				return true;
		}

		return false;
	}

	public bool KeyPressed (KeyCode key) {
		return TestForInput(key, keysPressed);
	}

	public bool KeyDown (KeyCode key) {
		return TestForInput(key, keysPressedDown);
	}

	public bool KeyUp (KeyCode key) {
		return TestForInput(key, keysPressedUp);
	}
	
	/// <summary>
	/// Mouse buttons are KeyCodes as well, so the click queries read the same lists as the key
	/// queries.
	/// </summary>
	public bool Clicked (KeyCode key) {
		return TestForInput(key, keysPressed);
	}

	public bool ClickDown (KeyCode key) {
		return TestForInput(key, keysPressedDown);
	}

	public bool ClickUp (KeyCode key) {
		return TestForInput(key, keysPressedUp);
	}

	public bool ScrollUp(float sensitivity) {
		// Strictly greater, so with sensitivity 0.1 a wheel delta of 0.1 is false and 0.2 is true.
		return Input.GetAxis("Mouse ScrollWheel") > sensitivity;
	}

	public bool ScrollDown(float sensitivity) {
		return Input.GetAxis("Mouse ScrollWheel") < -sensitivity;
	}

	public bool JoyAxis(string dir) {

		// Only these four exact strings are recognised; any other direction returns false.
		if(dir.Equals("Horizontal Positive"))
			return Input.GetAxis("HorizontalAxis") > deadZone;
		else if(dir.Equals("Horizontal Negative"))
			return Input.GetAxis("HorizontalAxis") < - deadZone;
		else if(dir.Equals("Vertical Positive"))
			return Input.GetAxis("VerticalAxis") > deadZone;
		else if(dir.Equals("Vertical Negative"))
			return Input.GetAxis("VerticalAxis") < - deadZone;

		return false;
	}

	public bool JoyPressed(string button) {

		if(!string.IsNullOrEmpty(activeJoystick)) {
			for (int i = 0; i < supportedJoysticks.Count; i++) {
				// Case-insensitive substring match; the queried input name is the button followed
				// by the matched name with its spaces removed, for example "Fire" with "Ab Cd"
				// gives "FireAbCd", which must exist in the project's input settings.
				if(activeJoystick.ToUpper().Contains(supportedJoysticks[i].ToUpper()))
					return Input.GetButton(string.Format("{0}{1}", button, supportedJoysticks[i].Replace(" ", string.Empty)));
			}
		}

		return false;
	}

	public bool JoyDown(string button) {
		
		if(!string.IsNullOrEmpty(activeJoystick)) {
			for (int i = 0; i < supportedJoysticks.Count; i++) {
				if(activeJoystick.ToUpper().Contains(supportedJoysticks[i].ToUpper()))
					return Input.GetButtonDown(string.Format("{0}{1}", button, supportedJoysticks[i].Replace(" ", string.Empty)));
			}
		}
		
		return false;
	}

	public bool JoyUp(string button) {
		
		if(!string.IsNullOrEmpty(activeJoystick)) {
			for (int i = 0; i < supportedJoysticks.Count; i++) {
				if(activeJoystick.ToUpper().Contains(supportedJoysticks[i].ToUpper()))
					return Input.GetButtonUp(string.Format("{0}{1}", button, supportedJoysticks[i].Replace(" ", string.Empty)));
			}
		}
		
		return false;
	}
}
