// Part of the "Kindergarten3" scene (see Kindergarten3Scene.cs): the player, its rig, start points and apple events.
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

public static class K3Player
{
    // Each period's start room (EnvironmentManager.GetStartRoom); None is study hall's start (RecessTime in the Library).
    static readonly Dictionary<TimePeriod, Room> startRooms = new Dictionary<TimePeriod, Room>
    {
        { TimePeriod.None, Room.Library }, { TimePeriod.BedroomTime, Room.Bedroom }, { TimePeriod.SchoolyardTime, Room.Schoolyard },
        { TimePeriod.MorningTime, Room.Classroom }, { TimePeriod.LunchTime, Room.Cafeteria }, { TimePeriod.RecessTime, Room.Playground },
        { TimePeriod.EndTime, Room.Schoolyard }, { TimePeriod.NuggetTime, Room.NuggetCave }, { TimePeriod.TrueEndTime, Room.Schoolyard },
    };

    static readonly string[] sprites =
    {
        "PlayerRoot/bodyBone/body", "PlayerRoot/bodyBone/armRightBone/armRight", "PlayerRoot/bodyBone/armLeftBone/armLeft",
        "PlayerRoot/headBone/head", "PlayerRoot/headBone/head/overlay",
    };

    // The particle systems by rig part: PlayerController's fields, and PlayerFoam (found by path).
    static readonly Dictionary<string, string> particles = new Dictionary<string, string>
    {
        { "PlayerRoot/headBone/head", "headBloodStream mowedBloodStream bloodExplosion monsterHeadBloodStream monsterBloodExplosion smallBloodStream PlayerFoam" },
        { "PlayerRoot/headBone", "neckBlood neckBloodBackwards neckBloodExplosion neckBloodExplosionBackwards neckSnapBloodExplosion chompBloodStream" },
        { "PlayerRoot/bodyBone/body", "gibbets gooCoreBlood cannonBloodStream cannonBloodExplosion fireFront fireBack" },
    };

    public static void Build()
    {
        // "Player", as the NPC scripts call it; the DialogueActor makes it the database actor "PlayerCharacter".
        GameObject player = Kit.Obj("Player");
        Transform t = player.transform;
        // The player has no prefab. Every part PlayerController needs is added below and handed
        // over by name.
        PlayerController pc = K3.Add<PlayerController>(player);
        player.AddComponent<PlayerInput>();
        player.AddComponent<DialogueActor>().actor = "PlayerCharacter";
        // When a conversation ends, the controller's EndConversation is called.
        player.AddComponent<DialogueSystemEvents>().conversationEvents.onConversationEnd.AddListener(_ => pc.EndConversation());

        Rigidbody2D body = player.AddComponent<Rigidbody2D>();
        // A gravity scale of 0 keeps the body from falling under 2D gravity, and frozen rotation
        // keeps it upright.
        body.gravityScale = 0f;
        body.freezeRotation = true;
        BoxCollider2D feet = player.AddComponent<BoxCollider2D>();
        // The small solid box is what the controller gets as its collider. The 0.2-radius trigger
        // below it is a separate reach area.
        feet.size = new Vector2(0.1f, 0.05f);
        CircleCollider2D reach = player.AddComponent<CircleCollider2D>();
        reach.radius = 0.2f;
        reach.isTrigger = true;
        ProximitySelector selector = player.AddComponent<ProximitySelector>();
        // The exclamation is set when the selector picks a usable and cleared when it drops one.
        selector.onSelectedUsable.AddListener(_ => pc.SetExclamation());
        selector.onDeselectedUsable.AddListener(_ => pc.UnsetExclamation());

        Animator animator = player.AddComponent<Animator>();
        player.AddComponent<AnimationEvents>().isPlayer = true;
        PlayerAnimationEvents animEvents = player.AddComponent<PlayerAnimationEvents>();
        Kit.Set(pc, "myRigidbody2D", body);
        Kit.Set(pc, "myCollider2D", feet);
        Kit.Set(pc, "selector", selector);
        Kit.Set(pc, "animator", animator);
        Kit.Set(pc, "sortingGroup", player.AddComponent<SortingGroup>());
        Kit.Set(pc, "shadow", Kit.Add<SpriteRenderer>("shadow", t).transform);

        foreach (string path in sprites)
        {
            Transform parent = t;
            foreach (string part in path.Split('/'))
                parent = parent.Find(part) ?? Kit.Obj(part, parent).transform;
            // The renderer goes on the last segment, with a sprite named "Player_" plus its name,
            // for example "Player_armRight".
            parent.gameObject.AddComponent<SpriteRenderer>().sprite = new Sprite("Player_" + parent.name);
        }
        Kit.Set(pc, "headSprite", t.Find("PlayerRoot/headBone/head").GetComponent<SpriteRenderer>());
        Kit.Set(pc, "overlay", t.Find("PlayerRoot/headBone/head/overlay").GetComponent<SpriteRenderer>());
        // This loop has to follow the sprite loop, because t.Find needs those rig paths.
        // "PlayerRoot/headBone" exists only as an intermediate segment made there.
        foreach (KeyValuePair<string, string> part in particles)
            foreach (string field in part.Value.Split(' '))
            {
                // CreatureAnimationEvents finds the head blood stream by this name.
                ParticleSystem ps = Kit.Add<ParticleSystem>(field == "headBloodStream" ? "PlayerHeadBloodStreamNew" : field, t.Find(part.Key));
                // PlayerFoam is created under the head, but it is not handed to the controller.
                if (field != "PlayerFoam") Kit.Set(pc, field, ps);
            }

        Kit.Set(pc, "monsterHead", new Sprite("MonsterHead"));
        Kit.Set(pc, "moveSpeed", 1f);
        Dictionary<TimePeriod, Transform> startPoints = new Dictionary<TimePeriod, Transform>();
        foreach (KeyValuePair<TimePeriod, Room> s in startRooms)
        {
            // Every period gets its own point at (0, -0.6) in its room. EndTime, SchoolyardTime
            // and TrueEndTime each get a separate point in the Schoolyard, such as
            // "StartPointEndTime".
            startPoints[s.Key] = Kit.Obj("StartPoint" + s.Key, K3.Room(s.Value)).transform;
            startPoints[s.Key].localPosition = new Vector3(0f, -0.6f, 0f);
        }
        Kit.Set(pc, "startPoints", startPoints);
        // Only the default end has an icon. The other two events pass a null icon.
        Kit.Set(pc, "defaultEnd", Event("DefaultEndEvent", pc.DefaultEnd, new Sprite("DefaultEndIcon")));
        Kit.Set(pc, "turnIntoMonster", Event("TurnIntoMonster", pc.StartTurnIntoMonster));
        Kit.Set(pc, "blueFlowerPoison", Event("BlueFlowerPoison", pc.PoisonByFlowers));

        Kit.Set(animEvents, "controller", pc);
        // Projectiles spawn from a point on the right arm.
        Kit.Set(animEvents, "projectileSpawnPoint", Kit.Obj("ProjectileSpawnPoint", t.Find("PlayerRoot/bodyBone/armRightBone/armRight")).transform);
        Transform projectile = Kit.Add<SpriteRenderer>("AntiGooProjectile").transform;
        // The projectile waits at y 20, far above the scene.
        projectile.position = new Vector3(0f, 20f, 0f);
        Kit.Set(animEvents, "antiGooProjectile", projectile);
        Kit.Set(animEvents, "antiGooParticles", Kit.Add<ParticleSystem>("AntiGooParticles"));

        // EnvironmentManager.ChangeRoomVent enables it when the player drops into the Classroom without the beanstalk.
        Kit.Add<SpriteMask>("PlayerVentMask", K3.Room(Room.Classroom)).enabled = false;
        // The head that GooCoreExplosion launches, parked off screen, and the spot where it lands.
        Rigidbody2D head = Kit.Add<Rigidbody2D>("PlayerHeadCoreExplosion");
        // The head is built with physics off and parked at y 20.
        head.simulated = false;
        head.gameObject.AddComponent<SpriteRenderer>();
        head.transform.position = new Vector3(0f, 20f, 0f);
        Kit.Obj("PlayerHeadCatcherCS");
    }

    // An AppleEvent whose general action (run in any room) calls the player's handler.
    static AppleEvent Event(string id, UnityAction action, Sprite icon = null)
    {
        // The inactive event is an empty UnityEvent. Only the general action carries the handler.
        AppleEvent e = new AppleEvent();
        UnityEvent general = new UnityEvent();
        general.AddListener(action);
        Kit.Set(e, "EventID", id);
        Kit.Set(e, "generalAction", general);
        Kit.Set(e, "inactiveEvent", new UnityEvent());
        Kit.Set(e, "inactiveIcon", icon);
        return e;
    }
}
