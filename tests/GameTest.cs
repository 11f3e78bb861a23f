using System;
using System.IO;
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
