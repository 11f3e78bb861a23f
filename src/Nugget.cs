/*
 * Stages the Nugget NPC for each time period of the day and runs the scripted scenes he takes part
 * in. OnTimePeriodUpdated reads Dialogue System Lua variables and quest states to decide where
 * Nugget stands, what status he shows and which apple or start events are queued on
 * environmentDataController. The other methods are short scene steps. Each one moves Nugget or
 * other characters, plays tweens, particles and sounds, and then starts the next interaction
 * through DelayStartInteract or FireDialogue with a named entry. Most movement steps call AddWait
 * before starting a walk or coroutine and call RemoveWait when it finishes. The arm and head
 * sprites and the particle systems are shared across many scenes, so one scene's sprite swap stays
 * in place until another scene or RevertArm changes it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using Com.LuisPedroFonseca.ProCamera2D;
using PixelCrushers;


public class Nugget : NPCBehavior
{
    /// <summary>
    /// Sprite that CureArm, RevertArm and DropIntoCave put back on the arms. monsterArm is the
    /// sprite the transformation scenes swap in.
    /// </summary>
    [SerializeField] Sprite defaultArm;
    /// <summary>
    /// UpdateParticleCollision moves this to the shadow's position before each arm, head or tear
    /// effect, so the collision point follows wherever Nugget stands at that moment.
    /// </summary>
    [SerializeField] Transform particleCollision;
    /// <summary>
    /// Every AppleEvent field used in this class is only passed to environmentDataController,
    /// through AddNextAppleEvent or AddAppleEvent. None of them is read here.
    /// </summary>
    [SerializeField] AppleEvent transformArmMorningTime;
    [SerializeField] Sprite monsterArm;
    [SerializeField] Transform rightArm;
    /// <summary>
    /// leftExplosion and rightExplosion are picked by facing. When localScale.x is -1 the character
    /// is mirrored, so the burst on the opposite side is played.
    /// </summary>
    [SerializeField] ParticleSystem leftExplosion;
    [SerializeField] AppleEvent transformArmLunch;
    [SerializeField] Transform leftArm;
    [SerializeField] ParticleSystem rightExplosion;
    /// <summary>
    /// Played by CureArm when the arm goes back to defaultArm.
    /// </summary>
    [SerializeField] ParticleSystem cureArmParticles;
    [SerializeField] AppleEvent transformHeadRecess;
    /// <summary>
    /// Played from the completion callback of the head scale tween in TransformHeadRecess and
    /// FullTransformClassroom.
    /// </summary>
    [SerializeField] ParticleSystem headExplosionParticles;
    /// <summary>
    /// Hidden at every time period update and shown only by PutOnRed.
    /// </summary>
    [SerializeField] SpriteRenderer redCloak;
    [SerializeField] AppleEvent fullTransform;
    /// <summary>
    /// Takes cleanBody in RemoveGoo and DelayPopOut, and armTornBody in RipArmOff.
    /// </summary>
    [SerializeField] SpriteRenderer bodySpriteRenderer;
    [SerializeField] Sprite cleanBody;
    [SerializeField] AppleEvent beInTree;
    [SerializeField] AppleEvent hideInShame;

    [SerializeField] AppleEvent transformOnStevie;
    [SerializeField] AppleEvent dig2;
    [SerializeField] AppleEvent dig3;
    [SerializeField] AppleEvent boobooArm;

    /// <summary>
    /// ShootBooboo and CureRabbits set the anti-goo target here before setting the shoot trigger.
    /// </summary>
    [SerializeField] NuggetAnimationEvents animationEvents;

    /// <summary>
    /// armStream and armExplosion are both started together in RipArmOff.
    /// </summary>
    [SerializeField] ParticleSystem armStream;
    [SerializeField] ParticleSystem armExplosion;
    [SerializeField] Sprite armTornBody;

    /// <summary>
    /// Enabled by WalkToGuppy and disabled again in the FinalMorningTime lunch branch.
    /// </summary>
    [SerializeField] SpriteRenderer guppyGooHeld;

    /// <summary>
    /// HoldGuppyCured enables this and tints its first child yellow. BeginReversion hides that
    /// child and disables cureGlow.
    /// </summary>
    [SerializeField] SpriteRenderer guppyCuredHeld;
    [SerializeField] SpriteRenderer cureGlow;

    /// <summary>
    /// Base handling runs first. Then tweens and the cloak are cleared, and one case per time
    /// period chooses placement and queued events from Lua variables and quest states.
    /// </summary>
    public override void OnTimePeriodUpdated()
    {
        base.OnTimePeriodUpdated();
        // The arm and head tweens loop with completion callbacks that swap sprites and play
        // effects. Killing them here stops a tween from the previous period from reaching that
        // callback in the new period.
        rightArm.DOKill();
        leftArm.DOKill();
        headSprite.transform.DOKill();
        redCloak.enabled = false;
        switch (environmentDataController.GetCurrentTime())
        {
            case TimePeriod.SchoolyardTime:
                SetAnimatorTrigger("Splash");
                break;

            case TimePeriod.MorningTime:
                // MorningTime does not check any state. It queues transformArmMorningTime as the
                // next apple event.
                environmentDataController.AddNextAppleEvent(transformArmMorningTime);
                break;

            case TimePeriod.LunchTime:
                // Only the first matching lunch branch runs. For example, if NuggetBrokeLegs is
                // true and NuggetMorningTime entry 1 also succeeded, Nugget still gets the
                // BrokenLegsLunch staging.
                if (DialogueLua.GetVariable("NPC.NuggetBrokeLegs").asBool == true)
                {
                    UpdateNPCStatus("BrokenLegsLunch");
                    SetAnimatorTrigger("BreakLegs");
                    // Same point FallOffStalk walks him to, so he starts lunch where he landed.
                    ChangeRoom(Room.Classroom, new Vector2(-0.883f, -0.3f));
                    environmentDataController.AddAppleEvent(4, fullTransform);
                }
                else if (QuestLog.GetQuestEntryState("NuggetMorningTime", 1) == QuestState.Success)
                {
                    // A quest that failed overall while entry 1 succeeded means the bandage: a
                    // Bandaid is used from the inventory, the player gets the Bandage overlay, and
                    // both arms are reset.
                    if (QuestLog.GetQuestState("NuggetMorningTime") == QuestState.Failure)
                    {
                        FindAnyObjectByType<InventoryBehavior>().UseItem("Bandaid");
                        GetPlayerController().SetOverlay("Bandage");
                        RevertArm();
                    }
                    SetPosition(new Vector2(2.2f, -0.25f));
                    SetDirection(true);
                    SetLockDirection(true);
                }
                else if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
                {
                    // The Bad interaction is registered against Room.Hallway, while Nugget himself
                    // is moved to the Playground below.
                    environmentDataController.AddStartEvent(() => DelayStartInteract(0.5f, "Bad"), Room.Hallway, 0);
                    guppyGooHeld.enabled = false;
                    // The weight of 0 and the hidden guppyGooHeld undo the GuppyArms pose that
                    // WalkToGuppy set up with SetAnimatorWeight(1, 1).
                    SetAnimatorWeight(1, 0);
                    ChangeRoom(Room.Playground, new Vector2(1.634f, -0.572f));
                    SetDirection(true);
                    SetLockDirection(true);
                    SetAnimatorTrigger("Tugged");
                    environmentDataController.AddAppleEvent(4, boobooArm);
                }
                else if (DialogueLua.GetVariable("Env.NuggetCured").AsBool == true)
                {
                    // Portrait 6 is the same index GetCuredGun and DelayPopOut set once the goo is
                    // gone.
                    SetPortraitIndex(6);
                    UpdateNPCStatus("Cured");
                    SetLockDirection(false);
                }
                else if (DialogueLua.GetVariable("NPC.NuggetGoo").asInt == 2)
                {
                    // With NuggetGoo at 2, the lunch arm scene is started from a Cafeteria start
                    // event instead of from an apple event.
                    environmentDataController.AddStartEvent(StartTransformArmLunchTime, Room.Cafeteria, 0);
                }
                break;

            case TimePeriod.RecessTime:
                // NuggetGoo at 3 comes before every other recess case, so a queued head
                // transformation is never combined with the placements below.
                if (DialogueLua.GetVariable("NPC.NuggetGoo").asInt == 3)
                {
                    environmentDataController.AddNextAppleEvent(transformHeadRecess);
                }
                else if (DialogueLua.GetVariable("Env.NuggetCured").AsBool == true)
                {
                    SetPortraitIndex(6);
                    UpdateNPCStatus("Cured");
                    SetLockDirection(false);
                }
                else if (DialogueLua.GetVariable("NPC.NuggetBrokeLegs").asBool == true)
                {
                    // Being cured is checked before broken legs, so a cured Nugget with
                    // NuggetBrokeLegs still set gets the Cured staging rather than this move.
                    ChangeRoom(Room.Classroom, new Vector2(0, 20));
                }
                else if (QuestLog.GetQuestState("NuggetLunch") == QuestState.Success)
                {
                    SetDirection(true);
                    SetLockDirection(true);
                    SetPosition(new Vector2(-2.043f, -0.716f));
                    SetDirection(true);
                    // Starts the StopBird interaction 1.5 s after arriving at the bird spot used
                    // in the NuggetLunch success case.
                    DelayStartInteract(1.5f, "StopBird");
                }
                else if (QuestLog.GetQuestState("NuggetLunch") != QuestState.Active || QuestLog.GetQuestEntryState("NuggetSchoolyard", 4) == QuestState.Abandoned)
                {
                    ChangeRoom(Room.Library, new Vector2(-0.62f, -0.985f));
                    QuestLog.SetQuestState("NuggetLunch", QuestState.Abandoned);
                }
                else if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
                {
                    ChangeRoom(Room.Lab2, new Vector2(-2.7f, -0.5f));
                    HoldGuppyCured();
                }
                break;

            case TimePeriod.EndTime:
                if (QuestLog.GetQuestState("NuggetRecess") == QuestState.Success)
                {
                    // Same position WalkBackKevin returns him to. The BadKevin interaction is
                    // queued for when the Lab starts.
                    ChangeRoom(Room.Lab, new Vector2(-1.6f, -0.382f));
                    SetDirection(false);
                    SetLockDirection(true);
                    SetShadow(true);
                    environmentDataController.AddStartEvent(() => DelayStartInteract(0.5f, "BadKevin"), Room.Lab, 0);
                }
                break;

            case TimePeriod.TrueEndTime:
                SetPosition(new Vector2(0, 5));
                break;

            case TimePeriod.NuggetTime:
                break;
        }
    }

    /// <summary>
    /// The AddWait is matched by the RemoveWait in the arrival callback. Only after Nugget arrives
    /// is the Teacher turned, locked and given the WithNugget status.
    /// </summary>
    void WalkToTeacherSY()
    {
        environmentDataController.AddWait();
        WalkToPoint(new Vector3(-0.86f, 0.1f), 0, false, () =>
        {
            FireDialogue("ExcuseMe");
            environmentDataController.RemoveWait();
            SetDirection(false);
            GetNPC("Teacher").SetDirection(true);
            GetNPC("Teacher").SetLockDirection(true);
            GetNPC("Teacher").UpdateNPCStatus("WithNugget");
        });
    }

    void GoToShower()
    {
        // hideInShame is queued before the move. StartHideInShame only acts if Nugget is in the
        // Bathroom when it runs.
        environmentDataController.AddNextAppleEvent(hideInShame);
        ChangeRoom(Room.Bathroom, new Vector3(-1.9f, -0.226f));
        SetLockDirection(false);
        SetDirection(true);
        UpdateNPCStatus("Confused");
        GetNPC("Teacher").DelayStartInteract(1f, "ThatNugget");
    }

    public void RemoveGoo()
    {
        bodySpriteRenderer.sprite = cleanBody;
    }

    void GoToTree()
    {
        // beInTree is queued first, then Nugget walks to the Hallway access point and is placed in
        // the Playground on arrival.
        environmentDataController.AddNextAppleEvent(beInTree);
        WalkToAccessPoint(Room.Hallway, 0, true, () =>
        {
            ChangeRoom(Room.Playground, new Vector2(-0.716f, -0.468f));
        });

        // The Playground follow-up is registered only if Lily is in the Alcove when GoToTree runs.
        // Nugget's room is checked again inside the callback, at the time the event fires.
        if (GetNPC("Lily").GetMyRoom() == Room.Alcove)
        {
            environmentDataController.AddStartEvent(() =>
            {
                if (GetMyRoom() == Room.Playground)
                {
                    SetCameraToSelf();
                    environmentDataController.AddWait();
                    GetNPC("Nugget").SetPosition(new Vector2(-0.716f, -0.468f));
                    GetNPC("Nugget").WalkStraightLine(new Vector2(1.947f, -0.364f), 0f, () =>
                    {
                        // Regis's Nugget2 line and the RemoveWait both wait for the straight-line
                        // walk to reach (1.947, -0.468).
                        GetNPC("Regis").FireDialogue("Nugget2");
                        environmentDataController.RemoveWait();
                    });
                }
            }, Room.Playground, 0);
        }
    }

    void EnterTree()
    {
        environmentDataController.AddWait();
        // EnterTree's wait spans the walk, the move into the Alcove and the scheduling of Regis's
        // But interaction.
        WalkStraightLine(new Vector2(2.102f, -0.144f), 0f, () =>
        {
            BeInTree();
            GetNPC("Regis").DelayStartInteract(0.5f, "But");
            environmentDataController.RemoveWait();
        });
    }

    void BeInTree()
    {
        // ChangeRoom is skipped if he is already in the Alcove, so a second call does not reset
        // his position.
        if (GetMyRoom() != Room.Alcove)
        {
            ChangeRoom(Room.Alcove, new Vector2(-0.14f, 0.424f));
        }
    }

    void LeaveTree()
    {
        // Lily's GoWith interaction is scheduled before the walk starts. The Weirdo and Secret
        // statuses are set only when Nugget reaches the access point.
        GetNPC("Lily").DelayStartInteract(1f, "GoWith");
        WalkToAccessPoint(Room.Playground, 0, false, () =>
        {
            GetNPC("Regis").UpdateNPCStatus("Weirdo");
            ChangeRoom(Room.Playground, new Vector2(-0.28f, -0.41f));
            UpdateNPCStatus("Secret");
        });
    }

    public void StartHideInShame()
    {
        // Outside the Bathroom this does nothing, so a hideInShame event that fires elsewhere
        // starts no interaction.
        if (GetMyRoom() == Room.Bathroom)
        {
            DelayStartInteract(0.5f, "Shame");
        }
    }

    /// <summary>
    /// Both the walking HideInShame path and any direct call end here, so both leave the same stall
    /// state: the open stall hidden, Stall1 made interactable, and sorting overridden to -10.
    /// </summary>
    public void HideInShameInactive()
    {
        QuestLog.SetQuestEntryState("NuggetSchoolyard", 2, QuestState.Abandoned);
        UpdateNPCStatus("InStall");
        // GameObject.Find returns null when no active object has the name, so these two lines
        // require both stall objects to be present in the loaded scene.
        GameObject.Find("Stall1Open").GetComponent<TimePeriodObjectDisabler>().SetObjectActive(false);
        GameObject.Find("Stall1").GetComponent<InteractableObjectBehavior>().SetInteractableObject(true);
        OverrideSortingGroup(-10);
    }

    void HideInShame()
    {
        // Entry 2 and then the whole NuggetSchoolyard quest are set to Abandoned before the walk
        // to the stall begins.
        QuestLog.SetQuestEntryState("NuggetSchoolyard", 2, QuestState.Abandoned);
        QuestLog.SetQuestState("NuggetSchoolyard", QuestState.Abandoned);
        environmentDataController.AddWait();
        WalkToPoint(new Vector2(0.652f, -0.22f), 0, false, () =>
        {
            HideInShameInactive();
            environmentDataController.RemoveWait();
        });
    }

    void WalkToRoomCorner()
    {
        environmentDataController.AddWait();
        // The wait is released only at the end of the nested chain. Nugget walks to the corner,
        // then Cindy walks back to her startPos, locks her facing and fires TakeBouquet.
        WalkStraightLine(new Vector2(2.37f, -0.95f), 1.25f, () =>
        {
            GetNPC("Cindy").WalkStraightLine(startPos, 0.5f, () =>
            {
                GetNPC("Cindy").SetLockDirection(true);
                GetNPC("Cindy").FireDialogue("TakeBouquet");
                environmentDataController.RemoveWait();
            });
        });
    }

    public void StartTransformArmMorningTime()
    {
        // The full scene runs only in the Classroom and only if FinalMorningTime entry 1 has not
        // failed. Otherwise a NuggetMust status sends him straight to the outcome of the Stevie
        // attack. Any other case does nothing.
        if (GetMyRoom() == Room.Classroom && QuestLog.GetQuestEntryState("FinalMorningTime", 1) != QuestState.Failure)
        {
            SetCameraToSelf();
            UpdateNPCStatus("ArmTransforming");
            DelayStartInteract(0.5f);
        }
        else if (GetCurrentNPCStatus() == "NuggetMust") // Attacked Stevie
        {
            AttackedStevie();
        }
    }

    public void StartTransformArmLunchTime()
    {
        SetCameraToSelf();
        DelayStartInteract(0.5f, "ArmTransforming");
    }

    /// <summary>
    /// Uses the current shadow position, so it has to be called at the start of each effect, after
    /// any move.
    /// </summary>
    void UpdateParticleCollision()
    {
        particleCollision.position = shadow.transform.position;
    }

    void TransformArm()
    {
        environmentDataController.AddWait();
        UpdateParticleCollision();
        // DOScale to 2 with ten 0.1 s yoyo loops lasts 1 s. With an even loop count the arm ends
        // back at its starting scale, and OnComplete then swaps in the monster sprite.
        leftArm.DOScale(2, 0.1f).SetLoops(10, LoopType.Yoyo).OnComplete(() =>
        {
            leftArm.GetComponent<SpriteRenderer>().sprite = monsterArm;
            SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
            // A localScale.x of -1 mirrors Nugget, so the left arm's burst is played from
            // rightExplosion.
            if (transform.localScale.x == -1)
            {
                rightExplosion.Play();
            }
            else
            {
                leftExplosion.Play();
            }
            // Unless NuggetSchoolyard entry 2 failed, Nugget ends as FeelsBetter. If it failed he
            // becomes Horrified with portrait 14.
            if (QuestLog.GetQuestEntryState("NuggetSchoolyard", 2) != QuestState.Failure)
            {
                UpdateNPCStatus("FeelsBetter");
            }
            else
            {
                UpdateNPCStatus("Horrified");
                SetPortraitIndex(14);
            }
            DelayStartInteract(0.5f);
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Runs as a coroutine. The 1 s wait after starting the 1 s scale pulse lets the pulse finish
    /// before defaultArm is restored. The whole cure takes about 2 s.
    /// </summary>
    IEnumerator CureArm()
    {
        UpdateParticleCollision();
        yield return new WaitForSeconds(1);
        leftArm.DOScale(2, 0.1f).SetLoops(10, LoopType.Yoyo);
        yield return new WaitForSeconds(1);
        leftArm.GetComponent<SpriteRenderer>().sprite = defaultArm;
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
        cureArmParticles.Play();
        SetLockDirection(false);
    }

    void TransformArmLunch()
    {
        environmentDataController.AddWait();
        UpdateParticleCollision();
        // Same pulse as TransformArm, but on the right arm. That is why the mirrored explosion
        // mapping is reversed here.
        rightArm.DOScale(2, 0.1f).SetLoops(10, LoopType.Yoyo).OnComplete(() =>
        {
            rightArm.GetComponent<SpriteRenderer>().sprite = monsterArm;
            SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
            if (transform.localScale.x == -1)
            {
                leftExplosion.Play();
            }
            else
            {
                rightExplosion.Play();
            }
            // Unlike TransformArm, the status is always FeelsBetter, and the wait is released
            // before the interaction is scheduled.
            UpdateNPCStatus("FeelsBetter");
            environmentDataController.RemoveWait();
            DelayStartInteract(0.5f);
        });
    }

    void WalkToGooJump()
    {
        // If TeacherMorningTime has succeeded, this step does nothing and Nugget stays where he
        // is.
        if (QuestLog.GetQuestState("TeacherMorningTime") != QuestState.Success)
        {
            WalkToPoint(new Vector3(-1.25f, -0.03f), 0, true, () =>
            {
                SetAnimatorTrigger("JumpForGoo");
                UpdateNPCStatus("JumpingForGoo");
                SetDirection(true);
                SetLockDirection(true);
            });
        }
    }

    /// <summary>
    /// Applies the morning arm result without the animation. The checks run in order: the Stevie
    /// attack first, then the hallway head-banging case, then the default jumping-for-goo
    /// placement.
    /// </summary>
    public void TransformArmMorningTimeInactive()
    {
        leftArm.GetComponent<SpriteRenderer>().sprite = monsterArm;
        if (GetCurrentNPCStatus() == "NuggetMust") // Attack Stevie
        {
            AttackedStevie();
        }
        else if (QuestLog.GetQuestEntryState("DaveySchoolyard", 3) == QuestState.Failure) // Hallway
        {
            SetBangingHead();
        }
        else
        {
            UpdateNPCStatus("ArmTransformed1");
            if (QuestLog.GetQuestState("TeacherMorningTime") != QuestState.Success)
            {
                // This is the same point and end state that WalkToGooJump reaches by walking, set
                // here directly.
                SetPosition(new Vector3(-1.25f, -0.03f));
                SetAnimatorTrigger("JumpForGoo");
                UpdateNPCStatus("JumpingForGoo");
                SetDirection(true);
                SetLockDirection(true);
            }
        }
    }

    void ArmMutateHallway()
    {
        environmentDataController.AddWait();
        SetLockDirection(false);
        UpdateParticleCollision();
        // Same 1 s arm pulse as TransformArm. On completion it also knocks Stevie back to (0.943,
        // -0.479), the point where AttackedStevie places Nugget.
        leftArm.DOScale(2, 0.1f).SetLoops(10, LoopType.Yoyo).OnComplete(() =>
        {
            leftArm.GetComponent<SpriteRenderer>().sprite = monsterArm;
            SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
            if (transform.localScale.x == -1)
            {
                rightExplosion.Play();
            }
            else
            {
                leftExplosion.Play();
            }

            GetNPC("Stevie").SetAnimatorTrigger("FallBack");
            GetNPC("Stevie").WalkStraightLine(new Vector3(0.943f, -0.479f), 0.5f);
            SetAnimatorTrigger("Idle");
            DelayStartInteract(1.5f, "NoFair");
            GetNPC("Stevie").UpdateNPCStatus("RealSick");
            environmentDataController.RemoveWait();
        });
    }

    void AttackedStevie()
    {
        // Skips the fight and sets its outcome directly: Nugget is placed next to Stevie, Stevie's
        // statuses are set, and BeInEC moves Nugget into the empty classroom.
        SetPosition(new Vector3(0.943f, -0.479f));
        SetDirection(true);
        GetNPC("Stevie").UpdateNPCStatus("MonsterArm");
        GetNPC("Stevie").SetAnimatorTrigger("FallBack");
        GetNPC("Stevie").UpdateNPCStatus("AttackedMe");
        BeInEC();
    }

    void LeaveForPlayground()
    {
        environmentDataController.AddWait();
        // ChangeRoom and StartCoroutine run before RemoveWait. Unity runs a coroutine up to its
        // first yield at once, so the coroutine's own AddWait happens before this RemoveWait.
        WalkToAccessPoint(Room.Playground, 0, false, () =>
        {
            ChangeRoom(Room.Playground, Vector2.zero);
            StartCoroutine(DelayReturnToHallway());
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Nugget stays in the Playground for 1 s, then enters the Hallway from the Playground side and
    /// turns to start the Forgot interaction.
    /// </summary>
    IEnumerator DelayReturnToHallway()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(1f);
        EnterRoomFromAccessPoint(Room.Hallway, Room.Playground);
        SetDirection(false);
        DelayStartInteract(0.5f, "Forgot");
        environmentDataController.RemoveWait();
    }

    void WalkToECDoor()
    {
        // The walk's only callback releases the wait. No interaction is started here.
        environmentDataController.AddWait();
        WalkStraightLine(new Vector3(1.61f, -0.014f), 0, () =>
        {
            environmentDataController.RemoveWait();
        });
    }

    void ClawECDoor()
    {
        SetAnimatorTrigger("Gouge2");
        DelayStartInteract(1f, "Useful");
    }

    void BeInEC()
    {
        // Sets the Lua flag before the move. Lily and Scippio are turned and locked so the empty
        // classroom scene starts with everyone facing the same way.
        DialogueLua.SetVariable("NPC.StevieLostCrutchHallway", true);
        SetDirection(true);
        SetLockDirection(true);
        GetNPC("Lily").SetDirection(true);
        GetNPC("Lily").SetLockDirection(true);
        GetNPC("Scippio").SetDirection(true);
        GetNPC("Scippio").SetLockDirection(true);
        ChangeRoom(Room.EmptyClassroom, new Vector2(1.678f, -0.439f));
        environmentDataController.AddStartEvent(() =>
        {
            // The StayBack interaction is skipped if Nugget is dead by the time the EmptyClassroom
            // start event fires.
            if (IsDead() == false)
            {
                DelayStartInteract(0.5f, "StayBack");
            }
        }, Room.EmptyClassroom, 0);
    }

    public void TransformArmHallwayMorningTime()
    {
        // If DaveySchoolyard entry 3 failed, the hallway walk plays and its wait is released only
        // at the end of HallwayWalk1, about 4.5 s later. If Nugget is FightingStevie he only
        // starts Tingly. Otherwise the no-animation morning setup runs.
        if (QuestLog.GetQuestEntryState("DaveySchoolyard", 3) == QuestState.Failure)
        {
            environmentDataController.AddWait();
            leftArm.GetComponent<SpriteRenderer>().sprite = monsterArm;
            EnterRoomFromAccessPoint(Room.Hallway, Room.Classroom);
            SetCameraToSelf();
            StartCoroutine(HallwayWalk1());
        }
        else if (GetCurrentNPCStatus() == "FightingStevie")
        {
            DelayStartInteract(0.5f, "Tingly");
        }
        else
        {
            TransformArmMorningTimeInactive();
        }
    }

    IEnumerator HallwayWalk1()
    {
        yield return new WaitForSeconds(0.5f);
        // Passed 2 for the walk. The following 2.5 s wait outlasts it before Nugget turns right,
        // waits, and turns left.
        WalkStraightLine(new Vector2(-1.75f, -0.6f), 2, null, true);
        yield return new WaitForSeconds(2.5f);
        SetDirection(true);
        yield return new WaitForSeconds(1f);
        SetDirection(false);
        yield return new WaitForSeconds(0.5f);
        FireDialogue("Hallway1");
        environmentDataController.RemoveWait();
    }

    void Hallway2()
    {
        environmentDataController.AddWait();
        // The RemoveWait comes from HallwayWalk2, started when this walk arrives, so the wait
        // covers both the walk and the looking around.
        WalkStraightLine(new Vector2(-0.65f, -0.6f), 1.5f, () =>
        {
            StartCoroutine(HallwayWalk2());
        });
    }

    IEnumerator HallwayWalk2()
    {
        yield return new WaitForSeconds(0.5f);
        SetDirection(false);
        yield return new WaitForSeconds(1f);
        SetDirection(true);
        yield return new WaitForSeconds(0.5f);
        FireDialogue("Hallway2");
        SetDirection(true);
        environmentDataController.RemoveWait();
    }

    void Hallway3()
    {
        environmentDataController.AddWait();
        // Releases the wait before the Hallway3 interaction is scheduled, unlike Hallway2, which
        // fires its dialogue before the release.
        WalkStraightLine(new Vector2(-1.1f, -0.6f), 1f, () =>
        {
            environmentDataController.RemoveWait();
            DelayStartInteract(0.5f, "Hallway3");
        });
    }

    /// <summary>
    /// Walking version of SetBangingHead. It ends at the same point (-0.124, -0.056) with the same
    /// trigger and status.
    /// </summary>
    void GoToHeadBang()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(-0.124f, -0.056f), 2f, () =>
        {
            SetDirection(true);
            SetLockDirection(true);
            SetAnimatorTrigger("BangHead");
            UpdateNPCStatus("BangingHead");
            environmentDataController.RemoveWait();
        });
    }

    // Going up the stalk
    void StartBeanstalkClimb()
    {
        // Camera boundary is overridden to 1.575 for the climb. FallOffStalk sets it to 1.275 on
        // landing.
        environmentDataController.AddWait();
        EnvironmentManager.Instance.OverrideCameraBoundries(1.575f);
        SetCameraToSelf();
        // Walking is overridden and the shadow is turned off for the whole climb. FallOffStalk
        // turns the shadow back on.
        SetAnimatorBool("OverrideWalk", true);
        SetAnimatorTrigger("Jump");
        SetAnimatorTrigger("Climb");
        SetShadow(false);
        UpdateNPCStatus("Climbing1");
        // The climb goes up in steps along x = -0.94: y 0.195 here, 0.452 in Climb1 and 0.957 in
        // Climb2. Each step ends by starting the next interaction 0.5 s after arrival.
        WalkStraightLine(new Vector3(-0.94f, 0.195f), 0.5f, () =>
        {
            DelayStartInteract(0.5f);
            environmentDataController.RemoveWait();
        });
    }

    void Climb1()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector3(-0.94f, 0.452f), 1f, () =>
        {
            DelayStartInteract(0.5f);
            environmentDataController.RemoveWait();
        });
    }

    void Climb2()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector3(-0.94f, 0.957f), 1f, () =>
        {
            DelayStartInteract(0.5f);
            environmentDataController.RemoveWait();
        });
    }

    void FallOffStalk()
    {
        environmentDataController.AddWait();
        SetAnimatorTrigger("Flail");
        // Drops him from the stalk to (-0.883, -0.3) in 0.5 s. The lunch staging for broken legs
        // reuses this point.
        WalkStraightLine(new Vector3(-0.883f, -0.3f), 0.5f, () =>
        {
            EnvironmentManager.Instance.OverrideCameraBoundries(1.275f);
            UpdateNPCStatus("FellOff");
            // The leg break sound, BreakLegs trigger and FellOff status all play only on landing,
            // not when the flail starts.
            SFXManager.instance.PlayEnvironmentSFX("LegBreak", 5);
            SetAnimatorTrigger("BreakLegs");
            DelayStartInteract(2f);
            SetShadow(true);
            environmentDataController.RemoveWait();
        });
    }

    void LeaveClassNurse()
    {
        // The head banging is set only on reaching the Hallway access point. SetBangingHead then
        // places him in the Hallway.
        WalkToAccessPoint(Room.Hallway, 0, true, () =>
        {
            SetBangingHead();
        });
    }

    /// <summary>
    /// Places him directly at the head-banging spot with the banging state. It is used by the
    /// inactive morning path and LeaveClassNurse.
    /// </summary>
    void SetBangingHead()
    {
        SetDirection(true);
        SetLockDirection(true);
        ChangeRoom(Room.Hallway, new Vector2(-0.124f, -0.056f));
        SetAnimatorTrigger("BangHead");
        UpdateNPCStatus("BangingHead");
    }

    /// <summary>
    /// Restarts the animation only. The status and position are left as they are.
    /// </summary>
    void StartHeadBangAgain()
    {
        SetDirection(true);
        SetLockDirection(true);
        SetAnimatorTrigger("BangHead");
    }

    /// <summary>
    /// Unlocks facing and sets Idle. The BangingHead status is left unchanged.
    /// </summary>
    public void StopHeadBang()
    {
        SetLockDirection(false);
        SetAnimatorTrigger("Idle");
    }

    /// <summary>
    /// Resets both arms to defaultArm, including whichever one was never transformed.
    /// </summary>
    public void RevertArm()
    {
        leftArm.GetComponent<SpriteRenderer>().sprite = defaultArm;
        rightArm.GetComponent<SpriteRenderer>().sprite = defaultArm;
    }

    void PutOnRed()
    {
        // Portrait 4 goes with the cloak. The cloak stays on until the next time period update
        // hides it.
        SetPortraitIndex(4);
        redCloak.enabled = true;
    }

    void Red1()
    {
        // Red1 to Red5 step him along y = -0.018 through x 0.3, 0, 0.1, 0.2 and 0.3. Only Red1
        // locks facing on arrival.
        WalkStraightLine(new Vector2(0.3f, -0.018f), 0, () => { SetLockDirection(true); }, true);
    }

    void Red2()
    {
        WalkStraightLine(new Vector2(0f, -0.018f), 2f, null, true);
    }

    void Red3()
    {
        WalkStraightLine(new Vector2(0.1f, -0.018f), 1f, null, true);
    }

    void Red4()
    {
        WalkStraightLine(new Vector2(0.2f, -0.018f), 1f, null, true);
    }

    void Red5()
    {
        WalkStraightLine(new Vector2(0.3f, -0.018f), 1f, null, true);
    }

    void GougeEye1()
    {
        // GougeEye1 gouges in place. GougeEye2 walks to (0, 0.123) first and gouges on arrival.
        // Both schedule a Teacher interaction 1.5 s out.
        SetAnimatorTrigger("Gouge2");
        NPCManager.Instance.GetNPC("Teacher").DelayStartInteract(1.5f);
    }

    void GougeEye2()
    {
        NPCManager.Instance.GetNPC("Teacher").DelayStartInteract(1.5f);
        WalkStraightLine(new Vector3(0, 0.123f), 0.5f, () =>
        {
            SetAnimatorTrigger("Gouge2");
        });
    }

    void GoToHallwayMission()
    {
        // The walk is started before the other calls, so GetLatestDuration below is read after it
        // begins. The Teacher's Chaperone interaction is then scheduled 0.5 s after that value.
        WalkToAccessPoint(Room.Hallway, 0, false, () =>
        {
            ChangeRoom(Room.Hallway, new Vector2(1.256f, -0.473f));
            SetAnimatorTrigger("Tugged");
            SetDirection(true);
            SetLockDirection(true);
        });
        // transformOnStevie is queued before the NuggetMust start event, which is registered for
        // the Hallway.
        environmentDataController.AddNextAppleEvent(transformOnStevie);
        GetNPC("Teacher").DelayStartInteract(GetLatestDuration() + 0.5f, "Chaperone");
        environmentDataController.AddStartEvent(() => DelayStartInteract(0.5f, "NuggetMust"), Room.Hallway, 0);
    }

    void FollowNuggetToHallway()
    {
        // Changes the player's room with no callback. The Teacher line is chosen later, by a start
        // event registered for the Classroom.
        EnvironmentManager.Instance.ChangeRoom(Room.Hallway, null);
        environmentDataController.AddStartEvent(() =>
        {
            // WhereCast is used unless NuggetMorningTime entry 2 succeeded, in which case the
            // Teacher says NeedCure.
            if (QuestLog.GetQuestEntryState("NuggetMorningTime", 2) != QuestState.Success)
            {
                GetNPC("Teacher").DelayStartInteract(0.5f, "WhereCast");
            }
            else
            {
                GetNPC("Teacher").DelayStartInteract(0.5f, "NeedCure");
            }
        }, Room.Classroom, 0);
    }

    public void StartTransformOnStevie()
    {
        DelayStartInteract(0.5f, "Tingly");
    }

    public void TransformOnStevieInactive()
    {
    }

    void StartCure()
    {
        // The player walks to (2.4, -1), faces left and takes out the gun. Only after that does
        // Nugget's Classmate interaction start.
        GetPlayerController().WalkToPoint(new Vector2(2.4f, -1f), 0, () =>
        {
            GetPlayerController().SetDirection(false);
            GetPlayerController().SetAnimatorTrigger("TakeGunOut");
            DelayStartInteract(0.5f, "Classmate");
        });
    }

    void FireGun()
    {
        // The anti-goo target has to be set to Nugget before the ShootGun trigger, so the shot's
        // animation events have a target.
        FindAnyObjectByType<PlayerAnimationEvents>().SetAntiGooTarget("Nugget");
        GetPlayerController().SetAnimatorTrigger("ShootGun");
    }

    /// <summary>
    /// Removes the goo sprite, sets the cured portrait, plays the hit and shows the NuggetCureGlow
    /// child. LeavingBody starts 1.5 s later.
    /// </summary>
    public void GetCuredGun()
    {
        RemoveGoo();
        SetPortraitIndex(6);
        SetAnimatorTrigger("GetHit");
        DelayStartInteract(1.5f, "LeavingBody");
        transform.Find("NuggetCureGlow").GetComponent<SpriteRenderer>().enabled = true;
    }

    void ApproachPlayerFinal()
    {
        environmentDataController.AddWait();
        // Only Nugget's arrival releases the wait. Davey's walk to his own point runs alongside
        // without a callback.
        WalkToPoint(new Vector3(1.178f, -0.747f), 0, false, () =>
        {
            DelayStartInteract(0.5f, "Work");
            environmentDataController.RemoveWait();
        });
        GetNPC("Davey").WalkToPoint(new Vector3(1.094f, -0.434f), 0, false);
    }

    void WalkToGuppy()
    {
        environmentDataController.AddWait();
        WalkToPoint(new Vector3(2.29f, -0.08f), 0, false, () =>
        {
            // The scene's Guppy sprite is hidden at the moment guppyGooHeld is shown, so only one
            // Guppy is visible.
            GameObject.Find("Guppy").GetComponent<SpriteRenderer>().enabled = false;
            DelayStartInteract(0.5f, "Fishy");
            // Layer weight 1 turns on the GuppyArms pose. ThrowGuppy's DelayLayerWeight and the
            // FinalMorningTime lunch branch set it back to 0.
            SetAnimatorWeight(1, 1);
            SetAnimatorTrigger("GuppyArms");
            guppyGooHeld.enabled = true;
            environmentDataController.RemoveWait();
        });
    }

    public void StartFullTransformClassroom()
    {
        DelayStartInteract(0.5f, "StartFullTransform");
    }

    /// <summary>
    /// The head and right arm tweens start together and finish after about 1 s. The coroutine then
    /// takes one of two endings, depending on the player's Status field in the Lua actor table.
    /// </summary>
    IEnumerator FullTransformClassroom()
    {
        UpdateParticleCollision();
        headSprite.transform.DOScale(1.3f, 0.1f).SetLoops(10, LoopType.Yoyo).OnComplete(() =>
        {
            SetPortraitIndex(8);
            SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
            headExplosionParticles.Play();
            SetAnimatorTrigger("Idle");
        });
        rightArm.DOScale(2, 0.1f).SetLoops(10, LoopType.Yoyo).OnComplete(() =>
        {
            rightArm.GetComponent<SpriteRenderer>().sprite = monsterArm;
            SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
            if (transform.localScale.x == -1)
            {
                leftExplosion.Play();
            }
            else
            {
                rightExplosion.Play();
            }
        });
        // If the player is OnBeanstalk, Nugget roars and leaves for the Lab instead of attacking.
        if (DialogueLua.GetActorField("PlayerCharacter", "Status").asString == "OnBeanstalk")
        {
            environmentDataController.AddWait();
            SetAnimatorTrigger("Roar");
            SFXManager.instance.PlayEnvironmentSFX("NuggetRoar");
            yield return new WaitForSeconds(2);
            WalkToAccessPoint(Room.Hallway, 0, false, () =>
            {
                ChangeRoom(Room.Lab, Vector2.zero);
            });
            // Waits for the value GetLatestDuration gives after the walk starts, then releases the
            // wait taken before the roar.
            yield return new WaitForSeconds(GetLatestDuration());
            environmentDataController.RemoveWait();
        }
        else
        {
            // Otherwise the player is set to Dead and Nugget picks up the DeadPlayerHeadHallway
            // object. When the pickup completes, its sprite is replaced with the player's current
            // head sprite.
            environmentDataController.SetPlayerState(PlayerState.Dead, false);
            yield return new WaitForSeconds(2);
            SetPickupItem(GameObject.Find("DeadPlayerHeadHallway").transform, new Vector2(0.106f, -0.047f), new Vector3(0, 0, -15f), () =>
            {
                heldObject.GetComponent<SpriteRenderer>().sprite = GetPlayerController().GetCurrentHeadSprite();
            });
            FacePlayer();
            SetCameraToSelf();
            GetPlayerController().FaceNPC("Nugget");
            yield return new WaitForSeconds(1);
            SetAnimatorTrigger("Roar");
            SFXManager.instance.PlayEnvironmentSFX("NuggetRoar");
            yield return new WaitForSeconds(2);
            Vector3 destination;
            // Nugget stands 0.195 on his own side of the player and 0.036 higher. For example,
            // with the player at (1.0, -0.5) and Nugget at x 0.2, the target is (0.805, -0.464).
            // If CheckPath rejects that point he walks to the other side, (1.195, -0.464).
            if (GetPlayerController().transform.position.x > transform.position.x)
            {
                destination = GetPlayerController().transform.position - new Vector3(0.195f, -0.036f);
                if (CheckPath(destination))
                {
                    WalkToPoint(destination, 0, false);
                }
                else
                {
                    WalkToPoint(GetPlayerController().transform.position - new Vector3(-0.195f, -0.036f), 0, false);
                }
            }
            else
            {
                destination = GetPlayerController().transform.position - new Vector3(-0.195f, -0.036f);
                if (CheckPath(destination))
                {
                    WalkToPoint(destination, 0, false);
                }
                else
                {
                    WalkToPoint(GetPlayerController().transform.position - new Vector3(0.195f, -0.036f), 0, false);
                }
            }
            yield return new WaitForSeconds(GetLatestDuration());
            FacePlayer();
            OverrideSortingGroup(1);
            SetAnimatorTrigger("GougeLong");
            // The GougeLong animation gets 5 s before CallDeath ends the run with the
            // NuggetMonster cause.
            yield return new WaitForSeconds(5f);
            GetPlayerController().CallDeath("NuggetMonster");
        }
    }

    public void FullTransformHallway()
    {
        // Runs the same attack ending as FullTransformClassroom, with an entrance that depends on
        // the room the player is in.
        StartCoroutine(DelayNuggetEntrance());
    }

    public void FullTransformInactive()
    {
        // Shakes the camera and roars, then holds a wait for 1.5 s through
        // DelayFullTransformRemoveWait.
        SFXManager.instance.PlayEnvironmentSFX("NuggetRoar", 4);
        FindAnyObjectByType<ProCamera2DShake>().Shake(0);
        StartCoroutine(DelayFullTransformRemoveWait());
    }

    IEnumerator DelayFullTransformRemoveWait()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(1.5f);
        environmentDataController.RemoveWait();
    }

    IEnumerator DelayNuggetEntrance()
    {
        // The player is dead and the head pickup is set up before Nugget becomes visible. Both
        // monster arms and portrait 8 are applied at once, without the tweens.
        environmentDataController.SetPlayerState(PlayerState.Dead, false);
        SetMaskInteraction(true);
        SetAnimatorTrigger("Idle");
        SetPickupItem(GameObject.Find("DeadPlayerHeadHallway").transform, new Vector2(0.106f, -0.047f), new Vector3(0, 0, -15f), () =>
        {
            heldObject.GetComponent<SpriteRenderer>().sprite = GetPlayerController().GetCurrentHeadSprite();
        });
        SetPortraitIndex(8);
        leftArm.GetComponent<SpriteRenderer>().sprite = monsterArm;
        rightArm.GetComponent<SpriteRenderer>().sprite = monsterArm;
        // Only the Hallway and EmptyClassroom get an explicit ChangeRoom here. The Playground is
        // handled by the entrance below. In any other room Nugget is not repositioned.
        if (EnvironmentManager.Instance.GetCurrentRoom() == Room.Hallway)
        {
            ChangeRoom(Room.Hallway, new Vector2(-1.255f, 1.376f));
        }
        else if (EnvironmentManager.Instance.GetCurrentRoom() == Room.EmptyClassroom)
        {
            ChangeRoom(Room.EmptyClassroom, new Vector2(-0.973f, -1.465f));
        }
        yield return new WaitForSeconds(1f);
        // Each room gets its own breach: a hole and particles at the Hallway door, a door sound in
        // the EmptyClassroom, or a shattered window in the Playground, followed by entry from the
        // matching access point.
        if (EnvironmentManager.Instance.GetCurrentRoom() == Room.Hallway)
        {
            SFXManager.instance.PlayEnvironmentSFX("DoorBreak", 5);
            GameObject.Find("ClassroomHoleSingle").GetComponent<SpriteRenderer>().enabled = true;
            GameObject.Find("DoorParticlesHallway").GetComponent<ParticleSystem>().Play();
            EnterRoomFromAccessPoint(Room.Hallway, Room.Classroom);
        }
        else if (EnvironmentManager.Instance.GetCurrentRoom() == Room.EmptyClassroom)
        {
            SFXManager.instance.PlayEnvironmentSFX("DoorBreak", 5);
            EnterRoomFromAccessPoint(Room.EmptyClassroom, Room.Hallway);
        }
        else if (EnvironmentManager.Instance.GetCurrentRoom() == Room.Playground)
        {
            SFXManager.instance.PlayEnvironmentSFX("Shatter");
            EnterRoomFromAccessPoint(Room.Playground, Room.EmptyClassroom);
            GameObject.Find("PlaygroundWindowBroken").GetComponent<SpriteRenderer>().enabled = true;
        }

        FacePlayer();
        SetCameraToSelf();
        GetPlayerController().FaceNPC("Nugget");
        yield return new WaitForSeconds(1);
        SetAnimatorTrigger("Roar");
        SFXManager.instance.PlayEnvironmentSFX("NuggetRoar", 4);
        yield return new WaitForSeconds(2);
        Vector3 destination;
        if (GetPlayerController().transform.position.x > transform.position.x)
        {
            destination = GetPlayerController().transform.position - new Vector3(0.195f, -0.036f);
            if (CheckPath(destination))
            {
                WalkToPoint(destination, 0, false);
            }
            else
            {
                WalkToPoint(GetPlayerController().transform.position - new Vector3(-0.195f, -0.036f), 0, false);
            }
        }
        else
        {
            destination = GetPlayerController().transform.position - new Vector3(-0.195f, -0.036f);
            if (CheckPath(destination))
            {
                WalkToPoint(destination, 0, false);
            }
            else
            {
                WalkToPoint(GetPlayerController().transform.position - new Vector3(0.195f, -0.036f), 0, false);
            }
        }
        yield return new WaitForSeconds(GetLatestDuration());
        FacePlayer();
        OverrideSortingGroup(1);
        SetAnimatorTrigger("GougeLong");
        yield return new WaitForSeconds(5f);
        GetPlayerController().CallDeath("NuggetMonster");
    }

    /// <summary>
    /// Sets the lunch result without the animation: right arm monster sprite and ArmTransformed2.
    /// </summary>
    public void TransformArmLunchTimeInactive()
    {
        rightArm.GetComponent<SpriteRenderer>().sprite = monsterArm;
        UpdateNPCStatus("ArmTransformed2");
    }

    void GetOnStage()
    {
        environmentDataController.AddWait();
        // Sorting override 1 and the walk override are applied for the 0.5 s jump to (2, -0.12).
        // The walk override is turned off again on landing.
        OverrideSortingGroup(1);
        SetOverrideWalkAnim(true);
        SetAnimatorTrigger("Jump");
        WalkStraightLine(new Vector2(2f, -0.12f), 0.5f, () =>
        {
            SetDirection(false);
            SetLockDirection(true);
            DelayStartInteract(0.5f, "Demands");
            environmentDataController.RemoveWait();
            SetOverrideWalkAnim(false);
        });
    }

    void KickTrays()
    {
        // Two waits are taken. One is released by Lily's three-part chain, which ends with her
        // falling, and the other by Nugget's walk to (1.3, -0.12). The scene stays held until both
        // finish.
        environmentDataController.AddWait();
        SetAnimatorTrigger("Kick");
        SetWalkDelay(1f);
        DelayStartInteract(1.5f, "KickThem");

        environmentDataController.AddWait();
        NPCBehavior lily = GetNPC("Lily");
        lily.SetWalkDelay(1f);
        // Lily goes to the same (2.2, -0.25) start point and (2, -0.12) stage point that Nugget
        // uses, then is knocked to (1.7, -0.12).
        lily.WalkStraightLine(new Vector2(2.2f, -0.25f), 0f, () =>
        {
            lily.SetOverrideWalkAnim(true);
            lily.OverrideSortingGroup(1);
            lily.SetAnimatorTrigger("Jump");
            lily.WalkStraightLine(new Vector2(2f, -0.12f), 0.5f, () =>
            {
                lily.SetOverrideWalkAnim(false);
                lily.WalkStraightLine(new Vector2(1.7f, -0.12f), 0f, () =>
                {
                    lily.SetDirection(true);
                    lily.SetLockDirection(true);
                    lily.SetAnimatorTrigger("FallDown");
                    lily.SetAnimatorTrigger("StayDown");
                    lily.SetPortraitIndex(2);
                    environmentDataController.RemoveWait();
                });
            });
        });
        WalkStraightLine(new Vector2(1.3f, -0.12f), 0f, () =>
        {
            environmentDataController.RemoveWait();
            SetDirection(true);
            SetLockDirection(true);
        });
    }

    void TurnOnSpotLight()
    {
        // The Thou interaction is scheduled 3 s out, after DelaySpotLight has started the theme
        // and placed the spotlight at 2 s.
        DelayStartInteract(3, "Thou");
        SFXManager.instance.FadeOutMusic(1f, "None");
        FindAnyObjectByType<SpotlightBehavior>().DarkenRoom();
        StartCoroutine(DelaySpotLight());
    }

    IEnumerator DelaySpotLight()
    {
        yield return new WaitForSeconds(2f);
        SFXManager.instance.PlayMusicTrack("ShakespeareTheme", 1f, 1f);
        // The spotlight follows the body bone found by path under Nugget's transform, so it tracks
        // his animated body rather than his root position.
        FindAnyObjectByType<SpotlightBehavior>().SetSpotlightTarget(transform.Find("PlayerRoot/bodyBone/body"));
    }

    void KissOnForehead()
    {
        environmentDataController.AddWait();
        // Kiss and the GotKiss interaction wait for the 1.5 s walk to (1.45, -0.12).
        WalkStraightLine(new Vector3(1.45f, -0.12f), 1.5f, () =>
        {
            SetAnimatorTrigger("Kiss");
            DelayStartInteract(1.5f, "GotKiss");
            environmentDataController.RemoveWait();
        });
    }

    void DrinkPoison()
    {
        SetAnimatorTrigger("Drink");
        print("poison drink anim here");
        DelayStartInteract(1.5f, "Doth");
    }

    void RomeoDie()
    {
        // FallDown and StayDown are set back to back, the same pair used for Lily in KickTrays.
        SetAnimatorTrigger("FallDown");
        SetAnimatorTrigger("StayDown");
        DelayStartInteract(0.5f, "WithRomeo");
    }

    void StartFoam()
    {
        // The NuggetFoam system is looked up by name on each call. StopFoam looks it up again to
        // stop it.
        GameObject.Find("NuggetFoam").GetComponent<ParticleSystem>().Play();
        SetAnimatorTrigger("Squirm");
    }

    void StopFoam()
    {
        GameObject.Find("NuggetFoam").GetComponent<ParticleSystem>().Stop();
    }

    void HeadBangCafeteria()
    {
        environmentDataController.AddWait();
        // Walking version of the head-banging setup for the Cafeteria. On arrival the Teacher's
        // NoPlay line is also scheduled.
        WalkStraightLine(new Vector2(2.434f, -1.029f), 0, () =>
        {
            SetDirection(true);
            SetLockDirection(true);
            SetAnimatorTrigger("BangHead");
            UpdateNPCStatus("BangingHead");
            GetNPC("Teacher").DelayStartInteract(0.5f, "NoPlay");
            environmentDataController.RemoveWait();
        });
    }

    void DieFromPoison()
    {
        // Portrait 12 and a slowed animator at 0.3 speed stay in place while DelayLilyEnter brings
        // Lily in 1.5 s later. ActuallyDie then stops the animator.
        SetPortraitIndex(12);
        StartCoroutine(DelayLilyEnter());
        SlowAnimator(0.3f);
    }

    void ActuallyDie()
    {
        // Speed 0 freezes the current animation pose. The foam is stopped and Lily's Out line
        // follows after 1.5 s.
        animator.speed = 0;
        StopFoam();
        GetNPC("Lily").DelayStartInteract(1.5f, "Out");
    }

    IEnumerator DelayLilyEnter()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(1.5f);
        // Lily is turned left and locked before entering the Cafeteria from the Hallway side, so
        // she enters facing the scene.
        GetNPC("Lily").SetDirection(false);
        GetNPC("Lily").SetLockDirection(true);
        GetNPC("Lily").EnterRoomFromAccessPoint(Room.Cafeteria, Room.Hallway);
        GetNPC("Lily").DelayStartInteract(0.5f, "NuggetDead");
        GetNPC("Lily").SetPortraitIndex(10);
        environmentDataController.RemoveWait();
    }

    void DrinkAntidote()
    {
        print("todo drink anim");
        DelayStartInteract(0.5f, "Better");
        // UpIdFromDown and StopFoam undo the poison pose set up by RomeoDie and StartFoam.
        SetAnimatorTrigger("UpFromDown");
        StopFoam();
    }

    void DrinkNothing()
    {
        print("todo drink anim");
        DelayStartInteract(0.5f, "Nothing");
    }

    public void StartTransformHeadRecess() // Signal event
    {
        // Sets the StartHeadTransform status and starts the next interaction 0.5 s out, pointing
        // the camera at Nugget.
        UpdateNPCStatus("StartHeadTransform");
        DelayStartInteract(0.5f);
        SetCameraToSelf();
    }
    public void TransformHeadRecess()
    {
        UpdateParticleCollision();
        DelayStartInteract(1.5f);
        SetCameraToSelf();
        // Scales the head to 1.3 in ten 0.1 s yoyo loops, about 1 s, ending at the original scale.
        // The 1.5 passed to DelayStartInteract above is longer than that.
        headSprite.transform.DOScale(1.3f, 0.1f).SetLoops(10, LoopType.Yoyo).OnComplete(() =>
        {
            SetPortraitIndex(2);
            SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
            headExplosionParticles.Play();
            UpdateNPCStatus("FinishHeadTransform");
        });
    }

    void WalkToOzPlayStart()
    {
        WalkToPoint(new Vector3(-1.513f, -0.268f), 0, true);
    }

    public void TransformHeadInactive()
    {
        // Sets the head result without the tween. If TeacherOzRecruit entry 6 succeeded, Nugget is
        // placed at the Oz start point and the entry is set to Failure, so the placement happens
        // only once.
        SetPortraitIndex(2);
        UpdateNPCStatus("HeadTransformed");
        if (QuestLog.GetQuestEntryState("TeacherOzRecruit", 6) == QuestState.Success)
        {
            SetPosition(new Vector3(-1.513f, -0.268f));
            QuestLog.SetQuestEntryState("TeacherOzRecruit", 6, QuestState.Failure);
        }
    }

    void WalkToAgnes()
    {
        WalkStraightLine(new Vector2(0.161f, -0.753f), 0.5f, () =>
        {
            return;
        }, true);
    }

    void DropBrain()
    {
        Transform brain = GameObject.Find("BrainHolder").transform;
        // The brain holder moves linearly to (0.626, -0.752) in 0.5 s. The bounce, particles,
        // splatter and sound wait for it to land, while Agnes's interaction is scheduled 2 s out
        // from the start.
        brain.DOMove(new Vector3(0.626f, -0.752f), 0.5f, false).SetEase(Ease.Linear).OnComplete(() =>
        {
            brain.GetComponentInChildren<Animator>().SetTrigger("Bounce");
            GameObject.Find("BrainLandExplosion").GetComponent<ParticleSystem>().Play();
            GameObject.Find("BrainSplatter").GetComponent<SpriteRenderer>().enabled = true;
            SFXManager.instance.PlayEnvironmentSFX("GoreSplat3", 1);
            SetDirection(true);
            SetLockDirection(true);
        });
        NPCManager.Instance.GetNPC("Agnes").DelayStartInteract(2f);
    }

    void StartEatingBrain()
    {
        WalkStraightLine(new Vector2(0.501f, -0.729f), 1.5f, () =>
        {
            SetAnimatorTrigger("EatingBrain");
        }, true);
    }

    void WalkToBird()
    {
        environmentDataController.AddWait();
        // Facing is locked on arrival, so Nugget keeps facing the bird during TalkToBird1.
        WalkToPoint(new Vector2(-0.58f, -0.231f), 0, false, () =>
        {
            SetLockDirection(true);
            DelayStartInteract(0.5f, "TalkToBird1");
            environmentDataController.RemoveWait();
        });
    }

    void BeseechBird()
    {
        SFXManager.instance.PlayEnvironmentSFX("Bird");
        DelayStartInteract(1f, "ShowCured");
    }

    void BeseechBird2()
    {
        SFXManager.instance.PlayEnvironmentSFX("Bird");
        DelayStartInteract(1f, "NuggetAgrees");
    }

    void BeseechBird3()
    {
        SFXManager.instance.PlayEnvironmentSFX("Bird");
        SetLockDirection(false);
        DelayStartInteract(1f, "We'reGood");
        FacePlayer();
        SetLockDirection(false);
    }

    void WalkToLilyPlayground()
    {
        // Two separate waits: Nugget's walk releases one and the player's walk releases the other,
        // so the scene holds until both have arrived.
        environmentDataController.AddWait();
        WalkStraightLine(new Vector3(0.112f, -0.3f), 0, () =>
        {
            environmentDataController.RemoveWait();
        });
        environmentDataController.AddWait();
        GetPlayerController().WalkToPoint(new Vector3(0.357f, -0.3f), 0, () =>
        {
            GetPlayerController().SetDirection(false);
            environmentDataController.RemoveWait();
        });
    }

    void InspectSite()
    {
        // Nugget's Inspecting status and Lily's GetShovel status are set before he walks to
        // (-1.096, -0.394), the same spot Lily walks to in CaveDiveCoroutine.
        UpdateNPCStatus("Inspecting");
        GetNPC("Lily").UpdateNPCStatus("GetShovel");
        WalkStraightLine(new Vector2(-1.096f, -0.394f), 0, () =>
        {
            return;
        }, true);
    }

    void DumpNuggets()
    {
        environmentDataController.AddWait();
        // The player is sorted into group 1 for the walk off the roof edge. The Flail trigger,
        // roof rain and room switch coroutine start on arrival.
        GetPlayerController().SetSortingGroup(1);
        GetPlayerController().WalkStraightLine(new Vector2(2.13f, -0.485f), 1f, () =>
        {
            GetPlayerController().SetAnimatorTrigger("Flail");
            // The coroutine is started before this callback's RemoveWait, so its own AddWait is
            // already in place when this one is released.
            StartCoroutine(DelayRoomSwitchNuggets());
            GameObject.Find("NuggetRainRoofTop").GetComponent<ParticleSystem>().Play();
            environmentDataController.RemoveWait();
        });
    }

    IEnumerator DelayRoomSwitchNuggets()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(3f);
        GetPlayerController().SetAnimatorTrigger("Idle");
        // After 3 s the room changes to the Playground. The Playground rain, the Rain interaction
        // and the final RemoveWait happen in the room change callback.
        EnvironmentManager.Instance.ChangeRoom(Room.Playground, () =>
        {
            GameObject.Find("NuggetRainPlayground").GetComponent<ParticleSystem>().Play();
            DelayStartInteract(2f, "Rain");
            environmentDataController.RemoveWait();
            SetCameraToSelf();
        }, false);
    }

    void DiveIntoCave(string npcName)
    {
        StartCoroutine(CaveDiveCoroutine(npcName));
    }

    /// <summary>
    /// Moves the named NPC along the NuggetDivePathFollower spline by parenting it to the
    /// positioner and pushing the percent from 0 toward 1 over 0.5 s. If the NPC is Lily, she first
    /// walks to the cave spot for 0.25 s.
    /// </summary>
    IEnumerator CaveDiveCoroutine(string npcName)
    {
        environmentDataController.AddWait();
        if (npcName == "Lily")
        {
            GetNPC("Lily").WalkStraightLine(new Vector2(-1.096f, -0.394f), 0.25f, () =>
            {
                return;
            }, true);
            yield return new WaitForSeconds(0.25f);
        }

        Dreamteck.Splines.SplinePositioner sp = GameObject.Find("NuggetDivePathFollower").GetComponent<Dreamteck.Splines.SplinePositioner>();
        sp.SetPercent(0);
        // Parenting to the positioner makes the NPC follow it as SetPercent moves it along the
        // spline.
        GetNPC(npcName).transform.parent = sp.transform;
        float duration = 0.5f;
        float elapsed = 0;

        GetNPC(npcName).SetShadow(false);
        GetNPC(npcName).SetAnimatorTrigger("Dive");
        SFXManager.instance.PlayEnvironmentSFX("Boing");
        GetNPC(npcName).SetMaskInteraction(true);

        // Each pass adds one frame's deltaTime and yields for about a frame. At 60 fps that is
        // about 30 passes. The last percent can land slightly above 1, for example elapsed 0.51
        // gives 1.02.
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            sp.SetPercent(elapsed / duration);
            yield return new WaitForSeconds(Time.deltaTime);
        }
        // Either diver is moved into the Lab once the dive ends.
        GetNPC(npcName).ChangeRoom(Room.Lab, new Vector2(0, 0));
        // After Nugget's dive the wait is released right away with Lily's MoveIt line. After
        // Lily's dive the wait lasts until the RoofRight room change has run and the player has
        // jumped into the cave.
        if (npcName == "Nugget")
        {
            GetNPC("Lily").DelayStartInteract(0.5f, "MoveIt");
            environmentDataController.RemoveWait();
        }
        else if (npcName == "Lily")
        {
            EnvironmentManager.Instance.ChangeRoomFromID(Room.RoofRight, 1, () =>
            {
                GetPlayerController().JumpIntoCave();
                environmentDataController.RemoveWait();
            });
        }
    }

    public void Dig1Playground()
    {
        environmentDataController.AddWait();
        // dig2 and dig3 are registered with AddAppleEvent using 2 and 3 before the first dig
        // begins.
        environmentDataController.AddAppleEvent(2, dig2);
        environmentDataController.AddAppleEvent(3, dig3);
        SetCameraToSelf();
        // The dig moves him to x -1.267, then 0.5 s to x -1.224 with facing locked and a walk
        // delay of 1. The wait is released, and Dig1 set, only after the second move.
        WalkStraightLine(new Vector2(-1.267f, -0.394f), 0.5f, () =>
        {
            SetAnimatorTrigger("Dig");
            SetLockDirection(true);
            SetWalkDelay(1f);
            WalkStraightLine(new Vector2(-1.224f, -0.394f), 0.5f, () =>
            {
                SetLockDirection(false);
                environmentDataController.RemoveWait();
                UpdateNPCStatus("Dig1");
            });
        });
    }

    public void Dig2Playground()
    {
        environmentDataController.AddWait();
        SetCameraToSelf();
        // Same two moves as Dig1Playground, ending with the Dig2 status. Nothing else is queued.
        WalkStraightLine(new Vector2(-1.267f, -0.394f), 0.5f, () =>
        {
            SetAnimatorTrigger("Dig");
            SetLockDirection(true);
            SetWalkDelay(1f);
            WalkStraightLine(new Vector2(-1.224f, -0.394f), 0.5f, () =>
            {
                SetLockDirection(false);
                environmentDataController.RemoveWait();
                UpdateNPCStatus("Dig2");
            });
        });
    }

    public void Dig3Playground()
    {
        environmentDataController.AddWait();
        SetCameraToSelf();
        // The last dig stops at x -1.131, faces left and starts Phew 1 s later.
        WalkStraightLine(new Vector2(-1.131f, -0.394f), 0.5f, () =>
        {
            SetAnimatorTrigger("Dig");
            SetDirection(false);
            DelayStartInteract(1f, "Phew");
            environmentDataController.RemoveWait();
        });
    }

    public void Dig3Inactive()
    {
        // Places him where Dig3Playground ends and sets the NuggetHole swapper to sprite 2 without
        // the dig animation.
        SetPosition(new Vector2(-1.131f, -0.394f));
        SetDirection(false);
        GameObject.Find("NuggetHole").GetComponent<SpriteSwapper>().SetSprite(2);
    }

    public void Dig3General()
    {
        // Sets the Lua flag Env.DugHole. Nothing else happens here.
        DialogueLua.SetVariable("Env.DugHole", true);
    }

    public void Dig2Inactive()
    {
        // Places him near the end point of the second dig with the Dig2 status, without animation.
        SetPosition(new Vector2(-1.22f, -0.394f));
        SetDirection(false);
        UpdateNPCStatus("Dig2");
    }

    void GoSeeCave()
    {
        environmentDataController.AddWait();
        // The player's walk to (-1, -0.479) ends by starting Finished 0.5 s later and releasing
        // the wait.
        GetPlayerController().WalkToPoint(new Vector2(-1f, -0.479f), 0, () =>
        {
            DelayStartInteract(0.5f, "Finished");
            environmentDataController.RemoveWait();
        });
    }

    void DropPlayerIntoLab()
    {
        StartCoroutine(FallIntoLabCoroutine());
    }

    IEnumerator FallIntoLabCoroutine()
    {
        // The camera target is switched back to the player before the dive. The player then sinks
        // in 0.35 s, after a 1 s delay, with sorting group -2 so the player is drawn as part of
        // the landing.
        environmentDataController.AddWait();
        GetPlayerController().SetPlayerAsCameraTarget();
        GetPlayerController().SetAnimatorTrigger("Dive");
        GetPlayerController().SetAnimatorBool("OverrideWalk", true);
        yield return new WaitForSeconds(1f);
        ParticleSystem np = GameObject.Find("NuggetLandingParticles").GetComponent<ParticleSystem>();
        GetPlayerController().SetSortingGroup(-2);
        GetPlayerController().WalkStraightLine(new Vector2(-1.272f, -0.054f), 0.35f, () =>
        {
            np.Play();
            SFXManager.instance.PlayEnvironmentSFX("SubtleHit");
        });
        // The 1.5 s wait leaves time for the sink and the landing burst. The player is then placed
        // at (-1.282, 0) and jumps up to y -0.17 with the normal Player sorting group.
        yield return new WaitForSeconds(1.5f);
        GetPlayerController().SetPosition(new Vector2(-1.282f, 0));
        GetPlayerController().SetAnimatorTrigger("Jump");
        GetPlayerController().SetSortingGroup(SortingGroupID.Player);
        SFXManager.instance.PlayEnvironmentSFX("PlantPop");
        np.Play();
        GetNPC("Lily").SetLockDirection(false);
        GetPlayerController().WalkStraightLine(new Vector2(-1.282f, -0.17f), 0.5f, () =>
        {
            GetPlayerController().SetAnimatorBool("OverrideWalk", false);
            GetNPC("Lily").DelayStartInteract(1f, "Hurry");
            // The player's collider is turned back on only after the jump-up lands. DelayPopOut
            // turns the same collider off.
            GetPlayerController().SetCollider2D(true);
            environmentDataController.RemoveWait();
        });
    }

    void WalkToKevin()
    {
        environmentDataController.AddWait();
        // The Punch, the Kevin noise and Accepts all wait for Nugget to reach (-1.752, -0.343).
        WalkStraightLine(new Vector3(-1.752f, -0.343f), 1f, () =>
        {
            SetAnimatorTrigger("Punch");
            SFXManager.instance.PlayEnvironmentSFX("KevinNoise");
            DelayStartInteract(1f, "Accepts");
            environmentDataController.RemoveWait();
        });
    }

    void StandBackFromKevin()
    {
        // The player keeps their current height and only moves to x -1.41.
        float yPos = GetPlayerController().transform.position.y;
        GetPlayerController().WalkStraightLine(new Vector2(-1.41f, yPos), 0);
    }

    void UnderstandKevin()
    {
        SFXManager.instance.PlayEnvironmentSFX("KevinNoise");
        DelayStartInteract(1f, "Understand");
    }

    void WalkBackKevin()
    {
        SetDirection(true);
        // Nugget walks back to (-1.6, -0.382), the EndTime staging point. SoSad starts 1.5 s after
        // the call, whether or not the walk has finished.
        WalkStraightLine(new Vector2(-1.6f, -0.382f), 1f, null);
        DelayStartInteract(1.5f, "SoSad");
    }

    void StartWarning()
    {
        DelayStartInteract(0.5f, "Warning");
    }

    void JumpIntoGator()
    {
        // Two moves: a walk to (-1.612, -0.22), then a 0.5 s jump to (-1.884, -0.22) with the walk
        // override on. The wait is released after the jump.
        environmentDataController.AddWait();
        SetDirection(false);
        GetNPC("Lily").SetDirection(false);
        WalkStraightLine(new Vector3(-1.612f, -0.22f), 0, () =>
        {
            SetOverrideWalkAnim(true);
            SetAnimatorTrigger("Jump");
            WalkStraightLine(new Vector3(-1.884f, -0.22f), 0.5f, () =>
            {
                SetDirection(true);
                SetLockDirection(true);
                DelayStartInteract(0.5f, "Jump");
                environmentDataController.RemoveWait();
            });
        });
    }

    void LabExplode()
    {
        SFXManager.instance.PlayEnvironmentSFX("DistantExplosion");
        FindObjectOfType<ProCamera2DShake>().Shake(1);
        // The flare color has alpha 0 in its color value, and the LakeFlare drops by 1 local unit
        // and comes back through two yoyo loops.
        FindObjectOfType<ScreenFlare>().StartScreenFlare(new Color(0, 1, 0, 0), 1);
        GameObject.Find("LakeFlare").transform.DOLocalMoveY(-1, 1).SetLoops(2, LoopType.Yoyo);
        GetNPC("Davey").DelayStartInteract(2f, "Almost");
        SetPortraitIndex(14);
    }

    void LeaveAfterExplosion()
    {
        SetLockDirection(false);
        // Facing is unlocked so he can turn toward (1.765, -1.6). Lily's DidYou line runs on its
        // own 1 s timer alongside the walk.
        WalkStraightLine(new Vector2(1.765f, -1.6f), 0, () => { return; }, false);
        GetNPC("Lily").DelayStartInteract(1f, "DidYou");
    }

    public void FlingBackKevin()
    {
        // Only Nugget's knockback releases the wait. Lily's knockback callback only plays the hit
        // sound.
        environmentDataController.AddWait();
        SetOverrideWalkAnim(true);
        GetNPC("Lily").SetDirection(false);
        GetNPC("Lily").SetLockDirection(true);
        SetDirection(false);
        GetNPC("Lily").SetOverrideWalkAnim(true);
        GetNPC("Lily").SetAnimatorTrigger("FallDown");
        SetAnimatorTrigger("FallDown");
        GetNPC("Lily").WalkStraightLine(new Vector3(-1.184f, -0.452f), 0, () =>
        {
            SFXManager.instance.PlayEnvironmentSFX("SubtleHit");
        });
        WalkStraightLine(new Vector3(-1.352f, -0.382f), 0, () =>
        {
            DelayStartInteract(1f, "NoKevin");
            SFXManager.instance.PlayEnvironmentSFX("SubtleHit");
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// If Env.NuggetFlewAway is true, he is attached to the bird and set Flying without a shadow
    /// instead of using the base walk home. Otherwise the base walk home runs.
    /// </summary>
    public override void WalkHomeEndDay(float duration)
    {
        if (DialogueLua.GetVariable("Env.NuggetFlewAway").AsBool == true)
        {
            SetMaskInteraction(false);
            FindObjectOfType<BirdBehavior>().AttachNPC(transform);
            SetAnimatorTrigger("Flying");
            SetShadow(false);
        }
        else
        {
            base.WalkHomeEndDay(duration);
        }
    }

    /// <summary>
    /// The left arm is reset to defaultArm at once. The wait taken here is released at the end of
    /// DelayPopOut.
    /// </summary>
    void DropIntoCave()
    {
        environmentDataController.AddWait();
        leftArm.GetComponent<SpriteRenderer>().sprite = defaultArm;
        StartCoroutine(DelayPopOut());
    }

    /// <summary>
    /// Turns the player's collider off, shows Nugget cured and clean, then lands him in steps: 0.5
    /// s, 1 s, a 0.5 s drop with landing at 0.45 s, then 1.5 s before the arms-up hop. The
    /// RemoveWait comes about 3.45 s after the start.
    /// </summary>
    IEnumerator DelayPopOut()
    {
        NPCManager.Instance.GetPlayerController().SetCollider2D(false);
        SetPortraitIndex(6);
        bodySpriteRenderer.sprite = cleanBody;
        SetMaskInteraction(true);
        yield return new WaitForSeconds(0.5f);
        SetCameraToSelf();
        yield return new WaitForSeconds(1f);
        WalkStraightLine(new Vector3(0, -0.6f), 0.5f);
        yield return new WaitForSeconds(0.45f);
        GameObject.Find("NuggetLanding").GetComponent<ParticleSystem>().Play();
        SFXManager.instance.PlayEnvironmentSFX("Thud");
        yield return new WaitForSeconds(1.5f);
        SetAnimatorTrigger("ArmsUp");
        // The 0.2 s DOLocalMove hop to local y -0.35 is started without waiting for it. The second
        // landing burst and the interaction follow straight away.
        transform.DOLocalMove(new Vector3(0, -0.35f), 0.2f, false);
        SFXManager.instance.PlayEnvironmentSFX("Bang");
        GameObject.Find("NuggetLanding").GetComponent<ParticleSystem>().Play();
        DelayStartInteract(1);
        environmentDataController.RemoveWait();
    }

    void LowerBanner()
    {
        environmentDataController.AddWait();
        StartCoroutine(WaitFadeOut());
    }

    /// <summary>
    /// Ending sequence: rain, wave, banner drop, cheer and title theme at 2 s, heavy rain at 2.5 s,
    /// the farewell panel at 12.5 s, music fade and reset at 45.5 s, and the TitleScreen load at
    /// 47.5 s.
    /// </summary>
    IEnumerator WaitFadeOut()
    {
        GameObject.Find("SmallNuggetRain").GetComponent<ParticleSystem>().Play();
        NPCManager.Instance.GetPlayerController().SetAnimatorTrigger("Wave");
        GameObject.Find("Banner").transform.DOLocalMoveY(0.65f, 3, false);
        yield return new WaitForSeconds(2);
        SFXManager.instance.PlayEnvironmentSFX("Yay");
        SFXManager.instance.PlayMusicTrack("KG1Title", 0.1f, 1f);
        yield return new WaitForSeconds(0.5f);
        GameObject.Find("NuggetRain").GetComponent<ParticleSystem>().Play();
        yield return new WaitForSeconds(10);
        GameObject.Find("FarewellPanel").GetComponent<Animation>().Play();
        yield return new WaitForSeconds(33);
        SFXManager.instance.FadeOutMusic(2f, "None");
        // The dialogue database is reset and the environment is sent back to the title before the
        // scene load, so a new run starts from fresh Lua and quest values.
        DialogueManager.instance.ResetDatabase();
        environmentDataController.ResetToTitle();
        yield return new WaitForSeconds(2);
        UnityEngine.SceneManagement.SceneManager.LoadScene("TitleScreen");
    }

    void ShootBooboo()
    {
        // Sets Booboo as the target on Nugget's own animation events before the ShootGun trigger.
        // FreeOfGoo follows 2 s later.
        animationEvents.SetAntiGooTarget("Booboo");
        SetAnimatorTrigger("ShootGun");
        DelayStartInteract(2f, "FreeOfGoo");
    }

    public void StartArmTear()
    {
        DelayStartInteract(0.5f, "ArmTearing1");
    }

    void RipArmOff()
    {
        // Hides the left arm's renderer rather than swapping its sprite, and moves the body to
        // armTornBody while the stream and burst play.
        UpdateParticleCollision();
        SetAnimatorTrigger("Idle");
        leftArm.GetComponent<SpriteRenderer>().enabled = false;
        SFXManager.instance.PlayEnvironmentSFX("PlantRip");
        armStream.Play();
        armExplosion.Play();
        bodySpriteRenderer.sprite = armTornBody;
        DelayStartInteract(2f, "ArmTearing2");
    }

    IEnumerator WaitArmTear()
    {
        yield return new WaitForSeconds(0.05f);
    }

    void HowlBadDoggie()
    {
        // HowlBadDoggie and HowlBadDoggie2 each only advance the arm-tearing lines, to ArmTearing3
        // and ArmTearing4.
        DelayStartInteract(1.5f, "ArmTearing3");
    }

    void HowlBadDoggie2()
    {
        DelayStartInteract(1.5f, "ArmTearing4");
    }

    void CureRabbits()
    {
        // Bunny1 is set as the target before ShootTwice. Lily's HeardThings line is scheduled 3 s
        // out.
        animationEvents.SetAntiGooTarget("Bunny1");
        SetAnimatorTrigger("ShootTwice");
        GetNPC("Lily").DelayStartInteract(3f, "HeardThings");
    }

    // Nugget finality
    void SetUpAtLinda()
    {
        // DefaultEndEvent and BoobooArm are removed by name before the room change, so neither
        // fires during this staging.
        environmentDataController.RemoveAppleEvent("DefaultEndEvent");
        environmentDataController.RemoveAppleEvent("BoobooArm");
        EnvironmentManager.Instance.ChangeRoom(Room.Schoolyard, () =>
        {
            ChangeRoom(Room.Schoolyard, new Vector2(1.189f, -0.918f));
            GetNPC("Lily").ChangeRoom(Room.Schoolyard, new Vector2(0.952f, -0.744f));
            SetDirection(true);
            GetNPC("Lily").SetDirection(true);
            // Nugget, Lily, the player and both final bunnies are all set to sorting 11.
            // EnterLindaFinalCoroutine later drops the second bunny to 0.
            GetNPC("Lily").OverrideSortingGroup(11);
            OverrideSortingGroup(11);
            GetPlayerController().SetSortingGroup(11);
            GetPlayerController().SetDirection(true);
            GetPlayerController().SetLockDirection(true);
            HoldGuppyCured();
            // Davey's SummonLinda line is registered for when the Schoolyard starts, after the
            // positions above have been set.
            environmentDataController.AddStartEvent(() => GetNPC("Davey").DelayStartInteract(0.5f, "SummonLinda"), Room.Schoolyard, 0);
            GameObject.Find("FinalBunnySY1").GetComponent<FinalBunnyBehavior>().SetSortingOrder(11);
            GameObject.Find("FinalBunnySY2").GetComponent<FinalBunnyBehavior>().SetSortingOrder(11);
            GetPlayerController().SetPosition(new Vector3(1.073f, -0.825f));
            GetPlayerController().SetDirection(true);
        });
    }

    void HoldGuppyCured()
    {
        // Turns on the GuppyArms layer and shows the cured Guppy with its first child tinted
        // yellow. BeginReversion later hides that child.
        SetAnimatorWeight(1, 1);
        SetAnimatorTrigger("GuppyArms");
        guppyCuredHeld.enabled = true;
        guppyCuredHeld.transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = true;
        guppyCuredHeld.transform.GetChild(0).GetComponent<SpriteRenderer>().color = Color.yellow;
    }

    void AllEnterLindaFinal()
    {
        StartCoroutine(EnterLindaFinalCoroutine());
    }

    /// <summary>
    /// Staggered entrance: the player at 0 s, Nugget at 0.5 s, Lily at 1 s with her jump at 1.75 s,
    /// Davey at 2.25 s with his jump at 3.75 s, then the two bunnies. The barks and SlideInstead
    /// come at 7.75 s.
    /// </summary>
    IEnumerator EnterLindaFinalCoroutine()
    {
        environmentDataController.AddWait();
        PlayerController player = GetPlayerController();
        player.SetAnimatorBool("OverrideWalk", true);
        player.SetAnimatorTrigger("Jump");
        Vector2 destination = new Vector2(1.363f, -0.847f);
        FinalBunnyBehavior fb1 = GameObject.Find("FinalBunnySY1").GetComponent<FinalBunnyBehavior>();
        FinalBunnyBehavior fb2 = GameObject.Find("FinalBunnySY2").GetComponent<FinalBunnyBehavior>();
        // The second bunny drops to sorting 0 at the start, while the first keeps the 11 from
        // SetUpAtLinda until it moves.
        fb2.SetSortingOrder(0);
        player.WalkStraightLine(destination, 0.5f, () =>
        {
            player.SetAnimatorTrigger("Idle");
            player.SetAnimatorBool("OverrideWalk", false);
            player.SetDirection(false);
            // The player's collider is turned off on landing, so the player stays put at (1.363,
            // -0.847) during the others' jumps.
            player.SetCollider2D(false);
        });
        yield return new WaitForSeconds(0.5f);
        SetOverrideWalkAnim(true);
        SetAnimatorTrigger("Jump");
        WalkStraightLine(new Vector3(1.415f, -0.816f), 0.5f, () =>
        {
            SetDirection(false);
        });
        yield return new WaitForSeconds(0.5f);
        GetNPC("Lily").WalkStraightLine(new Vector3(1.187f, -0.868f), 0.75f);
        yield return new WaitForSeconds(0.75f);
        GetNPC("Lily").SetOverrideWalkAnim(true);
        GetNPC("Lily").SetAnimatorTrigger("Jump");
        GetNPC("Lily").WalkStraightLine(new Vector3(1.387f, -0.82f), 0.5f, () =>
        {
            GetNPC("Lily").SetDirection(false);
        });
        yield return new WaitForSeconds(0.5f);
        GetNPC("Davey").SetLockDirection(false);
        GetNPC("Davey").WalkToPoint(new Vector3(1.187f, -0.868f), 1.5f, false);
        yield return new WaitForSeconds(1.5f);
        GetNPC("Davey").SetOverrideWalkAnim(true);
        GetNPC("Davey").SetAnimatorTrigger("Jump");
        GetNPC("Davey").WalkStraightLine(new Vector3(1.363f, -0.834f), 0.5f, () =>
        {
            GetNPC("Davey").SetDirection(false);
        });
        yield return new WaitForSeconds(0.5f);
        fb1.WalkStraightLine(new Vector3(1.187f, -0.868f), 1f);
        yield return new WaitForSeconds(1.25f);
        fb1.WalkStraightLine(new Vector3(1.363f, -0.856f), 0.5f, () => { fb1.SetDirection(false); });
        fb2.WalkStraightLine(new Vector3(1.187f, -0.868f), 1f);
        yield return new WaitForSeconds(1.25f);
        fb2.WalkStraightLine(new Vector3(1.349f, -0.866f), 0.5f, () => { fb2.SetDirection(false); });
        yield return new WaitForSeconds(1f);
        SFXManager.instance.PlayEnvironmentSFX("DogBark");
        SFXManager.instance.DelayEnvironmentSFX("DogBark", 0.5f);
        GetNPC("Davey").DelayStartInteract(0.5f, "SlideInstead");
        environmentDataController.RemoveWait();
    }

    public void SetLabFinal()
    {
    }

    void EnterLabFinal()
    {
        environmentDataController.AddWait();
        // Nugget, Lily, Davey and the lab bunny all walk with a duration of 4, with walk delays of
        // 0, 0.5, 1 and 1.5. Only the bunny's arrival releases the wait.
        WalkToPoint(new Vector3(1.1f, -0.75f), 4f, false);
        GetNPC("Lily").SetWalkDelay(0.5f);
        GetNPC("Lily").WalkToPoint(new Vector3(1.1f, -0.5f), 4f, false);
        GetNPC("Davey").SetWalkDelay(1f);
        GetNPC("Davey").WalkToPoint(new Vector3(1.1f, -0.25f), 4f, false);
        FinalBunnyBehavior brownBun = GameObject.Find("FinalBunnyLab").GetComponent<FinalBunnyBehavior>();
        brownBun.SetWalkDelay(1.5f);
        brownBun.WalkToPoint(new Vector3(0.75f, -0.625f), 4f, false, () =>
        {
            environmentDataController.RemoveWait();
        });
    }

    void ThrowGuppy()
    {
        environmentDataController.AddWait();
        SetAnimatorTrigger("ThrowGuppy");
        // The GuppyArms layer is turned off 1 s after the throw trigger, so the throw plays with
        // the layer still on.
        StartCoroutine(DelayLayerWeight());
    }

    IEnumerator DelayLayerWeight()
    {
        yield return new WaitForSeconds(1);
        SetAnimatorWeight(1, 0);
    }

    void PositionAtReversion()
    {
        environmentDataController.AddWait();
        // Davey's and Lily's walks run alongside. Only Nugget's arrival, which re-shows the cured
        // Guppy and fires ComeGuppy, releases the wait.
        GetNPC("Davey").WalkStraightLine(new Vector3(1.45f, -0.168f), 0, () =>
        {
            GetNPC("Davey").SetAnimatorWeight(1, 1);
            GetNPC("Davey").SetLockDirection(true);
            GetNPC("Davey").SetAnimatorTrigger("Blind");
            SFXManager.instance.PlayEnvironmentSFX("KeyboardType");
        });
        GetNPC("Lily").WalkStraightLine(new Vector3(1.267f, -0.2f), 0);
        WalkStraightLine(new Vector3(0.605f, -0.78f), 0, () =>
        {
            HoldGuppyCured();
            FireDialogue("ComeGuppy");
            environmentDataController.RemoveWait();
        });
        GetPlayerController().WalkToPoint(new Vector2(1.65f, -0.2f), 0, null, false);
    }

    void WalkToChamber()
    {
        // Kevin is placed at (1, 0.035) facing right, while Nugget locks facing as he walks toward
        // the chamber.
        WalkToPoint(new Vector3(1.8f, -0.233f), 0, true);
        GetNPC("Kevin").SetDirection(true);
        GetNPC("Kevin").SetPosition(new Vector2(1f, 0.035f));
        SetLockDirection(true);
    }

    void OpenChamber()
    {
        // Moves the right chamber glass to local y 0.936. BeginReversion moves it to 0.370 and
        // RevertKevin moves it back to 0.936.
        GameObject.Find("ReversionChamberGlassRight").transform.DOLocalMoveY(0.936f, 0.25f, false);
        SFXManager.instance.PlayEnvironmentSFX("ReversionTubeOpen");
        DelayStartInteract(1f, "Glowing");
    }

    void EnterReversion()
    {
        environmentDataController.AddWait();
        // Sorting is overridden to -3 once he is inside, the same group KevinCured gets in
        // RevertKevin. Begin starts 0.5 s later.
        WalkStraightLine(new Vector3(1.9f, -0.026f), 1.5f, () =>
        {
            OverrideSortingGroup(-3);
            DelayStartInteract(0.5f, "Begin");
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Closes the right glass, starts the particles and the StartGoo trigger after 1 s, and after
    /// another 1 s turns off every cure flare, Nugget's glow and the held Guppy's tinted child
    /// before Transferring.
    /// </summary>
    IEnumerator BeginReversion()
    {
        environmentDataController.AddWait();
        SFXManager.instance.PlayEnvironmentSFX("KeyboardType");
        GameObject.Find("ReversionChamberGlassRight").transform.DOLocalMoveY(0.370f, 0.25f, false);
        SFXManager.instance.PlayEnvironmentSFX("ReversionTubeOpen");
        yield return new WaitForSeconds(1f);
        GameObject.Find("ReversionParticleRight").GetComponent<ParticleSystem>().Play();
        SFXManager.instance.PlayEnvironmentSFX("ReversionActivate");
        GameObject.Find("antiGooTubeAnimator").GetComponent<Animator>().SetTrigger("StartGoo");
        yield return new WaitForSeconds(1f);
        FindAnyObjectByType<CreatureManager>().SetAllCureFlares(false);
        cureGlow.enabled = false;
        guppyCuredHeld.transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = false;
        DelayStartInteract(1f, "Transferring");
        environmentDataController.RemoveWait();
    }

    IEnumerator RevertKevin()
    {
        environmentDataController.AddWait();
        // StopGoo ends the flow BeginReversion started. The left glass fades to opaque and back
        // over two 2 s yoyo loops while Kevin roars.
        GameObject.Find("antiGooTubeAnimator").GetComponent<Animator>().SetTrigger("StopGoo");
        SFXManager.instance.PlayEnvironmentSFX("KeyboardType");
        GetNPC("Lily").SetDirection(false);
        GameObject.Find("ReversionParticleLeft").GetComponent<ParticleSystem>().Play();
        GameObject.Find("ReversionChamberGlassLeftOpaque").GetComponent<SpriteRenderer>().DOFade(1, 2).SetLoops(2, LoopType.Yoyo);
        SFXManager.instance.PlayEnvironmentSFX("RevertKevin");
        GetNPC("Kevin").SetAnimatorTrigger("Roar");
        yield return new WaitForSeconds(2);
        GetNPC("Davey").SetAnimatorWeight(1, 0);
        GetNPC("Davey").SetDirection(false);
        GetPlayerController().SetDirection(false);
        GetPlayerController().SetLockDirection(true);
        // After 2 s Kevin is moved away to (0, 20) and KevinCured takes his place at (1, -0.048),
        // sorted at -3.
        GetNPC("Kevin").SetPosition(new Vector2(0, 20));
        GetNPC("KevinCured").OverrideSortingGroup(-3);
        GetNPC("KevinCured").SetPosition(new Vector2(1, -0.048f));
        yield return new WaitForSeconds(2);
        GameObject.Find("ReversionChamberGlassLeft").transform.DOLocalMoveY(0.936f, 0.25f, false);
        GameObject.Find("ReversionChamberGlassRight").transform.DOLocalMoveY(0.936f, 0.25f, false);
        SFXManager.instance.PlayEnvironmentSFX("ReversionTubeOpen");
        yield return new WaitForSeconds(1);
        // After the glass opens, Booboo, the bunny and Nugget walk out together and reset their
        // sorting on arrival. YouDidIt fires 1 s later.
        CreatureManager cm = FindAnyObjectByType<CreatureManager>();
        cm.booboo.WalkStraightLine(new Vector2(2.263f, -0.25f), 0, () =>
        {
            cm.booboo.SetSortingOrder(0);
            cm.booboo.SetDirection(false);
        });
        cm.bunny.WalkStraightLine(new Vector2(1.956f, -0.164f), 0, () =>
        {
            cm.bunny.SetSortingOrder(0);
            cm.bunny.SetDirection(false);
        });
        WalkStraightLine(new Vector3(1.8f, -0.236f), 0, () =>
        {
            OverrideSortingGroup(0);
            SetDirection(false);
        });
        yield return new WaitForSeconds(1);
        FireDialogue("YouDidIt");
        GetNPC("Lily").SetDirection(false);
        environmentDataController.RemoveWait();
    }
}
