/*
 * Lets the player restart an earlier time period. Opening shows one button per earlier period; a
 * choice raises callRestart and changes the period one frame later.
 */
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using System.Collections;
using UnityEngine;

public class RestartUIPanel : UIPanel
{
    [SerializeField] private VoidEventChannel pausePressed;

    [SerializeField] private EnvironmentDataController environmentDataController;

    [SerializeField] private GameObject[] restartButtons;

    [SerializeField] private VoidEventChannel callRestart;

    public void CallBack()
    {
        pausePressed.RaiseEvent();
    }

    public void CallRestart(int timePeriod)
    {
        Time.timeScale = 1;
        Close();
        callRestart.RaiseEvent();
        StartCoroutine(DelayTimePeriodChange(timePeriod));
        
    }

    private IEnumerator DelayTimePeriodChange(int timePeriod)
    {
        // Waiting one frame lets callRestart listeners run before conversations stop and the
        // period changes.
        yield return null;
        print("call restart");
        DialogueManager.StopAllConversations();
        EnvironmentManager.Instance.ChangeTimePeriod((TimePeriod)timePeriod);

    }

    public void InitializeButtons()
    {
        // The current period's value minus one sets how many buttons show. A value of 4 gives
        // timeIndex 3, buttons 0 to 2 active, and restartButtons[2] as last selected. Values below
        // 2 leave no valid index.
        int timeIndex = (int)environmentDataController.GetCurrentTime()-1;
        for (int i = 0; i < restartButtons.Length; i++)
        {
            restartButtons[i].SetActive(i < timeIndex);
        }
        m_lastSelected = restartButtons[timeIndex-1];
    }

    public override void Open()
    {
        // Buttons and m_lastSelected are set before base.Open so the panel opens with them ready.
        InitializeButtons();
        base.Open();
    }
}
