/*
 * Sets up the principal for each period and runs the morning cutscene that removes the player.
 * Each period locks his facing and parks the suction particle object at local (0, 20, 0).
 * LunchTime moves him, disables colliders, lowers sorting to -20 and sets portrait 4, and
 * RecessTime restores portrait 0. WalkToComputer types and opens "Override" under a wait.
 * SuckUpPlayer starts a coroutine that lifts the player off-screen and changes the period to
 * MorningTime in the classroom.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections;

public class Principal : NPCBehavior
{
    [SerializeField] private GameObject suctionParticles;
    [SerializeField] private SpriteRenderer[] chains;

    public override void OnTimePeriodUpdated()
    {
        base.OnTimePeriodUpdated();
        SetLockDirection(true);
        // DelaySuction moves this object onto the player, so each period change puts it back at
        // its parked local position.
        suctionParticles.transform.localPosition = new Vector3(0, 20, 0);
        switch (environmentDataController.GetCurrentTime())
        {
            case TimePeriod.LunchTime:
                SetPosition(new Vector2(2.19f, -0.17f));
                SetColliders(false);
                OverrideSortingGroup(-20);
                SetPortraitIndex(4);
                break;
            case TimePeriod.RecessTime:
                SetPortraitIndex(0);
                break;
        }
    }
    public void HideChains()
    {
        // Disables every renderer in the chains array; nothing in this class re-enables them.
        for (int i = 0; i < chains.Length; i++)
        {
            chains[i].enabled = false;
        }
    }
    #region MorningCutscene
    private void WalkToComputer()
    {
        // Held until he reaches the computer, starts typing and opens "Override".
        environmentDataController.AddWait();
        WalkStraightLine(new Vector3(2.152f, -0.033f), 0f, delegate { print("start typing here");
            SetAnimatorTrigger("Type");
            SFXManager.instance.PlayEnvironmentSFX("KeyboardType");
            DelayStartInteract(.5f, "Override");
            SetDirection(true);
            SetLockDirection(true);
        environmentDataController.RemoveWait();
        },false,false);
    }
    private void SuckUpPlayer()
    {
        StartCoroutine(DelaySuction());
    }
    private IEnumerator DelaySuction()
    {
        environmentDataController.AddWait();
        // The particles are placed at the player's world position at this moment; the player is
        // not followed afterward.
        suctionParticles.transform.position = GetPlayerController().transform.position;
        suctionParticles.GetComponent<ParticleSystem>().Play();
        SFXManager.instance.PlayEnvironmentSFX("SuctionShort");
        GetPlayerController().SetAnimatorTrigger("Flail");
        yield return new WaitForSeconds(1.5f);
        GetPlayerController().OverrideWalk(true);
        // Keeping the player's current x makes the lift straight upward to y 1.5 over 0.5 s.
        float xPos = GetPlayerController().transform.position.x;
        GetPlayerController().SetShadowEnabled(false);
        GetPlayerController().WalkStraightLine(new Vector2(xPos, 1.5f),.5f, null);
        SFXManager.instance.PlayEnvironmentSFX("SuckedUp");
        yield return new WaitForSeconds(1f);
        // Runs 1 s after the lift starts. The AliceDiary interaction is disabled after the period
        // change, and the wait is released only at the very end.
        EnvironmentManager.Instance.ChangeTimePeriod(TimePeriod.MorningTime, Room.Classroom);
        GameObject.Find("AliceDiary").GetComponent<InteractableObjectBehavior>().SetInteractableObject(false);
        environmentDataController.RemoveWait();
    }

    #endregion
}
