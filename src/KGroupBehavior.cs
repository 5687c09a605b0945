/*
 * Marks an object as part of a group. GroupedTo and Ungroup store the group's ID, or "FF" when
 * ungrouped, in a hidden property and copy it into LoggerGroupID. Ungroup also removes the object
 * from the group manager.
 */
using UnityEngine;

public class KGroupBehavior : KBehavior
{
    protected Collider2D collider;
    public string LoggerGroupID = "FF";

    protected override void BehaviorSetup()
    {
        attributeMask = BehaviorAttribute.ExecuteAsPartOfGroup | BehaviorAttribute.AdditionalFunctionality | BehaviorAttribute.MultiLevelApply;
        behaviorName = "KGroupBehavior";

        behaviorClassName = "KGroupBehavior";
        version = new int[] { 2, 0, 0 };
        AddCategoryIcon(behaviorClassName, "Behaviors/b_join.png");
        KProperty GroupID = new KProperty(KProperty.KPropertyGUI.Text, "Group", "FF");
        GroupID.showInInspector = false;
        AddProperty("GroupID", GroupID);
        // This lookup can come back empty during setup; Update retries it.
        collider = GetComponent<Collider2D>();

    }

    public void GroupedTo(KObjectGroup group)
    {
        SetProperty("GroupID", group.groupID);
        LoggerGroupID = group.groupID;
    }

    public void Ungroup()
    {
        SetProperty("GroupID", "FF");
        LoggerGroupID = "FF";
        // The true argument is passed through to the group manager's removal call unchanged.
        KBaseEnviromentManager.GetInstance().groupManager.RemoveFromAnyGroup(gameObject.GetComponent<KObject>(), true);
    }

    /// <summary>
    /// A grouped object's collider is off during play and on while editing. With no Collider2D at
    /// all, the lookup stays null and nothing is switched.
    /// </summary>
    void Update()
    {
        if (collider == null)
        {
            collider = GetComponent<Collider2D>();
        }
        if (collider == null)
        {
            return;
        }
        // Checked every frame, so the collider follows each switch between play and editing.
        if (behaviorRunning)
        {
            collider.enabled = false;
        }
        else
        {
            collider.enabled = true;
        }
        
    }

}
