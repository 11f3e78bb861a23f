/*
 * Drives the school nurse through several cure sequences and the dialogue between them. Each time
 * period resets the bandage loop and registers a nurse-office start event that opens her
 * conversation. Per period it may add an apple event or, if a Lua flag is set, move her away
 * instead. Dialogue-called steps walk her, the player and other NPCs between rooms.
 * environmentDataController.AddWait and RemoveWait bracket each timed walk, so each AddWait needs
 * a matching RemoveWait in a callback. Queued apple events lead to per-room handlers (General,
 * NurseOffice, Office, Hallway, Inactive and so on) that put her and the patient into the same
 * final state.
 */
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using System.Collections;
using UnityEngine;

public class Nurse : NPCBehavior
{
    [SerializeField] private ParticleSystem smokeParticles;
    [SerializeField] private AppleEvent FinishWithEmmyEvent;
    [SerializeField] private AppleEvent cureNugget;
    [SerializeField] private AppleEvent endLunch;
    [SerializeField] private AppleEvent cureCindyPoisonRecess;

    public void EndBandageLoop()
    {
        SetAnimatorBool("BandageLoop", false);
    }

    public override void OnTimePeriodUpdated()
    {
        base.OnTimePeriodUpdated();
        // Cleared on every period change so a bandage loop set in an earlier sequence never
        // carries into the next period.
        SetAnimatorBool("BandageLoop", false);
        switch (environmentDataController.GetCurrentTime())
        {
            case TimePeriod.SchoolyardTime:
                ReAddTalk();
                break;
            case TimePeriod.MorningTime:
                ReAddTalk();
                break;
            case TimePeriod.LunchTime:
                ReAddTalk();
                // Index 4 is the same slot GoToNugget clears by name, cancelling the end-of-lunch
                // event once she leaves for the classroom.
                environmentDataController.AddAppleEvent(4, endLunch);
                if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
                    UpdateNPCStatus("SorryKiddo");
                break;
            case TimePeriod.RecessTime:
                // When the flag is set she is not re-added to the nurse office. She goes to the
                // classroom at (0, 20), and Env.BrokeEmptyClassDoor is set as well.
                if (DialogueLua.GetVariable("Env.NuggetKilledNurse").asBool)
                {
                    DialogueLua.SetVariable("Env.BrokeEmptyClassDoor", true);
                    ChangeRoom(Room.Classroom, new Vector2(0f, 20f));
                }
                else
                    ReAddTalk();
                break;
        }
    }
    private void ReAddTalk()
    {
        // The myRoom check runs when the start event fires, not when it is registered, so the
        // interaction is skipped if she has left the office by then.
        environmentDataController.AddStartEvent(delegate { if (myRoom == Room.NurseOffice) DelayStartInteract(.5f); }, Room.NurseOffice);
    }

    private void InjectPlayer()
    {
        SetAnimatorTrigger("Inject");
        smokeParticles.Stop();
        // On apple 5 a bell plays, and the next interaction waits 2 s instead of 1 s.
        if (environmentDataController.GetCurrentApple() == 5)
        {
            SFXManager.instance.PlayEnvironmentSFX("Bell", 2);
            DelayStartInteract(2f);
        }
        else
            DelayStartInteract(1f);
    }

    /// <summary>
    /// Restarts the smoke that InjectPlayer and StickNugget stop.
    /// </summary>
    private void FinishInjection()
    {
        smokeParticles.Play();
    }
    public void AddFinishWithEmmy()
    {
        environmentDataController.AddNextAppleEvent(FinishWithEmmyEvent);
    }
    public void FinishWithEmmyGeneral()
    {
        NPCManager.Instance.GetNPC("Emmy").SetPortraitIndex(2);
    }
    public void FinishWithEmmyNurseOffice()
    {
        UpdateNPCStatus("StartFinishedEyepatch");
        dialogueTrigger.Fire(transform);
    }
    public void FinishWithEmmyOffice()
    {
        NPCManager.Instance.GetNPC("Emmy").UpdateNPCStatus("None");
    }
    /// <summary>
    /// Ends the Emmy sequence without animation. It sets the nurse's status, puts her back at
    /// startPos, and resets Emmy's status, colliders and rotation.
    /// </summary>
    public void FinishWithEmmyInactive()
    {
        UpdateNPCStatus("StartGoo");
        SetPosition(startPos);
        NPCBehavior emmy = NPCManager.Instance.GetNPC("Emmy");
        emmy.UpdateNPCStatus("None");
        emmy.SetColliders(true);
        emmy.transform.eulerAngles = Vector3.zero;
    }
    private void NurseReturnToStart()
    {
        ReturnToStartPoint(1f, true, delegate { FireDialogue(); });
    }

    private void SendPlayerOut()
    {
        // During SchoolyardTime the player goes to the schoolyard, entering from the hallway.
        // Otherwise the player goes to the office, and the nurse is reset to her start position
        // after that change.
        if(environmentDataController.GetCurrentTime() == TimePeriod.SchoolyardTime)
        {
            EnvironmentManager.Instance.ChangeRoom(Room.Schoolyard, Room.Hallway);
            ReAddTalk();
        }
        else
        {
            EnvironmentManager.Instance.ChangeRoom(Room.Office, Room.NurseOffice, delegate { SetToStartPos(); });

            ReAddTalk();
        }
    }
    private void MoveToPlayerStevie()
    {
        WalkToPoint(new Vector3(1.905f, -0.556f), 0f, true);
    }
    private void KickPlayerOutStevie()
    {
        // Once the room change finishes, the start event is re-added and she is placed at (1.744,
        // -0.11) already looping the bandage animation.
        EnvironmentManager.Instance.ChangeRoom(Room.Office, delegate 
        {
            ReAddTalk();
            SetPosition(new Vector2(1.744f, -0.11f));
            SetAnimatorBool("BandageLoop", true);
        }, false);
    }
    private void WalkToBandageMorningTime()
    {
        // The wait is held until she reaches the bandage point and starts the animation.
        environmentDataController.AddWait();
        WalkToPoint(new Vector2(1.016f, -0.474f), 2.5f, false, delegate {
            SetAnimatorTrigger("Bandage");
            environmentDataController.RemoveWait();
        }, false);
    }
    #region Nugget 1 Cure
    private void GoToNuggetHallway()
    {
        // The wait is released by Applegate_Nurse's arrival callback, not the nurse's, so the
        // cutscene continues only once both are in the hallway.
        environmentDataController.AddWait();
        WalkToAccessPoint(Room.Office, 0f, false, delegate
        {
            ChangeRoom(Room.Hallway, new Vector2(-.354f, -.062f));
            // Queues cureNugget for the next apple, which leads to one of the CureNugget* handlers
            // below.
            environmentDataController.AddNextAppleEvent(cureNugget);
            SetLockDirection(true);
            GetNPC("Applegate_Nurse").WalkToPoint(new Vector2(-.766f, -.131f), 0f, true, delegate
            {
                GetNPC("Applegate_Nurse").SetLockDirection(true);
                GetNPC("Applegate_Nurse").FireDialogue("StartBandages");
                environmentDataController.RemoveWait();
            }, false);
            UpdateNPCStatus("Concussion");
            GetNPC("Nugget").UpdateNPCStatus("DontWant");
        });
    }
    public void CureNuggetNurseOffice()
    {
        EnterRoomFromAccessPoint(Room.NurseOffice, Room.Office);
        SetCameraToSelf();
        NPCManager.Instance.SetLockCamera(true);
        DelayStartInteract(0.5f, "ReturnFromNugget");
        // Snaps Nugget to its classroom spot so the scene is consistent while the nurse walks in.
        SetNuggetToRidingHoodPos();
        // Duration 0 with an empty callback: only the movement is needed, and nothing waits on it.
        WalkStraightLine(new Vector2(1.458f, -0.464f), 0f, delegate { },false,false);
        SetDirection(false);
        SetLockDirection(true);
        GetNPC("Applegate_Nurse").SetDirection(true);
        GetNPC("Applegate_Nurse").SetLockDirection(true);
    }
    private void PlayerWalkToNurseBandageNuggetCure()
    {
        // One wait is for the player's walk. A second is added only when she is still at startPos
        // and must walk too. Each walk callback removes one, so two adds require both arrivals.
        environmentDataController.AddWait();
        if (transform.localPosition == startPos)
        {
            environmentDataController.AddWait();
            WalkToPoint(new Vector2(1.106f, -.474f), 0f, false, delegate
            {
                SetAnimatorTrigger("Bandage");
                environmentDataController.RemoveWait();
            }, false);
        }
        GetPlayerController().WalkToPoint(new Vector2(1.28f, -.482f), 0f, delegate
        {
            SetAnimatorTrigger("Bandage");
            DelayStartInteract(1f, "AllBetter");
            // The Bandage trigger set in the player's callback is reverted to Idle after 1 s, the
            // same delay as "AllBetter".
            DelaySetAnimatorTrigger("Idle",1f);
            environmentDataController.RemoveWait();
        }, false);
    }
    private void StickNugget()
    {
        GetNPC("Nugget").SetAnimatorTrigger("Idle");
        SetAnimatorTrigger("Inject");
        smokeParticles.Stop();
        DelayStartInteract(3f, "FeelBetter");
    }
    private void NurseAndNuggetLeave()
    {
        environmentDataController.AddWait();
        GetNPC("Nugget").SetLockDirection(false);
        SetLockDirection(false);
        // Nugget's callback releases no wait, so the wait added here ends only when the nurse
        // reaches the office.
        GetNPC("Nugget").WalkToAccessPointStraightLine(Room.Classroom, 0f, false, delegate
        {
            SetNuggetToRidingHoodPos();
        });
        WalkToAccessPointStraightLine(Room.Office, 0f, false, delegate
        {
            ChangeRoom(Room.NurseOffice, startPos);
            SetDirection(true);
            UpdateNPCStatus("ReturnFromNugget");
            environmentDataController.RemoveWait();
        });
    }
    public void CureNuggetOffice()
    {
        // Same end state as CureNuggetInactive, but walked: she enters from the hallway and walks
        // to the nurse-office access point before being placed at startPos.
        environmentDataController.AddWait();
        SetNuggetToRidingHoodPos();
        EnterRoomFromAccessPoint(Room.Office, Room.Hallway);
        SetLockDirection(false);
        WalkToAccessPoint(Room.NurseOffice,0f,false, delegate
        {
            ChangeRoom(Room.NurseOffice, startPos);
            SetDirection(true);
            UpdateNPCStatus("ReturnFromNugget");
            environmentDataController.RemoveWait();
        });
    }
    public void CureNuggetHallway()
    {
        SetCameraToSelf();
        DelayStartInteract(0.5f, "Screw");
    }
    /// <summary>
    /// Immediate version of the Office handler's end state, with no walking or wait.
    /// </summary>
    public void CureNuggetInactive()
    {
        SetNuggetToRidingHoodPos();
        ChangeRoom(Room.NurseOffice, startPos);
        SetDirection(true);
        UpdateNPCStatus("ReturnFromNugget");
    }
    public void CureNuggetGeneral()
    {
        
        NPCManager.Instance.GetNPC("Teacher").UpdateNPCStatus("WaitingForRed");
        DialogueLua.SetVariable("Env.NuggetCured", true);
        // Applegate_Nurse is set to Idle only while entry 3 of DaveyMorningTime has not succeeded.
        if(QuestLog.GetQuestEntryState("DaveyMorningTime",3) != QuestState.Success)
            GetNPC("Applegate_Nurse").SetAnimatorTrigger("Idle");
        // Only when the player's current room is not the nurse office: her talk is re-registered
        // and Applegate_Nurse switches to the needle.
        if (environmentDataController.GetCurrentRoom().GetRoom() != Room.NurseOffice)
        {
            ReAddTalk();
            FindAnyObjectByType<Applegate_Nurse>().ChangeToNeedle();
        }
    }
    #endregion
    #region Nugget 2 cure
    public void CureNuggetClassroom()
    {
        // She jumps straight back to the office, while Nugget visibly walks from the hallway into
        // its classroom spot.
        ChangeRoom(Room.NurseOffice, startPos);
        SetDirection(true);
        UpdateNPCStatus("ReturnFromNugget");

        GetNPC("Nugget").EnterRoomFromAccessPoint(Room.Classroom, Room.Hallway);
        FindObjectOfType<Nugget>().RevertArm();
        FindObjectOfType<Nugget>().StopHeadBang();
        GetNPC("Nugget").WalkToPoint(new Vector2(1.435f, -.362f),0f,true,delegate
        {
            GetNPC("Nugget").UpdateNPCStatus("CuredArm");
        },false);
    }
    private void SetNuggetToRidingHoodPos()
    {
        // Portrait 6, the classroom point (1.435, -.362) and CuredArm match the end of
        // CureNuggetClassroom's walk, but here they are applied instantly.
        GetNPC("Nugget").SetPortraitIndex(6);
        GetNPC("Nugget").ChangeRoom(Room.Classroom, new Vector2(1.435f, -.362f));
        GetNPC("Nugget").UpdateNPCStatus("CuredArm");
        FindObjectOfType<Nugget>().RevertArm();
        FindObjectOfType<Nugget>().StopHeadBang();
    }

    #endregion
    #region Felix Cure
    private void NurseGoToFelix()
    {
        // On apple 5 nothing happens: no walk, no wait and no status change.
        if (environmentDataController.GetCurrentApple() != 5)
        {
            environmentDataController.AddWait();
            WalkStraightLine(new Vector3(2.343f, -0.542f), 1.5f, delegate {
                // The wait is released on arrival, before the room change and status updates in
                // this same callback.
                environmentDataController.RemoveWait();
                ChangeRoom(Room.Hallway, new Vector2(-.4f, -.4f));
                SetAnimatorBool(true, "BandageLoop");
                SetLockDirection(true);
                GetNPC("Felix").SetPortraitIndex(8);
                UpdateNPCStatus("Honey");
                GetNPC("Felix").UpdateNPCStatus("GettingWorkedOn");
            }, false,false);
        }
    }
    #endregion

    #region Scippio Cure
    private void NurseGoToScipio()
    {
        SetCameraToSelf();
        WalkToAccessPoint(Room.Office, 0f, true, delegate { ChangeRoom(Room.EmptyClassroom, new Vector2(0f, 0f)); });
    }
    private void WalkToPlayerScippio()
    {
        // Targets the player's and Scippio's transform.position as read when the call starts;
        // later movement by either is not followed.
        WalkToPoint(NPCManager.Instance.GetPlayerController().transform.position,0f,true,delegate
        {
            UpdateNPCStatus("AtPlayerScippio");
            FireDialogue();
        },true);
    }
    private void WalkToScippioSoda()
    {
        WalkToPoint(NPCManager.Instance.GetNPC("Scippio").transform.position, 0f, true, delegate
        {
            FireDialogue();
        },true);
    }
    #endregion
    #region Nugget 3 Cure

    private void GoToNugget()
    {
        // Removes the end-of-lunch apple event at index 4 so lunch does not end while she is away
        // treating Nugget.
        environmentDataController.RemoveAppleEvent("NurseEndLunch", 4);
        WalkToAccessPoint(Room.Office, 0f, true, delegate
        {
            SetDirection(false);
            ChangeRoom(Room.Classroom, new Vector2(-0.705f, -0.301f));
            SetAnimatorBool("BandageLoop", true);
            FindObjectOfType<Regis>().AddNurseOfficeNugget();
            // The classroom start event opens "OhNo" half a second after the room is entered.
            environmentDataController.AddStartEvent(delegate { DelayStartInteract(.5f,"OhNo"); }, Room.Classroom);
        });
    }
    private void ReAddCSTalk()
    {
        // Re-registers the classroom start event, fixing her facing before "OhNo" opens.
        environmentDataController.AddStartEvent(delegate 
        { 
            SetDirection(false); 
            SetLockDirection(true);
            DelayStartInteract(.5f, "OhNo"); 
        }, Room.Classroom);
    }
    
    public void EndNurseOfficeLunch()
    {
        SFXManager.instance.PlayEnvironmentSFX("Bell");
        UpdateNPCStatus("EndLunch");
        DelayStartInteract(1f);
    }
    private void StopBandageFelixTemp()
    {
        SetLockDirection(false);
        SetDirection(false);
        SetAnimatorBool("BandageLoop", false);
    }
    private void RestartBandage()
    {
        SetDirection(true);
        SetLockDirection(true);
        SetAnimatorBool("BandageLoop", true);
    }
    private void WalkToBandageLunch()
    {
        // She and the player walk at the same time. Only the player's arrival triggers the bandage
        // and, 2 s later, "PrettyViolent".
        WalkStraightLine(new Vector2(1.482f, -0.487f), 0f, delegate { }, false, false);
        GetPlayerController().WalkToPoint(new Vector2(1.313f, -.516f), 0f, delegate
        {
            SetAnimatorTrigger("Bandage");
            DelayStartInteract(2f, "PrettyViolent");
        }, false);
    }
    #endregion
    #region Cindy Recess Cure
    private void NurseGoToCindyRecess()
    {
        // The cure path runs only while Cindy's status is exactly "Seizing". Any other status
        // takes the coroutine path.
        if (GetNPC("Cindy").GetCurrentNPCStatus() == "Seizing")
        {
            GetNPC("Teacher").SetToStartPos();
            GetNPC("Teacher").UpdateNPCStatus("NurseCuringCindy");
            GetNPC("Cindy").UpdateNPCStatus("GettingCured");
            smokeParticles.Stop();
            WalkToAccessPoint(Room.Office, 0f, true, delegate
            {
                ChangeRoom(Room.Playground, new Vector2(.1f, -.563f));
                SetLockDirection(true);
                SetAnimatorBool("BandageLoop", true);
                // Queues cureCindyPoisonRecess for the next apple, which leads to one of the
                // CureCindyRecess* handlers.
                environmentDataController.AddNextAppleEvent(cureCindyPoisonRecess);
                UpdateNPCStatus("CuringCindy");
                GetNPC("Emmy").UpdateNPCStatus("Lucky");
            }
            );
            // While TeacherOzRecruit is active, the Teacher speaks on playground entry, but only
            // if the nurse is already there.
            if (QuestLog.GetQuestState("TeacherOzRecruit") == QuestState.Active)
                environmentDataController.AddStartEvent(delegate { if (myRoom == Room.Playground) NPCManager.Instance.GetNPC("Teacher").FireDialogue(); }, Room.Playground);
        }
        else StartCoroutine(DelayNurseReturnCindyDeath());
    }

    private IEnumerator DelayNurseReturnCindyDeath()
    {
        environmentDataController.AddWait();
        WalkToAccessPoint(Room.Office, 0f, true, delegate
        {
            ChangeRoom(Room.Playground, new Vector2(-.031f, -.563f));
        });
        // Waits the duration GetLatestDuration returns plus 1.5 s, then brings her back into the
        // nurse office for "BadNews". The wait is held for the whole time.
        yield return new WaitForSeconds(GetLatestDuration() + 1.5f);
        EnterRoomFromAccessPoint(Room.NurseOffice, Room.Office);
        DelayStartInteract(0.5f, "BadNews");
        environmentDataController.RemoveWait();
    }
    public void EndNurseCureCindy()
    {
        GameObject.Find("BlueBouquet").GetComponent<SpriteRenderer>().enabled = false;
        SetLockDirection(false);
        SetCindyReadyForOz();
        WalkToAccessPoint(Room.Hallway, 0f, true, delegate
        {
            ChangeRoom(Room.NurseOffice, startPos);
            ReAddTalk();
            UpdateNPCStatus("Sorry");
        });
    }
    public void CureCindyRecessPlayground()
    {
        SetAnimatorBool("BandageLoop", false);
        // Unlike the other handlers, she stays on the playground here, and Cindy is walked rather
        // than placed by WalkToOz.
        DelayStartInteract(0.5f, "FinishedCuringCindy");
        SetCameraToSelf();
        GetNPC("Cindy").SetPortraitIndex(0);
        WalkToOz();
    }
    public void CureCindyRecessInactive()
    {
        ChangeRoom(Room.NurseOffice, startPos);
        ReAddTalk();
        UpdateNPCStatus("Sorry");
        SetCindyReadyForOz();
    }
    /// <summary>
    /// Shared by the Inactive, Hallway, Office, NurseOffice and EndNurseCureCindy paths. It clears
    /// Cindy's foam and the bouquet and restarts the smoke. When entry 7 of TeacherOzRecruit is
    /// active, Cindy is placed at (-1.732, -.488) as ReadyForOz; otherwise her status becomes
    /// CuredFromPoison.
    /// </summary>
    public void SetCindyReadyForOz()
    {
        GetNPC("Cindy").SetLockDirection(false);
        GameObject.Find("BlueBouquet").GetComponent<SpriteRenderer>().enabled = false;
        SetLockDirection(false);
        FindAnyObjectByType<Cindy>().StopFoam();
        GetNPC("Cindy").SetAnimatorTrigger("Idle");
        GetNPC("Cindy").SetPortraitIndex(0);
        smokeParticles.Play();
        if (QuestLog.GetQuestEntryState("TeacherOzRecruit", 7) == QuestState.Active)
        {
            GetNPC("Cindy").UpdateNPCStatus("ReadyForOz");
            GetNPC("Cindy").SetPosition(new Vector3(-1.732f, -.488f));
            GetNPC("Cindy").SetDirection(false);
        }
        else
            GetNPC("Cindy").UpdateNPCStatus("CuredFromPoison");
    }
    private void WalkToOz()
    {
        smokeParticles.Play();
        // Same branch on entry 7 as SetCindyReadyForOz, but Cindy walks to (-1.732, -.488) under a
        // wait instead of being placed there.
        if(QuestLog.GetQuestEntryState("TeacherOzRecruit",7) == QuestState.Active)
        {
            GetNPC("Cindy").UpdateNPCStatus("ReadyForOz");
            environmentDataController.AddWait();
            GetNPC("Cindy").WalkStraightLine(new Vector3(-1.732f, -.488f), 0f,delegate
            {
                environmentDataController.RemoveWait();
            },false,false);
            GetNPC("Cindy").SetDirection(false);
        }
        else
            GetNPC("Cindy").UpdateNPCStatus("CuredFromPoison");
    }
    public void CureCindyRecessHallway()
    {
        SetCindyReadyForOz();
        // Begins in the hallway coming from the playground, then walks to the office access point
        // before snapping back to the nurse office.
        EnterRoomFromAccessPoint(Room.Hallway, Room.Playground);
        environmentDataController.AddWait();
        WalkToAccessPoint(Room.Office, 0f, false, delegate
        {
            ChangeRoom(Room.NurseOffice, startPos);
            ReAddTalk();
            UpdateNPCStatus("Sorry");
            environmentDataController.RemoveWait();
        });
    }
    public void CureCindyRecessOffice()
    {
        SetCindyReadyForOz();
        EnterRoomFromAccessPoint(Room.Office, Room.Hallway);
        environmentDataController.AddWait();
        WalkToAccessPoint(Room.NurseOffice,0f,false, delegate
        {
            ChangeRoom(Room.NurseOffice, startPos);
            ReAddTalk();
            UpdateNPCStatus("Sorry");
            environmentDataController.RemoveWait();
        });
    }
    public void CureCindyRecessNurseOffice()
    {
        EnterRoomFromAccessPoint(Room.NurseOffice, Room.Office);
        DelayStartInteract(0.5f, "FixedCindy");
        SetCindyReadyForOz();
    }
    #endregion

    /// <summary>
    /// The empty override means the base head-sprite update never runs for the nurse.
    /// </summary>
    public override void UpdateHeadSprite()
    {
        
    }
}
