/*
 * Checks the visual and sound behaviours by loading projects through ProjectJson, aliased P, and
 * running them for some frames with key events. It then reads what the behaviours made: sprite
 * textures and their pixels, renderer colours and sorting orders, colliders, trail and material
 * settings, transforms and the text of ExampleScene.Describe. Img and Sfx are the asset ids the
 * sprite, GIF and sound behaviours load. Rend finds an object's SpriteRenderer, and Frame reads
 * the centre pixel of its current texture to tell GIF frames apart by colour. The local Line finds
 * a line a behaviour writes beneath its object in the description.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using P = ProjectJson;

/// <summary>Sprite, GIF, fade, transition, trail, scrolling texture and sound behaviours.</summary>
public class LookTests
{
    const string Img = "7c9e6679-7425-40de-944b-e07fc1f90ae7";   // 60x30, opaque but for one clear corner pixel
    const string Sfx = "2b1f5c3e-8d4a-4f6b-9e7c-0a1d2c3b4e5f";   // 0.25 s
    /// <summary>
    /// The plain sprite behaviour on Img, shared by the tests that only need a visible image.
    /// </summary>
    static readonly string Sprite = P.Behavior("KSpriteBehavior", "Sprite", "SpriteUUID", Img);

    /// <summary>
    /// The renderer sits on a child object, named "Sprite" as the flip check finds it, so it is
    /// looked up among the children.
    /// </summary>
    static SpriteRenderer Rend(string name) { return P.Go(name).GetComponentInChildren<SpriteRenderer>(); }
    /// <summary>
    /// Every GIF here starts from the "sample" GIF id, and the extra props, names each followed by
    /// a value, are appended after it.
    /// </summary>
    static string Gif(params object[] props) { return P.Behavior("KGifBehavior", "Gif", new object[] { "GifUUID", "sample" }.Concat(props).ToArray()); }
    /// <summary>
    /// These rules use the KeyDown condition, not the KeyPressed condition of the joint tests. The
    /// name must be a KeyCode member, or Enum.Parse throws ArgumentException.
    /// </summary>
    static string Key(string key) { return P.Condition("System", "System", "KeyDown", (KeyCode)System.Enum.Parse(typeof(KeyCode), key)); }
    /// <summary>
    /// Each get returns a new one-element condition array for rules that run on every frame.
    /// </summary>
    static string[] Every { get { return new[] { P.Condition("System", "System", "EveryFrame") }; } }

    [Fact]
    public void SpriteShowsItsImageWithOpacityFlipColourAndDepth()
    {
        // Tree gets opacity 50 and a horizontal flip every frame. Rock loses 30 opacity each
        // frame, and once Rock is under 1, Tree is also flipped vertically.
        P.Run(P.Project(new[] {
            P.Object("Tree", new Vector3(-0.5f, 0, 0), P.Behavior("KSpriteBehavior", "Sprite", "SpriteUUID", Img, "Collider", "Box", "Depth Index", "7")),
            P.Object("Rock", new Vector3(0.5f, 0, 0), P.Behavior("KSpriteBehavior", "Sprite", "SpriteUUID", "no-such-image", "Color", Color.red)),
        }, P.Rule(Every, P.Action("Tree", "Sprite", "SetOpacity", 50f), P.Action("Tree", "Sprite", "SetFlippedHorizontally", true),
                P.Action("Rock", "Sprite", "ChangeOpacity", -30f)),
           P.Rule(new[] { P.Condition("Rock", "Sprite", "OpacityLessThan", 1f) }, P.Action("Tree", "Sprite", "SetFlippedVertically", true))), 5);

        SpriteRenderer tree = Rend("Tree");
        // The 60 by 30 image grows by the 2-pixel clear margin on each side: 60 + 4 by 30 + 4.
        Assert.Equal(new Vector2(64, 34), new Vector2(tree.sprite.texture.width, tree.sprite.texture.height));
        Assert.Equal(300f, tree.sprite.pixelsPerUnit);
        // Opacity is a percentage, so 50 gives an alpha of 0.5.
        Assert.Equal(0.5f, tree.color.a);
        // The "Depth Index" string "7" becomes the sorting order.
        Assert.Equal(7, tree.sortingOrder);
        // Both flips show as a negative scale on the "Sprite" child. The vertical one shows that
        // Rock's opacity fell under 1 within the five frames.
        Assert.Equal(new Vector2(-1, -1), (Vector2)P.Go("Tree").transform.Find("Sprite").localScale);
        // Single fails unless there is exactly one Collider2D, so the Box choice leaves one box
        // and no other shape.
        BoxCollider2D box = Assert.IsType<BoxCollider2D>(P.Go("Tree").GetComponents<Collider2D>().Single());
        // The box's width is the texture width over 300 pixels per unit, margin included: 64 /
        // 300, about 0.213.
        Assert.Equal(64 / 300f, box.size.x, 4);
        // A missing image leaves the object without one; its opacity stops at 0.
        Assert.Null(Rend("Rock").sprite);
        // The red stays, and four steps of -30 take the alpha from 1 past 0, where it is held.
        Assert.Equal(new Color(1, 0, 0, 0), Rend("Rock").color);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AnImageWithClearPixelsGetsAClearMarginOnEverySide()
    {
        P.Run(P.Project(new[] { P.Object("Tree", Sprite) }), 2);
        Texture2D t = Rend("Tree").sprite.texture;
        int m = 2;   // 2.6% of 60, rounded
        // Checks the outermost pixel, i = 0, and the innermost margin pixel, i = m - 1, on all
        // four edges, at row 10 and column 20.
        foreach (int i in new[] { 0, m - 1 })
        {
            Assert.Equal(0f, t.GetPixel(i, 10).a);
            Assert.Equal(0f, t.GetPixel(t.width - 1 - i, 10).a);
            Assert.Equal(0f, t.GetPixel(20, i).a);
            Assert.Equal(0f, t.GetPixel(20, t.height - 1 - i).a);
        }
        // Column m is the first image pixel on the left and width - 1 - m the last on the right;
        // both are opaque.
        Assert.Equal(1f, t.GetPixel(m, 10).a);
        Assert.Equal(1f, t.GetPixel(t.width - 1 - m, 10).a);
    }

    [Fact]
    public void ReloadingAnImageReleasesTheSpriteMadeForThePreviousOne()
    {
        P.Run(P.Project(new[] { P.Object("Tree", Sprite) }), 2);
        Sprite before = Rend("Tree").sprite;
        // Rebuilding the atlas makes a new sprite, and the one frame after lets Unity's
        // end-of-frame destruction of the old one take place.
        P.Go("Tree").GetComponent<KSpriteBehavior>().RefreshTextureAtlas(false);
        ExampleScene.Run(1);
        // Unity's == reports a destroyed object as null, so this checks that the old sprite and
        // its texture were destroyed, not merely replaced.
        Assert.True(before == null && before.texture == null);
        // The new sprite keeps the 64-pixel width, margin included.
        Assert.Equal(64, Rend("Tree").sprite.texture.width);
    }

    [Fact]
    public void FlippingASpriteOrGifWithoutAColliderBuildsOne()
    {
        ExampleScene.Load(P.Project(new[] { P.Object("Tree", Sprite), P.Object("Anim", Gif()) },
            P.Rule(new[] { Key("F") }, P.Action("Tree", "Sprite", "SetFlippedHorizontally", true), P.Action("Anim", "Gif", "SetFlippedHorizontally", true))));
        ExampleScene.Run(1);
        foreach (string name in new[] { "Tree", "Anim" })
            Object.DestroyImmediate(P.Go(name).GetComponent<Collider2D>());
        ExampleScene.Run(2, new[] { "1 keydown F" });
        foreach (string name in new[] { "Tree", "Anim" })
            Assert.IsType<PolygonCollider2D>(P.Go(name).GetComponents<Collider2D>().Single());
        Assert.Empty(EngineLoop.Errors);
    }

    [Theory]
    [InlineData("Circle", typeof(CircleCollider2D))]
    [InlineData("Polygon", typeof(PolygonCollider2D))]
    public void TheColliderFollowsTheChosenShape(string shape, System.Type type)
    {
        P.Run(P.Project(new[] { P.Object("Tree", P.Behavior("KSpriteBehavior", "Sprite", "Collider", shape, "SpriteUUID", Img)) },
            P.Rule(Every, P.Action("Tree", "Sprite", "SetFlippedHorizontally", true))), 3);
        Collider2D c = P.Go("Tree").GetComponents<Collider2D>().Single();
        Assert.IsType(type, c);
        // The world bounds are ten times the 64 / 300 local width, about 2.133.
        Assert.Equal(64 / 300f * 10, c.bounds.size.x, 3);
        Assert.Empty(EngineLoop.Errors);
    }

    [Theory]
    [InlineData("150", "Scene", 100)]
    [InlineData("-5", "Background", -1000)]
    public void DepthIndexIsClampedAndBackgroundSortsBehind(string depth, string layer, int order)
    {
        P.Run(P.Project(new[] { P.Object("Tree", P.Behavior("KBaseBehavior", "Base", "Layer", layer), P.Behavior("KSpriteBehavior", "Sprite", "SpriteUUID", Img)) },
            P.Rule(Every, P.Action("Tree", "Sprite", "SetDepthIndex", depth))), 2);
        // A depth of 150 on the Scene layer is held to 100, while -5 on the Background layer gives
        // -1000, behind any scene depth in this range.
        Assert.Equal(order, Rend("Tree").sortingOrder);
    }

    static readonly Color Green = new Color(0, 1, 0, 1);
    /// <summary>
    /// Each frame of the test GIF is a single colour, so the centre pixel of the current texture
    /// tells which frame is showing.
    /// </summary>
    static Color Frame(string name) { Texture2D t = Rend(name).sprite.texture; return t.GetPixel(t.width / 2, t.height / 2); }

    [Fact]
    public void GifShowsItsFirstFrameThenPlaysAndStopsOnTheLastWithoutLoop()
    {
        // Anim plays once. Still is inactive. Empty has an empty GIF id, and Lost has one that
        // loads nothing.
        ExampleScene.Load(P.Project(new[] {
            P.Object("Anim", Gif("Loop", false)),
            P.Object("Still", Gif("Active", false)),
            P.Object("Empty", P.Behavior("KGifBehavior", "Gif", "GifUUID", "")),
            P.Object("Lost", P.Behavior("KGifBehavior", "Gif", "GifUUID", "no-such-gif")),
        }));
        ExampleScene.Run(1);
        // After one frame the GIF shows its first frame, red.
        Assert.Equal(Color.red, Frame("Anim"));
        ExampleScene.Run(3);   // 0.13 s at 30 frames a second, frames last 0.1 s
        Assert.Equal(Green, Frame("Anim"));
        ExampleScene.Run(3);
        // Seven frames in all are about 0.23 s, inside the third 0.1 s frame, which is blue.
        Assert.Equal(Color.blue, Frame("Anim"));
        ExampleScene.Run(20);
        // Twenty more frames pass the end of the GIF, and without Loop it stays on its last frame.
        Assert.Equal(Color.blue, Frame("Anim"));
        // IsPlaying with false holds for this stopped GIF, the same reading the Jumper rule in the
        // next test depends on.
        Assert.Equal(true, P.Go("Anim").GetComponent<KObject>().GetBehaviorByName("Gif").InvokeMethod("IsPlaying", new object[] { false }));
        // An inactive GIF stays on its first frame.
        Assert.Equal(Color.red, Frame("Still"));
        Assert.Null(Rend("Empty").sprite);
        Assert.Null(Rend("Lost").sprite);
        Assert.Contains("sprite=none", Line("Rotation", "Empty"));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AGifObjectAddedToTheSceneScalesIn()
    {
        ExampleScene.Load(P.Project(new string[0]));
        ExampleScene.Run(1);
        // The object is added at run time, as a GIF from the "sample" id, at the origin.
        KSceneObject added = ExampleScene.Manager.AddObjectToWorldWithUUIDAndPos("sample", "Anim", Vector3.zero, "gif");
        ExampleScene.Run(2);
        // Two frames in, it is still growing, between 0.8 and 0.95 of full size; twenty frames
        // later it is at full size.
        Assert.InRange(added.transform.localScale.x, 0.8f, 0.95f);
        ExampleScene.Run(20);
        Assert.Equal(1f, added.transform.localScale.x, 3);
    }

    /// <summary>
    /// Searches from the line that begins with under and a space, and returns the first line whose
    /// text, with leading spaces trimmed, begins with name and a space. If under is not found,
    /// FindIndex gives -1, Skip(-1) skips nothing, and the search runs from the top. If no line
    /// matches name, First throws InvalidOperationException.
    /// </summary>
    static string Line(string name, string under)
    {
        string[] lines = ExampleScene.Describe().Split('\n');
        int at = System.Array.FindIndex(lines, l => l.StartsWith(under + " "));
        return lines.Skip(at).First(l => l.TrimStart().StartsWith(name + " "));
    }

    [Fact]
    public void GifLoopsAndRulesJumpToAFramePauseAndAskWhetherItPlays()
    {
        ExampleScene.Load(P.Project(new[] { P.Object("Loops", Gif()), P.Object("Jumper", Gif("Active", false)) },
            P.Rule(new[] { Key("A") }, P.Action("Jumper", "Gif", "SetFrame", 50f)),
            P.Rule(new[] { P.Condition("Jumper", "Gif", "IsPlaying", false) }, P.Action("Jumper", "Gif", "SetOpacity", 40f)),
            P.Rule(new[] { Key("S") }, P.Action("Loops", "Gif", "SetActive", false))));
        // Eleven frames at 30 a second are about 0.37 s, beyond the 0.3 s that three 0.1 s frames
        // take.
        ExampleScene.Run(11, new[] { "2 keydown A" });
        Assert.Equal(Color.red, Frame("Loops"));   // past the last frame, back to the first
        // The A press on frame 2 moved the inactive Jumper to another frame without starting it,
        // so it shows green.
        Assert.Equal(Green, Frame("Jumper"));
        // Jumper is not playing, so its IsPlaying-false rule set opacity 40, an alpha of 0.4.
        Assert.Equal(0.4f, Rend("Jumper").color.a, 3);
        // S comes on frame 3 of 20 more, so Loops stops after 13 or 14 frames, about 0.43 to 0.47
        // s, in its fifth 0.1 s frame. Counting red, green, blue from the start, that is green,
        // and it stays there while stopped.
        ExampleScene.Run(20, new[] { "3 keydown S" });
        Assert.Equal(Green, Frame("Loops"));
    }

    [Fact]
    public void FadeInRunsAtStartAndTellsWhenItIsComplete()
    {
        // A uses the default fade, and C fades to opacity 50 at speed 1. A turns red once its fade
        // reports complete.
        ExampleScene.Load(P.Project(new[] {
            P.Object("A", Sprite, P.Behavior("KFadeBehavior", "Fade")),
            P.Object("C", Sprite, P.Behavior("KFadeBehavior", "Fade", "Transition", "Fade To Opacity", "Fade To", 50f, "Speed", 1f)),
        }, P.Rule(new[] { P.Condition("A", "Fade", "TransitionComplete") }, P.Action("A", "Sprite", "SetColor", Color.red)),
           P.Rule(new[] { Key("O") }, P.Action("A", "Fade", "FadeOut"))));
        ExampleScene.Run(2, new[] { "2 keydown O" });   // a second fade while one runs is ignored
        // Two frames in, A is only partly faded in, and the O press has not turned it back.
        Assert.InRange(Rend("A").color.a, 0.01f, 0.3f);
        ExampleScene.Run(8);
        Assert.InRange(Rend("A").color.a, 0.5f, 0.99f);
        // Not red yet, so TransitionComplete has not held while the fade was under way.
        Assert.NotEqual(Color.red, Rend("A").color);
        ExampleScene.Run(30);
        // Thirty more frames end the fade, the condition holds and the rule sets red. C has
        // stopped at its target of 50, an alpha of 0.5.
        Assert.Equal(Color.red, Rend("A").color);
        Assert.Equal(0.5f, Rend("C").color.a, 3);
    }

    [Fact]
    public void FadeToOpacityRunsFromARuleAsRegisteredWithoutAParameter()
    {
        // With Fade on start off, only F starts the fade, and the action takes no value, so the
        // "Fade To" property of 30 is used.
        P.Run(P.Project(new[] { P.Object("B", Sprite, P.Behavior("KFadeBehavior", "Fade", "Fade on start", false, "Fade To", 30f)) },
            P.Rule(new[] { Key("F") }, P.Action("B", "Fade", "FadeToOpacity"))), 30, "2 keydown F");
        Assert.Equal(0.3f, Rend("B").color.a, 3);
    }

    [Fact]
    public void TransitionMovesInFromLeftByDefaultAndSpinsOut()
    {
        ExampleScene.Load(P.Project(new[] {
            P.Object("Default", new Vector3(0.2f, 0.3f, 0), Sprite, P.Behavior("KTransitionBehavior", "Transition")),
            P.Object("Spinner", new Vector3(-0.4f, 0, 0), Sprite, P.Behavior("KTransitionBehavior", "Transition", "Transition", "Spin out")),
        }));
        ExampleScene.Run(1);
        // On the first frame the transition hides the renderer.
        Assert.False(Rend("Default").enabled);
        ExampleScene.Run(1);
        Assert.True(Rend("Default").enabled);
        // Half the camera's view width in world units, divided by 10 to compare with local
        // positions in project units.
        float halfWidth = Camera.main.orthographicSize * Camera.main.aspect / 10;
        // On the second frame Default shows left of the view's left edge; its description line is
        // the failure message.
        Assert.True(P.Go("Default").transform.localPosition.x < -halfWidth, P.Line("Default"));
        // Moving in from the left keeps y at 0.3.
        Assert.Equal(0.3f, P.Go("Default").transform.localPosition.y, 3);
        ExampleScene.Run(20);
        // Twenty frames later it has arrived at its own x of 0.2 and is still shown.
        Assert.Equal(0.2f, P.Go("Default").transform.localPosition.x, 3);
        Assert.True(Rend("Default").enabled);
        // Spin out leaves Spinner turned 180°, shrunk to almost nothing and hidden.
        Assert.Equal(180f, P.Go("Spinner").transform.eulerAngles.z, 1);
        Assert.True(P.Go("Spinner").transform.localScale.x < 0.001f);
        Assert.False(Rend("Spinner").enabled);
    }

    [Fact]
    public void RunningATransitionAgainBeforeItBeginsKeepsItsEndPoint()
    {
        // Two rules run it in the same frame, before its first fixed update.
        ExampleScene.Load(P.Project(new[] { P.Object("Default", new Vector3(0.2f, 0.3f, 0), Sprite, P.Behavior("KTransitionBehavior", "Transition", "Move on start", false)) },
            P.Rule(new[] { Key("R") }, P.Action("Default", "Transition", "RunTransition")),
            P.Rule(new[] { Key("T") }, P.Action("Default", "Transition", "RunTransition"))));
        ExampleScene.Run(25, new[] { "2 keydown R", "2 keydown T" });
        // The second start does not shift where it ends: after 25 frames Default is at its own x
        // of 0.2.
        Assert.Equal(0.2f, P.Go("Default").transform.localPosition.x, 3);
    }

    [Fact]
    public void TrailTakesLengthWidthsColourAndGlow()
    {
        // Comet has length 80 and glow. Plain, with no sprite, gets its length, widths and colour
        // from T on frame 2.
        P.Run(P.Project(new[] {
            P.Object("Comet", Sprite, P.Behavior("KTrailEffectBehavior", "Trail Effect", "Length", 80f, "Glow", true)),
            P.Object("Plain", P.Behavior("KTrailEffectBehavior", "Trail Effect")),
        }, P.Rule(new[] { Key("T") }, P.Action("Plain", "Trail Effect", "SetLength", 20f), P.Action("Plain", "Trail Effect", "SetStartWidth", 50f),
                P.Action("Plain", "Trail Effect", "SetEndWidth", 10f), P.Action("Plain", "Trail Effect", "SetColor", Color.blue))), 4, "2 keydown T");
        TrailRenderer comet = P.Go("Comet").GetComponentInChildren<TrailRenderer>();
        // Length 80 gives a time of 0.8 s, as Plain's 20 gives its 0.2, so the length is read in
        // hundredths of a second.
        Assert.Equal(0.8f, comet.time, 4);
        // With Glow on, the trail uses an additive particle shader and the Swoosh01 texture,
        // tinted red when no colour is set.
        Assert.Equal(Color.red, comet.material.GetColor("_TintColor"));
        Assert.Equal("Swoosh01", comet.material.mainTexture.name);
        Assert.Equal("Particles/Additive", comet.material.shader.name);
        // Plain's line shows its widths of 50 and 10 as 5..1, a tenth of the set values, and the
        // blue tint.
        Assert.Contains("trail time=0.2 width=5..1 tint=(0, 0, 1, 1)", Line("KTrailEffectBehavior", "Plain"));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void ScrollingTextureShiftsTheOffsetAlongItsDirectionUntilStopped()
    {
        // Builds a scroll behaviour from a speed and a direction in degrees.
        string Scroll(float speed, float dir) { return P.Behavior("KScrollableTexture", "Scrollable Texture", "ScrollSpeed", speed, "ScrollDirection", dir); }
        ExampleScene.Load(P.Project(new[] { P.Object("Sky", Sprite, Scroll(1, 0)), P.Object("Road", Sprite, Scroll(2, 90)) },
            P.Rule(new[] { Key("S") }, P.Action("Sky", "Scrollable Texture", "StopScroll"))));
        // Thirty-one frames are about one second of scrolling after the first frame.
        ExampleScene.Run(31);
        // Speed 1 at direction 0 moves Sky's offset to -1 on x, and speed 2 at 90 moves Road's to
        // -2 on y, so the offset falls by the speed each second along the direction.
        Assert.Equal(-1f, Rend("Sky").material.GetVector("_Offset").x, 2);
        Assert.Equal(-2f, Rend("Road").material.GetVector("_Offset").y, 2);
        // The texture repeats while it scrolls, so the shifted image wraps instead of stretching
        // its edge pixels.
        Assert.Equal(TextureWrapMode.Repeat, Rend("Sky").sprite.texture.wrapMode);
        ExampleScene.Run(3, new[] { "1 keydown S" });
        // StopScroll puts the offset back to 0 and the wrap mode back to Clamp.
        Assert.Equal(0f, Rend("Sky").material.GetVector("_Offset").x);
        Assert.Equal(TextureWrapMode.Clamp, Rend("Sky").sprite.texture.wrapMode);
    }

    [Fact]
    public void SoundPlaysStopsLoopsAndTakesItsVolumeFromSfxOrByName()
    {
        // Each sound behaviour is named after its sound and loads Sfx; the extra props follow as
        // name and value pairs.
        string Sound(string name, params object[] props) { return P.Behavior("KSoundBehavior", name, new object[] { "AudioUUID", Sfx, "SoundName", name }.Concat(props).ToArray()); }
        // Hero has Jump and a looping Music at volume 150. Tower's Bell has a name but no audio
        // id, and Nameless has audio but no name.
        ExampleScene.Load(P.Project(new[] {
            P.Object("Hero", Sound("Jump"), Sound("Music", "Loop", true, "Volume", 150f)),
            P.Object("Tower", P.Behavior("KSoundBehavior", "Bell", "SoundName", "Bell")),
            P.Object("Nameless", P.Behavior("KSoundBehavior", "Sound", "AudioUUID", Sfx)),
        }, P.Rule(new[] { Key("P") }, P.Action("Hero", "Jump", "PlaySound"), P.Action("Hero", "Music", "PlaySound"), P.Action("Tower", "Bell", "PlaySound")),
           P.Rule(new[] { Key("V") }, P.Action("Hero", "Music", "SetVolume", 40f)),
           P.Rule(new[] { Key("S") }, P.Action("Hero", "Music", "StopSound"))));
        ExampleScene.Run(3, new[] { "2 keydown P" });
        // After P on frame 2, both of Hero's sounds are playing with the Sfx id, and nothing else
        // follows them on its line.
        Assert.Contains("Hero pos=(0, 0) angle=0 scale=(1, 1) sound=playing " + Sfx + " sound=playing " + Sfx + "\n", ExampleScene.Describe());
        // The Bell has no audio id, so it plays by its name, shown in lower case.
        Assert.Contains("sound=playing bell", P.Line("Tower"));
        ExampleScene.Run(15, new[] { "1 keydown V" });   // the clip lasts 0.25 s
        // Fifteen frames are 0.5 s at 30 a second, twice the clip's length. The Jump has ended,
        // while the looping Music plays on at the V volume of 40.
        Assert.EndsWith("sound=stopped sound=playing " + Sfx + " volume=0.4", P.Line("Hero"));
        Assert.DoesNotContain("sound", P.Line("Nameless"));   // no name within 0.5 s: the behaviour removes itself
        ExampleScene.Run(2, new[] { "1 keydown S" });
        // StopSound ends Music too, and the volume stays at 0.4.
        Assert.EndsWith("sound=stopped sound=stopped volume=0.4", P.Line("Hero"));
        Assert.Empty(EngineLoop.Errors);
    }
}
