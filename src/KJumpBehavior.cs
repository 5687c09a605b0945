/*
 * Makes a physics object jump when its key is pressed or its on-screen button is held, but only
 * while the ground rays found something underneath. FixedUpdate casts the ground and ceiling rays,
 * which set onGround, the landing flag and the touched object. Update reads input and turns the
 * one-shot start and finish flags into per-frame flags for the StartedJump and FinishedJump
 * conditions. The on-screen button is shared by name under the UI objects: choosing a key retains
 * it, and choosing "None" or removing the behavior releases it. Entering runtime starts
 * SetupButton, which waits one physics step and then places and sizes the button and maps the
 * control name to a key.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class KJumpBehavior : KBehavior {

	/// <summary>
	/// Either created from the prefab or found by name under the UI objects.
	/// </summary>
	private GameObject buttonGO;

	/// <summary>
	/// Set by SetupButton from the Default Control name.
	/// </summary>
	private KeyCode jumpKey;
	/// <summary>
	/// Object the ground rays found on the last physics step, or null; JumpedOn compares against
	/// it.
	/// </summary>
	private KObject collidedWithObject;

	/// <summary>
	/// One-shot flags set by Jump and CheckGround; Update moves them into the update flags and
	/// clears them, so each is seen for one Update.
	/// </summary>
	private bool startedJump = false;
	private bool isMidJump = false;
	private bool finishedJump = false;

	/// <summary>
	/// Read by the StartedJump and FinishedJump conditions and reset at the start of every Update.
	/// </summary>
	private bool updateStartedJump;
	private bool updateFinishedJump;

	private KButton button;

	/// <summary>
	/// Set on each physics step by CheckGround; jumps are refused while it is false.
	/// </summary>
	bool onGround = false;

	protected override void BehaviorSetup() {

		attributeMask = BehaviorAttribute.AdditionalFunctionality;

		behaviorName = "Jump";
		behaviorClassName = "KJumpBehavior";

		version = new int[] {2, 0, 0};

		physicsEnabled = true;

		AddCategoryIcon(behaviorName, "Behaviors/b_jump.png");

		KProperty value = new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_height", 50f); 		// Height jumping is set at

		AddProperty("SetHeight", value);
		AddAction("SetHeight", value);

		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("listMembers", new string[] {"Space", "Up Arrow", "Enter", "W", "None"});

		value = new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_controls", "Space", dict); 	// Descriptive list of controls

		AddProperty("Default Control", value);

		AddAction("Jump", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_jump"));

		// Perform a special dictionary for properties that need additional info

		dict = new Dictionary<string, object>();
		dict.Add("useSceneObjects", true);
		dict.Add("removeSelf", true);
		dict.Add("allowObjectGroups", true);

		AddCondition("JumpedOn", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_jumped", null, dict));

		AddCondition("StartedJump", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_jump_start"));
		AddCondition("FinishedJump", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_jump_finish"));
		AddCondition("TouchingGround", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_jump_touch"));

		AddProperty("Color", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_button_color", Color.white));

		AddProperty("ButtonActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_button_active", true));
		AddCondition("IsButtonActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_button_active", null));
		AddAction("SetButtonActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_button_active"));
	}

	/// <summary>
	/// Reuses a UI child named after the control if one exists; otherwise instantiates the prefab
	/// on the UI layer at scale 0.24. Either way the button is returned hidden.
	/// </summary>
	private KButton CreateJumpButton() {

		if(KBaseEnviromentManager.GetInstance().UIObjects.transform.Find((string)GetProperty("Default Control").value) == null) {
			buttonGO = Instantiate(Resources.Load("Editor Prefabs/AButton")) as GameObject;
			buttonGO.transform.parent = KBaseEnviromentManager.GetInstance().UIObjects.transform;

			buttonGO.layer = KConstants.SceneUILayer;

			buttonGO.transform.localScale = new Vector3(0.24f, 0.24f, 1f);

			buttonGO.name = (string)GetProperty("Default Control").value;

			// The canvas renders through the camera on the UI objects' parent.
			buttonGO.GetComponent<Canvas>().worldCamera = KBaseEnviromentManager.GetInstance().UIObjects.transform.parent.GetComponent<Camera>();
		} else
			buttonGO = KBaseEnviromentManager.GetInstance().UIObjects.transform.Find((string)GetProperty("Default Control").value).gameObject;

		KButton jumpButton = buttonGO.GetComponent<KButton>();

		jumpButton.name = buttonGO.name;
		buttonGO.SetActive(false);
		return jumpButton;
	}
	
	public override void PropertyUpdated(string propertyName) {

		if(propertyName == "Default Control") {
			if(!((string)GetProperty("Default Control").value).Equals("None")) {
				// An existing button with that name is shared and retained instead of creating
				// another; both branches are skipped when a button is already held.
				Transform buttonT = KBaseEnviromentManager.GetInstance().UIObjects.transform.Search((string)GetProperty("Default Control").value);
				
				if(buttonT == null && button == null) {
					button = CreateJumpButton();
					// Each retain here is paired with the Release on "None" or in
					// OnBehaviorRemoved.
					button.Retain();
				} else if(buttonT != null && button == null) {
					button = buttonT.gameObject.GetComponent<KButton>();
					button.Retain();
				}
			} else {
				// Choosing "None" releases the button and lets go of it, so a later key retains one
				// again.
				if(button != null) {
					button.Release();
					button = null;
				}
			}
		} else if(propertyName == "ButtonActive") {
			// Outside runtime the visibility is left to SetupButton, which applies ButtonActive at
			// its end.
			if(behaviorRunning) {
				if(button != null)
					button.gameObject.SetActive((bool)GetProperty("ButtonActive").value);
			}
		} else if(propertyName == "Color") {
			if(GetProperty("Color").value == null)
				SetProperty("Color", Color.white);

			if(button != null) {
				// Phones get the full color; other platforms force alpha to 0.5, so the button is
				// half transparent.
				if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
					button.UpdateColor((Color)GetProperty("Color").value);
				else  {
					Color tempColor = (Color)GetProperty("Color").value;
					tempColor.a = 0.5f;
					button.UpdateColor(tempColor);
				}
			}
		}
	}

	protected override void RuntimeToggledLogic() {

		if(behaviorRunning) {
			// Run as a coroutine so the setup can wait one physics step.
			StartCoroutine(SetupButton());
		} else {
			if(button != null)
				button.gameObject.SetActive(false);
		}
	}

	IEnumerator SetupButton() {
		// The button is hidden for one physics step and then shown before placement; with "None"
		// there is no button and only the body and key are set up.
		if(button != null)
			button.gameObject.SetActive(false);

		yield return new WaitForFixedUpdate();

		if(button != null) {
			button.gameObject.SetActive(true);

			KButton vcButton;

			// A new button is made if the game object is gone or has no KButton.
			if(buttonGO == null || buttonGO.GetComponent<KButton>() == null)
				vcButton = CreateJumpButton();
			else
				vcButton = buttonGO.GetComponent<KButton>();
		
			vcButton.name = buttonGO.name;

			// Scale follows the current view size against ten times the initial one, so
			// ViewportSize 100 with origOrtSize 50 gives scale 0.24 * 100 / 50 = 0.48.
			float ortSize = environmentManager.cameraBehavior.ViewportSize();
			float origOrtSize = environmentManager.initialCameraOrthoSize * 10f;
		
			// The viewport width is divided by the longer screen side in mobile portrait,
			// otherwise by the shorter side minus 0.24 in landscape; the result is the x offset in
			// units of ortSize / 10.
			float orientCoef = environmentManager.ViewportRect().width;

			if(environmentManager.systemBehavior.Orientation.Equals("Portrait") && Application.isMobilePlatform)
				orientCoef /= Mathf.Max(Screen.width, Screen.height);
			else {
				orientCoef /= Mathf.Min(Screen.width, Screen.height);

				if(environmentManager.systemBehavior.Orientation.Equals("Landscape"))
					orientCoef -= 0.24f;
			}

			// The button sits below centre by a fifteenth of the view size, for example -6.67 at
			// size 100, and 0.6 higher when the right arrow joystick exists.
			float yPos = -ortSize / 15f;

			Transform joyObjT = KBaseEnviromentManager.GetInstance().UIObjects.transform.Search("Right Joystick (Arrows)");

			if(joyObjT != null)
				yPos += 0.6f;

			// With the pivot at the bottom-right corner, localPosition sets where that corner
			// goes.
			buttonGO.GetComponent<RectTransform>().pivot = new Vector2(1, 0);

			buttonGO.transform.localPosition = new Vector3((ortSize / 10f) * orientCoef, yPos, 4f);
			buttonGO.transform.localScale = new Vector3(0.24f * ortSize / origOrtSize, 0.24f * ortSize / origOrtSize, 1f);

			TMPro.TextMeshProUGUI tm = button.gameObject.transform.FindDeepChild("Text").GetComponent<TMPro.TextMeshProUGUI>();
			tm.text = GetProperty("Default Control").value.ToString();

			// The key label shows only on non-phone platforms.
			if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
				tm.gameObject.SetActive(false);
			else
				tm.gameObject.SetActive(true);
		}

		// Gravity is set to 1 only when no physics behavior is present; otherwise that behavior's
		// setting stays.
		GetComponent<Rigidbody2D>().freezeRotation = true;

		if(GetComponent<KPhysicsBehavior>() == null)
			GetComponent<Rigidbody2D>().gravityScale = 1f;

		// Names outside these four, "None" included, map to KeyCode.None.
		string defaultKey = (string)GetProperty("Default Control").value;

		if(defaultKey.Equals("Up Arrow"))
			jumpKey = KeyCode.UpArrow;
		else if(defaultKey.Equals("Enter"))
			jumpKey = KeyCode.Return;
		else if(defaultKey.Equals("W"))
			jumpKey = KeyCode.W;
		else if(defaultKey.Equals("Space"))
			jumpKey = KeyCode.Space;
		else
			jumpKey = KeyCode.None;
		
		if(button != null)
			button.gameObject.SetActive((bool)GetProperty("ButtonActive").value);
	}
	
	void Update() {

		if(!behaviorRunning)
			return;

		// The key counts only on the frame it goes down, while the button counts for as long as
		// pressed is set; both need ground from the last physics step.
		if(Input.GetKeyDown(jumpKey) || (button != null && button.pressed)) {
			if(onGround) {
				Jump((float)GetProperty("SetHeight").value);
			}
		}

		// Cleared every frame before the one-shot flags are copied in.
		updateStartedJump = updateFinishedJump = false;
		if(startedJump) {
			updateStartedJump = true;
			startedJump = false;
		}

		if(finishedJump) {
			updateFinishedJump = true;
			finishedJump = false;
		}
	}

	void CheckGround()
	{
		Vector2 position = transform.position;
		// Two rays start 0.1 inside each side edge at the bottom edge and go straight down half
		// the height plus a 0.05 skin, so a thin platform under the object counts as ground too.
		position.x -= GetComponent<Collider2D>().bounds.size.x / 2f - 0.1f;
		position.y -= GetComponent<Collider2D>().bounds.size.y * 0.5f;

		Vector2 position2 = transform.position;
		position2.x += GetComponent<Collider2D>().bounds.size.x / 2f - 0.1f;
		position2.y -= GetComponent<Collider2D>().bounds.size.y * .5f;

		float skinWidth = 0.05f;
		float checkDist = GetComponent<Collider2D>().bounds.size.y * 0.5f + skinWidth;

		RaycastHit2D[] leftHits = Physics2D.RaycastAll(position, -Vector2.up, checkDist);
		RaycastHit2D[] rightHits = Physics2D.RaycastAll(position2, -Vector2.up, checkDist);

		Debug.DrawLine(position, position - Vector2.up * checkDist, Color.red);
		Debug.DrawLine(position2, position2 - Vector2.up * checkDist, Color.red);

		// Both flags are reset each physics step; the last hit of the right ray wins
		// collidedWithObject. isMidJump still holds whether the last step was off the ground.
		onGround = false;
		collidedWithObject = null;

		foreach (RaycastHit2D hit in leftHits) {
			if(hit.collider != null)
			if(hit.collider.gameObject != gameObject) {
				onGround = true;

				// finishedJump is set only on the step that lands after one off the ground.
				if(isMidJump)
					finishedJump = true;
				// Ground contact returns the object to the default layer, undoing the layer
				// CheckCeiling may set.
				gameObject.layer = KConstants.SceneDefaultLayer;

				collidedWithObject = hit.collider.gameObject.GetComponent<KObject>();
			}
		}

		foreach (RaycastHit2D hit in rightHits) {
			if(hit.collider != null)
			if(hit.collider.gameObject != gameObject) {
				onGround = true;

				if(isMidJump)
					finishedJump = true;
				gameObject.layer = KConstants.SceneDefaultLayer;

				collidedWithObject = hit.collider.gameObject.GetComponent<KObject>();
			}
		}
		isMidJump = !onGround;
	}

	/// <summary>
	/// Two rays start three quarters of the height above the centre, near both side edges, and
	/// reach up half the height; a jump-through platform hit above, left ray first, moves the
	/// object to layer 11 until ground contact resets it.
	/// </summary>
	void CheckCeiling () {
		Vector2 position = transform.position;
		position.x -= GetComponent<Collider2D>().bounds.size.x / 2f - 0.1f;
		position.y += GetComponent<Collider2D>().bounds.size.y * 0.75f;

		Vector2 position2 = transform.position;
		position2.x += GetComponent<Collider2D>().bounds.size.x / 2f - 0.1f;
		position2.y += GetComponent<Collider2D>().bounds.size.y * 0.75f;

		float checkDist = GetComponent<Collider2D>().bounds.size.y / 2f;

		RaycastHit2D hit = Physics2D.Raycast(position, Vector2.up, checkDist);
		RaycastHit2D hit2 = Physics2D.Raycast(position2, Vector2.up, checkDist);

		if(hit.collider != null && hit.collider.gameObject != gameObject) {
			if(hit.collider.gameObject.GetComponent<KJumpThroughBehavior>() != null)
				gameObject.layer = 11;
		} else if(hit2.collider != null && hit2.collider.gameObject != gameObject) {
			if(hit2.collider.gameObject.GetComponent<KJumpThroughBehavior>() != null)
				gameObject.layer = 11;
		}
	}

	void FixedUpdate() {

		if(!behaviorRunning)
			return;

		KBaseBehavior baseBehavior = GetComponent<KBaseBehavior>();

		// Hidden objects skip both checks, so onGround and the touched object keep their last
		// values.
		if(baseBehavior != null && (bool)baseBehavior.GetProperty("Hidden").value)
			return;

		CheckGround();

		CheckCeiling();
	}

	public void SetHeight(float f) {
		SetProperty("SetHeight", f);
	}

	public void Jump(float height) {

		// Upward speed is 0.7 times the height, so the default 50 gives 35; horizontal velocity is
		// kept.
		float newHeight = height / 10;

		GetComponent<Rigidbody2D>().velocity = new Vector3(GetComponent<Rigidbody2D>().velocity.x, 7f * newHeight, 0f);

		startedJump = true;

		Color tempColor = (Color)GetProperty("Color").value;

		tempColor.r -= 0.2f;
		tempColor.g -= 0.2f;
		tempColor.b -= 0.2f;

		if(Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
			tempColor.a = 0.5f;

		// The button's tint, if there is one, is darkened by 0.2 per channel for 0.25 seconds.
		if(button != null)
			button.UpdateColor(tempColor);

		// Called by name, so renaming ResetButtonColor stops the tint from being restored.
		Invoke("ResetButtonColor", 0.25f);
	}

	private void ResetButtonColor() {
		// Restores the property color, with alpha 0.5 off phones as in PropertyUpdated.
		Color tempColor = (Color)GetProperty("Color").value;

		if(Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
			tempColor.a = 0.5f;

		if(button != null)
			button.UpdateColor(tempColor);
	}

	/// <summary>
	/// Compared by reference with the last ground hit; passing null is true whenever nothing was
	/// underneath.
	/// </summary>
	public bool JumpedOn(KObject obj) {
		if (collidedWithObject == obj)
			return true;

		return false;
	}

	public bool StartedJump() {
		if(updateStartedJump)
			return true;

		return false;
	}

	public bool FinishedJump() {
		if (updateFinishedJump)
			return true;

		return false;
	}

	public bool TouchingGround() {
		if(onGround)
			return true;

		return false;
	}

	public void SetButtonActive(bool b) {
		SetProperty("ButtonActive", b);
	}

	/// <summary>
	/// Compares the stored flag with b, so the condition can test either state.
	/// </summary>
	public bool IsButtonActive(bool b) {
		return (bool)GetProperty("ButtonActive").value == b;
	}

	protected override void OnBehaviorRemoved() {
		// Releases the retain taken in PropertyUpdated.
		if(button != null)
			button.Release();
	}
}
