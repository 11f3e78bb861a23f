/*
 * Runs one NPC whose placement and scene actions depend on the time period and on quest and
 * dialogue-variable state. Period updates pick his room, animation and status, and turn scene
 * colliders found by name on or off. The action methods chain walks, room changes and other NPCs
 * through completion callbacks, so a step inside a lambda runs only after the walk or room change
 * before it finishes. The crutch-arm renderer is swapped between two sprites as the crutch is lost
 * or kept.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using DG.Tweening;
using UnityEngine.Events;

public class Stevie : NPCBehavior
{
    /// <summary>
    /// Set to crutchlessArm by FightWithNugget and FallDown, and back to armWithCrutch at recess
    /// when the crutch was not lost.
    /// </summary>
    [SerializeField] SpriteRenderer crutchArm;
    [SerializeField] Sprite crutchlessArm;
    [SerializeField] Sprite armWithCrutch;

    // Events
    [SerializeField] AppleEvent goToSchoolyard;

    /// <summary>
    /// Ignores offset and leftHand. The item is always parented under Stevie_Root/body at the fixed
    /// local point (0.087, 0.031), and only the rotation comes from rot.
    /// </summary>
    public override void HoldObject(Transform item, Vector2 offset, Vector3 rot, bool leftHand = false)
    {
        item.SetParent(transform.Find("Stevie_Root/body"));
        item.localPosition = new Vector3(0.087f, 0.031f);
        item.localRotation = Quaternion.Euler(rot);
        heldObject = item.GetComponent<HeldObjectBehavior>();
    }

    public override void OnTimePeriodUpdated()
    {
        base.OnTimePeriodUpdated();
        switch (environmentDataController.GetCurrentTime())
        {
            case TimePeriod.SchoolyardTime:
                UpdateNPCStatus("GuardingDoor");
                break;
            case TimePeriod.MorningTime:
                if (DialogueLua.GetVariable("Env.StevieCiggsHidden").asBool)
                {
                    UpdateNPCStatus("HidCiggs");
                }
                break;
            case TimePeriod.LunchTime:
                // NuggetSchoolyard is checked first, so if both quests succeeded only the FallBack
                // branch runs.
                if (QuestLog.GetQuestState("NuggetSchoolyard") == QuestState.Success)
                {
                    ChangeRoom(Room.Hallway, new Vector3(0.943f, -0.479f));
                    SetAnimatorTrigger("FallBack");
                }
                else if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
                {
                    ChangeRoom(Room.Hallway, new Vector2(2.194f, -0.45f));
                    SetDirection(false);
                    UpdateNPCStatus("Strict");
                    GameObject.Find("StevieHallwayBlockerFinal").GetComponent<BoxCollider2D>().enabled = true;
                }
                else
                {
                    // The library door collider is off at lunch in this case; the recess case
                    // turns it back on.
                    GameObject.Find("DoorToLibrary").GetComponent<BoxCollider2D>().enabled = false;
                }
                break;
            case TimePeriod.RecessTime:
                GameObject.Find("DoorToLibrary").GetComponent<BoxCollider2D>().enabled = true;
                if (DialogueLua.GetVariable("NPC.StevieLostCrutchCafeteria").asBool)
                {
                    // He is placed in the Cafeteria at the local position of his lunch start
                    // point.
                    ChangeRoom(Room.Cafeteria, startPoints[TimePeriod.LunchTime].localPosition);
                    SetAnimatorTrigger("Trip");
                    UpdateNPCStatus("Pillow");
                    // The restricted-section trigger stays off while he is down and is turned on
                    // otherwise.
                    GameObject.Find("RestrictedSectionTrigger").GetComponent<BoxCollider2D>().enabled = false;
                }
                else
                {
                    GameObject.Find("RestrictedSectionTrigger").GetComponent<BoxCollider2D>().enabled = true;
                    crutchArm.sprite = armWithCrutch;
                }
                break;
            default:
                break;
        }
    }

    void InterceptJanitorWound()
    {
        // Outside the hallway nothing happens and the check is not queued again.
        if (GetMyRoom() == Room.Hallway)
        {
            if (DialogueLua.GetVariable("Player.JanitorWound").asBool)
            {
                DelayStartInteract(0.5f, "Blood");
                // Walks to the player's position at the time of the call; it does not follow the
                // player afterwards.
                WalkToPoint(GetPlayerController().transform.position, 0f, false, null, true);
            }
            else
            {
                // Queues itself again for the next hallway start, so the check repeats until
                // JanitorWound is set or he leaves the hallway.
                AddStartEventDelay(InterceptJanitorWound, Room.Hallway, 1);
            }
        }
    }

    void SendOutsideReset()
    {
        // His position is reset only after the room change completes. The status change and the
        // hallway event below are set at once, without waiting for it.
        EnvironmentManager.Instance.ChangeRoom(Room.Schoolyard, () =>
        {
            SetPosition(startPos);
        }, false);
        UpdateNPCStatus("GuardingDoor");
        // Starts the InterceptJanitorWound check, which then keeps queueing itself.
        environmentDataController.AddStartEvent(InterceptJanitorWound, Room.Hallway, 1);
    }

    void AppearInSchoolyard()
    {
        // Enters the schoolyard from the hallway access point. When he arrives, the Teacher is
        // turned.
        EnterRoomFromAccessPoint(Room.Schoolyard, Room.Hallway, 0);
        WalkToPoint(new Vector3(0.168f, -0.341f), 0f, true, () =>
        {
            NPCManager.Instance.GetNPC("Teacher").SetDirection(false);
        }, false);
    }

    void AddStevieSchoolyard()
    {
        // Only places him at the window; see InspectGlass.
        InspectGlass();
    }

    public void AppearInSchoolyardWindow()
    {

    }

    public void AppearInSchoolyardInactive()
    {

    }

    void EscortPlayerToNurse()
    {
        // He and the player both head for the Office access point, and the Nurse's status is set
        // before either arrives.
        GetPlayerController().WalkToAccessPoint(Room.Office, 4.25f, () => { });
        GetNPC("Nurse").UpdateNPCStatus("StartStevie");
        // When Stevie arrives he moves into the NurseOffice and locks his facing. Carla is then
        // placed in the hallway and sent to the bathroom, and her dialogue fires when she gets
        // there.
        WalkToAccessPoint(Room.Office, 4f, false, () => {
            ChangeRoom(Room.NurseOffice, new Vector2(2.213f, -0.351f));
            SetDirection(false);
            SetLockDirection(true);
            GetNPC("Carla").ChangeRoom(Room.Hallway, new Vector2(1.809f, -0.848f));
            GetNPC("Carla").WalkToAccessPoint(Room.Bathroom, 0f, true, ()  => {
                GetNPC("Carla").FireDialogue("WalkingToBathroom");
            });
        });
    }

    void RingBellFailCarla()
    {
        SFXManager.instance.PlayEnvironmentSFX("Bell");
        DelayStartInteract(1f, "Awkward");
    }

    void EscortPlayerJanitorWound()
    {
        // The Nurse status and Stevie's placement run inside the room-change callback, after the
        // switch to the NurseOffice.
        EnvironmentManager.Instance.ChangeRoom(Room.NurseOffice, Room.Office, () =>
        {
            GetNPC("Nurse").UpdateNPCStatus("JanitorInjury");
            ChangeRoom(Room.NurseOffice, new Vector2(2.213f, -0.351f));
            SetDirection(false);
            SetLockDirection(true);
        });
    }

    void LeaveNurseOffice()
    {
        // Once he reaches the Office access point he goes back to his hallway start position, and
        // the Nurse moves on to bandaging.
        WalkToAccessPoint(Room.Office, 0f, true, () => {
            ChangeRoom(Room.Hallway, startPos);
            GetNPC("Nurse").UpdateNPCStatus("BandagePlayer");
        });
    }

    void WalkToGarden()
    {
        WalkToPoint(new Vector3(1.679f, 0.035f), 0f, true, () =>
        {
            // The garden blocker turns on only after he reaches his spot.
            GameObject.Find("StevieGardenBlock").GetComponent<BoxCollider2D>().enabled = true;
            SetDirection(false);
        }, false);
    }

    void InspectGlass()
    {
        SetPosition(new Vector2(1.644f, -0.792f));
        SetDirection(true);
        UpdateNPCStatus("InspectingWindow");
    }

    void TakeToNurse()
    {
        NPCManager.Instance.GetNPC("Nurse").UpdateNPCStatus("StartStevie");
        // Switches the room with an empty callback, so nothing else happens when the change
        // completes.
        EnvironmentManager.Instance.ChangeRoom(Room.NurseOffice, () => {}, false);
    }

    void MoveToTable()
    {
        WalkStraightLine(new Vector3(1.94f, -0.161f), 0f, null, false, false);
    }

    void LeavePost()
    {
        SetLockDirection(false);
        SetCameraToSelf();
        WalkToAccessPoint(Room.Bathroom, 1f, true, () =>
        {
            // The Janitor only speaks if he is in the hallway when Stevie reaches the bathroom
            // access point. Stevie changes room either way.
            if (GetNPC("Janitor").GetMyRoom() == Room.Hallway)
            {
                GetNPC("Janitor").FireDialogue();
            }
            ChangeRoom(Room.Bathroom, new Vector2(2.22f, -0.331f));
        });
    }

    void FightWithNugget()
    {
        crutchArm.sprite = crutchlessArm;
        SetPortraitIndex(4);
        SetAnimatorTrigger("Tug");
        SetDirection(true);
        SetLockDirection(true);
        // His direction is locked while the tug animation plays.
        UpdateNPCStatus("FightingNugget");
    }

    void MoveUpHallway()
    {
        WalkStraightLine(new Vector3(2.194f, -0.101f), 0f, null, true, false);
    }

    public void FallDown()
    {
        crutchArm.sprite = crutchlessArm;
        SetAnimatorTrigger("Trip");
        SetPortraitIndex(2);
        // The library door collider comes back on when he falls.
        GameObject.Find("DoorToLibrary").GetComponent<BoxCollider2D>().enabled = true;
        SetLockDirection(true);
    }

    void FollowCarla()
    {
        WalkToPoint(new Vector3(0.851f, -0.78f), 3f, true, () =>
        {
            SetLockDirection(true);
        }, false);
        SetCameraToSelf();
        // The restricted-section trigger turns off at once, not when the walk ends.
        GameObject.Find("RestrictedSectionTrigger").GetComponent<BoxCollider2D>().enabled = false;
    }

    void ReturnFromCorner()
    {
        GetNPC("Monty").SetLockDirection(false);
        // Monty returns to his start point on his own, alongside Stevie's chain below.
        GetNPC("Monty").ReturnToStartPoint(4f, false, () => {
            GetNPC("Monty").SetDirection(true);
        });
        SetLockDirection(false);
        WalkToPoint(new Vector3(0.924f, -0.897f), 0.5f, true, () =>
        {
            // Picks up the object named "Bear" at the first stop, carries it, throws it, then
            // walks back to startPos.
            HoldObject(GameObject.Find("Bear").transform, Vector2.zero, Vector3.zero, false);
            WalkToPoint(new Vector3(-1.613f, -0.9f), 3f, true, () =>
            {
                ThrowObject(new Vector3(-1.771f, -0.671f), 0.25f, () =>
                {
                    WalkToPoint(startPos, 1.5f, true, () =>
                    {
                        SetDirection(false);
                        GameObject.Find("RestrictedSectionTrigger").GetComponent<BoxCollider2D>().enabled = true;
                        // The outcome is strict on the player's x. At x = -1.5 he fires
                        // KickOutOfGroup; at x = -1 or greater the group resumes and Carla is sent
                        // to the player.
                        if (NPCManager.Instance.GetPlayerController().transform.position.x < -1)
                        {
                            FireDialogue("KickOutOfGroup");
                        }
                        else
                        {
                            UpdateNPCStatus("ResumeGroup");
                            GameObject.FindObjectOfType<Carla>().WalkToPlayerFailedVent();
                        }
                    }, false);
                });
            }, false);
        }, false);
    }

    // Monty and Felix Therapy
    void StartTherapy()
    {
        DelayStartInteract(2f, "StartTherapy");
        // The player walks to the therapy spot while the dialogue waits 2 s.
        GetPlayerController().WalkToPoint(new Vector2(-1.173f, -0.665f), 1f, () => {}, false);
    }

    void CallBob()
    {
        SFXManager.instance.PlayEnvironmentSFX("PhoneDial");
        DelayStartInteract(2f, "StartBob");
    }

    void HangUpBob()
    {
        SFXManager.instance.PlayEnvironmentSFX("PhoneHangUp");
        DelayStartInteract(1f, "GetGoing");
    }

    void WalkToVent()
    {
        // Monty and Felix walk at the same time, and only Felix's arrival starts "NoVent".
        GetNPC("Monty").WalkToPoint(new Vector3(-1.975f, -0.1f), 0f, true);
        GetNPC("Felix").WalkToPoint(new Vector3(-1.450f, -0.100f), 0f, true, () =>
        {
            GetNPC("Felix").DelayStartInteract(0.5f, "NoVent");
        }, false);
    }

    void StartAllowVent()
    {
        DelayStartInteract(1f, "Heard");
    }

    void EnterVent()
    {
        // Registered before anyone moves, so Felix's "Almost" line is ready when the Closet
        // starts.
        environmentDataController.AddStartEvent(() =>
        {
            GetNPC("Felix").DelayStartInteract(0.5f, "Almost");
        }, Room.Closet, 0);
        // Both walk to the same vent point, then switch into the Closet at x = 0.9 and x = 1.1 so
        // they don't overlap.
        GetNPC("Monty").WalkStraightLine(new Vector3(-1.75f, 0.01f), 0f, () =>
        {
            GetNPC("Monty").ChangeRoom(Room.Closet, new Vector2(0.9f, -0.8f));
            GetNPC("Monty").UpdateNPCStatus("Waiting");
        }, false, false);
        GetNPC("Felix").WalkStraightLine(new Vector3(-1.75f, 0.01f), 0f, () =>
        {
            GetNPC("Felix").SetDirection(true);
            GetNPC("Felix").ChangeRoom(Room.Closet, new Vector2(1.1f, -0.8f));
            GetNPC("Felix").UpdateNPCStatus("Well");
        }, false, false);
    }
}
