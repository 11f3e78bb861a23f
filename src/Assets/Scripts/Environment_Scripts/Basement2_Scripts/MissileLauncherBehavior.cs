using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class MissileLauncherBehavior : MonoBehaviour
{
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private SpriteRenderer[] missileFlares;
    [SerializeField]
    private ParticleSystem[] missileParticles;
    [SerializeField]
    private VoidEventChannel timePeriodUpdated;

    private void OnEnable()
    {
        timePeriodUpdated.OnEventRaised += ResetMissileLauncher;
    }

    private void OnDisable()
    {
        timePeriodUpdated.OnEventRaised -= ResetMissileLauncher;
    }

    void ResetMissileLauncher()
    {
        animator.SetTrigger("Reset");
        // Resets only indices 0 to 2, so both arrays need at least three entries; any later
        // entries keep their state.
        for (int i = 0; i < 3; i ++)
        {
            missileFlares[i].enabled = false;
            missileParticles[i].Stop();
        }
    }

    public void AimMissiles()
    {
        animator.SetTrigger("Aim");
        SFXManager.instance.PlayEnvironmentSFX("MontyArms");
    }
    
    public void AimHigh()
    {
        animator.SetTrigger("AimHigh");
        SFXManager.instance.PlayEnvironmentSFX("MontyArms");
    }

    public void AimLow()
    {
        animator.SetTrigger("AimLow");
        SFXManager.instance.PlayEnvironmentSFX("MontyArms");
    }

    public void FireMissile(int missile)
    {
        //turn on missile
        SFXManager.instance.PlayEnvironmentSFX("MissileLaunch");
        // The index is not range-checked and must be valid for both missileFlares and
        // missileParticles.
        missileFlares[missile].enabled = true;
        missileParticles[missile].Play();
    }

    void LaunchMissile()
    {
        // The Launch trigger fires 0.5 s later through DelayLaunch, not on this frame.
        StartCoroutine(DelayLaunch(0.5f));
    }

    void LaunchMissileMonty()
    {
        StartCoroutine(DelayLaunch(0.5f));
        // This 5.5 s delay counts from this call, so Monty's "There" interaction starts 5 s after
        // the Launch trigger.
        NPCManager.Instance.GetNPC("Monty").DelayStartInteract(5.5f, "There");
    }
    
    IEnumerator DelayLaunch(float delay)
    {
        yield return new WaitForSeconds(delay);
        animator.SetTrigger("Launch");
    }

    public void HitEveryoneLab2()
    {
        // Uses the first MissileCharacterExplosions found in the loaded scenes; if none exists,
        // the call throws.
        FindAnyObjectByType<MissileCharacterExplosions>().Explode();
    }

    public void HitChopper()
    {
        // Once the FinalMorningTime quest is Success, the helicopter is left intact.
        if (QuestLog.GetQuestState("FinalMorningTime") != QuestState.Success)
        {
            FindAnyObjectByType<HelicopterBehavior>().Explode();
        }
    }
    
    public void PowerDown()
    {
        SFXManager.instance.PlayEnvironmentSFX("PowerDown");
        animator.SetTrigger("PowerDown");
    }

    public void ExplodeOffScreen()
    {
        SFXManager.instance.StopLoop();
        SFXManager.instance.PlayEnvironmentSFX("HelicopterExplosion");
        // Drops the launcher from the camera targets before the shake and flare tween.
        NPCManager.Instance.RemoveCameraTarget(transform);
        NPCManager.Instance.ShakeCamera(2);
        // Two yoyo loops move the flare to x = -2.3 over 1 s and back over 1 s. The object is
        // looked up by name and must be active.
        GameObject.Find("ChopperFlare").transform.DOMoveX(-2.3f, 1f).SetLoops(2, LoopType.Yoyo);
    }
}
