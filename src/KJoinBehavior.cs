/*
 * Parents another scene object, chosen by name through the "Join To" property, under this one, and
 * detaches it again. PropertyUpdated does the work on every property change: it restores
 * collisions with the old joined object, sends it back under the scene root on the default layer,
 * then parents the new one here, first converting its position between the main camera and the
 * runtime scene UI camera when the two objects are on different layers. JoinTo and UnJoin only
 * change that property. Update re-parents the joined object and turns off collisions with it every
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class KJoinBehavior : KBehavior {

	/// <summary>
	/// The object currently joined, or null; compared with the freshly looked-up object to decide
	/// whether to detach it.
	/// </summary>
	public KObject joinObj;

	protected override void BehaviorSetup() {

		attributeMask = BehaviorAttribute.ObjectBase | BehaviorAttribute.Visible;
		
		behaviorName = "Join";
		behaviorClassName = "KJoinBehavior";

		version = new int[] {2, 0, 0};

		AddCategoryIcon(behaviorClassName, "Behaviors/b_join.png");

		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("useSceneObjects", true);
		dict.Add("removeSelf", true);
		dict.Add("removeParent", true);

		AddProperty("Join To", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_join", null, dict));
		AddAction("JoinTo", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_join", null, dict));

		AddAction("UnJoin", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_unjoin"));

		AddProperty("ShowJoint", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_show_joint", false));
	}

	public override void PropertyUpdated(string propertyName)
	{	
		// The target is re-resolved from the Join To name whichever property changed, ShowJoint
		// included.
		KObject newObj = KBaseEnviromentManager.GetInstance().GetObject((string)GetProperty("Join To").value);
		GameObject runtimeSceneUI = GameObject.Find("Runtime Scene UI Camera");

		// Collisions with the current object are turned back on first; Update turns them off again
		// next frame if it stays joined.
		if(joinObj != null)
			Physics2D.IgnoreCollision(GetComponent<Collider2D>(), joinObj.GetComponent<Collider2D>(), false);

		if(newObj != joinObj) {
			
			if(joinObj != null) {

				float oldZ = joinObj.transform.position.z;
				
				// Projecting through screen space from the UI camera into the main camera keeps
				// the object at the same spot on screen, with its old depth.
				if(joinObj.gameObject.layer == KConstants.SceneUILayer) {
					Vector3 oldPos = runtimeSceneUI.GetComponent<Camera>().WorldToScreenPoint(joinObj.transform.position);
					oldPos = Camera.main.ScreenToWorldPoint(oldPos);
					oldPos.z = oldZ;
					joinObj.transform.position = oldPos;
				}

				// All descendants, inactive ones included, return to the default layer.
				joinObj.gameObject.transform.parent = KBaseEnviromentManager.GetInstance().rootObject.transform;

				foreach (Transform child in joinObj.gameObject.GetComponentsInChildren<Transform>(true)) {
					child.gameObject.layer = KConstants.SceneDefaultLayer;
				}
			}
		}

		joinObj = newObj;
		
		if(joinObj != null)	{

			// While joined this object does not allow new duplication; OnBehaviorRemoved turns it
			// back on.
			gameObject.GetComponent<KSceneObject>().AllowNewDuplication = false;

			float z = transform.position.z;

			// Positions are converted only when the layers differ, in the direction set by which
			// side is the UI layer; this object's z is used.
			if(joinObj.gameObject.layer != gameObject.layer) {

				Vector3 pos;

				if (joinObj.gameObject.layer == KConstants.SceneUILayer) {
					pos = runtimeSceneUI.GetComponent<Camera>().WorldToScreenPoint(joinObj.transform.position);
					pos = Camera.main.ScreenToWorldPoint(pos);
					pos.z = z;
				} else {
					pos = Camera.main.WorldToScreenPoint(joinObj.transform.position);
					pos = runtimeSceneUI.GetComponent<Camera>().ScreenToWorldPoint(pos);
					pos.z = z;
				}

				joinObj.transform.position = pos;
			}
			
			joinObj.gameObject.transform.parent = gameObject.transform;

			// When a stored Position exists, the stored scale, position and rotation are reapplied
			// in world space after parenting, with x and y multiplied by 10, so stored (1.5, -2)
			// becomes world (15, -20).
			if(joinObj.gameObject.GetComponent<KBaseBehavior>().GetProperty("Position").value != null) {
				joinObj.gameObject.transform.localScale = (Vector3)joinObj.gameObject.GetComponent<KBaseBehavior>().GetProperty("Scale").value;

				Vector3 locHolder = (Vector3)joinObj.gameObject.GetComponent<KBaseBehavior>().GetProperty("Position").value;
				
				locHolder.x *= 10;
				locHolder.y *= 10;

				joinObj.gameObject.transform.position = locHolder;
				joinObj.gameObject.transform.eulerAngles = new Vector3(0, 0, (float)joinObj.gameObject.GetComponent<KBaseBehavior>().GetProperty("Rotation").value);
			}

			Transform joinSpriteTrans = joinObj.transform.Find("Sprite");

			if(joinSpriteTrans != null) {
				Transform joinRotationTrans = joinSpriteTrans.Find("Rotation");

				if(joinRotationTrans != null)
					joinRotationTrans.localScale = Vector3.one;
			}
		}
	}

	private void Update() {
		
		// Reapplied each frame, so re-parenting by other code is undone on the next frame.
		if(joinObj != null)
			joinObj.transform.parent = transform;

		if(joinObj != null)
			Physics2D.IgnoreCollision(GetComponent<Collider2D>(), joinObj.GetComponent<Collider2D>(), true);
	}

	public void JoinTo (KSceneObject obj) {
		
		// Only the target's name is stored.
		SetProperty("Join To", obj.name);
	}

	public void UnJoin () {
		// Looked up before the name is cleared, so collisions are restored for the object actually
		// joined.
		KObject unjoinObj = KBaseEnviromentManager.GetInstance().GetObject((string)GetProperty("Join To").value);

		if(unjoinObj != null)
			Physics2D.IgnoreCollision(GetComponent<Collider2D>(), unjoinObj.GetComponent<Collider2D>(), false);

		SetProperty("Join To", null);
	}

	protected override void OnBehaviorRemoved () {

		UnJoin();

		gameObject.GetComponent<KSceneObject>().AllowNewDuplication = true;
	}
}
