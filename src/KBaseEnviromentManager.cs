/*
 * Keeps the scene's registry of KObjects (the KSceneObjects found at start plus the system and
 * camera objects) and named classes of scene objects, and drives the simulation over them. Awake
 * gathers references and calls InitialState, whose coroutine waits one fixed update, loads the
 * "project" text asset into the event system, rebuilds groups and calls Run. Run snapshots every
 * registered object and switches it to runtime; Stop discards objects created at runtime and
 * restores the rest. The "Depth Index" behavior property serves as a shared stacking order.
 * Background scaling and input queries are handled here too, the latter by forwarding to the input
 * behavior.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WyrmTale;
using UnityEngine.EventSystems;
using System.Text.RegularExpressions;

/// <summary>
/// Other code reaches the instance through GetInstance, which caches the first one found in the
/// scene.
/// </summary>
public class KBaseEnviromentManager: MonoBehaviour {
	[HideInInspector]
	public GameObject inputGameObject;
	[HideInInspector]
	public GameObject systemGameObject;
	[HideInInspector]
	public GameObject rootObject;
	[HideInInspector]
	public GameObject UIObjects;
	[HideInInspector]
	public KCameraBehavior cameraBehavior;
	[HideInInspector]
	public KInputBehavior inputBehavior;
	[HideInInspector]
	public KSystemBehavior systemBehavior;
	
	[HideInInspector]
	public SpriteRenderer bgSpriteRenderer;
	
	private Camera sceneCamera;
	/// <summary>
	/// The four cover objects are looked up by name in Awake; ShowCover does nothing unless all
	/// four were found.
	/// </summary>
	private GameObject coverLeft;
	private GameObject coverRight;
	private GameObject coverTop;
	private GameObject coverBottom;
	
	[HideInInspector]
	public float initialCameraOrthoSize = 1.25f;
	
	/// <summary>
	/// Raised for the duration of each object-creation method and read through AddingNewObject.
	/// </summary>
	protected bool addingNewObject;
	
	[HideInInspector]
	public int maxClones = 100;

	/// <summary>
	/// Per-axis factor that maps the current background texture to a 1024x768 reference; it stays
	/// (1,1,1) for a texture of exactly that size.
	/// </summary>
	private Vector3 bgScale = Vector3.one;
	/// <summary>
	/// Each background child's scale as first seen, so later rescaling is computed from the
	/// original instead of compounding on earlier results.
	/// </summary>
	private List<Vector3> childOrigSizes = new List<Vector3>();
	
	[HideInInspector]
	public KGroupManager groupManager;
	
	/// <summary>
	/// Anchored positions of the left and right covers in landscape; the portrait pair below is
	/// used when the orientation is Portrait.
	/// </summary>
	private readonly Vector2 LEFT_LAND = new Vector2(-1024.0f, 0.0f);
	private readonly Vector2 RIGHT_LAND = new Vector2(1024.0f, 0.0f);
	
	private readonly Vector2 LEFT_PORT = new Vector2(-576.0f, 0.0f);
	private readonly Vector2 RIGHT_PORT = new Vector2(576.0f, 0.0f);

	private readonly Vector2 DEFAULT_RESOLUTION = new Vector2(2048.0f, 1536.0f);
	
	/// <summary>
	/// Holds scene objects, clones and the system and camera objects; created in Awake or
	/// EditorInit, so it is null before either has run.
	/// </summary>
	protected List<KObject> gameObjects;
	/// <summary>
	/// Maps a class name to its member scene objects; ClearScene replaces the whole dictionary.
	/// </summary>
	private Dictionary<string, List<KSceneObject>> objectClasses = new Dictionary<string, List<KSceneObject>>();
	
	#region getObject/DO Work

	public bool AddingNewObject {
		get {
			return this.addingNewObject;
		}
	}
	public List<KObject> GameObjects {
		get {
			return this.gameObjects;
		}
	}

	/// <summary>
	/// Builds a new list on every call, and the exact type test leaves out subclasses of
	/// KSceneObject.
	/// </summary>
	public List<KSceneObject> SceneObjects {
		get {
			List<KSceneObject> objs = new List<KSceneObject>();
			foreach (KObject obj in this.gameObjects) {
				if (obj.GetType() == typeof(KSceneObject)) {
					objs.Add((KSceneObject)obj);
				}
			}
			return objs;
		}
	}

	/// <summary>
	/// Returns the live dictionary, so changes made through it affect this manager directly.
	/// </summary>
	public Dictionary<string, List<KSceneObject>> ObjectClasses {
		get {
			return this.objectClasses;
		}
	}

	/// <summary>
	/// Returns false and changes nothing when the name already exists; RenameClass relies on this
	/// to refuse a target name that is in use.
	/// </summary>
	public bool AddObjectClass(string groupName) {
		if (!this.objectClasses.ContainsKey(groupName)) {
			this.objectClasses.Add(groupName, new List<KSceneObject>());
			return true;
		}
		return false;
	}

	/// <summary>
	/// Clears the "Group" property on every member through its "Base" behavior before dropping the
	/// key and deleting the event phrases filed under the name; returns false for an unknown name.
	/// </summary>
	public bool RemoveObjectClass(string groupName) {
		if (this.objectClasses.ContainsKey(groupName)) {
			List<KSceneObject> sceneObjs = this.GetObjectClass(groupName);
			// Walking from the end means entries removed from this list during the loop do not
			// shift entries not yet visited.
			for (int i = sceneObjs.Count-1; i >= 0; i--) {
				KSceneObject sceneObj = sceneObjs[i];
				KBaseBehavior beh = (KBaseBehavior)sceneObj.GetBehaviorByName("Base");
				beh.SetProperty("Group", null);
			}
			this.objectClasses.Remove(groupName);
			KEventManager.GetInstance().DeleteGroupEventPhrases(groupName);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns null both for a null or empty name and for an unknown name, so callers cannot tell
	/// those cases apart.
	/// </summary>
	public List<KSceneObject> GetObjectClass(string groupName) {
		if (string.IsNullOrEmpty(groupName)) {
			return null;
		}
		if (this.objectClasses.ContainsKey(groupName)) {
			return this.objectClasses[groupName];
		}
		return null;
	}

	/// <summary>
	/// A null name counts as 0 members; an empty string is looked up like any other key.
	/// </summary>
	public int ObjectClassLenght(string groupName) {
		if (groupName == null) {
			return 0;
		}
		if (this.objectClasses.ContainsKey(groupName)) {
			return this.objectClasses[groupName].Count;
		}
		return 0;
	}

	/// <summary>
	/// Creates the class on demand and ignores a second add of the same object, so each object
	/// appears at most once per class.
	/// </summary>
	public void AddToObjectClass(string groupName, KSceneObject sceneObject) {
		if (groupName == null) {
			return;
		}
		if (!this.objectClasses.ContainsKey(groupName)) {
			this.objectClasses.Add(groupName, new List<KSceneObject>());
		}
		List<KSceneObject> sceneObjectsInClass = this.objectClasses[groupName];
		if (!sceneObjectsInClass.Contains(sceneObject)) {
			sceneObjectsInClass.Add(sceneObject);
		}
	}

	/// <summary>
	/// The key is kept even when the list becomes empty; only the event phrases for the group are
	/// deleted at that point, including when the object was never a member of an already empty
	/// class.
	/// </summary>
	public void RemoveFromObjectClass(string groupName, KSceneObject sceneObject) {
		if (groupName == null) {
			return;
		}
		if (!this.objectClasses.ContainsKey(groupName)) {
			return;
		}
		List<KSceneObject> sceneObjectsInClass = this.objectClasses[groupName];
		if (sceneObjectsInClass.Contains(sceneObject)) {
			sceneObjectsInClass.Remove(sceneObject);
		}
		if (sceneObjectsInClass.Count == 0) {
			KEventManager.GetInstance().DeleteGroupEventPhrases(groupName);
		}
	}

	/// <summary>
	/// Order matters: the new class is created first, and a name already in use stops the rename
	/// before anything changes. Event phrases move to the new name, each member's "Group" is set to
	/// newName, and only then does RemoveObjectClass drop the old key and delete whatever phrases
	/// are still filed under oldName.
	/// </summary>
	public bool RenameClass(string oldName, string newName) {
		if (this.AddObjectClass(newName)) {
			KEventManager.GetInstance().RenameGroupEventPhrases(oldName, newName);
			List<KSceneObject> sceneObjs = this.GetObjectClass(oldName);
			for (int i = sceneObjs.Count-1; i >= 0; i--) {
				KSceneObject sceneObj = sceneObjs[i];
				KBaseBehavior beh = (KBaseBehavior)sceneObj.GetBehaviorByName("Base");
				beh.SetProperty("Group", newName);
			}
			this.RemoveObjectClass(oldName);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Projects the background's top-left and bottom-right corners to screen space and builds a
	/// rect measured from the top of the screen, with x always 0. For example, on a 1024x768 screen
	/// with corners at (62,700) and (962,68), width is 1024 &gt; 962, so the result is Rect(0, 68,
	/// 900, 632).
	/// </summary>
	public Rect ViewportRect()
	{
		Bounds bounds = bgSpriteRenderer.bounds;
		Vector3 tl = Camera.main.WorldToScreenPoint(new Vector3(bounds.min.x, bounds.max.y, 0));
		Vector3 br = Camera.main.WorldToScreenPoint(new Vector3(bounds.max.x, bounds.min.y, 0));
		if (Screen.width > br.x) {
			// In case the background is stretched on landscape (Unity Player)
			return new Rect(0, (Screen.height - tl.y), (br.x - tl.x), tl.y - br.y);
		}
		return new Rect(0, (Screen.height - tl.y), Screen.width, tl.y - br.y);
	}

	#endregion
	
	#region Simulation state
	public bool IsRunning {
		get {
			return this.isRunning;
		}
	}
	private bool isRunning;

	/// <summary>
	/// Awake assumes objects tagged "Background" with a SpriteRenderer and "UIRoot", a Camera.main
	/// carrying a KObject and a KCameraBehavior, and an assigned systemGameObject; a missing one
	/// fails here.
	/// </summary>
	private void Awake() {
		this.gameObjects = new List<KObject>();

		this.groupManager = new KGroupManager();

		//get the root GameObject for the game
		this.rootObject = GameObject.FindGameObjectWithTag("Root");
		
		this.UIObjects = GameObject.FindGameObjectWithTag("UIRoot");
		this.bgSpriteRenderer = GameObject.FindGameObjectWithTag("Background").GetComponent<SpriteRenderer>();
		
		this.inputBehavior = this.GetComponentInChildren<KInputBehavior>();
		this.systemBehavior = this.GetComponentInChildren<KSystemBehavior>();

		KObject systemObject = this.systemGameObject.GetComponent<KObject>();

		KObject cameraObject = Camera.main.gameObject.GetComponent<KObject>();
		cameraObject.name = "Camera";
		this.cameraBehavior = cameraObject.gameObject.GetComponent<KCameraBehavior>();

		this.initialCameraOrthoSize = 1.25f;
		
		// FindObjectsOfType finds only active objects, so inactive scene objects are left out of
		// the registry; system and camera are appended after all scene objects.
		foreach (KSceneObject obj in GameObject.FindObjectsOfType<KSceneObject>()) {		
			this.gameObjects.Add(obj.GetComponent<KObject>());
		}
		this.gameObjects.Add(systemObject);
		this.gameObjects.Add(cameraObject);

		this.coverLeft = GameObject.Find("LeftCover");
		this.coverRight = GameObject.Find("RightCover");
		this.coverTop = GameObject.Find("TopCover");
		this.coverBottom = GameObject.Find("BottomCover");

		// Runs last because InitialState needs the system and camera behaviors found above.
		this.InitialState();
	}
	
	private static KBaseEnviromentManager instance;
	
	public static KBaseEnviromentManager GetInstance() {
		// Unity's object test also treats a destroyed instance as missing, so a destroyed manager
		// is replaced by a fresh lookup.
		if (!instance) {
			instance = FindObjectOfType(typeof(KBaseEnviromentManager)) as KBaseEnviromentManager;
		}
		return instance;
	}
	
	/// <summary>
	/// Edit-mode counterpart of Awake: it creates child "Input" and "System" objects with their
	/// behaviors rather than finding them, and initialises the three behaviors with a null name. It
	/// collects no scene objects and starts no coroutine, so gameObjects stays empty until
	/// RecreateGroups fills it.
	/// </summary>
	public void EditorInit() {
		this.gameObjects = new List<KObject>();

		this.groupManager = new KGroupManager();

		//get the root GameObject for the game
		this.rootObject = GameObject.FindGameObjectWithTag("Root");
		
		this.UIObjects = GameObject.FindGameObjectWithTag("UIRoot");
		this.bgSpriteRenderer = GameObject.FindGameObjectWithTag("Background").GetComponent<SpriteRenderer>();
		
		this.inputGameObject = new GameObject();
		this.inputGameObject.transform.parent = this.transform;
		this.inputGameObject.name = "Input";
		KObject inputObject = this.inputGameObject.AddComponent<KObject>();
		this.inputBehavior = (KInputBehavior)inputObject.AddBehavior("KInputBehavior");
		
		this.systemGameObject = new GameObject();
		this.systemGameObject.transform.parent = this.transform;
		this.systemGameObject.name = "System";
		KObject systemObject = this.systemGameObject.AddComponent<KObject>();
		this.systemBehavior = (KSystemBehavior)systemObject.AddBehavior("KSystemBehavior");

		KObject cameraObject = Camera.main.gameObject.GetComponent<KObject>();
		cameraObject.name = "Camera";
		this.cameraBehavior = cameraObject.gameObject.GetComponent<KCameraBehavior>();

		this.initialCameraOrthoSize = 1.25f;

		this.inputBehavior.Init(null);
		this.systemBehavior.Init(null);
		this.cameraBehavior.Init(null);
		
		this.systemBehavior.InitialState();
		this.cameraBehavior.InitialState();	
	}
	/// <summary>
	/// Appends every found scene object to gameObjects as it stands, without clearing it first, and
	/// then rebuilds all groups and their colliders.
	/// </summary>
	public void RecreateGroups() {
		foreach (KSceneObject obj in GameObject.FindObjectsOfType<KSceneObject>()) {		
			this.gameObjects.Add(obj.GetComponent<KObject>());
		}
		this.groupManager.ClearAllGroups();
		this.groupManager.RecreateGroups();
		this.groupManager.CreateCollidersForAllGroups();
	}

	/// <summary>
	/// Puts the system and camera back into their initial state, marks the scene stopped and
	/// schedules WaitForInit, which later calls Run.
	/// </summary>
	protected void InitialState() {		
		this.systemBehavior.InitialState();
		this.cameraBehavior.InitialState();
		
		this.isRunning = false;
		
		this.StartCoroutine(this.WaitForInit());
	}
	
	private IEnumerator WaitForInit() {
		// Defers loading until after a fixed update instead of doing it inside Awake.
		yield return new WaitForFixedUpdate();

		// Resources.Load returns null when no "project" text asset exists, so reading its text
		// then fails.
		KSavedStateManager.ConfigureEvents(Resources.Load<TextAsset>("project").text, true);

		// Groups are cleared and rebuilt after the events are configured, and Run is the last
		// step, so the scene starts running without user input.
		this.groupManager.ClearAllGroups();
		this.groupManager.RecreateGroups();
		this.groupManager.CreateCollidersForAllGroups();
		this.Run();
	}
	
	public void ToggleRunning() {
		if (!this.IsRunning) {
			this.Run();
		} else {
			this.Stop();
		}
	}
	
	/// <summary>
	/// The event reorder only happens on the stopped-to-running transition, but every call saves
	/// each object's state again, so calling Run while running replaces the snapshot that Stop
	/// restores.
	/// </summary>
	public virtual void Run() {
		if (!this.isRunning) {
			KEventManager.GetInstance().HackEventsOrder();
		}
		this.ShowCover(true);
		this.isRunning = true;
		for (int i = 0; i < this.gameObjects.Count; i++) {
			KObject obj = this.gameObjects[i];
			// State is saved before runtime mode is switched on, so the snapshot holds the
			// edit-time values.
			obj.SaveObjectState();
			obj.SetRuntime(true);
		}
		this.inputBehavior.SetRuntime(true);
	}

	/// <summary>
	/// Base implementation always reports false; SetBackgroundOrientation uses it to decide whether
	/// portrait may be applied outside runtime.
	/// </summary>
	public virtual bool IsEditor() {
		return false;
	}
	
	public void Stop() {
		if (this.isRunning) {
			KEventManager.GetInstance().HackRestoreOrder();
		}
		this.ShowCover(false);
		
		List<KObjectGroup> groupsToRemove = new List<KObjectGroup>();
		// Runs from the end because RemoveObject takes entries out of gameObjects during the loop.
		for (int i = this.gameObjects.Count-1; i >= 0; i--) {
			KObject obj = this.gameObjects[i];
			if (obj.createdAtRuntime) {
				// Runtime group owners are only collected here and destroyed after the loop, while
				// runtime objects inside a group are left for that group's destruction; only
				// ungrouped runtime objects are removed directly.
				if (this.groupManager.IsGroupOwner(obj.gameObject)) {
					groupsToRemove.Add(this.groupManager.GroupForOwnerGameObject(obj.gameObject));
				} else if (!this.groupManager.IsObjectGrouped(obj)) {
					this.RemoveObject(obj);
				}
			} else if (obj != null) {
				// Objects that existed before Run are reactivated, restored from the snapshot
				// taken by Run and taken out of runtime mode.
				obj.gameObject.SetActive(true);
				obj.ResetObjectState();
				obj.SetRuntime(false);
			}
		}
		foreach (KObjectGroup group in groupsToRemove) {
			this.groupManager.DestroyGroup(group, false);
		}
		this.groupManager.DisableCollidersForAllGroups();
		
		
		this.isRunning = false;
		this.inputBehavior.SetRuntime(false);
	}
	
	/// <summary>
	/// Hiding disables all four covers. Showing enables them and then, for "Landscape", places the
	/// side covers at x = ±1024 and hides top and bottom; for "Portrait", places the sides at x =
	/// ±576 and keeps top and bottom. Any other orientation value leaves all four shown at their
	/// current positions.
	/// </summary>
	public void ShowCover(bool show) {
		if (this.coverLeft == null || this.coverRight == null || this.coverTop == null || this.coverBottom == null) {
			return;
		}
		this.coverLeft.GetComponent<UnityEngine.UI.Image>().enabled = show;
		this.coverRight.GetComponent<UnityEngine.UI.Image>().enabled = show;
		this.coverTop.GetComponent<UnityEngine.UI.Image>().enabled = show;
		this.coverBottom.GetComponent<UnityEngine.UI.Image>().enabled = show;
		if (show) {
			if (this.systemBehavior.GetProperty("Orientation").value.Equals("Landscape")) {
				coverLeft.GetComponent<RectTransform>().anchoredPosition = LEFT_LAND;
				coverRight.GetComponent<RectTransform>().anchoredPosition = RIGHT_LAND;
				this.coverTop.GetComponent<UnityEngine.UI.Image>().enabled = false;
				this.coverBottom.GetComponent<UnityEngine.UI.Image>().enabled = false;
			} else if (this.systemBehavior.GetProperty("Orientation").value.Equals("Portrait")) {
				this.coverTop.GetComponent<UnityEngine.UI.Image>().enabled = show;
				this.coverBottom.GetComponent<UnityEngine.UI.Image>().enabled = show;
				coverLeft.GetComponent<RectTransform>().anchoredPosition = LEFT_PORT;
				coverRight.GetComponent<RectTransform>().anchoredPosition = RIGHT_PORT;
			}
		}
	}

	#endregion
	
	#region Helpers
	
	/// <summary>
	/// Chooses a vertical offset from the camera aspect by the first threshold it does not exceed.
	/// For example, an aspect of 0.5625 fails the 0.5 test and passes 0.6, giving (0, 181); any
	/// aspect above 0.67 gives (0, 0).
	/// </summary>
	public Vector2 HeightOffset()
	{
		Vector2 resultHeightOffset = Vector2.zero;
		float currentAspect = cameraBehavior.Aspect();

		if (currentAspect <= 0.5f) {
			resultHeightOffset = new Vector2(0.0f, 296.0f);
		} else if (currentAspect <= 0.6f) {
			resultHeightOffset = new Vector2(0.0f, 181.0f);
		} else if (currentAspect <= 0.64f) {
			resultHeightOffset = new Vector2(0.0f, 118.0f);
		} else if (currentAspect <= 0.67f) {
			resultHeightOffset = new Vector2(0.0f, 74.0f);
		}

		return resultHeightOffset;
	}
	
	public void InitializeBackground()
	{
		this.SetBackgroundImage(null);
	}

	public void SetBackgroundColor(Color replaceColor)
	{
		// Without a sprite the color is left unchanged, and CurrentBackgroundColor then reports
		// black.
		if (this.bgSpriteRenderer.sprite != null)
		{
			this.bgSpriteRenderer.color = replaceColor;
		}
	}

	public Color CurrentBackgroundColor()
	{
		Color returnColor = Color.black;
		if (this.bgSpriteRenderer.sprite != null)
		{
			returnColor = this.bgSpriteRenderer.color;
		}
		return returnColor;
	}

	/// <summary>
	/// The old sprite is dropped and unused assets unloaded before the new one is made; a null
	/// image falls back to "Textures/blank_bg". The sprite uses 300 pixels per unit with a centered
	/// pivot.
	/// </summary>
	public virtual void SetBackgroundImage(Texture2D replaceImage)
	{
		string bgIdAssetKey = "Textures/blank_bg";
		if (this.bgSpriteRenderer.sprite != null)
		{
			//save memory from garbage
			this.bgSpriteRenderer.sprite = null;
			
			Resources.UnloadUnusedAssets();
		}
		
		if (replaceImage == null) {
			replaceImage = Resources.Load(bgIdAssetKey) as Texture2D;
		}
		
		this.bgScale = Vector3.one;
    	Rect rect = new Rect(0, 0, replaceImage.width, replaceImage.height);
		Vector2 pivot = new Vector2(0.5f, 0.5f);
		Sprite bgSprite = Sprite.Create(replaceImage, rect, pivot, 300.0f);
		this.bgSpriteRenderer.sprite = bgSprite;
		// For example, a 2048x1536 texture gives bgScale (0.5, 0.5), so the background stays the
		// same world size as a 1024x768 one.
		if (replaceImage.width != 1024 || replaceImage.height != 768) {
			this.bgScale = new Vector3(1024.0f/replaceImage.width, 768.0f/replaceImage.height);
		}
		this.OrthographicSizeChanged();
	}

	public void SetBackgroundOrientation(string orientation, bool run) {
		// Portrait is applied only when the orientation is "Portrait" and either run is true or
		// this is not an editor manager; every other case yields LandscapeLeft.
		Screen.orientation = (run || !this.IsEditor()) && orientation.Equals("Portrait") ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft;
		this.OrthographicSizeChanged();
	}
	
	/// <summary>
	/// Scales the background from the camera's viewport size. Example: viewport 2.5 gives camRatio
	/// 2.5/1.25 = 2; with ScaleMult 1 and bgScale 0.5, both axes become 2/10 × 0.5 = 0.1. ScaleMult
	/// divides the x scale but multiplies the y scale. The UI camera's orthographic size is set to
	/// viewport × ScaleMult.
	/// </summary>
	public void OrthographicSizeChanged()
	{
		if (this.cameraBehavior == null) {
			return;
		}
		float viewportSize = cameraBehavior.ViewportSize();
		float camRatio = viewportSize/initialCameraOrthoSize;
		float multVal = this.systemBehavior.ScaleMult;
		if (bgSpriteRenderer != null) {
	        bgSpriteRenderer.gameObject.transform.localScale = new Vector3((camRatio/10.0f)*this.bgScale.x / multVal, (camRatio/10.0f)*this.bgScale.y*multVal, 1.0f);	        
	        int index = 0;
	        foreach(Transform child in bgSpriteRenderer.transform) {
	            // Original sizes are recorded while the list is shorter than the child count, and
	            // entries are matched to children by position. Dividing by bgScale cancels the
	            // parent's factor, so a child of scale 1 under bgScale 0.5 gets 2.
	            if (childOrigSizes.Count < bgSpriteRenderer.transform.childCount)
	            {
	                childOrigSizes.Add(child.localScale);
	            }
	            child.localScale = new Vector3(childOrigSizes[index].x / this.bgScale.x, childOrigSizes[index].y / this.bgScale.y, 1.0f);
	            index++;
	        }
		}
		this.UIObjects.GetComponentInParent<Camera>().orthographicSize = viewportSize * multVal;
	}
	
	#endregion

	/// <summary>
	/// Compacts the stacking order before destroying the object. Its own index is set to -1, then
	/// every later index moves down one: with objects at 0 to 4, removing the one at 2 moves 3 to 2
	/// and 4 to 3. An empty index still advances swapVal, so a gap moves down rather than closing.
	/// The soft flag chooses between deleting only the sentences that use the object and deleting
	/// its events.
	/// </summary>
	public void RemoveObject(KObject obj, bool soft = false)
	{
		if (obj == null)
		{			
			return;
		}
		int i = this.GetSortOrderIndexForObject(obj);
		if (i != -1)
		{
			this.SetSortOrderIndexOnObject(obj, -1);
			int maxValue = this.CurrentHighestSortOrderIndex();
			int swapVal = i;
			i++;
			for (int j = i; j <= maxValue; j++)
			{
				KObject otherObj = this.GetObjectAtSortOrderIndex(j);
				if (otherObj != null)
				{
					this.SetSortOrderIndexOnObject(otherObj, swapVal);
				}
				swapVal = j;
			}
		}
		if (obj.GetType() == typeof(KSceneObject)) {
			KSceneObject sceneObj = (KSceneObject)obj;
			this.RemoveFromObjectClass(sceneObj.Class, sceneObj);
		}

		if (soft) {
			KEventManager.GetInstance().DeleteSentencesWithObject(obj);
		} else {
			KEventManager.GetInstance().DeleteEventWithObject(obj);
		}
		this.groupManager.RemoveFromAnyGroup(obj, false);
		this.gameObjects.Remove(obj);
		// DestroyImmediate is used rather than Destroy, so the GameObject is gone as soon as this
		// returns.
		DestroyImmediate(obj.gameObject);
	}
	
	/// <summary>
	/// Returns the registered entry that equals objToFind, or null when it is not in gameObjects.
	/// </summary>
	public KObject GetObject(KObject objToFind) {
		KObject foundObj = null;
		for (int i=0; i<this.gameObjects.Count; i++) {
			if (objToFind == this.gameObjects[i]) {
				foundObj = this.gameObjects[i];
				break;
			}
		}
		return foundObj;
	}

	/// <summary>
	/// Returns the first object in list order with that exact name; a null or empty name, or a
	/// missing list, yields null.
	/// </summary>
	public KObject GetObject(string name) {
		KObject foundObj = null;
		if (!string.IsNullOrEmpty(name) && this.gameObjects != null) {
			for (int i=0; i<this.gameObjects.Count; i++) {
				if (name == this.gameObjects[i].Name) {
					foundObj = this.gameObjects[i];
					break;
				}
			}
		}
		return foundObj;
	}
	
	/// <summary>
	/// Counts only objects flagged createdAtRuntime, the ones Stop later removes.
	/// </summary>
	public int ActiveClonedObjects() {
		int count = 0;
		foreach (KObject obj in this.gameObjects) {
			if (obj.createdAtRuntime) {
				count++;
			}
		}
		return count;
	}
	
	/// <summary>
	/// Builds a scene object at pos with z forced to 0, a base behavior and either a gif or a
	/// sprite behavior. A taken name gets a numeric suffix starting at 2: with "Tree" and "Tree 2"
	/// present, the result is "Tree 3". The behaviors receive the requested name, not the adjusted
	/// one.
	/// </summary>
	public KSceneObject AddObjectToWorldWithUUIDAndPos(string asset_uuid, string object_name, Vector3 pos, string type)
	{
		this.addingNewObject = true;

		GameObject newGameObject = new GameObject();
		//start on the default layer
		newGameObject.gameObject.layer = KConstants.SceneDefaultLayer;
		//add it to the scene as a child
		newGameObject.transform.parent = this.rootObject.transform;
		newGameObject.transform.localScale = Vector3.one;
		newGameObject.transform.position = new Vector3(pos.x, pos.y, 0);
		newGameObject.transform.eulerAngles = new Vector3(0, 0, 0);

		KSceneObject obj = newGameObject.AddComponent<KSceneObject>();
		this.AddEditorBehaviors(newGameObject);

		List<string> behaviorClassNames = new List<string>();
		behaviorClassNames.Add("KBaseBehavior");
		if (type == "gif") {
			behaviorClassNames.Add("KGifBehavior");
		} else {
			behaviorClassNames.Add("KSpriteBehavior");
		}
		for (int i=0; i<behaviorClassNames.Count; i++) {
			string behaviorClassName = behaviorClassNames[i];
			obj.AddBehavior(behaviorClassName);
		}
		string candidateName = object_name;
		int count = 2;
		while (this.GetObject(candidateName) != null) {
			candidateName = object_name + " " + count.ToString();
			count += 1;
		}
		obj.Name = candidateName;
		foreach (KBehavior behavior in obj.Behaviors) {
			behavior.ObjectAddedToScene(asset_uuid, object_name);
		}
		//add our finished object to the list of game objects
		this.gameObjects.Add(obj);
		
		this.addingNewObject = false;
		
		return obj;
	}

	/// <summary>
	/// Starts from 0, so an empty scene, or one where all indices are negative, returns the same
	/// value as a single object at index 0.
	/// </summary>
	public int CurrentHighestSortOrderIndex()
	{
		int max = 0;
		foreach (KObject obj in this.gameObjects) {
			foreach (KBehavior behavior in obj.Behaviors) {
				int sortIndex;
				if (behavior.GetProperty("Depth Index") != null && int.TryParse(behavior.GetProperty("Depth Index").value.ToString(), out sortIndex) && sortIndex > max) {
					max = sortIndex;
				}
			}
		}
		return max;
	}

	/// <summary>
	/// Swaps the object with the nearest lower occupied index, skipping gaps: with the object at 3,
	/// nothing at 2 and another at 1, the other object becomes 3 and this one 1. Nothing happens at
	/// index 0, for an object without a Depth Index (-1), or when nothing lies below.
	/// </summary>
	public void OnSendBack(GameObject theObject)
	{
		if (theObject == null)
		{
			return;
		}
		KSceneObject obj = theObject.GetComponent<KSceneObject>();
		if (obj == null)
		{
			return;
		}
		int i = this.GetSortOrderIndexForObject(obj);
		if (i == 0)
		{
			return;
		}
		int swapVal = i;
		KObject swapObj = null;
		// The increment part decrements i and then looks up that index, so when the loop stops i
		// is where swapObj was found.
		for (; i >= 0 && swapObj == null; i--, swapObj = this.GetObjectAtSortOrderIndex(i)) {}
		if (i < 0 || swapObj == null)
		{
			return;
		}
		this.SetSortOrderIndexOnObject(swapObj, swapVal);
		this.SetSortOrderIndexOnObject(obj, i);
	}

	/// <summary>
	/// Mirror of OnSendBack: swaps with the nearest higher occupied index, and does nothing when
	/// already at the highest index or when no object lies above.
	/// </summary>
	public void OnSendForward(GameObject theObject)
	{
		if (theObject == null)
		{
			return;
		}
		KSceneObject obj = theObject.GetComponent<KSceneObject>();
		if (obj == null)
		{
			return;
		}
		int i = this.GetSortOrderIndexForObject(obj);
		int maxValue = this.CurrentHighestSortOrderIndex();
		if (i == maxValue)
		{
			return;
		}
		int swapVal = i;
		KObject swapObj = null;
		for (; i <= maxValue && swapObj == null; i++, swapObj = this.GetObjectAtSortOrderIndex(i)) {}
		if (i > maxValue || swapObj == null)
		{
			return;
		}
		this.SetSortOrderIndexOnObject(swapObj, swapVal);
		this.SetSortOrderIndexOnObject(obj, i);
	}

	/// <summary>
	/// Writes the same value to every behavior of the object, not only to those that already have
	/// the property.
	/// </summary>
	public void SetSortOrderIndexOnObject(KObject anObj, int sortIndex)
	{
		foreach (KBehavior behavior in anObj.Behaviors) {
			behavior.SetProperty("Depth Index", sortIndex);
		}
	}
	
	/// <summary>
	/// Returns -1 only when no behavior has a Depth Index. If the property exists but no value
	/// parses, a failed int.TryParse leaves sortIndex at 0, so 0 is returned.
	/// </summary>
	public int GetSortOrderIndexForObject(KObject anObj)
	{
		int sortIndex = -1;
		if (!this.ObjectContainsSortOrderIndex(anObj))
		{
			return -1;
		}
		foreach (KBehavior behavior in anObj.Behaviors) {
			if (behavior.GetProperty("Depth Index") != null && int.TryParse(behavior.GetProperty("Depth Index").value.ToString(), out sortIndex)) {
				return sortIndex;
			}
		}
		return sortIndex;
	}

	public bool ObjectContainsSortOrderIndex(KObject anObj)
	{
		foreach (KBehavior behavior in anObj.Behaviors) {
			if (behavior.GetProperty("Depth Index") != null) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the first object in list order with that index, so with duplicate indices the later
	/// holders are never found.
	/// </summary>
	public KObject GetObjectAtSortOrderIndex(int index)
	{
		foreach (KObject obj in this.gameObjects) {
			foreach (KBehavior behavior in obj.Behaviors) {
				int sortIndex;
				if (behavior.GetProperty("Depth Index") != null && int.TryParse(behavior.GetProperty("Depth Index").value.ToString(), out sortIndex) && index == sortIndex) {
					return obj;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Reads only "Object Name" and places the object at the camera's x and y on the root; the name
	/// is not made unique. Behaviors are applied afterwards by AddBehaviorsToObjectFromJSON.
	/// </summary>
	public virtual KSceneObject AddObjectToWorldFromJSON(JSON js) {
		this.addingNewObject = true;

		string objName = (string)js["Object Name"];
		
		GameObject newGameObject = new GameObject();
		newGameObject.gameObject.layer = KConstants.SceneDefaultLayer;

		Vector3 defaultPos = Camera.main.transform.position;
		newGameObject.transform.parent = this.rootObject.transform;
		newGameObject.transform.localScale = new Vector3(1, 1, 1);
		newGameObject.transform.localPosition = new Vector3(defaultPos.x, defaultPos.y, 0);
		newGameObject.transform.localEulerAngles = new Vector3(0, 0, 0);
		newGameObject.name = objName;
		KSceneObject obj = newGameObject.AddComponent<KSceneObject>();
		obj.Init();
		obj.Name = objName;
		this.AddEditorBehaviors(newGameObject);

		//add our finished object to the list of game objects
		this.gameObjects.Add(obj);
		
		this.addingNewObject = false;
		
		return obj;
	}
	
	public void AddBehaviorsToObjectFromJSON(KSceneObject kObject, JSON js) {
		this.addingNewObject = true;
		
		JSON[] objectBehaviors = js.ToArray<JSON>("Object Behaviors");
		
		foreach (JSON objBehaviorJS in objectBehaviors) {
			string className = objBehaviorJS.ToString("Behavior Class Name");
			string behaviorName = objBehaviorJS.ToString("Behavior Name");
			KBehavior behavior;
			// A behavior that already exists under the saved name is reused; otherwise one is
			// added by class name.
			if ((behavior = kObject.GetBehaviorByName(behaviorName)) == null) {
				behavior = kObject.AddBehavior(className);
			}
			if (!Application.isPlaying) {
				behavior.Init(behaviorName);
			}
			behavior.ObjectAddedToScene();
			JSON[] behaviorProperties = objBehaviorJS.ToArray<JSON>("Behavior Properties");
			string behaviorVersion = objBehaviorJS.ToString("Version");
			// A version such as "1.2.3" becomes [1, 2, 3]; int.Parse throws on any part that is
			// not a number.
			string[] vrs = behaviorVersion.Split('.');
			int[] version = new int[vrs.Length];
			for (int i=0; i<vrs.Length; i++) {
				version[i] = int.Parse(vrs[i]);
			}
			behavior.SetPropertiesToJSON(behaviorProperties, version);
		}
		// In edit mode, once all saved behaviors are applied, every behavior on the object whose
		// Setup flag is still false is destroyed.
		if (!Application.isPlaying) {
			foreach (KBehavior behavior in kObject.GetComponents<KBehavior>()) {
				if (!behavior.Setup) {
					DestroyImmediate(behavior);
				}
			}
		}
		this.addingNewObject = false;
	}
	
	/// <summary>
	/// Copies an object with its behaviors, optionally its event sentences, and, for a group owner,
	/// its whole group. A non-null cloneAtObj marks the copy as created at runtime. While running,
	/// returns null once more than maxClones runtime clones exist.
	/// </summary>
	public KSceneObject DuplicateObject(KObject objectToDup, bool duplicateEvents, KObject cloneAtObj)
	{
		this.addingNewObject = true;

		if (this.IsRunning && this.ActiveClonedObjects() > this.maxClones) {
			// The flag is lowered before the early return so a refused clone does not leave it
			// raised.
			this.addingNewObject = false;
			return null;
		}

		GameObject result = new GameObject();

		// Get default position: camera center
		Vector3 defaultPos = Camera.main.transform.position;
		defaultPos.z = 0;

		result.transform.parent = this.rootObject.transform;
		result.layer = KConstants.SceneDefaultLayer;
		KSceneObject kObject = result.AddComponent<KSceneObject>();
		this.AddEditorBehaviors(result);

		// Copy all behaviors
		foreach(KBehavior otherB in objectToDup.GetComponents(typeof(KBehavior))) {
			// Behaviors already present, such as those from AddEditorBehaviors, are reused by
			// name, so the copy does not get duplicates.
			KBehavior b = kObject.GetBehaviorByName(otherB.BehaviorName);
			if (b == null) {
				b = kObject.AddBehavior(otherB.BehaviorClassName);
			}
			b.SetPropertiesToOther(otherB);
			b.ObjectAddedToScene();
			b.BehaviorName = otherB.BehaviorName;
			if (otherB.GetProperty("Depth Index") != null) {
				// kObject is not yet in gameObjects, so every copied behavior with a Depth Index
				// gets the same value, one above the current top.
				b.SetProperty("Depth Index", this.CurrentHighestSortOrderIndex() + 1);
			}
			if (this.IsRunning)
			{
				b.SetRuntime(true);			
			}
		}

		// With cloneAtObj the copy takes that object's position and rotation and is flagged for
		// removal by Stop; otherwise it copies the source's position, local scale and rotation.
		if (cloneAtObj != null) {
			result.transform.position = cloneAtObj.transform.position;
			result.transform.rotation = cloneAtObj.transform.rotation;
			kObject.createdAtRuntime = true;
		} else {
			result.transform.position = objectToDup.transform.position;
			result.transform.localScale = objectToDup.transform.localScale;
			result.transform.rotation = objectToDup.transform.rotation;
		}
		if (!this.IsRunning) {
			// Outside runtime the copy is renamed with a "-c" counter after any existing
			// "-c<digits>" suffix is stripped, so copying "Tree-c2" yields "Tree-c1", or the first
			// free number after it.
			string baseName = Regex.Replace(kObject.Name, "-c[\\d-]+$", string.Empty) + "-c";
			string candidateName = baseName;
			int count = 1;
			do {
				candidateName = baseName + count.ToString();
				count++;
			} while (this.GetObject(candidateName) != null);
			kObject.Name = candidateName;
		}
		//copy events for new object as well
		if (duplicateEvents) {
			// Iterates a snapshot, so sentences added by AddNewEventSentence inside the loop are
			// not themselves visited.
			List <KEventSentence> events = new List<KEventSentence>(KEventManager.GetInstance().Events);
			foreach(KEventSentence evt in events) {
				bool shouldDup = false;
				KEventSentence copy = evt.Copy();
				foreach(KEventBlock block in copy.GetBlocks()) {
					if (block.GetType() == typeof(KEventBlockPhrase)) {
						KEventBlockPhrase phrase = (KEventBlockPhrase)block;
						if (phrase.subscribedObject == objectToDup) {
							phrase.subscribedObject = kObject;
							shouldDup = true;
						}
						if (phrase.parameters != null && phrase.parameters.Length != 0 && phrase.parameters[0] == objectToDup) {
							// A phrase that clones the source object drops the whole copied
							// sentence, even when an earlier block had already marked it for
							// duplication.
							if (phrase.methodName.Equals("CloneObject")) {
								shouldDup = false;
								break; //We want no slef cloneObject events
							} else {
								// The parameter array is shared with the source rule, so the copy
								// gets its own before its first entry moves to the new object.
								phrase.parameters = (object[])phrase.parameters.Clone();
								phrase.parameters[0] = kObject;
								shouldDup = true;
							}
						}
					}
				}
				if (shouldDup) {
					KEventManager.GetInstance().AddNewEventSentence(copy);
				}
			}
		}
		//add our object to the list of game objects
		this.gameObjects.Add(kObject);
		KBaseBehavior newBeh = kObject.GetComponent<KBaseBehavior>();
		if (newBeh != null && newBeh.IsGroupOwner()) {
			//See what we have in groups
			KObjectGroup sourceGroup = this.groupManager.GroupForOwnerGameObject(kObject.gameObject);
			//We have ownership of a new group since if an object is a host we cant put him in any other group
			KObjectGroup newGroup = this.groupManager.CreateGroup(null);
			
			this.groupManager.AddGroupToGroupList(newGroup);
			this.RemoveObject(newGroup.parent.GetComponent<KObject>());
			newGroup.parent = kObject.gameObject;
			string groupOwnerID = kObject.GetInstanceID().ToString();
			newBeh.SetProperty("GroupOwnerID", groupOwnerID);
			newGroup.groupID = groupOwnerID;
			// The member clones are made where the members are, so the new owner stands where the
			// old one does until the whole group is moved to cloneAtObj below.
			kObject.transform.position = objectToDup.transform.position;
			//Fill the owner up with the other group owner's items
			foreach (KObject obj in sourceGroup.groupObjects) {
				// Each member is cloned at its own location with cloneAtObj set to itself, so
				// member clones are flagged created at runtime.
				KObject cloneObject =  this.DuplicateObject(obj, duplicateEvents, obj);
				if (cloneObject != null) {
					// Member scale is multiplied per axis by the owner's "Scale" property: a
					// member at (1,1,1) under Scale (2,2,1) becomes (2,2,1).
					Vector3 scale = (Vector3)newBeh.GetProperty("Scale").value;
					Vector3 pastScale = cloneObject.transform.localScale;
					cloneObject.transform.localScale = new Vector3(pastScale.x * scale.x, pastScale.y * scale.y, pastScale.z * scale.z);
					this.groupManager.AddToGroup(newGroup, cloneObject, true);
				}
			}
			if (cloneAtObj != null) {
				kObject.gameObject.transform.position = cloneAtObj.transform.position;
			}			
			if (this.IsRunning) {
				this.groupManager.RecreateColliderForGroup(newGroup);
			}
			// The owner must carry a Collider2D here; it is disabled, and a new group collider is
			// only rebuilt while running.
			Collider2D col = newGroup.parent.GetComponent<Collider2D>();
			col.enabled = false;
			
			// For a group owner, the caller gets the first member of the new group rather than the
			// owner itself, or the owner when no member could be cloned.
			if (newGroup.groupObjects.Count > 0)
				kObject = (KSceneObject)newGroup.groupObjects[0];
		}
		this.addingNewObject = false;

		return kObject;
	}
	
	/// <summary>
	/// Clears first, then InitialState schedules the reload and Run, and the background returns to
	/// the blank texture.
	/// </summary>
	public virtual void ResetScene() {
		this.ClearScene();		
		this.InitialState();
		this.InitializeBackground();
	}
	
	public virtual void ClearScene() {
		// Stop runs first so runtime clones are gone and originals restored before classes,
		// events, groups and scene objects are discarded; any dictionary obtained earlier from
		// ObjectClasses is no longer the live one.
		this.Stop();
		this.objectClasses = new Dictionary<string, List<KSceneObject>>();
		KEventManager.GetInstance().ClearEvents();
		this.groupManager.ClearAllGroups();
		// SceneObjects is rebuilt on every access, so each step reads the list as it is after the
		// previous removal.
		for (int i = this.SceneObjects.Count-1; i >= 0; i--) {
			this.RemoveObject(this.SceneObjects[i]);
		}
	}

	/// <summary>
	/// Applies saved behaviors like AddBehaviorsToObjectFromJSON, but without the edit-mode Init
	/// call, the Setup cleanup or the AddingNewObject flag.
	/// </summary>
	public void ConfigureSystemObjectFromJSON(JSON js, KObject kObject)
	{
		JSON[] objectBehaviors = js.ToArray<JSON>("Object Behaviors");
		
		foreach (JSON objBehaviorJS in objectBehaviors) {
			string className = objBehaviorJS.ToString("Behavior Class Name");
			string behaviorName = objBehaviorJS.ToString("Behavior Name");
			KBehavior behavior;
			if ((behavior = kObject.GetBehaviorByName(behaviorName)) == null) {
				behavior = kObject.AddBehavior(className);
			}
			behavior.ObjectAddedToScene();

			JSON[] behaviorProperties = objBehaviorJS.ToArray<JSON>("Behavior Properties");
			string behaviorVersion = objBehaviorJS.ToString("Version");
			string[] vrs = behaviorVersion.Split('.');
			int[] version = new int[vrs.Length];
			for (int i=0; i<vrs.Length; i++) {
				version[i] = int.Parse(vrs[i]);
			}
			behavior.SetPropertiesToJSON(behaviorProperties, version);
		}
	}

	/// <summary>
	/// Collecting into a set means an asset used by several objects appears once.
	/// </summary>
	public HashSet<KAsset> AssetList() {
		HashSet<KAsset> knightAssets = new HashSet<KAsset>();
		foreach (KObject obj in this.GameObjects) {
			if (obj.AssetList() != null) {
				knightAssets.UnionWith(obj.AssetList());
			}
		}
		return knightAssets;
	}
	/// <summary>
	/// Empty hook called right after each new KSceneObject is added and before its other behaviors,
	/// which is why later steps look behaviors up by name before adding them.
	/// </summary>
	protected virtual void AddEditorBehaviors(GameObject obj) {

	}

	/// <summary>
	/// This and the following input queries only forward to inputBehavior, which is null until
	/// Awake or EditorInit sets it.
	/// </summary>
	public bool KeyPressed(KeyCode key) {
		return this.inputBehavior.KeyPressed(key);
	}
	public bool KeyDown(KeyCode key) {
		return this.inputBehavior.KeyDown(key);
	}
	public bool KeyUp(KeyCode key) {
		return this.inputBehavior.KeyUp(key);
	}

	public bool Clicked(KeyCode key) {
		return this.inputBehavior.Clicked(key);
	}
	public bool ClickDown(KeyCode key) {
		return this.inputBehavior.ClickDown(key);
	}
	public bool ClickUp(KeyCode key) {
		return this.inputBehavior.ClickUp(key);
	}
	public bool ScrollUp(float sensitivity) {
		return this.inputBehavior.ScrollUp(sensitivity);
	}
	public bool ScrollDown(float sensitivity) {
		return this.inputBehavior.ScrollDown(sensitivity);
	}

	public bool JoyAxis(string dir) {
		return this.inputBehavior.JoyAxis(dir);
	}
	public bool JoyPressed(string button) {
		return this.inputBehavior.JoyPressed(button);
	}
	public bool JoyDown(string button) {
		return this.inputBehavior.JoyDown(button);
	}
	public bool JoyUp(string button) {
		return this.inputBehavior.JoyUp(button);
	}
}
