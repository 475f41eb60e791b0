// Test helpers: each test loads the example's scene afresh and drives it with the host's commands.
using System;
using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest
{
    protected readonly GameScene Scene;

    protected GameTest() : this(NetworkReachability.NotReachable) { }

    protected GameTest(NetworkReachability reachability, Action beforeLoad = null)
    {
        Application.internetReachability = reachability;
        Scene = Load(beforeLoad);
    }

    // Loads the scene afresh, as on a new install, and runs its first frame.
    protected static GameScene Load(Action beforeLoad = null)
    {
        PlayerPrefs.DeleteAll();
        Tutorial.LevelNumber = 0;
        if (beforeLoad != null) beforeLoad();
        GameScene scene = GameScene.Build();
        Host.Execute("wait 0.02");
        return scene;
    }

    // Runs the commands and returns the last screen.
    protected static string Do(params string[] commands)
    {
        string screen = null;
        foreach (string command in commands) screen = Host.Execute(command);
        return screen;
    }

    // What the game logs while the action runs.
    protected static string Log(Action action)
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    protected static AircraftController Aircraft { get { return Object.FindObjectOfType<AircraftController>(); } }

    // From the main menu to route 1 in the air, climbing with the gear up.
    protected static void StartRoute1AndTakeOff()
    {
        Do("click Play", "click StartFlight", "wait 2", "click TutorialContinue",
           "hold W", "wait 2", "release W", "wait 7", "hold DownArrow", "wait 0.4", "release DownArrow", "wait 2", "press G");
    }

    protected static string[] Session(string file)
    {
        return Array.FindAll(File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, file)), l => l.Length > 0 && !l.StartsWith("#"));
    }
}
