using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class KBaseBehavior : KBehavior,
	IPointerDownHandler,
	IPointerUpHandler,
	IBeginDragHandler,
	IEndDragHandler,
	IDragHandler
{
	/// <summary>
	/// False when the object is selected, true if clicked true. Resets to false after event manager update
	/// </summary>
	bool clicked = false;

	/// <summary>
	/// User continues to push the mouse button
	/// </summary>
	bool pressed = false;

	/// <summary>
	/// True when mouse button is no longer pressed, reset after event manager tick
	/// </summary>
	bool clickReleased = false;

	/// <summary> 
	/// False when the object is not touching any physics objects, true if it is, Resets to false after event manager tick
	/// </summary>
	List<KObject> collidedWithObject = new List<KObject>();

	/// <summary> 
	/// False when the object is not colliding any physics objects, true if it is, Reset during event manager tick
	/// </summary>
	List<KObject> touchingObject = new List<KObject>();

	/// <summary>
	/// True if the object is within the main camera's view, updated every frame while running
	/// </summary>
	private bool inCameraView = false;

	/// <summary>
	/// The UI camera associated with the builder / enviroment
	/// </summary>
	Camera sceneUICamera = null;

	/// <summary>
	/// The previously checked group (for group condition)
	/// </summary>
	private string oldGroup = null;

	/// <summary>
	/// The lifetime
	/// </summary>
	private float objectLifetime = 0;

	/// <summary>
	/// The rends
	/// </summary>
	Renderer[] rends;

	/// <summary>
	/// The camera view delegate.
	/// </summary>
	public CameraViewDelegate cameraViewDelegate;

	/// <summary>
	/// The on rescale.
	/// </summary>
	public OnRescale onRescale;

	/// <summary>
	/// The position when a gesture or drag began
	/// </summary>
	private Vector3 oldPos;

	/// <summary>
	/// The scale when a gesture or drag began
	/// </summary>
	private Vector3 oldScale;

	/// <summary>
	/// The rotation when a gesture or drag began
	/// </summary>
	private float oldRotation;

	/// <summary>
	/// True while the object is being dragged
	/// </summary>
	private bool inDrag;

	/// <summary>
	/// True for the event manager tick following a click
	/// </summary>
	private bool updateClicked;

	/// <summary>
	/// True for the event manager tick following a click release
	/// </summary>
	private bool updateClickRelease;

	#region Behavior Setup
	protected override void BehaviorSetup()
	{
		AddCategoryIcon("Appearance", "Behaviors/Appearance.png");
		AddCategoryIcon("Position", "Behaviors/Position.png");
		AddCategoryIcon("Angle", "Behaviors/Angle.png");
		AddCategoryIcon("Size", "Behaviors/Size.png");
		AddCategoryIcon("Physical", "Behaviors/Physical.png");
		AddCategoryIcon("Scene", "Behaviors/Scene.png");
		AddCategoryIcon("Camera", "Behaviors/Camera.png");
		AddCategoryIcon("Sound", "Behaviors/Sound.png");
		AddCategoryIcon("Translate and Rotation", "Behaviors/Translate and Rotation.png");
		AddCategoryIcon("Clone", "Behaviors/Clone.png");
		AddCategoryIcon("Sensing", "Behaviors/Sensing.png");
		AddCategoryIcon("Runtime", "Behaviors/Runtime.png");
		AddCategoryIcon("Movement", "Behaviors/Movement.png");

		KProperty showinInspector = new KProperty(KProperty.KPropertyGUI.Bool, "Hidden Flags", "ShowInInspector", true);
		showinInspector.showInInspector = false;
		AddProperty("ShowInInspector", showinInspector);

		KProperty showNewbBehaviors = new KProperty(KProperty.KPropertyGUI.Bool, "Hidden Flags", "AllowNewBehaviors", true);
		showNewbBehaviors.showInInspector = false;
		AddProperty("AllowNewBehaviors", showNewbBehaviors);

		KProperty showNewEvents = new KProperty(KProperty.KPropertyGUI.Bool, "Hidden Flags", "AllowNewEvents", true);
		showNewEvents.showInInspector = false;
		AddProperty("AllowNewEvents", showNewEvents);

		KProperty showNewDup = new KProperty(KProperty.KPropertyGUI.Bool, "Hidden Flags", "AllowNewDuplication", true);
		showNewDup.showInInspector = false;
		AddProperty("AllowNewDuplication", showNewDup);

		KProperty showRemove = new KProperty(KProperty.KPropertyGUI.Bool, "Hidden Flags", "AllowRemoval", true);
		showRemove.showInInspector = false;
		AddProperty("AllowRemoval", showRemove);

		// Manage the name directly through the text field, do not show text field in behavior stack
		Dictionary<string, System.Object> name_options = new Dictionary<string, System.Object>();
		name_options.Add("hideInput", true);
		// The name starts as the transform's name. The text field edits it directly, so the stack
		// input is hidden.
		KProperty nameChange = new KProperty(KProperty.KPropertyGUI.Text, "Common", "Name", transform.name, name_options);
		AddProperty("Name", nameChange);

		// References what group the object is currently shadowing the appearance of if any
		KProperty outsideOwnerGroup = new KProperty(KProperty.KPropertyGUI.Text, "Appearance", "GroupOwnerID", null);
		outsideOwnerGroup.showInInspector = false;
		AddProperty("GroupOwnerID", outsideOwnerGroup);

		Dictionary<string, System.Object> poption = new Dictionary<string, System.Object>();
		poption.Add("display", "Position");
		poption.Add("property_getter_setter_x", "PositionX");
		poption.Add("property_getter_setter_y", "PositionY");
		poption.Add("property_getter_setter_z", "PositionZ");
		// Step of 0.01 per update on each position axis in the inspector.
		poption.Add("update_rate_x", 0.01f);
		poption.Add("update_rate_y", 0.01f);
		poption.Add("update_rate_z", 0.01f);

		KProperty position = new KProperty(KProperty.KPropertyGUI.Vector3, "Position", "lbl_dsp_pos", null, poption);
		AddProperty("Position", position);
		AddAction("SetPosition", new KProperty(KProperty.KPropertyGUI.Vector3, "Position", "lbl_dsp_set_pos", null, poption));

		Dictionary<string, System.Object> roption = new Dictionary<string, System.Object>();
		roption.Add("display", "z_axis_rot");
		roption.Add("update_rate", 0.5f);

		KProperty rotation = new KProperty(KProperty.KPropertyGUI.Number, "Angle", "lbl_dsp_rot", 0.0f, roption);
		AddProperty("Rotation", rotation);
		AddAction("SetRotation", new KProperty(KProperty.KPropertyGUI.Number, "Angle", "lbl_dsp_set_rot", 0.0f, roption));

		Dictionary<string, System.Object> soption = new Dictionary<string, System.Object>();
		soption.Add("display", "Scale");
		soption.Add("property_getter_setter_x", "ScaleX");
		soption.Add("property_getter_setter_y", "ScaleY");
		soption.Add("update_rate_x", 0.01f);
		soption.Add("update_rate_y", 0.01f);

		KProperty scale = new KProperty(KProperty.KPropertyGUI.Vector3, "Size", "lbl_dsp_scale", Vector3.one, soption);
		AddProperty("Scale", scale);
		AddAction("SetScale", new KProperty(KProperty.KPropertyGUI.Vector3, "Size", "lbl_dsp_set_scale", Vector3.one, soption));

		AddProperty("Solid", new KProperty(KProperty.KPropertyGUI.Bool, "Physical", "lbl_dsp_solid", true));
		AddAction("SetSolid", new KProperty(KProperty.KPropertyGUI.Bool, "Physical", "lbl_dsp_set_solid", true));


		Dictionary<string, System.Object> matOption = new Dictionary<string, System.Object>();
		matOption.Add("listMembers", GalnoVo.LocalSingletonBehaviour<GalnoVo.MaterialManager>.I.MaterialNames);

		AddProperty("Material", new KProperty(KProperty.KPropertyGUI.List, "Physical", "lbl_dsp_mat", "None", matOption));
		AddAction("SetMaterial", new KProperty(KProperty.KPropertyGUI.List, "Physical", "lbl_dsp_set_mat", "None", matOption));
		AddCondition("IsMaterial", new KProperty(KProperty.KPropertyGUI.List, "Physical", "lbl_dsp_mat", "None", matOption));



		AddProperty("Hidden", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_hidden", false));
		AddAction("SetHidden", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_set_hidden", false));



		Dictionary<string, System.Object> option = new Dictionary<string, System.Object>();
		option.Add("listMembers", new string[]{
					"User Interface",
					"Scene",
					"Background"
				});

		// The layer category uses behaviorName, which is set later in this method, so it takes
		// whatever value it had when this line ran.
		KProperty layer = new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_layer", "Scene", option);
		AddProperty("Layer", layer);

		AddProperty("Show in EventManager", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_show_event", true));

		KProperty outsideGroup = new KProperty(KProperty.KPropertyGUI.Text, "Appearance", "lbl_dsp_group", null);
		outsideGroup.showInInspector = false;
		AddProperty("Group", outsideGroup);

		Dictionary<string, System.Object> cameraoption = new Dictionary<string, System.Object>();
		cameraoption.Add("listMembers", new string[] { "Fixed Orientation", "Orientate to Object" });
		AddAction("SmoothChaseCam", new KProperty(KProperty.KPropertyGUI.List, "Camera", "lbl_dsp_smooth_cam", null, cameraoption));
		AddAction("ChaseCam", new KProperty(KProperty.KPropertyGUI.List, "Camera", "lbl_dsp_cam", null, cameraoption));


		AddAction("SmoothSetCamPosition", new KProperty(KProperty.KPropertyGUI.None, "Camera", "lbl_dsp_set_smooth_cam"));
		AddAction("SetCamPosition", new KProperty(KProperty.KPropertyGUI.None, "Camera", "lbl_dsp_set_cam_pos"));

		AddAction("PlaySound", new KProperty(KProperty.KPropertyGUI.Sound, "Sound", "lbl_dsp_play_sound", null));

		Dictionary<string, System.Object> objOption = new Dictionary<string, System.Object>();
		objOption.Add("useSceneObjects", true);
		objOption.Add("removeSelf", true);
		AddAction("SetPositionToObject", new KProperty(KProperty.KPropertyGUI.List, "Position", "lbl_dsp_obj_set_pos", null, objOption));

		Dictionary<string, System.Object> velooption = new Dictionary<string, System.Object>();
		velooption.Add("units", "m/s");

		Dictionary<string, System.Object> disoption = new Dictionary<string, System.Object>();
		disoption.Add("units", "m");

		KProperty up = new KProperty(KProperty.KPropertyGUI.Slider, "Position", "lbl_dsp_move_speed_up", 1.0f);
		KProperty down = new KProperty(KProperty.KPropertyGUI.Slider, "Position", "lbl_dsp_move_speed_down", 1.0f);
		KProperty left = new KProperty(KProperty.KPropertyGUI.Slider, "Position", "lbl_dsp_move_speed_left", 1.0f);
		KProperty right = new KProperty(KProperty.KPropertyGUI.Slider, "Position", "lbl_dsp_move_speed_right", 1.0f);

		KProperty upt = new KProperty(KProperty.KPropertyGUI.Slider, "Movement", "lbl_dsp_move_speed_up", 1.0f);
		KProperty downt = new KProperty(KProperty.KPropertyGUI.Slider, "Movement", "lbl_dsp_move_speed_down", 1.0f);
		KProperty leftt = new KProperty(KProperty.KPropertyGUI.Slider, "Movement", "lbl_dsp_move_speed_left", 1.0f);
		KProperty rightt = new KProperty(KProperty.KPropertyGUI.Slider, "Movement", "lbl_dsp_move_speed_right", 1.0f);

		Dictionary<string, System.Object> upMovedTimeOption = new Dictionary<string, System.Object>();
		// Speed change actions are limited to -10 to 10 m/s in steps of 0.01.
		upMovedTimeOption.Add("lowerBound", -10.0f);
		upMovedTimeOption.Add("upperBound", 10.0f);
		upMovedTimeOption.Add("stepSize", 0.01f);
		upMovedTimeOption.Add("units", "m/s");

		up.showInInspector = false;
		down.showInInspector = false;
		left.showInInspector = false;
		right.showInInspector = false;
		upt.showInInspector = false;
		downt.showInInspector = false;
		leftt.showInInspector = false;
		rightt.showInInspector = false;
		AddProperty("MoveSpeedUp", up);
		AddProperty("MoveSpeedDown", down);
		AddProperty("MoveSpeedLeft", left);
		AddProperty("MoveSpeedRight", right);
		AddProperty("TranslateSpeedUp", upt);
		AddProperty("TranslateSpeedDown", downt);
		AddProperty("TranslateSpeedLeft", leftt);
		AddProperty("TranslateSpeedRight", rightt);
		AddAction("ChangeMoveSpeedUp", new KProperty(KProperty.KPropertyGUI.Slider, "Position", "lbl_dsp_change_move_speed_up", 1.0f, upMovedTimeOption));
		AddAction("ChangeMoveSpeedDown", new KProperty(KProperty.KPropertyGUI.Slider, "Position", "lbl_dsp_change_move_speed_down", 1.0f, upMovedTimeOption));
		AddAction("ChangeMoveSpeedLeft", new KProperty(KProperty.KPropertyGUI.Slider, "Position", "lbl_dsp_change_move_speed_left", 1.0f, upMovedTimeOption));
		AddAction("ChangeMoveSpeedRight", new KProperty(KProperty.KPropertyGUI.Slider, "Position", "lbl_dsp_change_move_speed_right", 1.0f, upMovedTimeOption));
		AddAction("ChangeTranslateSpeedUp", new KProperty(KProperty.KPropertyGUI.Slider, "Movement", "lbl_dsp_change_translate_speed_fwd", 1.0f, upMovedTimeOption));
		AddAction("ChangeTranslateSpeedDown", new KProperty(KProperty.KPropertyGUI.Slider, "Movement", "lbl_dsp_change_translate_speed_back", 1.0f, upMovedTimeOption));
		AddAction("ChangeTranslateSpeedLeft", new KProperty(KProperty.KPropertyGUI.Slider, "Movement", "lbl_dsp_change_translate_speed_left_side", 1.0f, upMovedTimeOption));
		AddAction("ChangeTranslateSpeedRight", new KProperty(KProperty.KPropertyGUI.Slider, "Movement", "lbl_dsp_change_translate_speed_right_side", 1.0f, upMovedTimeOption));

		AddAction("MoveUp", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_move_up", null, disoption));
		AddAction("MoveDown", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_move_down", null, disoption));
		AddAction("MoveLeft", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_move_left", null, disoption));
		AddAction("MoveRight", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_move_right", null, disoption));


		AddAction("MoveUpOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_move_up_time", null, velooption));
		AddAction("MoveDownOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_move_down_time", null, velooption));
		AddAction("MoveLeftOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_move_left_time", null, velooption));
		AddAction("MoveRightOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_move_right_time", null, velooption));


		AddAction("TranslateUp", new KProperty(KProperty.KPropertyGUI.Number, "Movement", "lbl_dsp_move_fwd", null, disoption));
		AddAction("TranslateDown", new KProperty(KProperty.KPropertyGUI.Number, "Movement", "lbl_dsp_move_back", null, disoption));
		AddAction("TranslateLeft", new KProperty(KProperty.KPropertyGUI.Number, "Movement", "lbl_dsp_move_left_side", null, disoption));
		AddAction("TranslateRight", new KProperty(KProperty.KPropertyGUI.Number, "Movement", "lbl_dsp_move_right_side", null, disoption));

		AddAction("TranslateUpOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Movement", "lbl_dsp_move_fwd_time", null, velooption));
		AddAction("TranslateDownOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Movement", "lbl_dsp_move_back_time", null, velooption));
		AddAction("TranslateLeftOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Movement", "lbl_dsp_move_left_side_time", null, velooption));
		AddAction("TranslateRightOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Movement", "lbl_dsp_move_right_side_time", null, velooption));

		// Rotation
		Dictionary<string, System.Object> degreesPerSecondOption = new Dictionary<string, System.Object>();
		degreesPerSecondOption.Add("units", "degrees/s");

		Dictionary<string, System.Object> degreesOption = new Dictionary<string, System.Object>();
		degreesOption.Add("units", "degrees");

		AddAction("RotateCounterClockwiseOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Angle", "lbl_dsp_rot_counter_time", null, degreesPerSecondOption));
		AddAction("RotateClockwiseOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Angle", "lbl_dsp_rot_clock_time", null, degreesPerSecondOption));
		AddAction("RotateCounterClockwise", new KProperty(KProperty.KPropertyGUI.Number, "Angle", "lbl_dsp_rot_counter", null, degreesOption));
		AddAction("RotateClockwise", new KProperty(KProperty.KPropertyGUI.Number, "Angle", "lbl_dsp_rot_clock", null, degreesOption));
		AddAction("FaceObject", new KProperty(KProperty.KPropertyGUI.List, "Angle", "lbl_dsp_face", null, objOption));


		// Growing and Shrinking

		Dictionary<string, System.Object> percentOption = new Dictionary<string, System.Object>();
		percentOption.Add("units", "%");
		Dictionary<string, System.Object> ppsOption = new Dictionary<string, System.Object>();
		ppsOption.Add("units", "%/s");

		AddAction("Grow", new KProperty(KProperty.KPropertyGUI.Number, "Size", "lbl_dsp_grow", null, percentOption));
		AddAction("Shrink", new KProperty(KProperty.KPropertyGUI.Number, "Size", "lbl_dsp_shrink", null, percentOption));
		AddAction("GrowOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Size", "lbl_dsp_grow_time", null, ppsOption));
		AddAction("ShrinkOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Size", "lbl_dsp_shrink_time", null, ppsOption));




		Dictionary<string, System.Object> cloneoption = new Dictionary<string, System.Object>();
		cloneoption.Add("useSceneObjects", true);

		AddAction("CloneObject", new KProperty(KProperty.KPropertyGUI.List, "Clone", "lbl_dsp_clone", null, cloneoption));
		AddAction("RemoveClone", new KProperty(KProperty.KPropertyGUI.None, "Clone", "lbl_dsp_remove", null));




		Dictionary<string, System.Object> objectOption = new Dictionary<string, System.Object>();
		objectOption.Add("useSceneObjects", true);
		objectOption.Add("removeSelf", true);
		objectOption.Add("allowObjectGroups", true);
		AddCondition("IsAboveObject", new KProperty(KProperty.KPropertyGUI.List, "Position", "lbl_dsp_is_above", null, objectOption));
		AddCondition("IsBelowObject", new KProperty(KProperty.KPropertyGUI.List, "Position", "lbl_dsp_is_below", null, objectOption));
		AddCondition("IsLeftOfObject", new KProperty(KProperty.KPropertyGUI.List, "Position", "lbl_dsp_is_left", null, objectOption));
		AddCondition("IsRightOfObject", new KProperty(KProperty.KPropertyGUI.List, "Position", "lbl_dsp_is_right", null, objectOption));

		AddCondition("IsAboveCoordinate", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_is_above_coord", null));
		AddCondition("IsBelowCoordinate", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_is_below_coord", null));
		AddCondition("IsLeftOfCoordinate", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_is_left_coord", null));
		AddCondition("IsRightOfCoordinate", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_is_right_coord", null));


		AddCondition("IsAngleGreaterThan", new KProperty(KProperty.KPropertyGUI.Number, "Angle", "lbl_dsp_is_gr", null));
		AddCondition("IsAngleLessThan", new KProperty(KProperty.KPropertyGUI.Number, "Angle", "lbl_dsp_is_ls", null));


		AddCondition("CollidedWithObject", new KProperty(KProperty.KPropertyGUI.List, "Sensing", "lbl_dsp_is_col", null, objectOption));
		AddCondition("IsTouchingObject", new KProperty(KProperty.KPropertyGUI.List, "Sensing", "lbl_dsp_is_touch", null, objectOption));
		AddCondition("TouchDown", new KProperty(KProperty.KPropertyGUI.None, "Sensing", "lbl_dsp_touch_down"));
		AddCondition("TouchHeld", new KProperty(KProperty.KPropertyGUI.None, "Sensing", "lbl_dsp_touch_held"));
		AddCondition("TouchUp", new KProperty(KProperty.KPropertyGUI.None, "Sensing", "lbl_dsp_touch_up"));
		AddCondition("IsSeen", new KProperty(KProperty.KPropertyGUI.Bool, "Sensing", "lbl_dsp_seen", null));
		AddCondition("IsHidden", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_hidden", null));

		AddCondition("LargerThan", new KProperty(KProperty.KPropertyGUI.List, "Size", "lbl_dsp_larger", null, objectOption));
		AddCondition("SmallerThan", new KProperty(KProperty.KPropertyGUI.List, "Size", "lbl_dsp_smaller", null, objectOption));
		AddCondition("TallerThan", new KProperty(KProperty.KPropertyGUI.List, "Size", "lbl_dsp_taller", null, objectOption));
		AddCondition("ShorterThan", new KProperty(KProperty.KPropertyGUI.List, "Size", "lbl_dsp_shorter", null, objectOption));
		AddCondition("WiderThan", new KProperty(KProperty.KPropertyGUI.List, "Size", "lbl_dsp_wider", null, objectOption));
		AddCondition("NarrowerThan", new KProperty(KProperty.KPropertyGUI.List, "Size", "lbl_dsp_narrow", null, objectOption));


		AddCondition("ExistedLongerThan", new KProperty(KProperty.KPropertyGUI.Number, "Runtime", "lbl_dsp_longer", null));
		AddCondition("ExistedShorterThan", new KProperty(KProperty.KPropertyGUI.Number, "Runtime", "lbl_dsp_shorter", null));

		AddCondition("IsSolid", new KProperty(KProperty.KPropertyGUI.Bool, "Physical", "lbl_dsp_solid", null));

		// Deeming this to be the base behavior, should be evertything everything
		attributeMask = BehaviorAttribute.ObjectBase;
		//Informing the manager of the base behavior.
		behaviorName = "Base";
		behaviorClassName = "KBaseBehavior";
		version = new int[] { 2, 0, 0 };

		collidedWithObject = new List<KObject>();
		touchingObject = new List<KObject>();

		// The UI camera is the Camera found on the parent chain of the environment's UI root.
		// Layer moves and cross-layer maths depend on it.
		sceneUICamera = KBaseEnviromentManager.GetInstance().UIObjects.GetComponentInParent<Camera>();
	}
	#endregion Behavior Setup

	#region Name Specific Login

	/// <summary>
	/// Called when a property is updated
	/// </summary>
	public override void PropertyUpdated(string propertyName)
	{
		if (string.IsNullOrEmpty(propertyName))
		{
			return;
		}

		// If no environment manager or group manager exists yet, all property updates are dropped.
		if (KBaseEnviromentManager.GetInstance() == null || KBaseEnviromentManager.GetInstance().groupManager == null)
		{
			return;
		}

		// Grouped objects ignore every property change here, including Name, Position and Scale.
		// The early return also skips the grouped check inside the Layer case.
		if (KBaseEnviromentManager.GetInstance().groupManager.IsObjectGrouped(ThisObject))
		{
			return;
		}

		switch (propertyName)
		{
			case "Name":
				// The typed name is stripped of trailing '|' characters and of spaces at both ends
				// before it is compared with the current object name. The same trimmed form is
				// used for the duplicate check and the rename below.
				string newname = GetProperty("Name").value.ToString().TrimEnd('|').Trim(' ');
				if (!gameObject.name.Equals(newname.Trim()))
				{
					// Duplicate names are checked only while neither this behaviour nor the
					// environment is running. At runtime, for example when clones are made, the
					// rename always goes through.
					if (!behaviorRunning && !KBaseEnviromentManager.GetInstance().IsRunning)
					{
						int SameNameObjectCount = 0;
						for (int i = 0; i < environmentManager.GameObjects.Count; i++)
						{
							if (newname == environmentManager.GameObjects[i].Name.Trim())
							{
								SameNameObjectCount++;
								// The count is kept above 1 because the object's own entry in
								// GameObjects already matches the new name once. A second match
								// reverts the Name property to the current object name and stops
								// without renaming.
								if (SameNameObjectCount > 1)
								{
									SetProperty("Name", gameObject.name.Trim());
									return;
								}
							}
						}
					}

					gameObject.name = newname.Trim();
				}
				break;
			case "Position":
				if (GetProperty("Position").value != null)
				{
					Vector3 tmpPos = (Vector3)GetProperty("Position").value;

					// If there is an image, set the z value 
					// with the depth
					if (GetComponent<KSpriteBehavior>() != null)
					{
						if (GetProperty("Depth Index") != null)
						{
							int depth = 0;

							if (GetProperty("Depth Index") != null)
							{
								if (int.TryParse(GetProperty("Depth Index").value.ToString(), out depth))
								{
									// For sprites, the Z position comes from the depth index
									// rather than from the stored position. Each depth step is
									// -0.001 in Z, so depth 5 gives z = -0.005, which places
									// higher indices nearer the camera.
									gameObject.transform.localPosition = new Vector3(tmpPos.x, tmpPos.y, (-0.001f) * depth);
								}
								else
								{
									// If the depth index cannot be parsed as an int, the current
									// local Z is kept and only X and Y are applied.
									gameObject.transform.localPosition = new Vector3(tmpPos.x, tmpPos.y, gameObject.transform.localPosition.z);
								}
							}
						}
						else
						{
							gameObject.transform.localPosition = new Vector3(tmpPos.x, tmpPos.y, gameObject.transform.localPosition.z);
						}
					}
					else
					{
						// Objects without a sprite take all three components of the stored
						// position, Z included.
						gameObject.transform.localPosition = tmpPos;
					}
				}
				break;
			case "Rotation":
				float rotationVal;

				if (float.TryParse(GetProperty("Rotation").value.ToString(), out rotationVal))
				{
					gameObject.transform.eulerAngles = new Vector3(0, 0, rotationVal);
				}

				break;
			case "Scale":
				if (GetProperty("Scale").value != null)
				{
					Vector3 scaleValue = (Vector3)GetProperty("Scale").value;
					// Z is forced to 1 so that a 2D object never gets a zero or stray depth scale.
					// X and Y are capped at 999 but have no lower bound, so zero and negative
					// values pass through unchanged.
					scaleValue.z = 1;

					if (scaleValue.x > 999)
						scaleValue.x = 999;

					if (scaleValue.y > 999)
						scaleValue.y = 999;

					gameObject.transform.localScale = scaleValue;

					// Listeners are notified only after localScale has been written, so they read
					// the new size.
					if (onRescale != null)
						onRescale();
				}
				break;
			case "Material":
				string materialName = (string)GetProperty("Material").value;

				// "None" clears the physics material. Any other name is resolved through the
				// material manager. Objects without a Collider2D are unaffected.
				if (materialName == "None")
				{
					if (gameObject.GetComponent<Collider2D>() != null)
					{
						gameObject.GetComponent<Collider2D>().sharedMaterial = null;
					}
				}
				else
				{
					if (gameObject.GetComponent<Collider2D>() != null)
					{
						gameObject.GetComponent<Collider2D>().sharedMaterial =
							GalnoVo.LocalSingletonBehaviour<GalnoVo.MaterialManager>.I.GetMaterialByName(materialName);
					}
				}

				break;
			case "Layer":

				Camera oldcamera = null;
				Camera newcamera = null;
				int layer = -1;
				Transform layerParent = null;

				if (KBaseEnviromentManager.GetInstance().groupManager == null)
				{
					break;
				}

				if (KBaseEnviromentManager.GetInstance().groupManager.IsObjectGrouped(ThisObject))
				{
					Debug.LogWarning("Object is grouped, can't change layers");
					break;
				}

				// The old camera is chosen from the current layer. If the object sits on any other
				// layer, oldcamera stays null and the layer change below is abandoned.
				if (gameObject.layer == KConstants.SceneDefaultLayer || gameObject.layer == KConstants.SceneBGLayer)
				{
					oldcamera = Camera.main;
				}
				else if (gameObject.layer == KConstants.SceneUILayer)
				{
					oldcamera = sceneUICamera;
				}

				// Set new Layer
				if (GetProperty("Layer").value.Equals("Scene"))
				{
					newcamera = Camera.main;
					layer = KConstants.SceneDefaultLayer;
					layerParent = KBaseEnviromentManager.GetInstance().rootObject.transform;
				}
				else if (GetProperty("Layer").value.Equals("User Interface"))
				{
					newcamera = sceneUICamera;
					layer = KConstants.SceneUILayer;
					layerParent = KBaseEnviromentManager.GetInstance().UIObjects.transform;
				}
				else if (GetProperty("Layer").value.Equals("Background"))
				{
					newcamera = Camera.main;
					layer = KConstants.SceneBGLayer;
					layerParent = KBaseEnviromentManager.GetInstance().rootObject.transform;
				}

				// Check for valid arguments
				if (oldcamera == null || newcamera == null || layerParent == null || layer == -1)
				{
					break;
				}

				// The object must be reparented and moved before depth is reapplied, because the
				// Depth Index handlers work on the new parent's local position.
				MoveObjectBasedOnLayerChange(oldcamera, newcamera, layer, layerParent);

				// Make sure the oject sorts correctly within it's new layer
				KSceneObject kso = GetComponent<KSceneObject>();
				// Every behaviour on the object, not only this one, is told to reapply its depth,
				// so that sorting follows the new layer.
				foreach (KBehavior kb in kso.Behaviors)
				{
					kb.PropertyUpdated("Depth Index");
				}

				// Replicate the movement
				SetBasePropertiesToCurrentState();

				break;
			case "Hidden":
				// Visibility changes take effect only while running. In the builder everything
				// stays rendered.
				if (behaviorRunning)
				{
					SetRender(!(bool)GetProperty("Hidden").value);
				}
				break;
			case "Group":
				string newGroup = (string)GetProperty("Group").value;
				KSceneObject ksob = GetComponent<KSceneObject>();

				// The object leaves its previous group only when it had one and the group has
				// actually changed. Joining is repeated even when the group is the same.
				if (oldGroup != null && oldGroup != newGroup)
				{
					KBaseEnviromentManager.GetInstance().RemoveFromObjectClass(oldGroup, ksob);
				}

				KBaseEnviromentManager.GetInstance().AddToObjectClass(newGroup, ksob);

				if (newGroup != null)
				{
					List<KSceneObject> groupMembers = KBaseEnviromentManager.GetInstance().GetObjectClass(newGroup);

					#region Add Custom Behaviors to Group Members
					// Sync is two-way. First, each non-base behaviour of this object is added to
					// every group member that lacks a behaviour of that name.
					foreach (KBehavior behav in ThisObject.Behaviors)
					{
						if ((behav.AttributeMask & BehaviorAttribute.ObjectBase) != 0)
						{
							continue; // Do not bring the base behaviors over
						}

						foreach (KSceneObject gm in groupMembers)
						{
							if (gm.GetBehaviorByName(behav.BehaviorName) == null)
							{
								KBehavior newBehav = ComponentHelper.AddComponent(gm.gameObject, behav.BehaviorClassName) as KBehavior;

								// Set the default properties based on your current selection...
								if ((behav.AttributeMask & BehaviorAttribute.MultipleAllowed) != 0)
								{
									foreach (KProperty property in behav.Properties.Values)
									{
										if (property.multipleBehaviorSharedProperty)
										{
											object val = behav.GetProperty(property.propertyName).value;
											newBehav.SetProperty(property.propertyName, val);
										}
									}
								}
							}
						}
					}
					#endregion Add Custom Behaviors to Group Members

					#region Add Group Member Custom Behaviors
					// Second, this object takes the non-base behaviours of the first member only,
					// on the assumption that the members already match each other.
					if (groupMembers.Count > 0)
					{
						foreach (KBehavior behav in groupMembers[0].Behaviors)
						{
							if ((behav.AttributeMask & BehaviorAttribute.ObjectBase) != 0)
							{
								continue; // Do not bring the base behaviors over
							}

							if (ThisObject.GetBehaviorByName(behav.BehaviorName) == null)
							{
								KBehavior newBehav = ComponentHelper.AddComponent(gameObject, behav.BehaviorClassName) as KBehavior;

								// Set the default properties based on your current selection...
								if ((behav.AttributeMask & BehaviorAttribute.MultipleAllowed) != 0)
								{
									foreach (KProperty property in behav.Properties.Values)
									{
										if (property.multipleBehaviorSharedProperty)
										{
											object val = behav.GetProperty(property.propertyName).value;
											newBehav.SetProperty(property.propertyName, val);
										}
									}
								}
							}
						}
					}
					#endregion Add Group Member Custom Behaviors
				}

				// Remembered so that the next change can remove the object from this group. A null
				// group is stored as well.
				oldGroup = newGroup;
				break;
		}
	}

	private void MoveObjectBasedOnLayerChange(Camera fromCamera, Camera toCamera, int newLayer, Transform newParent)
	{
		// Update the layer information
		gameObject.layer = newLayer;

		// Remove from join group
		KJoinBehavior kjb = null;
		// Reads the parent's KJoinBehavior before SetParent replaces the parent.
		if (gameObject.transform.parent != null)
			kjb = gameObject.transform.parent.GetComponent<KJoinBehavior>();

		// Update parent
		gameObject.transform.SetParent(newParent);

		// During a saved-state load the stored position is kept as it is. Outside loading, the
		// object keeps the same spot on screen: world to screen through the old camera, then
		// screen to world through the new one, with Z flattened to 0.
		if (!KSavedStateManager.GetInstance().IsLoading)
		{
			// Adjust the world position of object to chagned layer
			Vector3 oldScreenPos = fromCamera.WorldToScreenPoint(gameObject.transform.position);
			oldScreenPos = toCamera.ScreenToWorldPoint(oldScreenPos);
			oldScreenPos.z = 0;

			gameObject.transform.position = oldScreenPos;
		}

		// Set the group
		kjb = gameObject.GetComponent<KJoinBehavior>();

		// Children are moved onto the new layer only when the object has no KJoinBehavior of its
		// own. With one, only the root layer set above changes.
		if (kjb == null)
		{
			// Reset to correct layer for all children
			foreach (Transform trans in gameObject.GetComponentsInChildren<Transform>(true))
			{
				trans.gameObject.layer = newLayer;
			}

			// Last reset the base object to corrent layer
			gameObject.layer = newLayer;
		}
	}
	#endregion Name Specific Login

	#region Overriden Methods

	/// <summary>
	/// Hiding disables renderers, 2D colliders and UI Images on all children, including inactive
	/// ones. A hidden object therefore stops colliding as well.
	/// </summary>
	private void SetRender(bool enabled)
	{
		// Need this to hide the main background for some reason
		foreach (Renderer r in gameObject.GetComponentsInChildren<Renderer>(true))
		{
			r.enabled = enabled;
		}

		foreach (Collider2D c in gameObject.GetComponentsInChildren<Collider2D>(true))
		{
			c.enabled = enabled;
		}

		foreach (Image i in gameObject.GetComponentsInChildren<Image>(true))
		{
			i.enabled = enabled;
		}
	}

	private void OnDisable()
	{
		// Pending input flags are cleared so that a disabled object does not report stale clicks
		// when it is re-enabled.
		clicked = updateClicked = false;
		clickReleased = updateClickRelease = false;
		pressed = false;

		collidedWithObject = new List<KObject>();
		touchingObject = new List<KObject>();
	}

	/// <summary>
	/// Called when the object manipulator gesture began.
	/// </summary>
	private void OnObjectManipulatorGestureBegan()
	{
		oldPos = gameObject.transform.position;
		oldScale = gameObject.transform.localScale;
		oldRotation = gameObject.transform.eulerAngles.z;
	}

	/// <summary>
	/// Called when the object manipulator gesture ended.
	/// </summary>
	private void OnObjectManipulatorGestureEnded()
	{
	}

	/// <summary>
	/// Raises the pointer down event.
	/// </summary>
	/// <param name="eventData">Event data.</param>
	public void OnPointerDown(PointerEventData eventData)
	{
		// Not set while running through the builder
		if (behaviorRunning)
		{
			// Clicks register only while running. Release is always recorded, so TouchUp may fire
			// after a press made outside the run.
			clicked = true;
			pressed = true;
			inDrag = true;
		}
	}

	/// <summary>
	/// Raises the pointer up event.
	/// </summary>
	/// <param name="eventData">Event data.</param>
	public void OnPointerUp(PointerEventData eventData)
	{
		clickReleased = true;
		inDrag = false;
		pressed = false;
	}

	/// <summary>
	/// Drag events are handled differently, must use all interfaces together!
	/// </summary>
	/// <param name="eventData">Event data.</param>
	public void OnBeginDrag(PointerEventData eventData)
	{
		oldPos = gameObject.transform.position;
		oldScale = gameObject.transform.localScale;
		oldRotation = gameObject.transform.eulerAngles.z;

		inDrag = true;
	}

	/// <summary>
	/// Raises the end drag event.
	/// </summary>
	/// <param name="eventData">Event data.</param>
	public void OnEndDrag(PointerEventData eventData)
	{
		inDrag = false;
	}

	/// <summary>
	/// Raises the drag event.
	/// </summary>
	/// <param name="eventData">Event data.</param>
	public void OnDrag(PointerEventData eventData)
	{
	}

	void AddToCollisions(KObject obj)
	{
		// Lists never hold duplicates, so a repeated enter does not add a second entry.
		if (!collidedWithObject.Contains(obj))
			collidedWithObject.Add(obj);
	}

	void AddToTouches(KObject obj)
	{
		if (!touchingObject.Contains(obj))
		{
			touchingObject.Add(obj);
		}
	}

	void RemoveFromTouching(KObject obj)
	{
		if (touchingObject.Contains(obj))
		{
			touchingObject.Remove(obj);
		}
	}

	/// <summary>
	/// Raises the trigger enter2 d event.
	/// </summary>
	/// <param name="other">Other.</param>
	private void OnTriggerEnter2D(Collider2D other)
	{
		// Entering counts as both a collision, which lasts one tick, and a touch, which lasts
		// until exit.
		AddToCollisions(other.gameObject.GetComponent<KObject>());
		AddToTouches(other.gameObject.GetComponent<KObject>());
	}

	/// <summary>
	/// Raises the trigger stay2 d event.
	/// </summary>
	/// <param name="other">Other.</param>
	private void OnTriggerStay2D(Collider2D other)
	{
		// Stay events add the touch again in case it was cleared while the contact persisted.
		AddToTouches(other.gameObject.GetComponent<KObject>());
	}

	/// <summary>
	/// Raises the trigger exit2 d event.
	/// </summary>
	/// <param name="other">Other.</param>
	private void OnTriggerExit2D(Collider2D other)
	{
		RemoveFromTouching(other.gameObject.GetComponent<KObject>());
	}

	/// <summary>
	/// Raises the collision enter2 d event.
	/// </summary>
	/// <param name="other">Other.</param>
	private void OnCollisionEnter2D(Collision2D other)
	{
		AddToCollisions(other.gameObject.GetComponent<KObject>());
		AddToTouches(other.gameObject.GetComponent<KObject>());
	}

	private void OnCollisionStay2D(Collision2D other)
	{
		AddToTouches(other.gameObject.GetComponent<KObject>());
	}

	/// <summary>
	/// Raises the collision exit2 d event.
	/// </summary>
	/// <param name="other">Other.</param>
	private void OnCollisionExit2D(Collision2D other)
	{
		RemoveFromTouching(other.gameObject.GetComponent<KObject>());

	}

	/// <summary>
	/// Raises the became visible event.
	/// </summary>
	void OnBecameVisible()
	{
		inCameraView = true;
	}

	/// <summary>
	/// Raises the became invisible event.
	/// </summary>
	void OnBecameInvisible()
	{
		inCameraView = false;
	}

	protected override void RuntimeToggledLogic()
	{
		// Solidity applies only while running. In the builder, colliders are always triggers,
		// rendering is forced back on and the sensing lists are cleared, so editing never collides
		// or stays hidden.
		bool solid = (bool)GetProperty("Solid").value;

		if (behaviorRunning)
		{
			SetSolid(solid);
		}
		else
		{
			SetSolid(false);

			SetRender(true);

			collidedWithObject = new List<KObject>();
			touchingObject = new List<KObject>();
		}

		// Lifetime restarts on every run toggle, so ExistedLongerThan and ExistedShorterThan count
		// from the start of the run.
		objectLifetime = 0;
	}

	/// <summary>
	/// Holds information about when event manager works
	/// </summary>
	public override void EventManagerTick()
	{
		// The per-tick flags are cleared first. A click or release recorded since the last tick is
		// then exposed for exactly one tick and consumed.
		updateClickRelease = updateClicked = false;

		if (clicked)
		{
			updateClicked = true;
			clicked = false;
		}

		if (clickReleased)
		{
			updateClickRelease = true;
			clickReleased = false;
		}

		// Lifetime grows only when the event manager ticks, by the frame's deltaTime, so it is in
		// seconds of ticked time.
		objectLifetime += Time.deltaTime;
	}

	void LateUpdate()
	{
		// Every frame the inspector properties are refreshed from the transform, after movement
		// and physics have run.
		SetBasePropertiesToCurrentState ();
	}

	/// <summary>
	/// Event manager force late tick.
	/// </summary>
	public override void EventManagerLateTick()
	{
		// Collision hits last for one event tick. Touches persist until an exit event arrives.
		collidedWithObject = new List<KObject>();
	}
	#endregion Overriden Methods

	#region Get Set Properties

	/// <summary>
	/// This needs to be triggered in the late update of every frame, to ensure that
	/// the GUI properties are accurate to the current values.
	/// </summary>
	public void SetBasePropertiesToCurrentState()
	{
		SetProperty("Position", gameObject.transform.localPosition);
		SetProperty("Scale", gameObject.transform.localScale);
		SetProperty("Rotation", gameObject.transform.eulerAngles.z);

		// Nested base behaviours are refreshed too. Each child then repeats the pass over its own
		// descendants, so deeper objects are refreshed more than once.
		foreach (KBaseBehavior kbb in gameObject.GetComponentsInChildren<KBaseBehavior>(true))
		{
			if (this.gameObject != kbb.gameObject)
			{
				kbb.SetBasePropertiesToCurrentState();
			}
		}
	}

	public override void ObjectAddedToScene(Dictionary<string, System.Object> object_def)
	{
		SetBasePropertiesToCurrentState();
	}

	public override void ObjectAddedToScene(string asset_uuid, string name)
	{
		SetBasePropertiesToCurrentState();
	}

	public string Name()
	{
		string tname = (string)GetProperty("Name").value;
		tname = tname.Trim();
		return tname;
	}

	public float PositionX
	{
		get
		{
			// Getters round to 2 decimals for display. 1.236 shows as 1.24 while the stored value
			// keeps full precision.
			return (float)System.Math.Round(((Vector3)GetProperty("Position").value).x, 2);
		}

		set
		{
			Vector3 np = ((Vector3)GetProperty("Position").value);
			np.x = value;
			SetProperty("Position", np);
		}
	}

	public float PositionY
	{
		get
		{
			return (float)System.Math.Round(((Vector3)GetProperty("Position").value).y, 2);
		}

		set
		{
			Vector3 np = ((Vector3)GetProperty("Position").value);
			np.y = value;
			SetProperty("Position", np);
		}
	}

	public float PositionZ
	{
		get
		{
			return (float)System.Math.Round(((Vector3)GetProperty("Position").value).z, 2);
		}

		set
		{
			Vector3 np = ((Vector3)GetProperty("Position").value);
			np.z = value;
			SetProperty("Position", np);
		}
	}

	public float Rotation
	{
		get
		{
			float rValue;

			if (float.TryParse(GetProperty("Rotation").value.ToString(), out rValue))
			{
				return (float)System.Math.Round(rValue, 2);
			}

			return 0.0f;
		}

		set
		{
			if (value.GetType() == typeof(string)) // Coming from text field GUI
			{
				float temp;

				if (float.TryParse(value.ToString(), out temp))
				{
					SetProperty("Rotation", temp);
				}

			}
			else // From logic or codegen
			{
				SetProperty("Rotation", value);
			}
		}
	}

	public float ScaleX
	{
		get
		{
			return (float)System.Math.Round(((Vector3)GetProperty("Scale").value).x, 2);
		}

		set
		{
			Vector3 np = ((Vector3)GetProperty("Scale").value);

			// Capped at 999, as in the Scale property handler.
			if (value > 999)
				value = 999;

			np.x = value;
			SetProperty("Scale", np);
		}
	}

	public float ScaleY
	{
		get
		{
			return (float)System.Math.Round(((Vector3)GetProperty("Scale").value).y, 2);
		}

		set
		{
			Vector3 np = ((Vector3)GetProperty("Scale").value);

			if (value > 999)
				value = 999;

			np.y = value;
			SetProperty("Scale", np);
		}
	}

	public void SetHidden(bool b)
	{
		SetProperty("Hidden", b);
	}

	public void SetSolid(bool b)
	{
		// Solid colliders are non-triggers. Non-solid colliders become triggers, so objects pass
		// through them but are still sensed.
		Collider2D[] cols = gameObject.GetComponents<Collider2D>();

		foreach (Collider2D col in cols)
			col.isTrigger = !b;
	}

	public void SetPosition(Vector3 v)
	{
		SetProperty("Position", v);

		KPhysicsBehavior kpb = ThisObject.GetComponent<KPhysicsBehavior>();

		if (kpb != null)
		{
			// Updates the physics lock position together with the property, so a physics-driven
			// object stays at the set position.
			kpb.lockPosition = v;
		}
	}

	public void SetPositionToObject(KSceneObject obj)
	{
		Vector3 pos;

		// Outside of same layer
		if (gameObject.layer != obj.gameObject.layer)
		{
			// E.g. we are closer to camera
			if (obj.gameObject.layer == KConstants.SceneUILayer)
			{
				pos = sceneUICamera.WorldToScreenPoint(obj.transform.position);
				pos = Camera.main.ScreenToWorldPoint(pos);
				pos.z = 0;
			}
			// E.g. UI object seting to world object
			else if (
				(gameObject.layer == KConstants.SceneDefaultLayer && obj.gameObject.layer == KConstants.SceneBGLayer)
				|| (gameObject.layer == KConstants.SceneBGLayer && obj.gameObject.layer == KConstants.SceneDefaultLayer))
			{
				pos = obj.gameObject.transform.position;
			}
			// basically checking for BG + UI
			else
			{
				pos = Camera.main.WorldToScreenPoint(obj.transform.position);
				pos = sceneUICamera.ScreenToWorldPoint(pos);
				pos.z = 0;
			}
		}
		else
		{
			pos = obj.gameObject.transform.position;
		}

		// The resolved world position is scaled by 0.1 before it is stored, so a target at world
		// (30, 20) sets Position to (3, 2). The inverse appears in the Translate actions, which
		// scale meters by 10.
		pos = new Vector3(pos.x * 0.1f, pos.y * 0.1f, pos.z);

		SetProperty("Position", pos);

		// May need to update the physics lock position
		KPhysicsBehavior kpb = ThisObject.GetComponent<KPhysicsBehavior>();

		if (kpb != null)
		{
			// Physics objects also take the new spot as their lock position, so physics does not
			// pull them back to the old one.
			kpb.lockPosition = pos;
		}
	}

	/// <summary>
	/// Moves the object 'm' meters up
	/// </summary>
	/// <param name="m">Distance in meters</param>
	public void MoveUp(float m)
	{
		Vector3 v = gameObject.transform.localPosition;
		v.y = v.y + m;
		SetProperty("Position", v);
	}

	/// <summary>
	/// Moves the object 'm' meteres down
	/// </summary>
	/// <param name="m">Distance in meters</param>
	public void MoveDown(float m)
	{
		Vector3 v = gameObject.transform.localPosition;
		v.y = v.y - m;
		SetProperty("Position", v);
	}

	/// <summary>
	/// Moves the object 'm' meters left
	/// </summary>
	/// <param name="m">Distance in meters</param>
	public void MoveLeft(float m)
	{
		Vector3 v = gameObject.transform.localPosition;
		v.x = v.x - m;
		SetProperty("Position", v);
	}

	/// <summary>
	/// Moves the object 'm' meters right
	/// </summary>
	/// <param name="m">Distance in meters</param>
	public void MoveRight(float m)
	{
		Vector3 v = gameObject.transform.localPosition;
		v.x = v.x + m;
		SetProperty("Position", v);
	}

	/// <summary>
	/// Moves the object 'm' meters up depending on frame timing
	/// </summary>
	/// <param name="mps">Meters per second</param>
	public void MoveUpOverTime(float mps)
	{
		// At 3 m/s and a deltaTime of 0.02, the object moves 0.06 in local Y in that frame. Unlike
		// Translate, there is no ×10 factor and the object's rotation is ignored.
		float m = mps * Time.deltaTime;
		Vector3 v = gameObject.transform.localPosition;
		v.y = v.y + m;
		SetProperty("Position", v);
	}

	/// <summary>
	/// Moves the object 'm' meteres down depending on frame timing
	/// </summary>
	/// <param name="mps">Meters per second</param>
	public void MoveDownOverTime(float mps)
	{
		float m = mps * Time.deltaTime;
		Vector3 v = gameObject.transform.localPosition;
		v.y = v.y - m;
		SetProperty("Position", v);
	}

	/// <summary>
	/// Moves the object 'm' meters left depending on frame timing
	/// </summary>
	/// <param name="mps">Meters per second</param>
	public void MoveLeftOverTime(float mps)
	{
		float m = mps * Time.deltaTime;
		Vector3 v = gameObject.transform.localPosition;
		v.x = v.x - m;
		SetProperty("Position", v);
	}

	/// <summary>
	/// Moves the object 'm' meters right depending on frame timing
	/// </summary>
	/// <param name="mps">Meters per second</param>
	public void MoveRightOverTime(float mps)
	{
		float m = mps * Time.deltaTime;
		Vector3 v = gameObject.transform.localPosition;
		v.x = v.x + m;
		SetProperty("Position", v);
	}

	/// <summary>
	/// Changes the move speed up OVER TIME
	/// </summary>
	/// <param name="mps">Mps.</param> meters per second
	public void ChangeMoveSpeedUp(float mps)
	{
		// The stored speed must already be a boxed float, or the cast fails.
		SetProperty("MoveSpeedUp", (float)GetProperty("MoveSpeedUp").value + mps);
	}

	/// <summary>
	/// Changes the move speed down OVER TIME
	/// </summary>
	/// <param name="mps">Mps.</param> meters per second
	public void ChangeMoveSpeedDown(float mps)
	{
		SetProperty("MoveSpeedDown", (float)GetProperty("MoveSpeedDown").value + mps);
	}

	/// <summary>
	/// Changes the move speed left OVER TIME
	/// </summary>
	/// <param name="mps">Mps.</param> meters per second
	public void ChangeMoveSpeedLeft(float mps)
	{
		SetProperty("MoveSpeedLeft", (float)GetProperty("MoveSpeedLeft").value + mps);
	}

	/// <summary>
	/// Changes the move speed right OVER TIME
	/// </summary>
	/// <param name="mps">Mps.</param> meters per second
	public void ChangeMoveSpeedRight(float mps)
	{
		SetProperty("MoveSpeedRight", (float)GetProperty("MoveSpeedRight").value + mps);
	}

	/// <summary>
	/// Grow the specified size by p percent.
	/// </summary>
	/// <param name="p">Percent.</param>
	public void Grow(float p)
	{
		// The percentage is added to the scale rather than multiplied into it. Grow(10) adds 0.1
		// to X and Y, so 1.0 becomes 1.1 and 2.0 becomes 2.1.
		float percentChange = p / 100;
		Vector3 scale = gameObject.transform.localScale;
		scale.x = scale.x + percentChange;
		scale.y = scale.y + percentChange;
		SetProperty("Scale", scale);
	}

	/// <summary>
	/// Shrink the specified percent.
	/// </summary>
	/// <param name="p">Percent.</param>
	public void Shrink(float p)
	{
		// Subtracts p/100 from X and Y. Nothing here stops the scale from reaching zero or going
		// below it.
		float percentChange = p / 100;
		Vector3 scale = gameObject.transform.localScale;
		scale.x = scale.x - percentChange;
		scale.y = scale.y - percentChange;
		SetProperty("Scale", scale);
	}

	/// <summary>
	/// Grows the object p percent over time
	/// </summary>
	/// <param name="p">Percent</param>
	public void GrowOverTime(float p)
	{
		// The percentage is per second and is scaled by frame time. At 50 %/s and a deltaTime of
		// 0.02, scale grows by 0.01 in that frame.
		float percentChange = (p / 100) * Time.deltaTime;
		Vector3 scale = gameObject.transform.localScale;
		scale.x = scale.x + percentChange;
		scale.y = scale.y + percentChange;
		SetProperty("Scale", scale);
	}

	public void ShrinkOverTime(float p)
	{
		float percentChange = (p / 100) * Time.deltaTime;
		Vector3 scale = gameObject.transform.localScale;
		scale.x = scale.x - percentChange;
		scale.y = scale.y - percentChange;
		SetProperty("Scale", scale);
	}

	/// <summary>
	/// Sets the rotation.
	/// </summary>
	/// <param name="r">degrees</param>
	public void SetRotation(float r)
	{
		SetProperty("Rotation", r);
	}

	/// <summary>
	/// Faces the object.
	/// </summary>
	/// <param name="obj">Object.</param> Causes the linked object to face towrds object in world.
	public void FaceObject(KObject obj)
	{
		Vector3 dir; // direction of LinkObject() to face
					 // Get direction of thisObject to face
					 // Try to account for camera distances...
		if (gameObject.layer != obj.gameObject.layer)
		{
			Vector3 fromPoint;

			if (gameObject.layer == KConstants.SceneDefaultLayer ||
				gameObject.layer == 11 ||
				gameObject.layer == 12)
			{
				fromPoint = Camera.main.WorldToScreenPoint(transform.position);
			}
			else
			{
				fromPoint = sceneUICamera.WorldToScreenPoint(transform.position);
			}

			Vector3 toPoint;

			if (obj.gameObject.layer == KConstants.SceneDefaultLayer ||
				obj.gameObject.layer == 11 ||
				obj.gameObject.layer == 12)
			{
				toPoint = Camera.main.WorldToScreenPoint(obj.gameObject.transform.position);
			}
			else
			{
				toPoint = sceneUICamera.WorldToScreenPoint(obj.gameObject.transform.position);
			}

			fromPoint = Camera.main.ScreenToWorldPoint(fromPoint);
			toPoint = Camera.main.ScreenToWorldPoint(toPoint);
			dir = toPoint - fromPoint;
		}
		else
		{
			dir = obj.gameObject.transform.position - transform.position;
		}

		float rotateSpeed = 20.0f;
		// LookRotation with forward on Z points the object's local up axis (+Y) along dir.
		Quaternion targetRot = Quaternion.LookRotation(Vector3.forward, dir);
		// Each call turns only part of the way toward the target: 20 times deltaTime, capped at 1.
		// At 60 fps that is about a third of the remaining angle per frame, so the object must
		// face the target on repeated ticks to reach it.
		float step = Mathf.Min(rotateSpeed * Time.deltaTime, 1.0f);
		Quaternion newRot = Quaternion.Lerp(transform.rotation, targetRot, step);

		SetProperty("Rotation", newRot.eulerAngles.z);
	}

	/// <summary>
	/// Translates the up INSTANTLY
	/// </summary>
	/// <param name="meters">Meters.</param>
	public void TranslateUp(float meters)
	{
		// Translate moves along the object's own rotated axes, in units of 10 per meter.
		// TranslateUp(1) moves 10 units along local up, whereas MoveUp changes local Y directly
		// with no scaling.
		gameObject.transform.Translate(new Vector3(0f, meters * 10f, 0f));
	}

	/// <summary>
	/// Translates the down INSTANTLY
	/// </summary>
	/// <param name="meters">Meters.</param>
	public void TranslateDown(float meters)
	{
		gameObject.transform.Translate(new Vector3(0f, -meters * 10f, 0f));
	}

	/// <summary>
	/// Translates the left INSTANTLY
	/// </summary>
	/// <param name="meters">Meters.</param>
	public void TranslateLeft(float meters)
	{
		gameObject.transform.Translate(new Vector3(-meters * 10f, 0f, 0f));
	}

	/// <summary>
	/// Translates the right INSTANTLY
	/// </summary>
	/// <param name="meters">Meters.</param>
	public void TranslateRight(float meters)
	{
		gameObject.transform.Translate(new Vector3(meters * 10f, 0f, 0f));
	}

	/// <summary>
	/// Rotates the object counter clockwise INSTANTLY
	/// </summary>
	/// <param name="degrees">Degrees.</param>
	public void RotateCounterClockwise(float degrees)
	{
		gameObject.transform.Rotate(new Vector3(0f, 0f, degrees));
		// Rotation is read back from the transform after Rotate, so the property takes Unity's
		// normalised Euler angle from 0 to 360.
		SetProperty("Rotation", gameObject.transform.eulerAngles.z);
	}

	/// <summary>
	/// Rotates the object clockwise INSTANTLY
	/// </summary>
	/// <param name="degrees">Degrees.</param>
	public void RotateClockwise(float degrees)
	{
		gameObject.transform.Rotate(new Vector3(0f, 0f, -degrees));
		SetProperty("Rotation", gameObject.transform.eulerAngles.z);
	}

	/// <summary>
	/// Translates the up OVER TIME
	/// </summary>
	/// <param name="mps">Mps.</param>
	public void TranslateUpOverTime(float mps)
	{
		// The speed is in m/s and is scaled by frame time. 2 m/s at a deltaTime of 0.02 moves 0.4
		// units along local up in that frame.
		gameObject.transform.Translate(new Vector3(0f, mps * 10f, 0f)* Time.deltaTime);
	}

	/// <summary>
	/// Translates the down OVER TIME
	/// </summary>
	/// <param name="mps">Mps.</param>
	public void TranslateDownOverTime(float mps)
	{
		gameObject.transform.Translate(new Vector3(0f, -mps * 10f, 0f)* Time.deltaTime);
	}

	/// <summary>
	/// Translates the left OVER TIME
	/// </summary>
	/// <param name="mps">Mps.</param>
	public void TranslateLeftOverTime(float mps)
	{
		gameObject.transform.Translate(new Vector3(-mps * 10f, 0f, 0f)* Time.deltaTime);
	}

	/// <summary>
	/// Translates the right OVER TIME
	/// </summary>
	/// <param name="mps">Mps.</param>
	public void TranslateRightOverTime(float mps)
	{
		gameObject.transform.Translate(new Vector3(mps * 10f, 0f, 0f)* Time.deltaTime);
	}

	/// <summary>
	/// Changes the translate speed up OVER TIME.
	/// </summary>
	/// <param name="mps">Mps.</param>
	public void ChangeTranslateSpeedUp(float mps)
	{
		SetProperty("TranslateSpeedUp", (float)GetProperty("TranslateSpeedUp").value + mps);
	}

	/// <summary>
	/// Changes the translate speed down OVER TIME.
	/// </summary>
	/// <param name="mps">Mps.</param>
	public void ChangeTranslateSpeedDown(float mps)
	{
		SetProperty("TranslateSpeedDown", (float)GetProperty("TranslateSpeedDown").value + mps);
	}

	/// <summary>
	/// Changes the translate speed left OVER TIME.
	/// </summary>
	/// <param name="mps">Mps.</param>
	public void ChangeTranslateSpeedLeft(float mps)
	{
		SetProperty("TranslateSpeedLeft", (float)GetProperty("TranslateSpeedLeft").value + mps);
	}

	/// <summary>
	/// Changes the translate speed right OVER TIME.
	/// </summary>
	/// <param name="mps">Mps.</param>
	public void ChangeTranslateSpeedRight(float mps)
	{
		SetProperty("TranslateSpeedRight", (float)GetProperty("TranslateSpeedRight").value + mps);
	}

	/// <summary>
	/// Rotates the object counter clockwise over time
	/// </summary>
	/// <param name="degrees">Degrees.</param> per second
	public void RotateCounterClockwiseOverTime(float degrees)
	{
		gameObject.transform.Rotate(new Vector3(0f, 0f, degrees)* Time.deltaTime);
		SetProperty("Rotation", gameObject.transform.eulerAngles.z);
	}

	/// <summary>
	/// Rotates the object clockwise over time
	/// </summary>
	/// <param name="degrees">Degrees.</param> per second
	public void RotateClockwiseOverTime(float degrees)
	{
		gameObject.transform.Rotate(new Vector3(0f, 0f, -degrees)* Time.deltaTime);
		SetProperty("Rotation", gameObject.transform.eulerAngles.z);
	}

	/// <summary>
	/// Sets the scale.
	/// </summary>
	/// <param name="v">V.</param> Sets the object to arbitrary scale: e.g. x = 50 - means set object's width to fit 50% of screen
	public void SetScale(Vector3 v)
	{
		SetProperty("Scale", v);
	}

	public void SetMaterial(string m)
	{
		SetProperty("Material", m);
	}

	/// <summary>
	/// Smooths the chase cam.
	/// </summary>
	/// <param name="s">S.</param> Chases with stricter rules
	public void SmoothChaseCam(string s)
	{
		KCameraBehavior cam = Camera.main.gameObject.GetComponent<KCameraBehavior>();
		// The argument turns on orientation following for any choice except "Fixed Orientation".
		cam.SetFollowObject(gameObject, true, (s != "Fixed Orientation"));
	}

	/// <summary>
	/// Chases the cam.
	/// </summary>
	/// <param name="s">S.</param> Freely chases
	public void ChaseCam(string s)
	{
		KCameraBehavior cam = Camera.main.gameObject.GetComponent<KCameraBehavior>();
		cam.SetFollowObject(gameObject, false, (s != "Fixed Orientation"));
	}

	/// <summary>
	/// Sets the cam position.
	/// </summary>
	public void SetCamPosition()
	{
		KCameraBehavior cam = Camera.main.gameObject.GetComponent<KCameraBehavior>();
		cam.SetCameraPosition(gameObject.transform, false);
	}

	public void SmoothSetCamPosition()
	{
		KCameraBehavior cam = Camera.main.gameObject.GetComponent<KCameraBehavior>();
		cam.SetCameraPosition(gameObject.transform, true);
	}

	/// <summary>
	/// Plaies the sound.
	/// </summary>
	/// <param name="clip">Clip.</param>
	public void PlaySound(AudioClip clip)
	{
		GalnoVo.LocalSingletonBehaviour<GalnoVo.AudioManager>.I.Play(clip);
	}

	/// <summary>
	/// Clones the object.
	/// </summary>
	/// <param name="objToClone">Object to clone.</param>
	public void CloneObject(KSceneObject objToClone)
	{
		// Pass in the baseParent (keeps track of clones)
		environmentManager.DuplicateObject(objToClone, true, ThisObject);
	}

	/// <summary>
	/// Removes a clone of an object
	/// </summary>
	public void RemoveClone()
	{
		// Only objects created at runtime, such as clones, can be removed by this action. Scene
		// objects placed in the builder are left alone.
		if (ThisObject.createdAtRuntime)
		{
			environmentManager.RemoveObject(ThisObject, false);
		}
	}

	/// <summary>
	/// Check if material is m.
	/// </summary>
	/// <returns><c>true</c>, if material was ised, <c>false</c> otherwise.</returns>
	/// <param name="m">M.</param>
	public bool IsMaterial(string m)
	{
		return ((string)GetProperty("Material").value).Equals(m);
	}

	/// <summary>
	/// Check if this object is above another object.
	/// </summary>
	/// <returns><c>true</c>, if above object was ised, <c>false</c> otherwise.</returns>
	/// <param name="otherObject">Object.</param>
	public bool IsAboveObject(KObject otherObject)
	{
		return transform.localPosition.y > otherObject.transform.localPosition.y;
	}

	/// <summary>
	/// Check if this object is below another object.
	/// </summary>
	/// <returns><c>true</c>, if below object was ised, <c>false</c> otherwise.</returns>
	/// <param name="otherObject">Object.</param>
	public bool IsBelowObject(KObject otherObject)
	{
		return transform.localPosition.y < otherObject.transform.localPosition.y;
	}

	/// <summary>
	/// Check if this object is left of another object.
	/// </summary>
	/// <returns><c>true</c>, if left of object was ised, <c>false</c> otherwise.</returns>
	/// <param name="otherObject">Object.</param>
	public bool IsLeftOfObject(KObject otherObject)
	{
		return transform.localPosition.x < otherObject.transform.localPosition.x;
	}

	/// <summary>
	/// Check if this object is right of another object.
	/// </summary>
	/// <returns><c>true</c>, if right of object was ised, <c>false</c> otherwise.</returns>
	/// <param name="otherObject">Object.</param>
	public bool IsRightOfObject(KObject otherObject)
	{
		return transform.localPosition.x > otherObject.transform.localPosition.x;
	}

	public bool IsAboveCoordinate(float coord)
	{
		return transform.localPosition.y > coord;
	}

	public bool IsBelowCoordinate(float coord)
	{
		return transform.localPosition.y < coord;
	}

	public bool IsLeftOfCoordinate(float coord)
	{
		return transform.localPosition.x < coord;
	}

	public bool IsRightOfCoordinate(float coord)
	{
		return transform.localPosition.x > coord;
	}

	/// <summary>
	/// Check if the angle of this obect is greater than a specified angle
	/// </summary>
	/// <returns><c>true</c>, if angle greater than was ised, <c>false</c> otherwise.</returns>
	/// <param name="degree">Degree.</param>
	public bool IsAngleGreaterThan(float degree)
	{
		// The angle is brought into 0 to 360 before the comparison. A threshold of 370 therefore
		// never passes IsAngleGreaterThan, and a value of -10 never passes IsAngleLessThan.
		float zVal = gameObject.transform.eulerAngles.z % 360;

		if (zVal < 0)
		{
			zVal = 360 + zVal;
		}

		return zVal > degree;
	}

	/// <summary>
	/// Check if the angle of this obect is less than a specified angle
	/// </summary>
	/// <returns><c>true</c>, if angle less than was ised, <c>false</c> otherwise.</returns>
	/// <param name="degree">Degree.</param>
	public bool IsAngleLessThan(float degree)
	{
		float zVal = gameObject.transform.eulerAngles.z % 360;

		if (zVal < 0)
		{
			zVal = 360 + zVal;
		}

		return zVal < degree;
	}



	public bool IsSolid(bool b)
	{
		// Solid means the first Collider2D is not a trigger. The object must have a Collider2D.
		return !gameObject.GetComponent<Collider2D>().isTrigger == b;
	}

	/// <summary>
	/// Returns true if collided with object provided
	/// </summary>
	/// <returns><c>true</c>, if with object was collidedWithed, <c>false</c> otherwise.</returns>
	/// <param name="otherObject">Other object.</param>
	public bool CollidedWithObject(KObject otherObject)
	{
		foreach (KObject ob in collidedWithObject)
		{
			if (ob == otherObject)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Returns true if touching object provided
	/// </summary>
	/// <returns><c>true</c>, if with object was touchinged, <c>false</c> otherwise.</returns>
	/// <param name="otherObject">Other object.</param>
	public bool IsTouchingObject(KObject otherObject)
	{
		foreach (KObject ob in touchingObject)
		{
			if (ob == otherObject)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Invoked when you touch down on the object
	/// </summary>
	/// <returns><c>true</c>, if touch was tted, <c>false</c> otherwise.</returns>
	public bool TouchDown()
	{
		return updateClicked;
	}

	/// <summary>
	/// Returns true until touch up occurs
	/// </summary>
	/// <returns><c>true</c>, if touch was helded, <c>false</c> otherwise.</returns>
	public bool TouchHeld()
	{
		return pressed;
	}

	/// <summary>
	/// Invoked when you lift your finger from the screen after touching down
	/// </summary>
	/// <returns><c>true</c>, if touch was upped, <c>false</c> otherwise.</returns>
	public bool TouchUp()
	{
		return updateClickRelease;
	}

	/// <summary>
	/// If an object is currently visible
	/// </summary>
	/// <param name="b">If set to <c>true</c> b.</param>
	public bool IsSeen(bool b)
	{
		// Renderers are looked up once and cached. Renderers destroyed later are skipped by the
		// null check in the loop.
		if (rends == null)
			rends = GetComponentsInChildren<Renderer>();

		// With no renderer, or when the first renderer is destroyed or disabled, the object counts
		// as not seen, whatever the other renderers are doing.
		if (rends.Length > 0 && rends[0] != null && rends[0].enabled)
		{
			// Starts with a box that extends past any expected bounds, then widens it to the union
			// of the renderer bounds in X and Y.
			Vector3 min = new Vector3(10000, 10000);
			Vector3 max = new Vector3(-10000, -10000);

			for (int i = 0; i < rends.Length; i++)
			{
				if (rends[i] == null || rends[i].Equals(null))
					continue;

				Renderer rend = rends[i];

				if (min.x > rend.bounds.min.x)
					min.x = rend.bounds.min.x;

				if (min.y > rend.bounds.min.y)
					min.y = rend.bounds.min.y;

				if (max.x < rend.bounds.max.x)
					max.x = rend.bounds.max.x;

				if (max.y < rend.bounds.max.y)
					max.y = rend.bounds.max.y;
			}

			Vector3 vMax = Camera.main.WorldToViewportPoint(max);
			Vector3 vMin = Camera.main.WorldToViewportPoint(min);

			// The object counts as seen if any part of the combined box overlaps the main camera's
			// viewport, 0 to 1 on each axis. This also overwrites the value set by
			// OnBecameVisible.
			inCameraView = (vMax.x >= 0 && vMin.x <= 1
				&& vMax.y >= 0 && vMin.y <= 1);

			return inCameraView == b;
		}

		// A hidden object matches only when the condition asks for "not seen".
		return !b;
	}

	public bool IsHidden(bool b)
	{
		return (bool)GetProperty("Hidden").value == b;
	}

	/// <summary>
	/// Is the specified size larger than an object
	/// </summary>
	/// <param name="otherObject">Object.</param>
	public bool LargerThan(KObject otherObject)
	{
		// Area is width times height from KUtils.SizeOfObject. For example, 2×3 beats 1×5 because
		// 6 is greater than 5.
		Vector2 area1 = KUtils.SizeOfObject(ThisObject, null, false);
		Vector2 area2 = KUtils.SizeOfObject(otherObject, null, false);

		return area1.x * area1.y > area2.x * area2.y;
	}

	public bool SmallerThan(KObject otherObject)
	{
		Vector2 area1 = KUtils.SizeOfObject(ThisObject, null, false);
		Vector2 area2 = KUtils.SizeOfObject(otherObject, null, false);

		return area1.x * area1.y < area2.x * area2.y;
	}

	public bool TallerThan(KObject otherObject)
	{
		return KUtils.SizeOfObject(ThisObject, null, false).y > KUtils.SizeOfObject(otherObject, null, false).y;
	}

	public bool ShorterThan(KObject otherObject)
	{
		return KUtils.SizeOfObject(ThisObject, null, false).y < KUtils.SizeOfObject(otherObject, null, false).y;
	}

	public bool WiderThan(KObject otherObject)
	{
		return KUtils.SizeOfObject(ThisObject, null, false).x > KUtils.SizeOfObject(otherObject, null, false).x;
	}

	public bool NarrowerThan(KObject otherObject)
	{
		return KUtils.SizeOfObject(ThisObject, null, false).x < KUtils.SizeOfObject(otherObject, null, false).x;
	}

	public bool IsGroup(string groupName)
	{
		// Matching is exact and case-sensitive. An object with no group matches only a null name.
		return Equals(GetProperty("Group").value, groupName);
	}

	public bool IsGroupOwner()
	{
		bool result = false;

		if (GetProperty("GroupOwnerID") != null)
		{
			// An object owns a group look when the GroupOwnerID property exists and holds a value.
			result = GetProperty("GroupOwnerID").value != null;
		}

		return result;
	}

	/// <summary>
	/// Returns true if object exists for times specified
	/// </summary>
	/// <param name="f">The floating point zero.</param>
	public bool ExistedLongerThan(float f)
	{
		return objectLifetime > f;
	}

	/// <summary>
	/// Returns true if object has existed for less than specified time
	/// </summary>
	/// <param name="f">The floating point zero.</param>
	public bool ExistedShorterThan(float f)
	{
		return objectLifetime < f;
	}
	#endregion Get Set Properties

	#region Delegates
	public delegate bool CameraViewDelegate();

	public delegate void OnRescale();
	#endregion Delegates
}
