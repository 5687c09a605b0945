/*
 * A phrase block names a behavior method to call, as a condition or an action, on one subscribed
 * object, on every member of a named group, or on the objects recorded as affected for a group.
 * RunAction makes the calls and, for true conditions, records the matching objects through
 * KEventManager.AddAffectedObject, where later affected-object phrases find them. IsValid checks
 * that the names are set and, when NeedParameter reports that the method's property has a GUI kind
 * other than None, that parameters are supplied. The JSON conversions write empty names as null
 * and read empty strings back as null.
 */
using WyrmTale;

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class KEventBlockPhrase : KEventBlock {

    public enum EventType
    {
        Condition,
        Action
    }

	public KObject subscribedObject;
    public string behaviorName;
    public string categoryName;
    public string methodName;
    /// <summary>
    /// Arguments for single calls; in parameter-group mode each call passes a group member instead.
    /// </summary>
    public object[] parameters;
    public string groupName;
    /// <summary>
    /// The three event flags are checked in this order by IsValid and RunAction, so groupEvent wins
    /// when several are set.
    /// </summary>
    public bool groupEvent;
    public bool affectedObjectEvent;
    public bool affectedSelectionEvent;
    public string parameterGroupName;
    public bool parameterGroupEvent;
    public EventType eventType;

    public KEventBlockPhrase ()
    {
    }

	/// <summary>
	/// Arguments come in a different order from the fields: parameterGroupEvent precedes groupName,
	/// and affectedSelectionEvent is last.
	/// </summary>
	public KEventBlockPhrase(string objectName, string behaviorName, string categoryName, string methodName, object[] parameters, EventType eventType, bool groupEvent, bool affectedObjectEvent, bool parameterGroupEvent, string groupName, string parameterGroupName, bool affectedSelectionEvent)
    {
        // A null name leaves subscribedObject null, which IsValid accepts only for group and
        // affected phrases.
        if(objectName != null)
		    this.subscribedObject = KBaseEnviromentManager.GetInstance().GetObject(objectName);
        this.behaviorName = behaviorName;
        this.categoryName = categoryName;
        this.methodName = methodName;
        this.parameters = parameters;
        this.eventType = eventType;
        this.groupName = groupName;
        this.parameterGroupName = parameterGroupName;
        this.groupEvent = groupEvent;
        this.affectedObjectEvent = affectedObjectEvent;
        this.parameterGroupEvent = parameterGroupEvent;
        this.affectedSelectionEvent = affectedSelectionEvent;
    }


	/// <summary>
	/// Resolves the behavior and the named condition or action property, returning false when a
	/// name is missing or the behavior is not found.
	/// </summary>
	public bool NeedParameter()
	{
		if (behaviorName == null || methodName == null || behaviorName.Equals (string.Empty) || methodName.Equals (string.Empty))
			return false;

		KBehavior behavior;
		
		if (groupEvent || affectedObjectEvent || affectedSelectionEvent) {
			// The first member of groupName's class supplies the behavior for the whole group.
			behavior = KBaseEnviromentManager.GetInstance().GetObjectClass(groupName)[0].GetBehaviorByName(behaviorName);
		} else {
			behavior = subscribedObject.GetBehaviorByName (behaviorName);
		}

        if(behavior == null)
        {
            return false;
        }

		KProperty method;
		// Condition phrases read the behavior's condition property table, actions its action
		// table.
		if (eventType == EventType.Condition) {
			method = behavior.ConditionPropertyInfo (methodName);
		} else {
			method = behavior.ActionPropertyInfo (methodName);
		}

		// True unless the property's GUI kind is None.
		return method.PropertyGUI != KProperty.KPropertyGUI.None;
	}

    /// <summary>
    /// Empty or missing names are rejected, group names included.
    /// </summary>
    public override bool IsValid()
    {
		bool valid = true;
		valid = valid && behaviorName != null && methodName != null && !behaviorName.Equals (string.Empty) && !methodName.Equals (string.Empty);
		if (groupEvent) {
            valid = valid && !string.IsNullOrEmpty(groupName);
		} else if (affectedObjectEvent) {
			valid = valid && !string.IsNullOrEmpty(groupName);
        } else if (affectedSelectionEvent) {
            valid = valid && !string.IsNullOrEmpty(groupName);
        } else {
			valid = valid && subscribedObject != null;
		}

		// The valid check comes first so NeedParameter is never reached with a null
		// subscribedObject on a single-object phrase, which it would dereference.
		if (valid && NeedParameter ()) {
			if (parameterGroupEvent) {
				valid = valid && !string.IsNullOrEmpty(parameterGroupName);
			} else {
				// Only the array's presence is checked, not its length or contents.
				valid = valid && parameters != null;
			}
		}

		return valid;
    }

    /// <summary>
    /// Returns one entry per invocation, in call order, except that the plain group branch leaves
    /// out null results; an unresolved single-object behavior yields an empty list.
    /// </summary>
    public List<object> RunAction()
    {
        List<object> results = new List<object>();
        object result;

        if (groupEvent)
        {
            // A copy, so an action that removes members (RemoveClone) does not skip the next one.
            var objectGroup = new List<KSceneObject>(KBaseEnviromentManager.GetInstance().GetObjectClass(groupName));
            for (int i = 0; i < objectGroup.Count; i++)
            {
                KSceneObject o = objectGroup[i];
                KBehavior behavior = o.GetBehaviorByName(behaviorName);
                // Parameter-group mode calls the method once per pair, passing the other group's
                // member as the only argument: 2 members and 3 parameter-group members give 6
                // calls and 6 results.
                if (parameterGroupEvent)
                {
                    var list = KBaseEnviromentManager.GetInstance().GetObjectClass(parameterGroupName);
                    foreach (KSceneObject o2 in list)
                    {
                        result = behavior.InvokeMethod(methodName, new object[] { o2 });
                        results.Add(result);
                        // A true condition records both objects, each under its own class name.
                        if (eventType == EventType.Condition && (bool)result)
                        {
                            KEventManager.GetInstance().AddAffectedObject(o.Class, o);
                            KEventManager.GetInstance().AddAffectedObject(o2.Class, o2);
                        }
                    }
                }
                else
                {
                    result = behavior.InvokeMethod(methodName, parameters);
                    if (result != null)
                    {
                        results.Add(result);
                        if (eventType == EventType.Condition && ((bool)result) == true)
                        {
                            KEventManager.GetInstance().AddAffectedObject(o.Class, o);
                        }
                    }
                }
            }
        }
        else if (affectedObjectEvent || affectedSelectionEvent)
        {
            // Affected phrases run on the objects earlier conditions recorded under groupName;
            // nothing recorded gives an empty result, and these calls record nothing.
            var group = KEventManager.GetInstance().GetAffectedObjects(groupName);
            if (group != null)
            {
                foreach (KSceneObject o in group)
                {
                    KBehavior behavior = o.GetBehaviorByName(behaviorName);
                    result = behavior.InvokeMethod(methodName, parameters);
                    results.Add(result);
                }
            }

        }
        else
        {
            KBehavior behavior = subscribedObject.GetBehaviorByName(behaviorName);
            // Single-object parameter-group mode records each parameter member for which the
            // condition is true, not the subscribed object.
            if (parameterGroupEvent && behavior != null)
            {
				var list = KBaseEnviromentManager.GetInstance().GetObjectClass(parameterGroupName);
                foreach(KSceneObject o in list)
                {
                    result = behavior.InvokeMethod(methodName, new object[] { o });
                    results.Add(result);
                    if (eventType == EventType.Condition && (bool)result)
                    {
                        KEventManager.GetInstance().AddAffectedObject(o.Class, o);
                    }
                }
            }
            else if (behavior != null)
            {
                result = behavior.InvokeMethod(methodName, parameters);
                results.Add(result);
            }
        }

        return results;
    }

	/// <summary>
	/// Booleans are stored as strings, and each parameter is wrapped in a KProperty with GUI None
	/// so KProperty's own JSON conversion serializes the value.
	/// </summary>
	public static implicit operator JSON (KEventBlockPhrase value) {
		var json = new JSON ();

		json ["Type"] = "ActionBlock";
		json ["Subscribed Object"] = value.subscribedObject == null ? null : value.subscribedObject.Name;
		json ["Behavior Name"] = value.behaviorName == null || value.behaviorName == string.Empty ? null : value.behaviorName;
		json ["Category Name"] = value.categoryName == null || value.categoryName == string.Empty ? null : value.categoryName;
		json ["Method Name"] = value.methodName == null || value.methodName == string.Empty ? null : value.methodName;
		json ["Group Event"] = value.groupEvent.ToString();
        json ["Affected Object Event"] = value.affectedObjectEvent.ToString();
        json ["Affected Selection Event"] = value.affectedSelectionEvent.ToString();
        json ["Parameter Group Event"] = value.parameterGroupEvent.ToString();
		json ["Group Name"] = value.groupName == null || value.groupName == string.Empty ? null : value.groupName;
		json ["Parameter Group Name"] = value.parameterGroupName == null || value.parameterGroupName == string.Empty ? null : value.parameterGroupName;
		if (value.parameters != null) {
            var list = new List<JSON>();
			foreach (var p in value.parameters) {
                var op = new KProperty(KProperty.KPropertyGUI.None, null, null, p);
                list.Add(op);
			}
			json ["Parameters"] = list.ToArray();
		} else {
			json ["Parameters"] = null;
		}

		json ["Event Type"] = value.eventType.ToString();

		return json;
	}

	public static explicit operator KEventBlockPhrase (JSON value) {

		// Each parameter is decoded with KProperty.GetValueFromJSON; the rebuilt array is never
		// null, though it may be empty.
		JSON[] jparameters = value.ToArray<JSON>("Parameters");
		List<System.Object> parameters = new List<System.Object> ();

		foreach (JSON jparameter in jparameters) {
			parameters.Add(KProperty.GetValueFromJSON(jparameter));
		}

		// Enum.Parse throws when Event Type is not a known name.
		return new KEventBlockPhrase (
			value.ToString ("Subscribed Object") == string.Empty?null:value.ToString ("Subscribed Object"),
			value.ToString ("Behavior Name") == string.Empty?null:value.ToString ("Behavior Name"),
			value.ToString ("Category Name") == string.Empty?null:value.ToString ("Category Name"),
			value.ToString ("Method Name") == string.Empty?null:value.ToString ("Method Name"),
            parameters.ToArray (),
			(KEventBlockPhrase.EventType)Enum.Parse (typeof(KEventBlockPhrase.EventType), value.ToString ("Event Type")),
			value.ToBoolean ("Group Event"),
			value.ToBoolean ("Affected Object Event"),
			value.ToBoolean ("Parameter Group Event"),
			value.ToString ("Group Name") == string.Empty?null:value.ToString ("Group Name"),
			value.ToString ("Parameter Group Name") == string.Empty?null:value.ToString ("Parameter Group Name"),
			value.ToBoolean ("Affected Selection Event")		
		);
	}
}
