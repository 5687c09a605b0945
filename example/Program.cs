using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// dotnet run --project example -- PROJECT.json [--frames N] [--input SCRIPT] [--platform NAME]
/// Loads the project, runs the frames (input from the script, one "frame command args" a line) and
/// prints the screen after the last frame.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: PROJECT.json [--frames N] [--input SCRIPT] [--platform NAME]");
            return 2;
        }
        int frames = 60;
        string script = null;
        var platform = RuntimePlatform.WindowsPlayer;
        for (int i = 1; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--frames": frames = int.Parse(args[i + 1]); break;
                case "--input": script = args[i + 1]; break;
                case "--platform": platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[i + 1]); break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
            }
        }
        ExampleScene.Load(File.ReadAllText(args[0]), platform);
        ExampleScene.Run(frames, script == null ? null : File.ReadAllLines(script));
        Console.Write(ExampleScene.Describe());
        return 0;
    }
}
