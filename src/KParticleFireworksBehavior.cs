/*
 * Adds a fireworks show as a child of the object and lets one flag turn it on or off. Setup
 * creates the child from a single prefab at the object's origin or reuses one already there, and
 * in both cases sorts its renderers above the object. Selection remembers the root emission flag
 * and plays a one-second preview. Deselection stops the systems and restores that flag.
 */
using System;
using UnityEngine;

/// <summary>
/// KParticleFireworksBehavior behavior.
/// </summary>
public class KParticleFireworksBehavior : KParticleBaseBehavior 
{
	public string prefabName = "Particles/Prefabs/Firework_Effect_Show_1" ;
	/// <summary>
	/// Root emission state saved on selection and written back on deselection.
	/// </summary>
	private bool emissionEnabled ; 

	protected override void BehaviorSetup()
	{
		base.BehaviorSetup() ;
		
		attributeMask = BehaviorAttribute.Sounds ;  
		behaviorName = "Fireworks Effect" ; 
		
		// EVERY behavior wants to advertise the name of the class -- for better de-serialization
		behaviorClassName = "KParticleFireworksBehavior";		
		version = new int[]{2, 0, 0 } ; 

		AddCategoryIcon(behaviorName, "Behaviors/b_fireworks.png") ;

		AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true) ) ;
		AddAction("SetEffectActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true)) ;	




        KProperty _depthIndex = new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", "unset");
        _depthIndex.showInInspector = false;
        AddProperty("Depth Index", _depthIndex) ;
        AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", "unset")) ;
        
		Vector3 _pos = Vector3.zero ;
				
		if(transform.Find(behaviorName) == null)
		{	
			particlePrefab = (GameObject)GameObject.Instantiate(Resources.Load(prefabName), _pos, Quaternion.identity);
			particlePrefab.transform.parent = this.gameObject.transform ;
			particlePrefab.layer = this.gameObject.layer ; 
			particlePrefab.name = behaviorName;
			particlePrefab.transform.localPosition  = Vector3.zero ; 
			
		}
		else
		{
			Transform particleTransform = transform.Find(behaviorName) ;
			particlePrefab = particleTransform.gameObject ;
		}

        // Runs for reused children too, so the sort order is refreshed on every setup.
        UpdateSortOrder();
   	}
	
	public override void PropertyUpdated(string propertyName)
	{
		base.PropertyUpdated(propertyName);
		if(propertyName != null && GetProperty(propertyName) != null)
		{
			ApplyPropertyToMembersIfNecessary(propertyName, GetProperty(propertyName).value);
		}
        switch (propertyName) 
		{
			case "Active":
			{
				if(particlePrefab)
				{
					ParticleSystem particleComp = particlePrefab.GetComponent<ParticleSystem>() ;
					bool active = (bool)GetProperty("Active").value ; 

					if(particleComp)
					{
						var emission = particleComp.emission;
						emission.enabled = active;

				      	// The looper child is shown or hidden along with root emission.
				      	particlePrefab.transform.Find("FX Firework Show Looper").gameObject.SetActive(active) ;
						
						if(active)
						{
							RunParticleSystemRecursively() ;
						}
						else
						{
							StopParticleSystemRecursively() ;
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
    /// Each renderer under the show sorts one above the object's own renderer; if the object has no
    /// renderer, nothing changes.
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

    public void OnObjectSelected()
	{
		if(particlePrefab != null)
		{
			ParticleSystem particleComp = particlePrefab.GetComponent<ParticleSystem>() ;
			
			if(particleComp)
			{
				var emission = particleComp.emission;
				emissionEnabled = emission.enabled;
			}
		}
		PlayParticleSystemRecursivelyOnce();
	}

	public void PlayParticleSystemRecursivelyOnce()
	{
		RunParticleSystemRecursively() ;		
		// Invoke looks InterimStop up by name one second later, so the method name must stay as
		// is.
		Invoke("InterimStop", 1.0f) ;
	}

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
	
	/// <summary>
	/// The stop comes first, then the saved flag goes back, undoing any emission change made while
	/// the object was selected.
	/// </summary>
	public void OnObjectDeselected()
	{
		StopParticleSystemRecursively() ; 
		
		if(particlePrefab != null)
		{
			ParticleSystem particleComp = particlePrefab.GetComponent<ParticleSystem>() ;
			
			if(particleComp)
			{
				var emission = particleComp.emission;
				emission.enabled = emissionEnabled;
			}
		}
	}
	
	/// <summary>
	/// Only calls Play; emission stays as the Active property or the selection state left it.
	/// </summary>
	public void RunParticleSystemRecursively()
	{
		if(particlePrefab != null)
		{
			ParticleSystem[] allParticleSystems = particlePrefab.GetComponentsInChildren<ParticleSystem>();
		
			foreach(ParticleSystem _part in allParticleSystems)
			{
				_part.Play() ;
			}	
	    } 
	}

	public void SetEffectActive(bool val)
	{
		SetProperty("Active", val) ;
	}
	
}
