/*
 * A Unity MonoBehaviour singleton that owns the event sentences and runs them every frame while
 * the environment is running. Update ticks every object, then evaluates each valid sentence's
 * blocks, conditions first, as a postfix program: boolean expressions and condition phrases push
 * truth values, And/Or pop two and push one, Else may end the sentence, and action phrases run
 * when the stack is empty or its top is true. Group conditions also push per-member results onto a
 * selection stack and record matching objects in affectedObjectGroups, which later affected-object
 * actions consume. Other methods edit, rename, reorder and serialize the sentence list.
 */
using WyrmTale;

using System.Collections.Generic;
using System.Collections;
using System;
using UnityEngine;

public class KEventManager : MonoBehaviour {

	/// <summary>
	/// A per-frame snapshot of events, so the sentence loop does not fail if an action adds or
	/// removes sentences; such changes take effect next frame.
	/// </summary>
	List<KEventSentence> sentences = new List<KEventSentence> ();
	/// <summary>
	/// Truth values pushed by conditions and consumed by logic blocks and actions within one
	/// sentence.
	/// </summary>
	Stack<bool> stack = new Stack<bool> ();
    /// <summary>
    /// Per-member result lists of group conditions, combined element-wise by And/Or and popped by
    /// affected-selection actions.
    /// </summary>
    Stack<List<object>> selectionStack = new Stack<List<object>>();
    
    private List<KEventSentence> events;
    /// <summary>
    /// Class name to matched objects; created by ResetAffectedObjects, which Update calls before
    /// each valid sentence.
    /// </summary>
    private Dictionary<string, List<KSceneObject>> affectedObjectGroups;
    private List<object> lastResults;

    /// <summary>
    /// Creates the list for a new class name on demand and ignores an object already recorded.
    /// </summary>
    public void AddAffectedObject(string groupName, KSceneObject sceneObject)
    {
        if (!affectedObjectGroups.ContainsKey(groupName))
        {
            affectedObjectGroups.Add(groupName, new List<KSceneObject>());
        }
        List<KSceneObject> list = affectedObjectGroups[groupName];
        if (!list.Contains(sceneObject))
        {
            list.Add(sceneObject);
        }
    }

    /// <summary>
    /// Returns the live list, so later additions show in it, or null for a name never recorded.
    /// </summary>
    public List<KSceneObject> GetAffectedObjects(string groupName)
    {
        if (affectedObjectGroups.ContainsKey(groupName))
        {
            return affectedObjectGroups[groupName];
        }
        else
        {
            return null;
        }
    }

    public void ResetAffectedObjects()
    {
        affectedObjectGroups = new Dictionary<string, List<KSceneObject>>();
    }

	/// <summary>
	/// The live list, not a copy.
	/// </summary>
	public IList<KEventSentence> Events {
        get {
			return events;
		}
	}

	static KEventManager instance;
	/// <summary>
	/// Caches the first KEventManager found in the scene; Unity's object test also treats a
	/// destroyed instance as missing, so it is looked up again.
	/// </summary>
	public static KEventManager GetInstance()
	{
		if (!instance) {
			instance = (KEventManager)GameObject.FindObjectOfType (typeof(KEventManager));
		}
		return instance;
	}

    public void AddNewEventSentence(KEventSentence e)
    {
		events.Add (e);
	}

    public void RemoveEventSentence(KEventSentence e)
    {
		events.Remove (e);
	}

    /// <summary>
    /// events exists only after Awake, so sentences cannot be added before this component wakes.
    /// </summary>
    void Awake() {
		Application.targetFrameRate = 30;
		events = new List<KEventSentence> ();
	}

	/// <summary>
	/// Collects the KeyCode first parameter of every condition phrase in every sentence, duplicates
	/// kept.
	/// </summary>
	public List<KeyCode> EventKeys()
	{
		var list = new List<KeyCode> ();

		foreach (var sentence in events) {
			foreach (var cond in sentence.Conditions) {
				if (cond.GetType () == typeof(KEventBlockPhrase)) {
					var p = (KEventBlockPhrase)cond;
					if (p.parameters != null && p.parameters.Length > 0
						&& p.parameters [0] is KeyCode) {
						list.Add ((KeyCode)p.parameters [0]);
					}
				}
			}
		}

		return list;
	}

    List<KEventSentence> tempEvents;
    /// <summary>
    /// Moves sentences containing a RestartScene action to the front, in the order found, leaving
    /// the other sentences in their order, and keeps the original order in tempEvents for
    /// HackRestoreOrder.
    /// </summary>
    public void HackEventsOrder()
    {
        if (NeedHack())
        {
            tempEvents = new List<KEventSentence>();
            tempEvents.AddRange(events);
            int index = 0;
            // Moving item i to index never disturbs unvisited items, since index is at most i: [A,
            // R1, B, R2] becomes [R1, A, B, R2] at i = 1 and [R1, R2, A, B] at i = 3.
            for (int i = 0; i < events.Count; i++)
            {
                // IsValid is tested first so methodName is known non-null before Equals.
                if (events[i].Actions.Exists((a) => { return a.IsValid() && a is KEventBlockPhrase && (a as KEventBlockPhrase).methodName.Equals("RestartScene"); }))
                {
                    KEventSentence value = events[i];
                    events.RemoveAt(i);
                    events.Insert(index, value);
                    index++;
                }
            }
        }
    }

    /// <summary>
    /// Restores only while a RestartScene action still exists, replacing the list contents with the
    /// order saved by HackEventsOrder.
    /// </summary>
    public void HackRestoreOrder()
    {
        if (NeedHack())
        {
            events.Clear();
            events.AddRange(tempEvents);
        }
    }

    bool NeedHack()
    {
        if (events == null && events.Count < 1)
        {
            return false;
        }

        // True as soon as any valid action phrase calls RestartScene.
        foreach (KEventSentence current in events)
        {
            foreach (KEventBlock action in current.Actions)
            {
                if (action.IsValid() && action is KEventBlockPhrase && (action as KEventBlockPhrase).methodName.Equals("RestartScene"))
                {
                    return true;
                }
            }
        }
        
        return false;
    }

    void Update()
    {
		// Nothing runs, not even object ticks, while the environment is stopped.
		if(!KBaseEnviromentManager.GetInstance().IsRunning)
			return;

        KBaseEnviromentManager env = KBaseEnviromentManager.GetInstance();
        // Objects tick before any sentence runs and late-tick after all of them.
        foreach (KObject obj in env.GameObjects)
        {
            obj.EventManagerTick();
        }

		sentences.Clear ();
		sentences.AddRange (events);
	
		foreach (var sentence in sentences) {
			// A sentence with any invalid block is skipped whole.
			if(!sentence.IsValid())
				continue;


            // Matches and truth values from the previous sentence must not leak into this one.
            ResetAffectedObjects();
            stack.Clear ();
            selectionStack.Clear ();

			foreach (var block in sentence.GetBlocks()) {
				if (!block.IsValid ())
					continue;
				
				// Types are matched exactly, so a subclass of a block type is ignored.
				if(block.GetType () == typeof(KEventBlockBoolExp)) {
					var boolexp = (KEventBlockBoolExp)block;
					var e = boolexp.CalculateBoolExpression ();
					stack.Push (e);
				}else if (block.GetType () == typeof(KEventBlockLogicalOp)) {
					
					var op = (KEventBlockLogicalOp)block;
					// Else pops the condition result and ends the sentence when it is true, so
					// later actions run only when it was false; they then see the value beneath,
					// or run unconditionally on an empty stack.
					if (op.logicalOperator == KEventBlockLogicalOp.LogicalOperator.Else) {
						var e = stack.Pop ();
						if (e) {
							break;
						}
					} else {
						// And/Or pop two truth values and push their combination, so conditions
						// are laid out in postfix order, e.g. [c1, c2, And].
						bool e2 = stack.Pop ();
						bool e1 = stack.Pop ();
						bool res = op.CalculateLogicalOperation (e2, e1);

                        // With two or more selection lists, the top two are combined element by
                        // element up to the shorter length and the top list, changed in place, is
                        // pushed back: And of [true, false, true] over [false, false] gives
                        // [false, false, true].
                        if(selectionStack.Count > 1)
                        {
                            var l2 = selectionStack.Pop();
                            var l1 = selectionStack.Pop();
                            for(int i = 0; i < l2.Count; i++)
                            {
                                if(i < l1.Count)
                                {
                                    bool o = (bool)l2[i];
                                    if(op.logicalOperator == KEventBlockLogicalOp.LogicalOperator.And)
                                    {
                                        o &= (bool)l1[i];
                                    }
                                    else
                                    {
                                        o |= (bool)l1[i];
                                    }
                                    l2[i] = o;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            selectionStack.Push(l2);
                        }

						stack.Push (res);
					}

				}else if (block.GetType () == typeof(KEventBlockPhrase)) {
					var phrase = (KEventBlockPhrase)block;
					if (phrase.eventType == KEventBlockPhrase.EventType.Condition) {
                        var results = phrase.RunAction();
                        var b = false;
                        // A group condition is true when any object in the group matched, e.g.
                        // results [false, true, false] give true. A null result (a method that
                        // failed or was not found) counts as false.
                        for(int i = 0; i < results.Count; i++)
                        {
                            b |= results[i] is bool && (bool)results[i];
                        }

                        // Only group conditions push per-member results; parameter-group and
                        // single-object conditions add nothing to the selection stack.
                        if (phrase.groupEvent) {
                            selectionStack.Push(results);
                        }

                        stack.Push(b);
					} else if (phrase.eventType == KEventBlockPhrase.EventType.Action) {

						bool doAction;
						// Peek, not Pop, lets every following action share the same condition
						// value; an empty stack means the action always runs.
						if (stack.Count == 0) {
							doAction = true;
						} else {
							doAction = stack.Peek ();
						}

						if(doAction)
                        {
                            // An affected-selection action replaces the recorded objects with the
                            // members of groupName's class whose index holds true in the popped
                            // list, e.g. [false, true, true] records members 1 and 2, and
                            // RunAction then acts on those.
                            if(phrase.affectedSelectionEvent && selectionStack.Count > 0)
                            {
                                ResetAffectedObjects();
                                lastResults = selectionStack.Pop();
                                for(int i = 0; i < lastResults.Count; i++)
                                {
                                    if((bool)lastResults[i] && i < KBaseEnviromentManager.GetInstance().ObjectClassLenght(phrase.groupName))
                                    {
                                        var so = KBaseEnviromentManager.GetInstance().GetObjectClass(phrase.groupName)[i];
                                        GetInstance().AddAffectedObject(so.Class, so);        
                                    }
                                }
                            }
                            phrase.RunAction();
                        }
					}
				}
			}
		}
		
		foreach (KObject obj in env.GameObjects) {
			obj.EventManagerLateTick();
		}
	}

	/// <summary>
	/// Removes whole sentences in which any phrase, condition or action, is subscribed to obj or
	/// takes obj as its first parameter. Both loops run backwards, and removed skips the action
	/// scan for a sentence already gone.
	/// </summary>
	public void DeleteEventWithObject(KObject obj)
	{
		for (int i = events.Count - 1; i >= 0; i--) {
			KEventSentence e = events [i];

			bool removed = false;
			for (int j = e.Conditions.Count - 1; j >= 0; j--) {
				KEventBlock block = e.Conditions [j];
				if (block.GetType ().Equals (typeof(KEventBlockPhrase))) {
					KEventBlockPhrase nBlock = (KEventBlockPhrase)block;
					if (nBlock.subscribedObject == obj || (nBlock.parameters != null && nBlock.parameters.Length != 0 && nBlock.parameters[0] == obj)) {
						events.Remove (e);
						removed = true;
						break;
					}	
				}
			}
			if (removed)
				continue;


			for (int j = e.Actions.Count - 1; j >= 0; j--) {
				KEventBlock block = e.Actions [j];
				if (block.GetType ().Equals (typeof(KEventBlockPhrase))) {
					KEventBlockPhrase nBlock = (KEventBlockPhrase)block;
					if (nBlock.subscribedObject == obj || (nBlock.parameters != null && nBlock.parameters.Length != 0 && nBlock.parameters[0] == obj)) {
						events.Remove (e);
						removed = true;
						break;
					}	
				}
			}
		}
	}

	/// <summary>
	/// Removes only the matching phrases, leaving their sentences in the list even when emptied.
	/// </summary>
	public void DeleteSentencesWithObject(KObject obj)
	{
		for (int i = events.Count - 1; i >= 0; i--) {
			KEventSentence e = events [i];
			for (int j = e.Conditions.Count - 1; j >= 0; j--) {
				KEventBlock block = e.Conditions [j];
				if (block.GetType ().Equals (typeof(KEventBlockPhrase))) {
					KEventBlockPhrase nBlock = (KEventBlockPhrase)block;
					if (nBlock.subscribedObject == obj || (nBlock.parameters != null && nBlock.parameters.Length != 0 && nBlock.parameters[0] == obj)) {
						e.RemoveCondition (nBlock);
					}	
				}
			}

			for (int j = e.Actions.Count - 1; j >= 0; j--) {
				KEventBlock block = e.Actions [j];
				if (block.GetType ().Equals (typeof(KEventBlockPhrase))) {
					KEventBlockPhrase nBlock = (KEventBlockPhrase)block;
					if (nBlock.subscribedObject == obj || (nBlock.parameters != null && nBlock.parameters.Length != 0 && nBlock.parameters[0] == obj)) {
						e.RemoveAction (nBlock);
					}	
				}
			}
		}
	}

	/// <summary>
	/// Removes phrases for the named behavior that either reference obj directly or target obj's
	/// group through groupName or parameterGroupName. obj must have a KBaseBehavior with a Group
	/// property.
	/// </summary>
	public void DeleteEventPhrasesWithBehavior(KObject obj, string behavior)
	{
		KBaseBehavior baseBehavior = (KBaseBehavior)obj.GetBehaviorByClassName ("KBaseBehavior");
		string group = ((string)baseBehavior.GetProperty ("Group").value);

		for (int i = events.Count - 1; i >= 0; i--) {
			KEventSentence e = events [i];
			for (int j = e.Conditions.Count - 1; j >= 0; j--) {
				KEventBlock block = e.Conditions [j];
				if (block.GetType ().Equals (typeof(KEventBlockPhrase))) {
					KEventBlockPhrase nBlock = (KEventBlockPhrase)block;
					if (nBlock.subscribedObject == obj || (nBlock.parameters != null && nBlock.parameters.Length != 0 && nBlock.parameters[0] == obj)) {
						if(behavior.Equals(nBlock.behaviorName)){
							e.Conditions.RemoveAt(j);
						}
					}
					else if(group != null)
					{
					    // && binds tighter than ||, so this matches when either group name equals
					    // obj's group.
					    if(nBlock.groupName != null && nBlock.groupName == group || nBlock.parameterGroupName != null && nBlock.parameterGroupName == group)
					    {
                            if(behavior.Equals(nBlock.behaviorName))
						    {
							    e.Conditions.RemoveAt(j);
						    }
					    }
					}

				}
			}

			for (int j = e.Actions.Count - 1; j >= 0; j--) {
				KEventBlock block = e.Actions [j];
				if (block.GetType ().Equals (typeof(KEventBlockPhrase))) {
					KEventBlockPhrase nBlock = (KEventBlockPhrase)block;
					if (nBlock.subscribedObject == obj || (nBlock.parameters != null && nBlock.parameters.Length != 0 && nBlock.parameters[0] == obj)) {
						if(behavior.Equals(nBlock.behaviorName)){
							e.Actions.RemoveAt(j);
						}
					}
					else if(group != null)
					{
						if(nBlock.groupName != null && nBlock.groupName == group || nBlock.parameterGroupName != null && nBlock.parameterGroupName == group)
						{
							if(behavior.Equals(nBlock.behaviorName))
							{
								e.Actions.RemoveAt(j);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// GetBlocks returns a new list of the same block objects, so renaming through it changes the
	/// sentence's own phrases.
	/// </summary>
	public void RenameGroupEventPhrases(string oldName, string newName)
	{
		for (int i = events.Count - 1; i >= 0; i--) {
			KEventSentence e = events [i];
            var blocks = e.GetBlocks();
			for (int j = blocks.Count - 1; j >= 0; j--) {
				KEventBlock block = blocks [j];
				if (block.GetType ().Equals (typeof(KEventBlockPhrase))) {
					KEventBlockPhrase nBlock = (KEventBlockPhrase)block;
					if (nBlock.groupName == oldName) {
						nBlock.groupName = newName;
						}
					if (nBlock.parameterGroupName == oldName) {
						nBlock.parameterGroupName = newName;
						}
					}
				}
			}
	}

	/// <summary>
	/// Removes condition and action phrases that use groupName as either their group or their
	/// parameter group; sentences stay.
	/// </summary>
	public void DeleteGroupEventPhrases(string groupName)
	{
		for (int i = events.Count - 1; i >= 0; i--) {
			KEventSentence e = events [i];
			for (int j = e.Conditions.Count - 1; j >= 0; j--) {
				KEventBlock block = e.Conditions [j];
				if (block.GetType ().Equals (typeof(KEventBlockPhrase))) {
					KEventBlockPhrase nBlock = (KEventBlockPhrase)block;
					if (nBlock.groupName == groupName || nBlock.parameterGroupName == groupName) {
						e.Conditions.RemoveAt(j);
						}
					}
				}
			
			for (int j = e.Actions.Count - 1; j >= 0; j--) {
				KEventBlock block = e.Actions [j];
				if (block.GetType ().Equals (typeof(KEventBlockPhrase))) {
					KEventBlockPhrase nBlock = (KEventBlockPhrase)block;
					if (nBlock.groupName == groupName || nBlock.parameterGroupName == groupName) {
						e.Actions.RemoveAt(j);
						}
					}
				}
			}
    }

	/// <summary>
	/// Replaces the list instead of clearing it, so anyone holding the old Events list keeps the
	/// old sentences.
	/// </summary>
	public void ClearEvents()
	{
		events = new List<KEventSentence> ();
	}

	/// <summary>
	/// First sentence with this name, or null.
	/// </summary>
	public KEventSentence GetSentenceByName(string name)
	{
		foreach (var s in events) {
			if(s.name.Equals(name))
				return s;
		}
		return null;
	}

	/// <summary>
	/// Each sentence converts through its implicit JSON operator, which gives null for a sentence
	/// with an unsupported block.
	/// </summary>
	public JSON[] SerializeEvents()
	{
		var list = new List<JSON> ();
		foreach (var e in Events) {
			list.Add (e);
		}
		return list.ToArray ();
	}


	/// <summary>
	/// Appends to the current sentences; call ClearEvents first to replace them.
	/// </summary>
	public void DeserializeEvents(JSON[] jsonEvents)
	{
		foreach (JSON json in jsonEvents) {
			KEventSentence evSentence = (KEventSentence)json;
			AddNewEventSentence (evSentence);
		}
	}
}
