/*
 * Turns kinematic bodies into platforms with Unity's PlatformEffector2D when runtime starts and
 * removes those effectors when the behavior is removed. Jump behaviors detect such a platform
 * above them by looking for this component and switch layer while they pass through it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class KJumpThroughBehavior : KBehavior {

	protected override void BehaviorSetup() {

		attributeMask = BehaviorAttribute.AdditionalFunctionality;
		
		behaviorName = "Jump Through";
		behaviorClassName = "KJumpThroughBehavior";

		version = new int[] {2, 0, 0};

		AddCategoryIcon(behaviorName, "Behaviors/b_jumpPlat.png");
	}

	void AddComponentPlatformEffector2D () {
		StartCoroutine(DelayAddComponentPlatformEffector2D());
	}

	IEnumerator DelayAddComponentPlatformEffector2D() {
		yield return new WaitForSeconds(0.1f);

		// After 0.1 seconds every kinematic body in the scene with a collider, not only this one,
		// gets an effector and has its collider marked as used by it.
		Rigidbody2D[] rigids = FindObjectsOfType<Rigidbody2D>();

		foreach (Rigidbody2D kinematicRigid in rigids) {
			if(kinematicRigid.isKinematic && kinematicRigid.GetComponent<Collider2D>() != null) {
				kinematicRigid.gameObject.GetComponent<Collider2D>().usedByEffector = true;

				if(kinematicRigid.GetComponent<PlatformEffector2D>() == null)
					kinematicRigid.gameObject.AddComponent<PlatformEffector2D>();
			}
		}
	}

	protected override void RuntimeToggledLogic() {
		if(behaviorRunning)
			AddComponentPlatformEffector2D();
	}

	protected override void OnBehaviorRemoved() {
		// Removal also scans the whole scene: any kinematic body with an effector loses it,
		// whichever behavior added it.
		Rigidbody2D[] rigids = FindObjectsOfType<Rigidbody2D>();
		
		foreach (Rigidbody2D kinematicRigid in rigids) {
			if(kinematicRigid.isKinematic && kinematicRigid.GetComponent<PlatformEffector2D>() != null) {
				kinematicRigid.GetComponent<Collider2D>().usedByEffector = false;
				Destroy(kinematicRigid.GetComponent<PlatformEffector2D>());
			}
		}
	}
}
