/*
 * A scene object whose behaviors are the KBehavior components on its GameObject, fetched again on
 * each read. It adds behaviors by class name and removes them by behavior name. When no saved
 * state is loading, it repeats each add or remove on the other objects that share its group id,
 * which is stored in the Group property of its KBaseBehavior. It passes runtime switching, event
 * ticks, and state save and rollback to every behavior, serializes itself with its serializable
 * behaviors to JSON, and gathers their assets. Subclasses hook runtime switching through
 * SetRuntimeDerivied, which runs before the behaviors switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WyrmTale;
using UnityEngine;

public class KObject : MonoBehaviour
{
    [HideInInspector]
    public bool createdAtRuntime = false;

    public List<KBehavior> Behaviors
    {
        get
        {
            // Builds a new list from GetComponents on every call, so callers can destroy
            // components while looping over it; each read repeats the component search.
            List<KBehavior> behaviorComponents = new List<KBehavior>(gameObject.GetComponents<KBehavior>());
            return behaviorComponents;
        }
    }

    public virtual string Name
    {
        get {
            return name;
        }
        set {
            name = value;
        }
    }

    public KBehavior AddBehavior (string behaviorStr)
    {
        // A grouped object accepts no behavior except KGroupBehavior and gets null back; the group
        // propagation below adds components directly, so this check does not stop it.
        if (!behaviorStr.Equals("KGroupBehavior") && KBaseEnviromentManager.GetInstance().groupManager.IsObjectGrouped(this))
        {
            return null;
        }

        // The component is created from its class name; the as-cast gives null when the created
        // component is not a KBehavior.
        KBehavior newBehavior = ComponentHelper.AddComponent(this.gameObject, behaviorStr) as KBehavior;

        // Check unique behavior
        GalnoVo.LibraryDataCommon currentBehavior = null;
        // The list is new and empty, so currentBehavior stays null and the attribute mask is the
        // one the new component set up.
        List<GalnoVo.LibraryDataCommon> behaviorlist = new List<GalnoVo.LibraryDataCommon>();
        foreach (GalnoVo.LibraryDataCommon behavior in behaviorlist)
        {
            if (behavior.className.Equals(behaviorStr))
            {
                currentBehavior = behavior;
                break;
            }
        }

        // A null component falls back to Undefined, and the propagation rules below read this
        // mask.
        KBehavior.BehaviorAttribute attributeMask = newBehavior != null ? newBehavior.AttributeMask : KBehavior.BehaviorAttribute.Undefined;
        if (null != currentBehavior)
        {
            string stringAttribute = currentBehavior.attributes;
            string [] attributes = stringAttribute.Split(',');
            foreach (string element in attributes)
            {
                KBehavior.BehaviorAttribute currentAttribute = (KBehavior.BehaviorAttribute)Enum.Parse(typeof(KBehavior.BehaviorAttribute), element);
                attributeMask |= currentAttribute;
            }
        }

        // Add to all objects in the group
        if (!KSavedStateManager.GetInstance().IsLoading)
        {
            KBaseBehavior myBaseBehavior;
            if ((myBaseBehavior = (KBaseBehavior) this.GetBehaviorByClassName("KBaseBehavior")) != null)
            {
                // The Group property holds the group id as a string; null means no group, so
                // nothing is propagated.
                string groupId = (string) myBaseBehavior.GetProperty("Group").value;
                if (groupId != null) {
    				foreach (KSceneObject child in KBaseEnviromentManager.GetInstance().GetObjectClass(groupId))
    				{
                        // The skip keeps this object from getting a second copy if it appears
                        // among its own group.
                        if (child == this)
                        {
                            continue;
                        }

                        // Rules per member: an ObjectBase behavior is never copied, a
                        // MultipleAllowed one is added even when already present, and any other is
                        // added only when the member lacks that class.
                        if ((attributeMask & KBehavior.BehaviorAttribute.ObjectBase) != 0)
                        {
                            continue;
                        }
                        else if ((attributeMask & KBehavior.BehaviorAttribute.MultipleAllowed) != 0)
                        {
                            ComponentHelper.AddComponent(child.gameObject, behaviorStr);
                        }
                        else if (child.GetBehaviorByClassName(behaviorStr) == null)
                        {
                            ComponentHelper.AddComponent(child.gameObject, behaviorStr);
                        }
    				}
                }
            }
        }

        return newBehavior;
    }

    public void RemoveBehavior(string behaviorName)
    {
        // Remove from all group children
        if(!KSavedStateManager.GetInstance().IsLoading)
        {
            KBaseBehavior myBaseBehavior;
            if ((myBaseBehavior = (KBaseBehavior)this.GetBehaviorByClassName("KBaseBehavior")) != null)
            {
                string groupId = (string)myBaseBehavior.GetProperty("Group").value;
                if (groupId != null) {
                    foreach (KSceneObject child in KBaseEnviromentManager.GetInstance().GetObjectClass(groupId))
                    {
                        if(child == this)
                        {
                            continue;
                        }

                        foreach(KBehavior behavior in child.Behaviors)
                        {
                            // Members are matched by BehaviorName, not by class name as in
                            // AddBehavior, and only the first match on each object is destroyed.
                            if(behavior.BehaviorName.Equals(behaviorName))
                            {
                                // DestroyImmediate takes effect at once, so later lookups in the
                                // same call no longer find the component.
                                MonoBehaviour.DestroyImmediate(behavior);
                                break;
                            }
                        }
                    }
                }
            }
        }
        foreach(KBehavior behavior in Behaviors)
        {
            if(behavior.BehaviorName.Equals(behaviorName))
            {
                MonoBehaviour.DestroyImmediate(behavior);
                break;
            }
        }
        // Event phrases tied to this behavior name on this object are deleted after the
        // components, also while loading.
        KEventManager.GetInstance().DeleteEventPhrasesWithBehavior(this, behaviorName);

    }

    public void RemoveNonbaseBehaviors()
    {
        foreach(KBehavior behavior in Behaviors)
        {
            // A behavior is kept only when its ObjectBase bit is set; because Behaviors is a fresh
            // list, destroying components inside RemoveBehavior does not disturb this loop.
            if((behavior.AttributeMask & KBehavior.BehaviorAttribute.ObjectBase) != KBehavior.BehaviorAttribute.ObjectBase)
            {
                RemoveBehavior(behavior.BehaviorName);
            }
        }
    }

    public void AddBehaviors (List<String> behaviors)
    {
        foreach (String behavior in behaviors)
        {
            // Each name goes through AddBehavior, so the group check and propagation apply one by
            // one, and a refused name is skipped without notice.
            AddBehavior(behavior);
        }
    }

    public KBehavior GetBehaviorByClassName(string behaviorClassName)
    {
        foreach (KBehavior behavior in Behaviors)
        {
            // Returns the first component in GetComponents order whose class name matches, or null
            // when none does.
            if (behavior.BehaviorClassName == behaviorClassName)
            {
                return behavior;
            }
        }
        return null;
    }

    public List<KBehavior> GetBehaviorsByClassName(string behaviorClassName)
    {
        List<KBehavior> behaviors = new List<KBehavior>();
        foreach (KBehavior behavior in Behaviors)
        {
            if (behavior.BehaviorClassName == behaviorClassName)
            {
                behaviors.Add(behavior);
            }
        }
        return behaviors;
    }

    public KBehavior GetBehaviorByName(string behaviorName)
    {
        foreach (KBehavior behavior in Behaviors)
        {
            if (behavior.BehaviorName == behaviorName)
            {
                return behavior;
            }
        }
        return null;
    }

    public List<KBehavior> GetBehaviorsThatUseCategory(string category)
    {
        List<KBehavior> behaviors = new List<KBehavior>();
        foreach(KBehavior behavior in Behaviors)
        {
            if (behavior.DoesUseCategory(category))
            {
                behaviors.Add(behavior);
            }
        } 
        return behaviors;
    }

    public void SetRuntime(bool isRunning)
    {
        // The subclass hook runs before any behavior is switched.
        SetRuntimeDerivied(isRunning);
        List<KBehavior> behaviors = Behaviors;
        // Enumerating a Transform yields only its direct children, so behaviors on grandchildren
        // are not switched.
        foreach (Transform childTransform in this.transform)
        {
            behaviors.AddRange(childTransform.GetComponents<KBehavior>());
        }

        foreach(KBehavior behavior in behaviors)
        {
            behavior.SetRuntime(isRunning);
        }
    }

    public void EventManagerTick()
    {
        foreach(KBehavior behavior in Behaviors)
        {
            behavior.EventManagerTick();
        }
    }

    public void EventManagerLateTick()
    {
        foreach(KBehavior behavior in Behaviors)
        {
            behavior.EventManagerLateTick();
        }
    }

    protected virtual void SetRuntimeDerivied (bool isRunning)
    {
    }

    public void SaveObjectState()
    {
        Behaviors.ForEach((item) => { item.SaveState();});
    }

    public void ResetObjectState()
    {
        // Each behavior rolls back its own state; SaveObjectState above asks the same behaviors to
        // save.
        Behaviors.ForEach((item) => { item.RollbackState(); });
    }

    public static implicit operator JSON(KObject obj)
    {
        List<JSON> behaviors = new List<JSON>();
        foreach (KBehavior behavior in obj.Behaviors)
        {
            // Behaviors flagged Unserializable are left out of the JSON.
            if ((behavior.AttributeMask & KBehavior.BehaviorAttribute.Unserializable) == 0)
            {
                behaviors.Add((JSON)behavior);
            }
        }

        // For example, an object named "Player" with two serializable behaviors gives {"Object
        // Name": "Player", "Object Behaviors": [two behavior objects]}.
        JSON jsonObject = new JSON
        {
            ["Object Name"] = obj.Name,
            ["Object Behaviors"] = behaviors.ToArray()
        };

        return jsonObject;
    }

    public HashSet<KAsset> AssetList()
    {
        HashSet<KAsset> allAssets = new HashSet<KAsset>() ;
        foreach (KBehavior behavior in Behaviors)
        {
            if (behavior.AssetList() != null)
            {
                // The HashSet uses the Equals and GetHashCode of KAsset, so an asset used by two
                // behaviors is listed once; AssetList is called twice per behavior, once for the
                // null check.
                allAssets.UnionWith(behavior.AssetList());
            }
        }
        return allAssets;
    }
}
