/*
 * Death screen that takes a death key, grants death achievements, shows the localized death
 * message and headline, and may reveal a monstermon unlocked by that kind of death. TryAgain
 * closes the panel, raises a restart event and changes the time period one frame later. The change
 * steps back one period if SetResetToPreviousTime was called first.
 */
using PixelCrushers;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DeathPanel : UIPanel
{
    [SerializeField] EnvironmentDataController environmentDataController;

    [SerializeField] VoidEventChannel callRestart;

    [SerializeField] TMP_Text youDiedText;
    [SerializeField] TMP_Text deathMessage;
    [SerializeField] TextTable deathTable;

    [SerializeField] Sprite[] monstermonSprites;
    [SerializeField] GameObject mmDeathPanel;

    [SerializeField] Image mmDeathSprite;

    bool resetToPrevious;


    public void OpenDeathPanel(string dm) 
    {
        
        print(dm);
        EnvironmentManager.Instance.SetAchievement("FirstDeath");
        // Every death grants FirstDeath, and the Dive key also grants Gravity.
        if(dm == "Dive")
        {
            EnvironmentManager.Instance.SetAchievement("Gravity");
        }

        SFXManager.instance.PlayDeathTone();
        deathMessage.text = deathTable.GetFieldText(dm);

        int mmIndex = DeathToMonstermon(dm);
        // The unlock panel appears only for a mapped death whose monstermon flag in the save data
        // is still false.
        if(mmIndex != -1 && !EnvironmentManager.Instance.GetSaveData().monstermon[mmIndex])
        {
            mmDeathPanel.SetActive(true);
            mmDeathSprite.sprite = monstermonSprites[mmIndex];
            EnvironmentManager.Instance.SetUnlockedMonstermon(mmIndex, false);
        }
        else
        {
            mmDeathPanel.SetActive(false);
        }

        // The headline is checked in order: the exact DaveyDeath key first, then any key
        // containing Lab3, and otherwise the generic line.
        if (dm == "DaveyDeath")
        {
            youDiedText.text = deathTable.GetFieldText("DaveyDied");
        }
        else if (dm.Contains("Lab3")) 
        {
            youDiedText.text = deathTable.GetFieldText("LindaDied");
        }
        else
        {
            youDiedText.text = deathTable.GetFieldText("YouDied");
        }
    }

    /// <summary>
    /// Unlisted keys return -1, meaning no monstermon. Several keys share one entry; for example,
    /// Bird and Bird2 both give cockatester.
    /// </summary>
    private int DeathToMonstermon(string dm) 
    {
        switch (dm) 
        {
            default:
                return -1;
            case "Bird":
                return (int)MonstermonList.cockatester;
            case "BirdNuggetDead": case "BirdNuggetStudyHall": case "Bird2":
                return (int)MonstermonList.cockatester;
            case "Gator":
                return (int)MonstermonList.gatonay;
            case "Rabbit": case "AlcoveBunny": case "AlcoveRabbit":
                return (int)MonstermonList.snuffalupagus;
            case "Fire": case "FireLeaveBathroom": case "FireUseApple":
                return (int)MonstermonList.fox;
            case "GooDog": case "BoobooSniff": case "BoobooShouldKnow": case "BoobooSaveNugget": case "BoobooHallway": case "BoobooTree": case "BoobooFort": case "BoobooRock" : case "BoobooTreeHide":
                return (int)MonstermonList.goodog;
            case "Kevin": case "KevinHay": case "Kevin2":
                return (int)MonstermonList.baecat;
            case "Meteor":
                return (int)MonstermonList.ratata;
            case "NoRecruits": case "OfficePit": case "TrapDoor": case "WrongBook": case "WrongFlowers":
                return (int)MonstermonList.snowrabbitguy;
            case "Kicked":
                return (int)MonstermonList.tazmemez;
            case "LawnMower":
                return (int)MonstermonList.nauseat;
        }
    }

    public void SetResetToPreviousTime() => resetToPrevious = true;

    public void TryAgain() 
    {

        Close();
        callRestart.RaiseEvent();
        SFXManager.instance.PlayConfirm();

        StartCoroutine(DelayTimePeriodChange());

    }

    /// <summary>
    /// The one-frame yield moves the time period change to the frame after the restart event is
    /// raised. resetToPrevious is cleared after use, so the next retry makes a normal change.
    /// </summary>
    IEnumerator DelayTimePeriodChange() 
    {
        yield return null;
        if (resetToPrevious)
        {
            EnvironmentManager.Instance.ChangeTimePeriod(environmentDataController.GetCurrentTime() - 1);
            resetToPrevious = false;
        }
        else
        {
            EnvironmentManager.Instance.ChangeTimePeriod();
        }
    }

    /// <summary>
    /// This overload jumps to a given period after the same one-frame delay.
    /// </summary>
    IEnumerator DelayTimePeriodChange(TimePeriod timePeriod)
    {
        yield return null;

        EnvironmentManager.Instance.ChangeTimePeriod(timePeriod);
    }
}
