/*
 * Plays trap-door sequences. ActivateTrapDoor kills the player, DropNPC drops an NPC, and
 * StartSpitOut brings the player back up at a fixed spot. The drops move the door under the
 * victim, open it, and make the victim flail and walk to a point 0.5 below the door.
 * FallInCoroutine then times the thud, shake, monster sound and gore before closing the door. Only
 * the player's fall raises deathChannel, whose message was set before the drop. A time-period
 * change stops any running sequence and parks the door off screen.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;
using System.Collections;
using DG.Tweening;

public class TrapDoorBehavior : MonoBehaviour
{
    [SerializeField]
    private PlayerController player;

    [SerializeField]
    private Animator animator;

    [SerializeField]
    private ParticleSystem particles;

    [SerializeField]
    private ProCamera2DShake camShake;

    [SerializeField]
    private VoidEventChannel deathChannel;

    [SerializeField]
    private EnvironmentDataController environmentDataController;

    private void OnEnable()
    {
        environmentDataController.timePeriodUpdated.OnEventRaised += ResetTrapDoor;
    }
    private void OnDisable()
    {
        environmentDataController.timePeriodUpdated.OnEventRaised -= ResetTrapDoor;
    }
    private void ResetTrapDoor()
    {
        StopAllCoroutines();
        animator.SetTrigger("Close");
        // (0,20) is the parked spot between sequences.
        transform.position = new Vector3(0,20);
        particles.Stop();
        particles.Clear();
    }

    public void ActivateTrapDoor(string deathmessage)
    {
        StartCoroutine(DelayStartTrapDoor(deathmessage));
    }

    private IEnumerator DelayStartTrapDoor(string deathmessage)
    {
        // The player is marked dead at once, before the 1-second delay.
        environmentDataController.SetPlayerState(PlayerState.Dead, false);

        // These three messages make the death panel reset to the previous time.
        // FindObjectsInactive.Include finds the panel even while it is inactive.
        if (deathmessage=="NoRecruits" || deathmessage == "ReturnPass" || deathmessage == "DeadFelix")
            FindAnyObjectByType<DeathPanel>(FindObjectsInactive.Include).SetResetToPreviousTime();

        yield return new WaitForSeconds(1f);
        deathChannel.SetDescription(deathmessage);
        // The door goes 0.07 below the player, the same offset DropNPCCoroutine uses for NPCs.
        transform.position = player.transform.position - new Vector3(0,.07f,0);
        animator.SetTrigger("Open");
        SFXManager.instance.PlayEnvironmentSFX("TrapDoorOpen");
        FindObjectOfType<ExclamationController>().DetachExclamation();
        PlayerController playerController = NPCManager.Instance.GetPlayerController();
        yield return new WaitForSeconds(0.5f);

        playerController.SetMaskInteraction(true);
        playerController.SetAnimatorTrigger("Flail");
        playerController.OverrideWalk(true);
        Vector3 sinkHole = transform.position - new Vector3(0, .5f, 0);
       // The sprites are hidden on arrival, 0.5 seconds later.
       playerController.WalkStraightLine(sinkHole, 0.5f, delegate { playerController.SetPlayerSpritesEnabled(false); });

        // Started without waiting, so the fall runs alongside the walk. The death event comes
        // about 9.75 seconds after ActivateTrapDoor: 1.5 here plus 8.25 in FallInCoroutine.
        StartCoroutine(FallInCoroutine(true));
        
    }

    public void StartSpitOut()
    {
        StartCoroutine(SpitOutPlayer());
    }

    private IEnumerator SpitOutPlayer()
    {
        environmentDataController.AddWait();
        // Spit-out always uses the fixed spot (0,-0.4), whatever the player's position.
        transform.position = new Vector3(0f, -.4f);
        yield return new WaitForSeconds(0.5f);
        animator.SetTrigger("Open");
        PlayerController playerController = NPCManager.Instance.GetPlayerController();
        SFXManager.instance.PlayEnvironmentSFX("TrapDoorOpen");
        playerController.SetMaskInteraction(true);
        playerController.SetAnimatorTrigger("Flail");
        playerController.OverrideWalk(true);
        // The shadow stays off while the player rises out of the door and comes back on at
        // landing.
        playerController.SetShadowEnabled(false);
        yield return new WaitForSeconds(1.5f);

        // Rises to y 0 in 0.5 seconds and closes the door on arrival. The drop to y -0.3 in 0.25
        // seconds starts after a 0.5-second wait, when the rise should be done.
        playerController.WalkStraightLine(new Vector2(0, 0f), 0.5f, delegate {
            animator.SetTrigger("Close");
        });
        yield return new WaitForSeconds(0.5f);
        playerController.WalkStraightLine(new Vector2(0,-.3f), 0.25f, delegate
        {
            SFXManager.instance.PlayEnvironmentSFX("SubtleHit");
            playerController.SetMaskInteraction(false);
            playerController.SetAnimatorTrigger("Idle");
            playerController.SetShadowEnabled(true);
            playerController.OverrideWalk(false);
            NPCManager.Instance.GetNPC("Teacher").DelayStartInteract(0.5f, "Saying");
            // The wait taken at the start is released only after landing.
            environmentDataController.RemoveWait();
        });
        
    }

    public void DropNPC(string npcName)
    {
        StartCoroutine(DropNPCCoroutine(NPCManager.Instance.GetNPC(npcName)));
    }
    private IEnumerator DropNPCCoroutine(NPCBehavior npc)
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(1f);
        transform.position = npc.transform.position - new Vector3(0, .07f, 0);
        animator.SetTrigger("Open");
        SFXManager.instance.PlayEnvironmentSFX("TrapDoorOpen");
        yield return new WaitForSeconds(0.5f);

        npc.SetMaskInteraction(true);
        npc.SetAnimatorTrigger("Flail");
        npc.SetOverrideWalkAnim(true);
        Vector3 sinkHole = transform.position - new Vector3(0, .5f, 0);
        npc.WalkStraightLine(sinkHole, 0.5f);

        // Passing false means no death event. The NPC is marked dead with colliders off 0.5
        // seconds later, while the fall sequence is still playing.
        StartCoroutine(FallInCoroutine(false));
        yield return new WaitForSeconds(0.5f);

        npc.SetColliders(false);
        npc.SetDead(true);
        // Matched by object name, so this line follows only when the dropped object is named
        // exactly "Nugget".
        if (npc.transform.name=="Nugget")
        {
            NPCManager.Instance.GetNPC("Lily").DelayStartInteract(4f,"NuggetNo");
        }
        environmentDataController.RemoveWait();
    }

    /// <summary>
    /// Timeline from the start: thud at 1.5 s; shake and monster at 2 s; particles and first splat
    /// at 3 s; more splats at 3.75 and 4.5 s; close at 6.25 s. For the player, the death event
    /// comes at 8.25 s.
    /// </summary>
    private IEnumerator FallInCoroutine(bool playerDeath)
    {
        yield return new WaitForSeconds(1.5f);
        SFXManager.instance.PlayEnvironmentSFX("Thud");

        yield return new WaitForSeconds(0.5f);

        camShake.Shake(0);
        SFXManager.instance.PlayEnvironmentSFX("TrapDoorMonster");
        yield return new WaitForSeconds(1f);
        particles.Play();

        SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
        yield return new WaitForSeconds(.75f);

        SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
        yield return new WaitForSeconds(.75f);

        SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
        yield return new WaitForSeconds(1.75f);

        animator.SetTrigger("Close");

        if (playerDeath)
        {
            yield return new WaitForSeconds(2f);
            deathChannel.RaiseEvent();
        }

    }

}
