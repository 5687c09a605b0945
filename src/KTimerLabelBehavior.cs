using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GalnoVo;
using TMPro;

/// <summary>
/// Shows elapsed seconds in a TextMeshPro label and counts up each frame while running and active.
/// </summary>
public class KTimerLabelBehavior : KBehavior
{
	private TextMeshPro textMeshPro = null;
	/// <summary>
	/// Running count in seconds. It is set from "Value" and is what the comparison conditions read.
	/// </summary>
	private float time = 0f;

	protected override void BehaviorSetup()
	{
		behaviorName = "Timer Label";

		attributeMask = BehaviorAttribute.ObjectBase;

		behaviorClassName = "KTimerLabelBehavior";

		version = new int[] { 2, 0, 0 };

		AddCategoryIcon("Appearance", "Behaviors/Appearance.png");
		AddCategoryIcon(behaviorName, "GUIElements/B_Timer.png");
		AddCategoryIcon("Position", "Behaviors/Position.png");

		AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true));
		AddAction("SetActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true));

		AddProperty("Value", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_value", "0"));
		AddAction("SetTimer", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_set_value", "0"));
		AddAction("ResetTimer", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_reset_time"));

		//Appearance

		AddProperty("Color", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_color", Color.black));
		AddAction("SetColor", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_set_color", Color.black));
		AddProperty("Color2", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_color2", Color.black));
		AddAction("SetColor2", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_set_color2", Color.black));


		Dictionary<string, object> sliderParams = new Dictionary<string, object>();
		sliderParams.Add("lowerBound", 0f);
		sliderParams.Add("upperBound", 100f);
		sliderParams.Add("stepSize", 1f);
		AddProperty("Opacity", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_opacity", 100f, sliderParams));
		AddAction("SetOpacity", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_set_opacity", 100f, sliderParams));
		//END Appearance

		Dictionary<string, object> fontParameters = new Dictionary<string, object>();
		// The font list comes from FontManager and has to hold at least one entry, since index 0
		// is the default.
		fontParameters.Add("listMembers", GalnoVo.LocalSingletonBehaviour<FontManager>.I.newfontsNames);

		KProperty currentFontProperty = new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_font", GalnoVo.LocalSingletonBehaviour<FontManager>.I.newfontsNames[0], fontParameters);
		currentFontProperty.showInInspector = false;
		AddProperty("Font", currentFontProperty);

		KProperty setFontProperty = new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_set_font", GalnoVo.LocalSingletonBehaviour<FontManager>.I.newfontsNames[0], fontParameters);
		setFontProperty.showInInspector = false;
		AddAction("SetFont", setFontProperty);

		AddProperty("Font Size", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_font_size", 7));
		AddAction("SetFontSize", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_set_font_size", 7));

		// The depth is stored as text and parsed when it is applied, so non-numeric input is
		// ignored.
		KProperty currentDepthIndexProperty = new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", 50);

		currentDepthIndexProperty.showInInspector = false;
		AddProperty("Depth Index", currentDepthIndexProperty);

		AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", 50));

		AddCondition("LessThan", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_ls", null));
		AddCondition("GreaterThan", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_gr", null));

		AddAction("ToggleTimer", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_toggle_time"));

		AddLabelComponent();
	}

	/**
	 * This function is called during behavior setup and will add a text labels
	 * to the object if it does not have one already
	 */
	private void AddLabelComponent()
	{
		textMeshPro = gameObject.GetComponent<TextMeshPro>();
		if (textMeshPro == null)
		{
			textMeshPro = gameObject.AddComponent<TextMeshPro>();
		}
		textMeshPro.font = GalnoVo.LocalSingletonBehaviour<FontManager>.I.newfonts[0];
		textMeshPro.enableVertexGradient = true;
		textMeshPro.richText = true;
		textMeshPro.colorGradient = new VertexGradient(Color.black);
		textMeshPro.maxVisibleCharacters = 1000;
		textMeshPro.alignment = TextAlignmentOptions.Center;
		textMeshPro.fontSize = 1;
		// Sizing waits until the end of the frame so that TextMeshPro has laid out the text and
		// preferredWidth is valid.
		StartCoroutine(DelayAutoSize());
	}

	IEnumerator DelayAutoSize()
	{
		yield return new WaitForEndOfFrame();

		textMeshPro.rectTransform.sizeDelta = new Vector2(textMeshPro.preferredWidth, textMeshPro.preferredHeight);
	}

	/**
	 * Called when a property is updated, must be used to react to property updates
	 * by the system
	 * @param propertyName
	 * The name of the property that has changed
	 */
	public override void PropertyUpdated(string propertyName)
	{
		// Changes made while inactive are not applied now; they show only when the property is
		// updated again.
		if (!gameObject.activeInHierarchy) return;

		// Update visual and other things based on the property that changed
		switch (propertyName)
		{
			default:
				break;

			case "Value":
			if (GetProperty("Value").value.GetType() == typeof(string))
			{
				string s = (string)GetProperty("Value").value;
				// Trailing '|' characters are stripped before parsing. If parsing fails, "Value"
				// stays a string and the time below becomes 0.
				s = s.TrimEnd('|');
				float n;
				if (float.TryParse(s, out n))
				{
					// SetProperty may call PropertyUpdated again with "Value"; this time the value
					// is a float, so the parse branch is skipped.
					SetProperty("Value", n);
				}
			}
			float.TryParse(GetProperty("Value").value.ToString(), out time);

			TimeSpan t = System.TimeSpan.FromSeconds(time);
			// Minutes and hours are folded into seconds, so 125.5 s shows as "125s:500ms". This
			// format differs from the one used in Update.
			string displayString = string.Format("{0:D2}s:{1:D3}ms", (int)t.TotalSeconds, t.Milliseconds);
			textMeshPro.text = displayString;

			// The visible-character limit follows the text length so that the whole string shows;
			// the setup value was 1000.
			textMeshPro.maxVisibleCharacters = textMeshPro.text.Length;
			StartCoroutine(UpdateBounds());
			break;



			case "Color":
				case "Color2":
				case "Opacity":
					Color c1 = (Color)GetProperty("Color").value;
				Color c2 = (Color)GetProperty("Color2").value;
				float opacity = (float)GetProperty("Opacity").value;
				// Opacity is given as 0–100 and applies to both gradient colours. Example: 40
				// gives an alpha of 0.4.
				c1.a = opacity / 100f;
				c2.a = opacity / 100f;
				// Color covers the top vertices and Color2 the bottom ones, giving a vertical
				// gradient.
				textMeshPro.colorGradient = new VertexGradient(c1, c1, c2, c2);
				break;

			case "Font":
			break;

			case "Font Size":
			float fontSize;
			if (float.TryParse((GetProperty("Font Size").value.ToString()), out fontSize)) {
				// The stored size is ten times the TextMeshPro size. Example: 7 gives 0.7.
				textMeshPro.fontSize = fontSize/10.0f;
			}
				StartCoroutine(UpdateBounds());
				break;
			case "Depth Index":

				int depth;
				if (int.TryParse(GetProperty("Depth Index").value.ToString(), out depth))
			{
					// Depth is clamped to 0–100 before any background offset is applied.
					depth = depth > 100 ? 100 : depth;
					depth = depth < 0 ? 0 : depth;

				// -1000 is to change the render layer to below the general maps
					KBaseBehavior baseBehavior = GetComponent<KBaseBehavior>();
					if (baseBehavior.GetProperty("Layer") != null)
				{
						string layer  = (string) baseBehavior.GetProperty("Layer").value;
						if (layer.Equals("Background"))
					{
							// On the Background layer the depth becomes -1000 to -900, which puts
							// it below every non-background depth.
							depth -= 1000;
				}
			}

				textMeshPro.sortingOrder = depth;
			}
				break;
		}
	}

	IEnumerator UpdateBounds()
	{
		// The width is set first so that preferredHeight is measured at the new wrap width.
		textMeshPro.rectTransform.sizeDelta = new Vector2(textMeshPro.preferredWidth, textMeshPro.rectTransform.sizeDelta.y);
		textMeshPro.rectTransform.sizeDelta = new Vector2(textMeshPro.preferredWidth, textMeshPro.preferredHeight);


		BoxCollider2D bc = this.gameObject.GetComponent<BoxCollider2D>();
		if (bc != null) {
			// The collider is resized to the text box and centred on the object.
			bc.size = textMeshPro.rectTransform.sizeDelta;
			bc.offset = Vector2.zero;
		}

		yield return new WaitForEndOfFrame();
	}

	void Update()
	{
		if (!behaviorRunning || !(bool)GetProperty("Active").value) return;

		time += Time.deltaTime;

		TimeSpan t = System.TimeSpan.FromSeconds(time);
		// Shows total seconds and milliseconds with no unit letters. Example: 65.25 s gives
		// "65:250".
		string displayString = string.Format("{0:D2}:{1:D3}", (int)t.TotalSeconds, t.Milliseconds);
		textMeshPro.text = displayString;

		textMeshPro.maxVisibleCharacters = textMeshPro.text.Length;
		StartCoroutine(UpdateBounds());
	}

	///BEHAVIOR FUNCTIONS

	/// CONDITION

	/**
	 * Checks against the time to determine if it is less than the value
	 * @param rightValueStr
	 * Value to be checked against
	 * @return
	 * True if time is less than the value, false if not
	 */
	public bool LessThan(string rightValueStr)
	{
		float rightValue;
		if (float.TryParse(rightValueStr, out rightValue))
		{
			return (this.time < rightValue);
		}
		return false;
	}

	/**
	 * Checks against the time to determine if it is greater than the value
	 * @param rightValueStr
	 * Value to be checked against
	 * @return
	 * True if time is greater than the value, false if not
	 */
	public bool GreaterThan(string rightValueStr)
	{
		float rightValue;
		if (float.TryParse(rightValueStr, out rightValue))
		{
			return (this.time > rightValue);
		}
		return false;
	}

	/**
	 * Checks against the time to determine if it is equal to the value
	 * @param rightValueStr
	 * Value to be checked against
	 * @return
	 * True if time is equal to specified value, false if not
	 */
	public bool EqualTo(string rightValueStr)
	{
		float rightValue;
		if (float.TryParse(rightValueStr, out rightValue))
		{
			// Exact float equality. A time that grows by deltaTime rarely matches a typed value
			// exactly.
			return (this.time == rightValue);
		}
		return false;
	}

	/**
	 * Checks against the time to determine if it isn't equal to the specified value
	 * @param rightValueStr
	 * A string which should take the form of a number, that is the value to be checked against the time
	 * @return
	 * True if the value passed in doesn't equal the time, false if not
	 */
	public bool NotEqualTo(string rightValueStr)
	{
		float rightValue;
		if (float.TryParse(rightValueStr, out rightValue))
		{
			return !(this.time == rightValue);
		}
		// Returns false for unparseable input, just as EqualTo does, so the two are not exact
		// opposites.
		return false;
	}

	/// ACTIONS

	/**
	 * Assigns a color to the text mesh of the object
	 * @param c
	 */
	public void SetColor(Color c)
	{
		SetProperty("Color", c);
	}

	public void SetColor2(Color c)
	{
		SetProperty("Color2", c);
	}

	/**
	 * Sets the font of the text label
	 * @param font
	 * String that determines which font to use for the text label
	 */
	public void SetFont(string font)
	{
		SetProperty("Font", font);
	}

	/**
	 * Sets the opaqueness of the text label
	 * @param f
	 * 0-100 represents 0-100 percent opacity
	 */
	public void SetOpacity(float f)
	{
		SetProperty("Opacity", f);
	}


	public void SetDepthIndex (string s)
	{
		SetProperty("Depth Index", s);
	}
	/**
	 * Sets the font size of the textlabel
	 * @param fs
	 * The fontsize to change to
	 */
	public void SetFontSize(float fs)
	{
		SetProperty("Font Size", fs);
	}

	public void SetActive (bool b)
	{
		 SetProperty("Active", b);
	}

	public void ToggleTimer()
	{

		bool b = (bool) GetProperty("Active").value;

		SetProperty("Active", !b);
	}

	public void SetTimer (string s)
	{
		SetProperty("Value", s);
	}

	public void ResetTimer ()
	{
		// Goes back to the stored "Value" rather than to zero. A Value that is no number counts
		// as 0.
		float.TryParse(GetProperty("Value").value.ToString(), out this.time);
	}
}
