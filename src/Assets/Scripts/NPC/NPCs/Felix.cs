/*
 * Runs one NPC's setup for each time period and the scripted actions that other code can call on
 * it. OnTimePeriodUpdated first clears animator layer 1 and the crawling flag. It then reads quest
 * states from the dialogue system's QuestLog to choose a position, a status, a queued start event
 * or an apple event for the new period. Most scripted actions call
 * environmentDataController.AddWait before a walk, tween or coroutine and call RemoveWait inside
 * its completion step, so an action whose callback never runs leaves that wait in place. Particle
 * effects, the heart animation, the held phone sprite and layer 1 weight are each switched on in
 * one method and off in another.
 */
using System.Collections;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine;

/// <summary>
/// Overrides OnTimePeriodUpdated and WalkHomeEndDay from NPCBehavior. The serialized references
/// below are assigned in the Unity inspector.
/// </summary>
public class Felix : NPCBehavior
{
    /// <summary>
    /// Subscribed only while this component is enabled. Each time it is raised, the eye gouge trail
    /// is cleared.
    /// </summary>
    [SerializeField]
    private VoidEventChannel onRoomChange;

    /// <summary>
    /// Queued as the next apple event when the period becomes SchoolyardTime.
    /// </summary>
    [SerializeField]
    private AppleEvent thrownOutOfCar;

    /// <summary>
    /// Queued with an offset of 1 by LeaveForNurse, in the same callback that queues interruptNurse
    /// as the next apple event.
    /// </summary>
    [SerializeField]
    private AppleEvent returnFromNurse;

    [SerializeField]
    private AppleEvent interruptNurse;

    /// <summary>
    /// Played by Gouge1 and by both crawling setups, and stopped in the blind branch of
    /// CheckEyeGouge.
    /// </summary>
    [SerializeField]
    private ParticleSystem eyeParticles1;

    [SerializeField]
    private ParticleSystem eyeParticles2;

    
    /// <summary>
    /// The burst effects are played only by Gouge1 and Gouge2.
    /// </summary>
    [SerializeField]
    private ParticleSystem eyeExplosion1;

    [SerializeField]
    private ParticleSystem eyeExplosion2;

    /// <summary>
    /// Started by Gouge1 and by the crawl setups. Cleared on every room change so that particles
    /// emitted in the previous room are removed.
    /// </summary>
    [SerializeField]
    private ParticleSystem eyeGougeTrail;

    /// <summary>
    /// EndTime decides itself whether the heart is muted and started or reset; every other period
    /// resets it.
    /// </summary>
    [SerializeField]
    private HeartBeatAnimationEvent felixHeart;

    /// <summary>
    /// Shown during CallChopper and hidden again by HangUpChopperton.
    /// </summary>
    [SerializeField]
    private SpriteRenderer phoneHeld;

    /// <summary>
    /// Played by ApplyBloodyHead and stopped by ReturnFromNurseGeneral.
    /// </summary>
    [SerializeField]
    private ParticleSystem janitorHeadBlood;

    /// <summary>
    /// Subscription and unsubscription are paired, so a disabled Felix stops receiving room-change
    /// events.
    /// </summary>
    private void OnEnable()
    {
        onRoomChange.OnEventRaised += OnRoomChange;
    }

    private void OnDisable()
    {
        onRoomChange.OnEventRaised -= OnRoomChange;
    }

    /// <summary>
    /// The base update runs first, then the resets, then the period switch. The switch relies on
    /// the layer and crawl state already being cleared.
    /// </summary>
    public override void OnTimePeriodUpdated()
    {
        base.OnTimePeriodUpdated();
        // Layer 1 is raised to full weight by the flare, phone and blind poses. Zeroing it here
        // drops any such pose left over from the previous period.
        animator.SetLayerWeight(1, 0);
        SetAnimatorBool("Crawling", false);
        if (environmentDataController.GetCurrentTime() != TimePeriod.EndTime)
        {
            felixHeart.ResetHeart();
        }
        switch (environmentDataController.GetCurrentTime())
        {
            // Periods not listed below, such as TrueEndTime, get only the base update and the
            // resets above.
            default: return;
            case TimePeriod.SchoolyardTime:
                environmentDataController.AddNextAppleEvent(thrownOutOfCar);
                break;
            case TimePeriod.MorningTime:
                // Any state other than Active, including Success, Failure or not yet started,
                // queues the PickedUp dialogue in the Classroom.
                if (QuestLog.GetQuestState("FelixSchoolyard") != QuestState.Active)
                {
                    environmentDataController.AddStartEvent(() => DelayStartInteract(0.5f, "PickedUp"), Room.Classroom, 10);
                }
                break;
            case TimePeriod.LunchTime:
                // The teacher's failed morning quest is checked first and overrides Felix's own
                // quest states. In that case he is placed crawling in the hallway.
                if (QuestLog.GetQuestState("TeacherMorningTime") == QuestState.Failure)
                {
                    SetCrawlingInHallway();
                }
                else if (QuestLog.GetQuestState("FelixMorningTime") != QuestState.Active)
                {
                    environmentDataController.AddStartEvent(() => DelayStartInteract(0.5f, "StartLunch"), Room.Cafeteria, 0);
                }
                else if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Failure)
                {
                    // Reached only when FelixMorningTime is Active and the teacher quest did not
                    // fail. If FinalMorningTime is not Failure either, nothing beyond the resets
                    // happens this period.
                    ChangeRoom(Room.Schoolyard, new Vector2(-0.622f, -0.911f));
                    UpdateNPCStatus("AlwaysLate");
                }
                break;
            case TimePeriod.RecessTime:
                if (QuestLog.GetQuestState("TeacherMorningTime") == QuestState.Failure)
                {
                    // Continues the hallway crawl from lunch into either the blind survival scene
                    // or the dead crawl, depending on the FelixEyes quest state.
                    CheckEyeGouge();
                }
                else if (QuestLog.GetQuestEntryState("FelixLunch", 4) == QuestState.Failure)
                {
                    // He moves to the library only when entry 4 of FelixLunch failed. The overall
                    // FelixLunch state then chooses the scene: Failure starts StartStudyHall,
                    // Success clears the nurse state and starts Manage, and any other state sets
                    // the status Bugger.
                    ChangeRoom(Room.Library, new Vector2(-0.026f, -0.522f));
                    SetDirection(true);
                    if (QuestLog.GetQuestState("FelixLunch") == QuestState.Failure)
                    {
                        environmentDataController.AddStartEvent(() => DelayStartInteract(0.5f, "StartStudyHall"), Room.Library, 1);
                    }
                    else if (QuestLog.GetQuestState("FelixLunch") == QuestState.Success)
                    {
                        // Clears the nurse-visit state before the Manage dialogue: bandage loop,
                        // direction locks, the distraction blocker and janitor blood.
                        ReturnFromNurseGeneral();
                        environmentDataController.AddStartEvent(() => DelayStartInteract(0.5f, "Manage"), Room.Library, 1);                        
                    }
                    else 
                    {
                        UpdateNPCStatus("Bugger");
                    }
                }
                break;
            case TimePeriod.EndTime:
                // Both the whole FelixStudyHall quest and its entry 3 must be Failure.
                if (QuestLog.GetQuestState("FelixStudyHall") == QuestState.Failure && QuestLog.GetQuestEntryState("FelixStudyHall",3) == QuestState.Failure)
                {
                    SetAnimatorBool(true, "Crawling");
                    SetAnimatorTrigger("CrawlIdle");
                    // He starts at x = -2.66 and crawls to x = -1.814, a distance of 0.846, with a
                    // duration argument of 7. He is greyed to 0.7 and the FelixFire child
                    // particles play.
                    SetPosition(new Vector2(-2.66f, -0.9f));
                    SetDirection(true);
                    WalkStraightLine(new Vector2(-1.814f, -0.9f), 7, null, false, false);
                    SetSpriteColor(new Color(0.7f, 0.7f, 0.7f));
                    // Needs a child transform named FelixFire that has a ParticleSystem. Without
                    // it, this line throws.
                    transform.Find("FelixFire").GetComponent<ParticleSystem>().Play();
                }
                // This check runs independently of the crawling branch above, so both can apply in
                // the same EndTime.
                if (DialogueLua.GetActorField("Felix", "Overlay").AsString == "TinManHeart")
                {
                    felixHeart.MuteHeart();
                    StartHeart();
                    SetPortraitIndex(8);
                    animator.SetLayerWeight(1, 1);
                    SetAnimatorTrigger("Blind");
                }
                else
                {
                    felixHeart.ResetHeart();
                }
                break;
        }
    }

    public void OnRoomChange()
    {
        eyeGougeTrail.Clear();
    }

    /// <summary>
    /// Colliders stay off and the wait stays held until WaitCarThrow finishes, about 3 seconds
    /// later.
    /// </summary>
    public void GetThrownOutOfCar()
    {
        SetColliders(false);
        SetCameraToSelf();
        environmentDataController.AddWait();
        SFXManager.instance.PlayEnvironmentSFX("FelixDropOff");
        StartCoroutine(WaitCarThrow());
        SetPortraitIndex(2);
    }

    private IEnumerator WaitCarThrow()
    {
        // Timeline: a 1.5 s pause, then a 0.5 s linear move to (0, -1). The 0.5 s yield makes the
        // hit sound play as the move ends, followed by 1 s before control is restored.
        yield return new WaitForSeconds(1.5f);
        SetAnimatorTrigger("ThrownFromCar");
        transform.DOMove(new Vector2(0f, -1f), 0.5f).SetEase(Ease.Linear);
        yield return new WaitForSeconds(0.5f);
        SFXManager.instance.PlayEnvironmentSFX("SubtleHit");
        yield return new WaitForSeconds(1);
        SetColliders(true);
        SetDirection(false);
        // Only in TrueEndTime does this chain into the NuggetCult "Felix" dialogue, 0.5 s later.
        if (environmentDataController.GetCurrentTime() == TimePeriod.TrueEndTime)
        {
            GetNPC("NuggetCult").DelayStartInteract(0.5f, "Felix");
        }
        environmentDataController.RemoveWait();
    }

    /// <summary>
    /// Jumps straight to the landing spot with no animation, sound or wait. This spot is (0.024,
    /// -1.121), not the tween's (0, -1).
    /// </summary>
    public void ThrownFromCarInactive()
    {
        SetPosition(new Vector2(0.024f, -1.121f));
    }

    private void WalkToMonty()
    {
        environmentDataController.AddWait();
        SetCameraToSelf();
        // The wait is released before the GoodDay dialogue is scheduled.
        WalkToPoint(new Vector3(-1.341f, -0.869f), 0, false, () => { environmentDataController.RemoveWait(); DelayStartInteract(0.5f, "GoodDay");});
    }

    /// <summary>
    /// First eye: portrait 4, and it starts the trail that Gouge2 leaves running.
    /// </summary>
    public void Gouge1()
    {
        SetAnimatorTrigger("Sit_Gouge");
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat1");
        SetPortraitIndex(4);
        eyeParticles1.Play();
        eyeExplosion1.Play();
        eyeGougeTrail.Play();
    }

    /// <summary>
    /// Second eye: portrait 6. The trail is not touched, so whatever Gouge1 started continues.
    /// </summary>
    public void Gouge2()
    {
        SetAnimatorTrigger("Sit_Gouge");
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat1");
        SetPortraitIndex(6);
        eyeParticles2.Play();
        eyeExplosion2.Play();
    }

    /// <summary>
    /// A false value does nothing; only a collision plays the hit sound.
    /// </summary>
    public void SetEyeParticleCollision(bool collided)
    {
        if (collided)
        {
            SFXManager.instance.PlayEnvironmentSFX("SubtleHit");
        }
    }

    private void StartBoxDialogue()
    {
        // Finds the NPC named Felix through GetNPC and starts its GoodSurprise dialogue after 0.5
        // s.
        GetNPC("Felix").DelayStartInteract(0.5f, "GoodSurprise");
    }

    private void WalkToBox()
    {
        environmentDataController.AddWait();
        WalkToPoint(new Vector2(1.725f, -0.5f), 1, false, () => 
        {
            // Requires an object named ApplesoftBoxInteractable in the scene. Its sprite is set to
            // index 0 on arrival.
            GameObject.Find("ApplesoftBoxInteractable").GetComponent<InteractableObjectBehavior>().SetSprite(0);
            environmentDataController.RemoveWait();
            SetDirection(false);
        });
    }

    /// <summary>
    /// The direction lock keeps him facing the same way while crawling. The hallway blood sprite is
    /// enabled here and is never disabled in this class.
    /// </summary>
    private void SetCrawlingInHallway()
    {
        ChangeRoom(Room.Hallway, new Vector2(-0.32f, -0.43f));
        SetDirection(true);
        SetPortraitIndex(6);
        SetAnimatorBool(true, "Crawling");
        SetAnimatorTrigger("CrawlIdle");
        eyeParticles1.Play();
        eyeParticles2.Play();
        eyeGougeTrail.Play();
        SetLockDirection(true);
        GameObject.Find("FelixBloodHallway1").GetComponent<SpriteRenderer>().enabled = true;
    }

    private void CallChopper()
    {
        // The dial sound plays at 0.5 s and the CallChopper dialogue at 1.5 s. The RaiseFlare pose
        // on layer 1 is reused to hold the phone.
        SFXManager.instance.DelayEnvironmentSFX("PhoneDial", 0.5f);
        DelayStartInteract(1.5f, "CallChopper");
        phoneHeld.enabled = true;
        SetAnimatorTrigger("RaiseFlare");
        animator.SetLayerWeight(1, 1);
    }

    /// <summary>
    /// Reverses CallChopper: layer 1 off, phone hidden, then the Okay dialogue 1 s after the
    /// hang-up sound.
    /// </summary>
    private void HangUpChopperton()
    {
        SFXManager.instance.PlayEnvironmentSFX("PhoneHangUp");
        animator.SetLayerWeight(1, 0);
        phoneHeld.enabled = false;
        DelayStartInteract(1.5f, "Okay");
    }

    private void StartDistractJanitor()
    {
        environmentDataController.AddWait();
        // The janitor's direction is unlocked before the walk. On arrival, Felix's own direction
        // is locked instead and the janitor goes back to Idle.
        GetNPC("Janitor").SetLockDirection(false);
        SetCameraToSelf();
        WalkToPoint(new Vector2(-0.97f, -0.193f), 0, false, () => 
        {
            SetLockDirection(true);
            DelayStartInteract(0.5f, "GoodDay");
            GetNPC("Janitor").SetAnimatorTrigger("Idle");
            environmentDataController.RemoveWait();
        });
    }

    public void ApplyBloodyHead()
    {
        janitorHeadBlood.Play();
    }

    private void AskForNurse()
    {
        // The wait is released as soon as Felix arrives. The janitor's return walk and Mop reset
        // run in their own callback without holding the wait.
        environmentDataController.AddWait();
        SetLockDirection(false);
        GetNPC("Janitor").SetLockDirection(false);
        WalkToPoint(new Vector3(0.5f, -0.42f), 0, false, () => 
        {
            SetLockDirection(true);
            GetNPC("Janitor").ReturnToStartPoint(0, false, () => 
            {
                GetNPC("Janitor").SetAnimatorTrigger("Mop");
                GetNPC("Janitor").UpdateNPCStatus("None");
            });
            environmentDataController.RemoveWait();
            DelayStartInteract(0.5f, "CanI");
        });
    }

    /// <summary>
    /// All changes happen only after Felix reaches the hallway access point. Until then the wait
    /// stays held.
    /// </summary>
    private void LeaveForNurse()
    {
        environmentDataController.AddWait();
        WalkToAccessPoint(Room.Hallway, 0, false, () =>
        {
            ChangeRoom(Room.NurseOffice, new Vector2(1.903f, -0.16f));
            SetDirection(false);
            GetNPC("Nurse").SetLockDirection(true);
            GetNPC("Nurse").UpdateNPCStatus("StartFelix");
            GameObject.Find("DaveyDistractionBlocker").GetComponent<BoxCollider2D>().enabled = true;
            // Two apple events are queued: returnFromNurse with offset 1, and interruptNurse as
            // the next one.
            environmentDataController.AddNextAppleEventOffset(returnFromNurse, 1);
            environmentDataController.AddNextAppleEvent(interruptNurse);
            GetNPC("Nurse").SetPosition(new Vector2(1.75f, -0.107f));
            environmentDataController.RemoveWait();
            // The nurse's bandage loop is started after the wait is released;
            // ReturnFromNurseGeneral turns it off.
            GetNPC("Nurse").SetAnimatorBool("BandageLoop", true);
        });
    }

    /// <summary>
    /// Undoes what LeaveForNurse set up: bandage loop off, janitor blood stopped, both direction
    /// locks released and the blocker collider disabled.
    /// </summary>
    public void ReturnFromNurseGeneral()
    {
        GetNPC("Nurse").SetAnimatorBool("BandageLoop", false);
        SetPortraitIndex(12);
        janitorHeadBlood.Stop();
        GetNPC("Felix").SetLockDirection(false);
        GetNPC("Nurse").SetLockDirection(false);
        GameObject.Find("DaveyDistractionBlocker").GetComponent<BoxCollider2D>().enabled = false;
    }

    public void ReturnFromNurseNurseOffice()
    {
        GetNPC("Nurse").SetLockDirection(true);
        GetNPC("Nurse").DelayStartInteract(0.5f, "FinishFelix");
    }

    /// <summary>
    /// Unlike most actions, this holds no wait. The Office start event is queued after the room
    /// change, and the nurse's KickOutFelix dialogue starts 0.5 s later.
    /// </summary>
    private void LeaveNurseOffice()
    {
        WalkToAccessPoint(Room.Office, 0, false, () =>
        {
            ChangeRoom(Room.Office, new Vector2(-1.915f, -0.579f));
            environmentDataController.AddStartEvent(() => DelayStartInteract(0.5f, "StartOffice"), Room.Office, 0);
            SetLockDirection(false);
            GetNPC("Nurse").SetLockDirection(false);
            GetNPC("Nurse").DelayStartInteract(0.5f, "KickOutFelix");
        });
    }

    public void ReturnFromNurseOffice()
    {
    }

    public void ReturnFromNurseOfficeHallway()
    {
    }

    /// <summary>
    /// Enters the cafeteria from the hallway side and walks back to startPos, then takes the same
    /// SeeToIt status as the inactive version.
    /// </summary>
    public void ReturnFromNurseCafeteria()
    {
        EnterRoomFromAccessPoint(Room.Cafeteria, Room.Hallway);
        WalkStraightLine(startPos, 0);
        UpdateNPCStatus("SeeToIt");
    }

    /// <summary>
    /// Teleports to startPos in the cafeteria with no walk, for the case where the return is not
    /// played out.
    /// </summary>
    public void ReturnFromNurseInactive()
    {
        ChangeRoom(Room.Cafeteria, startPos);
        UpdateNPCStatus("SeeToIt");
    }

    private void ReturnToLunch()
    {
        environmentDataController.AddWait();
        // Walks to the hallway access point and then reuses the teleport version to appear back at
        // lunch.
        WalkToAccessPoint(Room.Hallway, 0, true, () => 
        {
            ReturnFromNurseInactive();
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Two outcomes. If FelixEyes failed, he survives blind at (2, -1) with the eye effects
    /// stopped. Otherwise he is left crawling dead at (-1.348, -0.907), with blood sprites, an
    /// interactable body and his own colliders off.
    /// </summary>
    private void CheckEyeGouge()
    {
        if (QuestLog.GetQuestState("FelixEyes") == QuestState.Failure)
        {
            SetPosition(new Vector2(2,-1));
            SetDirection(true);
            SetPortraitIndex(8);
            eyeParticles1.Stop();
            eyeParticles2.Stop();
            animator.SetLayerWeight(1, 1);
            SetAnimatorBool(false, "Crawling");
            SetAnimatorTrigger("Blind");
            animator.SetBool("OverrideWalk", false);
            eyeGougeTrail.Stop();
            return;
        }

        // These three objects must exist by these names in the loaded scene.
        GameObject.Find("FelixBloodRecess").GetComponent<SpriteRenderer>().enabled = true;
        GameObject.Find("FelixBloodHallway2").GetComponent<SpriteRenderer>().enabled = true;
        GameObject.Find("FelixBody").GetComponent<InteractableObjectBehavior>().SetInteractableObject(true);
        SetDirection(true);
        SetPosition(new Vector2(-1.348f, -0.907f));
        SetAnimatorTrigger("CrawlingDead");
        eyeParticles1.Play();
        eyeParticles2.Play();
        eyeGougeTrail.Play();
        SetPortraitIndex(6);
        SetColliders(false);
    }

    /// <summary>
    /// The Teacher's Status field chooses the branch: any value other than "None" sends Felix on
    /// into the bird scene. The wait is released in either branch, in the bird branch only after
    /// that walk ends.
    /// </summary>
    private void WalkToTeacherOz()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(-0.119f, -0.262f), 0, () => 
        {
            SetAnimatorTrigger("GetHit");
            SFXManager.instance.PlayEnvironmentSFX("BasicHit");
            if (DialogueLua.GetActorField("Teacher", "Status").asString != "None")
            {
                StartCoroutine(WalkIntoBird());
            }
            else
            {
               NPCManager.Instance.GetNPC("Teacher").SetCameraToSelf();
                GetNPC("Teacher").DelayStartInteract(1, "FelixWalkOver"); 
                environmentDataController.RemoveWait(); 
            }
        });
    }

    /// <summary>
    /// The layer 1 reset runs 3 s after the walk starts, whether or not the walk has finished.
    /// </summary>
    private IEnumerator WalkIntoBird()
    {
        yield return new WaitForSeconds(1);
        WalkStraightLine(new Vector2(-1.011f, -0.147f), 0, () => 
        {
            UpdateNPCStatus("StartBird");
            DelayStartInteract(0.5f);
            environmentDataController.RemoveWait();
        }, false, false);
        yield return new WaitForSeconds(3);
        animator.SetLayerWeight(1, 0);
    }

    private void FinishWalkToTeacher()
    {
        // The status is set before the walk, so it already applies while Felix is moving.
        UpdateNPCStatus("AtOzStartPoint");
        WalkStraightLine(new Vector2(-1.73f, -0.31f), 0, () => 
        {
            
        });
    }

    private void WalkPastAgnes()
    {
        SetLockDirection(false);
        // Cindy is turned before Felix walks past and is hit at the end point.
        NPCManager.Instance.GetNPC("Cindy").SetDirection(true);
        WalkStraightLine(new Vector2(0.268f, -0.149f), 2, () =>
        {
            SetAnimatorTrigger("GetHit");
            SFXManager.instance.PlayEnvironmentSFX("BasicHit");
        });
    }

    private void WalkBackToAgnes()
    {
        WalkStraightLine(new Vector2(-0.04f, -0.397f), 1, () => 
        {
        });
    }

    private void DropHeart()
    {
        Transform heart = GameObject.Find("BathroomHeart").transform;
        // The heart tweens to 0.153 above the head over 0.5 s, then is parked at (0, 100) instead
        // of being destroyed.
        heart.DOMove(headSprite.transform.position + new Vector3(0, 0.153f), 0.5f).SetEase(Ease.Linear).OnComplete(() => 
        {
            StartHeart();
            felixHeart.PlayExplosion();
            heart.transform.position = new Vector2(0, 100);
            SetAnimatorTrigger("GetHit");
            SFXManager.instance.PlayEnvironmentSFX("GoreSplat1", 0);
        });
        // Agnes's dialogue is scheduled at 2 s, independent of the 0.5 s tween, so the heart lands
        // first.
        NPCManager.Instance.GetNPC("Agnes").DelayStartInteract(2);
    }

    private void StartHeart()
    {
        felixHeart.StartHeart();
    }

    private void WalkToTherapy()
    {
        WalkStraightLine(new Vector2(-1.09f, -0.65f), 0, () => 
        {
            SetLockDirection(true);
            FireDialogue("GoodDay");
        });
    }

    private void WalkToTherapyPoint()
    {
        WalkStraightLine(new Vector2(-1.337f, -0.865f), 0, () => 
        {
            SetLockDirection(false);
        });
    }

    private void WalkBackFromVent()
    {
        WalkStraightLine(new Vector2(-1.45f, -0.2f), 0, () => 
        {
            DelayStartInteract(0.5f, "SoMuchForThat");
        });
        // Monty walks at the same time as Felix, not after him.
        GetNPC("Monty").WalkStraightLine(new Vector2(-1.975f, -0.2f), 0, null, false, false);
    }

    private void ClimbLadder()
    {
        environmentDataController.AddWait();
        WalkToPoint(new Vector3(1.229f, -0.111f), 0, false, () => 
        {
            SetOverrideWalkAnim(true);
            SetAnimatorTrigger("Climb");
            // The climb is a 3 s linear rise to y = 1.4 with the walk animation overridden. The
            // room change to RoofLeft follows only once the rise completes.
            transform.DOMoveY(1.4f, 3).SetEase(Ease.Linear).OnComplete(() => 
            {
                SetOverrideWalkAnim(false);
                SetAnimatorTrigger("Idle");
                ChangeRoom(Room.RoofLeft, new Vector2(-0.25f, -0.8f));
                GetNPC("Monty").FireDialogue("Level");
                environmentDataController.RemoveWait();
                UpdateNPCStatus("IsIt");
            });
        }, false);
    }

    private void LeaveCloset()
    {

    }

    private void LightFlare()
    {
        SetDirection(true);
        GameObject.Find("FlareParticles").GetComponent<ParticleSystem>().Play();
        HoldObject(GameObject.Find("Flare_Held").transform, new Vector2(0.004f, -0.07f), new Vector3(0,0,230));
        SFXManager.instance.PlayEnvironmentSFX("FlareLight");
        SetAnimatorTrigger("RaiseFlare");
        animator.SetLayerWeight(1, 1);
        GameObject.Find("FlareParticles").GetComponent<ParticleSystem>().Play();
        GameObject.Find("FlareEffects").GetComponent<SpriteRenderer>().DOFade(0.5f, 0.5f);
        // The coroutine holds the wait from its first line until its last.
        StartCoroutine(LowerChopper());
    }

    private IEnumerator LowerChopper()
    {
        environmentDataController.AddWait();

        // Timeline: the flare pose lasts 2 s, then the camera is locked on the helicopter for 3 s.
        yield return new WaitForSeconds(2f);
        
        animator.SetLayerWeight(1, 0);
        GameObject.Find("FlareEffects").GetComponent<SpriteRenderer>().DOFade(0, 0.5f);
        ResetHeldObject();
        SFXManager.instance.PlayLoopingSFX("HelicopterLoop", 1.0f);
        SFXManager.instance.FadeInLoop(2);
        NPCManager.Instance.SetCameraToTransform(GameObject.Find("Helicopter").transform);
        NPCManager.Instance.SetLockCamera(true);
        FindAnyObjectByType<HelicopterBehavior>().GoToHoverPosition();

        yield return new WaitForSeconds(3);
        NPCManager.Instance.SetLockCamera(false);

        // The Env.CutPinkWire variable decides the ending: true lands the helicopter and plays
        // Farewell after 4 s; false aims the launcher high and plays Why after 1.5 s.
        if (DialogueLua.GetVariable("Env.CutPinkWire").asBool)
        {
            FindAnyObjectByType<HelicopterBehavior>().Land();
            DelayStartInteract(4, "Farewell");
        }
        else
        {
            GameObject.Find("MissileLauncher").GetComponent<MissileLauncherBehavior>().AimHigh();
            DelayStartInteract(1.5f, "Why");
        }
        environmentDataController.RemoveWait();
    }

    private void SetDeathHelicopter()
    {
        environmentDataController.SetPlayerState(PlayerState.Dead, false);
    }

    /// <summary>
    /// Felix and Monty are both moved to (0, -10) and the player sprites are hidden. The player's
    /// "Helicopter" death is called 2 s later.
    /// </summary>
    public void HelicopterCrush()
    {
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat1");
        SFXManager.instance.PlayEnvironmentSFX("Thud");
        GameObject.Find("ChopperBlood").GetComponent<ParticleSystem>().Play();
        SetPosition(new Vector2(0, -10));
        NPCManager.Instance.GetPlayerController().DelayCallDeath(2f, "Helicopter");
        NPCManager.Instance.SetLockCamera(false);
        NPCManager.Instance.GetPlayerController().SetPlayerSpritesEnabled(false);
        GetNPC("Monty").SetPosition(new Vector2(0, -10));
    }

    private void JumpInChopper()
    {
        environmentDataController.AddWait();
        SetAnimatorTrigger("Jump");
        SetColliders(false);
        // A 0.5 s jump tween, then a mask change and a short walk. Colliders come back and the
        // wait is released only at the end.
        transform.DOMove(new Vector2(-0.3f, -0.5f), 0.5f).OnComplete(() => 
        {
            SetMaskInteractionInsideMask();
            WalkStraightLine(new Vector2(-0.37f, -0.477f), 0, () => 
            {
                environmentDataController.RemoveWait();
                SetColliders(true);
            }, false, false);
        });
    }

    private void TakeOff()
    {
        FindAnyObjectByType<HelicopterBehavior>().TakeOff();
        // Felix and Monty are moved to (10, 0) as the helicopter takes off.
        SetPosition(new Vector2(10, 0));
        GetNPC("Monty").SetPosition(new Vector2(10, 0));
    }

    /// <summary>
    /// A failed FelixStudyHall leaves him where EndTime put him. A failed FelixEyes plays the blind
    /// bonk route instead of the base walk home. For example, a duration of 4 gives legs of 1 and
    /// 2, a 1 s pause, and then a final leg of 3.
    /// </summary>
    public override void WalkHomeEndDay(float duration)
    {
        if (QuestLog.GetQuestState("FelixStudyHall") == QuestState.Failure)
        {
            return;
        }
        else if (QuestLog.GetQuestState("FelixEyes") == QuestState.Failure)
        {
            SetPosition(new Vector3(-0.5f, 0.416f));
            WalkStraightLine(new Vector3(-0.869f, 0.200f), 0.25f * duration, () =>
            {
                SetMaskInteraction(false);
                WalkStraightLine(new Vector2(-1.246f, 0.018f), duration * 0.5f, () => 
                {
                    SetAnimatorTrigger("GetHit");
                    SFXManager.instance.PlayEnvironmentSFX("BasicHit", 2);
                    StartCoroutine(TurnAroundEndDayBonk(duration * 0.75f));
                }, false, false);
            }, false, false);
        }
        else
        {
            base.WalkHomeEndDay(duration);
        }
    }

    /// <summary>
    /// Waits 1 s after the bonk before walking off with the given duration.
    /// </summary>
    private IEnumerator TurnAroundEndDayBonk(float duration)
    {
        yield return new WaitForSeconds(1);
        WalkStraightLine(new Vector2(-0.363f, -1.549f), duration, null, false, false);
    }

    private void GetSerum()
    {
        environmentDataController.AddWait();
        // The player, not Felix, walks over 1.5 s. SuperCure is added to the inventory only on
        // arrival, and the wait is released then.
        GetPlayerController().WalkStraightLine(new Vector2(-1.657f, -0.9f), 1.5f, () => 
        {
            FindAnyObjectByType<InventoryBehavior>().GetItem("SuperCure");
            environmentDataController.RemoveWait();
        });
    }
}
