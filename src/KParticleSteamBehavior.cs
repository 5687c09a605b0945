/*
 * Attaches a steam particle effect to its host object and drives its color, emission, offset,
 * direction, width and sort order from the behavior's property system. BehaviorSetup registers the
 * properties and actions, then creates the steam prefab from Resources as a child named after the
 * behavior, or reuses that child if it exists. PropertyUpdated applies each changed property to
 * the stored particlePrefab, with ResetFlowDirection turning the Flow Direction angle into a
 * rotation. In the editor, selecting the object saves the emission flag and plays a one-second
 * preview, and deselecting stops it and restores that flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class KParticleSteamBehavior : KParticleBaseBehavior {

	// MEMBERS ///////////////////////////////////////////////////////////////
	public string prefabName 			= "Particles/Prefabs/Steam_1";
	public KDirection flowDirection		= KDirection.Left; 			// The steam direction

	/// Whether the particle effect should be on or off
	private bool emissionEnabled = false;

	/// <summary>
	/// Scales the Width slider: the value is divided by 1000 and then multiplied by this factor.
	/// </summary>
	private float sliderMultiplier = 6f;

	// BEHAVIOR METHODS //////////////////////////////////////////////////////
	protected override void BehaviorSetup(){
		base.BehaviorSetup();
		attributeMask = BehaviorAttribute.Sounds;
		behaviorName = "Steam Particle Effect";
		behaviorClassName = "KParticleSteamBehavior";
		version = new int[]{ 2, 0, 0};

		AddCategoryIcon(behaviorName, "Behaviors/b_steam.png");

		// The Active property defaults to true; SetEffectActive below writes it, and the Active
		// case of PropertyUpdated applies it.
		AddProperty ("Active", new KProperty (KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true));
		AddAction ("SetEffectActive", new KProperty (KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true));

		// This one metadata dictionary is passed to both the Offset property and the SetOffset
		// action.
		Dictionary<string,object> offsetDict = new Dictionary<string, object>();
		offsetDict.Add("display", "Position");
		offsetDict.Add("update_rate_x", 0.010f);
		offsetDict.Add("update_rate_y", 0.010f);
		AddProperty("Offset", new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_offset", new Vector3(0,0,0), offsetDict));
		AddAction("SetOffset", new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_set_offset", new Vector3(0,0,0), offsetDict));

		// Flow Direction is an angle in degrees, default 90, that ResetFlowDirection turns into
		// the prefab's local rotation.
		AddProperty("Flow Direction", new KProperty(KProperty.KPropertyGUI.Angle, behaviorName, "lbl_dsp_flow_dir", 90f));
		AddAction("SetFlowDirection", new KProperty(KProperty.KPropertyGUI.Angle, behaviorName, "lbl_dsp_set_flow_dir", 90f));

		AddProperty("Width", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_width", 8f ));
		AddAction("SetWidth", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_width", 8f ));

		// The color is applied as the root system's start color in PropertyUpdated.
		AddProperty("Color", new KProperty (KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_color", Color.white));
		AddAction("SetColor", new KProperty (KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_set_color", Color.white));

		// Depth Index is a hidden text property whose change only re-runs UpdateSortOrder; its
		// text is never read here.
		KProperty depth = new KProperty (KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", "unset");
		depth.showInInspector = false;
		AddProperty ("Depth Index", depth);
		AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", "unset"));

		// Grab the position off of the parent object
		KObject thisKObject = this.ThisObject;
		// The world origin is used when the behavior has no owning KObject.
		Vector3 objPosition = Vector3.zero;
		if (thisKObject) {
			objPosition = thisKObject.gameObject.transform.position;
		}

		// Create the particle prefab or load it from children and store
		// --------------------------------------------------------------
		if (this.transform.Find (behaviorName) == null) {
			// Instantiate the original
			particlePrefab = (GameObject)Object.Instantiate (Resources.Load (prefabName), objPosition, Quaternion.identity);
			// Name the instance		
			particlePrefab.transform.parent = this.gameObject.transform;
			// Assigning parent keeps the world position given to Instantiate, and the local
			// position is not reset here, so the steam stays at the owning KObject's world
			// position until Offset is set.
			particlePrefab.layer = this.gameObject.layer;
			// The Find check above matches on this name, so a later setup reuses this child
			// instead of making a second copy.
			particlePrefab.name = behaviorName;

			// This needs the Flow Direction property already registered above. Rotation and sort
			// order are set only for a new instance; a reused child keeps its own until those
			// properties change.
			ResetFlowDirection ();
			UpdateSortOrder ();
		} else {
			particlePrefab = this.transform.Find (behaviorName).gameObject;
		}
	}



	/// <summary>
	/// Handles property updates for the behavior
	/// </summary>
	/// <param name="propertyName">Property name.</param>
	override public void PropertyUpdated(string propertyName){
		base.PropertyUpdated(propertyName);

		// The value is mirrored to members only for a known, non-null property name; a null name
		// still reaches the switch and falls to default.
		if( propertyName != null && GetProperty(propertyName) != null ) {
			this.ApplyPropertyToMembersIfNecessary( propertyName, GetProperty(propertyName).value );
		}


		switch(propertyName){
		case "Color":
			if (particlePrefab) {
				ParticleSystem ps = particlePrefab.GetComponent<ParticleSystem>();
				if (ps) {
					// Only the root system's start color is set, so newly emitted particles of
					// that system take the color and child systems are not changed here.
					ParticleSystem.MainModule main = ps.main;
					main.startColor = (Color)GetProperty ("Color").value;
				}
			}

			break;
		case "Active":
			// Enable or disable particle effect
			if (particlePrefab) {
				// Emission is toggled only on the root ParticleSystem, while play and stop go to
				// every system under the prefab; if the root has no ParticleSystem, nothing
				// happens.
				ParticleSystem ps = particlePrefab.GetComponent<ParticleSystem>();
				bool active = (bool)GetProperty("Active").value;

				if (ps) {
					ParticleSystem.EmissionModule emissionModule = ps.emission;
					emissionModule.enabled = active;

					if (active) {
						RunParticleSystemRecursively();
					} else {
						StopParticleSystemRecursively();
					}
				}
			}
			break;
		case "Offset":
			if (particlePrefab) {				
				// The offset is in the parent's local space, measured from this object's origin.
				Vector3 localOffset = (Vector3)GetProperty("Offset").value;
				if (particlePrefab != null) {
					particlePrefab.transform.localPosition = localOffset;
				}
			}
			break;

		case "Flow Direction":
			ResetFlowDirection ();
			break;
		case "Width":
			if (particlePrefab) {
				// For the default width 8 this gives 8 / 1000 = 0.008, then times 6 = 0.048 as the
				// X scale; Y and Z scale stay as they were. The cast needs a boxed float in the
				// property.
				float scaledWidth = (float)GetProperty ("Width").value / 1000f;
				scaledWidth *= sliderMultiplier;
				if (particlePrefab != null) {
					Vector3 localScale = particlePrefab.transform.localScale;
					localScale.x = scaledWidth;
					particlePrefab.transform.localScale = localScale;
				}
			}
			break;
		case "Depth Index":
			// Update the sort order of the particle renderers
			UpdateSortOrder ();
			break;

		default: 
			break;
		}
	}

	void UpdateSortOrder(){
		// Puts each renderer under the prefab one sorting step above this object's own Renderer,
		// for example 4 becomes 5; with no Renderer on this object nothing changes.
		Renderer[] renderers = particlePrefab.GetComponentsInChildren<Renderer>();
		foreach (Renderer r in renderers) {
			if (this.gameObject != null && this.gameObject.GetComponent<Renderer> () != null) {
				r.sortingOrder = this.gameObject.GetComponent<Renderer> ().sortingOrder + 1;
			}
		}
	}

	void ResetFlowDirection(){
		// The cast needs a boxed float, as the Angle property's default 90f is.
		float dir = (float)GetProperty ("Flow Direction").value;
		// The 90 degree tilt about X is applied first, then the result is spun about Z by the
		// angle plus 90, so the default 90 gives a 180 degree spin and 0 gives 90.
		particlePrefab.transform.localRotation = 
			Quaternion.AngleAxis (dir + 90, Vector3.forward) *
			Quaternion.Euler (90, 0, 0);
	}

	// No looping support for SteamBehavior (for editor only)
	public void OnObjectSelected(){
		// Remember emission
		if (particlePrefab != null) {
			// The root system's emission flag is saved so OnObjectDeselected can restore it after
			// the preview.
			ParticleSystem ps = particlePrefab.GetComponent<ParticleSystem>();
			if (ps) {
				ParticleSystem.EmissionModule emissionModule = ps.emission;
				emissionEnabled = emissionModule.enabled;
			}
		}

		PlayParticleSystemRecursivelyOnce ();
	}

	public void PlayParticleSystemRecursivelyOnce(){
		RunParticleSystemRecursively ();
		// Invoke finds InterimStop by name, so renaming it breaks the delayed stop; the one-second
		// delay sets the preview length.
		Invoke ("InterimStop", 1f);
	}

	void InterimStop(){
		// The effect is left playing while the behavior is running, so the end of a preview does
		// not stop the live effect.
		if (!behaviorRunning) {
			StopParticleSystemRecursively ();
		}
	}

	public void StopParticleSystemRecursively(){
		if (particlePrefab != null) {
			ParticleSystem[] psystems = particlePrefab.GetComponentsInChildren<ParticleSystem> ();
			foreach (ParticleSystem p in psystems) {
				p.Stop ();
			}
		}
	}

	public void OnObjectDeselected(){
		// Restore emission
		StopParticleSystemRecursively ();

		// Restores the flag saved in OnObjectSelected; without an earlier selection the field is
		// still false, so emission ends up disabled.
		if (particlePrefab != null) {
			ParticleSystem ps = particlePrefab.GetComponent<ParticleSystem>();
			if (ps) {
				ParticleSystem.EmissionModule emissionModule = ps.emission;
				emissionModule.enabled = emissionEnabled;
			}
		}
	}

	public void RunParticleSystemRecursively(){
		if (particlePrefab != null) {
			// GetComponentsInChildren also returns the prefab's own component, so the root system
			// plays along with its children.
			ParticleSystem[] psystems = particlePrefab.GetComponentsInChildren<ParticleSystem> ();
			foreach (ParticleSystem p in psystems) {
				p.Play ();
			}
		}
	}

	/// <summary>
	/// Sets the effect active.
	/// </summary>
	/// <param name="val">If set to <c>true</c> value.</param>
	public void SetEffectActive(bool val) {
		SetProperty ("Active", val);
	}

	public void SetFlowDirection(float dir) {
		SetProperty ("Flow Direction", dir);
	}

	/// <summary>
	/// The raw slider value is stored; the divide-by-1000 and multiplier scaling is done in
	/// PropertyUpdated.
	/// </summary>
	public void SetWidth(float f) {
		SetProperty ("Width", f);
	}

	public void SetColor(Color c) {
		SetProperty ("Color", c);
	}

	public void SetOffset(Vector3 _offset) {
		SetProperty ("Offset", _offset);
	}
}
