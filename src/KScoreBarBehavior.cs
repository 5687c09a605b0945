/*
 * Attaches a progress bar to a scene object and drives it from numeric properties. The bar is
 * loaded from the Objects/2d Scene/ProgressBar resource, or an existing child named Progress Bar
 * is reused. BehaviorSetup builds that child, sizes a 2D collider and registers the properties,
 * actions and conditions. PropertyUpdated then turns each property change into canvas, colour and
 * fill updates. Min Value, Max Value and Value may arrive as text or numbers; they are converted
 * to floats, and Value is clamped to the range before the fill is drawn. The action and condition
 * methods only read Value or write properties through SetProperty, so no drawing happens outside
 * PropertyUpdated.
 */
using UnityEngine;
using GalnoVo;
using System.Collections.Generic;

public class KScoreBarBehavior:KBehavior
{
    /// <summary>
    /// The child object that holds the Canvas. Its first child carries the ProgressBar and
    /// CanvasGroup, and that child's first child carries the fill Image; PropertyUpdated reaches
    /// all three by index.
    /// </summary>
    GameObject progressBarObject;
    protected override void BehaviorSetup()
    {
    	behaviorName = "Score Bar";
        attributeMask = KBehavior.BehaviorAttribute.ObjectBase;
        behaviorClassName = "KScoreBarBehavior";
        version = new int[3] { 2, 0, 0 };

        // Reusing an existing Progress Bar child stops a second bar from being created when setup
        // runs on an object that already has one. The name assigned below is what this lookup
        // finds.
        if (transform.Find("Progress Bar") == null)
        {
            progressBarObject = Instantiate(Resources.Load("Objects/2d Scene/ProgressBar")) as GameObject;

            // With the owner as parent and an identity local transform, the bar follows and scales
            // with the owner. The layer is copied so that the same cameras render the bar.
            progressBarObject.transform.parent = gameObject.transform;
            progressBarObject.layer = gameObject.layer;
            progressBarObject.transform.localScale = new Vector3(1, 1, 1);
            progressBarObject.transform.localPosition = new Vector3(0, 0, 0);
            progressBarObject.transform.localRotation = Quaternion.identity;
            progressBarObject.name="Progress Bar";
        }
        else
        {
            progressBarObject = transform.Find("Progress Bar").gameObject;
        }
        // The base behaviour's Layer property chooses the canvas camera. User Interface objects
        // use the Camera on their parent, and any other layer uses the main camera. With no Layer
        // property the canvas camera is left as it is.
        KBaseBehavior baseBehavior = GetComponent<KBaseBehavior>();
        if (baseBehavior.GetProperty("Layer") != null)
        {
            string layerStr = (string)(baseBehavior.GetProperty("Layer").value);
            if (layerStr.Equals("User Interface"))
            {
                progressBarObject.GetComponent<Canvas>().worldCamera
                    = transform.parent.GetComponent<Camera>();
            }
            else
            {
                progressBarObject.GetComponent<Canvas>().worldCamera
                    = Camera.main;
            }

        }
        AddCategoryIcon("Appearance", "Behaviors/Appearance.png");
        AddCategoryIcon(behaviorName, "GUIElements/B_Lifemeter.png");
        AddCategoryIcon("Position", "Behaviors/Position.png");

        // An existing collider on the object or any child is reused, and one is added to the
        // object itself only when none exists. Its size follows the object's scale with a tenth of
        // the height, so scale 4 by 2 gives 4 by 0.2. The Vector3's z is dropped by the conversion
        // to Vector2.
        BoxCollider2D boxCollider = gameObject.GetComponentInChildren<BoxCollider2D>();
        if (boxCollider == null)
        {
            boxCollider = gameObject.AddComponent<BoxCollider2D>();
        }
        boxCollider.size = new Vector3((transform.localScale.x), (transform.localScale.y * .1f), 1);
        boxCollider.offset = Vector3.zero;

        // Min, Max and Value start as the text 0, 10 and 5. They become floats the first time
        // PropertyUpdated handles one of them.
        KProperty minValueK = new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_min", "0");
        AddProperty("Min Value", minValueK);
        KProperty maxValueK = new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_max", "10");
        AddProperty("Max Value", maxValueK);
        AddProperty("Value", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_value", "5"));
        AddAction("SetValue", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_set_value", "5")); ;

        AddProperty("Color", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_color", Color.cyan));

        AddAction("SetColor", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_set_color", Color.cyan));

        // One slider setting, 0 to 100 in steps of 1, backs both the Opacity property and its
        // SetOpacity action.
        Dictionary<string, object> sliderProps = new Dictionary<string, object>();
        sliderProps.Add("lowerBound", (float)0);
        sliderProps.Add("upperBound", (float)100);
        sliderProps.Add("stepSize", (float)1);
        AddProperty("Opacity", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_opacity", 100f,sliderProps));

        AddAction("SetOpacity", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_set_opacity", 100f,sliderProps));

        // Depth Index is hidden from the inspector and changed through SetDepthIndex;
        // PropertyUpdated clamps it to the range 0 to 100.
        KProperty depthIndexK = new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", 50);
        depthIndexK.showInInspector = false;
        AddProperty("Depth Index", depthIndexK);
        AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", 50));

        // The conditions and the Add and Subtract actions take their argument as text with no
        // default. Each shares its name with a public method below.
        AddCondition("LessThan", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_ls", null));
        AddCondition("GreaterThan", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_gr", null));
        AddCondition("EqualTo", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_eq", null));
        AddCondition("NotEqualTo", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_neq", null));
        AddAction("Add", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_add", null));
        AddAction("Subtract", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_sub", null));

        // Passing true includes inactive children, so every transform under the object, the loaded
        // bar included, ends up on the owner's layer.
        Transform[] transforms = gameObject.GetComponentsInChildren<Transform>(true);
        foreach (Transform t in transforms)
        {
                t.gameObject.layer = gameObject.layer;
        }

    }


    /// <summary>
    /// Each case re-reads the current values of its whole group rather than only the named
    /// property, so one handler serves every name in the group. On an object that is inactive in
    /// the hierarchy, nothing is applied.
    /// </summary>
    public override void PropertyUpdated(string propertyName)
    {
        if (!gameObject.activeInHierarchy)
            return;

        switch (propertyName)
        {
            case "Max Value":
            case "Min Value":
            case "Value":
                // Text values lose any trailing '|' characters and are stored back as floats when
                // they parse, so later reads get numbers. Max and Min are converted before the
                // range is read.
                if (GetProperty("Max Value").value.GetType() == typeof(string))
                {
                    float n;
                    string maxValueStr = (string)GetProperty("Max Value").value;
                    maxValueStr = maxValueStr.TrimEnd("|"[0]);
                    if (float.TryParse(maxValueStr, out n))
                    {
                        SetProperty("Max Value", n);
                    }
                }
                if (GetProperty("Min Value").value.GetType() == typeof(string))
                {
                    float n;
                    string minValueStr = (string)GetProperty("Min Value").value;
                    minValueStr = minValueStr.TrimEnd("|"[0]);
                    if (float.TryParse(minValueStr, out n))
                    {
                        SetProperty("Min Value", n);
                    }
                }
                // Text that does not parse counts as 0.
                float maxValue;
                float.TryParse(GetProperty("Max Value").value.ToString(), out maxValue);
                float minValue;
                float.TryParse(GetProperty("Min Value").value.ToString(), out minValue);
                if (GetProperty("Value").value.GetType() == typeof(string))
                {
                    float n;
                    string valueStr = (string)GetProperty("Value").value;
                    valueStr = valueStr.TrimEnd("|"[0]);
                    if (float.TryParse(valueStr, out n))
                    {
                        SetProperty("Value", n);
                    }
                }
                float value;
                float.TryParse(GetProperty("Value").value.ToString(), out value);
                // Out-of-range values are clamped and written back, and the bar is not redrawn in
                // this pass. With a range of 0 to 10, a Value of 12 is stored as 10 and a Value of
                // -3 as 0.
                if (value > maxValue || value < minValue)
                {
                    value = value > maxValue ? maxValue : value;
                    value = value < minValue ? minValue : value;
                    SetProperty("Value", value);
                }
                else
                {
                    // The bar receives the offset from Min and the span of the range. For example,
                    // Min 2, Max 10 and Value 5 give RefreshUI(3, 8).
                    ProgressBar progressBar = progressBarObject.transform.GetChild(0).GetComponent<ProgressBar>();
                    progressBar.RefreshUI(value - minValue, maxValue - minValue);
                }

                break;
            case "Color":
            case "Opacity":
                // Both casts are unboxing conversions, so Color must hold a Color and Opacity a
                // float, not text. An Opacity of 40 gives an alpha of 0.4.
                Color col = (Color)GetProperty("Color").value;
                float opacity = (float)GetProperty("Opacity").value;
                // The 0–100 slider maps to the 0–1 alpha of the CanvasGroup, which fades the fill
                // and the background together; the fill keeps the colour's own alpha.
                CanvasGroup cg = progressBarObject.transform.GetChild(0).GetComponent<CanvasGroup>();
                cg.alpha = opacity / 100.0f;
                var image = progressBarObject.transform.GetChild(0).GetChild(0).GetComponent<UnityEngine.UI.Image>();
                image.color = col;
                
                break;
            case "Depth Index":
                int ind;
                // Text that is not an integer leaves the sorting order unchanged. Values are
                // clamped to 0 to 100, and the Background layer then subtracts 1000. So 150
                // becomes 100, -5 becomes 0, and 50 on Background becomes -950, below every other
                // layer's range of 0 to 100.
                if (int.TryParse(GetProperty("Depth Index").value.ToString(), out ind))
                {
                    ind = (ind > 100) ? 100 : ind;
                    ind = (ind < 0) ? 0 : ind;
                    KBaseBehavior baseBehavior = GetComponent<KBaseBehavior>();
                    if (baseBehavior.GetProperty("Layer") != null)
                    {
                        string layerStr = (string)(baseBehavior.GetProperty("Layer").value);
                        if (layerStr.Equals("Background"))
                        {
                            ind = ind - 1000;
                        }

                    }
                    progressBarObject.GetComponent<Canvas>().sortingOrder = ind;
                }
                break;
        }
    }

    /// <summary>
    /// Each comparison returns false when the argument is not a number, and that includes
    /// NotEqualTo. A Value that is no number counts as 0. Equality is exact float comparison.
    /// </summary>
    public bool LessThan(string rightValueStr)
    {
        float leftValue;
        float.TryParse(GetProperty("Value").value.ToString(), out leftValue);

        float rightValue;
        if (float.TryParse(rightValueStr, out rightValue))
        {
            return leftValue < rightValue;
        }
        return false;
    }
    public bool GreaterThan(string rightValueStr)
    {
        float leftValue;
        float.TryParse(GetProperty("Value").value.ToString(), out leftValue);

        float rightValue;
        if (float.TryParse(rightValueStr, out rightValue))
        {
            return leftValue > rightValue;
        }
        return false;
    }
    public bool EqualTo(string rightValueStr)
    {
        float leftValue;
        float.TryParse(GetProperty("Value").value.ToString(), out leftValue);

        float rightValue;
        if (float.TryParse(rightValueStr, out rightValue))
        {
            return leftValue == rightValue;
        }
        return false;
    }
    public bool NotEqualTo(string rightValueStr)
    {
        float leftValue;
        float.TryParse(GetProperty("Value").value.ToString(), out leftValue);

        float rightValue;
        if (float.TryParse(rightValueStr, out rightValue))
        {
            return leftValue != rightValue;
        }
        return false;
    }
    public void Add(string rightValueStr)
    {
        // A Value that is no number counts as 0. A non-numeric amount leaves Value unchanged, and
        // range clamping happens in PropertyUpdated.
        float leftValue;
        float.TryParse(GetProperty("Value").value.ToString(), out leftValue);

        float rightValue;
        float newValue = 0f;
        if (float.TryParse(rightValueStr, out rightValue))
        {
            newValue = leftValue + rightValue;
            SetProperty("Value", newValue);
        }

    }
    /// <summary>
    /// Works like Add but takes the amount away. For example, 5 minus 7 stores -2, which
    /// PropertyUpdated clamps to Min when it handles Value.
    /// </summary>
    public void Subtract(string rightValueStr)
    {
        float leftValue = 0f;
        float.TryParse(GetProperty("Value").value.ToString(), out leftValue);

        float rightValue;
        float newValue = 0f;
        if (float.TryParse(rightValueStr, out rightValue))
        {
            newValue = leftValue - rightValue;
            SetProperty("Value", newValue);
        }
    }
    /// <summary>
    /// Stores the argument as raw text, which PropertyUpdated strips of trailing '|' and converts.
    /// So "7|" ends up as 7, while text that does not parse stays a string and reads as 0.
    /// </summary>
    public void SetValue(string rightValueStr)
    {
        SetProperty("Value", rightValueStr);
    }

    public void SetColor(Color c)
    {
        SetProperty("Color", c);
    }
    public void SetOpacity(float f)
    {
        SetProperty("Opacity", f);
    }
    /// <summary>
    /// Passes the text on unchanged; parsing and clamping happen in the Depth Index case of
    /// PropertyUpdated.
    /// </summary>
    public void SetDepthIndex(string s)
    {
        SetProperty("Depth Index", s);
    }
 
}
