/*
 * Joins this object to another scene object named by the Join To property and, while the behavior
 * runs, carries that partner along at a fixed offset and angle. PropertyUpdated resolves the name,
 * releases any previous partner, and captures the offset and angles at the moment of joining.
 * FixedUpdate then holds the partner kinematic and places it from those captured values on every
 * physics step. A LineRenderer on a child object draws the link. UnJoin and removal of the
 * behavior restore the partner's physics and collision.
 */
using UnityEngine;
using System.Collections.Generic;

public class KStrutBehavior : KBehavior
{
    KObject joinObj;
    Vector3 startPosition;
    Quaternion startRotation;
    Vector3 startScale;
    Transform originalParent;
    LineRenderer lineRenderer;
    GameObject lineRendererHolder;

    /// <summary>
    /// Partner's Position property minus this object's, taken when the join is made; FixedUpdate
    /// rotates it by how far this object has turned since then.
    /// </summary>
    private Vector3 strutVector;
    /// <summary>
    /// This object's z angle at join time, the zero point for that turn.
    /// </summary>
    private float strutEulerZ;
    /// <summary>
    /// Partner's z angle relative to this object at join time, so the partner keeps that relative
    /// angle as this object turns.
    /// </summary>
    private float childEulerZ;

    protected override void BehaviorSetup()
    {
        attributeMask = BehaviorAttribute.Joint;

        behaviorClassName = "KStrutBehavior";
        version = new int[] { 2, 0, 0 };

        // The child holding the LineRenderer is found by a name built from the class and behavior
        // names, so running setup again reuses it instead of adding a second one.
        if(transform.Find(string.Format("{0} {1}", behaviorClassName, behaviorName)) == null)
        {
            lineRendererHolder = new GameObject();
            lineRendererHolder.transform.parent = gameObject.transform;
            lineRendererHolder.transform.localPosition = Vector3.zero;
            lineRendererHolder.name = string.Format("{0} {1}", behaviorClassName, behaviorName);
            lineRenderer = lineRendererHolder.AddComponent<LineRenderer>();
            Material lineMaterial = Resources.Load("JointBehaviorLineMaterial", typeof(Material)) as Material;
            lineRenderer.material = lineMaterial;

        }
        else
        {
            lineRendererHolder = transform.Find(string.Format("{0} {1}", behaviorClassName, behaviorName)).gameObject;
            lineRenderer = lineRendererHolder.GetComponent<LineRenderer>();
        }

        AddCategoryIcon(behaviorClassName, "Behaviors/b_join.png");

        Dictionary<string, object> uiComponents = new Dictionary<string, object>();
        uiComponents.Add("useSceneObjects", true);
        uiComponents.Add("removeSelf", true);
        uiComponents.Add("removeParent", true);
        uiComponents.Add("allowNone", true);


        AddProperty("Join To", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_join", null, uiComponents));
        AddAction("JoinTo", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_join", null, uiComponents));
        AddAction("UnJoin", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_unjoin"));

        AddAction("SetShowJoint", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_show_joint", true));
        Dictionary<string, object> inputUI = new Dictionary<string, object>();
        inputUI.Add("lowerBound", 0.01f);
        inputUI.Add("upperBound", 0.1f);
        inputUI.Add("stepSize", 0.01f);
        inputUI.Add("units", "m");
        AddProperty("CollideConnected", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_collide_connected", false));
        AddAction("SetCollideConnected", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_collide_connected"));

        AddProperty("ShowPathPlay", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_show_joint", false));
        // PathWidth slides from 0.01 to 0.1 and DrawLine multiplies it by 10, so the drawn width
        // runs from 0.1 to 1.0, with a default of 0.1.
        AddProperty("PathWidth", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_join_width", 0.01f, inputUI));
        AddProperty("PathColor", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_join_color", Color.blue));
    }

    protected override void RuntimeToggledLogic()
    {
        // Stopping drops any held join; a join is captured again only by PropertyUpdated while
        // running.
        if (!behaviorRunning)
        {
            if (joinObj != null)
            {
                lineRenderer.enabled = true;
                joinObj = null;
            }
        }
        else
        {
            // On start the line shows only if ShowPathPlay is set and a join is already held.
            if ((bool)GetProperty("ShowPathPlay").value && joinObj != null)
            {
                lineRenderer.enabled = true;
            }
            else
            {
                lineRenderer.enabled = false;
            }
        }
    }


    public void DrawLine()
    {
        // Resolves the partner from the Join To name on each call rather than using joinObj, so
        // the line can be drawn while no join is held, such as before running.
        KObject join_obj = KBaseEnviromentManager.GetInstance().GetObject((string)GetProperty("Join To").value);
        if (join_obj != null)
        {
            lineRenderer.positionCount = 2;
            lineRenderer.startColor = (Color)GetProperty("PathColor").value;
            lineRenderer.endColor = (Color)GetProperty("PathColor").value;
            lineRenderer.startWidth = (float)GetProperty("PathWidth").value * 10f;
            lineRenderer.endWidth = (float)GetProperty("PathWidth").value * 10f;
            lineRenderer.SetPosition(0, gameObject.transform.position);
            lineRenderer.SetPosition(1, join_obj.gameObject.transform.position);
        }

    }

    void FixedUpdate()
    {
        if (behaviorRunning)
        {
            //if joined, update position along with parent
            if (joinObj != null)
            {
                // Set on every step so physics does not move the partner against this placement;
                // PropertyUpdated and UnJoin switch it back.
                joinObj.GetComponent<Rigidbody2D>().isKinematic = true;

                // Rotates the captured offset by the turn since joining. Example: strutVector
                // (2,0,0), strutEulerZ 0 and a current angle of 90 give newVec (0,2,0).
                Vector3 newVec = Quaternion.AngleAxis(gameObject.transform.eulerAngles.z - strutEulerZ, Vector3.forward) * strutVector;

                // The partner is placed from this object's Position property, not from its
                // transform, plus the rotated offset.
                joinObj.transform.localPosition = (Vector3)gameObject.GetComponent<KBaseBehavior>().GetProperty("Position").value + newVec;
                // Partner angle is its captured relative angle plus this object's current angle:
                // joined at 10 with the partner at 30 gives childEulerZ 20, so at 50 the partner
                // sits at 70.
                joinObj.transform.rotation = Quaternion.AngleAxis(childEulerZ + gameObject.transform.eulerAngles.z, Vector3.forward);
                // Writes the new place back into the partner's Position property so the property
                // follows the transform.
                joinObj.gameObject.GetComponent<KBaseBehavior>().SetProperty("Position", joinObj.transform.localPosition);

            }

        }

        // This check runs whether or not the behavior is running, so an enabled line keeps
        // following both ends.
        if (lineRenderer.enabled)
        {
            DrawLine();
        }
    }

    public override void PropertyUpdated(string propertyName)
    {
        // Nothing happens until the Join To property exists.
        if (GetProperty("Join To") != null)
        {
            KObject newJoin = KBaseEnviromentManager.GetInstance().GetObject((string)GetProperty("Join To").value);
            // A partner let go returns to physics; FixedUpdate held it kinematic.
            if (joinObj != null && joinObj != newJoin)
                joinObj.GetComponent<Rigidbody2D>().isKinematic = false;
            // With no partner, collision between the two is restored if one was held, and the link
            // and line are cleared.
            if (newJoin == null)
            {
                if (joinObj != null)
                    Physics2D.IgnoreCollision(GetComponent<Collider2D>(), joinObj.GetComponent<Collider2D>(), false);
                joinObj = null;
                lineRenderer.enabled = false;
            }
            else
            {
                lineRenderer.enabled = (bool)GetProperty("ShowPathPlay").value;
            }

            // The join and its offsets are captured only while running; before that only the line
            // state changes.
            if (newJoin == null || !behaviorRunning)
            {
                return;
            }

            joinObj = newJoin;

            // Both offsets come from the Position properties, the same values FixedUpdate uses to
            // place the partner.
            strutVector = (Vector3)joinObj.gameObject.GetComponent<KBaseBehavior>().GetProperty("Position").value - (Vector3)gameObject.GetComponent<KBaseBehavior>().GetProperty("Position").value;
            strutEulerZ = transform.eulerAngles.z;
            childEulerZ = joinObj.gameObject.transform.eulerAngles.z - strutEulerZ;

            // Collision ignoring changes only when the update being handled is CollideConnected
            // itself; collision is ignored when that setting is false.
            if (joinObj != null && propertyName == "CollideConnected")
            {
                // Ignore Seer collision based on the user setting
                Physics2D.IgnoreCollision(this.GetComponent<Collider2D>(), joinObj.GetComponent<Collider2D>(), !((bool)GetProperty("CollideConnected").value));
            }

            startScale = joinObj.gameObject.transform.localScale;
        }
    }

    /// <summary>
    /// Only the object's name is stored; the partner is resolved from it when the property update
    /// is handled.
    /// </summary>
    public void JoinTo(KSceneObject obj)
    {
        SetProperty("Join To", obj.name);
    }

    public void UnJoin()
    {
        // Collision and the partner's physics are restored before the join is cleared. The
        // collision target comes from the property because joinObj may already be null.
        KObject newJoin = KBaseEnviromentManager.GetInstance().GetObject((string)GetProperty("Join To").value);
        if (newJoin != null)
            Physics2D.IgnoreCollision(this.GetComponent<Collider2D>(), newJoin.GetComponent<Collider2D>(), false);
        if (joinObj != null)
            joinObj.GetComponent<Rigidbody2D>().isKinematic = false;

        joinObj = null;
        SetProperty("Join To", null);
    }

    public void SetCollideConnected(bool val)
    {
        SetProperty("CollideConnected", val);
    }

    public void SetShowJoint(bool val)
    {
        SetProperty("ShowPathPlay", val);
    }

    protected override void OnBehaviorRemoved()
    {
        // A LineRenderer on this object itself is removed first, then the holder child carrying
        // the drawn line.
        GameObject.Destroy(gameObject.GetComponent<LineRenderer>());
        // Deferred Destroy does not run in edit mode.
        if (Application.isPlaying)
            GameObject.Destroy(lineRendererHolder);
        else
            GameObject.DestroyImmediate(lineRendererHolder);
        // UnJoin runs after the line objects are gone and restores the partner's physics and
        // collision.
        UnJoin();

        // Duplication of the object is allowed again once the behavior is removed.
        gameObject.GetComponent<KSceneObject>().AllowNewDuplication = true;
    }

}
