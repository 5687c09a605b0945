/*
 * Each test builds a project as JSON text with the ProjectJson helpers: objects, plus rules made
 * of conditions and Base or System actions. It runs the project for a set number of frames, with
 * input lines such as "2 keydown Space" (frame, then event). It then checks positions, angles,
 * components, the camera or the scene description. The expected values are traced frame by frame
 * from the rule arguments. They work out at a thirtieth of a second per frame, and Describe and
 * the camera report ten world units per project unit.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static ProjectJson;

/// <summary>Input conditions on the System object, and the Base behaviour every scene object has:
/// moving, looks and physical flags, sensing, camera and sound.</summary>
public class BaseBehaviorTests
{
    /// <summary>
    /// Key, scroll, gamepad and scene-start conditions are read from the System object's behaviour
    /// that is also named System, so both names are this string.
    /// </summary>
    const string Sys = "System";

    /// <summary>
    /// As the counts below show, Start fires on the first frame only and Every fires on each frame.
    /// Key passes the key code as the condition's only argument.
    /// </summary>
    static string Start() { return Condition(Sys, Sys, "SceneStart"); }
    static string Every() { return Condition(Sys, Sys, "EveryFrame"); }
    static string Key(string method, KeyCode key) { return Condition(Sys, Sys, method, key); }
    /// <summary>
    /// Base and If address the behaviour named Base on the given object, which every non-System
    /// action and condition in these tests uses.
    /// </summary>
    static string Base(string obj, string method, params object[] args) { return Action(obj, "Base", method, args); }
    static string If(string obj, string method, params object[] args) { return Condition(obj, "Base", method, args); }
    static string Sprite() { return Behavior("KSpriteBehavior", "Sprite"); }

    /// <summary>
    /// Looks the object up by name in the running manager, so it is only meaningful after Run has
    /// loaded the project.
    /// </summary>
    static Transform T(string name) { return ExampleScene.Manager.GetObject(name).transform; }

    /// <summary>
    /// Compares only x and y, each to three decimal places, so a z offset such as the camera's −10
    /// does not matter.
    /// </summary>
    static void Near(float x, float y, Vector3 v)
    {
        Assert.Equal(x, v.x, 3);
        Assert.Equal(y, v.y, 3);
    }

    [Fact]
    public void KeyAndClickConditionsFireOnTheirEdgesAndWhileHeld()
    {
        // Input lines name the frame the event happens on; a key or button counts as held from its
        // down frame up to the frame before its up.
        Run(Project(new[] { Object("A", Vector3.zero), Object("B", Vector3.zero) },
            Rule(new[] { Key("KeyDown", KeyCode.Space) }, Base("A", "MoveUp", 1f)),
            Rule(new[] { Key("KeyPressed", KeyCode.RightArrow) }, Base("A", "MoveRight", 0.1f)),
            Rule(new[] { Key("KeyUp", KeyCode.Space) }, Base("A", "MoveLeft", 5f)),
            Rule(new[] { Key("ClickDown", KeyCode.Mouse0) }, Base("B", "MoveUp", 1f)),
            Rule(new[] { Key("Clicked", KeyCode.Mouse0) }, Base("B", "MoveRight", 0.1f)),
            Rule(new[] { Key("ClickUp", KeyCode.Mouse0) }, Base("B", "MoveLeft", 5f)),
            Rule(new[] { If("A", "LargerThan", SceneObject("Ghost")) }, Base("B", "MoveDown", 9f))), // no such object: false, keys still read
            12, "2 keydown Space", "3 keydown RightArrow", "7 keyup RightArrow", "8 keyup Space",
            "2 mousedown 10 10", "6 mouseup 10 10");

        // For A, Space down on frame 2 moves it up 1, and RightArrow held on frames 3 to 6 gives
        // four moves of 0.1. Space up on frame 8 then moves it left 5: 0.4 − 5 = −4.6. B gets the
        // same result from the mouse, clicked on frames 2 to 5, and its MoveDown 9 never runs.
        Near(-4.6f, 1, Pos("A"));
        Near(-4.6f, 1, Pos("B"));
        Assert.Empty(EngineLoop.Errors);
    }

    [Theory]
    [InlineData("Xbox One For Windows, Gamepad", "XboxOne", 0.21f, 0.9f, 270f)] // the first pad counts
    [InlineData("Gamepad", "Gamepad", 0.3f, -0.1f, 0f)] // not a supported pad: only the axes count
    public void ScrollAndGamepadConditionsReadTheAxesAndThePadButtons(string pads, string pad, float x, float y, float angle)
    {
        // Pad buttons are named as the letter followed by the pad kind, e.g. "AXboxOne", and the
        // joysticks line on frame 1 lists the connected pads.
        Run(Project(new[] { Object("C", Vector3.zero), Object("D", Vector3.zero) },
            Rule(new[] { Condition(Sys, Sys, "ScrollUp", 0.01f) }, Base("C", "MoveUp", 1f)),
            Rule(new[] { Condition(Sys, Sys, "ScrollDown", 0.01f) }, Base("C", "MoveDown", 0.5f)),
            Rule(new[] { Condition(Sys, Sys, "JoyAxis", "Vertical Negative") }, Base("D", "MoveDown", 0.1f)),
            Rule(new[] { Condition(Sys, Sys, "JoyAxis", "Horizontal Positive") }, Base("D", "MoveRight", 0.1f)),
            Rule(new[] { Condition(Sys, Sys, "JoyDown", "A") }, Base("D", "MoveUp", 1f)),
            Rule(new[] { Condition(Sys, Sys, "JoyPressed", "B") }, Base("D", "MoveLeft", 0.01f)),
            Rule(new[] { Condition(Sys, Sys, "JoyUp", "A") }, Base("D", "RotateClockwise", 90f))),
            12, "1 joysticks " + pads, "3 axis Mouse ScrollWheel 0.5", "4 axis Mouse ScrollWheel 0", "5 axis Mouse ScrollWheel -0.5",
            "6 axis Mouse ScrollWheel 0", "2 axis HorizontalAxis 0.5", "5 axis HorizontalAxis 0.005", "2 axis VerticalAxis -1",
            "3 axis VerticalAxis 0", "3 buttondown A" + pad, "5 buttonup A" + pad, "4 buttondown B" + pad);

        // A scroll of 0.5 on frame 3 is beyond ScrollUp's 0.01 once, since the axis is back to 0
        // on frame 4. Then −0.5 on frame 5 fires ScrollDown once: 1 − 0.5 = 0.5.
        Near(0, 0.5f, Pos("C"));
        // For D, horizontal 0.5 on frames 2 to 4 gives three moves of 0.1, and the 0.005 from
        // frame 5 moves nothing; vertical −1 on frame 2 gives −0.1. With an Xbox pad, B held on
        // frames 4 to 12 takes off nine steps of 0.01 (0.21). A down on frame 3 adds 1 (0.9), and
        // A up on frame 5 turns D 90° clockwise, which Unity reports as z 270.
        Near(x, y, Pos("D"));
        Assert.Equal(angle, T("D").eulerAngles.z, 2);
    }

    [Fact]
    public void MoveRotateAndScaleActionsAndPositionAndAngleConditions()
    {
        // Actions in one list run in order, so D copies B's position after B has already been
        // turned and translated, giving (0.9, 1) for both.
        Run(Project(new[] { Object("A", Vector3.zero), Object("B", new Vector3(1, 1, 0)), Object("C", Vector3.zero), Object("D", Vector3.zero) },
            Rule(new[] { Start() }, Base("A", "MoveRight", 1f), Base("A", "Grow", 10f), Base("B", "SetRotation", 90f), Base("B", "TranslateUp", 0.1f),
                Base("C", "SetPosition", new Vector3(2, 3, 0)), Base("C", "SetScale", new Vector3(2000, 2, 0)), Base("C", "Shrink", 50f),
                Base("D", "SetPositionToObject", SceneObject("B")), Base("D", "RotateCounterClockwise", 45f)),
            Rule(new[] { If("A", "IsLeftOfObject", SceneObject("C")) }, Base("A", "MoveUp", 0.5f)),
            Rule(new[] { If("C", "IsAboveCoordinate", 2.5f) }, Base("C", "MoveRight", 1f)),
            Rule(new[] { If("B", "IsAngleGreaterThan", 80f), If("B", "IsAngleLessThan", 100f), Logic("And") }, Base("B", "RotateClockwiseOverTime", 30f)),
            Rule(new[] { Every() }, Base("A", "MoveDownOverTime", 3f))), 3);

        // A moves right 1 once, then up 0.5 on each of the three frames while left of C, less
        // MoveDownOverTime at 3 per second for three thirtieths of a second: 1.5 − 0.3 = 1.2.
        Near(1, 1.2f, Pos("A"));
        // The numbers fit Grow and Shrink changing each scale axis by a hundredth of their
        // argument: 1 + 0.1 = 1.1 here, and 999 − 0.5 and 2 − 0.5 for C.
        Assert.Equal(1.1f, T("A").localScale.x, 3);
        Near(0.9f, 1, Pos("B")); // translated along its own up, which points left
        // B starts at 90°, inside the 80–100 window, and turns clockwise at 30° per second for
        // three frames: 90 − 3 = 87.
        Assert.Equal(87f, T("B").eulerAngles.z, 2);
        // C sits at y 3, above 2.5, so it moves right 1 on each of the three frames: 2 + 3 = 5.
        Near(5, 3, Pos("C"));
        Assert.Equal(new Vector3(998.5f, 1.5f, 1), T("C").localScale); // capped at 999 before shrinking
        Near(0.9f, 1, Pos("D"));
        Assert.Equal(45f, T("D").eulerAngles.z, 2);
        // The Base behaviour's Position property follows the moved transform and is given in
        // project units.
        Assert.Equal(new Vector3(5, 3, 0), ExampleScene.Manager.GetObject("C").GetBehaviorByName("Base").GetProperty("Position").value);
    }

    [Fact]
    public void HiddenSolidMaterialAndLayer()
    {
        Run(Project(new[] {
                Object("A", Vector3.zero, Sprite()),
                Object("B", new[] { Behavior("KBaseBehavior", "Base", "Position", Vector3.one, "Hidden", true, "Material", "Ice", "Solid", false) }),
                Object("C", new[] { Behavior("KBaseBehavior", "Base", "Layer", "User Interface") }) },
            Rule(new[] { Start() }, Base("A", "SetHidden", true), Base("A", "SetMaterial", "Bouncy"), Base("B", "SetMaterial", "None")),
            Rule(new[] { If("A", "IsHidden", true), If("A", "IsMaterial", "Bouncy"), Logic("And") }, Base("A", "MoveUp", 1f)),
            Rule(new[] { If("B", "IsMaterial", "None"), If("B", "IsSolid", false), Logic("And") }, Base("B", "MoveRight", 1f))), 1);

        // SetHidden switches off the sprite's renderer rather than the object, and SetMaterial
        // sets a shared physics material named after the choice.
        Assert.False(T("A").GetComponentInChildren<SpriteRenderer>().enabled);
        PhysicsMaterial2D bouncy = T("A").GetComponent<Collider2D>().sharedMaterial;
        Assert.Equal("Bouncy", bouncy.name);
        Assert.Equal(0.9f, bouncy.bounciness);
        // While running, A is solid, so its collider is not a trigger; B's Solid false shows as a
        // trigger, and material None shows as no material.
        Assert.False(T("A").GetComponent<Collider2D>().isTrigger);
        Assert.Null(T("B").GetComponent<Collider2D>().sharedMaterial);
        Assert.True(T("B").GetComponent<Collider2D>().isTrigger);
        // Both moves need two conditions joined by And: A goes 0 + 1 up, and B goes from (1, 1)
        // one unit right.
        Near(0, 1, Pos("A"));
        Near(2, 1, Pos("B"));
        // The User Interface layer reparents C under the manager's UI root and sets the scene UI
        // layer number.
        Assert.Same(ExampleScene.Manager.UIObjects.transform, T("C").parent);
        Assert.Equal(KConstants.SceneUILayer, T("C").gameObject.layer);

        // Stop restores the edit-time state: the sprite shows again and A's collider is a trigger
        // again.
        ExampleScene.Manager.Stop();
        Assert.True(T("A").GetComponentInChildren<SpriteRenderer>().enabled);
        Assert.True(T("A").GetComponent<Collider2D>().isTrigger);
    }

    [Fact]
    public void ABallFallingOnAFloorCollidesOnceAndTouchesWhileResting()
    {
        Run(Project(new[] { Object("Ball", Vector3.up, Behavior("KPhysicsBehavior", "Physics")), Object("Floor", new Vector3(0, -1, 0)), Object("Mark", new Vector3(3, 0, 0)) },
            Rule(new[] { If("Ball", "CollidedWithObject", SceneObject("Floor")) }, Base("Mark", "MoveUp", 1f)),
            Rule(new[] { If("Floor", "IsTouchingObject", SceneObject("Ball")) }, Base("Mark", "MoveRight", 0.01f))), 1);
        Go("Floor").SetActive(false); // switched off and on while running, before the ball lands
        Go("Floor").SetActive(true);
        // One frame plus 59 more gives the ball time to fall and come to rest on the floor.
        ExampleScene.Run(59);

        // Ball and floor are both 1 × 1, so on a floor centred at −1 the ball rests with its
        // centre at 0.
        Near(0, 0, Pos("Ball"));
        // Mark rose exactly 1, so CollidedWithObject fired on one frame only, even though the
        // floor was switched off and on.
        Assert.Equal(1f, Pos("Mark").y, 3);
        Assert.InRange(Pos("Mark").x, 3.1f, 3.2f); // touching for the last 10 to 20 frames
        Assert.False(Go("Floor").GetComponent<KBaseBehavior>().IsGroup("G")); // in no group
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void TapsVisibilityAndLifetime()
    {
        Run(Project(new[] {
                Object("Near", new Vector3(0.5f, 0, 0), Sprite()), Object("Far", new Vector3(30, 0, 0), Sprite()),
                Object("Gone", new[] { Behavior("KBaseBehavior", "Base", "Hidden", true), Sprite() }) },
            Rule(new[] { If("Near", "TouchDown") }, Base("Near", "MoveRight", 1f)),
            Rule(new[] { If("Near", "TouchHeld") }, Base("Near", "RotateClockwise", 10f)),
            Rule(new[] { If("Near", "TouchUp") }, Base("Near", "MoveLeft", 3f)),
            Rule(new[] { If("Near", "IsSeen", true) }, Base("Near", "MoveUp", 0.1f)),
            Rule(new[] { If("Far", "IsSeen", false) }, Base("Far", "MoveUp", 0.1f)),
            Rule(new[] { If("Gone", "IsSeen", true) }, Base("Gone", "MoveUp", 0.1f)),
            Rule(new[] { If("Far", "ExistedShorterThan", 0.15f) }, Base("Far", "MoveRight", 1f)),
            Rule(new[] { If("Gone", "ExistedLongerThan", 0.15f) }, Base("Gone", "MoveRight", 1f))),
            8, "2 mousedown 790 360", "5 mouseup 790 360");

        // Near moves right 1 on TouchDown (frame 2) and left 3 on TouchUp (frame 5): 0.5 + 1 − 3 =
        // −1.5. IsSeen holds on all eight frames, giving 0.8 up, and TouchHeld on frames 2 to 4
        // gives three 10° clockwise turns, reported as 330.
        Near(-1.5f, 0.8f, Pos("Near"));
        Assert.Equal(330f, T("Near").eulerAngles.z, 2);
        // Far is off screen, so IsSeen false fires on all eight frames (0.8 up).
        // ExistedShorterThan 0.15 holds on four frames of 1/30 s: 30 + 4 = 34.
        Near(34, 0.8f, Pos("Far"));
        // Gone is hidden and never counts as seen, while ExistedLongerThan 0.15 holds on the last
        // four frames.
        Near(4, 0, Pos("Gone"));
    }

    [Fact]
    public void IsSeenOnAnObjectWithoutRendererCountsAsNotSeen()
    {
        Run(Project(new[] { Object("Plain", Vector3.zero), Object("Other", Vector3.zero) },
            Rule(new[] { If("Plain", "IsSeen", false) }, Base("Plain", "MoveUp", 1f)),
            Rule(new[] { Every() }, Base("Other", "MoveUp", 1f))), 2);

        // Plain moved on both frames, just like the Every rule on Other.
        Near(0, 2, Pos("Plain"));
        Near(0, 2, Pos("Other"));
        Assert.Empty(EngineLoop.Errors);
    }

    [Theory]
    [InlineData("LargerThan", true)]
    [InlineData("SmallerThan", false)]
    [InlineData("WiderThan", true)]
    [InlineData("NarrowerThan", false)]
    [InlineData("TallerThan", false)]
    [InlineData("ShorterThan", true)]
    public void SizeComparisonsUseTheObjectsBounds(string method, bool expected)
    {
        // Big is 3 × 0.5 (area 1.5), Box is 1 × 1: larger and wider, but shorter.
        Run(Project(new[] {
                Object("Big", new[] { Behavior("KBaseBehavior", "Base", "Position", Vector3.zero, "Scale", new Vector3(3, 0.5f, 1)) }),
                Object("Box", new Vector3(5, 0, 0)) },
            Rule(new[] { If("Big", method, SceneObject("Box")) }, Base("Big", "MoveUp", 1f))), 1);

        // Each case runs one frame, so a true comparison leaves Big at exactly y 1 and a false one
        // at 0.
        Assert.Equal(expected ? 1f : 0f, Pos("Big").y, 3);
    }

    [Fact]
    public void JointLinesShownOrHiddenDoNotCountInTheSize()
    {
        // A's hinge line reaches C; S's strut line to T is hidden. Both are 1 × 1, as B is.
        Run(Project(new[] {
                Object("A", new Vector3(-1, 0, 0), Behavior("KHingeJointBehavior", "behavior", "Join To", "C")),
                Object("B", new Vector3(1, 0, 0)), Object("C", new Vector3(1, -1, 0)),
                Object("S", new Vector3(0, 1, 0), Behavior("KStrutBehavior", "behavior", "Join To", "T")), Object("T", new Vector3(0, -2, 0)) },
            Rule(new[] { If("A", "WiderThan", SceneObject("B")) }, Base("B", "MoveUp", 1f)),
            Rule(new[] { If("S", "NarrowerThan", SceneObject("B")) }, Base("B", "MoveDown", 0.5f))), 3);

        Assert.True(Go("A").GetComponentInChildren<LineRenderer>().enabled);
        // Neither rule fired in three frames, since a fire would leave B at 3 or −1.5, so even the
        // shown hinge line adds nothing to A's width.
        Assert.Equal(0f, Pos("B").y, 3);
    }

    [Fact]
    public void ChaseCamFollowsAMovingObjectUntilTheCameraIsSetOnAnother()
    {
        string project = Project(new[] { Object("A", new Vector3(0.5f, 0, 0)), Object("B", new Vector3(-1, 2, 0)) },
            Rule(new[] { Start() }, Base("A", "ChaseCam", "Fixed Orientation")),
            Rule(new[] { Every() }, Base("A", "MoveRight", 0.1f), Base("A", "RotateClockwise", 10f)),
            Rule(new[] { Key("KeyDown", KeyCode.Space) }, Base("B", "SetCamPosition")));
        Run(project, 5);
        // Under ChaseCam the camera takes A's x and y at z −10. A moved right 0.1 on each of five
        // frames, from 0.5 to 1.0, which Describe gives as 10 in world units, and Fixed
        // Orientation keeps the angle 0 though A has turned 50°.
        Assert.Equal(T("A").position, Camera.main.transform.position - new Vector3(0, 0, -10));
        Assert.Contains("camera pos=(10, 0) angle=0 ", ExampleScene.Describe());

        // Space on the first of five more frames puts the camera on B at (−1, 2), which is (−10,
        // 20) in world units, and A is no longer followed.
        ExampleScene.Run(5, new[] { "1 keydown Space" });
        Assert.Contains("camera pos=(-10, 20) angle=0 ", ExampleScene.Describe());
        Assert.Equal(-10f, Camera.main.transform.position.z);
    }

    [Theory]
    [InlineData("SmoothChaseCam")]
    [InlineData("SmoothSetCamPosition")]
    public void SmoothCameraActionsEaseTowardTheObject(string method)
    {
        Run(Project(new[] { Object("A", new Vector3(2, 1, 0)) },
            Rule(new[] { Start() }, method == "SmoothChaseCam" ? Base("A", method, "Orientate to Object") : Base("A", method)),
            Rule(new[] { Start() }, Base("A", "SetRotation", 90f))), 2);
        Vector3 early = Camera.main.transform.position;
        // After two frames the camera is partway toward A at (20, 10) in world units, on the line
        // where y is half of x.
        Assert.InRange(early.x, 1f, 19f);
        Assert.Equal(early.x / 2, early.y, 3);

        ExampleScene.Run(60);
        Near(20, 10, Camera.main.transform.position);
        // Only SmoothChaseCam with Orientate to Object follows A's 90° rotation.
        Assert.Equal(method == "SmoothChaseCam" ? 90f : 0f, Camera.main.transform.eulerAngles.z, 1);
    }

    [Fact]
    public void PlaySoundPlaysTheClipThroughTheAudioManagerAndAnUnknownNameLeavesItPlaying()
    {
        Run(Project(new[] { Object("A", Vector3.zero), Object("B", Vector3.zero) },
            Rule(new[] { Key("KeyDown", KeyCode.Space) }, Base("A", "PlaySound", Sound("click"))),
            Rule(new[] { Key("KeyDown", KeyCode.Return) }, Base("B", "PlaySound", Sound("no such sound")), Base("B", "MoveUp", 1f))),
            5, "2 keydown Space", "4 keydown Return");

        Assert.Contains("sound effect=playing click\n", ExampleScene.Describe());
        // The unknown sound name does not stop the rest of the rule: B still moves up 1.
        Assert.Equal(1f, Pos("B").y);
        Assert.Equal("click", GalnoVo.AudioManager.I.GetComponent<AudioSource>().clip.name);

        ExampleScene.Run(10); // the clip lasts 0.25 s
        Assert.Contains("sound effect=stopped\n", ExampleScene.Describe());
    }
}
