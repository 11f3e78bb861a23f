// Part of the "Kindergarten3" scene (see Kindergarten3Scene.cs): every NPC, each on an object named as its Dialogue System
// actor, with its rig, its start point for each period, its animation-event receivers and its serialized parts.
using System;
using System.Collections.Generic;
using System.Reflection;
using Com.LuisPedroFonseca.ProCamera2D;
using Dreamteck.Splines;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Rendering;
using static Kit;
using static Room;
using Object = UnityEngine.Object;

/// <summary>
/// Npc makes one object per Table row. Build then adds the extra parts that each storyline's fields
/// point at, the Gators and BeepBoops, the props and the event IDs. Last, Parts fills any empty
/// sprite fields on everything it built.
/// </summary>
public static class K3Npcs
{
    /// <summary>
    /// The route shared by the ordinary kids. It has five entries, SchoolyardTime through EndTime,
    /// and so no NuggetTime point.
    /// </summary>
    static readonly Room[] Kid = { Schoolyard, Classroom, Cafeteria, Playground, Schoolyard };
    /// <summary>
    /// An empty route: Npc's loop makes no start point for any period.
    /// </summary>
    static readonly Room[] Nowhere = { };
    /// <summary>
    /// Prop compares against this type, so a prop given it also gets a SpriteRenderer and a
    /// BoxCollider2D.
    /// </summary>
    static readonly Type Interactable = typeof(InteractableObjectBehavior);

    // Class, name, room at the scene's start, the room of its start point at SchoolyardTime, MorningTime, LunchTime,
    // RecessTime, EndTime and NuggetTime (None or missing: no point, the NPC waits off-screen), and its animation-event class.
    static readonly (Type type, string name, Room home, Room[] at, Type events)[] Table =
    {
        (typeof(Nugget), "Nugget", Schoolyard, new[] { Schoolyard, Classroom, Cafeteria, Playground, Schoolyard, NuggetCave }, typeof(NuggetAnimationEvents)),
        (typeof(Alice), "Alice", Schoolyard, Kid, null),
        (typeof(Davey), "Davey", Schoolyard, Kid, typeof(DaveyAnimationEvents)),
        (typeof(Austin), "Austin", Schoolyard, Kid, null),
        (typeof(Cindy), "Cindy", Schoolyard, Kid, typeof(CindyAnimationEvents)),
        (typeof(Emmy), "Emmy", Schoolyard, Kid, typeof(EmmyAnimationEvents)),
        (typeof(Felix), "Felix", Schoolyard, Kid, typeof(FelixAnimationEvents)),
        (typeof(Monty), "Monty", Schoolyard, new[] { Schoolyard, Classroom, Cafeteria, Library, Schoolyard }, null),
        (typeof(Carla), "Carla", Schoolyard, new[] { Schoolyard, Classroom, Cafeteria, Library, Schoolyard }, typeof(CarlaAnimationEvents)),
        (typeof(Teacher), "Teacher", Schoolyard, Kid, null),
        (typeof(Janitor), "Janitor", Schoolyard, new[] { Schoolyard, Office, Cafeteria, Hallway, Schoolyard }, typeof(JanitorAnimationEvents)),
        (typeof(Regis), "Regis", Office, new[] { Office, Bathroom, Office, Lab, Lab }, typeof(RegisAnimationEvents)),
        (typeof(Nurse), "Nurse", NurseOffice, new[] { NurseOffice, NurseOffice, NurseOffice, NurseOffice }, typeof(NurseAnimationEvents)),
        (typeof(Agnes), "Agnes", Bathroom, new[] { Bathroom, Bathroom, Bathroom, Bathroom, Bathroom }, null),
        (typeof(Principal), "Principal", Lab, new[] { Lab, Lab, Lab, Lab, Lab }, null),
        (typeof(Kevin), "Kevin", Lab, new[] { Lab, Lab, Lab, Lab, Lab }, typeof(KevinAnimationEvents)),
        (typeof(Stevie), "Stevie", Hallway, new[] { Hallway, Hallway, Cafeteria, Library }, null),
        (typeof(Scipio), "Scippio", EmptyClassroom, new[] { EmptyClassroom, EmptyClassroom, EmptyClassroom, EmptyClassroom }, null),
        (typeof(Lily), "Lily", Playground, new[] { Playground }, typeof(LilyAnimationEvents)),
        (typeof(Applegate), "Applegate", Office, new[] { Office }, null),
        (typeof(Applegate_Nurse), "Applegate_Nurse", NurseOffice, new[] { None, NurseOffice }, null),
        (typeof(Applegate_Lunch), "Applegate_Lunch", Cafeteria, new[] { None, None, Cafeteria }, null),
        (typeof(Applegate_Library), "Applegate_Library", Library, new[] { None, None, None, Library }, null),
        (typeof(Applegate_Wolf), "Applegate_Wolf", Classroom, Nowhere, null),
        (typeof(KevinCured), "KevinCured", Lab2, Nowhere, null),
        (typeof(NuggetCult), "NuggetCult", Bedroom, Nowhere, typeof(NuggetCultAnimationEvents)),
        (typeof(RegisMonsterNPC), "RegisMonster", Lab3, Nowhere, typeof(RegisMonsterAnimationEvents)),
        (typeof(NPCBehavior), "Huxley", Office, Nowhere, null),
        (typeof(Billy), "Billy", Schoolyard, Nowhere, null),
    };

    // AppleEvents that the code removes by ID.
    static readonly (string npc, string field, string id)[] EventIDs =
    {
        ("Teacher", "endMorningTime", "EndMorningTime"), ("Teacher", "beepBoopMonty", "BeepBoopMonty"), ("Nurse", "endLunch", "NurseEndLunch"),
        ("Nugget", "boobooArm", "BoobooArm"), ("Regis", "regisLeaveOfficeSchoolyardTime", "RegisLeaveOfficeSY"),
        ("Regis", "shootPlayerPlaygroundFinal", "RegisShootPlayerPlaygroundFinal"), ("Cindy", "failHouse1", "FailHouse1"),
        ("Scippio", "dropNugget", "DropNugget"), ("Davey", "returnFromNurse", "ReturnFromNurse"),
        ("Austin", "gotRockWithJanitor", "GotRock"), ("Austin", "endLunchDistraction", "EndLunchDistractionAustin"),
    };

    // The props that the NPCs' period setup (OnTimePeriodUpdated) finds by name.
    static readonly (string name, Room room, Type type)[] Props =
    {
        ("AxeChain1", Classroom, typeof(SpriteRenderer)), ("AxeChain2", Classroom, typeof(SpriteRenderer)), ("LearChair", Classroom, null),
        ("FireAxeProp", Classroom, typeof(SpriteRenderer)), ("FireAxeHeld", Classroom, typeof(HeldObjectBehavior)),
        ("FireAxeDragTrail", Classroom, typeof(TrailRenderer)), ("ApplegateClassroomBloodTrail", Classroom, typeof(SpriteRenderer)),
        ("DoorToHallwayFromCafeteria", Cafeteria, typeof(BoxCollider2D)), ("DoorToHallwayLovelett", Cafeteria, typeof(BoxCollider2D)),
        ("LovelettCafeteriaTrigger", Cafeteria, typeof(BoxCollider2D)), ("FireAxeTrailSprite", Classroom, typeof(SpriteRenderer)),
        ("ApplegateHallwayBloodTrail", Hallway, typeof(SpriteRenderer)), ("StevieHallwayBlockerFinal", Hallway, typeof(BoxCollider2D)),
        ("DoorToLibrary", Hallway, typeof(BoxCollider2D)), ("FelixBloodHallway1", Hallway, typeof(SpriteRenderer)),
        ("FelixBloodHallway2", Hallway, typeof(SpriteRenderer)), ("ApplegateOfficeBloodTrail", Office, typeof(SpriteRenderer)),
        ("RegisOfficeBlock", Office, typeof(BoxCollider2D)), ("DogCageDoor", Office, null), ("RestrictedSectionTrigger", Library, typeof(BoxCollider2D)),
        ("PlaygroundGate", Playground, Interactable), ("RegisTreeTriggerBlockTree", Playground, typeof(BoxCollider2D)),
        ("BallistaBolt", Playground, null), ("FelixBloodRecess", Playground, typeof(SpriteRenderer)), ("FelixBody", Playground, Interactable),
        ("BrokenWindowEmptyClassToRecess", Playground, Interactable), ("PlaygroundWindowBroken", Playground, typeof(SpriteRenderer)),
        ("FlowerBedFlowersRed", Playground, Interactable), ("RedBouquet", Playground, typeof(HeldObjectBehavior)),
        ("GatorX", Schoolyard, typeof(BoxCollider2D)), ("GatorXMark", Schoolyard, typeof(SpriteRenderer)), ("GardenBlock", Schoolyard, typeof(BoxCollider2D)),
        ("BlueBouquet", Schoolyard, typeof(HeldObjectBehavior)), ("BlueBouquet2", Schoolyard, typeof(HeldObjectBehavior)),
        ("BlueBouquet3", Schoolyard, typeof(HeldObjectBehavior)), ("Birb", Schoolyard, typeof(SpriteRenderer)),
        ("Stall1", Bathroom, Interactable), ("NuggetRampageSprites", EmptyClassroom, null), ("DeadNurse", NurseOffice, null),
    };

    /// <summary>
    /// Npc fills this, keyed by the Table name, so Scipio's entry is "Scippio". It is static, so
    /// Build clears it first. Every npcs["..."] lookup below throws KeyNotFoundException if that
    /// row is absent.
    /// </summary>
    static readonly Dictionary<string, NPCBehavior> npcs = new Dictionary<string, NPCBehavior>();

    public static void Build()
    {
        npcs.Clear();
        // The NPCs stand in a row at x = -1.5 + 0.25 * (i % 13), y = -0.6. Index 0 lands at -1.5,
        // index 12 at 1.5, and index 13 wraps back to -1.5. Npc uses the same spot for the NPC and
        // for each of its start points.
        for (int i = 0; i < Table.Length; i++) Npc(Table[i], new Vector2(-1.5f + 0.25f * (i % 13), -0.6f));
        // Only NPC objects so far. The Gators and BeepBoops are appended later so that the final
        // Parts pass reaches them too, while props made by Prop are never added.
        List<GameObject> built = new List<GameObject>();
        foreach (NPCBehavior n in npcs.Values) built.Add(n.gameObject);

        Transform nugget = npcs["Nugget"].transform;
        // The NuggetAnimationEvents component exists only because Nugget's Table row names that
        // class. Npc adds it to the rig.
        NuggetAnimationEvents nuggetEvents = Rig(nugget).GetComponent<NuggetAnimationEvents>();
        // The cured guppy hangs under the right arm renderer, so it follows the arm. Its mask sits
        // under the guppy.
        SpriteRenderer guppy = Kit.Add<SpriteRenderer>("GuppyCuredHeld", Arm(nugget, "Right"));
        Kit.Add<SpriteRenderer>("GuppyMask", guppy.transform);
        // Set takes alternating field names and values. The NPC and its events component each get
        // a reference to the other, and both share this one guppy renderer.
        Set(npcs["Nugget"], "leftArm", Arm(nugget, "Left"), "rightArm", Arm(nugget, "Right"), "bodySpriteRenderer", Body(nugget),
            "cureGlow", Kit.Add<SpriteRenderer>("NuggetCureGlow", nugget), "guppyCuredHeld", guppy,
            "particleCollision", Kit.Obj("ParticleCollision", nugget).transform, "animationEvents", nuggetEvents);
        Set(nuggetEvents, "NuggetNPC", npcs["Nugget"], "guppySprite", guppy, "gashMask", Kit.Add<SpriteMask>("GashMask", Rig(nugget)),
            "antiGooProjectile", Kit.Obj("AntiGooProjectile", nugget).transform, "projectileSpawnPoint", Kit.Obj("ProjectileSpawnPoint", Rig(nugget)).transform);

        Transform teacher = npcs["Teacher"].transform;
        // The burn collider is a trigger, so it reports overlaps without blocking. It starts
        // disabled and detects nothing until something enables it.
        BoxCollider2D burn = Kit.Add<BoxCollider2D>("BurnTrigger", teacher);
        burn.isTrigger = true;
        burn.enabled = false;
        // The end-of-day mask belongs to the Schoolyard room, not to the Teacher.
        GameObject endDayMask = Kit.Obj("EndDayMask", K3.Room(Schoolyard), false);
        endDayMask.AddComponent<SpriteMask>();
        // The arm renderers are fetched once, so teacherSprites and the armLeft and armRight
        // fields point at the same two renderers.
        SpriteRenderer armLeft = Arm(teacher, "Left").GetComponent<SpriteRenderer>(), armRight = Arm(teacher, "Right").GetComponent<SpriteRenderer>();
        // The teacherSprites order is head, body, left arm, right arm, legs. The legs renderer is
        // created here because Npc builds no legs.
        Set(npcs["Teacher"], "teacherSprites", new[] { npcs["Teacher"].HeadTransform().GetComponent<SpriteRenderer>(), Body(teacher), armLeft, armRight,
                Kit.Add<SpriteRenderer>("legs", Rig(teacher)) },
            "bloodySprites", new[] { new Sprite("BloodyHead"), new Sprite("BloodyBody"), new Sprite("BloodyLegs") }, "armLeft", armLeft, "armRight", armRight,
            "burnTrigger", burn, "endDayMask", endDayMask, "hallwayDoor", Prop("SchoolyardHallwayDoor", Schoolyard, Interactable),
            "recessDoorOpen", Prop("RecessDoorOpen", Playground, Interactable), "recessDoorBlocked", Prop("RecessDoorBlocked", Playground, Interactable),
            "ecWindowOpen", Prop("ECWindowOpen", Playground, Interactable), "ecWindowClosed", Prop("ECWindowClosed", Playground, Interactable));

        Transform janitor = npcs["Janitor"].transform;
        JanitorAnimationEvents janitorEvents = Rig(janitor).GetComponent<JanitorAnimationEvents>();
        // Applegate's carried body is a child of the Janitor, and the Animator that the Janitor's
        // field holds sits on that same object.
        GameObject applegateBody = Kit.Obj("ApplegateCarried", janitor, false);
        Set(npcs["Janitor"], "bodySpriteRenderer", Body(janitor), "applegateBody", applegateBody, "applegateAnimator", applegateBody.AddComponent<Animator>(),
            "jumpPath", JumpPath("JanitorJumpPath"), "jumpPath2", JumpPath("JanitorJumpPath2"), "animEvents", janitorEvents);
        // "shadow" is the renderer that Npc adds directly under the NPC, not under the rig.
        Set(janitorEvents, "shadow", janitor.Find("shadow"), "bloodCollision", Kit.Obj("BloodCollision", janitor).transform);

        Transform regis = npcs["Regis"].transform;
        RegisAnimationEvents regisEvents = Rig(regis).GetComponent<RegisAnimationEvents>();
        Set(npcs["Regis"], "animationEvents", regisEvents);
        // The cannon start point sits under the rig, while the projectile and stain sit directly
        // under Regis.
        Set(regisEvents, "cannonStartPoint", Kit.Obj("CannonStartPoint", Rig(regis)).transform,
            "cannonProjectile", Kit.Obj("CannonProjectile", regis).transform, "cannonStain", Kit.Obj("CannonStain", regis).transform);

        Set(npcs["Kevin"], "animEvents", Rig(npcs["Kevin"].transform).GetComponent<KevinAnimationEvents>());
        Set(npcs["Monty"], "bodySprite", Body(npcs["Monty"].transform));
        Set(npcs["Austin"], "stone", Kit.Add<SpriteRenderer>("Stone", Arm(npcs["Austin"].transform, "Right")).gameObject,
            "smashedWindow", Prop("SmashedWindow", Schoolyard, Interactable));
        // This is the first active ProCamera2DShake in the loaded scenes. If none exists, Agnes's
        // field is set to null.
        Set(npcs["Agnes"], "camShake", Object.FindObjectOfType<ProCamera2DShake>());
        Transform principal = npcs["Principal"].transform;
        Set(npcs["Principal"], "suctionParticles", Kit.Add<ParticleSystem>("SuctionParticles", principal).gameObject,
            "chains", new[] { Kit.Add<SpriteRenderer>("Chain1", principal), Kit.Add<SpriteRenderer>("Chain2", principal) });
        Kit.Add<ParticleSystem>("FelixFire", npcs["Felix"].transform);
        Set(npcs["Felix"], "felixHeart", K3.Add<HeartBeatAnimationEvent>("Heart", Rig(npcs["Felix"].transform)));
        Transform cindy = npcs["Cindy"].transform;
        Kit.Add<SpriteRenderer>("CindyLunchCarried", cindy).enabled = false;
        // The plant monsters throw her along these (EndTime, Schoolyard): at the wall, then at the window.
        foreach ((string field, Vector3[] path) in new[] { ("sp1", new[] { new Vector3(1.2f, 0.4f), new Vector3(0.3f, 1.1f), new Vector3(-0.6f, 0.5f), new Vector3(-0.8f, -0.7f) }),
            ("sp2", new[] { new Vector3(1.2f, 0.4f), new Vector3(0f, 1.2f), new Vector3(-1.2f, 0.9f), new Vector3(-1.3f, -0.7f) }) })
        {
            // Each throw path gets its own SplinePositioner on Cindy's object. It starts disabled,
            // so it moves nothing until the throw enables it.
            SplinePositioner sp = cindy.gameObject.AddComponent<SplinePositioner>();
            sp.enabled = false;
            Set(sp, "points", path);
            Set(npcs["Cindy"], field, sp);
        }
        // Stevie's rig gets a second "body" renderer directly under it, besides the bodyBone/body
        // one that Npc makes.
        Kit.Add<SpriteRenderer>("body", Rig(npcs["Stevie"].transform));
        Set(Rig(npcs["RegisMonster"].transform).GetComponent<RegisMonsterAnimationEvents>(), "armLeft", Arm(npcs["RegisMonster"].transform, "Left").GetComponent<SpriteRenderer>());

        foreach ((string name, Room room) in new[] { ("Gator", Schoolyard), ("GatorLab", Lab) })
        {
            GameObject g = Kit.Obj(name, K3.Room(room));
            Kit.Obj("JanitorHold", g.transform);   // child 0: the Janitor is dragged by it
            Set(K3.Add<GatorAnimationEvents>(Kit.Add<Animator>("Gator_Root", g.transform).gameObject), "janitor", npcs["Janitor"]);
            g.AddComponent<BoxCollider2D>();
            // Talker uses the object name as actor and conversation title, so the two Gators talk
            // as "Gator" and "GatorLab".
            Talker(g);
            // inLab is true only for the copy placed in the Lab.
            Set(K3.Add<Gator>(g), "inLab", room == Lab, "gatorSortingGroup", g.AddComponent<SortingGroup>());
            built.Add(g);
        }
        foreach ((string name, Room room) in new[] { ("BeepBoopClassroom", Classroom), ("BeepBoopLab2", Lab2) })
        {
            GameObject b = Kit.Obj(name, K3.Room(room));
            Animator a = Kit.Add<Animator>("BeepBoop_Root", b.transform);
            BeepBoopAnimationEvents ev = K3.Add<BeepBoopAnimationEvents>(a.gameObject);
            Set(ev, "projectile", Kit.Obj("Projectile", b.transform).transform, "projectileStartPoint", Kit.Obj("ProjectileStartPoint", a.transform).transform);
            Set(K3.Add<BeepBoopBehavior>(b), "myRoom", room, "animator", a, "animationEvents", ev, "sortingGroup", b.AddComponent<SortingGroup>());
            built.Add(b);
        }

        foreach ((string name, Room room, Type type) in Props) Prop(name, room, type);
        // DeadNurse comes from the Props row above, so it must exist before this line. Find with a
        // plain name searches only the room's direct children.
        for (int i = 0; i < 3; i++) Kit.Add<ParticleSystem>("DeadNurseParticles" + i, K3.Room(NurseOffice).Find("DeadNurse"));

        // Type.GetField does not return private fields declared on a base class, so each field
        // here must be declared on the NPC's own class. It must also already hold an object, whose
        // EventID is then set. For example, the Teacher's endMorningTime gets "EndMorningTime".
        foreach ((string npc, string field, string id) in EventIDs)
            Set(npcs[npc].GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(npcs[npc]), "EventID", id);
        // This runs last, so it sees every component made above. Passing true includes inactive
        // children. Parts fills only fields that are still empty.
        foreach (GameObject go in built)
            foreach (MonoBehaviour m in go.GetComponentsInChildren<MonoBehaviour>(true)) Parts(m);
    }

    // The NPC, its rig (the Animator object, where the animation events land), bones, shadow, dialogue components and start points.
    static void Npc((Type type, string name, Room home, Room[] at, Type events) n, Vector2 spot)
    {
        // The object's name doubles as its Dialogue System actor and conversation title through
        // Talker. Its parent is K3.Npcs for the home room.
        Transform t = Kit.Obj(n.name, K3.Npcs(n.home)).transform;
        // The rig is created before any other child, which makes it child 0, the index Rig reads.
        // Only Stevie's rig is named "Stevie_Root"; every other rig is "PlayerRoot".
        Transform rig = Kit.Add<Animator>(n.name == "Stevie" ? "Stevie_Root" : "PlayerRoot", t).transform;
        // The bones build the paths that Body and Arm look up: bodyBone/body,
        // bodyBone/armRightBone/armRight and bodyBone/armLeftBone/armLeft. The head sits at
        // headBone/head.
        Transform body = Kit.Obj("bodyBone", rig).transform;
        Kit.Add<SpriteRenderer>("body", body);
        SpriteRenderer head = Kit.Add<SpriteRenderer>("head", Kit.Obj("headBone", rig).transform);
        foreach (string side in new[] { "Right", "Left" }) Kit.Add<SpriteRenderer>("arm" + side, Kit.Obj("arm" + side + "Bone", body).transform);
        if (n.events != null) K3.Wire(rig.gameObject.AddComponent(n.events));
        // A plain AnimationEvents is added when the row names no class, or names one not derived
        // from AnimationEvents. Either way, every rig ends up with a component of type
        // AnimationEvents.
        if (n.events == null || !typeof(AnimationEvents).IsAssignableFrom(n.events)) rig.gameObject.AddComponent<AnimationEvents>();
        Kit.Add<SpriteRenderer>("shadow", t);
        t.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.3f, 0.6f);
        t.gameObject.AddComponent<SortingGroup>();
        Talker(t.gameObject);
        // The cast throws InvalidCastException unless the row's type derives from NPCBehavior.
        // Huxley's row uses NPCBehavior itself.
        NPCBehavior npc = (NPCBehavior)t.gameObject.AddComponent(n.type);
        K3.Wire(npc);
        Dictionary<TimePeriod, Transform> points = new Dictionary<TimePeriod, Transform>();
        // Index i stands for period SchoolyardTime + i. For Applegate_Lunch, { None, None,
        // Cafeteria } gives only LunchTime, a point named "Applegate_Lunch LunchTime" in the
        // Cafeteria. Periods after the end of the array get no point.
        for (int i = 0; i < n.at.Length; i++)
            if (n.at[i] != None)
            {
                Transform p = Kit.Obj(n.name + " " + (TimePeriod.SchoolyardTime + i), StartPoints(n.at[i])).transform;
                // The point reuses the NPC's spot, relative to the room's StartPoints object.
                p.localPosition = spot;
                points[TimePeriod.SchoolyardTime + i] = p;
            }
        t.localPosition = spot;
        Kit.Set(npc, "startPoints", points);
        Kit.Set(npc, "headSprite", head);
        Kit.Set(npc, "overlaySprite", Kit.Add<SpriteRenderer>("overlay", head.transform));
        // Each Table name is distinct, so no entry overwrites another.
        npcs[n.name] = npc;
    }

    // The player talks to it through its Usable: its trigger starts the conversation titled by its actor name.
    static void Talker(GameObject go)
    {
        go.AddComponent<KindergartenDialogueActor>().actor = go.name;
        go.AddComponent<Usable>();
        go.AddComponent<DialogueSystemTrigger>().conversation = go.name;
    }

    // A room's start points sit two levels under it, as NPCBehavior.ChangeRoom(Transform) expects.
    static Transform StartPoints(Room r)
    {
        // The StartPoints child is reused when present, so all NPCs with points in one room share
        // it. Otherwise it is created.
        return K3.Room(r).Find("StartPoints") ?? Kit.Obj("StartPoints", K3.Room(r)).transform;
    }

    /// <summary>
    /// This relies on the rig being child 0, which Npc creates first.
    /// </summary>
    static Transform Rig(Transform npc) { return npc.GetChild(0); }
    static SpriteRenderer Body(Transform npc) { return Rig(npc).Find("bodyBone/body").GetComponent<SpriteRenderer>(); }
    static Transform Arm(Transform npc, string side) { return Rig(npc).Find("bodyBone/arm" + side + "Bone/arm" + side); }

    static Component Prop(string name, Room room, Type type)
    {
        GameObject go = Kit.Obj(name, K3.Room(room));
        // Held and interactable props get a SpriteRenderer. Interactable ones also get a
        // BoxCollider2D.
        if (type == typeof(HeldObjectBehavior) || type == typeof(InteractableObjectBehavior)) go.AddComponent<SpriteRenderer>();
        if (type == typeof(InteractableObjectBehavior)) go.AddComponent<BoxCollider2D>();
        // The return value is the added component, or the transform when no type is given, so
        // callers can hand the result straight to Set.
        return type != null ? go.AddComponent(type) : go.transform;
    }

    static Transform JumpPath(string name)
    {
        GameObject go = Kit.Obj(name, K3.Room(Schoolyard));
        // Each jump path is an object in the Schoolyard carrying an Animation component.
        go.AddComponent<Animation>();
        return go.transform;
    }

    // The body parts a component's empty serialized fields name: a placeholder sprite, or a child renderer or particle system.
    internal static void Parts(MonoBehaviour c)
    {
        // This walks from the concrete class up to, but not including, MonoBehaviour. DeclaredOnly
        // makes each level list only its own fields, private ones included, so each field is
        // visited once.
        for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // A field is skipped if it already holds a Unity object that is not destroyed,
                // since the != uses Unity's null check. A private field is also skipped unless it
                // is marked [SerializeField].
                if (f.GetValue(c) as Object != null || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
                // A sprite is named after its field. Renderers and particle systems become
                // children named after the field, under the component's own object. For example,
                // an empty [SerializeField] SpriteRenderer hat gets a child "hat".
                if (f.FieldType == typeof(Sprite)) f.SetValue(c, new Sprite(f.Name));
                else if (f.FieldType == typeof(SpriteRenderer)) f.SetValue(c, Kit.Add<SpriteRenderer>(f.Name, c.transform));
                else if (f.FieldType == typeof(ParticleSystem)) f.SetValue(c, Kit.Add<ParticleSystem>(f.Name, c.transform));
            }
    }
}
