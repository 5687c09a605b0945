/*
 * Fades an object and everything under it (sprites, UI images and both kinds of TextMeshPro text)
 * toward a target opacity over the Speed setting in seconds. Each fade action leads into
 * FadeToAlpha, which starts one coroutine per renderer. Each coroutine eases its own colour from
 * its starting value to the target alpha through Sample, which adds a bounce when Swing is on. The
 * coroutines share the transition flags, and Update turns the started and ended flags into values
 * that stay set for one frame so the conditions can see them. When play toggles, an object that
 * owns a group drives the fade on every grouped member.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class KFadeBehavior : KBehavior
{

    /// <summary>
    /// Raised and cleared by the coroutines and consumed by Update; while transitioning is true,
    /// new fades are refused.
    /// </summary>
    bool transitionStarted = false;
    bool transitioning = false;
    bool transitionEnded = false;
    SpriteRenderer rend;

    /// <summary>
    /// Copies that Update holds for one frame; the TransitionStarted and TransitionComplete
    /// conditions read these rather than the raw flags.
    /// </summary>
    bool updateTransitionStarted;
    bool updateTransitionEnded;

    protected override void BehaviorSetup()
    {
        attributeMask = BehaviorAttribute.AdditionalFunctionality;
        behaviorName = "Fade";

        behaviorClassName = "KFadeBehavior";
        version = new int[]{2, 0, 0};

        AddCategoryIcon(behaviorName, "Behaviors/b_fade.png");

        Dictionary<string, object> transitionOptions = new Dictionary<string, object>
        {
            { "listMembers", new string[] { "Fade In", "Fade Out", "Fade To Opacity" } }
        };
        KProperty transitionProperty = new KProperty(
            KProperty.KPropertyGUI.List,
            behaviorName, "lbl_dsp_transition",
            "Fade In", transitionOptions);
        AddProperty("Transition", transitionProperty);

        KProperty swingProperty = new KProperty(
            KProperty.KPropertyGUI.Bool,
            behaviorName, "lbl_dsp_swing", false);
        AddProperty("Swing", swingProperty);

        // Read as a percentage: it is divided by 100 wherever it becomes an alpha.
        KProperty fadeToProperty = new KProperty(
            KProperty.KPropertyGUI.Slider,
            behaviorName, "lbl_dsp_fade_to", 0.0f);
        AddProperty("Fade To", fadeToProperty);


        Dictionary<string, object> speedOptions = new Dictionary<string, object>
        {
            { "lowerBound", 0.25f },
            { "upperBound", 3f },
            { "stepSize", .25f },
            { "units", "s" }
        };
        KProperty speedProperty = new KProperty(
            KProperty.KPropertyGUI.Slider,
            behaviorName, "lbl_dsp_duration", 0.5f,
            speedOptions);
        AddProperty("Speed", speedProperty);

        KProperty fadeOnStartProperty = new KProperty(
            KProperty.KPropertyGUI.Bool,
            behaviorName, "lbl_dsp_fade_start", true);
        AddProperty("Fade on start", fadeOnStartProperty);

        // Actions
        AddAction("FadeToOpacity", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_fade_to_opacity"));
        AddAction("FadeIn", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_fade_in"));
        AddAction("FadeOut", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_fade_out"));

        // Conditions
        AddCondition("TransitionStarted", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_transition_start"));
        AddCondition("Transitioning", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_transitioning"));
        AddCondition("TransitionComplete", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_transition_complete"));
    }

    protected override void RuntimeToggledLogic()
    {
        // Collects which fade components to drive: every member of the group this object owns that
        // has its own KFadeBehavior, or only this one when it owns no group.
        List<KFadeBehavior> fadeRenderers = new List<KFadeBehavior>();
        if (KBaseEnviromentManager.GetInstance().groupManager.IsGroupOwner(gameObject))
        {
            KObjectGroup objectGroup = KBaseEnviromentManager.GetInstance().groupManager.GroupForOwnerGameObject(gameObject);
            foreach (KObject obj in objectGroup.groupObjects)
            {
                KFadeBehavior spriteFadeBehavior = obj.gameObject.GetComponent<KFadeBehavior>();
                if (spriteFadeBehavior != null)
                {
                    fadeRenderers.Add(spriteFadeBehavior);
                }
            }
        }

        // Choose single sprite fade, even with group...
        else
        {
            fadeRenderers.Add(this);
        }

        if (behaviorRunning)
        {
            if ((bool)GetProperty("Fade on start").value)
            {
                // Each member runs with this object's Transition and Fade To settings, not its
                // own.
                foreach (KFadeBehavior rendererObject in fadeRenderers)
                {
                    switch ((string)GetProperty("Transition").value)
                    {
                        case "Fade In":
                            rendererObject.FadeIn();
                            break;
                        case "Fade Out":
                            rendererObject.FadeOut();
                            break;
                        default:
                            // Any other list choice, here Fade To Opacity, converts the
                            // percentage: Fade To 50 gives alpha 0.5.
                            rendererObject.FadeToAlpha(((float)GetProperty("Fade To").value) / 100f);
                            break;
                    }
                }
            }
        }
        else
        {
            // Stopping play halts the named coroutines and clears the flags on every member and on
            // this component, so a later run starts with no leftover started, running or ended
            // state.
            foreach (KFadeBehavior rendererObject in fadeRenderers)
            {
                rendererObject.StopTransition();
                rendererObject.transitionStarted = false;
                rendererObject.transitioning = false;
                rendererObject.transitionEnded = false;
            }
            transitionStarted = false;
            transitioning = false;
            transitionEnded = false;
        }
    }

    public void FadeIn()
    {
        // A fade already running ignores this one, so the object is not made invisible first.
        if (transitioning)
        {
            return;
        }

        // Need to init to 0 so fade works for games that re-run
        SpriteRenderer[] children = gameObject.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer child in children)
        {
            Color c = child.color;
            c.a = 0.0f;
            child.color = c;
        }

        Image[] images = gameObject.GetComponentsInChildren<Image>();
        foreach (Image image in images)
        {
            Color c = image.color;
            c.a = 0.0f;
            image.color = c;
        }

        TextMeshProUGUI[] uiTexts = gameObject.GetComponentsInChildren<TextMeshProUGUI>();
        foreach (TextMeshProUGUI uiText in uiTexts)
        {
            // The gradient is rebuilt from its left-hand corners only, so both top corners take
            // topLeft and both bottom corners take bottomLeft.
            Color c = uiText.colorGradient.topLeft;
            Color b = uiText.colorGradient.bottomLeft;
            c.a = 0.0f;
            b.a = 0.0f;
            uiText.colorGradient = new VertexGradient(c, c, b,b);
        }

        TextMeshPro[] texts = gameObject.GetComponentsInChildren<TextMeshPro>();
        foreach (TextMeshPro text in texts)
        {
            Color c = text.colorGradient.topLeft;
            Color b = text.colorGradient.bottomLeft;
            c.a = 0.0f;
            b.a = 0.0f;
            text.colorGradient = new VertexGradient(c, c, b, b);
        }



        FadeToAlpha(1.0f);
    }

    public void FadeOut()
    {
        FadeToAlpha(0.0f);
    }

    /// <summary>
    /// The action as registered, without a parameter: fades to the "Fade To" percentage.
    /// </summary>
    public void FadeToOpacity()
    {
        FadeToAlpha((float)GetProperty("Fade To").value / 100f);
    }

    /// <summary>
    /// Stops by method name, which reaches only coroutines started with the string form of
    /// StartCoroutine, as FadeToAlpha uses.
    /// </summary>
    private void StopTransition()
    {
        StopCoroutine("FadeToOpacityEnumerator_UnitySprite");
        StopCoroutine("FadeToOpacityEnumerator_Image");
        StopCoroutine("FadeToOpacityEnumerator_TextMeshProUGUI");
        StopCoroutine("FadeToOpacityEnumerator_TextMeshPro");
    }

    /// <summary>
    /// f is the target alpha, from 0 to 1. Each renderer gets its own coroutine and a dictionary
    /// carrying the renderer and the alpha, because the string form of StartCoroutine passes one
    /// argument. A coroutine runs to its first yield inside StartCoroutine, so transitioning is
    /// already true when this returns, unless no renderers were found.
    /// </summary>
    public void FadeToAlpha(float f)
    {
        // double fade (fix)...
        if (transitioning)
        {
            return;
        }
        // Clears any coroutines left from an earlier fade, so two never write the same colour.
        StopTransition();

        SpriteRenderer[] allSpriteRenderers = gameObject.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer sprite in allSpriteRenderers)
        {
            Dictionary<string, object> userDic = new Dictionary<string, object>();
            userDic.Add("sprite", sprite);
            userDic.Add("alpha", f);
            StartCoroutine("FadeToOpacityEnumerator_UnitySprite", userDic);
        }

        Image[] allUIImages = gameObject.GetComponentsInChildren<Image>();
        foreach (Image sprite in allUIImages)
        {
            Dictionary<string, object> userDic = new Dictionary<string, object>();
            userDic.Add("sprite", sprite);
            userDic.Add("alpha", f);
            StartCoroutine("FadeToOpacityEnumerator_Image", userDic);
        }

        TextMeshProUGUI[] allUITextMeshes = gameObject.GetComponentsInChildren<TextMeshProUGUI>();
        foreach (TextMeshProUGUI sprite in allUITextMeshes)
        {
            Dictionary<string, object> userDic = new Dictionary<string, object>();
            userDic.Add("sprite", sprite);
            userDic.Add("alpha", f);
            StartCoroutine("FadeToOpacityEnumerator_TextMeshProUGUI", userDic);
        }

        TextMeshPro[] allTextMeshes = gameObject.GetComponentsInChildren<TextMeshPro>();
        foreach (TextMeshPro sprite in allTextMeshes)
        {
            Dictionary<string, object> userDic = new Dictionary<string, object>();
            userDic.Add("sprite", sprite);
            userDic.Add("alpha", f);
            StartCoroutine("FadeToOpacityEnumerator_TextMeshPro", userDic);
        }
    }

    private IEnumerator FadeToOpacityEnumerator_UnitySprite(Dictionary<string, object> userDic)
    {
        float f = (float)userDic["alpha"];
        SpriteRenderer sprite = (SpriteRenderer)userDic["sprite"];
        // The start and end colours differ only in alpha; the colour the renderer had when this
        // began is kept.
        Color cstart = sprite.color;
        Color cend = sprite.color;
        cend.a = f;
        // Speed is read once per coroutine, so changing it mid-fade affects only later fades.
        float timeTo = (float)GetProperty("Speed").value;
        float time = timeTo;

        // Bool's for displaying errors. (useless right now issue with not allowing multi objects to fire actions at the same time.)
        transitionStarted = true;
        transitioning = true;


        // time counts down from Speed to zero, and Sample(time / timeTo) runs from about 1 to 0,
        // moving the lerp from cstart to cend. Example: Speed 0.5 with 0.1 s frames gives factors
        // 0.8, 0.6, 0.4, 0.2, then one at or below zero that Sample clamps to 0, so the last frame
        // lands exactly on the target.
        while (time > 0.0)
        {
            time -= Time.deltaTime;
            sprite.color = Color.Lerp(cend, cstart, Sample(time / timeTo));
            yield return null;
        }
        // All coroutines of this component share these flags. They all run for the same Speed, and
        // the first one to finish clears transitioning.
        transitioning = false;
        transitionEnded = true;
    }

    private IEnumerator FadeToOpacityEnumerator_Image(Dictionary<string, object> userDic)
    {
        float f = (float)userDic["alpha"];
        Image sprite = (Image)userDic["sprite"];
        Color cstart = sprite.color;
        Color cend = sprite.color;
        cend.a = f;
        float timeTo = (float)GetProperty("Speed").value;
        float time = timeTo;

        // Bool's for displaying errors. (useless right now issue with not allowing multi objects to fire actions at the same time.)
        transitionStarted = true;
        transitioning = true;


        while (time > 0.0)
        {
            time -= Time.deltaTime;
            sprite.color = Color.Lerp(cend, cstart, Sample(time / timeTo));
            yield return null;
        }
        transitioning = false;
        transitionEnded = true;
    }

    private IEnumerator FadeToOpacityEnumerator_TextMeshPro(Dictionary<string, object> userDic)
    {
        float f = (float)userDic["alpha"];
        TextMeshPro sprite = (TextMeshPro)userDic["sprite"];
        // Only the left corners are sampled; the gradient written each frame repeats them on the
        // right, as in FadeIn.
        Color cstart = sprite.colorGradient.topLeft;
        Color cstart2 = sprite.colorGradient.bottomLeft;
        Color cend = sprite.colorGradient.topLeft;
        Color cend2 = sprite.colorGradient.bottomLeft;
        cend.a = f;
        cend2.a = f;
        float timeTo = (float)GetProperty("Speed").value;
        float time = timeTo;

        // Bool's for displaying errors. (useless right now issue with not allowing multi objects to fire actions at the same time.)
        transitionStarted = true;
        transitioning = true;


        while (time > 0.0)
        {
            time -= Time.deltaTime;
            Color a = Color.Lerp(cend, cstart, Sample(time / timeTo));
            Color b = Color.Lerp(cend2, cstart2, Sample(time / timeTo));
            sprite.colorGradient = new VertexGradient(a, a, b, b);
            yield return null;
        }
        transitioning = false;
        transitionEnded = true;
    }

    /// <summary>
    /// Uses the same stepping as the sprite version, applied to the top and bottom gradient colours
    /// of UI text.
    /// </summary>
    private IEnumerator FadeToOpacityEnumerator_TextMeshProUGUI(Dictionary<string, object> userDic)
    {
        float f = (float)userDic["alpha"];
        TextMeshProUGUI sprite = (TextMeshProUGUI)userDic["sprite"];
        Color cstart = sprite.colorGradient.topLeft;
        Color cstart2 = sprite.colorGradient.bottomLeft;
        Color cend = sprite.colorGradient.topLeft;
        Color cend2 = sprite.colorGradient.bottomLeft;
        cend.a = f;
        cend2.a = f;
        float timeTo = (float)GetProperty("Speed").value;
        float time = timeTo;

        // Bool's for displaying errors. (useless right now issue with not allowing multi objects to fire actions at the same time.)
        transitionStarted = true;
        transitioning = true;


        while (time > 0.0)
        {
            time -= Time.deltaTime;
            Color a = Color.Lerp(cend, cstart, Sample(time / timeTo));
            Color b = Color.Lerp(cend2, cstart2, Sample(time / timeTo));
            sprite.colorGradient = new VertexGradient(a, a, b, b);
            yield return null;
        }
        transitioning = false;
        transitionEnded = true;
    }

    void Update()
    {
        // Clears the held values every frame. Each one is then set for this frame only if a
        // coroutine raised its flag since the last Update, and that flag is consumed. A fade that
        // starts and ends between two Updates shows both in the same frame.
        updateTransitionStarted = updateTransitionEnded = false;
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

    public bool TransitionStarted()
    {
        return updateTransitionStarted;
    }

    public bool TransitionComplete()
    {
        return updateTransitionEnded;
    }

    /// <summary>
    /// Reads the live flag, so it stays true for the whole fade rather than for one frame.
    /// </summary>
    public bool Transitioning()
    {
        return transitioning;
    }

    // Animation Sampler.
    private float Sample(float factor)
    {
        // Clamps the remaining-time fraction to 0..1. With Swing on, the bounce curve is applied
        // to the elapsed fraction and then flipped back, so the ends stay fixed: factor 1 stays 1
        // and factor 0 stays 0. Values in between rise and fall several times before settling.
        float val = Mathf.Clamp01(factor);
        if ((bool)GetProperty("Swing").value)
        {
            val = 1.0f - BounceLogic(1.0f - val);
        }
        return val;
    }

    private float BounceLogic(float val)
    {
        // A piecewise curve of four parabolas over 0..1, each reaching 1 at its segment edges.
        // Traced: 0 gives 0; 0.363636 gives about 1.0; 0.545454 dips to 0.75; and 1 gives 7.5625 ×
        // 0.0454546² + 0.984375 ≈ 1.0.
        if (val < 0.363636f)
        {
            val = 7.5625f * val * val;
        }
        else if (val < 0.727272f)
        {
            var n1 = 7.5625f;
            // val is overwritten by t first, so the next line computes n1 × t² plus the segment's
            // floor.
            var t = val - 0.545454f;
            val = t;
            val = n1 * t * val + 0.75f;
        }
        else if (val < 0.90909f)
        {
            var n1 = 7.5625f;
            var t = val - 0.818181f;
            val = t;
            val = n1 * t * val + 0.9375f;
        }
        else
        {
            var n1 = 7.5625f;
            var t = val - 0.9545454f;
            val = t;
            val = n1 * t * val + 0.984375f;
        }
        return val;
    }
}
