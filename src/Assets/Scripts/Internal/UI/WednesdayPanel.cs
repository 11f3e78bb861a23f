/*
 * Plays the day-start card. It holds a wait on the environment, sets up the Monstermon shelves,
 * fades in the Wednesday text and adds a repeat count after the first day. It then fades the panel
 * out and starts a tutorial conversation for a new file or a pending Monstermon tutorial before
 * releasing the wait. ResetWednesday puts the texts back to hidden and the panel to opaque for the
 * next run.
 */
using DG.Tweening;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WednesdayPanel : MonoBehaviour
{
    [SerializeField]
    private EnvironmentDataController environmentDataController;
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private TMP_Text wednesdayText;
    [SerializeField]
    private TMP_Text againText;
    [SerializeField]
    private TextTable uiTable;

    public void RunWednesday()
    {
        // The day is read once, when the sequence starts.
        StartCoroutine(RunWednesdayCoroutine(EnvironmentManager.Instance.GetSaveData().Day));
    }
    public void ResetWednesday()
    {
        wednesdayText.alpha = 0;
        againText.alpha = 0;
        canvasGroup.alpha = 1;
    }
    private IEnumerator RunWednesdayCoroutine(int day)
    {
        SFXManager.instance.PlayMusicTrack("BedroomTheme", 0.1f, 1);

        // This is paired with RemoveWait at the end of the coroutine, so stopping the coroutine
        // early would leave the wait in place.
        environmentDataController.AddWait();

        FindAnyObjectByType<MonstermonShelvesController>().InitializeMonstermon();
        yield return new WaitForSeconds(1f);
        wednesdayText.DOFade(1, 1);
        yield return new WaitForSeconds(1f);

        // Day 1 waits 1 s here, while later days wait 2 s as the repeat line fades in, so the
        // fade-out starts at 3 s or 4 s.
        if (day > 1)
        {
            yield return new WaitForSeconds(0.5f);

            if (day == 2)
            {
                againText.text = uiTable.GetFieldText("Again");
            }
            else
            {
                // "AgainX" is formatted with the number of repeats, so day 4 shows 3.
                againText.text = string.Format(uiTable.GetFieldText("AgainX"), day - 1);
            }

            againText.DOFade(1, 0.5f);
            yield return new WaitForSeconds(1.5f);
        }
        else
        {
            yield return new WaitForSeconds(1f);
        }

        canvasGroup.DOFade(0, 1);
        yield return new WaitForSeconds(1);

        //New File!
        if (EnvironmentManager.Instance.GetSaveData().newFile)
        {
            GameObject.Find("Tutorial").GetComponent<DialogueSystemTrigger>().
                                        OnUse(NPCManager.Instance.GetPlayerController().transform);
        }
        else if (EnvironmentManager.Instance.GetSaveData().monstermonTutorial)
        {
            GameObject.Find("MonstermonTutorial").GetComponent<DialogueSystemTrigger>().
                                        OnUse(NPCManager.Instance.GetPlayerController().transform);
        }
        //remove the wait!
        environmentDataController.RemoveWait();
    }
}
