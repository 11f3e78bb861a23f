/*
 * Regis animation events for the cannon. CannonTarget and CannonDeath are set beforehand and read
 * when ShootCannonBall runs. The shot moves the projectile to the start point, shakes the camera
 * and tweens to a point chosen for that target, with the hit effects in the completion callback.
 * HitBird sends the bird through the window unless the target is Bunny.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;

public class RegisAnimationEvents : AnimationEvents
{
    [SerializeField] private Transform cannonStartPoint;
    private string cannonTarget;
    private string cannonDeath;
    [SerializeField] private Transform cannonProjectile;
    [SerializeField] private Transform cannonStain;
    [SerializeField] private ParticleSystem cannonBallParticles;

    public string CannonTarget{
        get{return cannonTarget;}
        set{cannonTarget = value;}
    }
    public string CannonDeath{
        get{return cannonDeath;}
        set{cannonDeath = value;}
    }

    public void HitBird(){
        if(cannonTarget != "Bunny"){//Can only get primary bird
            FindAnyObjectByType<BirdBehavior>().FlyThruWindow();
        }
    }

    public void ShootCannonBall(){
        cannonProjectile.transform.position = cannonStartPoint.position;
        SFXManager.instance.PlayEnvironmentSFX("CannonFire");
        FindAnyObjectByType<ProCamera2DShake>().Shake(2);
        if(cannonTarget == "Player"){
            // For the player, dest is the player's position moved 0.1 along the direction from the
            // cannon to the head and 0.1 to the left. EarlyLab instead uses a fixed point, a
            // shorter 0.1 s flight and an offset recomputed toward that point, and it skips the
            // burst particles.
            float duration = .15f;
            Vector3 headPoint = NPCManager.Instance.GetPlayerController().GetHeadTransform().position;
            Vector3 offset = (headPoint - cannonStartPoint.position).normalized * .1f;
            Vector3 dest = NPCManager.Instance.GetPlayerController().transform.position + offset - new Vector3(.1f,0);
            if(cannonDeath == "EarlyLab"){
                duration = .1f;
                dest = new Vector3(.363f,.181f);//Pants
                offset = (dest - cannonStartPoint.position).normalized * .1f;
            }
            cannonProjectile.DOMove(dest, duration).SetEase(Ease.Linear).OnComplete(() => {
                SFXManager.instance.PlayEnvironmentSFX("CannonExplosion");
                // The stain and the death direction both point along -offset, opposite to the
                // shot's travel.
                cannonStain.right = -offset.normalized;
                NPCManager.Instance.GetPlayerController().CannonDeath(cannonDeath,-offset.normalized);
                cannonBallParticles.transform.position = dest;
                if(cannonDeath != "EarlyLab"){
                    cannonBallParticles.Play();
                }
                cannonProjectile.transform.position = new Vector3(0,20);
            });
        }
        else if(cannonTarget == "Booboo"){
            Vector2 dest = new Vector2(-0.022f,-0.338f);
            cannonProjectile.DOMove(dest, .15f).SetEase(Ease.Linear).OnComplete(() => {
                 cannonProjectile.transform.position = new Vector3(0,20);
            });
        }
        else if(cannonTarget == "Davey"){
            Vector3 dest = new Vector3(-0.58f,-0.47f);
            // Davey is notified at launch, before the 0.15 s flight lands; the Booboo shot has no
            // sound or particles at impact.
            FindAnyObjectByType<Davey>().HitByCannon();
            cannonProjectile.DOMove(dest, .15f).SetEase(Ease.Linear).OnComplete(() => {
                SFXManager.instance.PlayEnvironmentSFX("CannonExplosion");
                cannonBallParticles.transform.position = dest;
                cannonBallParticles.Play();
                cannonProjectile.transform.position = new Vector3(0,20);
            });
        }
    }
}
