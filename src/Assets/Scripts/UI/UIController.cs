/*
 * Coordinates the in-game menus. It tracks a single open panel, darkens the screen behind the
 * first one opened, and swaps panels so that only one is open at a time. Pause input is routed by
 * which panel is open, either stepping back out of submenus or closing the menu. It also opens the
 * death panel with a description from its event and runs a fade to a thanks screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using PixelCrushers;

public class UIController : MonoBehaviour
{
    [SerializeField] private EnvironmentDataController environmentDataController;
    [SerializeField] private PauseUIPanel pausePanel;
    [SerializeField] private DeathPanel deathPanel;

    [SerializeField] private UIPanel restartPanel, optionsPanel, controlsPanel, missionMapPanel, monstermonPanel, videoOptionsPanel, audioOptionsPanel, accessibilityPanel;

    [SerializeField] private UIPanel itemSelectPanel;

    [SerializeField] private VoidEventChannel openPauseMenu, pausePressed, callRestart, callDeath;

    [SerializeField] private Image blackPanel;
    [SerializeField] private Image redPanel;

    private UIPanel currentOpenPanel;

    public void SetScreenDarken(float alpha)
    {
        blackPanel.DOKill();
        // SetUpdate(true) makes the fade ignore Time.timeScale, so it still runs while the game is
        // paused. The red fade below uses scaled time.
        blackPanel.DOFade(alpha, 0.5f).SetUpdate(true);
    }
    public void SetScreenDarken(float alpha, float duration)
    {
        blackPanel.DOKill();
        blackPanel.DOFade(alpha, duration).SetUpdate(true);
    }
    public void SetScreenDarkenRed(float alpha)
    {
        redPanel.DOKill();
        redPanel.DOFade(alpha, 0.5f);
    }

    [SerializeField] private CanvasGroup thanksForPlaying;

    public void RunThanks()
    {
        StartCoroutine(Thanks());
    }

    private IEnumerator Thanks()
    {
        SetScreenDarken(1f, 3.0f);
        yield return new WaitForSeconds(3.0f);
        thanksForPlaying.DOFade(1f, 0.5f);
        yield return new WaitForSeconds(5f);
        thanksForPlaying.DOFade(0f, 0.5f);
    }

    void OnEnable() {
        pausePressed.OnEventRaised += EvaluatePausePress;
        callRestart.OnEventRaised += CallRestart;
        // Both handlers are attached to the death event: one opens the panel, and the other passes
        // it the event's description.
        callDeath.OnEventRaised += deathPanel.Open;
        callDeath.OnEventRaised += SetDeathPanelMessage;
    }
    void OnDisable() 
    {
        callRestart.OnEventRaised -= CallRestart;
        pausePressed.OnEventRaised -= EvaluatePausePress;
        callDeath.OnEventRaised -= deathPanel.Open;
        callDeath.OnEventRaised -= SetDeathPanelMessage;
    }

    private void SetDeathPanelMessage()
    {
        if (deathPanel != null)
        {
            deathPanel.OpenDeathPanel(callDeath.GetDescription());
        }
    }

    private void EvaluatePausePress()
    {
        // Pause input is ignored unless the player is in the paused state.
        if (environmentDataController.GetPlayerState() != PlayerState.Paused)
        {
            return;
        }
        // Item select closes straight back to play and restores the player's previous state. An
        // options subpanel goes back to options, and any other panel, or none, opens the pause
        // menu. The pause menu itself resumes the game.
        if (currentOpenPanel == itemSelectPanel)
        {
            SFXManager.instance.PlayConfirm();
            itemSelectPanel.Close();
            SetScreenDarken(0f);
            currentOpenPanel = null;
            environmentDataController.RevertPlayerState();
        }
        else if (currentOpenPanel == videoOptionsPanel || currentOpenPanel == audioOptionsPanel || currentOpenPanel == accessibilityPanel)
        {
            OpenPanel(optionsPanel);
        }
        else if (currentOpenPanel != pausePanel)
        {
            OpenPanel(pausePanel);
        }
        else
        {
            SFXManager.instance.PlayConfirm();
            pausePanel.ResumeGame();
            SetScreenDarken(0f);
            currentOpenPanel = null;
        }
    }

    private void OpenPanel(UIPanel panel)
    {
        SFXManager.instance.PlayConfirm();
        // The screen is darkened only when opening from no panel. Switching between panels keeps
        // the current darkness.
        if (currentOpenPanel != null)
        {
            currentOpenPanel.Close();
        }
        else
        {
            SetScreenDarken(0.8f);
        }

        currentOpenPanel = panel;
        panel.Open();
    }

    public void CallPause()
    {
        OpenPanel(pausePanel);
    }
    public void CallRestartButton() 
    {
        // Restart is not offered in the bedroom or true-end periods.
        if (environmentDataController.GetCurrentTime() != TimePeriod.BedroomTime && environmentDataController.GetCurrentTime() != TimePeriod.TrueEndTime)
        {
            OpenPanel(restartPanel);
        }
    }
    public void CallMissionMap()
    {
        OpenPanel(missionMapPanel);
    }
    public void CallControls()
    {
        OpenPanel(controlsPanel);
    }
    public void CallMonstermon()
    {
        OpenPanel(monstermonPanel);
    }

    public void CallOptions()
    {
        OpenPanel(optionsPanel);
    }

    public void CallVideo()
    {
        OpenPanel(videoOptionsPanel);
    }

    public void CallAudio()
    {
        OpenPanel(audioOptionsPanel);
    }
    public void CallAccessibility()
    {
        OpenPanel(accessibilityPanel);
    }

    public void CallItemSelect()
    {
        SetScreenDarken(0.8f);
        OpenPanel(itemSelectPanel);
        NPCManager.Instance.GetPlayerController().OverrideWalk(false);
    }

    /// <summary>
    /// Goes through the pause logic, which closes the item panel, clears the darkness and reverts
    /// the player state.
    /// </summary>
    public void CloseItemSelect()
    {
        EvaluatePausePress();
    }

    public void CallRestart()
    {
        SFXManager.instance.PlayConfirm();
        SetScreenDarken(0);
        // Forgets the open panel without calling its Close, so the next panel opened darkens the
        // screen again.
        currentOpenPanel = null;
    }

}
