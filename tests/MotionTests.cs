/*
 * Tests movement and physics behaviours, and the UI controls some of them build. Each test loads a
 * project through ProjectJson, aliased P, and runs frames with scripted key, tilt and mouse events
 * given as strings, then reads velocities, positions and angles. Positions are in project units, a
 * tenth of world units, so Screen multiplies by 10 and a world velocity of 5 is half a project
 * unit a second. Mark turns a spare object clockwise, so its angle counts how often a condition
 * held. The tests that drag the joystick or press the jump button load for RuntimePlatform.Android
 * and aim their events with At.
 */
using System.Collections.Generic;
using System.Linq;
using GalnoVo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using P = ProjectJson;

/// <summary>Movement and physics behaviours (move towards, control pad and its joystick, tilt, bullet, rotate,
/// drag, jump with its button, jump-through, physics, explosion, stay in frame, move recorder) and the small
/// UI pieces they use (world canvas camera, window resize listener).</summary>
public class MotionTests
{
    /// <summary>
    /// Places the named object at (x, y) in project units with the given behaviours.
    /// </summary>
    static string Obj(string name, float x, float y, params string[] behaviors) { return P.Object(name, new Vector3(x, y, 0), behaviors); }
    static string B(string className, string name, params object[] props) { return P.Behavior(className, name, props); }
    /// <summary>
    /// A physics body with gravity off unless asked for, so it stays where it is placed apart from
    /// the moves a test makes.
    /// </summary>
    static string Body(bool gravity = false) { return B("KPhysicsBehavior", "Physics", "Gravity", gravity); }
    static string Every() { return P.Condition("System", "System", "EveryFrame"); }
    /// <summary>
    /// Only collects conditions into the array P.Rule takes.
    /// </summary>
    static string[] When(params string[] conditions) { return conditions; }
    /// <summary>
    /// Each run of the action turns the marker by degrees clockwise. Unity reports a 1° clockwise
    /// turn from 0 as 359, so 359 means the rule ran once and 0 that it never ran.
    /// </summary>
    static string Mark(string name, float degrees = 1f) { return P.Action(name, "Base", "RotateClockwise", degrees); }

    /// <summary>
    /// A velocity in world units, ten times the speed in project units.
    /// </summary>
    static Vector2 Vel(string name) { return P.Go(name).GetComponent<Rigidbody2D>().velocity; }
    static float Angle(string name) { return P.Go(name).transform.eulerAngles.z; }
    /// <summary>
    /// Transform.Find with a plain name looks only at direct children, so the control must sit
    /// right under the UIRoot object.
    /// </summary>
    static Transform UI(string name) { return GameObject.FindGameObjectWithTag("UIRoot").transform.Find(name); }

    // The screen point of a UI element, seen through its canvas camera, shifted by a local offset.
    static string At(Transform t, float localX = 0, float localY = 0)
    {
        // TransformPoint turns the local offset into a world point, and the canvas's own camera
        // maps that point to screen pixels.
        Vector3 s = t.GetComponentInParent<Canvas>().worldCamera.WorldToScreenPoint(t.TransformPoint(new Vector3(localX, localY, 0)));
        // Invariant culture keeps a '.' decimal point whatever the machine's locale, so the "x y"
        // event text reads the same everywhere.
        return s.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + s.y.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    static string Screen(float projectX, float projectY)
    {
        // Project coordinates are multiplied by 10 into world coordinates before the main camera
        // maps them to the screen; the pixel values are truncated to whole numbers.
        Vector3 s = Camera.main.WorldToScreenPoint(new Vector3(projectX * 10, projectY * 10, 0));
        return ((int)s.x) + " " + ((int)s.y);
    }

    [Fact]
    public void MoveGoesTowardsOrAwayFromItsObjectAndWaitsForAMissingOne()
    {
        // A moves towards B, C moves away from B, D moves towards a name with no object, and U, on
        // the User Interface layer, moves towards B. B is marked on each frame that A is faster
        // than 0.4 and heading towards it.
        P.Run(P.Project(new[] {
                Obj("A", 0, 0, B("KMoveBehavior", "Move Towards", "Object", "B")), Obj("B", 2, 0),
                Obj("C", -1, 0, B("KMoveBehavior", "Move Towards", "Object", "B", "Direction", "Away")),
                Obj("D", 0, 1, B("KMoveBehavior", "Move Towards", "Object", "Nobody")),
                P.Object("U", B("KBaseBehavior", "Base", "Position", new Vector3(-1, -1.5f, 0), "Layer", "User Interface"), B("KMoveBehavior", "Move Towards", "Object", "B")) },
            P.Rule(When(P.Condition("A", "Move Towards", "IsSpeedGreaterThan", 0.4f), P.Condition("A", "Move Towards", "IsDirection", "Towards")), Mark("B"))), 30);
        Assert.Equal(new Vector2(5, 0), Vel("A"));
        // A velocity of 5 in world units is 0.5 project units a second, so after about one second
        // A has covered between 0.4 and 0.5.
        Assert.InRange(P.Pos("A").x, 0.4f, 0.5f);
        Assert.Equal(new Vector2(-5, 0), Vel("C"));
        // D keeps its place and has no velocity while "Nobody" matches no object.
        Assert.Equal(new Vector3(0, 1, 0), P.Pos("D"));
        Assert.Equal(Vector2.zero, Vel("D"));
        // U's velocity points towards B as seen on the screen: mostly right and a little up.
        Assert.True(Vel("U").x > 4 && Vel("U").y > 0); // on the UI layer, towards B as seen on the screen
        // B's angle between 300 and 359 shows that the speed and direction conditions held
        // together on some frames.
        Assert.InRange(Angle("B"), 300f, 359f);
        Assert.Empty(EngineLoop.Errors);
    }

    [Theory]
    [InlineData("Directions", "All Directions", 4.472f, 2.236f)]
    [InlineData("Directions", "Left & Right", 5f, 0f)]
    [InlineData("Directions", "Up & Down", 0f, 5f)]
    [InlineData("Directions", "Up/Down, Left/Right", 5f, 0f)]
    [InlineData("Inactive Zone", 2.5f, 0f, 0f)]
    [InlineData("Active Zone", 0.8f, 0f, 0f)]
    public void MoveKeepsToItsDirectionsAndZones(string property, object value, float vx, float vy)
    {
        // B lies 2 right of A and 1 up, √5 ≈ 2.236 away, so heading straight at it at speed 5
        // gives (2, 1) / 2.236 × 5 = (4.472, 2.236). Left & Right and Up & Down keep one axis at
        // full speed, and "Up/Down, Left/Right" takes the larger one, x. An inactive zone of 2.5
        // contains B, and an active zone of 0.8 does not, so both give no velocity.
        P.Run(P.Project(new[] { Obj("A", 0, 0, B("KMoveBehavior", "Move Towards", "Object", "B", property, value)), Obj("B", 2, 1) }), 5);
        Assert.Equal(vx, Vel("A").x, 2);
        Assert.Equal(vy, Vel("A").y, 2);
    }

    [Fact]
    public void MoversSetInactiveStopPushingTheirBodies()
    {
        // This holds once 0.3 s have passed, after the movers started from the tilt and the D
        // press on frame 1.
        string later = P.Condition("System", "System", "RanLongerThan", 0.3f);
        P.Run(P.Project(new[] {
                Obj("M", 0, 0, B("KMoveBehavior", "Move Towards", "Object", "B")), Obj("B", 2, 0),
                Obj("T", 0, 3, B("KTiltToMoveBehavior", "Tilt To Move", "Physics", true)), Obj("U", 0, -3, B("KTiltToMoveBehavior", "Tilt To Move")),
                Obj("C", -3, 3, B("K8DirectionMoveBehavior", "Control Pad", "Physics", true)), Obj("D", -3, -3, B("K8DirectionMoveBehavior", "Control Pad")) },
            P.Rule(When(later), P.Action("M", "Move Towards", "SetActive", false), P.Action("T", "Tilt To Move", "SetActive", false),
                P.Action("U", "Tilt To Move", "SetActive", false), P.Action("C", "Control Pad", "SetJoystickActive", false), P.Action("D", "Control Pad", "SetJoystickActive", false))),
            20, "1 accel 0.4 0 0", "1 keydown D");
        // Once inactive, the movers without Physics have no velocity.
        Assert.Equal(Vector2.zero, Vel("M"));
        Assert.Equal(Vector2.zero, Vel("U"));
        Assert.Equal(Vector2.zero, Vel("D"));
        // With Physics on, T and C still had moving bodies when they were set inactive.
        Vector2 t = Vel("T"), c = Vel("C");
        Assert.True(t.x > 0 && c.x > 0);
        ExampleScene.Run(10);
        // Ten frames on, their velocities are unchanged: the inactive behaviours neither push nor
        // stop their bodies.
        Assert.Equal(t, Vel("T"));
        Assert.Equal(c, Vel("C"));
    }

    [Fact]
    public void ControlPadMovesByItsKeysAndEachPadKeepsItsJoystick()
    {
        // Q's pad first shares the default joystick of P, then switches to the arrows and releases it.
        P.Run(P.Project(new[] {
                Obj("P", 0, 0, B("K8DirectionMoveBehavior", "Control Pad")),
                Obj("Q", 0, 3, B("K8DirectionMoveBehavior", "Control Pad", "Default Controls", "Right Joystick (Arrows)", "Directions", "Left & Right", "Speed", 1f)) },
            P.Rule(When(P.Condition("P", "Control Pad", "DirectionPressed", "Right is pressed")), P.Action("P", "Base", "SetRotation", 30f)),
            P.Rule(When(Every()), P.Action("Q", "Control Pad", "SetModifyAngle", true))),
            20, "5 keydown D", "5 keydown UpArrow", "5 keydown RightArrow");
        // D, on P's default WASD pad, moves P right at 25 in world units.
        Assert.Equal(new Vector2(25, 0), Vel("P"));
        // DirectionPressed "Right is pressed" held, so P's rule turned it to 30°.
        Assert.Equal(30f, Angle("P"), 1);
        // Q's Left & Right pad keeps only the right arrow's x, at its speed of 1, which gives 10;
        // the up arrow adds nothing.
        Assert.Equal(new Vector2(10, 0), Vel("Q"));
        // SetModifyAngle writes the "Modify Angle" property.
        Assert.Equal(true, ExampleScene.Manager.GetObject("Q").GetBehaviorByName("Control Pad").GetProperty("Modify Angle").value);
        // With Modify Angle on, Q is turned to about 270°.
        Assert.InRange(Angle("Q"), 260f, 280f);
        Assert.True(UI("Left Joystick (WASD)").gameObject.activeInHierarchy);
        Assert.Equal("AWSD", UI("Left Joystick (WASD)").Find("Text").GetComponent<TMPro.TMP_Text>().text);
        // P keeps the WASD joystick after Q moved to the arrows, and the arrows' joystick is shown
        // as well.
        Assert.True(UI("Right Joystick (Arrows)").gameObject.activeInHierarchy);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void DraggingTheJoystickHandleMovesEveryPadThatSharesIt()
    {
        ExampleScene.Load(P.Project(new[] {
            Obj("P", 0, 0, B("K8DirectionMoveBehavior", "Control Pad", "anyTouchActivatesControl", false)),
            Obj("Q", 0, 3, B("K8DirectionMoveBehavior", "Control Pad", "anyTouchActivatesControl", false)) },
            P.Rule(When(P.Condition("P", "Control Pad", "DirectionPressed", "Right is pressed")), P.Action("P", "Base", "SetRotation", 30f))), RuntimePlatform.Android);
        ExampleScene.Run(5);
        Transform pad = UI("Left Joystick (WASD)");
        // The pad's first child is the background, and the background's first child is the handle.
        Transform background = pad.GetChild(0), handle = background.GetChild(0);
        // A quarter of the background's width to the right.
        float quarter = background.GetComponent<RectTransform>().sizeDelta.x / 4;
        // The press lands on the handle. The pointer then moves right by half and then by all of a
        // quarter of the background's width, in the background's local units.
        ExampleScene.Run(5, new[] { "1 mousedown " + At(handle), "2 mousemove " + At(background, quarter / 2), "3 mousemove " + At(background, quarter) });
        var joystick = pad.GetComponent<KVirtualJoystick>();
        Assert.True(joystick.Dragging);
        // A quarter of the width reads as 0.25 on the x axis and 0 on y.
        Assert.Equal(0.25f, joystick.AxisX, 2);
        Assert.Equal(0f, joystick.AxisY, 2);
        // Both pads share the joystick, and each moves at 25 × 0.25 = 6.25, the keyboard speed
        // scaled by the axis.
        Assert.Equal(6.25f, Vel("P").x, 2);
        Assert.Equal(6.25f, Vel("Q").x, 2);
        Assert.Equal(30f, Angle("P"), 1);
        // The joystick's label is hidden while it is dragged.
        Assert.False(pad.Find("Text").gameObject.activeSelf);
        // Releasing the pointer ends the drag, and the pads stop.
        ExampleScene.Run(2, new[] { "1 mouseup " + At(background, quarter) });
        Assert.False(joystick.Dragging);
        Assert.Equal(Vector2.zero, Vel("P"));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void TiltMovesByTheAccelerationPastTheDeadZoneAndTurnsOnlyWhenAsked()
    {
        // T, U and V all read the tilt sent on frame 3. T has SetAffectsOrientation set false on
        // every frame, and U may only move up or down, at speed 1.
        P.Run(P.Project(new[] {
                Obj("T", 0, 0, B("KTiltToMoveBehavior", "Tilt To Move")),
                Obj("U", 0, 3, B("KTiltToMoveBehavior", "Tilt To Move", "Movement Directions", "Up & Down", "Speed", 1f)),
                Obj("V", 0, -3, B("KTiltToMoveBehavior", "Tilt To Move")) },
            P.Rule(When(Every()), P.Action("T", "Tilt To Move", "SetAffectsOrientation", false))),
            30, "3 accel 0.4 0.05 0");
        // 0.4 of tilt on x gives a velocity of 2 along x; the 0.05 on y gives none, since it falls
        // inside the dead zone.
        Assert.Equal(2f, Vel("T").x, 3);
        Assert.Equal(0f, Vel("T").y);
        // With orientation off, T keeps angle 0.
        Assert.Equal(0f, Angle("T"), 1);
        // U may only move up or down, and its y tilt is inside the dead zone, so it does not move.
        Assert.Equal(Vector2.zero, Vel("U"));
        Assert.Equal(2f, Vel("V").x, 3);
        // V, with orientation on by default, turns to about 270° as it heads right.
        Assert.InRange(Angle("V"), 265f, 275f);
    }

    [Fact]
    public void BulletFliesAtItsAngleAndBouncesOffASolid()
    {
        // B1 flies at angle 90, straight up. B2 flies right at speed 2 towards a wall 3 units
        // away, with bouncing on. B3 is inactive.
        P.Run(P.Project(new[] {
            Obj("B1", 0, 0, B("KBulletMovementBehavior", "Bullet Movement", "Angle", 90f)),
            Obj("B2", -4, -3, B("KBulletMovementBehavior", "Bullet Movement", "Speed", 2f, "Bounce Off Solids", true)), Obj("Wall", -1, -3),
            Obj("B3", 3, 0, B("KBulletMovementBehavior", "Bullet Movement", "Active", false)) }), 61);
        // About two seconds of flight take B1 to y ≈ 12, with x unchanged.
        Assert.Equal(12f, P.Pos("B1").y, 0);
        Assert.Equal(0f, P.Pos("B1").x, 3);
        // B2 came back off the wall to near its start, between -4.2 and -3.5.
        Assert.InRange(P.Pos("B2").x, -4.2f, -3.5f);
        Assert.Equal(new Vector3(3, 0, 0), P.Pos("B3"));
    }

    [Fact]
    public void RotateTurnsBySixDegreesASecondPerRpmEitherWay()
    {
        // All three turn at 10 rpm. R2 turns clockwise, and R3 has its speed cut by 100 on every
        // frame.
        P.Run(P.Project(new[] {
                Obj("R1", 0, 0, B("KRotateBehavior", "Rotate", "speed", 10f)),
                Obj("R2", 3, 0, B("KRotateBehavior", "Rotate", "speed", 10f, "direction", "Clockwise")),
                Obj("R3", -3, 0, B("KRotateBehavior", "Rotate", "speed", 10f)) },
            P.Rule(When(Every()), P.Action("R3", "Rotate", "DecreaseSpeed", 100f))), 31);
        // 10 rpm is 10 × 6 = 60° a second, so one second of counterclockwise turning reads 60.
        Assert.Equal(60f, Angle("R1"), 0);
        // Clockwise, the same turn reads 360 - 60 = 300.
        Assert.Equal(300f, Angle("R2"), 0);
        // R3 turns only 6° before the cuts stop it, and it is not driven back the other way.
        Assert.Equal(6f, Angle("R3"), 0);
    }

    [Fact]
    public void DragMovesTheObjectUnderThePointerOrPullsItsBody()
    {
        // D is dragged directly, E pulls its body, and F is inactive. Starting D's drag turns it
        // 10° and ending it 20°, and E is marked 1° on each frame it is dragged.
        string project = P.Project(new[] {
                Obj("D", 1, 0, B("KDragBehavior", "Drag")), Obj("E", -1, 0, B("KDragBehavior", "Drag", "Physics", true)),
                Obj("F", 0, -1, B("KDragBehavior", "Drag", "Active", false)) },
            P.Rule(When(P.Condition("D", "Drag", "DraggingStarted")), Mark("D", 10)),
            P.Rule(When(P.Condition("D", "Drag", "DraggingEnded")), Mark("D", 20)),
            P.Rule(When(P.Condition("E", "Drag", "IsDragging")), Mark("E")));
        ExampleScene.Load(project);
        // D is dragged from frame 5 to 8, E from 10 to 20, and F from 22 to 24.
        ExampleScene.Run(40, new[] {
            "5 mousedown " + Screen(1, 0), "6 mousemove " + Screen(1.5f, 0.2f), "7 mousemove " + Screen(2, 0.5f), "8 mouseup " + Screen(2, 0.5f),
            "10 mousedown " + Screen(-1, 0), "11 mousemove " + Screen(-1, 0.2f), "12 mousemove " + Screen(-1, 0.5f), "20 mouseup " + Screen(-1, 0.5f),
            "22 mousedown " + Screen(0, -1), "23 mousemove " + Screen(0, -2), "24 mouseup " + Screen(0, -2) });
        // D ends where the pointer let go, at (2, 0.5).
        Assert.Equal(2f, P.Pos("D").x, 1);
        Assert.Equal(0.5f, P.Pos("D").y, 1);
        // One start and one end turn D 10 + 20 = 30° clockwise, which reads 330.
        Assert.Equal(330f, Angle("D"), 1);
        // E's body is pulled up towards the pointer at y 0.5 without having to reach it exactly.
        Assert.InRange(P.Pos("E").y, 0.4f, 0.8f);
        // 351 is nine 1° marks, one for each frame E was held between the press on 10 and the
        // release on 20.
        Assert.Equal(351f, Angle("E"), 1);
        Assert.Equal(new Vector3(0, -1, 0), P.Pos("F"));
    }

    [Fact]
    public void DragEndingWithPhysicsSwitchedOffKeepsTheBodysGravity()
    {
        // E has a body with gravity and a Drag with Physics on; while E is dragged, a rule turns
        // that Physics off.
        ExampleScene.Load(P.Project(new[] { Obj("E", -1, 0, Body(true), B("KDragBehavior", "Drag", "Physics", true)) },
            P.Rule(When(P.Condition("E", "Drag", "IsDragging")), P.Action("E", "Drag", "SetPhysics", false))));
        ExampleScene.Run(12, new[] { "5 mousedown " + Screen(-1, 0), "6 mousemove " + Screen(-1, 0.2f), "8 mouseup " + Screen(-1, 0.2f) });
        Rigidbody2D body = P.Go("E").GetComponent<Rigidbody2D>();
        // After the drag ends, the body still has gravity scale 1 and is not kinematic, so
        // switching Physics off mid-drag did not take its gravity away.
        Assert.Equal(1f, body.gravityScale);
        Assert.False(body.isKinematic);
    }

    /// <summary>
    /// J stands on G, and K, with height 30, stands on H. Each started jump turns MJ or MK once.
    /// </summary>
    static string Jumpers(params string[] more)
    {
        return P.Project(new[] {
                Obj("J", 0, 0, B("KJumpBehavior", "Jump")), Obj("G", 0, -1),
                Obj("K", 3, 2, B("KJumpBehavior", "Jump", "SetHeight", 30f)), Obj("H", 3, 1), Obj("MJ", -4, 4), Obj("MK", -4, 2) },
            P.Rule(When(P.Condition("J", "Jump", "StartedJump")), Mark("MJ")),
            P.Rule(When(P.Condition("K", "Jump", "StartedJump")), Mark("MK")));
    }

    [Fact]
    public void JumpKeyJumpsOnlyFromTheGround()
    {
        P.Run(Jumpers(), 25, "10 keydown Space", "11 keyup Space", "22 keydown Space");
        // 7 × height / 10, less the frames of gravity since; the second press is in the air.
        Assert.InRange(Vel("J").y, 30f, 35f);
        Assert.InRange(Vel("K").y, 15f, 21f);
        // Both markers read 359: each jumper started one jump, so the Space press on frame 22, in
        // the air, did nothing.
        Assert.Equal(359f, Angle("MJ"), 1);
        Assert.Equal(359f, Angle("MK"), 1);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void OneSharedJumpButtonJumpsEveryJumperAndDarkensWhilePressed()
    {
        // On Android the jumpers get an on-screen button, named Space here.
        ExampleScene.Load(Jumpers(), RuntimePlatform.Android);
        ExampleScene.Run(10);
        Transform button = UI("Space");
        // The two jumpers on the same key share a single KButton under UIRoot.
        Assert.Single(GameObject.FindGameObjectWithTag("UIRoot").transform.Cast<Transform>(), t => t.GetComponent<KButton>() != null);
        Assert.False(button.Find("Text").gameObject.activeSelf);
        // Pressing and releasing the button's Base makes both jump, with the same velocities the
        // Space key gives.
        ExampleScene.Run(3, new[] { "1 mousedown " + At(button.Find("Base")), "2 mouseup " + At(button.Find("Base")) });
        Assert.InRange(Vel("J").y, 30f, 35f);
        Assert.InRange(Vel("K").y, 15f, 21f);
        // One frame after the release, every image of the button is still at 0.8 grey; ten frames
        // on, the Up image is white again.
        foreach (Image image in button.GetComponentsInChildren<Image>())
            Assert.Equal(new Color(0.8f, 0.8f, 0.8f, 1f), image.color);
        ExampleScene.Run(10);
        Assert.Equal(Color.white, button.Find("Base/Up").GetComponent<Image>().color);
    }

    [Fact]
    public void AJumperWithoutAButtonJumpsAndGetsOneForANewKey()
    {
        // N has no default control, so it gets no button but can still jump by call.
        P.Run(P.Project(new[] { Obj("N", 0, 0, B("KJumpBehavior", "Jump", "Default Control", "None")), Obj("G", 0, -1), Obj("J", 3, 0, B("KJumpBehavior", "Jump")) }), 5);
        P.Go("N").GetComponent<KJumpBehavior>().Jump(50f);
        // Jump(50) gives 7 × 50 / 10 = 35.
        Assert.Equal(35f, Vel("N").y, 1);
        KBehavior jump = ExampleScene.Manager.GetObject("J").GetBehaviorByName("Jump");
        // Switching J's control to None and then to W makes a new W button under UIRoot.
        jump.SetProperty("Default Control", "None");
        jump.SetProperty("Default Control", "W");
        Assert.NotNull(UI("W"));
        // Ten more frames check that the switch runs on without errors.
        ExampleScene.Run(10);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void OnlyGroundBelowCountsAndALandingFinishesTheJumpOnce()
    {
        // A falls beside a tall wall and lands on G once; J, on the W key, stands on H from the start.
        P.Run(P.Project(new[] {
                Obj("A", 2, 1, B("KJumpBehavior", "Jump")), P.Object("W", B("KBaseBehavior", "Base", "Position", new Vector3(3, 1, 0), "Scale", new Vector3(1, 3, 1))),
                Obj("G", 2, -1), Obj("J", -3, 0, B("KJumpBehavior", "Jump", "Default Control", "W")), Obj("H", -3, -1), Obj("MA", -4, 4), Obj("MJ", -4, 2) },
            P.Rule(When(P.Condition("A", "Jump", "FinishedJump")), Mark("MA")),
            P.Rule(When(P.Condition("J", "Jump", "FinishedJump")), Mark("MJ"))),
            10, "5 keydown Space");
        // At the Space press on frame 5, A is still falling beside the wall, which does not count
        // as ground, so A does not jump.
        Assert.True(Vel("A").y <= 0, "no jump in the air beside the wall");
        ExampleScene.Run(60);
        // A rests at y 0 on G, which sits 1 below it.
        Assert.Equal(0f, P.Pos("A").y, 2);
        // A's landing finished its jump exactly once.
        Assert.Equal(359f, Angle("MA"), 1);
        // J, whose key is W, stood on H throughout and never finished a jump.
        Assert.Equal(0f, Angle("MJ"), 1);
    }

    [Fact]
    public void AJumperPassesUpThroughAJumpThroughPlatformAndLandsOnIt()
    {
        // P is a platform 2 wide and 0.2 high at y 1.1, above J, which stands on G.
        ExampleScene.Load(P.Project(new[] {
            Obj("J", 0, 0, B("KJumpBehavior", "Jump")), Obj("G", 0, -1),
            P.Object("P", B("KBaseBehavior", "Base", "Position", new Vector3(0, 1.1f, 0), "Scale", new Vector3(2, 0.2f, 1)), B("KJumpThroughBehavior", "Jump Through")) }));
        // A kinematic body with no collider is added outside the project, and the jump-through
        // must run without errors while it is there.
        new GameObject("Body without a collider").AddComponent<Rigidbody2D>().isKinematic = true;
        ExampleScene.Run(14, new[] { "10 keydown Space", "11 keyup Space" });
        Assert.NotNull(P.Go("P").GetComponent<PlatformEffector2D>());
        // During the jump, J is moved to layer 11; after landing, it is back on layer 0.
        Assert.Equal(11, P.Go("J").layer);
        ExampleScene.Run(250);
        // J rests at 1.7. The platform's top is at 1.1 + 0.1 = 1.2, and J is 1 high, as its rest
        // at 0 on G at -1 shows, so J's centre sits half a unit higher.
        Assert.Equal(1.7f, P.Pos("J").y, 2);
        Assert.Equal(0, P.Go("J").layer);
        ExampleScene.Run(2, new[] { "1 keydown Space" });
        Assert.True(Vel("J").y > 30f, "jumps again from the platform");
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void PhysicsBodiesFallBounceAndTakeForcesByTheirMass()
    {
        // A falls onto G, and D, which is bouncy, falls onto F. Light and Heavy, without gravity,
        // get the same push right for half a second, and E is given a velocity at the start.
        P.Run(P.Project(new[] {
                Obj("A", -4, -1, Body(true)), Obj("G", -4, -3), Obj("F", 4, -3),
                P.Object("D", B("KBaseBehavior", "Base", "Position", new Vector3(4, -1, 0), "Material", "Bouncy"), Body(true)),
                Obj("Light", -4, 3.5f, B("KPhysicsBehavior", "Physics", "Gravity", false, "Mass", 10f)),
                Obj("Heavy", -4, 5, B("KPhysicsBehavior", "Physics", "Gravity", false, "Mass", 1000f)), Obj("E", -4, -5, Body()) },
            P.Rule(When(P.Condition("System", "System", "RanShorterThan", 0.5f)), P.Action("Light", "Physics", "AddForceRight", 100f), P.Action("Heavy", "Physics", "AddForceRight", 100f)),
            P.Rule(When(P.Condition("System", "System", "SceneStart")), P.Action("E", "Physics", "SetVelocity", new Vector3(1, 0, 0)))), 60);
        // A rests on G at y -2, one unit above it, with no vertical speed left.
        Assert.Equal(-2f, P.Pos("A").y, 2);
        Assert.Equal(0f, Vel("A").y);
        Assert.True(Vel("D").y > 0 && P.Pos("D").y > -2f, "the bouncy body is on its way back up");
        // With masses 10 and 1000 under the same force, the lighter body ends ten times as fast.
        Assert.Equal(10f, Vel("Light").x / Vel("Heavy").x, 2);
        // A set velocity of 1 project unit shows as 10 in world units.
        Assert.Equal(new Vector2(10, 0), Vel("E"));
    }

    [Fact]
    public void ExplosionPushesBodiesAwayFromItsPlaceWithinTheRadius()
    {
        // X explodes at x 1 with radius 2. L and R are 1 away on either side, and Far is 6 away.
        P.Run(P.Project(new[] {
                Obj("X", 1, 0, B("KExplosionForceBehavior", "Explosion Force", "Radius", 2f)),
                Obj("L", 0, 0, Body()), Obj("R", 2, 0, Body()), Obj("Far", 7, 0, Body()), Obj("M", 0, 3) },
            P.Rule(When(P.Condition("System", "System", "SceneStart")), P.Action("X", "Explosion Force", "Explode")),
            P.Rule(When(P.Condition("X", "Explosion Force", "IsRadiusLessThan", 3f)), P.Action("M", "Base", "MoveRight", 0.1f))), 5);
        Assert.True(Vel("L").x < -100f);
        // R, as far away on the other side as L, gets the same push, to the right.
        Assert.Equal(-Vel("L").x, Vel("R").x, 1);
        // Far lies outside the radius and is not pushed.
        Assert.Equal(Vector2.zero, Vel("Far"));
        Assert.True(P.Pos("M").x > 0, "the radius condition holds");
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AnExplosionJoinedToAnotherObjectBlastsWhereItIs()
    {
        // Holder joins X, so X becomes its child; X explodes after 0.1 s.
        P.Run(P.Project(new[] {
                Obj("Holder", -3, 3, B("KJoinBehavior", "Join", "Join To", "X")), Obj("X", 3, 3, B("KExplosionForceBehavior", "Explosion Force", "Radius", 2f)),
                Obj("Near", 4.5f, 3, Body()) },
            P.Rule(When(P.Condition("System", "System", "RanLongerThan", 0.1f)), P.Action("X", "Explosion Force", "Explode"))), 6);
        // Near, at 4.5, is 1.5 right of X's place at 3, inside the radius, and is pushed right, so
        // the blast starts where X is now.
        Assert.True(Vel("Near").x > 0, "pushed away from where the joined explosion is");
    }

    [Fact]
    public void StayInFrameStopsReflectsOrWrapsAtTheScreenEdge()
    {
        // S1 stops at the edge, S2 takes the default reaction, and S3 wraps. Each gets a velocity
        // towards an edge at the start, and M is marked while S1's behaviour is active.
        P.Run(P.Project(new[] {
                Obj("S1", 1.8f, 0.5f, Body(), B("KStayInFrameBehavior", "Stay In Frame", "Reaction", "Stop")),
                Obj("S2", -1.8f, 0, Body(), B("KStayInFrameBehavior", "Stay In Frame")),
                Obj("S3", 0, 0.7f, Body(), B("KStayInFrameBehavior", "Stay In Frame", "Reaction", "Wrap Around")), Obj("M", 1.5f, -0.8f) },
            P.Rule(When(P.Condition("System", "System", "SceneStart")), P.Action("S1", "Physics", "SetVelocity", new Vector3(2, 0, 0)),
                P.Action("S2", "Physics", "SetVelocity", new Vector3(-2, 0, 0)), P.Action("S3", "Physics", "SetVelocity", new Vector3(0, 2, 0))),
            P.Rule(When(P.Condition("S1", "Stay In Frame", "IsActive", true)), Mark("M"))), 12);
        // The screen's right edge in world units, divided by 10 to compare with project positions.
        float right = Camera.main.ScreenToWorldPoint(new Vector3(UnityEngine.Screen.width, 0, 0)).x / 10;
        Assert.Equal(right, P.Pos("S1").x, 2);
        Assert.Equal(Vector2.zero, Vel("S1"));
        // S2's velocity of -20 came back reflected as 20.
        Assert.Equal(new Vector2(20, 0), Vel("S2"));
        Assert.True(P.Pos("S3").y < 0, "wrapped to the bottom");
        // S3 keeps its upward 20 after wrapping to the bottom.
        Assert.Equal(new Vector2(0, 20), Vel("S3"));
        Assert.InRange(Angle("M"), 300f, 359f);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void WrapAroundOnATallScreenKeepsInsideTheFrame()
    {
        // On a tall screen the frame leaves out a band of 181 / 2 pixels at the top and bottom; the
        // run is restarted so the behaviour measures the new screen.
        ExampleScene.Load(P.Project(new[] { Obj("S", 0, -0.5f, Body(), B("KStayInFrameBehavior", "Stay In Frame", "Reaction", "Wrap Around")) },
            P.Rule(When(P.Condition("System", "System", "SceneStart")), P.Action("S", "Physics", "SetVelocity", new Vector3(0, -2, 0)))));
        UnityEngine.Screen.width = 720;
        UnityEngine.Screen.height = 1280;
        // Stopping and running again makes the behaviour measure the new screen size.
        ExampleScene.Manager.Stop();
        ExampleScene.Manager.Run();
        // 1.25 × (1 - 181 / 1280) ≈ 1.073 is the bound S must stay within on both sides.
        float edge = 1.25f * (1 - 181f / 1280);
        for (int frame = 0; frame < 16; frame++)
        {
            // The check runs on each of the 16 frames, so a single frame outside the bound fails
            // the test.
            ExampleScene.Run(1);
            Assert.InRange(P.Pos("S").y, -edge, edge);
        }
        // Moving down from -0.5 at 2 units a second, S passed the bottom bound and wrapped to the
        // top.
        Assert.True(P.Pos("S").y > 0, "wrapped to the top");
    }

    [Fact]
    public void RecorderReplaysItsPathAbsoluteOrFromWhereTheObjectIs()
    {
        // A path is a list of "x,y,z" points, each followed by "|", in world units, ten to a
        // project unit.
        P.Run(P.Project(new[] {
            Obj("R1", 0, 0, B("KRecorderBehavior", "Move Recorder", "Path", "0,0,0|10,0,0|")),
            Obj("R2", -1, 1, B("KRecorderBehavior", "Move Recorder", "Path", "0,0,0|0,-10,0|", "StartPositionType", "Relative", "EndActionType", "Stop")),
            Obj("R3", 1, -1, B("KRecorderBehavior", "Move Recorder", "Path", "5,5,0|")),
            Obj("R4", 0, 0, B("KRecorderBehavior", "Move Recorder", "Path", "0,0,0|5,0,0|10,0,0|", "StartPositionType", "Relative Continuous", "Speed", -1f)) }), 30);
        // R1 follows its absolute path from 0 to 10 and is at 0.98 after 30 frames.
        Assert.Equal(0.98f, P.Pos("R1").x, 2);
        // R2 starts from where it is, (-1, 1), heads down by 1, and is at 0.02 after 30 frames.
        Assert.Equal(0.02f, P.Pos("R2").y, 2);
        Assert.Equal(-0.98f, P.Pos("R4").x, 2);
        ExampleScene.Run(30);
        // R1 is at 0.98 again, so it started its path over.
        Assert.Equal(0.98f, P.Pos("R1").x, 2);
        // R2's Stop end leaves it at the end of its path, y 0.
        Assert.Equal(0f, P.Pos("R2").y, 3);
        // Backwards laps go on from where the last one ended, as steadily as the first.
        Assert.Equal(-1.96f, P.Pos("R4").x, 2);
        // R3's single-point path leaves it where it was placed.
        Assert.Equal(new Vector3(1, -1, 0), P.Pos("R3"));
    }

    [Fact]
    public void AWorldCanvasGetsTheSceneCamera()
    {
        P.Run(P.Project(new string[0]), 2);
        var go = new GameObject("World canvas");
        Canvas canvas = go.AddComponent<Canvas>();
        // Adding the component to an object that already has a Canvas sets that canvas's
        // worldCamera at once.
        go.AddComponent<AutoWorldCanvasSetter>();
        Assert.NotNull(canvas.worldCamera);
        Assert.Same(Camera.main, canvas.worldCamera);
    }

    [Fact]
    public void WindowResizeListenerTellsOfEachNewAspectOnly()
    {
        P.Run(P.Project(new string[0]), 2);
        var seen = new List<float>();
        // Each notification adds the aspect ratio it carries to the list.
        WindowResizeListener.I.onWindowResized += seen.Add;
        ExampleScene.Run(40);
        // Forty frames at 1280 × 720 give exactly one notification.
        Assert.Equal(new[] { 1280f / 720f }, seen);
        UnityEngine.Screen.width = 1024;
        UnityEngine.Screen.height = 768;
        ExampleScene.Run(20);
        // The new size gives exactly one more, and aspectRatio holds the latest.
        Assert.Equal(new[] { 1280f / 720f, 1024f / 768f }, seen);
        Assert.Equal(1024f / 768f, WindowResizeListener.I.aspectRatio);
    }
}
