/*
 * Changes Lily's portrait for the kiss hooks: portrait 4 while kissing, and portrait 0 to reset.
 */
using UnityEngine;

public class LilyAnimationEvents : AnimationEvents
{
    public override void SetKissExpression() {
        NPCManager.Instance.GetNPC("Lily").SetPortraitIndex(4);
    }

    public override void ResetExpression() {
        NPCManager.Instance.GetNPC("Lily").SetPortraitIndex(0);
    }

}
