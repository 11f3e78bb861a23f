/*
 * Drives Lily through time periods and the cutscene steps of her storylines. OnTimePeriodUpdated
 * picks her room, position and status from quest states; at recess it can queue EnterLab2 as a
 * Lab2 start event. Most step methods start walks on Lily, Nugget or the player and continue the
 * story in the walk callback, usually by starting a named conversation. An environment wait is
 * added before the walk and removed in the callback. LeaveForNurse schedules the returnToCafeteria
 * apple event, which leads to StartReturnToCafeteria or ReturnToCafeteriaInactive.
 */
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class Lily : NPCBehavior
{
    /// <summary>
    /// Played in StabSelf together with the fade of the KetchupStain sprite.
    /// </summary>
    [SerializeField] private ParticleSystem ketchupParticles;
    /// <summary>
    /// Scheduled by LeaveForNurse with arguments 4 and -2.
    /// </summary>
    [SerializeField] private AppleEvent returnToCafeteria;

    /// <summary>
    /// Each case applies only when its quest check passes; otherwise Lily stays where the base
    /// update put her.
    /// </summary>
    public override void OnTimePeriodUpdated()
    {
        base.OnTimePeriodUpdated();
        switch (environmentDataController.GetCurrentTime())
        {
            case TimePeriod.MorningTime:
                {
                    if (QuestLog.GetQuestState("NuggetSchoolyard") == QuestState.Success)
                    {
                        ChangeRoom(Room.EmptyClassroom, new Vector2(1.873f, -0.24f));
                        SetDirection(true);
                        UpdateNPCStatus("Freaked");
                    }
                }
                break;
            case TimePeriod.LunchTime:
                {
                    if (QuestLog.GetQuestEntryState("NuggetMorningTime", 1) == QuestState.Success)
                    {
                        SetDirection(false);
                        ChangeRoom(Room.Cafeteria, new Vector2(2.4f, -0.25f));
                    }
                }
                break;
            case TimePeriod.RecessTime:
                {
                    // The checks run in priority order. If AliceLunch and NuggetLunch both
                    // succeeded, Lily goes to the Alcove, and the Lab2 branch runs only when
                    // neither lunch quest has succeeded.
                    if (QuestLog.GetQuestState("AliceLunch") == QuestState.Success)
                    {
                        ChangeRoom(Room.Alcove, new Vector2(-0.118f, 0.408f));
                        UpdateNPCStatus("WithAlice");
                    }
                    else if (QuestLog.GetQuestState("NuggetLunch") == QuestState.Success)
                    {
                        ChangeRoom(Room.Playground, new Vector2(0.25f, -0.176f));
                    }
                    else if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
                    {
                        ChangeRoom(Room.Lab2, new Vector2(-2.7f, -0.5f));
                        // Queues EnterLab2 to run when Lab2 starts.
                        environmentDataController.AddStartEvent(EnterLab2, Room.Lab2);
                    }
                }
                break;
            case TimePeriod.EndTime:
                {
                    if (QuestLog.GetQuestState("NuggetRecess") == QuestState.Success)
                    {
                        ChangeRoom(Room.Lab, new Vector2(-1.441f, -0.382f));
                        // In the lab Lily gets a shadow, and her facing is set left and locked.
                        SetShadow(true);
                        SetDirection(false);
                        SetLockDirection(true);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// The collider is switched on as the player starts walking. On arrival, "WithNugget" starts
    /// only if NuggetSchoolyard entry 3 is still Active.
    /// </summary>
    void ApproachLily()
    {
        GetPlayerController().WalkStraightLine(new Vector2(0f, 0.16f), del: () =>
        {
            if (QuestLog.GetQuestEntryState("NuggetSchoolyard", 3) == QuestState.Active)
            {
                DelayStartInteract(0.5f, "WithNugget");
            }
        });
        GetPlayerController().SetCollider2D(true);
    }

    void RingBellPlayground()
    {
        SFXManager.instance.PlayEnvironmentSFX("Bell");
        DelayStartInteract(1f, "GetToClass");
    }

    /// <summary>
    /// After walking out, Lily moves to the Playground and queues a start event for that room,
    /// which sets up the camera on the Teacher and places Nugget before "CaughtByLovelett".
    /// </summary>
    void LeaveAlcove()
    {
        WalkStraightLine(new Vector3(-0.013f, -1.457f), callback: () =>
        {
            ChangeRoom(Room.Playground, new Vector2(-1.846f, -0.336f));
            environmentDataController.AddStartEvent(() =>
            {
                SetDirection(false);
                SetLockDirection(true);
                GetNPC("Teacher").SetCameraToSelf();
                GetNPC("Nugget").SetDirection(false);
                GetNPC("Nugget").SetLockDirection(true);
                GetNPC("Nugget").SetPosition(new Vector2(-1.586f, -0.344f));
                DelayStartInteract(0.5f, "CaughtByLovelett");
            }, Room.Playground);
        });
    }

    /// <summary>
    /// Nugget's facing is unlocked before Lily moves to the Library origin.
    /// </summary>
    void GoInside()
    {
        WalkToAccessPoint(Room.Hallway, callback: () =>
        {
            GetNPC("Nugget").SetLockDirection(false);
            ChangeRoom(Room.Library, Vector2.zero);
        });
    }

    /// <summary>
    /// Three walks start together, but only Lily's callback fires "Okay" and releases the wait;
    /// Nugget turns right on arrival, and the player's callback is empty.
    /// </summary>
    void MeetWithNugget()
    {
        environmentDataController.AddWait();

        GetNPC("Nugget").WalkStraightLine(new Vector3(0.8f, -0.44f), callback: () =>
        {
            GetNPC("Nugget").SetDirection(true);
        });

        WalkStraightLine(new Vector3(1.047f, -0.24f), callback: () =>
        {
            FireDialogue("Okay");
            environmentDataController.RemoveWait();
        });

        GetPlayerController().WalkStraightLine(new Vector2(1.3f, -0.44f), del: () =>
        {
        });
    }

    /// <summary>
    /// Takes one wait for each walker, each released in that walker's own callback, so both must
    /// reach the hallway before play resumes.
    /// </summary>
    void LeaveForPlay()
    {
        environmentDataController.AddWait();
        SetLockDirection(false);

        WalkToAccessPoint(Room.Hallway, callback: () =>
        {
            environmentDataController.RemoveWait();
            ChangeRoom(Room.Classroom, new Vector2(1.557f, -0.33f));
        });

        environmentDataController.AddWait();
        GetNPC("Nugget").SetLockDirection(false);
        GetNPC("Nugget").WalkToAccessPoint(Room.Hallway, callback: () =>
        {
            environmentDataController.RemoveWait();
            GetNPC("Nugget").ChangeRoom(Room.Classroom, new Vector2(1.2f, -0.33f));
            GetNPC("Nugget").SetDirection(true);
        });
    }

    void WalkToPlayerNuggetDead()
    {
        environmentDataController.AddWait();
        // The target is the player's position when the walk starts; if the player moves later, the
        // walk does not follow.
        WalkToPoint(GetPlayerController().transform.position, 0, false, () =>
        {
            DelayStartInteract(0.5f, "Glad");
            environmentDataController.RemoveWait();
        }, true);
    }

    /// <summary>
    /// Branches on Lily's current room. From EmptyClassroom or Hallway she is parked at (0, 20)
    /// after walking; from the Schoolyard she only walks to y -1.5.
    /// </summary>
    void LeaveFail()
    {
        environmentDataController.AddWait();

        if (GetMyRoom() == Room.EmptyClassroom)
        {
            WalkToAccessPoint(Room.Hallway, callback: () =>
            {
                SetPosition(new Vector2(0, 20f));
                environmentDataController.RemoveWait();
            });
        }
        else if (GetMyRoom() == Room.Schoolyard)
        {
            WalkToPoint(new Vector3(0.113f, -1.5f), 0, false, () =>
            {
                environmentDataController.RemoveWait();
            });
        }
        else if (GetMyRoom() == Room.Hallway)
        {
            WalkStraightLine(new Vector3(1.785f, -1f), callback: () =>
            {
                SetPosition(new Vector2(0, 20f));
                environmentDataController.RemoveWait();
            });
        }
    }

    void LeaveLunch()
    {
        SetLockDirection(true);
        // On arrival Lily is moved to the Alcove and set dead, and Nugget's status becomes "Sigh".
        WalkStraightLine(new Vector2(2.41f, -0.531f), duration: 1.5f, callback: () =>
        {
            ChangeRoom(Room.Alcove, Vector2.zero);
            SetDead();
            GetNPC("Nugget").UpdateNPCStatus("Sigh");
        });
    }

    void JulietWakeUp()
    {
        // The spotlight follows the body bone found under PlayerRoot; then Lily rises, her
        // portrait is reset to 0 and her facing is locked.
        FindAnyObjectByType<SpotlightBehavior>().SetSpotlightTarget(transform.Find("PlayerRoot/bodyBone/body"));
        SetAnimatorTrigger("UpFromDown");
        SetPortraitIndex(0);
        SetLockDirection(true);
        GetNPC("Nugget").DelayStartInteract(1.5f, "OhDear");
    }

    void KissNugget()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(1.42f, -0.06f), 2f, () =>
        {
            GetNPC("Nugget").DelayStartInteract(2f, "GotAKiss");
            SetAnimatorTrigger("Kiss"); 
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// After the walk, the stab, sound and particles happen at once. Nugget's "MyHeart" starts at 2
    /// s, "Flail" at 1 s, and the stain fades in over 2 s. "Decapitation" comes at 2.5 s. The wait
    /// is released at arrival, before those delayed steps finish.
    /// </summary>
    void StabSelf()
    {
        environmentDataController.AddWait();
        SetLockDirection(false);

        WalkStraightLine(new Vector2(1.68f, -0.12f), 2f, () =>
        {
            SetDirection(false);
            SetAnimatorTrigger("Stab"); 
            SFXManager.instance.PlayEnvironmentSFX("GoreSplat4");          
            SetLockDirection(true);
            SetPortraitIndex(6);
            ketchupParticles.Play();
            GetNPC("Nugget").DelayStartInteract(2f, "MyHeart"); 
            DelaySetAnimatorTrigger("Flail", 1f);
            GameObject.Find("KetchupStain").GetComponent<SpriteRenderer>().DOFade(1f, 2f);
            DelaySetAnimatorTrigger("Decapitation", 2.5f);
            environmentDataController.RemoveWait(); 
        });
    }

    void LeaveForNurse()
    {
        SetLockDirection(false);
        // Overriding the walk animation lets the jump animation play during the 0.5 s hop.
        SetOverrideWalkAnim(true);
        SetAnimatorTrigger("Jump");
        environmentDataController.AddWait();

        WalkStraightLine(new Vector3(1.729f, -0.414f), 0.5f, () =>
        {
            // Scheduled at the end of the hop, before Lily walks on to the hallway and into the
            // NurseOffice.
            environmentDataController.AddAppleEvent(4, returnToCafeteria, -2);
            OverrideSortingGroup(0);
            SetOverrideWalkAnim(false);
            WalkToAccessPoint(Room.Hallway, 1f, false, () =>
            {
                ChangeRoom(Room.NurseOffice, Vector2.zero);
                environmentDataController.RemoveWait();
            });
        });
    }

    /// <summary>
    /// While NuggetLunch is Active, only Nugget reacts, with portrait 12 and "Cold". Otherwise Lily
    /// re-enters the Cafeteria from the Hallway: on Success she starts "NuggetAlive", and any other
    /// state gives "NuggetDead" with portrait 10.
    /// </summary>
    public void StartReturnToCafeteria()
    {
        if (QuestLog.GetQuestState("NuggetLunch") == QuestState.Active)
        {
            GetNPC("Nugget").SetPortraitIndex(12);
            GetNPC("Nugget").DelayStartInteract(0.5f, "Cold");
        }
        else
        {
            SetDirection(false);
            SetLockDirection(true);
            EnterRoomFromAccessPoint(Room.Cafeteria, Room.Hallway);
            if (QuestLog.GetQuestState("NuggetLunch") == QuestState.Success)
            {
                DelayStartInteract(0.5f, "NuggetAlive");
            }
            else
            {
                EnterRoomFromAccessPoint(Room.Cafeteria, Room.Hallway);
                DelayStartInteract(0.5f, "NuggetDead");
                SetPortraitIndex(10);
            }
        }
    }

    /// <summary>
    /// Setting NuggetLunch to Failure means a later StartReturnToCafeteria takes the "NuggetDead"
    /// branch.
    /// </summary>
    public void ReturnToCafeteriaInactive()
    {
        GetNPC("Nugget").SetDead(true);
        QuestLog.SetQuestState("NuggetLunch", QuestState.Failure);
    }

    /// <summary>
    /// Uses the same spot as WalkToNuggetAlive and differs only in the conversation started,
    /// "Sorry" here and "Worried" there.
    /// </summary>
    void WalkToNuggetDead()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector3(1.568f, -0.378f), callback: () =>
        {
            SetLockDirection(true);
            DelayStartInteract(0.5f, "Sorry");
            environmentDataController.RemoveWait();
        });
    }

    void WalkToNuggetAlive()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector3(1.568f, -0.378f), callback: () =>
        {
            SetLockDirection(true);
            DelayStartInteract(0.5f, "Worried");
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Unlocks Lily's facing, then moves her to the Playground origin after a straight walk to the
    /// Hallway.
    /// </summary>
    void LeaveForPlayground()
    {
        SetLockDirection(false);

        WalkToAccessPointStraightLine(Room.Hallway, callback: () =>
        {
            ChangeRoom(Room.Playground, Vector2.zero);
        });
    }

    void WalkToCave()
    {
        SFXManager.instance.PlayEnvironmentSFX("Bell");
        // A plain walk with no callback, so nothing follows it from here.
        WalkToPoint(new Vector3(-0.947f, -0.394f), 0f, true, null, false);
    }

    /// <summary>
    /// Two walks are chained: the second is a 0.5 s jump, and the wait lasts until it ends and
    /// "WhatNow" is queued.
    /// </summary>
    void JumpIntoGator()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector3(-1.612f, -0.22f), callback: () =>
        {
            SetOverrideWalkAnim(true);
            SetAnimatorTrigger("Jump");
            WalkStraightLine(new Vector3(-1.846f, -0.221f), 0.5f, () =>
            {
                GetNPC("Nugget").DelayStartInteract(0.5f, "WhatNow");
                environmentDataController.RemoveWait();
            });
        });
    }

    /// <summary>
    /// This method's own wait is released at once, not when the walks end. The second leg starts
    /// inside the first walk's callback. DelayPlayerWalkOff keeps its own wait for 1 s before the
    /// player walks home.
    /// </summary>
    void EndDayRC()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(0.567f, -0.652f), callback: () =>
        {
            WalkStraightLine(new Vector2(0.403f, -1.474f));
        });
        // Removes the "DefaultEndEvent" apple event with argument 4.
        environmentDataController.RemoveAppleEvent("DefaultEndEvent", 4);
        StartCoroutine(DelayPlayerWalkOff());
        environmentDataController.RemoveWait();
    }

    System.Collections.IEnumerator DelayPlayerWalkOff()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(1f);
        GetPlayerController().WalkHomeEndDayLinda();
        environmentDataController.RemoveWait();
    }

    void LeaveTreeFinal()
    {
        EnterRoomFromAccessPoint(Room.Playground, Room.Alcove);
        // The player turns to face Lily as she enters the Playground from the Alcove.
        GetPlayerController().FaceNPC("Lily");
        SetDirection(false);
    }

    /// <summary>
    /// Lily and Nugget start walking in the same call, with no wait and no callback.
    /// </summary>
    void ApproachDad()
    {
        SetLockDirection(true);
        WalkStraightLine(new Vector2(2f, -0.373f));
        GetNPC("Nugget").WalkStraightLine(new Vector2(1.838f, -0.546f));
    }

    void GoToFinalDoor()
    {
        WalkStraightLine(new Vector2(2.23f, -0.4f));
        GetNPC("Nugget").WalkStraightLine(new Vector2(2.234f, -0.7f));
        // Lily's facing is unlocked only after her walk has started.
        SetLockDirection(false);
    }

    void EnterLab2()
    {
        environmentDataController.AddWait();
        // So there's an issue where the boundaries are a bit behind, so little Linda's not allowed to be at the farthest back layer. This overrides that to let her walk there.
        EnvironmentManager.Instance.OverrideBottomBoundaries(-1.2f);
        // Everyone walks for 3 s with staggered starts: the player at once, Lily after 0.25 s,
        // Nugget 0.5 s, the bunny 0.75 s and the goo dog 1 s.
        GetPlayerController().WalkStraightLine(new Vector2(-1.1f, -0.5f), 3f);
        GetPlayerController().SetLockDirection(true);
        SetWalkDelay(0.25f);
        WalkStraightLine(new Vector3(-1.25f, -0.35f), 3f, callback: () =>
        {
            DelayStartInteract(0.5f, "SoDark");
            // When Lily arrives, the left lab door is shown with the lockdown sound before the
            // wait is released.
            GameObject.Find("LabDoorLeft").GetComponent<SpriteRenderer>().enabled = true;
            SFXManager.instance.PlayEnvironmentSFX("LockdownClassroomDoor");
            environmentDataController.RemoveWait();
        });
        GetNPC("Nugget").SetWalkDelay(0.5f);
        GetNPC("Nugget").WalkStraightLine(new Vector3(-1.25f, -0.65f), 3f);
        FinalBunnyBehavior finalBunny = GameObject.Find("FinalBunnyLab2").GetComponent<FinalBunnyBehavior>();
        finalBunny.SetWalkDelay(0.75f);
        finalBunny.WalkStraightLine(new Vector2(-1.627f, -0.633f), 3f);
        FinalGooDogBehavior finalGooDog = GameObject.Find("FinalGooDogLab2").GetComponent<FinalGooDogBehavior>();
        finalGooDog.SetWalkDelay(1f);
        finalGooDog.WalkStraightLine(new Vector2(-1.685f, -0.36f), 3f);
        // Removed with no argument, unlike the call in EndDayRC.
        environmentDataController.RemoveAppleEvent("DefaultEndEvent");
    }

    System.Collections.IEnumerator TurnOnLabLights()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(1f);
        // The lights come on by moving the dark gradient to y 20, 1 s after the start; Regis then
        // starts "Lab2Start".
        GameObject.Find("Lab2DarkGradient").transform.position = new Vector3(0, 20f);
        SFXManager.instance.PlayEnvironmentSFX("SpotLightStart");
        GetNPC("Regis").DelayStartInteract(1f, "Lab2Start");
        environmentDataController.RemoveWait();
    }

    System.Collections.IEnumerator AnimalSounds()
    {
        // "WantToHelp" is scheduled at 3 s, after the three sounds that play at 0.5 s, 1 s and 1.5
        // s.
        DelayStartInteract(3f, "WantToHelp");
        yield return new WaitForSeconds(0.5f);
        SFXManager.instance.PlayEnvironmentSFX("Bird");
        yield return new WaitForSeconds(0.5f);
        SFXManager.instance.PlayEnvironmentSFX("DogBark");
        yield return new WaitForSeconds(0.5f);
        SFXManager.instance.PlayEnvironmentSFX("RabbitDeath");
    }
}
