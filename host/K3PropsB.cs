// Part of the "Kindergarten3" scene (see Kindergarten3Scene.cs): the props of the Janitor's, Davey's, Felix's, Austin's,
// Monty's, Carla's and BeepBoop's storylines, which their scripts find by name, and the scene parts their fields point at.
using System;
using Dreamteck.Splines;
using UnityEngine;
using static Room;

public static class K3PropsB
{
    /// <summary>
    /// Short aliases for the table. "Sprite" here means SpriteRenderer and "Body" means
    /// Rigidbody2D.
    /// </summary>
    static readonly Type Sprite = typeof(SpriteRenderer), Box = typeof(BoxCollider2D), Particles = typeof(ParticleSystem),
        Mask = typeof(SpriteMask), Body = typeof(Rigidbody2D), Held = typeof(HeldObjectBehavior), Interactable = typeof(InteractableObjectBehavior);

    // Name, room, part, and whether its renderer or collider is on when the scene starts.
    static readonly (string name, Room room, Type type, bool on)[] Props =
    {
        ("JanitorCSPathBlocker", Classroom, Box, false), ("ApplesoftBoxInteractable", Classroom, Interactable, true), ("AxeTrailMask", Classroom, Mask, false),
        ("FireAxe", Classroom, Box, true), ("FireAxeGlass", Classroom, Sprite, true), ("FireAxeGlassBroken", Classroom, Sprite, false),
        ("ClassroomStone", Classroom, Held, true), ("CarlaVentScrewdriver", Classroom, Sprite, true), ("ClassroomVentMask", Classroom, Mask, false),
        ("GarbageBagTrapDoor", Office, Sprite, false), ("ArmoryKeyHolder", Office, Body, false), ("DaveyDistractionBlocker", Office, Box, false),
        ("ApplegateBody", Office, Sprite, true), ("ApplegateDead_Root", Office, typeof(Animator), true), ("ApplegateWolfBodyBloodExplosion", Office, Particles, true),
        ("JanitorHallwayStarter", Hallway, Box, false), ("JanitorHallwayBlocker", Hallway, Box, false), ("DaveyJanitorHallwayTrigger", Hallway, Box, false),
        ("MopOnShelf", Closet, Sprite, true), ("BearTrapCloset", Closet, Sprite, true),
        ("MontyBurger", Cafeteria, Box, false), ("CafeteriaGooPuddle", Cafeteria, Sprite, true), ("MontyBloodSpatter", Cafeteria, Sprite, true),
        ("FelixBloodSpatter", Cafeteria, Sprite, true), ("ThrownBurger", Cafeteria, Held, true), ("BurgerOnFloor", Cafeteria, Interactable, false),
        ("BurgerOnFloorApplegate", Cafeteria, Interactable, false), ("StompKeyRing", Cafeteria, Held, false), ("KeyRingUnderTrey", Cafeteria, Sprite, false),
        ("StolenCrutch", Cafeteria, Held, true),
        ("PlayerHeadCatcher", Playground, Box, false), ("BoobooKillTriggerTree", Playground, Box, false), ("PlayerHeadTrap", Playground, Body, true),
        ("RecessStone", Playground, Held, true), ("PlaygroundRock", Playground, Held, false),
        ("GatorXMarkTrap", Schoolyard, Sprite, false), ("PhysicsMopStick", Schoolyard, Body, true), ("SchoolyardStone", Schoolyard, Held, true),
        ("MontyDirtExplosion", Schoolyard, Particles, true), ("SchoolyardCrater", Schoolyard, Sprite, false), ("Phone_Held", Schoolyard, Held, true),
        ("BathroomHeart", Bathroom, Sprite, true),
        ("FlareEffects", RoofLeft, Sprite, true), ("FlareParticles", RoofLeft, Particles, true), ("Flare_Held", RoofLeft, Held, true),
        ("KickedExplosion", RoofLeft, Particles, true), ("KickedGibbets", RoofLeft, Particles, true),
        ("DoorParticlesLab2", Lab2, Particles, true), ("NuggetLandingParticles3", Lab3, Particles, true),
    };

    // Things kept above the room until a script brings them in.
    static readonly string[] OffStage =
    {
        "ApplegateBody", "BathroomHeart", "CarlaVentScrewdriver", "ThrownBurger", "SchoolyardStone", "ClassroomStone", "RecessStone", "StolenCrutch",
        "Phone_Held", "Flare_Held",
    };

    // Props and held things that K3Npcs makes for the same storylines, which the scripts show only once their moment has come.
    static readonly string[] Hidden =
    {
        "ApplegateClassroomBloodTrail", "ApplegateHallwayBloodTrail", "ApplegateOfficeBloodTrail", "FireAxeTrailSprite", "FelixBloodHallway1",
        "FelixBloodHallway2", "FelixBloodRecess", "FelixBody", "GatorX", "GatorXMark", "SmashedWindow", "PlaygroundWindowBroken", "BrokenWindowEmptyClassToRecess",
        "Janitor/applesoftBox", "Felix/phoneHeld",
    };

    public static void Build()
    {
        // Must run after K3Npcs.Build: the lists below name objects made there, and the Beep Boop
        // and Austin lookups need them too.
        foreach ((string name, Room room, Type type, bool on) in Props) Prop(name, K3.Room(room), type, on);
        // GameObject.Find sees only active objects and throws here when a name is missing. Names
        // with "/" are hierarchy paths.
        foreach (string name in Hidden)
        {
            GameObject go = GameObject.Find(name);
            if (go.GetComponent<SpriteRenderer>() is SpriteRenderer r) r.enabled = false;
            if (go.GetComponent<Collider2D>() is Collider2D c) c.enabled = false;
        }
        // Five units above the room's origin.
        foreach (string name in OffStage) GameObject.Find(name).transform.localPosition = new Vector3(0f, 5f);
        // The blood that the Janitor's mop spatters fades in.
        foreach (string name in new[] { "MontyBloodSpatter", "FelixBloodSpatter" }) GameObject.Find(name).GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0f);

        // The blood that Davey's fling spatters: trigger boxes that the fling turns on.
        Transform blood = Kit.Obj("ApplegateBloodColliderOffice", K3.Room(Office)).transform;
        // Two boxes, BloodCollider0 and BloodCollider1, both off.
        for (int i = 0; i < 2; i++) Kit.Add<BoxCollider2D>("BloodCollider" + i, blood).enabled = false;
        // The key hangs under the holder, whose rigidbody starts unsimulated. The key's renderer
        // is off.
        Kit.Obj("ArmoryKey", K3.Room(Office).Find("ArmoryKeyHolder")).AddComponent<SpriteRenderer>().enabled = false;
        // FireAxeHeld comes from K3Npcs' props, as a direct child of the classroom.
        Transform axe = K3.Room(Classroom).Find("FireAxeHeld");
        foreach (string p in new[] { "AxeSparks", "AxeDirt" }) Kit.Add<ParticleSystem>(p, axe);
        Kit.Add<SplinePositioner>("PlaygroundRockSpline", K3.Room(Playground)).gameObject.AddComponent<SpriteRenderer>().enabled = false;
        // Where the Janitor's split head lands: on for the rest of the period once his head is split.
        TimePeriodObjectDisabler catcher = K3.Add<TimePeriodObjectDisabler>("JanitorExplosionCatcher", K3.Room(Schoolyard));
        // The disabler's target is the HeadCatcher child, which carries the box.
        Kit.Set(catcher, "target", Kit.Obj("HeadCatcher", catcher.transform, false).AddComponent<BoxCollider2D>().gameObject);

        Kit.Add<ParticleSystem>("AustinBloodStreamNeck", GameObject.Find("Austin").transform);

        // Beep Boop's shot breaks the fire axe's glass case and chains.
        BeepBoopAnimationEvents beep = GameObject.Find("BeepBoopClassroom").GetComponentInChildren<BeepBoopAnimationEvents>();
        Transform classroom = K3.Room(Classroom);
        // FireAxeGlass and the chains are direct children of the classroom: the glass is made
        // above, the chains by K3Npcs.
        Kit.Set(beep, "glass", classroom.Find("FireAxeGlass").GetComponent<SpriteRenderer>());
        Kit.Set(beep, "chain1", classroom.Find("AxeChain1").GetComponent<SpriteRenderer>());
        Kit.Set(beep, "chain2", classroom.Find("AxeChain2").GetComponent<SpriteRenderer>());
    }

    static void Prop(string name, Transform room, Type type, bool on)
    {
        if (type == Interactable)
        {
            // Interactables are built by K3.Interactable, with the prop name plus "0" and "1" as
            // the extra names.
            InteractableObjectBehavior o = K3.Interactable(name, room, name + "0", name + "1");
            // The renderer and the collider both follow "on".
            o.GetComponent<SpriteRenderer>().enabled = o.GetComponent<BoxCollider2D>().enabled = on;
            return;
        }
        GameObject go = Kit.Obj(name, room);
        // A held prop's renderer follows "on", and so does the behaviour, at the Behaviour case
        // below.
        if (type == Held) go.AddComponent<SpriteRenderer>().enabled = on;
        Component c = go.AddComponent(type);
        // Rigidbodies always start unsimulated, whatever "on" says. Colliders and Animators are
        // Behaviours; SpriteMasks are Renderers.
        if (c is Rigidbody2D body) body.simulated = false;
        else if (c is Behaviour b) b.enabled = on;
        else if (c is Renderer r) r.enabled = on;
    }
}
