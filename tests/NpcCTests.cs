/*
 * Checks a second group of character storylines. Each test starts a day, may force quests or Lua
 * variables, switches period and room, then sends scripted messages while asserting statuses,
 * rooms, positions, sprites, particles and death messages. Rooms are read through NPCManager as
 * Room values, and objects through the generic Prop helper. Queued looks inside the per-apple
 * event lists held by K3.Edc to see whether a character's own AppleEvent field is scheduled on a
 * given apple. This lets tests check both that an event is queued when a period starts and that a
 * later step removes it. Several tests write Dialogue System variables or actor fields directly to
 * pick a branch before sending the message that reads them.
 */
using System.Collections;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

// The storylines of Regis, Cindy, Emmy, Lily, Kevin, Scipio, Stevie, Alice, Linda (Gator) and RegisMonster.
public class NpcCTests : GameTest
{
    /// <summary>
    /// Looks the character up by name through the NPCManager singleton. Every call here comes after
    /// StartDay.
    /// </summary>
    static NPCBehavior Npc(string name) => NPCManager.Instance.GetNPC(name);
    /// <summary>
    /// Finds an active object by name and returns its first component of type T. GetComponent gives
    /// null when none is attached, and an absent or inactive object throws.
    /// </summary>
    static T Prop<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();

    // Whether the object's AppleEvent field is queued on apple i.
    static bool Queued(int i, string owner, string field)
    {
        // Reads the array named apples through the Field helper and takes element i with
        // Array.GetValue, which throws IndexOutOfRangeException outside the array. It then reads
        // that element's events list. The tests pass 0 to 4.
        IList events = Field<IList>(Field<System.Array>(K3.Edc, "apples").GetValue(i), "events");
        // The first component on the owner whose named field yields a non-null AppleEvent decides
        // the answer, and later components are not checked. An owner with no such field reads as
        // not queued.
        foreach (MonoBehaviour m in GameObject.Find(owner).GetComponents<MonoBehaviour>())
            if (Field<AppleEvent>(m, field) is AppleEvent e) return events.Contains(e);
        return false;
    }

    /// <summary>
    /// The leave-office event is queued on apple 1 when SchoolyardTime starts and is gone after
    /// LeaveOffice runs. The endSchoolyardTime event on apple 4 is only checked at the start.
    /// </summary>
    [Fact]
    public void RegisLeavesHisOfficeMeetingToChaseLilyIntoTheAlcove()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Assert.True(Queued(1, "Regis", "regisLeaveOfficeSchoolyardTime"));
        Assert.True(Queued(4, "Regis", "endSchoolyardTime"));
        Go("Office");
        Assert.Equal("TalkingToApplegate", Status("Regis"));
        EndConversation();
        Run("send Regis LeaveOffice", "wait 2");
        // LeaveOffice also locks the Playground door variable and enables TreeMask. The mask is
        // disabled again once the player reaches the Playground and the chase begins.
        Assert.True(DialogueLua.GetVariable("DoorLock.Playground").asBool);
        Assert.False(Queued(1, "Regis", "regisLeaveOfficeSchoolyardTime"));
        Assert.True(Prop<SpriteMask>("TreeMask").enabled);
        Go("Playground");
        Run("wait 1");
        Assert.Equal("StartChasingLily", Status("Regis"));
        Assert.Equal(Room.Alcove, Npc("Lily").GetMyRoom());
        Assert.False(Prop<SpriteMask>("TreeMask").enabled);
    }

    /// <summary>
    /// The first catch in the Office only kicks the player out and, on reaching the Hallway, sets
    /// CallAlice. With Player.InPot set true, the second catch sets CallInAlice instead.
    /// </summary>
    [Fact]
    public void RegisCatchingThePlayerCallsAliceInOnlyWhenThePlayerHidesInThePot()
    {
        StartDay();
        ChangePeriod("LunchTime", "Cafeteria");
        Assert.True(Queued(3, "Regis", "endPhoneCallLunch"));
        Assert.True(Prop<BoxCollider2D>("RegisOfficeBlock").enabled);
        Go("Office");
        EndConversation();
        Run("send Regis CatchPlayerOffice", "wait 1.5");
        Assert.Equal("KickOutLunch", Status("Regis"));
        EndConversation();
        Go("Hallway");
        Assert.Equal("CallAlice", Status("Regis"));
        EndConversation();
        DialogueLua.SetVariable("Player.InPot", true);
        Go("Office");
        Run("send Regis CatchPlayerOffice", "wait 2");
        Assert.Equal("CallInAlice", Status("Regis"));
    }

    /// <summary>
    /// DropAlice is sent twice. With Env.CutBlueWire true, Regis ends on Hm and Witnessed.AliceDrop
    /// stays false. With it false again, after AliceWalkToTrapDoor, the drop is witnessed and Alice
    /// ends below local y -3.9.
    /// </summary>
    [Fact]
    public void RegisDropsAliceThroughTheTrapDoorUnlessTheBlueWireIsCut()
    {
        StartDay();
        ChangePeriod("LunchTime", "Cafeteria");
        Go("Office");
        EndConversation();
        Run("send Regis StartAliceEnter", "wait 2");
        Assert.Equal(Room.Office, Npc("Alice").GetMyRoom());
        EndConversation();
        DialogueLua.SetVariable("Env.CutBlueWire", true);
        Run("send Regis DropAlice", "wait 1.5");
        Assert.Equal("Hm", Status("Regis"));
        Assert.False(DialogueLua.GetVariable("Witnessed.AliceDrop").asBool);
        EndConversation();
        DialogueLua.SetVariable("Env.CutBlueWire", false);
        Run("send Regis AliceWalkToTrapDoor", "wait 2", "send Regis DropAlice", "wait 3.5");
        Assert.True(DialogueLua.GetVariable("Witnessed.AliceDrop").asBool);
        Assert.True(Npc("Alice").transform.localPosition.y < -3.9f);
        Assert.Equal("TakesCare", Status("Regis"));
    }

    /// <summary>
    /// AddKeyBeep queues the beep on apple 3 and AddHuntDownKeys queues the hunt on apple 4. The
    /// beep's subtitle must contain "my keys", which Assert.Contains matches case-sensitively.
    /// </summary>
    [Fact]
    public void RegisTracksHisKeysByTheirBeepAndHuntsThePlayerDown()
    {
        StartDay();
        ChangePeriod("LunchTime", "Cafeteria");
        EndConversation();
        Go("Hallway");
        Run("send Regis AddKeyBeep", "send Regis AddHuntDownKeys");
        Assert.True(Queued(3, "Regis", "startKeyBeep"));
        Assert.True(Queued(4, "Regis", "huntDownKeys"));
        Run("send Regis KeyBeep", "wait 2");
        Assert.Contains("my keys", DialogueManager.currentConversationState.subtitle.formattedText.text);
        EndConversation();
        Run("send Regis HuntDownPlayerForKeys", "wait 1");
        Assert.Equal(Room.Hallway, Npc("Regis").GetMyRoom());
        Assert.Equal("StartHuntDown", Status("Regis"));
    }

    /// <summary>
    /// Leaving with Kevin queues labExplode on apple 4 and electrocutePlayer on apple 0 and shows
    /// the side door. Sending LabExplode directly then kills the player with the LabExplode cause.
    /// </summary>
    [Fact]
    public void RegisLeavesTheLabWithKevinAndItsExplosionKillsThePlayer()
    {
        StartDay();
        ChangePeriod("RecessTime", "Playground");
        Go("Lab");
        Assert.Equal("StartKevinKill", Status("Regis"));
        EndConversation();
        Run("send Regis LeaveWithKevin", "wait 5");
        Assert.True(Queued(4, "Regis", "labExplode"));
        Assert.True(Queued(0, "Regis", "electrocutePlayer"));
        Assert.True(Prop<SpriteRenderer>("LabSideDoor").enabled);
        Run("send Regis LabExplode", "wait 7");
        Assert.Equal("You died: LabExplode.", DeathMessage);
    }

    [Fact]
    public void RegisCannonBallSpraysBloodBackAlongItsShot()
    {
        StartDay();
        DialogueLua.SetVariable("Player.StartLab", true);
        ChangePeriod("EndTime", "Schoolyard");
        Go("Lab");
        EndConversation();
        Run("send Regis ShootPlayer EarlyLab");
        // The cannon start point is read after ShootPlayer but before the ball is fired, and the
        // expected blood direction is built from it.
        Vector3 from = GameObject.Find("Regis/PlayerRoot/CannonStartPoint").transform.position;
        Run("send Regis/PlayerRoot ShootCannonBall", "wait 0.5");
        // The blood effect's up axis must point from the fixed point P = (0.363, 0.181, 0) back
        // toward the start point. Negating P minus from gives from minus P, and normalizing makes
        // it unit length. For a start at (-1.637, 0.181, 0) that is (-2, 0, 0), which normalizes
        // to (-1, 0, 0).
        Near(-(new Vector3(0.363f, 0.181f) - from).normalized, GameObject.Find("Player/PlayerRoot/bodyBone/body/cannonBloodExplosion").transform.up);
        Run("wait 5");
        Assert.Equal("You died: EarlyLab.", DeathMessage);
    }

    /// <summary>
    /// With AliceSchoolyard forced, four seconds into MorningTime Cindy is at StartHouse,
    /// failHouse1 is queued on apple 0 and GetWaiting reports false.
    /// </summary>
    [Fact]
    public void CindyWalksToTheDollHouseInTheMorningAndQueuesHerFail()
    {
        StartDay();
        Quest("AliceSchoolyard");
        ChangePeriod("MorningTime", "Classroom");
        EndConversation();
        Run("wait 4");
        Assert.Equal("StartHouse", Status("Cindy"));
        Assert.True(Queued(0, "Cindy", "failHouse1"));
        Assert.False(K3.Edc.GetWaiting());
    }

    /// <summary>
    /// The garden block collider is off once Cindy reaches Emmy. Two Kick messages to Cindy's
    /// player root change GardenPatch2 to GardenPatchKicked, while GardenPatch3 ends with no sprite
    /// at all.
    /// </summary>
    [Fact]
    public void CindyKicksEmmysGardenAndSpitsOnIt()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Run("send Cindy WalkToEmmy", "wait 3");
        Assert.False(Prop<BoxCollider2D>("GardenBlock").enabled);
        EndConversation();
        Run("send Cindy WalkToGardenCenter", "wait 1", "send Cindy/PlayerRoot Kick", "send Cindy/PlayerRoot Kick");
        Assert.Equal("GardenPatchKicked", Prop<SpriteRenderer>("GardenPatch2").sprite.name);
        Assert.Null(Prop<SpriteRenderer>("GardenPatch3").sprite);
        Assert.Equal("4", DialogueLua.GetActorField("Emmy", "PortraitIndex").asString);
        Run("wait 1.5");
        EndConversation();
        Run("send Cindy Spit", "send Cindy/PlayerRoot Spit");
        Assert.Equal("spitHead", Npc("Cindy").HeadTransform().GetComponent<SpriteRenderer>().sprite.name);
    }

    /// <summary>
    /// The EmmyLunch renderer turns off as Cindy's carried lunch turns on. After her return the
    /// salad shows on the table, the lunch does not, and Emmy's status is DontGetIt.
    /// </summary>
    [Fact]
    public void CindyTakesEmmysLunchAndLeavesHerSalad()
    {
        StartDay();
        Quest("EmmyMorningTime");
        ChangePeriod("LunchTime", "Cafeteria");
        Run("wait 1");
        Assert.Equal("StartEmmyLunch", Status("Cindy"));
        EndConversation();
        Run("send Cindy TakeLunch", "wait 0.5");
        Assert.False(Prop<SpriteRenderer>("EmmyLunch").enabled);
        Assert.True(Prop<SpriteRenderer>("Cindy/CindyLunchCarried").enabled);
        Run("send Cindy ReturnWithSalad", "wait 5");
        Assert.True(Prop<SpriteRenderer>("CindySaladOnTable").enabled);
        Assert.False(Prop<SpriteRenderer>("CindyLunchOnTable").enabled);
        Assert.Equal("DontGetIt", Status("Emmy"));
    }

    [Fact]
    public void CindyPoisonedOutOfSightDiesOnlyIfStillSeizing()
    {
        StartDay();
        ChangePeriod("RecessTime", "Playground");
        // GetPoisonedInactive sets Cindy to Seizing, the Teacher to CindyDying and queues
        // dieAtRecess on apple 0.
        Run("send Cindy GetPoisonedInactive");
        Assert.Equal("Seizing", Status("Cindy"));
        Assert.Equal("CindyDying", Status("Teacher"));
        Assert.True(Queued(0, "Cindy", "dieAtRecess"));
        // Writing the Status actor field directly chooses the branch DieFromPoisonInactive takes.
        // GettingCured leaves Cindy alive, while Seizing kills her, sets DeadFromPoison and
        // returns the Teacher to None.
        DialogueLua.SetActorField("Cindy", "Status", "GettingCured");
        Run("send Cindy DieFromPoisonInactive");
        Assert.False(Npc("Cindy").IsDead());
        DialogueLua.SetActorField("Cindy", "Status", "Seizing");
        Run("send Cindy DieFromPoisonInactive");
        Assert.True(Npc("Cindy").IsDead());
        Assert.Equal("DeadFromPoison", Status("Cindy"));
        Assert.Equal("None", Status("Teacher"));
    }

    /// <summary>
    /// The third attack throws Cindy against the wall, showing the spatter and activating
    /// CindyCatcher. The fourth throw cracks the window. GetWaiting must be false after each throw.
    /// </summary>
    [Fact]
    public void CindyThrownByThePlantsHitsTheWallThenTheWindow()
    {
        StartDay();
        Quest("EmmyRecess");
        ChangePeriod("EndTime", "Schoolyard");
        Run("send Emmy ThirdAttack", "send Cindy GetThrown", "wait 5");
        Assert.True(GameObject.Find("CindyExplosionCatcher/CindyCatcher").activeSelf);
        Assert.True(Prop<SpriteRenderer>("WallSpatterSchoolyard").enabled);
        Assert.Equal("AllOfThis", Status("Cindy"));
        Assert.False(K3.Edc.GetWaiting());
        EndConversation();
        Run("send Emmy FourthAttack", "send Cindy GetThrown", "wait 2");
        Assert.True(Prop<SpriteRenderer>("WindowCrackSchoolyard").enabled);
        Assert.Equal("JustA", Status("Cindy"));
        Assert.False(K3.Edc.GetWaiting());
    }

    [Fact]
    public void EmmysPlantsRiseAndSheWalksOffWithTheWhiteFlower()
    {
        StartDay();
        Quest("EmmyRecess");
        ChangePeriod("EndTime", "Schoolyard");
        // Emmy's starting local position is checked before GrowWall; later the white flower ends
        // parented to her armRight.
        Near(new Vector3(1.881f, 0.343f), Npc("Emmy").transform.localPosition);
        Run("send Emmy GrowWall", "wait 2");
        // GetCurrentAnimatorClipInfo returns an empty array when layer 0 has no clip, so indexing
        // [0] throws rather than failing the comparison.
        Assert.Equal("Spawn", Prop<Animator>("SpikyPlantWall/SpikyPlants").GetCurrentAnimatorClipInfo(0)[0].clip.name);
        Assert.Equal("GrowBack", Status("Cindy"));
        EndConversation();
        Run("send Emmy GrabWhiteFlower", "wait 1", "send Emmy/PlayerRoot PickUpItem", "wait 3");
        Assert.Equal("StillHere", Status("Emmy"));
        Assert.Equal("armRight", GameObject.Find("WhiteFlowerInGarden").transform.parent.name);
        EndConversation();
        Run("send Emmy WalkOff", "wait 3");
        Assert.Equal("WhiteFlower", Lua("Player.UnlockedItem"));
    }

    /// <summary>
    /// The can moves onto Emmy's armRight while the classroom's own can renderer turns off. The
    /// water particles must still be playing 3.5 seconds after StartWater.
    /// </summary>
    [Fact]
    public void EmmyWatersBeepBoopWithTheCanFromTheFlowerBox()
    {
        StartDay();
        ChangePeriod("MorningTime", "Classroom");
        EndConversation();
        Run("wait 3");
        Assert.Equal("AtFlowerBox", Status("Emmy"));
        Run("send Emmy/PlayerRoot PickUpItem", "wait 1");
        Assert.Equal("armRight", GameObject.Find("WateringCanProp").transform.parent.name);
        Assert.False(Prop<SpriteRenderer>("WateringCanClassroom").enabled);
        Run("send Emmy WalkToWaterBeep", "wait 3");
        Assert.Equal("HateWasting", Status("Emmy"));
        EndConversation();
        Run("send Emmy PourWater", "send Emmy/PlayerRoot StartWater", "wait 3.5");
        Assert.True(Prop<ParticleSystem>("Emmy/PlayerRoot/water").isPlaying);
        Assert.Equal("TakesCare", Status("Emmy"));
    }

    [Fact]
    public void LilyStabsHerselfInThePlayAndComesBackFromTheNurse()
    {
        StartDay();
        // Setting NuggetMorningTime entry 1 to Success comes before LunchTime, which then finds
        // Lily in the Cafeteria at local (2.4, -0.25).
        QuestLog.SetQuestEntryState("NuggetMorningTime", 1, QuestState.Success);
        ChangePeriod("LunchTime", "Cafeteria");
        Assert.Equal(Room.Cafeteria, Npc("Lily").GetMyRoom());
        Near(new Vector3(2.4f, -0.25f), Npc("Lily").transform.localPosition);
        Run("send Lily StabSelf", "wait 4.5");
        Assert.Equal("MyHeart", Status("Nugget"));
        // Alpha is compared to two decimal places: 0.996 rounds to 1.00 and passes, while 0.99
        // fails.
        Assert.Equal(1f, Prop<SpriteRenderer>("KetchupStain").color.a, 2);
        EndConversation();
        Run("send Lily LeaveForNurse", "wait 3");
        // LeaveForNurse queues returnToCafeteria on apple 4. NuggetLunch is set before
        // StartReturnToCafeteria, and Lily then comes back with NuggetAlive.
        Assert.True(Queued(4, "Lily", "returnToCafeteria"));
        Assert.Equal(Room.NurseOffice, Npc("Lily").GetMyRoom());
        Quest("NuggetLunch");
        Run("send Lily StartReturnToCafeteria", "wait 1");
        Assert.Equal(Room.Cafeteria, Npc("Lily").GetMyRoom());
        Assert.Equal("NuggetAlive", Status("Lily"));
    }

    /// <summary>
    /// Lily must stop more than 0.05 world units from the player. After SetLeft, her local x scale
    /// must be exactly -1 half a second into LeaveLunch.
    /// </summary>
    [Fact]
    public void LilyStopsShortOfThePlayerAndKeepsHerFacingOnTheLunchExit()
    {
        StartDay();
        ChangePeriod("LunchTime", "Cafeteria");
        EndConversation();
        Run("send Lily WalkToPlayerNuggetDead", "wait 4");
        Assert.True(Vector3.Distance(Player.position, Npc("Lily").transform.position) > 0.05f);
        EndConversation();
        Run("send Lily SetLeft", "send Lily LeaveLunch", "wait 0.5");
        Assert.Equal(-1f, Npc("Lily").transform.localScale.x);
    }

    /// <summary>
    /// With NuggetLunch still Active, StartReturnToCafeteria keeps Lily out of the Cafeteria and
    /// Nugget says Cold. With it set to Failure, Lily returns with NuggetDead and PortraitIndex
    /// "10".
    /// </summary>
    [Fact]
    public void LilysReturnToTheCafeteriaDependsOnHowNuggetsLunchWent()
    {
        StartDay();
        ChangePeriod("LunchTime", "Cafeteria");
        Quest("NuggetLunch", QuestState.Active);
        Run("send Lily StartReturnToCafeteria", "wait 1");
        Assert.Equal("Cold", Status("Nugget"));
        Assert.NotEqual(Room.Cafeteria, Npc("Lily").GetMyRoom());
        EndConversation();
        Quest("NuggetLunch", QuestState.Failure);
        Run("send Lily StartReturnToCafeteria", "wait 1");
        Assert.Equal(Room.Cafeteria, Npc("Lily").GetMyRoom());
        Assert.Equal("NuggetDead", Status("Lily"));
        Assert.Equal("10", DialogueLua.GetActorField("Lily", "PortraitIndex").asString);
    }

    /// <summary>
    /// After FinalMorningTime, RecessTime places Lily in Lab2, where defaultEnd must not be queued
    /// on apple 4. TurnOnLabLights moves Lab2DarkGradient to world y 20 exactly.
    /// </summary>
    [Fact]
    public void LilyLeadsTheWayIntoTheDarkLab2()
    {
        StartDay();
        Quest("FinalMorningTime");
        ChangePeriod("RecessTime", "Playground");
        Assert.Equal(Room.Lab2, Npc("Lily").GetMyRoom());
        Go("Lab2");
        Run("wait 3");
        Assert.Equal("SoDark", Status("Lily"));
        Assert.True(Prop<SpriteRenderer>("LabDoorLeft").enabled);
        Assert.False(Queued(4, "Player", "defaultEnd"));
        EndConversation();
        Run("send Lily TurnOnLabLights", "wait 2.5");
        Assert.Equal(20f, GameObject.Find("Lab2DarkGradient").transform.position.y);
        Assert.Equal("Lab2Start", Status("Regis"));
    }

    /// <summary>
    /// At SchoolyardTime, killSchoolyard is already queued on apple 4, Kevin's sleep particles play
    /// and the cured Kevin is parked at local (0, 20, 0).
    /// </summary>
    [Fact]
    public void KevinWakesWhenThePlayerStepsOnTheHayAndCutsThemInHalf()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Assert.True(Queued(4, "Kevin", "killSchoolyard"));
        Assert.True(Prop<ParticleSystem>("Kevin/zParticles").isPlaying);
        Assert.Equal(new Vector3(0f, 20f), Npc("KevinCured").transform.localPosition);
        Go("Lab");
        Run("send Kevin StepOnHay", "wait 4");
        Assert.Equal(PlayerState.Dead, K3.Edc.GetPlayerState());
        Assert.Equal("awakeHead", Npc("Kevin").HeadTransform().GetComponent<SpriteRenderer>().sprite.name);
        Run("send Kevin/PlayerRoot SlashPlayer", "wait 8");
        Assert.Equal("You died: KevinHay.", DeathMessage);
    }

    /// <summary>
    /// The cure step needs both ShootKevinCure and the player's FireAntiGoo. The head sprite is
    /// read half a second later, before BreakChain.
    /// </summary>
    [Fact]
    public void KevinShotWithTheCureGunBreaksThePrincipalsChains()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Go("Lab");
        Run("send Kevin GetCureGun", "wait 3");
        Assert.Equal("Fire!", Status("Principal"));
        EndConversation();
        Run("send Kevin ShootKevinCure", "send Player FireAntiGoo", "wait 0.5");
        Assert.Equal("curedHead", Npc("Kevin").HeadTransform().GetComponent<SpriteRenderer>().sprite.name);
        Run("wait 3");
        EndConversation();
        Run("send Kevin BreakChain", "wait 3", "send Kevin/PlayerRoot SlashPlayer");
        Assert.True(Prop<ParticleSystem>("ChainParticles").isPlaying);
        Assert.False(Prop<SpriteRenderer>("Principal/Chain1").enabled);
        Assert.Equal("GoodKevin", Status("Principal"));
    }

    /// <summary>
    /// RemoveDrop takes dropNugget off apple 3, yet the hallway drop still runs when sent directly.
    /// Lily arrives in the Hallway and Nugget is parked at local (0, 20, 0).
    /// </summary>
    [Fact]
    public void ScipioDropsNuggetAtTheFourthAppleUnlessItIsCalledOff()
    {
        StartDay();
        Quest("NuggetSchoolyard");
        ChangePeriod("MorningTime", "Classroom");
        Near(new Vector3(2.32f, -0.046f), Npc("Scippio").transform.localPosition);
        Assert.Equal("StayBack", Status("Scippio"));
        Assert.True(Queued(3, "Scippio", "dropNugget"));
        Run("send Scippio RemoveDrop");
        Assert.False(Queued(3, "Scippio", "dropNugget"));
        EndConversation();
        Go("Hallway");
        Run("send Scippio DropNuggetHallwayOrSY", "wait 1");
        Assert.Equal(Room.Hallway, Npc("Lily").GetMyRoom());
        Assert.Equal("HeyKid", Status("Lily"));
        Assert.Equal(new Vector3(0f, 20f), Npc("Nugget").transform.localPosition);
        Assert.Equal("CloseOne", Status("Scippio"));
    }

    [Fact]
    public void ScipioSaysEnoughOnlyIfNuggetWasNotKidnapped()
    {
        StartDay();
        ChangePeriod("MorningTime", "Classroom");
        EndConversation();
        // NuggetMorningTime entry 1 decides whether StartDropNugget reaches Enough. Success keeps
        // the status elsewhere, and Active sets Enough.
        QuestLog.SetQuestEntryState("NuggetMorningTime", 1, QuestState.Success);
        Run("send Scippio StartDropNugget", "wait 1");
        Assert.NotEqual("Enough", Status("Scippio"));
        QuestLog.SetQuestEntryState("NuggetMorningTime", 1, QuestState.Active);
        Run("send Scippio StartDropNugget", "wait 1");
        Assert.Equal("Enough", Status("Scippio"));
    }

    [Fact]
    public void ScipioBehindTheBoxesDrinksAndPassesOut()
    {
        StartDay();
        Quest("FinalMorningTime");
        ChangePeriod("LunchTime", "Cafeteria");
        // With FinalMorningTime done, Scippio waits behind the boxes with his BoxCollider2D off.
        // After PassOutAgain his head shows the sleepy sprite and the sleep particles play.
        Assert.Equal("BehindBoxes", Status("Scippio"));
        Assert.False(Npc("Scippio").GetComponent<BoxCollider2D>().enabled);
        Go("EmptyClassroom");
        Run("send Scippio DrinkFlask", "wait 2");
        Assert.Equal("Nothing", Status("Scippio"));
        EndConversation();
        Run("send Scippio PassOutAgain");
        Assert.Equal("sleepyHeadSprite", Npc("Scippio").HeadTransform().GetComponent<SpriteRenderer>().sprite.name);
        Assert.True(Prop<ParticleSystem>("ScippioZParticles").isPlaying);
    }

    [Fact]
    public void StevieSendsThePlayerOutAndStopsThemInTheHallwayOnceTheyBleed()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Assert.Equal("GuardingDoor", Status("Stevie"));
        Go("Hallway");
        // SendOutsideReset moves the player to the Schoolyard and keeps GuardingDoor, and
        // re-entering the Hallway alone changes nothing.
        Run("send Stevie SendOutsideReset", "wait 2");
        Assert.Equal("Schoolyard", Lua("CurrentLocation"));
        Assert.Equal("GuardingDoor", Status("Stevie"));
        Go("Hallway");
        Assert.Equal("GuardingDoor", Status("Stevie"));
        Go("Schoolyard");
        // Only with Player.JanitorWound set does entering the Hallway switch Stevie to Blood,
        // standing within 0.3 world units of the player.
        DialogueLua.SetVariable("Player.JanitorWound", true);
        Go("Hallway");
        Run("wait 1");
        Assert.Equal("Blood", Status("Stevie"));
        Assert.True(Vector2.Distance(Npc("Stevie").transform.position, Player.position) < 0.3f);
    }

    [Fact]
    public void StevieWhoLostHisCrutchWaitsAtHisCafeteriaSpotThroughRecess()
    {
        StartDay();
        // Set before RecessTime, this keeps Stevie in the Cafeteria at exactly the Stevie
        // LunchTime marker's local position, with the restricted trigger off. Without it, the next
        // test finds that trigger on.
        DialogueLua.SetVariable("NPC.StevieLostCrutchCafeteria", true);
        ChangePeriod("RecessTime", "Playground");
        Assert.Equal(Room.Cafeteria, Npc("Stevie").GetMyRoom());
        Assert.Equal(GameObject.Find("Stevie LunchTime").transform.localPosition, Npc("Stevie").transform.localPosition);
        Assert.Equal("Pillow", Status("Stevie"));
        Assert.False(Prop<BoxCollider2D>("RestrictedSectionTrigger").enabled);
    }

    [Fact]
    public void StevieThrowsTheBearAndKicksOutAPlayerStandingByTheDoor()
    {
        StartDay();
        ChangePeriod("RecessTime", "Playground");
        Assert.True(Prop<BoxCollider2D>("RestrictedSectionTrigger").enabled);
        Go("Library");
        EndConversation();
        Run("send Stevie ReturnFromCorner", "wait 9");
        // The bear must land near world (-1.771, -0.671) and the player end left of x = -1 nine
        // seconds after ReturnFromCorner.
        Near(new Vector3(-1.771f, -0.671f), GameObject.Find("Bear").transform.position);
        Assert.True(Player.position.x < -1f);
        Assert.Equal("KickOutOfGroup", Status("Stevie"));
    }

    [Fact]
    public void AliceSneaksIntoScipiosRoomAndGetsHimDrunk()
    {
        StartDay();
        Quest("AliceMorningTime");
        ChangePeriod("LunchTime", "Cafeteria");
        Assert.Equal("InterceptLunch", Status("Alice"));
        EndConversation();
        Run("send Alice EscapeLunch", "wait 5");
        Assert.Equal(Room.Hallway, Npc("Alice").GetMyRoom());
        Assert.Equal("AtScippioDoor", Status("Alice"));
        Go("Hallway");
        Run("send Alice EnterScippioRoom", "wait 3");
        Assert.Equal("EmptyClassroom", Lua("CurrentLocation"));
        Assert.Equal("StartScippio", Status("Alice"));
        EndConversation();
        Run("send Alice DrinkWhiskey", "wait 2.5");
        // Drinking sets Scippio's PortraitIndex to "2". After LeaveEC, Alice is back in the
        // Cafeteria and his sleep particles have stopped.
        Assert.Equal("2", DialogueLua.GetActorField("Scippio", "PortraitIndex").asString);
        Assert.Equal("Passout", Status("Alice"));
        EndConversation();
        Run("send Alice LeaveEC", "wait 4");
        Assert.Equal(Room.Cafeteria, Npc("Alice").GetMyRoom());
        Assert.Equal("OhGod", Status("Scippio"));
        Assert.False(Prop<ParticleSystem>("ScippioZParticles").isPlaying);
    }

    [Fact]
    public void AliceDroppedIntoTheLabRingsForLindaAndHandsOverTheDecoder()
    {
        StartDay();
        DialogueLua.SetVariable("Player.StartLab", true);
        ChangePeriod("EndTime", "Schoolyard");
        Go("Lab");
        EndConversation();
        Run("send Alice DropIntoLab", "wait 1");
        // turnIntoMonster is queued on apple 1 once Alice drops into the Lab.
        Assert.True(Queued(1, "Alice", "turnIntoMonster"));
        Run("send Alice RingLabBell", "wait 2.5");
        Assert.Equal("Ring", Prop<Animator>("LindaBell").GetCurrentAnimatorClipInfo(0)[0].clip.name);
        // GatorLab's local y is compared to three decimals, so -0.1394 passes.
        Assert.Equal(-0.139f, GameObject.Find("GatorLab").transform.localPosition.y, 3);
        Run("send Alice GivePlayerDecoder", "wait 4");
        // The inventory string only has to contain Decoder, so other items may be listed with it.
        Assert.Contains("Decoder", Lua("Inventory"));
        Assert.False(K3.Edc.GetWaiting());
    }

    [Fact]
    public void LindaMovesBetweenTheLakeAndTheLabByPeriod()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        // During SchoolyardTime, Gator sits at the lake, GatorLab is at its raised spot, and
        // Env.LindaInLab reads the string "true".
        Near(new Vector3(1.633f, -0.77f), GameObject.Find("Gator").transform.localPosition);
        Near(new Vector3(-2.165f, -0.139f), GameObject.Find("GatorLab").transform.localPosition);
        Assert.Equal("true", Lua("Env.LindaInLab"));
        ChangePeriod("LunchTime", "Cafeteria");
        // At LunchTime, Gator is parked at (0, 10, 0) and LindaInLab reads "false". At RecessTime,
        // GatorLab starts lower at y -0.45 until SwimUpToLab raises it to -0.139.
        Near(new Vector3(0f, 10f), GameObject.Find("Gator").transform.localPosition);
        Assert.Equal("false", Lua("Env.LindaInLab"));
        ChangePeriod("RecessTime", "Playground");
        Near(new Vector3(-2.165f, -0.45f), GameObject.Find("GatorLab").transform.localPosition);
        Run("send GatorLab SwimUpToLab", "wait 2.5");
        Near(new Vector3(-2.165f, -0.139f), GameObject.Find("GatorLab").transform.localPosition);
        Assert.False(K3.Edc.GetWaiting());
    }

    [Fact]
    public void LindaCarriesThePlayerInHerMouthFromTheLakeToTheLab()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        // EnterLair carries the player from the lake. After eight seconds the location is Lab, the
        // player's scale is back to exactly one and control is Actionable.
        Run("send Gator EnterLair", "wait 8");
        Assert.Equal("Lab", Lua("CurrentLocation"));
        Assert.Equal(Vector3.one, Player.localScale);
        Assert.Equal(PlayerState.Actionable, K3.Edc.GetPlayerState());
    }

    [Fact]
    public void RegisMonsterIsLeftWhereItIsWithItsFacingLocked()
    {
        StartDay();
        // Captured right after StartDay, this position must match exactly after RecessTime. The
        // room comes from the EnvironmentRoom on the monster or its nearest parent.
        Vector3 at = Npc("RegisMonster").transform.localPosition;
        ChangePeriod("RecessTime", "Playground");
        Assert.Equal(at, Npc("RegisMonster").transform.localPosition);
        Assert.Equal(Room.Lab3, Npc("RegisMonster").GetComponentInParent<EnvironmentRoom>().GetRoom());
        // SetDirection(false) followed by CheckTurnAround must leave the x scale at -1.
        Npc("RegisMonster").SetDirection(false);
        Run("send RegisMonster CheckTurnAround");
        Assert.Equal(-1f, Npc("RegisMonster").transform.localScale.x);
    }
}
