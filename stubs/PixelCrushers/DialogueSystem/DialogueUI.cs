// Stand-in for the Pixel Crushers Dialogue System's dialogue UI (AbstractDialogueUI, StandardDialogueUI, StandardUISubtitlePanel, StandardUIMenuPanel, StandardUIResponseButton, TextAnimatorContinueButtonFastForward, TextMeshProTypewriterEffect).
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PixelCrushers.DialogueSystem
{
    public class AbstractDialogueUI : MonoBehaviour
    {
        public virtual void Open() { if (!gameObject.activeSelf) gameObject.SetActive(true); }
        /// <summary>
        /// Close, ShowSubtitle, ShowResponses and HideResponses do nothing in this base stub, while
        /// the Dialogue System's AbstractDialogueUI carries them out through its UI controls; only
        /// StandardDialogueUI fills them in here.
        /// </summary>
        public virtual void Close() { }
        public virtual void ShowSubtitle(Subtitle subtitle) { }
        public virtual void ShowResponses(Subtitle subtitle, Response[] responses, float timeout) { }
        public virtual void HideResponses() { }

        // The continue button: ends the current line.
        public virtual void OnContinue()
        {
            ConversationController c = DialogueManager.conversationController;
            if (c != null) c.Continue();
        }

        // A response button was clicked.
        public virtual void OnClick(object data)
        {
            ConversationController c = DialogueManager.conversationController;
            if (c != null) c.SelectResponse(data as Response);
        }
    }

    public class StandardDialogueUI : AbstractDialogueUI
    {
        public StandardUISubtitlePanel defaultNPCSubtitlePanel;
        public StandardUISubtitlePanel defaultPCSubtitlePanel;
        public StandardUIMenuPanel defaultMenuPanel;

        /// <summary>
        /// Only the two default panels are picked here, according to whether the speaker is the
        /// player, unlike the Dialogue System, which can also use a panel assigned to the actor.
        /// </summary>
        private StandardUISubtitlePanel PanelFor(Subtitle subtitle)
        {
            if (subtitle != null && subtitle.speakerInfo != null && subtitle.speakerInfo.IsPlayer && defaultPCSubtitlePanel != null) return defaultPCSubtitlePanel;
            return defaultNPCSubtitlePanel != null ? defaultNPCSubtitlePanel : defaultPCSubtitlePanel;
        }

        public override void ShowSubtitle(Subtitle subtitle)
        {
            StandardUISubtitlePanel panel = PanelFor(subtitle);
            foreach (StandardUISubtitlePanel other in new[] { defaultNPCSubtitlePanel, defaultPCSubtitlePanel })
                if (other != null && other != panel && other.panelState == PixelCrushers.PanelState.Open) other.Close();
            if (panel != null) panel.ShowSubtitle(subtitle);
        }

        public override void ShowResponses(Subtitle subtitle, Response[] responses, float timeout)
        {
            foreach (StandardUISubtitlePanel p in new[] { defaultNPCSubtitlePanel, defaultPCSubtitlePanel })
                if (p != null) p.HideContinueButton();
            if (defaultMenuPanel != null) defaultMenuPanel.ShowResponses(subtitle, responses, transform);
        }

        public override void HideResponses()
        {
            if (defaultMenuPanel != null && defaultMenuPanel.panelState != PixelCrushers.PanelState.Closed) defaultMenuPanel.Close();
        }

        public override void Close()
        {
            HideResponses();
            foreach (StandardUISubtitlePanel p in new[] { defaultNPCSubtitlePanel, defaultPCSubtitlePanel })
                if (p != null && p.panelState != PixelCrushers.PanelState.Closed) p.Close();
        }
    }

    public class StandardUISubtitlePanel : PixelCrushers.UIPanel
    {
        public RectTransform panel;
        public TMP_Text subtitleText;
        public TMP_Text portraitName;
        public Button continueButton;

        private Coroutine typing;

        public virtual void ShowSubtitle(Subtitle subtitle)
        {
            Open();
            if (portraitName != null) portraitName.text = subtitle.speakerInfo.Name;
            if (subtitleText != null) subtitleText.text = subtitle.formattedText.text;
            if (continueButton != null) continueButton.gameObject.SetActive(true);
            if (typing != null) StopCoroutine(typing);
            typing = StartCoroutine(WaitForTyping());
        }

        internal void HideContinueButton()
        {
            if (continueButton != null) continueButton.gameObject.SetActive(false);
        }

        // Sends the sequencer message "Typed" once the subtitle's typewriter has shown every letter.
        private IEnumerator WaitForTyping()
        {
            Febucci.UI.Core.TypewriterCore typewriter = subtitleText != null ? subtitleText.GetComponent<Febucci.UI.Core.TypewriterCore>() : null;
            if (typewriter == null || typewriter.TextAnimator == null) yield break;
            yield return null;
            while (!typewriter.TextAnimator.allLettersShown) yield return null;
            typing = null;
            Sequencer.Message("Typed");
        }
    }

    public class StandardUIMenuPanel : PixelCrushers.UIPanel
    {
        public StandardUIResponseButton[] buttons = new StandardUIResponseButton[0];

        public virtual void Awake() { }

        public virtual void ShowResponses(Subtitle subtitle, Response[] responses, Transform target)
        {
            Open();
            // With more responses than buttons, this stub only logs a warning and leaves the extra
            // responses unshown, unlike the Dialogue System, which can add buttons from its button
            // template.
            if (responses.Length > buttons.Length) Debug.LogWarning("Dialogue System: " + responses.Length + " responses but only " + buttons.Length + " buttons in " + name);
            GameObject first = null;
            for (int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i] == null) continue;
                if (i < responses.Length)
                {
                    SetResponseButton(buttons[i], responses[i], target, i);
                    if (first == null && responses[i].enabled) first = buttons[i].gameObject;
                }
                else buttons[i].gameObject.SetActive(false);
            }
            if (first != null) SetFocus(first);
        }

        protected virtual void SetResponseButton(StandardUIResponseButton button, Response response, Transform target, int buttonNumber)
        {
            if (button == null) return;
            button.gameObject.SetActive(true);
            button.response = response;
            button.target = target;
            button.isClickable = response.enabled;
            button.text = response.formattedText.text;
        }
    }

    public class StandardUIResponseButton : MonoBehaviour
    {
        public Button button;
        public TMP_Text label;
        public Response response;
        public Transform target;

        public bool isClickable
        {
            get { return button == null || button.interactable; }
            set { if (button != null) button.interactable = value; }
        }

        public string text
        {
            get { return label != null ? label.text : string.Empty; }
            set { if (label != null) label.text = value; }
        }

        public virtual void OnClick()
        {
            if (!isClickable || response == null) return;
            AbstractDialogueUI ui = target != null ? target.GetComponent<AbstractDialogueUI>() : null;
            if (ui == null) ui = DialogueManager.dialogueUI;
            if (ui != null) ui.OnClick(response);
        }
    }

    // The continue button: the first press finishes the typewriter, the next one continues the conversation.
    public class TextAnimatorContinueButtonFastForward : MonoBehaviour
    {
        public AbstractDialogueUI dialogueUI;
        public Febucci.UI.Core.TypewriterCore textAnimatorPlayer;

        public virtual void OnFastForward() { FastForward(false); }

        // Skip-all: finishes the typewriter and continues at once.
        public void OnFastForwardSkip() { FastForward(true); }

        private void FastForward(bool alsoContinue)
        {
            Febucci.UI.Core.TAnimCore anim = textAnimatorPlayer != null ? textAnimatorPlayer.TextAnimator : null;
            if (anim != null && !anim.allLettersShown)
            {
                anim.visibleLetters = float.MaxValue;
                if (!alsoContinue) return;
            }
            AbstractDialogueUI ui = dialogueUI != null ? dialogueUI : DialogueManager.dialogueUI;
            if (ui != null) ui.OnContinue();
        }
    }

    /// <summary>
    /// An empty component in this stub; the Dialogue System's effect types a TextMeshPro text out
    /// letter by letter.
    /// </summary>
    public class TextMeshProTypewriterEffect : MonoBehaviour
    {
    }
}
