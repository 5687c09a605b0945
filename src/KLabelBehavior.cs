using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GalnoVo;
using TMPro;

/// <summary>
/// Label behaviour that shows the "Text" property through a TextMeshPro component on the same
/// object. Each property has a matching Set action, and changes are applied in PropertyUpdated.
/// </summary>
public class KLabelBehavior : KBehavior
{

	private TextMeshPro textMeshPro;

	protected override void BehaviorSetup ()
	{
		behaviorName = "Label";
		attributeMask = BehaviorAttribute.ObjectBase;
		behaviorClassName = "KLabelBehavior";
		version = new int[3]{2, 0, 0};

		AddCategoryIcon ("Appearance", "Behaviors/Appearance.png");
		AddCategoryIcon (behaviorName, "GUIElements/B_Text.png");
		AddCategoryIcon ("Position", "Behaviors/Position.png");

		Dictionary<string,object> textSettings = new Dictionary<string, object>();
		textSettings.Add("isMultiLine", true);

		AddProperty("Text", 	new KProperty(KProperty.KPropertyGUI.Text, 		"Text", 	"lbl_dsp_text", "Edit text in Appearance tab",textSettings));

		Dictionary<string,object> alignmentSettings = new Dictionary<string, object>();
		alignmentSettings.Add("listMembers", new string[] {"Left","Center","Right"});

		AddProperty("Alignment", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_aligment", "Center", alignmentSettings));
		AddAction ("SetAlignment", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_set_aligment", "Center", alignmentSettings));

		AddProperty("Color", 	new KProperty(KProperty.KPropertyGUI.Color, 	"Appearance", 	"lbl_dsp_color", 	Color.black));
		AddAction 	("SetColor", new KProperty(KProperty.KPropertyGUI.Color, 	"Appearance", 	"lbl_dsp_set_color", 	Color.black));

		AddProperty("Color2", 	new KProperty(KProperty.KPropertyGUI.Color, 	"Appearance", 	"lbl_dsp_color2", 	Color.black));
		AddAction 	("SetColor2", new KProperty(KProperty.KPropertyGUI.Color, 	"Appearance", 	"lbl_dsp_set_color2", 	Color.black));

		Dictionary<string,object> opacitySettings = new Dictionary<string, object>();
		opacitySettings.Add("lowerBound", 0.0f);
		opacitySettings.Add("upperBound", 100.0f);
		opacitySettings.Add("stepSize", 0.1f);

		AddProperty("Opacity", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_opacity", 100.0f, opacitySettings));
		AddAction("SetOpacity", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_set_opacity", 100.0f, opacitySettings));

		AddProperty("Multiple Lines", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName,	"lbl_dsp_mul_line",	true, null));
		AddAction("SetMultipleLines", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName,	"lbl_dsp_set_mul_line", true, null));

		Dictionary<string,object> maxWidthSettings = new Dictionary<string, object>();
		maxWidthSettings.Add("lowerBound", 10.0f);
		maxWidthSettings.Add("upperBound", 500.0f);
		maxWidthSettings.Add("stepSize", 1.0f);
		maxWidthSettings.Add("units", "px");

		AddProperty("Max Width", 	new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, 	"lbl_dsp_max_width", 10.0f, maxWidthSettings));
		AddAction("SetMaxWidth", 	new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, 	"lbl_dsp_set_max_width", 10.0f, maxWidthSettings));

		Dictionary<string,object> fontSettings = new Dictionary<string, object>();
		fontSettings.Add("listMembers", FontManager.I.newfontsNames);

		// Only the first font is offered as the default. The "Font" handler always applies
		// newfonts[0], whatever value is stored.
		KProperty prop = new KProperty(KProperty.KPropertyGUI.List,	behaviorName, "lbl_dsp_font", FontManager.I.newfontsNames [0], fontSettings);
		prop.showInInspector = false;
		AddProperty("Font", prop);
		KProperty propAction = new KProperty(KProperty.KPropertyGUI.List,	behaviorName, "lbl_dsp_set_font", FontManager.I.newfontsNames [0], fontSettings);
		propAction.showInInspector = false;
		AddAction("SetFont",  propAction);

		AddProperty("Font Size", new KProperty(KProperty.KPropertyGUI.Number,	behaviorName, "lbl_dsp_font_size",  7));
		AddAction("SetFontSize", new KProperty(KProperty.KPropertyGUI.Number,	behaviorName, "lbl_dsp_set_font_size",  7));

		KProperty pro = new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth",  50);
		pro.showInInspector = false;
		AddProperty("Depth Index", pro);
		AddAction ("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth",  50));
		AddAction("SetText", 	new KProperty(KProperty.KPropertyGUI.Text, 		behaviorName, 	"lbl_dsp_set_text"));
		AddAction("AppendText", new KProperty(KProperty.KPropertyGUI.Text,		behaviorName, 	"lbl_dsp_app_text"));
		AddCondition("TextEqualTo", new KProperty(KProperty.KPropertyGUI.Text, 	behaviorName, 	"lbl_dsp_text_eq"));

		AddLabelComponent ();

		// This must run after AddLabelComponent and after "Max Width" is registered, because
		// UpdateBounds reads both.
		StartCoroutine (UpdateBounds ());
	}

	private void AddLabelComponent() {
		// An existing TextMeshPro is reused, so running setup again does not add a second
		// component.
		textMeshPro = gameObject.GetComponent<TextMeshPro>();
		if (textMeshPro == null)
			textMeshPro = gameObject.AddComponent<TextMeshPro>();

		// Set the font
		textMeshPro.font = FontManager.I.newfonts[0];

		// Enable passing multiple colors into the textMeshPro vertices
		textMeshPro.enableVertexGradient = true;

		// Enable passing rich text tags into the textMeshPro
		textMeshPro.richText = true;

		// Make a new color gradient
		textMeshPro.colorGradient = new VertexGradient (Color.black);

		// Make sure that we do not truncate any text
		textMeshPro.maxVisibleCharacters = 1000;
	
		// This uses the same scale as the "Font Size" handler, where a property value of 7.5 gives
		// 0.75.
		textMeshPro.fontSize = 0.75f;

	}

	public override void PropertyUpdated(string propertyName) {

		// StartCoroutine cannot start on an inactive object, so changes made while inactive are
		// not applied here.
		if (!gameObject.activeInHierarchy) {
			return;
		}
		
		switch(propertyName) {
			case "Text": {
				// Apply the Text to the textMeshPro component
				ApplyText((string)GetProperty ("Text").value);

				// Resize the bounds to fit the new text.
				StartCoroutine(UpdateBounds());
			}
			break;

			// All three properties rebuild the whole gradient because Opacity replaces the alpha
			// of both colours. For example, Opacity 50 gives alpha 0.5. "Color" fills the top
			// vertices and "Color2" fills the bottom ones.
			case "Color":
			case "Color2":
			case "Opacity": {
				// Set textMeshPro first color
				Color c = (Color)GetProperty ("Color").value;
				// Set textMeshPro second color
				Color altColor = (Color)GetProperty ("Color2").value;
				// Get the opacity property.
				float alpha = (float)GetProperty("Opacity").value;
				// Set the combined alpha of the color and the opacity value.
				c.a = alpha / 100.0f;
				altColor.a = alpha / 100.0f;
				// Set the textMeshPro color gradient
				textMeshPro.colorGradient = new VertexGradient (c, c, altColor, altColor);
			}
				break;
			case "Multiple Lines":
				break;
			// Max Width is divided by 100 in UpdateBounds, so the 10–500 px slider gives widths of
			// 0.1–5. The full Max Width is used unless the fitted width is under 0.15, in which
			// case the width becomes 0.15.
			case "Max Width": {
				// Since we're going to manhandle the label's size at runtime, must update the bounds.
				StartCoroutine(UpdateBounds());
		}
				break;
			case "Font":
				// There is only one font now!
				textMeshPro.font = FontManager.I.newfonts[0];
				break;
			case "Font Size":
			{
				float fSize;
				// The value is parsed from its string form because it can be stored as an int
				// (default 7) or a float (SetFontSize). For example, 7 gives 0.7. If parsing
				// fails, the size is kept but the bounds are still recomputed.
				if (float.TryParse(GetProperty ("Font Size").value.ToString(), out fSize)) {
					// Divide the TMP font by 10 because the label sizes and positions are weirdly scaled
					textMeshPro.fontSize = fSize / 10.0f;
				}
				// Resize the bounds to fit the new font size.
				StartCoroutine(UpdateBounds());
			}
				break;
			// Any value other than "Left" or "Center" gives right alignment.
			case "Alignment":  {
				string s = (string)GetProperty ("Alignment").value;
				if (s.Equals ("Left")) {
					textMeshPro.alignment = TextAlignmentOptions.Left;
				} else if (s.Equals ("Center")) {
					textMeshPro.alignment = TextAlignmentOptions.Center;
				} else {
					textMeshPro.alignment = TextAlignmentOptions.Right;
				}
			}
				break;
			// Set layering
			case "Depth Index": {
				int di;
				// The value is stored as a string and clamped to 0–100. On the Background layer,
				// 50 becomes -950. If parsing fails, sortingOrder is left unchanged.
				if (GetProperty ("Depth Index") != null && Int32.TryParse(GetProperty ("Depth Index").value.ToString(), out di)) {
					// Default layering is between 0 and 100
					di = (di > 100 ? 100 : di);
					di = (di < 0 ? 0 : di);
					KBaseBehavior kBaseBehavior = GetComponent<KBaseBehavior> ();
					// Check if we have a layer property, and if so, if it's in the background layer.
					if (kBaseBehavior.GetProperty ("Layer") != null) {
						string layer = (string)kBaseBehavior.GetProperty ("Layer").value;
						if (layer.Equals ("Background")) {
							// Background layer ranges from -1000 to -900
							di -= 1000;
						}
					}
					// Apply depth index modifications
					textMeshPro.sortingOrder = di;
				}
			}
			break;
		}
	}

	/// <summary>
	/// Only the displayed text is trimmed. The stored "Text" property keeps its trailing '|'
	/// characters.
	/// </summary>
	void ApplyText(string text) {
		
		// Trim any trailing '|' from the string.
		if (textMeshPro.text != null)
			text = text.TrimEnd ('|');

		// Empty text shows "no text" only while the behaviour is not running. At runtime, empty
		// text stays empty.
		if (!behaviorRunning && text == string.Empty) {
			textMeshPro.text = "no text";
		} else {
			textMeshPro.text = text;
		}
	}

	// Set the rect transform for the textMeshPro component.
	IEnumerator UpdateBounds() {
	
		// Update the width if the text is wider than the max width the label supports
		textMeshPro.rectTransform.sizeDelta   = 
			new Vector2 (Mathf.Min(textMeshPro.preferredWidth, (float)GetProperty ("Max Width").value / 100.0f), 
				textMeshPro.rectTransform.sizeDelta.y); 

		// Update the width AGAIN to make the text enclose vertically
		textMeshPro.rectTransform.sizeDelta   = 
			new Vector2 (Mathf.Min(textMeshPro.preferredWidth, (float)GetProperty ("Max Width").value / 100.0f) < 0.15f ? 0.15f : (float)GetProperty ("Max Width").value / 100.0f, 
				textMeshPro.preferredHeight);

		// Update the box collider that is used for building KReady projects.
		BoxCollider2D bc = gameObject.GetComponent<BoxCollider2D>();
		// The collider is optional. When present, it takes the text rect size with zero offset, so
		// it stays centred on the label.
		if (bc != null) {
			bc.size =  textMeshPro.rectTransform.sizeDelta;
			bc.offset = Vector2.zero;
		}
		yield return new WaitForEndOfFrame ();
	}

	#region Conditions/Effects
	//Condition
	public string Text ()
	{
		return (string)GetProperty("Text").value;
		
	}
	
	//Condition
	public bool TextEqualTo (string text)
	{
		// This compares the stored property, not the displayed text, with an exact case-sensitive
		// match.
		return ((string)GetProperty("Text").value).Equals(text);
	}
	
	// Effect
	public void SetText(String text)
	{
		SetProperty ("Text", text);
	}
	
	// Effect
	public void AppendText(String text)
	{
		String txt = (string)GetProperty("Text").value;
		// This appends to the stored value, so trailing '|' characters that were trimmed from the
		// display remain part of it.
		SetProperty ("Text", txt+text);
	}
	
	// Effect
	public void SetAlignment(string alignment) {
		SetProperty ("Alignment", alignment);
	}
	
	// Effect
	public void SetFontSize(float fs) {
		SetProperty ("Font Size", fs);
	}

	public void SetColor(Color c) {
		SetProperty ("Color", c);
	}
	
	public void SetColor2(Color c) {
		SetProperty ("Color2", c);
	}
	
	public void SetMultipleLines(bool b) {
		SetProperty ("Multiple Lines", b);
	}

	/// <summary>
	/// Only the lower bound is enforced: 5 becomes 10, while 800 is kept as given.
	/// </summary>
	public void SetMaxWidth(float f) {
		// Enforce lower bound
		if (f < 10.0f)
			f = 10.0f;
		SetProperty ("Max Width", f);
	}

	public void SetFont(String font) {
		SetProperty ("Font", font);
	}
	
	public void SetOpacity(float f) {
		SetProperty ("Opacity", f);
	}

	public void SetDepthIndex(string s) {
		SetProperty ("Depth Index", s);
	}
    #endregion
	
}
