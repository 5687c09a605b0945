/*
 * Adds an editable TextMeshPro input field to a scene object, built from a prefab inside a child
 * canvas, and keeps its text in the Value property. Edits made in the field pass through
 * RefreshValue into Value, and changes to Value are written back to the field in PropertyUpdated.
 * The field and its raycaster are active only while the behavior runs, and the object's own
 * collider is off during that time. Depth Index sets the canvas sorting order. SetText, AppendText
 * and both text conditions all work through Value.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class KTextInputBehavior : KBehavior
{
    GameObject textInputGO;
    TMP_InputField textInput;

    protected override void BehaviorSetup()
    {
        attributeMask = BehaviorAttribute.ObjectBase;

        behaviorName = "Text Input";
        behaviorClassName = "KTextInputBehavior";
        version = new int[] { 2, 0, 0 };

        AddCategoryIcon("Appearance", "Behaviors/Appearance.png");
        AddCategoryIcon(behaviorName, "GUIElements/B_Input.png");
        AddCategoryIcon("Position", "Behaviors/Position.png");


        // An existing Text Input child is reused, so running setup again doesn't build a second
        // field.
        if (transform.Find("Text Input") == null)
        {
            textInputGO = Instantiate(Resources.Load("Objects/2d Scene/CanvasInpuField")) as GameObject;
            textInputGO.transform.parent = gameObject.transform;
            textInputGO.layer = gameObject.layer;
            textInputGO.transform.localScale = new Vector3(1f, 1f, 1f);
            textInputGO.transform.localPosition = new Vector3(0f, 0f, 0f);
            textInputGO.transform.localRotation = Quaternion.identity;
            textInputGO.name = "Text Input";
            // Raycasting stays off until running starts; RuntimeToggledLogic switches it.
            textInputGO.GetComponent<GraphicRaycaster>().enabled = false;
        }
        else
        {
            textInputGO =  transform.Find("Text Input").gameObject;
        }

        textInput = textInputGO.GetComponentInChildren<TMP_InputField>(true);
        // Clearing the listeners first keeps repeated setup from attaching RefreshValue more than
        // once.
        textInput.onValueChanged.RemoveAllListeners();
        textInput.interactable = false;
        textInput.onValueChanged.AddListener(RefreshValue);

        KBaseBehavior baseBehavior = gameObject.GetComponent<KBaseBehavior>();

        // Object should have a layer and if it does we will set this cavnas to the correct camera.  Assume high performance on all platforms for this.
        if (baseBehavior.GetProperty("Layer") != null)
        {
            string layer = (string)baseBehavior.GetProperty("Layer").value;
            if (layer.Equals("User Interface"))
            {
                // On the User Interface layer the canvas uses the camera on this object's parent;
                // any other layer uses the main camera.
                textInputGO.GetComponent<Canvas>().worldCamera = transform.parent.GetComponent<Camera>();
            }
            else
            {
                textInputGO.GetComponent<Canvas>().worldCamera = Camera.main;
            }
        }

        // A BoxCollider2D is ensured because RuntimeToggledLogic switches the object's collider on
        // and off.
        BoxCollider2D boxCollider = gameObject.GetComponent<BoxCollider2D>();
        if (boxCollider == null)
        {
            boxCollider = gameObject.AddComponent<BoxCollider2D>();
        }

        // With no canvas among the children, inactive ones included, the field is taken from the
        // first child of textInputGO and wired again.
        if (gameObject.GetComponentInChildren<Canvas>(true) == null)
        {
            textInput = textInputGO.transform.GetChild(0).GetComponent<TMP_InputField>();
            textInput.interactable = false;
            textInput.onValueChanged.AddListener(RefreshValue);
        }
        else
        {
            textInput = textInputGO.GetComponentInChildren<TMP_InputField>(true);
        }

        foreach (Transform t in textInput.transform)
        {
            if (t.name.ToLower().Contains("caret"))
            {
                // Caret children are squashed to a hundredth of their width.
                t.localScale = new Vector3(0.01f, 1f, 1f);
            }
        }

            // Value starts as the behavior name, Text Input.
            AddProperty("Value", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_value", behaviorName));

        // Depth Index defaults to 50, in the middle of the 0 to 100 range that PropertyUpdated
        // clamps to.
        KProperty depth = new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", 50);
        depth.showInInspector = false;
        AddProperty("Depth Index", depth);

        AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", 50));
        AddAction("SetText", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_set_text"));
        AddAction("AppendText", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_app_text"));

        AddCondition("TextSameAs", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_text_eq"));
        AddCondition("TextDifferentThan", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_text_neq"));

        // Every descendant, including the field just built, takes this object's layer.
        foreach (Transform t in gameObject.GetComponentsInChildren<Transform>(true))
        {
            t.gameObject.layer = gameObject.layer;
        }
    }

    private void RefreshValue(string text)
    {
        string stripCursor = text;
        // Only one trailing bar is dropped: abc| becomes abc, and a|| becomes a|.
        if (stripCursor.EndsWith("|"))
            stripCursor = stripCursor.Substring(0, stripCursor.Length - 1);

        SetProperty("Value", stripCursor);
    }

    protected override void RuntimeToggledLogic()
    {
        // Running hands input to the UI: the object's collider goes off, and the raycaster and
        // field come on. Stopping reverses this and also takes focus away from the field.
        if (behaviorRunning)
        {
            // Turn off collider and enable raycast in UI
            GetComponent<Collider2D>().enabled = false;
            textInputGO.GetComponent<GraphicRaycaster>().enabled = true;

            textInput.interactable = true;
        }
        else
        {
            GetComponent<Collider2D>().enabled = true;
            textInputGO.GetComponent<GraphicRaycaster>().enabled = false;

            textInput.interactable = false;
            textInput.DeactivateInputField();
        }
    }

    public override void PropertyUpdated(string propertyName)
    {
        // Updates are ignored while the object is inactive in the hierarchy.
        if (!gameObject.activeInHierarchy)
            return;

        switch (propertyName)
        {
            case "Value":
                textInput.text = (string)GetProperty("Value").value;
                break;
            case "Depth Index":
                int depth;

                // If this is not a number, we can't do anything
                if (!int.TryParse(GetProperty("Depth Index").value.ToString(), out depth))
                    return;

                // Clamp between range
                depth = depth > 100 ? 100 : depth;
                depth = depth < 0 ? 0 : depth;

                KBaseBehavior baseBehavior = gameObject.GetComponent<KBaseBehavior>();

                // Object should have a layer and if it does we will set this cavnas to the correct camera.  Assume high performance on all platforms for this.
                if (baseBehavior.GetProperty("Layer") != null)
                {
                    string layer = (string)baseBehavior.GetProperty("Layer").value;
                    if (layer.Equals("Background"))
                    {
                        // Background objects sort far below the rest: a depth of 30 becomes -970,
                        // and any value over 100 is first cut to 100.
                        depth -= 1000;
                    }
                }

                textInputGO.GetComponent<Canvas>().sortingOrder = depth;
                break;
        }
    }

    #region Actions
    public void SetText(string text)
    {
        SetProperty("Value", text);
    }

    public void AppendText(string text)
    {
        // Appends to the stored Value, so ab plus c gives abc.
        string s = (string)GetProperty("Value").value;
        SetProperty("Value", s + text);
    }

    /// <summary>
    /// Depth is passed as text; PropertyUpdated parses it and ignores anything that isn't an
    /// integer.
    /// </summary>
    public void SetDepthIndex(string s)
    {
        SetProperty("Depth Index", s);
    }
    #endregion

    #region Conditions
    public bool TextSameAs(string s)
    {
        // The comparison is ordinal and case-sensitive, so Abc does not match abc.
        return ((string)GetProperty("Value").value).Equals(s);
    }

    public bool TextDifferentThan(string s)
    {
        return !((string)GetProperty("Value").value).Equals(s);
    }
    #endregion
}
