/*
 * Attaches one of five impact particle effects to the object as a child named after the behavior,
 * and lets the user pick, offset, preview and fire it. Setup registers the properties and actions
 * and creates or reuses the child. PropertyUpdated sends each change to group members through the
 * base class, then applies it to the child. Picking a different effect destroys the child and
 * loads the prefab at the same index. Selection plays a one-second preview, a press fires it only
 * while the behavior is not running, and RunEffect fires it at any time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// KParticleBangBehavior behavior.
/// </summary>
public class KParticleBangBehavior : KParticleBaseBehavior 
{
	/// <summary>
	/// Index of the effect now loaded, into both prettyNames and prefabName. It starts at 0,
	/// matching the first prefab that setup creates, so choosing "Bang" first leaves that instance
	/// in place.
	/// </summary>
	private int lastEffectIndex ; 

	/// <summary>
	/// Resource paths parallel to prettyNames: the name at index i loads the prefab at index i, so
	/// both arrays must keep the same order and length.
	/// </summary>
	public string[] prefabName = new string[]  { "Particles/Prefabs/Impact_Bang_1"
												,"Particles/Prefabs/Impact_Poof_1" 
												,"Particles/Prefabs/Impact_Splat_1" 
												,"Particles/Prefabs/Impact_Zap_1" 
												,"Particles/Prefabs/Impact_Splash_1" 
												} ;
	/// <summary>
	/// Names shown in the Effect list and stored as its value; Array.IndexOf on these picks the
	/// prefab.
	/// </summary>
	public string[] prettyNames = new string[]{"Bang", "Poof", "Splat", "Zap", "Splash"} ;

	protected override void BehaviorSetup()
	{
		// The base runs first, while behaviorName is still its own, so the base properties are
		// registered before the name is replaced here.
		base.BehaviorSetup() ;
		
		attributeMask = BehaviorAttribute.Sounds ;  
		behaviorName = "IMPACT Particle Effect" ; 
		
		behaviorClassName = "KParticleBangBehavior";		
		version = new int[]{2, 0, 0 } ; 
		

		AddCategoryIcon(behaviorName, "Behaviors/b_impact.png") ;

		AddProperty("Active On Start", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active_start", false) ) ;

		AddAction("RunEffect", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_run_effect")) ; 

		Dictionary<string, object> meta = new Dictionary<string, object>() ; 
		meta.Add("display", "Position") ;
		meta.Add("update_rate_x", 0.01f) ;
		meta.Add("update_rate_y", 0.01f) ;
		
		AddProperty("Offset", new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_offset", new Vector3(0f, 0f, 0f), meta)) ;
		AddAction("SetOffset", new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_set_offset", new Vector3(0f, 0f, 0f), meta)) ;

		Dictionary<string, object> meta1 = new Dictionary<string, object>() ; 
		meta1.Add("listMembers", prettyNames) ;

		AddProperty("Effect", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_effect", prettyNames[0], meta1)) ;
		AddAction("SetWhichParticle", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_set_effect", prettyNames[0], meta1)) ;

        // Hidden from the inspector; its value is never read here, and a change only triggers
        // UpdateSortOrder.
        KProperty _depthIndex = new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", "unset");
        _depthIndex.showInInspector = false;
        AddProperty("Depth Index", _depthIndex) ;
        AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", "unset")) ;
        
        Vector3 _pos = Vector3.zero;
				
		// The child already exists when this object was set up before, so it is reused rather than
		// loading a second copy.
		if(transform.Find(behaviorName) == null)
		{	
			particlePrefab = (GameObject)GameObject.Instantiate(Resources.Load(prefabName[0]), _pos, Quaternion.identity);
			particlePrefab.transform.parent = gameObject.transform ;
			particlePrefab.transform.localPosition = Vector3.zero ; 
			particlePrefab.layer = this.gameObject.layer ; 
			particlePrefab.name = behaviorName;
			 
			UpdateSortOrder();
		}
		else
		{
			Transform particleTransform = transform.Find(behaviorName) ;
			particlePrefab = particleTransform.gameObject ;
		}
	}



	public override void PropertyUpdated(string propertyName)
	{
		// Order matters: the base handles Apply To Members, then the new value goes to group
		// members, then the local child is updated.
		base.PropertyUpdated(propertyName);
		if(propertyName != null && GetProperty(propertyName) != null)
		{
			ApplyPropertyToMembersIfNecessary(propertyName, GetProperty(propertyName).value);
		}
		switch(propertyName) 
		{
			case "Active On Start":
			{
				if(particlePrefab)
				{
					ParticleSystem particleComp = particlePrefab.GetComponent<ParticleSystem>() ;
					bool active = (bool)GetProperty("Active On Start").value ; 

					if(particleComp)
					{
						var emission = particleComp.emission;
						emission.enabled = active;

						if(active)
						{
							RunParticleSystemRecursively() ;
						}
					}
				}
			}
			break;
			
			case "Offset":
			{
				if(particlePrefab)
				{
					Vector3 newPos  = (Vector3)GetProperty("Offset").value ;
					
					if(particlePrefab != null)
					{
						particlePrefab.transform.localPosition = newPos ; 
					}
				}
			}
			break;
			
			case "Glow":
			{
				if((bool)GetProperty ("Glow").value)
				{
					ParticleSystem particleComp = particlePrefab.GetComponent<ParticleSystem>() ;
					particleComp.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Additive") ;
				}
				else
				{
					ParticleSystem particleComp = particlePrefab.GetComponent<ParticleSystem>() ;
					particleComp.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended") ;
				}
			}
			break;
			
			case "Effect":
			{
				string key = (string)GetProperty ("Effect").value ;

				if(key != null)
				{
					// An unknown name gives -1: the old effect is still destroyed, no new one is
					// created, and lastEffectIndex becomes -1, so choosing a name again rebuilds.
					int currentIndex = Array.IndexOf(prettyNames, key) ;

					// The same index as the one loaded does nothing, so reselecting the current
					// effect keeps the running instance.
					if(this.lastEffectIndex != currentIndex )
					{
						if(particlePrefab)
						{

							// Destroy is deferred and only allowed in play mode; in the editor the
							// object has to go at once with DestroyImmediate.
							if(Application.isPlaying)
							{
					   	   	 	GameObject.Destroy(particlePrefab);
							
							}
							else
							{
								GameObject.DestroyImmediate(particlePrefab);								
							}
						}
						
						this.lastEffectIndex = currentIndex ;
						if(currentIndex >= 0)
						{
							// Unlike setup, the new child is placed at the current Offset instead
							// of the origin.
							particlePrefab = (GameObject)GameObject.Instantiate(Resources.Load(prefabName[currentIndex]), Vector3.zero, Quaternion.identity);
							particlePrefab.transform.parent = gameObject.transform ;
							Vector3 _offset = (Vector3)GetProperty("Offset").value;
							particlePrefab.transform.localPosition =  _offset;
							particlePrefab.layer = this.gameObject.layer ; 
							particlePrefab.name = behaviorName;
							
							UpdateSortOrder();
							
							RunParticleSystemRecursively() ;
							// A group owner that applies its effect to its members keeps its own
							// hidden, as "Apply To Members" left it (disabled with its effect).
							particlePrefab.SetActive(enabled) ;
						}
					}					
				}
			}
			break;
            case "Depth Index":
            {
                UpdateSortOrder() ;
            }
            break ;
			default:
			break;

		}
	}
    /// <summary>
    /// Puts every renderer under the effect one sorting step above the object's own renderer, e.g.
    /// an object at order 5 gives 6. If the object has no renderer, the orders stay as they are.
    /// </summary>
    void UpdateSortOrder()
    {
        Renderer[] _renderers = particlePrefab.GetComponentsInChildren<Renderer>();
        
        foreach(Renderer _r in _renderers)
        {
            if(gameObject != null && gameObject.GetComponent<Renderer>() != null)
            {
                _r.sortingOrder = gameObject.GetComponent<Renderer>().sortingOrder + 1;
            }
        }
    }

	/// <summary>
	/// While running, emission follows Active On Start and the systems start when it is on; when
	/// stopped, emission is switched off on the root system only.
	/// </summary>
	protected override void RuntimeToggledLogic() 
	{
		if(behaviorRunning)
		{
			if(particlePrefab != null)
			{
				ParticleSystem particleComp = particlePrefab.GetComponent<ParticleSystem>() ;
				bool active = (bool)GetProperty("Active On Start").value ; 


				if(particleComp != null)
				{
					
					var emission = particleComp.emission;
					emission.enabled = active;

					if(active)
					{
						RunParticleSystemRecursively() ;
					}
				}
			}
		}
		else
		{

			if(particlePrefab != null)
			{
				ParticleSystem particleComp = particlePrefab.GetComponent<ParticleSystem>() ;

				if(particleComp != null)
				{
					var emission = particleComp.emission;
					emission.enabled = false;					
				}
			}

		}
	}

    public void OnObjectSelected()
	{
		PlayParticleSystemRecursivelyOnce();
	}

	/// <summary>
	/// Preview: plays now and schedules InterimStop one second later. Invoke finds the method by
	/// its name, so renaming InterimStop breaks the stop.
	/// </summary>
	public void PlayParticleSystemRecursivelyOnce()
	{
		RunParticleSystemRecursively() ;		
		Invoke("InterimStop", 1.0f) ;
	}

	/// <summary>
	/// Skips the stop while the behavior runs, so a preview doesn't cut off a running effect.
	/// </summary>
	void InterimStop()
	{
		if(behaviorRunning == false)
		{
			StopParticleSystemRecursively() ;				
		}
	}


	public void StopParticleSystemRecursively()
	{
		if(particlePrefab != null)
		{
			ParticleSystem[] allParticleSystems = particlePrefab.GetComponentsInChildren<ParticleSystem>();
			
			foreach(ParticleSystem _part in allParticleSystems)
			{
				_part.Stop() ;
			}
			
		}
	}

	public void OnObjectDeselected()
	{
		StopParticleSystemRecursively() ;
	}


	/// <summary>
	/// Only a press down, and only while the behavior is not running, fires the effect; the release
	/// is ignored.
	/// </summary>
	private void OnPress(bool isDown)
	{

		if(behaviorRunning == false) 
		{
			if(isDown)
			{	
				RunEffect() ;
			}
		}
	}

	public void SetWhichParticle(string which)
	{
		SetProperty("Effect", which) ;
	}

	/// <summary>
	/// GetComponentsInChildren includes the child itself, so the root system and all nested ones
	/// play; emission is left as it is.
	/// </summary>
	public void RunParticleSystemRecursively()
	{
		
		if(particlePrefab != null)
		{
			ParticleSystem[] allParticleSystems = particlePrefab.GetComponentsInChildren<ParticleSystem>();

			foreach(ParticleSystem _part in allParticleSystems)
			{
                _part.Play();
			}
				    
		}
		
	}


	/// <summary>
	/// Turns root emission on before playing, so the effect fires even if Active On Start left it
	/// off. Nothing happens when the root has no ParticleSystem.
	/// </summary>
	public void RunEffect()
	{
		if(particlePrefab != null)
		{
			ParticleSystem particleComp = particlePrefab.GetComponent<ParticleSystem>() ;
			
			if(particleComp != null)
			{
				var emission = particleComp.emission;
				emission.enabled = true;

				RunParticleSystemRecursively() ;
			}
		}
	}
	

	
	//PUBLIC accessors
	public void SetColor(Color c)
	{
		SetProperty("Color", c) ;
	}
	
	public void SetOffset(Vector3 _offset)
	{
		SetProperty("Offset", _offset);
	}
	
}
