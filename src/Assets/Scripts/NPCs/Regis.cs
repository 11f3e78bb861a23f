/*
 * Drives the NPC Regis through the school day's cutscenes. When the time period changes,
 * OnTimePeriodUpdated places him, sets his arm sprite and registers work with
 * environmentDataController: apple events that fire later, and start hooks that run when a given
 * room is entered. The remaining methods are scene steps that chain walks, dialogue entries, sound
 * effects and tweens through completion callbacks and coroutines. Most asynchronous steps call
 * AddWait before starting and RemoveWait in their last callback. Shooting and swinging write a
 * target (and sometimes a death message) into animationEvents before setting the animator trigger.
 */
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class Regis : NPCBehavior
{
    /// <summary>
    /// The AppleEvent fields this class uses are only handed to
    /// environmentDataController.AddAppleEvent or AddNextAppleEvent for scheduling; none is raised
    /// directly here.
    /// </summary>
    [SerializeField] AppleEvent regisLeaveOfficeSchoolyardTime,
                                endSchoolyardTime,
                                regisEnterNurseOffice,
                                endPhoneCallLunch,
                                cleanUpNurse,
                                electrocutePlayer,
                                labExplode,
                                killAllNugget;
    /// <summary>
    /// The arm renderer's sprite switches between the gun, mop and empty sprites.
    /// OnTimePeriodUpdated resets it to the mop each period, and LoseGun sets it to empty.
    /// </summary>
    [SerializeField] SpriteRenderer gunArm;
    [SerializeField] Sprite gunArmSprite, mopArmSprite, emptyArmSprite;
    /// <summary>
    /// CannonTarget and CannonDeath on this component are always assigned just before the Shoot or
    /// Swing trigger, so they must be written before the animation starts. The values used here are
    /// the strings Player, Davey, Booboo and Bunny.
    /// </summary>
    [SerializeField] RegisAnimationEvents animationEvents;
    [SerializeField] AppleEvent shootPlayerPlaygroundFinal,
                                killDavey;
    [SerializeField] AppleEvent regisLeaveOfficeLunch;
    [SerializeField] AppleEvent huntDownKeys;
    [SerializeField] AppleEvent startKeyBeep;
    [SerializeField] DialogueSystemTrigger keyBeep;

    /// <summary>
    /// The base update runs first and the arm is reset to the mop; then the current TimePeriod
    /// picks one setup. Periods with no case only get those two steps.
    /// </summary>
    public override void OnTimePeriodUpdated()
    {
        base.OnTimePeriodUpdated();
        // This reset stops a gun sprite from a previous period carrying over; each branch that
        // needs the gun sets it again after this line.
        gunArm.sprite = mopArmSprite;
        
        switch (environmentDataController.GetCurrentTime())
        {
            default: break;
            case TimePeriod.SchoolyardTime:
                {
                    // The hook is tied to Room.Office, and StartApplegateOffice checks myRoom
                    // itself, so it does nothing if Regis has already been moved elsewhere.
                    environmentDataController.AddStartEvent(StartApplegateOffice, Room.Office);
                    environmentDataController.AddAppleEvent(1, this.regisLeaveOfficeSchoolyardTime);
                    environmentDataController.AddAppleEvent(4, endSchoolyardTime);
                    break;
                }
            case TimePeriod.MorningTime:
                {
                    // GameObject.Find returns null when no active object has this name, and the
                    // GetComponent call would then throw. The same holds for every lookup by name
                    // in this class.
                    GameObject.Find("RegisTreeTriggerBlockTree").GetComponent<BoxCollider2D>().enabled = false;
                    UpdateNPCStatus("InStall");
                    break;
                }
            case TimePeriod.LunchTime:
                {
                    // The three branches exclude each other in this order: a successful
                    // FinalMorningTime quest sends an armed Regis to the playground; otherwise a
                    // living Alice starts the office phone-call setup; otherwise Regis is moved to
                    // the Lab.
                    if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
                    {
                        // The door is placed at local Y 0.093, the same value the Booboo release
                        // coroutines tween it to, so it starts in its released position.
                        GameObject.Find("DogCageDoor").transform.localPosition = new Vector2(0.231f, 0.093f);
                        gunArm.sprite = gunArmSprite;
                        ChangeRoom(Room.Playground, new Vector2(0.4f, 0.25f));
                        environmentDataController.AddStartEvent(() => { DelayStartInteract(0.5f, "GetHim"); }, Room.Playground);
                    }
                    else if (GetNPC("Alice").IsDead() == false)
                    {
                        // StartLunchTimeOffice only acts while GetCurrentApple() is below 4, so
                        // the office hook stops working once the apple count reaches 4.
                        environmentDataController.AddAppleEvent(3, this.endPhoneCallLunch, -1);
                        environmentDataController.AddStartEvent(StartLunchTimeOffice, Room.Office);
                        GameObject.Find("RegisOfficeBlock").GetComponent<BoxCollider2D>().enabled = true;
                    }
                    else
                    {
                        ChangeRoom(Room.Lab);
                    }
                    break;
                }
            case TimePeriod.RecessTime:
                {
                    // One of three placements is chosen first; the NuggetBrokeLegs check
                    // afterwards runs on its own, whichever branch was taken.
                    if (DialogueLua.GetVariable("Env.NuggetKilledNurse").asBool)
                    {
                        ChangeRoom(Room.Hallway, new Vector2(-0.58f, -0.301f));
                        SetDirection(false);
                        environmentDataController.AddAppleEvent(2, this.cleanUpNurse);
                        // The room check keeps the janitor scene from starting if Regis has been
                        // moved out of the Hallway before the player arrives there.
                        environmentDataController.AddStartEvent(() => 
                        {
                            if (GetMyRoom() == Room.Hallway)
                            {
                                SetCameraToSelf();
                                DelayStartInteract(0.5f, "StartJanitor");
                            }
                            
                        }, Room.Hallway);
                    }
                    else if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
                    {
                        // Regis waits in Lab2 facing left with direction locked, walk animation
                        // overridden, gun drawn and portrait index 2.
                        ChangeRoom(Room.Lab2, new Vector2(0.5f, -0.55f));
                        SetDirection(false);
                        SetLockDirection(true);
                        SetOverrideWalkAnim(true);
                        gunArm.sprite = gunArmSprite;
                        SetPortraitIndex(2);
                        GameObject.Find("DogCageDoor").transform.localPosition = new Vector3(0.231f, 0.093f);
                    }
                    else
                    {
                        ChangeRoom(Room.Lab, new Vector2(-0.523f, -0.518f));
                        gunArm.sprite = gunArmSprite;
                        SetDirection(false);
                        SetLockDirection(true);
                        environmentDataController.AddStartEvent(() => { DelayStartInteract(1f, "StartKevinKill"); }, Room.Lab);
                    }
                    // EnableNuggetRampage reads Env.NuggetKilledNurse again on its own, so on the
                    // first branch it also places the nurse's body.
                    if (DialogueLua.GetVariable("NPC.NuggetBrokeLegs").asBool)
                    {
                        EnableNuggetRampage();
                    }
                    break;
                }
            case TimePeriod.EndTime:
                {
                    if (QuestLog.GetQuestState("NuggetRecess") == QuestState.Success)
                    {
                        // startPos is not set in this class; Regis returns to whatever position it
                        // holds.
                        ChangeRoom(Room.Office, startPos);
                        environmentDataController.AddAppleEvent(2, killAllNugget);
                    }
                    else
                    {
                        SetLockDirection(true);
                        gunArm.sprite = gunArmSprite;
                        environmentDataController.AddStartEvent(() => { DelayStartInteract(0.5f, "StartLabPrincipal"); }, Room.Lab);
                    }
                    break;
                }

        }
    }
    /// <summary>
    /// Only acts when Regis is actually in the Office at the moment the hook runs; the log line
    /// prints either way.
    /// </summary>
    void StartApplegateOffice()
    {
        print("start regis office");
        if (myRoom == Room.Office)
        {
            SetLockDirection(true);
            UpdateNPCStatus("TalkingToApplegate");
            DelayStartInteract(0.5f);
        }

    }
    /// <summary>
    /// The player's position is read once when the walk starts, so Regis heads for where the player
    /// stood then. The wait is released only after arrival, after the status change and the queued
    /// interaction.
    /// </summary>
    void WalkToPlayerOffice()
    {
        SetLockDirection(false);
        environmentDataController.AddWait();
        WalkToPoint(FindObjectOfType<PlayerController>().transform.position, 0, false, () =>
        {
            UpdateNPCStatus("TalkingToPlayerOffice");
            DelayStartInteract(0.5f);
            environmentDataController.RemoveWait();
        }, true);
    }
    void KickPlayerOut()
    {
        // Regis is moved to EmptyClassroom inside the callback, so the move happens only after the
        // environment change to Schoolyard has completed.
        EnvironmentManager.Instance.ChangeRoom(Room.Schoolyard, () =>
        {
            ChangeRoom(Room.EmptyClassroom);
        });
    }
    /// <summary>
    /// Does nothing unless Regis is in the Office. On arrival it removes the pending apple event
    /// named RegisLeaveOfficeSY so it cannot fire again, sets DoorLock.Playground and sets up the
    /// chase.
    /// </summary>
    public void LeaveOffice()
    {
        if (myRoom == Room.Office)
        {
            WalkToPoint(new Vector3(0.585f, -0.076f, 0), 0, true, () =>
            {
                environmentDataController.RemoveAppleEvent("RegisLeaveOfficeSY");
                DialogueLua.SetVariable("DoorLock.Playground", true);
                AddChaseLily();
            }, false);
        }
    }
    /// <summary>
    /// Reaches the chase setup directly: no walk, no door lock and no apple event removal, unlike
    /// LeaveOffice.
    /// </summary>
    public void LeaveOfficeInactive()
    {
        AddChaseLily();
    }
    /// <summary>
    /// Regis enters the Hallway from the Office door and walks to the Playground access point
    /// before the chase is set up.
    /// </summary>
    public void LeaveOfficeHallway()
    {
        EnterRoomFromAccessPoint(Room.Hallway, Room.Office);
        SetCameraToSelf();
        WalkToAccessPoint(Room.Playground, 0, true, () =>
        {
            AddChaseLily();
        });
    }
    public void LeaveOfficeGeneral()
    {
        DialogueLua.SetVariable("DoorLock.Playground", true);
    }
    /// <summary>
    /// Teleports Regis and Lily to their chase positions and turns on the tree mask. ChaseLily then
    /// runs when the Playground is entered, and Lily's walk callback turns the mask off again.
    /// </summary>
    void AddChaseLily()
    {
        ChangeRoom(Room.Playground, new Vector2(0.96f, -0.474f));
        GetNPC("Lily").SetPosition(new Vector2(1.643f, -0.41f));
        GameObject.Find("TreeMask").GetComponent<SpriteMask>().enabled = true;
        environmentDataController.AddStartEvent(ChaseLily, Room.Playground);
    }
    /// <summary>
    /// The first AddWait is released only when Regis finishes his walk; if Nugget is in the
    /// Playground, a second AddWait is released by Nugget's walk. Both walks must therefore end
    /// before the hold clears. Lily's walk callback does not touch the wait.
    /// </summary>
    void ChaseLily()
    {
        environmentDataController.AddWait();
        SetCameraToSelf();
        SetDirection(true);
        SetLockDirection(true);
        NPCManager.Instance.AddCameraTarget("Lily");
        FireDialogue("StartChasingLily");
        // Masking is turned on for the walk behind the tree and off again in the same callback
        // that moves Lily to the Alcove.
        GetNPC("Lily").SetMaskInteraction(true);
        GetNPC("Lily").WalkStraightLine(new Vector2(2.234f, -0.034f), 1, () =>
        {
            NPCManager.Instance.RemoveCameraTarget("Lily");
            GetNPC("Lily").ChangeRoom(Room.Alcove, new Vector2(0.14f, 0.424f));
            GetNPC("Lily").SetDirection(false);
            GetNPC("Lily").SetMaskInteraction(false);
            GameObject.Find("TreeMask").GetComponent<SpriteMask>().enabled = false;
        });
        WalkStraightLine(new Vector2(1.821f, -0.17f), 2, () =>
        {
            environmentDataController.RemoveWait();
        });
        // Nugget is teleported to the left side and walks along only when he is already in the
        // Playground.
        if (GetNPC("Nugget").GetMyRoom() == Room.Playground)
        {
            environmentDataController.AddWait();
            GetNPC("Nugget").SetPosition(new Vector2(-0.716f, -0.468f));
            GetNPC("Nugget").WalkStraightLine(new Vector2(1.947f, -0.364f), callback: () =>
            {
                environmentDataController.RemoveWait();
            });
        }
    }
    void AddTreeIntercept()
    {
        environmentDataController.AddStartEvent(() => { DelayStartInteract(0.5f); }, Room.Playground);
    }
    /// <summary>
    /// The wait is removed on both paths: after the walk when FinalMorningTime has not succeeded,
    /// or at once when it has. Flail is triggered after the walk starts in either case, and the
    /// walk's callback later switches to Idle and detaches the bird.
    /// </summary>
    public void StruggleWithBird()
    {
        environmentDataController.AddWait();
        SetDirection(false);
        SetLockDirection(true);
        SetPortraitIndex(2);
        FireDialogue("StupidBird");
        if (QuestLog.GetQuestState("FinalMorningTime") != QuestState.Success)
        {
            WalkToPoint(new Vector3(0.088f, -0.737f), 3, false, () =>
            {
                SetAnimatorTrigger("Idle");
                FindAnyObjectByType<BirdBehavior>().DetachFromRegis();
                environmentDataController.RemoveWait();
            }, false);
        }
        else
        {
            environmentDataController.RemoveWait();
        }
        SetAnimatorTrigger("Flail");
    }
    /// <summary>
    /// The Hurt entry starts 1.5 s after the swing trigger, once the swing animation has had time
    /// to play.
    /// </summary>
    void SwatBird()
    {
        SetAnimatorTrigger("Swing");
        DelayStartInteract(1.5f, "Hurt");
    }
    /// <summary>
    /// The wait lasts across two walks: Regis to the Hallway access point, then Lily from the
    /// Alcove entrance. It is released only when Lily arrives, the bell plays and GoodWork is
    /// queued.
    /// </summary>
    void LeavePlayground()
    {
        environmentDataController.AddWait();
        WalkToAccessPoint(Room.Hallway, callback: () =>
        {
            ChangeRoom(Room.Office);
            GetNPC("Lily").EnterRoomFromAccessPoint(Room.Playground, Room.Alcove);
            GetNPC("Lily").SetCameraToSelf();
            GetNPC("Nugget").SetDirection(true);
            GetNPC("Nugget").SetLockDirection(true);
            GetNPC("Lily").WalkStraightLine(new Vector3(0.4f, -0.377f), 0, callback: () =>
            {
                SFXManager.instance.PlayEnvironmentSFX("Bell");
                GetNPC("Lily").DelayStartInteract(0.5f, "GoodWork");
                environmentDataController.RemoveWait();
            });

        });
    }
    void PlayerAwayFromTree()
    {
        GetPlayerController().WalkToPoint(new Vector2(1.64f, -0.55f), del:() =>
        {
            
        });
    }
    /// <summary>
    /// The bell plays right away; EndSY starts a second later.
    /// </summary>
    public void EndSchoolyardTimePlayground()
    {
        SFXManager.instance.PlayEnvironmentSFX("Bell");
        DelayStartInteract(1.0f, "EndSY");
    }
    void PlacePlungerInToilet()
    {
        GameObject.Find("PlungerInToilet").GetComponent<SpriteRenderer>().enabled = true;
    }
    void FlushToiletWithPlunger()
    {
    }
    IEnumerator FlushToiletCoroutine()
    {
        yield return null;
    }
    /// <summary>
    /// All three conditions must hold: apple below 4, Regis in the Office and Davey not in the
    /// Office. If Davey is in the Office, for example, the hook does nothing.
    /// </summary>
    void StartLunchTimeOffice()
    {
        if (environmentDataController.GetCurrentApple() < 4 && myRoom == Room.Office && GetNPC("Davey").GetMyRoom() != Room.Office)
        {
            SetCameraToSelf();
            SetLockDirection(true);
            DelayStartInteract(0.5f);
        }
    }
    public void EndPhoneCallOffice()
    {
        SetCameraToSelf();
        DelayStartInteract(0.5f, "EndPhoneCall");
    }
    /// <summary>
    /// Acts only when Alice is in the Cafeteria; the intercom sound and Alice's
    /// StartLeaveLunchRegis entry belong to her, not Regis.
    /// </summary>
    public void EndPhoneCallCafeteria()
    {
        if (GetNPC("Alice").GetMyRoom() == Room.Cafeteria)
        {
            SFXManager.instance.PlayEnvironmentSFX("Intercom");
            GetNPC("Alice").DelayStartInteract(1.0f, "StartLeaveLunchRegis");
        }

    }
    public void EndPhoneCallGeneral()
    {
    }
    /// <summary>
    /// The intercom plays first, and CallAlice starts 1.5 s later.
    /// </summary>
    public void EndPhoneCallHallway()
    {
        SFXManager.instance.PlayEnvironmentSFX("Intercom");
        DelayStartInteract(1.5f, "CallAlice");
    }
    /// <summary>
    /// Marks Alice dead and moves both Alice and Regis to the Lab origin.
    /// </summary>
    public void EndPhoneCallInactive()
    {
        GetNPC("Alice").SetDead(true);
        GetNPC("Alice").ChangeRoom(Room.Lab, Vector2.zero);
        ChangeRoom(Room.Lab, Vector2.zero);
    }
    /// <summary>
    /// Regis is moved to the Lab only after the environment change to the Hallway, coming from the
    /// Playground side, has completed.
    /// </summary>
    void KickBackToHallway()
    {
        EnvironmentManager.Instance.ChangeRoom(Room.Hallway, Room.Playground, () =>
        {
            ChangeRoom(Room.Lab);
        });
    }
    /// <summary>
    /// Regis appears at the Playground's Hallway door and NoPlayground starts half a second later.
    /// </summary>
    public void EndPhoneCallPlayground()
    {
        EnterRoomFromAccessPoint(Room.Playground, Room.Hallway);
        SetCameraToSelf();
        DelayStartInteract(0.5f, "NoPlayground");
    }
    /// <summary>
    /// The hang-up sound is played with a second argument of 3. If Player.InPot is true, Alice is
    /// called in over the intercom; otherwise the player is kicked out and a Hallway hook is added
    /// that runs EndPhoneCallHallway when the Hallway is entered.
    /// </summary>
    void CatchPlayerOffice()
    {
        SFXManager.instance.PlayEnvironmentSFX("PhoneHangUp", 3);
        SetCameraToSelf();
        SetLockDirection(false);
        SetDirection(true);
        if (DialogueLua.GetVariable("Player.InPot").asBool)
        {
            SFXManager.instance.PlayEnvironmentSFX("Intercom");
            DelayStartInteract(1.5f, "CallInAlice");
        }
        else
        {
            DelayStartInteract(1.0f, "KickOutLunch");
            environmentDataController.AddStartEvent(() => { EndPhoneCallHallway(); }, Room.Hallway);
        }
    }
    void CallInAlice()
    {
        DelayStartInteract(1.0f, "CallInAlice");
    }
    void StartAliceEnter()
    {
        StartCoroutine(DelayAliceEnter());
    }
    void WalkToLowerDesk()
    {
        WalkStraightLine(new Vector3(1.521f, -0.526f));
    }
    void WalkBackToPhone()
    {
        WalkStraightLine(startPos);
    }
    /// <summary>
    /// Holds the wait for one second, then brings Alice in from the Hallway, turns the two to face
    /// each other and locks Alice's facing. RemoveWait follows the DelayStartInteract call
    /// directly.
    /// </summary>
    IEnumerator DelayAliceEnter()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(1);
        GetNPC("Alice").EnterRoomFromAccessPoint(Room.Office, Room.Hallway);
        SetDirection(false);
        GetNPC("Alice").SetDirection(true);
        GetNPC("Alice").SetLockDirection(true);
        DelayStartInteract(0.5f, "UmHey");
        environmentDataController.RemoveWait();
    }
    /// <summary>
    /// Alice stops at X 0.552, the same X that DropAlice uses for her fall, so she drops straight
    /// down.
    /// </summary>
    void AliceWalkToTrapDoor()
    {
        environmentDataController.AddWait();
        GetNPC("Alice").WalkStraightLine(new Vector3(0.552f, -0.515f), 0, callback: () =>
        {
            environmentDataController.RemoveWait();
        });
    }
    /// <summary>
    /// With the blue wire intact, the pit opens, Alice is masked and moves straight down to Y -4
    /// over one second, a thud is scheduled at 2 s, TakesCare starts at 3 s, and
    /// Witnessed.AliceDrop is set. With the wire cut, only Hm plays after one second.
    /// </summary>
    void DropAlice()
    {
        if (DialogueLua.GetVariable("Env.CutBlueWire").asBool == false)
        {
            FindObjectOfType<OfficePitBehavior>().OpenDoor(2.5f);
            GetNPC("Alice").SetMaskInteraction(true);
            GetNPC("Alice").SetAnimatorTrigger("Flail");
            GetNPC("Alice").WalkStraightLine(new Vector3(0.552f, -4), duration: 1);
            SFXManager.instance.DelayEnvironmentSFX("Thud", 2);
            DelayStartInteract(3.0f, "TakesCare");
            DialogueLua.SetVariable("Witnessed.AliceDrop", true);
        }
        else
        {
            DelayStartInteract(1.0f, "Hm");
        }
    }
    /// <summary>
    /// Timeline: 1 s pause, 2 s door tween, Booboo walks to (-1.75, 0), 1 s later he howls and
    /// changes sorting group, then a final 2 s pause; about 6 s in all, with no wait hold and no
    /// camera change.
    /// </summary>
    IEnumerator ReleaseBooboo()
    {
        yield return new WaitForSeconds(1);
        GameObject.Find("DogCageDoor").transform.DOLocalMoveY(0.093f, 2f);
        yield return new WaitForSeconds(2);
        BoobooBehavior bb = FindAnyObjectByType<BoobooBehavior>();
        bb.WalkStraightLine(new Vector2(-1.75f, 0));
        yield return new WaitForSeconds(1);
        bb.SetAnimatorTrigger("Howl");
        bb.SetSortingGroup(SortingGroupID.BoobooEtc);
        yield return new WaitForSeconds(2);
    }
    void ReleaseBoobooAlice()
    {
        StartCoroutine(ReleaseBoobooAliceCoroutine());
    }
    /// <summary>
    /// Same timeline as ReleaseBooboo, but the camera follows Booboo, Alice turns away, and the
    /// wait covers all of it until Booboo starts walking to Alice. FindAnyObjectByType returns null
    /// when no BoobooBehavior exists.
    /// </summary>
    IEnumerator ReleaseBoobooAliceCoroutine()
    {
        environmentDataController.AddWait();
        BoobooBehavior bb = FindAnyObjectByType<BoobooBehavior>();
        NPCManager.Instance.SetCameraToTransform(bb.transform);
        yield return new WaitForSeconds(1);
        GetNPC("Alice").SetDirection(false);
        GameObject.Find("DogCageDoor").transform.DOLocalMoveY(0.093f, 2f);
        yield return new WaitForSeconds(2);
        bb.WalkStraightLine(new Vector2(-1.75f, 0));
        yield return new WaitForSeconds(1);
        bb.SetAnimatorTrigger("Howl");
        bb.SetSortingGroup(SortingGroupID.BoobooEtc);
        yield return new WaitForSeconds(2);
        bb.WalkToAlice();
        environmentDataController.RemoveWait();
    }
    /// <summary>
    /// The picture slides to local X -1.3 in 0.5 s while Regis walks to it; ThereWeGo fires on
    /// arrival, and that is when the wait is released. ClosePicture slides it back to -1.082.
    /// </summary>
    void OpenPicture()
    {
        environmentDataController.AddWait();
        GameObject.Find("OfficePicture").transform.DOLocalMoveX(-1.3f, 0.5f);
        SetCameraToSelf();
        WalkToPoint(new Vector2(-1.0f, -0.044f), 0, false, () =>
        {
            FireDialogue("ThereWeGo");
            environmentDataController.RemoveWait();
        }, false);
    }
    void ClosePicture()
    {
        GameObject.Find("OfficePicture").transform.DOLocalMoveX(-1.082f, 0.5f);
    }
    void EnterApplegate()
    {
        GetNPC("Applegate_Lunch").EnterRoomFromAccessPoint(Room.Office, Room.Hallway);
    }
    /// <summary>
    /// Applegate_Lunch is moved to the Cafeteria at once. After Regis reaches the Hallway door he
    /// is moved to the Playground, the player leaves the pot, and GoodBoy is queued for the
    /// player's next Playground entry.
    /// </summary>
    void LetBoobooOut()
    {
        GetNPC("Applegate_Lunch").ChangeRoom(Room.Cafeteria, new Vector2(0.651f, -0.043f));
        WalkToAccessPoint(Room.Hallway, callback: () =>
        {
            ChangeRoom(Room.Playground, new Vector2(0.361f, 0.253f));
            GetPlayerController().JumpOutOfPot("true");
            environmentDataController.AddStartEvent(() => 
            {                 
                DelayStartInteract(0.5f, "GoodBoy");
                SetCameraToSelf();
            }, Room.Playground);
        });
    }
    /// <summary>
    /// Same exit as LetBoobooOut, but Regis ends in the Lab and no Playground hook is added.
    /// </summary>
    void LeaveFromPicture()
    {
        WalkToAccessPoint(Room.Hallway, callback: () =>
        {
            ChangeRoom(Room.Lab, new Vector2(0.361f, 0.253f));
            GetPlayerController().JumpOutOfPot("true");
        });
    }
    /// <summary>
    /// A KeyRing Count of 0 makes Regis walk to (1.523, -0.226) under a wait before he speaks; any
    /// other count makes him turn left and speak in place. Both paths set the KickOutLunch status
    /// and then call FireDialogue.
    /// </summary>
    public void LeaveOfficeLunch()
    {
        SetLockDirection(false);
        SetCameraToSelf();
        if (DialogueLua.GetItemField("KeyRing", "Count").asInt == 0)
        {
            print("didn't take keys");
            environmentDataController.AddWait();
            WalkStraightLine(new Vector3(1.523f, -0.226f), callback: () =>
            {
                environmentDataController.RemoveWait();
                UpdateNPCStatus("KickOutLunch");
                FireDialogue();
            });
        }
        else
        {
            SetDirection(false);
            UpdateNPCStatus("KickOutLunch");
            FireDialogue();
        }
    }
    void AddMoveToBathroomNurseOffice()
    {
        environmentDataController.AddStartEvent(LeaveOfficeLunchInactive, Room.NurseOffice);
    }
    void AddMoveToBathroomHallway()
    {
        environmentDataController.AddStartEvent(LeaveOfficeLunchHallway, Room.Hallway);
    }
    /// <summary>
    /// The walk's callback is LeaveOfficeLunchInactive, so Regis ends at the bathroom spot (1.914,
    /// -0.2), the same point LeaveOfficeLunchBathroom walks to.
    /// </summary>
    public void LeaveOfficeLunchHallway()
    {
        EnterRoomFromAccessPoint(Room.Hallway, Room.Office);
        SetCameraToSelf();
        WalkToAccessPoint(Room.Bathroom, 2f, true, LeaveOfficeLunchInactive);
    }

    /// <summary>
    /// After Regis reaches the stall position, Stall1 is switched to sprite 0.
    /// </summary>
    public void LeaveOfficeLunchBathroom()
    {
        EnterRoomFromAccessPoint(Room.Bathroom, Room.Hallway);
        SetCameraToSelf();
        WalkStraightLine(new Vector2(1.914f, -0.2f), callback: () =>
        {
            GameObject.Find("Stall1").GetComponent<InteractableObjectBehavior>().SetSprite(0);
        });
    }
    public void LeaveOfficeLunchInactive()
    {
        print("leave office lunch inactive");
        ChangeRoom(Room.Bathroom, new Vector2(1.914f, -0.2f));
    }
    void AddKeyBeep()
    {
        environmentDataController.AddAppleEvent(3, startKeyBeep);
    }
    public void KeyBeep()
    {
        StartCoroutine(WaitBeep());
    }
    /// <summary>
    /// The wait covers 1.5 s: a 0.5 s pause, the beep, then 1 s. It is released before the
    /// KeyRingTracker trigger fires with this object's transform as the argument.
    /// </summary>
    IEnumerator WaitBeep()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(0.5f);
        SFXManager.instance.PlayEnvironmentSFX("Beep");
        yield return new WaitForSeconds(1f);
        environmentDataController.RemoveWait();
        GameObject.Find("KeyRingTracker").GetComponent<DialogueSystemTrigger>().Fire(transform);
    }
    void AddHuntDownKeys()
    {
        environmentDataController.AddAppleEvent(4, huntDownKeys, -10);
    }
    /// <summary>
    /// If the player's room maps to a neighboring room, Regis enters through that door first. For
    /// an unmapped room he skips the entrance but still gets the StartHuntDown status, takes the
    /// camera and interacts after 0.5 s.
    /// </summary>
    public void HuntDownPlayerForKeys()
    {
        if (GetHuntAccessPoint() != Room.None)
        {
            SetLockDirection(false);
            EnterRoomFromAccessPoint(environmentDataController.GetCurrentRoom().GetRoom(), GetHuntAccessPoint());
        }
        UpdateNPCStatus("StartHuntDown");
        SetCameraToSelf();
        DelayStartInteract(0.5f);
    }
    /// <summary>
    /// Maps the player's current room to the room Regis comes in from. For example, Library and
    /// Closet map to Cafeteria, NurseOffice to Office, Hallway to Bathroom; any room not listed,
    /// such as Lab, gives None.
    /// </summary>
    Room GetHuntAccessPoint()
    {
        switch (environmentDataController.GetCurrentRoom().GetRoom())
        {
            case Room.Schoolyard:
                return Room.Hallway;
            case Room.Classroom:
                return Room.Hallway;
            case Room.EmptyClassroom:
                return Room.Hallway;
            case Room.NurseOffice:
                return Room.Office;
            case Room.Office:
                return Room.Hallway;
            case Room.Cafeteria:
                return Room.Hallway;
            case Room.Library:
                return Room.Cafeteria;
            case Room.Playground:
                return Room.Hallway;
            case Room.Closet:
                return Room.Cafeteria;
            case Room.Hallway:
                return Room.Bathroom;
            default:
                return Room.None;
        }
    }
    /// <summary>
    /// The player's position is read once at the start; on arrival the status is set, dialogue
    /// fires and the wait is released.
    /// </summary>
    void WalkToPlayerKeys()
    {
        environmentDataController.AddWait();
        WalkToPoint(NPCManager.Instance.GetPlayerController().transform.position, 0, true, () =>
        {
            UpdateNPCStatus("WalkedToPlayerKeys");
            FireDialogue();
            environmentDataController.RemoveWait();
        }, true);
    }
    public void AddNurseOfficeNugget()
    {
        environmentDataController.AddAppleEvent(4, regisEnterNurseOffice, -10);
    }
    /// <summary>
    /// The bell is played with a second argument of 3 while Regis comes into the NurseOffice from
    /// the Office door.
    /// </summary>
    public void EnterNurseOfficeNugget()
    {
        SetDirection(false);
        SFXManager.instance.PlayEnvironmentSFX("Bell", 3);
        EnterRoomFromAccessPoint(Room.NurseOffice, Room.Office);
        SetCameraToSelf();
        DelayStartInteract(0.5f);
    }
    /// <summary>
    /// The roar and camera shake start at once; the coroutine then holds the wait for 1.5 s, brings
    /// Regis into the NurseOffice and releases the wait.
    /// </summary>
    public void FullTransformInactive()
    {
        SFXManager.instance.PlayEnvironmentSFX("NuggetRoar", 4);
        FindAnyObjectByType<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake>().Shake(0);
        StartCoroutine(DelayFullTransformRemoveWait());
    }
    IEnumerator DelayFullTransformRemoveWait()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(1.5f);
        EnterNurseOfficeNugget();
        environmentDataController.RemoveWait();
    }
    /// <summary>
    /// The target is taken from NPCManager.GetPlayerPosition once, when the walk begins.
    /// </summary>
    void WalkToPlayerNurseOffice()
    {
        WalkToPoint(NPCManager.Instance.GetPlayerPosition(), 0, true, () =>
        {
        }, true);
    }
    /// <summary>
    /// Moves the rampage sprites to their local origin, marks Nugget dead, enables the broken
    /// window, sets the classroom door-lock and broken-window variables and shows the broken
    /// window. The nurse part expects DeadNurse to have at least three children, each with a
    /// ParticleSystem.
    /// </summary>
    public void EnableNuggetRampage() 
    {
        GameObject.Find("NuggetRampageSprites").transform.localPosition = Vector3.zero;
        GetNPC("Nugget").SetDead(true);
        GameObject.Find("BrokenWindowEmptyClassToRecess").GetComponent<InteractableObjectBehavior>().SetInteractableObject(true);
        DialogueLua.SetVariable("DoorLock.Classroom", true);
        DialogueLua.SetVariable("DoorLock.EmptyClassroom", true);
        DialogueLua.SetVariable("Env.BrokePlaygroundWindow", true);
        GameObject.Find("PlaygroundWindowBroken").GetComponent<SpriteRenderer>().enabled = true;
        if (DialogueLua.GetVariable("Env.NuggetKilledNurse").asBool)
        {
            Transform deadNurse = GameObject.Find("DeadNurse").transform;
            deadNurse.localPosition = new Vector2(-0.444f, -0.329f);
            deadNurse.GetChild(0).GetComponent<ParticleSystem>().Play();
            deadNurse.GetChild(1).GetComponent<ParticleSystem>().Play();
            deadNurse.GetChild(2).GetComponent<ParticleSystem>().Play();
        }

        
    }
    void EnterRegisEC()
    {
        EnterRoomFromAccessPoint(Room.EmptyClassroom, Room.Hallway);
        DelayStartInteract(0.5f, "Heard");
    }
    /// <summary>
    /// DiveIntoSlide removes the apple event named RegisShootPlayerPlaygroundFinal before Regis
    /// dives.
    /// </summary>
    void AddShootPlaygroundFinal()
    {
        environmentDataController.AddNextAppleEvent(shootPlayerPlaygroundFinal);
    }
    /// <summary>
    /// Two legs: a walk to the slide, then a masked Dive leg with the walk animation overridden, a
    /// 0.5 s walk delay and a 0.25 duration. StartCoroutine runs SlideBeepCoroutine up to its first
    /// yield immediately, so its AddWait comes before this RemoveWait and the hold carries on
    /// without a gap.
    /// </summary>
    void DiveIntoSlide()
    {
        environmentDataController.AddWait();
        environmentDataController.RemoveAppleEvent("RegisShootPlayerPlaygroundFinal");
        WalkStraightLine(new Vector3(0.44f, 0.321f), callback: () =>
        {
            SetAnimatorTrigger("Dive");
            SetMaskInteraction(true);
            SetOverrideWalkAnim(true);
            SetWalkDelay(0.5f);
            WalkStraightLine(new Vector2(0.914f, 0.458f), 0.25f, callback: () =>
            {
                ChangeRoom(Room.Lab, new Vector2(0, 5));
                StartCoroutine(SlideBeepCoroutine());
                environmentDataController.RemoveWait();
            });
        });
    }
    /// <summary>
    /// Timeline: 1 s pause, three blinks of the normal light (sprite 3 for 0.5 s, sprite 0 for 0.5
    /// s), the lab light on sprite 1 with the beep at pitch 2.0 for 1 s, off for 0.5 s, then the
    /// bird returns; 5.5 s in total under one wait.
    /// </summary>
    IEnumerator SlideBeepCoroutine()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(1f);
        SFXManager.instance.PlayEnvironmentSFX("SlideScan");
        SpriteSwapper slideLight1 = GameObject.Find("SlideLightNormal").GetComponent<SpriteSwapper>();
        for (int i = 0; i < 3; i++)
        {
            slideLight1.SetSprite(3);
            SFXManager.instance.PlayEnvironmentSFX("SlideBeep");
            yield return new WaitForSeconds(0.5f);
            slideLight1.SetSprite(0);
            yield return new WaitForSeconds(0.5f);
        }
        SpriteSwapper ss = GameObject.Find("SlideLightToLab").GetComponent<SpriteSwapper>();
        ss.SetSprite(1);
        SFXManager.instance.PlayPitch("SlideBeep", 2.0f);
        yield return new WaitForSeconds(1f);
        ss.SetSprite(0);
        yield return new WaitForSeconds(0.5f);
        FindAnyObjectByType<BirdBehavior>().ReturnToPerchFromWindow();
        environmentDataController.RemoveWait();
    }
    /// <summary>
    /// The wait is released only after Regis reaches the Playground door and is moved to
    /// EmptyClassroom.
    /// </summary>
    void GoToEmpty()
    {
        SetCameraToSelf();
        environmentDataController.AddWait();
        WalkToAccessPoint(Room.Playground, callback: () =>
        {
            ChangeRoom(Room.EmptyClassroom, new Vector2(100, 0));
            environmentDataController.RemoveWait();
        });
    }
    /// <summary>
    /// Regis goes to the Lab. The Janitor's direction lock is cleared before he is placed, turned
    /// and given the Nurse status.
    /// </summary>
    public void MoveJanitorsNurseClean()
    {
        ChangeRoom(Room.Lab, new Vector2(100, 0));
        GetNPC("Janitor").SetLockDirection(false);
        GetNPC("Janitor").ChangeRoom(Room.Classroom, new Vector2(0.05f, -0.41f));
        GetNPC("Janitor").SetDirection(false);
        GetNPC("Janitor").UpdateNPCStatus("Nurse");
    }
    /// <summary>
    /// The player falls for 0.5 s under a wait. On landing the sorting group, walk override, idle
    /// animation, mask and collider are restored and Regis turns right. The Principal's Who line is
    /// queued only if AliceRecess succeeded.
    /// </summary>
    void DropPlayerIntoLab()
    {
        environmentDataController.AddWait();
        GetPlayerController().SetDirection(false);
        GetPlayerController().SetAnimatorTrigger("FallDown");
        GetPlayerController().SetAnimatorBool("OverrideWalk", true);
        GetPlayerController().WalkStraightLine(new Vector2(0.026f, -0.091f), 0.5f, del: () =>
        {
            GetPlayerController().SetSortingGroup(SortingGroupID.Player);
            GetPlayerController().SetAnimatorBool("OverrideWalk", false);
            GetPlayerController().SetAnimatorTrigger("Idle");
            SFXManager.instance.PlayEnvironmentSFX("BasicHit");
            GetPlayerController().SetMaskInteraction(false);
            GetPlayerController().SetCollider2D(true);
            SetDirection(true);
            if (QuestLog.GetQuestState("AliceRecess") == QuestState.Success)
            {
                GetNPC("Principal").DelayStartInteract(1, "Who");
            }
            environmentDataController.RemoveWait();
        });
    }
    /// <summary>
    /// Four legs of 0.75 each, with a 0.5 s walk delay before each of the last three. Shapes 3, 8
    /// and 4 are entered at the end of the first three legs, then the code is submitted at the last
    /// stop, where Pay is queued and the wait released.
    /// </summary>
    void TurnOnFloor()
    {
        environmentDataController.AddWait();
        SetLockDirection(false);
        CodeModuleBehavior cmb = FindAnyObjectByType<CodeModuleBehavior>();
        WalkStraightLine(new Vector3(0.996f, -0.54f), 0.75f, callback: () =>
        {
            cmb.EnterShape(3);
            SetWalkDelay(0.5f);
            WalkStraightLine(new Vector3(0.997f, -0.2f), 0.75f, callback: () =>
            {
                cmb.EnterShape(8);
                SetWalkDelay(0.5f);
                WalkStraightLine(new Vector3(1.341f, -0.142f), 0.75f, callback: () =>
                {
                    cmb.EnterShape(4);
                    SetWalkDelay(0.5f);
                    WalkStraightLine(new Vector3(1.723f, -0.065f), 0.75f, callback: () =>
                    {
                        DelayStartInteract(0.5f, "Pay");
                        cmb.SubmitCode();
                        SetLockDirection(true);
                        environmentDataController.RemoveWait();
                    });
                });
            });
        });
    }
    /// <summary>
    /// Kevin's walk has no callback; only Regis's arrival matters. On arrival labExplode is
    /// scheduled at apple 4, the side door is enabled, the player drops in (DropPlayerIntoLab adds
    /// its own wait before this RemoveWait), and electrocutePlayer is queued as the next apple
    /// event.
    /// </summary>
    void LeaveWithKevin()
    {
        GetNPC("Kevin").WalkStraightLine(new Vector3(3.1f, -0.368f));
        environmentDataController.AddWait();
        WalkStraightLine(new Vector3(2.75f, -0.42f), callback: () =>
        {
            environmentDataController.AddAppleEvent(4, this.labExplode);
            GameObject.Find("LabSideDoor").GetComponent<InteractableObjectBehavior>().EnableObject();
            DropPlayerIntoLab();
            environmentDataController.AddNextAppleEvent(this.electrocutePlayer);
            environmentDataController.RemoveWait();
        });
    }
    /// <summary>
    /// Does the same labExplode scheduling as LeaveWithKevin, on its own.
    /// </summary>
    void AddLabExplode()
    {
        environmentDataController.AddAppleEvent(4, labExplode);
    }
    public void StartElectrocute()
    {
        // Zap is skipped when entry 1 of the AliceLab quest has succeeded.
        if (QuestLog.GetQuestEntryState("AliceLab", 1) != QuestState.Success)
        {
            DelayStartInteract(0.5f, "Zap");
        }
    }
    void ShootPlayer1()
    {
    }
    /// <summary>
    /// Lily speaks if she is in the Lab; otherwise Alice does, wherever she is.
    /// </summary>
    public void StartLabExplosion()
    {
        if (GetNPC("Lily").GetMyRoom() == Room.Lab)
        {
            GetNPC("Lily").DelayStartInteract(0.5f, "GooCore");
        }
        else
        {
            GetNPC("Alice").DelayStartInteract(0.5f, "GooCore");
        }
    }
    /// <summary>
    /// The player state is set to Dead before the coroutine starts, so it holds for the whole 6.5 s
    /// sequence.
    /// </summary>
    void LabExplode()
    {

        environmentDataController.SetPlayerState(PlayerState.Dead, false);
        StartCoroutine(LabExplodeCoroutine());
    }
    /// <summary>
    /// Timeline: the camera moves to LabOrb, a shake and a transparent green flare start, and the
    /// player flails; after 3 s the player is pushed left and the explosion plays with a 0.3-alpha
    /// flare; 3.5 s later CallDeath("LabExplode") ends it. No wait hold is used.
    /// </summary>
    IEnumerator LabExplodeCoroutine()
    {
        NPCManager.Instance.SetCameraToTransform(GameObject.Find("LabOrb").transform);
        ScreenFlare sf = FindAnyObjectByType<ScreenFlare>();
        FindObjectOfType<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake>().Shake(1);
        GetPlayerController().SetAnimatorTrigger("Flail");
        GetPlayerController().OverrideWalk(true);
        SFXManager.instance.PlayEnvironmentSFX("Rumble");
        sf.StartScreenFlareNoFade(new Color(0, 1, 0, 0), 0.3f, 3);
        GameObject.Find("GooDestabalize").GetComponent<ParticleSystem>().Play();
        yield return new WaitForSeconds(3);
        GetPlayerController().ForceMove(new Vector2(-1, 0), 1);
        GameObject.Find("GooLabExplosion").GetComponent<ParticleSystem>().Play();
        sf.StartScreenFlareNoFade(new Color(0, 1, 0, 0.3f), 1, 1);
        SFXManager.instance.PlayEnvironmentSFX("HelicopterExplosion");
        yield return new WaitForSeconds(3.5f);
        GetPlayerController().CallDeath("LabExplode");
    }


    /// <summary>
    /// Runs only when entry 2 of NuggetLab has not succeeded; Regis is then placed at the Lab's
    /// right side facing left.
    /// </summary>
    public void StartKillAllNugget()
    {
        if (QuestLog.GetQuestEntryState("NuggetLab", 2) != QuestState.Success)
        {
            ChangeRoom(Room.Lab, new Vector2(2.274f, -0.493f));
            SetDirection(false);
            SetCameraToSelf();
            DelayStartInteract(0.5f, "GoingOn");
        }
    }
    void WalkToCage()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector3(-0.531f, -0.493f), callback: () =>
        {
            environmentDataController.RemoveWait();
        });
    }
    /// <summary>
    /// The target and death message are written before the player is marked dead and the Shoot
    /// trigger is set.
    /// </summary>
    void ShootPlayer(string deathMessage)
    {
        FacePlayer();
        animationEvents.CannonTarget = "Player";
        animationEvents.CannonDeath = deathMessage;
        environmentDataController.SetPlayerState(PlayerState.Dead, false);
        SetAnimatorTrigger("Shoot"); 
    }
    /// <summary>
    /// The shot's target is set to Davey before the trigger.
    /// </summary>
    void ShootDavey()
    {
        environmentDataController.AddWait();
        animationEvents.CannonTarget = "Davey";
        SetAnimatorTrigger("Shoot");
    }

    /// <summary>
    /// The Shoot trigger is delayed by 0.85 s. GetHitBooboo calls RemoveWait, which balances this
    /// AddWait when it follows the shot.
    /// </summary>
    void ShootBooboo()
    {
        environmentDataController.AddWait();
        animationEvents.CannonTarget = "Booboo";
        DelaySetAnimatorTrigger("Shoot", 0.85f);
    }
    /// <summary>
    /// Regis is pushed to (0.937, -0.494) over 0.5 s while stumbling back; BadBooboo is queued and
    /// the wait released.
    /// </summary>
    public void GetHitBooboo()
    {
        SFXManager.instance.PlayEnvironmentSFX("SubtleHit");
        WalkStraightLine(new Vector3(0.937f, -0.494f), 0.5f);
        SetAnimatorTrigger("StumbleBack");
        DelayStartInteract(0.5f, "BadBooboo");
        environmentDataController.RemoveWait();
    }
    void SetDeadForMissile()
    {
        environmentDataController.SetPlayerState(PlayerState.Dead, false);
    }
    void AddShootDavey()
    {
        environmentDataController.AddNextAppleEvent(killDavey);
    }
    /// <summary>
    /// SayHello is skipped once FinalLab2 has succeeded.
    /// </summary>
    public void StartShootDavey()
    {
        if (QuestLog.GetQuestState("FinalLab2") != QuestState.Success)
        {
            DelayStartInteract(0.5f, "SayHello");
        }
    }
    /// <summary>
    /// Timeline: magnet sound, 0.5 s, power-up and particles, 1 s, the arm empties and the gun is
    /// placed at world (1.01, -0.34) and tweened in local space to (1.2, 0.472) over 1 s with
    /// OutBack, 1 s, impact and MyGun. The wait covers all 2.5 s.
    /// </summary>
    IEnumerator LoseGun()
    {
        environmentDataController.AddWait();
        SFXManager.instance.PlayEnvironmentSFX("MagnetSwitch");
        yield return new WaitForSeconds(0.5f);
        SFXManager.instance.PlayEnvironmentSFX("PowerUp");
        GameObject.Find("MagnetParticles").GetComponent<ParticleSystem>().Play();
        yield return new WaitForSeconds(1);
        Transform gunTrans = GameObject.Find("RegisGunLab").transform;
        gunArm.sprite = emptyArmSprite;
        gunTrans.position = new Vector3(1.01f, -0.34f);
        gunTrans.DOLocalMove(new Vector3(1.2f, 0.472f), 1).SetEase(Ease.OutBack);
        yield return new WaitForSeconds(1);
        SFXManager.instance.PlayEnvironmentSFX("GunImpact");
        DelayStartInteract(0.5f, "MyGun");
        environmentDataController.RemoveWait();
    }
    /// <summary>
    /// Regis falls back masked with a sorting override of 1 while the gator moves in chomping;
    /// after 0.5 s the bite plays and the gator falls masked; after 1 s the music fades, Regis is
    /// moved to Y -10, set idle and says Ah, and the wait clears.
    /// </summary>
    IEnumerator FallOffBoard()
    {
        environmentDataController.AddWait();
        SetShadow(false);
        SetAnimatorTrigger("FallBack");
        SetMaskInteraction(true);
        OverrideSortingGroup(1);
        SFXManager.instance.PlayEnvironmentSFX("BasicHit");
        FinalGatorBehavior fg = FindAnyObjectByType<FinalGatorBehavior>();
        fg.SetSortingOrder(1);
        fg.WalkStraightLine(new Vector2(1.338f, -0.466f));
        fg.SetAnimatorBool("Chomping", true);
        yield return new WaitForSeconds(0.5f);
        SFXManager.instance.PlayEnvironmentSFX("GatorBite2");
        fg.SetAnimatorTrigger("FallDown");
        fg.SetShadow(false);
        fg.SetMaskInteraction(true);
        yield return new WaitForSeconds(1);
        SFXManager.instance.FadeOutMusic(0.5f);
        SetPosition(new Vector2(1.515f, -10));
        SetAnimatorTrigger("Idle");
        FireDialogue("Ah");
        environmentDataController.RemoveWait();
    }
    void LandInPit()
    {
        // Two Yoyo loops take the glow to Y -0.866 and back, about 2 s in all.
        GameObject.Find("Lab2HoleGlow").transform.DOLocalMoveY(-0.866f, 1f).SetLoops(2, LoopType.Yoyo);
        FindObjectOfType<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake>().Shake(2);
        GetNPC("Davey").SetPortraitIndex(0);
        GetNPC("Davey").DelayStartInteract(1, "Okay");
        SFXManager.instance.PlayEnvironmentSFX("Thud");
    }
    /// <summary>
    /// Writes Bunny as the target and uses the Swing trigger rather than Shoot; SwatBird uses Swing
    /// without setting a target.
    /// </summary>
    void SmackBunny()
    {
        animationEvents.CannonTarget = "Bunny";
        SetAnimatorTrigger("Swing");
    }
}
