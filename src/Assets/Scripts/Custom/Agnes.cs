/*
 * Plays scripted scene effects for this NPC: a staged sink faucet, a vertical rise and fall, fire
 * particle bursts and a delayed flame after a toilet flush. Scene objects are looked up by name
 * each time a method runs, sounds go through SFXManager, and both coroutines wrap their timed
 * steps in one AddWait and one RemoveWait on environmentDataController.
 */
using System.Collections;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using UnityEngine;

public class Agnes : NPCBehavior
{
    [SerializeField] private ParticleSystem sink1, sink2, sink3;
    [SerializeField] private SpriteRenderer floorGoo;
    [SerializeField] private ProCamera2DShake camShake;

    /// <summary>
    /// The base period update runs first, and the mask interaction is set after it each time the
    /// period changes.
    /// </summary>
    public override void OnTimePeriodUpdated(){
        base.OnTimePeriodUpdated();
        SetMaskInteractionInsideMask();
    }

    public void StartFaucet(){
        StartCoroutine(SinkCoroutine());
    }

    /// <summary>
    /// Starts the three sink particle systems half a second apart, fades the floor goo in over two
    /// seconds and schedules interaction after one second; RemoveWait runs straight after
    /// scheduling, not after the fade or the delay finishes.
    /// </summary>
    private IEnumerator SinkCoroutine(){
        environmentDataController.AddWait();
        SFXManager.instance.PlayEnvironmentSFX("SinkWater");
        sink1.Play();
        yield return new WaitForSeconds(.5f);
        sink2.Play();
        yield return new WaitForSeconds(.5f);
        sink3.Play();
        floorGoo.DOFade(1,2f);
        DelayStartInteract(1f);
        environmentDataController.RemoveWait();
    }

    /// <summary>
    /// Rise and fall both tween local Y over one second, to -0.645 and -1 respectively.
    /// </summary>
    private void AgnesRise(){
        transform.DOLocalMoveY(-.645f, 1f);
    }

    private void AgnesFall(){
        transform.DOLocalMoveY(-1f, 1f);
    }

    private void EnableYellowBrickRoad(){//OZ FIRE
        GameObject.Find("YellowBrickRoad").GetComponent<SpriteRenderer>().enabled = true;
        AgnesFall();
    }

    private void OzFlames(){//OZ FIRE
        GameObject.Find("OzFire1").GetComponent<ParticleSystem>().Play();
        GameObject.Find("OzFire2").GetComponent<ParticleSystem>().Play();
        SFXManager.instance.PlayEnvironmentSFX("Fire");
    }

    private void ToiletFlames(){
        GameObject.Find("ToiletFire1").GetComponent<ParticleSystem>().Play();
        GameObject.Find("ToiletFire2").GetComponent<ParticleSystem>().Play();
        SFXManager.instance.PlayEnvironmentSFX("Fire");
        camShake.Shake(0);
    }

    private void DelayFlamePillar(){
        StartCoroutine(FlushToiletCoroutine());
        SFXManager.instance.PlayEnvironmentSFX("ToiletFlush");
    }

    /// <summary>
    /// Holds the wait for five seconds, then picks the fire from the Env.RightToilet dialogue
    /// variable (false plays ToiletFire1, true plays ToiletFire2). Three seconds later it releases
    /// the wait and fires AtLeast.
    /// </summary>
    private IEnumerator FlushToiletCoroutine(){
        environmentDataController.AddWait();
        yield return new WaitForSeconds(5f);
        if(!DialogueLua.GetVariable("Env.RightToilet").asBool){
            GameObject.Find("ToiletFire1").GetComponent<ParticleSystem>().Play();
        }
        else{
            GameObject.Find("ToiletFire2").GetComponent<ParticleSystem>().Play();
        }
        SFXManager.instance.PlayEnvironmentSFX("Fire");
        FindObjectOfType<ScreenFlare>().ToiletScreenFlare();
        camShake.Shake(0);
        yield return new WaitForSeconds(3f);
        environmentDataController.RemoveWait();
        FireDialogue("AtLeast");
    }

    private void StartToiletFlameTeacher(){//Teacher starts a fire
        GameObject.Find("ToiletFire1Big").GetComponent<ParticleSystem>().Play();
        SFXManager.instance.PlayEnvironmentSFX("Fire");
        FindObjectOfType<ScreenFlare>().ToiletScreenFlare();
        camShake.Shake(0);
        // The two-second delay lets the big fire, flare and shake play before Teacher's StartFire
        // interaction begins.
        GetNPC("Teacher").DelayStartInteract(2f,"StartFire");
    }
}
