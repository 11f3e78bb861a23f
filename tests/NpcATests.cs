/*
 * Walks NPC storylines through the live scene. Each test starts a day, sets Dialogue System Lua
 * variables, actor fields or quest states, and moves to a time period and room with ChangePeriod.
 * It then sends commands and waits through Run, and asserts on rooms, positions, statuses, Lua
 * values and scene components. Flags and quest states are set before ChangePeriod, and the rooms
 * and statuses that period produces are what the test then checks. The helpers Npc, Prop and
 * Queued are the shared lookups every test goes through.
 */
using System.Collections;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

// The storylines of NPCBehavior, Nugget, the Teacher, the Applegates, Agnes, the Nurse, the Principal and NuggetCult.
public class NpcATests : GameTest
{
    /// <summary>
    /// Suffixed names such as "Applegate_Lunch", "Applegate_Library" and "Applegate_Wolf" are
    /// passed to NPCManager.Instance.GetNPC as they stand, so the exact name decides whose state a
    /// test reads.
    /// </summary>
    static NPCBehavior Npc(string name) => NPCManager.Instance.GetNPC(name);
    /// <summary>
    /// GameObject.Find returns null for a missing or inactive object, so calling GetComponent on
    /// the result throws NullReferenceException instead of failing an assertion.
    /// </summary>
    static T Prop<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();

    // Whether the NPC's AppleEvent field is queued on apple i.
    static bool Queued(int i, string npc, string field)
    {
        // The "apples" field of K3.Edc is read as a System.Array and indexed with GetValue. The
        // tests use indices 0 to 4, and an index past the array's end throws.
        object apple = Field<System.Array>(K3.Edc, "apples").GetValue(i);
        // True when the event object held in the NPC's named field appears in that apple's
        // "events" list, as judged by IList.Contains.
        return Field<IList>(apple, "events").Contains(Field<AppleEvent>(Npc(npc), field));
    }

    /// <summary>
    /// A dead NPC is parked at local (0, 100, 0), while a living one is moved to the scene object
    /// named "&lt;npc&gt; &lt;period&gt;", here "Felix MorningTime".
    /// </summary>
    [Fact]
    public void APeriodPlacesEachNpcAtItsStartPointAndParksTheDead()
    {
        StartDay();
        // Both actor fields are set before ChangePeriod, because the placement and the overlay
        // sprite are checked right after it.
        DialogueLua.SetActorField("Nugget", "Dead", true);
        DialogueLua.SetActorField("Felix", "Overlay", "Crown");
        ChangePeriod("MorningTime", "Classroom");
        Assert.Equal(new Vector3(0f, 100f, 0f), Npc("Nugget").transform.localPosition);
        Near(GameObject.Find("Felix MorningTime").transform.position, Npc("Felix").transform.position);
        Assert.Equal("Classroom", DialogueLua.GetActorField("Felix", "CurrentRoom").asString);
        // The "Overlay" value "Crown" is expected as the sprite name on the head's "overlay"
        // child.
        Assert.Equal("Crown", Npc("Felix").HeadTransform().Find("overlay").GetComponent<SpriteRenderer>().sprite.name);
    }

    [Fact]
    public void TheJanitorsEndOfDayBellMovesEveryoneToTheirEndOfDayRooms()
    {
        StartDay();
        ChangePeriod("RecessTime", "Playground");
        // Both the Room enum and the "CurrentRoom" Lua actor field are asserted, so the two must
        // agree after the bell.
        Run("send Janitor RingBellKillLinda", "wait 0.5");
        Assert.Equal(Room.Schoolyard, Npc("Felix").GetMyRoom());
        Assert.Equal("Schoolyard", DialogueLua.GetActorField("Felix", "CurrentRoom").asString);
    }

    [Fact]
    public void DelayStartInteractHoldsThePlayerUntilTheNpcSpeaks()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        // The argument is the delay. At 0.5 s the Edc still waits and no conversation has begun.
        // After 0.6 s more, 1.1 s in total and past the 1 s delay, the conversation is active and
        // waiting has cleared.
        Run("send Felix DelayStartInteract 1", "wait 0.5");
        Assert.True(K3.Edc.GetWaiting());
        Assert.False(DialogueManager.isConversationActive);
        Run("wait 0.6");
        Assert.True(DialogueManager.isConversationActive);
        Assert.False(K3.Edc.GetWaiting());
    }

    [Fact]
    public void NuggetWithBrokenLegsTransformsAtLunchAndKillsThePlayer()
    {
        StartDay();
        // The variable is set before ChangePeriod so that LunchTime sets Nugget's status to
        // "BrokenLegsLunch" and queues fullTransform on apple 4.
        DialogueLua.SetVariable("NPC.NuggetBrokeLegs", true);
        ChangePeriod("LunchTime", "Classroom");
        Assert.Equal(Room.Classroom, Npc("Nugget").GetMyRoom());
        Assert.Equal("BrokenLegsLunch", Status("Nugget"));
        Assert.True(Queued(4, "Nugget", "fullTransform"));
        Run("send Nugget StartFullTransformClassroom", "wait 1");
        Assert.Equal("StartFullTransform", Status("Nugget"));
        DialogueManager.StopAllConversations();
        // After the 15 s wait, Nugget's portrait index is 8 and the player is dead. DeathMessage
        // takes the form "You died: <cause>.".
        Run("send Nugget FullTransformClassroom", "wait 15");
        Assert.Equal(8, DialogueLua.GetActorField("Nugget", "PortraitIndex").asInt);
        Assert.Equal(PlayerState.Dead, K3.Edc.GetPlayerState());
        Assert.Equal("You died: NuggetMonster.", DeathMessage);
    }

    [Fact]
    public void TheGunCuresNuggetsArm()
    {
        StartDay();
        ChangePeriod("MorningTime", "Classroom");
        EndConversation();
        Run("send Nugget StartCure", "wait 4");
        Assert.Equal("Classmate", Status("Nugget"));
        DialogueManager.StopAllConversations();
        // Both sends run before the single wait: Nugget's FireGun and the player's FireAntiGoo
        // together lead to "LeavingBody", portrait 6 and the enabled cure glow.
        Run("send Nugget FireGun", "send Player FireAntiGoo", "wait 0.5");
        Assert.Equal("LeavingBody", Status("Nugget"));
        Assert.Equal(6, DialogueLua.GetActorField("Nugget", "PortraitIndex").asInt);
        Assert.True(Npc("Nugget").transform.Find("NuggetCureGlow").GetComponent<SpriteRenderer>().enabled);
    }

    // Nugget's lunch, recess and end-of-day scenes follow the same quest results as Lily's, Kevin's and the bird's.
    [Fact]
    public void NuggetsScenesFollowTheRouteThePlayerWon()
    {
        StartDay();
        // Only entry 1 of NuggetMorningTime is marked Success, while NuggetLunch and NuggetRecess
        // succeed as whole quests. Each period change below then asserts the room and status that
        // follow from them.
        QuestLog.SetQuestEntryState("NuggetMorningTime", 1, QuestState.Success);
        QuestLog.SetQuestState("NuggetLunch", QuestState.Success);
        QuestLog.SetQuestState("NuggetRecess", QuestState.Success);
        ChangePeriod("LunchTime", "Cafeteria");
        Assert.Equal(Room.Cafeteria, Npc("Nugget").GetMyRoom());
        Assert.Equal(Room.Cafeteria, Npc("Lily").GetMyRoom());
        Near(new Vector3(2.2f, -0.25f, 0f), Npc("Nugget").transform.localPosition);
        ChangePeriod("RecessTime", "Playground");
        Assert.Equal(Room.Playground, Npc("Nugget").GetMyRoom());
        Assert.Equal("StopBird", Status("Nugget"));
        ChangePeriod("EndTime", "Lab");
        Assert.Equal(Room.Lab, Npc("Nugget").GetMyRoom());
        Assert.Equal("BadKevin", Status("Nugget"));
    }

    [Fact]
    public void NuggetDigsTheHoleToTheCaveOverThreeApples()
    {
        StartDay();
        QuestLog.SetQuestState("NuggetLunch", QuestState.Success);
        ChangePeriod("RecessTime", "Playground");
        DialogueManager.StopAllConversations();
        // Dig1 queues dig2 on apple 2 and dig3 on apple 3, and both must be present.
        Run("send Nugget Dig1Playground", "wait 3");
        Assert.Equal("Dig1", Status("Nugget"));
        Assert.True(Queued(2, "Nugget", "dig2") && Queued(3, "Nugget", "dig3"));
        // Two DigHole sends to Nugget/PlayerRoot leave the hole sprite at "NuggetHole2".
        Run("send Nugget/PlayerRoot DigHole", "send Nugget/PlayerRoot DigHole");
        Assert.Equal("NuggetHole2", Prop<SpriteRenderer>("NuggetHole").sprite.name);
        // As elsewhere, a General command is paired with a room-specific one. Only after both does
        // Env.DugHole read true and the status become "Phew".
        Run("send Nugget Dig3General", "send Nugget Dig3Playground", "wait 2");
        Assert.True(DialogueLua.GetVariable("Env.DugHole").asBool);
        Assert.Equal("Phew", Status("Nugget"));
    }

    [Fact]
    public void NuggetDropsIntoTheCaveAtNuggetTime()
    {
        StartDay();
        // NuggetTime in NuggetCave puts Nugget in that room before the drop. After 5 s he rests at
        // local (0, -0.35), and a conversation is running.
        ChangePeriod("NuggetTime", "NuggetCave");
        Assert.Equal(Room.NuggetCave, Npc("Nugget").GetMyRoom());
        Run("send Nugget DropIntoCave", "wait 5");
        Near(new Vector3(0f, -0.35f, 0f), Npc("Nugget").transform.localPosition);
        Assert.True(DialogueManager.isConversationActive);
    }

    [Fact]
    public void NuggetHidesInTheStallWhenThePlayerMissesHisShame()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        // No wait follows, yet the room and the hideInShame event on apple 0 are asserted at once.
        Run("send Nugget GoToShower");
        Assert.Equal(Room.Bathroom, Npc("Nugget").GetMyRoom());
        Assert.True(Queued(0, "Nugget", "hideInShame"));
        // The Inactive variant abandons entry 2 of NuggetSchoolyard and hides Nugget in the stall.
        // Sorting order -10 draws him behind the stall sprite.
        Run("send Nugget HideInShameInactive");
        Assert.Equal(QuestState.Abandoned, QuestLog.GetQuestEntryState("NuggetSchoolyard", 2));
        Assert.Equal("InStall", Status("Nugget"));
        // Assert.False receives the GameObject through Unity's implicit bool conversion, so it
        // passes when Find returns null, including when the open door is inactive.
        Assert.False(GameObject.Find("Stall1Open/Stall1OpenDoor"));
        Assert.True(Prop<SpriteRenderer>("Stall1").enabled);
        Assert.Equal(-10, Npc("Nugget").GetComponent<SortingGroup>().sortingOrder);
    }

    [Fact]
    public void TheTeacherCatchesFireInTheBathroomAndBurnsThePlayer()
    {
        StartDay();
        ChangePeriod("MorningTime", "Bathroom");
        Run("send Teacher LeaveCrying", "wait 3");
        Assert.Equal(Room.Bathroom, Npc("Teacher").GetMyRoom());
        DialogueManager.StopAllConversations();
        // Both sends go before the wait. teacherBurn lands on apple 0, and the enabled BurnTrigger
        // collider is what reaches the player.
        Run("send Teacher FireTeacher", "send Teacher OpenStall", "wait 3");
        Assert.True(Queued(0, "Teacher", "teacherBurn"));
        Assert.Equal("OnFire", Status("Teacher"));
        Assert.True(Npc("Teacher").transform.Find("BurnTrigger").GetComponent<BoxCollider2D>().enabled);
        // "Fire" is passed to WalkToBurnPlayer and comes back as the cause in the death message.
        Run("send Teacher WalkToBurnPlayer Fire", "wait 10");
        Assert.Equal("You died: Fire.", DeathMessage);
    }

    [Fact]
    public void TheShowerPutsOutTheBurningTeacher()
    {
        StartDay();
        ChangePeriod("MorningTime", "Bathroom");
        Run("send Teacher LeaveCrying", "wait 3");
        DialogueManager.StopAllConversations();
        // The setup matches the burning test, with TurnOnShower added. After 6 s the Teacher
        // stands at local (-1.89, -0.2), reads "SweetRelief" and has BurnTrigger disabled.
        Run("send Teacher FireTeacher", "send Teacher OpenStall", "wait 3", "send Teacher TurnOnShower", "wait 6");
        Near(new Vector3(-1.89f, -0.2f, 0f), Npc("Teacher").transform.localPosition);
        Assert.Equal("SweetRelief", Status("Teacher"));
        Assert.False(Npc("Teacher").transform.Find("BurnTrigger").GetComponent<BoxCollider2D>().enabled);
    }

    [Fact]
    public void AtTheEndOfTheDayTheTeacherSendsTheKidsHome()
    {
        StartDay();
        // EndDayMask must be present straight after ChangePeriod. After 8 s the kids sit at local
        // (0, 20, 0), a different spot from the dead NPCs' (0, 100, 0).
        ChangePeriod("EndTime", "Schoolyard");
        Assert.NotNull(GameObject.Find("EndDayMask"));
        Run("wait 8");
        Near(new Vector3(0f, 20f, 0f), Npc("Nugget").transform.localPosition);
        Near(new Vector3(0f, 20f, 0f), Npc("Alice").transform.localPosition);
    }

    [Fact]
    public void ApplegateAnswersTheOfficePhone()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Office");
        // Three events are queued on consecutive apples: phoneRing on apple 2, endPhoneCall on 3
        // and endSY on 4.
        Assert.True(Queued(2, "Applegate", "phoneRing") && Queued(3, "Applegate", "endPhoneCall") && Queued(4, "Applegate", "endSY"));
        // PhoneRingGeneral switches the colliders without a wait, enabling PhoneBlock and
        // disabling ApplegateDeskTrigger.
        Run("send Applegate PhoneRingGeneral");
        Assert.True(Prop<BoxCollider2D>("PhoneBlock").enabled);
        Assert.False(Prop<BoxCollider2D>("ApplegateDeskTrigger").enabled);
        Run("send Applegate WalkToPhone", "wait 3");
        Assert.Equal("StartPhone", Status("Applegate"));
        DialogueManager.StopAllConversations();
        // Walking back resets the status to "None", releases PhoneBlock and enables OfficeBlock.
        Run("send Applegate WalkBackFromPhone", "wait 3");
        Assert.Equal("None", Status("Applegate"));
        Assert.False(Prop<BoxCollider2D>("PhoneBlock").enabled);
        Assert.True(Prop<BoxCollider2D>("OfficeBlock").enabled);
    }

    [Fact]
    public void ApplegateRunsStudyHallAndThenBlocksTheCafeteria()
    {
        StartDay();
        // The StudyHall variable makes RecessTime start Applegate_Library in "StartStudyHall" with
        // endStudyHall queued on apple 4.
        DialogueLua.SetVariable("StudyHall", true);
        ChangePeriod("RecessTime", "Library");
        Assert.True(Queued(4, "Applegate_Library", "endStudyHall"));
        Assert.Equal("StartStudyHall", Status("Applegate_Library"));
        DialogueManager.StopAllConversations();
        Run("send Applegate_Library LeaveStudyHall", "wait 6");
        Assert.Equal(Room.Cafeteria, Npc("Applegate_Library").GetMyRoom());
        Assert.Equal("BlockCafeteria1", Status("Applegate_Library"));
    }

    [Fact]
    public void ApplegateLeavesTheLunchCounterForTheBathroom()
    {
        StartDay();
        ChangePeriod("LunchTime", "Cafeteria");
        EndConversation();
        // The field name "EndLunch" is used with its capital E.
        Assert.True(Queued(4, "Applegate_Lunch", "EndLunch"));
        // Leaving for the bathroom queues returnFromBathroom on apple 0 and frees
        // CafeteriaCounterBlocker1.
        Run("send Applegate_Lunch ApplegateLeaveLunch", "wait 5");
        Assert.Equal(Room.Bathroom, Npc("Applegate_Lunch").GetMyRoom());
        Assert.True(Queued(0, "Applegate_Lunch", "returnFromBathroom"));
        Assert.False(Prop<BoxCollider2D>("CafeteriaCounterBlocker1").enabled);
        // Running the return directly brings Applegate_Lunch back to the Cafeteria and enables the
        // second blocker, not the first.
        Run("send Applegate_Lunch ReturnFromBathroomInactive");
        Assert.Equal(Room.Cafeteria, Npc("Applegate_Lunch").GetMyRoom());
        Assert.True(Prop<BoxCollider2D>("CafeteriaCounterBlocker2").enabled);
    }

    [Fact]
    public void ApplegatePlaysTheWolfAndGetsTheAxe()
    {
        StartDay();
        ChangePeriod("MorningTime", "Classroom");
        DialogueManager.StopAllConversations();
        // The command goes to Applegate_Nurse, but the asserts read the Nurse's status and
        // Applegate_Wolf's position.
        Run("send Applegate_Nurse LeaveForPlay", "wait 6");
        Assert.Equal("KickOutApplegatePlay", Status("Nurse"));
        Near(new Vector3(0.737f, -0.01f, 0f), Npc("Applegate_Wolf").transform.localPosition);
        DialogueManager.StopAllConversations();
        // Red1 moves the wolf from local x 0.737 to -0.2 within 1.5 s.
        Run("send Applegate_Wolf Red1", "wait 1.5");
        Near(new Vector3(-0.2f, -0.018f, 0f), Npc("Applegate_Wolf").transform.localPosition);
        Run("send Applegate_Wolf HeadSplit");
        Assert.True(Field<SpriteRenderer>(Npc("Applegate_Wolf"), "axeSprite").enabled);
    }

    [Fact]
    public void AgnesFloodsTheBathroomAndLightsTheToilet()
    {
        StartDay();
        ChangePeriod("RecessTime", "Bathroom");
        Run("send Agnes StartFaucet", "wait 3");
        // sink3 and floorGoo are read through the base class's Field helper. The alpha is compared
        // exactly with 1.
        Assert.True(Field<ParticleSystem>(Npc("Agnes"), "sink3").isPlaying);
        Assert.Equal(1f, Field<SpriteRenderer>(Npc("Agnes"), "floorGoo").color.a);
        Assert.True(DialogueManager.isConversationActive);
        DialogueManager.StopAllConversations();
        // Env.RightToilet set to true selects ToiletFire2, and ToiletFire1 must stay off.
        DialogueLua.SetVariable("Env.RightToilet", true);
        Run("send Agnes DelayFlamePillar", "wait 9");
        Assert.True(Prop<ParticleSystem>("ToiletFire2").isPlaying);
        Assert.False(Prop<ParticleSystem>("ToiletFire1").isPlaying);
        Assert.Equal("AtLeast", Status("Agnes"));
    }

    [Fact]
    public void TheNurseFinishesEmmysEyepatchOnTheNextApple()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        // "input Eat" runs before the eyepatch event is added, and the event then sits on apple 1.
        Run("input Eat", "wait 1");
        Run("send Nurse AddFinishWithEmmy");
        Assert.True(Queued(1, "Nurse", "FinishWithEmmyEvent"));
        // After both variants run, Emmy's portrait index reads 2 and the Nurse's status is
        // "StartFinishedEyepatch".
        Run("send Nurse FinishWithEmmyGeneral", "send Nurse FinishWithEmmyNurseOffice");
        Assert.Equal(2, DialogueLua.GetActorField("Emmy", "PortraitIndex").asInt);
        Assert.Equal("StartFinishedEyepatch", Status("Nurse"));
        Assert.True(DialogueManager.isConversationActive);
    }

    [Fact]
    public void TheNurseCuresNuggetsArmInTheHallway()
    {
        StartDay();
        ChangePeriod("MorningTime", "NurseOffice");
        DialogueManager.StopAllConversations();
        Run("send Nurse GoToNuggetHallway", "wait 5");
        Assert.Equal(Room.Hallway, Npc("Nurse").GetMyRoom());
        // cureNugget sits on apple 0, and Nugget reads "DontWant" before the cure.
        Assert.True(Queued(0, "Nurse", "cureNugget"));
        Assert.Equal("DontWant", Status("Nugget"));
        // The General and Inactive commands together set Env.NuggetCured, put the Teacher in
        // "WaitingForRed" and send the Nurse and Nugget back to their rooms.
        Run("send Nurse CureNuggetGeneral", "send Nurse CureNuggetInactive");
        Assert.True(DialogueLua.GetVariable("Env.NuggetCured").asBool);
        Assert.Equal("WaitingForRed", Status("Teacher"));
        Assert.Equal(Room.NurseOffice, Npc("Nurse").GetMyRoom());
        Assert.Equal(Room.Classroom, Npc("Nugget").GetMyRoom());
        Assert.Equal("CuredArm", Status("Nugget"));
    }

    [Fact]
    public void ARomeoPlanInTheSchoolyardStartsTheMorningWithRomeo()
    {
        StartDay();
        // With only entry 1 a success, MorningTime begins with "StartRomeo", marks entry 2 as
        // Failure and queues endMorningTime on apple 4.
        QuestLog.SetQuestEntryState("NuggetSchoolyard", 1, QuestState.Success);
        ChangePeriod("MorningTime", "Classroom");
        Assert.Equal("StartRomeo", Status("Teacher"));
        Assert.Equal(QuestState.Failure, QuestLog.GetQuestEntryState("NuggetSchoolyard", 2));
        Assert.True(Queued(4, "Teacher", "endMorningTime"));
    }

    [Fact]
    public void DaveysMorningEscapeEmptiesTheLunchCounterAndStudyHall()
    {
        StartDay();
        // Davey's success parks Applegate_Lunch at (0, 100, 0) and leaves EndLunch unqueued. At
        // recess it likewise gives "AllowVent" with no endStudyHall.
        QuestLog.SetQuestState("DaveyMorningTime", QuestState.Success);
        ChangePeriod("LunchTime", "Cafeteria");
        Assert.Equal(new Vector3(0f, 100f, 0f), Npc("Applegate_Lunch").transform.localPosition);
        Assert.False(Queued(4, "Applegate_Lunch", "EndLunch"));
        Assert.True(Prop<BoxCollider2D>("DoorToHallwayLovelett").enabled);
        ChangePeriod("RecessTime", "Playground");
        Assert.Equal("AllowVent", Status("Applegate_Library"));
        Assert.False(Queued(4, "Applegate_Library", "endStudyHall"));
    }

    [Fact]
    public void TheNurseIsGoneAtRecessOnceNuggetKilledHer()
    {
        StartDay();
        // The flag set before RecessTime leads to Env.BrokeEmptyClassDoor and puts the Nurse in
        // the Classroom at (0, 20, 0).
        DialogueLua.SetVariable("Env.NuggetKilledNurse", true);
        ChangePeriod("RecessTime", "Playground");
        Assert.True(DialogueLua.GetVariable("Env.BrokeEmptyClassDoor").asBool);
        Assert.Equal(Room.Classroom, Npc("Nurse").GetMyRoom());
        Assert.Equal(new Vector3(0f, 20f, 0f), Npc("Nurse").transform.localPosition);
    }

    [Fact]
    public void ThePrincipalHangsInChainsAtLunch()
    {
        StartDay();
        ChangePeriod("LunchTime", "Lab");
        // At lunch the Principal is at local (2.19, -0.17) with portrait 4 and his BoxCollider2D
        // off.
        Near(new Vector3(2.19f, -0.17f, 0f), Npc("Principal").transform.localPosition);
        Assert.Equal(4, DialogueLua.GetActorField("Principal", "PortraitIndex").asInt);
        Assert.False(Npc("Principal").GetComponent<BoxCollider2D>().enabled);
        Run("send Principal HideChains");
        // Only the first entry of the chains array is checked.
        Assert.False(Field<SpriteRenderer[]>(Npc("Principal"), "chains")[0].enabled);
    }

    [Fact]
    public void ThePrincipalSucksThePlayerBackToClass()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Lab");
        Run("send Principal SuckUpPlayer", "wait 6");
        // The TimePeriod Lua value comes back as the string "3".
        Assert.Equal("3", Lua("TimePeriod"));
        Assert.Equal("Classroom", Lua("CurrentLocation"));
        Assert.False(Prop<SpriteRenderer>("AliceDiary").enabled);
    }

    [Fact]
    public void NuggetCultRisesFromTheBedroomRugAndBringsTheApocalypse()
    {
        StartDay();
        // No ChangePeriod runs first: NuggetCult starts in the Bedroom at local y -0.78 and rises
        // to -0.5 during the 6.5 s wait.
        Assert.Equal(Room.Bedroom, Npc("NuggetCult").GetMyRoom());
        Near(new Vector3(0.42f, -0.78f, 0f), Npc("NuggetCult").transform.localPosition);
        Run("send NuggetCult AscendFromTheRug", "wait 6.5");
        Near(new Vector3(0.42f, -0.5f, 0f), Npc("NuggetCult").transform.localPosition);
        Assert.Equal("Greetings", Status("NuggetCult"));
        DialogueManager.StopAllConversations();
        // At TrueEndTime, NuggetCult is in the Schoolyard, the Birb sprite is hidden and the
        // Apocalypse object exists.
        ChangePeriod("TrueEndTime", "Schoolyard");
        Assert.Equal(Room.Schoolyard, Npc("NuggetCult").GetMyRoom());
        Assert.False(Prop<SpriteRenderer>("Birb").enabled);
        Assert.NotNull(GameObject.Find("Apocalypse"));
        Assert.Equal("Mood", Status("NuggetCult"));
    }
}
