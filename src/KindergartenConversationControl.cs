using UnityEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine.EventSystems;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;

public class KindergartenConversationControl : MonoBehaviour
{
    public bool skipAll;
    [SerializeField] private EnvironmentDataController environmentDataController;
    private AbstractDialogueUI dialogueUI;
    [SerializeField] private KindergartenContinueButton kindergartenContinueButton;
    [SerializeField] private PortraitController portraitController;
    private Actor currentActor;
    [SerializeField] private StandardUISubtitlePanel subtitlePanel;
    private ExclamationController exclamationController;
    private Image subtitleImage; 
    private Response[] storedResponses;

    private bool RandomizeResponses;

    private void Awake()
    {
        // Tries its own component first, then the Dialogue Manager's standard UI, then any in the
        // scene. It may still be null, which later calls check.
        dialogueUI = GetComponent <AbstractDialogueUI>();
        if (dialogueUI == null) dialogueUI = DialogueManager.standardDialogueUI;
        if (dialogueUI == null) dialogueUI = FindObjectOfType<AbstractDialogueUI>();

        subtitleImage = subtitlePanel.panel.GetComponent<Image>();
    }

    private IEnumerator WaitCheck()
    {
        yield return null;
        if(PixelCrushers.InputDeviceManager.IsButtonDown(PixelCrushers.InputDeviceManager.instance.submitButton))
        {
            print("same time detected");
        }
        else
        {
            print("not the same time");
        }
    }

    public void SkipAll()
    {
        // No menu shown, or an empty one, turns skipping on. A single response is chosen, and
        // skipping stays on only if it leads further. Two or more responses leave skipping off.
        if (!skipAll)
        {
            if (storedResponses == null)
            {
                skipAll = true;
                kindergartenContinueButton.OnFastForwardSkip();
            }
            else if (storedResponses.Length == 1)
            {
                if (storedResponses[0].destinationEntry.outgoingLinks.Count > 0)
                {
                    skipAll = true;
                }

                DialogueManager.conversationController.GotoFirstResponse();
            }
            else if (storedResponses.Length == 0)
            {
                skipAll = true;
                kindergartenContinueButton.OnFastForwardSkip();
            }
        }
    }

    private ExclamationController GetExclamation()
    {
        if(exclamationController == null)
        {
            exclamationController = FindAnyObjectByType<ExclamationController>();
        }

        return exclamationController;
    }

    public void StopSkipAll(bool delay)
    {
        skipAll = false;

        if (delay)
        {
            StartCoroutine(WaitStop(1));
        }
        else
        {
            kindergartenContinueButton.OnFastForwardSkip();
        }

        // Skipped lines do not update the portrait or panel colour, so they are restored from the
        // last speaker here. spritePortraits is read in pairs, so PortraitIndex + 1 must exist.
        if (currentActor != null)
        {
            int portraitIndex = DialogueLua.GetActorField(currentActor.Name, "PortraitIndex").asInt;
            string overlay = GetOverlay();
            portraitController.SetSprites(currentActor.spritePortraits[portraitIndex], currentActor.spritePortraits[portraitIndex + 1], overlay);
            subtitleImage.color = Tools.WebColor(currentActor.LookupValue("NodeColor"));
        }
        // With delay, both a one-frame and a two-frame WaitStop run, and each hides and reshows
        // the button.
        StartCoroutine(WaitStop(2));
    }

    private IEnumerator WaitStop(int frames)
    {
        kindergartenContinueButton.gameObject.SetActive(false);
        for (int i = 0; i < frames; i++)
        {
            yield return null;
        }

        kindergartenContinueButton.gameObject.SetActive(true);
        kindergartenContinueButton.OnFastForward();
    }

    private IEnumerator DelayContinueButton()
    {
        kindergartenContinueButton.gameObject.SetActive(false);
        yield return new WaitForSeconds(0.5f);
        kindergartenContinueButton.gameObject.SetActive(true);
    }

    public void OnConversationLine(Subtitle subtitle)
    {
        // Cleared on every line so SkipAll knows no response menu is showing.
        storedResponses = null;

        // Lines already set to auto-continue, and lines with no text, change nothing.
        if (subtitle.sequence == "Continue()" || string.IsNullOrEmpty(subtitle.dialogueEntry.currentDialogueText))
        {
            return;
        }

        if (skipAll)
        {
            OnConversationLineSkip(subtitle);
            return;
        }

        if (subtitle.listenerInfo.IsPlayer)
        {
            // Lines heard by the player advance on their own once the Typed message arrives.
            subtitle.sequence = "Continue()@Message(Typed);" + subtitle.sequence;
        }

        Actor newActor = DialogueManager.masterDatabase.GetActor(subtitle.speakerInfo.id);
        if (currentActor == null)
        {
            // The first line of a conversation gets a trailing 0.25 kgwait tag and sets portrait
            // and colour at once. Later speaker changes animate instead.
            subtitle.formattedText.text = subtitle.formattedText.text + "<kgwait=0.25>";
            currentActor = newActor;

            subtitleImage.color = Tools.WebColor(currentActor.LookupValue("NodeColor"));

            int portraitIndex = DialogueLua.GetActorField(currentActor.Name, "PortraitIndex").asInt;
            string overlay = GetOverlay();

            portraitController.SetSprites(currentActor.spritePortraits[portraitIndex], currentActor.spritePortraits[portraitIndex + 1], overlay);
        }
        else
        {
            CheckSwapHead(subtitle);
            // The confirm sound plays on every line except the first.
            SFXManager.instance.PlayConfirm();
        }

        UpdateExclamation(subtitle);
    }

    private void CheckSwapHead(Subtitle subtitle)
    {
        Actor newActor = DialogueManager.masterDatabase.GetActor(subtitle.speakerInfo.id);
        if (newActor != currentActor)
        {
            // A speaker change gets a pause on both sides of the text.
            subtitle.formattedText.text = "<kgwait=0.25>" + subtitle.formattedText.text + "<kgwait=0.25>";
            currentActor = newActor;

            StartCoroutine(DelayPortraitUpdate());

            subtitleImage.DOColor(Tools.WebColor(currentActor.LookupValue("NodeColor")), 0.2f);
        }
        else
        {
            subtitle.formattedText.text = subtitle.formattedText.text + "<kgwait=0.25>";
        }
    }

    /// <summary>
    /// Waits frame to ensure everything before is correct;
    /// </summary>
    private IEnumerator DelayPortraitUpdate()
    {
        yield return null;
        string overlay = GetOverlay();
        if (currentActor != null)
        {
            int portraitIndex = DialogueLua.GetActorField(currentActor.Name, "PortraitIndex").asInt;

            portraitController.SwapHead(currentActor.spritePortraits[portraitIndex], currentActor.spritePortraits[portraitIndex + 1], overlay);
        }
        else
        {
            print("current actor is null");
        }
    }

    private void UpdateExclamation(Subtitle subtitle)
    {
        // Speaker ids 1, 27, 28 and 29 never get an exclamation or camera target.
        if (subtitle.speakerInfo.id == 1 || subtitle.speakerInfo.id == 28 || subtitle.speakerInfo.id == 27 || subtitle.speakerInfo.id == 29) return;

        NPCBehavior npc = NPCManager.Instance.GetNPC(DialogueManager.masterDatabase.GetActor(subtitle.speakerInfo.id).Name);
        Transform speakerTransform = npc != null ? npc.transform : null;
        if (speakerTransform != null && speakerTransform.GetComponent<NPCBehavior>() && !string.IsNullOrEmpty(subtitle.dialogueEntry.subtitleText))
        {
            NPCManager.Instance.AddCameraTarget(subtitle.speakerInfo.Name);
            GetExclamation().AttachExclamtion(speakerTransform);
            speakerTransform.GetComponent<NPCBehavior>().CheckTurnAround();
        }
    }

    private void OnConversationLineSkip(Subtitle subtitle)
    {
        storedResponses = null;

        NPCManager.Instance.AddCameraTarget(subtitle.speakerInfo.Name);
        // Skipping stops at lines that send a message or end the conversation. Other lines are
        // forced to continue at once.
        if (subtitle.sequence.Contains("SendMessage") || subtitle.dialogueEntry.outgoingLinks.Count == 0)
        {
            skipAll = false;

            if(dialogueUI != null)
            {
                dialogueUI.ShowSubtitle(subtitle);
            }
            StopSkipAll(true);
            CheckSwapHead(subtitle);
        }
        else
        {
            subtitle.sequence = "Continue();";
        }
    }

    public void OnConversationResponseMenu(Response[] responses)
    {
        if (RandomizeResponses)
        {
            // Shuffles the passed array in place. Range with int bounds excludes the upper bound,
            // so each swap picks from i to the end.
            for (int i = 0; i < responses.Length; i++)
            {
                Response temp = responses[i];
                int randomIndex = UnityEngine.Random.Range(i, responses.Length);
                responses[i] = responses[randomIndex];
                responses[randomIndex] = temp;
            }
        }
        storedResponses = responses;


        if (skipAll)
        {
            // Two or more enabled responses stop skipping so the player chooses.
            if(HasMultipleResponses(responses))
            {
                if(dialogueUI != null)
                {
                    dialogueUI.ShowSubtitle(DialogueManager.currentConversationState.subtitle);
                }
                CheckSwapHead(DialogueManager.currentConversationState.subtitle);
                StopSkipAll(true);
            }
            else if (responses[0].destinationEntry.outgoingLinks.Count > 0)
            {
                // A single response that leads on is taken, and skipping continues after a short
                // button pause. responses must not be empty here.
                DialogueManager.conversationController.GotoFirstResponse();
                StartCoroutine(WaitStop(1));
            }
            else
            {
                // A dead-end response ends skipping. It is chosen a frame later unless a new line
                // has cleared storedResponses in the meantime.
                skipAll = false;
                StartCoroutine(DelayFirstResponse());
            }
        }
    }

    private IEnumerator DelayFirstResponse()
    {
        yield return null;
        if (storedResponses != null)
        {
            DialogueManager.conversationController.GotoFirstResponse();
        }
    }

    private string GetOverlay()
    {
        // Returns "None" when the actor has no Overlay field.
        if (currentActor != null && currentActor.FieldExists("Overlay"))
        {
            return DialogueLua.GetActorField(currentActor.Name, "Overlay").AsString;
        }
        return "None";
    }

    public void OnConversationEnd(Transform actor)
    {
        if (skipAll)
        {
            StopSkipAll(true);
        }

        GetExclamation().DetachExclamation();
        currentActor = null;
        SFXManager.instance.PlayConfirm();
        // Randomizing applies to one conversation only.
        SetRandomizeResponses(false);
    }

    public void SetRandomizeResponses(bool randomize)
    {
        RandomizeResponses = randomize;
    }

    private bool HasMultipleResponses(Response[] responses)
    {
        // Disabled responses are not counted. Returns as soon as a second enabled one is found.
        bool foundValid = false;
        for (int i = 0; i < responses.Length; i++)
        {
            if (responses[i].enabled)
            {
                if (foundValid)
                {
                    return true;
                }
                foundValid = true;
            }
        }
        return false;
    }

    //selects the continue button when it is shown and the game is not paused
    public void CheckContinueButton()
    {
        if(kindergartenContinueButton.gameObject.activeSelf && environmentDataController.GetPlayerState() != PlayerState.Paused)
        {
            EventSystem.current.SetSelectedGameObject(kindergartenContinueButton.gameObject);
        }
    }
}
