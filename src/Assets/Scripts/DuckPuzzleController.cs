/*
 * Records the order of yellow (1), blue (2) and red (3) duck presses. CheckCode compares that
 * order with three stored sequences, one of six presses and two of seven. A match sets
 * Code.VendingSuccess to 1, 2 or 3 and fires the attached dialogue trigger after a short delay.
 * Every check, and every environment fade end, clears the recorded presses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using PixelCrushers.DialogueSystem;

public class DuckPuzzleController : MonoBehaviour
{
    private List<int> duckCode = new List<int>();
    private List<int> kg1Code = new List<int> { 1, 1, 2, 2, 3, 1, 2 }; // 1 yellow, 2 blue, 3 red
    private List<int> kg2Code = new List<int> { 1, 2, 2, 3, 2, 3 };
    private List<int> kg3Code = new List<int> { 2, 3, 1, 1, 3, 1, 2 };

    [SerializeField] private VoidEventChannel environmentFadeEnd;
    [SerializeField] private EnvironmentDataController environmentDataController;

    private void OnEnable()
    {
        environmentFadeEnd.OnEventRaised += ResetCode;
    }

    private void OnDisable()
    {
        environmentFadeEnd.OnEventRaised -= ResetCode;
    }

    private void ResetCode()
    {
        duckCode.Clear();
    }

    /// <summary>
    /// Length picks the candidates. Six presses can only match kg2Code, seven can match kg1Code or
    /// kg3Code, and any other count fails at once.
    /// </summary>
    public bool CheckCode() //returns true if changing the vending prize
    {
        if(duckCode.Count == 6)
        {
            for(int i = 0; i < duckCode.Count; i++)
            {
                if (duckCode[i] != kg2Code[i])
                {
                    ResetCode();
                    return false;
                }
            }
            StartCoroutine(DelayVendingResult(2));
            ResetCode();
            return true;
        } else
        if(duckCode.Count == 7)
        {
            // Both flags are tested in one pass. The two sequences differ at their first press, so
            // at most one flag stays true.
            bool isSuccess1 = true;
            bool isSuccess3 = true;

            for (int i = 0; i < duckCode.Count; i++)
            {
                if (duckCode[i] != kg1Code[i])
                {
                    isSuccess1 = false;
                }

                if (duckCode[i] != kg3Code[i])
                {
                    isSuccess3 = false;
                }
            }

            if (isSuccess1)
            {
                print("kg1 achievement here");
                StartCoroutine(DelayVendingResult(1));
                ResetCode();
                return true;
            }

            if (isSuccess3)
            {
                print("cyclops duckling here");
                StartCoroutine(DelayVendingResult(3));
                ResetCode();
                return true;
            }

            ResetCode();
            return false;
        } else
        {
            ResetCode();
            return false;
        }
        
    }

    public void YellowDuck()
    {
        duckCode.Add(1);
        print("yellow duck");
        SFXManager.instance.PlayEnvironmentSFX("DuckYellow");
    }

    public void BlueDuck()
    {
        duckCode.Add(2);
        print("blue duck");
        SFXManager.instance.PlayEnvironmentSFX("DuckBlue");
    }

    public void RedDuck()
    {
        duckCode.Add(3);
        print("red duck");
        SFXManager.instance.PlayEnvironmentSFX("DuckRed");
    }

    /// <summary>
    /// The variable is set before the 0.75 s wait so the dialogue fired afterwards can read it. The
    /// environment wait covers the whole delay.
    /// </summary>
    private IEnumerator DelayVendingResult(int result)
    {
        environmentDataController.AddWait();
        DialogueLua.SetVariable("Code.VendingSuccess", result);
        yield return new WaitForSeconds(0.75f);
        GetComponent<DialogueSystemTrigger>().Fire(transform);
        // Result 3 plays all three duck sounds together.
        if (result == 3)
        {
            SFXManager.instance.PlayEnvironmentSFX("DuckYellow");
            SFXManager.instance.PlayEnvironmentSFX("DuckBlue");
            SFXManager.instance.PlayEnvironmentSFX("DuckRed");
        }
        environmentDataController.RemoveWait();
    }
}
