/*
 * Attaches a star-trail particle effect to its host object and drives it from the behavior's
 * property system. BehaviorSetup registers the editable properties and actions, then creates the
 * particle prefab from Resources as a child named after the behavior, or reuses that child if it
 * already exists. Later changes arrive through PropertyUpdated, which switches emission, moves,
 * restyles or re-sorts the stored particlePrefab. In the editor, OnObjectSelected plays the effect
 * for about a second as a preview, and OnObjectDeselected stops it and restores the emission flag
 * saved on selection.
 */
using System.Collections.Generic;
using UnityEngine;

public class KParticleStarTrailBehavior : KParticleBaseBehavior {

	// MEMBERS ///////////////////////////////////////////////////////////////

	public string 	prefabName = "Particles/Prefabs/Star_Trail_1";


	/// Whether the particle effect should be on or off
	private bool emissionEnabled = false;

	// BEHAVIOR METHODS //////////////////////////////////////////////////////
	protected override void BehaviorSetup(){
		base.BehaviorSetup();
		attributeMask = BehaviorAttribute.Sounds;
		behaviorName = "Star Trail Effect";
		behaviorClassName = "KParticleStarTrailBehavior";
		version = new int[]{ 2, 0, 0};

		AddCategoryIcon(behaviorName, "Behaviors/b_star.png");

		// The Active property defaults to true and shares its type and default with the
		// SetEffectActive action; SetEffectActive below writes Active, whose change is handled in
		// the Active case of PropertyUpdated.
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

		KProperty glow = new KProperty (KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_glow", false);
		AddProperty ("Glow", glow);

		// Depth Index is a hidden text property in the Position group; a change to it only re-runs
		// UpdateSortOrder, and its text value is never read here.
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
            // Assigning parent keeps the world position given to Instantiate, so the local
            // position is zeroed here to sit the effect on this object's origin; the Offset
            // property later moves it from there.
            particlePrefab.transform.localPosition = Vector3.zero;
			particlePrefab.layer = this.gameObject.layer;
			// The Find check above matches on this name, so a later setup reuses this child
			// instead of creating a second copy.
			particlePrefab.name = behaviorName;

			// Only a newly created prefab gets its sort order here; a reused child keeps its
			// current order until Depth Index changes.
			UpdateSortOrder ();
		} else {
			particlePrefab = this.transform.Find (behaviorName).gameObject;
		}
	}

	private void ResetParticlePosition(){
		particlePrefab.transform.localPosition = Vector3.zero;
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
		case "Active":
			// Enable or disable particle effect
			if (particlePrefab) {
				// Emission is toggled only on the root ParticleSystem, while play and stop go to
				// every system under the prefab; if the root has no ParticleSystem, nothing
				// happens at all.
				ParticleSystem ps = particlePrefab.GetComponent<ParticleSystem>();
				// The cast needs the stored value to be a boxed bool, otherwise it throws
				// InvalidCastException.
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
				// The offset is in the parent's local space, so (0,1,0) puts the effect one unit
				// along this object's local Y from its origin.
				Vector3 localOffset = (Vector3)GetProperty("Offset").value;
				if (particlePrefab != null) {
					particlePrefab.transform.localPosition = localOffset;
				}
			}
			break;
		case "Glow":
			// Shaders are swapped only while playing; in edit mode the Glow value is stored but
			// the material is left alone. Reading Renderer.material gives this renderer its own
			// material instance, so other users of the shared material are not changed.
			if( Application.isPlaying ) {
				if ((bool)GetProperty ("Glow").value) {
					// Enable Glow
					ParticleSystem ps = particlePrefab.GetComponent<ParticleSystem>();
					// The additive shader brightens where particles overlap; turning Glow off
					// returns to alpha blending.
					ps.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Additive");
				} else {
					// Disable Glow
					ParticleSystem ps = particlePrefab.GetComponent<ParticleSystem>();
					ps.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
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

	/// <summary>
	/// Puts each renderer under the particle prefab one sorting step above this object's own
	/// Renderer, for example a host at sortingOrder 4 gives the particles 5. If this object has no
	/// Renderer, the particle orders stay unchanged.
	/// </summary>
	void UpdateSortOrder(){
		Renderer[] renderers = particlePrefab.GetComponentsInChildren<Renderer>();
		foreach (Renderer r in renderers) {
			if (this.gameObject != null && this.gameObject.GetComponent<Renderer> () != null) {
				r.sortingOrder = this.gameObject.GetComponent<Renderer> ().sortingOrder + 1;
			}
		}
	}

	// No looping support for StarTrailBehavior (for editor only)
	public void OnObjectSelected(){
		// Remember emission
		if (particlePrefab != null) {
			// The root system's emission flag is saved so OnObjectDeselected can put it back after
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
		// Invoke finds the method by its name, so renaming InterimStop breaks the delayed stop;
		// the one-second delay sets the preview length.
		Invoke ("InterimStop", 1f);
	}

	void InterimStop(){
		// The effect is left playing while the behavior is running, so the end of a preview does
		// not cut off the live effect.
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
			// is played along with its children.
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

	public void SetColor(Color c) {
		SetProperty ("Color", c);
	}

	public void SetOffset(Vector3 _offset) {
		SetProperty ("Offset", _offset);
	}
}
