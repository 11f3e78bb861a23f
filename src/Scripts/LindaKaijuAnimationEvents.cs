/*
 * Gives the giant Linda's footsteps, stab and laser blast their effects. The laser sound loop
 * started in BlastRegis keeps playing until the StopLoopSound event stops it.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;

public class LindaKaijuAnimationEvents : AnimationEvents
{
    [SerializeField] private ProCamera2DShake shaker;
    [SerializeField] private ParticleSystem bloodExplosion;
    [SerializeField] private ParticleSystem bloodStream;
    [SerializeField] private RegisMonsterBehavior regis;

    public void FootStepShake() {
        // The argument picks a preset from ProCamera2DShake by index. Footsteps use preset 2 and
        // the blast uses preset 1.
        shaker.Shake(2);
        SFXManager.instance.PlayEnvironmentSFX("KaijuStep");
    }

    public void GetStabbed(){
        bloodExplosion.Play();
        bloodStream.Play();
    }

    public void BlastRegis() {
        regis.GetBlasted();
        shaker.Shake(1);
        SFXManager.instance.PlayLoopingSFX("LindaLaserLoop",1);
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
    }

    public void StopLoopSound() {
        SFXManager.instance.StopLoop();
    }

}
