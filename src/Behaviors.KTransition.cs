using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Transition behavior.
/// Moves an object from one point to another.
/// </summary>
public class KTransitionBehavior : KBehavior
{
    #region Variables
    //Bool used to know if the transition was just started
    private bool transitionStarted = false;
    //Bool used to know if the graphic is in the process of transitioning
    private bool transitioning = false;
    //Bool used to know if the transition has ended
    private bool transitionEnded = false;
    //Used to keep track of the graphic looping
    private bool inEndedState = false;
    //Keep track of original position
    private Vector3 savedEndPosition = new Vector3();
    //Keep track of original scale
    private Vector3 savedEndScale = new Vector3();
    //Keep track of original rotation
    private Vector3 savedEndEularAngle = new Vector3();
    //Bool used for condition check in Update
    private bool updateTransitionStarted = false;
    //Bool used for condition check in Update
    private bool updateTransitionEnded = false;
    #endregion Variables


    #region Behavior Startup Methods
    protected override void  BehaviorSetup()
    {
        //Initial setup
        attributeMask = BehaviorAttribute.AdditionalFunctionality;
        behaviorName = "Transition";
        behaviorClassName = "KTransitionBehavior";
        version = new int[] { 2, 0, 0 };

        //Behavior Icon
        AddCategoryIcon(behaviorName, "Behaviors/b_transition.png");

        //Properties
        Dictionary<string, object> transitionTypeModifiers = new Dictionary<string, object>();
        // These strings must match the case labels in RuntimeToggledLogic and
        // RunTransitionEnumerator exactly.
        transitionTypeModifiers.Add("listMembers", new string[]{"In from left", "In from right", "In from top", "In from bottom",
                                                                "Scale in", "Spin in",
                                                                "Out to left","Out to right","Out to top", "Out to bottom",
                                                                "Scale out","Spin out"});
        KProperty transitionProperty = new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_transition", "In from left", transitionTypeModifiers);
        AddProperty("Transition", transitionProperty);

        Dictionary<string, object> styleModifiers = new Dictionary<string, object>();
        // These must match the case labels in Sample. "None" falls through to the linear default.
        styleModifiers.Add("listMembers", new string[] { "None", "Bouncy", "Elastic", "Back", "Strong" });
        AddProperty("Style", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_style", "None", styleModifiers));

        Dictionary<string, object> speedModifiers = new Dictionary<string, object>();
        // Speed is the duration in seconds. The 0.25 lower bound keeps maxtime above zero for the
        // time/maxtime division.
        speedModifiers.Add("lowerBound", .25f);
        speedModifiers.Add("upperBound", 10.0f);
        speedModifiers.Add("stepSize", .25f);
        speedModifiers.Add("units", "s");
        AddProperty("Speed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_speed", .5f, speedModifiers));

        AddProperty("Move on start", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_move_start", true));


        //Actions
        AddAction("RunTransition", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_run_transition"));


        //Conditions
        AddCondition("TransitionStarted", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_transition_start"));

        AddCondition("Transitioning", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_transitioning"));

        AddCondition("TransitionComplete", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_transition_complete"));
    }

    //Used to turn on and off renderers for visibility
    void SetVisible(bool visible)
    {
        if (gameObject.GetComponent<Renderer>() != null)
        {
            gameObject.GetComponent<Renderer>().enabled = visible;
        }

        // The true argument includes inactive children. The object's own Renderer is also in this
        // list.
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer rend in renderers)
        {
            rend.enabled = visible;
        }
    }

    /// <summary>
    /// Logic to use when the behavior is toggled.
    /// </summary>
    protected override void RuntimeToggledLogic()
    {
        if (behaviorRunning)
        {
            //Make invisible at startup for previous check
            switch ((string)GetProperty("Transition").value)
            {
                case "In from left":
                case "In from right":
                case "In from top":
                case "In from bottom":
                case "Spin in":
                case "Scale in":
                    {
                    // Entrance types start hidden until the coroutine makes the object visible, so
                    // it does not flash at its final spot first.
                    SetVisible(false);
                    break;
                    }
                default:
                    {
                    break;
                    }
            }

            //Run on start up
            if ((bool)GetProperty("Move on start").value == true)
            {
                // This starts from the state left by the toggle above. For entrance types that
                // means hidden.
                RunTransition();
            }
        }
        else
        {
            //Turn off coroutine
            StopTransition();
            //Clear all flags
            transitionStarted = false;
            transitioning = false;
            transitionEnded = false;
            inEndedState = false;
        }
    }
    #endregion Behavior Startup Methods


    #region Explicit Behavior Methods
    /// <summary>
    /// Run the transition from one point and back to the original position in a smooth manner.
    /// </summary>
    public void RunTransition()
    {
        //If currently transitioning exit method
        if (transitioning)
            return;

        //Run the flow of the transition; it counts as transitioning from here, so a second call
        //before the first fixed update does not start another
        transitioning = true;
        StartCoroutine("RunTransitionEnumerator");
    }

    //Stops the enumerator logic and makes the graphic show itself
    void StopTransition()
    {
        //Stop the coroutine
        StopCoroutine("RunTransitionEnumerator");

        // A stopped transition always leaves the object visible, whatever the type.
        SetVisible(true);
    }

    //Responsible for performing the transition
    IEnumerator RunTransitionEnumerator()
    {
        //Wait for any changes to be completed
        yield return new WaitForFixedUpdate();

        //For now we always start in the "In" state
        savedEndPosition = Camera.main.WorldToScreenPoint(gameObject.transform.position);
        savedEndScale = gameObject.transform.localScale;
        savedEndEularAngle = gameObject.transform.eulerAngles;
        inEndedState = false;

        //Make the graphic visible for the transition
        SetVisible(true);

        // This starts equal to savedEndPosition. Only the edge cases below replace it, so spin and
        // scale keep the position fixed.
        Vector3 startPosition = Camera.main.WorldToScreenPoint(gameObject.transform.position);
        Vector3 endPosition = savedEndPosition;
        Vector3 startScale = gameObject.transform.localScale;
        Vector3 endScale = savedEndScale;
        Vector3 startEularAngle = gameObject.transform.eulerAngles;
        Vector3 endEularAngle = savedEndEularAngle;

        //Get the screen rect of the object from its renderer or 2D collider
        Rect objectRect = new Rect(0,0,0,0);
        if (gameObject.GetComponent<Renderer>() != null)
        {
            // If there is neither a Renderer nor a Collider2D, the rect stays zero-sized and edge
            // moves start exactly on the screen border.
            objectRect = gameObject.GetComponent<Renderer>().bounds.ToScreenSpace(Camera.main);
        }
        else if (gameObject.GetComponent<Collider2D>() != null)
        {
            objectRect = gameObject.GetComponent<Collider2D>().bounds.ToScreenSpace(Camera.main);
        }


        bool visibleInEndedState = true;
        switch ((string)GetProperty("Transition").value)
        {
            case "Out to left":
            case "In from left":
            {
                // Placing the centre one full object width left of the screen edge keeps the whole
                // object out of view. A 100 px wide object starts at x = -100.
                startPosition = new Vector3(-objectRect.width, startPosition.y, startPosition.z);
                break;
            }
            case "Out to right":
            case "In from right":
            {
                // Mirror of the left case: one object width past the camera's right pixel edge.
                startPosition = new Vector3(Camera.main.pixelWidth + objectRect.width, startPosition.y, startPosition.z);
                break;
            }
            case "Out to top":
            case "In from top":
            {
                startPosition = new Vector3(startPosition.x, Camera.main.pixelHeight + objectRect.height, startPosition.z);
                break;
            }
            case "Out to bottom":
            case "In from bottom":
            {
                startPosition = new Vector3(startPosition.x, -objectRect.height, startPosition.z);
                break;
            }
            case "Spin out":
            case "Spin in":
            {
                // A half turn about z only, so x and y rotation are kept unchanged through the
                // spin.
                startEularAngle = new Vector3(endEularAngle.x, endEularAngle.y, endEularAngle.z - 180f);
                // x and y shrink to a tiny non-zero size rather than zero, so the scale never
                // fully collapses. Local z scale is kept.
                startScale = new Vector3(0.0001f, 0.0001f, gameObject.transform.localScale.z);
                break;
            }
            case "Scale out":
            case "Scale in":
            {
                startScale = new Vector3(0.0001f, 0.0001f, gameObject.transform.localScale.z);
                break;
            }
            default:
            {
                break;
            }
        }

        //Convert to world coordinates so non orographic perspective comparisons will be granted
        startPosition = Camera.main.ScreenToWorldPoint(startPosition);
        endPosition = Camera.main.ScreenToWorldPoint(endPosition);

        //Handle the in and out not being the same
        //The type determins which way is considered in and which is out
        //The states just abstract this will simple logic
        switch ((string)GetProperty("Transition").value)
        {
            case "Out to left":
            case "Out to right":
            case "Out to top":
            case "Out to bottom":
            case "Spin out":
            case "Scale out":
            {
                // Out types reuse the In offsets and then swap them, so the motion runs from the
                // current placement to the off-screen or shrunken state.
                SwitchVectors(ref startPosition, ref endPosition);
                SwitchVectors(ref startScale, ref endScale);
                SwitchVectors(ref startEularAngle, ref endEularAngle);
                // Out types end hidden. This also flips which side Bouncy and Elastic mirror in
                // Sample.
                visibleInEndedState = false;
                break;
            }
            default:
            {
                break;
            }
        }

        //If starting from the end state of a previous transition switch the start and end
        //There was an end state if the previous transition loop was completed
        //The end state is used as the start state since we are animating from end to end
        if (inEndedState == true)
        {
            // This runs only when inEndedState is still true at this point, and it reverses the
            // direction a second time.
            SwitchVectors(ref startPosition, ref endPosition);
            SwitchVectors(ref startScale, ref endScale);
            SwitchVectors(ref startEularAngle, ref endEularAngle);
        }

        //Set the position to the start position
        gameObject.transform.position = startPosition;
        gameObject.transform.localScale = startScale;
        gameObject.transform.eulerAngles = startEularAngle;

        float time = (float)GetProperty("Speed").value;
        float maxtime = time;

        //Flags to determine if moving or not
        transitionStarted = true;
        // RunTransition ignores new calls while this is true. RunTransition has set it already,
        // before the first fixed-update wait.
        transitioning = true;

        //The next state comes from the opposite of the state we are starting in
        inEndedState = !inEndedState;
        // On the last frame time can drop below zero. Sample clamps the factor to 0, so the final
        // frame lands exactly on the end values.
        while (time > 0)
        {
            time -= Time.deltaTime;

            // t runs from 1 down to 0 as time counts down, so lerping from end to start moves the
            // object from start toward end. With Speed 0.5, after 0.25 s t is 0.5.
            gameObject.transform.position = Vector3.Lerp(endPosition, startPosition,  Sample(time / maxtime, visibleInEndedState));
            gameObject.transform.eulerAngles = Vector3.Lerp(endEularAngle, startEularAngle, Sample(time / maxtime, visibleInEndedState));
            gameObject.transform.localScale = Vector3.Lerp(endScale, startScale, Sample(time / maxtime, visibleInEndedState));
            yield return null;
        }

        //Flags to determine if moving or not
        transitioning = false;
        transitionEnded = true;

        // In types show the object when inEndedState is true, and Out types hide it. The renderers
        // stay enabled during the motion and are only switched at the end.
        if (visibleInEndedState == true)
        {
            SetVisible(inEndedState);
        }
        else
        {
            SetVisible(!inEndedState);
        }

        //We do not reset inEndedState so we start in the opposite state as we ended in
    }

    //Method to swap locations
    void SwitchVectors(ref Vector3 v1, ref Vector3 v2)
    {
        Vector3 temp = v1;
        v1 = v2;
        v2 = temp;
    }
    #endregion Explicit Behavior Methods


    #region Condition Actions
    /// <summary>
    /// The started and ended flags become one-frame pulses: they are raised by the coroutine,
    /// copied here, and cleared, so each condition reads true for exactly one Update.
    /// </summary>
    void Update()
    {
        //Reset all condition variables here (will happen after all main thread scripts are concluded)
        updateTransitionStarted = updateTransitionEnded = false;

        //Then set them to true based on their normal conditions
        if (transitionStarted)
        {
            updateTransitionStarted = true;
            transitionStarted = false;
        }

        if (transitionEnded)
        {
            updateTransitionEnded = true;
            transitionEnded = false;
        }
    }
    #endregion Condition Actions

    #region Condition Methods
    /// <summary>
    /// Check if the transition has just started.
    /// </summary>
    public bool TransitionStarted()
    {
        return updateTransitionStarted;
    }

    /// <summary>
    /// Check if the transition is complete.
    /// </summary>
    public bool TransitionComplete()
    {
        return updateTransitionEnded;
    }

    /// <summary>
    /// Check if the graphic is still transitioning.
    /// </summary>
    public bool Transitioning()
    {
        return transitioning;
    }
    #endregion Condition Methods

    #region Sampling
    //Used to take a single from 0 to 1 and modify it to become a more advanced curve
    private float Sample(float factor, bool visibleInEndedState)
    {
        // Out-of-range factors, such as a negative time on the last frame, are clamped into 0 to
        // 1.
        float xValue = Mathf.Clamp01(factor);

        switch((string)GetProperty("Style").value)
        {
            case "Bouncy":
            {
                if(visibleInEndedState == true)
                {
                    // Mirrored so the bounces happen near the arrival point when the object ends
                    // visible.
                    xValue = 1.0f - BounceLogic(1.0f - xValue);
                }
                else
                {
                    xValue = BounceLogic(xValue);
                }
                break;
            }
            case "Back":
            {
                // Subtracting sin(2πx)/2π keeps 0 and 1 fixed and flattens the slope at both ends.
                // At x = 0.25 this gives 0.25 - 0.159 = 0.091.
                xValue -= Mathf.Sin(xValue * Mathf.PI * 2.0f)/(Mathf.PI * 2.0f);
                // Maps the eased value to -1..1 so each half can be shaped around the midpoint.
                xValue = (xValue * 2.0f) - 1.0f;

                //Clamp between -1 and 1
                float sign = Mathf.Sign(xValue);
                xValue = 1.0f - Mathf.Abs(xValue);

                // 1 - (1 - |x|)² bends each half outward before the value is mapped back to 0..1
                // with its sign.
                xValue = 1.0f - xValue*xValue;

                //Scale back to 0 - 1
                xValue = (sign * xValue * 0.5f) + 0.5f;

                break;
            }
            case "Elastic":
            {
                if (visibleInEndedState == true)
                {
                    xValue = 1.0f - ElasticLogic(1.0f - xValue);
                }
                else
                {
                    xValue = ElasticLogic(xValue);
                }
                break;
            }
            case "Strong":
            {
                // The same ease as the first step of Back, without the extra shaping.
                xValue -= Mathf.Sin(xValue * Mathf.PI * 2.0f) / (Mathf.PI * 2.0f);
                break;
            }
            default:
            {
                break;
            }
        }

        return xValue;
    }

    //Logic that controls bounce sample
    float BounceLogic(float val)
    {
        // Four parabolic segments split at about 4/11, 8/11 and 10/11. At val = 1, n1 ≈ 0.0455 and
        // the result is 7.5625 × 0.00207 + 0.984375 ≈ 1.0.
        if (val < 0.363636f) 
        {
            val = 7.5625f * val * val;
        }
        else if (val < 0.727272f) 
        {
            float n1 = val - 0.545454f;
            val = 7.5625f * n1 * n1 + 0.75f;
        }
        else if (val < 0.90909f) 
        {
            float n1 = val - 0.818181f;
            val = 7.5625f * n1 * n1 + 0.9375f;
        }
        else 
        {
            float n1 = val - 0.9545454f;
            val = 7.5625f * n1 * n1 + 0.984375f;
        }

        return val;
    }

    //Logic that controls elastic sample
    float ElasticLogic(float val)
    {
        if (val < 0.363636f)
        {
            val = 7.5685f * val * val;
        }
        else if (val < 0.727272f)
        {
            // Same split points as BounceLogic, but with shifted centres and a 1.2 factor, which
            // changes each arc's shape.
            float n1 = val - 0.445454f;
            val = 7.5625f * n1 * n1 * 1.2f + 0.75f;
        }
        else if (val < 0.90909f)
        {
            float n1 = val - 0.658181f;
            val = 7.5625f * n1 * n1 * 1.2f + 0.9375f;
        }
        else
        {
            float n1 = val - 0.7545454f;
            val = 7.5625f * n1 * n1 * 1.2f + 0.984375f;
        }

        return val;
    }
    #endregion
}
