/*
 * Drives a single NPC: placing it for each time period, walking it with DOTween, animating it,
 * holding and throwing items, and keeping its dialogue state in Dialogue System Lua actor fields
 * keyed by the GameObject's name. OnTimePeriodUpdated is the main reset: it cancels coroutines and
 * tweens, places the NPC from startPoints and reloads its portrait and overlay from Lua. Walks
 * turn colliders off and set "IsMoving", then undo both in the tween's OnComplete; a
 * caller-supplied callback runs after that. When asked, a walk pairs AddWait with RemoveWait on
 * the EnvironmentDataController. Pickups and punches are queued with SetPickupItem and
 * SetPunchCharacter, then carried out by the next CheckPickupItem call.
 */
using DG.Tweening;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

/// <summary>
/// IsNPC always returns true, so other code can tell this interactable from non-NPC ones.
/// </summary>
public class NPCBehavior : SerializedMonoBehaviour, IInteractable
{
    /// <summary>
    /// Name of the NPC that the next CheckPickupItem call hits; an empty string means no punch is
    /// queued.
    /// </summary>
    private string pendingPunchCharacter = "";
    private string pendingPunchSoundEffect = "";

    protected KindergartenDialogueActor dialogueActor;
    protected DialogueSystemTrigger dialogueTrigger;

    [SerializeField] protected EnvironmentDataController environmentDataController;
    protected Animator animator;
    protected SpriteRenderer shadow;
    Collider2D[] colliders;
    protected SortingGroup sortingGroup;
    /// <summary>
    /// When lockDirection is true, CheckTurnAround and the walk methods leave the facing alone;
    /// SetDirection and FacePlayer still change it.
    /// </summary>
    bool overrideMovement, lockDirection;

    protected Room myRoom;

    [SerializeField] private float exclamationOffset;

    /// <summary>
    /// Local position captured in Awake and replaced by the time-period start point in
    /// OnTimePeriodUpdated; ReturnToStartPoint and SetToStartPos read it.
    /// </summary>
    protected Vector3 startPos;
    [SerializeField] protected SpriteRenderer headSprite;
    [SerializeField] protected SpriteRenderer overlaySprite;

    /// <summary>
    /// Each entry's parent room and local position place the NPC, and a local scale x of exactly 1
    /// makes it face right; a null entry or a missing key moves it to local (0, 5) instead.
    /// </summary>
    [SerializeField] protected Dictionary<TimePeriod, Transform> startPoints;


    /// <summary>
    /// The pending fields below hold one queued pickup; SetPickupItem overwrites them and
    /// CheckPickupItem consumes them.
    /// </summary>
    private Transform pendingHeldItem;
    UnityAction onGetHit;
    Vector2 pendingOffset;
    Vector3 pendingEuler;
    UnityAction onPickUp;
    /// <summary>
    /// Index into the actor's spritePortraits list, mirrored in the Lua field "PortraitIndex".
    /// </summary>
    int activeHeadSprite;
    /// <summary>
    /// One-shot delay in seconds: the next walk waits this long and then resets it to 0, so later
    /// walks start at once.
    /// </summary>
    protected float walkDelay;

    [SerializeField] private Room RoomToSet;

    /// <summary>
    /// Reparents the NPC under the NPC transform of each EnvironmentRoom whose room equals
    /// RoomToSet and zeroes its local position; if several match, the last one found wins.
    /// </summary>
    void SetNPCToRoom()
    {
        var eRooms = FindObjectsOfType<EnvironmentRoom>();

        foreach(var eRoom in eRooms)
        {
            if(eRoom.GetRoom() == RoomToSet)
            {
                transform.parent = eRoom.GetNPCTransform();
                transform.localPosition = Vector2.zero;
            }
        }
    }

    /// <summary>
    /// Does the reverse of placement: copies this NPC's current world position and scale onto the
    /// start point for the EnvironmentManager's start time.
    /// </summary>
    private void SetStartPosForTime()
    {
        TimePeriod startTime = FindObjectOfType<EnvironmentManager>().startTime;

        if (startPoints.ContainsKey(startTime))
        {
            startPoints[startTime].position = transform.position;
            startPoints[startTime].localScale = transform.localScale;
        }
    }

    /// <summary>
    /// Registration is deferred by one frame through a coroutine, so a StopAllCoroutines call in
    /// the same frame (OnTimePeriodUpdated, CancelWalk) drops it.
    /// </summary>
    protected void AddStartEventDelay(UnityAction action, Room room, int priority = 0)
    {
        StartCoroutine(DelayAddStartEvent(action, room, priority));
    }

    IEnumerator DelayAddStartEvent(UnityAction action, Room room, int priority = 0)
    {
        yield return null;
        environmentDataController.AddStartEvent(action, room, priority);
    }

    protected HeldObjectBehavior heldObject;
    private bool switchHand;

    /// <summary>
    /// The NPC must sit under an EnvironmentRoom, or GetRoom is called on null. The shadow child
    /// named "shadow" is optional here, but SetShadow, CheckPath and WalkToPoint read it.
    /// </summary>
    private void Awake()
    {
        animator = GetComponentInChildren<Animator>();
        colliders = GetComponents<Collider2D>();
        dialogueActor = GetComponent<KindergartenDialogueActor>();
        dialogueTrigger = GetComponent<DialogueSystemTrigger>();
        myRoom = GetComponentInParent<EnvironmentRoom>().GetRoom();
        sortingGroup = GetComponent<SortingGroup>();

        if (transform.Find("shadow") != null)
        {
            shadow = transform.Find("shadow").GetComponent<SpriteRenderer>();
        }
        startPos = transform.localPosition;
    }


    /// <summary>
    /// Publishes the starting room to Lua once all Awake calls have run.
    /// </summary>
    void Start()
    {
        UpdateDialogueRoom();
    }

    /// <summary>
    /// Coroutines and tweens are stopped first, so a pending walk callback, delayed trigger or
    /// delayed dialogue cannot fire after the NPC has been repositioned.
    /// </summary>
    public virtual void OnTimePeriodUpdated()
    {
        StopAllCoroutines();
        CancelWalk();

        SetLockDirection(false);
        ResetHeldObject();
        SetOverrideWalkAnim(false);
        SetAnimatorTrigger("Idle");
        Animator.StringToHash("Base Layer.Idle");

        // Dead NPCs are moved to local (0, 100) and return early, so their overlay, portrait,
        // colour, sorting and colliders are not reset.
        if (IsDead())
        {
            SetPosition(new Vector2(0, 100f));
            print(transform.name + " is dead");
            return;
        }

        // With a transform for the current time, the NPC moves to that transform's room and local
        // position, faces by its scale, and adopts that position as startPos.
        if (startPoints.ContainsKey(environmentDataController.GetCurrentTime()))
        {
            if (startPoints[environmentDataController.GetCurrentTime()] != null)
            {


                Room room = startPoints[environmentDataController.GetCurrentTime()].GetComponentInParent<EnvironmentRoom>().GetRoom();
                ChangeRoom(room, startPoints[environmentDataController.GetCurrentTime()].localPosition);
                SetDirection(startPoints[environmentDataController.GetCurrentTime()].localScale.x == 1);
                startPos = startPoints[environmentDataController.GetCurrentTime()].localPosition;
            }
            else
            {
                SetPosition(new Vector2(0, 5f));
            }
        }
        else if(environmentDataController.GetCurrentTime() == TimePeriod.TrueEndTime)
        {
            // TrueEndTime has no separate placement of its own; it reuses the SchoolyardTime
            // entry. For example, if only SchoolyardTime is present, the NPC goes to that point.
            if (startPoints.ContainsKey(TimePeriod.SchoolyardTime))
            {
                if (startPoints[TimePeriod.SchoolyardTime] != null)
                {
                    Room room = startPoints[TimePeriod.SchoolyardTime].GetComponentInParent<EnvironmentRoom>().GetRoom();
                    ChangeRoom(room, startPoints[TimePeriod.SchoolyardTime].localPosition);
                    SetDirection(startPoints[TimePeriod.SchoolyardTime].localScale.x == 1);
                    startPos = startPoints[TimePeriod.SchoolyardTime].localPosition;
                }
                else
                {
                    SetPosition(new Vector2(0, 5f));
                }
            }
            else
            {
                SetPosition(new Vector2(0, 5f));
            }
        }
        else
        {
            SetPosition(new Vector2(0, 5f));
        }

        

        // Reloads overlay and portrait from the Lua actor fields, so the visuals match the saved
        // dialogue state; SetOverlay writes the same value back.
        SetOverlay(DialogueLua.GetActorField(transform.name, "Overlay").asString);
        activeHeadSprite = DialogueLua.GetActorField(transform.name, "PortraitIndex").asInt;
        SetPortraitIndex(activeHeadSprite);

        // Starts the idle at a random normalized time, so NPCs sharing the clip do not animate in
        // step; layer 0 must be playing a clip or the index throws.
        if (animator.GetCurrentAnimatorClipInfo(0)[0].clip.name == "Kid_Idle")
        {
            animator.Play("Idle", -1, UnityEngine.Random.value);
        }

        // At EndTime the mask interaction is left as it was; at every other time it is cleared.
        if (environmentDataController.GetCurrentTime() != TimePeriod.EndTime)
        {
            SetMaskInteraction(false);
        }

        SetSpriteColor(Color.white);
        OverrideSortingGroup(0);
        animator.speed = 1;
        SetColliders(true);
    }

    protected void SlowAnimator(float endValue = 0)
    {
        StartCoroutine(SlowAnimatorCoroutine(endValue));
    }

    /// <summary>
    /// Lowers speed by 0.01 per frame from 1 to endValue, so how long it takes depends on the frame
    /// rate. For example, endValue 0.5 gives endPercent 50, speeds 1.00 down to 0.51 over 50
    /// frames, then exactly 0.5. With endValue 1 or more the loop does not run.
    /// </summary>
    protected IEnumerator SlowAnimatorCoroutine(float endValue = 0)
    {
        float endPercent = endValue * 100;
        for (int i = 100; i > endPercent; i--)
        {
            animator.speed = i * 0.01f;
            yield return null;
        }
        animator.speed = endValue;
    }

    protected NPCBehavior GetNPC(string npcName) { return NPCManager.Instance.GetNPC(npcName);  }
    protected PlayerController GetPlayerController() {  return NPCManager.Instance.GetPlayerController(); }

    /// <summary>
    /// Unlike OverrideSortingLayer, this skips NPCs without a SortingGroup.
    /// </summary>
    public void OverrideSortingGroup(int sortingOrder)
    {
        if(GetComponent<SortingGroup>() != null)
        {
            GetComponent<SortingGroup>().sortingOrder = sortingOrder;
        }
        
    }

    public void OverrideSortingLayer(string sortingLayerName)
    {
        GetComponent<SortingGroup>().sortingLayerName = sortingLayerName;
    }

    public void SetShadow(bool visible)
    {
        shadow.enabled = visible;
    }


    /// <summary>
    /// Stores the room enum's name in the Lua field "CurrentRoom", so dialogue conditions can check
    /// where the NPC is.
    /// </summary>
    public void UpdateDialogueRoom()
    {
        DialogueLua.SetActorField(transform.name, "CurrentRoom", myRoom.ToString());
    }
    /// <summary>
    /// Saves the old Status in prevStatus before overwriting it; only one level is kept, and
    /// RevertStatus restores it.
    /// </summary>
    public void UpdateNPCStatus(string status){
        prevStatus = DialogueLua.GetActorField(transform.name, "Status").asString;
        DialogueLua.SetActorField(transform.name, "Status", status);
    }

    private void RevertStatus()
    {
        print("revert status to prev status");
        DialogueLua.SetActorField(transform.name, "Status", prevStatus);
    }

    public string GetCurrentNPCStatus() { return DialogueLua.GetActorField(transform.name, "Status").asString; }

    /// <summary>
    /// The Lua field "Dead" is what IsDead, OnTimePeriodUpdated and WalkHomeEndDay check.
    /// </summary>
    public void SetDead() { DialogueLua.SetActorField(transform.name, "Dead", true); }

    public void SetDead(bool dead) { DialogueLua.SetActorField(transform.name, "Dead", dead); }

    public bool IsDead() { return DialogueLua.GetActorField(transform.name, "Dead").AsBool; }

    /// <summary>
    /// Places the NPC at the target room's player start point for arrivals from fromRoom; the id
    /// overload picks one among several such points.
    /// </summary>
    public void EnterRoomFromAccessPoint(Room toRoom, Room fromRoom)
    {
        Vector2 startPoint = EnvironmentManager.Instance.GetRoom(toRoom).GetPlayerStartPoint(fromRoom).position;
        ChangeRoom(toRoom, startPoint);
    }

    public void EnterRoomFromAccessPoint(Room toRoom, Room fromRoom, int id)
    {
        Vector2 startPoint = EnvironmentManager.Instance.GetRoom(toRoom).GetPlayerStartPoint(fromRoom, id).position;
        ChangeRoom(toRoom, startPoint);
    }

    /// <summary>
    /// The EnvironmentManager does the reparenting and move; this method then updates myRoom, the
    /// Lua room field, and removes this NPC as a camera target.
    /// </summary>
    public void ChangeRoom(Room room, Vector2 localPosition = default)
    {

        EnvironmentManager.Instance.MoveNPCToRoom(transform, room, localPosition);
        myRoom = room;

        UpdateDialogueRoom();
        NPCManager.Instance.RemoveCameraTarget(transform.name);
    }

    public Room GetMyRoom()
    {
        return myRoom;
    }

    /// <summary>
    /// Expects the point's grandparent to hold an EnvironmentRoom. It copies the point's local
    /// position, which is relative to the point's own parent, and unlike the other overload it
    /// leaves camera targets alone.
    /// </summary>
    public void ChangeRoom(Transform point)
    {
        transform.parent = point.parent.parent.GetComponent<EnvironmentRoom>().GetNPCTransform();
        SetPosition(point.localPosition);
        myRoom = point.parent.parent.GetComponent<EnvironmentRoom>().GetRoom();
        UpdateDialogueRoom();
    }

    /// <summary>
    /// int.Parse throws on text that is not an integer.
    /// </summary>
    public void SetPortraitIndex(string portraitIndex) { SetPortraitIndex(int.Parse(portraitIndex)); }
    /// <summary>
    /// During dialogue, pushes the current head sprite and the portraits at portraitIndex and
    /// portraitIndex + 1 to the PortraitController, so both entries must exist in the actor's list.
    /// </summary>
    public virtual void SetPortraitIndex(int portraitIndex)
    {


        if (headSprite && environmentDataController.GetPlayerState() == PlayerState.Dialogue)
        {
            FindAnyObjectByType<PortraitController>().PortraitOverride(headSprite.sprite, DialogueManager.masterDatabase.GetActor(transform.name).spritePortraits[portraitIndex],
                DialogueManager.masterDatabase.GetActor(transform.name).spritePortraits[portraitIndex+1]);
        }

        activeHeadSprite = portraitIndex;
        DialogueLua.SetActorField(transform.name, "PortraitIndex", portraitIndex);
        UpdateHeadSprite();
    }

    /// <summary>
    /// Looks the sprite up by the actor's name in the master database on every call.
    /// </summary>
    public virtual void UpdateHeadSprite()
    {
        if (headSprite)
        {
            headSprite.sprite = DialogueManager.masterDatabase.GetActor(transform.name).spritePortraits[activeHeadSprite];
        }
    }

    /// <summary>
    /// Neither this nor SetHeadSprite changes activeHeadSprite, so the next UpdateHeadSprite or
    /// SetPortraitIndex replaces the sprite again; SetHeadSprite also needs headSprite to be set.
    /// </summary>
    public void OverrideHeadSprite(Sprite sprite)
    {
        if (headSprite)
        {
            headSprite.sprite = sprite;
        }
    }

    public Transform HeadTransform()
    {
        if (headSprite)
        {
            return headSprite.transform;
        }
        else
        {
            return null;
        }
    }

    public void SetHeadSprite(Sprite sprite)
    {
        headSprite.sprite = sprite;
    }

    /// <summary>
    /// Without an overlay renderer nothing is stored in Lua either. "" and "None" both hide the
    /// overlay; any other name must resolve to an OverlaySO through NPCManager.
    /// </summary>
    public void SetOverlay(string overlayName)
    {
         if (overlaySprite == null)
        {
            return;
        }

        DialogueLua.SetActorField(transform.name, "Overlay", overlayName);

        if (overlayName == "" || overlayName == "None")
        {
            overlaySprite.enabled = false;
        }
        else
        {
            OverlaySO overlayInfo = NPCManager.Instance.GetOverlay(overlayName);
            overlaySprite.sprite = overlayInfo.GetOverlaySprite();
            overlaySprite.transform.localPosition = overlayInfo.GetOverlayWorldOffset();
            overlaySprite.enabled = true;
        }
    }

    public void SetCameraToSelf()
    {
        NPCManager.Instance.SetCameraToNPC(transform.name);
    }

    /// <summary>
    /// The item is detached before its scale is read, then reparented to the named arm bone. When
    /// the NPC faces left, the item's local x scale is forced negative. The item needs a
    /// SpriteRenderer; heldObject becomes null if there is no HeldObjectBehavior.
    /// </summary>
    public virtual void HoldObject(Transform item, Vector2 offset = default, Vector3 rot = default, bool leftHand = false)
    {
        item.SetParent(null);
        Vector3 scale = item.localScale;
        if (!leftHand)
        {
            item.SetParent(transform.Find("PlayerRoot/bodyBone/armRightBone/armRight"));
        }
        else
        {
            item.SetParent(transform.Find("PlayerRoot/bodyBone/armLeftBone/armLeft"));
        }
        item.localPosition = offset;
        item.localRotation = Quaternion.Euler(rot);
        
        if(transform.localScale.x < 0)
        {
            item.localScale = new Vector3(-Mathf.Abs(scale.x), scale.y, 1);
        }

        if(!leftHand)
        {
            item.GetComponent<SpriteRenderer>().sortingLayerName = "ArmRight";
        }
        else
        {
            item.GetComponent<SpriteRenderer>().sortingLayerName = "ArmLeft";
        }
        
        heldObject = item.GetComponent<HeldObjectBehavior>();
    }

    /// <summary>
    /// Drops the references without calling ResetObject, unlike ResetHeldObject.
    /// </summary>
    protected void ClearHeldObject()
    {
        heldObject = null;
        pendingHeldItem = null;
    }

    /// <summary>
    /// A queued pickup takes priority and returns early, so with both queued the first call picks
    /// up and a second call lands the punch. The punch triggers "GetHit" on the target, runs its
    /// one-shot onGetHit, and plays the stored sound.
    /// </summary>
    public void CheckPickupItem()
    {
        if (pendingHeldItem)
        {
            HoldObject(pendingHeldItem, pendingOffset, pendingEuler, switchHand);

            if (onPickUp != null)
            {
                onPickUp();
            }

            pendingHeldItem = null;
            onPickUp = null;
            return;
        }

        if (pendingPunchCharacter != "")
        {
            NPCManager.Instance.GetNPC(pendingPunchCharacter).SetAnimatorTrigger("GetHit");
            NPCManager.Instance.GetNPC(pendingPunchCharacter).PlayOnGetHit();
            SFXManager.instance.PlayEnvironmentSFX(pendingPunchSoundEffect);
            pendingPunchCharacter = "";
        }
    }

    /// <summary>
    /// Only one hit callback is kept: setting a new one replaces the old one, and PlayOnGetHit
    /// clears it after running it.
    /// </summary>
    public void SetOnGetHit(UnityAction callback)
    {
        onGetHit = callback;
    }

    public void PlayOnGetHit()
    {
        if (onGetHit != null)
        {
            onGetHit();
            onGetHit = null;
        }
    }

    /// <summary>
    /// Runs and clears the pickup callback without holding anything; a pending item stays queued.
    /// </summary>
    public void FinishPickUp()
    {
        if (onPickUp != null)
        {
            onPickUp();
        }
        onPickUp = null;
    }

    public void SetPickupItem(Transform item, Vector2 offset, Vector3 rot,  UnityAction callback = null, bool leftHand = false)
    {
        pendingHeldItem = item;
        pendingOffset = offset;
        pendingEuler = rot;
        onPickUp = callback;
        switchHand = leftHand;
    }

    /// <summary>
    /// The sound effect name is overwritten on every call and is not cleared after a punch.
    /// </summary>
    public void SetPunchCharacter(string npcName, string sfx = "BasicHit")
    {
        pendingPunchCharacter = npcName;
        pendingPunchSoundEffect = sfx;
    }

    /// <summary>
    /// Throws the currently held object, so something must be held; heldObject is not cleared
    /// afterwards.
    /// </summary>
    public void ThrowObject(Vector3 dest, float duration, TweenCallback callback)
    {
        ThrowObject(heldObject.transform, dest, duration, callback);

    }

    public void ThrowObject(Transform item, Vector3 dest, float duration, TweenCallback callback)
    {
        StartCoroutine(WaitReleaseObject(item, dest, duration, callback));
    }

    /// <summary>
    /// Plays "Punch", then after 0.2 seconds releases the item to the current room's root. It is
    /// tweened linearly in that room's local space, and the callback runs when it arrives.
    /// </summary>
    private IEnumerator WaitReleaseObject(Transform item, Vector3 dest, float duration, TweenCallback callback)
    {
        SetAnimatorTrigger("Punch");

        yield return new WaitForSeconds(0.2f);
        item.GetComponent<SpriteRenderer>().sortingLayerName = "Default";
        item.transform.parent = EnvironmentManager.Instance.GetRoom(myRoom).transform;
        item.transform.eulerAngles = Vector3.zero;
        item.DOLocalMove(dest, duration).SetEase(Ease.Linear).onComplete += callback;
    }

    /// <summary>
    /// Finds the player with FindObjectOfType on each call, while FacePlayer goes through
    /// NPCManager and ignores lockDirection.
    /// </summary>
    public void CheckTurnAround()
    {
        if (!lockDirection)
        {
            SetDirection(FindObjectOfType<PlayerController>().transform.position.x > transform.position.x);
        }
    }

    /// <summary>
    /// Replaces the whole scale with (±1, 1, 1), so any other scale on the root is lost.
    /// </summary>
    public void SetDirection(bool faceRight)
    {
        transform.localScale = new Vector3(faceRight ? 1 : -1, 1, 1);
    }

    /// <summary>
    /// Only "true" and "True" mean right; any other string, including "TRUE", means left.
    /// </summary>
    public void SetDirection(string faceRight)
    {
        SetDirection(faceRight == "true" || faceRight == "True");
    }

    public void FacePlayer()
    {
        SetDirection(transform.position.x < NPCManager.Instance.GetPlayerController().transform.position.x);
    }

    public void SetRight()
    {
        SetDirection(true);
    }

    public void SetLeft()
    {
        SetDirection(false);
    }

    public void SetLockDirection(bool locked)
    {
        lockDirection = locked;
    }

    public void SetLockDirection(string locked)
    {
        SetLockDirection(locked == "true" || locked == "True");
    }

    /// <summary>
    /// Duration of the most recent walk after defaults are applied, so callers can time follow-up
    /// actions.
    /// </summary>
    float latestDuration;

    public float GetLatestDuration()
    {
        return latestDuration;
    }


    /// <summary>
    /// DOKill does not complete the tweens, so their OnComplete handlers never run, including
    /// RemoveWait and the caller's callback. StopAllCoroutines also cancels delayed walks, triggers
    /// and DelayStartInteract.
    /// </summary>
    public void CancelWalk()
    {
        transform.DOKill();
        StopAllCoroutines();
        SetColliders(true);
        SetAnimatorBool(false, "IsMoving");
        if(heldObject != null)
        {
            heldObject.transform.DOKill();
        }

    }

    public void SetWalkDelay(float delay)
    {
        walkDelay = delay;
    }

    /// <summary>
    /// A duration of 0 means the world distance in seconds, that is one unit per second: from (0,
    /// 0) to (3, 4) takes 5 seconds. Facing changes only if x differs and the direction is not
    /// locked.
    /// </summary>
    public void WalkStraightLine(Vector3 destination, float duration = 0, TweenCallback callback = null, bool setPlayerStatus = false, bool isLocal = false)
    {
        if(walkDelay > 0)
        {
            
            StartCoroutine(DelayWalkStraightLine(destination, duration, callback, setPlayerStatus, isLocal));
            return;
        }


        if (duration == 0)
        {
            duration = Vector3.Distance(destination, transform.position);
        }
        latestDuration = duration;

        SetAnimatorBool(true, "IsMoving");
        SetColliders(false);

        if (destination.x != transform.position.x && !lockDirection)
        {
            SetDirection(destination.x > transform.position.x);
        }


        if (setPlayerStatus)
        {
            environmentDataController.AddWait();
        }

        if (!isLocal)
        {
            // The caller's callback is added after the internal OnComplete, so it runs once
            // colliders and the wait counter are restored; a null callback adds nothing.
            transform.DOMove(destination, duration).SetEase(Ease.Linear).OnComplete(() =>
            {
                SetColliders(true);
                SetAnimatorBool(false, "IsMoving");
                if (setPlayerStatus)
                {
                    environmentDataController.RemoveWait();
                }
            }).onComplete += callback;
        }
        else
        {
            transform.DOLocalMove(destination, duration).SetEase(Ease.Linear).OnComplete(() => {
                SetColliders(true);
                SetAnimatorBool(false, "IsMoving");
                if (setPlayerStatus)
                {
                    environmentDataController.RemoveWait();
                }
            }).onComplete += callback;
        }
    }

    /// <summary>
    /// Clears walkDelay before calling again, so the second WalkStraightLine call walks immediately
    /// instead of waiting again.
    /// </summary>
    IEnumerator DelayWalkStraightLine(Vector3 destination, float duration, TweenCallback callback = null, bool setPlayerStatus = false, bool isLocal = false)
    {
        yield return new WaitForSeconds(walkDelay);

        SetWalkDelay(0);
        WalkStraightLine(destination, duration, callback, setPlayerStatus, isLocal);
    }

    public void WalkToPoint(Vector3 destination, float duration, bool setPlayerState = false)
    {
        WalkToPoint(destination, duration, setPlayerState, () => { });
    }

    /// <summary>
    /// Walks to the current room's start point for arrivals from toRoom, the spot on this room's
    /// side of the connection to toRoom.
    /// </summary>
    public void WalkToAccessPoint(Room toRoom, float duration = 0, bool setPlayerState = false, TweenCallback callback = null)
    {
        Vector3 dest = EnvironmentManager.Instance.GetRoom(myRoom).GetPlayerStartPoint(toRoom).position;
        WalkToPoint(dest, duration, setPlayerState, callback);
    }

    public void WalkToAccessPointStraightLine(Room toRoom, float duration = 0, bool setPlayerState = false, TweenCallback callback = null)
    {
        Vector3 dest = EnvironmentManager.Instance.GetRoom(myRoom).GetPlayerStartPoint(toRoom).position;
        WalkStraightLine(dest, duration, callback, setPlayerState);
    }

    /// <summary>
    /// The path starts from the shadow's position, not from the NPC's root.
    /// </summary>
    public bool CheckPath(Vector3 destination)
    {
        return EnvironmentManager.Instance.GetPath(shadow.transform.position, destination) != null;
    }

    /// <summary>
    /// Paths start from the shadow's world position. With no path, the NPC walks a straight line,
    /// and setPlayerState and nearPoint are not passed on. A duration of 0 gives 0.075 seconds per
    /// waypoint and -1 gives 0.25, so 40 waypoints take 3 or 10 seconds; other values are taken as
    /// seconds.
    /// </summary>
    public void WalkToPoint(Vector3 destination, float duration, bool setPlayerState, TweenCallback callback, bool nearPoint = false)
    {
        if (walkDelay > 0)
        {
            StartCoroutine(DelayWalk(destination, duration, setPlayerState, callback, nearPoint));
            return;
        }
        Vector3[] path = EnvironmentManager.Instance.GetPath(shadow.transform.position, destination, nearPoint);

        if (path == null)
        {
            print("no path found. walking straight line");
            WalkStraightLine(destination, duration, callback, false);
            return;
        }

        if (duration == 0)
        {
            duration = path.Length * 0.075f;
        }
        if (duration == -1)
        {
            duration = path.Length * 0.25f;
        }

        latestDuration = duration;

        SetAnimatorBool(true, "IsMoving");
        SetColliders(false);

        if (setPlayerState)
        {
            environmentDataController.AddWait();
        }

        
        // At each waypoint change, the NPC turns toward the next point by comparing its local x
        // with the waypoint's x, unless the direction is locked.
        transform.DOPath(path, duration, PathType.Linear, PathMode.Full3D).SetEase(Ease.Linear).OnWaypointChange(i =>
        {
            if(i < path.Length && !lockDirection && transform.localPosition.x != path[i].x)
            {
                SetDirection(transform.localPosition.x < path[i].x);
            }
        }).OnComplete(() =>
        {
            if (setPlayerState)
            {
                environmentDataController.RemoveWait();
            }

            SetColliders(true);
            SetAnimatorBool(false, "IsMoving");
        }).onComplete += callback;
    }

    IEnumerator DelayWalk(Vector3 destination, float duration, bool setPlayerState, TweenCallback callback, bool nearPoint = false)
    {
        yield return new WaitForSeconds(walkDelay);

        SetWalkDelay(0);
        WalkToPoint(destination, duration, setPlayerState, callback, nearPoint);
    }

    /// <summary>
    /// Holds the player's wait counter until the NPC arrives, using the default per-waypoint pace.
    /// </summary>
    public void ReturnToStartPoint()
    {
        WalkToPoint(startPos, 0, true);
    }

    public void ReturnToStartPoint(float duration, bool setPlayerState = false, TweenCallback callback = null)
    {
        WalkToPoint(startPos, duration, setPlayerState, callback);
    }

    public void SetAnimatorWeight(int layerIndex, float weight)
    {
        animator.SetLayerWeight(layerIndex, weight);
    }

    public void SetAnimatorTrigger(string trigger)
    {
        animator.SetTrigger(trigger);
    }

    /// <summary>
    /// StopAllCoroutines cancels the delayed trigger, for example through CancelWalk.
    /// </summary>
    public void DelaySetAnimatorTrigger(string trigger, float delay)
    {
        StartCoroutine(DelayTrigger(trigger, delay));
    }

    private IEnumerator DelayTrigger(string trigger, float delay)
    {
        yield return new WaitForSeconds(delay);
        SetAnimatorTrigger(trigger);
    }

    public void SetAnimatorBool(bool value, string parameter)
    {
        animator.SetBool(parameter, value);
    }

    public void SetAnimatorBool(string parameter, bool value)
    {
        SetAnimatorBool(value, parameter);
    }

    /// <summary>
    /// Only the colliders on this GameObject, cached in Awake, are toggled; child colliders are
    /// not.
    /// </summary>
    public void SetColliders(bool enable)
    {
        foreach(Collider2D collider in colliders)
        {
            collider.enabled = enable;
        }
    }

    public float GetOffset() { return exclamationOffset; }

    /// <summary>
    /// Maps TrueEndTime to SchoolyardTime, as OnTimePeriodUpdated does. Fallbacks set the world
    /// position (0, 5, 0), startPos is not updated, and a null startPoints changes nothing.
    /// </summary>
    public void SetNPCToTimePosition(TimePeriod timePeriod)
    {
        if(timePeriod == TimePeriod.TrueEndTime)
        {
            timePeriod = TimePeriod.SchoolyardTime;
        }
        if(startPoints != null)
        {
            if (startPoints.ContainsKey(timePeriod))
            {
                if (startPoints[timePeriod] == null)
                {
                    transform.position = new Vector3(0, 5, 0);
                }
                else
                {
                    ChangeRoom(startPoints[timePeriod]);
                    SetDirection(startPoints[timePeriod].localScale.x == 1);
                }
            }
            else
            {
                transform.position = new Vector3(0, 5, 0);
            }
        }
    }

    /// <summary>
    /// Calls ResetObject on the held item before forgetting it, unlike ClearHeldObject.
    /// </summary>
    public void ResetHeldObject()
    {
        if (heldObject)
        {
            heldObject.ResetObject();
            heldObject = null;
        }
    }

    /// <summary>
    /// Parses with the invariant culture, so "1.5" means one and a half on any system locale.
    /// </summary>
    public void DelayStartInteract(string duration)
    {
        DelayStartInteract(float.Parse(duration, System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// AddWait here pairs with RemoveWait in WaitToInteract; if the coroutine is stopped first, the
    /// RemoveWait never happens.
    /// </summary>
    public void DelayStartInteract(float duration)
    {
        environmentDataController.AddWait();
        StartCoroutine(WaitToInteract(duration));
    }

    public void DelayStartInteract(float duration, string status)
    {
        UpdateNPCStatus(status);
        DelayStartInteract(duration);
    }

    IEnumerator WaitToInteract(float duration)
    {
        yield return new WaitForSeconds(duration);
        dialogueTrigger.Fire(transform);
        environmentDataController.RemoveWait();
    }

    public void SetPosition(Vector2 localPosition)
    {
        transform.localPosition = localPosition;
    }

    public void SetToStartPos()
    {
        SetPosition(startPos);
    }

    public void FireDialogue()
    {
        dialogueTrigger.Fire(transform);
    }

    public void FireDialogue(string status)
    {
        UpdateNPCStatus(status);
        FireDialogue();
    }

    private string prevStatus;
    /// <summary>
    /// Status is restored as soon as Fire returns.
    /// </summary>
    public void FireTempDialogue(string status)
    {
        prevStatus = DialogueLua.GetActorField(transform.name, "Status").asString;

        UpdateNPCStatus(status);
        FireDialogue();
        UpdateNPCStatus(prevStatus);
    }

    public void SetOverrideWalkAnim(bool overrideWalk)
    {
        SetAnimatorBool(overrideWalk, "OverrideWalk");
    }

    /// <summary>
    /// Tints every child sprite except the shadow, the exclamation and cure-glow sprites, and
    /// anything with "Shadow" in its name.
    /// </summary>
    protected void SetSpriteColor(Color color)
    {
       foreach(var sprite in GetComponentsInChildren<SpriteRenderer>())
        {
            if(sprite != shadow 
                && sprite.transform.name != "ExclamationSprite" 
                && sprite.transform.name != "NuggetCureGlow"
                && !sprite.transform.name.Contains("Shadow"))
            {
                sprite.color = color;
            }
        }
    }

    /// <summary>
    /// The exclamation sprite is skipped here and in SetMaskInteractionInsideMask.
    /// </summary>
    public void SetMaskInteraction(bool visibleOutsideMask)
    {
        foreach (var sprite in GetComponentsInChildren<SpriteRenderer>())
        {
            if (sprite.transform.name != "ExclamationSprite" )
            {
                if (visibleOutsideMask)
                {

                    sprite.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
                }
                else
                {
                    sprite.maskInteraction = SpriteMaskInteraction.None;
                }
            }
        }
    }

    public void SetMaskInteractionInsideMask()
    {
        foreach (var sprite in GetComponentsInChildren<SpriteRenderer>())
        {
            if (sprite.transform.name != "ExclamationSprite")
            {
                sprite.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
                
            }
            
        }
    }

    //INTERFACE

    public bool IsNPC()
    {
        return true;
    }

    /// <summary>
    /// Dead NPCs stay put. Others walk to a world point with x drawn from -1.1 to -0.6 and y of
    /// -1.75, then jump to local (0, 20).
    /// </summary>
    public virtual void WalkHomeEndDay(float duration)
    {
        if(!DialogueLua.GetActorField(transform.name, "Dead").asBool)
        {
            WalkStraightLine(new Vector3(Random.Range(-1.1f,-0.6f), -1.75f), duration, () => {
                SetPosition(new Vector2(0, 20f));
            });
        }
    }

    /// <summary>
    /// Uses pathfinding, then marks the status "EndDay" and faces left on arrival.
    /// </summary>
    public virtual void WalkToEndDayPoint(float duration)
    {
        WalkToPoint(new Vector2(0,-0.7f), duration, false, () =>
        {
            UpdateNPCStatus("EndDay");
            SetDirection(false);
        });
    }

    /// <summary>
    /// The camera follows the NPC while it walks for 3 seconds to the hallway exit. The move into
    /// the hallway, through ChangeRoom, removes it as a camera target again.
    /// </summary>
    protected virtual void LeaveClassFinal()
    {
        SetCameraToSelf();
        WalkToAccessPoint(Room.Hallway, 3, false, () =>
        {
            ChangeRoom(Room.Hallway, Vector2.zero);

        });
    }
}
