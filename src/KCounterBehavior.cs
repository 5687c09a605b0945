using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Counter behaviour holding one float "Value" that event sentences can set, add to, subtract from,
/// compare against and show as a label above the object.
/// </summary>
public class KCounterBehavior : KBehavior
{
    private KBaseBehavior baseBehavior;
    private GameObject displayObj;
    private TextMeshPro lbl;

    //MEMBER METHODS ==============================================================
    protected override void BehaviorSetup()
    {
        attributeMask = BehaviorAttribute.Singular | BehaviorAttribute.Unique;
        behaviorName = "Counter";
        behaviorClassName = "KCounterBehavior";
        version = new int[] { 2, 0, 0 };

        AddCategoryIcon(behaviorClassName, "Behaviors/b_count.png");

        // Picks the first free default name, starting at Counter1, so a second counter on the same
        // object does not collide with an existing one.
        string tempName = behaviorName;
        int tempNum = 1;
        do
        {
            tempName = behaviorName + tempNum;
            tempNum++;
        }
        while (GetComponent<KSceneObject>().GetBehaviorByName(tempName) != null);

        KProperty name = new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_name", tempName);
        // Marked as shared so every counter on the object exposes its own Name under the same
        // property key.
        name.multipleBehaviorSharedProperty = true;
        AddProperty("Name", name);
        AddProperty("Value", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_value", "0"));
        AddAction("SetValue", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_set_value", "0"));
        AddProperty("Display Value", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_display_value", false));
        AddAction("SetDisplay", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_display_value", false));
        AddCondition("LessThan", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_ls", null));
        AddCondition("GreaterThan", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_gr", null));
        AddCondition("EqualTo", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_eq", null));
        AddCondition("NotEqualTo", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_neq", null));

        AddAction("Add", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_add", null));
        AddAction("Subtract", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_sub", null));
        AddProperty("Font Size", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_font_size", .75f));

        // The label is counter-scaled against this parent's scale, so it follows every rescale of
        // the base object.
        baseBehavior = transform.GetComponentInParent<KBaseBehavior>();
        if (baseBehavior != null)
        {
            baseBehavior.onRescale += Rescale;
        }
    }

    public override void PropertyUpdated(string propertyName)
    {
        switch (propertyName)
        {
            case "Name":
                String newName = GetProperty("Name").value as String;
                String oldName = behaviorName;

                // On setup the stored name equals the behaviour name, so only a real rename goes
                // through the renaming below.
                if (!newName.Equals(oldName)) // would mean we are fxn on init
                {
                    //find unique names
                    String uniqueName = newName;
                    // Suffixes start at 2, so renaming to "Score" when that name is taken gives
                    // "Score2", then "Score3".
                    int tempNum = 2;
                    while (GetComponent<KSceneObject>().GetBehaviorByName(uniqueName) != null)
                    {
                        uniqueName = newName + tempNum;
                        tempNum++;
                    }
                    //update my behavior name
                    behaviorName = uniqueName;

                    //update my props
                    foreach (KProperty p in Properties.Values)
                    {
                        // Every property, condition and action is filed under the behaviour name
                        // as its category, so all three must move to the new name together.
                        p.ChangeCategoryName(uniqueName);
                    }
                    foreach (KProperty p in Conditions.Values)
                    {
                        p.ChangeCategoryName(uniqueName);
                    }
                    foreach (KProperty p in Actions.Values)
                    {
                        p.ChangeCategoryName(uniqueName);
                    }

                    //update event blocks
                    KEventManager em = KEventManager.GetInstance();
                    KSceneObject thisSceneObject = (KSceneObject)ThisObject;
                    if (em.Events != null)
                    {
                        foreach (KEventSentence e in em.Events)
                        {
                            foreach (KEventBlock block in e.GetBlocks())
                            {
                                if (block.GetType() == typeof(KEventBlockPhrase))
                                {
                                    KEventBlockPhrase b = (KEventBlockPhrase)block;
                                    // Only phrases bound to this object and naming the old
                                    // behaviour as both behaviour and category are repointed;
                                    // phrases on other objects are left alone.
                                    if ((b.subscribedObject == thisSceneObject) && (b.behaviorName == oldName) && (b.categoryName == oldName))
                                    {
                                        b.behaviorName = uniqueName;
                                        b.categoryName = uniqueName;
                                    }
                                }
                            }
                        }
                    }

                    //update the class stuff
                    if (thisSceneObject.Class != null && thisSceneObject.Class != "None" && !String.IsNullOrEmpty(thisSceneObject.Class))
                    {
                        List<KSceneObject> classList = KBaseEnviromentManager.GetInstance().GetObjectClass(thisSceneObject.Class);
                        if (classList != null)
                        {
                            foreach (KSceneObject o in KBaseEnviromentManager.GetInstance().GetObjectClass(thisSceneObject.Class))
                            {
                                KBehavior foundBehavior = o.GetBehaviorByName(oldName);
                                if(foundBehavior != null) 
                                {
                                    // Objects of the same class get the requested name, not the
                                    // suffixed one, so each resolves its own clash by its own
                                    // lookup.
                                    o.GetBehaviorByName(oldName).SetProperty("Name", newName);
                                }
                            }
                        }
                    }
                }
                break;
            case "Value":
                // Text typed into the Value field is parsed and stored back as a float. Text that
                // does not parse stays a string, which the comparisons and arithmetic below count
                // as 0.
                if (GetProperty("Value").value.GetType() == typeof(String))
                {
                    float num;
                    string val = (string)GetProperty("Value").value;
                    if (float.TryParse(val, out num))
                    {
                        SetProperty("Value", num);
                    }
                }
                break;
        }
    }

    private void OnDisable()
    {
        if (displayObj != null)
        {
            baseBehavior.onRescale -= Rescale;
            UnityEngine.Object.Destroy(displayObj);
        }
    }

    protected override void OnBehaviorRemoved()
    {
        // Setup subscribed Rescale whether or not a label was ever shown.
        if (baseBehavior != null)
        {
            baseBehavior.onRescale -= Rescale;
        }
    }

    protected override void RuntimeToggledLogic()
    {
        if (!behaviorRunning)
        {
            if (displayObj != null)
            {
                UnityEngine.Object.Destroy(displayObj);
            }
        }
        else
        {
            // Turning the behaviour on re-applies the stored value, which also builds the label
            // when Display Value is set.
            SetValue(GetProperty("Value").value.ToString());
        }
    }

    private void DisplayValue(string val)
    {
        // Nothing is drawn while Display Value is false, and an existing label is left as it is.
        if ((bool)GetProperty("Display Value").value)
        {
            if (displayObj != null)
            {
                lbl.text = string.Format("{0}:{1}", behaviorName, val);
            }
            else
            {
                displayObj = UnityEngine.Object.Instantiate(Resources.Load("Editor Prefabs/Label")) as GameObject;
                displayObj.layer = 0;
                displayObj.transform.SetParent(gameObject.transform);

                float fontSize;
                // If the font size does not parse, TryParse leaves it at 0.
                float.TryParse(GetProperty("Font Size").value.ToString(), out fontSize);

                lbl = displayObj.GetComponent<TextMeshPro>();
                lbl.fontSize = fontSize;
                lbl.text = string.Format("{0}:{1}", behaviorName, val);
            }
            // Rescale runs after lbl is assigned, because it does nothing while lbl is null.
            Rescale();
            displayObj.transform.localPosition = new Vector3(0, (0.4f), 0);
            displayObj.transform.eulerAngles = new Vector3(0f, 0, 0f);

            StartCoroutine(OrientateDisplay(displayObj));
        }
    }



    /// <summary>
    /// Rescales the display value message
    /// </summary>
    private void Rescale()
    {
        if(lbl != null)
        {
            // Dividing by the parent's scale keeps the label its own size; with a parent scale of
            // (2, 0.5) the label is scaled by (0.5, 2).
            lbl.transform.localScale = new Vector3(1f / baseBehavior.transform.localScale.x, 1f / baseBehavior.transform.localScale.y, 1f);
        }
    }

    private IEnumerator OrientateDisplay(GameObject displayObj)
    {
        // Runs until the label is destroyed, resetting its world rotation every frame so the text
        // stays level while the object turns.
        while (displayObj != null)
        {
            displayObj.transform.eulerAngles = new Vector3(0, 0, 0f);
            yield return null;
        }
    }

    private IEnumerator RemoveDisplay(GameObject displayObj)
    {
        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Compares the value count against the set number for less than
    /// </summary>
    /// <param name="rightValueStr">The number the control value will be checked against</param>
    /// <returns>when 'value condition is true'</returns>
    public bool LessThan(string rightValueStr)
    {
        float num;
        // A Value that does not parse counts as 0.
        float controlValue;
        float.TryParse(this.GetProperty("Value").value.ToString(), out controlValue);

        if (float.TryParse(rightValueStr, out num))
        {
            return (controlValue < num);
        }

        // Text that does not parse always makes the comparison false.
        return false;
    }

    /// <summary>
    /// Compares the value count against the set number for greater than
    /// </summary>
    /// <param name="rightValueStr">The number the control value will be checked against</param>
    /// <returns>when 'value condition is true'</returns>
    public bool GreaterThan(string rightValueStr)
    {
        float num;
        float controlValue;
        float.TryParse(this.GetProperty("Value").value.ToString(), out controlValue);
        if (float.TryParse(rightValueStr, out num))
        {
            return (controlValue > num);
        }

        return false;
    }

    /// <summary>
    /// Compares the value count against the set number for equal to
    /// </summary>
    /// <param name="rightValueStr">The number the control value will be checked against</param>
    /// <returns>when 'value condition is true'</returns>
    public bool EqualTo(string rightValueStr)
    {
        float num;
        float controlValue;
        float.TryParse(this.GetProperty("Value").value.ToString(), out controlValue);

        if (float.TryParse(rightValueStr, out num))
        {
            // This is an exact float comparison, so a value built up by repeated fractional adds
            // may never equal the typed number.
            return (controlValue == num);
        }

        return false;
    }

    /// <summary>
    /// Compares the value count against the set number for not equal to
    /// </summary>
    /// <param name="rightValueStr">The number the control value will be checked against</param>
    /// <returns>when 'value condition is true'</returns>
    public bool NotEqualTo(string rightValueStr)
    {
        float num;
        float controlValue;
        float.TryParse(this.GetProperty("Value").value.ToString(), out controlValue);

        if (float.TryParse(rightValueStr, out num))
        {
            return (controlValue != num);
        }

        // Text that does not parse yields false here as well, not true.
        return false;
    }

    /// <summary>
    /// Adds a number to the count variable
    /// </summary>
    /// <param name="rightValueStr">The number to add</param>
    public void Add(string rightValueStr)
    {
        float num;
        float controlValue;
        float.TryParse(this.GetProperty("Value").value.ToString(), out controlValue);
        // val stays the current value when the amount does not parse, and the stored value is then
        // left unchanged.
        float val = controlValue;
        if (float.TryParse(rightValueStr, out num))
        {
            val = controlValue + num;
            SetProperty("Value", val);
        }

        DisplayValue(val.ToString());
    }

    /// <summary>
    /// Subtracts a number to the count variable
    /// </summary>
    /// <param name="rightValueStr">The number to subtract</param>
    public void Subtract(string rightValueStr)
    {
        float num;
        float controlValue;
        float.TryParse(this.GetProperty("Value").value.ToString(), out controlValue);

        float val = controlValue;
        if (float.TryParse(rightValueStr, out num))
        {
            val = controlValue - num;
            SetProperty("Value", val);
        }

        DisplayValue(val.ToString());
    }

    /// <summary>
    /// Sets the value property to the passed in value
    /// </summary>
    /// <param name="rightValueStr">The number to set the 'value' to</param>
    public void SetValue(string rightValueStr)
    {
        float num;

        if (float.TryParse(rightValueStr, out num))
        {
            SetProperty("Value", num);
        }

        // The label shows the raw text passed in, even when it did not parse as a number.
        DisplayValue(rightValueStr);

    }

    /// <summary>
    /// Sets the display property to the passed in value
    /// </summary>
    /// <param name="val">The boolean to set 'display vale' to</param>
    public void SetDisplay(bool val)
    {
        SetProperty("Display Value", val);
    }
}
