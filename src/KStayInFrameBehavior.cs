/*
 * Keeps an object inside the visible frame at runtime by working in screen coordinates. Update
 * converts the object's position to the screen and checks it against the frame edges; when it is
 * outside, the corrected point is converted back to world space. "Wrap Around" moves it to the
 * opposite edge. The other reactions clamp it inside a padding band and, when it has a
 * Rigidbody2D, stop it or reflect its velocity. Nothing happens until a coroutine, started when
 * the behavior begins running, has read the camera size one frame later and set inited.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using System;
using System.Collections;

public class KStayInFrameBehavior : KBehavior
{
    /// <summary>
    /// Found by name once during setup and used for objects that are not on the default layer or
    /// layers 11 and 12.
    /// </summary>
    private GameObject sceneCamera;
    /// <summary>
    /// Frame size and edge offsets in screen pixels, set by DelayRuntimeInit.
    /// </summary>
    float height, width, offset, vertOffset;
    Vector3 currentLocation;
    private bool inited;

    protected override void BehaviorSetup()
    {
        attributeMask = BehaviorAttribute.AdditionalFunctionality;
        behaviorName = "Stay In Frame";
        behaviorClassName = "KStayInFrameBehavior";
        version = new int[] { 2, 0, 0 };
        AddCategoryIcon("Stay In Frame", "Behaviors/b_bound.png");

        AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, "Stay In Frame", "lbl_dsp_active", true));
        AddAction("SetActive", new KProperty(KProperty.KPropertyGUI.Bool, "Stay In Frame", "lbl_dsp_set_active", true));
        AddCondition("IsActive", new KProperty(KProperty.KPropertyGUI.Bool, "Stay In Frame", "lbl_dsp_active", null));
        Dictionary<string, object> reactions = new Dictionary<string, object>();
        reactions.Add("listMembers", new string[] { "Wrap Around", "Stop", "Reflect", "Collide" });
        AddProperty("Reaction", new KProperty(KProperty.KPropertyGUI.List, "Stay In Frame", "lbl_dsp_react", "Reflect", reactions));
        AddAction("SetReaction", new KProperty(KProperty.KPropertyGUI.List, "Stay In Frame", "lbl_dsp_set_react", "Reflect", reactions));
        AddCondition("IsReaction", new KProperty(KProperty.KPropertyGUI.List, "Stay In Frame", "lbl_dsp_react", "Reflect", reactions));
        Dictionary<string, object> paddingTweaks = new Dictionary<string, object>();
        paddingTweaks.Add("lowerBound", 0.0f);
        paddingTweaks.Add("upperBound", 100.0f);
        paddingTweaks.Add("stepSize", 1.0f);
        paddingTweaks.Add("units", "px");
        // Padding is compared with screen coordinates, so it is a distance in pixels from each
        // edge.
        KProperty padding = new KProperty(KProperty.KPropertyGUI.Slider, "Stay In Frame", "lbl_dsp_padding", 0.0f, paddingTweaks);
        AddProperty("Padding", padding);

        sceneCamera = GameObject.Find("Runtime Scene UI Camera");

    }

    protected override void RuntimeToggledLogic()
    {
        if (behaviorRunning)
        {
            // A new coroutine starts each time the behavior starts running; inited stays true once
            // set.
            StartCoroutine(DelayRuntimeInit());
        }
    }

    IEnumerator DelayRuntimeInit()
    {
        // The camera size is read only after a one-frame wait, and Update does nothing until then.
        yield return null;

        float pixelHeight = Camera.main.pixelHeight;
        float pixelWidth = Camera.main.pixelWidth;
        //Just incase focus area not implemented yet
        height = pixelHeight;
        width = pixelWidth;

        // Because width equals pixelWidth this evaluates Clamp(0, 0, 0) / 2, so the horizontal
        // offset is 0 and the frame spans the full camera width.
        offset = Mathf.Clamp(pixelWidth - width, 0.0f, pixelWidth - width) / 2.0f;
        // Top and bottom edges each move in by half the environment's height offset; an offset of
        // 40 on a 600-pixel camera leaves the band from 20 to 580.
        vertOffset = environmentManager.HeightOffset().y / 2.0f; ;
        inited = true;

    }

    private void WrapObject()
    {
        bool isChanged = false;

        // Objects on the default layer or layers 11 and 12 use the main camera, all others the
        // scene UI camera; the same camera converts in both directions, and the screen z kept from
        // WorldToScreenPoint puts the object back at its depth.
        if (gameObject.layer == KConstants.SceneDefaultLayer || gameObject.layer == 11 || gameObject.layer == 12)
        {
            currentLocation = Camera.main.WorldToScreenPoint(this.transform.position);
        }
        else
        {
            currentLocation = sceneCamera.GetComponent<Camera>().WorldToScreenPoint(this.transform.position);
        }

        // An object past one edge reappears at the opposite edge by adding or subtracting one
        // frame width or the frame height less twice the vertical offset.
        if (currentLocation.x < (offset)) { currentLocation.x += width; isChanged = true; }
        // With width 800 an x of -5 becomes 795, and with height 600 and vertOffset 20 a y of 10
        // becomes 570.
        if (currentLocation.y < (vertOffset)) { currentLocation.y += (height - 2 * vertOffset); isChanged = true; }
        if (currentLocation.x > (width + offset)) { currentLocation.x -= width; isChanged = true; }
        if (currentLocation.y > (height - vertOffset)) { currentLocation.y -= (height - 2 * vertOffset); isChanged = true; }

        if (isChanged == true)
        {
            if (gameObject.layer == KConstants.SceneDefaultLayer || gameObject.layer == 11 || gameObject.layer == 12)
            {
                this.transform.position = Camera.main.ScreenToWorldPoint(currentLocation);
            }
            else
            {
                this.transform.position = sceneCamera.GetComponent<Camera>().ScreenToWorldPoint(currentLocation);
            }
        }
    }

    private void UpdatePostion(string reaction)
    {
        float pad = (float)GetProperty("Padding").value;
        bool isChanged = false;

        if (gameObject.layer == KConstants.SceneDefaultLayer || gameObject.layer == 11 || gameObject.layer == 12)
        {
            currentLocation = Camera.main.WorldToScreenPoint(this.transform.position);
        }
        else
        {
            currentLocation = sceneCamera.GetComponent<Camera>().WorldToScreenPoint(this.transform.position);
        }
        Vector3 bounceback = Vector3.zero;
        Rigidbody2D body = this.GetComponent<Rigidbody2D>();
        // Without a Rigidbody2D the velocity is zero and only the position is clamped.
        Vector3 velocity = body != null ? (Vector3)body.velocity : Vector3.zero;

        // Each edge clamps the coordinate to the padded boundary and reflects the velocity across
        // that edge's normal, whose sign does not change the result; at a corner the later check's
        // reflection replaces the earlier one. Velocity (-3, 1) at the left edge becomes (3, 1).
        if (currentLocation.x < (offset) + pad) { currentLocation.x = (offset) + pad; isChanged = true; bounceback = Vector3.Reflect(velocity, Vector3.right); }
        if (currentLocation.y < (pad + vertOffset)) { currentLocation.y = pad + vertOffset; isChanged = true; bounceback = Vector3.Reflect(velocity, -Vector3.up); }
        if (currentLocation.x > (width + offset) - pad) { currentLocation.x = (width + offset) - pad; isChanged = true; bounceback = Vector3.Reflect(velocity, -Vector3.right); }
        if (currentLocation.y > (height - pad - vertOffset)) { currentLocation.y = height - pad - vertOffset; isChanged = true; bounceback = Vector3.Reflect(velocity, Vector3.up); }

        if (isChanged == true)
        {
            if (gameObject.layer == KConstants.SceneDefaultLayer || gameObject.layer == 11 || gameObject.layer == 12)
            {
                this.transform.position = Camera.main.ScreenToWorldPoint(currentLocation);
            }
            else
            {
                this.transform.position = sceneCamera.GetComponent<Camera>().ScreenToWorldPoint(currentLocation);
            }

            if (this.gameObject.GetComponent<Rigidbody2D>() != null)
            {
                // "Stop" clears linear and angular velocity; "Collide" keeps a quarter of the
                // reflected velocity, so (3, 1) becomes (0.75, 0.25); any other reaction,
                // including "Reflect", applies the reflection in full.
                if (reaction.Equals("Stop"))
                {
                    this.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                    this.GetComponent<Rigidbody2D>().angularVelocity = 0.0f;
                }
                else
                {
                    if (reaction.Equals("Collide"))
                    {
                        bounceback *= 0.25f;
                    }
                    this.GetComponent<Rigidbody2D>().velocity = bounceback;
                }
            }
        }
    }

    void Update()
    {
        // Runs only while the behavior is running, "Active" is true and the frame has been
        // measured.
        if (!behaviorRunning || !(bool)GetProperty("Active").value || !inited) { return; }

        string r = (string)GetProperty("Reaction").value;

        if (r.Equals("Wrap Around"))
            WrapObject();
        else
            UpdatePostion(r);
    }

    public void SetActive(bool a)
    {
        this.SetProperty("Active", a);
    }

    public void SetReaction(string s)
    {
        this.SetProperty("Reaction", s);
    }

    public bool IsActive(bool b)
    {
        return (bool)this.GetProperty("Active").value == b;
    }

    public bool IsReaction(string s)
    {
        string r = (string)this.GetProperty("Reaction").value;
        // An exact, case-sensitive match.
        return r.Equals(s);
    }

}
