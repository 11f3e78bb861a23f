/*
 * Runs a scripted NPC dog: its sprites, animator state, position, facing and the story sequences
 * it drives. Whenever the time-period event channel fires, ResetBooboo cancels any running
 * sequence, restores the default look and places the dog for the current time period and quest
 * states. Movement goes through WalkStraightLine, a linear DOTween move, or WalkToPoint, which
 * follows an EnvironmentManager path and falls back to a straight line. Both set the animator's
 * IsMoving bool, clear it when the move ends and then run the caller's callback. Timed sequences
 * wrap their pauses in environmentDataController.AddWait and RemoveWait, and facing changes are
 * dropped while lockDirection is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine.Rendering;

public class BoobooBehavior : MonoBehaviour
{
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private Transform shadow;
    [SerializeField]
    private EnvironmentDataController environmentDataController;
    [SerializeField]
    private GooDogAnimationEvents animEvents;
    [SerializeField]
    private VoidEventChannel timePeriodUpdated;

    [SerializeField]
    private Sprite defaultBodySprite;
    [SerializeField]
    private Sprite shotBodySprite;
    [SerializeField]
    private Sprite curedBodySprite;
    [SerializeField]
    private SpriteRenderer bodySpriteRenderer;
    [SerializeField]
    private SpriteRenderer curedGlow;

    /// <summary>
    /// While true, every SetDirection call is ignored and the facing stays fixed. DragAlice sets it
    /// for the whole drag and clears it in its last callback, and ResetBooboo also clears it.
    /// </summary>
    private bool lockDirection = false;

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable means the reset only runs while the
    /// component is active.
    /// </summary>
    private void OnEnable()
    {
        timePeriodUpdated.OnEventRaised += ResetBooboo;
    }
    private void OnDisable()
    {
        timePeriodUpdated.OnEventRaised -= ResetBooboo;
    }

    private void ResetBooboo()
    {
        // Cancels delayed triggers and coroutine sequences before repositioning, so none of them
        // fires later and moves or animates the dog again. DOKill(false) kills running tweens
        // without completing them, so their OnComplete callbacks do not run either.
        StopAllCoroutines();
        lockDirection = false;
        transform.DOKill(false);
        SetAnimatorBool("BiteLoop", false);
        SetOverrideWalk(false);
        // Layer 1 is turned back on because RunOver sets its weight to 0.
        animator.SetLayerWeight(1, 1);
        SetShotBody(false);
        // This runs after lockDirection is cleared, so the face-right reset is not ignored.
        SetDirection(true);
        curedGlow.enabled = false;
        SetMaskInteraction(false);

        // Placement: RecessTime with AliceLunch succeeded goes to the playground tree. EndTime
        // leaves the dog where it is. LunchTime with FinalMorningTime succeeded goes to the
        // playground drag spot. Every other case goes to the office. For example, RecessTime
        // without AliceLunch succeeded is neither EndTime nor LunchTime, so the dog ends up in the
        // office.
        if (environmentDataController.GetCurrentTime() == TimePeriod.RecessTime && QuestLog.GetQuestState("AliceLunch") == QuestState.Success)
        {
            ResetRecess();
        }
        else if (environmentDataController.GetCurrentTime() != TimePeriod.EndTime)
        {
            if (environmentDataController.GetCurrentTime() == TimePeriod.LunchTime && QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
            {
                ResetRecessFinal();
            }
            else
            {
                ResetOffice();
            }
        }
    }
    /// <summary>
    /// The shot sprite stays until ResetBooboo passes false here. GetCured sets its sprite directly
    /// instead of going through this method.
    /// </summary>
    private void SetShotBody(bool shot)
    {
        if (shot == false )
        {
            bodySpriteRenderer.sprite = defaultBodySprite;
            return;
        }
        bodySpriteRenderer.sprite = shotBodySprite;
    }
    private void ResetOffice()
    {
        // Sorting order -9 draws the dog's group under groups with a higher order in the office.
        EnvironmentManager.Instance.MoveNPCToRoom(transform, Room.Office, new Vector3(-2.376f, 0));
        SetAnimatorTrigger("Idle");
        SetSortingGroup(-9);
        SetAnimatorBool("SwipeLoop", false);
        SetAnimatorTrigger("Head_Default");
    }
    /// <summary>
    /// (1.78, -0.1) is the same point ReturnToTree walks to, so calling this at the end of that
    /// walk places the dog where it already stands.
    /// </summary>
    public void ResetRecess()
    {
        EnvironmentManager.Instance.MoveNPCToRoom(transform, Room.Playground, new Vector3(1.78f, -0.1f));
        SetSortingGroup(0);
        SetAnimatorBool("SwipeLoop", true);
        SetAnimatorTrigger("Swipe");
        SetAnimatorTrigger("Head_Default");
    }
    private void ResetRecessFinal()
    {
        EnvironmentManager.Instance.MoveNPCToRoom(transform, Room.Playground, new Vector3(1.319f, -0.462f));
        SetSortingGroup(0);
        SetAnimatorTrigger("Drag");
    }
    private void SetPosition(Vector2 position)
    {
        transform.position = position;
    }
    public void SetSortingGroup(int sortingOrder)
    {
        GetComponent<SortingGroup>().sortingOrder = sortingOrder;
    }
    /// <summary>
    /// Only the exact strings "true" and "True" mean face right. Any other text, including "TRUE"
    /// or null, means face left.
    /// </summary>
    private void SetDirection(string faceRight)
    {
        SetDirection(faceRight == "true" || faceRight == "True");
    }
    public void SetDirection(bool faceRight)
    {
        if (!lockDirection)
        {
            // Flipping the sign of the x scale mirrors every child as well, such as the shadow and
            // body sprites. It also forces the y and z scale to 1.
            transform.localScale = new Vector3(faceRight ? 1 : -1, 1, 1);
        }
    }
    public void SetAnimatorBool(string parameter, bool value)
    {
        animator.SetBool(parameter, value);
    }
    public void SetAnimatorTrigger(string trigger)
    {
        animator.SetTrigger(trigger);
    }
    /// <summary>
    /// Facing changes only when x differs, so a purely vertical move keeps the current facing. A
    /// duration of zero or less becomes the distance, which gives one unit per second: from (0,0)
    /// to (3,4) takes 5 s. del is added after the built-in completion callback, so IsMoving is
    /// already false when del runs.
    /// </summary>
    public void WalkStraightLine(Vector2 destination, float duration = 0, TweenCallback del = null)
    {
        if (transform.position.x != destination.x)
        {
            SetDirection(transform.position.x < destination.x);
        }

        if (duration <= 0)
        {
            duration = Vector3.Distance(destination, transform.position);
        }
        animator.SetBool("IsMoving", true);
        transform.DOMove(destination, duration).SetEase(Ease.Linear).OnComplete(() =>
        {
            animator.SetBool("IsMoving", false);
        }).onComplete += del;
    }
    /// <summary>
    /// The path starts at the shadow's position, not at the transform's. A duration of 0 becomes
    /// 0.075 s per path point and -1 becomes 0.1 s per point, so a 40-point path takes 3 s or 4 s.
    /// Any other value is used as given. On the straight-line fallback the duration is passed on
    /// unchanged, so 0 or -1 becomes distance-based there.
    /// </summary>
    public void WalkToPoint(Vector3 destination, float duration, bool setPlayerState, TweenCallback callback, bool nearPoint = false)
    {
        FindObjectOfType<Com.LuisPedroFonseca.ProCamera2D.ProCamera2D>().AddCameraTarget(transform);

        Vector3[] path = EnvironmentManager.Instance.GetPath(shadow.transform.position, destination, nearPoint);
        if (path == null)
        {
            print("no path found. walking straight line");
            WalkStraightLine(destination, duration, callback);
            return;
        }
        if (duration == 0)
        {
            duration = path.Length * 0.075f;
        }
        if (duration == -1)
        {
            duration = path.Length * 0.1f;
        }
        SetAnimatorBool("IsMoving", true);
        transform.DOPath(path, duration).SetEase(Ease.Linear).OnWaypointChange((i) =>
        {
            // The index reported is the waypoint just reached. The bound check stops indexing past
            // the last point before facing is set toward it.
            if (i < path.Length)
            {
                SetDirection(this.transform.localPosition.x < path[i].x);
            }
        }).OnComplete(() => { SetAnimatorBool("IsMoving", false); }).onComplete += callback;
    }
    /// <summary>
    /// True when EnvironmentManager finds a path from the shadow to the destination. KillPlayer
    /// uses this to pick a side of the player the dog can reach.
    /// </summary>
    public bool CheckPath(Vector3 destination)
    {
        return EnvironmentManager.Instance.GetPath(shadow.transform.position, destination) != null;
    }
    public void EnterRoomFromAccessPoint(Room toRoom, Room fromRoom)
    {
        EnvironmentManager.Instance.MoveNPCToRoom(transform, toRoom, EnvironmentManager.Instance.GetRoom(toRoom).GetPlayerStartPoint(fromRoom).position);
    }
    /// <summary>
    /// Maps the room the player is in to the neighbouring room whose entry start point the dog
    /// appears at. Rooms not listed give Room.None. For example, in the Library the dog appears at
    /// the start point used when arriving from the Cafeteria.
    /// </summary>
    private Room GetEnterRoom()
    {
        switch (environmentDataController.GetCurrentRoom().GetRoom())
        {
            case Room.Schoolyard:
                return Room.Hallway;
            case Room.Hallway:
                return Room.Playground;
            case Room.EmptyClassroom:
                return Room.Hallway;
            case Room.Cafeteria:
                return Room.Hallway;
            case Room.Classroom:
                return Room.Hallway;
            case Room.RoofRight:
                return Room.Classroom;
            case Room.Library:
                return Room.Cafeteria;
            case Room.Closet:
                return Room.Cafeteria;
            case Room.Office:
                return Room.Hallway;
            case Room.Bathroom:
                return Room.Hallway;
            default:
                return Room.None;
        }
    }
    /// <summary>
    /// Marks the player dead at once, points the camera at the dog, then WaitHowlKill howls after 1
    /// s and starts the kill 1.5 s later with "BoobooSniff".
    /// </summary>
    public void EnterRoomToKillPlayer()
    {
        SetAnimatorTrigger("Idle");
        SetAnimatorTrigger("Head_Default");
        EnterRoomFromAccessPoint(EnvironmentManager.Instance.GetCurrentRoom(), GetEnterRoom());
        FacePlayer();
        environmentDataController.SetPlayerState(PlayerState.Dead, false);
        NPCManager.Instance.SetCameraToTransform(transform);
        StartCoroutine(WaitHowlKill());
    }
    public void EnterHallwayToKill()
    {
        SetAnimatorTrigger("Idle");
        SetAnimatorTrigger("Head_Default");
        EnterRoomFromAccessPoint(Room.Hallway, Room.Office);
        FacePlayer();
        environmentDataController.SetPlayerState(PlayerState.Dead, false);
        NPCManager.Instance.SetCameraToTransform(transform);
        StartCoroutine(WaitHowlKill("BoobooHallway"));
    }
    /// <summary>
    /// Same timing as the parameterless version: a 1 s pause, the howl, a 1.5 s pause, then
    /// KillPlayer with "BoobooHallway" as the death message.
    /// </summary>
    private IEnumerator WaitHowlKill(string dm)
    {
        yield return new WaitForSeconds(1f);
        SetAnimatorTrigger("Howl");
        yield return new WaitForSeconds(1.5f);
        KillPlayer("BoobooHallway");
    }
    private IEnumerator WaitHowlKill()
    {
        yield return new WaitForSeconds(1f);
        SetAnimatorTrigger("Howl");
        yield return new WaitForSeconds(1.5f);
        KillPlayer("BoobooSniff");
    }
    /// <summary>
    /// The approach point is 0.3 to the player's dog-facing side and 0.1 up. When the player is
    /// right of the dog it is (-0.3, 0.1) from the player. If no path reaches that point it moves
    /// 0.6 away, to +0.3, the player's far side. The target and death message are stored on
    /// animEvents before the walk, and on arrival both characters face each other and the bite
    /// triggers 1.5 s later.
    /// </summary>
    public void KillPlayer(string dm)
    {
        PlayerController pc = NPCManager.Instance.GetPlayerController();
        bool isRight = pc.transform.position.x > transform.position.x;
        // Offsets are local defaults; the isRight test below picks the mirrored one.
        Vector3 side = new Vector3(-0.3f, 0.1f);
        if (!isRight)
        {
            side = new Vector3(0.3f, 0.1f);
        }
        if (dm == "BoobooFort")
        {
            SetSortingGroup(1);
        }
        animEvents.SetTarget("Player");
        animEvents.SetDeathMessage(dm);
        pc.SetAnimatorBool("IsMoving", false);
        SetAnimatorTrigger("Head_Default");
        SetAnimatorBool("BiteLoop", false);
        Vector3 endPoint = NPCManager.Instance.GetPlayerPosition() + side;
        environmentDataController.SetPlayerState(PlayerState.Dead, false);
        if (!CheckPath(endPoint))
        {
            if (isRight)
            {
                endPoint += new Vector3(0.6f, 0);
            }
            else
            {
                endPoint -= new Vector3(0.6f, 0);
            }
        }
        // A duration of -1 selects the slower rate of 0.1 s per path point.
        WalkToPoint(endPoint, -1, false, () =>
        {
            pc.FaceTransform(transform);
            FacePlayer();
            DelayAnim("Bite", 1.5f);
        });
    }

    private void FacePlayer()
    {
        SetDirection(NPCManager.Instance.GetPlayerController().transform.position.x > transform.position.x);
    }

    /// <summary>
    /// The wait added here is removed only in the arrival callback, after Regis's interaction has
    /// been scheduled and the camera moved to Alice.
    /// </summary>
    public void WalkToAlice()
    {
        environmentDataController.AddWait();
        Vector3 endPoint = NPCManager.Instance.GetNPC("Alice").transform.position + new Vector3(-0.3f, 0.1f);
        animEvents.SetTarget("Alice");
        WalkToPoint(endPoint, 0, false, () =>
        {
            NPCManager.Instance.GetNPC("Regis").DelayStartInteract(0.5f, "What");
            NPCManager.Instance.SetCameraToNPC("Alice");
            environmentDataController.RemoveWait();
        });
    }

    private void SetOverrideWalk(bool overrideWalk)
    {
        animator.SetBool("OverrideWalk", overrideWalk);
    }

    /// <summary>
    /// Alice is parented to the dog so she rides along with its tweens. Masking keeps the dog's
    /// sprites visible only inside a sprite mask. lockDirection stays set through both legs, 4 s to
    /// x -1.845 and then 2 s to x -2.626, so the facing calls inside WalkStraightLine and the
    /// SetDirection(true) lines have no effect. The lock lifts only when the second leg ends, and
    /// the coroutine itself finishes after one frame while the tweens carry on.
    /// </summary>
    private IEnumerator DragAlice()
    {
        lockDirection = true;
        environmentDataController.AddWait();
        SetOverrideWalk(true);
        SetAnimatorTrigger("Drag");
        NPCManager.Instance.GetNPC("Alice").transform.SetParent(transform);
        NPCManager.Instance.GetNPC("Alice").SetCameraToSelf();
        SetMaskInteraction(true);
        WalkStraightLine(new Vector3(-1.845f, 0), 4, () =>
        {
            WalkStraightLine(new Vector2(-2.626f, 0), 2, () =>
            {
                NPCManager.Instance.GetNPC("Alice").FireDialogue("Aah");
                lockDirection = false;
                environmentDataController.RemoveWait();
            });
            SetDirection(true);
        });
        SetDirection(true);
        yield return null;
    }

    /// <summary>
    /// The object named ExclamationSprite is skipped, so it keeps drawing outside any mask.
    /// </summary>
    private void SetMaskInteraction(bool masked)
    {
        foreach (SpriteRenderer spriteRenderer in gameObject.GetComponentsInChildren<SpriteRenderer>())
        {
            if (spriteRenderer.transform.name != "ExclamationSprite")
            {
                if (masked)
                {
                    spriteRenderer.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
                }
                else
                {
                    spriteRenderer.maskInteraction = SpriteMaskInteraction.None;
                }
            }
        }
    }

    public void HitByRockKillAustin()
    {
        StartCoroutine(WalkToAustin());
    }

    /// <summary>
    /// After a 1 s pause the dog walks for 2 s to 0.3 right of Austin. SetDirection(false) straight
    /// after starting the walk overrides WalkStraightLine's own facing, so the dog faces left, and
    /// the callback repeats it on arrival.
    /// </summary>
    private IEnumerator WalkToAustin()
    {
        SetAnimatorTrigger("Rock");
        SFXManager.instance.PlayEnvironmentSFX("DogHurt");
        environmentDataController.AddWait();
        yield return new WaitForSeconds(1f);
        NPCManager.Instance.SetCameraToTransform(transform);
        Vector3 endPoint = NPCManager.Instance.GetNPC("Austin").transform.position + new Vector3(0.3f, 0.1f);
        animEvents.SetTarget("Austin");
        WalkStraightLine(endPoint, 2, () =>
        {
            NPCManager.Instance.GetNPC("Austin").SetPortraitIndex(2);
            NPCManager.Instance.GetNPC("Austin").DelayStartInteract(0.5f, "Nice");
            NPCManager.Instance.SetCameraToNPC("Austin");
            environmentDataController.RemoveWait();
            SetDirection(false);
        });
        SetDirection(false);
    }

    /// <summary>
    /// The wait spans the 2 s walk back. The callback then calls ResetRecess, which restarts the
    /// swipe loop at the same spot, and locks Austin's facing before his dialogue.
    /// </summary>
    private void ReturnToTree()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector3(1.78f, -0.1f), 2, () =>
        {
            ResetRecess();
            environmentDataController.RemoveWait();
            NPCManager.Instance.GetNPC("Austin").SetLockDirection(true);
            NPCManager.Instance.GetNPC("Austin").FireDialogue("Brother");
        });
        SetDirection(true);
    }

    /// <summary>
    /// The bite fires at 0.5 s and Regis reacts at 1.5 s, both counted from this call.
    /// </summary>
    private void StartBite()
    {
        DelayAnim("Bite", 0.5f);
        NPCManager.Instance.GetNPC("Regis").DelayStartInteract(1.5f, "HelpMe");
    }

    private void DelayAnim(string anim, float delay)
    {
        StartCoroutine(DelayAnimCoroutine(anim, delay));
    }
    private IEnumerator DelayAnimCoroutine(string anim, float delay)
    {
        yield return new WaitForSeconds(delay);
        SetAnimatorTrigger(anim);
    }

    /// <summary>
    /// After FinalMorningTime succeeds, Nugget walks over, the CureGunPG sprite (found by name) is
    /// hidden and Nugget's interaction starts, all inside a wait bracket. Otherwise Regis's
    /// interaction only starts after 3 s.
    /// </summary>
    private void ShockBooboo()
    {
        SetAnimatorTrigger("Electrocute");
        SetAnimatorTrigger("ElectrocuteHead");
        SFXManager.instance.PlayEnvironmentSFX("Electrocution");
        SFXManager.instance.PlayEnvironmentSFX("DogHowl");
        if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
        {
            environmentDataController.AddWait();
            NPCBehavior nug = NPCManager.Instance.GetNPC("Nugget");
            nug.SetAnimatorTrigger("Idle");
            nug.SetWalkDelay(1);
            nug.WalkStraightLine(new Vector3(2.065f, -0.572f), 0, () =>
            {
                GameObject.Find("CureGunPG").GetComponent<SpriteRenderer>().enabled = false;
                nug.SetDirection(false);
                nug.SetAnimatorTrigger("TakeGunOut");
                nug.DelayStartInteract(0.5f, "FreesYou");
                environmentDataController.RemoveWait();
            });
        }
        else
        {
            NPCManager.Instance.GetNPC("Regis").DelayStartInteract(3f, "TheMeaning");
        }
    }

    private void GetUpBooboo()
    {
        SetAnimatorTrigger("Idle");
        DelayAnim("Howl", 1);
        StartCoroutine(LeaveOffice());
    }

    /// <summary>
    /// Regis's line is scheduled 4.5 s out. The walk starts at 2 s, and ResetRecess moves the dog
    /// to the playground 2 s after the walk starts, whether or not the walk has ended.
    /// </summary>
    private IEnumerator LeaveOffice()
    {
        NPCManager.Instance.GetNPC("Regis").DelayStartInteract(4.5f, "StupidDog");
        yield return new WaitForSeconds(2f);

        WalkStraightLine(new Vector3(0.305f, 0.053f), 0, () =>
        {
            animEvents.SetTarget("Door");
            SetAnimatorTrigger("Swipe");
        });
        yield return new WaitForSeconds(2f);
        ResetRecess();
    }

    /// <summary>
    /// Clearing SwipeLoop stops the swipe animation from repeating so the Arrow trigger can play.
    /// </summary>
    public void GetShot()
    {
        SetShotBody(true);
        SFXManager.instance.PlayEnvironmentSFX("DogHurt");
        SetAnimatorBool("SwipeLoop", false);
        SetAnimatorTrigger("Arrow");
    }

    private void AddCameraTarget()
    {
        print("target added");
        NPCManager.Instance.SetCameraToTransform(transform);
    }

    public void HitByRock2()
    {
        StartCoroutine(HitByRock2Coroutine());
    }
    /// <summary>
    /// The wait covers the 1 s stagger and the 2 s walk, and ends once the swipe loop is back on
    /// and the dog faces right.
    /// </summary>
    private IEnumerator HitByRock2Coroutine()
    {
        environmentDataController.AddWait();
        SetAnimatorTrigger("Rock");
        SetAnimatorBool("BiteLoop", false);
        SFXManager.instance.PlayEnvironmentSFX("BasicHit");
        SFXManager.instance.PlayEnvironmentSFX("DogHurt");
        yield return new WaitForSeconds(1);
        WalkStraightLine(new Vector2(0.273f, -0.983f), 2, () =>
        {
            SetAnimatorTrigger("Swipe");
            SetAnimatorBool("SwipeLoop", true);
            SetDirection(true);
            environmentDataController.RemoveWait();
        });
    }

    private void EatAustin()
    {
        DelayAnim("Bite", 0.5f);
        NPCManager.Instance.GetNPC("Austin").DelayStartInteract(2f, "BadDog");
    }

    /// <summary>
    /// Dropping layer 1's weight to 0 turns that layer off, and sorting order -1 places the dog
    /// under order-0 groups. ResetBooboo restores the layer weight.
    /// </summary>
    public void RunOver()
    {
        SetAnimatorTrigger("RunOver");
        animator.SetLayerWeight(1, 0);
        SetSortingGroup(-1);
    }

    /// <summary>
    /// The shadow's sprite is hidden here, and Austin's interaction starts after 2 s.
    /// </summary>
    public void JumpAtAustin()
    {
        SetAnimatorTrigger("JumpAustin");
        shadow.GetComponent<SpriteRenderer>().enabled = false;
        NPCManager.Instance.GetNPC("Austin").DelayStartInteract(2f, "BadDog2");
    }

    /// <summary>
    /// The glow stays on until ResetBooboo disables it. The barks are queued 1 s and 1.5 s after
    /// this call.
    /// </summary>
    public void GetCured()
    {
        bodySpriteRenderer.sprite = curedBodySprite;
        animator.SetBool("IsCured", true);
        animator.SetTrigger("Rock");

        SFXManager.instance.PlayEnvironmentSFX("DogHurt");
        SFXManager.instance.DelayEnvironmentSFX("DogBark", 1);
        SFXManager.instance.DelayEnvironmentSFX("DogBark", 1.5f);

        curedGlow.enabled = true;
    }
}
