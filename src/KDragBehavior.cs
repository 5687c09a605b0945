/*
 * Lets the user drag a 2D object with the pointer, either by moving its transform directly or,
 * with Physics on, by steering its Rigidbody2D velocity. Unity's drag handlers record the target
 * point in worldPoint and raise one-shot flags. Update turns those flags into updateClicked and
 * updateClickRelease, which the DraggingStarted and DraggingEnded conditions read for one frame.
 * FixedUpdate steers the body while it is pressed and damps it to rest afterwards. Non-physics
 * drags make the body kinematic with no gravity at begin, and the saved settings are restored at
 * end.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class KDragBehavior : KBehavior, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    /// <summary>
    /// clicked and clickReleased are set by the pointer handlers and consumed by the next Update,
    /// which moves them into the update-prefixed flags.
    /// </summary>
    private bool clicked = false;
    private bool pressed = false;
    private bool clickReleased = false;
    private bool updateClicked = false;
    private bool updateClickRelease = false;
    /// <summary>
    /// Set by BreakDrag and cleared only in OnEndDrag, so movement stays stopped for the rest of
    /// the current drag.
    /// </summary>
    private bool breakDrag = false;
    /// <summary>
    /// Point the body is pulled toward in physics mode; it keeps the last cursor position after the
    /// drag ends.
    /// </summary>
    private Vector3 worldPoint;

    /// <summary>
    /// Rates of change that Mathf.SmoothDamp carries between FixedUpdate calls for x, y and angular
    /// velocity.
    /// </summary>
    private float deaccelerationVolx;
    private float deaccelerationVoly;
    private float deaccelerationVolz;
    /// <summary>
    /// SmoothDamp smoothing time, in seconds, for the slowdown after release.
    /// </summary>
    private float deacceleration = 1;

    /// <summary>
    /// Body settings saved at drag begin; bodySaved says whether they are still waiting to be
    /// restored.
    /// </summary>
    float lastGravityScale;
    bool lastisKinematic;
    bool bodySaved;

    //MEMBER METHODS ==============================================================
    protected override void BehaviorSetup()
    {
        attributeMask = BehaviorAttribute.AdditionalFunctionality;
        behaviorName = "Drag";
        behaviorClassName = "KDragBehavior";
        version = new int[] { 2, 0, 0 }; 
        AddCategoryIcon(behaviorName, "Behaviors/b_drag.png");
        AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true));
        AddAction("SetActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true));
        AddCondition("IsActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", null));
        AddProperty("Physics", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_physics", false));
        AddAction("SetPhysics", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_physics", false));
        AddCondition("IsPhysics", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_physics", null));

        AddAction("BreakDrag", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_break_drag", null));
        AddCondition("DraggingStarted", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_drag_start", null));
        AddCondition("DraggingEnded", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_drag_end", null));
        AddCondition("IsDragging", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_is_drag", null));
    }

    protected override void RuntimeToggledLogic()
    {
        if (!behaviorRunning)
        {
            // Stopping clears the damping state and sets worldPoint to where the object is, so a
            // later run does not pull it back to an old cursor position.
            deaccelerationVolx = deaccelerationVoly = deaccelerationVolz = 0;
            worldPoint = gameObject.transform.position;
        }
    }

    /// <summary>
    /// When the physics property is updated, also update the physics engine
    /// </summary>
    public override void PropertyUpdated(string propertyName)
    {
        if (propertyName == "Physics")
        {
            // Mirrors the property into the inherited physicsEnabled field.
            physicsEnabled = (bool)GetProperty("Physics").value;
        }
    }

    /// <summary>
    /// Called when dragging
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        bool active = (bool)GetProperty("Active").value;

        // Skips movement when not running, when inactive, or after BreakDrag.
        if (behaviorRunning && active && !breakDrag)
        {
            //Caculate positions
            Vector3 cursorPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // Keeps the object's own depth so only x and y follow the cursor.
            cursorPoint.z = transform.position.z;
            worldPoint = cursorPoint;

            //Set Position
            bool physics = (bool)GetProperty("Physics").value;
            // With Physics on, only worldPoint is recorded here and FixedUpdate moves the body.
            if (!physics)
            {
                transform.position = cursorPoint;
            }
        }
    }

    /// <summary>
    /// Called when dragging starts
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (behaviorRunning)
        {
            bool physics = (bool)GetProperty("Physics").value;
            clicked = true;
            pressed = true;

            // Only non-physics drags freeze the body, so gravity and collisions do not fight the
            // transform set in OnDrag. This needs a Rigidbody2D on the object.
            if (!physics)
            {
                lastGravityScale = gameObject.GetComponent<Rigidbody2D>().gravityScale;
                lastisKinematic = gameObject.GetComponent<Rigidbody2D>().isKinematic;
                GetComponent<Rigidbody2D>().gravityScale = 0;
                GetComponent<Rigidbody2D>().isKinematic = true;
                bodySaved = true;
            }
        }
    }

    /// <summary>
    /// Called when dragging ends
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        // Runs even when the behavior is not running, so pressed and breakDrag are reset either
        // way.
        pressed = false;
        clickReleased = true;
        breakDrag = false;

        // The restore only happens when this drag saved the body, whether or not Physics was
        // switched since.
        if (bodySaved)
        {
            GetComponent<Rigidbody2D>().gravityScale = lastGravityScale;
            GetComponent<Rigidbody2D>().isKinematic = lastisKinematic;
            bodySaved = false;
        }
    }

    private void OnDisable()
    {
        // Clears every drag flag so the conditions read false after the object is enabled again.
        clicked = updateClicked = false;
        clickReleased = updateClickRelease = false;
        pressed = false;
    }

    private void Update()
    {
        // The update-prefixed flags last from one Update to the next, so each drag start or end is
        // seen once.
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
    }

    private void FixedUpdate()
    {
        bool physics = (bool)GetProperty("Physics").value;
        if (behaviorRunning && physics)
        {
            bool active = (bool)GetProperty("Active").value;
            if (pressed && active && !breakDrag)
            {
                // Velocity grows with the gap: a gap of 1 unit with a fixed step of 0.02 s gives 1
                // × 500 × 0.02 = 10 units per second.
                GetComponent<Rigidbody2D>().velocity = (worldPoint - gameObject.transform.position) * 500f * Time.fixedDeltaTime;
            }
            else
            {
                // A body already at rest drops stale damping rates, so the next release starts
                // from zero.
                if (GetComponent<Rigidbody2D>().velocity == Vector2.zero)
                {
                    deaccelerationVolx = deaccelerationVoly = deaccelerationVolz = 0;
                }
                Vector2 newVelocity = GetComponent<Rigidbody2D>().velocity;
                // Eases linear and angular velocity toward zero over about deacceleration seconds
                // after release or BreakDrag.
                newVelocity.x = Mathf.SmoothDamp(GetComponent<Rigidbody2D>().velocity.x, 0, ref deaccelerationVolx, deacceleration);
                newVelocity.y = Mathf.SmoothDamp(GetComponent<Rigidbody2D>().velocity.y, 0, ref deaccelerationVoly, deacceleration);
                GetComponent<Rigidbody2D>().velocity = newVelocity;

                float newAngularVelocity = Mathf.SmoothDamp(GetComponent<Rigidbody2D>().angularVelocity, 0, ref deaccelerationVolz, deacceleration);
                GetComponent<Rigidbody2D>().angularVelocity = newAngularVelocity;
            }
        }
    }

    /// <summary>
    /// Checks if dragging has just started
    /// </summary>
    public bool DraggingStarted() { return updateClicked; }

    /// <summary>
    /// Checks if the object is being dragged
    /// </summary>
    public bool IsDragging() { return pressed; }

    /// <summary>
    /// Checks if the object has stopped being dragged
    /// </summary>
    public bool DraggingEnded() { return updateClickRelease; }

    /// <summary>
    /// Set if drag is active
    /// </summary>
    /// <param name="b">Drag active</param>
    public void SetActive(bool b)
    {
        SetProperty("Active", b);
    }

    /// <summary>
    /// Set if physics is on
    /// </summary>
    /// <param name="b">Physics on</param>
    public void SetPhysics(bool b)
    {
        SetProperty("Physics", b);
    }

    /// <summary>
    /// Stops drag movement
    /// </summary>
    public void BreakDrag()
    {
        // Lasts until OnEndDrag resets it.
        breakDrag = true;
    }

    /// <summary>
    /// Is drg active
    /// </summary>
    public bool IsActive(bool b)
    {
        // The argument is the state to test for; the result is true when Active equals it.
        return (bool)GetProperty("Active").value == b;
    }

    /// <summary>
    /// Is physiscs enabled
    /// </summary>
    public bool IsPhysics(bool b)
    {
        return (bool)GetProperty("Physics").value == b;
    }
}
