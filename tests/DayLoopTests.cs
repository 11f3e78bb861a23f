/*
 * Plays one in-game day through text commands and checks its loop: the bedroom start, walking,
 * talking to an NPC, a collider toggled by message, the apple count ending the day, room changes
 * and restarting a period from its checkpoint. Every test begins with the base class's StartDay,
 * which boots, opens file 1 and waits out the tutorial. Most tests then jump to a period with
 * ChangePeriod before sending inputs, messages and waits. Results are read back from Lua
 * variables, scene objects and the save in the test's own data folder.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class DayLoopTests : GameTest
{

    [Fact]
    public void TheDayStartsInTheBedroomAfterTheTutorial()
    {
        StartDay();
        Assert.Equal("Kindergarten3", SceneManager.GetActiveScene().name);
        // Lua values are read as strings, so the period number is compared as text.
        Assert.Equal("1", Lua("TimePeriod"));
        Assert.Equal("Bedroom", Lua("CurrentLocation"));
        Assert.Equal(PlayerState.Actionable, K3.Edc.GetPlayerState());
        // StartDay clicks File1 and slot 0 is read back, so running the tutorial must have cleared
        // that save's newFile flag.
        Assert.False(SaveLoadFile.LoadGame(0).newFile);
    }

    [Fact]
    public void TheMoveInputWalksThePlayerUntilReleased()
    {
        StartDay();
        Vector3 start = Player.position;
        Run("input Move 1 0", "wait 0.5");
        // Half a second of full right input must move the player between 0.4 and 0.6 units, which
        // is about one unit per second with some room for frame timing.
        Assert.InRange(Player.position.x - start.x, 0.4f, 0.6f);
        Run("input Move 0 0", "wait 0.1");
        float stopped = Player.position.x;
        Run("wait 0.5");
        // Exact equality means the player must not drift at all after the input is released.
        Assert.Equal(stopped, Player.position.x);

        // A sequence's forced move reads its numbers the same whatever the machine's culture.
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
        // German culture writes decimals with a comma, so a parser using the current culture would
        // misread "0.25". The finally block restores the culture even if the command throws, so
        // later tests are not affected.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            Run("send Player ForceMoveX 0.25 0.5", "wait 1");
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
        // This checks three decimals: the forced move must add exactly 0.25 to where the player
        // stopped, and it fails if the argument was parsed as some other number.
        Assert.Equal(stopped + 0.25f, Player.position.x, 3);
    }

    [Fact]
    public void InteractingNextToAnNpcPlaysItsConversation()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Transform nugget = GameObject.Find("Nugget").transform;
        // The loop steers toward Nugget one frame at a time with the unit direction as the move
        // input. It stops within 0.15 units or after 300 frames, and the state assert below is
        // what fails if Nugget was never reached. The Vector3 positions convert to Vector2, so
        // distance ignores z. Invariant formatting keeps the decimal point under any culture.
        for (int i = 0; i < 300 && Vector2.Distance(Player.position, nugget.position) > 0.15f; i++)
        {
            Vector2 d = (nugget.position - Player.position).normalized;
            Commands.Run("input Move " + d.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + d.y.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Engine.Frame();
        }
        Run("input Move 0 0", "input Interact", "wait 0.5");
        Assert.Equal(PlayerState.Dialogue, K3.Edc.GetPlayerState());
        // The wait lets the conversation's line show before the first response is clicked.
        Run("wait 3", "click Response1", "wait 1");
        Assert.Equal(PlayerState.Actionable, K3.Edc.GetPlayerState());
    }

    [Fact]
    public void AConversationTurnsAnObjectsColliderOffAndOn()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Go("Hallway", "Classroom");
        BoxCollider2D box = GameObject.Find("WateringCanClassroom").GetComponent<BoxCollider2D>();
        // The send command calls the named method on the object, as a conversation's SendMessage
        // would.
        Run("send WateringCanClassroom SetCollider false");
        Assert.False(box.enabled);
        Run("send WateringCanClassroom SetCollider true");
        Assert.True(box.enabled);
    }

    [Fact]
    public void EachAppleCountsAndTheLastOneEndsTheDayInTheSchoolyardThroughEndTime()
    {
        StartDay();
        ChangePeriod("LunchTime", "Cafeteria");
        EndConversation();
        // Each of the first four apples raises the count by one, from "1" to "4", and leaves the
        // day running; the fifth is checked below.
        for (int apple = 1; apple <= 4; apple++)
        {
            Run("input Eat", "wait 1");
            Assert.Equal(apple.ToString(), Lua("Apples"));
        }
        Run("input Eat", "wait 3");
        // The period is stored as the enum's integer, so EndTime is cast to int and compared as
        // text.
        Assert.Equal(((int)TimePeriod.EndTime).ToString(), Lua("TimePeriod"));
        Assert.Equal("Schoolyard", Lua("CurrentLocation"));
        // The checkpoint file is looked for in this test's data folder, which Dispose deletes
        // afterward.
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(dataDir, "save_5.json")));
        // After thirty more seconds the day has rolled over: the save reads day 2, the player is
        // back in the bedroom and apples are back to "0".
        Run("wait 30");
        Assert.Equal(2, SaveLoadFile.LoadGame(0).Day);
        Assert.Equal("Bedroom", Lua("CurrentLocation"));
        Assert.Equal("0", Lua("Apples"));
    }

    [Fact]
    public void AnAnswerWithAnAppleEatsOne()
    {
        StartDay();
        ChangePeriod("LunchTime", "Cafeteria");
        // Response2 eats an apple, so the count goes from 0 to 1 through the dialogue alone.
        Run("wait 1", "click Response2", "wait 1");
        Assert.Equal("1", Lua("Apples"));
        Assert.Equal(PlayerState.Actionable, K3.Edc.GetPlayerState());
    }

    [Fact]
    public void AfterTheMorningTalkTheKidsWalkFelixTalksAndControlReturns()
    {
        StartDay();
        ChangePeriod("MorningTime", "Classroom");
        Run("wait 3");
        Assert.Equal("PickedUp", Status("Felix"));
        Assert.Equal(PlayerState.Dialogue, K3.Edc.GetPlayerState());
        EndConversation();
        // Assert.Equal compares the vectors exactly through Equals rather than Near's 0.01
        // tolerance, so Davey's walk must end exactly on its target.
        Assert.Equal(new Vector3(-1f, -0.6f), NPCManager.Instance.GetNPC("Davey").transform.localPosition);
        // Eating works here only if control has returned to the player.
        Run("input Eat", "wait 1");
        Assert.Equal("1", Lua("Apples"));
    }

    [Fact]
    public void ChangingRoomsMovesThePlayerThereAndRunsItsStartEvents()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        bool ran = false;
        int waitsEnded = 0;
        // Both hooks are registered before the room change so that they see it.
        K3.Edc.AddStartEvent(() => ran = true, Room.Hallway);
        K3.Channel("waitEnded").OnEventRaised += () => waitsEnded++;
        Run("send EnvironmentManager ChangeRoom Hallway", "wait 2");
        Assert.Equal("Hallway", Lua("CurrentLocation"));
        Assert.Equal(Vector3.zero, GameObject.Find("EnvironmentManager/Hallway").transform.position);
        // The player is placed on the hallway's FromSchoolyard spot, the entry named for the room
        // they came from.
        Assert.Equal(GameObject.Find("EnvironmentManager/Hallway/FromSchoolyard").transform.position, Player.position);
        Assert.True(ran);
        Assert.True(waitsEnded > 0);

        // ChangeRoomFromRoom names the origin room explicitly, so the cafeteria entry used is
        // FromHallway.
        Run("send EnvironmentManager ChangeRoomFromRoom Hallway Cafeteria", "wait 2");
        Assert.Equal("Cafeteria", Lua("CurrentLocation"));
        Assert.Equal(GameObject.Find("EnvironmentManager/Cafeteria/FromHallway").transform.position, Player.position);
    }

    [Fact]
    public void RestartingAPeriodLoadsItsCheckpoint()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        // The short wait gives the period's checkpoint file time to be written before it is
        // checked.
        Run("wait 0.1");
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(dataDir, "save_1.json")));
        // A Lua flag and two apples set after the checkpoint must both be rolled back when the
        // same period is entered again.
        DialogueLua.SetVariable("StudyHall", true);
        Run("input Eat", "wait 1", "input Eat", "wait 1");
        Assert.Equal("2", Lua("Apples"));
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Assert.Equal("0", Lua("Apples"));
        Assert.False(DialogueLua.GetVariable("StudyHall").asBool);
    }
}
