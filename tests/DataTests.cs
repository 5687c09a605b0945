/*
 * Tests of saving and loading, owner groups, and loading projects with faulty parts. One test
 * writes a loaded object and an event to JSON text with WyrmTale JSON; the event's action carries
 * one parameter of each supported kind. It then loads the text again with Run and compares value
 * by value. The group tests check that members follow their owner, and cover ungrouping and
 * cloning. The last tests load projects with an unknown property, a rule on a missing object, an
 * unknown block or a missing behaviour class, to show which parts load and run.
 */
using System;
using System.Linq;
using UnityEngine;
using WyrmTale;
using Xunit;
using static ProjectJson;

/// <summary>Saving and loading a project, owner groups, and running a loaded project.</summary>
public class DataTests
{
    static readonly Vector3 Small = new Vector3(0.2f, 0.2f, 1f);

    static KObject Obj(string name) { return ExampleScene.Manager.GetObject(name); }
    static void Near(Vector2 expected, Vector2 actual) { Assert.Equal(expected.x, actual.x, 3); Assert.Equal(expected.y, actual.y, 3); }

    /// <summary>Where an object is, in the project's units.</summary>
    static Vector2 At(string name) { return ExampleScene.Manager.rootObject.transform.InverseTransformPoint(Obj(name).transform.position); }

    // ---- saving and loading (the project's own conversions) ----

    [Fact]
    public void ObjectAndRuleSavedAsTextLoadBackWithEqualValues()
    {
        Run(Project(new[] {
            Object("Hero", new Vector3(0.3f, -0.2f, 0),
                Behavior("KBaseBehavior", "Base", "Scale", Small, "Hidden", true),
                Behavior("KScoreLabelBehavior", "Score Label", "Value", "7", "Color", new Color(1, 0, 0, 1), "Opacity", 40f, "Font Size", 9),
                Behavior("KSpriteBehavior", "Sprite", "SpriteUUID", "tree")),
            Object("Target", new Vector3(-1, 0.5f, 0)) }), 3);

        // One value of each parameter type the event saver must handle, ending with a scene
        // object, which must come back as the loaded object itself.
        object[] kinds = { "text", 3, 1.5f, true, KeyCode.Space, new Vector2(1, 2), new Vector3(1, 2, 3), new Quaternion(0, 0, 0.6f, 0.8f),
            new Color(0.1f, 0.2f, 0.3f, 0.4f), new Color32(10, 20, 30, 40), new Rect(1, 2, 3, 4), Obj("Target") };
        var sentence = new KEventSentence { name = "all kinds" };
        sentence.AddCondition(new KEventBlockPhrase("System", "System", null, "KeyDown", new object[] { KeyCode.Escape },
            KEventBlockPhrase.EventType.Condition, false, false, false, null, null, false));
        sentence.AddAction(new KEventBlockPhrase("Hero", "Score Label", null, "SetValue", kinds,
            KEventBlockPhrase.EventType.Action, false, false, false, null, null, false));
        KEventManager.GetInstance().AddNewEventSentence(sentence);

        KObject hero = Obj("Hero");
        // Every non-null property value of every behaviour on Hero before saving, kept as
        // (behaviour name, property key, value) triples to compare after loading.
        var saved = hero.Behaviors.SelectMany(b => b.Properties.Where(p => p.Value.value != null)
            .Select(p => (b.BehaviorName, p.Key, p.Value.value))).ToList();
        // Objects, events and assets are converted by KObject's, the event manager's and KAsset's
        // own conversions, giving text in the layout Run loads.
        string text = new JSON {
            ["Objects"] = new JSON[] { hero, Obj("Target") },
            ["Events"] = KEventManager.GetInstance().SerializeEvents(),
            ["Assets"] = ExampleScene.Manager.AssetList().Select(a => (JSON)a).ToArray()
        }.serialized;

        // Run loads the text as a new project, so Hero becomes a fresh instance.
        Run(text, 3);

        Assert.Empty(EngineLoop.Errors);
        Assert.NotSame(hero, Obj("Hero"));
        // The assets are read back from the text itself: the parsed array of objects goes through
        // ToArray<JSON>, then KAsset's conversion.
        var assets = new JSON { serialized = text }.ToArray<JSON>("Assets").Select(a => (KAsset)a);
        Assert.Equal(new KAsset("tree", KAsset.AssetType.Sprite), Assert.Single(ExampleScene.Manager.AssetList()));
        Assert.Equal(new KAsset("tree", KAsset.AssetType.Sprite), Assert.Single(assets));
        // Makes sure the triples include the Score Label's properties, not only Base's, before the
        // loop compares each one with its loaded value.
        Assert.Contains(saved, s => s.Key == "Opacity");
        foreach (var (behavior, property, value) in saved)
            Assert.Equal(value, Obj("Hero").GetBehaviorByName(behavior).GetProperty(property).value);
        KEventSentence loaded = Assert.Single(KEventManager.GetInstance().Events);
        Assert.Equal("all kinds", loaded.name);
        var action = (KEventBlockPhrase)Assert.Single(loaded.Actions);
        Assert.Same(Obj("Hero"), action.subscribedObject);
        // Boxed values compare by type as well as value, so each must come back as it went in: 3
        // as an int, 1.5f as a float, and Space as a KeyCode, not a number or string.
        Assert.Equal(kinds.Take(11), action.parameters.Take(11));
        // The object parameter resolves to the loaded Target, not a copy.
        Assert.Same(Obj("Target"), action.parameters[11]);
        Assert.Equal(KeyCode.Escape, ((KEventBlockPhrase)loaded.Conditions[0]).parameters[0]);
    }

    // ---- owner groups ----

    static string GroupProject(params string[] rules)
    {
        // Boat owns group G1, so A and B, with GroupID G1, are its members, while Dock's G9 has no
        // owner. The rule moving Boat on RightArrow comes first, and any extra rules follow it.
        return Project(new[] {
            Object("Boat", Vector3.zero, Behavior("KBaseBehavior", "Base", "GroupOwnerID", "G1")),
            Object("A", new Vector3(0.3f, 0, 0), Behavior("KBaseBehavior", "Base", "Scale", Small), Behavior("KGroupBehavior", "KGroupBehavior", "GroupID", "G1")),
            Object("B", new Vector3(-0.3f, 0.1f, 0), Behavior("KBaseBehavior", "Base", "Scale", Small), Behavior("KGroupBehavior", "KGroupBehavior", "GroupID", "G1")),
            Object("Dock", new Vector3(-1.5f, -1, 0), Behavior("KBaseBehavior", "Base", "Scale", Small), Behavior("KGroupBehavior", "KGroupBehavior", "GroupID", "G9")) },
            new[] { Rule(new[] { Condition("System", "System", "KeyPressed", KeyCode.RightArrow) }, Action("Boat", "Base", "MoveRight", 0.05f)) }
                .Concat(rules).ToArray());
    }

    [Fact]
    public void MembersMoveWithTheirOwnerUntilUngroupedAndRefuseNewBehaviours()
    {
        // RightArrow held on frames 5 to 14 gives ten moves of 0.05: Boat goes from 0 to 0.5, and
        // A and B keep their offsets (0.3 → 0.8, −0.3 → 0.2).
        Run(GroupProject(), 15, "5 keydown RightArrow", "15 keyup RightArrow");

        Assert.Equal(0.5f, At("Boat").x, 3);
        Near(new Vector2(0.8f, 0), At("A"));
        Near(new Vector2(0.2f, 0.1f), At("B"));
        // A member's collider is switched off, and AddBehavior on a member returns null.
        Assert.False(Obj("A").GetComponent<Collider2D>().enabled);
        Assert.Null(Obj("B").AddBehavior("KRotateBehavior"));
        // Dock's GroupID names no owner, so it stays on its own.
        Near(new Vector2(-1.5f, -1), At("Dock"));
        Assert.NotNull(Obj("Dock").AddBehavior("KRotateBehavior"));

        // After Ungroup, A stays put while Boat and B keep moving; the key is held for all ten
        // frames with no keyup.
        Obj("A").GetComponent<KGroupBehavior>().Ungroup();
        ExampleScene.Run(10, new[] { "1 keydown RightArrow" });

        float moved = At("Boat").x - 0.5f;
        Assert.True(moved > 0.3f);
        Assert.Equal(0.8f, At("A").x, 3);
        Assert.Equal(0.2f + moved, At("B").x, 3);
        // The ungrouped member's GroupID becomes FF, and it accepts behaviours again.
        Assert.Equal("FF", Obj("A").GetComponent<KGroupBehavior>().GetProperty("GroupID").value);
        Assert.NotNull(Obj("A").AddBehavior("KRotateBehavior"));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void CloningAnOwnerWhileRunningClonesItsMembersAndStopRemovesThem()
    {
        // C down on frame 3 clones Boat at Dock, and RightArrow held on frames 6 to 10 then moves
        // both the original and the clone.
        Run(GroupProject(Rule(new[] { Condition("System", "System", "KeyDown", KeyCode.C) }, Action("Dock", "Base", "CloneObject", SceneObject("Boat")))),
            12, "3 keydown C", "4 keyup C", "6 keydown RightArrow", "11 keyup RightArrow");

        KObject clone = ExampleScene.Manager.GameObjects.Single(o => o.Name == "Boat" && o.createdAtRuntime);
        // The clone owns a group under an ID other than G1.
        Assert.NotEqual("G1", clone.GetComponent<KBaseBehavior>().GetProperty("GroupOwnerID").value);
        // Made where Dock is, with the members laid out as around the original, then moved by the copied rule.
        Assert.Equal(-1.25f, clone.transform.localPosition.x, 3);
        Transform original = Obj("Boat").transform;
        foreach (Transform member in clone.transform)
        {
            Assert.True(ExampleScene.Manager.groupManager.IsObjectGrouped(member.GetComponent<KObject>()));
            Near(original.Find(member.name).localPosition, member.localPosition);
        }
        Assert.Equal(2, clone.transform.childCount);
        // Three clones are live: the owner and its two members.
        Assert.Equal(3, ExampleScene.Manager.ActiveClonedObjects());

        // Stop removes every runtime clone and leaves the original Boat with its two members.
        ExampleScene.Manager.Stop();

        Assert.Equal(0, ExampleScene.Manager.ActiveClonedObjects());
        Assert.Single(ExampleScene.Manager.GameObjects, o => o.Name == "Boat");
        Assert.Equal(2, Obj("Boat").transform.childCount);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void CloningAMemberOfANamedGroupGivesTheOthersNoBaseBehaviour()
    {
        Run(Project(new[] {
            Object("A", new[] { Behavior("KBaseBehavior", "Base", "Group", "G"), Behavior("KScoreLabelBehavior", "Score Label") }),
            Object("B", new[] { Behavior("KBaseBehavior", "Base", "Group", "G") }) },
            Rule(new[] { Condition("System", "System", "KeyDown", KeyCode.C) }, Action("B", "Base", "CloneObject", SceneObject("A")))),
            4, "2 keydown C");

        // B's CloneObject of A on frame 2 makes one clone, and B does not gain A's Score Label
        // behaviour.
        Assert.Equal(1, ExampleScene.Manager.ActiveClonedObjects());
        Assert.Null(Obj("B").GetBehaviorByClassName("KScoreLabelBehavior"));
    }

    // ---- loading and running a saved project ----

    static string GameProject(string ballExtra = null, string playerExtra = null, params string[] extraRules)
    {
        // ballExtra appends one more behaviour, of the named class, to Ball, named Extra;
        // playerExtra adds that property name with value 3 to Player's Base.
        string[] ballBehaviors = { Behavior("KBaseBehavior", "Base", "Scale", Small), Behavior("KPhysicsBehavior", "Physics", "Mass", 4f) };
        if (ballExtra != null) ballBehaviors = ballBehaviors.Append(Behavior(ballExtra, "Extra")).ToArray();
        return Project(new[] {
            Object("Player", new Vector3(-1, 0, 0), playerExtra == null
                ? Behavior("KBaseBehavior", "Base", "Scale", Small) : Behavior("KBaseBehavior", "Base", "Scale", Small, playerExtra, 3)),
            Object("Ball", new Vector3(0.8f, -0.4f, 0), ballBehaviors),
            Object("Floor", new Vector3(0.8f, -0.8f, 0), Behavior("KBaseBehavior", "Base", "Scale", Small)),
            Object("Score", new Vector3(-1, 0.8f, 0), Behavior("KScoreLabelBehavior", "Score Label", "Value", "10")) },
            new[] {
                Rule(new[] { Condition("System", "System", "KeyPressed", KeyCode.RightArrow) }, Action("Player", "Base", "MoveRight", 0.05f)),
                Rule(new[] { Condition("Ball", "Base", "CollidedWithObject", SceneObject("Floor")) }, Action("Score", "Score Label", "Add", "1"))
            }.Concat(extraRules).ToArray());
    }

    [Fact]
    public void UnknownPropertyRuleOnMissingObjectAndUnknownBlockArePassedOver()
    {
        // Player's Base gets the unknown property NoSuchProperty, one rule has no conditions and
        // acts on the missing Ghost, and one rule's only condition is a bare BoolBlock.
        Run(GameProject(null, "NoSuchProperty",
            Rule(new string[0], Action("Ghost", "Base", "MoveRight", 1f)),
            Rule(new[] { "{\"Type\":\"BoolBlock\"}" }, Action("Player", "Base", "MoveUp", 1f))), 40, "5 keydown RightArrow", "15 keyup RightArrow");

        Assert.True(ExampleScene.Manager.IsRunning);
        // Of the four rules, three are kept as events, and play still runs with no error logged.
        Assert.Equal(3, KEventManager.GetInstance().Events.Count);
        Assert.Equal(4f, Obj("Ball").GetBehaviorByName("Physics").GetProperty("Mass").value);
        // RightArrow held on frames 5 to 14 moves Player from −1 by ten steps of 0.05 to −0.5, and
        // y stays 0, so the BoolBlock rule's MoveUp never ran.
        Assert.StartsWith("Player pos=(-0.5, 0)", Line("Player"));
        // Score goes from 10 to 11, so the ball hit the floor once in the 40 frames.
        Assert.Contains("text=\"11\"", Line("Score"));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void BehaviourClassThatDoesNotExistStopsTheLoadAtThatObjectAndPlayNeverStarts()
    {
        Run(GameProject("KNoSuchBehavior"), 10, "2 keydown RightArrow");

        // Loading stops with one NullReferenceException. Ball keeps Physics, which is listed
        // before the bad behaviour, while Floor, listed after Ball, is never made and no rule is
        // loaded.
        Assert.IsType<NullReferenceException>(Assert.Single(EngineLoop.Errors));
        Assert.NotNull(Obj("Ball").GetBehaviorByName("Physics"));
        Assert.Null(Obj("Floor"));
        Assert.Empty(KEventManager.GetInstance().Events);
        // Play never starts, so RightArrow on frame 2 leaves Player at −1.
        Assert.False(ExampleScene.Manager.IsRunning);
        Assert.StartsWith("Player pos=(-1, 0)", Line("Player"));
    }
}
