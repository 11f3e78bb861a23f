/*
 * Drives one school NPC through the day's time periods. OnTimePeriodUpdated places him, sets his
 * status and configures a reusable prop object (stone or burger sprite) from quest states and
 * Dialogue System Lua variables. The remaining methods are scene steps that walk him, throw held
 * objects and start other NPCs' reactions. Most steps that move characters pair
 * environmentDataController.AddWait with a RemoveWait in the completion callback, so the wait
 * spans the walk or throw. Several steps queue follow-up AppleEvents from the serialized fields.
 * Public methods with suffixes such as Inactive, General or a room name apply variants of the same
 * outcome, the Inactive ones mostly by setting final positions and statuses directly.
 */
using System.Collections;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using DG.Tweening;

public class Austin : NPCBehavior
{
    /// <summary>
    /// One prop object reused for every stone and for the lunch burger. OnTimePeriodUpdated swaps
    /// its sprite, and the throw methods hide it while a separate scene object is held and thrown
    /// instead.
    /// </summary>
    [SerializeField] private GameObject stone;
    [SerializeField] private Sprite burger;
    [SerializeField] private Sprite stoneSprite;
    [SerializeField] private InteractableObjectBehavior smashedWindow;
    [SerializeField] private InteractableObjectBehavior windowToSchoolyard;
    /// <summary>
    /// AppleEvent assets handed to environmentDataController.AddAppleEvent or AddNextAppleEvent
    /// when a scene step needs a follow-up event.
    /// </summary>
    [SerializeField] private AppleEvent walkBackWithDoll;
    [SerializeField] private AppleEvent endRockThrowYelling;
    [SerializeField] private AppleEvent endLunchDistraction;
    [SerializeField] private AppleEvent gotRockWithJanitor;
    [SerializeField] private AppleEvent throwRockAtBooboo;
    [SerializeField] private AppleEvent eatenByRabbit;
    [SerializeField] private AppleEvent mauledAtRocks;

    /// <summary>
    /// Resets the prop, then sets position, status and prop for the new period. Periods without a
    /// case leave the prop hidden.
    /// </summary>
    public override void OnTimePeriodUpdated()
    {
        base.OnTimePeriodUpdated();
        // Hiding first means each branch only re-enables the prop where that period shows it.
        // Without this, a stone or burger left visible from the previous period would carry over.
        stone.SetActive(false);

        switch (environmentDataController.GetCurrentTime())
        {
            case TimePeriod.MorningTime:
                // The morning, schoolyard and recess branches reset scale along with the sprite.
                // The lunch branch swaps to the burger without touching scale.
                stone.transform.localScale = new Vector3(1f, 1f, 1f);
                stone.GetComponent<SpriteRenderer>().sprite = stoneSprite;
                break;
            case TimePeriod.SchoolyardTime:
                SetAnimatorTrigger("Toss");
                stone.transform.localScale = new Vector3(1f, 1f, 1f);
                stone.GetComponent<SpriteRenderer>().sprite = stoneSprite;
                stone.SetActive(true);
                break;
            case TimePeriod.LunchTime:
                // This check is a separate if, not part of the chain below. The NoTargets status
                // is set here, and one of the position branches can still run afterwards.
                if (QuestLog.GetQuestState("DaveyMorningTime") == QuestState.Success)
                {
                    UpdateNPCStatus("NoTargets");
                }

                // The branches are tried in order and the first success wins. For example, if both
                // AliceMorningTime and FinalMorningTime succeeded, he takes this position in the
                // current room and never moves to the Office.
                if (QuestLog.GetQuestState("AliceMorningTime") == QuestState.Success)
                {
                    SetPosition(new Vector3(1.627f, -0.466f));
                    SetDirection(true);
                }
                else if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
                {
                    ChangeRoom(Room.Office, new Vector2(0.897f, -0.081f));

                }
                else if (!DialogueLua.GetVariable("NPC.AustinStudyHall").asBool)
                {
                    SetAnimatorTrigger("Toss");
                    stone.SetActive(true);
                    stone.GetComponent<SpriteRenderer>().sprite = burger;
                }
                break;
            case TimePeriod.RecessTime:
                stone.transform.localScale = new Vector3(1f, 1f, 1f);
                stone.GetComponent<SpriteRenderer>().sprite = stoneSprite;
                // Order matters here. The DaveyMorningTime outcome takes precedence over the
                // janitor and study-hall variables, which in turn come before the Alice
                // interception fallback.
                if (QuestLog.GetQuestState("DaveyMorningTime") == QuestState.Success)
                {
                    stone.GetComponent<SpriteRenderer>().sprite = stoneSprite;
                    UpdateNPCStatus("OnFort");
                    SetPosition(new Vector2(-0.055f, 0.336f));
                    SetDirection(false);
                    SetAnimatorTrigger("Toss");
                    stone.SetActive(true);
                }
                else if (DialogueLua.GetVariable("NPC.AustinWithJanitor").asBool)
                {
                    SetPosition(new Vector2(0.552f, -0.9f));
                    SetDirection(true);
                    SetLockDirection(true);
                    UpdateNPCStatus("PickingRockForJanitor");
                    // Queues gotRockWithJanitor so the rock pickup with the janitor continues as a
                    // later event.
                    environmentDataController.AddAppleEvent(1, gotRockWithJanitor);
                }
                else if (DialogueLua.GetVariable("NPC.AustinStudyHall").asBool)
                {
                    ChangeRoom(Room.Library, new Vector2(-0.557f, -0.959f));
                }
                else
                {
                    // The interception happens only once AliceLunch has been assigned. Its success
                    // decides which opening line InterceptAliceMissionRecess plays, and the
                    // ballista bolt and playground gate are set up in the same step.
                    if (QuestLog.GetQuestState("AliceLunch") != QuestState.Unassigned)
                    {
                        InterceptAliceMissionRecess(QuestLog.GetQuestState("AliceLunch") == QuestState.Success);
                        DialogueLua.SetVariable("Env.BallistaLoaded", true);
                        // These lines rely on objects with exactly these names being found in the
                        // loaded scene. GameObject.Find returns null otherwise, and the member
                        // access would then throw.
                        GameObject.Find("BallistaBolt").transform.localPosition = new Vector3(0.752f, 0.126f);
                        GameObject.Find("PlaygroundGate").GetComponent<InteractableObjectBehavior>().SetInteractableObject(false);
                    }
                }

                break;
        }
    }

    /// <summary>
    /// Public toggle for the prop, for callers outside this class.
    /// </summary>
    public void SetStone(bool active)
    {
        stone.SetActive(active);
    }

    /// <summary>
    /// Swaps the decorative prop for the scene's SchoolyardStone as the held object, then walks to
    /// the throwing spot. The WalkToRock dialogue fires only once the walk completes.
    /// </summary>
    private void WalkToEmmyRockPoint()
    {
        stone.SetActive(false);
        SetDirection(true);
        SetLockDirection(true);
        HoldObject(GameObject.Find("SchoolyardStone").transform);
        environmentDataController.AddWait();
        WalkToPoint(new Vector3(1.366f, -0.258f), 1, false, () =>
        {
            FireDialogue("WalkToRock");
            environmentDataController.RemoveWait();
        });
    }

    private void SetSurprised()
    {
        SetPortraitIndex(2);
    }

    /// <summary>
    /// The hit reaction is chained into the throw callback, so Emmy reacts only when the rock
    /// lands, and the wait is released after that.
    /// </summary>
    private void ThrowRockAtEmmy()
    {
        environmentDataController.AddWait();
        ThrowObject(new Vector3(1.645f, 0.14f, 0), 0.35f, () =>
        {
            RockHitEmmy();
            environmentDataController.RemoveWait();
        });
    }

    private void RockHitEmmy()
    {
        GetNPC("Emmy").SetAnimatorTrigger("GetHit");
        GetNPC("Emmy").SetAnimatorTrigger("Flail");
        GetNPC("Emmy").SetPortraitIndex(6);
        DelayStartInteract(0.5f);
        SFXManager.instance.PlayEnvironmentSFX("BasicHit");
        // Moves the spent rock to (0, 20), far from the positions this class otherwise uses,
        // instead of resetting or clearing it.
        heldObject.transform.position = new Vector3(0f, 20f);
    }

    private void EmmyWalkToNurse()
    {
        GetNPC("Emmy").WalkToPoint(new Vector3(-0.871f, 0.146f), 3, false);
    }

    /// <summary>
    /// Unlike the Emmy throw, no wait is held here. The direction unlock and the delayed
    /// interaction sit outside the callback, so they run as soon as the throw starts rather than
    /// when the window smashes.
    /// </summary>
    private void ThrowRockAtWindow()
    {
        ThrowObject(new Vector3(1.792f, 0.687f, 0), 0.35f, () =>
        {
            SmashWindow();
        });
        SetLockDirection(false);
        DelayStartInteract(2f);
    }

    private void SmashWindow()
    {
        // Enabling smashedWindow makes the broken window interactable once the rock arrives.
        smashedWindow.SetInteractableObject(true);
        SFXManager.instance.PlayEnvironmentSFX("Shatter");
        heldObject.transform.position = new Vector3(100, 100f, 0f);
    }

    /// <summary>
    /// Releases the teacher's locked facing so ReturnToStartPoint can turn the teacher, then
    /// applies SetDirection(true) again on arrival.
    /// </summary>
    private void TeacherWalkBack()
    {
        GetNPC("Teacher").SetLockDirection(false);
        GetNPC("Teacher").ReturnToStartPoint(0f, true, () =>
        {
            GetNPC("Teacher").SetDirection(true);
        });
        DelayStartInteract(1f);
        SetLockDirection(false);
    }

    /// <summary>
    /// Has two outcomes. If AliceSchoolyard succeeded, he walks to the spot with status
    /// CantBelieve. Otherwise he walks out with the prop only if Env.AustinHasRock is set, and with
    /// neither condition nothing happens.
    /// </summary>
    public void MorningTimeWalk()
    {
        if (QuestLog.GetQuestState("AliceSchoolyard") == QuestState.Success)
        {
            environmentDataController.AddWait();
            WalkToPoint(new Vector2(-2.227f, -0.94f), 0f, false, () =>
           {
               SetDirection(true);
               UpdateNPCStatus("CantBelieve");
               environmentDataController.RemoveWait();
           });
            // The early return stops the rock branch from also running after a successful
            // AliceSchoolyard.
            return;
        }

        if (DialogueLua.GetVariable("Env.AustinHasRock").asBool)
        {
            environmentDataController.AddWait();
            WalkToPoint(new Vector2(-1.956f, -0.341f), 0, false, () =>
            {
                stone.SetActive(true);
                SetDirection(true);
                SetAnimatorTrigger("Toss");
                environmentDataController.RemoveWait();
            });
        }

    }

    /// <summary>
    /// The fire-axe collider is disabled at once, while the throw itself waits 0.5 s inside
    /// DelayThrowRock.
    /// </summary>
    private void ThrowRockAtAxe()
    {
        SetAnimatorTrigger("Idle");
        stone.SetActive(false);
        SetDirection(true);
        SetLockDirection(true);
        HoldObject(GameObject.Find("ClassroomStone").transform);
        StartCoroutine(DelayThrowRock());
        GameObject.Find("FireAxe").GetComponent<BoxCollider2D>().enabled = false;
    }

    private void ThrowRockBeep()
    {
        StartCoroutine(DelayThrowRockBeep());
    }

    /// <summary>
    /// The wait is added before the 0.5 s pause, so it covers the wind-up as well as the flight.
    /// </summary>
    private IEnumerator DelayThrowRockBeep()
    {
        SetAnimatorTrigger("Idle");
        stone.SetActive(false);
        environmentDataController.AddWait();
        yield return new WaitForSeconds(0.5f);
        HoldObject(GameObject.Find("ClassroomStone").transform);
        BeepBoopBehavior bb = GameObject.Find("BeepBoopClassroom").GetComponent<BeepBoopBehavior>();
        // The target is copied once as a Vector3 value. The rock therefore flies to where BeepBoop
        // stood when the throw began, even if it moves afterwards.
        Vector3 target = bb.transform.position;
        SetDirection(true);
        ThrowObject(target, 0.25f, () =>
        {
            bb.GetHitByRock();
            environmentDataController.RemoveWait();
            ResetHeldObject();
        });
    }

    /// <summary>
    /// Timing traced: the wait starts at 0 s, the throw is launched at 0.5 s, and RemoveWait runs
    /// at 1.5 s whether or not the throw callback has fired by then.
    /// </summary>
    private IEnumerator DelayThrowRock()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(0.5f);
        ThrowObject(new Vector2(-1.523f, 0.162f), 0.25f, () =>
        {
            // The glass breaks only when entry 2 of DaveySchoolyard succeeded. Entry 3
            // additionally makes Davey take the axe, and it is checked only inside the entry-2
            // branch.
            if (QuestLog.GetQuestEntryState("DaveySchoolyard", 2) == QuestState.Success)
            {
                SFXManager.instance.PlayEnvironmentSFX("Shatter", 4);
                GameObject.Find("FireAxeGlass").GetComponent<SpriteRenderer>().enabled = false;
                GameObject.Find("FireAxeGlassBroken").GetComponent<SpriteRenderer>().enabled = true;
                ResetHeldObject();

                if (QuestLog.GetQuestEntryState("DaveySchoolyard", 3) == QuestState.Success)
                {
                    (FindObjectOfType(typeof(Davey)) as Davey).GrabAxeFromCase();
                }
            }
        });
        yield return new WaitForSeconds(1f);

        environmentDataController.RemoveWait();
    }

    /// <summary>
    /// No wait is held here. All follow-up happens in the arrival callback: both statuses change,
    /// FailHouse1 is removed, Cindy speaks and walkBackWithDoll is queued.
    /// </summary>
    private void WalkToToyChest()
    {
        WalkToPoint(new Vector2(-1.342f, -0.672f), 0, true, () =>
         {
             GetNPC("Davey").UpdateNPCStatus("AustinAtToybox");
             UpdateNPCStatus("AtToybox");
             environmentDataController.RemoveAppleEvent("FailHouse1", 0);
             GetNPC("Cindy").DelayStartInteract(0.5f, "Suppose");
             environmentDataController.AddAppleEvent(1, walkBackWithDoll);
         });
    }

    /// <summary>
    /// Walks back to the same spot MorningTimeWalk uses for the AliceSchoolyard outcome, then hands
    /// the scene to Alice's SonIsHome line.
    /// </summary>
    public void WalkBackFromChest()
    {
        environmentDataController.AddWait();
        WalkToPoint(new Vector2(-2.227f, -0.94f), 0f, false, () =>
        {
            SetDirection(true);
            GetNPC("Alice").DelayStartInteract(0.5f, "SonIsHome");
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Keeps the camera on him while he walks out, then moves him into the Hallway once the access
    /// point is reached. The wait spans the whole exit.
    /// </summary>
    protected override void LeaveClassFinal()
    {
        SetCameraToSelf();
        environmentDataController.AddWait();
        WalkToAccessPoint(Room.Hallway, 3, false, () =>
        {
            ChangeRoom(Room.Hallway, Vector2.zero);
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Hides the prop, which shows the burger sprite at lunch, and throws the separate ThrownBurger
    /// object at the janitor.
    /// </summary>
    private void ThrowBurger()
    {
        stone.SetActive(false);
        SetDirection(false);
        SetLockDirection(true);
        HoldObject(GameObject.Find("ThrownBurger").transform);
        environmentDataController.AddWait();
        GetNPC("Applegate_Lunch").SetDirection(false);
        ThrowObject(new Vector3(-1.153f, 0.08f, 0f), 0.35f, () =>
        {
            GetNPC("Janitor").SetAnimatorTrigger("Flinch");
            GetNPC("Janitor").UpdateNPCStatus("HitWithBurger");
            GetNPC("Janitor").DelayStartInteract(0.5f);
            SFXManager.instance.PlayEnvironmentSFX("BasicHit");
            // The burger slides to the floor over 0.25 s. Only when that tween completes does the
            // floor burger become interactable and the thrown copy get moved to (0, 5) and
            // released.
            heldObject.transform.DOLocalMove(new Vector3(-0.911f, -0.226f), 0.25f).SetEase(Ease.Linear).OnComplete(() =>
            {
                GameObject.Find("BurgerOnFloor").GetComponent<InteractableObjectBehavior>().SetInteractableObject(true);
                heldObject.transform.position = new Vector3(0f, 5f, 0f);
                ClearHeldObject();
            });
            // RemoveWait runs right after the tween starts, so the wait ends before the burger
            // settles.
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Same sequence as ThrowBurger, but aimed at Applegate_Lunch with the matching floor-burger
    /// object, so Applegate reacts instead of the janitor.
    /// </summary>
    private void ThrowBurgerApplegate()
    {
        stone.SetActive(false);
        SetDirection(true);
        SetLockDirection(true);
        HoldObject(GameObject.Find("ThrownBurger").transform);
        environmentDataController.AddWait();

        GetNPC("Applegate_Lunch").SetDirection(false);
        ThrowObject(new Vector3(0.554f, 0.24f, 0f), 0.35f, () =>
        {
            GetNPC("Applegate_Lunch").SetAnimatorTrigger("Flinch");
            GetNPC("Applegate_Lunch").SetPortraitIndex(2);
            GetNPC("Applegate_Lunch").DelayStartInteract(0.5f, "HitWithBurger");
            SFXManager.instance.PlayEnvironmentSFX("BasicHit");
            heldObject.transform.DOLocalMove(new Vector3(0.375f, -0.034f), 0.25f).SetEase(Ease.Linear).OnComplete(() =>
            {
                GameObject.Find("BurgerOnFloorApplegate").GetComponent<InteractableObjectBehavior>().SetInteractableObject(true);
                heldObject.transform.position = new Vector3(0f, 5f, 0f);
                ClearHeldObject();
            });
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Walks beside Applegate_Lunch, locks Applegate's facing so the distraction holds, and queues
    /// endLunchDistraction once the walk is done.
    /// </summary>
    private void StartLunchDistract()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(0.215f, -0.38f), 0, () =>
        {
            DelayStartInteract(0.5f, "DistractApplegate");
            GetNPC("Applegate_Lunch").SetDirection(false);
            GetNPC("Applegate_Lunch").UpdateNPCStatus("DistractedAustin");
            SetDirection(true);
            GetNPC("Applegate_Lunch").SetLockDirection(true);
            environmentDataController.AddAppleEvent(0, endLunchDistraction);
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Ends the distraction in the cafeteria: Alice enters from the hallway with the camera on her,
    /// returns to her start point, and then Austin says ABurger.
    /// </summary>
    public void EndLunchDistractCafeteria()
    {
        GetNPC("Alice").UpdateNPCStatus("FailedLunch");
        GetNPC("Alice").SetLockDirection(false);
        GetNPC("Alice").EnterRoomFromAccessPoint(Room.Cafeteria, Room.Hallway);
        GetNPC("Alice").SetCameraToSelf();
        GetNPC("Alice").ReturnToStartPoint(0, true, () =>
        {
            DelayStartInteract(0.5f, "ABurger");
        });
    }

    public void EndLunchDistractHallway()
    {
        GetNPC("Alice").DelayStartInteract(0.5f, "FailHallway");
    }

    /// <summary>
    /// Alice walks out first, and the inactive ending is applied only once she reaches the
    /// cafeteria access point.
    /// </summary>
    private void AliceReturnToLunch()
    {
        GetNPC("Alice").SetLockDirection(false);
        GetNPC("Alice").WalkToAccessPoint(Room.Cafeteria, 0, true, () =>
        {
            EndLunchDistractInactive();
        });
    }

    /// <summary>
    /// Entry 1 of AliceLunch decides the result. Without it, Alice is reset in the cafeteria with
    /// FailedLunch and Austin returns to startPos. With it, Austin moves to a fixed spot with
    /// status Dud.
    /// </summary>
    public void EndLunchDistractInactive()
    {
        if (QuestLog.GetQuestEntryState("AliceLunch", 1) != QuestState.Success)
        {
            GetNPC("Alice").ChangeRoom(Room.Cafeteria, Vector2.zero);
            GetNPC("Alice").SetToStartPos();
            GetNPC("Alice").UpdateNPCStatus("FailedLunch");
            UpdateNPCStatus("EndedDistraction");
            SetPosition(startPos);
        }
        else
        {
            SetPosition(new Vector3(-1.283f, -0.542f));
            UpdateNPCStatus("Dud");
        }
    }

    public void EndLunchDistractGeneral()
    {
        GetNPC("Applegate_Lunch").UpdateNPCStatus("None");
    }

    /// <summary>
    /// The wait is added before the coroutine starts and released in the throw callback inside it.
    /// </summary>
    private void ThrowRockAtCory()
    {
        SetDirection(false);
        SetLockDirection(true);
        HoldObject(GameObject.Find("PlaygroundRock").transform);
        environmentDataController.AddWait();
        StartCoroutine(DelayThrowRockAtCory());
    }

    private IEnumerator DelayThrowRockAtCory()
    {
        yield return new WaitForSeconds(0.5f);
        // The prop stays visible through the 0.5 s wind-up and is hidden only as the held rock is
        // thrown.
        stone.SetActive(false);
        ThrowObject(new Vector2(-0.758f, 0.42f), 0.25f, () =>
        {
            (FindObjectOfType(typeof(BirdBehavior)) as BirdBehavior).Unperch();
            FireDialogue("HitBird");
            SFXManager.instance.PlayEnvironmentSFX("BasicHit", 1);
            environmentDataController.RemoveWait();
            // Unlike the other throws, this one resets the held object through
            // heldObject.ResetObject.
            heldObject.ResetObject();
        });
    }

    private void ThrowRockAtWindowRecess()
    {
        StartCoroutine(ThrowRockOnSpline());
    }

    /// <summary>
    /// Moves the rock along a Dreamteck spline instead of using ThrowObject, driving the
    /// positioner's percent by hand.
    /// </summary>
    private IEnumerator ThrowRockOnSpline()
    {
        environmentDataController.AddWait();
        stone.SetActive(false);
        SetAnimatorTrigger("Punch");
        Dreamteck.Splines.SplinePositioner rockPositioner = GameObject.Find("PlaygroundRockSpline").GetComponent<Dreamteck.Splines.SplinePositioner>();

        yield return new WaitForSeconds(0.25f);
        SetDirection(false);
        rockPositioner.GetComponent<SpriteRenderer>().enabled = true;
        // The percent climbs from 0 toward 1 over about 0.5 s of frame time. At a steady 60 fps,
        // deltaTime is about 0.0167, so about 30 frames are stepped; the last percent set stays
        // below 1 because the loop exits once i reaches 0.5.
        for (float i = 0; i < 0.5f; i += Time.deltaTime)
        {
            rockPositioner.SetPercent(i / 0.5f);
            yield return null;
        }
        // Once the flight ends, the spline sprite is hidden again, and the broken-window sprite
        // and shatter sound stand in for the impact.
        rockPositioner.GetComponent<SpriteRenderer>().enabled = false;
        GameObject.Find("PlaygroundWindowBroken").GetComponent<SpriteRenderer>().enabled = true;
        SFXManager.instance.PlayEnvironmentSFX("Shatter", 3);
        yield return new WaitForSeconds(0.5f);
        GameObject.Find("BrokenWindowEmptyClassToRecess").GetComponent<InteractableObjectBehavior>().SetInteractableObject(true);
        GetNPC("Teacher").FireDialogue("YellAtAustin");
        // Raises the teacher's sorting group only for this walk and restores 0 on arrival.
        GetNPC("Teacher").OverrideSortingGroup(10);
        GetNPC("Teacher").WalkStraightLine(new Vector2(0.04f, -0.238f), 0, () =>
        {
            GetNPC("Teacher").OverrideSortingGroup(0);
            SetDirection(false);
            GetNPC("Teacher").SetPortraitIndex(6);
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// The janitor's walk and Austin's walk both start here, with SetWalkDelay(0.5f) set before
    /// Austin's. The wait is released only inside Austin's arrival branch.
    /// </summary>
    private void LeaveRecessWithJanitor()
    {
        environmentDataController.AddWait();
        GetNPC("Janitor").WalkToAccessPoint(Room.Hallway, 0f, false, () =>
        {
            GetNPC("Janitor").ChangeRoom(Room.Schoolyard, new Vector2(0f, 0f));
        });

        SetWalkDelay(0.5f);

        WalkToAccessPoint(Room.Hallway, 0, false, () =>
        {
            (FindObjectOfType(typeof(Davey)) as Davey).StopFightInactive();
            GetNPC("Davey").UpdateNPCStatus("GotAway");

            // The teacher's Lua Status field decides the ending. With "Enough", the teacher walks
            // back and the wait ends on arrival. Otherwise Austin is moved to (0, 20) in the
            // Schoolyard, marked dead, and the wait ends at once.
            if (DialogueLua.GetActorField("Teacher", "Status").asString == "Enough")
            {
                GetNPC("Teacher").SetLockDirection(false);
                GetNPC("Teacher").SetPortraitIndex(0);
                GetNPC("Teacher").ReturnToStartPoint(0f, false, () =>
                {
                    SetDirection(true);
                    GetNPC("Teacher").UpdateNPCStatus("None");
                    environmentDataController.RemoveWait();
                });
            }
            else
            {
                GetNPC("Austin").ChangeRoom(Room.Schoolyard, new Vector2(0f, 20f));
                GetNPC("Austin").SetDead(true);
                environmentDataController.RemoveWait();
            }

        });
    }

    /// <summary>
    /// Puts the camera on Austin and starts the GotRock line.
    /// </summary>
    public void GotRockWithJanitorPlayground()
    {
        SetCameraToSelf();
        DelayStartInteract(0.5f, "GotRock");
    }

    public void GotRockWithJanitorHallway()
    {
        StartCoroutine(DelayAppearInHallway());
    }

    /// <summary>
    /// The janitor enters first and Austin 0.5 s later. Both end at the Schoolyard positions also
    /// used by GetRockWithJanitorInactive, and only Austin's arrival releases the wait.
    /// </summary>
    private IEnumerator DelayAppearInHallway()
    {
        environmentDataController.AddWait();
        GetNPC("Janitor").SetCameraToSelf();
        GetNPC("Janitor").EnterRoomFromAccessPoint(Room.Hallway, Room.Playground);
        GetNPC("Janitor").WalkToAccessPoint(Room.Schoolyard, 0f, false, () =>
       {
           GetNPC("Janitor").ChangeRoom(Room.Schoolyard, new Vector2(-0.6f, -0.278f));
           GetNPC("Janitor").SetDirection(true);
       });
        yield return new WaitForSeconds(0.5f);

        EnterRoomFromAccessPoint(Room.Hallway, Room.Playground);
        SetCameraToSelf();
        WalkToAccessPoint(Room.Schoolyard, 0, false, () =>
        {
            ChangeRoom(Room.Schoolyard, new Vector2(-0.8f, -0.175f));
            SetDirection(true);
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Walks out of the Schoolyard with no wait held, then is moved to (0, 20) and marked dead
    /// before the janitor's SeenThat line.
    /// </summary>
    private void EscapeJanitor()
    {
        WalkToAccessPoint(Room.Schoolyard, 0f, true, () =>
        {
            ChangeRoom(Room.Schoolyard, new Vector2(0f, 20f));
            SetDead(true);
            GetNPC("Janitor").DelayStartInteract(0.5f, "SeenThat");
        });
    }

    public void GetRockWithJanitorSchoolyard()
    {
        StartCoroutine(DelayAppearInSchoolyard());
    }

    /// <summary>
    /// Same staggered entry as DelayAppearInHallway, but straight into the Schoolyard. The
    /// janitor's walk has no callback, so again only Austin's arrival releases the wait.
    /// </summary>
    private IEnumerator DelayAppearInSchoolyard()
    {
        environmentDataController.AddWait();
        GetNPC("Janitor").SetCameraToSelf();
        GetNPC("Janitor").EnterRoomFromAccessPoint(Room.Schoolyard, Room.Hallway);
        GetNPC("Janitor").WalkStraightLine(new Vector2(-0.6f, -0.278f));
        yield return new WaitForSeconds(0.5f);

        EnterRoomFromAccessPoint(Room.Schoolyard, Room.Hallway);
        SetCameraToSelf();
        WalkStraightLine(new Vector2(-0.8f, -0.175f), 0, () => environmentDataController.RemoveWait());
    }

    /// <summary>
    /// Puts both characters straight at the final positions that the walking variants reach.
    /// </summary>
    public void GetRockWithJanitorInactive()
    {
        ChangeRoom(Room.Schoolyard, new Vector2(-0.8f, -0.175f));
        GetNPC("Janitor").ChangeRoom(Room.Schoolyard, new Vector2(-0.6f, -0.278f));
    }

    /// <summary>
    /// Clears both facing locks, marks Davey GotAway and sets the DoorLock.Schoolyard Lua variable.
    /// </summary>
    public void GetRockWithJanitorGeneral()
    {
        GetNPC("Davey").UpdateNPCStatus("GotAway");
        SetLockDirection(false);
        GetNPC("Janitor").SetLockDirection(false);
        DialogueLua.SetVariable("DoorLock.Schoolyard", true);
    }

    /// <summary>
    /// Places Austin now but defers his line. The start event registered for Room.Playground runs
    /// later and uses the captured inTree value to pick AboutTime or Where.
    /// </summary>
    private void InterceptAliceMissionRecess(bool inTree)
    {
        SetPosition(new Vector2(-1.841f, -0.922f));
        environmentDataController.AddStartEvent(() =>
        {
            if (inTree)
            {
                DelayStartInteract(0.5f, "AboutTime");
            }
            else
            {
                DelayStartInteract(0.5f, "Where");
            }

        }, Room.Playground, 0);
    }

    /// <summary>
    /// Leaves toward the Hallway access point and starts the Died line on arrival.
    /// </summary>
    private void WalkToLovelettRecess()
    {
        WalkToAccessPoint(Room.Hallway, 0, true, () =>
        {
            DelayStartInteract(0.5f, "Died");
        });
    }

    /// <summary>
    /// The wait covers only this straight-line walk.
    /// </summary>
    private void Grieve()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(-2.206f, -1.121f), 0, () =>
        {
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// On arrival, queues throwRockAtBooboo as the next apple event and shows the prop for the toss
    /// animation.
    /// </summary>
    private void WalkToRockPointBooboo()
    {
        WalkToPoint(new Vector3(1.5f, -0.661f), 0, true, () =>
        {

            environmentDataController.AddNextAppleEvent(throwRockAtBooboo);
            stone.SetActive(true);
            SetAnimatorTrigger("Toss");
        });

    }

    /// <summary>
    /// Acts only while entry 1 of AliceRecess has not succeeded; otherwise the call does nothing.
    /// </summary>
    public void StartRockThrowBooboo()
    {
        if (QuestLog.GetQuestEntryState("AliceRecess", 1) != QuestState.Success)
        {
            SetDirection(true);
            SetLockDirection(true);
            DelayStartInteract(0.5f, "Enough");
        }

    }

    public void ThrowRockAtBoobooInactive()
    {

    }

    /// <summary>
    /// Colliders are turned off before Booboo's HitByRockKillAustin runs, within the same landing
    /// callback.
    /// </summary>
    private void ThrowRockApple1()
    {
        environmentDataController.AddWait();
        SetPortraitIndex(6);
        stone.SetActive(false);
        HoldObject(GameObject.Find("RecessStone").transform);
        ThrowObject(new Vector3(1.76f, -0.1f, 0f), 0.35f, () =>
        {
            SetColliders(false);
            (FindObjectOfType(typeof(BoobooBehavior)) as BoobooBehavior).HitByRockKillAustin();
            ResetHeldObject();
            SFXManager.instance.PlayEnvironmentSFX("BasicHit");
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// The player controller's WalkToPoint takes the callback before the bool, unlike the NPC
    /// WalkToPoint used elsewhere in this class.
    /// </summary>
    private void PlayerWalkToBody1()
    {
        GetPlayerController().WalkToPoint(new Vector2(1.275f, -0.572f), 0f, () =>
        {
            DelayStartInteract(1, "TellAlice");
        }, false);
    }

    /// <summary>
    /// Same as PlayerWalkToBody1 at a different spot, but it also enables BoobooKillTriggerTree
    /// before TellAlice.
    /// </summary>
    private void PlayerWalkToBody2()
    {
        GetPlayerController().WalkToPoint(new Vector2(1.005f, -0.884f), 0f, () =>
        {
            GameObject.Find("BoobooKillTriggerTree").GetComponent<BoxCollider2D>().enabled = true;
            DelayStartInteract(1, "TellAlice");
        }, false);
    }

    /// <summary>
    /// Heads to the tree position also used by WalkToTreeAgain. The wait is released before the
    /// Alice? line is scheduled.
    /// </summary>
    private void GoToTree()
    {
        stone.SetActive(false);
        environmentDataController.AddWait();
        WalkToPoint(new Vector3(1.868f, -0.195f), 0, false, () =>
        {
            SetColliders(false);
            SetLockDirection(true);
            environmentDataController.RemoveWait();
            DelayStartInteract(0.5f, "Alice?");
        });

    }

    /// <summary>
    /// Queues eatenByRabbit as the next apple event.
    /// </summary>
    private void AddBunnyDeathEvent()
    {
        environmentDataController.AddNextAppleEvent(eatenByRabbit);
    }

    /// <summary>
    /// Acts only while entry 2 of AliceRecess has not succeeded.
    /// </summary>
    public void StartKillBunny()
    {
        if (QuestLog.GetQuestEntryState("AliceRecess", 2) != QuestState.Success)
        {
            DelayStartInteract(0.5f, "StopBunny");
        }

    }

    /// <summary>
    /// Does everything DieBunny does, and also calls the bunny's KillAustinInactive and makes the
    /// playground gate interactable.
    /// </summary>
    public void KilledByBunnyInactive()
    {
        SetPortraitIndex(10);
        GameObject.Find("AustinBloodStreamNeck").GetComponent<ParticleSystem>().Play();
        SlowAnimator(0);
        GameObject.Find("Bunny").GetComponent<BunnyBehavior>().KillAustinInactive();
        UpdateNPCStatus("DeadFromBooboo");
        GameObject.Find("PlaygroundGate").GetComponent<InteractableObjectBehavior>().SetInteractableObject(true);
    }

    private void DieBunny()
    {
        SetPortraitIndex(10);
        GameObject.Find("AustinBloodStreamNeck").GetComponent<ParticleSystem>().Play();
        SlowAnimator(0);
        UpdateNPCStatus("DeadFromBooboo");
    }

    /// <summary>
    /// Runs two chained walks: first to the foot of the rocks, then a jump walk with OverrideWalk
    /// set. Only after landing is the prop shown, the colliders disabled and mauledAtRocks queued,
    /// and then the wait is released.
    /// </summary>
    private void JumpOnRocks()
    {
        stone.SetActive(false);
        SetLockDirection(false);
        environmentDataController.AddWait();
        SetCameraToSelf();
        // Colliders are on for the walk up and off again on the rocks; JumpOffRocks turns them
        // back on.
        SetColliders(true);
        WalkStraightLine(new Vector3(0.923f, -0.939f), 0, () =>
        {
            OverrideSortingGroup(1);
            SetAnimatorBool("OverrideWalk", true);
            SetAnimatorTrigger("Jump");
            WalkStraightLine(new Vector3(0.661f, -0.9f), 0.5f, () =>
            {
                stone.SetActive(true);
                SetAnimatorTrigger("Toss");
                SetAnimatorBool("OverrideWalk", false);
                DelayStartInteract(0.5f, "Mutt");
                SetLockDirection(true);
                SetColliders(false);
                environmentDataController.AddNextAppleEvent(mauledAtRocks);
                environmentDataController.RemoveWait();
            });
        });
    }

    /// <summary>
    /// Throws the RecessStone object at Booboo, and the landing callback calls HitByRock2 and
    /// resets the held rock.
    /// </summary>
    private void ThrowRockFromRocks()
    {
        environmentDataController.AddWait();
        stone.SetActive(false);
        HoldObject(GameObject.Find("RecessStone").transform);
        ThrowObject(new Vector3(0.309f, -0.302f), 0.35f, () =>
        {
            (FindObjectOfType(typeof(BoobooBehavior)) as BoobooBehavior).HitByRock2();
            ResetHeldObject();
            SFXManager.instance.PlayEnvironmentSFX("BasicHit");
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Acts only while entry 3 of AliceRecess has not succeeded.
    /// </summary>
    public void StartRocksDeath()
    {
        if (QuestLog.GetQuestEntryState("AliceRecess", 3) != QuestState.Success)
        {
            SetLockDirection(true);
            DelayStartInteract(0.5f, "Pounce");
        }
    }

    /// <summary>
    /// Applies the rock-death result directly: resets Booboo, plays the decapitation trigger and
    /// blood particles, and places Austin at the body position.
    /// </summary>
    public void RockDeathsInactive()
    {
        (FindObjectOfType(typeof(BoobooBehavior)) as BoobooBehavior).ResetRecess();
        SetAnimatorTrigger("Decapitation");
        SetPosition(new Vector2(1.23f, -1.089f));
        SetDirection(false);
        SetPortraitIndex(8);
        GameObject.Find("AustinBloodStreamChomped").GetComponent<ParticleSystem>().Play();

        // If the current room is the Alcove, Booboo's KillPlayer with BoobooTreeHide is deferred
        // to a Playground start event rather than run now.
        if (environmentDataController.GetCurrentRoom().GetRoom() == Room.Alcove)
        {
            environmentDataController.AddStartEvent(() =>
                (FindObjectOfType(typeof(BoobooBehavior)) as BoobooBehavior).KillPlayer("BoobooTreeHide"), Room.Playground, 0);
        }
    }

    /// <summary>
    /// Reverses JumpOnRocks once down: restores the walk animation flag, sorting group 0, colliders
    /// and facing, then hands off to Davey's Slain line.
    /// </summary>
    private void JumpOffRocks()
    {
        environmentDataController.AddWait();
        SetAnimatorBool("OverrideWalk", true);
        SetAnimatorTrigger("Jump");
        WalkStraightLine(new Vector3(0.667f, -0.766f), 0.5f, () =>
        {
            GetNPC("Davey").DelayStartInteract(1f, "Slain");
            environmentDataController.RemoveWait();
            SetLockDirection(false);
            SetAnimatorBool("OverrideWalk", false);
            OverrideSortingGroup(0);
            SetColliders(true);
        });
    }

    private void WalkToTreeAgain()
    {
        WalkToPoint(new Vector3(1.868f, -0.195f), 0, true, () =>
        {
            UpdateNPCStatus("AtTree");
        });
    }

    private void EnterPlaygroundEndDay()
    {
        EnterRoomFromAccessPoint(Room.Playground, Room.Hallway);
        DelayStartInteract(0.5f, "Alice!");
    }

    /// <summary>
    /// Alice is turned and locked before Austin walks. Lily's walk has an empty callback, so
    /// nothing waits for her, and the wait ends as soon as Alice's line is scheduled.
    /// </summary>
    private void WalkToSlideEndDay()
    {
        environmentDataController.AddWait();
        GetNPC("Alice").SetDirection(false);
        GetNPC("Alice").SetLockDirection(true);
        WalkStraightLine(new Vector3(0.569f, -0.331f), 0, () =>
        {
            GetNPC("Lily").EnterRoomFromAccessPoint(Room.Playground, Room.Hallway);
            GetNPC("Lily").WalkToPoint(new Vector3(0.7f, -0.5f), 0, false, () =>
            {

            });
            GetNPC("Alice").DelayStartInteract(0.5f, "Escaped");
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Alice's line is delayed 1.5 s while Austin walks out. No wait is held, and the room change
    /// happens on arrival.
    /// </summary>
    private void LeavePlaygroundEndDay()
    {
        GetNPC("Alice").DelayStartInteract(1.5f, "WeShould");
        GetNPC("Alice").SetLockDirection(false);
        WalkToAccessPoint(Room.Hallway, 0, false, () =>
        {
            ChangeRoom(Room.Hallway, Vector2.zero);
        });
    }

    /// <summary>
    /// Drops the toss pose: hides the prop, returns to idle and sets a surprised-style portrait
    /// index also used by SetSurprised.
    /// </summary>
    private void CancelRock()
    {
        stone.SetActive(false);
        SetAnimatorTrigger("Idle");
        SetPortraitIndex(2);
    }

    /// <summary>
    /// The crawl walk has no callback, so AliceMeteor and RemoveWait run as soon as the crawl
    /// starts, not when it ends.
    /// </summary>
    private void DiveAtAlice()
    {
        environmentDataController.AddWait();
        SetPortraitIndex(4);
        OverrideSortingGroup(-1);
        WalkStraightLine(new Vector3(-0.626f, -0.416f), 1, () =>
        {
            SetAnimatorTrigger("CrawlIdle");
            SetOverrideWalkAnim(true);
            WalkStraightLine(new Vector3(-0.77f, -0.416f), 0.5f);
            (FindObjectOfType(typeof(ApocalypseController)) as ApocalypseController).AliceMeteor();
            environmentDataController.RemoveWait();
        });
    }
}
