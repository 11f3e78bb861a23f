/*
 * Apple counter HUD driven by event channels. Each eat event shrinks the next apple icon to zero,
 * a time period change restores every icon to full scale, and an icon update swaps in sprites from
 * the environment controller. currentApple is the index of the next apple to shrink and is reset
 * to 0 along with the scales.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ApplePanel : MonoBehaviour
{
    [SerializeField] EnvironmentDataController environmentDataController;

    [SerializeField] VoidEventChannel eatApple;
    [SerializeField] VoidEventChannel appleIconUpdated;
    [SerializeField] VoidEventChannel timePeriodChange;

    [SerializeField] Image[] appleSprites;
    [SerializeField] Transform [] apples;

    int currentApple = 0;

    private void OnEnable()
    {
        eatApple.OnEventRaised += EatApple;
        timePeriodChange.OnEventRaised += ResetApples;
        appleIconUpdated.OnEventRaised += UpdateAppleSprites;
    }

    private void OnDisable()
    {
        eatApple.OnEventRaised -= EatApple;
        timePeriodChange.OnEventRaised -= ResetApples;
        appleIconUpdated.OnEventRaised -= UpdateAppleSprites;
    }

    private void EatApple()
    {
        SFXManager.instance.PlayEatSound();
        // The shrink is tweened over 0.25 s while the index advances at once, so a second eat
        // event during the tween targets the next apple.
        apples[currentApple].DOScale(Vector3.zero, 0.25f);
        currentApple++;
    }

    private void ResetApples()
    {
        for (int i = 0; i < apples.Length; i++)
        {
            apples[i].transform.localScale = Vector3.one;
        }
        currentApple = 0;
    }

    private void UpdateAppleSprites() 
    {
        Sprite[] newSprites = environmentDataController.CurrentAppleSprites();
        for (int i = 0; i < appleSprites.Length; i++)
        {
            if(appleSprites[i] != null) 
            {
                // A null new sprite hides that slot instead of showing an empty image. Null
                // entries in appleSprites are skipped.
                if (newSprites[i] != null)
                {
                    appleSprites[i].enabled = true;
                    appleSprites[i].sprite = newSprites[i];
                }
                else 
                {
                    appleSprites[i].enabled = false;
                }
            }
            
        }
    }
}
