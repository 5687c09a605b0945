/*
 * Tests the particle-effect behaviours end to end: each test builds a project of objects with
 * effect behaviours, runs frames, presses a key that fires rule actions, and checks the text
 * description of the scene before and after. Helpers build the project pieces, drive the frames
 * and pick the effect's line out of the description. Each effect sits on a child object named
 * after the effect, drawn on the line under its owner, so both the behaviour name in a project and
 * the child lookups reuse the same constants.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static ProjectJson;

public class ParticleTests
{
    /// <summary>
    /// Each name is used twice: as the behaviour's name in the project and as the name of the child
    /// object that holds the particles, which is what Transform.Find and the description lines
    /// match.
    /// </summary>
    const string Fire = "Fire Particle Effect", Impact = "IMPACT Particle Effect", Fireworks = "Fireworks Effect";
    const string Rocket = "Rocket Fire Particle Effect", Smoke = "Smoke Particle Effect", Steam = "Steam Particle Effect";
    const string Star = "Star Trail Effect";

    static string Effect(string name, Vector3 pos, string cls, string behavior, params object[] props)
    {
        // Builds an object that has just one behaviour, so every effect test can place an owner
        // and configure its effect in one call; props alternate property name and value.
        return Object(name, pos, Behavior(cls, behavior, props));
    }

    static string OnSpace(params string[] actions)
    {
        // A rule whose single condition is the system Space key-press, so every listed action runs
        // once on that press.
        return Rule(new[] { Condition("System", "System", "KeyPressed", KeyCode.Space) }, actions);
    }

    /// <summary>Loads and runs three frames, then presses Space and runs three more; gives the screen before and after.</summary>
    static (string before, string after) RunAndPressSpace(string project, System.Action atStart = null)
    {
        // Three frames let the effects start before the first snapshot; atStart runs after them,
        // so it can grab objects that the key press is expected to replace.
        Run(project, 3);
        atStart?.Invoke();
        string before = ExampleScene.Describe();
        // Input is scripted per frame: key down in frame 1, up in frame 2, leaving frame 3 for the
        // actions' results to show.
        ExampleScene.Run(3, new[] { "1 keydown Space", "2 keyup Space" });
        // Any engine error raised while handling the actions fails the test here, even when the
        // screens look right.
        Assert.Empty(EngineLoop.Errors);
        return (before, ExampleScene.Describe());
    }

    /// <summary>The screen line that starts with the text, leading spaces aside.</summary>
    static string Line(string screen, string start)
    {
        // Single throws unless exactly one line matches, so callers also assert that the effect
        // appears only once on screen.
        return screen.Split('\n').Single(l => l.TrimStart().StartsWith(start));
    }

    /// <summary>The line of the effect drawn under the object (the line after the object's).</summary>
    static string EffectOf(string screen, string owner)
    {
        var lines = screen.Split('\n').ToList();
        // The " pos=" suffix keeps an owner named "Star" from matching the "Star Trail Effect"
        // line. The effect must be listed directly after its owner, one line down.
        return lines[lines.FindIndex(l => l.TrimStart().StartsWith(owner + " pos=")) + 1].TrimStart();
    }

    [Fact]
    public void FireTakesOffsetWidthAndFlowAndStopsWhenSetInactive()
    {
        // Torch configures its fire in the project; Candle keeps the defaults and is changed only
        // by the Space actions, so before and after compare start-up settings with runtime
        // setters.
        var (before, after) = RunAndPressSpace(Project(new[]
        {
            Effect("Torch", new Vector3(-0.5f, 0, 0), "KParticleFireBehavior", Fire, "Offset", new Vector3(0.1f, 0.2f, 0), "Width", 50f, "Flow Direction", 0f),
            Effect("Candle", new Vector3(0.5f, 0, 0), "KParticleFireBehavior", Fire, "Glow", true),
        }, OnSpace(Action("Torch", Fire, "SetEffectActive", false), Action("Candle", Fire, "SetWidth", 20f),
            Action("Candle", Fire, "SetFlowDirection", 180f), Action("Candle", Fire, "SetOffset", new Vector3(0, 0.3f, 0)))));

        // Offset (0.1, 0.2) on an owner at (-0.5, 0) gives (-0.4, 0.2). Flow 0 shows as angle 90,
        // and width 50 as x-scale 0.6.
        Assert.StartsWith(Fire + " pos=(-0.4, 0.2) angle=90 scale=(0.6, 0.1) shown particles=playing", EffectOf(before, "Torch"));
        Assert.Contains("flow=0 ", EffectOf(before, "Torch"));
        // Turning the effect off stops the particles and turns emission off, but leaves colour and
        // rate at their defaults.
        Assert.Contains("particles=stopped color=(1, 1, 1, 1) rate=10 emission-off", EffectOf(after, "Torch"));
        Assert.Contains("scale=(0.1, 0.1) shown particles=playing", EffectOf(before, "Candle"));
        // Glow switches the particle shader to the additive one; a fire with no flow set reports
        // flow 90.
        Assert.EndsWith("flow=90 shader=Mobile/Particles/Additive", EffectOf(before, "Candle"));
        // SetOffset replaces the offset rather than adding to it: (0.5, 0) plus (0, 0.3). Flow 180
        // shows as angle 270, and width 20 as x-scale 0.24, in proportion to Torch's 50 giving
        // 0.6.
        Assert.StartsWith(Fire + " pos=(0.5, 0.3) angle=270 scale=(0.24, 0.1) shown particles=playing", EffectOf(after, "Candle"));
        Assert.Contains("flow=180", EffectOf(after, "Candle"));
    }

    [Fact]
    public void ImpactRunsOnDemandAndSwapsItsEffectKeepingTheOffset()
    {
        // Captured at start, so the test can check that the old effect child was destroyed;
        // Unity's == reports a destroyed object as null.
        GameObject poof = null;
        var (before, after) = RunAndPressSpace(Project(new[]
        {
            Effect("Crate", new Vector3(-0.5f, 0, 0), "KParticleBangBehavior", Impact, "Offset", new Vector3(0, 0.1f, 0)),
            Effect("Barrel", new Vector3(0.5f, 0, 0), "KParticleBangBehavior", Impact, "Effect", "Poof", "Active On Start", true, "Offset", new Vector3(0, 0.2f, 0)),
        }, OnSpace(Action("Crate", Impact, "RunEffect"), Action("Barrel", Impact, "SetWhichParticle", "Zap"))),
            () => poof = GameObject.Find("Barrel").transform.Find(Impact).gameObject);

        // Without "Active On Start" the bang starts with emission off and plays only when
        // RunEffect is called.
        Assert.EndsWith("emission-off", EffectOf(before, "Crate"));
        Assert.EndsWith("particles=playing color=(1, 1, 1, 1) rate=10", EffectOf(after, "Crate"));
        Assert.Contains("pos=(-0.5, 0.1)", EffectOf(after, "Crate"));
        Assert.EndsWith("particles=playing color=(1, 1, 1, 1) rate=10", EffectOf(before, "Barrel"));
        Transform zap = GameObject.Find("Barrel").transform.Find(Impact);
        Assert.True(poof == null && zap != null);
        // The replacement child gets the same 0.2 offset as the one it replaced, ending at (0.5,
        // 0.2).
        Assert.Equal(Impact + " pos=(0.5, 0.2) angle=0 scale=(0.1, 0.1) shown particles=playing color=(1, 1, 1, 1) rate=10", EffectOf(after, "Barrel"));
    }

    [Fact]
    public void FireworksShowTheLooperOnlyWhileActive()
    {
        var (before, after) = RunAndPressSpace(Project(new[]
        {
            Effect("Show", new Vector3(-0.5f, 0, 0), "KParticleFireworksBehavior", Fireworks),
            Effect("Later", new Vector3(0.5f, 0, 0), "KParticleFireworksBehavior", Fireworks, "Active", false),
        }, OnSpace(Action("Show", Fireworks, "SetEffectActive", false), Action("Later", Fireworks, "SetEffectActive", true))));

        // The looper object is expected only at the position of a fireworks effect that is
        // currently active; it moves to Later once that one is switched on.
        Assert.Contains("FX Firework Show Looper pos=(-0.5, 0)", before);
        Assert.DoesNotContain("FX Firework Show Looper pos=(0.5, 0)", before);
        Assert.EndsWith("particles=stopped color=(1, 1, 1, 1) rate=10 emission-off", EffectOf(after, "Show"));
        Assert.DoesNotContain("FX Firework Show Looper pos=(-0.5, 0)", after);
        Assert.Contains("FX Firework Show Looper pos=(0.5, 0)", after);
        Assert.EndsWith("particles=playing color=(1, 1, 1, 1) rate=10", EffectOf(after, "Later"));
    }

    [Theory]
    [InlineData("KParticleRainBehavior", "Rain Drops Effect")]
    [InlineData("KParticleSnowBehavior", "Snow Particle Effect")]
    public void WeatherTakesColourAndNumberOfParticles(string cls, string name)
    {
        // Cloud is at (-0.4, 0.5) with no offset, so the effect line reports the owner's own
        // position.
        var (before, after) = RunAndPressSpace(Project(new[]
        {
            Effect("Cloud", new Vector3(-0.4f, 0.5f, 0), cls, name, "Color", new Color(0, 0, 1, 1), "Number Of Particles", 20f),
        }, OnSpace(Action("Cloud", name, "SetNumberOfParticles", 100f), Action("Cloud", name, "SetColor", new Color(0.5f, 0.5f, 0.5f, 1)))));

        // The rate is three times the number of particles: 20 gives 60 here, and 100 gives 300
        // after Space.
        Assert.Equal(name + " pos=(-0.4, 0.5) angle=0 scale=(1, 1) shown particles=playing color=(0, 0, 1, 1) rate=60", Line(before, name + " pos="));
        Assert.Equal(name + " pos=(-0.4, 0.5) angle=0 scale=(1, 1) shown particles=playing color=(0.5, 0.5, 0.5, 1) rate=300", Line(after, name + " pos="));
    }

    [Fact]
    public void RemovingACloneTakesItsWeatherEffectAway()
    {
        const string Rain = "Rain Drops Effect";
        // Four frames with Space pressed in frame 2, so Sky clones Cloud; the X rule removes the
        // clone again.
        Run(Project(new[] { Effect("Cloud", new Vector3(-1, 1, 0), "KParticleRainBehavior", Rain), Object("Sky", new Vector3(1, 1, 0)) },
            OnSpace(Action("Sky", "Base", "CloneObject", SceneObject("Cloud"))),
            Rule(new[] { Condition("System", "System", "KeyPressed", KeyCode.X) }, Action("Cloud", "Base", "RemoveClone"))),
            4, "2 keydown Space", "3 keyup Space");
        // Untrimmed lines are matched, so the rain effects must appear at the top level of the
        // description and not indented under a cloud. The original and its clone give two.
        System.Func<int> effects = () => ExampleScene.Describe().Split('\n').Count(l => l.StartsWith(Rain + " pos="));
        Assert.Equal(2, effects());

        ExampleScene.Run(3, new[] { "1 keydown X", "2 keyup X" });
        // Only the clone's effect goes away; the original cloud keeps its rain.
        Assert.Equal(1, effects());
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void RocketFireTurnsWithFlowDirectionAndStops()
    {
        var (before, after) = RunAndPressSpace(Project(new[]
        {
            Effect("Rocket", new Vector3(0, 0.5f, 0), "KParticleRocketFireBehavior", Rocket, "Offset", new Vector3(0, -0.1f, 0), "Flow Direction", 270f),
        }, OnSpace(Action("Rocket", Rocket, "SetFlowDirection", 0f), Action("Rocket", Rocket, "SetEffectActive", false))));

        // Offset (0, -0.1) on an owner at (0, 0.5) gives (0, 0.4). Flow 270 shows as angle 0, and
        // flow 0 afterwards as angle 90.
        Assert.Equal(Rocket + " pos=(0, 0.4) angle=0 scale=(0.1, 0.1) shown particles=playing color=(1, 1, 1, 1) rate=10 flow=270", EffectOf(before, "Rocket"));
        Assert.Equal(Rocket + " pos=(0, 0.4) angle=90 scale=(0.1, 0.1) shown particles=stopped color=(1, 1, 1, 1) rate=10 emission-off flow=0", EffectOf(after, "Rocket"));
    }

    [Fact]
    public void SmokeTakesWidthAndOffset()
    {
        var (before, after) = RunAndPressSpace(Project(new[]
        {
            Effect("Chimney", new Vector3(0.4f, 0.5f, 0), "KParticleSmokeBehavior", Smoke, "Width", 100f),
        }, OnSpace(Action("Chimney", Smoke, "SetWidth", 10f), Action("Chimney", Smoke, "SetOffset", new Vector3(0, 0.2f, 0)))));

        // Width 100 gives x-scale 0.3 and width 10 gives 0.03. The later offset of (0, 0.2) moves
        // the effect from y 0.5 to 0.7.
        Assert.Equal(Smoke + " pos=(0.4, 0.5) angle=0 scale=(0.3, 0.1) shown particles=playing color=(1, 1, 1, 1) rate=10 flow=90", EffectOf(before, "Chimney"));
        Assert.Equal(Smoke + " pos=(0.4, 0.7) angle=0 scale=(0.03, 0.1) shown particles=playing color=(1, 1, 1, 1) rate=10 flow=90", EffectOf(after, "Chimney"));
    }

    [Fact]
    public void SteamTakesColourWidthAndFlow()
    {
        var (before, after) = RunAndPressSpace(Project(new[]
        {
            Effect("Kettle", new Vector3(0.4f, -0.5f, 0), "KParticleSteamBehavior", Steam, "Color", new Color(1, 0, 0, 1), "Flow Direction", 45f),
        }, OnSpace(Action("Kettle", Steam, "SetColor", new Color(0, 0, 1, 1)), Action("Kettle", Steam, "SetWidth", 50f))));

        // Flow 45 still shows angle 90 for steam. Width 50 gives x-scale 0.3, and the colour is
        // replaced outright.
        Assert.Equal(Steam + " pos=(0.4, -0.5) angle=90 scale=(0.05, 0.1) shown particles=playing color=(1, 0, 0, 1) rate=10 flow=45", EffectOf(before, "Kettle"));
        Assert.Equal(Steam + " pos=(0.4, -0.5) angle=90 scale=(0.3, 0.1) shown particles=playing color=(0, 0, 1, 1) rate=10 flow=45", EffectOf(after, "Kettle"));
    }

    [Fact]
    public void StarTrailGlowsMovesAndStops()
    {
        var (before, after) = RunAndPressSpace(Project(new[]
        {
            Effect("Star", new Vector3(0.8f, 0.5f, 0), "KParticleStarTrailBehavior", Star, "Glow", true, "Offset", new Vector3(0.05f, 0, 0)),
        }, OnSpace(Action("Star", Star, "SetEffectActive", false), Action("Star", Star, "SetOffset", new Vector3(0, 0.1f, 0)))));

        // Offset (0.05, 0) moves the trail to x 0.85. After Space the new offset (0, 0.1) replaces
        // it, giving (0.8, 0.6), and glow keeps the additive shader even while stopped.
        Assert.Equal(Star + " pos=(0.85, 0.5) angle=0 scale=(0.1, 0.1) shown particles=playing color=(1, 1, 1, 1) rate=10 shader=Mobile/Particles/Additive", EffectOf(before, "Star"));
        Assert.Equal(Star + " pos=(0.8, 0.6) angle=0 scale=(0.1, 0.1) shown particles=stopped color=(1, 1, 1, 1) rate=10 emission-off shader=Mobile/Particles/Additive", EffectOf(after, "Star"));
    }

    [Fact]
    public void SetDepthIndexStoresTheDepth()
    {
        // No screen check: the depth index is passed as a string and read back as the same string
        // from the behaviour's properties.
        RunAndPressSpace(Project(new[] { Effect("Chimney", Vector3.zero, "KParticleSmokeBehavior", Smoke) },
            OnSpace(Action("Chimney", Smoke, "SetDepthIndex", "3"))));

        Assert.Equal("3", GameObject.Find("Chimney").GetComponent<KParticleSmokeBehavior>().GetProperty("Depth Index").value);
    }

    [Fact]
    public void GroupOwnerChangesReachTheMembersCopyNotTheirOtherEffects()
    {
        // Each member is a grouped object in group G1 at the given x, with any further behaviours
        // appended after the base and group ones.
        string Member(string name, float x, params string[] more)
        {
            return Object(name, new[] { Behavior("KBaseBehavior", "Base", "Position", new Vector3(x, 0, 0)), Behavior("KGroupBehavior", "KGroupBehavior", "GroupID", "G1") }.Concat(more).ToArray());
        }
        var (before, after) = RunAndPressSpace(Project(new[]
        {
            Object("Lamp", Behavior("KBaseBehavior", "Base", "GroupOwnerID", "G1"), Behavior("KParticleFireBehavior", Fire, "Apply To Members", true, "Width", 30f)),
            Member("Bulb1", -0.2f),
            Member("Bulb2", 0.2f, Behavior("KParticleSmokeBehavior", Smoke)),
        }, OnSpace(Action("Lamp", Fire, "SetFlowDirection", 0f))));

        // An owner that applies its fire to members shows no fire line of its own.
        Assert.DoesNotContain("Lamp pos=(0, 0) angle=0 scale=(1, 1)\n  " + Fire, before);
        // Bulb1 gets a copy at its own position. Width 30 gives x-scale 0.36, and the four-space
        // indent puts the copy under Bulb1.
        Assert.Contains("Bulb1 pos=(-0.2, 0) angle=0 scale=(1, 1)\n    " + Fire + " pos=(-0.2, 0) angle=0 scale=(0.36, 0.1)", before);
        // Bulb2's own smoke keeps flow 90 and its default scale, while its fire copy takes the
        // owner's new flow.
        Assert.Contains(Smoke + " pos=(0.2, 0) angle=0 scale=(0.02, 0.1) shown particles=playing color=(1, 1, 1, 1) rate=10 flow=90", after);
        Assert.Contains(Fire + " pos=(0.2, 0) angle=90 scale=(0.36, 0.1) shown particles=playing color=(1, 1, 1, 1) rate=10 flow=0", after);
        Assert.Contains(Fire + " pos=(-0.2, 0) angle=90 scale=(0.36, 0.1) shown particles=playing color=(1, 1, 1, 1) rate=10 flow=0", after);
    }

    [Fact]
    public void AnUnknownEffectNameDropsTheCurrentEffectAndMakesNoneUntilOneIsChosenAgain()
    {
        var (before, after) = RunAndPressSpace(Project(new[]
        {
            Effect("Crate", Vector3.zero, "KParticleBangBehavior", Impact),
        }, OnSpace(Action("Crate", Impact, "SetWhichParticle", "Boom")),
            Rule(new[] { Condition("System", "System", "KeyPressed", KeyCode.Return) }, Action("Crate", Impact, "SetWhichParticle", "Bang"))));

        Assert.Contains("Crate pos=(0, 0) angle=0 scale=(1, 1)\n  " + Impact, before);
        // The unknown name is still stored on the property, even though no effect child exists for
        // it.
        Assert.Equal("Boom", GameObject.Find("Crate").GetComponent<KParticleBangBehavior>().GetProperty("Effect").value);
        Assert.DoesNotContain("Crate pos=(0, 0) angle=0 scale=(1, 1)\n  " + Impact, after);
        ExampleScene.Run(3, new[] { "1 keydown Return", "2 keyup Return" });
        // Choosing a known name with Return brings the child back under the owner.
        Assert.Contains("Crate pos=(0, 0) angle=0 scale=(1, 1)\n  " + Impact, ExampleScene.Describe());
    }

    [Theory]
    [InlineData(typeof(KParticleStarTrailBehavior), Star), InlineData(typeof(KParticleSteamBehavior), Steam)]
    [InlineData(typeof(KParticleSmokeBehavior), Smoke), InlineData(typeof(KParticleFireBehavior), Fire)]
    [InlineData(typeof(KParticleFireworksBehavior), Fireworks), InlineData(typeof(KParticleRocketFireBehavior), Rocket)]
    public void AnEffectSetUpWithoutASceneObjectSitsOnItsObject(System.Type effect, string name)
    {
        // One frame of an empty project sets up the engine before components are added by hand,
        // without any project data.
        Run(Project(new string[0]), 1);
        var go = new GameObject("Loose");
        go.AddComponent<KBaseBehavior>();
        go.AddComponent(effect);

        // Find returns null when no child of that name exists, so taking .parent then throws and
        // fails the test.
        Assert.Same(go.transform, go.transform.Find(name).parent);
    }

    [Fact]
    public void ImpactOwnerApplyingToMembersKeepsItsOwnEffectHiddenWhenTheEffectChanges()
    {
        var (before, after) = RunAndPressSpace(Project(new[]
        {
            Object("Lamp", Behavior("KBaseBehavior", "Base", "GroupOwnerID", "G1"), Behavior("KParticleBangBehavior", Impact, "Apply To Members", true)),
            Object("Bulb", Behavior("KBaseBehavior", "Base", "Position", new Vector3(0.2f, 0, 0)), Behavior("KGroupBehavior", "KGroupBehavior", "GroupID", "G1")),
        }, OnSpace(Action("Lamp", Impact, "SetWhichParticle", "Zap"))));

        // Line demands a single match, so this also proves the owner shows no impact of its own.
        // Only the member's copy at (0.2, 0) is on screen, both before and after the switch to
        // Zap.
        Assert.Contains(Impact + " pos=(0.2, 0)", Line(before, Impact + " pos="));
        Assert.Contains(Impact + " pos=(0.2, 0)", Line(after, Impact + " pos="));
    }
}
