using System;
using System.IO;
using System.Reflection;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game as the host does, on a fresh data folder.
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// A new folder name per test, 32 hex digits from the Guid, so no save carries over between
    /// tests.
    /// </summary>
    protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "kg-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        // Environment variables are process-wide, one reason parallel test runs are turned off
        // above.
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
        Engine.Reset();
    }

    protected static Transform Player => GameObject.Find("Player").transform;
    protected static string Lua(string name) => DialogueLua.GetVariable(name).asString;
    protected static string Status(string actor) => DialogueLua.GetActorField(actor, "Status").asString;
    /// <summary>
    /// Null while the panel is hidden, since GameObject.Find skips inactive objects; Assert.Equal
    /// then reports null instead of throwing.
    /// </summary>
    protected static string DeathMessage => GameObject.Find("DeathPanel/DeathMessage")?.GetComponent<TMP_Text>().text;
    protected static void Quest(string quest, QuestState state = QuestState.Success) => QuestLog.SetQuestState(quest, state);
    protected static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, expected + " != " + actual);

    // A private field of the object or of one of its base classes.
    protected static T Field<T>(object o, string name)
    {
        // A base class's private field is not visible from the derived type, so each type up the
        // chain is asked in turn.
        for (Type t = o.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(o);
        }
        // No type declares it: null for reference types.
        return default;
    }

    // Title screen, file 1, the Wednesday card and the new file's tutorial.
    protected static void StartDay()
    {
        Boot.Start();
        // 14 s of waits in all; the last 10 s cover the card and the tutorial.
        Run("wait 4", "click PlayButton", "click File1", "wait 10");
    }

    // Moves the day to a period, as a conversation's SendMessage does.
    protected static void ChangePeriod(string period, string room)
    {
        Run("send EnvironmentManager ChangeTimePeriod " + period + " " + room, "wait 3");
    }

    // Walks the player through the doors, room by room.
    protected static void Go(params string[] rooms)
    {
        // Two seconds per room lets each transition finish before the next door.
        foreach (string room in rooms) Run("send EnvironmentManager ChangeRoom " + room, "wait 2");
    }

    // The conversation on screen shows its line, then the player picks the reply that ends it.
    protected static void EndConversation() => Run("wait 1", "click Response1", "wait 1");

    protected static void Run(params string[] commands)
    {
        foreach (string c in commands) Commands.Run(c);
    }

    public void Dispose()
    {
        // The engine is reset before the folder is deleted with everything in it.
        Engine.Reset();
        Directory.Delete(dataDir, true);
    }
}
