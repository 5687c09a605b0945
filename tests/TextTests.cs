/*
 * Each test builds a project with ProjectJson's static helpers and runs it through Run with a
 * frame count and optional key or mouse input. It then reads the TextMeshPro text, colours and
 * sorting orders of the shown objects, and the values that their behaviours store. PressSpace puts
 * Space down at frame 10 and up at 11, and Space() is the System KeyDown condition that it fires.
 * Most tests add a second rule whose two conditions check the values the first one changed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static ProjectJson;

/// <summary>Labels, score label and bar, timer, counter, random number and text input.</summary>
public class TextTests
{
    static readonly string[] PressSpace = { "10 keydown Space", "11 keyup Space" };
    static string Space() { return Condition("System", "System", "KeyDown", KeyCode.Space); }
    /// <summary>
    /// Finds the first scene object of that name with GameObject.Find and takes its component of
    /// type T; a missing object ends in a null reference.
    /// </summary>
    static T Of<T>(string name) where T : Component { return GameObject.Find(name).GetComponent<T>(); }
    /// <summary>
    /// Reads the value a behaviour stores for the property, which can differ from what is shown, as
    /// with the font.
    /// </summary>
    static object Prop<T>(string name, string property) where T : KBehavior { return Of<T>(name).GetProperty(property).value; }

    [Fact]
    public void LabelShowsItsTextAndItsActionsChangeHowItLooks()
    {
        // Space is seen from frame 11. All nine Title actions run in that frame, and from then on
        // the second rule appends "b" in each of frames 11 to 14.
        Run(Project(new[] {
            Object("Title", Vector3.zero, Behavior("KLabelBehavior", "Label", "Text", "Hello", "Font Size", 10, "Max Width", 50f)),
            Object("Note", Vector3.up, Behavior("KLabelBehavior", "Label", "Text", "a")) },
            Rule(new[] { Space() },
                Action("Title", "Label", "SetText", "Hi"), Action("Title", "Label", "SetColor", Color.red),
                Action("Title", "Label", "SetOpacity", 50f), Action("Title", "Label", "SetFontSize", 20f),
                Action("Title", "Label", "SetAlignment", "Left"), Action("Title", "Label", "SetDepthIndex", "70"),
                Action("Title", "Label", "SetMultipleLines", false), Action("Title", "Label", "SetFont", "Serif"),
                Action("Title", "Label", "SetMaxWidth", 5f)),
            Rule(new[] { Condition("Title", "Label", "TextEqualTo", "Hi") }, Action("Note", "Label", "AppendText", "b"))), 14, PressSpace);

        var title = Of<TextMeshPro>("Title");
        Assert.Equal("Hi", title.text);
        // SetColor colours the top of the gradient and leaves the bottom black, and opacity 50
        // gives both an alpha of 0.5.
        Assert.Equal(new Color(1, 0, 0, 0.5f), title.colorGradient.topLeft);
        Assert.Equal(new Color(0, 0, 0, 0.5f), title.colorGradient.bottomLeft);
        // Font size 20 shows as 2, a tenth of the saved number.
        Assert.Equal(2f, title.fontSize);
        Assert.Equal(TextAlignmentOptions.Left, title.alignment);
        Assert.Equal(70, title.sortingOrder);
        // The one font is shown whatever font name is stored.
        Assert.Equal("Default", title.font.name);
        Assert.Equal("Serif", Prop<KLabelBehavior>("Title", "Font"));
        Assert.Equal(false, Prop<KLabelBehavior>("Title", "Multiple Lines"));
        Assert.Equal(10f, Prop<KLabelBehavior>("Title", "Max Width"));
        Assert.Equal("abbbb", Of<TextMeshPro>("Note").text);
        Assert.Contains("Note pos=(0, 1) angle=0 scale=(1, 1) shown text=\"abbbb\"", ExampleScene.Describe());
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void ScoreLabelAddsAndComparesItsValueAndIgnoresAmountsThatAreNoNumber()
    {
        // Score goes 3 + 5 = 8, and "five" changes nothing. Best goes 9 − 4 = 5, and its font size
        // of 10 shows as 1.
        Run(Project(new[] {
            Object("Score", Vector3.zero, Behavior("KScoreLabelBehavior", "Score Label", "Value", "3")),
            Object("Best", Vector3.up, Behavior("KScoreLabelBehavior", "Score Label", "Value", "9")) },
            Rule(new[] { Space() }, Action("Score", "Score Label", "Add", "5"), Action("Score", "Score Label", "Add", "five"),
                Action("Best", "Score Label", "Subtract", "4"), Action("Best", "Score Label", "SetFontSize", 10f)),
            Rule(new[] { Condition("Score", "Score Label", "GreaterThan", "7"), Condition("Best", "Score Label", "EqualTo", "5") },
                Action("Score", "Score Label", "SetColor2", Color.blue))), 14, PressSpace);

        var score = Of<TextMeshPro>("Score");
        Assert.Equal("8", score.text);
        Assert.Equal("Default", score.font.name);
        // Once Score passes 7 and Best equals 5, SetColor2 colours the bottom of Score's gradient
        // blue.
        Assert.Equal(Color.blue, score.colorGradient.bottomLeft);
        Assert.Equal("5", Of<TextMeshPro>("Best").text);
        Assert.Equal(1f, Of<TextMeshPro>("Best").fontSize);
        Assert.Empty(EngineLoop.Errors);
    }

    static float FillX(string name)
    {
        Transform fill = GameObject.Find(name).transform.Find("Progress Bar/Bar/Fill");
        // The fill's x in the space of the object tagged Root, less the object's own x, which
        // gives the fill's offset from its object. With the default range a full bar gives 0 and
        // each missing tenth gives −0.1, so 5 gives −0.5.
        return GameObject.FindGameObjectWithTag("Root").transform.InverseTransformPoint(fill.position).x - GameObject.Find(name).transform.localPosition.x;
    }

    [Fact]
    public void ScoreBarFillFollowsItsValueClampedToTheMaximum()
    {
        // Health starts at 5 and Fuel at 8. After Space, Health is set to 12 and kept at the
        // maximum of 10, and Fuel drops to 6.
        Run(Project(new[] {
            Object("Health", Vector3.zero, Behavior("KScoreBarBehavior", "Score Bar", "Value", "5")),
            Object("Fuel", Vector3.up, Behavior("KScoreBarBehavior", "Score Bar", "Value", "8")) },
            Rule(new[] { Space() }, Action("Health", "Score Bar", "SetValue", "12"), Action("Health", "Score Bar", "SetColor", Color.red),
                Action("Health", "Score Bar", "SetOpacity", 40f), Action("Fuel", "Score Bar", "Subtract", "2")),
            Rule(new[] { Condition("Health", "Score Bar", "EqualTo", "10"), Condition("Fuel", "Score Bar", "LessThan", "7") },
                Action("Fuel", "Score Bar", "SetDepthIndex", "80"))), 5);

        Assert.Equal(-0.5f, FillX("Health"), 4);
        Assert.Equal(-0.2f, FillX("Fuel"), 4);
        ExampleScene.Run(14, PressSpace);
        Assert.Equal(10f, Prop<KScoreBarBehavior>("Health", "Value"));
        // The clamped value of 10 fills the bar: offset 0.
        Assert.Equal(0f, FillX("Health"), 4);
        Assert.Equal(Color.red, GameObject.Find("Health").transform.Find("Progress Bar/Bar/Fill").GetComponent<Image>().color);
        Assert.Equal(0.4f, GameObject.Find("Health").transform.Find("Progress Bar/Bar").GetComponent<CanvasGroup>().alpha);
        // Fuel at 6 gives −0.4, and both conditions then hold, so its canvas takes depth 80.
        Assert.Equal(-0.4f, FillX("Fuel"), 4);
        Assert.Equal(80, GameObject.Find("Fuel").transform.Find("Progress Bar").GetComponent<Canvas>().sortingOrder);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void ScoreBarFillCountsFromItsMinimum()
    {
        // A range of 2 to 12 with value 7 is half full: (7 − 2) / (12 − 2) = 0.5, so the offset is
        // −0.5.
        Run(Project(new[] { Object("Fuel", Vector3.zero,
            Behavior("KScoreBarBehavior", "Score Bar", "Min Value", "2", "Max Value", "12", "Value", "7")) }), 3);

        Assert.Equal(-0.5f, FillX("Fuel"), 4);
    }

    [Fact]
    public void TimerLabelCountsUpWhileActiveAndIsSetResetAndToggledByRules()
    {
        // Clock starts at 1 second and runs, while Lap starts stopped. Space stops Clock, and sets
        // Lap to 3603 and starts it.
        Run(Project(new[] {
            Object("Clock", Vector3.zero, Behavior("KTimerLabelBehavior", "Timer Label", "Value", "1")),
            Object("Lap", Vector3.up, Behavior("KTimerLabelBehavior", "Timer Label", "Active", false)) },
            Rule(new[] { Space() }, Action("Clock", "Timer Label", "ToggleTimer"), Action("Lap", "Timer Label", "SetTimer", "3603"),
                Action("Lap", "Timer Label", "ToggleTimer")),
            Rule(new[] { Condition("Clock", "Timer Label", "GreaterThan", "1"), Condition("Lap", "Timer Label", "LessThan", "1") },
                Action("Lap", "Timer Label", "SetColor", Color.red))), 10, PressSpace);

        var clock = Of<TextMeshPro>("Clock");
        // The text is whole seconds, a colon and three digits; Clock shows 1 and a fraction when
        // stopped.
        Assert.Matches(@"^01:[0-9]{3}$", clock.text);
        Assert.Equal("Default", clock.font.name);
        string stopped = clock.text;
        // Lap read 0 while stopped and Clock passed 1, so Lap turned red.
        Assert.Equal(Color.red, Of<TextMeshPro>("Lap").colorGradient.topLeft);
        ExampleScene.Run(6);
        // Six more frames leave Clock unchanged while Lap counts on; the pattern allows one
        // thousandth either side of 200.
        Assert.Equal(stopped, clock.text);
        Assert.Matches("^3603:(199|200)$", Of<TextMeshPro>("Lap").text);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void CounterAddsUpToARuleLimitAndShowsItsValueAboveTheObject()
    {
        // Coins rises 1 a frame while below 3. From the frame it reaches 3, Lives drops 1 a frame
        // until it is 2: 5, 4, 3, 2.
        Run(Project(new[] {
            Object("Coins", Vector3.zero, Behavior("KCounterBehavior", "Counter1", "Display Value", true)),
            Object("Lives", Vector3.up, Behavior("KCounterBehavior", "Counter1", "Value", "5")) },
            Rule(new[] { Condition("Coins", "Counter1", "LessThan", "3") }, Action("Coins", "Counter1", "Add", "1")),
            Rule(new[] { Condition("Coins", "Counter1", "EqualTo", "3"), Condition("Lives", "Counter1", "NotEqualTo", "2") },
                Action("Lives", "Counter1", "Subtract", "1"))), 10);

        Assert.Equal(3f, Prop<KCounterBehavior>("Coins", "Value"));
        Assert.Equal(2f, Prop<KCounterBehavior>("Lives", "Value"));
        // Display Value adds a Label child 0.4 above the object with "name:value"; Lives has none.
        Assert.Contains("Coins pos=(0, 0) angle=0 scale=(1, 1)\n  Label pos=(0, 0.4) angle=0 scale=(1, 1) shown text=\"Counter1:3\"", ExampleScene.Describe());
        Assert.Null(GameObject.Find("Lives").transform.Find("Label"));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void CounterLabelKeepsTheValueWhenTheAmountIsNoNumber()
    {
        Run(Project(new[] { Object("Coins", Vector3.zero, Behavior("KCounterBehavior", "Counter1", "Value", "4", "Display Value", true)) },
            Rule(new[] { Space() }, Action("Coins", "Counter1", "Add", "lots"), Action("Coins", "Counter1", "Subtract", "many"))), 14, PressSpace);

        // Neither "lots" nor "many" is a number, so the value and its label stay at 4.
        Assert.Equal(4f, Prop<KCounterBehavior>("Coins", "Value"));
        Assert.Equal("Counter1:4", GameObject.Find("Coins").transform.Find("Label").GetComponent<TextMeshPro>().text);
    }

    [Fact]
    public void RandomNumberIsMinusOneUntilGeneratedThenWithinItsBounds()
    {
        // Min and max are both 5, so generating can only give 5. Before Space the value is −1,
        // which passes LessThan 0 and NotEqualTo −2.
        Run(Project(new[] {
            Object("Dice", Vector3.zero, Behavior("KRandomBehavior", "Random Number1", "Minimum Value", "5", "Maximum Value", "5")),
            Object("Msg", Vector3.up, Behavior("KLabelBehavior", "Label", "Text", "")) },
            Rule(new[] { Space() }, Action("Dice", "Random Number1", "GenerateRandomNumber")),
            Rule(new[] { Condition("Dice", "Random Number1", "LessThan", "0"), Condition("Dice", "Random Number1", "NotEqualTo", "-2") },
                Action("Msg", "Label", "SetText", "unset")),
            Rule(new[] { Condition("Dice", "Random Number1", "EqualTo", "5"), Condition("Dice", "Random Number1", "GreaterThan", "4") },
                Action("Msg", "Label", "SetText", "five"))), 5);

        Assert.Equal("unset", Of<TextMeshPro>("Msg").text);
        ExampleScene.Run(14, PressSpace);
        Assert.Equal("five", Of<TextMeshPro>("Msg").text);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void NumberFieldsTakeTextThatIsNoNumberAsZero()
    {
        // Text that is not a number counts as 0. Health "" gets 3 added once, Coins "many" gets 2,
        // and Dice with low "low" and high 0 starts at −1 and generates 0. Clock's SetTimer "soon"
        // sets it to 0.
        Run(Project(new[] {
            Object("Health", Vector3.zero, Behavior("KScoreBarBehavior", "Score Bar", "Value", "")),
            Object("Clock", Vector3.up, Behavior("KTimerLabelBehavior", "Timer Label", "Value", "2")),
            Object("Coins", -Vector3.up, Behavior("KCounterBehavior", "Counter1", "Value", "many")),
            Object("Dice", -Vector3.right, Behavior("KRandomBehavior", "Random Number1", "Minimum Value", "low", "Maximum Value", "0")),
            Object("Msg", Vector3.right, Behavior("KLabelBehavior", "Label", "Text", "")) },
            Rule(new[] { Condition("Health", "Score Bar", "LessThan", "1") }, Action("Health", "Score Bar", "Add", "3")),
            Rule(new[] { Space() }, Action("Clock", "Timer Label", "SetTimer", "soon")),
            Rule(new[] { Condition("System", "System", "KeyDown", KeyCode.R) }, Action("Clock", "Timer Label", "ResetTimer")),
            Rule(new[] { Condition("Coins", "Counter1", "LessThan", "1") }, Action("Coins", "Counter1", "Add", "2")),
            Rule(new[] { Condition("Dice", "Random Number1", "LessThan", "0") }, Action("Dice", "Random Number1", "GenerateRandomNumber")),
            Rule(new[] { Condition("Dice", "Random Number1", "EqualTo", "0") }, Action("Msg", "Label", "SetText", "zero"))),
            13, PressSpace);

        Assert.Matches("^00:", Of<TextMeshPro>("Clock").text);
        ExampleScene.Run(3, new[] { "1 keydown R", "2 keyup R" });
        // R resets Clock, and two frames later it shows well under a second.
        Assert.Matches("^00:0[0-9]{2}$", Of<TextMeshPro>("Clock").text);
        Assert.Equal(3f, Prop<KScoreBarBehavior>("Health", "Value"));
        // Health at 3 of 10 leaves the fill 0.7 short: −0.7.
        Assert.Equal(-0.7f, FillX("Health"), 4);
        Assert.Equal(2f, Prop<KCounterBehavior>("Coins", "Value"));
        Assert.Equal("zero", Of<TextMeshPro>("Msg").text);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void TextInputTakesTypedTextWhilePressedAndRulesReadIt()
    {
        // The Name field is 0.5 above the centre: 144 pixels on a 720-pixel screen that shows 2.5 units.
        Run(Project(new[] {
            Object("Name", new Vector3(0, 0.5f, 0), Behavior("KTextInputBehavior", "Text Input", "Value", "")),
            Object("Other", new Vector3(0, -0.5f, 0), Behavior("KTextInputBehavior", "Text Input")),
            Object("Ui", Behavior("KBaseBehavior", "Base", "Position", new Vector3(0.5f, 0, 0), "Layer", "User Interface"),
                Behavior("KTextInputBehavior", "Text Input", "Value", "")) },
            Rule(new[] { Condition("Name", "Text Input", "TextSameAs", "Ab1"), Condition("Other", "Text Input", "TextDifferentThan", "x") },
                Action("Other", "Text Input", "SetText", "seen"), Action("Other", "Text Input", "AppendText", "!"),
                Action("Other", "Text Input", "SetDepthIndex", "front"), Action("Name", "Text Input", "SetDepthIndex", "60"))),
            23, "3 keydown Z", "4 keyup Z", "5 mousedown 640 504", "6 mouseup 640 504",
            "8 keydown LeftShift", "8 keydown A", "9 keyup A", "9 keyup LeftShift", "10 keydown B", "11 keyup B",
            "12 keydown C", "13 keyup C", "14 keydown Backspace", "15 keyup Backspace", "16 keydown Alpha1", "17 keyup Alpha1",
            "18 mousedown 784 360", "19 mouseup 784 360", "20 keydown Alpha2", "21 keyup Alpha2");

        // Z at frame 3 lands in no field, since none has been clicked yet. The click at (640, 504)
        // selects Name, then Shift+A, B, C, Backspace and 1 type "Ab1". The click at (784, 360),
        // 0.5 right of centre, selects Ui, and 2 goes there.
        Assert.Equal("Ab1", Prop<KTextInputBehavior>("Name", "Value"));
        // Name reads "Ab1", and Other, which has no saved value, is not "x", so the rule sets
        // Other to "seen" and appends "!".
        Assert.Equal("seen!", Prop<KTextInputBehavior>("Other", "Value"));
        Assert.Equal("2", Prop<KTextInputBehavior>("Ui", "Value"));
        Assert.Contains("Text pos=(0, -0.5) angle=0 scale=(1, 1) shown text=\"seen!\"", ExampleScene.Describe());
        Assert.Equal(60, GameObject.Find("Name").transform.Find("Text Input").GetComponent<Canvas>().sortingOrder);
        // Other's unreadable index "front" leaves its canvas at 50, while Name takes 60.
        Assert.Equal(50, GameObject.Find("Other").transform.Find("Text Input").GetComponent<Canvas>().sortingOrder);
        Assert.Empty(EngineLoop.Errors);
    }
}
