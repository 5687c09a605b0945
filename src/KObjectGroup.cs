using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An owner group: the parent GameObject owns it and the members are its children. The group's ID
/// is the owner's "GroupOwnerID" property and each member's "GroupID" property.
/// </summary>
public class KObjectGroup
{
    public GameObject parent;
    public string groupID;
    public List<KObject> groupObjects = new List<KObject>();
}
