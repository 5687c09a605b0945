using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>Builds project files in the saved format, for the tests, and finds what a loaded project shows.</summary>
public static class ProjectJson
{
    static string Q(string s) { return s == null ? "null" : "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""; }
    static string F(float f) { return f.ToString("R", CultureInfo.InvariantCulture); }

    /// <summary>A parameter saved by name under its own type: a scene object or a sound.</summary>
    public struct Named { public string Type, Name; }
    public static Named SceneObject(string name) { return new Named { Type = "KSceneObject", Name = name }; }
    public static Named Sound(string name) { return new Named { Type = "UnityEngine.AudioClip", Name = name }; }

    public static string Value(object v)
    {
        switch (v)
        {
            case null: return "null";
            case Named n: return "{\"type\":" + Q(n.Type) + ",\"value\":" + Q(n.Name) + "}";
            case float f: return "{\"type\":\"System.Single\",\"value\":" + F(f) + "}";
            case int i: return "{\"type\":\"System.Int32\",\"value\":" + i + "}";
            case bool b: return "{\"type\":\"System.Boolean\",\"value\":" + (b ? "true" : "false") + "}";
            case string s: return "{\"type\":\"System.String\",\"value\":" + Q(s) + "}";
            case KeyCode k: return "{\"type\":\"UnityEngine.KeyCode\",\"value\":" + Q(k.ToString()) + "}";
            case Vector2 v2: return "{\"type\":\"UnityEngine.Vector2\",\"value\":{\"x\":" + F(v2.x) + ",\"y\":" + F(v2.y) + "}}";
            case Vector3 v3: return "{\"type\":\"UnityEngine.Vector3\",\"value\":{\"x\":" + F(v3.x) + ",\"y\":" + F(v3.y) + ",\"z\":" + F(v3.z) + "}}";
            case Color c: return "{\"type\":\"UnityEngine.Color\",\"value\":{\"r\":" + F(c.r) + ",\"g\":" + F(c.g) + ",\"b\":" + F(c.b) + ",\"a\":" + F(c.a) + "}}";
            default: throw new System.ArgumentException("no saved form for " + v.GetType());
        }
    }

    /// <summary>A behaviour with property values given as name, value pairs.</summary>
    public static string Behavior(string className, string name, params object[] nameValuePairs)
    {
        var props = Enumerable.Range(0, nameValuePairs.Length / 2).Select(i =>
            "{\"Property Name\":" + Q((string)nameValuePairs[2 * i]) + ",\"Property Info\":" + Value(nameValuePairs[2 * i + 1]) + "}");
        return "{\"Behavior Class Name\":" + Q(className) + ",\"Behavior Name\":" + Q(name) + ",\"Version\":\"2.0.0\",\"Behavior Properties\":[" + string.Join(",", props) + "]}";
    }

    public static string Object(string name, params string[] behaviors)
    {
        return "{\"Object Name\":" + Q(name) + ",\"Object Behaviors\":[" + string.Join(",", behaviors) + "]}";
    }

    /// <summary>An object with a Base behaviour at a position (in the project's units) and other behaviours.</summary>
    public static string Object(string name, Vector3 position, params string[] behaviors)
    {
        return Object(name, new[] { Behavior("KBaseBehavior", "Base", "Position", position) }.Concat(behaviors).ToArray());
    }

    static string Phrase(string type, string obj, string behavior, string method, object[] args)
    {
        string parameters = args.Length == 0 ? "null" : "[" + string.Join(",", args.Select(Value)) + "]";
        return "{\"Type\":\"ActionBlock\",\"Subscribed Object\":" + Q(obj) + ",\"Behavior Name\":" + Q(behavior) + ",\"Method Name\":" + Q(method)
            + ",\"Group Event\":\"False\",\"Affected Object Event\":\"False\",\"Affected Selection Event\":\"False\",\"Parameter Group Event\":\"False\""
            + ",\"Parameters\":" + parameters + ",\"Event Type\":" + Q(type) + "}";
    }

    public static string Condition(string obj, string behavior, string method, params object[] args) { return Phrase("Condition", obj, behavior, method, args); }
    public static string Action(string obj, string behavior, string method, params object[] args) { return Phrase("Action", obj, behavior, method, args); }
    public static string Logic(string op) { return "{\"Type\":\"LogicBlock\",\"Logical Operator\":" + Q(op) + "}"; }

    public static string Rule(string[] conditions, params string[] actions)
    {
        return "{\"name\":\"rule\",\"Conditions\":[" + string.Join(",", conditions) + "],\"Actions\":[" + string.Join(",", actions) + "]}";
    }

    public static string Project(string[] objects, params string[] rules)
    {
        return "{\"Objects\":[" + string.Join(",", objects) + "],\"Events\":[" + string.Join(",", rules) + "]}";
    }

    /// <summary>Loads the project as the example does and runs the frames.</summary>
    public static void Run(string project, int frames, params string[] input)
    {
        ExampleScene.Load(project);
        ExampleScene.Run(frames, input);
    }

    /// <summary>The game object of the scene object of that name.</summary>
    public static GameObject Go(string name) { return ExampleScene.Manager.GetObject(name).gameObject; }

    /// <summary>Where the scene object of that name is, in the project's units.</summary>
    public static Vector3 Pos(string name) { return Go(name).transform.localPosition; }

    /// <summary>The first screen line of the object of that name, leading spaces aside.</summary>
    public static string Line(string name) { return ExampleScene.Describe().Split('\n').First(l => l.TrimStart().StartsWith(name + " ")); }
}
