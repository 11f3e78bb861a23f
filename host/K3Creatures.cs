// Part of the "Kindergarten3" scene (see Kindergarten3Scene.cs): the creatures (Booboo, the bird, the bunnies, the tube
// creature, the final creatures, Linda the kaiju and Regis's monster), the kid cut in half, the helicopter, the apocalypse,
// and the props that their code finds by name.
using System;
using System.Reflection;
using Dreamteck.Splines;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using UnityEngine.Rendering;
using static Kit;
using static Room;
using Object = UnityEngine.Object;

/// <summary>
/// Later steps find objects made elsewhere by name ("Austin", "Davey", "RegisMonster",
/// "NuggetCult"), and GameObject.Find only returns active objects, so those must already exist and
/// be active when Build runs. The order of the calls also matters.
/// </summary>
public static class K3Creatures
{
    public static void Build()
    {
        Booboo();
        Bird();
        Bunnies();
        TubeCreature();
        FinalCreatures();
        Kaiju();
        Helicopter();
        Apocalypse();
    }

    static void Booboo()
    {
        GameObject booboo = Creature("Booboo", K3.Npcs(Office), new Vector2(-2.376f, 0f));
        // The Booboo root has no Animator of its own, so this finds the rig that Creature made
        // ("Booboo_Root"). The "body" looked up two lines below is the child that Creature put
        // under that rig.
        Animator rig = booboo.GetComponentInChildren<Animator>();
        GooDogAnimationEvents events = rig.gameObject.AddComponent<GooDogAnimationEvents>();
        Set(K3.Add<BoobooBehavior>(booboo), "animator", rig, "shadow", booboo.transform.Find("Shadow"), "animEvents", events,
            "bodySpriteRenderer", rig.transform.Find("body").GetComponent<SpriteRenderer>());
        Hidden("CureGunPG", K3.Room(Playground));
        Hidden("OfficeDoorHole", K3.Room(Office));
        // If Austin's part of the scene already made this particle system, Shared reuses it.
        // Otherwise a new one is created under Austin.
        Shared<ParticleSystem>("AustinBloodStreamChomped", GameObject.Find("Austin").transform);
        // Parts runs last because it only fills serialized fields that are still empty. Every
        // field passed to Set above is already filled, so Parts leaves it alone.
        Parts(booboo);
    }

    static void Bird()
    {
        Transform bird = Kit.Obj("Bird", K3.Room(Playground)).transform;
        Transform stationary = Kit.Obj("BirdStationary", bird).transform;
        stationary.localPosition = new Vector3(-0.822f, 0.329f);
        Animator flying = Kit.Add<Animator>("BirdFlying", bird);
        flying.gameObject.AddComponent<SortingGroup>();
        // The flying bird shares the stationary one's x of -0.822 but starts at y 20, far above
        // the playground.
        flying.transform.localPosition = new Vector3(-0.822f, 20f);
        Transform shadow = Kit.Add<SpriteRenderer>("BirdShadow", bird).transform;
        shadow.localPosition = new Vector3(-0.822f, -0.1f);
        CharacterExplosion cindy = Kit.Add<CharacterExplosion>("CindyExplosion", bird);
        BoxCollider2D floor = cindy.gameObject.AddComponent<BoxCollider2D>();
        // The floor collider and the head's physics start switched off, so the explosion pieces
        // stay inert when they are built.
        floor.enabled = false;
        Rigidbody2D head = Kit.Add<Rigidbody2D>("CindyHead", cindy.transform);
        head.simulated = false;
        head.gameObject.AddComponent<SpriteRenderer>();
        Set(cindy, "explosionCollision", floor, "head", head, "headVelocity", new Vector2(0.5f, 3f));
        SplinePositioner path = Kit.Add<SplinePositioner>("NuggetPath", bird);
        path.enabled = false;
        // The path has four points and runs from right to left, from x 2.755 to x -3.5.
        Set(path, "points", new[] { new Vector3(2.755f, 1.28f), new Vector3(0.5f, 0.6f), new Vector3(-1.5f, 0.9f), new Vector3(-3.5f, 1.6f) });
        Set(K3.Add<BirdBehavior>(bird.gameObject), "birdStationary", stationary, "birdFlying", flying.transform, "shadow", shadow,
            "birdAnimator", flying, "nuggetPath", path, "cindyExplosion", cindy,
            "birdHeadStationaryRenderer", Kit.Add<SpriteRenderer>("Head", stationary), "curedGlowStationary", Kit.Add<SpriteRenderer>("CuredGlow", stationary),
            "birdHeadFlyingRenderer", Kit.Add<SpriteRenderer>("Head", flying.transform), "birdBodyRenderer", Kit.Add<SpriteRenderer>("Body", flying.transform),
            "curedGlowFlying", Kit.Add<SpriteRenderer>("CuredGlow", flying.transform));
        Parts(bird.gameObject);
    }

    // The Playground bunny (in the tree, Austin's, the trap's), the one in the Bathroom toilet and the one in the Alcove.
    static void Bunnies()
    {
        Transform playground = K3.Room(Playground);
        SpriteRenderer trap = Hidden("BearTrapPlayground", playground);
        trap.transform.localPosition = new Vector3(2.158f, -0.597f);
        // Shared may return a TrapCarrot made elsewhere, so it is always reparented under the
        // trap. Passing false keeps its local position values instead of its world position.
        Shared<SpriteRenderer>("TrapCarrot", trap.transform).transform.SetParent(trap.transform, false);
        BoxCollider2D trigger = Kit.Add<BoxCollider2D>("RabbitTrapTrigger", playground);
        trigger.isTrigger = true;
        trigger.enabled = false;
        // The trigger, and below it the closed trap when it is newly made under the playground,
        // copy the trap's local position (2.158, -0.597). All three then sit in the same spot.
        trigger.transform.localPosition = trap.transform.localPosition;
        // The bunny sits 0.5 above the trap, at y -0.097 against the trap's -0.597.
        BunnyBehavior bunny = Bunny<BunnyBehavior>("Bunny", K3.Npcs(Playground), new Vector2(2.141f, -0.097f));
        SpriteRenderer closed = Shared<SpriteRenderer>("BearTrapClosed", playground);
        closed.transform.localPosition = trap.transform.localPosition;
        Set(bunny, "onPlayground", true, "openTrap", trap, "trapTrigger", trigger, "closedTrap", closed);

        Transform bathroom = K3.Room(Bathroom);
        Kit.Add<ParticleSystem>("ToiletSplash", bathroom);
        Kit.Add<SpriteMask>("ToiletBunnyMask", bathroom);
        Kit.Add<SpriteMask>("PlungerMask", bathroom);
        Bunny<BunnyBehavior>("BathroomBunny", K3.Npcs(Bathroom), new Vector2(1.253f, 0.09f));
        Bunny<TreeBunnyBehavior>("AlcoveBunny", K3.Npcs(Alcove), new Vector2(1.2f, 0.3f));
        Kit.Add<SpriteRenderer>("RabbitMurderBloodSpatter").color = Color.clear;
    }

    /// <summary>
    /// Because T is constrained to BunnyBehavior, TreeBunnyBehavior can only be used here as a
    /// subclass of it. Set runs before Parts, so the four named fields are not filled a second
    /// time.
    /// </summary>
    static T Bunny<T>(string name, Transform parent, Vector2 at) where T : BunnyBehavior
    {
        GameObject go = Creature(name, parent, at);
        T bunny = K3.Add<T>(go);
        // The SortingGroup and "Shadow" looked up here are the ones that Creature has just added.
        Set(bunny, "animator", go.GetComponentInChildren<Animator>(), "proCamera2D", Object.FindObjectOfType<ProCamera2D>(),
            "sortingGroup", go.GetComponent<SortingGroup>(), "shadow", go.transform.Find("Shadow").GetComponent<SpriteRenderer>());
        Parts(go);
        return bunny;
    }

    // Alice's tube creature (Lab), and the kid that Kevin cuts in half.
    static void TubeCreature()
    {
        Transform lab = K3.Room(Lab);
        GameObject creature = Creature("Creature", K3.Npcs(Lab), new Vector2(0f, 5f));
        creature.GetComponentInChildren<Animator>().gameObject.AddComponent<CreatureAnimationEvents>();
        Set(K3.Add<CreatureBehavior>(creature), "shadow", creature.transform.Find("Shadow"));
        Kit.Add<ParticleSystem>("GlassParticles", lab);
        K3.Interactable("AliceTube", lab, "AliceTubeBroken");

        // The kid is built only once. If any active KidCutBehavior already exists in the scene,
        // everything below is skipped.
        if (Object.FindAnyObjectByType<KidCutBehavior>() != null) return;
        Transform kid = Kit.Obj("KidCut").transform;
        kid.localPosition = new Vector3(0f, 5f);
        KidCutBehavior cut = K3.Add<KidCutBehavior>(kid.gameObject);
        foreach (string side in new[] { "Left", "Right" })
        {
            Rigidbody2D half = Kit.Add<Rigidbody2D>(side, kid);
            half.simulated = false;
            half.gameObject.AddComponent<SpriteRenderer>();
            // The names are derived from the side. "Left" gives "left", "rbL" (the string plus the
            // first character) and "leftP", and "Right" gives "right", "rbR" and "rightP".
            Set(cut, side.ToLower(), half.transform, "rb" + side[0], half, side.ToLower() + "P", Kit.Add<ParticleSystem>("Blood", half.transform));
        }
        Set(cut, "shadow", Kit.Add<SpriteRenderer>("Shadow", kid));
    }

    // The cured creatures of the final day: the bunnies (Schoolyard, Playground, Lab), the goo dogs (Lab, Lab2), the bird,
    // and Linda the gator (Lab2); the Lab2 ones are kept by the CreatureManager.
    static void FinalCreatures()
    {
        // Each tuple holds a name, a room, a position and a cured flag. The two Playground bunnies
        // start uncured at (0, 5), while the Schoolyard and Lab bunnies start cured.
        foreach ((string name, Room room, Vector2 at, bool cured) in new[] { ("FinalBunnySY1", Schoolyard, new Vector2(1.05f, -0.95f), true),
            ("FinalBunnySY2", Schoolyard, new Vector2(0.9f, -1.0f), true), ("FinalBunnyPG1", Playground, new Vector2(0f, 5f), false),
            ("FinalBunnyPG2", Playground, new Vector2(0f, 5f), false), ("FinalBunnyLab", Lab, new Vector2(0f, 5f), true) })
            FinalBunny(name, K3.Npcs(room), at, cured);
        FinalGooDog("FinalGooDogLab", K3.Npcs(Lab));

        CreatureManager cm = Kit.Add<CreatureManager>("CreatureManager", K3.Npcs(Lab2));
        // The Lab2 bunny and goo dog are parented to the manager's transform, which lives under
        // the Lab2 NPCs. The manager then holds both as its own fields.
        cm.bunny = FinalBunny("FinalBunnyLab2", cm.transform, new Vector2(-2.7f, -0.75f), true);
        cm.booboo = FinalGooDog("FinalGooDogLab2", cm.transform);
        cm.birdOnBooboo = Kit.Add<SpriteRenderer>("BirdOnBooboo", cm.booboo.transform).gameObject;
        // cm.birdOnBooboo has to be assigned on the line above, because this call hands it on, and
        // BirdCureFlare is made under it.
        Set(cm.booboo, "bird", cm.birdOnBooboo, "birdCureFlare", Hidden("BirdCureFlare", cm.birdOnBooboo.transform),
            "myInteractable", K3.Interactable("UseBooboo", cm.booboo.transform));
        Set(cm.bunny, "myInteractable", K3.Interactable("UseBunny", cm.bunny.transform));
        cm.birdOnChamber = Kit.Add<SpriteRenderer>("BirdOnChamber", cm.transform).gameObject;
        // The chamber bird starts inactive, and the final bird holds it as "chamberBird".
        cm.birdOnChamber.SetActive(false);
        cm.bird = K3.Add<FinalBirdBehavior>(Creature("FinalBird", cm.transform, new Vector2(0f, 3f)));
        Set(cm.bird, "chamberBird", cm.birdOnChamber);

        // The wire the bunny chews through (the launcher's power) and the crack it leaves in the wall when it leaps at Regis.
        SpriteSwapper wire = Kit.Add<SpriteSwapper>("Lab2Wire", K3.Room(Lab2));
        wire.gameObject.AddComponent<SpriteRenderer>();
        Set(wire, "sprites", new[] { new Sprite("Lab2WireChewed") });
        Hidden("BunnyCrackLab2", K3.Room(Lab2));

        GameObject gator = Creature("FinalGator", K3.Npcs(Lab2), new Vector2(-3f, -0.464f));
        K3.Add<FinalGatorBehavior>(gator);
        // "Davey" must already exist. LindaHead is made under the gator's rig so that it moves
        // with the gator's animation.
        Set(GameObject.Find("Davey").GetComponent<Davey>(), "lindaHead", Kit.Obj("LindaHead", gator.GetComponentInChildren<Animator>().transform).transform);
    }

    static FinalBunnyBehavior FinalBunny(string name, Transform parent, Vector2 at, bool cured)
    {
        GameObject go = Creature(name, parent, at);
        FinalBunnyBehavior bunny = K3.Add<FinalBunnyBehavior>(go);
        Set(bunny, "isCured", cured);
        Parts(go);
        return bunny;
    }

    static FinalGooDogBehavior FinalGooDog(string name, Transform parent)
    {
        // Every final goo dog starts at the same local spot, (-3, -0.5), under its own parent.
        GameObject go = Creature(name, parent, new Vector2(-3f, -0.5f));
        FinalGooDogBehavior dog = K3.Add<FinalGooDogBehavior>(go);
        Set(dog, "animEvents", go.GetComponentInChildren<Animator>().gameObject.AddComponent<GooDogAnimationEvents>());
        Parts(go);
        return dog;
    }

    // Linda the kaiju (Lab3) and Regis's monster, which is the "RegisMonster" NPC's body.
    static void Kaiju()
    {
        Transform lab3 = K3.Room(Lab3);
        // One camera shake is found and shared by the kaiju's animation events, the kaiju itself
        // and Regis's monster.
        ProCamera2DShake shaker = Object.FindObjectOfType<ProCamera2DShake>();
        GameObject linda = Creature("LindaKaiju", K3.Npcs(Lab3), new Vector2(-0.687f, -0.363f));
        Transform rig = linda.GetComponentInChildren<Animator>().transform;
        // KaijuBody sits under the rig, so it follows Linda's animation, and KaijuHead is made
        // under it for Davey.
        Transform body = Kit.Obj("KaijuBody", rig).transform;
        LindaKaijuBehavior kaiju = K3.Add<LindaKaijuBehavior>(linda);
        GameObject regisNpc = GameObject.Find("RegisMonster");
        RegisMonsterBehavior regis = K3.Add<RegisMonsterBehavior>(regisNpc);
        Davey davey = GameObject.Find("Davey").GetComponent<Davey>();
        Set(rig.gameObject.AddComponent<LindaKaijuAnimationEvents>(), "shaker", shaker, "regis", regis);
        Set(kaiju, "shaker", shaker, "regisMonster", regis, "davey", davey,
            "endGlowLeft", Kit.Add<SpriteRenderer>("EndGlowLeft", lab3).transform, "endGlowRight", Kit.Add<SpriteRenderer>("EndGlowRight", lab3).transform);
        Set(davey, "kaijuBody", body, "kaijuHead", Kit.Obj("KaijuHead", body).transform);
        Parts(linda);

        GameObject mole = Kit.Add<SpriteRenderer>("Mole", regisNpc.transform).gameObject;
        mole.SetActive(false);
        // The head sprite is reached through the NPC's head transform. "allSprites" collects every
        // SpriteRenderer under the NPC's "PlayerRoot".
        Set(regis, "shaker", shaker, "kaijuBehavior", kaiju, "mole", mole, "headSprite", regisNpc.GetComponent<NPCBehavior>().HeadTransform().GetComponent<SpriteRenderer>(),
            "allSprites", regisNpc.transform.Find("PlayerRoot").GetComponentsInChildren<SpriteRenderer>());
        // This overload fills only RegisMonsterBehavior's own empty fields. The Parts(linda) call
        // above covers every MonoBehaviour under Linda.
        Parts(regis);
        Set(regisNpc.GetComponentInChildren<RegisMonsterAnimationEvents>(), "kaiju", kaiju);
        LaserArrayBehavior lasers = Object.FindAnyObjectByType<LaserArrayBehavior>();
        // The lasers are wired only when a LaserArrayBehavior is present in the scene.
        if (lasers != null) Set(lasers, "regis", regis, "linda", kaiju);

        Kit.Add<ParticleSystem>("LindaGooRise", lab3);
        Kit.Add<ParticleSystem>("RegisGooRise", lab3);
        Kit.Add<SpriteRenderer>("GreenGlowLab3", lab3).transform.localPosition = new Vector3(0f, -2f);
    }

    // Felix's helicopter over the roof, its shadow, and what catches its falling parts and the blood.
    static void Helicopter()
    {
        Transform roof = K3.Room(RoofLeft);
        HelicopterBehavior heli = K3.Add<HelicopterBehavior>("Helicopter", roof);
        heli.transform.localPosition = new Vector3(3.8f, 2f);
        heli.gameObject.AddComponent<SpriteRenderer>();
        ChopperShadow shadow = K3.Add<ChopperShadow>("ChopperShadow", roof);
        Set(shadow, "shadowSprite", shadow.gameObject.AddComponent<SpriteRenderer>(), "chopper", heli.transform);
        ParticleSystem parts = Kit.Add<ParticleSystem>("ChopperParts", heli.transform);
        // The chopper parts here, and the blood below, both get sendCollisionMessages, paired with
        // the two catcher boxes made after them.
        Set(parts, "sendCollisionMessages", true);
        Set(heli, "animator", heli.gameObject.AddComponent<Animator>(), "shadow", shadow, "blades", Kit.Add<SpriteRenderer>("Blades", heli.transform),
            "explosions", new[] { Kit.Add<ParticleSystem>("ChopperExplosion", heli.transform), parts });
        Parts(heli.gameObject);
        Kit.Add<SpriteMask>("HelicopterDoorMask", roof).enabled = false;
        ParticleSystem blood = Shared<ParticleSystem>("ChopperBlood", roof);
        blood.transform.localPosition = new Vector3(-0.25f, -0.7f);
        Set(blood, "sendCollisionMessages", true);
        // Felix's spot catches the parts; the roof's floor catches the blood.
        foreach ((string name, bool chopperParts, Vector2 at, Vector2 size) in new[] { ("ChopperPartCatcher", true, new Vector2(-0.25f, -0.6f), new Vector2(0.6f, 0.5f)),
            ("ChopperBloodCatcher", false, new Vector2(0f, -1.1f), new Vector2(6f, 0.2f)) })
        {
            ChopperPartCatcher catcher = K3.Add<ChopperPartCatcher>(name, roof);
            catcher.transform.localPosition = at;
            catcher.gameObject.AddComponent<BoxCollider2D>().size = size;
            Set(catcher, "chopperParts", chopperParts);
        }
    }

    // The end of the world over the Schoolyard (shown at TrueEndTime): the sky, the meteors and where they land, the kids
    // they blow apart, the garden, and the bird that takes Nugget.
    static void Apocalypse()
    {
        Transform yard = K3.Room(Schoolyard);
        GameObject root = Kit.Obj("Apocalypse", yard, false);
        ApocalypseController apocalypse = K3.Add<ApocalypseController>(root);
        foreach (string meteor in new[] { "meteor1", "meteor2", "meteor3", "janitorGroundMeteor", "montyGroundMeteor", "teacherGroundMeteor", "carlaGroundMeteor",
            "aliceGroundMeteor", "emmyMeteor1", "emmyMeteor2", "emmyMeteor3", "cindyMeteor", "daveyMeteor", "applegateMeteor", "felixMeteor", "regisMeteor" })
        {
            // The object's name is the field name with its first letter capitalised, so "meteor1"
            // becomes "Meteor1" and "janitorGroundMeteor" becomes "JanitorGroundMeteor". Each of
            // the 16 meteors starts inactive.
            GameObject m = Kit.Add<SpriteRenderer>(char.ToUpper(meteor[0]) + meteor.Substring(1), root.transform).gameObject;
            m.SetActive(false);
            Set(apocalypse, meteor, m);
        }
        Transform bird = Kit.Add<SpriteRenderer>("ApocalypseBird", root.transform).transform;
        bird.localPosition = new Vector3(-3.5f, 2f);
        Set(apocalypse, "daveyFlare", Kit.Add<SpriteRenderer>("DaveyFlare", root.transform).transform, "regisFlare", Kit.Add<SpriteRenderer>("RegisFlare", root.transform).transform,
            "aBird", bird, "nugget", GameObject.Find("NuggetCult").GetComponent<NuggetCult>(),
            "veg", Array.ConvertAll(new[] { 1, 2, 3, 4 }, i => K3.Interactable("GardenVeg" + i, yard, "GardenVegSmashed")));
        // KidExplosion is a non-public type nested in ApocalypseController, so it is found by
        // reflection. Array.CreateInstance builds an array of exactly that type with 7 entries, so
        // it can be stored in "kes".
        Type type = typeof(ApocalypseController).GetNestedType("KidExplosion", BindingFlags.NonPublic);
        Array kids = Array.CreateInstance(type, 7);
        for (int i = 0; i < kids.Length; i++)
        {
            GameObject main = Kit.Obj("KidExplosion" + (i + 1), root.transform, false);
            // Passing true allows a non-public constructor.
            object ke = Activator.CreateInstance(type, true);
            // The head is launched up and to the left (-1, 4) with a 360 spin, and the body up and
            // to the right (1, 3) with -180.
            Set(ke, "mainObject", main, "head", Kit.Add<Rigidbody2D>("Head", main.transform), "body", Kit.Add<Rigidbody2D>("Body", main.transform),
                "floorCollider", Kit.Add<BoxCollider2D>("Floor", main.transform), "headDirection", new Vector2(-1f, 4f), "bodyDirection", new Vector2(1f, 3f),
                "headRotation", 360f, "bodyRotation", -180f);
            kids.SetValue(ke, i);
        }
        Set(apocalypse, "kes", kids);
        // This covers ApocalypseController and anything else under the root, including inactive
        // children.
        Parts(root);
        Set(GameObject.Find("NuggetCult").GetComponent<NuggetCult>(), "apocalypse", root);
    }

    // A creature as its prefab holds it: the root (SortingGroup, Shadow) and its rig (the Animator, where its animation events land) with its body.
    static GameObject Creature(string name, Transform parent, Vector2 at)
    {
        GameObject go = Kit.Obj(name, parent);
        go.transform.localPosition = at;
        go.AddComponent<SortingGroup>();
        Kit.Add<SpriteRenderer>("Shadow", go.transform);
        // The rig is named after the creature, for example "Booboo_Root". Its "body" renderer is
        // what callers reach through rig.transform.Find("body").
        Kit.Add<SpriteRenderer>("body", Kit.Add<Animator>(name + "_Root", go.transform).transform);
        return go;
    }

    // A prop that an NPC's part may have made already (those are built first): that one, else a new hidden one.
    static T Shared<T>(string name, Transform parent) where T : Component
    {
        // Find searches the whole scene by name, not only under the parent, so an existing prop
        // can sit anywhere. A found prop keeps its current state, and only a new one has its
        // renderer turned off.
        GameObject found = GameObject.Find(name);
        if (found != null) return found.GetComponent<T>();
        T c = Kit.Add<T>(name, parent);
        if (c is Renderer r) r.enabled = false;
        return c;
    }

    // The parts that the creature's components' empty serialized fields name: a placeholder sprite or material, a hidden
    // child renderer, a child particle system or mask.
    static void Parts(GameObject go)
    {
        // Passing true makes inactive children count too.
        foreach (MonoBehaviour c in go.GetComponentsInChildren<MonoBehaviour>(true)) Parts(c);
    }

    static void Parts(MonoBehaviour c)
    {
        // The walk goes from the concrete type up to MonoBehaviour, and DeclaredOnly reads each
        // class's own fields once. Fields declared on MonoBehaviour and its bases are never
        // visited.
        for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // The cast to UnityEngine.Object uses Unity's null check, so a field that holds no
                // object is treated as empty. Private fields without [SerializeField] are skipped.
                if (f.GetValue(c) as Object != null || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
                // The match is on the exact field type, and each new value is named after its
                // field. For example, an empty Sprite field "headSprite" gets a Sprite named
                // "headSprite", and a SpriteRenderer field gets a hidden child with its name.
                if (f.FieldType == typeof(Sprite)) f.SetValue(c, new Sprite(f.Name));
                else if (f.FieldType == typeof(Material)) f.SetValue(c, new Material(f.Name));
                else if (f.FieldType == typeof(SpriteRenderer)) f.SetValue(c, Hidden(f.Name, c.transform));
                else if (f.FieldType == typeof(ParticleSystem)) f.SetValue(c, Kit.Add<ParticleSystem>(f.Name, c.transform));
                else if (f.FieldType == typeof(SpriteMask)) f.SetValue(c, Kit.Add<SpriteMask>(f.Name, c.transform));
            }
    }
}
