/*
 * Turns a project text into a running scene without the editor. Load resets the engine loop, sets
 * the platform, serves the text and has the loop load a scene built by Build, then keeps the
 * environment manager in Manager. Run parses an input script once, then feeds each frame's events
 * to Input before stepping that frame. Load has to come before Run, and Describe reads what both
 * have left.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using GalnoVo;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part for one project: builds in code the scene that KBaseEnviromentManager.Awake
/// expects, serves the project text as the Resources text asset "project", runs frames with scripted
/// input, and prints what the screen shows.
/// </summary>
public static partial class ExampleScene
{
    /// <summary>
    /// Set only by Load, once the scene exists; null before the first Load.
    /// </summary>
    public static KBaseEnviromentManager Manager { get; private set; }

    public static void Load(string projectText, RuntimePlatform platform = RuntimePlatform.WindowsPlayer)
    {
        EngineLoop.Reset();
        // The platform and the project asset are set before LoadScene, so they are already in
        // place when the built objects start.
        Application.platform = platform;
        Resources.Serve("project", new TextAsset(projectText));
        EngineLoop.LoadScene(Build, typeof(KBaseEnviromentManager), typeof(KEventManager));
        Manager = KBaseEnviromentManager.GetInstance();
    }

    static void Build()
    {
        // An orthographic size of 12.5 makes the view 25 world units tall. Set at z -10, the
        // camera faces the background, which sits at z 50.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = new Vector3(0, 0, -10);
        Camera main = camera.AddComponent<Camera>();
        main.orthographic = true;
        main.orthographicSize = 12.5f;

        var root = new GameObject("Root") { tag = "Root" };
        // With a scale of 10, one Root unit is ten world units, so the 25-unit view is 2.5 Root
        // units tall.
        root.transform.localScale = new Vector3(10, 10, 1);

        var background = new GameObject("Background") { tag = "Background" };
        background.AddComponent<SpriteRenderer>();
        background.transform.SetParent(root.transform);
        // Set after parenting, so this is the world position, not one scaled by Root.
        background.transform.position = new Vector3(0, 0, 50);

        // The one UI camera: "_Scene UI Root (2D)/Scene Camera", the parent of UIRoot.
        var uiCamera = new GameObject("Scene Camera");
        uiCamera.transform.SetParent(new GameObject("_Scene UI Root (2D)").transform);
        uiCamera.AddComponent<Camera>().orthographic = true;
        var uiRoot = new GameObject("UIRoot") { tag = "UIRoot" };
        uiRoot.transform.SetParent(uiCamera.transform);
        uiRoot.AddComponent<Canvas>();
        foreach (string cover in new[] { "LeftCover", "RightCover", "TopCover", "BottomCover" })
        {
            var c = new GameObject(cover);
            c.transform.SetParent(uiRoot.transform);
            // The four covers start with their images disabled.
            c.AddComponent<Image>().enabled = false;
        }
        new GameObject("Runtime Scene UI Camera").AddComponent<Camera>().orthographic = true;
        new GameObject("EventSystem").AddComponent<EventSystem>();

        var managerObject = new GameObject("Environment");
        KBaseEnviromentManager manager = managerObject.AddComponent<KBaseEnviromentManager>();
        // Each child gets a KObject as well as its own behaviour.
        manager.inputGameObject = Child(managerObject, "Input", typeof(KInputBehavior));
        manager.systemGameObject = Child(managerObject, "System", typeof(KSystemBehavior));
        new GameObject("Event Manager").AddComponent<KEventManager>();

        camera.AddComponent<KObject>();
        camera.AddComponent<KCameraBehavior>();
    }

    static GameObject Child(GameObject parent, string name, Type behaviour)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        go.AddComponent<KObject>();
        go.AddComponent(behaviour);
        return go;
    }

    /// <summary>Runs frames; input events are "frame command args" lines, e.g. "3 keydown Space".</summary>
    public static void Run(int frames, IEnumerable<string> inputScript = null)
    {
        // Text after '#' is dropped, blank lines are skipped and fields split on spaces or tabs;
        // the first field is the frame number. For example, "3 keydown Space # jump" gives key 3
        // and ["3", "keydown", "Space"]. A first field that is not an integer throws
        // FormatException.
        ILookup<int, string[]> events = (inputScript ?? Enumerable.Empty<string>())
            .Select(l => l.Split('#')[0].Trim()).Where(l => l.Length > 0)
            .Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            .ToLookup(e => int.Parse(e[0]));
        // Frames count from 1, so events keyed 0 or above the frame count are never fed. A frame
        // with no events gets an empty group from the lookup.
        for (int frame = 1; frame <= frames; frame++)
        {
            // Events go in before the frame is stepped, in script order, so that frame sees them.
            foreach (string[] e in events[frame]) Feed(e);
            EngineLoop.Frame();
        }
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses the same on any machine locale.
    /// </summary>
    static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    static void Feed(string[] e)
    {
        switch (e[1])
        {
            // The key name must match a KeyCode member exactly; an unknown name throws.
            case "keydown": Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), e[2]), true); break;
            case "keyup": Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), e[2]), false); break;
            case "mousedown":
            case "mouseup":
                Input.SetMousePosition(new Vector3(F(e[2]), F(e[3]), 0));
                // An optional fifth field gives the mouse button. For example, "5 mousedown 100
                // 200 1" moves the mouse to (100, 200) and presses button 1.
                Input.SetMouseButton(e.Length > 4 ? int.Parse(e[4]) : 0, e[1] == "mousedown");
                break;
            case "mousemove": Input.SetMousePosition(new Vector3(F(e[2]), F(e[3]), 0)); break;
            // For example, "2 axis Mouse X 0.3" has five fields: skipping two and taking two gives
            // the name "Mouse X", and the last field gives 0.3.
            case "axis": Input.SetAxis(string.Join(" ", e.Skip(2).Take(e.Length - 3)), F(e[e.Length - 1])); break; // the name may hold spaces
            case "buttondown": Input.SetButton(e[2], true); break;
            case "buttonup": Input.SetButton(e[2], false); break;
            case "accel": Input.SetAcceleration(new Vector3(F(e[2]), F(e[3]), F(e[4]))); break;
            // For example, "1 joysticks Pad One, Pad Two" joins to "Pad One, Pad Two" and splits
            // into "Pad One" and "Pad Two". Runs of spaces inside a name shrink to one.
            case "joysticks": Input.SetJoystickNames(string.Join(" ", e.Skip(2)).Split(',').Select(n => n.Trim()).ToArray()); break; // names may hold spaces
            // A known command with too few fields throws an index error instead.
            default: throw new FormatException("unknown input command: " + e[1]);
        }
    }
}
