/*
 * Handles the gator in the ending. A reset fires the animator's Reset trigger, clears Chomping and
 * places it at (-3, -0.464). EnterLab2 holds a wait until Regis's OhGreat line is scheduled. The
 * turn of Lily, Nugget and the player to face right happens at once, because those calls sit
 * outside the walk callback. WalkDivingBoard holds a wait only until its walk completes.
 */
using UnityEngine;
using DG.Tweening;

public class FinalGatorBehavior : WalkingCreature
{
    protected override void ResetCreature()
    {
        base.ResetCreature();
        SetAnimatorTrigger("Reset");
        SetAnimatorBool("Chomping", false);

        SetPosition(new Vector3(-3, -0.464f));
    }

    private void EnterLab2()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(0.332f, -0.522f), 0f, function: () => {
            NPCManager.Instance.GetNPC("Regis").DelayStartInteract(0.5f, "OhGreat");
            environmentDataController.RemoveWait();
        });
        // Each character's direction is unlocked before SetDirection(true) is called on it.
        GetNPC("Lily").SetLockDirection(false);
        GetNPC("Lily").SetDirection(true);

        GetNPC("Nugget").SetLockDirection(false);
        GetNPC("Nugget").SetDirection(true);

        NPCManager.Instance.GetPlayerController().SetLockDirection(false);
        NPCManager.Instance.GetPlayerController().SetDirection(true);
    }

    private void WalkDivingBoard()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(0.74f, -0.466f), 0f, function: () => {
            environmentDataController.RemoveWait();
        });
    }
}
