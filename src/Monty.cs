/*
 * Drives one NPC through the school day by reading quest states from the Dialogue System's
 * QuestLog, then choosing his dialogue status, room, position and the weight of animator layer 1.
 * The private methods are scripted beats: each moves him or the player, plays sounds, and usually
 * chains to the next conversation step with DelayStartInteract after a short pause. Several beats
 * call environmentDataController.AddWait before a walk and RemoveWait only in the walk's final
 * callback, so that wait stays held for the whole movement.
 */
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using System.Collections;
using UnityEngine;

public class Monty : NPCBehavior
{
    [SerializeField] SpriteRenderer bodySprite;
    [SerializeField] Sprite bloodyBody;
    [SerializeField] ParticleSystem headBlood;

    /// <summary>
    /// Layer 1 gets full weight only while FelixSchoolyard is active. The time-period switch below
    /// can then overwrite the status, room and layer weight.
    /// </summary>
    public override void OnTimePeriodUpdated()
    {
        base.OnTimePeriodUpdated();

        if (QuestLog.GetQuestState("FelixSchoolyard") == QuestState.Active)
        {
            animator.SetLayerWeight(1, 1);
        }
        else
        {
            animator.SetLayerWeight(1, 0);
        }

        switch (environmentDataController.GetCurrentTime())
        {
            case TimePeriod.MorningTime:

                if (QuestLog.GetQuestState("FelixSchoolyard") != QuestState.Active)
                {
                    UpdateNPCStatus("Nice");
                }

                break;
            case TimePeriod.LunchTime:

                // Only the first matching condition applies. The two failure checks are reached
                // only while FelixMorningTime is active, so a failed FinalMorningTime never moves
                // him to the classroom if AboutTime was chosen.
                if(QuestLog.GetQuestState("FelixMorningTime") != QuestState.Active)
                {
                    UpdateNPCStatus("AboutTime");
                }
                else if (QuestLog.GetQuestState("NuggetSchoolyard") == QuestState.Failure)
                {
                    UpdateNPCStatus("WhereIsHe");                    
                }
                else if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Failure)
                {
                    ChangeRoom(Room.Classroom, new Vector3(0.234f,-0.043f));
                    SetDirection(false);
                    SetLockDirection(true);
                    UpdateNPCStatus("Penny");
                    SetAnimatorTrigger("Blind");
                    // Sets layer 1 back to full weight, because the check at the top of the method
                    // may have set it to 0.
                    animator.SetLayerWeight(1, 1);
                }


                break;
            case TimePeriod.RecessTime:

                if (QuestLog.GetQuestState("DaveyMorningTime") == QuestState.Failure)
                {
                    ChangeRoom(Room.Playground, new Vector3(0.037f, -0.238f));
                }

                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Removes the apple event, then starts the arm fade and the sound together. ArmsWork begins
    /// 1.5 seconds later, after the roughly one-second fade has finished.
    /// </summary>
    void LowerArms()
    {
        environmentDataController.RemoveAppleEvent("BeepBoopMonty");

        StartCoroutine(LowerArmsOverTime());

        SFXManager.instance.PlayEnvironmentSFX("MontyArms");

        DelayStartInteract(1.5f, "ArmsWork");
    }

    /// <summary>
    /// Lowers layer 1 from 1 to 0 over about one second of frame time. At 60 fps each frame removes
    /// about 0.0167, so the loop runs about 60 times.
    /// </summary>
    IEnumerator LowerArmsOverTime()
    {
        float percentage = 1;
        while (percentage > 0)
        {
            animator.SetLayerWeight(1, percentage);

            yield return null;

            percentage -= Time.deltaTime;
        }
        // The loop ends once percentage is at or below 0 without applying that value, so this line
        // makes sure the weight ends at exactly 0.
        animator.SetLayerWeight(1, 0);
    }

    void WalkToHouse()
    {
        WalkStraightLine(new Vector3(-1.34f, -0.859f), 0, () => { DelayStartInteract(0.5f, "StartTutoring"); }, false);
    }

    void WalkToBox()
    {
        environmentDataController.AddWait();
        WalkToPoint(new Vector3(1.434f, -0.45f), 1, false, () => { environmentDataController.RemoveWait(); }, false);
    }

    void WalkToBeep()
    {
        environmentDataController.AddWait();
        // Locks his facing before the Control step starts, so the coming interaction does not turn
        // him.
        WalkToPoint(new Vector3(0.245f, -0.043f), 0,false, () => { SetLockDirection(true); DelayStartInteract(0.5f, "Control"); environmentDataController.RemoveWait(); }, false);
    }

    void OpenClass()
    {
        SFXManager.instance.PlayMusicTrack("KG3ThemeNew");

        SFXManager.instance.PlayEnvironmentSFX("LockdownClassroomDoor");

        DelayStartInteract(1f, "DoorOpened");
    }

    void StartIntercom()
    {
        SFXManager.instance.PlayEnvironmentSFX("Intercom");

        DelayStartInteract(1f, "Intercom");

        GetNPC("Alice").SetPortraitIndex(0);
    }

    public void ApplyBloodyBody()
    {
        headBlood.Play();

        bodySprite.sprite = bloodyBody;
    }

    void FollowCarla()
    {
        WalkToPoint(new Vector3(0.8f, -0.974f),2.5f, false, () => { SetLockDirection(true); }, false);
    }

    void ClimbLadder()
    {
        environmentDataController.AddWait();

        // The walk animation is overridden so that the Climb trigger is not replaced while DOTween
        // raises him to y 1.4 at a linear pace over 3 seconds. When the tween ends, he returns to
        // idle, moves to the roof room with status "This", and the wait is released.
        WalkToPoint(new Vector3(1.229f,-0.111f), 0, false, ()=> { SetOverrideWalkAnim(true); SetAnimatorTrigger("Climb"); transform.DOMoveY(1.4f, 3).SetEase(Ease.Linear).OnComplete(() => { SetOverrideWalkAnim(false); SetAnimatorTrigger("Idle"); ChangeRoom(Room.RoofLeft, new Vector2(-0.065f, -0.8f)); UpdateNPCStatus("This"); environmentDataController.RemoveWait(); }); }, false);
    }

    /// <summary>
    /// Places him at the bottom of the roof ladder with mask interaction on during the climb. A
    /// second short walk up to y -0.311 follows, then Backstab starts after 0.5 seconds.
    /// </summary>
    public void ClimbLadderRoof()
    {
        NPCManager.Instance.SetLockCamera(false);

        environmentDataController.AddWait();

        SetCameraToSelf();

        SetMaskInteraction(true);
        ChangeRoom(Room.RoofLeft, new Vector3(1.742f, -0.93f));

        SetOverrideWalkAnim(true);
        SetAnimatorTrigger("Climb");
        WalkStraightLine(new Vector3(1.472f, -0.455f), 0, () => { SetOverrideWalkAnim(false); SetMaskInteraction(false); WalkStraightLine(new Vector3(1.472f,-0.311f),0,()=> { DelayStartInteract(0.5f, "Backstab"); environmentDataController.RemoveWait(); } ,false,false); }, false);
    }

    void JumpInChopper()
    {
        environmentDataController.AddWait();
        // Three straight-line walks are nested in each other's callbacks: the walk to the chopper,
        // the jump with the walk animation overridden, and a final step after he is masked inside.
        // The wait is released only after the third walk.
        WalkStraightLine(new Vector3(-0.272f, -0.756f), 0, () => { SetAnimatorTrigger("Jump");SetOverrideWalkAnim(true);WalkStraightLine(new Vector3(-0.3f, -0.5f), 0.5f, () => { SetOverrideWalkAnim(false); SetMaskInteractionInsideMask(); WalkStraightLine(new Vector3(-0.216f, -0.477f), 0, () => { environmentDataController.RemoveWait(); }, false, false); }); }, false, false);
    }

    void RingBellRoof()
    {
        SFXManager.instance.PlayEnvironmentSFX("Bell");
        DelayStartInteract(1.5f, "Take");
    }

    void UnblockLadder()
    {
        WalkStraightLine(new Vector3(-0.341f, -0.665f),0, null, true, false);
    }

    void GetPushed()
    {
        // The player walks up, faces him and punches, and his GetHit trigger fires 0.3 seconds
        // after the punch. Divert is timed from this call, not from the end of the walk.
        GetPlayerController().WalkStraightLine(new Vector2(-0.097f, -0.238f), 0.5f, ()=> { GetPlayerController().SetDirection(true); SetDirection(false); GetPlayerController().SetAnimatorTrigger("Punch"); DelaySetAnimatorTrigger("GetHit", 0.3f); });

        DelayStartInteract(2, "Divert");
    }

    /// <summary>
    /// Sets the Dead state first, then times the kick: 0.5 seconds to the kick, 0.25 seconds to the
    /// hit, then the player flies tilted 40 degrees. The landing callback finds the particle
    /// objects by name, hides the player and clears the tilt. CallDeath runs 3 seconds after the
    /// launch, about 3.75 seconds after the start.
    /// </summary>
    IEnumerator KickPlayer()
    {
        environmentDataController.SetPlayerState(PlayerState.Dead, false);

        PlayerController player = GetPlayerController();

        player.SetPlayerAsCameraTarget();

        SFXManager.instance.PlayEnvironmentSFX("MontyArms");

        yield return new WaitForSeconds(0.5f);

        SetAnimatorTrigger("Kick");

        yield return new WaitForSeconds(0.25f);

        SFXManager.instance.PlayEnvironmentSFX("BasicHit");

        player.OverrideWalk(true);

        player.SetAnimatorTrigger("Flail");
        player.transform.eulerAngles = new Vector3(0, 0, 40);
        player.SetLockDirection(true);
        player.SetShadowEnabled(false);
        player.WalkStraightLine(new Vector2(-2.466f, 0.244f), 0.5f, () => { SFXManager.instance.PlayEnvironmentSFX("WindowThud"); SFXManager.instance.PlayEnvironmentSFX("GoreSplat2"); GameObject.Find("KickedExplosion").GetComponent<ParticleSystem>().Play(); GameObject.Find("KickedGibbets").GetComponent<ParticleSystem>().Play(); player.SetPlayerSpritesEnabled(false); player.transform.eulerAngles = Vector3.zero;});

        yield return new WaitForSeconds(1);

        SFXManager.instance.PlayEnvironmentSFX("GoreSplat1");

        yield return new WaitForSeconds(2);

        player.CallDeath("Kicked");
    }

    /// <summary>
    /// A failed FelixStudyHall replaces the normal walk home and marks the player's day as ended.
    /// Entry 3 failing picks the walk to the left, facing locked; otherwise he falls into the
    /// schoolyard.
    /// </summary>
    public override void WalkHomeEndDay(float duration)
    {
        if (QuestLog.GetQuestState("FelixStudyHall") == QuestState.Failure)
        {
            NPCManager.Instance.GetPlayerController().SetEndDay(true);
            if(QuestLog.GetQuestEntryState("FelixStudyHall",3) == QuestState.Failure)
            {
                SetCameraToSelf();
                WalkToPoint(new Vector3(-1.537f,-0.9f), 4,false,()=> { SetDirection(false); SetLockDirection(true); }, false);             
            }
            else
            {
                SetOverrideWalkAnim(true);

                SetAnimatorTrigger("FallDown");

                // Starts him at y 10, high above the landing point at y -0.7. On landing the
                // crater is shown, the phone rings a second later, and animator speed drops to
                // 0.1.
                SetPosition(new Vector3(-0.88f, 10));

                SetWalkDelay(5);

                WalkStraightLine(new Vector3(-0.88f, -0.7f), 1.5f, () => { SetLockDirection(true); GameObject.Find("MontyDirtExplosion").GetComponent<ParticleSystem>().Play(); GameObject.Find("SchoolyardCrater").GetComponent<SpriteRenderer>().enabled = true; SFXManager.instance.PlayEnvironmentSFX("Thud"); SFXManager.instance.DelayEnvironmentSFX("PhoneRing", 1); animator.speed = 0.1f; }, false, false);
            }
        }
        else
        {
            base.WalkHomeEndDay(duration);       
        }
    }

    void DelayPhoneHuxley()
    {
        SFXManager.instance.PlayEnvironmentSFX("PhoneRing");
        DelayStartInteract(2.5f, "DontAnswer");
    }

    void PickUpPhone()
    {
        // On arrival, attaches the Phone_Held object as his held item at offset (0.02, 0) and
        // plays the Punch trigger.
        WalkStraightLine(new Vector3(-1.617f,-0.9f), 0.5f, ()=> { SetPickupItem(GameObject.Find("Phone_Held").transform,new Vector2(0.02f,0),Vector3.zero); SetAnimatorTrigger("Punch"); },false,false);
    }

    void LeaveFelixEndDay()
    {
        SetLockDirection(false);
        environmentDataController.AddWait();
        // Adds Phone to the inventory and clears his held object, then walks him down to y -1.46.
        // The camera returns to the player, Gone starts after 0.5 seconds, and the wait is
        // released.
        WalkStraightLine(new Vector3(-1.41f, -0.9f), 0,()=> { FindAnyObjectByType<InventoryBehavior>().GetItem("Phone"); ResetHeldObject(); WalkStraightLine(new Vector3(-1.41f, -1.46f), 0, () => { GetPlayerController().SetPlayerAsCameraTarget(); DelayStartInteract(0.5f, "Gone"); environmentDataController.RemoveWait(); }, false, false); }, false, false);
    }

    void FinishDaySerum()
    {
        GetPlayerController().WalkHomeEndDay(3);
        // Besides walking the player home over 3 seconds, unlocks SuperCure on the end-of-day
        // panel.
        FindAnyObjectByType<EndDayPanel>().SetUnlockedItem("SuperCure");
    }

    void ApproachBody()
    {
        // The phone is added to the inventory only when the player reaches the body.
        GetPlayerController().WalkStraightLine(new Vector2(-0.88f,-0.6f), 0, ()=> { FindAnyObjectByType<InventoryBehavior>().GetItem("Phone"); });
    }
}
