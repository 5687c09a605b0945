using UnityEngine;
using GalnoVo;

/// <summary>
/// Adds a trail child object built from the "Materials/Trail" resource; the child is reused across
/// setups and destroyed when the behaviour is removed.
/// </summary>
public class KTrailEffectBehavior : KBehavior
{
	private GameObject trail;
	private TrailRenderer trailRenderer;
	protected override void BehaviorSetup()
	{
		attributeMask = BehaviorAttribute.Sounds;

		behaviorName = "Trail Effect";

		behaviorClassName = "KTrailEffectBehavior";

		version = new int[] { 2, 0, 0 };

		AddCategoryIcon(behaviorName, "Behaviors/b_trail.png");

		AddProperty("Color", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_color", Color.red));
		AddAction("SetColor", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_set_color", Color.red));

		AddProperty("Length", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_lenght", 50.0f));
		AddAction("SetLength", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_length", 50.0f));

		AddProperty("Start Width", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_start_width", 100.0f));
		AddAction("SetStartWidth", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_start_width", 100.0f));


		AddProperty("End Width", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_end_width", 0.0f));

		AddAction("SetEndWidth", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_end_width", 0.0f));

		KProperty glowProperty = new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_glow", false);

		AddProperty("Glow", glowProperty);

		// The child's name is the lookup key. Renaming it makes every later setup create a
		// duplicate trail.
		if (transform.Find (behaviorClassName + " " + behaviorName) == null) {

			trail = Instantiate (Resources.Load ("Materials/Trail"), gameObject.transform.position, gameObject.transform.rotation)as GameObject;
			trail.transform.SetParent (transform);
			trail.name = behaviorClassName + " " + behaviorName;
			trailRenderer = trail.GetComponent<TrailRenderer> ();

		} else {

			trail = transform.Find (behaviorClassName + " " + behaviorName).gameObject;
			trailRenderer = trail.GetComponent<TrailRenderer> ();
		}


	}

	/**
 * Called when a property is updated, must be used to react to property updates
 * by the system
 * @param propertyName
 * The name of the property that has changed
 */
	public override void PropertyUpdated(string propertyName)
	{
		switch (propertyName)
		{
			default:
				break;

			case "Color":
				Color color = (Color)GetProperty("Color").value;
				if (Application.isPlaying)
				{
					// Only applied while playing, because reading .material in edit mode would
					// create a material copy that leaks into the scene.
					trailRenderer.material.SetColor("_TintColor", color);
				}
				break;

			case "Start Width":

				Vector3 sSize = Vector3.one;
				if (gameObject.GetComponent<Renderer>())
				{
					sSize = gameObject.GetComponent<Renderer>().bounds.size;
				}
				// The width starts from the larger side of the object's bounds, or 1 when there is
				// no Renderer.
				trailRenderer.startWidth = sSize.x > sSize.y? sSize.x : sSize.y;
				// The slider value is divided by 10. Example: a 2-unit object at 100 gives a start
				// width of 20.
				trailRenderer.startWidth *= (float) GetProperty("Start Width").value / 10.0f;
				break;
			case "End Width":
				Vector3 eSize = Vector3.one;
				if (gameObject.GetComponent<Renderer>())
				{
					eSize = gameObject.GetComponent<Renderer>().bounds.size;
				}
				trailRenderer.endWidth = eSize.x > eSize.y? eSize.x : eSize.y;
				trailRenderer.endWidth *= (float) GetProperty("End Width").value / 10.0f;
				break;

			case "Length":
				// Trail lifetime in seconds is the slider value divided by 100, so 50 gives 0.5 s.
				trailRenderer.time = (float)GetProperty("Length").value / 100f;
				break;
			case "Glow":
				if (Application.isPlaying)
				{
					if ((bool)GetProperty("Glow").value)
					{
						// Glow switches the texture and shader together; Shader.Find returns null
						// if the shader is not in the build.
						trailRenderer.material.mainTexture = Resources.Load("Materials/Swoosh01") as Texture;
						trailRenderer.material.shader = Shader.Find ("Particles/Additive");
					}
					else
					{
						trailRenderer.material.mainTexture = Resources.Load("Materials/particle01") as Texture;
						trailRenderer.material.shader = Shader.Find ("Particles/Alpha Blended");
					}
				}
				break;
		}
	}
	/// ACTIONS
	/**
	 * Assigns the length of the trail
	 * @param f
	 * represents 0-100 as 00.0f-1.00f
	 */
	public void SetLength(float f)
	{
		SetProperty("Length", f);
	}

	/**
	 * Assigns the width of the head of the trail
	 * @param f
	 * width relative to the object's size
	 */
	public void SetStartWidth(float f)
	{
		SetProperty("Start Width", f);
	}

	/**
	 * Assigns the width of the tail of the trail
	 * @param f
	 * width relative to the object's size
	 */
	public void SetEndWidth(float f)
	{
		SetProperty("End Width", f);
	}

	/**
	 * Assigns the color of the trail
	 * @param c
	 * The color of the trail
	 */
	public void SetColor(Color c)
	{
		SetProperty("Color", c);
	}

	protected override void OnBehaviorRemoved()
	{
		// The trail was created as a child of this object, so it is destroyed together with this
		// behaviour.
		Destroy(trail);
	}

}
