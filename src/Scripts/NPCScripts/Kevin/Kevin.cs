/*
 * Runs Kevin's behaviour for each time period and his scripted kill, wake-up and cure sequences.
 * OnTimePeriodUpdated places him and sets his head sprite and animation from the current period
 * and quest states. It also registers killSchoolyard and killLab as apple events with the
 * environment controller. The kill paths mark the player dead, then run a coroutine: Kevin walks
 * beside the player, slashes, splits the player through KidCutBehavior and calls a death keyed by
 * context. Every slash reads the target last passed to animEvents.SetSlashTarget, so that call
 * must come before the "Slash" trigger.
 */
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using System.Collections;
using UnityEngine;

public class Kevin : NPCBehavior
{
    /// <summary>
    /// Holds the name of the slash target; each method that triggers "Slash" sets it first, because
    /// the value is kept between slashes.
    /// </summary>
    [SerializeField] private KevinAnimationEvents animEvents;
    /// <summary>
    /// Scheduled at apple 4 during SchoolyardTime; WakeUp later compares GetCurrentApple() against
    /// the same 4.
    /// </summary>
    [SerializeField] private AppleEvent killSchoolyard;
    [SerializeField] private AppleEvent killLab;
    /// <summary>
    /// The three head sprites are assigned straight to headSprite, so the head changes as soon as
    /// the animator trigger fires.
    /// </summary>
    [SerializeField] private Sprite awakeHead;
    [SerializeField] private Sprite sleepHead;
    [SerializeField] private Sprite curedHead;
    /// <summary>
    /// Plays while Kevin sleeps in the schoolyard; the wake-up coroutines stop and clear it so no
    /// leftover Z's stay on screen.
    /// </summary>
    [SerializeField] private ParticleSystem zParticles;

    /// <summary>
    /// The base update runs first; a period with no case here, or a case whose quest check fails,
    /// keeps whatever the base left.
    /// </summary>
    public override void OnTimePeriodUpdated()
    {
        base.OnTimePeriodUpdated();

        switch (environmentDataController.GetCurrentTime())
        {
            case TimePeriod.SchoolyardTime:
                {
                    environmentDataController.AddAppleEvent(4, killSchoolyard);
                    // The trigger is delayed by 1 s while the sprite and particles switch at once.
                    DelaySetAnimatorTrigger("Sleep", 1f);
                    headSprite.sprite = sleepHead;
                    zParticles.Play();
                }
                break;
            case TimePeriod.MorningTime:
                {
                    zParticles.Stop();
                }
                break;
            case TimePeriod.RecessTime:
                {
                    headSprite.sprite = awakeHead;

                    // Only after FinalMorningTime has succeeded does Kevin move to a fixed Lab2
                    // spot, where he idles with sorting group -3.
                    if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
                    {
                        ChangeRoom(Room.Lab2, new Vector2(1.037f, 0.035f));
                        SetDirection(false);
                        SetAnimatorTrigger("Idle");
                        OverrideSortingGroup(-3);
                    }
                }
                break;
            case TimePeriod.EndTime:
                {
                    SetAnimatorTrigger("WakeUp");
                    headSprite.sprite = awakeHead;

                    // With NuggetRecess succeeded, Kevin is repositioned in place and killLab is
                    // scheduled at apple 1.
                    if (QuestLog.GetQuestState("NuggetRecess") == QuestState.Success)
                    {
                        SetPosition(new Vector2(-1.995f, -0.368f));
                        environmentDataController.AddAppleEvent(1, killLab);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Sets the player dead before the bell and the wake-up sequence start.
    /// </summary>
    public void KillSchoolyard()
    {
        environmentDataController.SetPlayerState(PlayerState.Dead);

        SFXManager.instance.PlayEnvironmentSFX("Bell", 6);

        StartCoroutine(WakeUp());
    }

    /// <summary>
    /// Clears IsMoving and forces Idle so the player stands still while Kevin walks over.
    /// </summary>
    public void StepOnHay()
    {
        SFXManager.instance.PlayEnvironmentSFX("HayStep");
        NPCManager.Instance.GetPlayerController().SetAnimatorBool("IsMoving", false);
        NPCManager.Instance.GetPlayerController().SetAnimatorTrigger("Idle");
        environmentDataController.SetPlayerState(PlayerState.Dead);

        StartCoroutine(WakeUp());
    }

    void GetCureGun()
    {
        SFXManager.instance.PlayEnvironmentSFX("Bell");
        StartCoroutine(WakeUpGun());
    }

    /// <summary>
    /// Holds one wait for the whole sequence and releases it only when Kevin reaches his point and
    /// the Principal's "Fire!" conversation is queued.
    /// </summary>
    IEnumerator WakeUpGun()
    {
        environmentDataController.AddWait();
        zParticles.Stop();
        zParticles.Clear();
        yield return new WaitForSeconds(1f);

        SetCameraToSelf();
        SetAnimatorTrigger("WakeUp");
        headSprite.sprite = awakeHead;
        SFXManager.instance.PlayEnvironmentSFX("KevinWakeUp");

        yield return new WaitForSeconds(1f);
        WalkToPoint(new Vector3(-0.158f, -0.46f), 0, false, () =>
        {
            GetNPC("Principal").DelayStartInteract(0.5f, "Fire!");
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Timeline: 1 s, wake; 2 s, walk to the player; walk time + 0.5 s, slash; 2 s, split sound; 1
    /// s, fall apart; 3 s, death.
    /// </summary>
    IEnumerator WakeUp()
    {
        zParticles.Stop();
        zParticles.Clear();
        yield return new WaitForSeconds(1f);

        SetCameraToSelf();
        SetAnimatorTrigger("WakeUp");
        headSprite.sprite = awakeHead;
        SFXManager.instance.PlayEnvironmentSFX("KevinWakeUp");

        yield return new WaitForSeconds(2f);

        // Kevin stands on the player's side nearest him. For example, with the player at x=0 and
        // Kevin at x=1, faceLeft is true and the target is x=0.3. If CheckPath fails there, Kevin
        // uses x=-0.3 instead.
        bool faceLeft = NPCManager.Instance.GetPlayerController().transform.position.x < transform.position.x;
        Vector3 offset = new Vector3(-0.3f, 0.025f, 0f);
        if (faceLeft) offset = new Vector3(0.3f, 0.025f, 0f);

        if (!CheckPath(NPCManager.Instance.GetPlayerPosition() + offset))
        {
            if (faceLeft)
            {
                offset = new Vector3(-0.3f, 0.025f, 0f);
            }
            else
            {
                offset = new Vector3(0.3f, 0.025f, 0f);
            }
        }

        WalkToPoint(NPCManager.Instance.GetPlayerPosition() + offset, 0, false, () =>
        {
            FacePlayer();
            NPCManager.Instance.GetPlayerController().FaceNPC("Kevin");
        });
        // GetLatestDuration() is read right after WalkToPoint starts, so the wait follows that
        // walk's length plus 0.5 s.
        yield return new WaitForSeconds(GetLatestDuration() + 0.5f);

        animEvents.SetSlashTarget("Player");
        SetAnimatorTrigger("Slash");
        // Raised to 2 only for the slash and reset to 0 once the player falls apart.
        OverrideSortingGroup(2);
        yield return new WaitForSeconds(2f);
        SFXManager.instance.PlayEnvironmentSFX("PlayerSplit");
        yield return new WaitForSeconds(1f);

        OverrideSortingGroup(0);
        FindAnyObjectByType<KidCutBehavior>().FallApart();

        yield return new WaitForSeconds(3f);
        // The death key depends on the apple count: at apple 3 it is "KevinHay", and at 4 or more
        // it is "Kevin".
        if (environmentDataController.GetCurrentApple() < 4)
        {
            NPCManager.Instance.GetPlayerController().CallDeath("KevinHay");
        }
        else
        {
            NPCManager.Instance.GetPlayerController().CallDeath("Kevin");
        }
    }

    /// <summary>
    /// Sets the anti-goo target before the player's gun triggers. "TakeGunOut" and "ShootGun" are
    /// set in the same frame. The Principal continues with "InThere" 3 s later.
    /// </summary>
    private void ShootKevinCure()
    {
        GetPlayerController().SetDirection(false);
        FindAnyObjectByType<PlayerAnimationEvents>().SetAntiGooTarget("Kevin");
        GetPlayerController().SetAnimatorTrigger("TakeGunOut");
        GetPlayerController().SetAnimatorTrigger("ShootGun");

        GetNPC("Principal").DelayStartInteract(3f, "InThere");
    }

    /// <summary>
    /// Swaps the head to curedHead at the moment of the hit.
    /// </summary>
    public void GetShotCured()
    {
        SFXManager.instance.PlayEnvironmentSFX("DogHurt");
        SetAnimatorTrigger("GetHit");
        headSprite.sprite = curedHead;
    }

    /// <summary>
    /// Targets the Principal before walking so the slash at arrival hits him; the wait lasts until
    /// "GoodKevin" is queued.
    /// </summary>
    private void BreakChain()
    {
        environmentDataController.AddWait();
        animEvents.SetSlashTarget("Principal");
        WalkStraightLine(new Vector2(2.2f, -0.84f), 0f, callback: () =>
        {
            OverrideSortingGroup(1);
            SetAnimatorTrigger("Slash");
            GetNPC("Principal").DelayStartInteract(1f, "GoodKevin");
            environmentDataController.RemoveWait();
        });
    }

    private void KevinAgree()
    {
        SetAnimatorTrigger("Roar");
        GetNPC("Principal").DelayStartInteract(1f, "SoMuch");
        OverrideSortingGroup(0);
    }

    /// <summary>
    /// Runs only while entry 1 of NuggetLab is not Success; StartKillLab uses the same check.
    /// </summary>
    void KillPlayerNugget()
    {
        if (QuestLog.GetQuestEntryState("NuggetLab", 1) != QuestState.Success)
        {
            environmentDataController.SetPlayerState(PlayerState.Dead);
            StartCoroutine(WalkToKillPlayer());
        }
    }

    /// <summary>
    /// Unlike WakeUp, it has no wake-up and always tries the left offset first. It falls back to
    /// the right without a second path check, and it ends with death key "Kevin2".
    /// </summary>
    IEnumerator WalkToKillPlayer()
    {
        animEvents.SetSlashTarget("Player");

        Vector3 offset = new Vector3(-0.3f, 0.025f, 0f);
        if (!CheckPath(NPCManager.Instance.GetPlayerPosition() + offset))
        {
            offset = new Vector3(0.3f, 0.025f, 0f);
        }

        WalkToPoint(NPCManager.Instance.GetPlayerPosition() + offset, 0, false, () =>
        {
            FacePlayer();
            NPCManager.Instance.GetPlayerController().FaceNPC("Kevin");
        });
        yield return new WaitForSeconds(GetLatestDuration() + 0.5f);

        SetAnimatorTrigger("Slash");
        OverrideSortingGroup(2);
        yield return new WaitForSeconds(2f);
        SFXManager.instance.PlayEnvironmentSFX("PlayerSplit");
        yield return new WaitForSeconds(1f);

        OverrideSortingGroup(0);
        FindAnyObjectByType<KidCutBehavior>().FallApart();

        yield return new WaitForSeconds(3f);
        NPCManager.Instance.GetPlayerController().CallDeath("Kevin2");
    }

    /// <summary>
    /// Empty on purpose, so portrait index requests for Kevin have no effect.
    /// </summary>
    public override void SetPortraitIndex(int portraitIndex)
    {
        return;
    }

    /// <summary>
    /// The 2 s walk delay lets the roar play before Kevin moves; on arrival he roars again, Nugget
    /// gets "CodeIs" and the Linda code is generated.
    /// </summary>
    public void WalkToRegisSlide()
    {
        environmentDataController.AddWait();
        SetAnimatorTrigger("Roar");
        SetWalkDelay(2f);
        WalkToPoint(new Vector3(1.668f, -0.5f), 3f, false, () =>
        {
            SetAnimatorTrigger("Roar");
            GetNPC("Nugget").DelayStartInteract(1f, "CodeIs");
            FindAnyObjectByType<CodeModuleBehavior>().GenerateLindaCode();
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Roars, then hands the conversation to Nugget's "Croc" after 1 s; CrocCorrection does the
    /// same with "Alligator".
    /// </summary>
    void KevinExplainLinda()
    {
        SetAnimatorTrigger("Roar");
        GetNPC("Nugget").DelayStartInteract(1f, "Croc");
    }

    void CrocCorrection()
    {
        SetAnimatorTrigger("Roar");
        GetNPC("Nugget").DelayStartInteract(1f, "Alligator");
    }

    /// <summary>
    /// Walks to a fixed point and slashes with Nugget set as the target.
    /// </summary>
    public void StartKillLab()
    {
        if (QuestLog.GetQuestEntryState("NuggetLab", 1) != QuestState.Success)
        {
            environmentDataController.AddWait();
            SetAnimatorTrigger("Roar");
            SetWalkDelay(1f);
            WalkStraightLine(new Vector2(-1.873f, -0.368f), callback: () =>
            {
                animEvents.SetSlashTarget("Nugget");
                SetAnimatorTrigger("Slash");
            });
        }
    }
}
