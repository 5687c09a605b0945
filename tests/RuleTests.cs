/*
 * Each test builds a project as JSON through ProjectJson and the helpers here, loads it into
 * ExampleScene and runs it for a number of frames with scripted input given as "frame event key"
 * or "frame event x y". It then checks positions, angles, scales, clone counts and the rule list
 * that KEventManager holds. Some tests add rules or call manager methods such as Stop,
 * DuplicateObject and OnSendForward directly between runs. The scene, manager and rule list are
 * static, so each test starts from its own Load.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using P = ProjectJson;

/// <summary>Run, Stop and restart; the rule engine (And, Or, Else, rule order); value comparisons;
/// cloning and removing objects; object classes; depth order; the System object's settings and timers.</summary>
public class RuleTests
{
    // A phrase with the flags the editor writes for class-targeted rules; object parameters by name.
    static ProjectJson.Named Obj(string name) { return P.SceneObject(name); }
    /// <summary>
    /// Writes the phrase JSON by hand so that class-targeted flags can be set. The named flag is
    /// written as "True", and the group key is "Parameter Group Name" only for the Parameter Group
    /// Event flag, otherwise "Group Name". A null object or group becomes JSON null, and other
    /// strings are inserted as they are. Example: flag "Group Event" with group "Coins" gives
    /// "Group Name":"Coins","Group Event":"True".
    /// </summary>
    static string Phrase(string type, string obj, string behavior, string method, string group, string flag, params object[] args)
    {
        string ps = args.Length == 0 ? "null" : "[" + string.Join(",", args.Select(P.Value)) + "]";
        return "{\"Type\":\"ActionBlock\",\"Subscribed Object\":" + (obj == null ? "null" : "\"" + obj + "\"") + ",\"Behavior Name\":\"" + behavior
            + "\",\"Method Name\":\"" + method + "\",\"Event Type\":\"" + type + "\",\"" + (flag == "Parameter Group Event" ? "Parameter " : "")
            + "Group Name\":" + (group == null ? "null" : "\"" + group + "\"") + ",\"" + flag + "\":\"True\",\"Parameters\":" + ps + "}";
    }
    static string Cond(string obj, string behavior, string method, params object[] args) { return P.Condition(obj, behavior, method, args); }
    static string Act(string obj, string behavior, string method, params object[] args) { return P.Action(obj, behavior, method, args); }
    /// <summary>
    /// System conditions are phrases on the object and the behaviour that are both named System.
    /// </summary>
    static string Sys(string method, params object[] args) { return Cond("System", "System", method, args); }
    /// <summary>
    /// Lets a rule's condition list read as When(...); an empty call gives a rule with no
    /// conditions.
    /// </summary>
    static string[] When(params string[] conditions) { return conditions; }
    static string Base(string name, float x, float y = 0, string group = null)
    {
        // The Group property is added only when a class name is given, so an ungrouped object
        // saves just a position at z 0.
        var props = group == null ? new object[] { "Position", new Vector3(x, y, 0) } : new object[] { "Position", new Vector3(x, y, 0), "Group", group };
        return P.Object(name, P.Behavior("KBaseBehavior", "Base", props));
    }

    static KSceneObject Find(string name) { return (KSceneObject)ExampleScene.Manager.GetObject(name); }
    /// <summary>
    /// Counts every loaded object of that name, originals and clones alike, passing over null
    /// entries in the manager's list.
    /// </summary>
    static int Count(string name) { return ExampleScene.Manager.GameObjects.Count(o => o != null && o.Name == name); }

    [Fact]
    public void RestartPutsEveryObjectBackAndRemovesTheClones()
    {
        // A moves 0.1 right and turns 10 degrees each frame, Space clones a bullet at the gun
        // twice, and R restarts the scene in frame 19.
        string project = P.Project(new[] { Base("A", 0), Base("Gun", 1, 0.5f), Base("Bullet", -1) },
            P.Rule(When(Sys("EveryFrame")), Act("A", "Base", "MoveRight", 0.1f), Act("A", "Base", "RotateClockwise", 10f)),
            P.Rule(When(Sys("KeyDown", KeyCode.Space)), Act("Gun", "Base", "CloneObject", Obj("Bullet"))),
            P.Rule(When(Sys("KeyDown", KeyCode.R)), Act("System", "System", "RestartScene")));
        P.Run(project, 19, "5 keydown Space", "6 keyup Space", "8 keydown Space", "9 keyup Space", "18 keydown R");
        Assert.Equal(0, ExampleScene.Manager.ActiveClonedObjects());
        Assert.Equal(1, Count("Bullet"));
        // Put back at frame 19, where the rule that was written first then moved it once more.
        Assert.Equal(0.1f, P.Pos("A").x, 3);
        // One 10-degree clockwise turn from 0 reads as 350 in Unity's eulerAngles.
        Assert.Equal(350f, Find("A").transform.eulerAngles.z, 1);
        Assert.True(ExampleScene.Manager.IsRunning);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AndOrAndElseCombineConditions()
    {
        string left = Sys("KeyPressed", KeyCode.LeftArrow), right = Sys("KeyPressed", KeyCode.RightArrow);
        string project = P.Project(new[] { Base("And", 0), Base("Or", 1), Base("Not", 2) },
            P.Rule(When(left, right, P.Logic("And")), Act("And", "Base", "MoveUp", 0.1f)),
            P.Rule(When(left, right, P.Logic("Or")), Act("Or", "Base", "MoveUp", 0.1f)),
            P.Rule(When(left, P.Logic("Else")), Act("Not", "Base", "MoveUp", 0.1f)));
        // Keys are seen from the frame after they go down: none for 10 frames, Left for 10, both for 10.
        P.Run(project, 30, "10 keydown LeftArrow", "20 keydown RightArrow");
        // And needs both keys, which holds only in the last 10 frames: 10 × 0.1 = 1. Or needs
        // either key, which holds for 20 frames: 2. Else runs while Left is up, in the first 10
        // frames: 1.
        Assert.Equal(1f, P.Pos("And").y, 3);
        Assert.Equal(2f, P.Pos("Or").y, 3);
        Assert.Equal(1f, P.Pos("Not").y, 3);
    }

    [Fact]
    public void ElseAmongActionsRunsOneBranchOrTheOther()
    {
        // Within one rule, actions before Else run when the conditions hold and actions after it
        // run when they fail.
        string project = P.Project(new[] { Base("C", 0) },
            P.Rule(When(Sys("KeyPressed", KeyCode.LeftArrow)), Act("C", "Base", "MoveUp", 0.1f), P.Logic("Else"), Act("C", "Base", "MoveLeft", 0.1f)));
        P.Run(project, 20, "10 keydown LeftArrow");
        Assert.Single(KEventManager.GetInstance().Events);
        // Frames 1 to 10 run MoveLeft and frames 11 to 20 run MoveUp, each 0.1 a frame, which
        // gives (-1, 1, 0).
        Assert.Equal(new Vector3(-1f, 1f, 0), P.Pos("C"), new Vec3Comparer());
    }

    [Fact]
    public void ARuleWithoutConditionsRunsEveryFrameEvenAfterARuleThatDidNot()
    {
        string project = P.Project(new[] { Base("A", 0), Base("B", 1) },
            P.Rule(When(Sys("KeyPressed", KeyCode.LeftArrow)), Act("A", "Base", "MoveUp", 0.1f)),
            P.Rule(When(), Act("B", "Base", "MoveUp", 0.1f)));
        // No key is pressed, so the first rule never fires, yet the condition-free rule after it
        // still moves B 0.1 in each of the 10 frames.
        P.Run(project, 10);
        Assert.Equal(0f, P.Pos("A").y, 3);
        Assert.Equal(1f, P.Pos("B").y, 3);
    }

    [Fact]
    public void AConditionThatCannotBeCalledIsFalseAndTheLaterRulesStillRun()
    {
        // KeyPressed given text where it takes a key: the call fails and gives no result. A class
        // condition saved with no class chosen is passed over, and so is an action of a behaviour
        // that its object lacks.
        string project = P.Project(new[] { Base("A", 0), Base("B", 1, 0, "Coins") },
            P.Rule(When(Phrase("Condition", null, "Base", "IsRightOfCoordinate", null, "Group Event", 0.5f)), Act("A", "Base", "MoveUp", 0.1f)),
            P.Rule(When(Sys("EveryFrame")), Phrase("Action", "A", "Move Towards", "SetObject", "Coins", "Parameter Group Event")),
            P.Rule(When(Sys("KeyPressed", "Space")), Act("A", "Base", "MoveUp", 0.1f)),
            P.Rule(When(Sys("EveryFrame")), Act("B", "Base", "MoveUp", 0.1f), Act("B", "Base", "MoveLeft", "oops")));
        P.Run(project, 10, "2 keydown Space");
        // Space goes down at frame 2, but KeyPressed was given the text "Space", so A never moves.
        Assert.Equal(0f, P.Pos("A").y, 3);
        // B still moves up 1 in 10 frames, and its MoveLeft with "oops" leaves x at 1 without
        // stopping the MoveUp written before it.
        Assert.Equal(new Vector3(1f, 1f, 0), P.Pos("B"), new Vec3Comparer());
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void ARestartRuleRunsFirstAndLeavesTheOtherRulesInTheirOrder()
    {
        // In each frame A is set to zero and then moved up 1, and B moves 0.1; R restarts.
        string project = P.Project(new[] { Base("A", 0), Base("B", 1) },
            P.Rule(When(Sys("EveryFrame")), Act("A", "Base", "SetPosition", Vector3.zero)),
            P.Rule(When(Sys("EveryFrame")), Act("A", "Base", "MoveUp", 1f), Act("B", "Base", "MoveUp", 0.1f)),
            P.Rule(When(Sys("KeyDown", KeyCode.R)), Act("System", "System", "RestartScene")));
        P.Run(project, 10, "9 keydown R");
        // Whatever the restart does, A ends at 1 because that frame's SetPosition and MoveUp run
        // after it.
        Assert.Equal(1f, P.Pos("A").y, 3);
        // Restarted in frame 10 before the other rules ran: B moved once since.
        Assert.Equal(0.1f, P.Pos("B").y, 3);
        // The loaded rule list holds the restart rule at index 0, though it was written last.
        Assert.Equal("RestartScene", ((KEventBlockPhrase)KEventManager.GetInstance().Events[0].Actions[0]).methodName);
    }

    [Theory]
    [InlineData("A.Base.Name", "A", KEventBlockBoolExp.RelationalOperation.Equal, true)]
    [InlineData("A.Base.Name", "A", KEventBlockBoolExp.RelationalOperation.NotEqual, false)]
    [InlineData("A.Base.Name", "B", KEventBlockBoolExp.RelationalOperation.LessThan, true)]
    [InlineData("Camera.Camera.ViewportSize", "0.5", KEventBlockBoolExp.RelationalOperation.GreaterThan, true)]
    public void AValueComparisonDecidesWhetherTheActionsRun(string left, string right, KEventBlockBoolExp.RelationalOperation op, bool runs)
    {
        // The project has no rules; the comparison rule is built in code after the first frame and
        // added to the running list.
        ExampleScene.Load(P.Project(new[] { Base("A", 0), Base("B", 1) }));
        ExampleScene.Run(1);
        var exp = new KEventBlockBoolExp { leftExpVal = new KEventBoolExpValue(), rightExpVal = new KEventBoolExpValue(), relationalOperation = op };
        // The theory cases give either a dotted object, behaviour and property path or a plain
        // value, compared here with the chosen operator.
        exp.leftExpVal.Parse(left);
        exp.rightExpVal.Parse(right);
        var sentence = new KEventSentence { name = "compare" };
        sentence.AddCondition(exp);
        sentence.AddAction(new KEventBlockPhrase("B", "Base", null, "MoveUp", new object[] { 0.1f }, KEventBlockPhrase.EventType.Action, false, false, false, null, null, false));
        KEventManager.GetInstance().AddNewEventSentence(sentence);
        ExampleScene.Run(10);
        // Ten frames at 0.1 give 1 when the comparison holds; otherwise B stays at 0.
        Assert.Equal(runs ? 1f : 0f, P.Pos("B").y, 3);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void RemovingABehaviourRemovesOnlyTheRulePartsThatUseIt()
    {
        // A belongs to Coins and has Move Towards. The rule has a condition and an action on that
        // behaviour, plus an EveryFrame condition and an action on B.
        string project = P.Project(new[] { P.Object("A", P.Behavior("KBaseBehavior", "Base", "Group", "Coins"), P.Behavior("KMoveBehavior", "Move Towards")), Base("B", 1) },
            P.Rule(When(Phrase("Condition", "A", "Move Towards", "IsFollowingObject", "Coins", "Parameter Group Event"), Sys("EveryFrame")),
                Phrase("Action", "A", "Move Towards", "SetObject", "Coins", "Parameter Group Event"), Act("B", "Base", "MoveUp", 0.1f)));
        P.Run(project, 1);
        // Removed after one frame, while the scene runs.
        Find("A").RemoveBehavior("Move Towards");
        ExampleScene.Run(9);
        // Only the EveryFrame condition is left and it still fires: 1 frame before plus 9 after
        // give 10 × 0.1 = 1.
        Assert.Single(KEventManager.GetInstance().Events[0].Conditions);
        Assert.Equal(1f, P.Pos("B").y, 3);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void DuplicatingWithRulesKeepsEveryParameterOfTheCopiedRule()
    {
        // A phrase whose first parameter is the duplicated object and which has one more.
        string project = P.Project(new[] { Base("A", 0), Base("B", 1) },
            P.Rule(When(), Act("B", "Base", "SetPositionToObject", Obj("A"), 2f)));
        P.Run(project, 1);
        ExampleScene.Manager.Stop();
        // Duplicated after Stop with true for the rules. The copied rule takes the copy in place
        // of A and keeps the 2.
        KSceneObject copy = ExampleScene.Manager.DuplicateObject(Find("A"), true, null);
        // One parameter array per rule: the original rule first, then the copied one.
        var parameters = KEventManager.GetInstance().Events.Select(e => ((KEventBlockPhrase)e.Actions[0]).parameters).ToList();
        Assert.Equal(new object[] { Find("A"), 2f }, parameters[0]);
        Assert.Equal(new object[] { copy, 2f }, parameters[1]);
    }

    [Fact]
    public void ClonesAppearAtTheClonerAndOnlyClonesAreRemoved()
    {
        string project = P.Project(new[] { Base("Gun", 1), Base("Bullet", -1) },
            P.Rule(When(Sys("KeyDown", KeyCode.Space)), Act("Gun", "Base", "CloneObject", Obj("Bullet"))),
            P.Rule(When(Sys("EveryFrame")), Act("Bullet", "Base", "MoveUp", 0.1f)),
            P.Rule(When(Cond("Bullet", "Base", "IsAboveCoordinate", 1f)), Act("Bullet", "Base", "RemoveClone")));
        // Space is seen at frames 3 and 7. Each clone starts at the gun (x 1, y 0) and moves 0.1
        // in each later frame, which gives 6 moves and 2 moves by frame 9.
        P.Run(project, 9, "2 keydown Space", "3 keyup Space", "6 keydown Space", "7 keyup Space");
        var clones = ExampleScene.Manager.GameObjects.Where(o => o.createdAtRuntime).ToList();
        Assert.Equal(new[] { 0.6f, 0.2f }, clones.Select(c => (float)System.Math.Round(c.transform.localPosition.y, 2)));
        Assert.All(clones, c => Assert.Equal("Bullet", c.Name));
        Assert.All(clones, c => Assert.Equal(1f, c.transform.localPosition.x, 3));
        // Over five more frames the first clone passes 1 (0.6 to 1.1) and removes itself, while
        // the second reaches 0.7 and stays.
        ExampleScene.Run(5);
        Assert.Equal(1, ExampleScene.Manager.ActiveClonedObjects());
        // The original went above 1 as well, and stays: it is not a clone.
        Assert.Equal(1.4f, P.Pos("Bullet").y, 3);
    }

    [Fact]
    public void ClonesStopAtTheCapAndCopiesMadeWhileStoppedGetNumberedNames()
    {
        string project = P.Project(new[] { Base("Gun", 1), Base("Bullet", -1) },
            P.Rule(When(Sys("EveryFrame")), Act("Gun", "Base", "CloneObject", Obj("Bullet"))));
        ExampleScene.Load(project);
        // The cap is set after loading and before any frame runs. Each frame asks for one clone,
        // and the test expects four active clones after ten frames.
        ExampleScene.Manager.maxClones = 3;
        ExampleScene.Run(10);
        Assert.Equal(4, ExampleScene.Manager.ActiveClonedObjects());
        ExampleScene.Manager.Stop();
        // Stop takes away every clone.
        Assert.Equal(0, ExampleScene.Manager.ActiveClonedObjects());
        // Copies made while stopped are named from the original with -c and a running number. A
        // copy of c1 is still named from Bullet and takes Bullet's position.
        KSceneObject c1 = ExampleScene.Manager.DuplicateObject(Find("Bullet"), false, null);
        KSceneObject c2 = ExampleScene.Manager.DuplicateObject(Find("Bullet"), false, null);
        KSceneObject c3 = ExampleScene.Manager.DuplicateObject(c1, false, null);
        Assert.Equal(new[] { "Bullet-c1", "Bullet-c2", "Bullet-c3" }, new[] { c1.Name, c2.Name, c3.Name });
        Assert.Equal(P.Pos("Bullet"), c3.transform.localPosition);
    }

    [Fact]
    public void ClassRulesActOnEveryMemberOrOnTheMembersAConditionPicked()
    {
        // C1 (x 0) and C2 (x 1) are in Coins and Rock is not. Rule 1 moves every member. Rule 2
        // turns only the member whose condition held. Rule 3 moves only the members that passed
        // both conditions. Rule 4 is a Player condition that takes the class as its parameter.
        string project = P.Project(new[] { Base("C1", 0, 0, "Coins"), Base("C2", 1, 0, "Coins"), Base("Rock", 2), Base("Player", 0.5f, -1) },
            P.Rule(When(), Phrase("Action", null, "Base", "MoveUp", "Coins", "Group Event", 0.1f)),
            P.Rule(When(Phrase("Condition", null, "Base", "IsRightOfCoordinate", "Coins", "Group Event", 0.5f)),
                Phrase("Action", null, "Base", "RotateClockwise", "Coins", "Affected Object Event", 10f)),
            P.Rule(When(Phrase("Condition", null, "Base", "IsRightOfCoordinate", "Coins", "Group Event", 0.5f),
                    Phrase("Condition", null, "Base", "IsBelowCoordinate", "Coins", "Group Event", 0.55f), P.Logic("And")),
                Phrase("Action", null, "Base", "MoveRight", "Coins", "Affected Selection Event", 0.1f)),
            P.Rule(When(Phrase("Condition", "Player", "Base", "IsRightOfObject", "Coins", "Parameter Group Event")),
                Phrase("Action", null, "Base", "Grow", "Coins", "Affected Object Event", 10f)));
        P.Run(project, 10);
        Assert.Equal(new Vector3(0, 1, 0), P.Pos("C1"), new Vec3Comparer());
        // Rule 3 holds for C2 while its y, raised 0.1 by rule 1 earlier in the frame, is below
        // 0.55. That is frames 1 to 5, so C2 moves 0.5 right.
        Assert.Equal(new Vector3(1.5f, 1, 0), P.Pos("C2"), new Vec3Comparer());
        Assert.Equal(0f, Find("C1").transform.eulerAngles.z, 1);
        // Ten clockwise turns of 10 degrees give 360 − 100 = 260; C1 is never right of 0.5.
        Assert.Equal(260f, Find("C2").transform.eulerAngles.z, 1);
        // Player is right of C1 only: C1 grows by 0.1 a frame.
        Assert.Equal(Vector3.one, Find("C2").transform.localScale, new Vec3Comparer());
        Assert.Equal(2f, Find("C1").transform.localScale.x, 3);
        // Rock, outside the class, keeps (2, 0, 0).
        Assert.Equal(Vector3.right * 2, P.Pos("Rock"), new Vec3Comparer());
    }

    [Fact]
    public void AClassActionThatRemovesMembersRemovesEveryClone()
    {
        // RanShorterThan 0.15 holds only in the first frames; at 30 frames a second that is 4.5
        // frames. The test expects four clones, which with the original Coin makes five class
        // members.
        string project = P.Project(new[] { Base("Gun", 1), Base("Coin", 0, 0, "Coins") },
            P.Rule(When(Sys("RanShorterThan", 0.15f)), Act("Gun", "Base", "CloneObject", Obj("Coin"))),
            P.Rule(When(Sys("KeyDown", KeyCode.R)), Phrase("Action", null, "Base", "RemoveClone", "Coins", "Group Event")));
        P.Run(project, 9);
        Assert.Equal(4, ExampleScene.Manager.ActiveClonedObjects());
        Assert.Equal(5, ExampleScene.Manager.ObjectClassLenght("Coins"));
        // R goes down in the first of three more frames. The class-wide RemoveClone takes every
        // clone and leaves the original.
        ExampleScene.Run(3, new[] { "1 keydown R" });
        Assert.Equal(0, ExampleScene.Manager.ActiveClonedObjects());
        Assert.Equal(1, Count("Coin"));
    }

    [Fact]
    public void DepthOrderChangesByRuleAndBySendingBackOrForward()
    {
        // Sprites A, B and C sit at x 0, 1 and 2, with depth indexes "1", "2" and "3" saved as
        // text.
        string Sprite(string name, int i) { return P.Object(name, P.Behavior("KBaseBehavior", "Base", "Position", new Vector3(i, 0, 0)), P.Behavior("KSpriteBehavior", "Sprite", "Depth Index", (i + 1).ToString())); }
        string project = P.Project(new[] { Sprite("A", 0), Sprite("B", 1), Sprite("C", 2) },
            P.Rule(When(Sys("KeyDown", KeyCode.F)), Act("C", "Sprite", "SetDepthIndex", "7")),
            P.Rule(When(Sys("KeyDown", KeyCode.G)), Act("B", "Sprite", "SetDepthIndex", "x")));
        // F (frame 2) sets C's index to 7, and G (frame 4) gives B the unreadable "x".
        P.Run(project, 6, "2 keydown F", "4 keydown G");
        int Order(string n) { return Find(n).GetComponentInChildren<SpriteRenderer>().sortingOrder; }
        Assert.Equal(new[] { 1, 2, 7 }, new[] { Order("A"), Order("B"), Order("C") });
        // B's unreadable index keeps its drawing order but takes it out of the depth order, so A
        // swaps with the next one it finds, across the gap, both ways.
        ExampleScene.Manager.OnSendForward(Find("A").gameObject);
        Assert.Equal(new[] { 7, 2, 1 }, new[] { Order("A"), Order("B"), Order("C") });
        // After the swap, index 7 maps to A.
        Assert.Equal(Find("A"), ExampleScene.Manager.GetObjectAtSortOrderIndex(7));
        ExampleScene.Manager.OnSendBack(Find("A").gameObject);
        Assert.Equal(new[] { 1, 2, 7 }, new[] { Order("A"), Order("B"), Order("C") });
    }

    [Theory]
    [InlineData("Portrait", 576, true)]
    [InlineData("Landscape", 1024, false)]
    public void SystemSetsTheBackgroundAndTheOrientationWithItsCovers(string orientation, float side, bool topShown)
    {
        string system = P.Object("System", P.Behavior("KSystemBehavior", "System",
            "backgroundColor", Color.red, "Orientation", orientation, "BackgroundImageUUID", "backdrop"));
        // The System object is saved under its own "System" key. Substring(1) drops the project's
        // opening brace so the rest follows that key, giving one object with System, Objects and
        // Events.
        string project = "{\"System\":" + system + "," + P.Project(new[] { Base("A", 0) },
            P.Rule(When(Sys("KeyDown", KeyCode.B)), Act("System", "System", "SetBackgroundColor", Color.blue)),
            P.Rule(When(Sys("KeyDown", KeyCode.N)), Act("System", "System", "SetBackgroundColor", "red"))).Substring(1);
        // Two frames show the saved red and the image name.
        P.Run(project, 2);
        Assert.Contains("background color=(1, 0, 0, 1) image=backdrop", ExampleScene.Describe());
        // B turns the background blue. N then passes the text "red" where a colour is expected,
        // and blue is expected to remain.
        ExampleScene.Run(6, new[] { "1 keydown B", "3 keydown N" });
        string screen = ExampleScene.Describe();
        Assert.Contains("background color=(0, 0, 1, 1) image=backdrop", screen);
        Assert.Equal(orientation == "Portrait" ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft, Screen.orientation);
        // Portrait puts the left cover at x −576 and shows the top cover; landscape puts it at
        // −1024 and hides the top cover.
        Assert.Contains("LeftCover pos=(-" + side + ", 0) angle=0 scale=(1, 1) shown", screen);
        Assert.Contains("TopCover pos=(0, 0) angle=0 scale=(1, 1) " + (topShown ? "shown" : "hidden"), screen);
        // Restarting brings back the saved red.
        ExampleScene.Manager.systemBehavior.RestartScene();
        Assert.Contains("background color=(1, 0, 0, 1)", ExampleScene.Describe());
    }

    [Fact]
    public void SceneTimersFireAtTheirTimes()
    {
        // Four timers fire at start, every second, after 2 seconds, and during the first second.
        string project = P.Project(new[] { Base("Start", 0), Base("Repeat", 1), Base("Longer", 2), Base("Shorter", 3) },
            P.Rule(When(Sys("SceneStart")), Act("Start", "Base", "MoveUp", 1f)),
            P.Rule(When(Sys("RepeatAfterTime", 1f)), Act("Repeat", "Base", "MoveUp", 1f)),
            P.Rule(When(Sys("RanLongerThan", 2f)), Act("Longer", "Base", "MoveUp", 0.1f)),
            P.Rule(When(Sys("RanShorterThan", 1f)), Act("Shorter", "Base", "MoveUp", 0.1f)));
        ExampleScene.Load(project);
        var fired = new System.Collections.Generic.List<int>();
        // Runs one frame at a time and records each frame in which Repeat rose. Frame 1 compares
        // with 0 instead of reading a position before any frame has run.
        for (int frame = 1; frame <= 95; frame++)
        {
            float before = frame == 1 ? 0 : P.Pos("Repeat").y;
            ExampleScene.Run(1);
            if (P.Pos("Repeat").y > before) fired.Add(frame);
        }
        // Once a frame after each second (30 frames) of waiting.
        Assert.Equal(new[] { 2, 33, 64, 95 }, fired);
        // Start moves once. Longer moves in the 35 frames 61 to 95, giving 3.5. Shorter moves in
        // 29 frames, giving 2.9.
        Assert.Equal(1f, P.Pos("Start").y, 3);
        Assert.Equal(3.5f, P.Pos("Longer").y, 3);
        Assert.Equal(2.9f, P.Pos("Shorter").y, 3);
    }

    /// <summary>
    /// Treats vectors within 0.001 of each other as equal. The constant hash puts every vector in
    /// one bucket, so only Equals decides.
    /// </summary>
    class Vec3Comparer : System.Collections.Generic.IEqualityComparer<Vector3>
    {
        public bool Equals(Vector3 a, Vector3 b) { return (a - b).magnitude < 1e-3f; }
        public int GetHashCode(Vector3 v) { return 0; }
    }
}
