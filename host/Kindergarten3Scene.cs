// The "Kindergarten3" scene, where the day is played: the shared assets, the rooms, the camera, the managers and the
// dialogue UI; the player, the UI panels and the NPCs are built by K3Player, K3UI and K3Npcs.
using System;
using System.Collections.Generic;
using System.Reflection;
using Com.LuisPedroFonseca.ProCamera2D;
using Febucci.UI;
using Febucci.UI.Core;
using Febucci.UI.Effects;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Holds the scene's shared state in static fields: the assets, the rooms and the canvases. Build
/// fills them in, then the other builders read them through Room, Npcs, Canvas and Channel.
/// </summary>
public static class K3
{
    // The ScriptableObject assets that the scene references: loaded once, they keep their state across scene loads.
    static EnvironmentDataController edcAsset;
    /// <summary>
    /// Keyed by canonical channel name, after aliases are applied, so every field that means one
    /// channel gets one asset.
    /// </summary>
    static readonly Dictionary<string, VoidEventChannel> channels = new Dictionary<string, VoidEventChannel>();

    // Field names that mean the same channel asset.
    static readonly Dictionary<string, string> aliases = new Dictionary<string, string>
    {
        { "environmentFadeEnd", "environmentTransitionEnd" }, { "onRoomChange", "environmentTransitionEnd" },
        { "onPlayerStateUpdated", "playerStateUpdated" }, { "timePeriodChanged", "timePeriodUpdated" },
        { "timePeriodChange", "timePeriodUpdated" }, { "onWaitStart", "waitStarted" }, { "restartCalled", "callRestart" },
        { "deathChannel", "callDeath" }, { "runEndDay", "callEndDay" },
    };

    /// <summary>
    /// Passed with SoundNames to Kit.Sound at the start of Build.
    /// </summary>
    public static readonly string[] Music = { "TitleScreen", "KG1Title", "KG3ThemeNew", "LabTheme", "BedroomTheme", "BeastTheme", "FinalBossTheme", "ShakespeareTheme", "EndWorld" };

    public static EnvironmentDataController Edc
    {
        get
        {
            // Unity's overloaded == also treats a destroyed asset as null, so a destroyed asset is
            // made again.
            if (edcAsset == null)
            {
                // The channels are cleared first, so the new asset and every component wired
                // afterwards get fresh channels rather than stale ones.
                channels.Clear();
                edcAsset = ScriptableObject.CreateInstance<EnvironmentDataController>();
                // edcAsset is assigned before Wire, so an EnvironmentDataController field inside
                // the asset reads the existing instance and does not re-enter creation.
                Wire(edcAsset);
            }
            return edcAsset;
        }
    }

    public static VoidEventChannel Channel(string fieldName)
    {
        // Aliases map to one name: "onRoomChange" and "environmentFadeEnd" both become
        // "environmentTransitionEnd" and share one asset; names not in the table are used as they
        // stand.
        string name = aliases.TryGetValue(fieldName, out string a) ? a : fieldName;
        // The c == null test also catches a destroyed asset, which is then replaced.
        if (!channels.TryGetValue(name, out VoidEventChannel c) || c == null)
        {
            channels[name] = c = ScriptableObject.CreateInstance<VoidEventChannel>();
            // The asset is named after the canonical name, not the field name that asked for it.
            c.name = name;
        }
        return c;
    }

    // Points every empty EnvironmentDataController and VoidEventChannel field of a component or asset at the shared asset that its name means.
    public static void Wire(object target)
    {
        // The walk climbs base types one at a time because GetFields does not return private
        // fields declared on base classes; DeclaredOnly reads each field once, and it stops below
        // MonoBehaviour and ScriptableObject.
        for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Fields that already hold a live Unity object are left as they are; values that
                // are not Unity objects cast to null and fall through to the type checks.
                if (f.GetValue(target) as Object != null) continue;
                if (f.FieldType == typeof(VoidEventChannel)) f.SetValue(target, Channel(f.Name));
                else if (f.FieldType == typeof(EnvironmentDataController)) f.SetValue(target, Edc);
            }
    }

    // Adds a component whose shared assets are wired.
    public static T Add<T>(GameObject go) where T : Component
    {
        // When the GameObject is active, Unity runs Awake and OnEnable inside AddComponent, so
        // these see the fields before Wire fills them.
        T c = go.AddComponent<T>();
        Wire(c);
        return c;
    }

    public static T Add<T>(string name, Transform parent = null) where T : Component
    {
        return Add<T>(Kit.Obj(name, parent));
    }

    /// <summary>
    /// Filled by Build; Room and Npcs throw KeyNotFoundException for a room that Build did not
    /// create.
    /// </summary>
    static readonly Dictionary<Room, EnvironmentRoom> rooms = new Dictionary<Room, EnvironmentRoom>();
    public static Transform Canvas, DialogueCanvas;
    public static WaveBehavior wave;
    public static WiggleBehavior wiggle;

    public static Transform Room(Room r) { return rooms[r].transform; }
    public static Transform Npcs(Room r) { return rooms[r].GetNPCTransform(); }

    // Where each room is entered from: an AccessPoint in the room for each of these rooms (id 0), and the extra ones.
    static readonly Dictionary<Room, Room[]> doors = new Dictionary<Room, Room[]>
    {
        { global::Room.Bedroom, new Room[0] },
        { global::Room.Schoolyard, new[] { global::Room.Hallway, global::Room.Bedroom, global::Room.Playground } },
        { global::Room.Hallway, new[] { global::Room.Schoolyard, global::Room.Classroom, global::Room.EmptyClassroom, global::Room.Cafeteria, global::Room.Office, global::Room.Library, global::Room.Bathroom, global::Room.Playground, global::Room.Closet } },
        { global::Room.Classroom, new[] { global::Room.Hallway, global::Room.Lab } },
        { global::Room.EmptyClassroom, new[] { global::Room.Hallway, global::Room.Playground } },
        { global::Room.Cafeteria, new[] { global::Room.Hallway } },
        { global::Room.Library, new[] { global::Room.Hallway } },
        { global::Room.Office, new[] { global::Room.Hallway, global::Room.NurseOffice } },
        { global::Room.NurseOffice, new[] { global::Room.Office } },
        { global::Room.Bathroom, new[] { global::Room.Hallway } },
        { global::Room.Closet, new[] { global::Room.Hallway } },
        { global::Room.Playground, new[] { global::Room.Hallway, global::Room.Alcove, global::Room.EmptyClassroom, global::Room.RoofLeft, global::Room.NuggetCave } },
        { global::Room.Alcove, new[] { global::Room.Playground } },
        { global::Room.RoofLeft, new[] { global::Room.Playground, global::Room.RoofRight } },
        { global::Room.RoofRight, new[] { global::Room.RoofLeft } },
        { global::Room.Lab, new[] { global::Room.Classroom, global::Room.Lab2 } },
        { global::Room.Lab2, new[] { global::Room.Lab, global::Room.Lab3 } },
        { global::Room.Lab3, new[] { global::Room.Lab2 } },
        { global::Room.NuggetCave, new[] { global::Room.Playground } },
    };

    public static void Build()
    {
        // Reading Edc first makes the shared asset, and its channels, before any component is
        // wired.
        EnvironmentDataController edc = Edc;
        Kit.Add<EventSystem>("EventSystem");
        Kit.Sound(Music, SoundNames);
        wave = ScriptableObject.CreateInstance<WaveBehavior>();
        wiggle = ScriptableObject.CreateInstance<WiggleBehavior>();

        Camera cam = Kit.Add<Camera>("Main Camera");
        // An orthographic size of 1.5 shows 3 units of height; the boundaries clamp the camera
        // between y 1.275 and -1.51.
        cam.orthographicSize = 1.5f;
        cam.gameObject.AddComponent<ProCamera2D>();
        cam.gameObject.AddComponent<ProCamera2DShake>();
        ProCamera2DNumericBoundaries bounds = cam.gameObject.AddComponent<ProCamera2DNumericBoundaries>();
        bounds.TopBoundary = 1.275f;
        bounds.BottomBoundary = -1.51f;
        cam.gameObject.AddComponent<ProCamera2DTransitionsFX>();

        EnvironmentManager em = Add<EnvironmentManager>("EnvironmentManager");
        // The day starts at BedroomTime.
        em.startTime = TimePeriod.BedroomTime;
        Kit.Set(em, "triggerBoundaries", bounds);
        Kit.Set(em, "wave", wave);
        Kit.Set(em, "wiggle", wiggle);
        // Cleared so that a rebuild does not keep rooms from an earlier load.
        rooms.Clear();
        foreach (KeyValuePair<Room, Room[]> d in doors)
        {
            EnvironmentRoom room = Kit.Add<EnvironmentRoom>(d.Key.ToString(), em.transform);
            Kit.Set(room, "room", d.Key);
            Kit.Set(room, "npcs", Kit.Obj("NPCs", room.transform).transform);
            // One id-0 door per neighbour: Schoolyard gets FromHallway, FromBedroom and
            // FromPlayground.
            foreach (Room from in d.Value) Door(room, from, 0, false);
            rooms[d.Key] = room;
        }
        // The Bedroom has no neighbours, so its only door comes from Room.None.
        Door(rooms[global::Room.Bedroom], global::Room.None, 0, false);
        // Second doors use id 1 and get names with a " 1" suffix, such as "FromSchoolyard 1" in
        // the Hallway.
        Door(rooms[global::Room.Hallway], global::Room.Schoolyard, 1, false);
        Door(rooms[global::Room.Schoolyard], global::Room.Hallway, 1, false);
        Door(rooms[global::Room.RoofRight], global::Room.RoofLeft, 1, false);
        foreach (Room vent in new[] { global::Room.Classroom, global::Room.Office, global::Room.NurseOffice, global::Room.Bathroom, global::Room.Hallway })
            Door(rooms[vent], global::Room.None, 0, true);
        // The Classroom gets a second vent, named "Vent 1".
        Door(rooms[global::Room.Classroom], global::Room.None, 1, true);
        VentOpener ventOpener = Kit.Add<VentOpener>("VentOpener");
        Room[] ventRooms = { global::Room.Bathroom, global::Room.Classroom, global::Room.Cafeteria, global::Room.Library, global::Room.NurseOffice, global::Room.Closet };
        // The vent names come from the enum names: "BathroomVent", "ClassroomVent" and so on, each
        // with the "VentOpen" alternate sprite.
        Kit.Set(ventOpener, "vents", Array.ConvertAll(ventRooms, r => Interactable(r + "Vent", rooms[r].transform, "VentOpen")));
        GameObject pathFinding = Kit.Obj("PathFinding", em.transform);
        Grid grid = pathFinding.AddComponent<Grid>();
        // The path grid covers 6 by 3.2 world units, with nodes of radius 0.05.
        grid.gridWorldSize = new Vector2(6f, 3.2f);
        grid.nodeRadius = 0.05f;
        em.pathFinder = pathFinding.AddComponent<PathFinding>();

        NPCManager npcManager = Add<NPCManager>("NPCManager");
        Kit.Set(npcManager, "overlays", Overlays());

        // The order matters: K3PropsC and K3Puzzles find the Player, the NPCs and K3.Canvas, so
        // the dialogue, player, UI and NPC builders run first.
        BuildDialogue();
        K3Player.Build();
        K3UI.Build();
        K3Npcs.Build();
        K3PropsA.Build();
        K3PropsB.Build();
        K3PropsC.Build();
        K3Puzzles.Build();
        K3Creatures.Build();
    }

    static void Door(EnvironmentRoom room, Room from, int id, bool vent)
    {
        // The name is "Vent" or "From" plus the room, with " id" added when id > 0, as in "Vent 1"
        // or "FromRoofLeft 1".
        AccessPoint a = Kit.Add<AccessPoint>((vent ? "Vent" : "From" + from) + (id > 0 ? " " + id : ""), room.transform);
        a.fromRoom = from;
        a.accessID = id;
        a.fromVent = vent;
        // Vents sit at x 0; other doors sit at -2 plus 0.2 per enum value of the source room, all
        // at y -0.5.
        a.transform.localPosition = new Vector3(vent ? 0f : -2f + (int)from * 0.2f, -0.5f, 0f);
    }

    // A prop that the player can use and the code shows, hides or changes (InteractableObjectBehavior), with its alternate sprites.
    public static InteractableObjectBehavior Interactable(string name, Transform parent, params string[] sprites)
    {
        InteractableObjectBehavior o = Add<InteractableObjectBehavior>(name, parent);
        o.gameObject.AddComponent<SpriteRenderer>();
        o.gameObject.AddComponent<BoxCollider2D>();
        // No DialogueSystemTrigger is added here, so this relies on one already being on the
        // object after InteractableObjectBehavior is added; its conversation takes the object's
        // name.
        o.GetComponent<DialogueSystemTrigger>().conversation = name;
        // With no sprite names, params gives an empty array, so alternateSprites is empty rather
        // than null.
        Kit.Set(o, "alternateSprites", Array.ConvertAll(sprites, s => new Sprite(s)));
        return o;
    }

    static OverlaySO[] Overlays()
    {
        List<OverlaySO> list = new List<OverlaySO>();
        // The order of these names sets the order of the overlay array handed to the NPCManager.
        foreach (string name in new[] { "None", "Bandage", "Crown", "Gash", "Lion", "Scarecrow", "TinMan", "TinManHeart" })
        {
            OverlaySO o = ScriptableObject.CreateInstance<OverlaySO>();
            Kit.Set(o, "overlayName", name);
            Kit.Set(o, "overlaySprite", new Sprite(name));
            list.Add(o);
        }
        return list.ToArray();
    }

    // The Dialogue Manager with the Kindergarten dialogue UI: subtitle panel, portrait, continue button, response menu.
    static void BuildDialogue()
    {
        DialogueSystemController dm = Kit.Add<DialogueSystemController>("Dialogue Manager");
        dm.initialDatabase = DialogueDatabase.Load("DialogueDatabase.json");
        // The manager is not kept across loads, and more than one instance is allowed, so it
        // belongs to this scene.
        dm.dontDestroyOnLoad = false;
        dm.allowOnlyOneInstance = false;
        dm.gameObject.AddComponent<SaveSystem>();
        // K3.Add wires the conversation control's shared channels before its panels are set below.
        KindergartenConversationControl kcc = Add<KindergartenConversationControl>(dm.gameObject);
        Transform canvas = DialogueCanvas = Kit.Add<Canvas>("DialogueCanvas", dm.transform).transform;
        StandardDialogueUI ui = Kit.Add<StandardDialogueUI>("KindergartenDialogueUI", canvas);

        StandardUISubtitlePanel subtitle = Kit.Obj("SubtitlePanel", ui.transform, false).AddComponent<StandardUISubtitlePanel>();
        GameObject panelImage = Kit.Obj("Panel", subtitle.transform);
        panelImage.AddComponent<Image>();
        subtitle.panel = panelImage.GetComponent<RectTransform>();
        subtitle.subtitleText = Kit.Text("SubtitleText", panelImage.transform);
        subtitle.subtitleText.gameObject.AddComponent<TextAnimator_TMP>();
        subtitle.subtitleText.gameObject.AddComponent<TypewriterCore>();
        subtitle.portraitName = Kit.Text("PortraitName", panelImage.transform);

        KindergartenContinueButton cont = Add<KindergartenContinueButton>(Kit.Button("ContinueButton", panelImage.transform, null).gameObject);
        // A click on the continue button calls OnFastForward, and the button drives the subtitle's
        // typewriter.
        cont.GetComponent<Button>().onClick.AddListener(cont.OnFastForward);
        cont.textAnimatorPlayer = subtitle.subtitleText.GetComponent<TypewriterCore>();
        subtitle.continueButton = cont.GetComponent<Button>();

        PortraitController portrait = Add<PortraitController>("Portrait", ui.transform);
        Kit.Set(portrait, "portrait", portrait.gameObject.AddComponent<Image>());
        Kit.Set(portrait, "overlayImage", Kit.Add<Image>("Overlay", portrait.transform));
        Kit.Set(portrait, "mText", subtitle.subtitleText.GetComponent<TextAnimator_TMP>());
        Kit.Set(portrait, "animator", portrait.gameObject.AddComponent<Animator>());

        KindergartenMenuPanel menu = Kit.Obj("MenuPanel", ui.transform, false).AddComponent<KindergartenMenuPanel>();
        menu.gameObject.AddComponent<CanvasGroup>();
        ItemSpriteArray itemSprites = ScriptableObject.CreateInstance<ItemSpriteArray>();
        List<StandardUIResponseButton> buttons = new List<StandardUIResponseButton>();
        // Four response buttons, all sharing one ItemSpriteArray and the same conversation
        // control.
        for (int i = 0; i < 4; i++)
        {
            Button b = Kit.Button("Response" + (i + 1), menu.transform, null);
            KindergartenResponseButton r = Add<KindergartenResponseButton>(b.gameObject);
            r.button = b;
            r.label = Kit.Text("Label", b.transform);
            b.onClick.AddListener(r.OnClick);
            Kit.Set(r, "AppleIcon", Kit.Add<Image>("AppleIcon", b.transform));
            Kit.Set(r, "ItemIcon", Kit.Add<Image>("ItemIcon", b.transform));
            Kit.Set(r, "itemSprites", itemSprites);
            Kit.Set(r, "kcc", kcc);
            buttons.Add(r);
        }
        menu.buttons = buttons.ToArray();

        ui.defaultNPCSubtitlePanel = subtitle;
        ui.defaultMenuPanel = menu;
        Kit.Set(kcc, "kindergartenContinueButton", cont);
        Kit.Set(kcc, "portraitController", portrait);
        Kit.Set(kcc, "subtitlePanel", subtitle);

        // The exclamation is built at the scene's root, outside the dialogue canvas.
        GameObject exclamation = Kit.Obj("Exclamation");
        ExclamationController ec = exclamation.AddComponent<ExclamationController>();
        Animation anim = exclamation.AddComponent<Animation>();
        Kit.Set(ec, "myAnimation", anim);
        Kit.Add<SpriteRenderer>("ExclamationSprite", exclamation.transform);
        exclamation.AddComponent<ExclamationRemover>();
    }

    /// <summary>
    /// Given to Kit.Sound with Music at the start of Build.
    /// </summary>
    static readonly string[] SoundNames =
    {
        "AntiGooLaserFire", "AntiGooTankStream", "AxeDrag", "AxeDragShort", "BallistaFire", "BallistaHit", "Bang", "BasicHit", "Beep",
        "BeepBoopCrash", "BeepBoopHitByRock", "BeepBoopHover2", "BeepBoopLaser", "Bell", "Bird", "Boing", "BreakChain", "Bubbling",
        "CannonExplosion", "CannonFire", "ComputerClear", "ComputerSubmit", "ConcreteThud", "CreatureEating", "DistantExplosion",
        "DogBark", "DogHowl", "DogHurt", "DoorBreak", "DoorBreak2", "DoorUnlock", "DuckBlue", "DuckRed", "DuckYellow", "Electrocution",
        "EndSprayLoop", "EndWorld", "FelixDropOff", "Fire", "FireLoop", "FishFlop", "FlareLight", "GateOpen", "GatorBite", "GatorBite2",
        "GooCoreCharge", "GoreSplat", "GoreSplat1", "GoreSplat2", "GoreSplat3", "GoreSplat4", "GunImpact", "HayStep", "HeartBeat",
        "HelicopterDoorOpen", "HelicopterExplosion", "HelicopterLoop", "Intercom", "KaijuStep", "KevinGateOpen", "KevinNoise",
        "KevinWakeUp", "KeyboardType", "LabAlarm", "LaserOff", "LegBreak", "LindaBell", "LindaChargeLoop", "LindaGong", "LindaGrowl",
        "LindaKaijuDeath", "LindaLaserCharge", "LindaLaserLoop", "LockdownClassroomDoor", "MagnetSwitch", "MetalDoorBang",
        "MeteorWhoosh", "MissileLaunch", "MonsterRoarLab2", "MonsterTransformGroan", "MontyArms", "NuggetRoar", "PhoneDial",
        "PhoneHangUp", "PhoneRing", "PlantEat", "PlantMonsterGrowl", "PlantMonsterGrowl2", "PlantPop", "PlantRip", "PlayerSplit",
        "PowerDown", "PowerUp", "RabbitBite", "RabbitChew", "RabbitDeath", "RegisHurt", "RegisHurtLaser", "RegisRoar1",
        "ReversionActivate", "ReversionTubeOpen", "RevertKevin", "Rumble", "Sand", "Shatter", "Shower", "Shred", "SinkWater", "Sizzle",
        "SlideBeep", "SlideScan", "SlowMoEnd", "SlowMoStart", "SmallShatter", "Snap", "Spit", "Splash", "SpotLightStart", "StartCar",
        "SubtleHit", "SuckedUp", "SuctionShort", "Thud", "ToiletFlush", "TrapClose", "TrapDoorMonster", "TrapDoorOpen", "TubeOpen",
        "VentOpen", "WindowThud", "Yay",
    };
}
