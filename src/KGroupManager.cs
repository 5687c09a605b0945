using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the owner groups of the scene. An owner carries the group's ID in its base behaviour's
/// "GroupOwnerID" property, and each member in its KGroupBehavior's "GroupID" property. Members
/// are children of the owner, and during play the owner's box collider stands in for theirs.
/// </summary>
public class KGroupManager
{
    private List<KObjectGroup> groups = new List<KObjectGroup>();
    private Dictionary<KObject, KObjectGroup> memberGroups = new Dictionary<KObject, KObjectGroup>();

    /// <summary>
    /// Called on every property change, so it is a single lookup.
    /// </summary>
    public bool IsObjectGrouped(KObject obj)
    {
        return obj != null && memberGroups.ContainsKey(obj);
    }

    public bool IsGroupOwner(GameObject owner)
    {
        return GroupForOwnerGameObject(owner) != null;
    }

    /// <summary>
    /// Returns the group whose parent is the given object. Failing that, it returns the group whose
    /// ID is the object's "GroupOwnerID": a fresh copy of an owner carries the ID of the group it
    /// was copied from until it gets its own. Returns null when neither matches.
    /// </summary>
    public KObjectGroup GroupForOwnerGameObject(GameObject owner)
    {
        foreach (KObjectGroup group in groups)
        {
            if (group.parent == owner)
            {
                return group;
            }
        }
        KBaseBehavior baseBehavior = owner.GetComponent<KBaseBehavior>();
        if (baseBehavior != null && baseBehavior.IsGroupOwner())
        {
            string ownerID = baseBehavior.GetProperty("GroupOwnerID").value.ToString();
            foreach (KObjectGroup group in groups)
            {
                if (group.groupID == ownerID)
                {
                    return group;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The group gets its own parent, a new scene object under Root that the environment knows
    /// about. The group is not listed until AddGroupToGroupList is called.
    /// </summary>
    public KObjectGroup CreateGroup(List<KObject> members)
    {
        KBaseEnviromentManager environment = KBaseEnviromentManager.GetInstance();

        GameObject parent = new GameObject("Group");
        parent.layer = KConstants.SceneDefaultLayer;
        parent.transform.parent = environment.rootObject.transform;
        parent.transform.localScale = Vector3.one;
        KSceneObject owner = parent.AddComponent<KSceneObject>();
        environment.GameObjects.Add(owner);

        KObjectGroup group = new KObjectGroup();
        group.parent = parent;
        group.groupID = owner.GetInstanceID().ToString();
        owner.baseBehavior.SetProperty("GroupOwnerID", group.groupID);

        if (members != null)
        {
            foreach (KObject obj in members)
            {
                AddToGroup(group, obj, true);
            }
        }
        return group;
    }

    public void AddGroupToGroupList(KObjectGroup group)
    {
        if (!groups.Contains(group))
        {
            groups.Add(group);
        }
    }

    /// <summary>
    /// The object becomes a child of the owner, keeping its world placement when worldPositionStays
    /// is true and its local one otherwise. It gets a KGroupBehavior if it has none.
    /// </summary>
    public void AddToGroup(KObjectGroup group, KObject obj, bool worldPositionStays)
    {
        if (!group.groupObjects.Contains(obj))
        {
            group.groupObjects.Add(obj);
        }
        memberGroups[obj] = group;
        obj.transform.SetParent(group.parent.transform, worldPositionStays);

        KGroupBehavior groupBehavior = obj.GetComponent<KGroupBehavior>();
        if (groupBehavior == null)
        {
            groupBehavior = (KGroupBehavior)ComponentHelper.AddComponent(obj.gameObject, "KGroupBehavior");
        }
        groupBehavior.GroupedTo(group);
    }

    /// <summary>
    /// With stayInWorld the object goes back under Root where it is; otherwise it is left where it
    /// is, as when it is about to be destroyed.
    /// </summary>
    public void RemoveFromAnyGroup(KObject obj, bool stayInWorld)
    {
        KObjectGroup group;
        if (!memberGroups.TryGetValue(obj, out group))
        {
            return;
        }
        memberGroups.Remove(obj);
        group.groupObjects.Remove(obj);
        if (stayInWorld)
        {
            obj.transform.SetParent(KBaseEnviromentManager.GetInstance().rootObject.transform, true);
        }
    }

    /// <summary>
    /// The members and then the owner are removed from the environment; soft is passed on to
    /// RemoveObject.
    /// </summary>
    public void DestroyGroup(KObjectGroup group, bool soft)
    {
        KBaseEnviromentManager environment = KBaseEnviromentManager.GetInstance();
        foreach (KObject obj in new List<KObject>(group.groupObjects))
        {
            environment.RemoveObject(obj, soft);
        }
        groups.Remove(group);
        environment.RemoveObject(group.parent.GetComponent<KObject>(), soft);
    }

    public void ClearAllGroups()
    {
        groups.Clear();
        memberGroups.Clear();
    }

    /// <summary>
    /// Rebuilds the groups from the environment's objects after a load. Saved member positions are
    /// relative to the owner, so members keep their local placement when they are parented.
    /// </summary>
    public void RecreateGroups()
    {
        List<KObject> objects = KBaseEnviromentManager.GetInstance().GameObjects;
        foreach (KObject obj in objects)
        {
            KBaseBehavior baseBehavior = obj.GetComponent<KBaseBehavior>();
            if (baseBehavior != null && baseBehavior.IsGroupOwner() && GroupForOwnerGameObject(obj.gameObject) == null)
            {
                KObjectGroup group = new KObjectGroup();
                group.parent = obj.gameObject;
                group.groupID = baseBehavior.GetProperty("GroupOwnerID").value.ToString();
                AddGroupToGroupList(group);
            }
        }
        foreach (KObject obj in objects)
        {
            KGroupBehavior groupBehavior = obj.GetComponent<KGroupBehavior>();
            if (groupBehavior == null)
            {
                continue;
            }
            object groupID = groupBehavior.GetProperty("GroupID").value;
            foreach (KObjectGroup group in groups)
            {
                if (group.groupID.Equals(groupID))
                {
                    AddToGroup(group, obj, false);
                    break;
                }
            }
        }
    }

    public void CreateCollidersForAllGroups()
    {
        foreach (KObjectGroup group in groups)
        {
            RecreateColliderForGroup(group);
        }
    }

    /// <summary>
    /// Sizes the owner's box collider to cover the members' collider bounds and enables it. The
    /// box keeps its size when no member has a collider.
    /// </summary>
    public void RecreateColliderForGroup(KObjectGroup group)
    {
        Transform owner = group.parent.transform;
        BoxCollider2D box = group.parent.GetComponent<BoxCollider2D>();
        if (box == null)
        {
            box = group.parent.AddComponent<BoxCollider2D>();
        }

        bool found = false;
        Vector2 min = Vector2.zero;
        Vector2 max = Vector2.zero;
        foreach (KObject obj in group.groupObjects)
        {
            Collider2D collider = obj.GetComponent<Collider2D>();
            if (collider == null)
            {
                continue;
            }
            Bounds bounds = collider.bounds;
            Vector3[] corners = {
                new Vector3(bounds.min.x, bounds.min.y, 0),
                new Vector3(bounds.max.x, bounds.min.y, 0),
                new Vector3(bounds.max.x, bounds.max.y, 0),
                new Vector3(bounds.min.x, bounds.max.y, 0)
            };
            foreach (Vector3 corner in corners)
            {
                Vector3 local = owner.InverseTransformPoint(corner);
                if (!found)
                {
                    min = local;
                    max = local;
                    found = true;
                }
                min = new Vector2(System.Math.Min(min.x, local.x), System.Math.Min(min.y, local.y));
                max = new Vector2(System.Math.Max(max.x, local.x), System.Math.Max(max.y, local.y));
            }
        }
        if (found)
        {
            box.size = max - min;
            box.offset = (min + max) / 2.0f;
        }
        box.enabled = true;
    }

    public void DisableCollidersForAllGroups()
    {
        foreach (KObjectGroup group in groups)
        {
            BoxCollider2D box = group.parent.GetComponent<BoxCollider2D>();
            if (box != null)
            {
                box.enabled = false;
            }
        }
    }
}
