// Part of the "Kindergarten3" scene (see Kindergarten3Scene.cs): the puzzles and set pieces — the vending machine and its
// ducks, the toy cars, the lab's code floor, Alice's code sheets and the RC car, the Lab3 laser array, the missile launchers,
// the lawn mower, the plant monsters, the beanstalk, the office pit, the anvil, the doll house and the trap door.
using System;
using System.Collections.Generic;
using System.Reflection;
using Com.LuisPedroFonseca.ProCamera2D;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using static Room;
using Object = UnityEngine.Object;

/// <summary>
/// Runs from K3.Build after K3Player, K3UI and K3Npcs have built their parts, so K3.Room,
/// K3.Canvas, the PlayerController and the NPCs found by name are already in place. Objects made
/// with K3.Add get their channel and EnvironmentDataController fields wired by K3.Wire; those made
/// with Kit.Add do not go through K3.Wire here.
/// </summary>
public static class K3Puzzles
{
    // The code floor's tiles in CodeModuleBehavior's ColorShape order: shape x / 3, colour x % 3.
    static readonly string[] Shapes = { "Square", "Circle", "Triangle" };
    /// <summary>
    /// Indexed in step with Colors by x % 3, so ColorNames[i] names the tint Colors[i] gives the
    /// tile.
    /// </summary>
    static readonly string[] ColorNames = { "Red", "Green", "Blue" };
    static readonly Color[] Colors = { Color.red, new Color(0.1f, 0.9f, 0f), Color.blue };

    // The laser array's cover (layer 13) in its colliders order: Regis's head and mole, the anti-goo tanks, Linda's head, the orb.
    static readonly (string name, Vector2 at, Vector2 size)[] Cover =
    {
        ("RegisHeadLaserTrigger", new Vector2(0.54f, 0.2f), new Vector2(0.3f, 0.3f)), ("RegisMoleTrigger", new Vector2(0.95f, -0.2f), new Vector2(0.15f, 0.15f)),
        ("GooTank1", new Vector2(-1.6f, 0f), new Vector2(0.3f, 0.5f)), ("GooTank2", new Vector2(1.6f, 0f), new Vector2(0.3f, 0.5f)),
        ("LindaHeadLaserTrigger", new Vector2(-0.6f, 0.5f), new Vector2(0.3f, 0.3f)), ("GooOrbCollider", new Vector2(0f, 0.05f), new Vector2(0.9f, 0.9f)),
    };

    public static void Build()
    {
        // FindObjectOfType returns the first active instance; if none exists, the later
        // player.transform reads throw, so the player must be built before this runs.
        PlayerController player = Object.FindObjectOfType<PlayerController>();
        ProCamera2DShake shake = Object.FindObjectOfType<ProCamera2DShake>();

        // Cafeteria: the ducks pressed in order change the vending machine's prize; its result conversation is on the puzzle.
        Transform cafeteria = K3.Room(Cafeteria);
        // The puzzle controller and the trigger share one GameObject, so the "DuckPuzzle"
        // conversation plays from the controller's object.
        K3.Add<DuckPuzzleController>("DuckPuzzle", cafeteria).gameObject.AddComponent<DialogueSystemTrigger>().conversation = "DuckPuzzle";
        string[] ducks = { "YellowDuck", "BlueDuck", "RedDuck" };
        // Ducks sit 0.3 apart from x 0.8: yellow at 0.8, blue at 1.1, red at 1.4, each with a
        // conversation of its own name.
        for (int i = 0; i < ducks.Length; i++) Spot(ducks[i], cafeteria, new Vector2(0.8f + 0.3f * i, -0.2f), ducks[i]);
        // Spot returns the trigger; its transform is the machine, so the rotator animator becomes
        // the machine's child.
        Transform machine = Spot("VendingMachine", cafeteria, new Vector2(-0.8f, 0.1f), "VendingMachine").transform;
        Kit.Add<Animator>("VendingMachineRotator", machine);
        Kit.Add<SpriteRenderer>("VendingMachineBlood", cafeteria).enabled = false;

        // EmptyClassroom: the toy cars, pushed one at a time.
        CarPuzzleController cars = K3.Add<CarPuzzleController>("CarPuzzle", K3.Room(EmptyClassroom));
        for (int i = 0; i < 3; i++)
        {
            // The colour picks both the object name and, lowered, the controller field: i = 1
            // gives "RedCar" set into "redCar".
            string color = new[] { "Blue", "Red", "Yellow" }[i];
            Transform car = Kit.Add<SpriteRenderer>(color + "Car", cars.transform).transform;
            // Cars stack downwards 0.1 apart: y 0.1, 0.0 and -0.1, all at x -0.4.
            car.localPosition = new Vector3(-0.4f, 0.1f - 0.1f * i);
            Kit.Set(cars, color.ToLower() + "Car", car);
        }
        Spot("ToyCars", K3.Room(EmptyClassroom), new Vector2(-0.6f, -0.3f), "ToyCars");

        BuildLab(K3.Room(Lab), player);
        BuildLasers(K3.Room(Lab3), player);

        // The launchers: Felix's on the roof (the chopper), and Lab2's, whose hit blows up everyone there.
        Launcher("MissileLauncher", K3.Room(RoofLeft));
        // Both launchers share Launcher's setup and local position, each in its own room.
        Launcher("MissileLauncherLab2", K3.Room(Lab2));
        Kit.Add<SpriteRenderer>("ChopperFlare", K3.Room(RoofLeft)).transform.localPosition = new Vector3(-3.2f, 1f);
        GameObject blast = Kit.Obj("MissileExplosions", K3.Room(Lab2));
        Dictionary<Transform, Transform> starts = new Dictionary<Transform, Transform>();
        // Four sets of explosion, gib and start point, the starts spread 0.6 apart: x -0.9, -0.3,
        // 0.3, 0.9 at y -0.4.
        for (int i = 0; i < 4; i++)
        {
            Kit.Add<ParticleSystem>("ExplosionParticles" + i, blast.transform);
            Rigidbody2D gib = Kit.Add<Rigidbody2D>("Gib" + i, blast.transform);
            gib.gameObject.AddComponent<SpriteRenderer>();
            Transform start = Kit.Obj("GibStart" + i, blast.transform).transform;
            start.localPosition = new Vector3(-0.9f + 0.6f * i, -0.4f);
            // Keyed by each gib's own transform, so every gib maps to exactly one start point.
            starts[gib.transform] = start;
        }
        // Added to the existing blast object after its children, so the explosions component sits
        // on the parent of the gibs and particles.
        MissileCharacterExplosions explosions = K3.Add<MissileCharacterExplosions>(blast);
        Kit.Set(explosions, "startPoints", starts);
        Kit.Set(explosions, "crater", Kit.Hidden("Crater", blast.transform));

        // Playground: the lawn mower; its masks follow the player it runs over.
        GameObject mower = Kit.Obj("LawnMower", K3.Room(Playground));
        mower.transform.localPosition = new Vector3(1.5f, -0.9f);
        mower.AddComponent<Animator>();
        // The mower's box is 0.4 by 0.2 units and sits at (1.5, -0.9) in the Playground.
        mower.AddComponent<SortingGroup>();
        mower.AddComponent<BoxCollider2D>().size = new Vector2(0.4f, 0.2f);
        LawnMowerBehavior lawnMower = K3.Add<LawnMowerBehavior>(mower);
        // The follower targets the player, and both masks are its children, so they move with the
        // player rather than with the mower.
        SimpleFollow follower = Kit.Add<SimpleFollow>("MowerMasks", K3.Room(Playground));
        Kit.Set(follower, "target", player.transform);
        Kit.Set(lawnMower, "maskFollower", follower);
        Kit.Set(lawnMower, "mowerMasks", new[] { Kit.Add<SpriteMask>("MowerMask1", follower.transform), Kit.Add<SpriteMask>("MowerMask2", follower.transform) });
        K3Npcs.Parts(lawnMower);
        Kit.Add<SpriteRenderer>("BoobooLawnMowerBlood", K3.Room(Playground)).color = new Color(1f, 1f, 1f, 0f);

        // Schoolyard: Emmy's plant monsters; the green one moves Cindy (onlyOne).
        NPCBehavior cindy = Npc("Cindy"), emmy = Npc("Emmy");
        // Each tuple gives colour, onlyOne and x: green (true, 0.9) and orange (false, 1.6), both
        // at y -0.2.
        foreach ((string color, bool onlyOne, float x) in new[] { ("Green", true, 0.9f), ("Orange", false, 1.6f) })
        {
            GameObject go = Kit.Obj(color + "PlantMonster", K3.Room(Schoolyard));
            go.transform.localPosition = new Vector3(x, -0.2f);
            go.AddComponent<Animator>();
            PlantMonsterBehavior plant = K3.Add<PlantMonsterBehavior>(go);
            Kit.Set(plant, "onlyOne", onlyOne);
            Kit.Set(plant, "cindy", cindy);
            Kit.Set(plant, "grabbyTentacle", Kit.Obj("GrabbyTentacle", go.transform).transform);
            Kit.Set(plant, "bodyPart", Kit.Hidden("bodyPart", go.transform));
            Kit.Set(plant, "thrownBodyPart", Kit.Hidden("thrownBodyPart", go.transform));
            K3Npcs.Parts(plant);
            // Emmy's field name comes from the lowered colour: "greenMonster" or "orangeMonster".
            Kit.Set(emmy, color.ToLower() + "Monster", plant);
        }
        Kit.Hidden("BackWallSpatterSchoolyard", K3.Room(Schoolyard));

        // Classroom: the pot that the beanstalk grows from, up to the vent; the doll house above the stage.
        InteractableObjectBehavior pot = K3.Interactable("BeanstalkPot", K3.Room(Classroom), "BeanstalkPot", "BeanstalkPotBroken");
        pot.transform.localPosition = new Vector3(-0.765f, 0.5f);
        pot.GetComponent<BoxCollider2D>().size = new Vector2(0.3f, 0.3f);
        // A child of the pot, so the beanstalk keeps the pot's position at (-0.765, 0.5).
        BeanStalkBehavior beanstalk = K3.Add<BeanStalkBehavior>("Beanstalk", pot.transform);
        Kit.Set(beanstalk, "shake", shake);
        Kit.Set(beanstalk, "beanStalkSprite", Kit.Hidden("BeanstalkSprite", beanstalk.transform));
        Kit.Set(beanstalk, "beanStalkMask", Kit.Add<SpriteMask>("BeanstalkMask", beanstalk.transform).transform);
        K3Npcs.Parts(beanstalk);
        // Added with Kit.Add, not K3.Add, so K3.Wire does not run on the doll house here; it hangs
        // 2.2 units up, above the stage.
        DollHouseDropBehavior dollHouse = Kit.Add<DollHouseDropBehavior>("DollHouse", K3.Room(Classroom));
        dollHouse.transform.localPosition = new Vector3(-0.475f, 2.2f);
        Kit.Set(dollHouse, "torsoSprites", new[] { Kit.Hidden("TorsoLeft", dollHouse.transform), Kit.Hidden("TorsoRight", dollHouse.transform) });
        Kit.Set(dollHouse, "bloodsplatter", Kit.Hidden("bloodsplatter", dollHouse.transform));
        K3Npcs.Parts(dollHouse);

        // Office: the pit under the trap door.
        OfficePitBehavior pit = K3.Add<OfficePitBehavior>("OfficePit", K3.Room(Office));
        pit.transform.localPosition = new Vector3(0.55f, -0.6f);
        // The pit's animator is on its own GameObject, and its mask starts disabled.
        Kit.Set(pit, "animator", pit.gameObject.AddComponent<Animator>());
        SpriteMask pitMask = Kit.Add<SpriteMask>("PitMask", pit.transform);
        pitMask.enabled = false;
        Kit.Set(pit, "mask", pitMask);

        // At the scene's root (world positions), parked off screen: the anvil that drops on the player and the trap door.
        FallingObjectBehavior anvil = Kit.Add<FallingObjectBehavior>("DroppedAnvil");
        anvil.transform.position = new Vector3(0f, 20f);
        anvil.gameObject.AddComponent<SpriteRenderer>();
        Kit.Set(anvil, "bloodPuddle", Kit.Hidden("bloodPuddle", anvil.transform));
        Kit.Set(anvil, "sfxName", "Bang");
        Kit.Set(anvil, "deathVarName", "Anvil");
        K3Npcs.Parts(anvil);
        // Unlike the anvil, the trap door goes through K3.Add, so its shared assets are wired
        // before its fields are set.
        TrapDoorBehavior trapDoor = K3.Add<TrapDoorBehavior>("TrapDoor");
        trapDoor.transform.position = new Vector3(0f, 20f);
        Kit.Set(trapDoor, "player", player);
        Kit.Set(trapDoor, "animator", trapDoor.gameObject.AddComponent<Animator>());
        Kit.Set(trapDoor, "camShake", shake);
        K3Npcs.Parts(trapDoor);
    }

    // The lab: the code floor (nine shape tiles, clear, submit) and its screen, Alice's code sheets, the RC car, and what the codes work.
    static void BuildLab(Transform lab, PlayerController player)
    {
        // Every tile, screen sprite and panel below is handed to this one module through its named
        // fields.
        CodeModuleBehavior module = K3.Add<CodeModuleBehavior>("CodeModule", lab);
        // Same order as Shapes, so shapes[i / 3] is the sprite for tile i.
        Sprite[] shapes = Array.ConvertAll(Shapes, s => new Sprite(s));
        SpriteRenderer[] tiles = new SpriteRenderer[9];
        // Nine tiles in a 3 by 3 grid: the column is the colour (i % 3) and the row is the shape
        // (i / 3).
        for (int i = 0; i < tiles.Length; i++)
        {
            // A fresh copy per pass: the lambda captures x, whereas a capture of the loop variable
            // i would see its final value 9 on every press.
            int x = i;
            // For i = 5: colour 5 % 3 = 2 (Blue) and shape 5 / 3 = 1 (Circle) give
            // "BlueCircleTile" at (0.7 + 0.6, -0.2 - 0.3) = (1.3, -0.5), which calls
            // EnterShape(5).
            tiles[i] = Spot(ColorNames[i % 3] + Shapes[i / 3] + "Tile", lab, new Vector2(0.7f + 0.3f * (i % 3), -0.2f - 0.3f * (i / 3)), null, () => module.EnterShape(x)).GetComponent<SpriteRenderer>();
            tiles[i].sprite = shapes[i / 3];
            tiles[i].color = Colors[i % 3];
        }
        Kit.Set(module, "colorShapes", tiles);
        // Clear has no conversation, only the ClearCode action; Submit has the "CodeSubmit"
        // conversation and no action.
        Kit.Set(module, "clearButton", Spot("ClearTile", lab, new Vector2(1.72f, -0.45f), null, module.ClearCode).GetComponent<SpriteRenderer>());
        Kit.Set(module, "confirmButton", Spot("SubmitTile", lab, new Vector2(1.72f, -0.07f), "CodeSubmit").GetComponent<SpriteRenderer>());
        SpriteRenderer[] screen = new SpriteRenderer[3];
        for (int i = 0; i < screen.Length; i++) screen[i] = Kit.Hidden("CodeScreen" + (i + 1), module.transform);
        Kit.Set(module, "computerSprites", screen);
        Kit.Set(module, "shapes", shapes);
        Kit.Set(module, "colors", Colors);
        Kit.Set(module, "shapeNames", TextTable.Load("ShapeNames.json"));
        Kit.Set(module, "labTube", Kit.Add<SpriteRenderer>("LabTube", lab).transform);
        Transform cage = Kit.Add<SpriteRenderer>("KevinCageDoor", lab).transform;
        cage.localPosition = new Vector3(-1.3f, -0.3f);
        Kit.Set(module, "cageDoor", cage);
        Kit.Add<SpriteRenderer>("LabGunLaser", lab);
        Kit.Add<SpriteRenderer>("LindaGongCircle", lab);
        // GameObject.Find returns null when no active object has that name, and the .transform
        // read then throws, so the Principal must already exist.
        DialogueSystemTrigger principal = Spot("PrincipalDialogueTrigger", lab, new Vector2(1.9f, -0.6f), "Principal");
        principal.conversationConversant = GameObject.Find("Principal").transform;
        // The trigger's collider starts disabled, so this spot cannot be used until something
        // enables it.
        principal.GetComponent<BoxCollider2D>().enabled = false;

        // Alice's code sheets: reading one sends its Decode message to the module (as a trigger's Send Message action does) and opens its panel.
        foreach ((string name, Transform room, string decode) in new[] { ("LabCodePanel", lab, "Decode"), ("RoofCodePanel", K3.Room(RoofRight), "DecodeRoof") })
        {
            // Transform.Find returns null if K3.Canvas has no child of this name, and GetComponent
            // then throws.
            AliceCodePanel panel = K3.Canvas.Find(name).GetComponent<AliceCodePanel>();
            Kit.Set(module, name == "LabCodePanel" ? "labCodePanel" : "roofCodePanel", panel);
            // "LabCodePanel" becomes "LabCodeSheet" and "RoofCodePanel" becomes "RoofCodeSheet";
            // both sheets sit at (-0.3, 0.1) in their own rooms.
            Spot(name.Replace("Panel", "Sheet"), room, new Vector2(-0.3f, 0.1f), null, () =>
            {
                // SendMessage calls the method named by decode on each component of the module's
                // GameObject and, by default, logs an error if none has it; the decode runs before
                // the panel opens.
                module.gameObject.SendMessage(decode);
                panel.Open();
                panel.OpenPage();
            });
        }

        // The RC car, parked by ResetCar, started from its base; it presses the tiles with its own selector.
        RCCarBehavior car = K3.Add<RCCarBehavior>("RCCarLab", lab);
        GameObject c = car.gameObject;
        Rigidbody2D body = c.AddComponent<Rigidbody2D>();
        // No gravity, since the car drives over a top-down floor; the body starts with simulation
        // off.
        body.gravityScale = 0f;
        body.simulated = false;
        BoxCollider2D box = c.AddComponent<BoxCollider2D>();
        box.size = new Vector2(0.15f, 0.08f);
        // The capsule is a 0.2-unit trigger around the car, larger than its 0.15 by 0.08 box.
        CapsuleCollider2D reach = c.AddComponent<CapsuleCollider2D>();
        reach.size = new Vector2(0.2f, 0.2f);
        reach.isTrigger = true;
        Kit.Set(car, "moveSpeed", 1f);
        Kit.Set(car, "spriteRenderer", c.AddComponent<SpriteRenderer>());
        Kit.Set(car, "myRigidbody2D", body);
        // The car gets a ProximitySelector of its own, which lets it use the Spot tiles just as
        // the player does.
        Kit.Set(car, "selector", c.AddComponent<ProximitySelector>());
        Kit.Set(car, "box", box);
        Kit.Set(car, "capsule", reach);
        Spot("RCCarBase", lab, new Vector2(-2.36f, -0.85f), "RCCar");
        // The start trigger sits just under the base: same x -2.36, at y -1.02 against the base's
        // -0.85.
        BoxCollider2D start = Kit.Add<BoxCollider2D>("CarStartTrigger", lab);
        start.transform.localPosition = new Vector3(-2.36f, -1.02f);
        start.isTrigger = true;
        InteractableObjectBehavior used = K3.Interactable("RCCarUsed", lab);
        used.transform.localPosition = new Vector3(2.376f, -0.247f);
        // The used car starts switched off as an interactable, at the far side of the lab.
        used.SetInteractableObject(false);
    }

    // Lab3: three turrets that aim at the player; each shot stops at the first cover between the turret and the player.
    static void BuildLasers(Transform lab3, PlayerController player)
    {
        LaserArrayBehavior lasers = K3.Add<LaserArrayBehavior>("LaserArray", lab3);
        Transform[] turrets = new Transform[3], projectiles = new Transform[3];
        LineRenderer[] lines = new LineRenderer[3];
        ParticleSystem[] explosions = new ParticleSystem[3];
        for (int i = 0; i < 3; i++)
        {
            turrets[i] = Kit.Obj("Turret" + (i + 1), lasers.transform).transform;
            // Turrets sit 1.2 apart at x -1.2, 0 and 1.2; the middle one is higher, at y 1.3,
            // against 1.2 for the others.
            turrets[i].localPosition = new Vector3(-1.2f + 1.2f * i, i == 1 ? 1.3f : 1.2f);
            lines[i] = Kit.Add<LineRenderer>("LaserLine", turrets[i]);
            lines[i].enabled = false;
            projectiles[i] = Kit.Add<SpriteRenderer>("Projectile" + (i + 1), lasers.transform).transform;
            // Each projectile is parked 20 units up until it is fired.
            projectiles[i].localPosition = new Vector3(0f, 20f);
            explosions[i] = Kit.Add<ParticleSystem>("LaserExplosion" + (i + 1), lasers.transform);
        }
        Kit.Set(lasers, "turrets", turrets);
        Kit.Set(lasers, "laserLine", lines);
        Kit.Set(lasers, "projectile", projectiles);
        Kit.Set(lasers, "laserExplosion", explosions);
        Kit.Set(lasers, "playerTransform", player.transform);
        // ConvertAll keeps Cover's order, so colliders[k] is Cover[k]; the cast makes the array a
        // Collider2D[].
        Kit.Set(lasers, "colliders", Array.ConvertAll(Cover, c =>
        {
            BoxCollider2D box = Kit.Add<BoxCollider2D>(c.name, lasers.transform);
            // Every cover box is on layer 13 and is a trigger, sized and placed from its Cover
            // entry.
            box.gameObject.layer = 13;
            box.transform.localPosition = c.at;
            box.size = c.size;
            box.isTrigger = true;
            return (Collider2D)box;
        }));
        Kit.Set(lasers, "davey", Npc("Davey"));
        ParticleSystem antiGoo2 = Kit.Add<ParticleSystem>("antiGoo2Particles", lasers.transform);
        antiGoo2.gameObject.AddComponent<SortingGroup>();
        Kit.Set(lasers, "antiGoo2Particles", antiGoo2);
        // Each name serves as both the child object and the laser array field it fills.
        foreach (string hidden in new[] { "shatter1", "shatter2", "gooCrack1", "gooCrack2" }) Kit.Set(lasers, hidden, Kit.Hidden(hidden, lasers.transform));
        K3Npcs.Parts(lasers);
    }

    /// <summary>
    /// Builds a launcher with its animator and three flare and particle pairs; flare k and particle
    /// k share the index k.
    /// </summary>
    static void Launcher(string name, Transform room)
    {
        MissileLauncherBehavior launcher = K3.Add<MissileLauncherBehavior>(name, room);
        launcher.transform.localPosition = new Vector3(-1.6f, 0f);
        Kit.Set(launcher, "animator", launcher.gameObject.AddComponent<Animator>());
        SpriteRenderer[] flares = new SpriteRenderer[3];
        ParticleSystem[] particles = new ParticleSystem[3];
        for (int i = 0; i < 3; i++)
        {
            flares[i] = Kit.Hidden("MissileFlare" + (i + 1), launcher.transform);
            particles[i] = Kit.Add<ParticleSystem>("MissileParticles" + (i + 1), launcher.transform);
        }
        Kit.Set(launcher, "missileFlares", flares);
        Kit.Set(launcher, "missileParticles", particles);
    }

    // Something the player (or the RC car) uses: its trigger plays its conversation, if any, then the action.
    static DialogueSystemTrigger Spot(string name, Transform room, Vector2 at, string conversation, UnityAction action = null)
    {
        GameObject go = Kit.Obj(name, room);
        go.transform.localPosition = at;
        go.AddComponent<SpriteRenderer>();
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(0.2f, 0.2f);
        box.isTrigger = true;
        go.AddComponent<Usable>();
        DialogueSystemTrigger trigger = go.AddComponent<DialogueSystemTrigger>();
        trigger.conversation = conversation;
        // The action is added only when one is given, and it goes on the trigger's onExecute
        // event.
        if (action != null) trigger.onExecute.AddListener(action);
        return trigger;
    }

    static NPCBehavior Npc(string name)
    {
        // GameObject.Find returns null when no active object has this name, and GetComponent then
        // throws NullReferenceException.
        return GameObject.Find(name).GetComponent<NPCBehavior>();
    }
}
