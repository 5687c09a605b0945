/*
 * Shows a numeric score as centred TextMeshPro text and keeps a 2D collider the size of that text.
 * BehaviorSetup registers properties, actions and conditions, then sets up the text component and
 * fits its bounds. PropertyUpdated applies property changes to the text, a two-colour
 * top-to-bottom gradient with shared opacity, the font size and the sorting order. Whenever the
 * text or the size changes, it refits the bounds. The comparison and arithmetic methods read Value
 * as a float and write back through SetProperty.
 */
using UnityEngine;
using TMPro;
using GalnoVo;
using System.Collections;
using System.Collections.Generic;

public class KScoreLabelBehavior : KBehavior
{
    /// <summary>
    /// AddLabelComponent reuses or adds this component during BehaviorSetup, before any property
    /// handling needs it.
    /// </summary>
    TextMeshPro textMeshPro;
    protected override void BehaviorSetup()
    {
        behaviorName = "Score Label";
        attributeMask = KBehavior.BehaviorAttribute.ObjectBase;
        behaviorClassName = "KScoreLabelBehavior";
        version = new int[3] { 2, 0, 0 };

        AddCategoryIcon("Appearance", "Behaviors/Appearance.png");
        AddCategoryIcon(behaviorName, "GUIElements/B_Score.png");
        AddCategoryIcon("Position", "Behaviors/Position.png");

        // Value starts as the text 0 and becomes a float once PropertyUpdated converts it.
        AddProperty("Value", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_value", "0"));
        AddAction("SetValue", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_set_value", "0")); ;

        AddProperty("Color", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_color", Color.black));
        AddAction("SetColor", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_set_color", Color.black));

        AddProperty("Color2", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_color2", Color.black));
        AddAction("SetColor2", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_set_color2", Color.black));

        Dictionary<string, object> sliderProps = new Dictionary<string, object>();
        sliderProps.Add("lowerBound", (float)0);
        sliderProps.Add("upperBound", (float)100);
        sliderProps.Add("stepSize", (float)1);
        AddProperty("Opacity", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_opacity", 100f,sliderProps));
        AddAction("SetOpacity", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_set_opacity", 100f,sliderProps));

        // The font list and both defaults come from the newfontsNames list of the FontManager
        // singleton, so that list must hold at least one name when setup runs.
        Dictionary<string, object> props = new Dictionary<string, object>();
        props.Add("listMembers", LocalSingletonBehaviour<FontManager>.I.newfontsNames);
        KProperty fontK = new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_font", LocalSingletonBehaviour<FontManager>.I.newfontsNames[0], props);
        fontK.showInInspector = false;
        AddProperty("Font", fontK);
        KProperty fontSetK = new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_set_font", LocalSingletonBehaviour<FontManager>.I.newfontsNames[0], props);
        fontSetK.showInInspector = false;
        AddAction("SetFont", fontSetK);
        // Font Size is stored at ten times the TextMeshPro size, and PropertyUpdated divides it by
        // 10.
        AddProperty("Font Size", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_font_size", 7));
        AddAction("SetFontSize", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_set_font_size", 7));

        KProperty depthIndexK = new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", 50);
        depthIndexK.showInInspector = false;
        AddProperty("Depth Index", depthIndexK);
        AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", 50));

        AddCondition("LessThan", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_ls", null));
        AddCondition("GreaterThan", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_gr", null));
        AddCondition("EqualTo", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_eq", null));
        AddCondition("NotEqualTo", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_neq", null));
        AddAction("Add", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_add", null));
        AddAction("Subtract", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_sub", null));

        // The text component must exist before UpdateBounds reads it, which is why it is set up
        // first.
        AddLabelComponent();
        StartCoroutine(UpdateBounds());
    }

    /// <summary>
    /// Reuses a TextMeshPro already on the object or adds one. It then applies the first
    /// FontManager font and an all-black vertex gradient, which stay until the colour properties
    /// are handled.
    /// </summary>
    void AddLabelComponent()
    {
        textMeshPro = gameObject.GetComponent<TextMeshPro>();
        if (textMeshPro == null) 
        { 			
            textMeshPro = gameObject.AddComponent<TextMeshPro>(); 		 
        }


        textMeshPro.font = LocalSingletonBehaviour<FontManager>.I.newfonts[0];

        textMeshPro.enableVertexGradient=true;
        textMeshPro.richText = true;

        textMeshPro.colorGradient= new VertexGradient( Color.black);
        // Starts at 1000 visible characters; handling Value later sets this to the length of the
        // text.
        textMeshPro.maxVisibleCharacters = 1000;

        textMeshPro.alignment = TextAlignmentOptions.Center;
        textMeshPro.fontSize = .75f;
    }


    public override void PropertyUpdated(string propertyName)
    {
        if (!gameObject.activeInHierarchy)
            return;

        switch (propertyName)
        {
            // Text loses any trailing '|' characters and is stored as a float when it parses. Text
            // that does not parse is kept and shown as written.
            case "Value":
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
                string txt = GetProperty("Value").value.ToString();
                textMeshPro.text = txt;
                // The number of visible characters matches the text, so a Value of 12.5 shows all
                // four characters of "12.5".
                textMeshPro.maxVisibleCharacters=txt.Length;
                StartCoroutine(UpdateBounds());
                break;
            case "Color":
            case "Color2":
            case "Opacity":
                // Opacity replaces the alpha of both colours, so 50 gives each an alpha of 0.5.
                // The gradient puts Color on the top vertices and Color2 on the bottom ones.
                Color c = (Color)GetProperty("Color").value;
                Color c2 = (Color)GetProperty("Color2").value;
                float opacity = (float)GetProperty("Opacity").value;
                c.a = opacity / 100.0f;
                c2.a = opacity / 100.0f;
                textMeshPro.colorGradient = new VertexGradient(c, c, c2, c2);
                
                break;
            case "Font":
                break;
            case "Font Size":
                float fs;
                // A size that does not parse keeps the current size, but the bounds are still
                // refitted. A Font Size of 7 gives 0.7.
                if (float.TryParse(GetProperty("Font Size").value.ToString(), out fs))
                {
                    textMeshPro.fontSize = fs / 10f;
                }
                StartCoroutine(UpdateBounds());
                break;
            case "Depth Index":
                int ind;
                // Clamped to 0 to 100, and the Background layer then subtracts 1000, so 50 becomes
                // -950 there. Text that is not an integer changes nothing.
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
                    textMeshPro.sortingOrder = ind;
                }
                break;
        }
    }



    /// <summary>
    /// Fits the rect to the text in two steps, width first and then height, so the second step
    /// reads preferredHeight after the width has already changed. A BoxCollider2D on the object
    /// itself is resized to match and centred. All of this runs as soon as StartCoroutine is
    /// called, before the yield.
    /// </summary>
    IEnumerator UpdateBounds()
    {
        textMeshPro.rectTransform.sizeDelta = new Vector2(textMeshPro.preferredWidth, textMeshPro.rectTransform.sizeDelta.y);
        textMeshPro.rectTransform.sizeDelta = new Vector2(textMeshPro.preferredWidth, textMeshPro.preferredHeight);
        BoxCollider2D bc = this.gameObject.GetComponent<BoxCollider2D>();
        if (bc != null)
        {
            bc.size = textMeshPro.rectTransform.sizeDelta;
            bc.offset = Vector2.zero;
        }
        yield return new WaitForEndOfFrame();
    }

    public bool LessThan(string rightValueStr)
    {
        // The cast is an unboxing conversion, so Value must already hold a float. An argument that
        // is not a number makes every comparison return false, NotEqualTo included, and equality
        // is exact float comparison.
        float leftValue = (float)GetProperty("Value").value;

        float rightValue;
        if(float.TryParse(rightValueStr, out rightValue))
        {
            return leftValue < rightValue;
        }
        return false;
    }
    public bool GreaterThan(string rightValueStr)
    {
        float leftValue = (float)GetProperty("Value").value;

        float rightValue;
        if (float.TryParse(rightValueStr, out rightValue))
        {
            return leftValue > rightValue;
        }
        return false;
    }
    public bool EqualTo(string rightValueStr)
    {
        float leftValue = (float)GetProperty("Value").value;

        float rightValue;
        if (float.TryParse(rightValueStr, out rightValue))
        {
            return leftValue == rightValue;
        }
        return false;
    }
    public bool NotEqualTo(string rightValueStr)
    {
        float leftValue = (float)GetProperty("Value").value;

        float rightValue;
        if (float.TryParse(rightValueStr, out rightValue))
        {
            return leftValue != rightValue;
        }
        return false;
    }
    /// <summary>
    /// An amount that is not a number leaves Value unchanged. Otherwise the sum is stored as a
    /// float, so 10 plus "5" stores 15.
    /// </summary>
    public void Add(string rightValueStr)
    {
        float leftValue = (float)GetProperty("Value").value;

        float rightValue;
        float newValue = 0f;
        if(float.TryParse(rightValueStr, out rightValue))
        {
            newValue = leftValue + rightValue;
            SetProperty("Value", newValue);
        }

    }
    /// <summary>
    /// Works like Add but subtracts the amount, with no lower bound, so 3 minus 5 stores -2.
    /// </summary>
    public void Subtract(string rightValueStr)
    {
        float leftValue = (float)GetProperty("Value").value;

        float rightValue;
        float newValue = 0f;
        if (float.TryParse(rightValueStr, out rightValue))
        {
            newValue = leftValue - rightValue;
            SetProperty("Value", newValue);
        }
    }
    /// <summary>
    /// Unlike the score bar's SetValue, this parses first and ignores text that is not a number, so
    /// it only ever sets Value to a float.
    /// </summary>
    public void SetValue(string rightValueStr)
    {
        float rightValue;
        if (float.TryParse(rightValueStr, out rightValue))
        {
            SetProperty("Value", rightValue);
        }
    }

    public void SetColor(Color c)
    {
        SetProperty("Color", c);
    }
    public void SetColor2(Color c)
    {
        SetProperty("Color2", c);
    }
    public void SetFont(string font)
    {
        SetProperty("Font", font);
    }
    /// <summary>
    /// Takes the inspector scale, so 12 becomes a TextMeshPro size of 1.2 in PropertyUpdated.
    /// </summary>
    public void SetFontSize(float fs)
    {
        SetProperty("Font Size", fs);
    }
    public void SetOpacity(float f)
    {
        SetProperty("Opacity", f);
    }
    public void SetDepthIndex(string s)
    {
        SetProperty("Depth Index", s);
    }
    
}
