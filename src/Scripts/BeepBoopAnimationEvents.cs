/*
 * Fires a tweened projectile at one of three targets, chosen by the name last passed to SetTarget.
 * Each hit starts its own outcome: the player's head explodes with the stored death message, the
 * teacher's head explodes, or the axe case's glass and chains break. After a hit, the projectile
 * is parked at (0,20) so it can be reused.
 */
using UnityEngine;
using DG.Tweening;

public class BeepBoopAnimationEvents : AnimationEvents
{
    [SerializeField] private Transform projectile;
    [SerializeField] private Transform projectileStartPoint;
    /// <summary>
    /// Defaults to the player, so FireProjectile hits the player if SetTarget is never called.
    /// </summary>
    private string target = "Player";
    /// <summary>
    /// Set it before firing at the player, because it is handed to HeadExplode when the projectile
    /// lands.
    /// </summary>
    private string deathMessage;

    [SerializeField] private SpriteRenderer glass;
    [SerializeField] private SpriteRenderer chain1;
    [SerializeField] private SpriteRenderer chain2;
    [SerializeField] private ParticleSystem chainParticles;
    [SerializeField] private ParticleSystem glassParticles;

    public void SetTarget(string targetName) {
        target = targetName;
    }

    public void SetDeathMessage(string message) {
        deathMessage = message;
    }

    /// <summary>
    /// The projectile first snaps to its start point. A target name other than the three handled
    /// here leaves it there with no tween.
    /// </summary>
    public void FireProjectile() {
        projectile.position = projectileStartPoint.position;
        Vector3 targetLocation = Vector3.zero;
        if (target == "Player") {
            targetLocation = NPCManager.Instance.GetPlayerController().GetHeadTransform().position;
            // Setting right turns the projectile's x axis toward the target, so the sprite faces
            // the way it flies.
            projectile.right = targetLocation - projectile.position;
            NPCManager.Instance.GetPlayerController().SetPlayerAsCameraTarget();
            projectile.DOMove(targetLocation, .1f).SetEase(Ease.Linear).OnComplete(()=>{
                NPCManager.Instance.GetPlayerController().HeadExplode(deathMessage);
                projectile.transform.position = new Vector3(0, 20);
                // Stops whatever looping sound is playing once the player is hit.
                SFXManager.instance.StopLoop();
            });
        }
        else if (target == "Teacher") {
            targetLocation = NPCManager.Instance.GetNPC("Teacher").HeadTransform().position;
            projectile.right = targetLocation - projectile.position;
            projectile.DOMove(targetLocation, .1f).SetEase(Ease.Linear).OnComplete(()=>{
                FindAnyObjectByType<Teacher>().HeadExplode();
                projectile.transform.position = new Vector3(0, 20);
            });
        }
        else if (target == "Axe") {
            // A fixed world point is used instead of a tracked object. The tween is a bit longer
            // (0.15s) than the other two (0.1s).
            targetLocation = new Vector3(-1.509f, 0.164f);
            projectile.right = targetLocation - projectile.position ;
            projectile.DOMove(targetLocation, .15f).SetEase(Ease.Linear).OnComplete(()=>{
                projectile.transform.position = new Vector3(0, 20);
                // Hides the glass and both chains, then plays the particles and shatter sound in
                // their place.
                glass.enabled = false;
                chain1.enabled = false;
                chain2.enabled = false;
                chainParticles.Play();
                glassParticles.Play();
                SFXManager.instance.PlayEnvironmentSFX("Shatter");
            });
        }
    }   

}
