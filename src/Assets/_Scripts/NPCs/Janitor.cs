/*
 * Drives one NPC through each time period of the school day, choosing where he stands, what he
 * carries and which scripted events are queued, based on quest states and dialogue Lua variables.
 * OnTimePeriodUpdated is the entry point: it resets shared state, then registers apple events and
 * room start events that later call back into the public and private scene methods below. Most
 * scripted walks bracket themselves with environmentDataController.AddWait and RemoveWait, and
 * many "Inactive" methods jump straight to the end state of their animated counterpart. Mop
 * strikes go through animEvents, whose target is set before each attack trigger.
 */
using System.Collections;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

public class Janitor : NPCBehavior
{
    [SerializeField] private Sprite meteorHead, defaultArm, bandagedArm, bagArm;
    [SerializeField] private SpriteRenderer arm;
    [SerializeField] private Sprite arm_Mop, arm_Mop_Down, arm_NoMop;
    [SerializeField] private SpriteRenderer mopArm;
    [SerializeField] private ParticleSystem armBlood;
    [SerializeField] private Sprite wideEyed, defaultHead, splitHead;
    [SerializeField] private ParticleSystem headExplosion, headStream;
    [SerializeField] private SpriteRenderer bodySpriteRenderer;
    [SerializeField] private Sprite bodyBitten;
    [SerializeField] private ParticleSystem bodyBloodStream, bodyBloodExplosion;
    [SerializeField] private SpriteRenderer leg1, leg2;
    [SerializeField] private Sprite applegateArm;
    [SerializeField] private GameObject applegateBody;
    [SerializeField] private Animator applegateAnimator;
    /// <summary>
    /// Bag and body-carry AppleEvents are registered by index in OnTimePeriodUpdated; killPlayer,
    /// catchRabbit and stopBeatingFelix are queued later by the scene methods that need them.
    /// </summary>
    [SerializeField] private AppleEvent moveBag1;
    [SerializeField] private AppleEvent moveBag2;
    [SerializeField] private AppleEvent dropBag;
    [SerializeField] private AppleEvent dropBagMissedDrop;
    [SerializeField] private AppleEvent moveApplegate1, moveApplegate2, moveApplegate3;
    [SerializeField] private AppleEvent catchRabbit;
    /// <summary>
    /// SetJumpPath picks jumpPath during EndTime and jumpPath2 in every other period.
    /// </summary>
    [SerializeField] private Transform jumpPath, jumpPath2;
    [SerializeField] private SpriteRenderer applesoftBox;
    [SerializeField] private AppleEvent stopBeatingFelix;
    [SerializeField] private AppleEvent killPlayerSchoolyard, killPlayerRoof;
    [SerializeField] private JanitorAnimationEvents animEvents;
    private float storedOrtho;
    /// <summary>
    /// witnessedDrop is set once the bag drop has played out and stops DropBagFullMissedDrop from
    /// resetting again; beatingPlayer decides whether WalkToBeatingPoint turns him toward the
    /// player; draggable gates the gator drag parenting.
    /// </summary>
    private bool witnessedDrop, beatingPlayer, draggable;
    
    public override void OnTimePeriodUpdated()
    {
        base.OnTimePeriodUpdated();

        // The camera zoom is forced back to 1.2 on every period change, which undoes the
        // DOOrthoSize zooms used in the roof jump.
        GameObject.Find("Main Camera").GetComponent<Camera>().orthographicSize = 1.2f;

        // Per-period state is cleared before the switch, so a drag, an attack loop or a witnessed
        // drop never carries over into the next period.
        draggable = false;
        witnessedDrop = false;
        SetAnimatorBool("Attack", false);
        // ResetFromBag runs for every period; in the Office without the bandage quest entry it
        // also sets status "FinishedBag", which the branches below may overwrite.
        ResetFromBag();
        switch (environmentDataController.GetCurrentTime())
        {
                case TimePeriod.SchoolyardTime:

                SetAnimatorTrigger("Idle");

                break;
                case TimePeriod.MorningTime:

                DialogueLua.SetVariable("DoorLock.Schoolyard", false);
                DialogueLua.SetVariable("DoorLock.Classroom", false);

                //If he's with Felix, enter the classroom
                if (QuestLog.GetQuestEntryState("JanitorSchoolyard", 2) == QuestState.Active)
                {
                    environmentDataController.AddStartEvent(delegate ()
                    {
                        EnterRoomFromAccessPoint(Room.Classroom, Room.Hallway);
                        SetCameraToSelf();
                        SetDirection(true);
                        UpdateNPCStatus("StartMorningTime");
                        DelayStartInteract(1f);
                    }, Room.Classroom, 20);

                }
                else if (QuestLog.GetQuestState("FelixSchoolyard") != QuestState.Success)
                //If he'd not being beaten up, have him pick up the bag
                {
                    PickUpBag();
                }

                // These four bag events are registered whichever branch above ran, at apple
                // indices 0 to 3.
                environmentDataController.AddAppleEvent(0, moveBag1);
                environmentDataController.AddAppleEvent(1, moveBag2);
                environmentDataController.AddAppleEvent(2, dropBag);
                environmentDataController.AddAppleEvent(3, dropBagMissedDrop);
               
                        
                break;

            case TimePeriod.LunchTime:

                // Branches are checked in order, so the Janitor morning task takes priority over
                // the Davey deal; with neither, he just mops and may be marked to go home.
                if(QuestLog.GetQuestState("JanitorMorningTime") == QuestState.Success) //If you've completed his morning time task
                {
                    ResetFromBag();

                    environmentDataController.AddStartEvent(delegate ()
                    {
                        SetCameraToSelf();
                        SetLockDirection(true);
                        UpdateNPCStatus("StartLunchMission");
                        DelayStartInteract(0.5f);
                    }, Room.Cafeteria, 0);
                }
                else if(QuestLog.GetQuestState("DaveyMorningTime") == QuestState.Success) //If you've done his deal with Davey in the Hallway
                {
                    // In the Davey branch he starts in the Classroom carrying the body, with the
                    // carry steps queued at indices 2 to 4 and the Hallway entrance handled by
                    // EnterHallwayWithApplegate.
                    DialogueLua.SetVariable("DoorLock.Classroom", true);
                    UpdateNPCStatus("Carrying");
                    PickUpApplegate();
                    ChangeRoom(Room.Classroom, new Vector2(0f, -0.5f));
                    GameObject.Find("ApplegateClassroomBloodTrail").GetComponent<SpriteRenderer>().enabled = true;

                    environmentDataController.AddAppleEvent(2, moveApplegate1);
                    environmentDataController.AddAppleEvent(3, moveApplegate2);
                    environmentDataController.AddAppleEvent(4, moveApplegate3);

                    environmentDataController.AddStartEvent(EnterHallwayWithApplegate, Room.Hallway, 0);
                }
                else
                {
                    ResetFromBag();

                    // The mop trigger is delayed half a second rather than set directly.
                    DelaySetAnimatorTrigger("Mop",0.5f);

                    if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
                    {
                        UpdateNPCStatus("GoHome");
                    }
                }
                break;

            case TimePeriod.RecessTime:

                // Only the first true condition applies: Austin at the rocks, then mopping the
                // Hallway, then the roof setup, then standing in the Hallway, then cleaning up
                // after the body; if none match he stays where ResetFromBag left him.
                if(DialogueLua.GetVariable("NPC.AustinWithJanitor").asBool)
                {
                    ChangeRoom(Room.Playground, new Vector2(0.812f, -0.864f));
                    SetDirection(false);
                    SetLockDirection(true);
                    UpdateNPCStatus("AtRocks");
                }
                else if(QuestLog.GetQuestState("TeacherMorningTime") == QuestState.Success)
                {
                    ChangeRoom(Room.Hallway, new Vector2(-1.05f, -0.213f));
                    SetDirection(true);
                    SetAnimatorTrigger("Mop");
                }
                else if(QuestLog.GetQuestState("JanitorLunch") == QuestState.Success)
                {
                    ChangeRoom(Room.Schoolyard, new Vector2(-1.6635f, 0.563f));
                    SetDirection(true);
                    // The roof branch enables the GatorX collider and mark and queues
                    // killPlayerRoof at index 4, so staying on the roof until that apple starts
                    // the kill.
                    GameObject.Find("GatorX").GetComponent<BoxCollider2D>().enabled = true;
                    GameObject.Find("GatorXMark").GetComponent<SpriteRenderer>().enabled = true;

                    environmentDataController.AddAppleEvent(4, killPlayerRoof);

                    environmentDataController.AddStartEvent(delegate ()
                    {
                        DelayStartInteract(0.5f);
                        EnvironmentManager.Instance.OverrideCameraBoundries(2f);
                        SetCameraToSelf();
                    }, Room.Schoolyard, 0);


                }
                else if (DialogueLua.GetVariable("Env.NuggetKilledNurse").asBool)
                {
                    ChangeRoom(Room.Hallway, new Vector2(-1f, -0.305f));
                    SetDirection(true);
                    SetLockDirection(true);
                }
                else if (QuestLog.GetQuestState("DaveyMorningTime") == QuestState.Success)
                {

                    DropApplegate();
                    SetAnimatorTrigger("Mop");
                    ChangeRoom(Room.Hallway, new Vector2(-1.319f, -0.6f));

                    GameObject.Find("ApplegateHallwayBloodTrail").GetComponent<SpriteRenderer>().enabled = true;
                    GameObject.Find("ApplegateOfficeBloodTrail").GetComponent<SpriteRenderer>().enabled = true;

                    UpdateNPCStatus("CleaningApplegate");
                }

                break;

            case TimePeriod.EndTime:

                // At EndTime he returns to the same roof point used at recess if JanitorLunch
                // succeeded; otherwise he is either attacking Linda or, once Player.StartLab is
                // true, placed in the Closet.
                if(QuestLog.GetQuestState("JanitorLunch") == QuestState.Success)
                {
                    SetPosition(new Vector2(-1.6635f, 0.563f));
                }
                else
                {
                    if(!DialogueLua.GetVariable("Player.StartLab").asBool)
                    {
                        SetAnimatorBool("Attack", true);
                        animEvents.SetMopTarget("Linda");
                    }
                    else
                    {
                        ChangeRoom(Room.Closet, Vector2.zero);
                    }
                }
                
                break;
        }
    }

    /// <summary>
    /// Picks a follow-up status for WaitStartBeating: "LindaMessage" becomes "LindaMessage2", any
    /// status containing "Death" is passed through unchanged so it ends in a death, and everything
    /// else becomes "BeatingPlayer". The status given is applied immediately with UpdateNPCStatus.
    /// </summary>
    private void StartBeatingPlayer(string status)
    {
        beatingPlayer = true;

        string beatingStatus = "BeatingPlayer";

        animEvents.SetMopTarget("Player");

        if(status == "LindaMessage")
        {
            beatingStatus = "LindaMessage2";
        }

        if (status.Contains("Death"))
        {
            beatingStatus = status;
        }
        SetLockDirection(true);

        UpdateNPCStatus(status);
        SetAnimatorTrigger("SingleAttack");

        // He stops 0.2 to the side he comes from: with the player at x 0.5 and him at x 1.0 the
        // player is to his left, so dest is x 0.7; with him to the player's left, dest is player x
        // minus 0.2.
        Vector3 dest = NPCManager.Instance.GetPlayerController().transform.position - new Vector3(0.2f, 0);

        if(NPCManager.Instance.GetPlayerController().transform.position.x < transform.position.x)
        {
            dest = (NPCManager.Instance.GetPlayerController().transform.position + new Vector3(0.2f, 0));
        }

        StartCoroutine(WaitStartBeating(dest, beatingStatus)); //dest
    }

    private void GoInside()
    {
        SetCameraToSelf();
        // The relocation and Stevie setup happen only once the straight walk to the Hallway access
        // point finishes.
        WalkToAccessPointStraightLine(Room.Hallway, 0f, true, delegate()
        {
            ChangeRoom(Room.Hallway, new Vector2(-1.559f, -0.044f));
            SetDirection(true);
            SetLockDirection(true);
            UpdateNPCStatus("HarrassingStevie");
            NPCManager.Instance.GetNPC("Stevie").UpdateNPCStatus("BeingHarrassed");
            GetNPC("Stevie").SetDirection(false);
            GetNPC("Stevie").SetLockDirection(true);

            // The start event makes him speak half a second after the Hallway is next loaded.
            environmentDataController.AddStartEvent(delegate ()
            {
                DelayStartInteract(0.5f);
            }, Room.Hallway, 0);
        });
    }

    private void ApproachStevieInHallway()
    {
       GetPlayerController().WalkStraightLine(new Vector2(-1.13f,-0.3f));
    }

    /// <summary>
    /// Queues the schoolyard kill to run on the next apple rather than immediately.
    /// </summary>
    private void AddKillPlayerSchoolyard()
    {
        environmentDataController.AddNextAppleEvent(killPlayerSchoolyard);
    }

    /// <summary>
    /// Called when the queued kill fires; if he is not already in the "BandageCheck" status he
    /// walks to the player first, holding a wait until he arrives and opens the "BandageCheck"
    /// conversation.
    /// </summary>
    public void StartKillPlayerSchoolyard()
    {
        print("running active kill player");

        //If Janitor is not currently interacting with the player, go over to start his scrap with the player.
        if (GetCurrentNPCStatus() != "BandageCheck")
        {
            environmentDataController.AddWait();

            bool facingLeft = NPCManager.Instance.GetPlayerController().transform.position.x < transform.position.x;

            Vector3 modifier = new Vector3(-0.2f, 0, 0);

            if (facingLeft)
            {
                modifier = new Vector3(0.2f, 0, 0);
            }

            if(!CheckPath(NPCManager.Instance.GetPlayerPosition() + modifier))
            {
                if (!facingLeft)
                {
                    modifier = new Vector3(-0.2f, 0, 0);
                }
                else
                {
                    modifier = new Vector3(0.2f, 0, 0);
                }
            }

            // The walk goes to the player's exact position; FacePlayer on arrival sets his facing.
            WalkToPoint(NPCManager.Instance.GetPlayerPosition(), 0, false, delegate ()
            {
                FacePlayer();
                DelayStartInteract(0.5f, "BandageCheck");
                environmentDataController.RemoveWait();
            }, true);
        }
        else
        {
            DelayStartInteract(0.5f);
            GetPlayerController().SetDirection(true);
        }
    }

    /// <summary>
    /// Puts him in the same spot and status as PositionForSchoolyard, but also opens "BandageCheck"
    /// half a second after the Schoolyard loads.
    /// </summary>
    public void KillPlayerSchoolyardInactive()
    {
        UpdateNPCStatus("BandageCheck");
        SetPosition(new Vector2(-0.56f, 0.05f));
        SetDirection(false);

        environmentDataController.AddStartEvent(delegate ()
        {
            DelayStartInteract(0.5f, "BandageCheck");

        }, Room.Schoolyard, 0);
    }

    private void PositionForSchoolyard()
    {
        UpdateNPCStatus("BandageCheck");
        SetPosition(new Vector2(-0.56f, 0.05f));
        SetDirection(false);
    }

    /// <summary>
    /// Enabling JanitorCSPathBlocker is followed by RefreshGrid, and LeaveAfterBox undoes both, so
    /// the blocker and the grid stay in step.
    /// </summary>
    private void EnterWithPackage()
    {
        GetNPC("Teacher").SetDirection(false);
        EnterRoomFromAccessPoint(Room.Classroom, Room.Hallway);
        ResetFromBag();

        SetApplesoftBox(true);
        DelayStartInteract(0.5f, "Snob");

        GameObject.Find("JanitorCSPathBlocker").GetComponent<BoxCollider2D>().enabled = true;

        EnvironmentManager.Instance.RefreshGrid();


    }

    /// <summary>
    /// The wait is released on arrival, at the same time Felix starts his "What" dialogue and the
    /// mop swing at "Applesoft" begins.
    /// </summary>
    private void WalkToPackagePoint()
    {
        SetDirection(true);
        SetLockDirection(true);

        environmentDataController.AddWait();

        WalkToPoint(new Vector3(1.315f, -0.4f), 2, false, delegate ()
        {
            GetNPC("Felix").DelayStartInteract(0.5f, "What");
            environmentDataController.RemoveWait();

            animEvents.SetMopTarget("Applesoft");
            SetAnimatorTrigger("SingleAttack");
        });
    }

    /// <summary>
    /// On reaching the Hallway access point he is moved back to the Office at startPos with the
    /// bag, and the Classroom path blocker set by EnterWithPackage is removed.
    /// </summary>
    private void LeaveAfterBox()
    {
        SetDirection(false);

        WalkToAccessPoint(Room.Hallway, 2.25f, false, delegate ()
        {
            SetLockDirection(false);
            ChangeRoom(Room.Office, startPos);
            PickUpBag();
            UpdateNPCStatus("None");
            GameObject.Find("JanitorCSPathBlocker").GetComponent<BoxCollider2D>().enabled = false;
            EnvironmentManager.Instance.RefreshGrid();
        });
    }

    public void SetApplesoftBox(bool visible)
    {
        applesoftBox.enabled = visible;
    }

    /// <summary>
    /// Carrying the bag swaps the arm sprite and stops the arm blood; ResetFromBag or DropBag
    /// restores the arm.
    /// </summary>
    private void PickUpBag()
    {
        SetDirection(false);
        SetAnimatorBool("HoldingBag", true);
        SetLockDirection(true);
        arm.sprite = bagArm;
        armBlood.Stop();
    }


    private void GoToHallwayMorningTime()
    {
        // His own ChangeRoom runs in the room-change callback, after the Hallway has been switched
        // to.
        EnvironmentManager.Instance.ChangeRoom(Room.Hallway, delegate ()
        {
            ChangeRoom(Room.Hallway, new Vector2(-1.559f, -0.044f));
            DelayStartInteract(1f);

            //classroom auto load event
            environmentDataController.AddStartEvent(delegate ()
            {
                GetNPC("Teacher").DelayStartInteract(0.5f, "TakeChild");

            }, Room.Classroom, 0);
        });
    }

    public void MoveBag1()
    {
        print("bag");
        SetCameraToSelf();
        WalkToPoint(new Vector2(1.2f, -0.9f), 1);
    }

    /// <summary>
    /// Jumps to the point MoveBag1 walks to, with no walk and no camera move.
    /// </summary>
    public void MoveBag1Inactive()
    {
        SetPosition(new Vector2(1.2f, -0.9f));
    }

    public void MoveBag2()
    {
        SetCameraToSelf();
        SetLockDirection(false);
        WalkToPoint(new Vector2(0.52f, -0.8f), 1);
    }

    /// <summary>
    /// Same end point and direction unlock as MoveBag2, without walking.
    /// </summary>
    public void MoveBag2Inactive()
    {
        SetPosition(new Vector2(0.52f, -0.8f));
        SetLockDirection(false);
    }

    /// <summary>
    /// The wait lasts until he reaches the trap door; then the drop is marked witnessed, the bag
    /// sprite appears on the trap door, and the arm is bandaged if quest entry 3 succeeded or
    /// bloody otherwise.
    /// </summary>
    public void DropBag()
    {
        environmentDataController.AddWait();
        SetCameraToSelf();
        WalkToPoint(new Vector2(0.066f, -0.562f), 1, false, delegate ()
        {
            witnessedDrop = true;
            DelayStartInteract(0.5f, "FinishedDrag");
            GameObject.Find("GarbageBagTrapDoor").GetComponent<SpriteRenderer>().enabled = true;
            SetAnimatorBool("HoldingBag", false);

            environmentDataController.RemoveWait();

            if (QuestLog.GetQuestEntryState("JanitorMorningTime", 3) == QuestState.Success)
            {
                arm.sprite = bandagedArm;
            }
            else
            {
                arm.sprite = defaultArm;
                armBlood.Play();
            }
        });
    }

    /// <summary>
    /// The drop is replayed through a start event when the Office loads, while the position is set
    /// at once.
    /// </summary>
    public void DropBagInactive()
    {
        environmentDataController.AddStartEvent(DropBagOnStart, Room.Office, 0);
        SetPosition(new Vector2(0.066f, -0.562f));
    }

    /// <summary>
    /// Quest entry 3 of JanitorMorningTime decides the arm: bandaged with blood stopped, or default
    /// with blood playing.
    /// </summary>
    private void ResetFromBag()
    {
        SetAnimatorBool("HoldingBag", false);

        if (QuestLog.GetQuestEntryState("JanitorMorningTime", 3) == QuestState.Success)
        {
            arm.sprite = bandagedArm;
            armBlood.Stop();
        }
        else
        {
            if(GetMyRoom() == Room.Office)
            {
                UpdateNPCStatus("FinishedBag");
            }

            arm.sprite = defaultArm;
            armBlood.Play();
        }
    }

    private void DropBagOnStart()
    {
        witnessedDrop = true;
        GameObject.Find("GarbageBagTrapDoor").GetComponent<SpriteRenderer>().enabled = true;
        ResetFromBag();
        DelayStartInteract(0.5f, "FinishedDrag");
    }

    //If the player leaves office too early
    public void DropBagFullMissedDrop()
    {
        if (!witnessedDrop)
        {
            ResetFromBag();
        }
    }

    /// <summary>
    /// WalkToIntercom and WalkToIntercomKillPlayer walk to the same point; only the speed argument
    /// (3 versus 0) and the dialogue entry on arrival differ.
    /// </summary>
    private void WalkToIntercom()
    {
        environmentDataController.AddWait();
        SetLockDirection(false);
        WalkToPoint(new Vector2(1.706f, -0.184f), 3, false, delegate ()
        {
            SetDirection(false);
            SetLockDirection(true);
            DelayStartInteract(0.5f, "WalkedToIntercom");
            environmentDataController.RemoveWait();
        });
    }

    private void WalkToIntercomKillPlayer()
    {
        SetLockDirection(false);
        environmentDataController.AddWait();
        WalkToPoint(new Vector2(1.706f, -0.184f), 0, false, delegate ()
        {
            SetDirection(false);
            SetLockDirection(true);
            DelayStartInteract(0.5f, "ExecutingManuever");
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// The player's facing is locked while his own is freed, so he can turn for the strike and the
    /// walk that follows.
    /// </summary>
    private void StartBeatingPlayerIntercom()
    {
        GetPlayerController().SetLockDirection(true);
        SetLockDirection(false);

        animEvents.SetMopTarget("Player");
        SetAnimatorTrigger("SingleAttack");
        StartCoroutine(WaitWalkToIntercom());
    }

    /// <summary>
    /// The second wait is added inside WalkToIntercomKillPlayer before this one is removed, so
    /// there is no gap between them.
    /// </summary>
    private IEnumerator WaitWalkToIntercom()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(1);
        WalkToIntercomKillPlayer();
        environmentDataController.RemoveWait();
    }

    /// <summary>
    /// If the player stands on the pit door they fall in; otherwise the door closes again through
    /// WaitCloseTrapDoor.
    /// </summary>
    private void OpenTrapDoor()
    {
        GameObject.Find("OfficePit").GetComponent<Animator>().SetTrigger("Open");
        SFXManager.instance.PlayEnvironmentSFX("TrapDoorOpen", 6);

        if(DialogueLua.GetVariable("Env.OnPitDoor").asBool)
        {
            NPCManager.Instance.GetPlayerController().FallIntoPit();
        }
        else
        {
            StartCoroutine(WaitCloseTrapDoor());
        }
    }

    /// <summary>
    /// Timeline: door closes at 1 s and the bag sprite is hidden, he starts walking at 1.8 s, and
    /// the thud plays at 2.8 s whether or not he has arrived; the wait is only released when the
    /// walk ends.
    /// </summary>
    private IEnumerator WaitCloseTrapDoor()
    {
        environmentDataController.AddWait();
        
        yield return new WaitForSeconds(1);
        GameObject.Find("OfficePit").GetComponent<Animator>().SetTrigger("Close");
        GameObject.Find("GarbageBagTrapDoor").GetComponent<SpriteRenderer>().enabled = false;

        yield return new WaitForSeconds(0.8f);

        WalkToPoint(new Vector2(0.525f, -0.52f), 3, false, delegate ()
        {
            // Any JanitorMorningTime state other than Unassigned means the quest was offered, so
            // he waits for the key; otherwise he stays "FinishedBag".
            if(QuestLog.GetQuestState("JanitorMorningTime") != QuestState.Unassigned)
            {
                UpdateNPCStatus("WaitingForKey");
            }
            else
            {
                UpdateNPCStatus("FinishedBag");
            }
            
            environmentDataController.RemoveWait();
        });

        yield return new WaitForSeconds(1);
        SFXManager.instance.PlayEnvironmentSFX("Thud", 5);

    }

    private void WalkToAnvilPoint()
    {
        environmentDataController.AddWait();
        SetLockDirection(false);
        WalkStraightLine(new Vector3(-0.6f, -0.5f), 0, delegate ()
        {
            SetDirection(true);
            DelayStartInteract(0.5f, "7");
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// The player is set dead before the 1.5 s delay, so nothing can act while the anvil is waiting
    /// to fall.
    /// </summary>
    private IEnumerator DropAnvil()
    {
        environmentDataController.SetPlayerState(PlayerState.Dead, false);
        SetAnimatorTrigger("BangMop");
         
        yield return new WaitForSeconds(1.5f);

        GameObject.Find("DroppedAnvil").GetComponent<FallingObjectBehavior>().DropOnPlayer();
    }

    private void StopBleeding()
    {
        arm.sprite = bandagedArm;
        armBlood.Stop();
    }

    private void GoToOffice()
    {
        WalkToAccessPoint(Room.Office, 0, true, delegate ()
        {
            UpdateNPCStatus("WorkingOnPit");
            ChangeRoom(Room.Office, new Vector2(1.739f, -0.785f));
            PickUpBag();
        });
    }

    /// <summary>
    /// WaitKeyAppear adds its wait as soon as it starts, before this walk's wait is removed, so the
    /// hold continues unbroken.
    /// </summary>
    private void GoToGolf()
    {
        SetCameraToSelf();
        SetLockDirection(false);
        environmentDataController.AddWait();
        WalkToPoint(new Vector3(-1.401f, -0.815f), 0, false, delegate ()
        {
            SetMaskInteraction(true);
            SetAnimatorTrigger("Golf");
            StartCoroutine(WaitKeyAppear());
            environmentDataController.RemoveWait();
        });
    }

    private IEnumerator WaitKeyAppear()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(1.5f);

        SetMaskInteraction(false);

        // The key holder is placed at (-1.591, -0.943), given physics with velocity (-0.5, 6) and
        // spin 20, and made visible so it flies up from the golf hit.
        Rigidbody2D keyRigidbody = GameObject.Find("ArmoryKeyHolder").GetComponent<Rigidbody2D>();
        keyRigidbody.transform.position = new Vector2(-1.591f, -0.943f);
        keyRigidbody.simulated = true;
        keyRigidbody.velocity = new Vector2(-0.5f, 6);
        keyRigidbody.angularVelocity = 20;
        keyRigidbody.GetComponentInChildren<SpriteRenderer>().enabled = true;
        SFXManager.instance.PlayEnvironmentSFX("PlantPop");

        yield return new WaitForSeconds(2f);

        // Two seconds later he walks to where the key lands and hides it again on arrival; 1.5 s
        // after that walk starts, the next walk is started.
        WalkStraightLine(new Vector2(-2.07f, -0.82f), 1, delegate ()
        {
            keyRigidbody.simulated = false;
            keyRigidbody.GetComponentInChildren<SpriteRenderer>().enabled = false;
        });

        yield return new WaitForSeconds(1.5f);

        WalkToPoint(new Vector3(-0.284f, -0.552f), 0, false, delegate ()
        {
            DelayStartInteract(0.5f, "GotKey");
            environmentDataController.RemoveWait();
        });
    }

    private void WalkToBurgerPoint1()
    {
        SetLockDirection(false);
        environmentDataController.AddWait();
        WalkStraightLine(new Vector3(-0.74f, -0.525f), 1, delegate ()
         {
             environmentDataController.RemoveWait();
         });
    }

    /// <summary>
    /// Facing is set and locked right after the walk starts, not in its callback.
    /// </summary>
    private void WalkToMonty()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector3(-0.8f,-0.76f), 1, delegate()
        {
            environmentDataController.RemoveWait();
        });
        SetDirection(false);
        SetLockDirection(true);
        GetNPC("Monty").SetDirection(true);
    }

    /// <summary>
    /// beatingPlayer is cleared so WalkToBeatingPoint does not turn toward the player; Monty is
    /// knocked down and Austin's portrait changes before the walk.
    /// </summary>
    private void StartBeatingMonty()
    {
        beatingPlayer = false;

        animEvents.SetMopTarget("Monty");

        GetNPC("Monty").UpdateNPCStatus("StartKnockDown");
        GetNPC("Austin").SetPortraitIndex(2);

        SetAnimatorTrigger("SingleAttack");
        StartCoroutine(WaitStartBeating(new Vector3(-0.86f, -0.719f), "BeatingMonty")); //dest
    }

    /// <summary>
    /// Also queues stopBeatingFelix for the next apple, so the beating ends by itself.
    /// </summary>
    private void StartBeatingFelix()
    {
        beatingPlayer = false;

        SetDirection(true);
        SetLockDirection(true);

        animEvents.SetMopTarget("Felix");

        GetNPC("Felix").UpdateNPCStatus("GettingBeaten");
        SetAnimatorTrigger("SingleAttack");
        StartCoroutine(WaitStartBeating(new Vector3(-1.167f, -0.182f), "BeatingFelix")); //dest

        environmentDataController.AddNextAppleEvent(stopBeatingFelix);
    }

    /// <summary>
    /// After 0.5 s he walks to dest; this method keeps its own wait for 2.5 s more, while
    /// WalkToBeatingPoint holds a second one until the walk ends.
    /// </summary>
    private IEnumerator WaitStartBeating(Vector3 dest, string status)
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(0.5f);
        WalkToBeatingPoint(dest, status);
        yield return new WaitForSeconds(2.5f);
        environmentDataController.RemoveWait();
    }

    private void WalkToBeatingPoint(Vector3 dest, string status)
    {
        environmentDataController.AddWait();

        // Only these two death statuses make the death panel reset to the previous time; other
        // "Death" statuses still die but without that call.
        if(status == "NoArmDeath" || status == "ShowUpDeath")
        {
            FindAnyObjectByType<DeathPanel>(FindObjectsInactive.Include).SetResetToPreviousTime();
        }


        WalkStraightLine(dest, 1, delegate ()
        {
            if(beatingPlayer)
            {
                FacePlayer();
            }

            SetAnimatorBool("Attack", true);

            // Any status containing "Death" kills the player after a delay; every other status
            // becomes a dialogue entry name.
            if(status.Contains("Death"))
            {
                StartCoroutine(DelayCallDeath(status));
            }
            else
            {
                FireDialogue(status);
            }

           

            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// The player is set dead at once, the portrait changes after 1 s, and the death named by dm is
    /// called after 2 s.
    /// </summary>
    private IEnumerator DelayCallDeath(string dm)
    {
        environmentDataController.SetPlayerState(PlayerState.Dead, false);
        yield return new WaitForSeconds(1);
        GetPlayerController().SetPortraitIndex(16);
        yield return new WaitForSeconds(1);
        GetPlayerController().CallDeath(dm);

    }

    private void StopBeating()
    {
        SetAnimatorBool("Attack", false);
        SetLockDirection(false);
    }

    public void StopBeatingFelixCafeteria()
    {
        SetAnimatorBool("Attack", false);
        DelayStartInteract(0.5f, "StopBeatingFelix");
    }

    public void StopBeatingFelixOffice()
    {
    }

    public void StopBeatingFelixInactive()
    {
    }

    private void WalkToAustin()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector3(-0.633f, -0.686f), 1, delegate ()
        {
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// One wait covers both walks: it is released inside Austin's callback after any Nugget or
    /// Felix waits are added, so those keep holding until their own walks end.
    /// </summary>
    private void LeaveLunchWithAustin()
    {
        SetCameraToSelf();

        environmentDataController.AddWait();

        WalkToAccessPoint(Room.Hallway, 0, false, delegate ()
        {
            ChangeRoom(Room.Playground, new Vector2(0.812f, -0.864f));
            SetDirection(false);
            SetLockDirection(true);
            UpdateNPCStatus("AtRocks");
        });

        GetNPC("Austin").WalkToAccessPoint(Room.Hallway, 0, false, delegate ()
        {
            GetNPC("Austin").ChangeRoom(Room.Playground, new Vector2(0.552f, -0.9f));
            GetNPC("Austin").SetDirection(true);
            GetNPC("Austin").SetLockDirection(true);
            GetNPC("Austin").UpdateNPCStatus("PickingRockForJanitor");

            // NuggetGoo moves from 2 to 3 here, so this Nugget walk happens once.
            if (DialogueLua.GetVariable("NPC.NuggetGoo").asInt == 2)
            {
                environmentDataController.AddWait();
                GetNPC("Nugget").WalkToPoint(new Vector3(-1.431f, -0.219f), 0f, false, delegate()
                {
                    GetNPC("Nugget").SetAnimatorTrigger("Splash");
                    GetNPC("Nugget").UpdateNPCStatus("InCafeteriaGoo");
                    DialogueLua.SetVariable("NPC.NuggetGoo", 3);

                    environmentDataController.RemoveWait();
                });
            }

            // Felix follows only if his lunch quest has been assigned and he is still in the
            // Cafeteria, walking to where the player stands at that moment.
            if(QuestLog.GetQuestState("FelixLunch") != QuestState.Unassigned && GetNPC("Felix").GetMyRoom() == Room.Cafeteria)
            {
                environmentDataController.AddWait();
                GetNPC("Felix").WalkToPoint(GetPlayerController().transform.position, 0f, false, delegate ()
                {
                    GetNPC("Felix").DelayStartInteract(0.5f, "JanitorLeft");

                    environmentDataController.RemoveWait();
                },true);
            }

            environmentDataController.RemoveWait();

        });

        // The MontyBurger collider turns on immediately, not after either walk.
        GameObject.Find("MontyBurger").GetComponent<BoxCollider2D>().enabled = true;
    }

    /// <summary>
    /// The wait is released before "HereGoes" fires, and the player is walked to a nearby spot at
    /// the same time.
    /// </summary>
    private void WalkOverToLock()
    {
        environmentDataController.AddWait();
        WalkToPoint(new Vector2(1.343f, -0.78f), 2,false, delegate ()
        {
            environmentDataController.RemoveWait();
            FireDialogue("HereGoes");
            SetDirection(true);
        });

        NPCManager.Instance.GetPlayerController().WalkToPoint(new Vector2(1.072f, -0.926f),2);

    }

    /// <summary>
    /// The gate sound always plays; the "OpenedFence" line goes to him if he is in the Closet, else
    /// to Felix if Felix is there, else to nobody.
    /// </summary>
    private void OpenClosetFence()
    {
        SFXManager.instance.PlayEnvironmentSFX("GateOpen");
        if (GetMyRoom() == Room.Closet)
        {
            SetDirection(true);
            DelayStartInteract(1f, "OpenedFence");
        }
        else if (GetNPC("Felix").GetMyRoom() == Room.Closet)
        {
            GetNPC("Felix").DelayStartInteract(1f, "OpenedFence");
        }
    }

    private void PickUpMop()
    {
        mopArm.sprite = arm_Mop;
        GameObject.Find("MopOnShelf").GetComponent<SpriteRenderer>().enabled = false;
    }

    private void GiveBearTrap()
    {
        SetDirection(false);
        GameObject.Find("BearTrapCloset").GetComponent<SpriteRenderer>().enabled = false;
    }

    /// <summary>
    /// The player starts following half a second after he does, so they do not start moving
    /// together.
    /// </summary>
    private void WalkToMop()
    {
        WalkToPoint(new Vector3(1.537f, -0.195f),0,true,delegate ()
        {
            DelayStartInteract(0.5f);
            PickUpMop();
        });

        StartCoroutine(DelayPlayerFollowToMop());
    }

    private IEnumerator DelayPlayerFollowToMop()
    {
        yield return new WaitForSeconds(0.5f);
        NPCManager.Instance.GetPlayerController().WalkToPoint(new Vector2(1.355f, -0.285f),0);
    }

    /// <summary>
    /// The Schoolyard door lock variable is set true and the bell plays before his "EndCloset"
    /// line.
    /// </summary>
    private void EndCloset()
    {
        DialogueLua.SetVariable("DoorLock.Schoolyard", true);
        SFXManager.instance.PlayEnvironmentSFX("Bell", 4);
        UpdateNPCStatus("EndCloset");
        DelayStartInteract(1f);
    }

    /// <summary>
    /// He walks to the player's current position and fires "TryToLeave" on arrival.
    /// </summary>
    private void WalkToLunchStartPoint()
    {
        SetLockDirection(false);
        WalkToPoint(NPCManager.Instance.GetPlayerPosition(), 0, true, delegate ()
        {
            FireDialogue("TryToLeave");
        }, true);
    }

    /// <summary>
    /// On reaching the Hallway he enables JanitorHallwayStarter, which EnableHallwayBlocker later
    /// swaps for JanitorHallwayBlocker.
    /// </summary>
    private void LeaveLunch()
    {
        WalkToAccessPoint(Room.Hallway, 0, true, delegate ()
        {
            ChangeRoom(Room.Hallway, new Vector2(1.93f, -0.036f));

            GameObject.Find("JanitorHallwayStarter").GetComponent<BoxCollider2D>().enabled = true;
            SetDirection(false);
            NPCManager.Instance.GetNPC("Austin").UpdateNPCStatus("PlanB");
            UpdateNPCStatus("StartJanitorLunchHallway");
        });
    } 

    private void EnableHallwayBlocker()
    {
        GameObject.Find("JanitorHallwayStarter").GetComponent<BoxCollider2D>().enabled = false;
        GameObject.Find("JanitorHallwayBlocker").GetComponent<BoxCollider2D>().enabled = true;
    }

    /// <summary>
    /// The blocker is turned off before the room change; the Closet placement and "StartCloset" run
    /// in the change callback.
    /// </summary>
    private void GoToArmory()
    {
        GameObject.Find("JanitorHallwayBlocker").GetComponent<BoxCollider2D>().enabled = false;
        EnvironmentManager.Instance.ChangeRoom(Room.Closet, delegate ()
        {
            ChangeRoom(Room.Closet, new Vector2(-0.471f, -0.891f));
            UpdateNPCStatus("StartCloset");
            DelayStartInteract(1f);
        });
    }

    /// <summary>
    /// Uses the same "HoldingBag" pose as the bag, but with the body arm sprite and applegateBody
    /// shown; DropApplegate reverses each step.
    /// </summary>
    private void PickUpApplegate()
    {
        SetAnimatorBool("HoldingBag", true);
        arm.sprite = applegateArm;
        armBlood.Stop();
        applegateBody.SetActive(true);
    }

    private void DropApplegate()
    {
        SetAnimatorBool("HoldingBag", false);
        arm.sprite = defaultArm;
        armBlood.Play();
        applegateBody.SetActive(false);
    }

    /// <summary>
    /// The carried body animates only while he walks, with IsMoving cleared in the walk callback.
    /// </summary>
    public void CarryApplegate1()
    {
        SetCameraToSelf();
        applegateAnimator.SetBool("IsMoving", true);


        WalkStraightLine(new Vector2(-1.491f, -0.488f), 2, delegate ()
        {
            applegateAnimator.SetBool("IsMoving", false);
        }, true);
    }

    public void UnlockCSDoor()
    {
        DialogueLua.SetVariable("DoorLock.Classroom", true);
    }


    /// <summary>
    /// Runs as a Hallway start event but only acts when the current apple is 2, so entering the
    /// Hallway at other apples leaves him unchanged.
    /// </summary>
    private void EnterHallwayWithApplegate()
    {
        if (environmentDataController.GetCurrentApple() == 2)
        {
            SetDirection(false);
            SetLockDirection(true);
            EnterRoomFromAccessPoint(Room.Hallway, Room.Classroom);
            SetCameraToSelf();
            DelayStartInteract(0.5f, "EnterWithApplegate");
        }
    }

    /// <summary>
    /// He and Davey walk at the same time; Davey's facing and portrait are set only when Davey
    /// arrives.
    /// </summary>
    private void WalkToDavey()
    {
        WalkStraightLine(new Vector2(-1.256f, -0.38f), 1, delegate () { }, true);
        NPCManager.Instance.GetNPC("Davey").WalkStraightLine(new Vector2(-1.716f, -0.567f), 1, delegate ()
        {
            NPCManager.Instance.GetNPC("Davey").SetLockDirection(true);
            NPCManager.Instance.GetNPC("Davey").SetPortraitIndex(6);
        },true);
    }

    public void CarryApplegate1Inactive()
    {
        ChangeRoom(Room.Hallway, new Vector2(-1.491f, -0.488f));
    }

    public void CarryApplegate2()
    {
        SetCameraToSelf();
        applegateAnimator.SetBool("IsMoving", true);

        WalkStraightLine(new Vector2(-1.694f, -0.784f), 2, delegate ()
        {
            applegateAnimator.SetBool("IsMoving", false);
        }, true);
    }

    public void CarryApplegate2Inactive()
    {
        SetPosition(new Vector2(-1.694f, -0.784f));
    }

    /// <summary>
    /// The body stops animating once he has been moved into the Office at (0.541, -0.105), the
    /// point CarryApplegate3Inactive jumps to.
    /// </summary>
    public void CarryApplegate3Hallway()
    {
        applegateAnimator.SetBool("IsMoving", true);

        WalkToAccessPoint(Room.Office, 2, true, delegate ()
        {
            ChangeRoom(Room.Office, new Vector2(0.541f, -0.105f));
            applegateAnimator.SetBool("IsMoving", false);
        });
    }

    public void CarryApplegate3Office()
    {
        EnterRoomFromAccessPoint(Room.Office, Room.Hallway);
        SetCameraToSelf();
    }

    public void CarryApplegate3Inactive()
    {
        ChangeRoom(Room.Office, new Vector2(0.541f, -0.105f));
    }

    private void GetMopCafeteria()
    {
        SetAnimatorTrigger("Idle");
        mopArm.sprite = arm_Mop;
    }

    /// <summary>
    /// The wait covers the 2 s DOTween fade of the puddle's alpha to 0 and the walk to the Hallway,
    /// and is released only after he is placed in the Schoolyard.
    /// </summary>
    private void CleanPuddle()
    {
        environmentDataController.AddWait();

        mopArm.sprite = arm_Mop_Down;
        SetDirection(false);
        SetAnimatorTrigger("Mop");
        SpriteRenderer gooPuddle = GameObject.Find("CafeteriaGooPuddle").GetComponent<SpriteRenderer>();

        SetCameraToSelf();

        gooPuddle.DOFade(0, 2).OnComplete(delegate ()
        {
            SetLockDirection(false);
            mopArm.sprite = arm_Mop;

            WalkToAccessPoint(Room.Hallway, 0, true, delegate ()
            {
                ChangeRoom(Room.Schoolyard, new Vector2(0.726f, -0.557f));
                UpdateNPCStatus("WheresLinda");
                DialogueLua.SetVariable("DoorLock.Schoolyard", true);
                GetNPC("Austin").UpdateNPCStatus("PlanB");
                environmentDataController.RemoveWait();
            });
        });
    }

    private void GoToClassroom()
    {
        SetLockDirection(false);
        WalkToAccessPoint(Room.Classroom, 1.5f, false, delegate ()
        {
            ChangeRoom(Room.Classroom, new Vector2(0.05f, -0.41f));
            SetDirection(false);
            UpdateNPCStatus("Nurse");
        });
    }

    private void PlaceCarrot()
    {
        GameObject.Find("TrapCarrot").GetComponent<SpriteRenderer>().enabled = true;
        environmentDataController.AddNextAppleEvent(catchRabbit);
    }

    /// <summary>
    /// Works only while the player is Actionable, so a player already dying or dead is not trapped
    /// again.
    /// </summary>
    public void ActivateTrapPlayer()
    {
        if (environmentDataController.GetPlayerState() == PlayerState.Actionable)
        {
            NPCManager.Instance.GetPlayerController().SetPlayerSpritesEnabled(false);
            GameObject.Find("PlayerHeadCatcher").GetComponent<BoxCollider2D>().enabled = true;
            // The player sprites are hidden and the head trap object is launched from (2.146,
            // -0.417) with velocity (-0.1, 3) and torque 1; the "BearTrap" death follows 2 s
            // later.
            GameObject headTrap = GameObject.Find("PlayerHeadTrap");
            Rigidbody2D headTrapRigidbody = headTrap.GetComponent<Rigidbody2D>();
            headTrap.transform.position = new Vector3(2.146f, -0.417f);
            headTrapRigidbody.simulated = true;
            headTrapRigidbody.velocity = new Vector2(-0.1f, 3);
            headTrapRigidbody.AddTorque(1);
            SFXManager.instance.PlayEnvironmentSFX("TrapClose");
            GameObject.Find("BearTrapClosed").GetComponent<SpriteRenderer>().enabled = true;
            NPCManager.Instance.GetPlayerController().DelayCallDeath(2f, "BearTrap");
            NPCManager.Instance.GetPlayerController().PlayBloodExplosion();
        }
    }

    /// <summary>
    /// Re-queues his Schoolyard start dialogue with the wider camera bounds.
    /// </summary>
    private void ReAddStartDialogue()
    {
        //Linda monologue during recess time.
        environmentDataController.AddStartEvent(delegate ()
        {
            FireDialogue();
            EnvironmentManager.Instance.OverrideCameraBoundries(2f);
            SetCameraToSelf();
        }, Room.Schoolyard, 0);
    }

    private void PlaceGatorBait()
    {
       
        GameObject.Find("GatorXMarkTrap").GetComponent<SpriteRenderer>().enabled = true;
        UpdateNPCStatus("OkayTime");
        EnvironmentManager.Instance.OverrideCameraBoundries(2f);
        SetCameraToSelf();
        DelayStartInteract(0.5f);
    }

    public void StartLindaKill()
    {
        EnvironmentManager.Instance.OverrideCameraBoundries(2f);
        SetCameraToSelf();
        SetPortraitIndex(6);
        OverrideHeadSprite(wideEyed);
        FireDialogue("StartKillLinda");
    }

    /// <summary>
    /// The wait holds until he reaches the run-up point and switches to "RunOffRoof".
    /// </summary>
    private void WalkBackForRunningStart()
    {
        environmentDataController.AddWait();
        EnvironmentManager.Instance.OverrideCameraBoundries(2f);
        
        SetCameraToSelf();

        WalkStraightLine(new Vector2(-2.065f, 0.563f), 0, delegate ()
        {
            SetCameraToSelf();
            DelayStartInteract(0.5f);
            UpdateNPCStatus("RunOffRoof");
            environmentDataController.RemoveWait();
        }, true);
    }

    public void StartKillPlayerRoof()
    {
        if(QuestLog.GetQuestState("JanitorRecess") != QuestState.Success)
        {
            DelayStartInteract(0.5f, "OverHere");
        }
    }

    private void PlayerWalkToGatorX()
    {
        GetPlayerController().WalkToPoint(new Vector2(0, -0.432f), 0, delegate ()
        {
            DelayStartInteract(0.5f,"NoBoop");
        });
    }

    /// <summary>
    /// When the run ends, time is slowed to 0.35 for the jump; WaitShadow's WaitForSeconds uses
    /// scaled time, so its first 0.5 s lasts about 1.4 real seconds before time returns to 1.
    /// </summary>
    private void RunOffKillLinda()
    {
        SetLockDirection(true);

        environmentDataController.AddWait();
        EnvironmentManager.Instance.OverrideCameraBoundries(2f);
        SetCameraToSelf();

        NPCManager.Instance.GetPlayerController().SetDirection(true);

        WalkStraightLine(new Vector3(-1.509f, 0.563f), 0, delegate ()
        {
            GameObject.Find("Main Camera").GetComponent<Camera>().DOOrthoSize(1f, 0.25f);
            SFXManager.instance.PlayEnvironmentSFX("SlowMoStart");
            Time.timeScale = 0.35f;

            OverrideSortingGroup(1);
            SetAnimatorTrigger("JumpAttack");
            shadow.enabled = false;

            SetJumpPath();
            DelayStartInteract(3f);

            UpdateNPCStatus("KillingLinda");

            StartCoroutine(WaitShadow());

            // Removing "DefaultEndEvent" here keeps the default end event from firing after the
            // kill.
            environmentDataController.RemoveAppleEvent("DefaultEndEvent");

        }, false); //run
    }

    /// <summary>
    /// He is parented to the path and given a fixed local offset, so the path's Animation carries
    /// him through the jump.
    /// </summary>
    private void SetJumpPath()
    {
        if (environmentDataController.GetCurrentTime() != TimePeriod.EndTime)
        {
            jumpPath2.GetComponent<Animation>().Play();
            transform.parent = jumpPath2;
        }
        else
        {
            jumpPath.GetComponent<Animation>().Play();
            transform.parent = jumpPath;
        }
        transform.localPosition = new Vector3(-0.061f, 0.015f);
    }

    /// <summary>
    /// Same run and jump as RunOffKillLinda but without slow motion; after 1 s the mop attack on
    /// the player starts with the given status.
    /// </summary>
    private void JumpOffRoofKillPlayer(string status)
    {
        SetLockDirection(true);

        environmentDataController.AddWait();
        EnvironmentManager.Instance.OverrideCameraBoundries(2f);
        SetCameraToSelf();

        WalkStraightLine(new Vector3(-1.509f, 0.563f), 0, delegate ()
        {
            OverrideSortingGroup(1);
            SetAnimatorTrigger("JumpAttack");
            shadow.enabled = false;

            SetJumpPath();

            StartCoroutine(WaitKillFromRoofJump(status));
        }, false); //run
    }

    private IEnumerator WaitKillFromRoofJump(string status)
    {
        yield return new WaitForSeconds(1);
        animEvents.UpdateBloodCollision();
        SetAnimatorBool("Attack", true);
        StartBeatingPlayer(status);
    }


    /// <summary>
    /// Restores normal time, the shadow, sorting and the 1.2 camera zoom, then updates blood
    /// collision 0.5 s later before releasing the wait added in RunOffKillLinda.
    /// </summary>
    private IEnumerator WaitShadow()
    {
        yield return new WaitForSeconds(0.5f);
        SFXManager.instance.PlayEnvironmentSFX("SlowMoEnd");
        yield return new WaitForSeconds(0.5f);
        Time.timeScale = 1;

        SetAnimatorBool("Attack", true);
        shadow.enabled = true;
        OverrideSortingGroup(0);
        GameObject.Find("Main Camera").GetComponent<Camera>().DOOrthoSize(1.2f, 0.5f);

        yield return new WaitForSeconds(0.5f);
        animEvents.UpdateBloodCollision();
        environmentDataController.RemoveWait();
    }

    private void StopAttack()
    {
        SetAnimatorBool("Attack", false);
        SetLockDirection(false);
    }

    /// <summary>
    /// Undoes the Linda kill look, moves him to EndTime through NPCManager, and has the Teacher end
    /// the day a second later.
    /// </summary>
    private void RingBellKillLinda()
    {
        EnvironmentManager.Instance.ResetCameraBoundaries();

        SetPortraitIndex(0);
        OverrideHeadSprite(defaultHead);
        SFXManager.instance.PlayEnvironmentSFX("Bell");

        NPCManager.Instance.SetCharactersTimePeriod(this, TimePeriod.EndTime);

        StartCoroutine(EndDayCoroutine());
    }

    private IEnumerator EndDayCoroutine()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(1);
        FindObjectOfType<Teacher>().RunEndDay();
        environmentDataController.RemoveWait();
    }

    private void DaveyLeave()
    {
        GetNPC("Davey").SetLockDirection(false);
        // Davey leaves at a random x between -1.1 and -0.6 and y -1.75, for example (-0.85,
        // -1.75).
        GetNPC("Davey").WalkStraightLine(new Vector3(UnityEngine.Random.Range(-1.1f, -0.6f), -1.75f), 1, null);
        DelayStartInteract(1, "GiveKey");
    }

    private void EndDayJanitor()
    {
        FindAnyObjectByType<EndDayPanel>().SetUnlockedItem("Mop");
        GetPlayerController().WalkHomeEndDay(3);
    }

    /// <summary>
    /// The mop stick is given physics at (1.265, -0.722) with sideways velocity 0.35, while his arm
    /// switches to the empty-handed sprite.
    /// </summary>
    public void HeadSplit()
    {
        GameObject.Find("JanitorExplosionCatcher").GetComponent<TimePeriodObjectDisabler>().SetObjectActive(true);
        GameObject.Find("Gator").GetComponent<Gator>().EndChompLoop();
        SetLockDirection(true);

        SetPortraitIndex(2);
        OverrideHeadSprite(splitHead);
        headExplosion.Play();
        headStream.Play();

        SetAnimatorTrigger("HitWithAxe");
        SFXManager.instance.PlayEnvironmentSFX("BasicHit", 3);

        GameObject mopSpinner = GameObject.Find("PhysicsMopStick");
        mopSpinner.transform.position = new Vector2(1.265f, -0.722f);
        mopSpinner.GetComponent<Rigidbody2D>().simulated = true;
        mopSpinner.GetComponent<Rigidbody2D>().velocity = new Vector2(0.35f,0);

        mopArm.sprite = arm_NoMop;
        FireDialogue("Axed");
        environmentDataController.RemoveWait();
    }

    /// <summary>
    /// Adds a wait, then starts the fall animation and has the gator eat him.
    /// </summary>
    private void FallOverAxe()
    {
        environmentDataController.AddWait();
        SetAnimatorTrigger("FallOver");
        GameObject.Find("Gator").GetComponent<Gator>().EatJanitor();
    }

    public void GetBittenInHalf()
    {
        bodySpriteRenderer.sprite = bodyBitten;
        bodyBloodStream.Play();
        bodyBloodExplosion.Play();
        leg1.enabled = false;
        leg2.enabled = false;
        SetAnimatorTrigger("BitInHalf");
    }

    public void SetDraggable(bool isDraggable)
    {
        draggable = isDraggable;
    }

    /// <summary>
    /// Only while draggable is set, he is parented to the gator's first child so he moves with it.
    /// </summary>
    public void StartGatorDrag()
    {
        if(draggable)
        {
            this.transform.parent = GameObject.Find("Gator").transform.GetChild(0);
        }
    }

    /// <summary>
    /// Puts him back in the Schoolyard where he was dropped and clears draggable, so a repeated
    /// call does nothing.
    /// </summary>
    public void EndGatorDrag()
    {
        if(draggable)
        {
            ChangeRoom(Room.Schoolyard, transform.position);
            draggable = false;
        }
    }

    public void HitByMeteor()
    {
        SetPortraitIndex(4);
        OverrideHeadSprite(meteorHead);
        headExplosion.Play();
        headStream.Play();
        SetAnimatorTrigger("HitWithAxe");
    }

    /// <summary>
    /// Falling over hands off to NuggetCult's "Monty" line after 1 s and starts the "EndWorld"
    /// track.
    /// </summary>
    private void FallDownMeteor()
    {
        SetAnimatorTrigger("FallOver");
        GetNPC("NuggetCult").DelayStartInteract(1, "Monty");
        SFXManager.instance.PlayMusicTrack("EndWorld");
    }

    /// <summary>
    /// Left empty, so calls through the base type do nothing here, and head sprites set with
    /// OverrideHeadSprite are not replaced by it.
    /// </summary>
    public override void UpdateHeadSprite()
    {
        
    }
}
