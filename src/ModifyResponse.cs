/*
 * Logs a conversation line's dialogue text whenever the current conversation state offers any
 * responses.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;

public class ModifyResponse : MonoBehaviour
{
    [SerializeField]
    private TextMeshProTypewriterEffect typewriter;

    private void OnConversationLine(Subtitle subtitle)
    {
            if (DialogueManager.currentConversationState.hasAnyResponses)
            {
                print("changed to continue message typed" + subtitle.dialogueEntry.DialogueText);
            }

    }
}
