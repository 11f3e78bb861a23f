using System;
using System.IO;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game as the host does, on a fresh data folder.
public abstract class GameTest : IDisposable
{
    protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "kg-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
        Engine.Reset();
    }

    protected static Transform Player => GameObject.Find("Player").transform;
    protected static string Lua(string name) => DialogueLua.GetVariable(name).asString;

    // Title screen, file 1, the Wednesday card and the new file's tutorial.
    protected static void StartDay()
    {
        Boot.Start();
        Run("wait 4", "click PlayButton", "click File1", "wait 10");
    }

    // Moves the day to a period, as a conversation's SendMessage does.
    protected static void ChangePeriod(string period, string room)
    {
        Run("send EnvironmentManager ChangeTimePeriod " + period + " " + room, "wait 3");
    }

    protected static void Run(params string[] commands)
    {
        foreach (string c in commands) Commands.Run(c);
    }

    public void Dispose()
    {
        Engine.Reset();
        Directory.Delete(dataDir, true);
    }
}
