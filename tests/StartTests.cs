/*
 * Loads the sample project from data/sample-project.json and holds Right Arrow from frame 5 to 25
 * over 40 frames. It then checks that the manager still runs, the shown Player and Coin values,
 * and that no errors were recorded; tests in this assembly run one at a time.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    [Fact]
    public void SampleProjectStartsAndItsRulesRunEachFrame()
    {
        ExampleScene.Load(File.ReadAllText("data/sample-project.json"));
        ExampleScene.Run(40, new[] { "5 keydown RightArrow", "25 keyup RightArrow" });

        Assert.True(ExampleScene.Manager.IsRunning);
        string screen = ExampleScene.Describe();
        Assert.Contains("Player pos=(0.5, 0)", screen);
        Assert.Contains("Coin pos=(0.5, 0) angle=240", screen);
        Assert.Empty(EngineLoop.Errors);
    }
}
