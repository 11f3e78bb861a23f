// Part of the "Kindergarten3" scene (see Kindergarten3Scene.cs): the props that the storylines of Nugget, the Teacher,
// the Applegates, Agnes, the Nurse, the Principal and NuggetCult find by name or type.
using System;
using Dreamteck.Splines;
using UnityEngine;
using static Room;

public static class K3PropsA
{
    static readonly Type Sprite = typeof(SpriteRenderer), Particles = typeof(ParticleSystem), Box = typeof(BoxCollider2D);

    // Name, room, component, and whether that component starts enabled (hidden sprites, blockers off).
    static readonly (string name, Room room, Type type, bool on)[] Props =
    {
        ("ShowerParticle", Bathroom, Particles, true), ("Faucet", Bathroom, null, true), ("YellowBrickRoad", Bathroom, Sprite, false),
        ("OzFire1", Bathroom, Particles, true), ("OzFire2", Bathroom, Particles, true), ("ToiletFire1", Bathroom, Particles, true),
        ("ToiletFire2", Bathroom, Particles, true), ("ToiletFire1Big", Bathroom, Particles, true),
        ("BrainLandExplosion", Bathroom, Particles, true), ("BrainSplatter", Bathroom, Sprite, false),
        ("ClassroomHoleSingle", Hallway, Sprite, false), ("DoorParticlesHallway", Hallway, Particles, true),
        ("YellowBrickRoadBlocker", Hallway, Box, false), ("ECHoleSingle", EmptyClassroom, Sprite, false),
        ("NuggetFoam", Cafeteria, Particles, true), ("Cafeteria_Table_Long", Cafeteria, typeof(Animator), true),
        ("CafeteriaCounterBlocker1", Cafeteria, Box, true), ("CafeteriaCounterBlocker2", Cafeteria, Box, true),
        ("WizardOfOzOnShelf", Library, Sprite, true), ("ApplegateDeskTrigger", Office, Box, true), ("PhoneBlock", Office, Box, false),
        ("OfficeBlock", Office, Box, true), ("ChopperBloodStain", RoofLeft, Sprite, true),
        ("TeacherBloodChopperGibbets", RoofLeft, Particles, true), ("TeacherBloodChopper", RoofLeft, Particles, true),
        ("NuggetRainRoofTop", RoofLeft, Particles, true), ("NuggetRainPlayground", Playground, Particles, true),
        ("NuggetHoleDirtParticles", Playground, Particles, true), ("NuggetLandingParticles", Lab, Particles, true),
        ("LakeFlare", Lab, Sprite, true), ("NuggetLanding", NuggetCave, Particles, true), ("SmallNuggetRain", NuggetCave, Particles, true),
        ("NuggetRain", NuggetCave, Particles, true), ("Banner", NuggetCave, Sprite, true), ("Guppy", Playground, Sprite, true),
        ("ThrownGuppyLab2", Lab2, Sprite, true), ("ReversionChamberGlassRight", Lab2, Sprite, true),
        ("ReversionChamberGlassLeft", Lab2, Sprite, true), ("ReversionChamberGlassLeftOpaque", Lab2, Sprite, true),
        ("ReversionParticleRight", Lab2, Particles, true), ("ReversionParticleLeft", Lab2, Particles, true),
        ("antiGooTubeAnimator", Lab2, typeof(Animator), true),
    };

    public static void Build()
    {
        foreach ((string name, Room room, Type type, bool on) in Props)
        {
            GameObject go = Kit.Obj(name, K3.Room(room));
            Component c = type != null ? go.AddComponent(type) : null;
            if (c is Renderer r) r.enabled = on;
            else if (c is Behaviour b) b.enabled = on;
        }

        // The door between the Cafeteria and the Library that the Teacher and Applegate walk through.
        foreach ((Room room, Room from) in new[] { (Cafeteria, Library), (Library, Cafeteria) })
        {
            AccessPoint a = K3.Add<AccessPoint>("From" + from, K3.Room(room));
            a.fromRoom = from;
            a.transform.localPosition = new Vector3(2f, -0.5f, 0f);
        }

        // Nugget hides in the first stall: the disabler closes its open door for the rest of the period.
        GameObject stallOpen = Kit.Obj("Stall1Open", K3.Room(Bathroom));
        Kit.Set(K3.Add<TimePeriodObjectDisabler>(stallOpen), "target", Kit.Add<SpriteRenderer>("Stall1OpenDoor", stallOpen.transform).gameObject);

        // The player's head that the monster Nugget holds up, parked off screen.
        GameObject head = Kit.Obj("DeadPlayerHeadHallway", K3.Room(Hallway));
        head.transform.localPosition = new Vector3(0f, 20f, 0f);
        head.AddComponent<SpriteRenderer>();
        head.AddComponent<HeldObjectBehavior>();

        Transform brain = Kit.Obj("BrainHolder", K3.Room(Bathroom)).transform;
        Kit.Add<Animator>("Brain", brain);

        SpriteSwapper hole = Kit.Add<SpriteSwapper>("NuggetHole", K3.Room(Playground));
        hole.gameObject.AddComponent<SpriteRenderer>();
        Kit.Set(hole, "sprites", new[] { new Sprite("NuggetHole1"), new Sprite("NuggetHole2"), new Sprite("NuggetHole3") });
        // Nugget and Lily dive along it from the Playground into the cave.
        Kit.Set(Kit.Add<SplinePositioner>("NuggetDivePathFollower", K3.Room(Playground)), "points",
            new[] { new Vector3(-1.1f, -0.4f), new Vector3(-1.2f, 0.1f), new Vector3(-1.3f, -0.6f) });

        // What the NPCs show only once a storyline turns it on: Nugget's cure glow and guppies, the Wolf's axe, Applegate's
        // phone, the closed first stall, Agnes's floor goo.
        foreach (string name in new[] { "Nugget/NuggetCureGlow", "GuppyCuredHeld", "GuppyMask", "Nugget/guppyGooHeld", "Applegate_Wolf/axeSprite",
            "Applegate_Library/phoneSprite", "Stall1" })
            GameObject.Find(name).GetComponent<SpriteRenderer>().enabled = false;
        GameObject.Find("Stall1").GetComponent<BoxCollider2D>().enabled = false;
        GameObject.Find("Agnes/floorGoo").GetComponent<SpriteRenderer>().color = Color.clear;

        // At NuggetTime Nugget drops into the cave from above.
        GameObject.Find("Nugget NuggetTime").transform.localPosition = new Vector3(0f, 1.5f, 0f);

        Kit.Add<Animation>("FarewellPanel", K3.Canvas);
        K3.Interactable("AliceDiary", K3.Room(Classroom));

        SpotlightBehavior spotlight = K3.Add<SpotlightBehavior>("Spotlight");
        SpriteRenderer darkness = Kit.Add<SpriteRenderer>("Darkness", spotlight.transform);
        darkness.enabled = false;
        Kit.Set(spotlight, "darkness", darkness);
        foreach (string mask in new[] { "spotlight", "learSpotlight" })
        {
            SpriteMask m = Kit.Add<SpriteMask>(mask, spotlight.transform);
            m.enabled = false;
            Kit.Set(spotlight, mask, m);
        }
    }
}
