/*
 * Runs the scripted credits. After a fade-in it scrolls the background, walls and credits panel,
 * then drops the player and each NPC in turn into a rising darkness. It then shows the logos,
 * thanks and continue texts and loads the title screen. Waits use scaled time, so the input
 * handlers that switch Time.timeScale between 1 and 2.5 speed up the whole sequence. The running
 * flag ties the loops together: RunBackGround sets it, and the main sequence clears it after the
 * final thud, which ends the background and credits scrolling.
 */
using QFSW.QC;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class CreditsScene : MonoBehaviour
{
    [SerializeField]
    private Image faderPanel;
    [SerializeField]
    private Transform player;
    [SerializeField]
    private Transform[] npcs;
    /// <summary>
    /// True from RunBackGround's first frame until the thud; both scrolling loops run only while it
    /// holds.
    /// </summary>
    private bool running;

    [SerializeField]
    private SpriteRenderer bgRenderer;
    [SerializeField]
    private float bgSpeed;
    [SerializeField]
    private SpriteRenderer wallLeft;
    [SerializeField]
    private SpriteRenderer wallRight;
    [SerializeField]
    private float wallSpeed;
    [SerializeField]
    private RectTransform creditsPanel;
    [SerializeField]
    private float creditsSpeed;
    [SerializeField]
    private float npcFallSpeed;
    [SerializeField]
    private ParticleSystem nuggetParticles;
    [SerializeField]
    private Transform darkness;
    [SerializeField]
    private float darknessSpeed;

    /// <summary>
    /// Seconds the background loop has run, printed at the thud.
    /// </summary>
    private float totalTime;

    [SerializeField]
    private CanvasGroup logos;
    [SerializeField]
    private TMP_Text thanksText;
    [SerializeField]
    private TMP_Text continueText;

    [SerializeField]
    private Animator davey;

    /// <summary>
    /// Decides which of OnInteract and OnBonk toggles speed; it is read from the system language
    /// once, in Start.
    /// </summary>
    private bool isTurkish;
    IEnumerator Start()
    {
        isTurkish = Application.systemLanguage == SystemLanguage.Turkish;
        davey.SetTrigger("Credits2");
        player.GetComponentInChildren<Animator>().SetTrigger("Credits");

        faderPanel.enabled = true;

        yield return new WaitForSeconds(2f);

        StartCoroutine(RunBackGround());
        StartCoroutine(RunCredits());
        // RunBackGround starts first, so running is already true when RunCredits checks it after
        // its own 5 s wait.
        StartCoroutine(RaiseDarkness());

        faderPanel.DOFade(0, 5);

        yield return new WaitForSeconds(5);

        //player drop
        player.DOMoveY(-0.13f, 3);
        yield return new WaitForSeconds(3);

        SFXManager.instance.PlayMusicTrack("KG1Title");

        // This tween loops forever (-1), which is why the player's tweens are killed before the
        // scene changes.
        player.DORotate(new Vector3(0, 0, -20), 1).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);

        yield return new WaitForSeconds(2f);

        // NPCs drop 4 s apart in array order, each falling in its own coroutine.
        for (int i = 0; i < npcs.Length; i++)
        {
            StartCoroutine(DropNPC(npcs[i]));
            yield return new WaitForSeconds(4f);
        }

        yield return new WaitForSeconds(5);

        player.DOMoveY(-3, 5).SetEase(Ease.Linear);
        yield return new WaitForSeconds(3f);
        darkness.DOMoveY(3, 2);
        yield return new WaitForSeconds(2f);
        SFXManager.instance.PlayEnvironmentSFX("Thud");
        print(totalTime);

        running = false;


        yield return new WaitForSeconds(1.5f);
        logos.DOFade(1, 0.5f);
        yield return new WaitForSeconds(3f);
        logos.DOFade(0, 0.5f);
        yield return new WaitForSeconds(1.5f);
        thanksText.DOFade(1, 0.5f);
        yield return new WaitForSeconds(5f);
        thanksText.DOFade(0, 0.5f);
        yield return new WaitForSeconds(1.5f);
        continueText.DOFade(1, 0.5f);
        yield return new WaitForSeconds(5f);
        continueText.DOFade(0, 0.5f);
        SFXManager.instance.FadeOutMusic(2f, "None");   
        yield return new WaitForSeconds(3f);
        // Restores normal speed before leaving, because timeScale is global, carries over to the
        // next scene and could still be 2.5.
        Time.timeScale = 1;
        // Ends the scrolling and any NPC still falling, then kills the endless yoyo tweens so none
        // of them outlive the scene's objects.
        StopAllCoroutines();

        for (int i = 0; i < npcs.Length; i++)
        {
            npcs[i].DOKill();
        }

        davey.transform.parent.DOKill();
        player.DOKill();
        SceneManager.LoadScene("TitleScreen");
    }
    /// <summary>
    /// Toggles speed only when the language is not Turkish; OnBonk is the Turkish counterpart. Any
    /// scale other than 1 goes back to 1.
    /// </summary>
    public void OnInteract()
    {
        if (isTurkish) { return; }

        if(Time.timeScale == 1f)
        {
            Time.timeScale = 2.5f;
        }
        else
        {
            Time.timeScale = 1;
        }
    }
    public void OnBonk()
    {
        if (!isTurkish) { return; }

        if (Time.timeScale == 1f)
        {
            Time.timeScale = 2.5f;
        }
        else
        {
            Time.timeScale = 1;
        }
    }
    /// <summary>
    /// Pause, skip and eat each toggle between the same 1 and 2.5 speeds, regardless of language.
    /// </summary>
    public void OnPause()
    {
        if (Time.timeScale == 1f)
        {
            Time.timeScale = 2.5f;
        }
        else
        {
            Time.timeScale = 1;
        }
    }
    public void OnSkip()
    {
        if (Time.timeScale == 1f)
        {
            Time.timeScale = 2.5f;
        }
        else
        {
            Time.timeScale = 1;
        }
    }
    public void OnEat()
    {
        if (Time.timeScale == 1f)
        {
            Time.timeScale = 2.5f;
        }
        else
        {
            Time.timeScale = 1;
        }
    }
    /// <summary>
    /// Time is added before the yield and the offsets after it, so each pass moves by the next
    /// frame's deltaTime. The two walls scroll in opposite directions along x.
    /// </summary>
    IEnumerator RunBackGround()
    {
        running = true;
        while (running)
        {
            totalTime += Time.deltaTime;

            yield return null;

            bgRenderer.material.mainTextureOffset -= new Vector2(0, bgSpeed * Time.deltaTime);
            wallLeft.material.mainTextureOffset -= new Vector2(-wallSpeed * Time.deltaTime, 0);
            wallRight.material.mainTextureOffset -= new Vector2(wallSpeed * Time.deltaTime, 0);
        }
    }
    IEnumerator RunCredits()
    {
        yield return new WaitForSeconds(5f);
        
        while (running)
        {
            creditsPanel.anchoredPosition += new Vector2(0, creditsSpeed * Time.deltaTime);
            yield return null;
        }
    }
    IEnumerator DropNPC(Transform npc)
    {
        // This is the integer overload of Random.Range, so the spin is a whole number of degrees
        // per second from -360 to 359; named NPCs override it below.
        float rotSpeed = Random.Range(-360, 360);
        if (npc.name == "Scippio")
        {
            rotSpeed = 360;
        }
        else if (npc.name == "Janitor")
        {
            rotSpeed = -360;
            npc.GetComponentInChildren<Animator>().SetTrigger("Credits");
        }
        else if (npc.name == "Applegate")
        {
            npc.GetComponentInChildren<Animator>().SetTrigger("Credits");
        }
        else if (npc.name == "LindaKaiju")
        {
            // LindaKaiju does not spin; instead Davey's parent starts an endless yoyo rotation.
            rotSpeed = 0;
            davey.transform.parent.DOLocalRotate(new Vector3(0, 0, -245), 0.5f).
                                            SetLoops(-1, LoopType.Yoyo).
                                            SetEase(Ease.Linear);
            npc.GetComponentInChildren<Animator>().SetTrigger("Credits");
            SFXManager.instance.DelayEnvironmentSFX("LindaGrowl", 2);
        }
        else
        {
            npc.GetComponentInChildren<Animator>().SetTrigger("Flail");

            if (npc.name == "Nugget")
            {
                nuggetParticles.Play();
            }
        }

        // Falls at npcFallSpeed until it passes below y = -4, then the coroutine ends.
        while (npc.position.y > -4f)
        {
            npc.position -= new Vector3(0, npcFallSpeed * Time.deltaTime, 0);
            npc.eulerAngles += new Vector3(0, 0, rotSpeed * Time.deltaTime);
            yield return null;
        }
    }
    IEnumerator RaiseDarkness()
    {
        // The darkness rises until it reaches y = -0.5 or the player drops below -2, whichever
        // happens first.
        while(darkness.transform.position.y < -0.5f && player.position.y > -2f)
        {
            yield return null;
            darkness.transform.position += new Vector3(0, darknessSpeed * Time.deltaTime, 0);
        }
    }
}
