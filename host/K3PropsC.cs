// Part of the "Kindergarten3" scene (see Kindergarten3Scene.cs): the props of Regis's, Cindy's, Emmy's, Lily's, Kevin's,
// Scipio's, Stevie's, Alice's and Linda's (Gator) storylines, which their scripts find by name or type: among them the office
// pot the player hides in and the slide's scan lights, which only these storylines reach.
using PixelCrushers.DialogueSystem;
using UnityEngine;
using static Room;

public static class K3PropsC
{
    // Plain sprites, hidden where the code shows them.
    static readonly (string name, Room room, bool shown)[] Sprites =
    {
        ("PlungerInToilet", Bathroom, false), ("RegisGunLab", Lab2, true), ("Lab2HoleGlow", Lab2, true), ("EmmyLunch", Cafeteria, true),
        ("CindyLunchOnTable", Cafeteria, true), ("CindySaladOnTable", Cafeteria, false), ("WallSpatterSchoolyard", Schoolyard, false),
        ("WindowCrackSchoolyard", Schoolyard, false), ("JackBookOnShelf", Classroom, true), ("LabDoorLeft", Lab2, false),
        ("LakeMask", Schoolyard, false), ("OfficePicture", Office, true), ("LabOrb", Lab, true), ("Lab2DarkGradient", Lab2, true),
        ("HouseGoo", Classroom, true), ("HidingPotCover", Office, false),
    };

    static readonly (string name, Room room)[] Particles =
    {
        ("MagnetParticles", Lab2), ("GooDestabalize", Lab), ("GooLabExplosion", Lab), ("ChainParticles", Lab), ("AliceBoobooBlood", Office),
        ("LindaMouthParticles", Schoolyard), ("LindaMouthParticlesLab", Lab),
    };

    // Objects that the NPCs pick up, hold and throw.
    static readonly (string name, Room room, Vector2 at)[] Held =
    {
        ("WateringCanProp", Classroom, new Vector2(-1.1f, -0.05f)), ("WhiteFlowerInGarden", Schoolyard, new Vector2(1.806f, 0.2f)),
        ("Bear", Library, new Vector2(0.924f, -0.85f)),
    };

    // Interactables that the code shows, hides or changes, with their alternate sprites.
    static readonly (string name, Room room, bool shown, string[] sprites)[] Interactables =
    {
        ("WateringCanClassroom", Classroom, true, new string[0]), ("WateringCanClassroom2", Classroom, false, new string[0]),
        ("FlowerBedFlowersBlue", Playground, true, new string[0]), ("StompedBouquet", Playground, false, new[] { "StompedBouquetFlat" }),
        ("LabSideDoor", Lab, false, new string[0]),
    };

    public static void Build()
    {
        foreach ((string name, Room room, bool shown) in Sprites) Kit.Add<SpriteRenderer>(name, K3.Room(room)).enabled = shown;
        foreach ((string name, Room room) in Particles) Kit.Add<ParticleSystem>(name, K3.Room(room));
        foreach ((string name, Room room, Vector2 at) in Held)
        {
            GameObject go = Kit.Obj(name, K3.Room(room));
            go.transform.localPosition = at;
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<HeldObjectBehavior>();
        }
        foreach ((string name, Room room, bool shown, string[] sprites) in Interactables)
        {
            InteractableObjectBehavior o = K3.Interactable(name, K3.Room(room), sprites);
            o.GetComponent<SpriteRenderer>().enabled = o.GetComponent<BoxCollider2D>().enabled = shown;
        }
        K3.Room(Office).Find("OfficePicture").localPosition = new Vector2(-1.082f, 0.3f);
        Kit.Add<SpriteRenderer>("KetchupStain", K3.Room(Cafeteria)).color = new Color(1f, 1f, 1f, 0f);
        Kit.Add<SpriteRenderer>("AliceBloodTrailOffice", K3.Room(Office)).color = new Color(1f, 1f, 1f, 0f);
        Kit.Add<SpriteMask>("TreeMask", K3.Room(Playground)).enabled = false;
        Kit.Add<BoxCollider2D>("StevieGardenBlock", K3.Room(Schoolyard)).enabled = false;
        Kit.Set(K3.Room(Bathroom).Find("Stall1").GetComponent<InteractableObjectBehavior>(), "alternateSprites", new[] { new Sprite("Stall1Shut") });

        // The slide's scan lights: off, to the lab, refused, scanning.
        foreach (string light in new[] { "SlideLightNormal", "SlideLightToLab" })
            Kit.Set(Kit.Add<SpriteRenderer>(light, K3.Room(Playground)).gameObject.AddComponent<SpriteSwapper>(), "sprites",
                new[] { new Sprite("SlideLightOff"), new Sprite("SlideLightGreen"), new Sprite("SlideLightRed"), new Sprite("SlideLightScan") });

        // Regis finds the key ring on the player by its beep.
        DialogueSystemTrigger keyRing = Kit.Add<DialogueSystemTrigger>("KeyRingTracker", GameObject.Find("Player").transform);
        keyRing.conversation = "KeyRingTracker";

        // Cindy kicks the veggie patches of Emmy's garden; thrown at the wall, she is caught here.
        CindyAnimationEvents cindyEvents = GameObject.Find("Cindy").GetComponentInChildren<CindyAnimationEvents>();
        InteractableObjectBehavior[] garden = new InteractableObjectBehavior[4];
        for (int i = 0; i < garden.Length; i++) garden[i] = K3.Interactable("GardenPatch" + (i + 1), K3.Room(Schoolyard), "GardenPatchKicked");
        Kit.Set(cindyEvents, "garden", garden);
        Transform cindyHead = GameObject.Find("Cindy").GetComponent<NPCBehavior>().HeadTransform();
        Kit.Add<ParticleSystem>("CindyHeadBloodStream", cindyHead);
        Kit.Add<ParticleSystem>("CindyHeadBonk", cindyHead);
        TimePeriodObjectDisabler catcher = K3.Add<TimePeriodObjectDisabler>("CindyExplosionCatcher", K3.Room(Schoolyard));
        Kit.Set(catcher, "target", Kit.Obj("CindyCatcher", catcher.transform, false));

        // Emmy's plant wall grows, spawns its white flower and withdraws.
        GameObject wall = Kit.Obj("SpikyPlantWall", K3.Room(Schoolyard));
        Kit.Add<Animator>("SpikyPlants", wall.transform).gameObject.AddComponent<BasicAnimatorBehavior>();

        Kit.Add<ParticleSystem>("ScippioZParticles", GameObject.Find("Scippio").transform);

        // Alice's electrocuted double and the bell that calls Linda up in the lab.
        GameObject electrocuted = Kit.Obj("ElectrocutedChild", K3.Room(Lab));
        electrocuted.transform.position = new Vector3(0f, 20f);
        Kit.Add<Animator>("ElectrocutedChildRoot", electrocuted.transform);
        Kit.Add<Animator>("LindaBell", K3.Room(Lab));
    }
}
