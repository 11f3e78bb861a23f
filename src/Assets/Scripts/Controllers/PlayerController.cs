/*
 * Controls the player character: Input System messages set a direction that FixedUpdate turns into
 * Rigidbody2D velocity, while scripted walks and nudges run as DOTween tweens that switch physics
 * off and hold a wait on the EnvironmentDataController until they finish. That controller's player
 * state and waiting flag are the shared gate: input, eating, skipping and the proximity selector
 * act only when the state is Actionable and no wait is held. Portrait and overlay are mirrored
 * into Dialogue System actor fields so they persist, and OnTimePeriodChanged reloads them, resets
 * the body and picks a spawn point. Most remaining methods are timed cutscene sequences, many of
 * which end in CallDeath raising the death event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.InputSystem;
using Com.LuisPedroFonseca.ProCamera2D;
using Dreamteck.Splines;
using Sirenix.OdinInspector;

/// <summary>
/// Derives from Odin's SerializedMonoBehaviour, whose serializer stores the TimePeriod-to-Transform
/// dictionary below, a type Unity's own serializer does not store.
/// </summary>
public class PlayerController : SerializedMonoBehaviour
{
    [SerializeField] private EnvironmentDataController environmentDataController;

    [SerializeField] private Rigidbody2D myRigidbody2D;

    [SerializeField] private Collider2D myCollider2D;

    [SerializeField] private ProximitySelector selector;

    [SerializeField] private Animator animator;
    [SerializeField] private SpriteRenderer headSprite;

    [SerializeField] private SpriteRenderer overlay;

    /// <summary>
    /// Cached once in Awake from every child renderer, shadow included, so renderers added under
    /// the player later are missing here; SetMaskInteraction and SetSpriteColor query the children
    /// again on each call instead.
    /// </summary>
    private SpriteRenderer[] allSprites;

    [SerializeField] private Transform shadow;

    [SerializeField] private UnityEngine.Rendering.SortingGroup sortingGroup;

    [SerializeField] private ParticleSystem headBloodStream;

    [SerializeField] private ParticleSystem mowedBloodStream;

    [SerializeField] private ParticleSystem bloodExplosion;

    [SerializeField] private ParticleSystem monsterHeadBloodStream;

    [SerializeField] private ParticleSystem monsterBloodExplosion;

    [SerializeField] private ParticleSystem smallBloodStream;

    [SerializeField] private ParticleSystem neckBlood;

    [SerializeField] private ParticleSystem neckBloodBackwards;

    [SerializeField] private ParticleSystem neckBloodExplosion;

    [SerializeField] private ParticleSystem neckBloodExplosionBackwards;

    [SerializeField] private ParticleSystem chompBloodStream;
    
    [SerializeField] private ParticleSystem neckSnapBloodExplosion;
    
    [SerializeField] private ParticleSystem gibbets;

    [SerializeField] private ParticleSystem gooCoreBlood;

    [SerializeField] private ParticleSystem cannonBloodStream;
    
    [SerializeField] private ParticleSystem cannonBloodExplosion;

    [SerializeField] private ParticleSystem fireFront, fireBack;

    [SerializeField] private VoidEventChannel eatApple;

    [SerializeField] private VoidEventChannel playerStateUpdated;

    [SerializeField] private VoidEventChannel timePeriodUpdated;

    [SerializeField] private VoidEventChannel waitStarted;

    [SerializeField] private VoidEventChannel waitEnded;

    [SerializeField] private VoidEventChannel callDeath;

    [SerializeField] private VoidEventChannel callSave;

    [SerializeField] private VoidEventChannel pausePressed;

    [SerializeField] private VoidEventChannel callEndDay;

    [SerializeField] private Sprite monsterHead;

    /// <summary>
    /// Both events are queued on apple slot 4, by EatGoo and AddBlueFlowerPoison; GetCured removes
    /// the monster one again by the name TurnIntoMonster.
    /// </summary>
    [SerializeField] private AppleEvent turnIntoMonster;
    
    [SerializeField] private AppleEvent blueFlowerPoison;

    /// <summary>
    /// Latest movement vector from OnMove, which FixedUpdate turns into velocity; each scripted
    /// move zeroes it so a key held before the move does not carry over once control returns.
    /// </summary>
    private Vector2 inputDirection;

    private Sprite defaultFace;

    private ProCamera2D proCamera;

    /// <summary>
    /// While true, FixedUpdate stops writing velocity so the gravity and torque set by FallIntoPit
    /// move the body; RespawnPlayer and OnTimePeriodChanged clear it.
    /// </summary>
    private bool usePhysics;

    /// <summary>
    /// While true, SetDirection ignores every facing request; DefaultEnd sets it and
    /// OnTimePeriodChanged clears it.
    /// </summary>
    private bool lockDirection;

    private ExclamationController exclamationController;

    private KindergartenConversationControl kcc;

    /// <summary>
    /// Routes movement, interaction, camera target and exclamation to the lab car instead of the
    /// player, and makes FixedUpdate leave the player body alone.
    /// </summary>
    private bool controllingCar;

    [SerializeField] private float moveSpeed;

    /// <summary>
    /// Spawn markers per time period. OnTimePeriodChanged reads both position and scale, so the
    /// sign of a marker's x scale also sets facing; TimePeriod.None holds the study-hall spawn.
    /// </summary>
    [SerializeField] private Dictionary<TimePeriod, Transform> startPoints;
    
    [SerializeField] private AppleEvent defaultEnd;

    /// <summary>
    /// Set true only by WaitEnableSkip, half a second after dialogue begins; cleared when the state
    /// leaves dialogue, a wait starts or a conversation ends.
    /// </summary>
    private bool allowSkip;

    /// <summary>
    /// One-shot: when set before a time period change, that change keeps the current position and
    /// clears the flag.
    /// </summary>
    public bool overrideStartPoint;

    /// <summary>
    /// Duration the last WalkToPoint or WalkStraightLine actually used after defaults were
    /// resolved, so callers can time follow-up actions to the walk.
    /// </summary>
    private float latestWalkDuration;
    
    private RCCarBehavior labCar;

    /// <summary>
    /// Fixed once from the system language; it decides whether OnInteract or OnBonk performs
    /// interactions.
    /// </summary>
    private bool isTurkish;

    /// <summary>
    /// Time scale saved when the application loses focus and restored when it regains it.
    /// </summary>
    private float prevTimeScale = 1f;

    /// <summary>
    /// Toggles the EndTime spawn once FinalMorningTime has succeeded: the first arrival sets it,
    /// later arrivals use the quick spot, and RecessTime clears it.
    /// </summary>
    private bool quickReset;

    /// <summary>
    /// Local copy of the PortraitIndex actor field used by the override rules in SetPortraitIndex;
    /// OnTimePeriodChanged reloads it from Lua.
    /// </summary>
    private int portraitIndex;

    /// <summary>
    /// Selects the last branch of WalkHomeEndDay; cleared on every time period change and after
    /// that branch runs.
    /// </summary>
    private bool EndDay;

    public float GetLatestWalkDuration()
    {
        return latestWalkDuration;
    }
    
    /// <summary>
    /// Copies the player's current position and scale into the marker for the current period, so a
    /// later spawn for that period lands here; periods without a marker are ignored.
    /// </summary>
    private void SetStartPosForTime()
    {
        TimePeriod tp = environmentDataController.GetCurrentTime();
        if (startPoints.ContainsKey(tp))
        {
            startPoints[tp].position = this.transform.position;
            startPoints[tp].localScale = this.transform.localScale;
        }
    }
    
    /// <summary>
    /// Caches scene lookups and the starting head sprite before any Start runs; isTurkish stays
    /// fixed for the rest of the session.
    /// </summary>
    private void Awake()
    {
        proCamera = FindObjectOfType<ProCamera2D>();
        defaultFace = headSprite.sprite;
        allSprites = this.GetComponentsInChildren<SpriteRenderer>();
        isTurkish = Application.systemLanguage == SystemLanguage.Turkish;
    }

    /// <summary>
    /// World y of the shadow; WalkToPoint also starts its paths from the shadow rather than the
    /// root.
    /// </summary>
    public float GetShadowYValue()
    {
        return shadow.transform.position.y;
    }

    /// <summary>
    /// Reapplies the stored overlay and portrait from the Dialogue System so the head shows
    /// persisted wounds; these calls can start particle effects such as the small bleed.
    /// </summary>
    void Start()
    {
        labCar = FindAnyObjectByType<RCCarBehavior>();
        exclamationController = FindAnyObjectByType<ExclamationController>();
        SetOverlay(DialogueLua.GetActorField("PlayerCharacter", "Overlay").asString);
        // The database field is passed as text to the string overload, which parses it; a
        // non-numeric value throws FormatException.
        SetPortraitIndex(DialogueManager.masterDatabase.GetActor("PlayerCharacter").AssignedField("PortraitIndex").value);
        kcc = FindAnyObjectByType<KindergartenConversationControl>();
    }
    
    /// <summary>
    /// Each subscription here is removed one for one in OnDisable, so a disabled player receives no
    /// state, time or wait events.
    /// </summary>
    void OnEnable()
    {
        playerStateUpdated.OnEventRaised += CheckPlayerState;
        timePeriodUpdated.OnEventRaised += OnTimePeriodChanged;
        waitStarted.OnEventRaised += OnStartWait;
        waitEnded.OnEventRaised += OnEndWait;
    }

    private void OnDisable()
    {
        playerStateUpdated.OnEventRaised -= CheckPlayerState;
        timePeriodUpdated.OnEventRaised -= OnTimePeriodChanged;
        waitStarted.OnEventRaised -= OnStartWait;
        waitEnded.OnEventRaised -= OnEndWait;
    }

    public void FaceNPC(string npcName)
    {
        // Faces right only when the NPC is strictly to the right; at equal x the player faces
        // left. A locked direction ignores this.
        SetDirection(transform.position.x < NPCManager.Instance.GetNPC(npcName).transform.position.x);
    }

    public void FaceTransform(Transform target)
    {
        SetDirection(transform.position.x < target.position.x);
    }

    /// <summary>
    /// Both branches clear all camera targets instantly and follow a single transform, the player
    /// or, while driving, the lab car, and release the NPC camera lock.
    /// </summary>
    public void SetPlayerAsCameraTarget()
    {
        if (controllingCar == false)
        {
            proCamera.RemoveAllCameraTargets(0.0f);
            proCamera.AddCameraTarget(transform, 1, 1, 0, Vector2.zero);
            NPCManager.Instance.SetLockCamera(false);
        }
        else
        {
            proCamera.RemoveAllCameraTargets(0.0f);
            proCamera.AddCameraTarget(labCar.transform, 1, 1, 0, Vector2.zero);
            NPCManager.Instance.SetLockCamera(false);
        }
            
    }

    /// <summary>
    /// Entry point for string-based calls; Int32.Parse throws on text that is not an integer.
    /// </summary>
    private void SetPortraitIndex(string index)
    {
        SetPortraitIndex(Int32.Parse(index));
    }

    public void SetPortraitIndex(int index)
    {
        // A request for 8 while at 2 is dropped entirely: no effects, no Lua write and no sprite
        // or index change.
        if (portraitIndex == 2 && index == 8)
        {
            print("no override big bleed");
            return;
        }
        
        if (index == 2)
        {
            smallBloodStream.Play();
        }

        if (index == 14)
        {
            mowedBloodStream.Play();
        }

        if (index == 8)
        {
            // Index 8 sets Player.MinorWound only when the overlay is not Bandage, so a bandaged
            // player is not flagged.
            if (DialogueLua.GetActorField("PlayerCharacter", "Overlay").AsString != "Bandage")
            {
                DialogueLua.SetVariable("Player.MinorWound", true);
            }
        }
        // The Lua field is written before the head checks, so it changes even when the sprite
        // update below is skipped or no head renderer is assigned.
        DialogueLua.SetActorField("PlayerCharacter", "PortraitIndex", index);
        if (headSprite)
        {
            // Going from 16 to 2 returns here after the Lua write: Lua then holds 2 while the
            // sprite and portraitIndex stay at 16.
            if (portraitIndex == 16 && index == 2)
            {
                return;
            }
            
            // Indexes the actor's spritePortraits list directly, so an index outside that list
            // throws.
            headSprite.sprite = DialogueManager.masterDatabase.GetActor("PlayerCharacter").spritePortraits[index];
        }

        portraitIndex = index;
    }

    public int GetPortraitIndex()
    {
        return portraitIndex;
    }
    
    public void SetOverlay(string overlayName)
    {
        // Empty text and None both hide the overlay and store None, which is how
        // SetHeadSpriteEnabled(false) clears it by passing an empty string.
        if (overlayName == "" || overlayName == "None")
        {
            overlay.enabled = false;
            DialogueLua.SetActorField("PlayerCharacter", "Overlay", "None");
        }
        else
        {
            DialogueLua.SetActorField("PlayerCharacter", "Overlay", overlayName);
            // Any other name must resolve through NPCManager; its sprite and local offset are
            // applied before the renderer is shown.
            OverlaySO curr = NPCManager.Instance.GetOverlay(overlayName);
            overlay.sprite = curr.GetOverlaySprite();
            overlay.transform.localPosition = curr.GetOverlayWorldOffset();
            overlay.enabled = true;
            // Gash also starts the flail, four blood effects and portrait 10, which
            // SetPortraitIndex writes into Lua too.
            if (overlayName == "Gash")
            {
                SetAnimatorTrigger("Flail");
                SetPortraitIndex(10);
                smallBloodStream.Play();
                bloodExplosion.Play();
                neckBloodBackwards.Play();
                neckBloodExplosion.Play();
            }

            // Bandage stops the small bleed that portrait 2 starts; SetPortraitIndex(8) checks for
            // this same overlay name.
            if (overlayName == "Bandage")
            {
                smallBloodStream.Stop();
            }
        }
    }

    public Transform GetStartPoint(TimePeriod timePeriod)
    {
        // The dictionary indexer throws KeyNotFoundException for a period without a marker, unlike
        // OnTimePeriodChanged, which checks ContainsKey first.
        return startPoints[timePeriod];
    }
    
    private void CheckPlayerState()
    {
        PlayerState playerState = environmentDataController.GetPlayerState();
        // The selector is live only when actionable and not waiting; every state update recomputes
        // this, so any other state turns it off.
        bool selectorEnabled = playerState == PlayerState.Actionable && !environmentDataController.GetWaiting();
        selector.enabled = selectorEnabled;
        if (selectorEnabled)
        {
            UnsetExclamation();
            SetPlayerAsCameraTarget();
            // Camera boundaries are kept on the beanstalk and in Lab2 and Lab3, so overrides set
            // there survive the return of control.
            if (DialogueLua.GetActorField("PlayerCharacter", "Status").asString != "OnBeanstalk" && 
                EnvironmentManager.Instance.GetCurrentRoom() != Room.Lab3 && 
                EnvironmentManager.Instance.GetCurrentRoom() != Room.Lab2)
            {
                EnvironmentManager.Instance.ResetCameraBoundaries();
            }
        }

        if (playerState == PlayerState.Dialogue)
        {
            // Each entry into dialogue starts a fresh half-second timer, while leaving dialogue
            // clears skip at once.
            StartCoroutine(WaitEnableSkip());   
        }
        else
        {
            allowSkip = false;
        }
    }

    private void OnStartWait()
    {
        // A starting wait freezes the player: animation, velocity and input are cleared and the
        // selector is off until CheckPlayerState re-enables it.
        animator.SetBool("IsMoving", false);
        myRigidbody2D.velocity = Vector2.zero;
        inputDirection = Vector2.zero;
        selector.enabled = false;
        allowSkip = false;
        
        if (environmentDataController.GetPlayerState() == PlayerState.Dialogue)
        {
            StartCoroutine(WaitEnableSkip());   
        }
        else
        {
            UnsetExclamation();
        }
    }

    private void OnEndWait()
    {
    }



    /// <summary>
    /// Waits one frame and retargets the camera only if the player is still actionable, so a state
    /// change in that frame cancels it.
    /// </summary>
    IEnumerator DelayCameraReset()
    {
        yield return null;
        if (environmentDataController.GetPlayerState() == PlayerState.Actionable)
        {
            SetPlayerAsCameraTarget();
        }
    }

    IEnumerator WaitEnableSkip()
    {
        // WaitForSeconds runs on scaled time, so while timeScale is 0 the half-second does not
        // pass; the state is checked again afterwards so dialogue that ended meanwhile leaves skip
        // off.
        yield return new WaitForSeconds(0.5f);
        if (environmentDataController.GetPlayerState() == PlayerState.Dialogue)
        {
            allowSkip = true;
        }
        else
        {
            allowSkip = false;
        }
    }

    public void OnPause()
    {
        // Pause does nothing in MorningTime, nor at EndTime in the Schoolyard.
        if (environmentDataController.GetCurrentTime() == TimePeriod.MorningTime)
        {
            return;
        }
        
        if (environmentDataController.GetCurrentTime() != TimePeriod.EndTime ||
            environmentDataController.GetCurrentRoom().GetRoom() != Room.Schoolyard)
        {
            // Time stops and the state becomes Paused only when not already Paused or Dead, but
            // pausePressed is raised in every case that reaches this block, including an already
            // paused game.
            if (environmentDataController.GetPlayerState() != PlayerState.Paused && environmentDataController.GetPlayerState() != PlayerState.Dead)
            {
                environmentDataController.SetPlayerState(PlayerState.Paused);
                Time.timeScale = 0;   
            }

            pausePressed.RaiseEvent();
        }
    }

    private void OnApplicationFocus(bool focus)
    {
        
        SFXManager.instance.SetFocusMusic(focus);
        // Losing focus saves and zeroes the time scale; regaining it restores the saved value, so
        // a game paused beforehand comes back at 0.
        if (!focus)
        {
            prevTimeScale = Time.timeScale;
            Time.timeScale = 0;   
        
            
        }
        else
        {
            Time.timeScale = prevTimeScale;
        }

    }

    /// <summary>
    /// Driving disables the player's selector, and interaction then goes through the car's
    /// selector; starting and stopping play the same StartCar sound.
    /// </summary>
    public void StartControllingCar()
    {
        controllingCar = true;
        labCar.ActivateCar();
        selector.enabled = false;
        SFXManager.instance.PlayEnvironmentSFX("StartCar");
    }

    public void StopControllingCar()
    {
        labCar.DeactivateCar();
        controllingCar = false;
        selector.enabled = true;
        SFXManager.instance.PlayEnvironmentSFX("StartCar");
    }

    public bool IsControllingCar()
    {
        return controllingCar;
    }

    public void OnMove(InputValue value)
    {
        if (environmentDataController.GetPlayerState() == PlayerState.Actionable && !environmentDataController.GetWaiting())
        {
            // Input counts only when actionable and not waiting; otherwise it is zeroed below so
            // FixedUpdate stops the body.
            inputDirection = value.Get<Vector2>();

            if (controllingCar)
            {
                // While driving the vector goes to the car, and player facing and walk animation
                // are left unchanged.
                labCar.SetInputDirection(inputDirection);
            }
            else
            {
                // Purely vertical input keeps the current facing.
                if (inputDirection.x != 0)
                {
                    SetDirection((inputDirection.x > 0));
                }

                SetAnimatorBool("IsMoving", inputDirection != Vector2.zero);
            }
        }
        else
        {
            inputDirection = Vector2.zero;
        }
    }

    public void OnInteract()
    {
        // Interact and Bonk run the same action, and isTurkish makes exactly one of them live for
        // any language setting.
        if (!isTurkish && environmentDataController.GetPlayerState() == PlayerState.Actionable && !environmentDataController.GetWaiting())
        {
            if (controllingCar == false)
            {
                selector.UseCurrentSelection();
            }
            else
            {
                labCar.CarSelector().UseCurrentSelection();
            }
        }
    }
    
    public void OnBonk()
    {
        if (isTurkish && environmentDataController.GetPlayerState() == PlayerState.Actionable && !environmentDataController.GetWaiting())
        {
            if (controllingCar == false)
            {
                selector.UseCurrentSelection();
            }
            else
            {
                labCar.CarSelector().UseCurrentSelection();
            }
        }
    }
    
    public void OnEat()
    {
        // Raises eatApple only outside NuggetTime and BedroomTime, when actionable, not waiting,
        // not driving and when the current apple is not 5.
        if (environmentDataController.GetCurrentTime() != TimePeriod.NuggetTime && 
            environmentDataController.GetCurrentTime() != TimePeriod.BedroomTime
            && environmentDataController.GetPlayerState() == PlayerState.Actionable && !environmentDataController.GetWaiting()
            && controllingCar == false && environmentDataController.GetCurrentApple() != 5)
        {
            eatApple.RaiseEvent();
        }
    }
    
    public void OnSkip()
    {
        // Needs the Lua flag Master.AllowSkip, dialogue state, allowSkip from WaitEnableSkip and
        // no active wait.
        if (DialogueLua.GetVariable("Master.AllowSkip").asBool && environmentDataController.GetPlayerState() == PlayerState.Dialogue && allowSkip && !environmentDataController.GetWaiting())
        {
            // The conversation control is looked up again when the cached reference is null or
            // destroyed, since Unity's null check also covers destroyed objects.
            if (!kcc)
            {
                kcc = FindAnyObjectByType<KindergartenConversationControl>();
            }
            kcc.SkipAll();
        }
    }
    
    public void OnFastforward()
    {
    }

    void FixedUpdate()
    {
        // Skipped while usePhysics or driving, so falls and the car can move the body without
        // being overwritten.
        if (usePhysics || controllingCar)
        {
            return;
        }
        
        if (environmentDataController.GetPlayerState() == PlayerState.Actionable && !environmentDataController.GetWaiting())
        {
            // Normalising keeps diagonals at the same speed: input (1,1) with moveSpeed 0.5 gives
            // about (0.354, 0.354), length 0.5. Any other state zeroes velocity on each physics
            // step.
            myRigidbody2D.velocity = inputDirection.normalized * moveSpeed;
        }
        else
        {
            myRigidbody2D.velocity = Vector2.zero;
        }
    }

    public void SetLockDirection(bool locked)
    {
        lockDirection = locked;
    }

    private void SetDirection(string faceRight)
    {
        // Only "true" or "True" face right; any other text, including "TRUE", faces left.
        SetDirection(faceRight == "true" || faceRight == "True");
    }

    public void SetDirection(bool faceRight)
    {
        if (!lockDirection)
        {
            // Facing is the sign of the root's x scale, which flips every child with it; y and z
            // scale are forced to 1.
            transform.localScale = new Vector3(faceRight ? 1 : -1, 1, 1);
        }
    }

    private void OnTimePeriodChanged()
    {
        // Cancels every coroutine on this component first, such as pending death timers,
        // slow-downs and cutscene steps; DOTween tweens are not coroutines and keep running.
        StopAllCoroutines();

        animator.speed = 1f;
        SetEndDay(false);
        SetSpriteColor(Color.white);
        SetLockDirection(false);
        SetCollider2D(true);
        SetShadowEnabled(true);
        SetPlayerAsCameraTarget();
        myRigidbody2D.freezeRotation = true;
        transform.eulerAngles = Vector3.zero;
        usePhysics = false;
        myRigidbody2D.gravityScale = 0;
        // Queues the default end event on slot 4 again at every period change.
        environmentDataController.AddAppleEvent(4, defaultEnd, 100);
        SetSortingGroup(SortingGroupID.Player);
        // Sprites are drawn only outside masks at EndTime and ignore masks in every other period.
        SetMaskInteraction(environmentDataController.GetCurrentTime() == TimePeriod.EndTime);
        SetPlayerSpritesEnabled(true);
        SetOverlay(DialogueLua.GetActorField("PlayerCharacter", "Overlay").asString);
        portraitIndex = DialogueLua.GetActorField("PlayerCharacter", "PortraitIndex").asInt;
        controllingCar = false;

        // Placement rules are checked in order and the first match wins; overrideStartPoint skips
        // them all for one change.
        if (!overrideStartPoint)
        {
            if (environmentDataController.GetCurrentTime() == TimePeriod.RecessTime && DialogueLua.GetVariable("StudyHall").asBool)
            {
                print("study hall");
                SetPosition(startPoints[TimePeriod.None].position);
                
            }
            else if (DialogueLua.GetVariable("Player.StartLab").asBool && environmentDataController.GetCurrentTime() == TimePeriod.EndTime)
            {
                // At EndTime with StartLab, the collider stays off and the spawn depends on
                // NuggetRecess; the unfinished case also lowers the sort order to -8.
                SetCollider2D(false);
                if (QuestLog.GetQuestState("NuggetRecess") == QuestState.Success)
                {
                    SetPosition(new Vector3(-1.282f, 1.5f));
                }
                else
                {
                    SetPosition(new Vector3(0.026f, 0.29f));
                    SetSortingGroup(-8);
                }
            }
            else if (QuestLog.GetQuestState("FinalSchoolyard") == QuestState.Success && environmentDataController.GetCurrentTime() == TimePeriod.MorningTime)
            {
                // With FinalSchoolyard done, the morning spawn hides the player and registers a
                // Classroom start event that runs the trap door spit-out and shows the sprites
                // again.
                SetPosition(new Vector3(0f, -0.8f));
                SetMaskInteraction(true);
                SetPlayerSpritesEnabled(false);
                environmentDataController.AddStartEvent(() =>
                {
                    FindAnyObjectByType<TrapDoorBehavior>().StartSpitOut();
                    SetPlayerSpritesEnabled(true);
                }, Room.Classroom, -1);
               
            }
            else if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
            {
                // With FinalMorningTime done, each period has a fixed spawn; any period not listed
                // here leaves the player where it was.
                if (environmentDataController.GetCurrentTime() == TimePeriod.LunchTime)
                {
                    SetPosition(new Vector3(-1.29f, -0.197f));
                    SetDirection(true);
                }
                else if (environmentDataController.GetCurrentTime() == TimePeriod.RecessTime)
                {
                    quickReset = false;
                    SetPosition(new Vector3(-2.7f, -0.5f));
                    SetDirection(true);
                }
                else if (environmentDataController.GetCurrentTime() == TimePeriod.EndTime)
                {
                    SetMaskInteraction(false);
                    // The first EndTime arrival after RecessTime uses the far spot and sets
                    // quickReset; later arrivals without a RecessTime in between use the quick
                    // spot, reset the animation to Idle and stop music.
                    if (quickReset)
                    {
                        SetPosition(new Vector3(-1.9f, -0.936f));
                        SetPlayerSpritesEnabled(true);
                        SetSortingGroup(SortingGroupID.Player);
                        SetAnimatorTrigger("Idle");
                        SFXManager.instance.StopMusic();
                    }
                    else
                    {
                        SetPosition(new Vector3(-2.215f,1.372f));
                        quickReset = true;
                    }
                   
                }
            }
            else
            {
                // Default: the marker's position and scale, or the origin with the scale unchanged
                // when the period has no marker.
                if (startPoints.ContainsKey(environmentDataController.GetCurrentTime()))
                {
                    SetPosition(startPoints[environmentDataController.GetCurrentTime()].position);
                    transform.localScale = startPoints[environmentDataController.GetCurrentTime()].localScale;
                }
                else
                {
                    SetPosition(Vector3.zero);
                }
            }
        }
        else
        {
            overrideStartPoint = false;
        }
    }

    /// <summary>
    /// Runs as the slot-4 apple event queued in OnTimePeriodChanged: locks facing until the next
    /// period change, rings the bell and has the teacher start interacting after one second.
    /// </summary>
    public void DefaultEnd()
    {
        SetLockDirection(true);
        SFXManager.instance.PlayEnvironmentSFX("Bell", 5);
        NPCManager.Instance.GetNPC("Teacher").UpdateNPCStatus("DefaultEnd");
        NPCManager.Instance.GetNPC("Teacher").DelayStartInteract(1f);
    }

    public void SetCollider2D(bool isEnabled)
    {
        myCollider2D.enabled = isEnabled;
    }

    public void SetSortingGroup(int sortingOrder)
    {
        sortingGroup.sortingOrder = sortingOrder;
    }

    public void SetShadowEnabled(bool visible)
    {
        // Looks up the shadow's SpriteRenderer on each call, so the shadow transform needs one.
        shadow.GetComponent<SpriteRenderer>().enabled = visible;
    }

    public void UpdatePlayerStatus(string status)
    {
        DialogueLua.SetActorField("PlayerCharacter", "Status", status);
    }

    public void SetAnimatorBool(string parameter, bool value)
    {
        animator.SetBool(parameter, value);
    }

    public void SetAnimatorTrigger(string trigger)
    {
        animator.SetTrigger(trigger);
    }

    public void SetAnimatorTrigger(string trigger, float delay)
    {
        // Runs as a coroutine on scaled time, so a time period change before the delay ends
        // cancels the trigger.
        StartCoroutine(WaitSetTrigger(trigger, delay));
    }

    IEnumerator WaitSetTrigger(string trigger, float delay)
    {
        yield return new WaitForSeconds(delay);
        SetAnimatorTrigger(trigger);
    }

    public void StartSlowAnimator()
    {
        StartCoroutine(SlowAnimator());
    }

    /// <summary>
    /// Brings animation to a halt over 100 frames: speed 1.00, 0.99 and so on down to 0.01, then 0;
    /// at frame 50 it is 0.5. The length depends on frame rate, and OnTimePeriodChanged resets
    /// speed to 1.
    /// </summary>
    IEnumerator SlowAnimator()
    {
        for (int i = 100; i > 0; i--)
        {
            animator.speed = i * .01f;
            yield return null;
        }

        animator.speed = 0f;
    }
    
    /// <summary>
    /// Enters dialogue: stops the walk, velocity and input, then turns toward the speaker, facing
    /// left at equal x, unless facing is locked.
    /// </summary>
    public void OnConversationStart(Transform actor)
    {
        environmentDataController.SetPlayerState(PlayerState.Dialogue);
        animator.SetBool("IsMoving", false);
        myRigidbody2D.velocity = Vector2.zero;
        inputDirection = Vector2.zero;
        SetDirection(transform.position.x < actor.position.x);        
    }

    public void OnConversationLine(Subtitle subtitle)
    {
    }

    public void EndConversation()
    {
        // Control returns a frame later and only if the state is not Transitioning, so a room or
        // period change started in the same frame keeps control; both skip flags are cleared at
        // once.
        StartCoroutine(WaitEndConvo());
        allowSkip = false;
        FindFirstObjectByType<KindergartenConversationControl>().skipAll = false;
    }

    IEnumerator WaitEndConvo()
    {
        yield return null;
        if (environmentDataController.GetPlayerState() != PlayerState.Transitioning)
        {
            environmentDataController.SetPlayerState(PlayerState.Actionable);
        }
    }

    public void SetExclamation()
    {
        // Attaches the exclamation to the selector's current usable, using the car's selector
        // while driving; does nothing without a controller or outside actionable, non-waiting
        // state.
        if (exclamationController != null && environmentDataController.GetPlayerState() == PlayerState.Actionable && !environmentDataController.GetWaiting())
        {
            if (controllingCar)
            {
                exclamationController.AttachExclamtion(labCar.CarSelector().CurrentUsable.transform);
            }
            else
            {
                exclamationController.AttachExclamtion(selector.CurrentUsable.transform);    
            }
            
        }
    }
    
    public void SetExclamation(Transform target)
    {
        exclamationController.AttachExclamtion(target);    
    }

    public void UnsetExclamation()
    {
        if (exclamationController != null)
        {
            exclamationController.DetachExclamation();
        }
    }

    public void SetPosition(Vector3 position)
    {
        transform.position = position;
    }

    public void ForceMove(Vector2 movement, float duration, PlayerState ps = PlayerState.None, TweenCallback del = null)
    {
        // Physics is off so the tween owns the transform, and the wait keeps input and FixedUpdate
        // out; x of zero keeps the current facing.
        myRigidbody2D.simulated = false;
        inputDirection = Vector2.zero;
        environmentDataController.AddWait();
        animator.SetBool("IsMoving", true);
        if (movement.x > 0f)
        {
            SetDirection(true);
        } else if (movement.x < 0f)
        {
            SetDirection(false);
        }

       // SetRelative makes movement an offset. On completion the wait is released, walking stops,
       // the state is applied unless it is None, physics resumes, and only then del runs, because
       // it is appended after the inline handler.
       transform.DOMove(movement, duration).SetEase(Ease.Linear).SetRelative(true).OnComplete(() =>
       {
           environmentDataController.RemoveWait();
           animator.SetBool("IsMoving", false);
           if (ps != PlayerState.None)
           {
               environmentDataController.SetPlayerState(ps);
           }
           myRigidbody2D.simulated = true;
       }).onComplete += del;
    }

    public void ForceMoveX(string distanceAndDuration)
    {
        // Parses "distance duration" with invariant culture, for example "-0.25 0.5" moves 0.25
        // left over half a second; text with fewer than two parts throws IndexOutOfRangeException.
        float x = float.Parse(distanceAndDuration.Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture);
        float duration = float.Parse(distanceAndDuration.Split(' ')[1], System.Globalization.CultureInfo.InvariantCulture);
        ForceMove(new Vector2(x, 0f), duration, PlayerState.None, null);
    }

    /// <summary>
    /// A fixed step of 0.1 up over 0.25 s with the same wait and physics handling as ForceMove;
    /// ForceMoveYDown is its mirror.
    /// </summary>
    public void ForceMoveY()
    {
        myRigidbody2D.simulated = false;
        inputDirection = Vector2.zero;
        environmentDataController.AddWait();
        animator.SetBool("IsMoving", true);
        
        transform.DOMoveY(0.1f, 0.25f).SetEase(Ease.Linear).SetRelative(true).OnComplete(() =>
        {
            environmentDataController.RemoveWait();
            animator.SetBool("IsMoving", false);
            myRigidbody2D.simulated = true;
        });
    }
    
    public void ForceMoveYDown()
    {
        myRigidbody2D.simulated = false;
        inputDirection = Vector2.zero;
        environmentDataController.AddWait();
        animator.SetBool("IsMoving", true);
        
        transform.DOMoveY(-0.1f, 0.25f).SetEase(Ease.Linear).SetRelative(true).OnComplete(() =>
        {
            environmentDataController.RemoveWait();
            animator.SetBool("IsMoving", false);
            myRigidbody2D.simulated = true;
        });
    }

    public void WalkToPoint(Vector2 destination, float duration = 0, TweenCallback del = null, bool nearPoint = false)
    {
        // Paths start at the shadow, the player's feet, not at the root transform.
        Vector3[] wayPoints = EnvironmentManager.Instance.GetPath(shadow.position, destination, nearPoint);

        // Duration 0 means 0.09 s per waypoint and -1 means 0.25 s per waypoint, so 12 waypoints
        // give 1.08 s or 3 s; any other value is used as given.
        if (duration == 0)
        {
            duration = wayPoints.Length * 0.09f;
        }
        
        if (duration == -1)
        {
            duration = wayPoints.Length * 0.25f;
        }

        latestWalkDuration = duration;
        
        // Appended after del: adding a null del to it leaves just this delegate, so the wait taken
        // below is released after the caller's callback on every completion.
        TweenCallback removeWait = () =>
        {
            environmentDataController.RemoveWait();
        };
        
        myRigidbody2D.simulated = false;
        inputDirection = Vector2.zero;
        environmentDataController.AddWait();
        animator.SetBool("IsMoving", true);
        transform.DOPath(wayPoints, duration).SetEase(Ease.Linear).OnWaypointChange(
                (i) =>
                {
                    // At each waypoint the player turns toward the next point's x; the guard skips
                    // the index past the last point.
                    if (i < wayPoints.Length)
                    {
                        SetDirection(transform.localPosition.x < wayPoints[i].x);
                    }
                })
            .OnComplete(() =>
            {
                SetAnimatorBool("IsMoving", false);
                myRigidbody2D.simulated = true;
            }).onComplete += del + removeWait;
    }
    
    public void WalkStraightLine(Vector2 destination, float duration = 0, TweenCallback del = null)
    {
        // Facing changes only when x differs, so a purely vertical walk keeps it.
        if (transform.position.x != destination.x)
        {
            SetDirection(transform.position.x < destination.x);
        }
        
        if (duration == 0)
        {
            // Duration 0 becomes the distance, one unit per second: a point 0.5 units away takes
            // 0.5 s.
            duration = Vector3.Distance(destination, transform.position);
        }

        latestWalkDuration = duration;
        
        myRigidbody2D.simulated = false;
        inputDirection = Vector2.zero;
        environmentDataController.AddWait();
        animator.SetBool("IsMoving", true);
        // The Vector2 destination widens to z 0; completion releases the wait before del runs.
        transform.DOMove(destination, duration).SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                environmentDataController.RemoveWait();
                animator.SetBool("IsMoving", false);
                myRigidbody2D.simulated = true;
            }).onComplete += del;
    }

    public void WalkToAccessPoint(Room room, float duration, TweenCallback del = null)
    {
        // Walks to the marker the current room gives for entering the named room; WalkToPoint's 0
        // and -1 defaults apply to the duration.
        WalkToPoint(EnvironmentManager.Instance.GetRoom(EnvironmentManager.Instance.GetCurrentRoom()).GetPlayerStartPoint(room).position, duration, del);
    }    

    private void PlayerWalkToNurse()
    {
        // An outer wait spans the walk's own wait and is released only after the nurse dialogue
        // fires, so control cannot return in between; the sequences below repeat this pattern.
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(1.279f, -0.43f), 1.5f, () =>
        {
            NPCManager.Instance.GetNPC("Nurse").FireDialogue();
            environmentDataController.RemoveWait();
        });
    }

    private void PlayerWalkToNurseBandage()
    {
        // No outer wait here: the walk's own wait is released right after the nurse dialogue is
        // fired.
        WalkToPoint(new Vector2(1.184f, -0.5f), 1.5f, () =>
        {
            NPCManager.Instance.GetNPC("Nurse").FireDialogue();
        });
    }
    
    private void ForceMoveEmmyGarden()
    {
        // These fixed nudges hand control back by setting Actionable when the move ends.
        ForceMove(new Vector2(0f, -0.15f), 0.5f, PlayerState.Actionable);
    }

    private void ForceMoveSupportGroup()
    {
        ForceMove(new Vector2(0.1f, 0f), 0.5f, PlayerState.Actionable);
    }
    
    private void ForceMoveDeskBlock()
    {
        ForceMove(new Vector2(-0.15f, 0f), 0.5f, PlayerState.Actionable);
    }

    private void KickOutOfGroup()
    {
        WalkToPoint(new Vector3(-0.77f, -0.594f), 0, () =>
        {
            FindObjectOfType<Carla>().WalkToPlayerFailedVent();
        });
    }
    
    private void KickOutOfGroupFromVent()
    {
        WalkToPoint(new Vector3(-0.76f, -0.59f), 0, () =>
        {
            // The trigger is re-enabled and the return dialogue fired only while that quest is
            // active; otherwise the walk ends with nothing more.
            if (QuestLog.GetQuestState("CarlaStudyHall") == QuestState.Active)
            {
                GameObject.Find("RestrictedSectionTrigger").GetComponent<BoxCollider2D>().enabled = true;
                NPCManager.Instance.GetNPC("Carla").FireDialogue("ReturnedEarly");
            }
        });
    }

    private void ForceBackLunch()
    {
        // The player is pushed to whichever side of the lunch NPC it stands on. Afterwards, if the
        // named NPC's status is Dude! or AwaitingReturn, a wait is held while that NPC walks over
        // and starts dialogue; Dude! also sets its portrait to 2 first.
        if (transform.position.x < NPCManager.Instance.GetNPC("Applegate_Lunch").transform.position.x)
        {
            WalkStraightLine(new Vector2(-0.3f, 0f), 0, () =>
            {
                NPCBehavior carla = NPCManager.Instance.GetNPC("Carla");
                if (carla.GetCurrentNPCStatus() =="Dude!" || carla.GetCurrentNPCStatus() == "AwaitingReturn")
                {
                    environmentDataController.AddWait();
                    if (carla.GetCurrentNPCStatus() == "Dude!")
                    {
                        carla.SetPortraitIndex(2);
                    }
                    
                    carla.WalkToPoint(transform.position, 2, true, () =>
                    {
                        carla.FireDialogue();
                        environmentDataController.RemoveWait();
                    }, true);
                }
            });    
        }
        else
        {
           WalkStraightLine(new Vector2(2.273f, -0.02f), 0, () =>
            {
                NPCBehavior carla = NPCManager.Instance.GetNPC("Carla");
                if (carla.GetCurrentNPCStatus() =="Dude!" || carla.GetCurrentNPCStatus() == "AwaitingReturn")
                {
                    environmentDataController.AddWait();
                    if (carla.GetCurrentNPCStatus() == "Dude!")
                    {
                        carla.SetPortraitIndex(2);
                    }
                    carla.WalkToPoint(transform.position, 2, true, () =>
                    {
                        carla.FireDialogue();
                        environmentDataController.RemoveWait();
                    }, true);
                }
            }); 
        }
    }

    private void TossToiletPaper()
    {
        // The wait lasts through the walk and the throw, and ThrowTP releases it after firing the
        // dialogue.
        environmentDataController.AddWait();
        WalkToPoint(new Vector3(1.893f, -0.085f), 1f, () =>
        {
            SetDirection(false);
            StartCoroutine(ThrowTP());
        }); 
    }
    
    IEnumerator ThrowTP()
    {
        SetAnimatorTrigger("Punch");
        FindObjectOfType<InventoryBehavior>().UseItem("ToiletPaper");
        SplinePositioner tp = GameObject.Find("ThrownTP").GetComponent<SplinePositioner>();
        yield return new WaitForSeconds(0.25f);
        tp.GetComponent<SpriteRenderer>().enabled = true;
        // The percent grows by frame time, so the flight takes about one second of scaled time
        // whatever the frame rate.
        float currPercent = 0f;

        while (currPercent < 1f)
        {
            currPercent += Time.deltaTime;
            tp.SetPercent(currPercent);
            yield return null;
        }
        tp.GetComponent<SpriteRenderer>().enabled = false;
        
        yield return new WaitForSeconds(0.5f);
        NPCManager.Instance.GetNPC("Regis").FireDialogue();
        environmentDataController.RemoveWait();
    }

    private void PresentGuppy()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector3(0.862f, -0.713f), 1f, () =>
        {
            SetDirection(true);
            StartCoroutine(DelayThrowGuppy());
        });
    }

    IEnumerator DelayThrowGuppy()
    {
        SetAnimatorTrigger("Punch");
        FindObjectOfType<InventoryBehavior>().UseItem("Guppy");
        SplinePositioner guppy = GameObject.Find("GuppySchoolyard").GetComponent<SplinePositioner>();
        Gator gator = GameObject.Find("Gator").GetComponent<Gator>();
        yield return new WaitForSeconds(0.25f);
        guppy.GetComponent<SpriteRenderer>().enabled = true;
        int i = 0;
        // The fish covers its spline in 45 frames at i/45, so frame 30, two thirds along, triggers
        // the first chomp; this timing is frame-based, not time-based.
        while (i < 45)
        {
            guppy.SetPercent(i / 45f);
            if (i == 30)
            {
                gator.SetAnimatorTrigger("QuickChomp");
            }
            yield return null;
            i++;
        }

        guppy.GetComponent<SpriteRenderer>().enabled = false;
        
        i = 0;
        // Two more chomps 0.1 s apart; two seconds later the arm appears, the dialogue fires and
        // the wait from PresentGuppy is released.
        while (i < 2)
        {
            gator.SetAnimatorTrigger("QuickChomp");
            SFXManager.instance.PlayEnvironmentSFX("GatorBite2", 3);
            yield return new WaitForSeconds(0.1f);
            i++;
        }
        
        yield return new WaitForSeconds(1f);
        SFXManager.instance.PlayEnvironmentSFX("LindaGrowl", 5);
        yield return new WaitForSeconds(1f);
        gator.SetAnimatorTrigger("HoldMouthOpen");
        GameObject.Find("JanitorArmLinda").GetComponent<SpriteRenderer>().enabled = true;
        NPCManager.Instance.GetNPC("Davey").FireDialogue("GetTheArm");
        environmentDataController.RemoveWait();
    }

    private void GrabArmFromLinda()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector3(1.192f, -0.849f), 1f, () =>
        {
            SetAnimatorTrigger("Punch");
            StartCoroutine(WaitGrabArm());
        });
    }

    IEnumerator WaitGrabArm()
    {
        // The item is granted after 0.25 s, and the wait from GrabArmFromLinda is released only
        // after the mouth closes a second later.
        yield return new WaitForSeconds(0.25f);
        FindObjectOfType<InventoryBehavior>().GetItem("JanitorArm");
        GameObject.Find("JanitorArmLinda").GetComponent<SpriteRenderer>().enabled = false;

        yield return new WaitForSeconds(1f);
        GameObject.Find("Gator").GetComponent<Gator>().SetAnimatorTrigger("CloseMouth");
        environmentDataController.RemoveWait();
    }

    private void BreakPlaygroundWindow()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector3(-1.493f, -0.21f), 1f, () =>
        {
            SetDirection(false);
            StartCoroutine(WaitThrowRockPlayground());
        });
    }

    IEnumerator WaitThrowRockPlayground()
    {
        yield return new WaitForSeconds(.5f);
        SetAnimatorTrigger("Punch");
        yield return new WaitForSeconds(0.25f);
        // The rock starts at a fixed local spot and flies for 0.25 s; the broken window appears as
        // it lands, the exit becomes usable half a second later and the window dialogue fires
        // after another half second, releasing the wait from BreakPlaygroundWindow.
        Transform rock = GameObject.Find("PlaygroundRock").transform; 
        rock.localPosition = new Vector2(-1.577f, -0.19f);
        rock.GetComponent<SpriteRenderer>().enabled = true;
        rock.DOLocalMove(new Vector2(-1.959f, 0.123f), .25f).SetEase(Ease.Linear);
        FindObjectOfType<InventoryBehavior>().UseItem("Rock");

        yield return new WaitForSeconds(0.25f);
        GameObject.Find("PlaygroundWindowBroken").GetComponent<SpriteRenderer>().enabled = true;
        SFXManager.instance.PlayEnvironmentSFX("Shatter", 3);
        rock.GetComponent<SpriteRenderer>().enabled = false;
        
        yield return new WaitForSeconds(.5f);
        GameObject.Find("BrokenWindowEmptyClassToRecess").GetComponent<InteractableObjectBehavior>().SetInteractableObject(true);

        yield return new WaitForSeconds(.5f);
        GameObject.Find("PlaygroundWindow").GetComponent<DialogueSystemTrigger>().Fire(transform);
        environmentDataController.RemoveWait();
    }

    private void WalkBackJanitorHallway()
    {
        ForceMove(new Vector3(0.1f, 0f), 0.5f);
    }

    private void SetPlayerState(string state)
    {
        // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is not a
        // PlayerState member.
        environmentDataController.SetPlayerState((PlayerState)Enum.Parse(typeof(PlayerState), state));
    }

    public void SetMaskInteraction(bool masked)
    {
        // Queries children on each call, so renderers added after Awake are covered; true draws
        // them only outside sprite masks, false ignores masks.
        SpriteRenderer[] spriteRenderers = this.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer spriteRenderer in spriteRenderers)
        {
            if (masked)
            {
                spriteRenderer.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
            }
            else
            {
                spriteRenderer.maskInteraction = SpriteMaskInteraction.None;
            }
        }
    }

    public void SetPlayerSpritesEnabled(bool visible)
    {
        // Uses the array cached in Awake; besides visibility it resets every non-shadow colour to
        // white, undoing burns and tints.
        foreach (var sprite in allSprites)
        {
            sprite.enabled = visible;
            if (sprite.transform != shadow)
            {
                sprite.color = Color.white;
            }
        }
    }
    
    private void JumpOnToilet()
    {
        // The collider goes off for the jump and stays off here; the wait is held until
        // WaitOpenToiletVent finishes 2.5 s after landing.
        environmentDataController.AddWait();
        SetAnimatorBool("OverrideWalk", true);
        SetAnimatorTrigger("Jump");
        SetCollider2D(false);
        WalkStraightLine(new Vector2(1.2f, 0.2f), 0.5f, () =>
        {
            SetDirection(false);
            SetAnimatorTrigger("Pull");
            SetAnimatorBool("OverrideWalk", false);
            StartCoroutine(WaitOpenToiletVent());
        } );
    }
    
    IEnumerator WaitOpenToiletVent()
    {
        yield return new WaitForSeconds(1.5f);
        SetAnimatorTrigger("Fling");
        NPCManager.Instance.GetNPC("Carla").SetAnimatorTrigger("Fling");
        GameObject.Find("BathroomVent").GetComponent<InteractableObjectBehavior>().SetSprite(0);
        SFXManager.instance.PlayEnvironmentSFX("VentOpen", 5);

        yield return new WaitForSeconds(1f);
        NPCManager.Instance.GetNPC("Carla").FireDialogue("OpenedVent");
        environmentDataController.RemoveWait();
    }

    private void EnterBathroomVent(string room)
    {
        // The room change is requested inside the walk callback, before the outer wait is
        // released.
        environmentDataController.AddWait();
        SetAnimatorBool("OverrideWalk", true);
        SetAnimatorTrigger("Jump");
        SetCollider2D(false);
        WalkStraightLine(new Vector2(1.2f, 0.2f), 0.5f, () =>
        {
            SetDirection(false);
            SetAnimatorBool("OverrideWalk", false);
            SetAnimatorTrigger("Idle");
            EnvironmentManager.Instance.ChangeRoomVent(room);
            environmentDataController.RemoveWait();
        } );
    }

    public void SetOnBeanstalk()
    {
        SetAnimatorBool("OverrideWalk", true);
        SetAnimatorTrigger("Climb");
        SetShadowEnabled(false);
        // The OnBeanstalk status makes CheckPlayerState keep the camera boundaries, so the
        // override from JumpOnBeanstalk is not reset.
        UpdatePlayerStatus("OnBeanstalk");
    }

    public void FallOffBeanstalk()
    {
        StartCoroutine(StartFallBeanstalk());
    }

    IEnumerator StartFallBeanstalk()
    {
        // The wait spans the whole fall. Timeline: 1 s pause, 0.5 s walk out, 0.5 s tilted drop to
        // -85 degrees, rotation snapped back, then 2 s before CallDeath; the wait is released only
        // after death is raised.
        environmentDataController.AddWait();
        SetPosition(new Vector3(-1.415f, 0.77f));
        yield return null;
        SetCollider2D(false);
        environmentDataController.SetPlayerState(PlayerState.Dead);
        SetPosition(new Vector3(-1.415f, 0.77f));
        yield return new WaitForSeconds(1f);
        SetShadowEnabled(false);
        SetMaskInteraction(true);
        WalkStraightLine(new Vector2(-1.245f, 0.77f), 0.5f, () =>
        {
            SetAnimatorTrigger("Flail");
            SetAnimatorBool("OverrideWalk", true);
        });
        yield return new WaitForSeconds(0.5f);
        float duration = 0.5f;
        this.transform.DORotate(new Vector3(0f, 0f, -85), duration).SetEase(Ease.Linear);
        this.transform.DOMove(new Vector3(-1.116f, -0.026f), duration).SetEase(Ease.Linear);

        yield return new WaitForSeconds(duration);
        this.transform.eulerAngles = Vector3.zero;

        SetAnimatorTrigger("NeckSnap");
        SFXManager.instance.PlayEnvironmentSFX("LegBreak");
        SetPortraitIndex(6);
        yield return new WaitForSeconds(2f);
        CallDeath("Beanstalk");
        environmentDataController.RemoveWait();
    }

    private void JumpOnBeanstalk()
    {
        environmentDataController.AddWait();
        SetAnimatorBool("OverrideWalk", true);
        SetAnimatorTrigger("Jump");
        // Jump and Climb are set in the same frame; the wait ends when the walk finishes and the
        // camera boundaries are raised.
        SetAnimatorTrigger("Climb");
        SetShadowEnabled(false);
        UpdatePlayerStatus("OnBeanstalk");
        WalkStraightLine(new Vector2(-0.81f, 0.195f), 0.5f, () =>
        {
            environmentDataController.RemoveWait();
            EnvironmentManager.Instance.OverrideCameraBoundries(1.6f);
        });
    }

    public void GetOffBeanstalk()
    {
        environmentDataController.AddWait();
        SetDirection(true);
        SetAnimatorTrigger("Jump");
        
        WalkStraightLine(new Vector2(-0.711f, -0.152f), 0.5f, () =>
        {
            SetShadowEnabled(true);
            // ResetAnimator clears the OnBeanstalk status, so later state checks reset camera
            // boundaries again.
            ResetAnimator();
            environmentDataController.RemoveWait();
        });
    }

    public void ResetAnimator()
    {
        SetAnimatorBool("OverrideWalk", false);
        SetAnimatorTrigger("Idle");
        UpdatePlayerStatus("None");
    }

    public void GoDownSlide()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(0.606f, 0.471f), 0.25f, () =>
        {
            SetCollider2D(false);
            SetDirection(true);
            SetAnimatorBool("OverrideWalk", true);
            SetAnimatorTrigger("Sit");
            SetMaskInteraction(true);
            StartCoroutine(SlideCoroutine());
            environmentDataController.RemoveWait();
        });
    }

    IEnumerator SlideCoroutine()
    {
        // Remembers whether the small bleed was playing so the normal exit can restart it; the
        // three light flashes take 3 s.
        bool restartBlood = smallBloodStream.isPlaying;
        
        environmentDataController.AddWait();
        yield return new WaitForSeconds(0.5f);
        smallBloodStream.Stop();
        WalkStraightLine(new Vector2(0.906f, 0.441f), 0.5f);
        yield return new WaitForSeconds(1f);
        SFXManager.instance.PlayEnvironmentSFX("SlideScan");
        SpriteSwapper slideLight1 = GameObject.Find("SlideLightNormal").GetComponent<SpriteSwapper>();
        for (int i = 0; i < 3; i++)
        {
            slideLight1.SetSprite(3);
            SFXManager.instance.PlayEnvironmentSFX("SlideBeep");
            yield return new WaitForSeconds(.5f);
            slideLight1.SetSprite(0);
            yield return new WaitForSeconds(.5f);
        }


        if (NPCManager.Instance.GetNPC("Teacher").GetCurrentNPCStatus() ==  "BlockingFort")
        {
            NPCManager.Instance.GetNPC("Teacher").UpdateNPCStatus("BlockingFortSlide");
        }

        // With AliceRecess entry 5 done the lab light turns on: apple 5 only beeps and changes the
        // light, any other apple changes the room to the lab and resets mask, sort order and
        // animation in the callback. The wait is released in both cases.
        if (QuestLog.GetQuestEntryState("AliceRecess", 5) == QuestState.Success)
        {
            GameObject.Find("SlideLightToLab").GetComponent<SpriteSwapper>().SetSprite(1);
            yield return new WaitForSeconds(.5f);
            if (environmentDataController.GetCurrentApple() == 5)
            {
                SFXManager.instance.PlayPitch("SlideBeep", 2f);
                yield return new WaitForSeconds(1f);
                SFXManager.instance.PlayPitch("SlideBeep", 0.5f);
                GameObject.Find("SlideLightToLab").GetComponent<SpriteSwapper>().SetSprite(2);
            }
            else
            {
                SFXManager.instance.PlayPitch("SlideBeep", 2f);
                EnvironmentManager.Instance.ChangeRoom(Room.Lab, Room.Playground, () =>
                {
                    this.SetMaskInteraction(false);
                    this.SetSortingGroup(-8);
                    SetAnimatorBool("OverrideWalk", false);
                    SetAnimatorTrigger("Idle");
                });
            }
            
            environmentDataController.RemoveWait();
        }
        else
        {
            // Normal exit: the player drops out at the bottom and gets collider, mask and control
            // back; an active AliceRecess entry 2 then has an NPC start the Undefended
            // interaction.
            SetPosition(new Vector2(0.766f, -0.064f));
            WalkStraightLine(new Vector2(1.038f, -0.29f), 0.5f);
            yield return new WaitForSeconds(.75f);
            if (restartBlood)
            {
                smallBloodStream.Play();
            }
            SetAnimatorBool("OverrideWalk", false);
            SetAnimatorTrigger("Idle");
            environmentDataController.RemoveWait();
            SetMaskInteraction(false);
            SetCollider2D(true);
            if (QuestLog.GetQuestEntryState("AliceRecess", 2) == QuestState.Active)
            {
                NPCManager.Instance.GetNPC("Davey").DelayStartInteract(.5f, "Undefended");
            }
        }
    }
    
    private void EatGoo()
    {
        // Tints the head green and queues the transformation as a slot-4 apple event; GetCured
        // fades the tint back and removes that event by name.
        headSprite.DOColor(new Color(.8f, 1, .8f), 0.5f);
        environmentDataController.AddAppleEvent(4, turnIntoMonster, -100);
    }

    private void GetCured()
    {
        headSprite.DOColor(new Color(1f, 1f, 1f), 2f);
        environmentDataController.RemoveAppleEvent("TurnIntoMonster", 4);
    }
    
    public void RespawnPlayer()
    {
        // Undoes head-loss effects: stops the bleed, shows the head and returns movement to
        // FixedUpdate.
        headBloodStream.Stop();
        bloodExplosion.Stop();
        SetAnimatorTrigger("Idle");
        headSprite.enabled = true;
        usePhysics = false;
    }
    
    public void CallDeath(string deathMessage)
    {

        // Shared end of the death sequences: fades music, sets Dead and raises the death event
        // with the message; CallDeathLinda does the same without the fade, taking its message from
        // the monster behaviour.
        SFXManager.instance.FadeOutMusic(0.2f, "None");
        environmentDataController.SetPlayerState(PlayerState.Dead);
        callDeath.SetDescription(deathMessage);
        callDeath.RaiseEvent();
        
    }

    public void CallDeathLinda()
    {
        environmentDataController.SetPlayerState(PlayerState.Dead);
        callDeath.SetDescription(FindAnyObjectByType<RegisMonsterBehavior>().GetDeathMessage());
        callDeath.RaiseEvent();
    }
    
    public void GetElectrocuted()
    {
        environmentDataController.SetPlayerState(PlayerState.Dead);
        StartCoroutine(ElectrocutedRoutine());
    }
    
    IEnumerator ElectrocutedRoutine()
    {
        SFXManager.instance.PlayEnvironmentSFX("Electrocution");
        SetAnimatorTrigger("Electrocute");
        Transform clone = GameObject.Find("ElectrocutedChild").transform;
        GameObject.Find("ElectricFloor").GetComponent<ParticleSystem>().Play();
        clone.GetComponentInChildren<Animator>().SetTrigger("Electrocute");
        clone.localPosition = transform.localPosition;
        // Sixteen steps 0.15 s apart (2.4 s) alternate sort order 1 on even steps and 3 on odd
        // ones, layering the player against the double; the double is then moved far away and
        // death follows 2 s later.
        for (int i = 0; i < 16; i++)
        {
            yield return new WaitForSeconds(0.15f);
            if (i % 2 == 1)
            {
                SetSortingGroup(3);
            }
            else
            {
                SetSortingGroup(1);
            }
        }
        SFXManager.instance.PlayEnvironmentSFX("BasicHit");
        SetSpriteColor(new Color(0.5f, 0.5f, 0.5f));
        SetPortraitIndex(10);
        clone.transform.position = new Vector3(0f, 20f, 0f);
        yield return new WaitForSeconds(2f);
        CallDeath("Electrocution");
    }

    public void MoveToPlaceTrap()
    {
        environmentDataController.AddWait();
        WalkToPoint(new Vector3(1.932f, -0.56f), .5f, () =>
        {
            SetDirection(true);
            SetAnimatorTrigger("Punch");
            GameObject.Find("RabbitTrapTrigger").GetComponent<BoxCollider2D>().enabled = true;
            GameObject.Find("BearTrapPlayground").GetComponent<SpriteRenderer>().enabled = true;
            environmentDataController.RemoveWait();
        }, true);
    }

    private void JumpOffDivingBoard()
    {
        // Dead is set before walking so input stops; the dive path starts after the walk.
        environmentDataController.SetPlayerState(PlayerState.Dead);
        SetSortingGroup(1);
        WalkStraightLine(new Vector2(2.13f, -0.485f), 1f, () =>
        {
            StartCoroutine(FollowDivePath());
        });
    }

    public void JumpIntoCave()
    {
        StartCoroutine(FollowDivePath());
    }
    
    private void JumpIntoCavePlayground()
    {
        environmentDataController.SetPlayerState(PlayerState.Dead);
        SetShadowEnabled(false);
        SFXManager.instance.PlayEnvironmentSFX("Boing");
        OverrideWalk(true);
        SetAnimatorTrigger("Dive");
        // Chained walks: the mask applies only to the second drop, then thud and shake are
        // scheduled for 3 s and death for 4 s.
        WalkStraightLine(new Vector2(-1.392f, -0.162f), 0.5f, () =>
        {
            SetMaskInteraction(true);
            WalkStraightLine(new Vector2(-1.392f, -0.7f), 0.3f, () =>
            {
                SFXManager.instance.DelayEnvironmentSFX("Thud", 3f);
                DelayCameraShake(3f);
                DelayCallDeath(4f, "Dive");
            });
        });
    }
    
    void DelayCameraShake(float delay)
    {
        StartCoroutine(DelayCameraShakeCoroutine(delay));
    }

    IEnumerator DelayCameraShakeCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        FindAnyObjectByType<ProCamera2DShake>().Shake(2);
    }

    public void OverrideWalk(bool active)
    {
        SetAnimatorBool("OverrideWalk", active);
    }

    IEnumerator FollowDivePath()
    {
        environmentDataController.AddWait();
        SetCollider2D(false);
        yield return new WaitForSeconds(0.5f);
        SFXManager.instance.PlayEnvironmentSFX("Boing");
        SetAnimatorTrigger("Dive");
        SetShadowEnabled(false);
        
        float duration = 0.75f;
        float curr = 0f;
        SplinePositioner sp = GameObject.Find("DivePathFollower").GetComponent<SplinePositioner>();
        sp.SetPercent(0f);
        // Parented to the spline follower, whose percent follows elapsed time for about 0.75 s,
        // waiting one frame's delta per step.
        transform.parent = sp.transform;
        while (curr < duration)
        {
            curr += Time.deltaTime;
            sp.SetPercent(curr / duration);
            yield return new WaitForSeconds(Time.deltaTime);
        }
        
        yield return new WaitForSeconds(0.6f);
        
        transform.parent = null;
        // After unparenting, the room changes; without NuggetRecess success a Playground start
        // event snaps the neck, with it the player falls to the lab.
        EnvironmentManager.Instance.ChangeRoom(Room.Playground, () =>
        {
            if (QuestLog.GetQuestState("NuggetRecess") != QuestState.Success)
            {
                environmentDataController.AddStartEvent(FallToPlaygroundSnapNeck, Room.Playground, 0);
            }
            else
            {
                FallToLab();
            }
            environmentDataController.RemoveWait();
        }, false);
    }
    
    void FallToPlaygroundSnapNeck()
    {
        SetAnimatorBool("OverrideWalk", true);
        SetAnimatorTrigger("Dive");
        StartCoroutine(SnapNeckCoroutine());
        
    }

    void FallToLab()
    {
        SetAnimatorBool("OverrideWalk", true);
        SetAnimatorTrigger("Dive");
        StartCoroutine(FallToLabCoroutine());
    }
    
    IEnumerator SnapNeckCoroutine()
    {
        // The death timer starts first, so it runs four seconds whichever branch follows. With
        // Env.DugHole the player drops further behind the mask with a delayed thud; without it the
        // head is hidden and the gore plays on landing.
        DelayCallDeath(4f, "Dive");
        yield return new WaitForSeconds(0.66f);
        if (DialogueLua.GetVariable("Env.DugHole").asBool)
        {
            SetMaskInteraction(true);
            WalkStraightLine(new Vector2(-1.392f, -0.9f), 0.5f, () =>
            {
                DelayCameraShake(3f);
                SFXManager.instance.DelayEnvironmentSFX("Thud", 3f);
            });
        }
        else
        {
            WalkStraightLine(new Vector2(-1.388f, -0.4f), 0.35f, () =>
            {
                headSprite.enabled = false;
                overlay.enabled = false;
                neckSnapBloodExplosion.Play();
                SetAnimatorTrigger("Split");
                GameObject.Find("NuggetCaveStain").GetComponent<SpriteRenderer>().enabled = true;
                SFXManager.instance.PlayEnvironmentSFX("GoreSplat1");
                SFXManager.instance.PlayEnvironmentSFX("Bang");
                SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
            });
        }

    }
    
    IEnumerator FallToLabCoroutine()
    {
        // The wait spans the drop and is released once the change to EndTime in the Lab has been
        // requested.
        environmentDataController.AddWait();
        SetMaskInteraction(true);
        yield return new WaitForSeconds(0.66f);
        WalkStraightLine(new Vector2(-1.388f, -1.5f), 0.5f, () =>
        {
            EnvironmentManager.Instance.ChangeTimePeriod(TimePeriod.EndTime, Room.Lab);
            environmentDataController.RemoveWait();
        });

    }

    private void DieOfMeteor()
    {
        // Red flare and a 5 s meteor tween toward the player, then explosion; the camera shakes at
        // once and death comes after 7.5 s.
        environmentDataController.SetPlayerState(PlayerState.Dead);
        FindAnyObjectByType<ScreenFlare>().StartScreenFlareNoFade(new Color(1f, 0f, 0f, 0f), 0.5f, 5f);
        SetDirection(false);
        SetAnimatorTrigger("Flail");
        Transform meteor = GameObject.Find("Meteor").transform;
        meteor.GetComponent<SpriteRenderer>().enabled = true;
        meteor.DOLocalMove(transform.position, 5f).SetEase(Ease.Linear).OnComplete(() =>
        {
            SFXManager.instance.PlayEnvironmentSFX("HelicopterExplosion");
            FindAnyObjectByType<ScreenFlare>().StartScreenFlareNoFade(new Color(1f, 0.5f, 0f, 0.5f), 1f, 0.5f);
            GameObject.Find("MeteorExplosion").GetComponent<ParticleSystem>().Play();
            meteor.GetComponent<SpriteRenderer>().enabled = false;
        });
        FindAnyObjectByType<ProCamera2DShake>().Shake(3);
        SFXManager.instance.PlayEnvironmentSFX("Rumble");
        DelayCallDeath(7.5f, "Meteor");
    }

    private void StartGatorChomp()
    {
        SetAnimatorTrigger("Punch");
        environmentDataController.SetPlayerState(PlayerState.Dead);
        StartCoroutine(GatorChomp());
    }

    private void BoopAndRun()
    {
        StartCoroutine(BoopAndRunCoroutine());
    }

    IEnumerator BoopAndRunCoroutine()
    {
        SetAnimatorTrigger("Punch");
        yield return new WaitForSeconds(.35f);
        WalkToPoint(new Vector2(-1f, -0.59f), 1.5f);
        yield return new WaitForSeconds(1.5f);
        SetDirection(true);
    }

    IEnumerator GatorChomp()
    {
        // Timeline: hit sound at 0.25 s, head loss at 1.25 s, decapitation at 2.25 s, death at
        // 4.25 s.
        yield return new WaitForSeconds(.25f);
        SFXManager.instance.PlayEnvironmentSFX("BasicHit", 4);
        yield return new WaitForSeconds(1f);
        UnsetExclamation();
        SetAnimatorTrigger("Flail");
        headSprite.enabled = false;
        headBloodStream.Play();
        bloodExplosion.Play();
        yield return new WaitForSeconds(1f);
        SetAnimatorTrigger("Decapitation");
        yield return new WaitForSeconds(2f);
        CallDeath("Gator");
    }

    public void BurnToDeath(string deathCode)
    {
        environmentDataController.SetPlayerState(PlayerState.Dead);
        fireBack.Play();
        fireFront.Play();
        animator.SetBool("IsMoving", false);
        SetAnimatorTrigger("Flail");
        StartCoroutine(BurnToDeathCoroutine(deathCode));
    }

    IEnumerator BurnToDeathCoroutine(string deathCode)
    {
        
        // Every non-shadow renderer fades to 0.35 grey over 2 s; decapitation at 3 s, death at 5
        // s.
        Color burntColor = new Color(0.35f, 0.35f, 0.35f);
        foreach (var sprite in allSprites)
        {
            if (sprite.transform != shadow)
            {
                sprite.DOColor(burntColor, 2f);
            }
        }
        SFXManager.instance.PlayEnvironmentSFX("FireLoop");
        yield return new WaitForSeconds(3f);
        SetAnimatorTrigger("Decapitation");
        yield return new WaitForSeconds(2f);
        CallDeath(deathCode);


    }

    public void PlayBloodExplosion()
    {
        bloodExplosion.Play();
    }

    public void RabbitBite()
    {
        StartCoroutine(RabbitBiteCoroutine());
    }

    IEnumerator RabbitBiteCoroutine()
    {
        // Portrait 6 at once, neck burst at 2.5 s, decapitation at 3 s and death at 5 s; the
        // message depends on whether the current room is the Alcove.
        neckBlood.Play();
        SetAnimatorTrigger("Flail");
    
        SetPortraitIndex(6);
        yield return new WaitForSeconds(2.5f);
        neckBloodExplosion.Play();
        yield return new WaitForSeconds(0.5f);
        SetAnimatorTrigger("Decapitation");
        yield return new WaitForSeconds(2f);
        if (environmentDataController.GetCurrentRoom().GetRoom() != Room.Alcove)
        {
            CallDeath("Rabbit");
        }
        else
        {
            CallDeath("AlcoveRabbit");
        }
    }
    
    public void HeadExplode(string deathMessage)
    {
        SetHeadSpriteEnabled(false);
        headBloodStream.Play();
        bloodExplosion.Play();
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
        SetAnimatorTrigger("Decapitation");
        DelayCallDeath(2f, deathMessage);
    }

    public void CannonDeath(string deathMessage, Vector3 dir)
    {
        SetPlayerAsCameraTarget();
        SetPortraitIndex(14);
        // Setting the up vector aims the explosion along dir; decapitation comes a second later
        // through the delayed overload, and death after 4 s.
        cannonBloodExplosion.transform.up = dir;
        cannonBloodExplosion.Play();
        gibbets.Play();
        cannonBloodStream.Play();
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
        SetAnimatorTrigger("Flail");
        SetAnimatorTrigger("Decapitation", 1f);
        SFXManager.instance.DelayEnvironmentSFX("GoreSplat4",.25f);
        SFXManager.instance.DelayEnvironmentSFX("GoreSplat1",.5f);
        DelayCallDeath(4f, deathMessage);
    }
    
    public void DelayCallDeath(float delay, string deathMessage)
    {
        StartCoroutine(WaitCallDeath(delay, deathMessage));
    }

    IEnumerator WaitCallDeath(float delay, string deathMessage)
    {
        // Sets Dead and holds a wait for the delay, released just before CallDeath; as a coroutine
        // it is cancelled by a time period change.
        environmentDataController.SetPlayerState(PlayerState.Dead);
        environmentDataController.AddWait();
        yield return new WaitForSeconds(delay);
        environmentDataController.RemoveWait();
        CallDeath(deathMessage);
    }

    public void StartTurnIntoMonster()
    {
        // Only when Player.GooPoisoned is set does the teacher start the GooDeath interaction;
        // TurnIntoMonster runs the death itself.
        if (DialogueLua.GetVariable("Player.GooPoisoned").AsBool)
        {
            NPCManager.Instance.GetNPC("Teacher").DelayStartInteract(.5f, "GooDeath");
        }
    }

    public void TurnIntoMonster()
    {
        StartCoroutine(MonsterCoroutine());
    }
    
    IEnumerator MonsterCoroutine()
    {
        headSprite.DOColor(new Color(1f, 1f, 1f), 1f);
        environmentDataController.SetPlayerState(PlayerState.Dead);
        SetAnimatorTrigger("Flail");
        // Ten yoyo loops of 0.1 s take about one second before HeadBurst swaps in the monster
        // head; decapitation at 3 s, death at 5 s.
        headSprite.transform.DOScale(1.25f, 0.1f).SetLoops(10, LoopType.Yoyo).OnComplete(() =>
        {
            HeadBurst();
        } );
        yield return new WaitForSeconds(3f);
        SetAnimatorTrigger("Decapitation");
        yield return new WaitForSeconds(2f);
        CallDeath("GooPoison");

    }

    private void AddBlueFlowerPoison()
    {
        environmentDataController.AddAppleEvent(4, blueFlowerPoison, -100);
    }

    public void PoisonByFlowers()
    {
        // Needs at least one BouquetBlue and Env.WashFlowers false; otherwise nothing happens.
        if (DialogueLua.GetItemField("BouquetBlue", "Count").asInt > 0)
        {
            if (!DialogueLua.GetVariable("Env.WashFlowers").asBool)
            {
                StartCoroutine(PoisonCoroutine());
            }
        }
    }

    public void SetSpriteColor(Color color)
    {
        foreach (SpriteRenderer sprite in this.GetComponentsInChildren<SpriteRenderer>())
        {
            // Skips the shadow and any child named ExclamationScaler so the exclamation keeps its
            // colour; children are queried on each call.
            if (sprite.transform != shadow && sprite.transform.name != "ExclamationScaler")
            {
                sprite.color = color;
            }
        }
    }
    
    IEnumerator PoisonCoroutine()
    {
        headSprite.DOColor(new Color(0f, 0.5f, 0f), 1f);
        environmentDataController.SetPlayerState(PlayerState.Dead);
        SetAnimatorTrigger("Flail");
        yield return new WaitForSeconds(1f);
        SetAnimatorTrigger("Decapitation");
        SetAnimatorTrigger("Squirm");
        // The foam is found by a fixed child path; the slowdown below matches SlowAnimator, and
        // death follows a second after it.
        transform.Find("PlayerRoot/headBone/head/PlayerFoam").GetComponent<ParticleSystem>().Play();
        yield return new WaitForSeconds(2f);
        for (int i = 100; i > 0; i--)
        {
            animator.speed = i * .01f;
            yield return null;
        }

        yield return new WaitForSeconds(1f);
        transform.Find("PlayerRoot/headBone/head/PlayerFoam").GetComponent<ParticleSystem>().Stop();
        CallDeath("Flowers");
        
    }

    public void HeadBurst()
    {
        headSprite.sprite = monsterHead;
        monsterBloodExplosion.Play();
        monsterHeadBloodStream.Play();
        SFXManager.instance.PlayEnvironmentSFX("MonsterTransformGroan");
        SFXManager.instance.PlayEnvironmentSFX("Bang");
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
    }

    public void FallIntoPit()
    {
        environmentDataController.SetPlayerState(PlayerState.Dead);
        
        myRigidbody2D.freezeRotation = false;
        usePhysics = true;
        // Hands the body to physics with a push toward x 0.333 that grows with distance: at x
        // 0.833, x becomes -0.5, giving velocity (-1, 0.5) and torque 0.5. Thud at 2.5 s, death at
        // 4 s.
        float x = (transform.position.x - 0.333f) * -1;
        myRigidbody2D.velocity = new Vector2(x * 2f, 0.5f);
        SetMaskInteraction(true);
        myRigidbody2D.gravityScale = 1f;
        myRigidbody2D.AddTorque(-x);
        
        DelayCallDeath(4f, "OfficePit");
        StartCoroutine(DelayPlaySFX(2.5f, "Thud", 4));
    }

    IEnumerator DelayPlaySFX(float delay, string sfxName, int backupIndex)
    {
        yield return new WaitForSeconds(delay);
        SFXManager.instance.PlayEnvironmentSFX(sfxName, backupIndex);
    }

    public void SetEndDay(bool endDay)
    {
        EndDay = endDay;
    }
    
    public void WalkHomeEndDayLinda()
    {
        environmentDataController.AddWait();

        // Duration 0 walks at one unit per second; the item unlock and end-of-day event follow,
        // then the wait is released.
        WalkStraightLine(new Vector2(1.767f, -1.472f), 0, () =>
        {
            FindAnyObjectByType<EndDayPanel>().SetUnlockedItem("CarRemote");
            callEndDay.RaiseEvent();
            environmentDataController.RemoveWait();
        });
    }

    private void WalkHomeEndDayCarla()
    {
        
    }
    
    public void WalkHomeEndDay(float duration)
    {
        // The outer wait is held in the first three branches until their walk callbacks. Duration
        // -1 takes a special route timed by distance, snaps further on and unlocks the Decoder;
        // next comes the janitor quest check, then EndDay false ends the day.
        environmentDataController.AddWait();

        if (duration == -1f)
        {
            WalkStraightLine(new Vector3(-2.318f, -0.831f), 0f, () =>
            {
                SetPosition(new Vector3(-2.676f, -0.831f));
                FindAnyObjectByType<EndDayPanel>().SetUnlockedItem("Decoder");
                callEndDay.RaiseEvent();
                environmentDataController.RemoveWait();
            });
        }
        else if (QuestLog.GetQuestState("JanitorLunch") == QuestState.Success && QuestLog.GetQuestState("JanitorRecess") != QuestState.Success)
        {
            WalkStraightLine(new Vector3(-0.767f, -0.432f), duration, () =>
            {
                EnvironmentManager.Instance.OverrideCameraBoundries(2f);
                NPCManager.Instance.SetCameraToNPC("Janitor");
                NPCManager.Instance.GetNPC("Janitor").DelayStartInteract(.5f, "WellWell");
        
                environmentDataController.RemoveWait();
            });
        }
        else if (EndDay == false)
        {
            WalkStraightLine(new Vector3(-0.864f, -1.53f), duration, () =>
            {
                callEndDay.RaiseEvent();
                environmentDataController.RemoveWait();
            });        
        }
        else 
        {
            // Last branch: the destination depends on FelixStudyHall, and the outer wait is
            // released at once, leaving only the walk's own wait in place.
            if (QuestLog.GetQuestState("FelixStudyHall") == QuestState.Failure)
            {
                if (QuestLog.GetQuestEntryState("FelixStudyHall", 3) == QuestState.Failure)
                {
                    WalkToPoint(new Vector3(-1.348f, -0.9f), 3, () =>
                    {
                        NPCManager.Instance.GetNPC("Monty").DelayStartInteract(.5f, "Well");
                    });
                }
                else
                { 
                    WalkToPoint(new Vector3(-0.88f, -0.44f), 3, () =>
                    {
                        NPCManager.Instance.GetNPC("Monty").DelayStartInteract(.5f, "ForYou");
                    });   
                }
            }
            else
            {
                WalkToPoint(new Vector3(-0.2f, -0.7f), duration*.75f);
            }
            SetEndDay(false);
            environmentDataController.RemoveWait();
        }
    }

    public void SetHeadSpriteEnabled(bool visible)
    {
        // Hiding the head also plays the burst, clears the overlay to None and stops the small
        // bleed; showing it changes nothing else.
        headSprite.enabled = visible;
        if (!visible)
        {
            bloodExplosion.Play();
            SetOverlay("");
            smallBloodStream.Stop();
        }
    }

    public Sprite GetCurrentHeadSprite()
    {
        return headSprite.sprite;
    }

    public Transform GetHeadTransform()
    {
        return headSprite.transform;
    }

    private void ShakeMachine()
    {
        // The outer wait is released in the walk callback, while DelayVendingMachine holds its own
        // wait for 0.66 s.
        environmentDataController.AddWait();
        WalkToPoint(new Vector3(-0.595f, -0.011f), 0, () =>
        {
            SetDirection(false);
            SetAnimatorTrigger("Pull");
            GameObject.Find("VendingMachineRotator").GetComponent<Animator>().SetTrigger("SmallTilt");
            StartCoroutine(DelayVendingMachine());
            environmentDataController.RemoveWait();
        });
    }

    private void ShakeMachineDuck()
    {
        // A failed duck code leads to the fatal variant.
        if (!FindAnyObjectByType<DuckPuzzleController>().CheckCode())
        {
            ShakeVendingMachineFailedDuck();
        }
        else
        {
            ShakeMachine();    
        }
    }

    IEnumerator DelayVendingMachine()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(0.66f);
        SetAnimatorTrigger("Idle");
        environmentDataController.RemoveWait();
    }

    private void ShakeVendingMachineFailedDuck()
    {
        environmentDataController.SetPlayerState(PlayerState.Dead);
        WalkToPoint(new Vector3(-0.595f, -0.011f), 0, () =>
        {
            SetDirection(false);
            SetAnimatorTrigger("Pull");
            GameObject.Find("VendingMachineRotator").GetComponent<Animator>().SetTrigger("FallOver");
            StartCoroutine(DelayVendingMachineKill("VendingMachineDuck"));
        });
    }

    private void ShakeMachineFinal()
    {
        environmentDataController.SetPlayerState(PlayerState.Dead);
        WalkToPoint(new Vector3(-0.595f, -0.011f), 0, () =>
        {
            SetDirection(false);
            SetAnimatorTrigger("Pull");
            GameObject.Find("VendingMachineRotator").GetComponent<Animator>().SetTrigger("FallOver");
            StartCoroutine(DelayVendingMachineKill("VendingMachine"));
        });
    }

    IEnumerator DelayVendingMachineKill(string dm)
    {
        
        // Timeline: collider off, sort order -1 at 0.5 s, fling at 1 s, flail at 1.2 s, blood at
        // 2.45 s, death at 4.45 s with the given message.
        SetCollider2D(false);
        yield return new WaitForSeconds(0.5f);
        SetSortingGroup(-1);
        yield return new WaitForSeconds(0.5f);
        SetAnimatorTrigger("Fling");
        transform.DOMove(new Vector2(-0.375f, -0.035f), .2f);
        yield return new WaitForSeconds(0.2f);
        SetAnimatorTrigger("Flail");
        yield return new WaitForSeconds(1.25f);
        neckBloodExplosionBackwards.Play();
        GameObject.Find("VendingMachineBlood").GetComponent<SpriteRenderer>().enabled = true;
        yield return new WaitForSeconds(2f);
        CallDeath(dm);
    }

    public void EatenByDog(string dm)
    {
        StartCoroutine(DogCoroutine(dm));
    }

    IEnumerator DogCoroutine(string deathMessage)
    {
        // The walk animation stops a frame after the call; portrait 12 and blood follow,
        // decapitation at 2 s and death at 4 s.
        yield return null;
        animator.SetBool("IsMoving", false);

        SetPortraitIndex(12);
        SetAnimatorTrigger("Flail");
        neckBloodExplosion.Play();
        chompBloodStream.Play();
        yield return new WaitForSeconds(2f);
        SetAnimatorTrigger("Decapitation");
        yield return new WaitForSeconds(2f);
        CallDeath(deathMessage);
    }

    private void AddBleedOnReturn()
    {
        // Registers a Schoolyard start event that sets portrait 8, so MinorWound unless bandaged
        // and nothing while at 2, then fires the bleeder trigger.
        environmentDataController.AddStartEvent(() =>
        {
            SetPortraitIndex(8);
            GameObject.Find("LindaStartBleeder").GetComponent<DialogueSystemTrigger>().OnUse(transform);
        }, Room.Schoolyard, 0);
    }
    
    private void JumpIntoPot()
    {
        StartCoroutine(JumpIntoPotCoroutine());
    }

    IEnumerator JumpIntoPotCoroutine()
    {
        // Hops in over 0.5 s behind the pot cover at sort order -5.
        environmentDataController.AddWait();
        SetCollider2D(false);
        SetShadowEnabled(false);
        SetAnimatorBool("OverrideWalk", true);
        SetAnimatorTrigger("Jump");
        WalkStraightLine(new Vector2(-0.45f, 0.21f), 0.3f);
        yield return new WaitForSeconds(0.3f);
        GameObject.Find("HidingPotCover").GetComponent<SpriteRenderer>().enabled = true;
        SetSortingGroup(-5);
        WalkStraightLine(new Vector2(-0.45f, 0.05f), 0.2f);
        yield return new WaitForSeconds(0.2f);
        SetDirection(true);
        SetAnimatorTrigger("Idle");
        SetAnimatorBool("OverrideWalk", false);

        // At LunchTime with apple 4 the wait is released and the player stays inside; otherwise
        // JumpOutOfPot("false") runs after 2 s and its coroutine releases this same wait.
        if (environmentDataController.GetCurrentTime() == TimePeriod.LunchTime && environmentDataController.GetCurrentApple() == 4)
        {
            environmentDataController.RemoveWait();
        }
        else
        {
            yield return new WaitForSeconds(2f);
            JumpOutOfPot("false");
        }


    }

    public void JumpOutOfPot(string triggered)
    {
        StartCoroutine(JumpOutOfPotCoroutine(triggered == "true"));
    }

    IEnumerator JumpOutOfPotCoroutine(bool triggered)
    {
        // True adds a wait for the final RemoveWait to release, while false relies on the wait
        // JumpIntoPotCoroutine took; Player.InPot is cleared at the end.
        if (triggered)
        {
            environmentDataController.AddWait();
        }
        yield return new WaitForSeconds(0.5f);
        SetAnimatorBool("OverrideWalk", true);
        SetAnimatorTrigger("Jump");
        WalkStraightLine(new Vector2(-0.45f, 0.21f), 0.2f);
        yield return new WaitForSeconds(0.2f);
        GameObject.Find("HidingPotCover").GetComponent<SpriteRenderer>().enabled = false;
        SetSortingGroup(SortingGroupID.Player);
        WalkStraightLine(new Vector2(-0.45f, -0.169f), 0.3f);
        yield return new WaitForSeconds(0.3f);
        SetAnimatorTrigger("Idle");
        SetAnimatorBool("OverrideWalk", false);
        SetCollider2D(true);
        SetShadowEnabled(true);
        environmentDataController.RemoveWait();
        DialogueLua.SetVariable("Player.InPot", false);
    }

    private void MakeBed()
    {
        // The wait is released after 0.5 s, before the bed sprite changes.
        environmentDataController.AddWait();
        SetAnimatorTrigger("Pull");
        StartCoroutine(DelayMakeBed());
    }

    IEnumerator DelayMakeBed()
    {
        yield return new WaitForSeconds(0.5f);
        environmentDataController.RemoveWait();
        GameObject.Find("Bed").GetComponent<InteractableObjectBehavior>().SetSprite(0);
        SetAnimatorTrigger("Idle");
    }

    private void GooCoreExplosion()
    {
        StartCoroutine(DelayGooCore());
    }

    IEnumerator DelayGooCore()
    {
        // The death message depends on FinalSchoolyard, and its 3 s timer starts first.
        if (QuestLog.GetQuestState("FinalSchoolyard") == QuestState.Success)
        {
            DelayCallDeath(3f, "BeepBoopMonty");   
        }
        else
        {
            DelayCallDeath(3f, "GooCore");
        }
        SFXManager.instance.PlayEnvironmentSFX("GooCoreCharge");
        yield return new WaitForSeconds(1f);
        SFXManager.instance.PlayEnvironmentSFX("Bang");
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat1");
        gooCoreBlood.Play();
        gibbets.Play();
        // At 1 s the body is hidden and a separate head rigidbody is placed at the head and
        // launched upward with spin, with its catcher moved under the shadow.
        SetPlayerSpritesEnabled(false);
        GameObject head = GameObject.Find("PlayerHeadCoreExplosion");
        Rigidbody2D headBody = head.GetComponent<Rigidbody2D>();
        head.transform.position = headSprite.transform.position;
        headBody.simulated = true;
        headBody.velocity = new Vector2(-.1f, 5f);
        headBody.AddTorque(1f);
        GameObject.Find("PlayerHeadCatcherCS").transform.position = shadow.transform.position;
        yield return new WaitForSeconds(0.5f);
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
    }

    public void StopWalking()
    {
        animator.SetBool("IsMoving", false);
    }
}
