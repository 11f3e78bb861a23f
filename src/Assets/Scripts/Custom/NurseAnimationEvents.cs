/*
 * Nurse animation events: play the injection sound and put a Bandage overlay on the player.
 */
using UnityEngine;

public class NurseAnimationEvents : MonoBehaviour
{

    public void PlayInjectionSound(){
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat4");
    }

    public void ApplyPlayerBandages(){
        NPCManager.Instance.GetPlayerController().SetOverlay("Bandage");
    }
    
}
