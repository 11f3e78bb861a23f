/*
 * Runs the title screen. An intro reveals the title and opens the main menu, while a looping
 * background pans through environment scenes behind a fader. The menus let the player choose, load
 * or erase one of the save files. Erase mode is a flag that changes what picking a file does, from
 * starting the game to asking for confirmation. Starting and quitting share a one-second
 * transition that fades out the music, stops the background, and then either loads the game scene
 * or quits.
 */
using CodeMonkey.Utils;
using DG.Tweening;
using TextFx;
using PixelCrushers.Wrappers;
using System.Collections;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TitleScreenController : MonoBehaviour
{
    private int activeFile;

    private bool erasingData;
    [SerializeField] private Transform sceneCam;
    [SerializeField] private Image faderPanel;
    [SerializeField] private Transform[] environments;
    private int eIndex;
    [SerializeField] private TextFxUGUI titleText;
    [SerializeField] private Image logo;
    [SerializeField] private UIPanel mainMenuPanel;
    [SerializeField] private Selectable playButton;
    [SerializeField] private Animator montyAnim, nuggetAnim;
    [SerializeField] private UIPanel fileSelectPanel;
    [SerializeField] private UIPanel areYouSure;
    [SerializeField] private UIFile[] uiFiles;
    [SerializeField] private TMP_Text areYouSureText;
    [SerializeField] private TextTable uiTable;
    [SerializeField] private TMP_Text[] fileTexts;
    [SerializeField] private Selectable eraseButton;
    private void Awake()
    {
        Application.targetFrameRate = 60;

        //set resolution and screenmode
        int width = PlayerPrefs.GetInt("ScreenWidth", 0);
        // A stored width of 0 means no resolution was saved, so the platform default is kept. Full
        // screen defaults to on.
        if (width != 0)
        {
            int height = PlayerPrefs.GetInt("ScreenHeight", 0);
            bool fullScreen = (PlayerPrefs.GetInt("FullScreen", 1) == 1);
            Screen.SetResolution(width, height, fullScreen);
        }
    }

    IEnumerator Start()
    {
        montyAnim.SetLayerWeight(1, 1);
        nuggetAnim.SetTrigger("Splash");
        ProCamera2DTransitionsFX.Instance.TransitionEnter();

        StartCoroutine(RunIntro());
        // Each file display reads the save in the slot that matches its array index.
        for (int i = 0; i < uiFiles.Length; i++)
        {
            uiFiles[i].LoadSaveFile(i);
        }
        MoveCamera();
        yield return new WaitForSeconds(0.1f);
        SFXManager.instance.PlayMusicTrack("TitleScreen", 0.1f, 1f);
    }

    private IEnumerator RunIntro()
    {
        yield return new WaitForSeconds(1f);
        titleText.AnimationManager.PlayAnimation();
        yield return new WaitForSeconds(2.25f);
        logo.transform.DOScale(1, 0.25f);
        SFXManager.instance.PlayButtonPop();
        SFXManager.instance.PlayEnvironmentSFX("Yay");
        yield return new WaitForSeconds(0.5f);
        mainMenuPanel.Open();


    }
    //ENTERING FILE SELECT
    public void OpenFileSelect()
    {
        SFXManager.instance.PlayConfirm();
        fileSelectPanel.Open();
        if(!erasingData)
        {
            mainMenuPanel.Close();
        } else 
        {
            areYouSure.Close();
            SetErasing(false);
            
        }
        
    }
    //QUITTING GAME
    public void QuitGame()
    {
        StartCoroutine(DelayTransition(false));
    }
    //OPENING MAIN MENU
    public void OpenMainMenu()
    {
        mainMenuPanel.Open();
        fileSelectPanel.Close();
        SFXManager.instance.PlayConfirm();

    }

    /// <summary>
    /// After the exit transition, background coroutines and tweens are stopped before leaving, so
    /// the loop no longer touches the fader or the environments.
    /// </summary>
    private IEnumerator DelayTransition(bool game)
    {
        SFXManager.instance.PlayConfirm();
        mainMenuPanel.Close();
        SFXManager.instance.FadeOutMusic();
        ProCamera2DTransitionsFX.Instance.TransitionExit();
        yield return new WaitForSeconds(1f);
        StopAllCoroutines();
        faderPanel.DOKill();
        for (int i = 0; i < environments.Length; i++)
        {
            environments[i].DOKill();
        }
        if (game)
        {
            SceneManager.LoadScene("Kindergarten3");
        }
        else
        {
            Application.Quit();

        }
    }

    //GO TO GAME w/ SPECIFIC FILE
    public void GoToGame(int file)
    {

        PlayerPrefs.SetInt("ActiveFile", file);

        StartCoroutine(DelayTransition(true));

    }

    public void ChangeEnvironment()
    {
        eIndex++;
        // Wraps to the first environment. For example, with three environments, index 2 goes to 3
        // and then back to 0. The new environment is placed at x 0.45 to start its pan.
        if (eIndex == environments.Length) { eIndex = 0; }
        environments[eIndex].transform.position = new Vector3(0.45f, 0f, 0f);
    }

    /// <summary>
    /// Runs one cycle of the background loop: the fader lightens to 0.7, the environment pans to x
    /// -0.45 over 8 seconds, and CameraRoutine starts the next cycle.
    /// </summary>
    private void MoveCamera()
    {
        faderPanel.DOFade(0.7f, 0.5f);
        StartCoroutine(CameraRoutine());
        environments[eIndex].transform.DOMoveX(-0.45f, 8f).SetEase(Ease.Linear).OnComplete(() =>
        {
            // The tween ends at 8 seconds, before ChangeEnvironment runs at 8.5, so eIndex still
            // names the environment that panned, and that environment is moved out of view.
            environments[eIndex].position = new Vector3(0f, 10f, 0f);
        });

    }

    IEnumerator CameraRoutine()
    {
        // Fades to black at 7.5 seconds so the swap at 8.5 seconds is hidden, then starts the next
        // cycle. The loop runs until its coroutines are stopped.
        yield return new WaitForSeconds(7.5f);
        faderPanel.DOFade(1f, 0.5f);
        yield return new WaitForSeconds(1f);
        ChangeEnvironment();
        MoveCamera();
    }
    /// <summary>
    /// Clears the chosen slot, refreshes its display, and returns to file select. While erasing,
    /// that step closes the confirmation and leaves erase mode.
    /// </summary>
    public void EraseData()
    {
        SaveLoadFile.EraseData(activeFile);
        uiFiles[activeFile].LoadSaveFile(activeFile);
        OpenFileSelect();
    }

    public void SetActiveFile(int file)
    {
        activeFile = file;
        SFXManager.instance.PlayConfirm();
        if (erasingData)
        {
            // The prompt counts slots from 1, so slot 0 appears as file 1.
            areYouSureText.text = string.Format(uiTable.GetFieldText("AreYouSure"), activeFile + 1);
            areYouSure.Open();
            fileSelectPanel.Close();
            return;
        }
        else
        {
            fileSelectPanel.Close();
            GoToGame(file);
        }
    }

    public void FileSelectBackButton()
    {
        SFXManager.instance.PlayConfirm();
        if (erasingData)
        {
            SetErasing(false);
            return;
        }
        OpenMainMenu();

    }

    public void SetErasing(bool erasing)
    {
        SFXManager.instance.PlayConfirm();
        this.erasingData = erasing;
        eraseButton.interactable = !erasing;
        // Recolors the first three file labels, red while erasing and yellow otherwise. In erase
        // mode it also moves focus to the first file.
        for (int i = 0; i < 3; i++)
        {
            if (erasing)
            {
                fileTexts[i].color = Color.red;
                fileSelectPanel.SetFocus(uiFiles[0].gameObject);
            }
            else
            {
                fileTexts[i].color = Color.yellow;
            }
        }

    }

    public void PlayConfirm()
    {
        SFXManager.instance.PlayConfirm();
    }

}
