/*
 * Keeps one random integer per behavior instance. GenerateRandomNumber draws it from the
 * Minimum/Maximum Value range, and four conditions compare it with a number typed as text. One
 * object may hold several instances, so each gets a unique name. Renaming through the Name
 * property updates the category of every property, action and condition, the event phrases that
 * point at the behavior, and same-named behaviors on objects of the same class.
 */
using UnityEngine;

public class KRandomBehavior : KBehavior {
	
	/// <summary>
	/// Set to -1 when running starts, so conditions checked before any generation compare against
	/// -1.
	/// </summary>
	private int randomNumber;
	
	public KRandomBehavior() {
		
	}
	
	override protected void BehaviorSetup() {
		behaviorName = "Random Number";		
		attributeMask = (
			 BehaviorAttribute.DragAndDrop
			|BehaviorAttribute.MultipleBehaviors
		);
		behaviorClassName = "KRandomBehavior";
		version = new int[]{2, 0, 0};
		
		AddCategoryIcon (behaviorClassName, "Behaviors/b_random.png");

		var uniqName = behaviorName;
		var index = 1;
		// The do-while starts at 1, so the first candidate is "Random Number1", then "Random
		// Number2", until no behavior on the object has that name.
		do {
			uniqName = behaviorName + index;
			index++;
		}
		while((GetComponent<KSceneObject>().GetBehaviorByName(uniqName) != null));


		KProperty name = new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_name", uniqName);
		name.multipleBehaviorSharedProperty = true;
		AddProperty("Name", name);
		// The defaults are floats even though the widget is Text. Typed edits arrive as strings
		// and are converted in PropertyUpdated.
		AddProperty("Minimum Value", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_min", 0f));
		AddProperty("Maximum Value", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_max", 10f));
		
		AddAction("GenerateRandomNumber", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_rand"));
		
		AddCondition ("LessThan", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_ls", null));
		AddCondition ("GreaterThan", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_gr", null));
		AddCondition ("EqualTo", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_eq", null));
		AddCondition ("NotEqualTo", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_neq", null));
	}
	
	override protected void RuntimeToggledLogic() {
		if(behaviorRunning) {
			randomNumber = -1;
		}
	}
	
	override public void PropertyUpdated(string propertyName) {
		switch(propertyName) {
			case "Name":
				var newName = GetProperty("Name").value as string;
				var prevName = behaviorName;
				// Runs only when the name differs from the current behaviorName. An unchanged name
				// does nothing.
				if (!newName.Equals(prevName)) {
					var uniqName = newName;
					// The typed name is tried first, then with 2, 3 and so on appended.
					var index = 2;
					while((GetComponent<KSceneObject>().GetBehaviorByName(uniqName) != null)) {
						uniqName = newName + index;
						index++;
					}
					behaviorName = uniqName;
					
					// Every registered entry takes the new name as its category, so the editor
					// groups them under it.
					foreach (var props in Properties.Values) {
						props.ChangeCategoryName(uniqName);
					}
					foreach (var props in Conditions.Values) {
						props.ChangeCategoryName(uniqName);
					}
					foreach (var props in Actions.Values) {
						props.ChangeCategoryName(uniqName);
					}

					
					var em = KEventManager.GetInstance();
					var sObj = (KSceneObject)this.ThisObject;
					if (em.Events != null)
					{
						foreach (var sent in em.Events) {
							foreach (var c in sent.GetBlocks()) {
								if (c.GetType() == typeof(KEventBlockPhrase)) {
									var b = (KEventBlockPhrase)c;
									// Only phrases on this object whose behavior and category
									// names both equal the old name are retargeted.
									if (b.subscribedObject == sObj)
										if (b.behaviorName == prevName && b.categoryName == prevName) {
											b.behaviorName = uniqName;
											b.categoryName = uniqName;
										}
								}
							}
						}
					}
					// Objects of the same class get the typed name, not the deduplicated one, so
					// each works out its own unique name.
					if (sObj.Class != null && sObj.Class != "None" && !string.IsNullOrEmpty(sObj.Class)) {
						var sameClassObjects = KBaseEnviromentManager.GetInstance().GetObjectClass(sObj.Class);
						foreach(var tmpSObj in sameClassObjects) {
							var b = tmpSObj.GetBehaviorByName(prevName);
							if (b != null) {
								tmpSObj.GetBehaviorByName(prevName).SetProperty("Name", newName);
							}
						}
					}

				}
			break;
			case "Maximum Value":
				if (GetProperty("Maximum Value").value.GetType() == typeof(string)) {
					var value = 0f;
					var valueStr = (string) GetProperty("Maximum Value").value;
					// Strips trailing '|' characters from the text entry. When the text parses, it
					// is stored back as a float; text that does not parse stays, and counts as 0.
					valueStr = valueStr.TrimEnd("|"[0]);
					if (float.TryParse(valueStr, out value)) {
						SetProperty("Maximum Value", value);
					}
				}
			break;
			case "Minimum Value":
				// The same conversion as for Maximum Value.
				if (GetProperty("Minimum Value").value.GetType() == typeof(string)) {
					var value = 0f;
					var valueStr = (string) GetProperty("Minimum Value").value;
					valueStr = valueStr.TrimEnd("|"[0]);
					if (float.TryParse(valueStr, out value)) {
						SetProperty("Minimum Value", value);
					}
				}
			break;
		}
	}

	
	/// <summary>
	/// When a bound does not parse, TryParse leaves it at 0.
	/// </summary>
	public void GenerateRandomNumber () {
		float min, max;
		float.TryParse(GetProperty("Minimum Value").value.ToString(), out min);
		float.TryParse(GetProperty("Maximum Value").value.ToString(), out max);
		// Moving the lower bound down by one and taking the ceiling makes the original minimum
		// reachable.
		min -= 1f;
		// With min 0 and max 10: min becomes -1 and the span is 11. A value of 0.5 gives ceil(4.5)
		// = 5, and 1 gives 10.
		this.randomNumber = Mathf.CeilToInt(min + Random.value * (max - min));
	}
	
	
	
	/// <summary>
	/// Text that does not parse makes this condition false.
	/// </summary>
	public bool LessThan(string rightValueStr) {
		float rightValue;
        if (float.TryParse(rightValueStr, out rightValue)) {
			return this.randomNumber < rightValue;
		}
		else {
			return false;
		}
	}
	public bool GreaterThan(string rightValueStr) {
		float rightValue;
		if (float.TryParse(rightValueStr, out rightValue)) {
			return this.randomNumber > rightValue;
		}
		else {
			return false;
		}
	}
	public bool EqualTo(string rightValueStr) {
		float rightValue;
		if (float.TryParse(rightValueStr, out rightValue)) {
			return this.randomNumber == rightValue;
		}
		else {
			return false;
		}
	}
	/// <summary>
	/// Returns false for unparsable text as well, so it is not the exact opposite of EqualTo.
	/// </summary>
	public bool NotEqualTo(string rightValueStr) {
		float rightValue;
		if (float.TryParse(rightValueStr, out rightValue)) {
			return !(this.randomNumber == rightValue);
		}
		else {
			return false;
		}
	}
	
}
