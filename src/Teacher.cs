/*
 * Drives the teacher NPC through the school day. On each time-period change it reads quest states
 * and dialogue Lua variables, picks the scene that should play, and registers two kinds of events:
 * start events that fire when a room is entered, and apple events that close the period. The other
 * methods are steps of those scenes; they move the teacher, the children, the player and the
 * camera, toggle colliders, sprites and particles, and start dialogue after short delays. Many
 * timed steps call environmentDataController.AddWait and release it with RemoveWait from a walk
 * callback or at the end of a coroutine. The runningOnFire handle links the bathroom fire scene:
 * OpenStall starts the run loop and ShowerCoroutine stops it, while kidNames feeds both the
 * end-of-day setup and the walk home.
 */
using DG.Tweening;
using Febucci.UI;
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Specialises NPCBehavior by overriding SetPortraitIndex, UpdateHeadSprite and
/// OnTimePeriodUpdated, so the teacher's head art and per-period setup come from this class.
/// </summary>
public class Teacher : NPCBehavior
{
    /// <summary>
    /// OnTimePeriodUpdated queues these three at apple 4 of the Schoolyard, Morning and Recess
    /// periods respectively.
    /// </summary>
    [SerializeField] private AppleEvent endSchoolyard;
    [SerializeField] private AppleEvent endMorningTime;
    [SerializeField] private AppleEvent endRecessTime;
    /// <summary>
    /// SetCanLeaveRecess toggles these in opposite pairs, so within each open/blocked pair exactly
    /// one object is interactable at a time.
    /// </summary>
    [SerializeField] private InteractableObjectBehavior recessDoorOpen;
    [SerializeField] private InteractableObjectBehavior recessDoorBlocked;
    [SerializeField] private InteractableObjectBehavior ecWindowOpen;
    [SerializeField] private InteractableObjectBehavior ecWindowClosed;
    /// <summary>
    /// InitializeEndDay and InitializeEndDayFromLab activate this mask and make hallwayDoor
    /// non-interactable.
    /// </summary>
    [SerializeField] private GameObject endDayMask;
    [SerializeField] private InteractableObjectBehavior hallwayDoor;
    [SerializeField] private VoidEventChannel callEndDay;
    //sprite handling
    [SerializeField] private SpriteRenderer[] teacherSprites;
    /// <summary>
    /// Read at indices 0, 1 and 2 by SetBloodySprites, so it needs at least three entries.
    /// </summary>
    [SerializeField] private Sprite[] bloodySprites;
    /// <summary>
    /// Chosen by portrait index in SetPortraitIndex: 0 default, 4 angry, 6 angryUp, 8 crying.
    /// </summary>
    [SerializeField] private Sprite defaultHead;
    [SerializeField] private Sprite cryingHead;
    [SerializeField] private Sprite angryHead;
    [SerializeField] private Sprite angryUpHead;

    //fire particles
    [SerializeField] private ParticleSystem fire;
    [SerializeField] private ParticleSystem fireFront;
    [SerializeField] private ParticleSystem steam;
    /// <summary>
    /// Enabled only while RunBackAndForth is looping, and ShowerCoroutine disables it directly when
    /// it interrupts that loop.
    /// </summary>
    [SerializeField] private BoxCollider2D burnTrigger;
    [SerializeField] private AppleEvent teacherBurn;
    /// <summary>
    /// Handle of the RunBackAndForth coroutine started in OpenStall, kept so ShowerCoroutine can
    /// stop the run early.
    /// </summary>
    private Coroutine runningOnFire;

    //body part stuff
    [SerializeField] private SpriteRenderer armLeft;
    [SerializeField] private SpriteRenderer armRight;
    [SerializeField] private Sprite armFlail;

    /// <summary>
    /// Registered at apple 1 by WalkToRomeoPoint once the teacher reaches the Romeo spot.
    /// </summary>
    [SerializeField] private AppleEvent startRomeo;

    //bloodstream
    [SerializeField] private ParticleSystem bloodExplosion;
    [SerializeField] private ParticleSystem bloodStream;
    /// <summary>
    /// enterBeepBoop is added at apple 0 by AddBeepBoop and beepBoopMonty at apple 4; the Austin,
    /// Davey and Emmy events are queued as the next apple event.
    /// </summary>
    [SerializeField] private AppleEvent enterBeepBoop;
    [SerializeField] private AppleEvent beepBoopAustin;
    [SerializeField] private AppleEvent beepBoopDavey;
    [SerializeField] private AppleEvent beepBoopEmmy;
    [SerializeField] private AppleEvent beepBoopMonty;

    /// <summary>
    /// Iterated in this order by InitializeEndDay, InitializeEndDayFromLab and EndDayCoroutine, so
    /// the order sets who starts walking home first. Every name must resolve through GetNPC or
    /// those loops fail partway.
    /// </summary>
    string[] kidNames = { "Alice", "Davey", "Monty", "Austin", "Carla", "Cindy", "Felix", "Emmy", "Nugget" };

    /// <summary>
    /// Stores the index in the Dialogue System actor field named after this GameObject, then swaps
    /// the head sprite. Only 0, 4, 6 and 8 change the head; 8 is tested separately and the else-if
    /// chain never matches it, so crying stays. Any other value, such as the 2 sent by
    /// SetBloodySprites, leaves the current head untouched.
    /// </summary>
    public override void SetPortraitIndex(int portraitIndex)
    {
        DialogueLua.SetActorField(transform.name, "PortraitIndex", portraitIndex);

        if (portraitIndex == 8)
            teacherSprites[0].sprite = cryingHead;

        if (portraitIndex == 4)
            teacherSprites[0].sprite = angryHead;
        else if (portraitIndex == 6)
            teacherSprites[0].sprite = angryUpHead;
        else if (portraitIndex == 0)
            teacherSprites[0].sprite = defaultHead;
    }

    /// <summary>
    /// Overridden to do nothing, so head updates requested through NPCBehavior leave the teacher's
    /// head to SetPortraitIndex and SetBloodySprites.
    /// </summary>
    public override void UpdateHeadSprite()
    {
        return;
    }

    /// <summary>
    /// The base update runs first, then the current period selects the branch. Within a branch the
    /// if/else-if order is a priority list, and only the first matching quest condition stages its
    /// scene.
    /// </summary>
    public override void OnTimePeriodUpdated()
    {
        base.OnTimePeriodUpdated();

        switch (environmentDataController.GetCurrentTime())
        {
            case TimePeriod.BedroomTime:
                // The panel is reset as soon as the period changes, but it only runs when the
                // Bedroom is entered, together with the unlock variables.
                FindAnyObjectByType<WednesdayPanel>().ResetWednesday();

                environmentDataController.AddStartEvent(() =>
                {
                    FindObjectOfType<WednesdayPanel>().RunWednesday();
                    EnvironmentManager.Instance.InitializeUnlockVariables();
                }, Room.Bedroom);
                break;

            case TimePeriod.SchoolyardTime:
                SetSpriteColor(Color.white);

                environmentDataController.AddAppleEvent(4, endSchoolyard);
                break;

            case TimePeriod.MorningTime:
                SetSpriteColor(Color.white);

                // Priority order: Davey's schoolyard entry 2 succeeded goes to Riding Hood, an
                // active TeacherSchoolyard goes to the Lear setup, Nugget's entry 1 succeeded goes
                // to Romeo, and otherwise the ordinary morning kick-off plays unless
                // FinalSchoolyard has succeeded. With FinalSchoolyard succeeded and nothing else
                // matching, no kick-off dialogue is queued.
                if (QuestLog.GetQuestEntryState("DaveySchoolyard", 2) == QuestState.Success)
                {
                    GameObject.Find("AxeChain1").GetComponent<SpriteRenderer>().enabled = false;
                    GameObject.Find("AxeChain2").GetComponent<SpriteRenderer>().enabled = false;

                    environmentDataController.AddStartEvent(() =>
                    {
                        DelayStartInteract(0.5f, "StartRidingHood");
                        SetCameraToSelf();
                    }, Room.Classroom);
                }
                else if (QuestLog.GetQuestState("TeacherSchoolyard") == QuestState.Active)
                {
                    // Places the chair before the scene starts; StartLear later walks Felix to
                    // (-0.218, 0.037), next to this spot, and has him sit.
                    GameObject.Find("LearChair").transform.position = new Vector3(-0.242f, 0.05f);

                    environmentDataController.AddStartEvent(() =>
                    {
                        DelayStartInteract(0.5f, "StartLearSetup");
                    }, Room.Classroom);
                }
                else if (QuestLog.GetQuestEntryState("NuggetSchoolyard", 1) == QuestState.Success)
                {
                    // Entry 2 is marked Failure only if it has not already succeeded, so an
                    // earlier success is never overwritten.
                    if (QuestLog.GetQuestEntryState("NuggetSchoolyard", 2) != QuestState.Success)
                    QuestLog.SetQuestEntryState("NuggetSchoolyard", 2, QuestState.Failure);
                    
                    environmentDataController.AddStartEvent(() =>
                    {
                        DelayStartInteract(0.5f, "StartRomeo");
                        SetCameraToSelf();
                    }, Room.Classroom);
                }
                else if (QuestLog.GetQuestState("FinalSchoolyard") != QuestState.Success)
                {
                    environmentDataController.AddStartEvent(() =>
                    {
                        DelayStartInteract(0.5f, "StartMorningTime");
                    }, Room.Classroom);
                }
                // These two lines run after every morning branch, so the apple-4 end event and the
                // class walks are registered whichever kick-off, if any, was queued.
                environmentDataController.AddAppleEvent(4, endMorningTime);
                environmentDataController.AddStartEvent(MorningTimeWalks, Room.Classroom, 1);
                break;

            // The lunch checks are also a priority list. Holding the pass wins over everything,
            // and the FinalMorningTime case returns early with the teacher dead in the Classroom
            // and the Classroom and Schoolyard doors locked through Lua variables.
            case TimePeriod.LunchTime:
                //Missed Quest Handlers
                if (DialogueLua.GetVariable("NPC.TeacherGavePass").asBool)
                {
                    // Angry head (portrait 4) for the ReturnPass confrontation, which is
                    // registered with an extra argument of -10.
                    SetPortraitIndex(4);
                    ChangeRoom(Room.Cafeteria, new Vector2(1.847f, -0.5f));

                    environmentDataController.AddStartEvent(() =>
                    {
                        DelayStartInteract(0.5f, "ReturnPass");
                    }, Room.Cafeteria, -10);
                }
                else if (QuestLog.GetQuestState("DaveyMorningTime") == QuestState.Success)
                {
                    ChangeRoom(Room.Cafeteria, new Vector2(0.651f, -0.043f));
                    // Swaps the cafeteria exit for the Lovelett door and trigger; the RecessTime
                    // branch disables both again.
                    GameObject.Find("DoorToHallwayFromCafeteria").GetComponent<BoxCollider2D>().enabled = false;
                    GameObject.Find("DoorToHallwayLovelett").GetComponent<BoxCollider2D>().enabled = true;
                    GameObject.Find("LovelettCafeteriaTrigger").GetComponent<BoxCollider2D>().enabled = true;
                }
                else if (QuestLog.GetQuestState("FelixSchoolyard") == QuestState.Success)
                {
                    ChangeRoom(Room.Cafeteria, new Vector2(0.896f, -0.054f));
                    SetDirection(false);
                }
                // (Presumed) Missed end of Lovelett Outburst
                else if (QuestLog.GetQuestState("NuggetSchoolyard") == QuestState.Success)
                {
                    ChangeRoom(Room.Cafeteria, new Vector2(2.31f, -0.07f));
                    SetDirection(true);
                    SetLockDirection(true);

                    // Picks the opener from Nugget's morning progress: if entry 1 has not
                    // succeeded the result is "Excuse"; if entry 1 succeeded but the quest has
                    // not, it is "Horrible"; if both succeeded it stays "SoExcited". The lambda
                    // captures the chosen string.
                    string kickOff = "SoExcited"; //Missed Crying Nugget
                    if (QuestLog.GetQuestEntryState("NuggetMorningTime", 1) != QuestState.Success)
                        kickOff = "Excuse"; //Missed Kidnapping
                    else if (QuestLog.GetQuestState("NuggetMorningTime") != QuestState.Success)
                        kickOff = "Horrible"; //Missed Waking Nugget

                    environmentDataController.AddStartEvent(() =>
                    {
                        DelayStartInteract(0.5f, kickOff);
                    }, Room.Cafeteria);
                }
                else if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
                {
                    SetAnimatorTrigger("Dead");
                    SetDirection(false);
                    SetColliders(false);

                    // (1.95, -1) is the same spot WalkToNuggetCure walks to, so the body lies
                    // where that scene ended.
                    ChangeRoom(Room.Classroom, new Vector3(1.95f, -1f));
                    DialogueLua.SetVariable("DoorLock.Classroom", true);
                    DialogueLua.SetVariable("DoorLock.Schoolyard", true);
                    return; //We don't want to do anything else
                }
                break;

            case TimePeriod.RecessTime:
                // Undoes the Lovelett door and trigger that the DaveyMorningTime lunch branch
                // enabled.
                GameObject.Find("LovelettCafeteriaTrigger").GetComponent<BoxCollider2D>().enabled = false;
                GameObject.Find("DoorToHallwayLovelett").GetComponent<BoxCollider2D>().enabled = false;

                // Registered before any early return below, so recess always gets its apple-4 end
                // event.
                environmentDataController.AddAppleEvent(4, endRecessTime);

                //Missed Quest Handlers
                if (QuestLog.GetQuestState("TeacherOzRecruit") != QuestState.Unassigned && QuestLog.GetQuestState("FelixEyes") != QuestState.Success)
                {
                    environmentDataController.AddStartEvent(() =>
                    {
                        DelayStartInteract(0.5f, "TinManExpired");
                    }, Room.Playground, -10);
                }

                // Returning here skips the StudyHall kick-out below.
                if (QuestLog.GetQuestState("FelixSchoolyard") == QuestState.Success)
                {
                    UpdateNPCStatus("Heartbroken");
                    return; //We don't want to do anything else
                }

                //Normal NPC Statuses
                if (DialogueLua.GetVariable("StudyHall").asBool)
                    environmentDataController.AddStartEvent(AddStudyHallKickOut, Room.Playground);
                break;

            // The inner conditions repeat the FinalMorningTime test, so the choice rests on
            // Player.StartLab. When it is false, the full end-day setup runs with RunEndDay on
            // entering the Schoolyard; when it is true, only the lab variant of the masking runs.
            case TimePeriod.EndTime:
                if (QuestLog.GetQuestState("FinalMorningTime") != QuestState.Success)
                {
                    //will run on load if player is loaded from another scene
                    if (!DialogueLua.GetVariable("Player.StartLab").asBool && QuestLog.GetQuestState("FinalMorningTime") != QuestState.Success)
                    {
                        InitializeEndDay();
                        environmentDataController.AddStartEvent(RunEndDay, Room.Schoolyard);
                    }
                    //day has already started (normally the case), but DOES NOT have the quest
                    ////Then we want to add masking for the player. 
                    //Will also cover if player has already gone home (esp. if they're in the lab)
                    else if (QuestLog.GetQuestState("FinalMorningTime") != QuestState.Success)
                    {
                        InitializeEndDayFromLab();
                    }
                }
                break;
        }
    }

    #region SchoolyardTime

    /// <summary>
    /// Unlocks facing so the walk can turn the teacher, then locks it again on arrival so the final
    /// facing holds.
    /// </summary>
    private void WalkToEmmy()
    {
        SetLockDirection(false);
        WalkToPoint(new Vector3(0.615f, -0.157f), 0, true, () =>
        {
            SetLockDirection(true);
        }, false);
    }

    private void WalkToAustinWindow()
    {
        SetLockDirection(false);
        WalkToPoint(new Vector3(0.473f, -0.206f), 0, true);
    }

    /// <summary>
    /// Returns to startPos and faces direction true on arrival, matching where LockDoor also leaves
    /// the teacher.
    /// </summary>
    private void WalkBackFromWindow()
    {
        SetLockDirection(false);
        WalkToPoint(startPos, 0, true, () =>
        {
            SetDirection(true);
        }, false);
    }

    /// <summary>
    /// LockDoor calls AddWait synchronously as StartCoroutine begins it, before the RemoveWait that
    /// follows, so the wait count never drops to zero between the walk out and the return.
    /// </summary>
    private void WalkBackFromWindowLockDoor()
    {
        SetLockDirection(false);
        environmentDataController.AddWait();
        WalkToAccessPoint(Room.Hallway, 0, false, () =>
        {
            ChangeRoom(Room.Hallway, Vector2.zero);
            StartCoroutine(LockDoor());
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Spends one second off-screen in the Hallway, then re-enters the Schoolyard from the Hallway
    /// access point and walks back to the start point. The wait is released only once the teacher
    /// is back and facing direction true.
    /// </summary>
    private IEnumerator LockDoor()
    {
        environmentDataController.AddWait();

        yield return new WaitForSeconds(1f);

        EnterRoomFromAccessPoint(Room.Schoolyard, Room.Hallway);
        ReturnToStartPoint(0, false, () =>
        {
            SetDirection(true);
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Queues the WhereIs dialogue for the next time the Schoolyard is entered, rather than
    /// starting it now.
    /// </summary>
    private void LockOutOfYard()
    {
        environmentDataController.AddStartEvent(() =>
        {
            DelayStartInteract(0.5f, "WhereIs");
        }, Room.Schoolyard);
    }

    /// <summary>
    /// The bell plays and the camera moves to the teacher immediately; the EndingSchoolyard
    /// dialogue starts one second later.
    /// </summary>
    public void EndSchoolyard()
    {
        SFXManager.instance.PlayEnvironmentSFX("Bell");
        SetCameraToSelf();
        DelayStartInteract(1f, "EndingSchoolyard");
    }

    #endregion SchoolyardTime

    #region MorningTime

    /// <summary>
    /// Each lookup needs exactly that component type present in the scene; a missing child stops
    /// the remaining calls.
    /// </summary>
    private void MorningTimeWalks()
    {
        FindObjectOfType<Alice>().WalkToDollHouse();
        FindObjectOfType<Cindy>().MorningTimeWalk();
        FindObjectOfType<Davey>().WalkToToyChest();
        FindObjectOfType<Emmy>().MorningTimeWalk();
        FindObjectOfType<Austin>().MorningTimeWalk();
    }

    /// <summary>
    /// The NotNice dialogue is scheduled 2.5 s out while four children walk straight-line paths
    /// with their facing locked. Each child unlocks facing on arrival, so Carla and Emmy end at x
    /// 2.3 and Alice and Cindy at x 0.4.
    /// </summary>
    private void BackAwayFromNugget()
    {
        DelayStartInteract(2.5f, "NotNice");

        GetNPC("Carla").SetLockDirection(true);
        GetNPC("Carla").WalkStraightLine(new Vector2(2.3f, -0.695f), 2f, () =>
        {
            GetNPC("Carla").SetLockDirection(false);
        }, false, false);

        GetNPC("Emmy").SetLockDirection(true);
        GetNPC("Emmy").WalkStraightLine(new Vector2(2.3f, -1f), 2f, () =>
        {
            GetNPC("Emmy").SetLockDirection(false);
        }, false, false);

        GetNPC("Alice").SetLockDirection(true);
        GetNPC("Alice").WalkStraightLine(new Vector2(0.4f, -0.695f), 2f, () =>
        {
            GetNPC("Alice").SetLockDirection(false);
        }, false, false);

        GetNPC("Cindy").SetLockDirection(true);
        GetNPC("Cindy").WalkStraightLine(new Vector2(0.4f, -1f), 2f, () =>
        {
            GetNPC("Cindy").SetLockDirection(false);
        }, false, false);
    }

    /// <summary>
    /// The player walks to (1.55, -0.315), faces direction false, and then the teacher's next
    /// dialogue step starts 0.25 s later.
    /// </summary>
    private void BringForthSheet()
    {
        NPCManager.Instance.GetPlayerController().WalkToPoint(new Vector3(1.55f, -0.315f), 0f, () =>
        {
            NPCManager.Instance.GetPlayerController().SetDirection(false);
            DelayStartInteract(0.25f);
        }, false);
    }

    /// <summary>
    /// Only Cindy's arrival fires the dialogue and releases the wait, so her callback also turns
    /// Nugget. If Nugget arrives after Cindy, he is turned while still walking.
    /// </summary>
    private void MoveLearCharacters()
    {
        environmentDataController.AddWait();

        GetNPC("Felix").WalkToPoint(new Vector3(1.7f, -0.35f), 0f, false, () =>
        {
            NPCManager.Instance.GetNPC("Felix").SetDirection(false);
        }, false);
        GetNPC("Nugget").WalkToPoint(new Vector3(1.35f, -0.35f), 0f, false);
        GetNPC("Cindy").WalkToPoint(new Vector3(1f, -0.35f), 0f, true, () =>
        {
            GetNPC("Cindy").SetDirection(true);
            GetNPC("Nugget").SetDirection(true);
            FireDialogue();
            environmentDataController.RemoveWait();
        }, false);
    }

    //Called on morning time start
    private void StartLear()
    {
        // Sets up the three actors before the play: Felix sits at the chair and Nugget and Cindy
        // stand to his right, each with facing locked so the poses hold until BeginLearPlay
        // unlocks them.
        NPCBehavior felix = NPCManager.Instance.GetNPC("Felix");
        NPCBehavior nugget = NPCManager.Instance.GetNPC("Nugget");
        NPCBehavior cindy = NPCManager.Instance.GetNPC("Cindy");

        felix.WalkToPoint(new Vector3(-0.218f, 0.037f), 0f, true, () =>
        {
            felix.SetDirection(true);
            felix.SetAnimatorTrigger("Sit");
            felix.SetLockDirection(true);
        }, false);

        nugget.WalkToPoint(new Vector3(-0.025f, 0.078f), 0f, false, () =>
        {
            nugget.SetDirection(false);
            nugget.SetLockDirection(true);
        }, false);

        cindy.WalkToPoint(new Vector3(0.14f, -0.04f), 0f, false, () =>
        {
            cindy.SetDirection(false);
            cindy.SetLockDirection(true);
        }, false);
    }
    //Called when LearStart3 runs
    //This is so complex because we need to coordinate starting the play and still have the teacher part of the sequence
    private IEnumerator BeginLearPlay()
    {
        // The wait covers the whole sequence. After 3 s for everyone to walk, the music fades over
        // 1 s and the room darkens; after 2 s the spotlight lands; after 1 s the theme starts;
        // after 1 s the dialogue fires. That is 7 s in total before RemoveWait.
        environmentDataController.AddWait();

        SetDirection(false);
        SetLockDirection(true);
        NPCBehavior felix = NPCManager.Instance.GetNPC("Felix");
        NPCBehavior nugget = NPCManager.Instance.GetNPC("Nugget");
        NPCBehavior cindy = NPCManager.Instance.GetNPC("Cindy");

        felix.SetLockDirection(false);
        felix.SetOverlay("Crown");
        cindy.SetLockDirection(false);
        nugget.SetLockDirection(false);

        felix.WalkToPoint(new Vector3(-0.224f, 0.089f), 2.5f, false, () =>
        {
            felix.SetDirection(true);
            felix.SetLockDirection(true);
            felix.SetAnimatorTrigger("Sit");
            felix.UpdateNPCStatus("InChair");
        }, false);
        nugget.WalkToPoint(new Vector3(0.038f, 0.123f), 2.75f, false, () =>
        {
            nugget.SetDirection(false);
            nugget.SetLockDirection(true);
            // The sorting overrides of 1 and 2 layer Nugget and Cindy on stage; KidsLeaveClass
            // resets both to 0 when the Lear scene happened.
            nugget.OverrideSortingGroup(1);
        }, false);
        cindy.WalkToPoint(new Vector3(0.238f, -0.059f), 3f, false, () =>
        {
            cindy.SetDirection(false);
            cindy.SetLockDirection(true);
            cindy.OverrideSortingGroup(2);
        }, false);


        NPCManager.Instance.SetCameraToNPC("Felix");

        // The audience layout is the same one StartRidingHood uses, with front and back rows at y
        // -0.6 and -0.8 and the teacher and player at the same two points.
        GetNPC("Davey").WalkToPoint(new Vector3(-0.45f, -0.6f), 3f, false, () =>
        {
            GetNPC("Davey").SetDirection(true);
        }, false);
        GetNPC("Monty").WalkToPoint(new Vector3(-0.15f, -0.6f), 3f, false, () =>
        {
            GetNPC("Monty").SetDirection(true);
        }, false);

        // Austin's stone state is switched off before he walks to his seat.
        FindObjectOfType<Austin>().SetStone(false);
        GetNPC("Austin").WalkToPoint(new Vector3(.15f, -0.6f), 3f, false, () =>
        {
            GetNPC("Austin").SetDirection(false);
        }, false);

        GetNPC("Carla").WalkToPoint(new Vector3(0.45f, -0.6f), 3f, false);
        GetNPC("Alice").WalkToPoint(new Vector3(-0.35f, -0.8f), 3f, false, () =>
        {
            GetNPC("Alice").SetDirection(true);
        }, false);
        GetNPC("Emmy").WalkToPoint(new Vector3(0.35f, -0.8f), 3f, false, () =>
        {
            GetNPC("Emmy").SetDirection(false);
        }, false);

        WalkToPoint(new Vector3(0.85f, -0.07f), 2f, false);
        NPCManager.Instance.GetPlayerController().WalkToPoint(new Vector3(0, -0.5f), 3f, null, false);

        yield return new WaitForSeconds(3f);

        SFXManager.instance.FadeOutMusic(1f, "None");

        FindAnyObjectByType<SpotlightBehavior>().DarkenRoom();

        yield return new WaitForSeconds(2f);

        FindAnyObjectByType<SpotlightBehavior>().SetSpotlightLear();

        yield return new WaitForSeconds(1f);

        SFXManager.instance.PlayMusicTrack("ShakespeareTheme", 1f, 1f);

        yield return new WaitForSeconds(1f);

        FireDialogue();

        environmentDataController.RemoveWait();
    }

    /// <summary>
    /// The bow coroutine starts and the spotlight ends in the same frame.
    /// </summary>
    private void TakeABow()
    {
        StartCoroutine(TakeABowRoutine());

        FindAnyObjectByType<SpotlightBehavior>().EndSpotlight();
    }

    /// <summary>
    /// Timeline: Cindy steps forward, Nugget follows 0.5 s later and Felix 1 s after that. Then 1.5
    /// s on, Felix gets the ThrownFromCar trigger, waits one frame and crawls to y -0.287, and his
    /// eye particle collision turns on 0.25 s later. The wait is released after a further 1 s,
    /// about 4.25 s in all.
    /// </summary>
    private IEnumerator TakeABowRoutine()
    {
        environmentDataController.AddWait();

        NPCBehavior felix = NPCManager.Instance.GetNPC("Felix");
        NPCBehavior nugget = NPCManager.Instance.GetNPC("Nugget");
        NPCBehavior cindy = NPCManager.Instance.GetNPC("Cindy");

        cindy.SetLockDirection(false);
        // The bows start from each walk's completion callback, so Cindy and Nugget bow on arrival
        // rather than on a fixed timer; Felix's walk has no callback and he does not bow.
        cindy.WalkStraightLine(new Vector3(0.28f, -0.077f), 1f, () =>
        {
            StartCoroutine(BeginBow(cindy));
        }, false, false); 

        yield return new WaitForSeconds(0.5f);

        nugget.WalkStraightLine(new Vector3(0f, -0.077f), 1.5f, () =>
        {
            StartCoroutine(BeginBow(nugget));
        }, false, false); 
        
        yield return new WaitForSeconds(1f);

        felix.WalkStraightLine(new Vector3(-0.2f, -0.115f), 1.5f, null, false, false);

         yield return new WaitForSeconds(1.5f);

        felix.SetAnimatorTrigger("ThrownFromCar");

        yield return null;

        felix.SetOverrideWalkAnim(true);
        felix.WalkStraightLine(new Vector3(-0.2f, -0.287f), 0.25f, null, false, false);
        felix.SetAnimatorBool(true, "Crawling");

        yield return new WaitForSeconds(0.25f);

        FindObjectOfType<Felix>().SetEyeParticleCollision(true);

        yield return new WaitForSeconds(1f);

        environmentDataController.RemoveWait();
    }

    /// <summary>
    /// Bows facing direction true, then after 1.5 s turns to face direction false and bows again.
    /// </summary>
    private IEnumerator BeginBow(NPCBehavior npc)
    {
        npc.SetDirection(true);
        npc.SetAnimatorTrigger("Bow");
        yield return new WaitForSeconds(1.5f);
        npc.SetDirection(false);
        npc.SetAnimatorTrigger("Bow");
    }

    #endregion MorningTime

    /// <summary>
    /// Queues TakeChild for the next Classroom entry.
    /// </summary>
    private void ReAddKickOut()
    {
        environmentDataController.AddStartEvent(() =>
        {
            DelayStartInteract(0.5f, "TakeChild");
        }, Room.Classroom);
    }

    /// <summary>
    /// Outside the Classroom this does nothing, with no bell and no dialogue.
    /// </summary>
    public void EndCS()
    {
        if (GetMyRoom() == Room.Classroom)
        {
            
            SFXManager.instance.PlayEnvironmentSFX("Bell");
            DelayStartInteract(1f, "EndCS");
        }
    }

    //This happens when the bell rings after content warnings during morning time
    public void KidsLeaveClass()
    {
        // hadLear is true when TeacherMorningTime is in any assigned state. It decides who walks
        // out with a callback now and who DelayLeaveRoom moves later, so the two branches must
        // stay in step with DelayLeaveRoom's wasLear branches.
        bool hadLear = QuestLog.GetQuestState("TeacherMorningTime") != QuestState.Unassigned;
        bool carlaMT = QuestLog.GetQuestState("CarlaMorningTime") == QuestState.Success;
        if (hadLear)
        {
            GetNPC("Nugget").OverrideSortingGroup(0);
            GetNPC("Cindy").OverrideSortingGroup(0);

            // Every child heads for the same exit point (0.45, -1.16). In the Lear case Felix
            // moves himself to the Cafeteria when his walk ends, which is why DelayLeaveRoom does
            // not move him when wasLear is true.
            GetNPC("Cindy").WalkToPoint(new Vector3(0.45f, -1.16f), 3f, false);
            GetNPC("Davey").WalkStraightLine(new Vector3(0.45f, -1.16f), 2f, null, false, false);
            GetNPC("Felix").WalkStraightLine(new Vector3(0.45f, -1.16f), 20f, () =>
            {
                GetNPC("Felix").ChangeRoom(Room.Cafeteria, Vector2.zero);
            }, false, false);
        }
        else
        {
            GetNPC("Davey").WalkToPoint(new Vector3(0.45f, -1.16f), 3f, false);
            GetNPC("Felix").WalkStraightLine(new Vector3(0.45f, -1.16f), 2f, null, false, false);
            GetNPC("Cindy").WalkStraightLine(new Vector3(0.45f, -1.16f), 2f, null, false, false);
        }
        // A Nugget with broken legs stays put, and DelayLeaveRoom checks the same Lua variable
        // before moving him.
        if (DialogueLua.GetVariable("NPC.NuggetBrokeLegs").asBool == false)
        {
            GetNPC("Nugget").SetLockDirection(false);
            GetNPC("Nugget").WalkToPoint(new Vector3(0.45f, -1.16f), 3f, false);
        }
            
        GetNPC("Monty").WalkStraightLine(new Vector3(0.45f, -1.16f), 2f, null, false, false);
        GetNPC("Austin").WalkStraightLine(new Vector3(0.45f, -1.16f), 2f, null, false, false);
        // Alice only leaves if she is here; DelayLeaveRoom repeats this room check before moving
        // her.
        if (GetNPC("Alice").GetMyRoom() == Room.Classroom)
            GetNPC("Alice").WalkStraightLine(new Vector3(0.45f, -1.16f), 2f, null, false, false);
        GetNPC("Emmy").WalkStraightLine(new Vector3(0.45f, -1.16f), 2f, null, false, false);

        // If CarlaMorningTime has not succeeded, Carla gets the WalkingOut status and her own
        // dialogue 1 s later and is not moved here; otherwise she walks out and the teacher
        // speaks.
        if (!carlaMT)
        {
            GetNPC("Carla").UpdateNPCStatus("WalkingOut");
            GetNPC("Carla").DelayStartInteract(1f);
        }
        else
        {
            CarlaWalkOut();
        }
        StartCoroutine(DelayLeaveRoom(hadLear));
    }

    // Carla goes through the player and is interruptable
    private void CarlaWalkOut()
    {
        // Carla moves herself to the Cafeteria when her walk ends, and the teacher's dialogue
        // starts 2 s after the walk begins.
        GetNPC("Carla").WalkStraightLine(new Vector3(0.45f, -1.16f), 2f, () =>
        {
            GetNPC("Carla").ChangeRoom(Room.Cafeteria, Vector2.zero);
        }, false, false);

        DelayStartInteract(2f);
    }

    /// <summary>
    /// After 1 s the player walks to the teacher's current position and the camera follows the
    /// player. After another 1 s the first group of children moves to the Cafeteria, and 1 s later
    /// the second group does. The two groups split Davey and Cindy differently depending on
    /// wasLear.
    /// </summary>
    private IEnumerator DelayLeaveRoom(bool wasLear)
    {
        yield return new WaitForSeconds(1f);
        NPCManager.Instance.GetPlayerController().WalkToPoint(transform.position, 0f, null, true);
        NPCManager.Instance.GetPlayerController().SetPlayerAsCameraTarget();

        yield return new WaitForSeconds(1f);
        if (wasLear)
        {
            NPCManager.Instance.GetNPC("Davey").ChangeRoom(Room.Cafeteria, Vector2.zero);
        }
        else
        {
            NPCManager.Instance.GetNPC("Cindy").ChangeRoom(Room.Cafeteria, Vector2.zero);
            NPCManager.Instance.GetNPC("Felix").ChangeRoom(Room.Cafeteria, Vector2.zero);
        }
            
        NPCManager.Instance.GetNPC("Monty").ChangeRoom(Room.Cafeteria, Vector2.zero);
        NPCManager.Instance.GetNPC("Austin").ChangeRoom(Room.Cafeteria, Vector2.zero);
        if (GetNPC("Alice").GetMyRoom() == Room.Classroom)
            NPCManager.Instance.GetNPC("Alice").ChangeRoom(Room.Cafeteria, Vector2.zero);
        NPCManager.Instance.GetNPC("Emmy").ChangeRoom(Room.Cafeteria, Vector2.zero);

        yield return new WaitForSeconds(1f);

        if (DialogueLua.GetVariable("NPC.NuggetBrokeLegs").asBool == false)
            NPCManager.Instance.GetNPC("Nugget").ChangeRoom(Room.Cafeteria, Vector2.zero);
        if (wasLear)
            NPCManager.Instance.GetNPC("Cindy").ChangeRoom(Room.Cafeteria, Vector2.zero);
        else
        {
            // In the non-Lear case Nugget's portrait is set to 6 even when his broken legs kept
            // him in the room.
            GetNPC("Nugget").SetPortraitIndex(6);
            NPCManager.Instance.GetNPC("Davey").ChangeRoom(Room.Cafeteria, Vector2.zero);
        }
    }

    /// <summary>
    /// The Alice, Austin and Cindy status changes happen immediately, not on arrival. The Drugs
    /// line and the facing change wait for the teacher to reach (-1.257, -0.837), and then the wait
    /// is released.
    /// </summary>
    private void WalkToDrugs()
    {
        SetCameraToSelf();

        environmentDataController.AddWait();
        WalkToPoint(new Vector2(-1.257f, -0.837f), 0, false, () =>
        {
            FireTempDialogue("Drugs");
            SetDirection(false);
            environmentDataController.RemoveWait();
        }, false);

        GetNPC("Alice").UpdateNPCStatus("FailedHouse");
        GetNPC("Austin").UpdateNPCStatus("FailedHouse");
        GetNPC("Cindy").UpdateNPCStatus("FailedHouse");
    }

    /// <summary>
    /// The quest check sits inside the start event, so the choice between WhereRomeo and TakePass
    /// uses Nugget's state at the moment the Classroom is entered, not when this was queued.
    /// </summary>
    private void AddTakeBackPass()
    {
        environmentDataController.AddStartEvent(() =>
        {
            //If he's been kidnapped, we need to warn the player
            if (QuestLog.GetQuestEntryState("NuggetMorningTime", 1) == QuestState.Active)
                FireTempDialogue("WhereRomeo");
            else
                FireTempDialogue("TakePass");
        }, Room.Classroom);
    }

    /// <summary>
    /// Only the Applegate_Wolf walk releases the wait and starts StartPlay; the other walks have no
    /// effect on when the play begins.
    /// </summary>
    private void StartRidingHood()
    {
        environmentDataController.AddWait();

        NPCManager.Instance.SetCameraToNPC(new string[] { "Applegate_Wolf", "Nugget", "Davey" });

        GetNPC("Applegate_Wolf").WalkStraightLine(new Vector2(-0.25f, 0.01f), 3f, () =>
        {
            GetNPC("Applegate_Wolf").SetDirection(true);
            GetNPC("Applegate_Wolf").SetLockDirection(true);
            GetNPC("Applegate_Wolf").FireDialogue("StartPlay");
            environmentDataController.RemoveWait();
        }, true, false);

        GetNPC("Felix").WalkToPoint(new Vector2(0f, -0.8f), 0, true, () =>
        {
            GetNPC("Felix").SetDirection(false);
        }, false);
        GetNPC("Cindy").WalkToPoint(new Vector2(-0.45f, -0.6f), 3f, false, () =>
        {
            GetNPC("Cindy").SetDirection(true);
        }, false);
        GetNPC("Monty").WalkToPoint(new Vector2(-0.15f, -0.6f), 3f, false, () =>
        {
            GetNPC("Monty").SetDirection(true);
        }, false);
        GetNPC("Austin").WalkToPoint(new Vector2(.15f, -0.6f), 3f, false);
        GetNPC("Carla").WalkToPoint(new Vector2(0.45f, -0.6f), 3f, false);
        // Alice's portrait is reset to 0 before she takes her seat.
        GetNPC("Alice").SetPortraitIndex(0);
        GetNPC("Alice").WalkToPoint(new Vector2(-0.35f, -0.8f), 3f, false, () =>
        {
            GetNPC("Alice").SetDirection(true);
        }, false);
        GetNPC("Emmy").WalkToPoint(new Vector2(0.35f, -0.8f), 3f, false);

        WalkToPoint(new Vector2(0.85f, -0.07f), 2f, false);
        NPCManager.Instance.GetPlayerController().WalkToPoint(new Vector2(0, -0.5f), 3f, null, false);
    }

    private void FadeMusicNuggetCave()
    {
        SFXManager.instance.FadeOutMusic(0.5f, "None");
    }

    private void LeaveCrying()
    {
        // The crying head is set before the walk. When the Hallway access point is reached, the
        // teacher teleports to the Bathroom, Felix says Odd, and Stall1 becomes interactable. The
        // -1 sorting override and the Stall1 interactable flag are both undone by OpenStall.
        SetPortraitIndex(8);

        environmentDataController.AddWait();
        WalkToAccessPoint(Room.Hallway, 1.5f, false, () =>
        {
            ChangeRoom(Room.Bathroom, new Vector2(0.652f, -0.2f));
            GetNPC("Felix").DelayStartInteract(0.5f, "Odd");
            environmentDataController.RemoveWait();

            OverrideSortingGroup(-1);

            GameObject.Find("Stall1").GetComponent<InteractableObjectBehavior>().SetInteractableObject(true);

            environmentDataController.AddStartEvent(() =>
            {
                DelayStartInteract(0.5f, "StartBathroom");
            }, Room.Bathroom);
        });
    }

    /// <summary>
    /// Queues teacherBurn as the next apple event, greys the sprites to 0.7 and starts both fire
    /// systems; OpenStall and RunBackAndForth then drive the burning run.
    /// </summary>
    private void FireTeacher()
    {
        environmentDataController.AddNextAppleEvent(teacherBurn);
        SetSpriteColor(new Color(0.7f, 0.7f, 0.7f));
        fire.Play();
        fireFront.Play();
    }

    /// <summary>
    /// The walk ends at (-0.75, -0.65), one end of the RunBackAndForth track. The wait is released
    /// before the loop starts, and the handle is kept for ShowerCoroutine.
    /// </summary>
    private void OpenStall()
    {
        OverrideSortingGroup(0);

        GameObject.Find("Stall1").GetComponent<InteractableObjectBehavior>().SetInteractableObject(false);

        environmentDataController.AddWait();
        WalkToPoint(new Vector3(-0.75f, -0.65f), 2f, false, () =>
        {
            environmentDataController.RemoveWait();
            runningOnFire = StartCoroutine(RunBackAndForth());
        }, false);
    }

    /// <summary>
    /// Runs between x -0.75 and x -2.15 at y -0.65, with each leg taking 1.25 s, so one round trip
    /// takes 2.5 s. The loop ends when the apple advances, the player dies, or the status leaves
    /// OnFire. The return leg rechecks only the apple and the status. If the coroutine is stopped
    /// externally, the last line is skipped, which is why ShowerCoroutine clears burnTrigger
    /// itself.
    /// </summary>
    private IEnumerator RunBackAndForth()
    {
        UpdateNPCStatus("OnFire");
        float runDuration = 1.25f;

        int startApple = environmentDataController.GetCurrentApple();
        burnTrigger.enabled = true;
        while (startApple == environmentDataController.GetCurrentApple() && environmentDataController.GetPlayerState() != PlayerState.Dead && GetCurrentNPCStatus() == "OnFire")
        {
            WalkStraightLine(new Vector3(-2.15f, -0.65f), runDuration, null, false, false);
            yield return new WaitForSeconds(runDuration);
            if (startApple == environmentDataController.GetCurrentApple() && GetCurrentNPCStatus() == "OnFire")
            {
                WalkStraightLine(new Vector3(-0.75f, -0.65f), runDuration, null, false, false);
                yield return new WaitForSeconds(runDuration);
            }
        }
        burnTrigger.enabled = false;
    }

    public void TeacherBurnBathroom()
    {
        // Acts only while the run is in progress; in any other status the call does nothing.
        if (GetCurrentNPCStatus() == "OnFire")
            DelayStartInteract(0.5f, "AppleDeath");
    }

    public void BlockPlayerLeavingBathroom()
    {
        DelayStartInteract(0.5f, "BlockBathroom");
    }

    /// <summary>
    /// The player is marked Dead first, which also ends RunBackAndForth's loop at its next check.
    /// The target is the player's position at the time of the call, and BurnToDeath receives the
    /// given code on arrival.
    /// </summary>
    private void WalkToBurnPlayer(string deathCode)
    {
        environmentDataController.SetPlayerState(PlayerState.Dead, false);
        WalkToPoint(GetPlayerController().transform.position, 0f, false, () =>
        {
            GetPlayerController().BurnToDeath(deathCode);
        }, true);
    }

    private void TurnOnShower()
    {
        // GameObject.Find needs a "ShowerParticle" object with a ParticleSystem in the loaded
        // scene.
        StartCoroutine(ShowerCoroutine(GameObject.Find("ShowerParticle").GetComponent<ParticleSystem>()));
    }

    /// <summary>
    /// The faucet turns to -90 degrees over 0.5 s and the water starts. One of three outcomes
    /// follows. A burning teacher stops the run, has the flames put out after 3 s and steams for 2
    /// s before SweetRelief. A Nugget in Assist or Confused status flails, is cleaned of goo and
    /// says Clean. In any other case the water simply runs for 3 s. Each path turns the faucet back
    /// to 0.
    /// </summary>
    private IEnumerator ShowerCoroutine(ParticleSystem showerParticles)
    {
        environmentDataController.AddWait();
        Transform faucet = GameObject.Find("Faucet").transform;

        faucet.DORotate(new Vector3(0, 0, -90), 0.5f);
        showerParticles.Play();
        SFXManager.instance.PlayEnvironmentSFX("Shower");

        if (GetCurrentNPCStatus() == "OnFire")
        {
            //run to opposite side of room to put out flame
            StopCoroutine(runningOnFire);
            burnTrigger.enabled = false;
            // Kills any DOTween tweens on this transform so an unfinished run leg cannot keep
            // moving the teacher away from the shower.
            transform.DOKill();
            WalkStraightLine(new Vector2(-1.89f, -0.2f), 2f, null, false, false);

            //after soaking in shower long enough stop flame and fire dialogue
            yield return new WaitForSeconds(3f);
            fire.Stop();
            fireFront.Stop();
            steam.Play();

            SFXManager.instance.PlayEnvironmentSFX("Sizzle");
            yield return new WaitForSeconds(2f);

            faucet.DORotate(new Vector3(0, 0, 0), 0.5f);
            showerParticles.Stop();

            FireDialogue("SweetRelief");
        }
        else if (GetNPC("Nugget").GetCurrentNPCStatus() == "Assist" || GetNPC("Nugget").GetCurrentNPCStatus() == "Confused")
        {
            GetNPC("Nugget").SetAnimatorTrigger("Flail");

            yield return new WaitForSeconds(1f);

            // The goo is removed 1 s into the flail and the portrait changes; the water stops 2 s
            // later.
            FindObjectOfType<Nugget>().RemoveGoo();
            GetNPC("Nugget").SetPortraitIndex(6);
            yield return new WaitForSeconds(2f);
            showerParticles.Stop();
            GetNPC("Nugget").SetAnimatorTrigger("Idle");
            GetNPC("Nugget").FireDialogue("Clean");
            faucet.DORotate(new Vector3(0, 0, 0), 0.5f);
        }
        else
        {
            yield return new WaitForSeconds(3f);
            showerParticles.Stop();
            faucet.DORotate(new Vector3(0, 0, 0), 0.5f);
        }
        environmentDataController.RemoveWait();
    }

    /// <summary>
    /// There is no wait here. The teacher reappears in the EmptyClassroom at (-0.156, -0.626) and
    /// queues ScippioStart for when that room is entered.
    /// </summary>
    private void LeaveBathroom()
    {
        WalkToAccessPoint(Room.Hallway, 0, true, () =>
        {
            ChangeRoom(Room.EmptyClassroom, new Vector2(-0.156f, -0.626f));
            SetDirection(true);

            environmentDataController.AddStartEvent(() =>
            {
                DelayStartInteract(0.5f, "ScippioStart");
            }, Room.EmptyClassroom);
        });
    }

    /// <summary>
    /// Holds the wait until the straight-line walk to (1.28, -0.9) completes.
    /// </summary>
    private void GoToPlayerEC()
    {
        environmentDataController.AddWait();

        WalkStraightLine(new Vector2(1.28f, -0.9f), 0, () =>
        {
            environmentDataController.RemoveWait();
        }, false, false);
    }

    /// <summary>
    /// The Time dialogue follows the bell by one second.
    /// </summary>
    private void RingBellEC()
    {
        SFXManager.instance.PlayEnvironmentSFX("Bell");
        DelayStartInteract(1f, "Time");
    }

    /// <summary>
    /// (1.95, -1) is also where the FinalMorningTime lunch branch places the dead teacher. The Gun
    /// dialogue starts 0.5 s after arrival.
    /// </summary>
    private void WalkToNuggetCure()
    {
        environmentDataController.AddWait();
        WalkToPoint(new Vector3(1.95f, -1f), 0, false, () =>
        {
            DelayStartInteract(0.5f, "Gun");
            environmentDataController.RemoveWait();
        }, false);
    }

    /// <summary>
    /// The teacher dies with the head sprite hidden, both blood systems playing and Intercepted
    /// scheduled 2 s out. RemoveWait is called here without a matching AddWait in this method. The
    /// apple-4 EndMorningTime event is removed, so the period does not close on schedule, and the
    /// Austin kill is queued as the next apple event.
    /// </summary>
    public void HeadExplode()
    {
        //update all the npc statuses to robot to stop their flow
        GetNPC("Emmy").UpdateNPCStatus("Robot");
        GetNPC("Austin").UpdateNPCStatus("Robot");
        GetNPC("Carla").UpdateNPCStatus("Robot");
        GetNPC("Monty").UpdateNPCStatus("Robot");
        GetNPC("Cindy").UpdateNPCStatus("Robot");
        GetNPC("Alice").UpdateNPCStatus("Robot");
        GetNPC("Nugget").UpdateNPCStatus("Robot");
        GetNPC("Davey").UpdateNPCStatus("Robot");
        GetNPC("Felix").UpdateNPCStatus("Robot");


        GetNPC("Cindy").SetLockDirection(false);
        SetAnimatorTrigger("Dead");
        SetColliders(false);
        SetShadow(false);

        headSprite.enabled = false;
        bloodExplosion.Play();
        bloodStream.Play();
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");

        DelayStartInteract(2f, "Intercepted");

        environmentDataController.RemoveWait();
        environmentDataController.RemoveAppleEvent("EndMorningTime", 4);
        AddAustinKill();

    }

    /// <summary>
    /// Shows the same death as HeadExplode but without the blood explosion, the Robot statuses, the
    /// dialogue or any apple-event changes.
    /// </summary>
    public void HeadExplodeMeteor()
    {
        SetDirection(false);
        SetAnimatorTrigger("Dead");
        SetColliders(false);
        SetShadow(false);
        headSprite.enabled = false;
        bloodStream.Play();
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
    }

    //Called from nugget being robot killer

    //this occours immediately when teacher starts robotics lab
    private void AddBeepBoop()
    {
        // Registered at apple 0 with an extra argument of -1, the same form AddMontyKill uses at
        // apple 4.
        environmentDataController.AddAppleEvent(0, enterBeepBoop, -1);
    }

    //quest nodes will update to stop execution once complete

    private void AddAustinKill()
    {
        // Austin, Davey and Emmy go in through AddNextAppleEvent, and Monty through AddAppleEvent
        // at a fixed apple.
        environmentDataController.AddNextAppleEvent(beepBoopAustin);
    }

    private void AddDaveyKill()
    {
        environmentDataController.AddNextAppleEvent(beepBoopDavey);
    }

    private void AddEmmyKill()
    {
        environmentDataController.AddNextAppleEvent(beepBoopEmmy);
    }
    private void AddMontyKill()
    {
        environmentDataController.AddAppleEvent(4, beepBoopMonty, -1);
    }

    /// <summary>
    /// Each BeepBoop starter checks its own FinalMorningTime entry and does nothing once that entry
    /// has succeeded: 1 for the entry, 2 for Austin, 3 for Davey, 4 for Emmy and 5 for Monty in the
    /// morning.
    /// </summary>
    public void EnterBeepBoopKill()
    {
        if (QuestLog.GetQuestEntryState("FinalMorningTime", 1) != QuestState.Success)
            GameObject.Find("BeepBoopClassroom").GetComponent<BeepBoopBehavior>().EnterClassroom();
    }

    public void StartBeepBoopAustin()
    {
        if (QuestLog.GetQuestEntryState("FinalMorningTime", 2) != QuestState.Success)
        {
            DelayStartInteract(0.5f, "RechargeComplete");
        }
    }

    public void StartBeepBoopDavey()
    {
        if (QuestLog.GetQuestEntryState("FinalMorningTime", 3) != QuestState.Success)
        {
            DelayStartInteract(0.5f, "Recalibrate");
        }
    }

    public void StartBeepBoopEmmy()
    {
        if (QuestLog.GetQuestEntryState("FinalMorningTime", 4) != QuestState.Success)
        {
            DelayStartInteract(0.5f, "Compromised");
        }
    }

    /// <summary>
    /// In MorningTime the decision depends on quest entry 5. In any other period it depends only on
    /// a GooCore count of exactly 1, so a count of 0 or 2 skips the Humming line.
    /// </summary>
    public void StartBeepBoopMonty()
    {
        if (environmentDataController.GetCurrentTime() == TimePeriod.MorningTime)
        {
            //Joint Quest
            if (QuestLog.GetQuestEntryState("FinalMorningTime", 5) != QuestState.Success)
            {
                DelayStartInteract(0.5f, "Humming");
            }
        }
        //MT Teacher Arc
        else if (DialogueLua.GetItemField("GooCore", "Count").asInt == 1)
        {
            DelayStartInteract(0.5f, "Humming");
        }
    }

    private void CallTeacherOz()
    {
        // Walks to where the player stands when this is called; CheckBook fires on arrival.
        WalkToPoint(GetPlayerController().transform.position, 0f, true, () =>
        {
            FireDialogue("CheckBook");
        }, true);
    }

    private void TakeOzBook()
    {
        GameObject.Find("WizardOfOzOnShelf").GetComponent<SpriteRenderer>().enabled = false;
    }

    #region LunchTime

    /// <summary>
    /// The wait is released on arrival, before the AtCindy status is set and facing is locked.
    /// </summary>
    private void WalkToCindyLunch()
    {
        environmentDataController.AddWait();

        WalkToPoint(new Vector3(0.527f, -0.666f), 0, false, () =>
        {
            environmentDataController.RemoveWait();
            UpdateNPCStatus("AtCindy");
            SetDirection(false);
            SetLockDirection(true);
        }, false);
    }

    private void LeaveLunch()
    {
        environmentDataController.AddWait();
        SetLockDirection(false);
        WalkToAccessPoint(Room.Hallway, 0, false, () =>
        {
            // Reappears in the Classroom at the local position of the MorningTime start point, so
            // startPoints needs a MorningTime entry.
            ChangeRoom(Room.Classroom, startPoints[TimePeriod.MorningTime].localPosition);
            environmentDataController.RemoveWait();
            UpdateNPCStatus("Orpheus");
        });
    }

    private void WalkToRomeoPoint()
    {
        environmentDataController.AddWait();
        SetLockDirection(false);
        // On arrival Lily says Crazy and startRomeo is queued at apple 1; StartRomeo then turns
        // the teacher, Lily and Nugget for ItsTime.
        WalkStraightLine(new Vector3(0.97f, -0.06f), 0, () =>
        {
            GetNPC("Lily").DelayStartInteract(0.5f, "Crazy");
            environmentDataController.AddAppleEvent(1, startRomeo);
            environmentDataController.RemoveWait();
        }, false, false);
    }

    public void StartRomeo()
    {
        SetDirection(true);
        SetLockDirection(true);
        DelayStartInteract(0.5f, "ItsTime");
        GetNPC("Lily").SetDirection(false);
        GetNPC("Nugget").SetDirection(false);
    }

    private void GoToLibrary()
    {
        environmentDataController.AddWait();
        SetLockDirection(false);
        SetCameraToSelf();
        
        // Lily's reaction and the camera switch to her happen when the teacher reaches the Library
        // access point. The teacher is then placed in the Library at (-2.155, -0.059) with the
        // Poison status.
        WalkToAccessPoint(Room.Library, 0, false, () =>
        {
            GetNPC("Lily").SetAnimatorTrigger("UpFromDown");
            GetNPC("Lily").DelayStartInteract(0.5f, "JeezNugget");
            GetNPC("Lily").SetPortraitIndex(6);
            GetNPC("Lily").SetCameraToSelf();

            ChangeRoom(Room.Library, new Vector2(-2.155f, -0.059f));
            environmentDataController.RemoveWait();
            UpdateNPCStatus("Poison");
        });
    }

    /// <summary>
    /// Ends at the same Library spot as GoToLibrary but with the SomeRomance status, and without a
    /// wait or a camera change.
    /// </summary>
    private void LeaveCafeteriaNoPlay()
    {
        SetLockDirection(false);
        WalkToAccessPoint(Room.Library, 2.5f, true, () =>
        {
            ChangeRoom(Room.Library, new Vector2(-2.155f, -0.059f));
            UpdateNPCStatus("SomeRomance");

            // If Lily was in the cafeteria, included Julie's line
            if (GetNPC("Lily").GetMyRoom() == Room.Cafeteria)
                GetNPC("Lily").FireDialogue("FailedMT");
        });
    }

    #endregion LunchTime

    #region RecessTime

    private void AddStudyHallKickOut()
    {
        environmentDataController.AddStartEvent(() =>
        {
            DelayStartInteract(0.5f, "StudyHall");
        }, Room.Playground);
    }

    /// <summary>
    /// Passing true makes recessDoorOpen and ecWindowOpen interactable and blocks the other two;
    /// passing false does the reverse.
    /// </summary>
    public void SetCanLeaveRecess(bool canLeaveRecess)
    {
        recessDoorBlocked.SetInteractableObject(!canLeaveRecess);
        recessDoorOpen.SetInteractableObject(canLeaveRecess);
        ecWindowClosed.SetInteractableObject(!canLeaveRecess);
        ecWindowOpen.SetInteractableObject(canLeaveRecess);
    }

    /// <summary>
    /// Only the exact lowercase string "true" opens the exits, so "True" or "1" counts as false.
    /// </summary>
    public void SetCanLeaveRecess(string canLeaveRecess)
    {
        SetCanLeaveRecess(canLeaveRecess == "true");
    }

    #endregion RecessTime

    #region OzNuggetQuest

    /// <summary>
    /// The recess exits open at once, not when the teacher reaches (-0.4, -0.75).
    /// </summary>
    private void WalkToCindyPoison()
    {
        SetCameraToSelf();
        WalkToPoint(new Vector3(-0.4f, -0.75f), 0, true);

        SetCanLeaveRecess(true);
    }

    /// <summary>
    /// The camera switch runs immediately; the status is cleared to None only once the teacher is
    /// back at startPos.
    /// </summary>
    private void TeacherWalkBackFromCindyDeath()
    {
        WalkToPoint(startPos, 0, true, () =>
        {
            SetDirection(true);
            UpdateNPCStatus("None");
        }, false);
        SetCameraToSelf();
    }

    /// <summary>
    /// The blocker is enabled and the Janitor sent to the Closet before the room change. Inside the
    /// callback, the player and the three children get their costumes and stand in a row at y
    /// -0.493 (Cindy at 1.6, Nugget at 1.8, Felix at 2.0), and the teacher's next step starts 1 s
    /// later.
    /// </summary>
    private void StartWizardofOz()
    {
        GameObject.Find("YellowBrickRoadBlocker").GetComponent<BoxCollider2D>().enabled = true;

        NPCManager.Instance.GetNPC("Janitor").ChangeRoom(Room.Closet, Vector2.zero);

        EnvironmentManager.Instance.ChangeRoom(Room.Hallway, () =>
        {
            NPCManager.Instance.GetPlayerController().SetOverlay("Lion");
            ChangeRoom(Room.Hallway, new Vector2(0.436f, -0.25f));
            SetDirection(true);

            GetNPC("Nugget").ChangeRoom(Room.Hallway, new Vector2(1.8f, -0.493f));
            GetNPC("Nugget").SetDirection(false);
            GetNPC("Nugget").SetOverlay("Scarecrow");

            GetNPC("Felix").ChangeRoom(Room.Hallway, new Vector2(2f, -0.493f));
            GetNPC("Felix").SetDirection(false);
            GetNPC("Felix").SetOverlay("TinMan");

            GetNPC("Cindy").ChangeRoom(Room.Hallway, new Vector2(1.6f, -0.493f));
            GetNPC("Cindy").SetDirection(false);
            FindObjectOfType<Cindy>().SetRubySlippers();

            DelayStartInteract(1f);
        }, false);
    }

    /// <summary>
    /// Keeps the row order from StartWizardofOz: Cindy goes to x 0.2, Nugget to 0.4, Felix to 0.6
    /// and the player to 0.8. Only Felix's arrival releases the wait.
    /// </summary>
    private void StartOzWalk()
    {
        environmentDataController.AddWait();

        NPCManager.Instance.GetNPC("Cindy").WalkStraightLine(new Vector2(0.2f, -0.493f), 6f, null, false, false);
        NPCManager.Instance.GetNPC("Nugget").WalkStraightLine(new Vector2(0.4f, -0.493f), 6f, null, false, false);
        NPCManager.Instance.GetNPC("Felix").WalkStraightLine(new Vector2(0.6f, -0.493f), 6f, () =>
        {
            environmentDataController.RemoveWait();
        }, false, false);
        NPCManager.Instance.GetPlayerController().WalkStraightLine(new Vector2(0.8f, -0.493f), 6f, null);
    }

    /// <summary>
    /// Each child switches into the Bathroom at their own spot when their walk ends, but only the
    /// player's arrival releases the wait. EnterBathroomOz clears the skipping flags for the three
    /// children.
    /// </summary>
    private void StartOzSkip()
    {
        SetDirection(false);

        environmentDataController.AddWait();

        SetSkippingAnimator("Cindy", true);
        SetSkippingAnimator("Felix", true);
        SetSkippingAnimator("Nugget", true);

        PlayerController player = NPCManager.Instance.GetPlayerController();
        player.SetAnimatorBool("OverrideWalk", true);
        player.SetAnimatorBool("Skipping", true);

        NPCManager.Instance.GetNPC("Cindy").WalkToAccessPoint(Room.Bathroom, -1f, false, () =>
        {
            NPCManager.Instance.GetNPC("Cindy").ChangeRoom(Room.Bathroom, new Vector2(-0.278f, -0.994f));
        });
        NPCManager.Instance.GetNPC("Nugget").WalkToAccessPoint(Room.Bathroom, -1f, false, () =>
        {
            NPCManager.Instance.GetNPC("Nugget").ChangeRoom(Room.Bathroom, new Vector2(0.162f, -0.994f));
        });
        NPCManager.Instance.GetNPC("Felix").WalkToAccessPoint(Room.Bathroom, -1f, false, () =>
        {
            NPCManager.Instance.GetNPC("Felix").ChangeRoom(Room.Bathroom, new Vector2(-0.505f, -0.994f));
        });
        NPCManager.Instance.GetPlayerController().WalkToAccessPoint(Room.Bathroom, -1f, () =>
        {
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Keeps OverrideWalk and Skipping in step so that the skip animation replaces the normal walk.
    /// </summary>
    private void SetSkippingAnimator(string npcName, bool skipping)
    {
        NPCBehavior npc = NPCManager.Instance.GetNPC(npcName);
        npc.SetAnimatorBool("OverrideWalk", skipping);
        npc.SetAnimatorBool("Skipping", skipping);
    }

    private void EnterBathroomOz()
    {
        // Inside the room-change callback the children stop skipping and face their marks, the
        // player and teacher are placed, and Agnes starts Oz 2 s later.
        EnvironmentManager.Instance.ChangeRoom(Room.Bathroom, () =>
        {
            SetSkippingAnimator("Cindy", false);
            SetSkippingAnimator("Felix", false);
            SetSkippingAnimator("Nugget", false);

            NPCManager.Instance.GetNPC("Cindy").SetDirection(true);
            NPCManager.Instance.GetNPC("Felix").SetDirection(true);
            NPCManager.Instance.GetNPC("Nugget").SetDirection(false);

            NPCManager.Instance.GetPlayerController().SetPosition(new Vector2(-0.065f, -0.994f));
            NPCManager.Instance.GetPlayerController().SetDirection(false);

            ChangeRoom(Room.Bathroom, new Vector2(-1.174f, -0.761f));
            SetDirection(true);

            NPCManager.Instance.GetNPC("Agnes").UpdateNPCStatus("StartOz");
            NPCManager.Instance.GetNPC("Agnes").DelayStartInteract(2f);
        }, false);
    }

    /// <summary>
    /// Portrait 2 leaves the head unchanged in SetPortraitIndex, so the bloody head set next stays
    /// until a later call with 0, 4, 6 or 8 replaces element 0.
    /// </summary>
    public void SetBloodySprites()
    {
        SetPortraitIndex(2);
        teacherSprites[0].sprite = bloodySprites[0];
        teacherSprites[1].sprite = bloodySprites[1];
        teacherSprites[4].sprite = bloodySprites[2];
    }

    private void RingBellOz()
    {
        // The bell call carries an extra argument of 2, and the dialogue follows 1.5 s later.
        SFXManager.instance.PlayEnvironmentSFX("Bell", 2);
        DelayStartInteract(1.5f);
    }

    public void EndRecess()
    {
        SFXManager.instance.PlayEnvironmentSFX("Bell");
        SetCameraToSelf();
        DelayStartInteract(1f, "EndRecess");
    }

    private void MoveToRoof()
    {
        SetMaskInteraction(true);
        // (1.505, -1.175) is also where RiseFromLadder starts the climb.
        ChangeRoom(Room.RoofLeft, new Vector2(1.505f, -1.175f));
    }

    /// <summary>
    /// The teacher rises straight up from y -1.175 to y -0.3 with mask interaction on. On arrival
    /// the mask is cleared, the wait released and Felix says Sure.
    /// </summary>
    private void RiseFromLadder()
    {
        environmentDataController.AddWait();
        SetMaskInteraction(true);
        SetCameraToSelf();
        SetDirection(false);
        ChangeRoom(Room.RoofLeft, new Vector2(1.505f, -1.175f));

        WalkStraightLine(new Vector3(1.505f, -0.3f), 0, () =>
        {
            GetNPC("Felix").DelayStartInteract(0.5f, "Sure");
            environmentDataController.RemoveWait();
            SetMaskInteraction(false);
        }, false, false);
    }

    /// <summary>
    /// After a walk delay of 2, the teacher walks to (-1.131, 0.675). On arrival the arms flail,
    /// the teacher jumps and tweens linearly over 1 s to (-1.478, 0.515). Then the stain fades in
    /// over 2 s, the body sinks to y 0.321 and the gore particles play. The wait is released as the
    /// sink begins, not when it ends.
    /// </summary>
    private void RunUpScaffold()
    {
        SetCameraToSelf();
        environmentDataController.AddWait();

        SetWalkDelay(2f);
        WalkToPoint(new Vector3(-1.131f, 0.675f), 3, false, () =>
        {
            armRight.sprite = armFlail;
            armLeft.sprite = armFlail;
            SetShadow(false);

            SetAnimatorTrigger("Jump");
            SetMaskInteraction(true);
            transform.DOLocalMove(new Vector3(-1.478f, 0.515f), 1).SetEase(Ease.Linear).OnComplete(() =>
            {
                GameObject.Find("ChopperBloodStain").GetComponent<SpriteRenderer>().DOFade(1f, 2f);
                SFXManager.instance.PlayEnvironmentSFX("Shred");
                transform.DOLocalMoveY(0.321f, 2f).SetEase(Ease.Linear);
                GameObject.Find("TeacherBloodChopperGibbets").GetComponent<ParticleSystem>().Play();
                GameObject.Find("TeacherBloodChopper").GetComponent<ParticleSystem>().Play();
                environmentDataController.RemoveWait();
            });
        }, false);
    }
    #endregion OzNuggetQuest


    #region EndSchoolDay

    /// <summary>
    /// Turns on the end-of-day mask, locks the hallway door and sets mask interaction for the
    /// player and all nine children.
    /// </summary>
    void InitializeEndDay()
    {
        endDayMask.SetActive(true);
        hallwayDoor.SetInteractableObject(false);
        NPCManager.Instance.GetPlayerController().SetMaskInteraction(true);
        for (int i=0; i < kidNames.Length; i++)
        {
            GetNPC(kidNames[i]).SetMaskInteraction(true);
        }
    }

    /// <summary>
    /// Same as InitializeEndDay except that the player's mask interaction is not set.
    /// </summary>
    void InitializeEndDayFromLab()
    {
        endDayMask.SetActive(true);
        hallwayDoor.SetInteractableObject(false);
        for (int i = 0; i < kidNames.Length; i++)
        {
            GetNPC(kidNames[i]).SetMaskInteraction(true);
        }
    }

    public void RunEndDay()
    {
        //determine npc to meet the player and have him turn back to home if NOT
        string meetCharacter = "";
        // First match wins: Carla if CarlaStudyHall is assigned and not failed, then Davey for a
        // JanitorRecess or DaveyRecess success, then Emmy for an EmmyRecess success; otherwise the
        // name is empty. EndDayCoroutine acts only on "Carla".
        if (QuestLog.GetQuestState("CarlaStudyHall") != QuestState.Unassigned && QuestLog.GetQuestState("CarlaStudyHall") != QuestState.Failure)
        {
            meetCharacter = "Carla";
        }
        else if (QuestLog.GetQuestState("JanitorRecess") == QuestState.Success || QuestLog.GetQuestState("DaveyRecess") == QuestState.Success)
        {
            meetCharacter = "Davey";
        }
        else if (QuestLog.GetQuestState("EmmyRecess") == QuestState.Success)
        {
            meetCharacter = "Emmy";
        }
        StartCoroutine(EndDayCoroutine(meetCharacter));
    }

    /// <summary>
    /// The children start walking home 0.5 s apart, each with a duration of 4, so the ninth starts
    /// 4 s after the first and the player 4.5 s after. For Carla the coroutine waits a further 4 s
    /// before her dialogue, and the wait is released only after it; otherwise the wait is released
    /// as soon as the player starts walking.
    /// </summary>
    private IEnumerator EndDayCoroutine(string meetCharacter)
    {
        float delay = 0.5f;
        float duration = 4;

        environmentDataController.AddWait();

        for (int i=0; i < kidNames.Length; i++)
        {
            GetNPC(kidNames[i]).WalkHomeEndDay(duration);
            yield return new WaitForSeconds(delay);
        }

        NPCManager.Instance.GetPlayerController().WalkHomeEndDay(duration);
        if (meetCharacter == "Carla")
        {
            yield return new WaitForSeconds(duration);
            GetNPC(meetCharacter).FireDialogue();
        }

        environmentDataController.RemoveWait();
    }

    #endregion EndSchoolDay
}
