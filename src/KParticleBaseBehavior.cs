/*
 * Shared base for the particle behaviors. It holds the child effect object that each subclass
 * creates, and it lets a group owner copy its effect onto every member of its group. Turning Apply
 * To Members on adds a flagged copy of the subclass to members that lack one and hides the owner's
 * effect. Turning it off removes only those flagged copies and shows the owner's effect again.
 * ApplyPropertyToMembersIfNecessary keeps members in step with later property changes, and
 * removing the behavior cleans up the copies and the effect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// KParticleBaseBehavior behavior.
/// </summary>
public class KParticleBaseBehavior : KBehavior
{
	/// <summary>
	/// Created or found by each subclass's setup, and named after that subclass's behaviorName.
	/// </summary>
	protected GameObject particlePrefab ; 	//the particle prefab we will manipulate 
		
	
	protected override void BehaviorSetup()
	{

		attributeMask = BehaviorAttribute.Sounds ;  
		behaviorName = "Base Particle Effect" ;  
		
		// EVERY behavior wants to advertise the name of the class -- for better de-serialization
		behaviorClassName = "KParticleBaseBehavior";		
		version = new int[]{2, 0, 0 } ; 
		
		// Only group owners get this option.
		if(gameObject.GetComponent<KBaseBehavior>().IsGroupOwner()) 
		{	
	  		AddProperty("Apply To Members", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_apply_to_members", false)) ;
		}

		// Marks components created by an owner, so that only those are removed later; hidden from
		// the inspector.
		KProperty _addedbyGO = new KProperty(KProperty.KPropertyGUI.Bool, "Hidden Flags", "AddedByGroupOwner", false); 
		_addedbyGO.showInInspector = false; 
		AddProperty("AddedByGroupOwner", _addedbyGO) ; 
		
	}

	public override void PropertyUpdated(string propertyName)
	{

		switch(propertyName) 
		{
			case "Apply To Members":
			{
				bool _applyToMembers = (bool)GetProperty("Apply To Members").value;

				if(_applyToMembers)
				{

                    if( gameObject.GetComponent<KBaseBehavior>().IsGroupOwner() && particlePrefab != null)
                    {
                        KObjectGroup _group = KBaseEnviromentManager.GetInstance().groupManager.GroupForOwnerGameObject(gameObject);
                        if(_group == null){ return ; }

                        List<KObject> _objs = _group.groupObjects;
                        foreach(KObject o in _objs)
                        {
                            // Members that already carry this behavior keep their own settings. By
                            // now behaviorClassName holds the subclass name, so each copy is the
                            // same type as the owner's.
                            if(o.gameObject.GetComponent(behaviorClassName) == null)
                            {
                                KParticleBaseBehavior _part = (KParticleBaseBehavior) ComponentHelper.AddComponent(o.gameObject, behaviorClassName) ;
                                _part.SetPropertiesToOther(this);
								_part.SetProperty("AddedByGroupOwner", true) ; 
                                _part.attributeMask |= BehaviorAttribute.Unserializable;
                            }
                            
                        }

                        // The owner's own behavior is disabled and its effect hidden while members
                        // show their copies.
                        enabled = false; 

                        particlePrefab.SetActive(false); 
                    }
					
				}
				else
				{
                    if(particlePrefab != null)
                    {
                        KObjectGroup _group = KBaseEnviromentManager.GetInstance().groupManager.GroupForOwnerGameObject(gameObject);
                        if(_group == null){ return ; }

                        List<KObject> _objs = _group.groupObjects;
                        foreach(KObject o in _objs)
                        {
                            KParticleBaseBehavior _part = (KParticleBaseBehavior) o.gameObject.GetComponent(behaviorClassName);
							// Components a member had on its own lack the flag and are kept.
							if( _part!= null && (bool)_part.GetProperty("AddedByGroupOwner").value == true)
                            {
                                DestroyObject(_part) ;
                            }
                        }
                        enabled = true; 
                        particlePrefab.SetActive(true);
                    }
					
				}
			}
			break;
			default:
				break;
		}
	}

	/// <summary>
	/// Does nothing unless this object owns a group, the option is on and the effect exists.
	/// Members without this effect are skipped.
	/// </summary>
	public void ApplyPropertyToMembersIfNecessary(string propertyName, object value)
	{
		bool _applyToMembers = false ; 


		if(GetProperty("Apply To Members") != null)
		{
			_applyToMembers = (bool)GetProperty("Apply To Members").value;
		}

		
		if(gameObject.GetComponent<KBaseBehavior>().IsGroupOwner() && _applyToMembers && particlePrefab != null)
		{
			KObjectGroup _group = KBaseEnviromentManager.GetInstance().groupManager.GroupForOwnerGameObject(gameObject);
            if(_group == null){ return ; }

            List<KObject> _objs = _group.groupObjects;
			foreach(KObject o in _objs)
			{
                KParticleBaseBehavior _part = (KParticleBaseBehavior) o.gameObject.GetComponent(behaviorClassName);
				if(_part != null)
				{
					_part.SetProperty(propertyName, value); 
				}
			}
		}
	}

	public void SetDepthIndex(string s)
	{
		SetProperty("Depth Index", s) ;
	}

	/// <summary>
	/// Does the same member cleanup as switching Apply To Members off, then destroys the effect
	/// child.
	/// </summary>
	protected override void OnBehaviorRemoved()
	{
		base.OnBehaviorRemoved();
		
		if(gameObject.GetComponent<KBaseBehavior>().IsGroupOwner())
		{
			KObjectGroup _group = KBaseEnviromentManager.GetInstance().groupManager.GroupForOwnerGameObject(gameObject);
			if(_group != null)
			{
				List<KObject> _objs = _group.groupObjects;
				foreach(KObject o in _objs)
				{
					KParticleBaseBehavior _part = (KParticleBaseBehavior) o.gameObject.GetComponent(behaviorClassName);
					if(_part != null && (bool)_part.GetProperty("AddedByGroupOwner").value == true)
					{
						Destroy(_part) ;
					}
				}
			}
		}
		
		Destroy(particlePrefab) ; 
		
	}
}
