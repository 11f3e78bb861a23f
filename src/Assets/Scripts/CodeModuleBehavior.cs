/*
 * Runs a three-symbol keypad. EnterShape collects up to three symbol indexes, shows them on the
 * computer sprites and keeps the Dialogue System variables Env.ValidCode and Env.MMCode in sync.
 * SubmitCode turns the entries into a number (first*100 + second*10 + third) and fires the
 * matching scene action. The slide, gun, roof and Linda codes are drawn at random by the generator
 * methods, which keep them off the fixed codes and off each other. Raising timePeriodUpdated
 * clears the entries, kills the tube and door tweens, stops coroutines and hides the display.
 */
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using System.IO.Pipes;
using UnityEngine;
using UnityEngine.UI.Extensions.EasingCore;
using TMPro;

public class CodeModuleBehavior : MonoBehaviour
{
    [SerializeField] private EnvironmentDataController environmentDataController;

    [SerializeField] private VoidEventChannel timePeriodUpdated;

    [SerializeField] private SpriteRenderer confirmButton;
    [SerializeField] private SpriteRenderer clearButton;

    [SerializeField] private SpriteRenderer[] colorShapes;

    [SerializeField] private SpriteRenderer[] computerSprites;
    [SerializeField] private Sprite[] shapes;
    [SerializeField] private Color[] colors;

    private bool lockInput = false;
    [SerializeField] private Transform labTube;
    [SerializeField] private Transform cageDoor;
    [SerializeField] private PixelCrushers.TextTable shapeNames;

    [SerializeField] private AliceCodePanel labCodePanel;
    [SerializeField] private AliceCodePanel roofCodePanel;

    private List<int> activeCode = new List<int>();
    /// <summary>
    /// Each code starts at 1000, which three entries of 0 to 9 cannot form (the largest is 999), so
    /// these codes match nothing until they are generated.
    /// </summary>
    private int slideCode = 1000;
    private int gunCode = 1000;
    private int lindaCode = 1000;
    private int monstermonCode = 1000;

    private void OnEnable()
    {
        timePeriodUpdated.OnEventRaised += ResetCodeModule;
    }

    private void OnDisable()
    {
        timePeriodUpdated.OnEventRaised -= ResetCodeModule;
    }

    private void ResetCodeModule()
    {
        activeCode.Clear();        
        labTube.DOKill();
        cageDoor.DOKill();        
        DialogueLua.SetVariable("Env.MMCode", false);
        DialogueLua.SetVariable("Env.ValidCode", false);
        for (int i = 0; i < computerSprites.Length; i++)
        {
            computerSprites[i].enabled = false;
        }
        // Also halts any LiftTube coroutine that is still running.
        StopAllCoroutines();
    }

    /// <summary>
    /// Listed shape by shape, with red, green and blue cycling. An index therefore splits as index
    /// / 3 for the shape and index % 3 for the colour, the same split SetCode uses.
    /// </summary>
    enum ColorShape
    {
        RedSquare,
        GreenSquare,
        BlueSquare,
        RedCircle,
        GreenCircle,
        BlueCircle,
        RedTriangle,
        GreenTriangle,
        BlueTriangle
    }

    public void EnterShape(int shape)
    {
        // Presses after the third entry, and presses made while a flash plays, are ignored.
        if(activeCode.Count < 3 && !lockInput)
        {
            // Cleared by the flash tween's OnComplete, which runs after two yoyo loops of 0.15 s,
            // so input reopens after about 0.3 s.
            lockInput = true;
            activeCode.Add(shape);
            colorShapes[shape].DOColor(Color.white, 0.15f).SetLoops(2, LoopType.Yoyo).OnComplete(() =>
            {
                lockInput = false;
            });

            // On the first entry, hides the second and third slots so symbols left from SetCode or
            // an earlier code disappear.
            if (activeCode.Count == 1)
            {
                computerSprites[1].enabled = false;
                computerSprites[2].enabled = false;
            }

            SFXManager.instance.PlayEnvironmentSFX("SlideBeep");

            // Count minus one is the slot just filled: the first entry goes to slot 0 and the
            // third to slot 2.
            computerSprites[activeCode.Count - 1].enabled = true;
            computerSprites[activeCode.Count - 1].sprite = colorShapes[shape].sprite;
            computerSprites[activeCode.Count - 1].color = colorShapes[shape].color;

            DialogueLua.SetVariable("Env.ValidCode", activeCode.Count == 3);

            // Env.MMCode is true only while exactly three entries form monstermonCode; for
            // example, entries 3, 0, 7 give 307.
            if (activeCode.Count == 3)
            {
                if ((activeCode[0] * 100 + activeCode[1] * 10 + activeCode[2]) == monstermonCode)
                {
                    DialogueLua.SetVariable("Env.MMCode", true);
                }
                else
                {
                    DialogueLua.SetVariable("Env.MMCode", false);
                }
            } else
            {
                DialogueLua.SetVariable("Env.MMCode", false);
            }
        }
    }

    /// <summary>
    /// Splits the value into three decimal digits and shows each as shapes[digit / 3] in
    /// colors[digit % 3]. For example, 472 gives digits 4, 7 and 2, shown as shapes[1] in
    /// colors[1], shapes[2] in colors[1] and shapes[0] in colors[2].
    /// </summary>
    public void SetCode(int code)
    {
        int digit = code / 100;
        computerSprites[0].sprite = shapes[digit / 3];
        computerSprites[0].color = colors[digit % 3];

        code -= (digit * 100);
        digit = code / 10;
        computerSprites[1].sprite = shapes[digit / 3];
        computerSprites[1].color = colors[digit % 3];

        code -= (digit * 10);
        digit = code;
        computerSprites[2].sprite = shapes[digit / 3];
        computerSprites[2].color = colors[digit % 3];
    }

    public void ClearCode()
    {
        activeCode.Clear();
        DialogueLua.SetVariable("Env.ValidCode", false);
        DialogueLua.SetVariable("Env.MMCode", false);
        clearButton.DOColor(Color.white, 0.15f).SetLoops(2, LoopType.Yoyo).OnComplete(() =>
        {
            
        });

        SFXManager.instance.PlayEnvironmentSFX("ComputerClear");

        for (int i = 0; i < computerSprites.Length; i++)
        {
            computerSprites[i].enabled = false;
        }
    }

    /// <summary>
    /// Reads three entries, so it relies on EnterShape having filled all three. The entries and
    /// both Lua flags are cleared before any branch runs.
    /// </summary>
    public void SubmitCode()
    {
        int code = activeCode[0] * 100 + activeCode[1] * 10 + activeCode[2];
        activeCode.Clear();
        DialogueLua.SetVariable("Env.ValidCode", false);
        DialogueLua.SetVariable("Env.MMCode", false);
        confirmButton.DOColor(Color.white, 0.15f).SetLoops(2, LoopType.Yoyo).OnComplete(() =>
        {
            
        });

        SFXManager.instance.PlayEnvironmentSFX("ComputerSubmit");

        print("submitted code " + code);

        // Any submission other than the roof code, made while the player drives the RC car, ends
        // the drive, slides the car off its button and disables the car base collider.
        if (NPCManager.Instance.GetPlayerController().IsControllingCar() && code != monstermonCode)
        {
            NPCManager.Instance.GetPlayerController().StopControllingCar();
            GameObject.Find("RCCarLab").GetComponent<RCCarBehavior>().SlideOffButton();
            GameObject.Find("RCCarBase").GetComponent<BoxCollider2D>().enabled = false;
        }

        for (int i = 0; i < computerSprites.Length; i++)
        {
            computerSprites[i].enabled = false;
        }

        // Branches are tested in order and the first match wins, so a random code that equals a
        // later fixed code takes the random branch.
        if (code == slideCode)
        {
            TurnOnSlideSuction();
        } else
        if (code == gunCode)
        {
            SFXManager.instance.PlayEnvironmentSFX("LaserOff");
            GameObject.Find("LabGunLaser").GetComponent<SpriteRenderer>().enabled = false;
            DialogueLua.SetVariable("Env.LaserOff", true);
        } else
        if (code == lindaCode)
        {
            SummonLinda();
        } else
        if (code == monstermonCode)
        {
            //done in dialogue
        } else
        if (code == 384) //knew it
        {
            NPCManager.Instance.GetNPC("Principal").DelayStartInteract(0.5f, "InvalidCode");
        } else
        if (code == 483) //tube unlock
        {
            // The power-down reaction plays only while entry 1 of the AliceLab quest is active;
            // otherwise this code does nothing.
            if (QuestLog.GetQuestEntryState("AliceLab", 1) == QuestState.Active)
            {
                SFXManager.instance.PlayEnvironmentSFX("PowerDown");
                NPCManager.Instance.GetNPC("Principal").DelayStartInteract(1f, "GoodGood");
            }
        } else
        if (code == 678) //tube lift
        {
            StartCoroutine(LiftTube());
        } else
        if (code == 516) //kevin cage
        {
            OpenCage();
        } else //just junk code
        {
            NPCManager.Instance.GetNPC("Principal").DelayStartInteract(0.5f, "InvalidCode");
        }
    }

    private void SummonLinda()
    {
        SFXManager.instance.PlayEnvironmentSFX("LindaGong");
        GameObject.Find("LindaGongCircle").transform.DOShakePosition(2f, 0.01f, 20, 90, false, true);
        GameObject.Find("GatorLab").GetComponent<Gator>().SwimUpToLab();
    }

    private void TurnOnSlideSuction()
    {
        GameObject.Find("SuctionParticles").GetComponent<ParticleSystem>().Play();
        SFXManager.instance.PlayEnvironmentSFX("SuctionShort");
       
        if (QuestLog.GetQuestEntryState("AliceLab", 5) == QuestState.Active) //just slid
        {
            NPCManager.Instance.GetNPC("Alice").DelayStartInteract(0.5f, "TheSlide");
        }
        else
        {
            NPCManager.Instance.GetNPC("Principal").DelayStartInteract(0.5f, "InvalidSlide");
        }
    }

    /// <summary>
    /// Holds an environment wait for the whole lift. The tube rises to local y 0.5 over 0.5 s and
    /// the coroutine waits the same 0.5 s. The quest entry is then checked again before the wait is
    /// released.
    /// </summary>
    private IEnumerator LiftTube()
    {
        environmentDataController.AddWait();
        if(QuestLog.GetQuestEntryState("AliceLab", 2) == QuestState.Active)
        {
            NPCManager.Instance.SetCameraToNPC("Alice");
        }

        SFXManager.instance.PlayEnvironmentSFX("TubeOpen");
        labTube.DOLocalMoveY(0.5f, 0.5f);
        yield return new WaitForSeconds(0.5f);

        if(QuestLog.GetQuestEntryState("AliceLab", 2) == QuestState.Active)
        {
            NPCManager.Instance.GetNPC("Alice").OverrideSortingGroup(0);
            NPCManager.Instance.GetNPC("Alice").DelayStartInteract(0.5f, "Remember");
            NPCManager.Instance.GetNPC("Alice").SetAnimatorTrigger("Idle");
        }
        environmentDataController.RemoveWait();
    }

    private void OpenCage()
    {
        // The wait is released in the door tween's OnComplete, after its 1 s move, not when this
        // method returns.
        environmentDataController.AddWait();
        NPCManager.Instance.SetCameraToTransform(cageDoor);
        SFXManager.instance.PlayEnvironmentSFX("KevinGateOpen");
        cageDoor.DOMoveX(-1.784f, 1f).OnComplete(() =>
        {
            // Entry 2 of NuggetLab is completed and Kevin is sent off only when entry 1 is already
            // a success.
            if(QuestLog.GetQuestEntryState("NuggetLab", 1) == QuestState.Success)
            {
                QuestLog.SetQuestEntryState("NuggetLab", 2, QuestState.Success);
                FindAnyObjectByType<Kevin>().WalkToRegisSlide();
            }
            environmentDataController.RemoveWait();
        });

        // Runs right away, not after the door finishes moving.
        if(environmentDataController.GetCurrentTime() == TimePeriod.SchoolyardTime)
        {
            GameObject.Find("PrincipalDialogueTrigger").GetComponent<BoxCollider2D>().enabled = true;
            NPCManager.Instance.GetNPC("Principal").UpdateNPCStatus("HowDid");
        }
    }

    /// <summary>
    /// Draws fresh slide and gun codes on every call and passes them to the lab panel.
    /// </summary>
    private void Decode()
    {
        GenerateRandomCodes();

        labCodePanel.Decode(slideCode, gunCode);
    }

    /// <summary>
    /// Draws a fresh roof code and passes it to the roof panel.
    /// </summary>
    private void DecodeRoof()
    {
        GenerateMonstermonCode();
        roofCodePanel.DecodeMM(monstermonCode);
    }

    private void GenerateRandomCodes()
    {
        // Starting at 483, one of the excluded values, forces the loop to draw at least once.
        // Random.Range with int arguments excludes the upper bound, so each digit is 0 to 8.
        int code = 483;
        int slideFirstDigit = 0, slideSecondDigit = 0, slideThirdDigit = 0;
        while(code == 483 || code == 678 || code == 516 || code == monstermonCode || code == 384)
        {
            slideFirstDigit = Random.Range(0, 9);
            slideSecondDigit = Random.Range(0, 9);
            slideThirdDigit = Random.Range(0, 9);
            code = slideFirstDigit * 100 + slideSecondDigit * 10 + slideThirdDigit;
        }
        slideCode = code;

        // code still holds slideCode here, so the gun loop always draws at least once.
        int gunFirstDigit = 0, gunSecondDigit = 0, gunThirdDigit = 0;
        while (code == 483 || code == 678 || code == 516 || code == slideCode || code == monstermonCode || code == 384)
        {
            gunFirstDigit = Random.Range(0, 9);
            gunSecondDigit = Random.Range(0, 9);
            gunThirdDigit = Random.Range(0, 9);
            // A gun code is accepted only if every digit differs from the slide digit in the same
            // position; otherwise 483 forces another draw. With slide 123, the draw 153 is
            // rejected and 231 is accepted.
            if (gunFirstDigit != slideFirstDigit && gunSecondDigit != slideSecondDigit && gunThirdDigit != slideThirdDigit)
            {
                code = gunFirstDigit * 100 + gunSecondDigit * 10 + gunThirdDigit;
            } else
            {
                code = 483;
            }  
        }
        gunCode = code;  
        
        
        print("generated random codes " + slideCode + " and " + gunCode);
    }

    /// <summary>
    /// Draws a roof code that differs from 483, 678, 516 and 384 and from the current slide, gun
    /// and Linda codes.
    /// </summary>
    private void GenerateMonstermonCode()
    {
        int code = 483;
        int secondDigit = 0, thirdDigit = 0;
        while (code == 483 || code == 678 || code == 516 || code == slideCode || code == gunCode || code == lindaCode || code == 384)
        {
            int firstDigit = Random.Range(0, 9);
            secondDigit = Random.Range(0, 9);
            thirdDigit = Random.Range(0, 9);
            code = firstDigit * 100 + secondDigit * 10 + thirdDigit;
        }

        monstermonCode = code;
    }

    /// <summary>
    /// Draws a Linda code that differs from 483, 678, 516, the slide and gun codes and its own
    /// previous value, so every call changes it.
    /// </summary>
    public void GenerateLindaCode()
    {
        int code = 483;
        int firstDigit = 0, secondDigit = 0, thirdDigit = 0;
        while (code == 483 || code == 678 || code == 516 || code == slideCode || code == gunCode || code == lindaCode)
        {
            firstDigit = Random.Range(0, 9);
            secondDigit = Random.Range(0, 9);
            thirdDigit = Random.Range(0, 9);
            code = firstDigit * 100 + secondDigit * 10 + thirdDigit;
        }
        lindaCode = code;

        // Each digit is looked up in the shapeNames text table by its string form ("0" to "8").
        // The comma-separated names are stored in Code.Linda for dialogue.
        string realText = shapeNames.GetFieldText(firstDigit.ToString()) + ", " + shapeNames.GetFieldText(secondDigit.ToString()) + ", " + shapeNames.GetFieldText(thirdDigit.ToString());
        DialogueLua.SetVariable("Code.Linda", realText);

        print("generated random linda code " + lindaCode + " " + realText);
    }
}
