/*
 * Moves one creature with DOTween and sets its facing by the sign of its x scale, along with its
 * animator flags, shadow, sorting order and mask settings. Walks either tween straight to a point
 * or follow a path from EnvironmentManager that starts at the shadow; both kinds set IsMoving
 * while the creature moves. A walk delay set beforehand postpones only the next walk. Each time
 * period event stops coroutines and tweens and restores the defaults.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

// A creature of the final sequence: walks in its room's local space and is put back in place at each time period.
public class WalkingCreature : MonoBehaviour
{
    [SerializeField] protected EnvironmentDataController environmentDataController;
    protected Animator animator;
    protected Transform shadow;
    protected Room myRoom;
    private bool lockDirection;
    private float walkDelay;

    private void Awake()
    {
        animator = GetComponentInChildren<Animator>();
        // Either capitalisation of the child name is accepted; if neither child exists, shadow
        // stays null.
        shadow = transform.Find("shadow") ?? transform.Find("Shadow");
        myRoom = GetComponentInParent<EnvironmentRoom>().GetRoom();
    }

    protected virtual void OnEnable()
    {
        // The handler is subscribed only while the creature is enabled, so a disabled creature
        // misses period resets.
        environmentDataController.timePeriodUpdated.OnEventRaised += ResetCreature;
    }

    private void OnDisable()
    {
        environmentDataController.timePeriodUpdated.OnEventRaised -= ResetCreature;
    }

    protected virtual void ResetCreature()
    {
        // This cancels pending delayed walks and triggers. DOKill without completion skips the
        // walk's callbacks, so IsMoving has to be cleared by hand below.
        StopAllCoroutines();
        transform.DOKill();
        walkDelay = 0;
        lockDirection = false;
        SetShadow(true);
        SetAnimatorBool("IsMoving", false);
    }

    protected NPCBehavior GetNPC(string npcName) { return NPCManager.Instance.GetNPC(npcName); }

    public void SetPosition(Vector3 position)
    {
        transform.localPosition = position;
    }

    public virtual void SetDirection(bool faceRight)
    {
        // Overwrites the y and z scale with 1 as well.
        transform.localScale = new Vector3(faceRight ? 1 : -1, 1, 1);
    }

    public void SetLockDirection(bool locked)
    {
        lockDirection = locked;
    }

    public void SetWalkDelay(float delay)
    {
        walkDelay = delay;
    }

    public void SetShadow(bool visible)
    {
        shadow.GetComponent<SpriteRenderer>().enabled = visible;
    }

    public void SetSortingOrder(int order)
    {
        GetComponent<SortingGroup>().sortingOrder = order;
    }

    public void SetMaskInteraction(bool visibleOutsideMask)
    {
        // Only active renderers are found, on this object and its children.
        foreach (var sprite in GetComponentsInChildren<SpriteRenderer>())
        {
            sprite.maskInteraction = visibleOutsideMask ? SpriteMaskInteraction.VisibleOutsideMask : SpriteMaskInteraction.None;
        }
    }

    public void SetAnimatorTrigger(string trigger)
    {
        animator.SetTrigger(trigger);
    }

    public void SetAnimatorBool(string parameter, bool value)
    {
        animator.SetBool(parameter, value);
    }

    public void DelayAnimatorTrigger(string trigger, float delay)
    {
        StartCoroutine(DelayTrigger(trigger, delay));
    }

    IEnumerator DelayTrigger(string trigger, float delay)
    {
        yield return new WaitForSeconds(delay);
        SetAnimatorTrigger(trigger);
    }

    // Walks straight to a point; a duration of 0 takes as long as the distance.
    public void WalkStraightLine(Vector2 destination, float duration = 0, TweenCallback function = null)
    {
        // The whole call is retried with its arguments after DelayWalk's wait. That wait resets
        // walkDelay, so a delay applies to the next walk only.
        if (walkDelay > 0)
        {
            StartCoroutine(DelayWalk(() => WalkStraightLine(destination, duration, function)));
            return;
        }
        if (duration == 0)
        {
            // The speed is one unit per second, so a point 3 units away takes 3 seconds.
            duration = Vector2.Distance(destination, transform.position);
        }
        if (!lockDirection && destination.x != transform.position.x)
        {
            SetDirection(destination.x > transform.position.x);
        }
        SetAnimatorBool("IsMoving", true);
        // The Vector2 destination is widened with z 0, so z also ends at 0. The caller's function,
        // if there is one, runs after IsMoving is cleared.
        transform.DOMove(destination, duration).SetEase(Ease.Linear).OnComplete(() =>
        {
            SetAnimatorBool("IsMoving", false);
        }).onComplete += function;
    }

    // Walks the room's path to a point, or straight there when there is none.
    public void WalkToPoint(Vector3 destination, float duration, bool setPlayerState, TweenCallback function, bool nearPoint = false)
    {
        if (walkDelay > 0)
        {
            StartCoroutine(DelayWalk(() => WalkToPoint(destination, duration, setPlayerState, function, nearPoint)));
            return;
        }
        if (setPlayerState)
        {
            // The wait is added after the delay check and removed only by the completion callback,
            // so it spans the walk on either branch.
            environmentDataController.AddWait();
            function += environmentDataController.RemoveWait;
        }
        Vector3[] path = EnvironmentManager.Instance.GetPath(shadow.position, destination, nearPoint);
        if (path == null)
        {
            WalkStraightLine(destination, duration, function);
            return;
        }
        if (duration == 0)
        {
            // Allows 0.075 seconds per waypoint, so a 20-point path takes 1.5 seconds.
            duration = path.Length * 0.075f;
        }
        SetAnimatorBool("IsMoving", true);
        transform.DOPath(path, duration, PathType.Linear, PathMode.Full3D).SetEase(Ease.Linear).OnWaypointChange(i =>
        {
            // The index check keeps path[i] inside the array when the reported waypoint is at or
            // past its end.
            if (i < path.Length && !lockDirection && transform.position.x != path[i].x)
            {
                SetDirection(transform.position.x < path[i].x);
            }
        }).OnComplete(() =>
        {
            SetAnimatorBool("IsMoving", false);
        }).onComplete += function;
    }

    IEnumerator DelayWalk(System.Action walk)
    {
        // The wait length is read only once, here; a walkDelay set again in the meantime is wiped
        // by the next line.
        yield return new WaitForSeconds(walkDelay);
        walkDelay = 0;
        walk();
    }
}
