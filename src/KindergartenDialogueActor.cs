/*
 * Dialogue actor subclass that adds nothing to the base DialogueActor.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class KindergartenDialogueActor : DialogueActor
{
}
