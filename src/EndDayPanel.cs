/*
 * End-of-day sequence started by an event channel. It grants the FirstDay achievement, fades the
 * panel in, plays the day-complete text and a cheer, then either starts the Teacher NPC's
 * UnlockedItems dialogue or concludes the day itself. Concluding fades out the music, darkens the
 * screen, resets the dialogue database, increments and saves the day counter, and loads the
 * Kindergarten3 scene. AddWait and RemoveWait bracket each timed stretch on the environment
 * controller.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TextFx;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class EndDayPanel : MonoBehaviour
{
    [SerializeField] EnvironmentDataController environmentDataController;


    [SerializeField] CanvasGroup canvasGroup;

    [SerializeField] TMP_Text itemName;
    [SerializeField] TMP_Text itemDescription;

    [SerializeField] Selectable continueButton;
    [SerializeField] TextFxUGUI dayCompleteText;

    /// <summary>
    /// None marks that no item was unlocked. SetUnlockedItem also copies the value into the
    /// Dialogue System Lua variable Player.UnlockedItem.
    /// </summary>
    string unlockedItem = "None";

    [SerializeField] VoidEventChannel runEndDay;

    private void OnEnable()
    {
        runEndDay.OnEventRaised += CallEndDay;
    }

    private void OnDisable()
    {
        runEndDay.OnEventRaised -= CallEndDay;
    }

    private void Start()
    {
    }

    public void SetUnlockedItem(string item) 
    {
        unlockedItem = item;
        PixelCrushers.DialogueSystem.DialogueLua.SetVariable("Player.UnlockedItem", item);
    }

    public void CallEndDay() 
    {
        StartCoroutine(RunEndDayPanel());
    }

    IEnumerator RunEndDayPanel() 
    {
        EnvironmentManager.Instance.SetAchievement("FirstDay");
        environmentDataController.AddWait();
        yield return new WaitForSeconds(1f);

        canvasGroup.DOFade(1f, 0.5f);

        yield return new WaitForSeconds(1f);

        dayCompleteText.AnimationManager.PlayAnimation();

        yield return new WaitForSeconds(1f);

        SFXManager.instance.PlayEnvironmentSFX("Yay");
        yield return new WaitForSeconds(0.5f);

        // When an item was unlocked, this coroutine only starts the dialogue and does not call
        // ConcludeDay.
        if (unlockedItem != "None") 
        {
            NPCManager.Instance.GetNPC("Teacher").FireDialogue("UnlockedItems");
        }
        else 
        {
            yield return new WaitForSeconds(1f);
            ConcludeDay();
        }


        environmentDataController.RemoveWait();
        

    }



    private void ConcludeDay()
    {
        SFXManager.instance.FadeOutMusic(1, "None");
        FindAnyObjectByType<UIController>().SetScreenDarken(1f);
        PixelCrushers.DialogueSystem.DialogueManager.instance.ResetDatabase(PixelCrushers.DialogueSystem.DatabaseResetOptions.KeepAllLoaded);

        StartCoroutine(DelayLoadScene());
    }

    IEnumerator DelayLoadScene() 
    {
        environmentDataController.AddWait();
        // The day is incremented and saved before the delay, so the new day is already stored
        // before the scene loads.
        EnvironmentManager.Instance.GetSaveData().Day++;
        EnvironmentManager.Instance.GetSaveData().SaveGame();
        yield return new WaitForSeconds(2.5f);

        // Alpha is set to zero directly, without a tween, while the screen is already darkened by
        // ConcludeDay.
        canvasGroup.alpha = 0;
        dayCompleteText.AnimationManager.ResetAnimation();

        yield return new WaitForSeconds(0.51f);

        environmentDataController.RemoveWait();
        environmentDataController.ResetToInit();
        SceneManager.LoadScene("Kindergarten3");

    }

    private void UpdateItemData(string item) 
    {
        itemName.text = item;
    }
}
