/*
 * Animation event that plays a snap sound, changes the apocalypse sky and stops the music.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class NuggetCultAnimationEvents : MonoBehaviour
{
    public void Snap(){
        SFXManager.instance.PlayEnvironmentSFX("Snap");
        FindAnyObjectByType<ApocalypseController>().SetSky();
        SFXManager.instance.StopMusic();
    }
}
