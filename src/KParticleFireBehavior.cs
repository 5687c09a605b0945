/*
 * Adds a looping fire effect as a child of the object and maps its properties onto it: on or off,
 * position offset, flow direction, width, glow and sort order. Setup creates the child from a
 * single prefab or reuses one already there, then aims it and sorts it above the object.
 * PropertyUpdated passes each change to group members through the base class before applying it
 * locally. Selection plays a one-second preview; for a group owner, the preview stop goes to every
 * member's fire effect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// KParticleFireBehavior behavior.
/// </summary>
public class KParticleFireBehavior : KParticleBaseBehavior 
{
	public string prefabName = "Particles/Prefabs/Fire_1" ;

	public KDirection flowDirection; 
	
	/// <summary>
	/// Scale per thousandth of Width: the slider value is divided by 1000 and then multiplied by
	/// this.
	/// </summary>
	private float sliderMultiplier = 12 ; 


	protected override void BehaviorSetup()
	{

		// Base setup adds its properties first under its own name, before behaviorName changes
		// below.
		base.BehaviorSetup() ;
		
		attributeMask = BehaviorAttribute.Sounds ;  
		behaviorName = "Fire Particle Effect" ; 
		
		// EVERY behavior wants to advertise the name of the class -- for better de-serialization
		behaviorClassName = "KParticleFireBehavior";		
		version = new int[]{2, 0, 0 } ; 
		

		
		AddCategoryIcon(behaviorName, "Behaviors/b_fire.png") ;

		AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true) ) ;
		AddAction("SetEffectActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true)) ;

		Dictionary<string, object> meta = new Dictionary<string, object>() ; 
		meta.Add("display", "Position") ;
		meta.Add("update_rate_x", 0.01f) ;
		meta.Add("update_rate_y", 0.01f) ;
		
		AddProperty("Offset", new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_offset", new Vector3(0f, 0f, 0f), meta)) ;
		AddAction("SetOffset", new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_set_offset", new Vector3(0f, 0f, 0f), meta)) ;


		// Angle in degrees. ResetFlowDirection adds 90 to it before rotating.
		AddProperty("Flow Direction", new KProperty(KProperty.KPropertyGUI.Angle, behaviorName, "lbl_dsp_flow_dir", 90f)) ;
		AddAction("SetFlowDirection", new KProperty(KProperty.KPropertyGUI.Angle, behaviorName, "lbl_dsp_set_flow_dir", 90f)) ;

		AddProperty("Width", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_width", 8f)) ;
		AddAction("SetWidth", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_width", 8f)) ;
		

		AddProperty("Glow", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_glow", false )) ;


        KProperty _depthIndex = new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", "unset");
        _depthIndex.showInInspector = false;
        AddProperty("Depth Index", _depthIndex) ;
        AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", "unset")) ;
        
		// The effect spawns at the root object's world position and is parented to this object.
		KObject _myRoot = ThisObject;
		Vector3 _pos = Vector3.zero;
		if(_myRoot)
		{
			_pos = _myRoot.gameObject.transform.position ;
		}
		
		if(transform.Find(behaviorName) == null)
		{	
			particlePrefab = (GameObject)GameObject.Instantiate(Resources.Load(prefabName), _pos, Quaternion.identity);
			particlePrefab.transform.parent = this.gameObject.transform ;
			particlePrefab.layer = this.gameObject.layer ; 
			particlePrefab.name = behaviorName;
			
			// The flow direction is applied right away so a new child points the way the property
			// says; a reused child keeps the rotation it already has.
			ResetFlowDirection();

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
		base.PropertyUpdated(propertyName);
		if(propertyName != null && GetProperty(propertyName) != null)
		{
			ApplyPropertyToMembersIfNecessary(propertyName, GetProperty(propertyName).value);
		}
        switch (propertyName) 
		{
			case "Color":
			{
				if(particlePrefab) 
				{
					ParticleSystem particleComp = particlePrefab.GetComponent<ParticleSystem>() ;

					if(particleComp)
					{
						var main = particleComp.main;
						main.startColor  = (Color)GetProperty("Color").value; 
					} 
				} 
			}
			break;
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
					}

					// Off stops every system as well as root emission. On plays them all and turns
					// emission back on for each.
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
			case "Flow Direction":
			{
				ResetFlowDirection();
			}
			break;
			case "Width":
			{		
        		if(particlePrefab)
            	{
					// Worked example: Width 8 gives 8 / 1000 * 12 = 0.096 on the x scale; y and z
					// keep their current values.
					float newWidth = (float)GetProperty("Width").value / 1000f ; 
					newWidth *= sliderMultiplier ;
					
					if(particlePrefab != null)
					{
						Vector3 newScale = particlePrefab.transform.localScale ; 
						newScale.x = newWidth ; 
						particlePrefab.transform.localScale = newScale ; 
					}
				}
			}
			break;
			case "Glow":
			{
				// The shader swap runs only in play mode; in the editor Glow changes nothing.
				if(Application.isPlaying) 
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
	/// Each renderer under the effect sorts one above the object's own renderer; nothing changes if
	/// the object has no renderer.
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
	/// The prefab is tipped 90 degrees about X, then turned about Z by the angle plus 90, so the
	/// default 90 yields a 180 degree turn. Needs particlePrefab to exist.
	/// </summary>
	void ResetFlowDirection()
	{
		float _valFlow = (float)GetProperty("Flow Direction").value;
		particlePrefab.transform.localRotation = Quaternion.AngleAxis(_valFlow + 90f, Vector3.forward) *  Quaternion.Euler(90, 0, 0);

	}

    public void OnObjectSelected()
	{
		PlayParticleSystemRecursivelyOnce();
	}

	/// <summary>
	/// Invoke calls InterimStop by name one second later, so the method name must stay as is.
	/// </summary>
	public void PlayParticleSystemRecursivelyOnce()
	{
		RunParticleSystemRecursively() ;		
		Invoke("InterimStop", 1.0f) ;
	}

	/// <summary>
	/// Nothing stops while the behavior runs. A group owner stops each member's fire effect rather
	/// than its own.
	/// </summary>
	void InterimStop()
	{		
		if(behaviorRunning == false)
		{
			if( gameObject.GetComponent<KBaseBehavior>().IsGroupOwner() )
			{
				KObjectGroup _group = KBaseEnviromentManager.GetInstance().groupManager.GroupForOwnerGameObject(gameObject);
                if(_group == null){ return ; }
				
				List<KObject> _objs = _group.groupObjects;
				foreach(KObject o in _objs)
				{
					KParticleFireBehavior _part = o.gameObject.GetComponent<KParticleFireBehavior>() ;
					if(_part)
					{
						_part.StopParticleSystemRecursively() ;
					}
				}
			}
			else
			{
				StopParticleSystemRecursively() ;				
			}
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
	/// Running state leaves the fire alone; only the Active property turns it on or off.
	/// </summary>
	protected override void RuntimeToggledLogic() 
	{
	}

	/// <summary>
	/// Enables emission on every system before playing, so a preview shows even when Active is off.
	/// </summary>
	public void RunParticleSystemRecursively()
	{
		if(particlePrefab != null)
		{
			ParticleSystem[] allParticleSystems = particlePrefab.GetComponentsInChildren<ParticleSystem>();

			foreach(ParticleSystem _part in allParticleSystems)
			{
				var emission = _part.emission;
				emission.enabled = true;
				_part.Play() ;
			}		    
		}
	}
	
	public void SetEffectActive(bool val)
	{
		SetProperty("Active", val) ;
	}

	public void SetFlowDirection(float dir)
	{
		SetProperty("Flow Direction", dir) ;
	}

	
	public void SetWidth(float f)
	{
		SetProperty("Width", f) ; 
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
