/*
 * Checks the game's death scenes and endings by sending named messages as a conversation would,
 * then reading the death panel text, actor Status fields, animator clips, sprites and positions.
 * Most tests start a day through the base class, jump to a period, sometimes mark a quest done to
 * reach late states, and walk through rooms with Go before starting a scene. Waits between
 * messages let each sequence play out. Try Again clicks then check what a restart puts back. The
 * local Find helper throws if no object has the name, since it reads transform from a null result.
 */
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class EndingTests : GameTest
{
    static Transform Find(string name) => GameObject.Find(name).transform;

    [Fact]
    public void BoobooWalksUpAndHisBiteKillsWithTheKeyHeWasGiven()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Go("Hallway", "Office");
        // The argument after KillPlayer is the death key, and it reappears in the message "You
        // died: BoobooFort."
        Run("send Booboo KillPlayer BoobooFort", "wait 5");
        // Positions convert to Vector2, so only x and y count toward the half-unit distance.
        Assert.True(Vector2.Distance(Find("Booboo").position, Player.position) < 0.5f);
        Assert.Equal(PlayerState.Dead, K3.Edc.GetPlayerState());
        // Reaching the player already sets the Dead state. The death message only appears after
        // Chomp is sent to Booboo_Root and another 4.5 seconds pass.
        Run("send Booboo_Root Chomp", "wait 4.5");
        Assert.Equal("You died: BoobooFort.", DeathMessage);
    }

    [Fact]
    public void BoobooSentIntoTheHallwayKillsWithTheHallwayKey()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Go("Hallway");
        Run("send Alice HideInTreeHallway", "wait 7", "send Booboo_Root Chomp", "wait 4.5");
        // Booboo's grandparent is the room object he sits under, so its name shows which room he
        // is in.
        Assert.Equal("Hallway", Find("Booboo").parent.parent.name);
        Assert.Equal("You died: BoobooHallway.", DeathMessage);
    }

    [Fact]
    public void BoobooWaitsInTheOfficeUntilAliceFreesHimToThePlaygroundTreeAndTheCureGunCuresHim()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        // Booboo waits at this office spot because AliceLunch has not yet been marked done.
        Near(new Vector3(-2.376f, 0f), Find("Booboo").localPosition);
        Assert.Equal("Office", Find("Booboo").parent.parent.name);
        // Marking AliceLunch a success is what moves him: at recess he sits under the Playground
        // room at the tree spot.
        Quest("AliceLunch");
        ChangePeriod("RecessTime", "Playground");
        Assert.Equal("Playground", Find("Booboo").parent.parent.name);
        Near(new Vector3(1.78f, -0.1f), Find("Booboo").localPosition);
        // Half a second after the anti-goo shot, the body sprite must have switched to the cured
        // one and the glow renderer must be on.
        Run("send Nugget ShootBooboo", "send Nugget/PlayerRoot FireAntiGoo", "wait 0.5");
        Assert.Equal("curedBodySprite", GameObject.Find("Booboo_Root/body").GetComponent<SpriteRenderer>().sprite.name);
        Assert.True(GameObject.Find("Booboo/curedGlow").GetComponent<SpriteRenderer>().enabled);
    }

    [Fact]
    public void TheBirdCarriesThePlayerOffAndDropsThemToTheirDeath()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Go("Hallway", "Playground");
        Run("send Bird PickUpPlayer", "wait 1.5");
        // While carried, the player is a child of BirdFlying; six seconds later they have been
        // dropped at the spot below and are dead.
        Assert.Equal("BirdFlying", Player.parent.name);
        Run("wait 6");
        Near(new Vector3(0.525f, -1.5f), Player.position);
        Assert.Equal("You died: Bird.", DeathMessage);
    }

    [Fact]
    public void AfterNuggetsDealTheBirdTakesThePlayerAtRecessAndTryAgainGoesBackToLunch()
    {
        StartDay();
        // Completing NuggetSchoolyard changes recess: the bird comes on its own within six seconds
        // and the death key names the StudyHall variant.
        Quest("NuggetSchoolyard");
        ChangePeriod("LunchTime", "Cafeteria");
        ChangePeriod("RecessTime", "Playground");
        Run("wait 6");
        Assert.Equal("You died: BirdNuggetStudyHall.", DeathMessage);
        Run("click TryAgainButton", "wait 4");
        // Try Again returns to LunchTime, not to RecessTime where the death happened.
        Assert.Equal(((int)TimePeriod.LunchTime).ToString(), Lua("TimePeriod"));
    }

    [Fact]
    public void TheBirdFliesThePlayerToTheRoofAndDropsThemThere()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Go("Hallway", "Playground");
        Run("send Bird TakePlayerToNuggets", "wait 9");
        Assert.Equal("RoofRight", Lua("CurrentLocation"));
        // Landing clears the player's parent, puts them at y -0.65 and must also clear the game's
        // waiting flag.
        Assert.Null(Player.parent);
        Assert.Equal(-0.65f, Player.position.y, 3);
        Assert.False(K3.Edc.GetWaiting());
    }

    [Fact]
    public void TheBunnyHopsOverAndBitesWithTheKeyOfItsRoom()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Go("Hallway", "Playground");
        Run("send Bunny StartBunnyKillPlayer", "wait 7.5");
        Assert.True(Vector2.Distance(Find("Bunny").position, Player.position) < 0.3f);
        Assert.Equal("You died: Rabbit.", DeathMessage);
        // Try Again puts the bunny back at its tree spot before the alcove bunny is tried.
        Run("click TryAgainButton", "wait 4");
        Near(new Vector3(2.141f, -0.097f), Find("Bunny").localPosition);
        Go("Hallway", "Playground", "Alcove");
        Run("send AlcoveBunny StartBunnyKillPlayer", "wait 7.5");
        Assert.Equal("You died: AlcoveRabbit.", DeathMessage);
        // After the two bunny deaths, the save in slot 0 has the snuffalupagus entry unlocked.
        Assert.True(SaveLoadFile.LoadGame(0).monstermon[(int)MonstermonList.snuffalupagus]);
    }

    [Fact]
    public void TheBunnyHopsDownFromTheTreeWhileTheGameWaitsOnIt()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Go("Hallway", "Playground");
        Run("send Bunny LeaveTree", "wait 0.5");
        // Half a second into the hop the game is still waiting on the bunny. One second later it
        // has landed and the waiting flag is cleared.
        Assert.True(K3.Edc.GetWaiting());
        Run("wait 1");
        Near(new Vector3(2.141f, -0.381f), Find("Bunny").position);
        Assert.False(K3.Edc.GetWaiting());
    }

    [Fact]
    public void TheTrapCatchesTheBunnyForTheRestOfTheDay()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Go("Hallway", "Playground");
        // The player places the trap first and the bunny walks into it afterward. The closed
        // sprite then shows, the trap's trigger is off and TrapStatus reads "2".
        Run("send Player MoveToPlaceTrap", "wait 3", "send Bunny MoveToTrap", "wait 4");
        Assert.True(GameObject.Find("BearTrapClosed").GetComponent<SpriteRenderer>().enabled);
        Assert.False(GameObject.Find("RabbitTrapTrigger").GetComponent<BoxCollider2D>().enabled);
        Assert.Equal("2", Lua("TrapStatus"));
        Assert.False(K3.Edc.GetWaiting());
        ChangePeriod("MorningTime", "Classroom");
        // A later period still finds the bunny at local (0, 5), the same parking spot the kid
        // halves and the final bird use below.
        Near(new Vector3(0f, 5f), Find("Bunny").localPosition);
    }

    [Fact]
    public void TheBunnyHangsOnAustinsHeadUntilItIsShooed()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Run("send Bunny AttackAustin", "wait 1.5");
        // While attacking, the bunny is parented to Austin's head bone. Shooing moves it back
        // under the Playground room at local x 3.
        Assert.Equal(Find("Austin/PlayerRoot/headBone/head"), Find("Bunny").parent);
        Run("send Bunny ShooBunny", "wait 2.5");
        Assert.Equal("Playground", Find("Bunny").parent.parent.name);
        Assert.Equal(3f, Find("Bunny").localPosition.x, 3);
        Assert.Equal("Phew", Status("Austin"));
    }

    [Fact]
    public void TheTubeCreatureBreaksOutAndStabsThePlayer()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Go("Hallway", "Classroom", "Lab");
        Run("send Creature SpawnInTube", "wait 1", "send Creature KillPlayer", "wait 2");
        Assert.True(Vector2.Distance(Find("Creature").position, Player.position) < 0.35f);
        // The first animator layer must be playing the clip named Stab at this moment.
        Assert.Equal("Stab", GameObject.Find("Creature_Root").GetComponent<Animator>().GetCurrentAnimatorClipInfo(0)[0].clip.name);
        Run("send Creature_Root CheckStab", "wait 4");
        Assert.Equal("You died: Creature.", DeathMessage);
    }

    [Fact]
    public void KevinCutsThePlayerInHalfAndTryAgainPutsTheHalvesAway()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Go("Hallway", "Classroom", "Lab");
        Run("send Kevin KillPlayerNugget", "wait 2", "send Kevin/PlayerRoot SlashPlayer", "wait 3");
        // The halves of the kid are found by their KidCutBehavior. Their rigid body is simulated
        // after the slash, and Try Again parks them at (0, 5) with physics off.
        Transform kid = Object.FindAnyObjectByType<KidCutBehavior>().transform;
        Assert.True(kid.GetComponentInChildren<Rigidbody2D>().simulated);
        Run("wait 4");
        Assert.Equal("You died: Kevin2.", DeathMessage);
        Run("click TryAgainButton", "wait 1");
        Near(new Vector3(0f, 5f), kid.position);
        Assert.False(kid.GetComponentInChildren<Rigidbody2D>().simulated);
    }

    [Fact]
    public void InLab2TheCuredCreaturesTakeOnRegisThenGoToTheChamber()
    {
        StartDay();
        // The final-lab tests mark FinalMorningTime a success before moving to Lab2 or Lab3.
        Quest("FinalMorningTime");
        ChangePeriod("RecessTime", "Lab2");
        Run("send FinalGator EnterLab2", "wait 4");
        Near(new Vector3(0.332f, -0.522f), Find("FinalGator").position);
        Assert.Equal("OhGreat", Status("Regis"));
        // Regis's Status steps from OhGreat to BadBooboo once the goo dog has caught the ball and
        // its root has been repositioned.
        Run("send FinalGooDogLab2 CatchBall", "wait 1.5", "send FinalGooDogLab2_Root RepositionRoot", "wait 1");
        Assert.Equal("BadBooboo", Status("Regis"));
        Run("send FinalBird DelayFlyOff", "wait 1", "send FinalGooDogLab2 WalkToChamber", "wait 4");
        Assert.NotNull(GameObject.Find("CreatureManager/FinalGooDogLab2/BirdOnBooboo"));
        // After flying off, the bird is parked at (0, 5). BirdOnBooboo must exist under the goo
        // dog, and the UseBooboo marker must be visible.
        Near(new Vector3(0f, 5f), Find("FinalBird").localPosition);
        Assert.True(GameObject.Find("UseBooboo").GetComponent<SpriteRenderer>().enabled);
    }

    [Fact]
    public void TheLab2BunnyChewsTheLaunchersWireOrGetsThePlayerShotAndTryAgainPutsItBack()
    {
        StartDay();
        Quest("FinalMorningTime");
        ChangePeriod("RecessTime", "Lab2");
        Run("send FinalBunnyLab2 AttackWire", "wait 3");
        // The chewed wire is checked by sprite name, with Regis now at UhOh and the UseBunny
        // marker shown.
        Assert.Equal("Lab2WireChewed", GameObject.Find("Lab2Wire").GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal("UhOh", Status("Regis"));
        Assert.True(GameObject.Find("UseBunny").GetComponent<SpriteRenderer>().enabled);
        Run("send FinalBunnyLab2 AttackBeep", "wait 1", "send BeepBoopLab2/BeepBoop_Root FireProjectile", "wait 5");
        Assert.Equal("You died: BeepboopFinalBunny.", DeathMessage);
        Run("click TryAgainButton", "wait 4");
        // Try Again hides the UseBunny marker again.
        Assert.False(GameObject.Find("UseBunny").GetComponent<SpriteRenderer>().enabled);
    }

    [Fact]
    public void NuggetCuresThePlaygroundBunniesHeBringsOut()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Go("Hallway", "Playground");
        Run("send FinalBunnyPG1 BringOut1", "send FinalBunnyPG2 BringOut2", "wait 3");
        Assert.Equal("CureBunnies", Status("Nugget"));
        // FireAntiGoo is sent twice, one shot per bunny with half a second after each, and both
        // animators must then have IsCured set.
        Run("send Nugget CureRabbits", "send Nugget/PlayerRoot FireAntiGoo", "wait 0.5", "send Nugget/PlayerRoot FireAntiGoo", "wait 0.5");
        Assert.True(GameObject.Find("FinalBunnyPG1_Root").GetComponent<Animator>().GetBool("IsCured"));
        Assert.True(GameObject.Find("FinalBunnyPG2_Root").GetComponent<Animator>().GetBool("IsCured"));
    }

    [Fact]
    public void LindaRisesToFightRegisAndWhenHeStabsHerThePlayerDiesForLinda()
    {
        StartDay();
        Quest("FinalMorningTime");
        ChangePeriod("EndTime", "Lab3");
        Run("send LindaKaiju RiseFromGoo", "wait 7", "send LindaKaiju ApproachRegis", "wait 2");
        Near(new Vector3(-0.33f, -0.363f), Find("LindaKaiju").localPosition);
        Assert.Equal("Battle", GameObject.Find("LindaKaiju_Root").GetComponent<Animator>().GetCurrentAnimatorClipInfo(0)[0].clip.name);
        // StabLinda is sent twice: first to RegisMonster with the Lab3Stabbed key, then to its
        // PlayerRoot child.
        Run("send RegisMonster StabLinda Lab3Stabbed", "wait 1", "send RegisMonster/PlayerRoot StabLinda", "wait 1.5");
        Assert.Equal("Failed", Status("Davey"));
        Run("send Player CallDeathLinda", "wait 1");
        // CallDeathLinda sets the headline to "Linda Died" instead of the usual text.
        Assert.Equal("Linda Died", GameObject.Find("DeathPanel/YouDiedText").GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void RegisShowsTheMoleHeadOnlyInTheLoopWhereTheMoleWasHit()
    {
        StartDay();
        Quest("FinalMorningTime");
        ChangePeriod("EndTime", "Lab3");
        // Field reads the private headSprite renderer by reflection, searching up the base
        // classes. The renderer is kept and its sprite is read again after each step.
        SpriteRenderer head = Field<SpriteRenderer>(GameObject.Find("RegisMonster").GetComponent<RegisMonsterBehavior>(), "headSprite");
        Run("send RegisMonster HitByLaserMole", "wait 1", "send RegisMonster RegisGoo2", "wait 1.5");
        Assert.Equal("head3Mole", head.sprite.name);
        // Restarting EndTime in Lab3 resets the head to head1, and the same goo step now gives
        // head3 without the mole.
        ChangePeriod("EndTime", "Lab3");
        Assert.Equal("head1", head.sprite.name);
        Run("send RegisMonster RegisGoo2", "wait 1.5");
        Assert.Equal("head3", head.sprite.name);
    }

    [Fact]
    public void TheLabBunnyWaitsInItsCornerFacingTheRoom()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Near(new Vector3(-1.902f, -0.213f), Find("FinalBunnyLab").localPosition);
        // A local x scale of -1 mirrors the bunny horizontally.
        Assert.Equal(new Vector3(-1f, 1f, 1f), Find("FinalBunnyLab").localScale);
    }

    [Fact]
    public void WhenTheWholePlaceExplodesTheFinalItemIsUnlockedAndTheCreditsRoll()
    {
        StartDay();
        Quest("FinalMorningTime");
        ChangePeriod("EndTime", "Lab3");
        // LaserOff is set first so that the test can show the flag is cleared by the time the
        // credits load.
        DialogueLua.SetVariable("Env.LaserOff", true);
        Run("send LindaKaiju WholePlaceExplode", "wait 8");
        Assert.Equal("CreditsScene", SceneManager.GetActiveScene().name);
        Assert.False(DialogueLua.GetVariable("Env.LaserOff").asBool);
        SaveData save = SaveLoadFile.LoadGame(0);
        // The explosion must also set unlock 8, move the save to day 2 and leave the time scale at
        // 1.
        Assert.True(save.unlocks[8]);
        Assert.Equal(2, save.Day);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void TheHelicopterShotDownOverTheRoofDropsItsPartsOnFelixAndThePlayer()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Go("Hallway", "Playground", "RoofLeft");
        Run("send Helicopter GoToHoverPosition", "wait 3");
        // The shadow must reach its hover spot before the missile is fired.
        Near(new Vector3(-0.3f, -0.65f), Find("ChopperShadow").localPosition);
        Run("send MissileLauncher HitChopper", "wait 1");
        Near(new Vector3(0f, -10f), Find("Felix").localPosition);
        Run("wait 2");
        Assert.Equal("You died: Helicopter.", DeathMessage);
    }

    [Fact]
    public void TheHelicopterLandsThenFliesOffWithItsShadowFollowing()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Go("Hallway", "Playground", "RoofLeft");
        Run("send Helicopter GoToHoverPosition", "wait 3", "send Helicopter Land", "wait 2.2");
        Assert.True(GameObject.Find("HelicopterDoorMask").GetComponent<SpriteMask>().enabled);
        Run("send Helicopter TakeOff", "wait 12");
        Near(new Vector3(-3.5f, 0f), Find("Helicopter").localPosition);
        // Twelve seconds after take-off both the helicopter and its shadow are at their end x, and
        // the game has stopped waiting.
        Assert.Equal(-3.7f, Find("ChopperShadow").localPosition.x, 3);
        Assert.False(K3.Edc.GetWaiting());
    }

    [Fact]
    public void AtTrueEndTimeTheMeteorsKillEveryoneInTurnAndTheWorldEnds()
    {
        StartDay();
        ChangePeriod("TrueEndTime", "Schoolyard");
        Assert.Equal("Mood", Status("NuggetCult"));
        Run("send NuggetCult/PlayerRoot Snap");
        Assert.True(GameObject.Find("Apocalypse/redSky").GetComponent<SpriteRenderer>().enabled);
        // Each pair is a message to Apocalypse and the NuggetCult status it must lead to. Frames
        // are stepped one at a time, up to 600, until the status matches, so a slow step does not
        // fail on a fixed wait. The assert then names the step that never arrived.
        foreach ((string step, string next) in new[] { ("RunMeteor1", "Doomed"), ("MontyMeteor", "Teacher"), ("TeacherMeteor", "Carla"),
            ("CarlaMeteor", "Alice"), ("AliceMeteor", "Emmy"), ("EmmyMeteor1", "Emmy2"), ("EmmyMeteor2", "Emmy3"), ("CindyMeteor", "Emmy4"),
            ("EmmyMeteor", "Davey"), ("DaveyMeteor", "Applegate"), ("ApplegateMeteor", "Felix"), ("FelixMeteor", "Regis"), ("RegisMeteor", "Done"),
            ("BirdFlyDown", "Final") })
        {
            Run("send Apocalypse " + step);
            for (int i = 0; i < 600 && Status("NuggetCult") != next; i++) Engine.Frame();
            Assert.Equal(next, Status("NuggetCult"));
        }
        Assert.True(GameObject.Find("Apocalypse/RegisMeteor").activeSelf);
        Run("wait 3", "send Apocalypse Thanks", "wait 11");
        // The world ending is recorded in the save, and the game returns to the title screen.
        Assert.True(SaveLoadFile.LoadGame(0).endedTheWorld);
        Assert.Equal("TitleScreen", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TheCreditsRollFastForwardOnAnyButtonAndEndOnTheTitleScreen()
    {
        // The credits scene is loaded directly, without starting a day.
        Boot.Start();
        SceneManager.LoadScene("CreditsScene");
        Run("wait 30");
        Assert.True(GameObject.Find("CreditsPanel").transform.localPosition.y > 0f);
        Assert.Equal(-4f, Find("Monty").position.y, 1);
        Run("input Interact");
        // Interact speeds the roll up to 2.5 times, and Pause sets it back to 1.
        Assert.Equal(2.5f, Time.timeScale);
        Run("input Pause");
        Assert.Equal(1f, Time.timeScale);
        // What is left (64.5 s) takes 25.8 s at 2.5 times the speed.
        Run("input Skip", "wait 24");
        // Twenty-four seconds is short of the 25.8 needed, so the credits are still running. Three
        // more seconds pass the end, and the title screen loads with the time scale back at 1.
        Assert.Equal("CreditsScene", SceneManager.GetActiveScene().name);
        Run("wait 3");
        Assert.Equal("TitleScreen", SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);
    }
}
