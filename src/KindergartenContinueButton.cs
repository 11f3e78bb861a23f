/*
 * Continue button that passes fast-forward to the base behavior only while the player is in
 * dialogue and the environment controller is not waiting. Presses made during timed sequences are
 * ignored.
 */
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class KindergartenContinueButton : TextAnimatorContinueButtonFastForward
{
    [SerializeField] EnvironmentDataController environmentDataController;
    public override void OnFastForward()
    {

        if (environmentDataController.GetPlayerState() == PlayerState.Dialogue && environmentDataController.GetWaiting() == false)
        {
            bool textWriting = textAnimatorPlayer.TextAnimator.allLettersShown;
            base.OnFastForward();
            
        }

    }
}
