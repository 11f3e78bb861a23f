/*
 * Drives one NPC through a school day's time periods and a long series of cutscene beats.
 * OnTimePeriodUpdated first resets shared visual state: the sorting layer, the rotation and the
 * drag-trail renderer. It then chooses a room, position, portrait and status from quest states and
 * Lua variables for the current period, sometimes queuing a start event that runs when a given
 * room is entered. The other methods are single beats that move Davey, the player or other NPCs
 * looked up by name, and most end by starting the next dialogue entry with DelayStartInteract.
 * Many beats call environmentDataController.AddWait before an asynchronous walk and RemoveWait in
 * its completion callback, so those calls come in pairs.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using DG.Tweening;
using System.Collections;

public class Davey : NPCBehavior
{
    /// <summary>
    /// Queued by LeaveCafeteria with the number 1. CancelAppleEvent later removes an event by the
    /// string "ReturnFromNurse" with the same number.
    /// </summary>
    [SerializeField] AppleEvent returnFromNurse;
    /// <summary>
    /// Queued as the next apple event once the Teacher reaches the fight in BeginSlapFight.
    /// </summary>
    [SerializeField] AppleEvent stopFight;

    /// <summary>
    /// Found once by scene name in OnTimePeriodUpdated and cached. Every trail method here depends
    /// on that lookup having run first.
    /// </summary>
    private TrailRenderer axeTrail;

    /// <summary>
    /// Parent transform Davey is attached to during RecessTime when FinalMorningTime has succeeded.
    /// Local offsets below are measured from this transform.
    /// </summary>
    [SerializeField] private Transform lindaHead;
    [SerializeField] private Transform kaijuHead;
    /// <summary>
    /// Parent transform for Davey while he rides in Lab3. Both the EndTime replay branch and
    /// JumpOnLinda use the local offset (-.024, .22).
    /// </summary>
    [SerializeField] private Transform kaijuBody;
    [SerializeField] private ParticleSystem cannonBloodStream;
    [SerializeField] private ParticleSystem cannonBloodExplosion;
    [SerializeField] private ParticleSystem gibbets;
    [SerializeField] private AppleEvent lab3Laser1;
    /// <summary>
    /// Cleared on every RecessTime update and set by the first EndTime update that reaches the
    /// FinalMorningTime branch. The first such update therefore drops the player into Lab3, and a
    /// later one places Davey straight onto kaijuBody.
    /// </summary>
    bool quickReset = false;

    /// <summary>
    /// The common resets run before the period switch, so every branch starts from the same default
    /// sorting layer, upright rotation and empty, non-emitting trail.
    /// </summary>
    public override void OnTimePeriodUpdated()
    {
        base.OnTimePeriodUpdated();
        SetAnimatorWeight(1, 0);

        OverrideSortingLayer("Default");

        // GameObject.Find returns null when no active object has this name, so the GetComponent
        // call would throw. The trail object must exist in the scene the first time this runs.
        if (!axeTrail)
        {
            axeTrail = GameObject.Find("FireAxeDragTrail").GetComponent<TrailRenderer>();
        }

        transform.rotation = Quaternion.identity;

        // Clear removes the points already laid down, so a trail left over from an earlier period
        // is not drawn again.
        axeTrail.emitting = false;
        axeTrail.Clear();

        // Each case checks its conditions in order and the first match wins, except in LunchTime,
        // where the FinalMorningTime check is a separate if.
        switch (environmentDataController.GetCurrentTime())
        {
            case TimePeriod.SchoolyardTime:
                SetLockDirection(true);
                break;
            case TimePeriod.MorningTime:
                SetLockDirection(false);
                break;
            case TimePeriod.LunchTime:
                // For example, a succeeded morning shows the static trail sprite and greets the
                // player half a second after the Cafeteria is entered. Any other assigned state
                // that is not Success shows the chained axe prop instead.
                if(QuestLog.GetQuestState("DaveyMorningTime") == QuestState.Success)
                {
                    GameObject.Find("FireAxeTrailSprite").GetComponent<SpriteRenderer>().enabled = true;
                    SetPosition(new Vector2(.75f, -.5f));
                    environmentDataController.AddStartEvent(() => { DelayStartInteract(.5f, "HeyKid"); }, Room.Cafeteria);

                }
                else if(QuestLog.GetQuestState("DaveyMorningTime") != QuestState.Unassigned)
                {
                    UpdateNPCStatus("FailedMorning");
                    SetPortraitIndex(2);
                    GameObject.Find("FireAxeProp").GetComponent<SpriteRenderer>().enabled = true;
                    GameObject.Find("AxeChain1").GetComponent<SpriteRenderer>().enabled = true;
                    GameObject.Find("AxeChain2").GetComponent<SpriteRenderer>().enabled = true;
                }
                // This runs even after one of the branches above has run. Its ChangeRoom then
                // replaces the Cafeteria position set there with a spot in the Schoolyard.
                if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
                {
                    ChangeRoom(Room.Schoolyard, new Vector2(1.039f, -.583f));
                    UpdateNPCStatus("ComeBack");
                    SetLockDirection(true);
                }
                break;
            case TimePeriod.RecessTime:
                quickReset = false;
                // Entry 3 of DaveyLunch counts as soon as it is anything other than Unassigned. It
                // outranks a failed DaveyLunch and every later check.
                if (QuestLog.GetQuestEntryState("DaveyLunch", 3) != QuestState.Unassigned)
                {
                    GameObject.Find("PlaygroundGate").GetComponent<InteractableObjectBehavior>().SetInteractableObject(false);
                    SetPosition(new Vector2(-1.854f, -.854f));
                    environmentDataController.AddStartEvent(() => { DelayStartInteract(.5f, "AskAboutWire"); }, Room.Playground);
                }
                else if (QuestLog.GetQuestState("DaveyLunch") == QuestState.Failure)
                {
                    SetPortraitIndex(6);
                    UpdateNPCStatus("Ineffective");
                }
                else if (DialogueLua.GetVariable("NPC.AustinWithJanitor").asBool)
                {
                    GameObject.Find("PlaygroundGate").GetComponent<InteractableObjectBehavior>().SetInteractableObject(false);
                    SetPosition(new Vector2(.25f, .135f));
                    SetDirection(true);
                    SetPortraitIndex(6);
                    UpdateNPCStatus("CruelJerks");
                }
                else if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
                {
                    ChangeRoom(Room.Lab2, new Vector2(-2.852f, -.4f));
                    SetDirection(true);
                    SetLockDirection(true);

                    // Parenting to lindaHead makes Davey follow the head's movement. The "Head"
                    // sorting layer with sortAtRoot off keeps his sprites sorted inside that
                    // hierarchy instead of at the root.
                    transform.parent = lindaHead;
                    transform.localPosition = new Vector3(-.042f, .085f);
                    SetPortraitIndex(4);
                    OverrideSortingGroup(-1);
                    sortingGroup.sortingLayerName = "Head";
                    sortingGroup.sortAtRoot = false;
                    // With colliders off, the player cannot bump into or interact with Davey while
                    // he rides on the head.
                    SetColliders(false);
                }
                else
                {
                    GameObject.Find("PlaygroundGate").GetComponent<InteractableObjectBehavior>().SetInteractableObject(true);
                    break;
                }
                break;
            case TimePeriod.EndTime:
                // A succeeded DaveyRecess outranks the lab path. In that case Davey holds the axe
                // at the end of the day whatever the later quest states are.
                if (QuestLog.GetQuestState("DaveyRecess") == QuestState.Success)
                {
                    HoldAxeEndDay();
                }
                else if (DialogueLua.GetVariable("Player.StartLab").asBool)
                {
                    SetPosition(new Vector2(.918f, -.44f));
                    SetDirection(true);
                    SetPortraitIndex(2);
                }
                else if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
                {
                    SetDirection(true);
                    SetLockDirection(true);
                    ChangeRoom(Room.Lab3, new Vector2(-1.739f, -.933f));
                    // With quickReset false, the camera bounds are reset and the player's fall is
                    // queued for Lab3. A second EndTime update in the same cycle skips the fall
                    // and shows Davey already mounted, with wider camera bounds, waiting to say
                    // "Victory".
                    if (!quickReset)
                    {
                        EnvironmentManager.Instance.ResetCameraBoundaries();
                        environmentDataController.AddStartEvent(DropPlayerIntoLab3, Room.Lab3);
                        quickReset = true;
                    }
                    else
                    {
                        EnvironmentManager.Instance.OverrideCameraBoundries(1.5f);
                        OverrideSortingGroup(2);
                        SetOverrideWalkAnim(false);
                        SetPortraitIndex(6);

                        transform.parent = kaijuBody;
                        transform.localPosition = new Vector3(-.024f, .22f);
                        SetShadow(false);
                        environmentDataController.AddStartEvent(() => { DelayStartInteract(.5f, "Victory"); }, Room.Lab3);
                    }
                }

                break;
        }
    }

    /// <summary>
    /// Holds a wait while the player walks one unit's duration to the gator spot. Inside the
    /// callback, the Nurse is marked AlreadyPatched and both characters turn to face each other
    /// before Davey pulls.
    /// </summary>
    void WalkToDaveyGator()
    {
        environmentDataController.AddWait();
        GetPlayerController().WalkStraightLine(new Vector2(.921f, -.643f), 1f, () =>
        {
            GetNPC("Nurse").UpdateNPCStatus("AlreadyPatched");
            SetDirection(false);
            GetPlayerController().SetDirection(true);
            SetAnimatorTrigger("Pull");
            environmentDataController.RemoveWait();
        });
    }
    /// <summary>
    /// Entry 3 of DaveySchoolyard picks the destination. On success Davey goes to the axe case, the
    /// same point WalkToAxeBeep uses, and takes the AtAxe status. Otherwise he returns to the toy
    /// chest and wears the Crown overlay.
    /// </summary>
    public void WalkToToyChest()
    {
        if(QuestLog.GetQuestEntryState("DaveySchoolyard", 3) == QuestState.Success)
        {
            environmentDataController.AddWait();
            WalkToPoint(new Vector2(-1.308f, -.028f), 0f, false, () =>
            {
                environmentDataController.RemoveWait();
                UpdateNPCStatus("AtAxe");
            }, false);
        }
        else
        {
            environmentDataController.AddWait();
            WalkToPoint(new Vector2(-1f, -.6f), 0, false, () =>
            {
                environmentDataController.RemoveWait();
                SetOverlay("Crown");
            }, false);
        }
    }

    void DaveyHelp()
    {
        // The interaction is delayed by one second while the status changes right away, so the
        // delayed interaction runs with the RapBattleHelp status already set.
        DelayStartInteract(1f);
        UpdateNPCStatus("RapBattleHelp");
    }

    void PlayerWalkToDavey()
    {
        UpdateNPCStatus("RapBattleHelp2");
        // transform.position is read once here, so the player heads to where Davey stands now,
        // even if he moves afterwards.
        GetPlayerController().WalkToPoint(transform.position, 0, () => {
            FireDialogue();
        }, true);
    }

    /// <summary>
    /// The held axe is attached at offset (-.095, -.142) and rotated 225 degrees about z. The
    /// callback then hides the case prop, switches the walk animation to dragging and starts
    /// DelayWalkWithAxe.
    /// </summary>
    public void GrabAxeFromCase()
    {
        environmentDataController.AddWait();
        SetDirection(false);

        SetPickupItem(GameObject.Find("FireAxeHeld").transform, new Vector2(-.095f, -.142f), new Vector3(0,0,225), () => {
            UpdateNPCStatus("WaitingForRed");
            GameObject.Find("FireAxeProp").GetComponent<SpriteRenderer>().enabled = false;
            SetAnimatorBool("Dragging", true);
            SetAnimatorBool("OverrideWalk", true);
            StartCoroutine(DelayWalkWithAxe());
            environmentDataController.RemoveWait();
        }, true);

        // The GrabAxe trigger fires after SetPickupItem is set up, so the pickup callback is
        // already registered when the animation starts.
        SetAnimatorTrigger("GrabAxe");

    }

    void WalkToAxeBeep()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(-1.308f, -.028f), 0f, () =>
        {
            // GrabAxeFromCase adds its own wait before the walk's wait is removed. One wait
            // therefore stays outstanding until the pickup callback removes it.
            GrabAxeFromCase();
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// The trail and sparks start one second after the axe is picked up. The FinalMorningTime state
    /// then chooses between two drag routes.
    /// </summary>
    IEnumerator DelayWalkWithAxe()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(1f);
        axeTrail.enabled = true;
        axeTrail.emitting = true;
        // MaskInteraction None draws the trail whatever sprite masks are present. WalkOutWithAxe
        // instead draws it only outside masks.
        axeTrail.maskInteraction = SpriteMaskInteraction.None;
        var axeSparks = GameObject.Find("AxeSparks").GetComponent<ParticleSystem>();
        axeSparks.Play();

        // Any state other than Active takes the long, four-second drag to (.95, -.342). When that
        // drag ends, the live trail is cleared and replaced by the static trail sprite and its
        // mask.
        if(QuestLog.GetQuestState("FinalMorningTime") != QuestState.Active)
        {
            SFXManager.instance.PlayEnvironmentSFX("AxeDrag");
            WalkToPoint(new Vector2(.95f, -.342f), 4f, true, () =>
            {
                SetDirection(false);
                axeTrail.emitting = false;
                axeTrail.Clear();
                GameObject.Find("FireAxeTrailSprite").GetComponent<SpriteRenderer>().enabled = true;
                GameObject.Find("AxeTrailMask").GetComponent<SpriteMask>().enabled = true;
            }, false);
            environmentDataController.RemoveWait();
        }
        else
        {
            // The short route takes two seconds. Emmy's sorting group is lowered for the walk and
            // set back to 0 in the callback, so Davey passes in front of her only during the walk.
            SFXManager.instance.PlayEnvironmentSFX("AxeDragShort", .25f);
            GetNPC("Emmy").OverrideSortingGroup(-1);
            WalkToPoint(new Vector3(-.309f, -.094f), 2f, false, () =>
            {
                SetLockDirection(true);
                DelayStartInteract(.5f, "BadRobot");
                environmentDataController.RemoveWait();
                SetPortraitIndex(6);
                axeTrail.emitting = false;
                axeSparks.Stop();
                GetNPC("Emmy").OverrideSortingGroup(0);
            }, false);
        }
    }

    void SwingAxeBeep()
    {
        // The target name has to be set on the child animation-events component before the
        // SwingAxe trigger, because the swing animation reads it from there.
        GetComponentInChildren<DaveyAnimationEvents>().SetAxeTarget("BeepBoop");
        environmentDataController.AddWait();
        SetAnimatorTrigger("SwingAxe");
        SetAnimatorBool("OverrideWalk", false);
        SetAnimatorBool("Dragging", false);
    }

    /// <summary>
    /// Holds a wait while Davey walks to (2.347, -.4). The callback turns him, sets the Robot
    /// status and releases the wait.
    /// </summary>
    void WalkAwayFromBeep()
    {
        environmentDataController.AddWait();
        WalkToPoint(new Vector3(2.347f, -.4f), 0f, false, () =>
        {
            SetDirection(false);
            UpdateNPCStatus("Robot");
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// The trail is reset to mask interaction None here, because HoldAxeEndDay and WalkOutWithAxe
    /// may have left it set to VisibleOutsideMask.
    /// </summary>
    void EnterRedPlay()
    {
        axeTrail.enabled = true;
        axeTrail.emitting = true;
        axeTrail.maskInteraction = SpriteMaskInteraction.None;
        SetDirection(false);
        SetLockDirection(true);

        // Nugget moves aside at the same time as Davey's two-second drag, which ends at (.266,
        // -.018). When the drag ends, the trail, the trail mask and the sparks are all turned off.
        GetNPC("Nugget").WalkStraightLine(new Vector3(.3f, .1f), 1f);

        SFXManager.instance.PlayEnvironmentSFX("AxeDragShort");
        GameObject.Find("AxeSparks").GetComponent<ParticleSystem>().Play();
        WalkStraightLine(new Vector3(.266f, -.018f), 2f, () =>
        {
            axeTrail.emitting = false;
            axeTrail.enabled = false;
            GameObject.Find("AxeTrailMask").GetComponent<SpriteMask>().enabled = false;
            GameObject.Find("AxeSparks").GetComponent<ParticleSystem>().Stop();
        }, true, false);
    }

    void SwingAxe()
    {
        // The same swing flow as SwingAxeBeep with "Applegate" as the target. Here no wait is
        // added, and Applegate_Wolf's next interaction is delayed by three seconds.
        GetComponentInChildren<DaveyAnimationEvents>().SetAxeTarget("Applegate");
        axeTrail.emitting = false;
        SetAnimatorTrigger("SwingAxe");
        SetAnimatorBool("OverrideWalk", false);
        SetAnimatorBool("Dragging", false);

        GetNPC("Applegate_Wolf").DelayStartInteract(3f);
    }

    /// <summary>
    /// Davey reaches the axe in one second, unlocks his facing so he can turn right, and pulls
    /// while Applegate_Wolf's head jiggles.
    /// </summary>
    void StartPullAxe()
    {
        WalkStraightLine(new Vector3(-.227f, .1637f), 1f, () =>{
            SetLockDirection(false);
            SetDirection(true);
            SetAnimatorTrigger("Pull");
            GetNPC("Applegate_Wolf").SetAnimatorTrigger("HeadJiggle");  
        }, true, false);
    }

    void WalkToBox()
    {
        environmentDataController.AddWait();
        WalkToPoint(new Vector2(1.25f, -.45f), 1.5f, false, () => {
            environmentDataController.RemoveWait();
            GetPlayerController().SetDirection(true);
        }, false);
    }

    /// <summary>
    /// The player's facing changes as soon as the walk starts, not when Davey arrives.
    /// </summary>
    void ReturnToToyChest()
    {
        WalkToPoint(new Vector2(-1f, -.6f), 0f, false, () => { }, false);
        GetPlayerController().SetDirection(false);
    }

    void EndCSFinal()
    {
        SFXManager.instance.PlayEnvironmentSFX("Bell");
        DelayStartInteract(1f, "RingAgain");
    }

    /// <summary>
    /// The player's position is read once when the walk starts, so the target does not follow the
    /// player. The StartLunchMission dialogue starts half a second after arrival.
    /// </summary>
    void WalkToPlayerStartMissionLunch()
    {
        environmentDataController.AddWait();
        WalkToPoint(NPCManager.Instance.GetPlayerPosition(), 0f, false, () =>
        {
            DelayStartInteract(.5f, "StartLunchMission");
            environmentDataController.RemoveWait();
        }, true);

    }
    /// <summary>
    /// Holds a wait while the camera follows Davey to (.941, -.452). There he flails at the
    /// Teacher, who has turned to face him, and the Tummy dialogue starts.
    /// </summary>
    void AskToLeave()
    {
        environmentDataController.AddWait();
        SetCameraToSelf();
        WalkToPoint(new Vector2(.941f, -.452f), 0f, false, () =>
        {
            GetNPC("Teacher").SetDirection(true);
            SetAnimatorTrigger("Flail");
            SetLockDirection(true);
            DelayStartInteract(.5f, "Tummy");
            environmentDataController.RemoveWait();
        }, false);
    }

    /// <summary>
    /// After the walk to the hallway exit, Davey and the Nurse are placed in the NurseOffice. The
    /// Nurse stands 0.218 to Davey's left at the same height.
    /// </summary>
    void LeaveCafeteria()
    {
        SetLockDirection(false);
        WalkToAccessPoint(Room.Hallway, 0f, true, () => {
            ChangeRoom(Room.NurseOffice, new Vector2(1.968f, -.107f));
            SetDirection(false);
            GetNPC("Nurse").SetLockDirection(true);
            GetNPC("Nurse").UpdateNPCStatus("StartDavey");

            // The distraction blocker enabled here stays on until LeaveNurseOfficeGeneral turns it
            // off.
            GameObject.Find("DaveyDistractionBlocker").GetComponent<BoxCollider2D>().enabled = true;
            environmentDataController.AddAppleEvent(1, returnFromNurse);

            GetNPC("Nurse").SetPosition(new Vector2(1.75f, -.107f));
        });
    }

    /// <summary>
    /// The next four methods are alternative exits from the nurse visit. LeaveNurseOfficeGeneral
    /// undoes the blocker and, outside the NurseOffice, unlocks the Nurse's facing.
    /// </summary>
    public void LeaveNurseNurseOffice()
    {
        GetNPC("Nurse").FireDialogue("StartEndDavey");
    }

    public void LeaveNurseOfficeCafeteria()
    {
        // Davey re-enters the Cafeteria from the Hallway side and walks to the player's position
        // as read at this moment. FailedScalpel fires when he arrives.
        EnterRoomFromAccessPoint(Room.Cafeteria, Room.Hallway);
        SetCameraToSelf();
        
        SetPortraitIndex(6);
        WalkToPoint(NPCManager.Instance.GetPlayerPosition(), 0f, true, () => {
            FireDialogue("FailedScalpel");
        }, true);
    }

    /// <summary>
    /// Puts Davey and the Nurse straight back at their start positions and marks DaveyLunch as
    /// failed, with no walking at all.
    /// </summary>
    public void LeaveNurseOfficeInactive()
    {
        ChangeRoom(Room.Cafeteria, startPos);
        SetPortraitIndex(6);
        UpdateNPCStatus("Failed");
        QuestLog.SetQuestState("DaveyLunch", QuestState.Failure);
        GetNPC("Nurse").SetToStartPos();
        GetNPC("Nurse").UpdateNPCStatus("None");
    }

    public void LeaveNurseOfficeGeneral()
    {
        GameObject.Find("DaveyDistractionBlocker").GetComponent<BoxCollider2D>().enabled = false;

        // When the player is in the NurseOffice, the Nurse keeps the locked facing set in
        // LeaveCafeteria.
        if (environmentDataController.GetCurrentRoom().GetRoom() != Room.NurseOffice)
        {
            GetNPC("Nurse").SetLockDirection(false);
        }
    }

    /// <summary>
    /// The environment changes to the Office first. Inside its callback Davey is placed there and a
    /// start event is queued for the Office with an extra argument of -1.
    /// </summary>
    void KickOutNurseOffice()
    {
        EnvironmentManager.Instance.ChangeRoom(Room.Office, () =>
        {
            ChangeRoom(Room.Office, new Vector2(-2.04f, -.551f));
            SetDirection(false);
            environmentDataController.AddStartEvent(() =>
            {
                DelayStartInteract(.5f, "AskScalpel");
            }, Room.Office, -1);
        });


    }

    void CancelAppleEvent()
    {
        environmentDataController.RemoveAppleEvent("ReturnFromNurse", 1);
    }

    /// <summary>
    /// Unlike ReturnToLunchFromOffice, this releases the wait before ChangeRoom is called.
    /// </summary>
    void GoToHallwayLunch()
    {
        environmentDataController.AddWait();
        WalkToAccessPoint(Room.Hallway, 0f, false, () => {
            environmentDataController.RemoveWait();
            ChangeRoom(Room.Hallway, new Vector2(-1.989f, -1.012f));
        });
    }

    void ReturnToLunchFromOffice()
    {
        environmentDataController.AddWait();
        WalkToAccessPoint(Room.Hallway, 0f, false, () => {
            ChangeRoom(Room.Cafeteria, startPos);
            UpdateNPCStatus("Failed");
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Davey unlocks his facing and walks to the Cafeteria exit. He returns to his start position
    /// with the BackToVent status and the default portrait.
    /// </summary>
    void ReturnToLunchFromHallway()
    {
        environmentDataController.AddWait();
        SetLockDirection(false);
        WalkToAccessPoint(Room.Cafeteria, 0f, true, () => {
            ChangeRoom(Room.Cafeteria, startPos);
            UpdateNPCStatus("BackToVent");
            SetPortraitIndex(0);
            environmentDataController.RemoveWait();
        });
    }
    void EnableApplegateBody()
    {
        // Only the local position of ApplegateBody is set; nothing in this method changes whether
        // it is active or visible.
        GameObject.Find("ApplegateBody").transform.localPosition = new Vector3(.108f, -.522f);
    }

    /// <summary>
    /// Only a succeeded DaveyLunch makes Davey leave for the Hallway. Once he arrives there, the
    /// Hallway trigger is enabled, and StartPullingAxe later turns it off.
    /// </summary>
    void EnterHallwayFromRecess()
    {
        if(QuestLog.GetQuestState("DaveyLunch") == QuestState.Success)
        {
            SetCameraToSelf();
            WalkToAccessPoint(Room.Hallway, 0f, true, () => {
                SetPortraitIndex(6);
                ChangeRoom(Room.Hallway, new Vector2(-.811f, -.442f));
                GameObject.Find("DaveyJanitorHallwayTrigger").GetComponent<BoxCollider2D>().enabled = true;
                SetLockDirection(true);
            });
        }

    }

    void EnterOfficeAxe()
    {
        WalkToAccessPoint(Room.Office, 0f, true, () => { StartPullingAxe(); });
    }

    /// <summary>
    /// Can be called directly or at the end of EnterOfficeAxe. Either way it places Davey in the
    /// Office, disables the Hallway trigger and jiggles the dead Applegate's head.
    /// </summary>
    public void StartPullingAxe()
    {
        ChangeRoom(Room.Office, new Vector2(.343f, -.358f));
        SetAnimatorTrigger("Pull");
        SetDirection(false);
        SetLockDirection(true);
        UpdateNPCStatus("PullingAxe");
        GameObject.Find("DaveyJanitorHallwayTrigger").GetComponent<BoxCollider2D>().enabled = false;
        SetPortraitIndex(0);
        GameObject.Find("ApplegateDead_Root").GetComponent<Animator>().SetTrigger("HeadJiggle");

    }

    /// <summary>
    /// The player stands at (.233, -.267), 0.11 left of Davey's pulling spot, faces left with a
    /// locked facing and pulls. Then On3 starts.
    /// </summary>
    void PlayerPullAxe()
    {
        environmentDataController.AddWait();
        GetPlayerController().WalkToPoint(new Vector2(.233f, -.267f), 0f, ()=> {
            GetPlayerController().SetDirection(false);
            GetPlayerController().SetLockDirection(true);
            GetPlayerController().SetAnimatorTrigger("Pull");
            DelayStartInteract(.5f, "On3");
            environmentDataController.RemoveWait();
        }, false);

    }

    /// <summary>
    /// Both characters fling together. The player's facing is unlocked first so that the later
    /// beats can turn the player again.
    /// </summary>
    void FlingAxe()
    {
        GetPlayerController().SetLockDirection(false);
        SetAnimatorTrigger("Fling");
        GetPlayerController().SetAnimatorTrigger("Fling");
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat2", 3);
        GameObject.Find("ApplegateWolfBodyBloodExplosion").GetComponent<ParticleSystem>().Play();
        
        GameObject.Find("ApplegateDead_Root").GetComponent<Animator>().SetTrigger("Fling");

        Transform blood = GameObject.Find("ApplegateBloodColliderOffice").transform;
        // Iterating a Transform visits only its direct children. Every direct child of the blood
        // object must carry a BoxCollider2D, or GetComponent returns null and the assignment
        // throws.
        foreach (Transform child in blood)
        {
            child.GetComponent<BoxCollider2D>().enabled = true;
        }
        // The BasicHit sound comes one second after the fling and the ItWorked dialogue one second
        // later, at two seconds.
        StartCoroutine(DelaySFX(1, "BasicHit"));
        DelayStartInteract(2f, "ItWorked");
    }

    /// <summary>
    /// Plays the named environment sound with the argument 2 after the given delay. FlingAxe passes
    /// 1 and "BasicHit".
    /// </summary>
    IEnumerator DelaySFX(float delay, string name)
    {
        yield return new WaitForSeconds(delay);
        SFXManager.instance.PlayEnvironmentSFX(name, 2);
    }

    void EndWithAxe()
    {
        SFXManager.instance.PlayEnvironmentSFX("Bell", 4);
        DelayStartInteract(2f, "ThatsTheBell");
    }

    /// <summary>
    /// The GotRock apple event is removed before Davey charges. Austin's facing is unlocked, and
    /// the callback turns him to face Davey.
    /// </summary>
    void ChargeAtAustin()
    {
        environmentDataController.AddWait();
        environmentDataController.RemoveAppleEvent("GotRock");
        GetNPC("Austin").SetLockDirection(false);
        WalkToPoint(new Vector2(.4f, -.9f), 0f, false, () => { 
            DelayStartInteract(.5f, "WhatAreYouDoing");
            SetLockDirection(true);
            GetNPC("Austin").SetPortraitIndex(2);
            GetNPC("Austin").SetDirection(false);
            environmentDataController.RemoveWait();
        }, false);
    }

    void PunchAustin()
    {
        GetNPC("Austin").SetDirection(false);
        // The punch target and its hit sound are set before the Punch trigger. PunchDavey does the
        // same thing from Austin's side.
        SetPunchCharacter("Austin", "BasicHit");
        SetAnimatorTrigger("Punch");
        DelayStartInteract(1f, "OwAustin");
    }

    void PunchDavey()
    {
        GetNPC("Austin").SetPunchCharacter("Davey", "BasicHit");
        GetNPC("Austin").SetAnimatorTrigger("Punch");
        DelayStartInteract(1f, "DieTraitor");
    }

    /// <summary>
    /// Davey and Austin both start fighting with locked facing while the camera also targets the
    /// Teacher. The Teacher walks straight in, and only on arrival is stopFight queued and the wait
    /// released.
    /// </summary>
    void BeginSlapFight()
    {
        environmentDataController.AddWait();
        GetNPC("Janitor").UpdateNPCStatus("KidsFighting");
        NPCManager.Instance.AddCameraTarget("Teacher");
        SetAnimatorTrigger("Fight");
        GetNPC("Austin").SetAnimatorTrigger("Fight");
        SetLockDirection(true);
        GetNPC("Austin").SetLockDirection(true);
        UpdateNPCStatus("FightingAustin");
        GetNPC("Austin").UpdateNPCStatus("FightingDavey");

        GetNPC("Teacher").SetPortraitIndex(4);
        GetNPC("Teacher").WalkStraightLine(new Vector3(0f, -.838f), 0, () =>
        {
            SetLockDirection(true);
            GetNPC("Teacher").FireDialogue("StopIt");
            environmentDataController.AddNextAppleEvent(stopFight);
            environmentDataController.RemoveWait();
        }, false, false);
    }

    public void StopFightPlayground()
    {
        GetNPC("Teacher").DelayStartInteract(.5f, "Enough");
    }

    /// <summary>
    /// Austin starts walking half a second after the Janitor, thanks to SetWalkDelay. The wait held
    /// here is released in Austin's callback, not the Janitor's.
    /// </summary>
    public void StopFightHallway()
    {
        GetNPC("Austin").SetAnimatorTrigger("Idle");
        GetNPC("Janitor").EnterRoomFromAccessPoint(Room.Hallway, Room.Playground);
        GetNPC("Austin").EnterRoomFromAccessPoint(Room.Hallway, Room.Playground);

        GetNPC("Janitor").WalkStraightLine(new Vector3(-.25f, -.57f), 0f, () =>
        {
            GetNPC("Janitor").SetDirection(true);
            GetNPC("Janitor").SetLockDirection(true);
        }, false, false);
        environmentDataController.AddWait();
        GetNPC("Austin").SetWalkDelay(.5f);
        GetNPC("Austin").WalkStraightLine(new Vector3(.06f, -.57f), 0f, () =>
        {
            GetNPC("Janitor").DelayStartInteract(.5f, "WarRoom");
            SetLockDirection(true);
            environmentDataController.RemoveWait();
        }, false, false);
    }

    public void StopFightInactive()
    {
        // Placing Austin at (0, 20) in the Schoolyard and marking him dead takes him out of every
        // scene this code uses.
        GetNPC("Austin").ChangeRoom(Room.Schoolyard, new Vector2(0, 20));
        GetNPC("Austin").SetDead(true);

        // The Teacher is reset only when the player is not in the Playground, so the player does
        // not see the Teacher jump to the start position.
        if (environmentDataController.GetCurrentRoom().GetRoom() != Room.Playground)
        {
            GetNPC("Teacher").SetToStartPos();
            GetNPC("Teacher").SetLockDirection(false);
            GetNPC("Teacher").SetPortraitIndex(0);
        }

        SetAnimatorTrigger("Idle");
        UpdateNPCStatus("No!");

        GetNPC("Janitor").ChangeRoom(Room.Hallway, new Vector3(-.25f, -.57f));
        GetNPC("Janitor").UpdateNPCStatus("AWOL");
        GetNPC("Janitor").SetLockDirection(false);
    }

    /// <summary>
    /// The Lua variable DoorLock.Schoolyard is set whatever the branch. The Teacher's WhatInside
    /// line is queued for the next Playground entry, except while Cindy is Seizing or the player is
    /// already in the Playground.
    /// </summary>
    public void StopFightGeneral()
    {
        DialogueLua.SetVariable("DoorLock.Schoolyard", true);
        if(GetNPC("Cindy").GetCurrentNPCStatus() != "Seizing" && environmentDataController.GetCurrentRoom().GetRoom() != Room.Playground)
        {
            environmentDataController.AddStartEvent(() => { GetNPC("Teacher").FireTempDialogue("WhatInside");  }, Room.Playground);
        }
    }

    /// <summary>
    /// Austin walks for 1.5 seconds from the Hallway into the Schoolyard with the camera on him.
    /// StopFightInactive runs only when he arrives.
    /// </summary>
    public void StopFightSchoolyard()
    {
        GetNPC("Austin").SetAnimatorTrigger("Idle");
        GetNPC("Austin").EnterRoomFromAccessPoint(Room.Schoolyard, Room.Hallway);
        GetNPC("Austin").SetCameraToSelf();
        GetNPC("Austin").WalkStraightLine(new Vector3(-.7f, -1.5f), 1.5f, () => {
            StopFightInactive();
        }, true, false);
    }

    /// <summary>
    /// EatingAustin starts only if Austin is Grieving at the moment Davey arrives, not when the
    /// walk begins.
    /// </summary>
    void WalkToPeasants()
    {
        WalkToPoint(new Vector3(-1.912f, -.675f), 0, true, () => {
            if(GetNPC("Austin").GetCurrentNPCStatus() == "Grieving")
            {
                DelayStartInteract(.5f, "EatingAustin");
            }
        }, false);
    }

    void LockGates()
    {
        WalkStraightLine(new Vector3(.044f, .135f), 0f, () => { }, true, false);
    }

    void ReturnToCastle()
    {
        environmentDataController.AddWait();
        WalkToPoint(new Vector3(.042f, .185f), 0f, false, () => {

            environmentDataController.RemoveWait();
            GameObject.Find("PlaygroundGate").GetComponent<InteractableObjectBehavior>().SetInteractableObject(true);
        }, false);
    }

    /// <summary>
    /// The Lua flag Trigger.OnPlayground decides whether the player is first walked out. In that
    /// case the gate becomes interactable again only after the walk ends; otherwise it is restored
    /// at once.
    /// </summary>
    void ForceOutOfPlayground()
    {
        if(DialogueLua.GetVariable("Trigger.OnPlayground").asBool == true)
        {
            GetPlayerController().WalkToPoint(new Vector2(.039f, -.141f), 0f, () => { GameObject.Find("PlaygroundGate").GetComponent<InteractableObjectBehavior>().SetInteractableObject(true); }, false);
        }
        else
        {
            GameObject.Find("PlaygroundGate").GetComponent<InteractableObjectBehavior>().SetInteractableObject(true);
        }
    }
    /// <summary>
    /// Called from the EndTime branch and usable by itself. The held axe sprite is made visible
    /// only outside sprite masks, and the pickup callback restores its scale to one.
    /// </summary>
    public void HoldAxeEndDay()
    {
        SetPortraitIndex(6);
        SetDirection(true);
        SetLockDirection(true);
        SetPosition(new Vector2(-.986f, 1.2f));
        GameObject.Find("FireAxeHeld").GetComponent<SpriteRenderer>().maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
        SetPickupItem(GameObject.Find("FireAxeHeld").transform, new Vector2(-.075f, -.142f), new Vector3(0, 0, 225), () => {
            SetAnimatorBool("Dragging", true);
            SetAnimatorBool("OverrideWalk", true);
            heldObject.transform.localScale = Vector3.one;
        }, true);
        GetNPC("Davey").SetAnimatorTrigger("GrabAxe");
    }

    /// <summary>
    /// After 4.5 seconds, a four-second drag to (-.6, -.466) starts with a trail drawn only outside
    /// masks. LeaveHer is queued and the trail stops emitting when Davey arrives.
    /// </summary>
    IEnumerator WalkOutWithAxe()
    {
        yield return new WaitForSeconds(4.5f);
        SFXManager.instance.PlayEnvironmentSFX("AxeDrag");
        axeTrail.enabled = true;
        axeTrail.emitting = true;
        axeTrail.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
        GameObject.Find("AxeSparks").GetComponent<ParticleSystem>().Play();
        WalkStraightLine(new Vector2(-.6f, -.466f), 4f, () => { DelayStartInteract(.5f, "LeaveHer"); axeTrail.emitting = false; }, true, false);
    }

    /// <summary>
    /// Before the three-second walk, the trail and the AxeDirt particles start. The trail stops
    /// emitting and ForLinda starts when Davey arrives.
    /// </summary>
    void WalkToJanitorPoint()
    {
        axeTrail.enabled = true;
        axeTrail.emitting = true;
        environmentDataController.AddWait();
        GameObject.Find("AxeDirt").GetComponent<ParticleSystem>().Play();
        WalkStraightLine(new Vector2(.803f, -.725f), 3f, () => { axeTrail.emitting = false; DelayStartInteract(.5f, "ForLinda"); environmentDataController.RemoveWait();  }, false, false);
    }

    /// <summary>
    /// The same swing flow as SwingAxeBeep with the target set to "Janitor".
    /// </summary>
    void SwingAxeJanitor()
    {
        GetComponentInChildren<DaveyAnimationEvents>().SetAxeTarget("Janitor");
        environmentDataController.AddWait();
        axeTrail.emitting = false;
        SetAnimatorTrigger("SwingAxe");
        SetAnimatorBool("OverrideWalk", false);
        SetAnimatorBool("Dragging", false);
    }

    /// <summary>
    /// Quest states choose one of four exits, checked in order. With a duration of 4, the last
    /// branch walks for 3 seconds (4 × .75), flails, waits 1 second, then takes a one-second walk
    /// to the Janitor and pulls.
    /// </summary>
    public override void WalkHomeEndDay(float duration)
    {
        if(QuestLog.GetQuestState("JanitorRecess") == QuestState.Success)
        {
            GetPlayerController().SetEndDay(true);
            WalkToPoint(new Vector2(-.548f, -.466f), 2f, false, () =>
            {
                SetPortraitIndex(2);
                SetDirection(true);
                SetLockDirection(true);
                UpdateNPCStatus("EndDay");
                GetNPC("Janitor").FireDialogue("DaveyLinda");
                environmentDataController.RemoveWait();
            }, false);
        }
        else if(QuestLog.GetQuestState("DaveyRecess") == QuestState.Success)
        {
            StartCoroutine(WalkOutWithAxe());
            GetPlayerController().SetEndDay(true);
        }
        else if (QuestLog.GetQuestState("JanitorLunch") == QuestState.Success)
        {
            // Random.Range with float arguments returns an x between -1.1 and -0.6 inclusive, so
            // Davey leaves at a slightly different spot each time.
            WalkStraightLine(new Vector3(Random.Range(-1.1f, -.6f), -1.75f), duration); 
        }
        else
        {
            WalkToPoint(new Vector2(-.582f, -.565f), duration * .75f, false, () =>
            {


                SetAnimatorTrigger("Flail");
                SetPortraitIndex(2);

                StartCoroutine(WaitFlailGrabJanitor());
            }, false);
        }
        
    }

    IEnumerator WaitFlailGrabJanitor()
    {
        yield return new WaitForSeconds(1f);
        WalkToPoint(new Vector2(.941f, -.85f), 1f, false, () => { SetAnimatorTrigger("Pull"); SetPortraitIndex(4); }, false);
    }

    /// <summary>
    /// Davey walks to (1.04, -.479) with the default portrait, locks his facing and starts
    /// AreYouOkay.
    /// </summary>
    public void WalkToLindaAfterAxe()
    {
        SetPortraitIndex(0);
        WalkStraightLine(new Vector2(1.04f, -.479f), 0f, () =>
        {
            SetLockDirection(true);
            DelayStartInteract(.5f, "AreYouOkay");
            environmentDataController.RemoveWait();
        }, false, false);
    }
    /// <summary>
    /// EndLinda1 and EndLinda2 differ only in the dialogue entry, which starts 1.5 seconds after
    /// the growl.
    /// </summary>
    void EndLinda1()
    {
        SFXManager.instance.PlayEnvironmentSFX("LindaGrowl", 3);
        DelayStartInteract(1.5f, "ImOkay");
    }

    void EndLinda2()
    {
        SFXManager.instance.PlayEnvironmentSFX("LindaGrowl", 3);
        DelayStartInteract(1.5f, "YouRight");
    }

    void PlayerToLinda()
    {
        NPCManager.Instance.GetPlayerController().WalkStraightLine(new Vector2(.92f, -.67f), 0, () => {
            DelayStartInteract(.5f, "OnBehalf");
        });
    }

    void WalkToDuck()
    {
        environmentDataController.AddWait();
        OverrideSortingGroup(11);
        WalkStraightLine(new Vector2(.861f, -.652f), 0f, () => { DelayStartInteract(.5f, "WhoGave"); environmentDataController.RemoveWait(); }, false, false);
    }

    void LeaveAfterDuck()
    {
        GetNPC("Lily").DelayStartInteract(1f, "Important");
        WalkStraightLine(new Vector2(.567f, -.652f), 0f, () =>
        {
            WalkStraightLine(new Vector2(.403f, -1.474f), 0, () => { }, false, false);
        }, false, false);
    }

    /// <summary>
    /// The player first walks to (.35, -.65). Then the player's end-of-day walk starts, and
    /// GatorNugget is set as the unlocked item on the first EndDayPanel found.
    /// </summary>
    void EndDayWithEgg()
    {
        GetPlayerController().WalkStraightLine(new Vector2(.35f, -.65f), 0, ()=> {
            GetPlayerController().WalkHomeEndDay(3f);
            FindAnyObjectByType<EndDayPanel>().SetUnlockedItem("GatorNugget");
        });
    }

    void AskLinda()
    {
        SetDirection(true);
        SFXManager.instance.PlayEnvironmentSFX("LindaGrowl");
        DelayStartInteract(1.5f, "ISee");
    }

    /// <summary>
    /// The dialogue fires before the walk, so Dad starts while Davey is still moving. His facing is
    /// locked as soon as the walk begins.
    /// </summary>
    public void ApproachDad()
    {
        FireDialogue("Dad");
        SetPortraitIndex(2);
        WalkStraightLine(new Vector3(2.035f, -.108f), 0f, null, true, false);
        SetLockDirection(true);
    }

    /// <summary>
    /// Bangs come at 0.5 and 1.5 seconds and the door breaks at 2.5 seconds, each with a camera
    /// shake. The final gator walks in, and after two more seconds the growl plays while Lily,
    /// Nugget and the player take their places.
    /// </summary>
    IEnumerator EnterLinda()
    {
        // The shaker is looked up once and reused for all three shakes, so one ProCamera2DShake
        // must exist in the scene.
        var shaker = FindAnyObjectByType<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake>();
        environmentDataController.AddWait();
        SetCameraToSelf();
        yield return new WaitForSeconds(.5f);
        SFXManager.instance.PlayEnvironmentSFX("MetalDoorBang");
        shaker.Shake(2);
        yield return new WaitForSeconds(1f);
        SFXManager.instance.PlayEnvironmentSFX("MetalDoorBang");
        shaker.Shake(2);
        yield return new WaitForSeconds(1f);
        SFXManager.instance.PlayEnvironmentSFX("DoorBreak");
        shaker.Shake(2);
        
        GetNPC("Lily").SetDirection(false);
        GetNPC("Nugget").SetDirection(false);
        GetPlayerController().SetLockDirection(false);
        GetPlayerController().SetDirection(false);
        FindAnyObjectByType<FinalGatorBehavior>().WalkStraightLine(new Vector2(-1.88f, -.464f), 2f, null);
        GameObject.Find("DoorParticlesLab2").GetComponent<ParticleSystem>().Play();
        GameObject.Find("LabDoorLeft").GetComponent<SpriteRenderer>().enabled = false;
        yield return new WaitForSeconds(2f);
        SFXManager.instance.PlayEnvironmentSFX("LindaGrowl");
        GetNPC("Lily").WalkStraightLine(new Vector3(-1.26f, -.199f), 0f, () => {
            GetNPC("Lily").SetDirection(false);
        }, false, false);
        GetNPC("Nugget").WalkStraightLine(new Vector3(-1.252f, -.855f), 0f, () => {
            GetNPC("Nugget").SetDirection(false);
        }, false, false);
        GetPlayerController().WalkStraightLine(new Vector2(-.957f, -.197f), 0f, () => {
            GetPlayerController().SetDirection(false);
        });
        GetNPC("Regis").DelayStartInteract(1f, "Jerk");
        environmentDataController.RemoveWait();
    }

    /// <summary>
    /// Growls, then after one second jumps from his current spot to (.5, -.395) in half a second.
    /// The sorting group goes back to 0 on the Default layer before Regis's line.
    /// </summary>
    IEnumerator JumpOffLinda()
    {
        environmentDataController.AddWait();
        SetPortraitIndex(6);
        SFXManager.instance.PlayEnvironmentSFX("LindaGrowl");
        yield return new WaitForSeconds(1f);
        SetOverrideWalkAnim(true);

        // ChangeRoom is given Davey's current position so he stays where he is while moving into
        // Lab2.
        ChangeRoom(Room.Lab2, transform.position);
        SetAnimatorTrigger("Jump");
        WalkStraightLine(new Vector3(.5f, -.395f), .5f, () => {
            SetOverrideWalkAnim(false);
            OverrideSortingGroup(0);
            sortingGroup.sortingLayerName = "Default";
            GetNPC("Regis").DelayStartInteract(.5f, "Sure");
            environmentDataController.RemoveWait();
        }, false, false);
    }

    void LindaRoar()
    {
        FindAnyObjectByType<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake>().Shake(0);
        SFXManager.instance.PlayEnvironmentSFX("MonsterRoarLab2");
        GetNPC("Nugget").DelayStartInteract(2f, "LindaSays");
    }

    /// <summary>
    /// Everyone except Davey and the player heads for the same exit point (-2.7, -.55). Half a
    /// second later the player, with collider off, walks to (.48, -.565), 0.22 left of Davey's
    /// spot, and faces him.
    /// </summary>
    IEnumerator MoveOutLab2()
    {
        EnvironmentManager.Instance.ResetCameraBoundaries();
        GetNPC("Alice").WalkStraightLine(new Vector3(-2.7f, -.55f), 0f, null, false, false);
        GetNPC("Lily").WalkStraightLine(new Vector3(-2.7f, -.55f), 0f, null, false, false);
        GetNPC("Nugget").WalkStraightLine(new Vector3(-2.7f, -.55f), 0f, null, false, false);
        GetNPC("KevinCured").WalkToPoint(new Vector3(-2.7f, -.55f), 0f, false);
        var cm = FindAnyObjectByType<CreatureManager>();
        cm.booboo.SetSortingOrder(0);
        cm.booboo.WalkToPoint(new Vector3(-2.7f, -.55f), 0f, false, null, false);
        cm.bunny.WalkToPoint(new Vector3(-2.7f, -.55f), 0f, false, null, false);
        SetLockDirection(false);
        GetPlayerController().SetLockDirection(false);
        WalkToPoint(new Vector3(.7f, -.565f), 0f, false, () => {
            SetCameraToSelf();
            SetDirection(true);
            SetLockDirection(true);
            GetNPC("Nugget").DelayStartInteract(.5f, "Everything");
        }, false);
        yield return new WaitForSeconds(.5f);
        GetPlayerController().SetCollider2D(false);
        GetPlayerController().WalkToPoint(new Vector2(.48f, -.565f), 0f, () => { GetPlayerController().SetDirection(true); }, false);
    }

    /// <summary>
    /// The three-second time-period change starts right away and runs alongside both dives.
    /// </summary>
    void DiveLab2()
    {
        StartCoroutine(DelayFinalLabTransition());
        SetMaskInteraction(true);
        OverrideSortingGroup(1);
        WalkStraightLine(new Vector3(1.363f, -.51f), 0f, () => {
            SFXManager.instance.PlayEnvironmentSFX("Boing");
            SetAnimatorTrigger("DiveRoot");
            SetShadow(false);

            // The player copies Davey's setup on the same spot: sorting group 1, mask interaction
            // and no collider. Then the player makes the same dive.
            GetPlayerController().SetSortingGroup(1);
            GetPlayerController().SetMaskInteraction(true);
            GetPlayerController().SetCollider2D(false);
            GetPlayerController().WalkStraightLine(new Vector2(1.363f, -.51f), 0f, () => {
                SFXManager.instance.PlayEnvironmentSFX("Boing");
                GetPlayerController().SetAnimatorTrigger("DiveRoot");
                GetPlayerController().SetShadowEnabled(false);
            });
        }, false, false);
    }

    /// <summary>
    /// After three seconds the time period becomes EndTime in Lab3, which the EndTime case of
    /// OnTimePeriodUpdated covers.
    /// </summary>
    IEnumerator DelayFinalLabTransition()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(3f);
        EnvironmentManager.Instance.ChangeTimePeriod(TimePeriod.EndTime, Room.Lab3);
        environmentDataController.RemoveWait();
    }

    public void HitByCannon()
    {
        StartCoroutine(DelayCannon());
    }
    /// <summary>
    /// Waits 0.075 seconds before the effects start. The blood explosion is turned so its up axis
    /// points left, and the three gore sounds are spread over 0, 0.25 and 0.5 seconds.
    /// </summary>
    IEnumerator DelayCannon()
    {
        yield return new WaitForSeconds(.075f);
        SetCameraToSelf();
        SetPortraitIndex(12);

        cannonBloodExplosion.transform.up = Vector3.left;
        cannonBloodExplosion.Play();
        gibbets.Play();
        cannonBloodStream.Play();
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");

        SetOverrideWalkAnim(true);
        SetAnimatorTrigger("Decapitation");
        ChangeRoom(Room.Lab2, transform.position);
        // With override walk animation on, this move keeps playing the Decapitation animation
        // while Davey slides to (-.062, -.441) in 0.15 seconds.
        WalkStraightLine(new Vector3(-.062f, -.441f), .15f, null, false, false);

        SFXManager.instance.DelayEnvironmentSFX("GoreSplat4", .25f);
        SFXManager.instance.DelayEnvironmentSFX("GoreSplat1", .5f);

        GetNPC("Lily").DelayStartInteract(1.5f, "Operate");
        environmentDataController.RemoveWait();
    }

    void DropPlayerIntoLab3()
    {
        StartCoroutine(FallIntoLab3Coroutine());
    }

    /// <summary>
    /// Removes DefaultEndEvent, then the player dives. After one second the player drops behind the
    /// scene in 0.35 seconds, and at 2.5 seconds jumps out to (-1.9, -.936) in half a second. The
    /// collider returns only on landing.
    /// </summary>
    IEnumerator FallIntoLab3Coroutine()
    {
        environmentDataController.AddWait();
        environmentDataController.RemoveAppleEvent("DefaultEndEvent");
        GetPlayerController().SetPlayerAsCameraTarget();
        GetPlayerController().SetAnimatorTrigger("Dive");
        GetPlayerController().SetAnimatorBool("OverrideWalk", true);
        
        yield return new WaitForSeconds(1f);
        // A sorting group of -2 puts the player behind the lab's scenery during the fall. It is
        // set back to the player's own group when the player jumps out.
        GetPlayerController().SetSortingGroup(-2);
        GetPlayerController().WalkStraightLine(new Vector2(-2.215f, -.94f), .35f, () =>
        {
            GameObject.Find("NuggetLandingParticles3").GetComponent<ParticleSystem>().Play();
            SFXManager.instance.PlayEnvironmentSFX("SubtleHit");
        });
        yield return new WaitForSeconds(1.5f);
        GetPlayerController().SetAnimatorTrigger("Jump");
        GetPlayerController().SetSortingGroup(SortingGroupID.Player);
        SFXManager.instance.PlayEnvironmentSFX("PlantPop");
        GameObject.Find("NuggetLandingParticles3").GetComponent<ParticleSystem>().Play();
        
        GetPlayerController().WalkStraightLine(new Vector3(-1.9f, -.936f), .5f, () => {
            GetPlayerController().SetAnimatorBool("OverrideWalk", false);
            GetNPC("Davey").DelayStartInteract(1f, "AreYouThere");
            GetPlayerController().SetCollider2D(true);
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Three chained legs: two instant moves to the jump spot, then a half-second jump. Davey is
    /// parented to kaijuBody at the same local offset as the EndTime replay branch.
    /// </summary>
    void JumpOnLinda()
    {
        EnvironmentManager.Instance.OverrideCameraBoundries(1.5f);
        environmentDataController.AddWait();
        SetPortraitIndex(6);
        OverrideSortingGroup(2);
        // sortAtRoot true, the opposite of the lindaHead setup, lets Davey's sorting group sort at
        // the root while he is on the body.
        sortingGroup.sortAtRoot = true;
        WalkStraightLine(new Vector3(-1.786f, .011f), 0f, () => {
            
            WalkStraightLine(new Vector3(-1.233f, .011f), 0f, () => {
                SetOverrideWalkAnim(true);
                SetAnimatorTrigger("Jump");
                SFXManager.instance.PlayEnvironmentSFX("Boing");
                SetShadow(false);
                WalkStraightLine(new Vector3(-.641f, -.054f), .5f, () => {
                    SetOverrideWalkAnim(false);
                    DelayStartInteract(.5f, "Victory");
                    transform.parent = kaijuBody;
                    transform.localPosition = new Vector3(-.024f, .22f);
                    environmentDataController.RemoveWait();
                }, false, false);
            }, false, false);
        }, false, false);
    }

    public void JumpToShoulder()
    {
        SetAnimatorTrigger("Jump");
        SetOverrideWalkAnim(true);
        OverrideSortingLayer("ArmLeft");
        // Setting transform.parent keeps the world position, so Davey stays where the jump ended
        // but follows kaijuBody from then on.
        WalkStraightLine(new Vector3(-.174f, -.151f), .5f, () => {
            SetAnimatorTrigger("Idle");
            SetOverrideWalkAnim(false);
            transform.parent = kaijuBody;
        }, false, true);
    }

    void AddLaser1()
    {
        environmentDataController.AddNextAppleEvent(lab3Laser1);
    }

    public void StartLaser1()
    {
        // Entry 4 of FinalLab3 chooses the line: Success gives FiringAll, and any other state
        // gives Firing.
        if (QuestLog.GetQuestEntryState("FinalLab3",4) != QuestState.Success)
        {
            DelayStartInteract(1f, "Firing");
        }
        else
        {
            DelayStartInteract(1f, "FiringAll");
        }
    }

    public void FallOffLinda()
    {
        SetAnimatorTrigger("ThrownFromCar");
        SetOverrideWalkAnim(true);
        SetMaskInteraction(true);
    }

    /// <summary>
    /// Davey walks to the gator's mouth over 1.5 seconds while it holds the mouth open. He jumps
    /// in, the camera shakes, and he is squashed to zero height over 0.25 seconds as the mouth
    /// closes. After one more second the ApocalypseController's DaveyMeteor step runs.
    /// </summary>
    IEnumerator EnterLindaMeteor()
    {
        environmentDataController.AddWait();
        WalkToPoint(new Vector3(1.187f, -.868f), 1.5f, false);
        GameObject.Find("Gator").GetComponent<Gator>().SetAnimatorTrigger("HoldMouthOpen");
        SFXManager.instance.PlayEnvironmentSFX("Rumble");
        yield return new WaitForSeconds(1.5f);
        GetNPC("Davey").SetOverrideWalkAnim(true);
        GetNPC("Davey").SetAnimatorTrigger("Jump");
        GetNPC("Davey").WalkStraightLine(new Vector3(1.363f, -.834f), .5f, () => { GetNPC("Davey").SetDirection(false); }, false, false);
        yield return new WaitForSeconds(1f);
        NPCManager.Instance.ShakeCamera(3);
        // DOScaleY tweens only the local Y scale to 0, so Davey's width stays the same while he
        // disappears.
        transform.DOScaleY(0, .25f);
        GameObject.Find("Gator").GetComponent<Gator>().SetAnimatorTrigger("CloseMouth");
        yield return new WaitForSeconds(1f);
        FindAnyObjectByType<ApocalypseController>().DaveyMeteor();
        environmentDataController.RemoveWait();


    }
}
