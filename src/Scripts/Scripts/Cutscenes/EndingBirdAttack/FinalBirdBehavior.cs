/*
 * Stages the bird in the ending attack as a series of tweened moves, each reached through a
 * separate entry point. Enabling the bird resets it: running coroutines and tweens are cancelled,
 * it is parked above view, its shadow is restored, and the chamber copy is hidden. From there it
 * can fly in, dive at the BeepBoopLab2 robot, hand off to the chamberBird copy, or travel back to
 * the dog under the parent CreatureManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class FinalBirdBehavior : WalkingCreature
{
    [SerializeField] private GameObject chamberBird;

    protected override void OnEnable()
    {
        base.OnEnable();
        ResetCreature();
    }

    protected override void ResetCreature()
    {
        // Cancels any half-finished fly-off or attack, and kills position tweens, so that an old
        // tween cannot move the bird after it has been repositioned below.
        StopAllCoroutines();
        transform.DOKill();
        SetSortingOrder(15);
        transform.localPosition = new Vector3(0, 3f);
        // The shadow is tweened separately by SetShadowY, so its tweens must be killed as well
        // before its position is restored.
        shadow.DOKill();
        shadow.localPosition = new Vector3(0.018f, -0.04f);

        // chamberBird is optional here, but FlyToChamber uses it without a null check.
        if (chamberBird != null)
        {
            chamberBird.SetActive(false);
        }
    }

    IEnumerator DelayFlyOff()
    {
        yield return new WaitForSeconds(0.5f);
        // Snaps to the start point first, so the 1-second move and the 1-second shadow drop to
        // -0.191 run from a known place and finish together.
        transform.localPosition = new Vector3(-1.648f, -0.276f);
        transform.DOLocalMove(new Vector2(-0.836f, -0.024f), 1f);
        SetShadowY(-0.191f, 1f);
    }

    void SetShadowY(float y, float duration)
    {
        shadow.transform.DOLocalMoveY(y, duration);
    }

    IEnumerator AttackBeep()
    {
        SFXManager.instance.PlayEnvironmentSFX("Bird");
        yield return new WaitForSeconds(0.5f);

        // The shadow drop and the dive both last 0.25 s, so they land at the same moment.
        SetShadowY(-0.54f, 0.25f);
        WalkStraightLine(new Vector2(-0.07f, 0.44f), 0.25f, () => {
            SetLockDirection(true);
            SetAnimatorTrigger("Idle");
            // GameObject.Find returns null when no active object has this name, so an active
            // BeepBoopLab2 must exist when the dive ends.
            GameObject.Find("BeepBoopLab2").GetComponent<BeepBoopBehavior>().GetHitByBird();
            WalkStraightLine(new Vector2(-0.352f, 0.44f), 0.25f);
        });
        // Fires the Missile2 trigger 0.1 s into the 0.25 s dive, so it plays before the hit
        // callback.
        yield return new WaitForSeconds(0.1f);
        SetAnimatorTrigger("Missile2");
    }

    void FlyToChamber()
    {

        WalkStraightLine(new Vector2(2f, 0.475f), 1f, function: () => {
            // Parks the bird off-screen at (0, 5) and shows the chamber copy in its place.
            SetPosition(new Vector3(0, 5f));
            chamberBird.SetActive(true);
        });
    }

    /// <summary>
    /// Reached from FinalGooDogBehavior.WalkToChamber through CreatureManager.bird. It starts at
    /// (2, 0.475), where FlyToChamber left off. It needs a CreatureManager on this object or a
    /// parent. The 1.5 s shadow rise to 0 matches the 1.5 s walk.
    /// </summary>
    public void ReturnToBooboo()
    {
        CreatureManager cm = GetComponentInParent<CreatureManager>();
        SetShadowY(0, 1.5f);
        SetPosition(new Vector3(2f, 0.475f));
        cm.birdOnChamber.SetActive(false);
        WalkStraightLine(new Vector2(2.246f, -0.162f), 1.5f, function: () =>
        {
            cm.birdOnBooboo.SetActive(true);
            SetPosition(new Vector3(0, 5f));
            SetShadow(false);

        });
    }


}
