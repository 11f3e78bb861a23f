/*
 * Drives the started game through scripted periods and checks that each named character's
 * storyline leaves the expected dialogue statuses, quest states, room fields, sprites, colliders
 * and saved progress. Every test first calls StartDay and may force quest states or Lua variables.
 * It then switches period and room with ChangePeriod and sends messages and waits to characters
 * through Run. EndConversation comes after steps that set a new dialogue status and before the
 * next message, in that order throughout. The four static helpers below look objects up by name
 * and read their renderer, sprite or collider state.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

// The storylines of the Janitor, Davey, Felix, Austin, Monty, Carla, Billy and Beep Boop in the started game.
public class NpcBTests : GameTest
{
    /// <summary>
    /// Reads the CurrentRoom actor field as a string, so room checks here compare names such as
    /// "NurseOffice" rather than the Room values the other character tests use.
    /// </summary>
    static string RoomOf(string actor) => DialogueLua.GetActorField(actor, "CurrentRoom").asString;
    /// <summary>
    /// Checks the SpriteRenderer's enabled flag, not whether the object is active. GameObject.Find
    /// only returns active objects, so a missing or inactive object throws NullReferenceException
    /// here rather than reading as hidden.
    /// </summary>
    static bool Shown(string name) => GameObject.Find(name).GetComponent<SpriteRenderer>().enabled;
    /// <summary>
    /// Returns the name of the sprite asset currently assigned. A renderer with no sprite throws
    /// instead of returning an empty name.
    /// </summary>
    static string Sprite(string name) => GameObject.Find(name).GetComponent<SpriteRenderer>().sprite.name;
    /// <summary>
    /// Reads the enabled flag of the first Collider2D on the object, whatever its concrete collider
    /// type.
    /// </summary>
    static bool On(string name) => GameObject.Find(name).GetComponent<Collider2D>().enabled;

    /// <summary>
    /// The bag shows on the trap door after DropBag and is hidden once OpenTrapDoor has run. The
    /// Janitor then waits for the key, and after golfing it reaches GotKey.
    /// </summary>
    [Fact]
    public void TheJanitorDropsHisBagOnTheOfficeTrapDoorAndGolfsTheArmoryKeyOutOfThePit()
    {
        StartDay();
        Quest("JanitorMorningTime", QuestState.Active);
        ChangePeriod("MorningTime", "Classroom");
        EndConversation();
        Go("Hallway", "Office");
        Run("send Janitor DropBag", "wait 2");
        Assert.Equal("FinishedDrag", Status("Janitor"));
        Assert.True(Shown("GarbageBagTrapDoor"));
        EndConversation();
        Run("send Janitor OpenTrapDoor", "wait 6");
        Assert.False(Shown("GarbageBagTrapDoor"));
        Assert.Equal("WaitingForKey", Status("Janitor"));
        Run("send Janitor GoToGolf", "wait 4");
        // The key holder's Rigidbody2D takes part in physics once GoToGolf has run, six seconds
        // before the GotKey status is checked.
        Assert.True(GameObject.Find("ArmoryKeyHolder").GetComponent<Rigidbody2D>().simulated);
        Run("wait 6");
        Assert.Equal("GotKey", Status("Janitor"));
    }

    /// <summary>
    /// Sends the missed drop twice. The first time is in the Office right after the drop, where
    /// FinishedDrag survives. The second is after leaving the Office, where only the arm sprite
    /// goes back to defaultArm.
    /// </summary>
    [Fact]
    public void TheMissedDropOnlyResetsTheJanitorWhenNobodySawTheBagDropped()
    {
        StartDay();
        Quest("JanitorMorningTime", QuestState.Active);
        ChangePeriod("MorningTime", "Classroom");
        EndConversation();
        Go("Hallway", "Office");
        Run("send Janitor DropBag", "wait 2", "send Janitor DropBagFullMissedDrop");
        Assert.Equal("FinishedDrag", Status("Janitor"));
        ChangePeriod("MorningTime", "Classroom");
        EndConversation();
        // Janitor still carries the bag after the period change. The arm reset comes only with the
        // inactive drop plus the missed-drop message.
        Assert.Equal("bagArm", Sprite("Janitor/arm"));
        Run("send Janitor DropBagInactive", "send Janitor DropBagFullMissedDrop");
        Assert.Equal("defaultArm", Sprite("Janitor/arm"));
        // Returning to the Office shows the bag still on the trap door and the status unchanged,
        // so the second missed drop changed the arm sprite only.
        Go("Hallway", "Office");
        Assert.True(Shown("GarbageBagTrapDoor"));
        Assert.Equal("FinishedDrag", Status("Janitor"));
    }

    /// <summary>
    /// Snap on the cult's player root is sent before the first meteor. PortraitIndex is a Lua value
    /// read back as the string "4", not as a number.
    /// </summary>
    [Fact]
    public void TheFirstMeteorFellsTheJanitorAndTheEndOfTheWorldMusicStarts()
    {
        StartDay();
        ChangePeriod("TrueEndTime", "Schoolyard");
        Run("send NuggetCult/PlayerRoot Snap", "send Apocalypse RunMeteor1", "wait 2");
        Assert.Equal("4", DialogueLua.GetActorField("Janitor", "PortraitIndex").asString);
        Run("send Janitor FallDownMeteor", "wait 4");
        Assert.Equal("Monty", Status("NuggetCult"));
        // Reads the clip name on the AudioSource under SFXManager/Music after FallDownMeteor has
        // run and the NuggetCult status has moved to Monty.
        Assert.Equal("EndWorld", GameObject.Find("SFXManager/Music").GetComponent<AudioSource>().clip.name);
    }

    /// <summary>
    /// With DaveyMorningTime set to Success, lunch opens with status HeyKid and the fire axe trail
    /// shown.
    /// </summary>
    [Fact]
    public void DaveyLeavesLunchForTheNurseAndFailsWhenThePlayerIsNotThere()
    {
        StartDay();
        Quest("DaveyMorningTime", QuestState.Success);
        ChangePeriod("LunchTime", "Cafeteria");
        Assert.Equal("HeyKid", Status("Davey"));
        Assert.True(Shown("FireAxeTrailSprite"));
        EndConversation();
        EndConversation();
        Run("send Davey LeaveCafeteria", "wait 4");
        Assert.Equal("NurseOffice", RoomOf("Davey"));
        Assert.Equal("StartDavey", Status("Nurse"));
        // The blocker collider is on while Davey is in the nurse office. The general and inactive
        // leave messages together turn it off, send him back to the Cafeteria and fail the
        // DaveyLunch quest.
        Assert.True(On("DaveyDistractionBlocker"));
        Run("send Davey LeaveNurseOfficeGeneral", "send Davey LeaveNurseOfficeInactive");
        Assert.False(On("DaveyDistractionBlocker"));
        Assert.Equal("Cafeteria", RoomOf("Davey"));
        Assert.Equal("Failed", Status("Davey"));
        Assert.Equal(QuestState.Failure, QuestLog.GetQuestState("DaveyLunch"));
    }

    /// <summary>
    /// Starts from a won DaveyLunch. Every child of ApplegateBloodColliderOffice must have an
    /// enabled BoxCollider2D after FlingAxe, and a child without one throws.
    /// </summary>
    [Fact]
    public void DaveysFlungAxeSpattersTheOfficeWithBlood()
    {
        StartDay();
        Quest("DaveyLunch", QuestState.Success);
        ChangePeriod("RecessTime", "Playground");
        Go("Hallway", "Office");
        Run("send Davey StartPullingAxe", "send Davey FlingAxe", "wait 3");
        Assert.Equal("ItWorked", Status("Davey"));
        foreach (Transform blood in GameObject.Find("ApplegateBloodColliderOffice").transform)
            Assert.True(blood.GetComponent<BoxCollider2D>().enabled);
    }

    /// <summary>
    /// The flare's parent moves from Felix's armRight to the RoofLeft object during the
    /// seven-second wait, so it has left his hand by the time he says Why.
    /// </summary>
    [Fact]
    public void FelixCallsTheChopperWithAFlareAndTheMissileBringsItDownOnThePlayer()
    {
        StartDay();
        ChangePeriod("RecessTime", "Playground");
        Run("send Felix ClimbLadder", "wait 6");
        Assert.Equal("RoofLeft", RoomOf("Felix"));
        Assert.Equal("IsIt", Status("Felix"));
        EndConversation();
        Run("send Felix LightFlare", "wait 0.5");
        Assert.Equal("armRight", GameObject.Find("Flare_Held").transform.parent.name);
        Run("wait 7");
        Assert.Equal("Why", Status("Felix"));
        Assert.Equal("RoofLeft", GameObject.Find("Flare_Held").transform.parent.name);
        Run("send Felix SetDeathHelicopter", "send Felix HelicopterCrush", "wait 3");
        // DeathMessage is compared as the full sentence, including its trailing period.
        Assert.Equal("You died: Helicopter.", DeathMessage);
    }

    /// <summary>
    /// Before the throws only the smashed window's renderer is checked off. Afterwards both its
    /// renderer and its collider must be on.
    /// </summary>
    [Fact]
    public void AustinThrowsTheSchoolyardStoneAtEmmyAndThenThroughTheWindow()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Assert.False(Shown("SmashedWindow"));
        Run("send Austin WalkToEmmyRockPoint", "wait 2");
        Assert.Equal("WalkToRock", Status("Austin"));
        Assert.Equal("armRight", GameObject.Find("SchoolyardStone").transform.parent.name);
        EndConversation();
        Run("send Austin ThrowRockAtEmmy", "wait 2");
        Assert.Equal("6", DialogueLua.GetActorField("Emmy", "PortraitIndex").asString);
        EndConversation();
        Run("send Austin ThrowRockAtWindow", "wait 1");
        Assert.True(Shown("SmashedWindow"));
        Assert.True(On("SmashedWindow"));
    }

    /// <summary>
    /// NPC.NuggetGoo starts at 2 and must read back as "3" once the pair has left lunch, so leaving
    /// adds one to it. asString gives the Lua number's text.
    /// </summary>
    [Fact]
    public void AustinAndTheJanitorLeaveLunchForTheRocksAndComeBackThroughTheSchoolyard()
    {
        StartDay();
        DialogueLua.SetVariable("NPC.NuggetGoo", 2);
        Quest("JanitorMorningTime", QuestState.Success);
        ChangePeriod("LunchTime", "Cafeteria");
        Run("send Janitor LeaveLunchWithAustin", "wait 5");
        Assert.Equal("Playground", RoomOf("Austin"));
        Assert.Equal("PickingRockForJanitor", Status("Austin"));
        Assert.Equal("AtRocks", Status("Janitor"));
        Assert.Equal("InCafeteriaGoo", Status("Nugget"));
        Assert.Equal("3", DialogueLua.GetVariable("NPC.NuggetGoo").asString);
        Assert.True(On("MontyBurger"));
        Go("Hallway", "Schoolyard");
        Run("send Austin GetRockWithJanitorSchoolyard", "wait 3");
        Assert.Equal("Schoolyard", RoomOf("Austin"));
        Assert.False(K3.Edc.GetWaiting());
    }

    /// <summary>
    /// FelixStudyHall set to Failure leads to Monty's ForYou status at the crater. Twenty seconds
    /// later the slot 0 save has unlocks[5] set and Day 2, so the day has ended and been saved.
    /// </summary>
    [Fact]
    public void MontyFallsIntoTheCraterAtTheEndOfTheDayAndTheSerumIsUnlocked()
    {
        StartDay();
        Quest("FelixStudyHall", QuestState.Failure);
        ChangePeriod("EndTime", "Schoolyard");
        Run("wait 10");
        Assert.True(Shown("SchoolyardCrater"));
        Assert.Equal("ForYou", Status("Monty"));
        Run("wait 20");
        Assert.True(SaveLoadFile.LoadGame(0).unlocks[5]);
        Assert.Equal(2, SaveLoadFile.LoadGame(0).Day);
    }

    /// <summary>
    /// Clicks ContinueButton two seconds in, then waits thirty seconds for the slot 0 save to show
    /// unlocks[2] and Day 2. Each LoadGame call reads the save afresh.
    /// </summary>
    [Fact]
    public void DaveyTakesLindaHomeAndTheJanitorGivesTheMopAtTheEndOfTheDay()
    {
        StartDay();
        Quest("JanitorRecess");
        ChangePeriod("EndTime", "Schoolyard");
        Run("wait 2", "click ContinueButton", "wait 30");
        Assert.True(SaveLoadFile.LoadGame(0).unlocks[2]);
        Assert.Equal(2, SaveLoadFile.LoadGame(0).Day);
    }

    [Fact]
    public void CarlaOpensTheClassroomVentAndDropsTheScrewdriverToThePlayer()
    {
        StartDay();
        Quest("CarlaSchoolyard", QuestState.Active);
        ChangePeriod("MorningTime", "Classroom");
        Assert.Equal("StartCarlaVent", Status("Carla"));
        EndConversation();
        Run("send Carla AppearInVent", "wait 2");
        Assert.True(GameObject.Find("ClassroomVentMask").GetComponent<SpriteMask>().enabled);
        EndConversation();
        Run("send Carla DropScrewdriver", "wait 1", "send Carla OpenClassroomVent");
        Assert.Equal("Screwdriver", DialogueLua.GetVariable("Inventory").asString);
        Assert.Equal("OpenedVent", Status("Carla"));
        Assert.Equal("VentOpen", Sprite("ClassroomVent"));
    }

    /// <summary>
    /// Pairs with the next test. With CarlaStudyHall won, status EndDay appears by nine seconds and
    /// unlocks[1] is saved.
    /// </summary>
    [Fact]
    public void CarlaMeetsThePlayerAtTheEndOfADayHerStudyHallWasWon()
    {
        StartDay();
        Quest("CarlaStudyHall", QuestState.Success);
        ChangePeriod("EndTime", "Schoolyard");
        Run("wait 9");
        Assert.Equal("EndDay", Status("Carla"));
        Run("wait 10");
        Assert.True(SaveLoadFile.LoadGame(0).unlocks[1]);
    }

    /// <summary>
    /// Without any CarlaStudyHall result, EndDay never appears and unlocks[1] stays false, yet the
    /// day still advances to 2.
    /// </summary>
    [Fact]
    public void CarlaWalksHomeWithTheOthersWhenHerStudyHallWasNeverTaken()
    {
        StartDay();
        ChangePeriod("EndTime", "Schoolyard");
        Run("wait 9");
        Assert.NotEqual("EndDay", Status("Carla"));
        Run("wait 20");
        Assert.Equal(2, SaveLoadFile.LoadGame(0).Day);
        Assert.False(SaveLoadFile.LoadGame(0).unlocks[1]);
    }

    /// <summary>
    /// The crash and the projectile go to two different objects in one Run. Three seconds later the
    /// glass and both chains must be hidden and the Teacher's status is Error2.
    /// </summary>
    [Fact]
    public void BeepBoopsShotBreaksTheFireAxeCaseBeforeItCrashes()
    {
        StartDay();
        ChangePeriod("MorningTime", "Classroom");
        EndConversation();
        Run("send BeepBoopClassroom CrashIntoStage", "send BeepBoopClassroom/BeepBoop_Root FireProjectile", "wait 3");
        Assert.False(Shown("FireAxeGlass"));
        Assert.False(Shown("AxeChain1"));
        Assert.False(Shown("AxeChain2"));
        Assert.Equal("Error2", Status("Teacher"));
    }

    /// <summary>
    /// Visits five periods in the order of a day, with the Schoolyard room twice (SchoolyardTime
    /// and EndTime), and checks Billy's local position each time. Assert.Equal on Vector3 compares
    /// components exactly, so (0, 5.0001, 0) would fail.
    /// </summary>
    [Fact]
    public void BillyIsKeptOffStageEveryPeriod()
    {
        StartDay();
        foreach ((string period, string room) in new[] { ("SchoolyardTime", "Schoolyard"), ("MorningTime", "Classroom"), ("LunchTime", "Cafeteria"),
            ("RecessTime", "Playground"), ("EndTime", "Schoolyard") })
        {
            ChangePeriod(period, room);
            Assert.Equal(new Vector3(0f, 5f, 0f), GameObject.Find("Billy").transform.localPosition);
        }
    }
}
