/*
 * Connects the object to another scene object with a SpringJoint2D and draws the connection as a
 * two-point line held by a child object. Setting "Join To" to an object's name, directly or
 * through JoinTo, finds or adds the joint and sets its anchor and distance; a name with no match
 * removes it. RuntimeToggledLogic destroys the joint when play stops and records the starting
 * distance when play starts, and Update then redraws the line and thins it as the connection
 * stretches.
 */
using UnityEngine;
using System.Collections.Generic;

public class KRubberbandJointBehavior : KBehavior {

	private KObject joinObj;
	private SpringJoint2D joint;
	private LineRenderer lineRenderer;
	private GameObject lineRendererHolder;
	private float originalDistance;

	protected override void BehaviorSetup ()
	{ 
		attributeMask = BehaviorAttribute.Movement;
		behaviorClassName = "KRubberbandJointBehavior";
		version = new int[] {2, 0, 0};

		// The line sits on a child named from the class and behavior names; an existing child of
		// that name is reused so repeated setup does not add another.
		if (transform.Find (behaviorClassName + " " + behaviorName) == null) {
			lineRendererHolder = new GameObject ();
			lineRendererHolder.transform.SetParent (this.transform);
			lineRendererHolder.transform.localPosition = Vector3.zero;
			lineRendererHolder.name = behaviorClassName + " " + behaviorName;


			lineRenderer = lineRendererHolder.AddComponent<LineRenderer> ();
			Material pathMaterial = Resources.Load ("JointBehaviorLineMaterial", typeof(Material)) as Material;
			lineRenderer.material = pathMaterial;
		} else {
			lineRendererHolder = transform.Find (behaviorClassName + " " + behaviorName).gameObject;
			lineRenderer = lineRendererHolder.GetComponent<LineRenderer> ();
		}


		AddCategoryIcon (behaviorClassName, "Behaviors/b_rubberband.png");

		Dictionary<string, object> joinToPropParam = new Dictionary<string, object> ();
		joinToPropParam.Add ("useSceneObjects", true);
		joinToPropParam.Add ("removeSelf", true);
		joinToPropParam.Add ("removeParent", true);
		joinToPropParam.Add ("allowNone", true);


		AddProperty ("Join To", new KProperty (KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_join", null, joinToPropParam));
		AddAction ("JoinTo", new KProperty (KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_join", null, joinToPropParam));
		AddAction ("UnJoin", new KProperty (KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_unjoin"));

		Dictionary<string, object> propParam = new Dictionary<string, object> ();
		propParam.Add ("lowerBound", 0.001f);
		propParam.Add ("upperBound", 5f);
		propParam.Add ("stepSize", 0.01f);
		propParam.Add ("units", "M");
		AddProperty ("Elasticity", new KProperty (KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_elasticity", 0f, propParam));
		AddAction ("SetElasticity", new KProperty (KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_elasticity", 0.01f, propParam));

		Dictionary<string, object> propParamWidth = new Dictionary<string, object> ();
		propParamWidth.Add ("lowerBound", 0.01f);
		propParamWidth.Add ("upperBound", 0.1f);
		propParamWidth.Add ("stepSize", 0.01f);
		propParamWidth.Add ("units", "m");
		AddProperty ("CollideConnected", new KProperty (KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_collide_connected", false));
		AddAction ("SetCollideConnected", new KProperty (KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_collide_connected"));

		AddProperty ("ShowPathPlay", new KProperty (KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_show_joint", true));
		AddProperty ("DynamicWidth", new KProperty (KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_dyn_width", true));
		AddProperty ("PathWidth", new KProperty (KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_join_width", 0.01f, propParamWidth));

		Color joinColor = Color.black;
		joinColor.r = 0.40784314f;
		joinColor.g = 0.6784314f;
		joinColor.b = 0.26666668f;
		joinColor.a = 1;

		AddProperty ("PathColor", new KProperty (KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_join_color", joinColor));
	}


	protected override void RuntimeToggledLogic ()
	{
		if (!behaviorRunning) {
			lineRenderer.enabled = true;
			if (joint != null) {
				// Unhooked first, so a join later in this frame, as on a restart, adds a new joint
				// instead of adopting this one before it is destroyed.
				joint.connectedBody = null;
				if (Application.isPlaying) {
					Destroy (joint);
				} else {
					DestroyImmediate (joint);
				}

				joint = null;
			}
		} else {
			// Without a joint, or with ShowPathPlay off, the line is hidden during play and
			// originalDistance keeps its earlier value.
			if ((bool)GetProperty ("ShowPathPlay").value && joint != null) {
				lineRenderer.enabled = true;
				Vector3 dist = this.transform.position - joint.connectedBody.transform.position;
				// Distance at the start of play, the baseline Update measures stretch against.
				originalDistance = dist.magnitude;
			} else {
				lineRenderer.enabled = false;
			}


		}
	}

	void Update ()
	{ 

		if (behaviorRunning
		   && lineRenderer.enabled) {
			DrawLine ();
		}
	

		if (lineRenderer.enabled) {
			DrawLine ();
		}

		if (behaviorRunning) {
			if (joint != null) {
				// A kinematic connected body is not moved by the spring, so it is made dynamic
				// while running.
				if (joint.connectedBody.isKinematic) {
					joint.connectedBody.isKinematic = false;
				}
				Vector3 dist = this.transform.position - joint.connectedBody.transform.position;

				// This width replaces the one DrawLine set just above, so while running with a
				// joint the line is not scaled by 10.
				float width = (float)GetProperty ("PathWidth").value;
				if ((bool)GetProperty ("DynamicWidth").value) {
					// The line narrows with stretch beyond the starting distance, never below
					// 0.01: width 0.05 stretched 1.5 gives 0.05 / 2.5 = 0.02, and stretched 5
					// gives about 0.0083, raised to 0.01.
					float dist_t = dist.magnitude - originalDistance;
					if (dist_t > 0) {
						width /= (1 + dist_t);
						if (width < 0.01f) {
							width = 0.01f;
						}
					}
				}
				lineRenderer.startWidth = width;
				lineRenderer.endWidth = width;
			}
		}

	}

	public void DrawLine ()
	{
		// The target is looked up by the name stored in "Join To"; with no match the line keeps
		// its last points.
		KObject obj = KBaseEnviromentManager.GetInstance ().GetObject ((string)GetProperty ("Join To").value);
		if (obj != null) {
			lineRenderer.sortingLayerName = "Lines";
			lineRenderer.positionCount = 2;
			lineRenderer.startColor = (Color)GetProperty ("PathColor").value;
			lineRenderer.endColor = (Color)GetProperty ("PathColor").value;
			lineRenderer.startWidth = ((float)GetProperty ("PathWidth").value) * 10;
			lineRenderer.endWidth = ((float)GetProperty ("PathWidth").value) * 10;

			// Both ends of the line are offset by 5 on Z.
			lineRenderer.SetPosition (0, this.transform.position + new Vector3 (0, 0, 5));
			lineRenderer.SetPosition (1, obj.transform.position + new Vector3 (0, 0, 5));
		}
	}



	public override void PropertyUpdated (string propertyName)
	{
		if (propertyName == "Join To") {
			// A null target or a name with no match removes the joint and hides the line.
			if (GetProperty ("Join To") != null) {
				KObject obj = KBaseEnviromentManager.GetInstance ().GetObject ((string)GetProperty ("Join To").value);

				if (obj == null) {
					lineRenderer.enabled = false;
					// Unhooked first, as when play stops.
					if (joint != null) {
						joint.connectedBody = null;
					}
					if (Application.isPlaying) {
						Destroy (joint);
					} else {
						DestroyImmediate (joint);
					}

					joint = null;
					return;
				}
				lineRenderer.enabled = true;
				// A SpringJoint2D already connected to the target is adopted; if none matches, the
				// current joint, if any, is reused and reconnected, and only without either is a
				// new one added.
				SpringJoint2D[] allJoints = gameObject.GetComponents<SpringJoint2D> ();

				foreach (SpringJoint2D jnt in allJoints) {
					if (jnt.connectedBody != null && jnt.connectedBody.gameObject == obj.gameObject) {
						joint = jnt;
					}
				}

				if (joint == null) {
					joint = gameObject.AddComponent <SpringJoint2D> ();
				}


				joint.connectedBody = obj.GetComponent<Rigidbody2D> ();


				// The anchor is this object's offset from the target, divided by the target's X
				// and Y scale to express it in the target's unscaled space.
				Vector3 anchor = gameObject.transform.localPosition - obj.transform.localPosition;
				anchor.x /= obj.gameObject.transform.localScale.x;
				anchor.y /= obj.gameObject.transform.localScale.y;

				joint.connectedAnchor = new Vector2 (anchor.x, anchor.y);
				// With autoConfigureDistance off, the spring keeps Elasticity as its rest length
				// instead of measuring the current gap.
				joint.distance = (float)GetProperty ("Elasticity").value;
				joint.dampingRatio = 0.2f;
				joint.frequency = 2f;
				joint.autoConfigureDistance = false;
			}

		}

		// Changes reach only an existing joint; a later join reads Elasticity again when it sets
		// up the joint.
		if (propertyName == "Elasticity"
		   && joint != null) {
			joint.distance = (float)GetProperty ("Elasticity").value;
		}

		if (propertyName == "CollideConnected"
		   && joint != null) {
			joint.enableCollision = (bool)GetProperty ("CollideConnected").value;
		}
	}

	public void SetCollideConnected (bool val)
	{
		SetProperty ("CollideConnected", val);
	}

	public void SetElasticity (float val)
	{
		SetProperty ("Elasticity", val);
	}

	public void JoinTo (KSceneObject obj)
	{
		// The target is stored by name, which DrawLine and PropertyUpdated resolve back to the
		// object.
		SetProperty ("Join To", obj.name);
	}

	public void UnJoin ()
	{
		SetProperty ("Join To", null);
	}

	protected override void OnBehaviorRemoved ()
	{
		Destroy (gameObject.GetComponent<LineRenderer> ());
		// Deferred Destroy does not run in edit mode, as in RuntimeToggledLogic.
		if (Application.isPlaying) {
			Destroy (lineRendererHolder);
		} else {
			DestroyImmediate (lineRendererHolder);
		}
		UnJoin ();
		gameObject.GetComponent<KSceneObject> ().AllowNewDuplication = true;
	}
}
