/*
 * Player animation events: RunHeadBurst forwards to the controller, and the anti-goo shot flies
 * from the spawn point to a target NPC's head. When it lands, it cures Kevin or Nugget if either
 * is the target.
 */
using UnityEngine;
using DG.Tweening;

public class PlayerAnimationEvents : MonoBehaviour
{
    [SerializeField] private PlayerController controller;
    [SerializeField] private Transform antiGooProjectile;
    [SerializeField] private Transform projectileSpawnPoint;
    [SerializeField] private ParticleSystem antiGooParticles;
    private string antiGooTarget;

    public void RunHeadBurst(){
        controller.HeadBurst();
    }

    public void SetAntiGooTarget(string target){
        antiGooTarget = target;
    }

    public void FireAntiGoo(){
        antiGooProjectile.position = projectileSpawnPoint.position;
        Vector3 dest = Vector3.zero;
        SFXManager.instance.PlayEnvironmentSFX("AntiGooLaserFire");
        // The destination is read from the named NPC's head at fire time, not from a fixed point,
        // so antiGooTarget must name an NPC that NPCManager can return.
        dest = NPCManager.Instance.GetNPC(antiGooTarget).HeadTransform().position;
        antiGooProjectile.right = dest - antiGooProjectile.position;
        antiGooProjectile.DOMove(dest, .1f).SetEase(Ease.Linear).OnComplete(() => {
            antiGooProjectile.transform.position = new Vector3(0,20);//HACK
            antiGooParticles.transform.position = dest;
            antiGooParticles.Play();
            if(antiGooTarget == "Kevin"){
                FindAnyObjectByType<Kevin>().GetShotCured();
            }
            else if(antiGooTarget == "Nugget"){
                FindAnyObjectByType<Nugget>().GetCuredGun();
            }
            
        });
    }
}
