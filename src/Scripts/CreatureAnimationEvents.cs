/*
 * Plays the player's stabbing death in two steps. First the player's portrait, flail animation,
 * blood and sound, then one second later the decapitation trigger.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CreatureAnimationEvents : AnimationEvents
{
    public void CheckStab() {
        StartCoroutine(DelayPlayerFallDown());
    }

    IEnumerator DelayPlayerFallDown() {
        NPCManager.Instance.GetPlayerController().SetPortraitIndex(16);
        NPCManager.Instance.GetPlayerController().SetAnimatorTrigger("Flail");
        // Looks the blood emitter up by name at call time, so an object with that exact name must
        // exist in the scene.
        GameObject.Find("PlayerHeadBloodStreamNew").GetComponent<ParticleSystem>().Play();
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat1");
        yield return new WaitForSeconds(1);
        NPCManager.Instance.GetPlayerController().SetAnimatorTrigger("Decapitation");
    }

}
