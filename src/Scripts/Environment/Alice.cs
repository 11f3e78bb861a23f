/*
 * Runs the scripted scenes for one character across a school day. OnTimePeriodUpdated places the
 * character at the start of each time period, based on quest states. The smaller methods each
 * stage one beat: they walk characters, switch rooms, play sounds, particles and DOTween
 * animations, then hand on to the next conversation through DelayStartInteract or FireDialogue.
 * Most scenes call environmentDataController.AddWait before moving and a matching RemoveWait in
 * the last callback or coroutine step, so each pair must stay balanced on every path. Other actors
 * are reached through GetNPC, GetPlayerController and scene lookups by GameObject name, so those
 * objects must exist when a step runs.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using DG.Tweening;
using System.Collections;
using UnityEngine.Events;

public class Alice : NPCBehavior
{
    /// <summary>
    /// Inspector-assigned events that AddHomeworkCheck, DropIntoLab and GoToPrincipal pass to
    /// environmentDataController.AddAppleEvent with slot numbers 4, 1 and 3.
    /// </summary>
    [SerializeField]
    private AppleEvent homeworkCheck;
    [SerializeField]
    private AppleEvent turnIntoMonster;
    [SerializeField]
    private AppleEvent labWarning;
    /// <summary>
    /// Both particle systems are played together only by GetHitWithWateringCan.
    /// </summary>
    [SerializeField]
    private ParticleSystem headExplosion;
    [SerializeField]
    private ParticleSystem headStream;
    /// <summary>
    /// The base update runs first, then this method adds placement for two periods. Any other
    /// period keeps only the base behaviour. At lunch, AliceMorningTime is checked before
    /// FinalMorningTime, so if both quests succeeded the cafeteria intercept wins and the office
    /// branch is skipped. If neither succeeded, only the portrait changes.
    /// </summary>
    public override void OnTimePeriodUpdated()
    {
        base.OnTimePeriodUpdated();
        switch(environmentDataController.GetCurrentTime())
        {
            case TimePeriod.LunchTime:
                SetPortraitIndex(0);
                if (QuestLog.GetQuestState("AliceMorningTime") == QuestState.Success)
                {
                    SetPosition(new Vector3(1.844f, -0.466f));
                    SetDirection(true);
                    // The interaction is queued as a start event for the Cafeteria rather than
                    // started now, so "InterceptLunch" begins 0.5 s after that room's start events
                    // run.
                    environmentDataController.AddStartEvent(() => DelayStartInteract(0.5f, "InterceptLunch"), Room.Cafeteria, 0);
                }
                else if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
                {
                    ChangeRoom(Room.Office, new Vector2(-1.388f, -0.088f));
                    environmentDataController.AddStartEvent(() => DelayStartInteract(0.5f, "Looking"), Room.Office, 0);
                }
                break;
            case TimePeriod.RecessTime:
                // Recess placement depends only on AliceLunch. Without that success the character
                // keeps whatever room and position it already has.
                if (QuestLog.GetQuestState("AliceLunch") == QuestState.Success)
                {
                    ChangeRoom(Room.Alcove, new Vector2(0.118f, 0.408f));
                    SetDirection(false);
                }
                break;
        }
    }
    /// <summary>
    /// Walks to wherever Austin stands at the moment of the call. The position is read once, so
    /// Austin moving afterwards does not change the target. The callback locks facing and turns
    /// Austin the other way so the two face each other, then releases the wait.
    /// </summary>
    private void WalkToAustin()
    {
        environmentDataController.AddWait();
        WalkToPoint(GetNPC("Austin").transform.position, 0.0f, false, () => 
        {
            SetLockDirection(true);
            DelayStartInteract(0.5f, "HeyAustin");
            GetNPC("Austin").SetDirection(true);
            environmentDataController.RemoveWait();
        }, true);
    }
    /// <summary>
    /// The walk happens on every call, but the camera follow and the "StartHouse" conversation both
    /// need AliceSchoolyard to have succeeded. Otherwise the character just walks over, turns and
    /// locks direction silently.
    /// </summary>
    public void WalkToDollHouse()
    {
        environmentDataController.AddWait();
        if(QuestLog.GetQuestState("AliceSchoolyard") == QuestState.Success)
            SetCameraToSelf();
        WalkStraightLine(new Vector3(-2.06f, -0.935f), duration: 0.0f, () =>
        {
            SetDirection(true);
            SetLockDirection(true);
            if (QuestLog.GetQuestState("AliceSchoolyard") == QuestState.Success)
                DelayStartInteract(0.5f, "StartHouse");
            environmentDataController.RemoveWait();
        }, false, false);
    }

    private void WalkToToyChest()
    {

    }

    public void AddHomeworkCheck()
    {
        // The third argument, -1, differs from the two-argument AddAppleEvent calls elsewhere in
        // this class.
        environmentDataController.AddAppleEvent(4, homeworkCheck, -1);
    }

    public void HomeworkCheck()
    {
        DelayStartInteract(0.5f, "FinishedHomework");
    }

    /// <summary>
    /// Lines up three characters and the player along y = -0.3. Cindy's walk starts first, and each
    /// later walk receives her GetLatestDuration as its second argument, so their timing follows
    /// hers. Her WalkToPoint must stay before those reads. Only the player's walk carries the
    /// callback that opens "CheckHomework" and releases the wait.
    /// </summary>
    private void WalkToGradePaper()
    {
        environmentDataController.AddWait();
        GetNPC("Cindy").WalkToPoint(new Vector3(1.5f, -0.3f), 0.0f, false);
        GetNPC("Austin").WalkToPoint(new Vector3(1.1f, -0.3f), GetNPC("Cindy").GetLatestDuration(), false);
        WalkToPoint(new Vector3(1.3f, -0.3f), GetNPC("Cindy").GetLatestDuration());
        GetPlayerController().WalkToPoint(new Vector3(1.7f, -0.3f), GetNPC("Cindy").GetLatestDuration(), () =>
        {
            FireDialogue("CheckHomework");
            GetPlayerController().SetDirection(false);
            GetNPC("Cindy").SetDirection(false);
            environmentDataController.RemoveWait();
        }, false);
    }

    private void RingBellHomework()
    {
        SFXManager.instance.PlayEnvironmentSFX("Bell");
        // The 1 s delay lets the bell play before "FigureOut" begins.
        DelayStartInteract(1.0f, "FigureOut");
    }

    private void SetWateringCanOnHit()
    {
        // Registers GetHitWithWateringCan as the reaction to the next hit. Nothing in this class
        // registers it any other way.
        SetOnGetHit(GetHitWithWateringCan);
    }

    private void GetHitWithWateringCan()
    {
        headExplosion.Play();
        headStream.Play();
        SetPortraitIndex(4);
        // HouseGoo is found by name on each hit and snapped to its start point, so a repeat hit
        // replays the same motion: (-2.043, -0.816) to (-1.922, -0.714), an offset of about
        // (0.121, 0.102) over 0.25 s at linear speed. The splat sound plays only when the tween
        // completes.
        Transform houseGoo = GameObject.Find("HouseGoo").transform;
        houseGoo.position = new Vector3(-2.043f, -0.816f);
        houseGoo.DOMove(new Vector3(-1.922f, -0.714f), 0.25f).SetEase(Ease.Linear).OnComplete(()=>
        { SFXManager.instance.PlayEnvironmentSFX("GoreSplat4", 4);
        });
    }

    /// <summary>
    /// After reaching the hallway access point, the character is parked in the Lab room. Cindy
    /// comments on the departure, and SetDead is called with no argument.
    /// </summary>
    private void LeaveClass()
    {
        environmentDataController.AddWait();
        WalkToAccessPoint(Room.Hallway, 0.0f, false, () => 
        {
            ChangeRoom(Room.Lab, Vector3.zero);
            GetNPC("Cindy").FireDialogue("AliceLeft");
            environmentDataController.RemoveWait();
            SetDead();
        });
    }

    private void RunToAustin()
    {
        environmentDataController.AddWait();
        SetPortraitIndex(6);
        SetCameraToSelf();
        WalkToPoint(new Vector3(-2.182f, -0.3f), 0.0f, false, () =>
        {
            SetDirection(true);
            environmentDataController.RemoveWait();
        }, false);
    }

    private void LeaveLunch()
    {
        environmentDataController.AddWait();
        SetCameraToSelf();
        WalkToAccessPoint(Room.Hallway, 0.0f, false, () =>
        {
            LeaveLunchInactive();
            environmentDataController.RemoveWait();
        });
    }
    /// <summary>
    /// Public so the same end state can be applied without walking. LeaveLunch reaches it after its
    /// walk. The character is marked dead, moved to y = 10 and placed in the Lab, and Regis is
    /// moved to the Lab origin with it.
    /// </summary>
    public void LeaveLunchInactive()
    {
        SetDead(true);
        SetPosition(new Vector2(0.0f, 10.0f));
        ChangeRoom(Room.Lab, Vector2.zero);
        GetNPC("Regis").ChangeRoom(Room.Lab, new Vector2(0.0f, 0.0f));
    }

    /// <summary>
    /// Unlike the other exits, this one takes no wait. The callback places the character at the
    /// hallway door at (1.42, -0.05), locks it facing right and sets status "AtScippioDoor".
    /// </summary>
    private void EscapeLunch()
    {
        WalkToAccessPoint(Room.Hallway, 0.0f, false, () => 
        {
            ChangeRoom(Room.Hallway, new Vector2(1.42f, -0.05f));
            SetDirection(true);
            SetLockDirection(true);
            UpdateNPCStatus("AtScippioDoor");
        });
    }
    private void UnlockDoor()
    {
        // Removes the pending "EndLunchDistractionAustin" event from slot 0 before the unlock
        // sound and the follow-up conversation.
        environmentDataController.RemoveAppleEvent("EndLunchDistractionAustin", 0);
        SFXManager.instance.PlayEnvironmentSFX("DoorUnlock");
        DelayStartInteract(1.0f, "DoorUnlocked");
    }

    private void EnterScippioRoom()
    {
        // All placement runs inside the room-change callback. Scippio, this character and the
        // player are positioned there, and "StartScippio" is queued as an EmptyClassroom start
        // event so it begins after entering.
        EnvironmentManager.Instance.ChangeRoom(Room.EmptyClassroom, () =>
        {
            GetNPC("Scippio").SetPosition(new Vector2(0.35f, -0.6f));
            ChangeRoom(Room.EmptyClassroom, new Vector2(-0.2f, -0.625f));
            GetPlayerController().SetPosition(new Vector2(-0.35f, -0.625f));
            environmentDataController.AddStartEvent(() => DelayStartInteract(0.5f, "StartScippio"), Room.EmptyClassroom, 0);
        }, false);
    }
    /// <summary>
    /// Two 1 s straight-line legs: out to x = 0.15, then back to x = -0.2. The wait is released as
    /// soon as the first leg ends, right after the return leg starts, so the return and the final
    /// direction lock run with no wait held.
    /// </summary>
    private void GiveWhiskey()
    {
        SetLockDirection(false);
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(0.15f, -0.625f), 1.0f, () =>
        {
            WalkStraightLine(new Vector2(-0.2f, -0.625f), 1.0f, () =>
            {
                SetDirection(true);
                SetLockDirection(true);
            }, false, false);
            environmentDataController.RemoveWait();
        }, false, false);
    }

    private void DrinkWhiskey()
    {
        GetNPC("Scippio").SetPortraitIndex(2);
        // ScippioZParticles is started here and stopped in LeaveEC, which also resets Scippio's
        // portrait from 2 back to 0.
        GameObject.Find("ScippioZParticles").GetComponent<ParticleSystem>().Play();
        DelayStartInteract(2.0f, "Passout");
    }

    private void LeaveEC()
    {
        SetLockDirection(false);
        WalkToAccessPoint(Room.Hallway, 0.0f, true, () =>
        {
            // startPos is an inherited field, so the character lands wherever its starting
            // position was set.
            ChangeRoom(Room.Cafeteria, startPos);
            UpdateNPCStatus("ScippioPassedOut");
            GetNPC("Scippio").DelayStartInteract(0.5f, "OhGod");
            GameObject.Find("ScippioZParticles").GetComponent<ParticleSystem>().Stop();
            GetNPC("Scippio").SetPortraitIndex(0);
        });
    }

    private void EnterHallwayPhoneCall()
    {
        // Branches on quest state and player position. When AliceLunch is active and the player
        // stands left of x = -0.45 (for example x = -0.6), the character walks to the player and
        // opens "EnterOfficeSorter". In every other case, including the player at exactly -0.45 or
        // the quest not active, it heads for the office ending.
        EnterRoomFromAccessPoint(Room.Hallway, Room.Cafeteria);
        if(QuestLog.GetQuestState("AliceLunch") == QuestState.Active)
        {
            if(GetPlayerController().transform.position.x < -0.45f)
            {
                environmentDataController.AddWait();
                WalkToPoint(GetPlayerController().transform.position, 0.0f, false, () =>
                {
                    FireDialogue("EnterOfficeSorter");
                    environmentDataController.RemoveWait();
                }, true);
            }
            else
            {
                WalkToOfficeDeathHallway();
            }
        }
        else
        {
            WalkToOfficeDeathHallway();
        }
    }

    private void HideInTreeHallway()
    {
        environmentDataController.AddWait();
        WalkToAccessPoint(Room.Playground, 0.0f, false, () =>
        {
            // Looks up the single BoobooBehavior by type after the character leaves for the
            // playground, and has it enter the hallway.
            GameObject.FindAnyObjectByType<BoobooBehavior>().EnterHallwayToKill();
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// The character is parked out of view at y = 20 in the Office and marked dead. The closing
    /// sound comes 1 s later: "DogHowl" when the dialogue variable Env.CutBlueWire is true, "Thud"
    /// otherwise.
    /// </summary>
    private void WalkToOfficeDeathHallway()
    {
        environmentDataController.AddWait();
        WalkToAccessPoint(Room.Office, 0.0f, false, () =>
        {
            ChangeRoom(Room.Office, new Vector2(0.0f, 20.0f));
            SetDead(true);
            // StartCoroutine runs DelayRegisLeave up to its first yield right away, so its own
            // AddWait is taken before the RemoveWait on the next line. Some wait stays held
            // through the whole handover.
            StartCoroutine(DelayRegisLeave());
            environmentDataController.RemoveWait();
            if (DialogueLua.GetVariable("Env.CutBlueWire").asBool)
                SFXManager.instance.DelayEnvironmentSFX("DogHowl", 1.0f);
            else
                SFXManager.instance.DelayEnvironmentSFX("Thud", 1.0f);
        });
    }

    /// <summary>
    /// Holds a wait of its own for the 2.5 s pause and for Regis's walk from the hallway side of
    /// the Office to the playground access point. Regis is then moved to the Lab origin and the
    /// wait is released.
    /// </summary>
    private IEnumerator DelayRegisLeave()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(2.5f);
        GetNPC("Regis").EnterRoomFromAccessPoint(Room.Hallway, Room.Office);
        GetNPC("Regis").WalkToAccessPointStraightLine(Room.Playground, 0f, false, () =>
        {
            GetNPC("Regis").ChangeRoom(Room.Lab, Vector2.zero);
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Clears both animator bools before the Idle trigger, so neither stays set after the attack.
    /// </summary>
    private void GetUpFromAttack()
    {
        SetAnimatorBool("Crawling", false);
        SetAnimatorBool("OverrideWalk", false);
        SetAnimatorTrigger("Idle");
    }

    private void EscapeOffice()
    {
        SetLockDirection(false);
        environmentDataController.AddWait();
        WalkToAccessPoint(Room.Hallway, 0.0f, false, () =>
        {
            // Reverses the dead flag from WalkToOfficeDeathHallway. The camera moves to Regis, who
            // starts "GetAway" while the character sits at the Alcove origin.
            SetDead(false);
            GetNPC("Regis").SetCameraToSelf();
            ChangeRoom(Room.Alcove, Vector2.zero);
            GetNPC("Regis").DelayStartInteract(0.5f, "GetAway");
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Timeline from the call: blood particles and the first splat at 0 s, the second splat at 0.75
    /// s, the third splat at 1.5 s as the office trail finishes fading in, the cage door starting a
    /// 2 s slide at 2.0 s, and Regis's "TakesCare" at 2.5 s, while the door is still moving.
    /// </summary>
    private IEnumerator FireCageBlood()
    {
        GameObject.Find("AliceBoobooBlood").GetComponent<ParticleSystem>().Play();
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat1");
        SFXManager.instance.DelayEnvironmentSFX("GoreSplat2", 0.75f);
        SFXManager.instance.DelayEnvironmentSFX("GoreSplat1", 1.5f);
        GameObject.Find("AliceBloodTrailOffice").GetComponent<SpriteRenderer>().DOFade(1.0f, 1.5f);
        GetNPC("Regis").DelayStartInteract(2.5f, "TakesCare");
        yield return new WaitForSeconds(2.0f);
        GameObject.Find("DogCageDoor").transform.DOLocalMoveY(-0.264f, 2.0f);
    }
    /// <summary>
    /// The volley only fires when AliceLunch has succeeded. Otherwise the call does nothing.
    /// </summary>
    private void FireBallista()
    {
        if(QuestLog.GetQuestState("AliceLunch") == QuestState.Success)
            StartCoroutine(FireAtBooboo());
    }

    /// <summary>
    /// A timed sequence of about 5.25 s under one wait: 0.5 s pause, a 0.25 s bolt flight, 2.0 s
    /// after the hit, 1.5 s while Booboo walks, then 1.0 s after Nugget starts moving. The bolt is
    /// moved to y = 100 after the hit, out of view. The wait is released only after Booboo's bark
    /// trigger and BiteLoop are set.
    /// </summary>
    private IEnumerator FireAtBooboo()
    {
        environmentDataController.AddWait();
        BoobooBehavior bb = GameObject.FindAnyObjectByType<BoobooBehavior>();
        yield return new WaitForSeconds(0.5f);
        SFXManager.instance.PlayEnvironmentSFX("BallistaFire");
        Transform bolt = GameObject.Find("BallistaBolt").transform;
        bolt.DOLocalMove(new Vector3(1.634f, -0.092f), 0.25f);
        yield return new WaitForSeconds(0.25f);
        SFXManager.instance.PlayEnvironmentSFX("BallistaHit");
        bolt.transform.position = new Vector3(0.0f, 100.0f, 0.0f);
        bb.GetShot();
        yield return new WaitForSeconds(2.0f);
        bb.WalkStraightLine(new Vector2(0.373f, -0.256f), 2.0f, null);
        yield return new WaitForSeconds(1.5f);
        GetNPC("Nugget").FireDialogue("GooPuppy");
        GetNPC("Nugget").WalkStraightLine(new Vector3(-0.6f, -0.39f), 1.0f, null, false, false);
        yield return new WaitForSeconds(1.0f);
        bb.SetAnimatorTrigger("Bark");
        bb.SetAnimatorBool("BiteLoop", true);
        environmentDataController.RemoveWait();
    }

    private void LeaveAlcove()
    {
        environmentDataController.AddWait();
        // The 1 s walk delay is set before the walk that follows, to affect it. The callback
        // regroups this character, Austin and Davey on the playground at roughly y = 0.33 and sets
        // all three statuses.
        SetWalkDelay(1.0f);
        WalkStraightLine(new Vector2(-0.013f, -1.457f), duration: 0.0f, () =>
        {
            ChangeRoom(Room.Playground, new Vector2(0.41f, 0.328f));
            GetNPC("Austin").SetPosition(new Vector2(0.214f, 0.328f));
            GetNPC("Davey").SetPosition(new Vector2(-0.044f, 0.323f));
            GetNPC("Davey").UpdateNPCStatus("MaidenReturned");
            UpdateNPCStatus("WeCan");
            GetNPC("Austin").UpdateNPCStatus("GoingWith");
            environmentDataController.RemoveWait();
        }, false, false);
    }

    private void ActivateSlide()
    {
        // Checks entry 4 of AliceRecess rather than the whole quest. If that entry succeeded, the
        // bell rings and "Hurry" plays instead of the slide. Otherwise only the player goes down.
        if (QuestLog.GetQuestEntryState("AliceRecess", 4) == QuestState.Success)
        {
            SFXManager.instance.PlayEnvironmentSFX("Bell");
            DelayStartInteract(1.5f, "Hurry");
        }
        else
        {
            GetPlayerController().GoDownSlide();
        }
    }

    /// <summary>
    /// Staggers two riders after the player: this character with a 1 s walk delay, Austin with 2 s.
    /// Each reaches the top, switches to the sitting animation with mask interaction on, and moves
    /// 0.3 along x. Only Austin's callback releases the wait, and it first starts DelayAustinSlide,
    /// whose AddWait runs immediately, so a wait is held until Austin lands.
    /// </summary>
    private void GoDownSlide()
    {
        GetPlayerController().GoDownSlide();
        SetWalkDelay(1.0f);
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(0.606f, 0.471f), 0.25f, () => 
        {
            SetDirection(true);
            SetAnimatorBool("OverrideWalk", true);
            SetAnimatorTrigger("Sit");
            SetMaskInteraction(true);
            WalkStraightLine(new Vector2(0.906f, 0.441f), duration: 0.5f, null, false, false);
        }, false, false);
        NPCBehavior austin = GetNPC("Austin");
        austin.SetWalkDelay(2.0f);
        austin.WalkStraightLine(new Vector2(0.606f, 0.471f), 0.25f, () =>
        {
            austin.SetDirection(true);
            austin.SetAnimatorBool("OverrideWalk", true);
            austin.SetAnimatorTrigger("Sit");
            austin.SetMaskInteraction(true);
            austin.WalkStraightLine(new Vector2(0.906f, 0.441f), duration: 0.5f, null, false, false);
            StartCoroutine(DelayAustinSlide(austin));
            environmentDataController.RemoveWait();
        }, false, false);
    }

    /// <summary>
    /// After 2 s, Austin is teleported to the slide exit at (0.766, -0.064) and walks off. After 2
    /// more seconds, the walk override and mask are cleared and "WhatGives" starts.
    /// </summary>
    private IEnumerator DelayAustinSlide(NPCBehavior austin)
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(2.0f);
        austin.SetPosition(new Vector2(0.766f, -0.064f));
        austin.WalkStraightLine(new Vector2(1.038f, -0.29f), duration: 0.5f, null, false, false);
        yield return new WaitForSeconds(2.0f);
        austin.SetAnimatorBool("OverrideWalk", false);
        austin.SetAnimatorTrigger("Idle");
        austin.SetMaskInteraction(false);
        austin.DelayStartInteract(0.5f, "WhatGives");
        environmentDataController.RemoveWait();
    }

    private void DropIntoLab()
    {
        // Sorting is overridden to -8 before the room change so the fall into the Lab is drawn
        // behind. The walk to y = -0.069 over 0.5 s plays the drop. Its callback queues
        // turnIntoMonster in slot 1 and schedules Idle at 0.5 s and Flail at 1.0 s.
        OverrideSortingGroup(-8);
        ChangeRoom(Room.Lab, new Vector2(-0.528f, 0.321f));
        environmentDataController.AddWait();
        SetDirection(true);
        SetMaskInteraction(true);
        SetAnimatorTrigger("FallDown");
        SetAnimatorBool("OverrideWalk", true);
        WalkStraightLine(new Vector2(-0.528f, -0.069f), duration: 0.5f, () =>
        {
            environmentDataController.AddAppleEvent(1, turnIntoMonster);
            SetAnimatorBool("OverrideWalk", false);
            DelaySetAnimatorTrigger("Idle", 0.5f);
            DelaySetAnimatorTrigger("Flail", 1.0f);
            SetMaskInteraction(false);
            environmentDataController.RemoveWait();
        }, false, false);
    }
    public void StartElectrocute()
    {
        // Skipped once entry 2 of AliceLab has succeeded, so the electrocution conversation is
        // offered only before that point.
        if (QuestLog.GetQuestEntryState("AliceLab", 2) != QuestState.Success)
            DelayStartInteract(0.5f, "Electrocute");
    }
    private void GetElectrocuted()
    {
        StartCoroutine(ElectrocutedCoroutine());
    }

    private IEnumerator ElectrocutedCoroutine()
    {
        environmentDataController.AddWait();
        SFXManager.instance.PlayEnvironmentSFX("Electrocution");
        SetAnimatorTrigger("Electrocute");
        Transform electrocutedChild = GameObject.Find("ElectrocutedChild").transform;
        electrocutedChild.GetComponentInChildren<Animator>().SetTrigger("Electrocute");
        electrocutedChild.localPosition = transform.localPosition;
        for(int i = 0; i < 16; i++)
        {
            yield return new WaitForSeconds(0.15f);
            if (i % 2 == 1)
                OverrideSortingGroup(3);
            else
                OverrideSortingGroup(1);
        }
        environmentDataController.RemoveWait();
        SetSpriteColor(new Color(0, 0, 0, 0));
        electrocutedChild.transform.position = new Vector3(0.0f, 20.0f, 0.0f);
        GameObject.FindObjectOfType<CreatureBehavior>().SpawnInTube();
        DelayStartInteract(2.0f, "DearGod");
    }

    private void RingLabBell()
    {
        GameObject.Find("LindaBell").GetComponent<Animator>().SetTrigger("Ring");
        SFXManager.instance.PlayEnvironmentSFX("LindaBell");
        // The Lab bell animation, its sound and the gator swimming up to the Lab all start
        // together.
        GameObject.Find("GatorLab").GetComponent<Gator>().SwimUpToLab();
    }

    private void GoToPrincipal()
    {
        environmentDataController.AddWait();
        WalkToPoint(new Vector3(2.457f, -0.793f), 0.0f, false, () =>
        {
            SetLockDirection(true);
            SetAnimatorTrigger("Pull");
            GetNPC("Principal").UpdateNPCStatus("AlicePulling");
            // labWarning is queued in slot 3 only after the pull animation starts and the
            // Principal's status is set to "AlicePulling".
            environmentDataController.AddAppleEvent(3, labWarning);
            environmentDataController.RemoveWait();
        }, false);
    }

    private void WalkToGator()
    {
        WalkStraightLine(new Vector3(-0.26f, -0.5f), 0.0f, null, true, false);
    }

    private void GivePlayerDecoder()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(1.453f, -0.088f), 0.0f, () =>
        {
            // The decoder reaches the player's inventory only when the walk completes, not when it
            // starts.
            FindAnyObjectByType<InventoryBehavior>().GetItem("Decoder");
            environmentDataController.RemoveWait();
        }, false, false);
    }
    /// <summary>
    /// Public entry point that opens "Warning" after 0.5 s. It clears the pull pose with Idle and
    /// unlocks direction, so later walks can turn the character again.
    /// </summary>
    public void StartLabWarning()
    {
        DelayStartInteract(0.5f, "Warning");
        SetAnimatorTrigger("Idle");
        SetDirection(false);
        SetLockDirection(false);
    }

    /// <summary>
    /// Two-stage exit: first a walk to the slide mouth at (0.041, -0.081), then a 0.25 s straight
    /// rise to y = 0.289 with the walk animation overridden. Only the second callback moves the
    /// character to the playground, restores animation and mask, and hands on to the Principal's
    /// "Please". The wait covers both stages.
    /// </summary>
    private void EscapeInSlide()
    {
        environmentDataController.AddWait();
        WalkToPoint(new Vector2(0.041f, -0.081f), 0.0f, false,() => 
        {
            SetAnimatorTrigger("Flail");
            SetMaskInteraction(true);
            SetOverrideWalkAnim(true);
            SetWalkDelay(1.0f);
            WalkStraightLine(new Vector2(0.041f, 0.289f), 0.25f, () =>
            {
                ChangeRoom(Room.Playground, new Vector2(0.834f, -0.358f));
                SetOverrideWalkAnim(false);
                SetAnimatorTrigger("Idle");
                SetMaskInteraction(false);
                GetNPC("Principal").DelayStartInteract(0.5f, "Please");
                environmentDataController.RemoveWait();
            }, false, false);
        }, false);
    }

    /// <summary>
    /// The pause is the player's walk duration plus 0.5 s, read right after that walk starts, so
    /// the rise starts once the player has arrived and flailed. The player's collider is turned off
    /// when the rise ends. After 1 more second the room changes, and "Wow" is queued as a
    /// Playground start event. The wait is released right after the room change is requested.
    /// </summary>
    private IEnumerator SuckUpPlayer()
    {
        environmentDataController.AddWait();
        GetPlayerController().WalkToPoint(new Vector2(0.041f, -0.081f), 0.0f, () =>
        {
            GetPlayerController().SetAnimatorTrigger("Flail");
            GetPlayerController().SetMaskInteraction(true);
            GetPlayerController().SetAnimatorBool("OverrideWalk", true);
            
        }, false);
        yield return new WaitForSeconds(GetPlayerController().GetLatestWalkDuration() + 0.5f);
        GetPlayerController().WalkStraightLine(new Vector2(0.041f, 0.289f), 0.25f, () => 
        { 
            GetPlayerController().SetCollider2D(false); 
        });
        yield return new WaitForSeconds(1.0f);
        EnvironmentManager.Instance.ChangeRoom(Room.Playground, () => { environmentDataController.AddStartEvent(()=>DelayStartInteract(0.5f, "Wow"), Room.Playground, 0); }, false);
        environmentDataController.RemoveWait();
    }

    private void ExplodeLabFromPlayground()
    {
        SFXManager.instance.PlayEnvironmentSFX("DistantExplosion");
        // Sound, camera shake and a green screen flare start together. "WasDown" follows 3 s
        // later.
        FindObjectOfType<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake>().Shake(1);
        FindObjectOfType<ScreenFlare>().StartScreenFlare(new Color(0.0f, 1.0f, 0.0f, 0.0f), 1.0f);
        DelayStartInteract(3.0f, "WasDown");
    }

    /// <summary>
    /// Lily and this character (with a 1 s walk delay) walk out to the hallway without holding a
    /// wait. DelayPlayerWalkOff holds the wait on its own.
    /// </summary>
    private void RunEndDay()
    {
        GetNPC("Lily").WalkToAccessPoint(Room.Hallway, 0.0f, false, () =>
        {
            GetNPC("Lily").ChangeRoom(Room.Hallway, Vector2.zero);
        });
        SetWalkDelay(1.0f);
        WalkToAccessPoint(Room.Hallway, 0.0f, false, () =>
        {
            ChangeRoom(Room.Hallway, Vector2.zero);
        });

        StartCoroutine(DelayPlayerWalkOff());
    }

    /// <summary>
    /// After 2 s the player walks home, and the "DefaultEndEvent" in slot 4 is removed so it does
    /// not also run.
    /// </summary>
    private IEnumerator DelayPlayerWalkOff()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(2.0f);
        GetPlayerController().WalkHomeEndDay(-1);
        environmentDataController.RemoveAppleEvent("DefaultEndEvent", 4);
        environmentDataController.RemoveWait();
    }

    /// <summary>
    /// The character is placed at the Lab2 entrance facing right and the camera follows. After the
    /// walk in, the player turns left, Nugget's "Kevin" starts, and KevinCured is turned left and
    /// locked in place.
    /// </summary>
    private void EnterLab2()
    {
        SetDirection(true);
        ChangeRoom(Room.Lab2, new Vector2(-2.7f, -0.532f));
        SetCameraToSelf();
        environmentDataController.AddWait();
        WalkStraightLine(new Vector3(-2.167f, -0.532f), 0.0f, () =>
        {
            GetPlayerController().SetDirection(false);
            GetNPC("Nugget").DelayStartInteract(0.5f, "Kevin");
            GetNPC("KevinCured").SetDirection(false);
            GetNPC("KevinCured").SetLockDirection(true);
            environmentDataController.RemoveWait();
        }, false, false);
    }

    /// <summary>
    /// "Never" from Nugget starts only after the walk to (0.74, -0.225) completes.
    /// </summary>
    private void WalkToKevinLab2()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector3(0.74f, -0.225f), 0.0f, () =>
        {
            GetNPC("Nugget").DelayStartInteract(0.5f, "Never");
            environmentDataController.RemoveWait();
        }, false, false);
    }
}
