/*
 * Tests of the game's puzzles, traps and deaths that play through scenes with text commands: Move
 * and Interact input, messages sent to named objects, button clicks and waits. They then check
 * sprites, animator clips, Lua variables, quest entries, actor fields and the death message. The
 * helpers build on one another: MoveTo steers a body frame by frame, Use walks to an object and
 * interacts, and Submit presses a sequence of shape tiles and then the submit tile. Shape codes
 * are integers 0 to 8, and Tile and SheetCode share one encoding. Each test begins with StartIn,
 * or with StartDay when quest state must be set before the period changes.
 */
using System;
using System.Linq;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PuzzleTests : GameTest
{
    /// <summary>
    /// The order of both arrays fixes the code used throughout: code n is shape Shapes[n / 3] in
    /// colour Colors[n % 3], so 0 to 8 cover every pairing.
    /// </summary>
    static readonly string[] Shapes = { "Square", "Circle", "Triangle" }, Colors = { "Red", "Green", "Blue" };

    // Moves a body (the player, or the RC car while it is driven) with the Move input onto a spot, then lets go.
    static void MoveTo(Transform body, Vector3 spot)
    {
        // The loop stops within 0.02 units on the x/y plane, so z is ignored. It is capped at 900
        // frames, so a blocked body ends the walk where it stands instead of looping forever.
        for (int i = 0; i < 900 && Vector2.Distance(body.position, spot) > 0.02f; i++)
        {
            // The direction is normalized, so every frame pushes the body at full stick strength
            // straight toward the spot.
            Vector2 d = ((Vector2)(spot - body.position)).normalized;
            // Invariant formatting keeps a dot as the decimal separator whatever the machine's
            // culture is, so the command text parses the same everywhere.
            Commands.Run(FormattableString.Invariant($"input Move {d.x} {d.y}"));
            Engine.Frame();
        }
        // A zero Move lets go of the stick, and the short wait follows before the next command.
        Run("input Move 0 0", "wait 0.1");
    }

    // Walks to the object and presses Interact.
    static void Use(string name)
    {
        // GameObject.Find returns null when no active object has that name, so a misspelled or
        // hidden target fails here with a null reference.
        MoveTo(Player, GameObject.Find(name).transform.position);
        Run("input Interact", "wait 0.5");
    }

    // The line the running conversation shows ("" when none runs).
    static string Line => DialogueManager.isConversationActive ? DialogueManager.currentConversationState.subtitle.formattedText.text : "";
    /// <summary>
    /// This checks the renderer's enabled flag only, not whether the object is active.
    /// </summary>
    static bool Shown(string name) => GameObject.Find(name).GetComponent<SpriteRenderer>().enabled;
    /// <summary>
    /// This reads the first clip playing on layer 0 of the first Animator among the object and its
    /// children. It throws if nothing is playing on that layer.
    /// </summary>
    static string Clip(string name) => GameObject.Find(name).GetComponentInChildren<Animator>().GetCurrentAnimatorClipInfo(0)[0].clip.name;
    static Transform Find(string name) => GameObject.Find(name).transform;
    static void SetEntry(string quest, int entry, QuestState state) => QuestLog.SetQuestEntryState(quest, entry, state);

    /// <summary>
    /// For example, 5 gives Colors[2] + Shapes[1] = "BlueCircleTile", and 6 gives
    /// "RedTriangleTile".
    /// </summary>
    static string Tile(int shape) => Colors[shape % 3] + Shapes[shape / 3] + "Tile";

    // A code that an Alice code sheet shows: each image's shape (its sprite) and colour.
    static int[] SheetCode(string panel, string row)
    {
        return Enumerable.Range(1, 3).Select(i =>
        {
            // The three images are named by row with suffixes 1 to 3 under the panel, e.g.
            // "LabCodePanel/GunCode2".
            Image image = K3.Canvas.Find(panel + "/" + row + i).GetComponent<Image>();
            // The sprite-name prefixes are listed in the same order as Shapes, so the index found
            // is the shape part of the code.
            int shape = Array.FindIndex(new[] { "squares", "circles", "triangles" }, s => image.sprite.name.StartsWith(s));
            // The colour is read by threshold: red above 0.5 means Red, otherwise green above 0.5
            // means Green, and anything else is Blue. A green circle gives 1 * 3 + 1 = 4, which
            // Tile turns back into "GreenCircleTile".
            return shape * 3 + (image.color.r > 0.5f ? 0 : image.color.g > 0.5f ? 1 : 2);
        }).ToArray();
    }

    // Steps to each shape's tile in turn and uses it, then uses the submit tile.
    static void Submit(params int[] code)
    {
        // Each Use walks to the tile and presses it, so the shapes are entered in the order given.
        foreach (int shape in code) Use(Tile(shape));
        Use("SubmitTile");
    }

    static void StartIn(string period, string room)
    {
        StartDay();
        ChangePeriod(period, "Schoolyard");
        // Schoolyard is where ChangePeriod leaves the player, so no extra room change is needed
        // for it.
        if (room != "Schoolyard") Go(room);
    }

    [Fact]
    public void TheDucksInTheRightOrderChangeTheVendingPrize()
    {
        StartIn("SchoolyardTime", "Cafeteria");
        // The seven ducks are used by walking to each one, and order matters, so Yellow appears
        // three times at fixed places.
        foreach (string duck in new[] { "BlueDuck", "RedDuck", "YellowDuck", "YellowDuck", "RedDuck", "YellowDuck", "BlueDuck" }) Use(duck);
        Use("VendingMachine");
        Run("wait 3", "click Response1", "wait 1");
        // The test expects "3" after the right order and "2" after the orders used in the next
        // test.
        Assert.Equal("3", Lua("Code.VendingSuccess"));
        Assert.StartsWith("A Cyclops Duckling tumbles out!", Line);
        Run("wait 5");
        // The prize is checked in save slot 0 as reloaded from disk, so the duckling must have
        // been saved, not only shown.
        Assert.True(SaveLoadFile.LoadGame(0).monstermon[16]);
        Assert.Equal(PlayerState.Actionable, K3.Edc.GetPlayerState());
    }

    [Fact]
    public void TheDuckCodeClearsOnARoomChangeAndAWrongOneTipsTheMachineOver()
    {
        StartIn("SchoolyardTime", "Cafeteria");
        // The ducks are sent straight to DuckPuzzle without walking, and these five are then
        // dropped by leaving the cafeteria.
        foreach (string duck in new[] { "YellowDuck", "BlueDuck", "BlueDuck", "RedDuck", "BlueDuck" }) Run("send DuckPuzzle " + duck);
        Go("Hallway");
        Go("Cafeteria");
        // These are the six ducks that CheckCode accepts at the end. After the room change they
        // are read without the earlier five.
        foreach (string duck in new[] { "YellowDuck", "BlueDuck", "BlueDuck", "RedDuck", "BlueDuck", "RedDuck" }) Run("send DuckPuzzle " + duck);
        Run("send Player ShakeMachineDuck", "wait 1");
        Assert.Equal("2", Lua("Code.VendingSuccess"));
        Run("wait 5", "click ContinueButton", "wait 1");

        // Six yellow ducks make a wrong code. Shaking the machine with it kills the player and
        // leaves VendingSuccess at "2".
        for (int i = 0; i < 6; i++) Run("send DuckPuzzle YellowDuck");
        Run("send Player ShakeMachineDuck", "wait 10");
        Assert.Equal("2", Lua("Code.VendingSuccess"));
        Assert.Equal("You died: VendingMachineDuck.", DeathMessage);
        Assert.True(Shown("VendingMachineBlood"));

        // The failed check cleared the wrong ducks, so the right six are read alone.
        foreach (string duck in new[] { "YellowDuck", "BlueDuck", "BlueDuck", "RedDuck", "BlueDuck", "RedDuck" }) Run("send DuckPuzzle " + duck);
        Assert.True(UnityEngine.Object.FindAnyObjectByType<DuckPuzzleController>().CheckCode());
    }

    [Fact]
    public void TheRightSixCarMovesSetTheRightCode()
    {
        StartIn("SchoolyardTime", "EmptyClassroom");
        // Each number is the response clicked after using the toy cars, so the six pushes are
        // Response1, 3, 2, 3, 2, 1.
        foreach (int push in new[] { 1, 3, 2, 3, 2, 1 })
        {
            Use("ToyCars");
            Run("wait 3", "click Response" + push, "wait 1");
        }
        Assert.Equal("true", Lua("CarPuzzle.RightCode"));
        Assert.Equal("6", Lua("CarPuzzle.TotalMoves"));
        Assert.Equal(0.4f, Find("RedCar").localPosition.x, 3);
    }

    [Fact]
    public void OnlyTheFirstSixCarMovesCountUntilARoomChangeResetsThem()
    {
        StartIn("SchoolyardTime", "EmptyClassroom");
        string[] right = { "MoveRed", "MoveBlue", "MoveYellow", "MoveBlue", "MoveYellow", "MoveRed" };
        // One extra MoveBlue before the right six shifts them, and since only the first six count,
        // the code is wrong.
        foreach (string move in new[] { "MoveBlue" }.Concat(right)) Run("send CarPuzzle " + move, "wait 0.6");
        Assert.Equal("false", Lua("CarPuzzle.RightCode"));
        Go("Hallway");
        // Leaving for the hallway already puts BlueCar back at -0.4.
        Assert.Equal(-0.4f, Find("BlueCar").localPosition.x, 3);
        // The CarPuzzle object still takes moves from the hallway. The next room change clears
        // RightCode and puts RedCar back at -0.4.
        foreach (string move in right) Run("send CarPuzzle " + move, "wait 0.6");
        Assert.Equal("true", Lua("CarPuzzle.RightCode"));
        Go("EmptyClassroom");
        Assert.Equal("false", Lua("CarPuzzle.RightCode"));
        Assert.Equal(-0.4f, Find("RedCar").localPosition.x, 3);
    }

    [Fact]
    public void AliceCodeSheetShowsTheLabCodesAndTheGunCodeTurnsTheLaserOff()
    {
        StartIn("SchoolyardTime", "Lab");
        Use("LabCodeSheet");
        AliceCodePanel panel = K3.Canvas.Find("LabCodePanel").GetComponent<AliceCodePanel>();
        Assert.Equal(PanelState.Open, panel.panelState);
        // The panel's Fader image is expected at 0.4 alpha while the sheet is open.
        Assert.Equal(0.4f, K3.Canvas.Find("LabCodePanel/Fader").GetComponent<Image>().color.a, 3);
        int[] gun = SheetCode("LabCodePanel", "GunCode");
        // Each gun shape's colour has a matching letter under ColorBlindCanvas: the first letter
        // of the colour name, so R, G or B.
        for (int i = 0; i < 3; i++) Assert.Equal(Colors[gun[i] % 3].Substring(0, 1), K3.Canvas.Find("LabCodePanel/ColorBlindCanvas/GunCodeLetter" + (i + 1)).GetComponent<TMP_Text>().text);
        Run("click LabCodePanelCloseButton", "wait 0.5");
        Assert.False(panel.gameObject.activeSelf);

        foreach (int shape in gun) Use(Tile(shape));
        // ValidCode turns true as soon as three known shapes are entered, before submitting. After
        // submitting it is false again.
        Assert.Equal("true", Lua("Env.ValidCode"));
        Use("SubmitTile");
        Assert.False(Shown("LabGunLaser"));
        Assert.Equal("true", Lua("Env.LaserOff"));
        Assert.Equal("false", Lua("Env.ValidCode"));
    }

    [Fact]
    public void TheSlideTubeCageAndPowerCodesDoWhatTheySetOut()
    {
        StartIn("SchoolyardTime", "Lab");
        // The slide code is read straight from the lab sheet's images, without opening the panel.
        Run("send CodeModule Decode");
        Submit(SheetCode("LabCodePanel", "SlideCode"));
        Assert.True(Find("SuctionParticles").GetComponent<ParticleSystem>().isPlaying);
        Assert.Equal("InvalidSlide", Status("Principal"));
        Run("wait 1", "click Response1");

        // Codes 6, 7, 8 are the red, green and blue triangles. They raise LabTube to y 0.5.
        Submit(6, 7, 8);
        Run("wait 1");
        Assert.Equal(0.5f, Find("LabTube").localPosition.y, 3);
        // Codes 5, 1, 6 are the blue circle, green square and red triangle. They slide
        // KevinCageDoor to x -1.784.
        Submit(5, 1, 6);
        Run("wait 1.5");
        Assert.Equal(-1.784f, Find("KevinCageDoor").position.x, 3);
        Assert.Equal("HowDid", Status("Principal"));
        Assert.True(Find("PrincipalDialogueTrigger").GetComponent<BoxCollider2D>().enabled);

        // Codes 4, 8, 3 are the green circle, blue triangle and red circle. The Principal's status
        // changes to GoodGood only once AliceLab entry 1 is active.
        Submit(4, 8, 3);
        Run("wait 2");
        Assert.Equal("HowDid", Status("Principal"));
        SetEntry("AliceLab", 1, QuestState.Active);
        Submit(4, 8, 3);
        Assert.Equal("GoodGood", Status("Principal"));
    }

    [Fact]
    public void KevinsLindaCodeSummonsTheGatorAndTheRoofSheetGivesTheMonstermonCode()
    {
        StartIn("SchoolyardTime", "Lab");
        // NuggetLab entry 1 is marked done first, and the cage code then completes entry 2.
        SetEntry("NuggetLab", 1, QuestState.Success);
        Submit(5, 1, 6);
        Run("wait 10", "click Response1");
        Assert.Equal(QuestState.Success, QuestLog.GetQuestEntryState("NuggetLab", 2));
        TextTable names = TextTable.Load("ShapeNames.json");
        // Code.Linda holds shape names joined by ", ". Each name is turned back into its code by
        // finding which key "0" to "8" in ShapeNames.json has that text, so a name stored under
        // key "5" becomes 5. First throws if a name is in no key.
        int[] linda = Lua("Code.Linda").Split(", ").Select(n => Enumerable.Range(0, 9).First(i => names.GetFieldText(i.ToString()) == n)).ToArray();
        Submit(linda);
        Run("wait 3");
        Assert.Equal(-0.139f, Find("GatorLab").localPosition.y, 3);

        Go("RoofRight");
        Use("RoofCodeSheet");
        Assert.True(K3.Canvas.Find("RoofCodePanel").gameObject.activeSelf);
        // The roof panel's row is also named SlideCode. What it shows is entered in the lab and
        // sets Env.MMCode.
        int[] monstermon = SheetCode("RoofCodePanel", "SlideCode");
        Run("click RoofCodePanelCloseButton");
        Go("Lab");
        foreach (int shape in monstermon) Use(Tile(shape));
        Assert.Equal("true", Lua("Env.MMCode"));
        Use("SubmitTile");
        Assert.StartsWith("A Monstermon flashes on the screen!", Line);
    }

    [Fact]
    public void AnUnknownCodeIsInvalidAndTheTrapDoorTakesThePlayer()
    {
        StartIn("SchoolyardTime", "Lab");
        // Codes 0 and 4 are the red square and green circle. Only two shapes are entered, so
        // submitting asks for three.
        Use(Tile(0));
        Use(Tile(4));
        Use("SubmitTile");
        Assert.StartsWith("The screen wants three shapes.", Line);
        Run("wait 3");
        Use("ClearTile");
        Assert.Equal("false", Lua("Env.ValidCode"));
        // After ClearTile, the first code screen is hidden again. After three entries, the third
        // is shown.
        Assert.False(Shown("CodeScreen1"));

        // Three red squares form a full code that is not a known one, so submitting it is invalid.
        foreach (int shape in new[] { 0, 0, 0 }) Use(Tile(shape));
        Assert.True(Shown("CodeScreen3"));
        Use("SubmitTile");
        Assert.Equal("InvalidCode", Status("Principal"));
        Run("wait 3");
        // The trap door holds the player 0.5 units below its own position, within 0.01 on x/y.
        Assert.True(Vector2.Distance(Find("TrapDoor").position - new Vector3(0f, 0.5f), Player.position) < 0.01f);
        Run("wait 15");
        Assert.Equal("You died: InvalidCode.", DeathMessage);
    }

    [Fact]
    public void TheRCCarPressesTheTilesAndIsSpentByTheCodeUntilTheRetry()
    {
        StartIn("SchoolyardTime", "Lab");
        Use("RCCarBase");
        PlayerController pc = Player.GetComponent<PlayerController>();
        Transform car = Find("RCCarLab");
        // The player's spot is saved to show that driving the car moves the car, not the player.
        Vector3 stand = Player.position;
        Assert.True(pc.IsControllingCar());
        foreach (int shape in new[] { 6, 7, 8 })
        {
            // While the car is driven, MoveTo steers the car's transform with the same Move input.
            MoveTo(car, Find(Tile(shape)).position);
            Run("input Interact", "wait 0.5");
        }
        Assert.Equal(stand, Player.position);
        MoveTo(car, Find("SubmitTile").position);
        Run("input Interact", "wait 3");
        Assert.Equal(0.5f, Find("LabTube").localPosition.y, 3);
        // Submitting the tube code by car ends car control, disables the base's collider and hides
        // the car.
        Assert.False(pc.IsControllingCar());
        Assert.False(Find("RCCarBase").GetComponent<BoxCollider2D>().enabled);
        Assert.False(car.GetComponent<SpriteRenderer>().enabled);
        Assert.True(Shown("RCCarUsed"));

        // A fresh period start and a return to the lab hide RCCarUsed and let the base be used
        // again.
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Go("Lab");
        Assert.False(Shown("RCCarUsed"));
        Use("RCCarBase");
        Assert.True(pc.IsControllingCar());
    }

    [Fact]
    public void TheTurretTracksThePlayerAndAClearShotKillsThem()
    {
        StartIn("SchoolyardTime", "Lab3");
        Run("send LaserArray FollowPlayer1");
        MoveTo(Player, new Vector3(-0.5f, -1f));
        Transform turret = Find("Turret1");
        // A dot product above 0.999 puts the turret's up axis within about 2.6 degrees of the line
        // from the player to the turret.
        Assert.True(Vector2.Dot(turret.up, (turret.position - Player.position).normalized) > 0.999f);
        Assert.True(turret.GetComponentInChildren<LineRenderer>().enabled);
        Run("send LaserArray FireProjectile", "wait 4");
        Assert.Equal("You died: HideLaser.", DeathMessage);
    }

    [Fact]
    public void CoverStopsTheShotAndTheCoverHitDoesItsPart()
    {
        StartIn("SchoolyardTime", "Lab3");
        SetEntry("FinalLab3", 1, QuestState.Active);
        Run("send LaserArray ActivateLastTurret");
        // From here, GooTank2 lies between the player and the last turret, so the shot shatters
        // it.
        MoveTo(Player, new Vector3(1.7f, -0.4f));
        Run("send LaserArray FireProjectile", "wait 1");
        Assert.True(Shown("shatter2"));
        Assert.False(Find("GooTank2").GetComponent<BoxCollider2D>().enabled);
        Assert.Equal("AntiGoo1Early", Status("Davey"));
        Run("wait 3", "click Response1", "wait 1");

        Run("send LaserArray ActivateGooLakeTurret");
        // From this spot, the goo lake turret's shot cracks the goo instead of reaching the
        // player.
        MoveTo(Player, new Vector3(0f, -0.6f));
        Run("send LaserArray FireProjectile", "wait 1.5");
        Assert.True(Shown("gooCrack1"));
        Assert.Equal("OrbFail", Status("Davey"));
    }

    [Fact]
    public void TheShotHitsTheFirstTankLindaOrRegisWhenThePlayerHidesBehindThem()
    {
        StartIn("SchoolyardTime", "Lab3");
        Run("send LaserArray FollowPlayer1");
        // Hiding here puts the first tank in the turret's line, so shatter1 breaks.
        MoveTo(Player, new Vector3(-1.8f, -0.5f));
        Run("send LaserArray FireProjectile", "wait 2.5");
        Assert.True(Shown("shatter1"));
        Assert.Equal("AntiGoo1Early", Status("Davey"));
        Run("wait 3", "click Response1");

        Run("send LaserArray FollowPlayer1");
        MoveTo(Player, new Vector3(0f, -0.3f));
        Run("send LaserArray FireProjectile", "wait 1.5");
        Assert.Equal("WithLaser", Status("Davey"));
        Run("wait 3", "click Response1");

        // FinalLab3 entry 3 must be active for this shot. It disables LindaHeadLaserTrigger and
        // leaves GooTank2 whole.
        SetEntry("FinalLab3", 3, QuestState.Active);
        Run("send LaserArray ActivateLastTurret");
        MoveTo(Player, new Vector3(0.2f, -0.4f));
        Run("send LaserArray FireProjectile", "wait 1");
        Assert.False(Find("LindaHeadLaserTrigger").GetComponent<BoxCollider2D>().enabled);
        Assert.True(Find("GooTank2").GetComponent<BoxCollider2D>().enabled);
        Run("wait 4");
        Assert.Equal("OnTheRopes", Status("Davey"));
    }

    [Fact]
    public void AllTurretsShatterTheOrbWhenThePlayerHidesBehindIt()
    {
        StartIn("SchoolyardTime", "Lab3");
        Run("send LaserArray ActivateAll", "wait 2", "click Response1");
        Assert.Equal("Cover", Status("Davey"));
        // This is the same cover spot as the goo lake shot. With all turrets firing, it breaks the
        // orb and the player lives.
        MoveTo(Player, new Vector3(0f, -0.6f));
        Run("send LaserArray FireAllLasers", "wait 5");
        Assert.False(Shown("gooOrb"));
        Assert.True(Find("gooOrbParticles").GetComponent<ParticleSystem>().isPlaying);
        Assert.Equal("Fools", Status("Davey"));
        Assert.Null(DeathMessage);
    }

    [Fact]
    public void AllTurretsWithAClearShotKillThePlayerAndLetTheGameGoOn()
    {
        StartIn("SchoolyardTime", "Lab3");
        Run("send LaserArray ActivateAll", "wait 2", "click Response1");
        // This is the same open spot as the single-turret test, so every turret has a clear shot.
        MoveTo(Player, new Vector3(-0.5f, -1f));
        Run("send LaserArray FireAllLasers", "wait 4");
        Assert.Equal("You died: HideLaser.", DeathMessage);
        // After the death the game is expected not to be left waiting.
        Assert.False(K3.Edc.GetWaiting());
    }

    [Fact]
    public void TheLab2MissileBlowsUpEveryoneThereUntilThePeriodResets()
    {
        StartIn("SchoolyardTime", "Lab2");
        // The launcher's steps are sent one by one, so each stage can be checked between them.
        Run("send MissileLauncherLab2 AimMissiles", "send MissileLauncherLab2 LaunchMissile", "wait 1");
        Assert.Equal("Launch", Clip("MissileLauncherLab2"));
        // FireMissile 0 shows MissileFlare1. On the roof, index 1 shows MissileFlare2.
        Run("send MissileLauncherLab2 FireMissile 0", "send MissileLauncherLab2 HitEveryoneLab2", "wait 0.5");
        Assert.True(Shown("MissileLauncherLab2/MissileFlare1"));
        Assert.True(Shown("Crater"));
        Assert.True(Find("Gib0").GetComponent<Rigidbody2D>().simulated);
        // Being hit hides the player's head sprite.
        Assert.False(Find("Player/PlayerRoot/headBone/head").GetComponent<SpriteRenderer>().enabled);
        Run("wait 2");
        Assert.Equal("You died: GuppyMissile.", DeathMessage);
        // Starting the period again resets the launcher animation, the flare, the crater and the
        // gib physics.
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Assert.Equal("Reset", Clip("MissileLauncherLab2"));
        Assert.False(Shown("MissileLauncherLab2/MissileFlare1"));
        Assert.False(Shown("Crater"));
        Assert.False(Find("Gib0").GetComponent<Rigidbody2D>().simulated);
    }

    [Fact]
    public void TheRoofLauncherAimsLaunchesAndPowersDown()
    {
        StartIn("SchoolyardTime", "RoofLeft");
        Run("send MissileLauncher AimHigh");
        Assert.Equal("AimHigh", Clip("MissileLauncher"));
        Run("send MissileLauncher LaunchMissileMonty", "wait 1");
        Assert.Equal("Launch", Clip("MissileLauncher"));
        Run("send MissileLauncher FireMissile 1", "send MissileLauncher ExplodeOffScreen", "wait 0.5");
        Assert.True(Shown("MissileLauncher/MissileFlare2"));
        Assert.True(Find("ChopperFlare").position.x > -3f);
        Run("wait 5");
        Assert.Equal("There", Status("Monty"));
        // While FinalMorningTime is Success, HitChopper does not start the explosion. It does once
        // the quest is Active again.
        QuestLog.SetQuestState("FinalMorningTime", QuestState.Success);
        Run("click Response1", "send MissileLauncher HitChopper", "wait 0.5");
        Assert.False(Find("Helicopter/ChopperExplosion").GetComponent<ParticleSystem>().isPlaying);
        QuestLog.SetQuestState("FinalMorningTime", QuestState.Active);
        Run("send MissileLauncher HitChopper", "wait 0.5");
        Assert.True(Find("Helicopter/ChopperExplosion").GetComponent<ParticleSystem>().isPlaying);
        Run("send MissileLauncher PowerDown");
        Assert.Equal("PowerDown", Clip("MissileLauncher"));
    }

    [Fact]
    public void TheLawnMowerRunsOverThePlayer()
    {
        StartIn("RecessTime", "Playground");
        Run("send LawnMower RunOverPlayer", "wait 1", "send LawnMower SetPlayerMowedHead", "send LawnMower StartFrontParticles");
        Assert.Equal(PlayerState.Dead, K3.Edc.GetPlayerState());
        Assert.True(Find("MowerMask1").GetComponent<SpriteMask>().enabled);
        // The mower's masks are moved onto the player.
        Assert.Equal(Player.position, Find("MowerMasks").position);
        Assert.Equal("14", DialogueLua.GetActorField("PlayerCharacter", "PortraitIndex").asString);
        Run("wait 7");
        Assert.Equal("You died: LawnMower.", DeathMessage);
    }

    [Fact]
    public void AfterMowingThePlayerTheMowerRunsOverBoobooOnTheRetry()
    {
        StartIn("RecessTime", "Playground");
        // The wait covers the death screen. TryAgainButton starts the retry, after which Booboo is
        // run over instead and the player stays actionable.
        Run("send LawnMower RunOverPlayer", "wait 8", "click TryAgainButton", "wait 5");
        Run("send LawnMower RunOverBooboo", "send LawnMower StartFrontParticles");
        Assert.Equal("RunOver", Clip("Booboo"));
        Assert.False(Find("LawnMower").GetComponent<BoxCollider2D>().enabled);
        Assert.Equal(PlayerState.Actionable, K3.Edc.GetPlayerState());
    }

    [Fact]
    public void ThePlantMonstersTearCindyApart()
    {
        StartIn("SchoolyardTime", "Schoolyard");
        Run("send Emmy GrowPlants", "wait 6", "click Response1");
        Assert.Equal("Spawn", Clip("GreenPlantMonster"));
        Assert.Equal("Spawn", Clip("OrangePlantMonster"));
        Run("send GreenPlantMonster GrabCindy");
        // Grabbing reparents Cindy under the green monster's tentacle.
        Assert.Equal(Find("GreenPlantMonster/GrabbyTentacle"), Find("Cindy").parent);
        Run("send OrangePlantMonster SetBloodyFaceSprite");
        // A bloody face alone shows no spatter. Only after FullRip is the back wall spattered.
        Assert.False(Shown("BackWallSpatterSchoolyard"));
        Run("send GreenPlantMonster FullRip", "send GreenPlantMonster SetBloodyFaceSprite", "wait 1");
        Assert.True(Shown("BackWallSpatterSchoolyard"));
        Assert.Equal("12", DialogueLua.GetActorField("Emmy", "PortraitIndex").asString);
        Assert.True(GameObject.Find("GreenPlantMonster/bodyPart").GetComponent<SpriteRenderer>().enabled);
        // After the rip, Cindy sits 5 units above the tentacle's origin in its local space.
        Assert.Equal(new Vector3(0f, 5f), Find("Cindy").localPosition);
    }

    [Fact]
    public void TheBeanstalkGrowsUpToTheVent()
    {
        StartIn("SchoolyardTime", "Classroom");
        Use("BeanstalkPot");
        Run("wait 8");
        Assert.Equal("true", Lua("Env.GrewBeanstalk"));
        Assert.True(Shown("BeanstalkSprite"));
        // The mask's height at y 2.7 marks how far the grown beanstalk shows, which reaches the
        // vent.
        Assert.Equal(2.7f, Find("BeanstalkMask").position.y, 3);
        Assert.Equal("BeanstalkPotBroken", Find("BeanstalkPot").GetComponent<SpriteRenderer>().sprite.name);
        Assert.False(K3.Edc.GetWaiting());
        Go("Bathroom");
        // The vent is entered from the bathroom with Classroom as its target. The beanstalk grown
        // there catches the player.
        Run("send Player EnterBathroomVent Classroom", "wait 3");
        Assert.Equal("OnBeanstalk", Status("PlayerCharacter"));
        Assert.Null(DeathMessage);
    }

    [Fact]
    public void WithoutTheBeanstalkTheVentDropsThePlayer()
    {
        StartIn("SchoolyardTime", "Bathroom");
        Run("send Player EnterBathroomVent Classroom", "wait 10");
        Assert.Equal("You died: Beanstalk.", DeathMessage);
    }

    [Fact]
    public void TheOfficePitOpensUnderAliceAndCloses()
    {
        StartIn("SchoolyardTime", "Office");
        Run("send Regis DropAlice", "wait 1");
        Assert.Equal("Open", Clip("OfficePit"));
        Assert.True(Find("PitMask").GetComponent<SpriteMask>().enabled);
        Assert.Equal("true", Lua("Witnessed.AliceDrop"));
        Run("wait 3");
        Assert.Equal("Close", Clip("OfficePit"));
        Assert.False(Find("PitMask").GetComponent<SpriteMask>().enabled);
    }

    [Fact]
    public void TheAnvilFallsOnThePlayer()
    {
        StartIn("SchoolyardTime", "Hallway");
        Run("send Janitor DropAnvil", "wait 2.5");
        // Only x and y are compared, so depth does not matter.
        Assert.Equal((Vector2)Player.position, (Vector2)Find("DroppedAnvil").position);
        Assert.True(Shown("bloodPuddle"));
        Run("wait 3");
        Assert.Equal("You died: Anvil.", DeathMessage);
    }

    [Fact]
    public void TheDollHouseDropsOnCindy()
    {
        StartIn("SchoolyardTime", "Classroom");
        Run("send Cindy DropHouse", "wait 1");
        Assert.True(Vector2.Distance(new Vector2(-0.475f, -0.623f), Find("DollHouse").position) < 0.001f);
        Assert.True(Shown("TorsoLeft"));
        Assert.True(Shown("bloodsplatter"));
        Assert.True(DialogueLua.GetActorField("Cindy", "Dead").asBool);
    }

    [Fact]
    public void TheTrapDoorSpitsThePlayerOutInTheMorning()
    {
        // StartDay is used here instead of StartIn, because FinalSchoolyard must be done before
        // the period change into the morning.
        StartDay();
        QuestLog.SetQuestState("FinalSchoolyard", QuestState.Success);
        ChangePeriod("MorningTime", "Classroom");
        Run("wait 4");
        Assert.Equal(new Vector2(0f, -0.3f), (Vector2)Player.position);
        Assert.True(Find("Player/PlayerRoot/headBone/head").GetComponent<SpriteRenderer>().enabled);
        Assert.Equal("Saying", Status("Teacher"));
    }

    [Fact]
    public void TheTrapDoorSwallowsNugget()
    {
        StartIn("SchoolyardTime", "Schoolyard");
        Run("send TrapDoor DropNPC Nugget", "wait 2");
        // Nugget is held 0.5 below the trap door, as the player is in the invalid-code test.
        Assert.True(Vector2.Distance(Find("TrapDoor").position - new Vector3(0f, 0.5f), Find("Nugget").position) < 0.01f);
        Assert.True(DialogueLua.GetActorField("Nugget", "Dead").asBool);
        Run("wait 4");
        Assert.Equal("NuggetNo", Status("Lily"));
    }
}
