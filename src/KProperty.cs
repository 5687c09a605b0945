/*
 * Describes one editable value of a behavior: the editor widget kind, category, display label,
 * current value and optional widget options. The implicit JSON conversion tags the value with its
 * runtime type name, and GetValueFromJSON switches on the same name to rebuild it, so the two must
 * agree for each type. Scene objects and audio clips are saved by name and looked up again on
 * load. EventUI_icon derives an event-chip texture path from propertyName and the owning
 * behavior's class name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using WyrmTale;
using GalnoVo;

public class KProperty {

	public enum KPropertyGUI {
		Text,
		Bool,
		Vector3,
		Sprite,
		Slider,
		List,
		Color,
		Sound,
		Input,
		Number,
		Tab,
		Angle,
		None
	}

	public enum BorderType {
		Dotted = 0,
		Solid
	}

	private KPropertyGUI propertyGUI;
	public object value;
		
	private string categoryName;
	/// <summary>
	/// Widget options such as "lowerBound", "upperBound", "stepSize", "units" or "listMembers". May
	/// be null.
	/// </summary>
	private Dictionary<string, object> optionalParameters;
	
	public KBehavior behavior;
	public string propertyName;
	public string displayName;
	private string eventUI_icon;
	public bool multipleBehaviorSharedProperty = false;	
	
	public bool showInInspector = true;
	
	public BorderType border = BorderType.Solid;

	public bool autoSaveOnChange = true;

	/// <summary>
	/// Stores the arguments without checks. The shorter constructors pass null for value and
	/// options.
	/// </summary>
	public KProperty(KPropertyGUI propertyGUI, string category, string displayName, object value, Dictionary<string, object> optionalParameters) {
		this.propertyGUI = propertyGUI;
		this.value = value;
		
		this.optionalParameters = optionalParameters;
		this.categoryName = category;

		this.displayName = displayName;
	}
	public KProperty(KPropertyGUI propertyGUI, string category, string displayName, object value): this(propertyGUI, category, displayName, value, null) {}
	public KProperty(KPropertyGUI propertyGUI, string category, string displayName): this(propertyGUI, category, displayName, null, null) {}
	
	public KPropertyGUI PropertyGUI {
		get {return propertyGUI;}
	}
	
	public string CategoryName {
		get {return categoryName;}
	}
	public void ChangeCategoryName(string cat) {
		this.categoryName = cat;
	}

	public Dictionary<string, object> OptionalParameters {
		get {return optionalParameters;}
	}
	
	/// <summary>
	/// Uses eventUI_icon when it is set. Otherwise the path is built from propertyName, which then
	/// must be non-null, and from behavior, which must be non-null unless the name is SetActive or
	/// SetEffectActive.
	/// </summary>
	public string EventUI_icon {
		get {
			if(eventUI_icon == null) {
				if(propertyName.Equals("SetActive") || propertyName.Equals("SetEffectActive")) {
					return "Textures Imported/Event Chips/SetActive";
				}
				else {
					string tmpPropertyName = propertyName;
					// These checks run in order and a later match overrides an earlier one.
					// "IncAnalogX" maps to "SetAnalog", but a name that also contains
					// "AnalogEqual" ends as "AnalogEqual".
					if(propertyName.Contains("SetPin") || propertyName.Contains("GetPin")) {
						tmpPropertyName = "SetPin";
					}
					if(propertyName.Contains("SetAnalog") || propertyName.Contains("IncAnalog") || propertyName.Contains("DecAnalog")) {
						tmpPropertyName = "SetAnalog";
					}
					if(propertyName.Contains("SetMode")) {
						tmpPropertyName = "SetMode";
					}
					if(propertyName.Contains("AnalogLessThan")) {
						tmpPropertyName = "AnalogLessThan";
					}
					if(propertyName.Contains("AnalogEqual")) {
						tmpPropertyName = "AnalogEqual";
					}
					if(propertyName.Contains("AnalogGreaterThan")) {
						tmpPropertyName = "AnalogGreaterThan";
					}
					// Example: class KPhysicsBehavior with property AddForceUp gives "Textures
					// Imported/Event Chips/KPhysicsBehavior/AddForceUp".
					string resPath = string.Format("Textures Imported/Event Chips/{0}/{1}", behavior.BehaviorClassName, tmpPropertyName);
					// Removes anything from the last dot in the final segment, so the path has no
					// extension.
					return Path.GetDirectoryName(resPath) + "/" + Path.GetFileNameWithoutExtension(resPath);
				}
			}
			else {
				return eventUI_icon;
			}
		}
	}
	
	/// <summary>
	/// Shallow copy: the copy shares the options dictionary and any reference-type value with the
	/// original.
	/// </summary>
	public KProperty Copy() {
		return (KProperty) this.MemberwiseClone();
	}
	
	/// <summary>
	/// Returns null when there are no options or the key is missing. Callers that unbox the result
	/// need the key to be present.
	/// </summary>
	public object GetOptionalParameter(string key) {
		if(optionalParameters != null) {
			if(optionalParameters.ContainsKey(key)) {
				return optionalParameters[key];
			}
		}
		return null;
	}
	
	/// <summary>
	/// A null value yields a null JSON rather than an object with an empty value.
	/// </summary>
	public static implicit operator JSON(KProperty property) {
		JSON vJSON = new JSON();
		
		if(property.value == null) return null;
		// The full type name, such as "UnityEngine.Vector3", which GetValueFromJSON matches
		// exactly.
		vJSON["type"] = property.value.GetType().ToString();
		if(property.value.GetType() == typeof(Vector2)) {
			vJSON["value"] = (JSON)(Vector2) property.value;
		}
		else if(property.value.GetType() == typeof(Vector3)) {
			vJSON["value"] = (JSON)(Vector3) property.value;
		}
		else if(property.value.GetType() == typeof(Quaternion)) {
			vJSON["value"] = (JSON)(Quaternion) property.value;
		}
		else if(property.value.GetType() == typeof(Color)) {
			vJSON["value"] = (JSON)(Color) property.value;
		}
		else if(property.value.GetType() == typeof(Color32)) {
			vJSON["value"] = (JSON)(Color32) property.value;
		}
		else if(property.value.GetType() == typeof(Rect)) {
			vJSON["value"] = (JSON)(Rect) property.value;
		}
		else if(property.value.GetType() == typeof(KSceneObject)) {
			// Only the name is saved. On load it is resolved again through the environment
			// manager.
			vJSON["value"] = ((KSceneObject)property.value).Name;
		}
		else if(property.value.GetType() == typeof(AudioClip)) {
			vJSON["value"] = ((AudioClip)property.value).name;
		}
		else {
			// Strings, numbers, bools and any other type are stored as they are.
			vJSON["value"] = property.value;
		}
		
		return vJSON;
	}
	
	/// <summary>
	/// Rebuilds a value from the type tag written by the JSON conversion. Unity struct types come
	/// back through the JSON library's explicit casts from the nested "value" object.
	/// </summary>
	public static object GetValueFromJSON(JSON js) {
		string cachedType = (string) js["type"];
		object res = null;
		if(cachedType == typeof(Vector2).ToString())
			res = (Vector2) js.ToJSON("value");
		else if(cachedType == typeof(Vector3).ToString())
			res = (Vector3) js.ToJSON("value");
		else if(cachedType == typeof(Quaternion).ToString())
			res = (Quaternion) js.ToJSON("value");
		else if(cachedType == typeof(Color).ToString())
			res = (Color) js.ToJSON("value");
		else if(cachedType == typeof(Color32).ToString())
			res = (Color32) js.ToJSON("value");
		else if(cachedType == typeof(Rect).ToString())
			res = (Rect) js.ToJSON("value");
		else if(cachedType == typeof(string).ToString())
			res = js.ToString("value");
		else if(cachedType == typeof(int).ToString())
			res = js.ToInt("value");
		else if(cachedType == typeof(float).ToString())
			res = js.ToFloat("value");
		else if(cachedType == typeof(bool).ToString())
			res = js.ToBoolean("value");
		else if(cachedType == typeof(KSceneObject).ToString())
			res = KBaseEnviromentManager.GetInstance().GetObject(js.ToString("value"));
		else if(cachedType == typeof(AudioClip).ToString())
			res = LocalSingletonBehaviour<AudioManager>.I.GetSoundByName(js.ToString("value"));
		else if(cachedType == typeof(KeyCode).ToString())
			res = js.ToKeyCode("value");
		else
			res = js["value"];
		// For a type name not in the chain, the raw stored value is returned without conversion.
		return res;
	}
}
