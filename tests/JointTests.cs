/*
 * Builds small projects through the ProjectJson helpers and runs them for a set number of frames,
 * with key events given as strings such as "3 keydown R". It then checks the scene: parenting, the
 * Unity joint components on A, A's LineRenderer, the text of ExampleScene.Describe and
 * EngineLoop.Errors. Scene puts the joint behaviour on A, with B as its partner and C as a spare
 * target. KeyRule, Every and ObjectAction turn keys, frames and object names into rule and action
 * strings. Several tests go on with ExampleScene.Run after the first Run, so their assertions
 * build on the state that first run left.
 */
using UnityEngine;
using Xunit;
using static ProjectJson;

/// <summary>Join, hinge, elbow, rubber-band and strut joints, their actions and their lines.</summary>
public class JointTests
{
    /// <summary>
    /// Builds a rule whose KeyPressed condition on System fires the given actions. The key name
    /// goes through the case-sensitive generic Enum.Parse, so a name that is not a KeyCode member
    /// throws ArgumentException before any project is built.
    /// </summary>
    static string KeyRule(string key, params string[] actions)
    {
        return Rule(new[] { Condition("System", "System", "KeyPressed", System.Enum.Parse<KeyCode>(key)) }, actions);
    }

    /// <summary>
    /// One rule with an EveryFrame condition, so its actions run on each frame of the run; the
    /// tests use it for steady moves and turns.
    /// </summary>
    static string Every(params string[] actions) { return Rule(new[] { Condition("System", "System", "EveryFrame") }, actions); }

    /// <summary>An action whose parameter is a scene object, saved by its name.</summary>
    static string ObjectAction(string obj, string behavior, string method, string target)
    {
        // Only the parameter is wrapped with SceneObject; obj, behavior and method pass through to
        // Action as plain names.
        return Action(obj, behavior, method, SceneObject(target));
    }

    /// <summary>
    /// Each row pairs a joint class with the behaviour name Scene registers it under: "Join" for
    /// the join behaviour and "behavior" for the four others. The MemberData theories run once per
    /// row, so every joint kind must pass the same checks.
    /// </summary>
    public static readonly TheoryData<string, string> Joints = new TheoryData<string, string> {
        { "KJoinBehavior", "Join" }, { "KHingeJointBehavior", "behavior" }, { "KElbowJointBehavior", "behavior" },
        { "KRubberbandJointBehavior", "behavior" }, { "KStrutBehavior", "behavior" } };

    /// <summary>A joins B by its behaviour's properties; C stands by.</summary>
    static string Scene(string cls, string behavior, object[] props, params string[] rules)
    {
        // A starts at (-1, 0) and B at (1, 0), 2 apart on x, and C at (0, -1). Only A gets a
        // behaviour. props is a flat list of property names, each followed by its value, for
        // example "Join To", "B".
        return Project(new[] {
            Object("A", new Vector3(-1, 0, 0), Behavior(cls, behavior, props)),
            Object("B", new Vector3(1, 0, 0)),
            Object("C", new Vector3(0, -1, 0)) }, rules);
    }

    [Fact]
    public void JoinedObjectBecomesAChildAndFollows()
    {
        // A moves right 0.05 on each of 20 frames, so a joined B has to move with it.
        Run(Scene("KJoinBehavior", "Join", new object[] { "Join To", "B" },
            Every(Action("A", "Base", "MoveRight", 0.05f))), 20);

        Assert.Same(Go("A").transform, Go("B").transform.parent);
        // B started at x 1, so 1.9 is 0.9 of travel, 18 of A's 0.05 steps. The two spaces after
        // the line break match the indented form Describe gives B here, the same form the JoinTo
        // theory expects for a joined C.
        Assert.Contains("\n  B pos=(1.9, 0)", ExampleScene.Describe());
        // C's parent carries no KObject, so C was not put under A or any other scene object.
        Assert.Null(Go("C").transform.parent.GetComponent<KObject>());
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AJoinedObjectTurnsWithItsJoinerAndKeepsThatAngleWhenLeft()
    {
        Run(Scene("KJoinBehavior", "Join", new object[] { "Join To", "B" },
            KeyRule("R", Action("A", "Base", "SetRotation", 90f)), KeyRule("U", Action("A", "Join", "UnJoin"))), 8, "3 keydown R", "4 keyup R");

        // R is pressed on frame 3; while B is A's child, B's world angle reads A's 90°.
        Assert.Equal(90f, Go("B").transform.eulerAngles.z, 1);
        // One more frame shows that the turn holds, not only that it was read once.
        ExampleScene.Run(1);
        Assert.Equal(90f, Go("B").transform.eulerAngles.z, 1);
        // Event frames count from the start of this call, so U is pressed on its first frame and
        // UnJoin runs within the three.
        ExampleScene.Run(3, new[] { "1 keydown U", "2 keyup U" });
        // B's parent is no longer a scene object, so UnJoin took B out from under A; its world
        // angle stays at 90 instead of going back to 0.
        Assert.Null(Go("B").transform.parent.GetComponent<KObject>());
        Assert.Equal(90f, Go("B").transform.eulerAngles.z, 1);
    }

    [Fact]
    public void HingeJoinsWithItsMotorAndDrawsABlueLine()
    {
        Run(Scene("KHingeJointBehavior", "behavior", new object[] { "Join To", "B", "MotorSpeed", 300f }), 5);

        // The HingeJoint2D sits on A and points at B; MotorSpeed 300 shows as the motor's speed in
        // A's line.
        Assert.Contains("HingeJoint2D->B motor=300", Line("A"));
        // The hinge leaves B's body under physics, unlike the strut test, where B turns kinematic.
        Assert.False(Go("B").GetComponent<Rigidbody2D>().isKinematic);
        LineRenderer line = Go("A").GetComponentInChildren<LineRenderer>();
        Assert.True(line.enabled);
        Assert.NotNull(line.material);
        Assert.Equal(Color.blue, line.startColor);
        Assert.Equal(0.1f, line.startWidth, 4);
        // The line's bounds run from A's x to B's x, so the blue line is drawn between the two
        // objects.
        Assert.Equal(Go("A").transform.position.x, line.bounds.min.x, 3);
        Assert.Equal(Go("B").transform.position.x, line.bounds.max.x, 3);
    }

    [Fact]
    public void HingeMotorActionsAndConditions()
    {
        // Keys act from the frame after the press. S adds 200 to the speed (700 > 600 moves C right);
        // M turns the motor off (C moves up).
        Run(Scene("KHingeJointBehavior", "behavior", new object[] { "Join To", "B" },
            KeyRule("S", Action("A", "behavior", "ChangeMotorSpeed", 200f)),
            KeyRule("M", Action("A", "behavior", "SetUseMotor", false)),
            Rule(new[] { Condition("A", "behavior", "MotorSpeedGreaterThan", 600f) }, Action("C", "Base", "MoveRight", 0.1f)),
            Rule(new[] { Condition("A", "behavior", "UsingMotor", false) }, Action("C", "Base", "MoveUp", 0.1f))),
            10, "3 keydown S", "4 keyup S", "6 keydown M", "7 keyup M");

        Assert.Contains("HingeJoint2D->B motor=off", Line("A"));
        // C starts at (0, -1). The 0.7 to the right is seven frames of 0.1, frames 4 to 10 after
        // the S press on 3. The 0.4 up is four frames, 7 to 10 after the M press on 6.
        Assert.Contains("C pos=(0.7, -0.6)", ExampleScene.Describe());
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void ElbowDrivesTheMotorTowardTheAngle()
    {
        // B lies to the right of A; the target 0 gives no push, the target 90 pushes until the
        // speed s = 0.3 s + (300 + 600 * strength), here 2700 / 0.7 at strength 4.
        Run(Scene("KElbowJointBehavior", "behavior", new object[] { "Join To", "B" },
            KeyRule("P", Action("A", "behavior", "SetMotorAngle", 90f), Action("A", "behavior", "SetMotorAnglePower", 4f))), 3);
        // The elbow works through a HingeJoint2D on A, read here before any key is pressed.
        var joint = Go("A").GetComponent<HingeJoint2D>();
        // With target 0 and B already to A's right, the motor gets no speed in the first 3 frames.
        Assert.Equal(0f, joint.motor.motorSpeed, 1);

        // P is pressed on the first of 30 more frames, setting the target to 90 and the strength
        // to 4; the 30 frames give the speed time to settle.
        ExampleScene.Run(30, new[] { "1 keydown P" });
        Assert.True(joint.useMotor);
        Assert.Equal(3857.14f, joint.motor.motorSpeed, 1);
    }

    [Fact]
    public void RubberbandSpringTakesItsElasticityAsDistance()
    {
        Run(Scene("KRubberbandJointBehavior", "behavior", new object[] { "Join To", "B", "Elasticity", 2f },
            KeyRule("E", Action("A", "behavior", "SetElasticity", 3.5f))), 5);
        // The rubber band is a SpringJoint2D on A, with damping 0.2 and frequency 2.
        // autoConfigureDistance is off, so Unity does not replace the set distance with the
        // bodies' starting gap.
        var spring = Go("A").GetComponent<SpringJoint2D>();
        Assert.Equal(0.2f, spring.dampingRatio);
        Assert.Equal(2f, spring.frequency);
        Assert.False(spring.autoConfigureDistance);
        // Elasticity 2 is used as the spring's distance.
        Assert.Contains("SpringJoint2D->B distance=2", Line("A"));

        // E on the first of two more frames changes the distance of the same spring to 3.5, and
        // the line stays shown.
        ExampleScene.Run(2, new[] { "1 keydown E" });
        Assert.Contains("SpringJoint2D->B distance=3.5", Line("A"));
        Assert.True(Go("A").GetComponentInChildren<LineRenderer>().enabled);
    }

    [Fact]
    public void StrutCarriesThePartnerAroundWhenTurned()
    {
        Run(Scene("KStrutBehavior", "behavior", new object[] { "Join To", "B", "ShowPathPlay", true },
            KeyRule("R", Action("A", "Base", "SetRotation", 90f))), 10, "3 keydown R");

        // A turns to 90 on frame 3 and still holds it at the end.
        Assert.Equal(90f, Go("A").transform.eulerAngles.z, 3);
        // B was 2 to the right of A; it is now 2 along A's new direction, and turned with it.
        Assert.Contains("B pos=(-1, 2) angle=90", ExampleScene.Describe());
        // While the strut holds B, B's body is kinematic, unlike the hinge's partner.
        Assert.True(Go("B").GetComponent<Rigidbody2D>().isKinematic);
        Assert.True(Go("A").GetComponentInChildren<LineRenderer>().enabled);
    }

    [Fact]
    public void AStrutLetsItsPartnerFallOnceUnJoined()
    {
        // Scene is not used here, so that B can carry a KPhysicsBehavior, which gives it a body
        // that can fall once it is let go.
        Run(Project(new[] {
            Object("A", new Vector3(-1, 0, 0), Behavior("KStrutBehavior", "behavior", "Join To", "B")),
            Object("B", new Vector3(1, 0, 0), Behavior("KPhysicsBehavior", "Physics")) },
            KeyRule("U", Action("A", "behavior", "UnJoin"))), 10, "5 keydown U");

        // After U on frame 5, UnJoin gives B's body back to physics.
        Assert.False(Go("B").GetComponent<Rigidbody2D>().isKinematic);
        // B started at y 0, so a negative y shows that it fell in the frames after the UnJoin.
        Assert.True(Pos("B").y < 0);
    }

    [Theory]
    [InlineData("KJoinBehavior", "Join", "\n  C pos")]
    [InlineData("KHingeJointBehavior", "behavior", "HingeJoint2D->C")]
    [InlineData("KElbowJointBehavior", "behavior", "HingeJoint2D->C")]
    [InlineData("KRubberbandJointBehavior", "behavior", "SpringJoint2D->C")]
    [InlineData("KStrutBehavior", "behavior", "C pos=(0, -1) angle=0 scale=(1, 1)\n")]
    public void JoinToActionMovesTheJoinToAnotherObject(string cls, string behavior, string shown)
    {
        // J on frame 3 runs JoinTo with C on whichever behaviour the row names.
        Run(Scene(cls, behavior, new object[] { "Join To", "B" },
            KeyRule("J", ObjectAction("A", behavior, "JoinTo", "C"))), 6, "3 keydown J");

        // JoinTo also rewrites A's "Join To" property to C, so the property and the scene agree.
        Assert.Equal("C", ExampleScene.Manager.GetObject("A").GetBehaviorByName(behavior).GetProperty("Join To").value);
        // shown is the mark each kind leaves of its join to C. The plain join gives an indented C
        // line. Hinge, elbow and rubber band give their joint type pointing at C. The strut gives
        // C's own line.
        Assert.Contains(shown, ExampleScene.Describe());
        // No "->B" appears anywhere in the description, so the old joint to B is gone.
        Assert.DoesNotContain("->B", ExampleScene.Describe());
        Assert.NotSame(Go("A").transform, Go("B").transform.parent);
        Assert.Empty(EngineLoop.Errors);
    }

    [Theory]
    [MemberData(nameof(Joints))]
    public void UnJoinRemovesTheJointAndHidesTheLine(string cls, string behavior)
    {
        // U comes on frame 5 of 10, while A moves left 0.05 on every frame.
        Run(Scene(cls, behavior, new object[] { "Join To", "B", "ShowPathPlay", true },
            KeyRule("U", Action("A", behavior, "UnJoin")),
            Every(Action("A", "Base", "MoveLeft", 0.05f))), 10, "5 keydown U");

        // GetComponents<Joint2D> returns every 2D joint type, so this covers the hinge and spring
        // joints alike.
        Assert.Empty(Go("A").GetComponents<Joint2D>());
        Assert.NotSame(Go("A").transform, Go("B").transform.parent);
        // Assert.All passes on an empty set, so this also holds for kinds with no LineRenderer;
        // where one exists, it must be disabled.
        Assert.All(Go("A").GetComponentsInChildren<LineRenderer>(), l => Assert.False(l.enabled));
        // Ten steps of 0.05 from x -1 give -1.5, so A moved on every frame, both while joined and
        // after.
        Assert.Contains("A pos=(-1.5, 0)", ExampleScene.Describe());
        Assert.Empty(EngineLoop.Errors);
    }

    [Theory]
    [MemberData(nameof(Joints))]
    public void JoinToANameWithNoObjectJoinsNothing(string cls, string behavior)
    {
        // "Nobody" names no object, so the join has nothing to take, while A turns 3° clockwise
        // each frame.
        Run(Scene(cls, behavior, new object[] { "Join To", "Nobody", "ShowPathPlay", true },
            Every(Action("A", "Base", "RotateClockwise", 3f))), 10);

        Assert.Empty(Go("A").GetComponents<Joint2D>());
        Assert.All(Go("A").GetComponentsInChildren<LineRenderer>(), l => Assert.False(l.enabled));
        // B stays at (1, 0) with angle 0, so nothing carried it along with A.
        Assert.Contains("B pos=(1, 0) angle=0", ExampleScene.Describe());
        // Ten turns of 3° clockwise make 30°, which Unity's counterclockwise z angle shows as 360
        // - 30 = 330.
        Assert.Contains("A pos=(-1, 0) angle=330", ExampleScene.Describe());
        Assert.Empty(EngineLoop.Errors);
    }

    [Theory]
    [InlineData("KHingeJointBehavior", "UsingMotor", false, true)]
    [InlineData("KHingeJointBehavior", "MotorSpeedGreaterThan", -1000f, false)]
    [InlineData("KHingeJointBehavior", "MotorSpeedLessThan", 1000f, false)]
    [InlineData("KElbowJointBehavior", "UsingMotor", false, true)]
    public void MotorConditionsWithNoJointCountTheMotorOff(string cls, string condition, object value, bool holds)
    {
        // Empty props leave Join To unset, so A has no joint. B moves up 0.1 on each frame its
        // condition holds, and C moves right 0.1 on every frame.
        Run(Scene(cls, "behavior", new object[0],
            Rule(new[] { Condition("A", "behavior", condition, value) }, Action("B", "Base", "MoveUp", 0.1f)),
            Every(Action("C", "Base", "MoveRight", 0.1f))), 5);

        Assert.Empty(EngineLoop.Errors);
        // Five frames of 0.1 take B to 0.5 when the condition holds throughout. With no joint,
        // UsingMotor false holds, while speed > -1000 and speed < 1000 are both false, so neither
        // comparison sees a speed of 0.
        Assert.Contains("B pos=(1, " + (holds ? "0.5" : "0") + ")", ExampleScene.Describe());
        // C at 0.5 shows that all five frames ran their rules, so a B still at 0 means its
        // condition stayed false.
        Assert.Contains("C pos=(0.5, -1)", ExampleScene.Describe());
    }

    [Theory]
    [InlineData("KHingeJointBehavior", "HingeJoint2D->B")]
    [InlineData("KElbowJointBehavior", "HingeJoint2D->B")]
    [InlineData("KRubberbandJointBehavior", "SpringJoint2D->B")]
    public void AJointOutlivesARestartAndAnUnJoinAndJoinInOneFrame(string cls, string shown)
    {
        // The stop and the UnJoin each destroy the joint at the end of the frame; the join made
        // in that same frame must not take it up.
        Run(Scene(cls, "behavior", new object[] { "Join To", "B" },
            KeyRule("R", Action("System", "System", "RestartScene")),
            KeyRule("J", Action("A", "behavior", "UnJoin"), ObjectAction("A", "behavior", "JoinTo", "B"))), 6, "3 keydown R", "4 keyup R");
        // After the restart on frame 3, the joint to B is there again.
        Assert.Contains(shown, Line("A"));

        // J on the first of three more frames runs UnJoin and then JoinTo B within one rule.
        ExampleScene.Run(3, new[] { "1 keydown J", "2 keyup J" });
        Assert.Contains(shown, Line("A"));
        Assert.Empty(EngineLoop.Errors);
    }
}
