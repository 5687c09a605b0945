using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Reflection;
using System.IO;
using WyrmTale;

/**
 * Class KBehavior : This is the base behaviour
 * that all other behaviors must base off from.
 * 
 */
public abstract class KBehavior : MonoBehaviour {
    protected bool physicsEnabled;

    protected bool behaviorRunning;
    protected KBaseEnviromentManager environmentManager;
    
    // C# class name
    protected string behaviorClassName;

    // version
    protected int[] version;
    
    // Name of behavior
    [SerializeField]
    protected string behaviorName = "behavior";

    // A dictionary that maps string names to KProperty
    private Dictionary<string, KProperty> properties = new Dictionary<string, KProperty>();

    // The savedProperties that can be rolled back to
    private Dictionary<string, KProperty> savedProperties;

    // Condition property types
    private Dictionary<string, KProperty> conditions = new Dictionary<string, KProperty>();

    // Action property types
    private Dictionary<string, KProperty> actions = new Dictionary<string, KProperty>();

    protected BehaviorAttribute attributeMask = BehaviorAttribute.Undefined;

    /// <summary>
    /// Behavior Attribute : an attribute mask for
    /// specific properties about specific behaviors
    /// </summary>
    public enum BehaviorAttribute {
        Undefined = 0,
        ObjectBase = 1,
        AdditionalFunctionality = 1 << 1,
        MultipleAllowed = 1 << 2,
        Physics = 1 << 3,
        Effects = 1 << 4,
        /// <summary>
        /// Combines two bits (2 | 16 = 18), so testing a mask for Sounds needs both
        /// AdditionalFunctionality and Effects set.
        /// </summary>
        Sounds = AdditionalFunctionality | Effects,
        Unserializable = 1 << 5,
        Hidden = 1 << 8,
        MultipleBehaviors = MultipleAllowed,
        Singular = 1 << 6,
        Unique = 1 << 7,
        ExecuteAsPartOfGroup = 1 << 9,
        MultiLevelApply = 1 << 10,
        RigidBodyPhysics = 1 << 11,
        Visible = 1 << 12,
        DragAndDrop = 1 << 13,
        Movement = 1 << 14,
        Joint = 1 << 15
    }

    // Use this for initialization
    void Awake() {   
        // Runs Init with no name, so the serialized behaviorName is kept.
        Init();
    }

    public string BehaviorClassName {
        get {
            return behaviorClassName;
        }
    }

    public int[] Version {
        get {
            return version;
        }
    }

    public Dictionary<string, KProperty> Properties {
        get {
            return properties;
        }
    }

    public Dictionary<string, KProperty> Conditions {
        get {
            return conditions;
        }
    }

    public Dictionary<string, KProperty> Actions {
        get {
            return actions;
        }
    }

    public BehaviorAttribute AttributeMask {
        get {
            return attributeMask;
        }
    }

    /// <summary>
    /// ThisObject -- This will return the KObject class
    /// that this behavior is attached to.
    /// 
    /// If the KObject class is set, this simply returns
    /// the object linked in the script.
    /// 
    /// If it is not set, it performs a runtime GetComponent lookup
    /// to find it for you, setting the object and then 
    /// returning it to you.
    /// </summary>
    private KObject thisObject;
	public KObject ThisObject
    {
        get {
            // Unity's null check is also true for a destroyed component, so the lookup repeats
            // then. Init sets this field directly as well.
            if (thisObject == null)
            {
                thisObject = GetComponent<KObject>();
            }
            return thisObject;
        }
    }

    private KSceneObject thisSceneObject;
    public KSceneObject ThisSceneObject
    {
        get
        {
            if (thisSceneObject == null)
            {
                thisSceneObject = GetComponent<KSceneObject>();
            }
            return thisSceneObject;
        }
    }

    /// <summary>
    /// BehaviorName -- The current saved behaviorName
    /// for the KProperties that it maintains.
    /// </summary>
	public string BehaviorName {
		get {
            return behaviorName;
        }
		set {
            behaviorName = value;
        }
	}

    bool setup = false;
    public bool Setup {
        get {
            return setup;
        }
    }

    /// <summary>
    /// Stays null until Init's first setup pass, so GetCategoryIconTexturePath expects Init to have
    /// run.
    /// </summary>
    Dictionary<string, string> categoryIconTexturePath = null;
    public string GetCategoryIconTexturePath(string key) {
        if (categoryIconTexturePath.ContainsKey(key)) {
            return categoryIconTexturePath[key];
        }

        return null;
    }

    /// <summary>
    /// BehaviorSetup -- A custom method for setting up
    /// what properties, conditions, and actions a behavior
    /// contains.
    /// </summary>
    protected abstract void BehaviorSetup();

    /// <summary>
    /// Init -- This is in Awake() for now, but
    /// will eventually become a method call
    /// only when the proper serializations are
    /// in place.
    /// </summary>
    public void Init(string name = null) {
		// Grab a reference to the KObject that is attached
		thisObject = GetComponent<KObject> ();

        // Fetched on every Init call, even when setup is skipped.
        environmentManager = KBaseEnviromentManager.GetInstance();

        // Registration runs once. AddCategoryIcon uses Dictionary.Add, which throws on a repeated
        // key, so a second BehaviorSetup would fail.
        if (!setup) {
            if (name != null) {
                behaviorName = name;
            }

            // Simple thing to put here
            // Awake is called before Start
            // and sometimes that's important for
            // behavior creation.
            categoryIconTexturePath = new Dictionary<string, string>();

            // Must follow the dictionary's creation, because AddCategoryIcon writes into it.
            BehaviorSetup();
        }

        // Runs on every Init, so subclasses resync to the current values even when setup was
        // already done.
        PropertiesUpdated();

        setup = true;
    }

    private IEnumerator WaitForInit() {
        yield return new WaitForSeconds(0.5f);
        PropertiesUpdated();
        setup = true;
    }

    /// <summary>
    /// AddCategoryIcon - Appends a new category icon
    /// that can be added to the KEventManager layout
    /// for when it displays the KBehavior in question.
    /// </summary>
    /// <param name="categoryName"></param>
    /// <param name="iconPath"></param>
    protected void AddCategoryIcon(string categoryName, string iconPath) {
        // "Behaviors/b_bullet.png" becomes "Textures Imported/Behaviors/b_bullet"; the extension
        // is dropped.
        iconPath = "Textures Imported/" + Path.GetDirectoryName(iconPath) + '/' + Path.GetFileNameWithoutExtension(iconPath);
        categoryIconTexturePath.Add(categoryName, iconPath);
    }

    /// <summary>
    /// AddProperty -- Specifies a KPRoperty inside the KBehavior script
    /// for the EventManager to perform on. This KProperty also 
    /// will have the KBehavior that owns it automatically
    /// inputted to it, so that it can communicate with the KBehavior
    /// from the editor.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="property"></param>
    protected void AddProperty (string name, KProperty property) {
		// The first registration of a name wins. A later property with the same name is ignored
		// and never gets its behavior or name set.
		if (!properties.ContainsKey (name)) {
            // Add the property to the dictionary
			properties.Add (name, property);

            // Have the KProperty to communicate with the
            // KBehavior.
			property.behavior = this;

            // Have the KProperty save the name
            property.propertyName = name;
		}
	}

    /// <summary>
    /// SetProperty -- Sets the given property as a variable.
    /// </summary>
    /// <param name="name"> Property You Want To Update </param>
    /// <param name="value"> The explicit value of the property </param>
    public void SetProperty (string name, object value) {
        // Unknown names are ignored silently.
        if (properties.ContainsKey(name)) {
            // An equal value returns early without PropertyUpdated. A null current value is always
            // overwritten. Boxed Equals is type-sensitive, so a double 6.0 does not match a float
            // 6.0f.
            if (properties[name].value != null && properties[name].value.Equals(value)) {
                return;
            }

            properties[name].value = value;
            PropertyUpdated(name);

            if (properties[name].autoSaveOnChange &&
                properties[name].PropertyGUI != KProperty.KPropertyGUI.Slider &&
                properties[name].PropertyGUI != KProperty.KPropertyGUI.None &&
                properties[name].PropertyGUI != KProperty.KPropertyGUI.Vector3 &&
                properties[name].PropertyGUI != KProperty.KPropertyGUI.Color &&
                properties[name].PropertyGUI != KProperty.KPropertyGUI.Number) {
            }
        }
    }

    /// <summary>
    /// SetPropertiesToOther -- Sets the properties of this object
    /// to the properties of another KBehavior
    /// </summary>
    /// <param name="b"></param>
    public void SetPropertiesToOther (KBehavior b) {
        // Copies values, not KProperty objects. Only names registered here take effect, and each
        // change fires PropertyUpdated.
        foreach (KeyValuePair<string, KProperty> p in b.Properties) {
            KProperty property = p.Value;
            SetProperty(p.Key, property.value);
        }
    }

    public void SetPropertiesToOtherWithExceptions(KBehavior b, List<string> exceptionList) {
        foreach (KeyValuePair<string, KProperty> p in b.Properties) {
            // A null list copies every property.
            if (exceptionList != null && !exceptionList.Contains(p.Key)) {
                KProperty property = p.Value;
                SetProperty(p.Key, property.value);
            } else if (exceptionList == null) {
                KProperty property = p.Value;
                SetProperty(p.Key, property.value);
            }
        }
    }

    /// <summary>
    /// GetProperty -- Gets the property of a behavior by string.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public KProperty GetProperty(string name) {
        if (properties.ContainsKey(name)) {
            return properties[name];
        } else {
            return null;
        }
    }

    public void AddCondition (string name, KProperty property) {
        if (!conditions.ContainsKey (name)) {
            conditions.Add (name, property);
            property.behavior = this;
            property.propertyName = name;
        }
    }

    public void AddAction (string name, KProperty property) {
        if (!actions.ContainsKey (name)) {
            actions.Add (name, property);
            property.behavior = this;
            property.propertyName = name;
        }
    }

    private bool CheckListForCategory(List<KProperty> properties, string category) {
        foreach (KProperty v in properties) {
            if (v.CategoryName == category) {
                return true;
            }
        }

        return false;
    }

    public bool DoesUseCategory(string category) {
        List<KProperty> a = new List<KProperty>(actions.Values);
        List<KProperty> c = new List<KProperty>(conditions.Values);
        List<KProperty> p = new List<KProperty>(properties.Values);
        return CheckListForCategory(a, category) || CheckListForCategory(c, category) || CheckListForCategory(p, category);
    }

    public void LoggerPrint () {
        foreach (KeyValuePair <string, KProperty> pair in properties) {

        }
    }

    /// <summary>
    /// Actions and conditions are invoked by key, so each key must match a public method name. A
    /// missing name or an exception thrown by the method both give null, the same result as a void
    /// method, and the error is logged as a warning. An overloaded name throws from GetMethod,
    /// outside the try.
    /// </summary>
    public object InvokeMethod(string method, object[] args) {
        Type thisType = this.GetType();
        MethodInfo theMethod = thisType.GetMethod(method);
        try {
            return theMethod.Invoke(this,args);
        } catch (Exception e) {
            Debug.LogWarning(method + ": " + (e is TargetInvocationException ? e.InnerException : e).Message);
            return null;
        }
    }

    /// <summary>
    /// Unlike InvokeMethod, this throws when the name is not found.
    /// </summary>
    public ParameterInfo[] GetMethodParameters(string method) {
        Type thisType = this.GetType();
        MethodInfo theMethod = thisType.GetMethod(method);
        return theMethod.GetParameters();
    }

    public KProperty ActionPropertyInfo(string method) {
        // Throws KeyNotFoundException for an unregistered name.
        return actions[method];
    }

    public KProperty ConditionPropertyInfo(string method) {
        return conditions[method];
    }

    public void SaveState() {
        // Replaces any earlier snapshot with a Copy() of each current property.
        savedProperties = new Dictionary<string, KProperty>();
        foreach (KeyValuePair<string, KProperty> property in properties) {
            savedProperties.Add(property.Key, property.Value.Copy());
        }
    }

    public void RollbackState() {
        if (savedProperties != null) {
            // The snapshot dictionary itself becomes the live one, and no PropertyUpdated is
            // fired. A fresh copy is kept as the snapshot, so a second rollback returns to it too.
            properties = savedProperties;
            SaveState();
        }
    }

    void OnDestroy () {
        OnBehaviorRemoved();
    }

    public void PropertiesUpdated() {
        if (properties != null) {
            foreach (string p in properties.Keys) {
                PropertyUpdated(p);
            }
        }
    }

    public void SetRuntime(bool running) {
        // Acts only on a change. The flag is set before PropertiesUpdated and RuntimeToggledLogic
        // so both see the new state.
        if (running != behaviorRunning) {
            behaviorRunning = running;
            PropertiesUpdated();
            RuntimeToggledLogic();

            // Only switches the body to dynamic when starting; stopping leaves isKinematic as it
            // is. Requires a Rigidbody2D when physicsEnabled is set.
            if (running && physicsEnabled) {
                GetComponent<Rigidbody2D>().isKinematic = false;
            }
        }
    }

    public virtual void ObjectAddedToScene(Dictionary<string, object> object_def) {

    }

    public virtual void ObjectAddedToScene(string asset_uuid, string name) {

    }

    public virtual void ObjectAddedToScene() {
        ObjectAddedToScene((Dictionary<string, object>)null);
    }

    /// <summary>
    /// PropertyUpdated -- This is called when a property
    /// has been changed. The name of the changed
    /// property is passed in here.
    /// </summary>
    /// <param name="propertyName"></param>
    public virtual void PropertyUpdated (string propertyName) {
        
    }

    public virtual void EventManagerTick() {
        return;
    }

    public virtual void EventManagerLateTick() {
        return;
    }

    protected virtual void OnBehaviorRemoved() {
        return;
    }

    protected virtual void RuntimeToggledLogic() {
        return;
    }

    protected virtual void VersionUpgrade(int[] deserializedVersion) {
        return;
    }

    public virtual HashSet<KAsset> AssetList() {
        return null;
    }

    /// <summary>
    /// JSON -- Converts the behaviours to JSON
    /// </summary>
    public static implicit operator JSON(KBehavior behavior) {
        List<JSON> properties = new List<JSON>();
        foreach (string property in behavior.properties.Keys) {
            KProperty p = behavior.properties[property];

            JSON j = new JSON();
            j["Property Name"] = property;
            j["Property Info"] = (JSON)p;
            
            // Make sure its not null
            if (j["Property Info"] == null) {
                // Properties whose JSON form is null are left out of the output.
                continue;
            }

            properties.Add(j);
        }

        JSON b = new JSON();
        b["Behavior Class Name"] = behavior.BehaviorClassName;
        b["Behavior Name"] = behavior.BehaviorName;

        // Composite the version number into a string.
        string version = string.Empty;
        // Joins the parts and trims the trailing dot: { 2, 0, 0 } gives "2.0.0". Every behavior
        // must set version in BehaviorSetup.
        for (int i = 0; i < behavior.Version.Length; ++i) {
            version = version + behavior.version[i] + ".";
        }
        version = version.Trim('.');

        // Add the version number
        b["Version"] = version;
        b["Behavior Properties"] = properties.ToArray();

        return b;
    }

    public void SetPropertiesToJSON(JSON[] jsonProperties, int[] deserializedVersion) {
        foreach (JSON j in jsonProperties) {
            string propertyName = (string)j["Property Name"];
            JSON property = (JSON)j["Property Info"];

            // Goes through SetProperty, so unknown names are dropped and changed values fire
            // PropertyUpdated.
            object propertyValue = KProperty.GetValueFromJSON(property);
            SetProperty(propertyName, propertyValue);
        }

        // Runs after all values are applied, so an upgrade sees the loaded data.
        VersionUpgrade(deserializedVersion);
    }
}
