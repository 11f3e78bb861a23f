/*
 * Drives a scripted robot NPC through story beats. It flies to fixed points with DOTween moves,
 * shoots and crashes through animator triggers, swaps its body sprite when hit, and hands the next
 * line of dialogue to other NPCs through NPCManager. Most sequences call AddWait on
 * environmentDataController before they start and RemoveWait in the final completion callback, so
 * the game holds until the move chain ends. When the time period changes, ResetBeepBoop kills
 * tweens and coroutines and restores a pose that depends on the room. The flags trackingPlayer and
 * lockDirection, and latestDuration, are shared state read across these methods.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Rendering;

public class BeepBoopBehavior : MonoBehaviour
{
    [SerializeField] private EnvironmentDataController environmentDataController;
    [SerializeField] private BeepBoopAnimationEvents animationEvents;
    [SerializeField] private Animator animator;
    [SerializeField] private Room myRoom;
    /// <summary>
    /// Loop condition for TrackPlayerCoroutine; clearing it ends the loop at its next check, up to
    /// 0.02 s later.
    /// </summary>
    bool trackingPlayer;
    [SerializeField] SpriteRenderer bodySpriteRenderer;
    [SerializeField] Sprite normalBody;
    [SerializeField] Sprite rockBody;
    [SerializeField] Sprite axeBody;
    [SerializeField] SpriteRenderer axeRenderer;
    [SerializeField] ParticleSystem axeParticles;
    [SerializeField] ParticleSystem electricParticles;
    [SerializeField] SortingGroup sortingGroup;
    /// <summary>
    /// While true, SetDirection ignores all requests. DelayTurnAround writes the scale directly and
    /// is not blocked by it.
    /// </summary>
    bool lockDirection;
    [SerializeField] SpriteRenderer shadow;
    /// <summary>
    /// Written only when WalkStraightLine derives a duration from distance; FloatToKill reads it to
    /// time the shadow tween.
    /// </summary>
    float latestDuration;
    [SerializeField] ParticleSystem explosionParticles;

    private void OnEnable() {
        // Paired with the unsubscribe in OnDisable, so a disabled robot receives no resets and the
        // event keeps no stale handler.
        environmentDataController.timePeriodUpdated.OnEventRaised += ResetBeepBoop;
    }

    private void OnDisable() {
        environmentDataController.timePeriodUpdated.OnEventRaised -= ResetBeepBoop;
    }

    private void ResetBeepBoop() {
        // Killing the tweens without completing them also drops their pending OnComplete
        // callbacks, so the later steps of a chain will not run.
        transform.DOKill();
        if (shadow) {
            shadow.transform.DOKill();
        }      
        if (myRoom == Room.Lab) {
            transform.localPosition = new Vector3(1.533f, 1.46f);
        } else if (myRoom == Room.Classroom) {
            // Once the quest FinalMorningTime is Success, the classroom pose is left as it is
            // rather than restored.
            if (QuestLog.GetQuestState("FinalMorningTime") != QuestState.Success) {
                transform.localPosition = new Vector3(0.47f, -1.71f);
                axeRenderer.enabled = false;
                bodySpriteRenderer.sprite = normalBody;
                sortingGroup.sortingOrder = 1;
                animator.SetTrigger("Reset");
                shadow.transform.localPosition = new Vector3(0, -0.72f, 0);
            }
        } else if (myRoom == Room.Lab2) {
            transform.localPosition = new Vector3(0.08f, 0.3f);
            shadow.transform.localPosition = new Vector3(0, -0.6f);
            animator.SetTrigger("Reset");
            bodySpriteRenderer.sprite = normalBody;
        }

        SFXManager.instance.StopLoop();
        // Ends tracking as well as any pending DelayTrigger or DelayTurnAround.
        StopAllCoroutines();
        trackingPlayer = false;
        lockDirection = false;
        SetMaskInteraction(false);
        SetShadowEnabled(true);
    }

    public void SetMaskInteraction(bool masked) {
        // Without includeInactive, only active children and this object's own renderer are
        // changed.
        foreach(SpriteRenderer sr in GetComponentsInChildren<SpriteRenderer>()) {
            if (masked) {
                sr.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
            } else {
                sr.maskInteraction = SpriteMaskInteraction.None;
            }
        }
    }

    private void TrackPlayer() {
        trackingPlayer = true;
        StartCoroutine(TrackPlayerCoroutine());
    }

    /// <summary>
    /// Every 0.02 s, turns toward the player and eases toward a point half a unit on the near side
    /// of the player and 0.7 above. Example: player at x 0.8 and robot at x 0.2 gives x = 0.3. The
    /// x value is clamped to ±1.1 in world space.
    /// </summary>
    private IEnumerator TrackPlayerCoroutine() {
        Transform player = NPCManager.Instance.GetPlayerController().transform;
        while (trackingPlayer) {
            yield return new WaitForSeconds(0.02f);
            SetDirection(player.position.x > transform.position.x);
            float x = player.position.x + 0.5f;
            if (player.position.x > transform.position.x) {
                x = player.position.x - 0.5f;
            } 

            x = Mathf.Clamp(x, -1.1f, 1.1f);

            Vector3 target = new Vector3(x, player.position.y + 0.7f, 0);
            // A fixed Lerp factor of 0.02 covers 2% of the remaining gap each tick, so the robot
            // approaches the target gradually and never quite reaches it. Converting to Vector2
            // drops z to 0.
            transform.position = Vector2.Lerp(transform.position, target, 0.02f);
        }
    }

    /// <summary>
    /// Computes the same target as TrackPlayerCoroutine, but once. It also turns the robot as a
    /// side effect.
    /// </summary>
    private Vector3 GetPlayerFollowPoint() {
        Transform player = NPCManager.Instance.GetPlayerController().transform;
        SetDirection(player.position.x > transform.position.x);
        float x = player.position.x + 0.5f;
        if (player.position.x > transform.position.x) {
            x = player.position.x - 0.5f;
        } 

        x = Mathf.Clamp(x, -1.1f, 1.1f);
        
        return new Vector3(x, player.position.y + 0.7f, 0);
    }

    private void StopTrackingPlayer() {
        trackingPlayer = false;
    }

    private void EnterBeepBoop() {
        environmentDataController.AddWait();
        NPCManager.Instance.AddCameraTarget(transform);
        WalkStraightLine(new Vector3(-0.555f, 0.12f), 3, () => {environmentDataController.RemoveWait();});
        
        SFXManager.instance.PlayLoopingSFX("BeepBoopHover2", 0.35f);
    }

    private void EnterBeepBoopKill() {
        environmentDataController.SetPlayerState(PlayerState.Dead);
        environmentDataController.AddWait();
        NPCManager.Instance.AddCameraTarget(transform);
        // The player is marked Dead before the robot arrives; the shot itself fires in the
        // completion callback.
        WalkStraightLine(new Vector3(-0.555f, 0.12f), 3, () => {ShootPlayer("InvalidCode"); environmentDataController.RemoveWait();});
        
        SFXManager.instance.PlayLoopingSFX("BeepBoopHover2", 0.35f);
    }

    public void EnterClassroom() {
        environmentDataController.AddWait();
        SFXManager.instance.PlayLoopingSFX("BeepBoopHover2", 0.25f);
        NPCManager.Instance.AddCameraTarget(transform);
        WalkStraightLine(new Vector3(0.47f, -0.18f), 3, () => {
            NPCManager.Instance.GetNPC("Teacher").DelayStartInteract(0.5f, "Detected");
            environmentDataController.RemoveWait();
            SetDirection(true);
        });
    }

    /// <summary>
    /// The death message and target are stored on the animation events before the Shoot trigger, so
    /// that events raised by the animation can read them.
    /// </summary>
    public void ShootPlayer(string deathMessage) {
        SetDirection(NPCManager.Instance.GetPlayerController().transform.position.x > transform.position.x);
        animationEvents.SetDeathMessage(deathMessage);
        environmentDataController.SetPlayerState(PlayerState.Dead);
        animationEvents.SetTarget("Player");
        animator.SetTrigger("Shoot");
    }

    private void ShootTeacher() {
        environmentDataController.AddWait();
        animationEvents.SetTarget("Teacher");
        animator.SetTrigger("Shoot");
        SFXManager.instance.StopMusic();
    }

    /// <summary>
    /// A duration of 0 means one unit per second. Example: moving from (0,0) to (-0.853,0.117)
    /// takes about 0.861 s. If the robot already stands on the destination, the duration stays 0
    /// and the move is instant.
    /// </summary>
    public void WalkStraightLine(Vector3 destination, float duration, TweenCallback callback = null) {
        if (duration == 0) {
            duration = Vector3.Distance(destination, transform.position);
            latestDuration = duration;
        }
        // For purely vertical moves the facing is left unchanged.
        if (destination.x != transform.position.x) {
            SetDirection(destination.x > transform.position.x);
        }
        // The caller's callback is appended to onComplete; passing null adds nothing.
        transform.DOMove(destination, duration).SetEase(Ease.Linear).OnComplete(() => {}).onComplete += callback;
    }

    public void SetDirection(bool faceRight) {
        if (!lockDirection) {
            // Mirroring through localScale also flips every child, including the axe and
            // particles.
            transform.localScale = new Vector3(faceRight ? 1 : -1, 1, 1);
        }
    }

    public void SetLockDirection(bool locked) {
        lockDirection = locked;
    }

    /// <summary>
    /// Stops the hover loop and locks the facing, so sliding back to the left does not turn the
    /// robot around.
    /// </summary>
    public void GetHitByRock() {
        environmentDataController.AddWait();
        animator.SetTrigger("Wobble");
        SFXManager.instance.PlayEnvironmentSFX("BeepBoopHitByRock");
        SFXManager.instance.StopLoop();
        bodySpriteRenderer.sprite = rockBody;
        SetLockDirection(true);
        WalkStraightLine(new Vector3(-0.853f, 0.117f), 0, () => {
            NPCManager.Instance.GetNPC("Teacher").DelayStartInteract(1f, "Error");
            environmentDataController.RemoveWait();
        });
    }

    public void GetHitByBird() {
        environmentDataController.AddWait();
        SetCameraToSelf();
        animator.SetTrigger("Wobble");
        SFXManager.instance.PlayEnvironmentSFX("BeepBoopHitByRock");
        bodySpriteRenderer.sprite = rockBody;
        SetLockDirection(true);
        WalkStraightLine(new Vector3(0.27f, 0.08f), 0, () => {
            NPCManager.Instance.GetNPC("Regis").DelayStartInteract(1f, "Error");
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Three nested moves (1 s, 0.5 s, 1 s) knock Regis back, spiral the robot behind a mask, and
    /// then drop it out of sight. RemoveWait runs only after the last leg.
    /// </summary>
    private void CrashNearRegis() {
        environmentDataController.AddWait();
        SFXManager.instance.PlayEnvironmentSFX("BeepBoopHitByRock");
        // Uses the same 1 s as the first leg, so the shadow lands as the robot does.
        SetShadowY(-0.258f, 1);
        WalkStraightLine(new Vector3(0.5f, -0.33f), 1, () => {
            NPCManager.Instance.GetNPC("Regis").SetAnimatorTrigger("StumbleBack");
            NPCManager.Instance.GetNPC("Regis").WalkStraightLine(new Vector3(0.7f, -0.55f), 0.5f);
            SFXManager.instance.PlayEnvironmentSFX("BasicHit");
            animator.SetTrigger("Circle");
            SetMaskInteraction(true);
            WalkStraightLine(new Vector3(1.12f, -0.57f), 0.5f, () => {
                shadow.GetComponent<SpriteRenderer>().enabled = false;
                SFXManager.instance.PlayEnvironmentSFX("BeepBoopCrash");
                WalkStraightLine(new Vector3(1.65f, -1.25f), 1, () => {
                    SFXManager.instance.PlayEnvironmentSFX("DistantExplosion");
                    NPCManager.Instance.GetNPC("Regis").DelayStartInteract(0.5f, "EatCannon");
                    // Looks up the glow by scene object name; the yoyo over two loops moves it
                    // down and back within 2 s.
                    GameObject.Find("Lab2HoleGlow").transform.DOLocalMoveY(-0.866f, 1).SetLoops(2, LoopType.Yoyo);
                    FindObjectOfType<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake>().Shake(2);
                    
                    environmentDataController.RemoveWait();
                });
            });
        });
    }

    private void SetShadowY(float y, float duration) {
        shadow.transform.DOLocalMoveY(y, duration);
    }

    /// <summary>
    /// Shoots at the axe target while descending for 2 s, and turns right after 1 s. The shadow
    /// tween below uses the same 2 s.
    /// </summary>
    private void CrashIntoStage() {
        environmentDataController.AddWait();
        animationEvents.SetTarget("Axe");
        animator.SetTrigger("Shoot");
        StartCoroutine(DelayTurnAround(1, true));
        WalkStraightLine(new Vector3(0, -0.056f), 2, () => {
            animator.SetTrigger("Crash");
            SFXManager.instance.PlayEnvironmentSFX("BeepBoopCrash");
            environmentDataController.RemoveWait();
            NPCManager.Instance.GetNPC("Teacher").DelayStartInteract(1, "Error2");
            // Sorting order 0 puts the crashed robot lower in the draw order; Recalibrate and
            // ResetBeepBoop set it back to 1.
            sortingGroup.sortingOrder = 0;
        });
        shadow.transform.DOLocalMoveY(-0.05f, 2).SetEase(Ease.Linear);
    }

    private IEnumerator DelayTurnAround(float delay, bool dir) {
        yield return new WaitForSeconds(delay);
        // Sets the scale directly, so it turns even while lockDirection is set.
        transform.localScale = new Vector3(dir ? 1 : -1, 1, 1);
    }

    public void HitWithAxe() {
        axeRenderer.enabled = true;
        axeParticles.Play();
        bodySpriteRenderer.sprite = axeBody;
        SFXManager.instance.PlayEnvironmentSFX("BeepBoopCrash");
        NPCManager.Instance.GetNPC("Teacher").DelayStartInteract(1, "Exoskeleton");
        NPCManager.Instance.GetNPC("Davey").SetPortraitIndex(0);
        // Crash follows the Wobble trigger below by 0.5 s.
        StartCoroutine(DelayTrigger(0.5f, "Crash"));
        animator.SetTrigger("Wobble");

    }

    private IEnumerator DelayTrigger(float delay, string trigger) {
        yield return new WaitForSeconds(delay);
        animator.SetTrigger(trigger);
    }

    /// <summary>
    /// Unlike the other hit reactions, this one adds no wait and starts no move.
    /// </summary>
    public void Watered() {
        animator.SetTrigger("Wobble");
        StartCoroutine(DelayTrigger(1.5f, "Crash"));
        SFXManager.instance.PlayEnvironmentSFX("Electrocution");
        electricParticles.Play();
    }

    private void Recalibrate() {
        environmentDataController.AddWait();
        // Clears the lock that the hit reactions set, so later SetDirection calls work again.
        lockDirection = false;
        sortingGroup.sortingOrder = 1;
        animator.SetTrigger("Idle");
        SetCameraToSelf();
        WalkStraightLine(new Vector3(0.045f, 0.053f), 1, () => {
            environmentDataController.RemoveWait();
        });

        SFXManager.instance.PlayLoopingSFX("BeepBoopHover2", 0.25f);
        shadow.transform.DOLocalMoveY(-0.13f, 1).SetEase(Ease.Linear);
    }
    
    private void FloatToKill() {
        environmentDataController.AddWait();
        SetDirection(NPCManager.Instance.GetPlayerController().transform.position.x > transform.position.x);
        // Passing 0 makes WalkStraightLine set latestDuration from the distance before the shadow
        // tween below reads it; moving the shadow tween above this call would time it with a stale
        // value.
        WalkStraightLine(GetPlayerFollowPoint(), 0, () => {
            NPCManager.Instance.GetNPC("Teacher").DelayStartInteract(0.5f, "RechargeComplete");
            environmentDataController.RemoveWait();
        });

        shadow.transform.DOLocalMoveY(-0.72f, latestDuration).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Starts a green flare and a shake, then has the player controller call death after 3 s with
    /// the key BeepBoopEmmy.
    /// </summary>
    private void SelfDestruct() {
        NPCManager.Instance.SetCameraToTransform(transform);
        SFXManager.instance.PlayEnvironmentSFX("HelicopterExplosion");
        
        FindAnyObjectByType<ScreenFlare>().StartScreenFlareNoFade(new Color(0, 1, 0, 0), 1, 1.5f);
        FindObjectOfType<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake>().Shake(1);
        NPCManager.Instance.GetPlayerController().DelayCallDeath(3, "BeepBoopEmmy");
        explosionParticles.Play();
    }

    private void SetCameraToSelf() {
        NPCManager.Instance.SetCameraToTransform(transform);
    }

    private void RemoveCameraTarget() {
        NPCManager.Instance.RemoveCameraTarget(transform);
    }

    /// <summary>
    /// Returns quietly when no shadow is assigned.
    /// </summary>
    private void SetShadowEnabled(bool visible) {
        if (shadow == null) {
            return;
        }
        
        shadow.enabled = visible;
    }
}
