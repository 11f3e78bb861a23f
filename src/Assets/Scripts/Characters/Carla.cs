/*
 * Scripts one NPC's behaviour through the school day, driven by quest states and Lua variables
 * read from the PixelCrushers Dialogue System. OnTimePeriodUpdated chooses the setup for each time
 * period, and the quest initializers branch on how the previous period's quest ended. Most setup
 * is deferred by queuing start events for a room on the environment data controller. Scripted
 * sequences register an AppleEvent through that controller; each has an End method and an
 * EndInactive method, and both release the NPCs the sequence locked in place. Sequences that block
 * other action call AddWait first and RemoveWait in their last callback.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Carla : NPCBehavior
{
    /// <summary>
    /// AppleEvents handed to the environment data controller. Four are queued with
    /// AddNextAppleEvent and endBathroom with AddAppleEvent.
    /// </summary>
    [SerializeField] AppleEvent endTeacherDistract;
    [SerializeField] AppleEvent endBathroom;
    [SerializeField] AppleEvent endDistractApplegate;
    [SerializeField] AppleEvent endCarlaCorner;
    [SerializeField] AppleEvent playgroundFight;

    void WalkOutOfBounds()
    {
        WalkToPoint(new Vector3(0.5f, 0.388f), 0f);
    }

    public override void OnTimePeriodUpdated()
    {
        // The base update runs first so that the shared NPC setup is in place before this
        // period-specific branch changes status or position.
        base.OnTimePeriodUpdated();

        switch (environmentDataController.GetCurrentTime())
        {
            case TimePeriod.SchoolyardTime:
                FindAnyObjectByType<VentOpener>().CheckVents();
                break;

            case TimePeriod.MorningTime:
                // Morning setup depends on how the schoolyard quest ended. See
                // MorningTimeQuestInitializer.
                MorningTimeQuestInitializer(PixelCrushers.DialogueSystem.QuestLog.GetQuestState("CarlaSchoolyard"));
                break;

            case TimePeriod.LunchTime:
                LunchQuestInitializer(PixelCrushers.DialogueSystem.QuestLog.GetQuestState("CarlaMorningTime"));
                // This position is set after LunchQuestInitializer, so it replaces any position
                // that initializer chose.
                if(PixelCrushers.DialogueSystem.QuestLog.GetQuestState("FinalMorningTime") == PixelCrushers.DialogueSystem.QuestState.Active)
                {
                    SetPosition(new Vector2(5f, -0.58f));
                }
                break;

            case TimePeriod.RecessTime:
                // The library start event is queued when CarlaLunch is in any state except Active
                // and Abandoned, for example Success, Failure or Unassigned.
                if (PixelCrushers.DialogueSystem.QuestLog.GetQuestState("CarlaLunch") != PixelCrushers.DialogueSystem.QuestState.Active && PixelCrushers.DialogueSystem.QuestLog.GetQuestState("CarlaLunch") != PixelCrushers.DialogueSystem.QuestState.Abandoned)
                {
                    environmentDataController.AddStartEvent(delegate
                    {
                        // Vent.Cafeteria is read when the Library start event fires, not when it
                        // is queued, so a change made before then still counts.
                        if (PixelCrushers.DialogueSystem.DialogueLua.GetVariable("Vent.Cafeteria").asBool)
                        {
                            DelayStartInteract(0.5f, "StartStudyHall");
                        }
                        else
                        {
                            SetPortraitIndex(2);
                            DelayStartInteract(0.5f, "NoCafeVent");
                        }
                    }, Room.Library, 1);
                }
                else
                {
                    // When CarlaLunch is Active or Abandoned, the playground setup happens only if
                    // DaveyMorningTime is Active. Otherwise nothing is set up for recess.
                    if (PixelCrushers.DialogueSystem.QuestLog.GetQuestState("DaveyMorningTime") == PixelCrushers.DialogueSystem.QuestState.Active)
                    {
                        ChangeRoom(Room.Playground, new Vector2(-1.2f, -0.65f));
                        SetPortraitIndex(2);
                        SetDirection(true);
                        SetLockDirection(true);
                        UpdateNPCStatus("StartPlayground");
                        environmentDataController.AddNextAppleEvent(playgroundFight);
                    }
                }
                break;
        }
    }



    void DistractTeacherSchoolyard()
    {
        // The status changes, the facing locks and the queuing of endTeacherDistract wait until
        // she reaches the spot. The two NPCs are locked with opposite direction values.
        WalkStraightLine(new Vector3(-1.225f, -0.172f), 0f, delegate {
            UpdateNPCStatus("DistractingTeacher");
            GetNPC("Teacher").UpdateNPCStatus("DistractedByCarla");
            SetDirection(true);
            SetLockDirection(true);
            environmentDataController.AddNextAppleEvent(endTeacherDistract);
            GetNPC("Teacher").SetDirection(false);
            GetNPC("Teacher").SetLockDirection(true);
        }, true);
    }

    /// <summary>
    /// Releases the teacher's lock and status before this NPC walks off. The target is the player's
    /// position at the moment of the call, not a moving target.
    /// </summary>
    public void EndTeacherDistract()
    {
        GetNPC("Teacher").SetLockDirection(false);
        GetNPC("Teacher").SetDirection(true);
        GetNPC("Teacher").UpdateNPCStatus("None");

        SetLockDirection(false);
        WalkToPoint(NPCManager.Instance.GetPlayerPosition(), 0f, true, delegate
        {
            FireDialogue("EndDistraction");
        }, true);
    }

    /// <summary>
    /// Left empty. This sequence leaves nothing to restore when it ends inactive.
    /// </summary>
    public void EndTeacherDistractInactive()
    {
    }

    void WalkToWindow()
    {
        // Facing and the "AtWindow" status are applied only on arrival.
        WalkToPoint(new Vector3(2.162f, 0.357f), 0f, true, delegate { SetDirection(false); UpdateNPCStatus("AtWindow"); });
    }


    void EnterBathroom()
    {
        // The move happens instantly through ChangeRoom rather than by walking. The "Pull"
        // animation plays at the new spot.
        ChangeRoom(Room.Bathroom, new Vector2(1.344f, 0.212f));
        SetAnimatorTrigger("Pull");
        SetDirection(false);
        SetLockDirection(true);

        environmentDataController.AddAppleEvent(4, endBathroom, -10);
        // The camera focus and the "StartBathroom" dialogue wait until the Bathroom start event
        // fires.
        environmentDataController.AddStartEvent(delegate {
            SetCameraToSelf();
            FireDialogue("StartBathroom");
        }, Room.Bathroom);
    }

    /// <summary>
    /// Plays the bell, sets the ending status, then starts interaction after one second.
    /// </summary>
    public void EndBathroomSchoolyardTime()
    {
        SFXManager.instance.PlayEnvironmentSFX("Bell", 3);
        UpdateNPCStatus("EndBathroom");
        DelayStartInteract(1.0f);
    }

    public void EndBathroomSchoolyardTimeInactive()
    {
        // Abandoning CarlaSchoolyard here sends MorningTimeQuestInitializer down its Abandoned
        // branch next period, which sets status "AlreadyFailed".
        PixelCrushers.DialogueSystem.QuestLog.SetQuestState("CarlaSchoolyard", PixelCrushers.DialogueSystem.QuestState.Abandoned);
    }

    void MorningTimeQuestInitializer(PixelCrushers.DialogueSystem.QuestState qs)
    {
        // States with no case here, such as Success or Unassigned, get no morning setup.
        switch (qs)
        {
            case PixelCrushers.DialogueSystem.QuestState.Active:
                // The sorting group override and the mask interaction keep her drawn inside the
                // classroom vent mask until OpenClassroomVent undoes both.
                OverrideSortingGroup(-2);
                SetMaskInteractionInsideMask();
                SetPosition(new Vector2(-0.764f, 0.754f));
                UpdateNPCStatus("StartCarlaVent");
                environmentDataController.AddStartEvent(AppearInVent, Room.Classroom, 9);
                break;

            case PixelCrushers.DialogueSystem.QuestState.Failure:
                // Quest entry 1 decides which failure it was: if that entry failed she has
                // "RuinedPlans", otherwise she failed the vent and starts interaction in the
                // classroom.
                if (PixelCrushers.DialogueSystem.QuestLog.GetQuestEntryState("CarlaSchoolyard", 1) == PixelCrushers.DialogueSystem.QuestState.Failure)
                {
                    UpdateNPCStatus("RuinedPlans");
                }
                else
                {
                    UpdateNPCStatus("FailedVent");
                    environmentDataController.AddStartEvent(delegate {
                        DelayStartInteract(1.0f);
                    }, Room.Classroom, 2);
                }
                break;

            case PixelCrushers.DialogueSystem.QuestState.Abandoned:
                UpdateNPCStatus("AlreadyFailed");
                break;
        }
    }

    /// <summary>
    /// The camera bounds override and the vent mask are switched on before she slides from x -0.764
    /// to -1.05 at the same height. The added wait holds play until the slide ends and the
    /// interaction is scheduled.
    /// </summary>
    void AppearInVent()
    {
        EnvironmentManager.Instance.OverrideCameraBoundries(1.575f);
        SetCameraToSelf();
        environmentDataController.AddWait();
        GameObject.Find("ClassroomVentMask").GetComponent<SpriteMask>().enabled = true;
        WalkStraightLine(new Vector2(-1.05f, 0.754f), 1.0f, delegate { 
            DelayStartInteract(0.5f); 
            environmentDataController.RemoveWait(); }
        );
    }

    void DropScrewdriver()
    {
        Transform screwdriver = GameObject.Find("CarlaVentScrewdriver").transform;
        screwdriver.position = new Vector3(-0.968f, 0.777f);
        // The screwdriver flies from the vent to the player's current position over 0.5 s with an
        // InQuad ease. On arrival it goes into the inventory and is moved away to (-1, 3).
        screwdriver.DOMove(NPCManager.Instance.GetPlayerController().transform.position, 0.5f).SetEase(Ease.InQuad).OnComplete(delegate
        {
            FindAnyObjectByType<InventoryBehavior>().GetItem("Screwdriver");
            screwdriver.position = new Vector3(-1f, 3f);
        });
    }

    void OpenClassroomVent()
    {
        // Undoes AppearInVent's rendering changes: sorting group back to 0 and mask interaction
        // off, so she draws normally once outside. The vent sprite switches to index 0.
        SFXManager.instance.PlayEnvironmentSFX("VentOpen", 2);
        UpdateNPCStatus("OpenedVent");
        DelayStartInteract(1.0f);
        GameObject.Find("ClassroomVent").GetComponent<InteractableObjectBehavior>().SetSprite(0);
        OverrideSortingGroup(0);
        SetMaskInteraction(false);
    }


    /// <summary>
    /// Nested callbacks order the climb down. She hops to (-0.927, 0.394). Then the player and she
    /// move at the same time, and she lands at (-0.927, -0.094). Last, the teacher walks over. The
    /// wait is removed only in the teacher's callback, and both shadows stay off while this runs.
    /// </summary>
    void JumpFromVent()
    {
        SetAnimatorBool("OverrideWalk", true);
        SetAnimatorTrigger("Jump");
        SetAnimatorTrigger("Climb");
        SetShadow(false);
        NPCManager.Instance.GetPlayerController().SetShadowEnabled(false);
        environmentDataController.AddWait();
        WalkToPoint(new Vector3(-0.927f, 0.394f), 0.5f, false, delegate
        {
            NPCManager.Instance.GetPlayerController().WalkStraightLine(new Vector2(-0.810f, 0.137f), 2.5f, delegate
            {
                NPCManager.Instance.GetPlayerController().GetOffBeanstalk();
            });

            WalkToPoint(new Vector3(-0.840f, 0.142f), 1.5f, false, delegate {
                SetAnimatorTrigger("Jump");
                WalkToPoint(new Vector3(-0.927f, -0.094f), 0.5f, false, delegate {
                    SetShadow(true);
                    SetDirection(true);
                    SetAnimatorBool("OverrideWalk", false);
                    GetNPC("Teacher").WalkToPoint(new Vector3(0f, -0.3f), 0f, true, delegate { GetNPC("Teacher").DelayStartInteract(1f, "EndJack"); environmentDataController.RemoveWait(); });
                });
            });
        });
    }

    void LunchQuestInitializer(PixelCrushers.DialogueSystem.QuestState qs)
    {
        switch (qs)
        {
            case PixelCrushers.DialogueSystem.QuestState.Failure:
                // Failure parks her at y = 100, far from the room's other positions, until the
                // Cafeteria start event brings her in. An Active state only changes status.
                SetPosition(new Vector2(0f, 100f));
                environmentDataController.AddStartEvent(EnterLunchFailedMorningTime, Room.Cafeteria);
                break;

            case PixelCrushers.DialogueSystem.QuestState.Active:
                UpdateNPCStatus("StartCarlaLunch");
                break;
        }
    }

    void EnterLunchFailedMorningTime()
    {
        StartCoroutine(DelayEnterCafeteria());
    }

    /// <summary>
    /// The wait covers the 1.5 s delay, so nothing else proceeds before she appears at (2.387,
    /// -0.6) and speaks.
    /// </summary>
    IEnumerator DelayEnterCafeteria()
    {
        environmentDataController.AddWait();

        yield return new WaitForSeconds(1.5f);

        SetCameraToSelf();
        SetDirection(false);
        SetPosition(new Vector2(2.387f, -0.6f));
        FireDialogue("FailedVentMorningTime");
        
        environmentDataController.RemoveWait();
    }

    void DistractApplegate()
    {
        // The counter blocker is disabled only when she arrives, while endDistractApplegate is
        // queued at once, not in the callback.
        WalkToPoint(new Vector3(0.41f, -0.371f), 2f, true, delegate {
            GameObject.Find("CafeteriaCounterBlocker2").GetComponent<BoxCollider2D>().enabled = false;

            SetLockDirection(true);
            GetNPC("Applegate_Lunch").SetDirection(false);
            GetNPC("Applegate_Lunch").SetLockDirection(true);

        });

        environmentDataController.AddNextAppleEvent(endDistractApplegate);
    }

    /// <summary>
    /// Re-enables the counter blocker that DistractApplegate switched off. If CarlaLunch has
    /// failed, Env.BehindCounter picks between Applegate's block and her own dialogue. Otherwise
    /// she returns to her start point and the wait ends on arrival.
    /// </summary>
    public void EndDistractApplegate()
    {
        environmentDataController.AddWait();
        GameObject.Find("CafeteriaCounterBlocker2").GetComponent<BoxCollider2D>().enabled = true;
        SetCameraToSelf();
        GetNPC("Applegate_Lunch").UpdateNPCStatus("None");
        GetNPC("Applegate_Lunch").SetLockDirection(false);
        SetLockDirection(false);
        if (PixelCrushers.DialogueSystem.QuestLog.GetQuestState("CarlaLunch") == PixelCrushers.DialogueSystem.QuestState.Failure)
        {
            if(PixelCrushers.DialogueSystem.DialogueLua.GetVariable("Env.BehindCounter").asBool)
            {
                GetNPC("Applegate_Lunch").FireDialogue("OverrideBlock");
                GetNPC("Carla").UpdateNPCStatus("Dude!");
                environmentDataController.RemoveWait();
            }
            else
            {
                SetPortraitIndex(2);
                // The target is the player's position when this runs. The wait lasts until she
                // arrives and the "Dude!" dialogue fires.
                WalkToPoint(NPCManager.Instance.GetPlayerController().transform.position, 0f, true, delegate
                {
                    FireDialogue("Dude!");
                    environmentDataController.RemoveWait();
                }, true);
            }
           
        }
        else
        {
            ReturnToStartPoint(0f, false, delegate { environmentDataController.RemoveWait(); });
            UpdateNPCStatus("Hope");
        }
    }

    /// <summary>
    /// Ends the distraction without camera moves or waits. In a failed lunch, the behind-counter
    /// check is put off to the next Cafeteria start event. She is moved to startPos instantly in
    /// both branches.
    /// </summary>
    public void EndDistractApplegateInactive()
    {
        SetLockDirection(false);
        GetNPC("Applegate_Lunch").UpdateNPCStatus("None");
        GetNPC("Applegate_Lunch").SetLockDirection(false);

        if (PixelCrushers.DialogueSystem.QuestLog.GetQuestState("CarlaLunch") == PixelCrushers.DialogueSystem.QuestState.Failure)
        {
            environmentDataController.AddStartEvent(delegate { StartCoroutine(DelayCounterCheck()); }, Room.Cafeteria);
        }
        else
        {
            UpdateNPCStatus("Hope");
        }


        SetPosition(startPos);
    }

    /// <summary>
    /// Checks Env.BehindCounter 0.5 s after entry, inside a wait. One frame after the branch, the
    /// counter blocker is re-enabled. In the walking branch the wait only ends when she reaches the
    /// player.
    /// </summary>
    IEnumerator DelayCounterCheck()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(0.5f);
        if (PixelCrushers.DialogueSystem.DialogueLua.GetVariable("Env.BehindCounter").asBool)
        {
            

            print("behidn counter");
            GetNPC("Applegate_Lunch").FireDialogue("OverrideBlock");
            GetNPC("Carla").UpdateNPCStatus("AwaitingReturn");
            environmentDataController.RemoveWait();
        }
        else
        {
            WalkToPoint(NPCManager.Instance.GetPlayerController().transform.position, 0f, true, delegate
            {
                print("not behind counter");
                FireDialogue("AwaitingReturn");
                environmentDataController.RemoveWait();
            }, true);
        }

        yield return null;
        GameObject.Find("CafeteriaCounterBlocker2").GetComponent<BoxCollider2D>().enabled = true;
    }

    void StompKey()
    {
        environmentDataController.AddWait();
        // The key ring sprite is shown before the walk, and WaitKeyStomp finishes the sequence and
        // removes this wait.
        GameObject.Find("StompKeyRing").GetComponent<SpriteRenderer>().enabled = true;
        WalkStraightLine(new Vector3(-1.965f, -0.737f), 0.5f, delegate {
            SetAnimatorTrigger("Stomp");
            StartCoroutine(WaitKeyStomp());
        });
    }

    /// <summary>
    /// Timeline from the first stomp: a second stomp at 0.5 s, the key ring is picked up at 1.5 s,
    /// the walk and throw start at 1.75 s, and the status, dialogue and wait release come at 3.25
    /// s. The 1.5 s pause does not wait for the walk or the throw to finish.
    /// </summary>
    IEnumerator WaitKeyStomp()
    {
        yield return new WaitForSeconds(0.5f);
        SetAnimatorTrigger("Stomp");
        yield return new WaitForSeconds(1f);
        HoldObject(GameObject.Find("StompKeyRing").transform);
        yield return new WaitForSeconds(0.25f);
        // When the throw lands, the loose key ring is hidden and the one under Trey is shown.
        WalkStraightLine(new Vector3(-1.905f, -0.737f), 0.5f, delegate { ThrowObject(new Vector3(-2.045f, -0.76f), 0f, delegate { 
            GameObject.Find("StompKeyRing").GetComponent<SpriteRenderer>().enabled = false;
            GameObject.Find("KeyRingUnderTrey").GetComponent<SpriteRenderer>().enabled = true;
        }); });
        yield return new WaitForSeconds(1.5f);
        UpdateNPCStatus("HidKeys");
        FireDialogue();
        environmentDataController.RemoveWait();

    }

    void StartRemoveStevie()
    {
        environmentDataController.AddWait();
        // Stevie's facing, her lock and the interaction wait until she reaches the spot.
        WalkStraightLine(new Vector2(-2.120f, -0.585f), 1.0f, delegate {
            GetNPC("Stevie").SetDirection(true);
            SetLockDirection(true);
            DelayStartInteract(0.5f, "StartRemoveStevie");
            environmentDataController.RemoveWait();
        });
    }

    void TakeCrutch()
    {
        environmentDataController.AddWait();
        
        // The crutch is attached with a small offset and a 28° rotation about z. The pickup
        // callback knocks Stevie down and walks her back to startPos, and the wait lasts until she
        // gets there. The punch trigger is set right after the pickup is registered.
        SetPickupItem(GameObject.Find("StolenCrutch").transform, new Vector2(0.028f, 0f), new Vector3(0f, 0f, 28f), delegate {
            SetLockDirection(false);
            FindObjectOfType<Stevie>().FallDown();
            DelayStartInteract(0.5f);
            WalkStraightLine(startPos, 1f, delegate { environmentDataController.RemoveWait(); }); 
        });
        SetAnimatorTrigger("Punch");
    }


    void GrabBear()
    {
        environmentDataController.AddWait();
        // WaitWalkAway calls AddWait before its first yield, so the coroutine's wait is in place
        // before this RemoveWait runs and the count never reaches zero in between.
        WalkToPoint(new Vector3(-1.623f, -0.85f), 1f, false, delegate {
            HoldObject(GameObject.Find("Bear").transform);
            StartCoroutine(WaitWalkAway());
            environmentDataController.RemoveWait();
        });
        
    }

    IEnumerator WaitWalkAway()
    {
        environmentDataController.AddWait();
        SetCameraToSelf();
        yield return new WaitForSeconds(0.5f);
        // The walk is not awaited. The dialogue and the queuing of endCarlaCorner happen right
        // after the walk starts, and the Applegate_Library lock is applied on arrival.
        WalkToPoint(new Vector3(1.24f, -0.939f), 2f, true, delegate {
            SetDirection(false);
            SetLockDirection(true);
            GetNPC("Applegate_Library").SetDirection(true);
            GetNPC("Applegate_Library").SetLockDirection(true);
            GetNPC("Applegate_Library").UpdateNPCStatus("LookAt");
        });

        FireDialogue("RunningToCorner");
        environmentDataController.RemoveWait();
        environmentDataController.AddNextAppleEvent(endCarlaCorner);
    }

    /// <summary>
    /// Releases Applegate_Library, schedules the "EndCorner" interaction and throws the held object
    /// over 0.25 s with an empty callback.
    /// </summary>
    public void EndCarlaCorner()
    {
        GetNPC("Applegate_Library").SetLockDirection(false);
        GetNPC("Applegate_Library").UpdateNPCStatus("None");
        DelayStartInteract(0.5f, "EndCorner");
        SetCameraToSelf();
        ThrowObject(new Vector3(1.029f, -0.856f), 0.25f, delegate { return; });

    }

    /// <summary>
    /// Puts everyone the corner sequence touched back in place: Monty and Stevie go to their start
    /// positions with opposite facings, and she goes to her start point after throwing the object
    /// at once.
    /// </summary>
    public void EndCarlaCornerInactive()
    {
        GetNPC("Applegate_Library").SetLockDirection(false);
        GetNPC("Applegate_Library").UpdateNPCStatus("None");

        GetNPC("Monty").SetToStartPos();
        GetNPC("Stevie").SetToStartPos();
        GetNPC("Monty").SetLockDirection(false);
        GetNPC("Monty").SetDirection(true);
        GetNPC("Stevie").SetLockDirection(false);
        GetNPC("Stevie").SetDirection(false);

        SetToStartPos();
        ThrowObject(new Vector3(-1.771f, -0.671f), 0f, delegate { return; });
        SetLockDirection(false);

        environmentDataController.AddStartEvent(delegate { 
            // The check runs when the Library start event fires. For example, apple 4 sets
            // "ReturnedEarly" and makes Stevie start "KickOutVent", while apple 5 or above does
            // nothing.
            if(environmentDataController.GetCurrentApple() < 5)
            {
                GetNPC("Carla").UpdateNPCStatus("ReturnedEarly");
                GetNPC("Stevie").DelayStartInteract(0.5f, "KickOutVent"); 
            }
        }, Room.Library);

    }

    public void WalkToPlayerFailedVent()
    {
        SetLockDirection(false);
        SetCameraToSelf();
        // Unlocks her facing, follows her with the camera and walks to the player's current
        // position before the "FailedLibraryVent" interaction.
        WalkToPoint(NPCManager.Instance.GetPlayerPosition(), 0f, true, delegate { DelayStartInteract(0.5f, "FailedLibraryVent"); }, true);

    }

    public void StartPlaygroundFight()
    {
        // Starts the "LastWarning" interaction after half a second.
        DelayStartInteract(0.5f, "LastWarning");
    }

    void WalkToPlaygroundDoor()
    {
        // On arrival she faces one way and gets status "Purple", and Emmy's status changes as
        // well.
        WalkToPoint(new Vector3(-1.991f, -1.087f), 0f, true, delegate { SetDirection(true); UpdateNPCStatus("Purple"); GetNPC("Emmy").UpdateNPCStatus("WantFlowers"); });
    }

    void EnterHallwayFromRecess()
    {
        // The room change happens only after she reaches the Hallway access point, and it places
        // her at (0, 20).
        WalkToAccessPointStraightLine(Room.Hallway, 0f, true, delegate { ChangeRoom(Room.Hallway, new Vector2(0f, 20f)); });
    }

    public override void WalkHomeEndDay(float duration)
    {
        
        // When CarlaStudyHall is in any state except Unassigned or Failure, for example Active or
        // Success, she walks to the end-day point and marks the player's end of day. Otherwise the
        // base walk home runs.
        if(PixelCrushers.DialogueSystem.QuestLog.GetQuestState("CarlaStudyHall") != PixelCrushers.DialogueSystem.QuestState.Unassigned && PixelCrushers.DialogueSystem.QuestLog.GetQuestState("CarlaStudyHall") != PixelCrushers.DialogueSystem.QuestState.Failure)
        {
            WalkToEndDayPoint(duration);
            GetPlayerController().SetEndDay(true);
        }
        else
        {
            base.WalkHomeEndDay(duration);
        }
    }

    /// <summary>
    /// Starts her own 3 s walk home, waits 1 s, unlocks "VentMap" on the end-day panel and then
    /// sends the player home, all inside a wait.
    /// </summary>
    IEnumerator WalkHomeMissionComplete()
    {
        environmentDataController.AddWait();
        base.WalkHomeEndDay(3f);
        yield return new WaitForSeconds(1f);
        FindAnyObjectByType<EndDayPanel>().SetUnlockedItem("VentMap");
        GetPlayerController().WalkHomeEndDay(3f);
        environmentDataController.RemoveWait();
    }

    /// <summary>
    /// Same as WalkHomeMissionComplete, but no item is unlocked.
    /// </summary>
    IEnumerator WalkHomeMissionFail()
    {
        environmentDataController.AddWait();
        base.WalkHomeEndDay(3f);
        yield return new WaitForSeconds(1f);
        GetPlayerController().WalkHomeEndDay(3f);
        environmentDataController.RemoveWait();
    }


}
