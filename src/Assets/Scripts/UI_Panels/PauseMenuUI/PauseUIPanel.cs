/*
 * Runs the pause menu. Opening selects the first button, enables restart except in BedroomTime and
 * TrueEndTime, and finds the dialogue continue button. Resume goes through the pausePressed event,
 * and ResumeGame does the actual unpausing. Quit tears down dialogue state and returns to the
 * title.
 */
using DG.Tweening;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
public class PauseUIPanel : UIPanel
{
    [SerializeField] private EnvironmentDataController environmentDataController;

    [SerializeField] private VoidEventChannel pausePressed;

    [SerializeField] private Selectable restartButton;

    private KindergartenContinueButton kindergartenContinueButton;
    public void CheckRestartEnabled()
    {
    }

    public override void Open()
    {
        base.Open();
        eventSystem.SetSelectedGameObject(firstSelected);
        restartButton.interactable = environmentDataController.GetCurrentTime() != TimePeriod.BedroomTime && environmentDataController.GetCurrentTime() != TimePeriod.TrueEndTime;
        // Inactive objects are included so the button is found even while hidden; CheckContinue
        // uses this reference.
        kindergartenContinueButton = FindAnyObjectByType<KindergartenContinueButton>(FindObjectsInactive.Include);
    }

    public void CallResume()
    {
        pausePressed.RaiseEvent();
    }
    public void ResumeGame()
    {
        Time.timeScale = 1;
        environmentDataController.RevertPlayerState();
        Close();
    }

    public void CheckContinue()
    {
        // During dialogue, focus returns to the visible continue button so controller input can
        // advance the conversation.
        if (environmentDataController.GetPlayerState() == PlayerState.Dialogue && kindergartenContinueButton != null && kindergartenContinueButton.gameObject.activeSelf)
        {
            EventSystem.current.SetSelectedGameObject(kindergartenContinueButton.gameObject);
        }
    }
    public void CallQuit()
    {
        // Normal time scale is restored before leaving so the menu does not stay frozen.
        Time.timeScale = 1;
        SFXManager.instance.PlayConfirm();
        // The dialogue UI is closed and conversations stopped before the database reset, so no
        // running conversation reads the reset variables.
        FindAnyObjectByType<AbstractDialogueUI>().Close();
        DialogueManager.StopAllConversations();
        DialogueManager.instance.ResetDatabase();
        environmentDataController.ResetToTitle();
        EnvironmentManager.Instance.QuitToMenu();
        Close();

    }

}
