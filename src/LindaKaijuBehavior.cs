/*
 * Runs the scripted final boss fight for the Linda kaiju on top of WalkingCreature. It rises from
 * goo, roars, battles Regis, charges and fires a laser, and is stabbed. Then an eruption and
 * explosion end the game. Most steps hold a wait on environmentDataController with AddWait and
 * RemoveWait while they play. ResetCreature repositions her only in the end period after
 * FinalMorningTime succeeds, using quickReset to tell the first reset from later ones. loopShake
 * is shared between LoopShake and WholePlaceExplode. WholePlaceExplode ends by unlocking the
 * final, resetting dialogue and environment data, and loading CreditsScene.
 */
using Febucci.UI;
using System.Collections;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LindaKaijuBehavior : WalkingCreature
{
    [SerializeField]
    private ProCamera2DShake shaker;
    [SerializeField]
    private RegisMonsterBehavior regisMonster;
    [SerializeField]
    private SpriteMask gooMask;
    [SerializeField]
    private Davey davey;
    [SerializeField]
    private ParticleSystem chargeParticles;
    /// <summary>
    /// Set by the first qualifying reset and cleared by any reset outside the end-period condition,
    /// so the slow setup reruns after leaving that state.
    /// </summary>
    private bool quickReset = false;
    [SerializeField]
    private ParticleSystem chestExplosion;
    [SerializeField]
    private ParticleSystem chestStream;
    [SerializeField]
    private ParticleSystem geyser1;
    [SerializeField]
    private ParticleSystem geyser2;
    [SerializeField]
    private ParticleSystem finalGeyser;
    [SerializeField]
    private ParticleSystem explosion1;
    [SerializeField]
    private ParticleSystem explosion2;
    [SerializeField]
    private ParticleSystem roofDebris;
    [SerializeField]
    private Transform endGlowLeft;
    [SerializeField]
    private Transform endGlowRight;
    [SerializeField]
    private Material laserMaterial;
    /// <summary>
    /// LoopShake keeps shaking while this is true; only WholePlaceExplode clears it.
    /// </summary>
    private bool loopShake = false;

    protected override void ResetCreature()
    {
        // Both conditions must hold; otherwise base.ResetCreature is not called at all.
        if ((environmentDataController.GetCurrentTime() == TimePeriod.EndTime) && (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success))
        {
            base.ResetCreature();
            SetLockDirection(true);
            chargeParticles.Stop();
            SetPosition(new Vector3(-0.687f, -0.363f));
            //move them up for the final sequence

            if (quickReset == false)
            {
                print("not quick");
                // On the first reset she sits far behind at order -20, ready for RiseFromGoo.
                SetSortingOrder(-20);
                quickReset = true;
            }
            else
            {
                print("quick reset linda");
                // Later resets skip the rise: mask off, Idle and order -5, as RiseFromGoo leaves
                // them.
                gooMask.enabled = false;
                SetAnimatorTrigger("Idle");
                SetSortingOrder(-5);
            }
        }
        else
        {
            quickReset = false;
        }
    }

    IEnumerator RiseFromGoo()
    {
        // Holds the wait for about 6.5 s, until the RemoveWait at the end.
        environmentDataController.AddWait();
        NPCManager.Instance.SetCameraToTransform(transform);
        SFXManager.instance.PlayEnvironmentSFX("MonsterRoarLab2");
        shaker.Shake(3);
        yield return new WaitForSeconds(1);
        SFXManager.instance.PlayMusicTrack("BeastTheme");
        NPCManager.Instance.GetNPC("Davey").SetPortraitIndex(0);
        SetAnimatorTrigger("Rise");
        SetSortingOrder(-5);
        SFXManager.instance.PlayLoopingSFX("Bubbling", 1);
        SetMaskInteraction(true);
        yield return new WaitForSeconds(0.5f);
        GameObject.Find("LindaGooRise").GetComponent<ParticleSystem>().Play();
        // The 8 s delay counts from here, so "Kickass" starts about 3 s after the wait is
        // released.
        NPCManager.Instance.GetNPC("Davey").DelayStartInteract(8, "Kickass");
        yield return new WaitForSeconds(5);
        SFXManager.instance.StopMusic();
        gooMask.enabled = false;
        SFXManager.instance.StopLoop();
        NPCManager.Instance.GetNPC("Davey").SetPortraitIndex(0);
        SetAnimatorTrigger("Roar");
        SetMaskInteraction(false);
        environmentDataController.RemoveWait();
    }

    void Roar2()
    {
        SetAnimatorTrigger("Roar");
        regisMonster.DelayAnimatorTrigger("Roar", 1);
        SFXManager.instance.PlayMusicTrack("FinalBossTheme");
        NPCManager.Instance.GetNPC("Davey").DelayStartInteract(2, "TargetLocked");
    }

    void ApproachRegis()
    {
        environmentDataController.AddWait();
        // The wait is released in the arrival callback, after the Battle triggers; Regis follows
        // 0.5 s later.
        WalkStraightLine(new Vector2(-0.33f, -0.363f), 1.5f, () =>
        {
            SetAnimatorTrigger("Battle");
            regisMonster.DelayAnimatorTrigger("Battle", 0.5f);
            environmentDataController.RemoveWait();
        });
    }

    void Roar3()
    {
        SetAnimatorTrigger("Roar");
        NPCManager.Instance.GetNPC("Davey").DelayStartInteract(2, "CantKeep");

        // Both return to Battle after the roar, Linda at 4 s and Regis at 4.5 s.
        DelayAnimatorTrigger("Battle",4);
        regisMonster.DelayAnimatorTrigger("Battle", 4.5f);
    }

    public void GetHitByLaser()
    {
        SetAnimatorTrigger("Shot");
        davey.DelayStartInteract(0.5f, "WithLaser");
    }

    public void GetStabbed()
    {
        SetAnimatorTrigger("Stabbed");
        davey.SetAnimatorTrigger("Pull");
        SFXManager.instance.PlayEnvironmentSFX("LindaKaijuDeath");
        shaker.Shake(2);
        chestExplosion.Play();
        chestStream.Play();
        davey.SetPortraitIndex(2);
        davey.DelayStartInteract(1f, "Failed");
        environmentDataController.RemoveWait();
    }

    void FireLaser()
    {
        SetAnimatorTrigger("Blast");
        SFXManager.instance.StopLoop();
        chargeParticles.Stop();
        StartCoroutine(RunLaser());
        // Davey's "Creep" line comes at 6.5 s, after RunLaser's 5 s scroll has ended.
        davey.DelayStartInteract(6.5f, "Creep");
        davey.SetAnimatorTrigger("Pull");
    }

    void StopParticles()
    {
        chargeParticles.Stop();
        SFXManager.instance.StopLoop();
    }

    /// <summary>
    /// Public coroutine that callers must start with StartCoroutine. After 4 s she walks for 1.5 s,
    /// then charges; particles and the charge loop start 1 s later. FireLaser and StopParticles
    /// stop both.
    /// </summary>
    public IEnumerator StartCharge()
    {
        yield return new WaitForSeconds(4);
        WalkStraightLine(new Vector2(-0.336f, -0.087f), 1.5f);
        yield return new WaitForSeconds(1.5f);
        SetAnimatorTrigger("Charge");
        SFXManager.instance.PlayEnvironmentSFX("LindaLaserCharge");
        yield return new WaitForSeconds(1);
        chargeParticles.Play();
        SFXManager.instance.PlayLoopingSFX("LindaChargeLoop", 1);
    }

    IEnumerator RunLaser()
    {
        float scroll = 0;
        // Scrolls the laser texture for 5 s of scaled time; the offset reaches about -15 in x (-3
        // × 5). The write comes after each yield, so the last value lands one frame after scroll
        // passes 5.
        while (scroll < 5)
        {
            scroll += Time.deltaTime;
            yield return null;
            laserMaterial.mainTextureOffset = new Vector2(-scroll * 3, 0);
        }

        davey.SetAnimatorTrigger("Idle");
    }

    IEnumerator BeginEruption()
    {
        SFXManager.instance.PlayMusicTrack("BeastTheme");
        environmentDataController.AddWait();
        // Runs until WholePlaceExplode clears loopShake; roof debris starts with it.
        StartCoroutine(LoopShake());
        SFXManager.instance.PlayLoopingSFX("Rumble", 1);
        yield return new WaitForSeconds(1.5f);
        explosion1.Play();
        SFXManager.instance.PlayEnvironmentSFX("DistantExplosion");
        yield return new WaitForSeconds(1);
        explosion2.Play();
        SFXManager.instance.PlayEnvironmentSFX("CannonExplosion");

        davey.DelayStartInteract(1, "Compromised");
        environmentDataController.RemoveWait();
    }

    IEnumerator LoopShake()
    {
        loopShake = true;
        roofDebris.Play();
        // The flag is checked only every 3 s, so one more shake can follow its clearing.
        while (loopShake)
        {
            shaker.Shake(1);
            yield return new WaitForSeconds(3);
        }
    }

    IEnumerator WholePlaceExplode()
    {
        // Removes the default end event before the final collapse is scripted.
        environmentDataController.RemoveAppleEvent("DefaultEndEvent");
        environmentDataController.AddWait();
        SFXManager.instance.PlayLoopingSFX("EndSprayLoop",1, true);
        geyser1.Play();
        endGlowLeft.DOMoveX(-3.75f,0.5f);
        SFXManager.instance.PlayEnvironmentSFX("Bang");
        yield return new WaitForSeconds(1);
        geyser2.Play();
        endGlowRight.DOMoveX(3.75f, 1f);
        SFXManager.instance.PlayEnvironmentSFX("Bang");
        yield return new WaitForSeconds(1);
        finalGeyser.Play();
        SFXManager.instance.PlayEnvironmentSFX("CannonExplosion");
        GameObject.Find("GreenGlowLab3").transform.DOMoveY(2, 4);

        //animate player last interact
        PlayerController player = NPCManager.Instance.GetPlayerController();
        // Half speed also stretches the scaled WaitForSeconds and default DOTween timing, so each
        // 1 s wait below takes about 2 real seconds.
        Time.timeScale = 0.5f;
        player.SetPlayerAsCameraTarget();
        player.SetSortingGroup(10);
        player.SetShadowEnabled(false);
        player.OverrideWalk(true);
        player.SetAnimatorTrigger("FallDown");
        SetAnimatorTrigger("Stumble");
        SFXManager.instance.FadeOutMusic(2,"None");
        transform.DOLocalMoveY(-0.25f, 2).SetRelative();
        player.WalkStraightLine(new Vector2(0, -0.583f),1);
        yield return new WaitForSeconds(1);
        player.SetPlayerSpritesEnabled(false);
        yield return new WaitForSeconds(1);
        // Normal speed is restored before the screen darkens and the scene loads.
        Time.timeScale = 1f;
        FindAnyObjectByType<UIController>().SetScreenDarken(1,2);
        SFXManager.instance.StartFadeOutLoops(2);
        yield return new WaitForSeconds(2);
        
        loopShake = false;
        
        EnvironmentManager.Instance.UnlockFinal();
        environmentDataController.RemoveWait();
        // Keeps all loaded databases while resetting their values, then resets environment data,
        // then leaves for CreditsScene.
        DialogueManager.instance.ResetDatabase(DatabaseResetOptions.KeepAllLoaded);
        environmentDataController.ResetToInit();
        SceneManager.LoadScene("CreditsScene");
    }
}
