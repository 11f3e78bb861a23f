/*
 * Moves a creature with DOTween and keeps its animator and facing in step. A walk goes in a
 * straight line or along a path from EnvironmentManager, holds IsMoving true while it runs and
 * chains the caller's callback after it completes. latestDuration records each walk's length so
 * KillPlayer can time the stab and the player's death around it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Com.LuisPedroFonseca.ProCamera2D;
using AmazingAssets.TerrainToMesh;
using UnityEngine.UIElements;
using UnityEngine.Rendering;

public class CreatureBehavior : MonoBehaviour
{
    [SerializeField] private EnvironmentDataController environmentDataController;

    private Animator animator;

    [SerializeField] private Transform shadow;

    private float latestDuration;

    private void Awake()
    {
        animator = GetComponentInChildren<Animator>();
    }

    private void SetPosition(Vector2 position)
    {
        transform.position = position;
    }

    public void SetSortingGroup(int order)
    {
        GetComponent<SortingGroup>().sortingOrder = order;
    }

    private void SetDirection(string faceRight)
    {
        // Only "true" or "True" face right; any other string faces left.
        SetDirection((faceRight == "true" || faceRight == "True") ? true : false);
    }

    public void SetDirection(bool faceRight)
    {
        // Facing is set by an x scale of 1 or -1.
        transform.localScale = new Vector3((faceRight) ? 1.0f : -1.0f, 1.0f, 1.0f);
    }

    public void SetAnimatorBool(string parameter, bool value)
    {
        animator.SetBool(parameter, value);
    }

    public void SetAnimatorTrigger(string trigger)
    {
        animator.SetTrigger(trigger);
    }

    public void WalkStraightLine(Vector2 destination, float duration, TweenCallback del = null)
    {
        if (transform.position.x != destination.x)
        {
            SetDirection(transform.position.x < destination.x);
        }
        if (duration == 0)
        {
            // A zero duration falls back to the distance at one second per unit, so a 2.5-unit
            // walk takes 2.5 s.
            duration = Vector3.Distance(destination, transform.position);
        }
        latestDuration = duration;
        animator.SetBool("IsMoving", true);
        // The caller's delegate is added after the IsMoving reset, so it runs once the animation
        // flag is off.
        transform.DOMove(destination, duration).SetEase(Ease.Linear).OnComplete(() => {
            animator.SetBool("IsMoving", false);
        }).onComplete += del;
    }

    public void WalkToPoint(Vector3 destination, float duration, bool setPlayerState, TweenCallback callback, bool nearPoint = false)
    {
        FindObjectOfType<ProCamera2D>().AddCameraTarget(transform);

        // The path starts from the shadow's position, not from the creature's own.
        Vector3[] path = EnvironmentManager.Instance.GetPath(shadow.transform.position, destination, nearPoint);

        // Without a path the creature walks straight, and WalkStraightLine's rule for a zero
        // duration applies.
        if (path == null)
        {
            print("no path found. walking straight line");
            WalkStraightLine(destination, duration, callback);
        } else
        {
            // These duration values scale with the waypoint count. For 20 waypoints, 0 gives 1.5 s
            // and -1 gives 3 s.
            if(duration == 0.0f)
            {
                duration = path.Length * 0.075f; //follower
            }
            if(duration == -1.0f)
            {
                duration = path.Length * 0.15f; //alice being stupid
            }

            latestDuration = duration;

            SetAnimatorBool("IsMoving", true);
            transform.DOPath(path, duration, PathType.Linear, PathMode.TopDown2D, 10).SetEase(Ease.Linear).OnWaypointChange((i) =>
            {
                // Turns to face each next waypoint as it is reached; the index check keeps the
                // lookup inside the path.
                if(i < path.Length)
                {
                    SetDirection(transform.localPosition.x < path[i].x);
                }                
            }).OnComplete(() =>
            {
                SetAnimatorBool("IsMoving", false);
            }).onComplete += callback;
        }
    }

    public void SpawnInTube()
    {
        SetDirection(true);
        SetPosition(new Vector3(-0.528f, -0.042f));

        GameObject.Find("GlassParticles").GetComponent<ParticleSystem>().Play();
        SFXManager.instance.PlayEnvironmentSFX("Shatter");

        GameObject.Find("AliceTube").GetComponent<InteractableObjectBehavior>().SetSprite(0);
        SetAnimatorTrigger("Roar");
    }

    private IEnumerator KillPlayer()
    {
        environmentDataController.SetPlayerState(PlayerState.Dead, false);
        
        environmentDataController.AddWait();
        yield return new WaitForSeconds(1.0f);

        Vector3 stabOffset = new Vector3(0.30f, -0.001f);

        // The offset places the creature 0.30 to the player's right, or to the left when it starts
        // left of the player, so it stops on its own side.
        if (transform.position.x < NPCManager.Instance.GetPlayerController().transform.position.x)
        {
            stabOffset.x = -0.30f;
        }

        WalkToPoint(NPCManager.Instance.GetPlayerPosition() + stabOffset, 0.0f, false, () =>
        {
            NPCManager.Instance.GetPlayerController().FaceTransform(transform);
        }, false);
        // Must come after WalkToPoint, which sets latestDuration. Death is called 3.5 s after the
        // walk ends, and the stab comes 0.5 s after it ends.
        NPCManager.Instance.GetPlayerController().DelayCallDeath(latestDuration + 3.5f, "Creature");

        yield return new WaitForSeconds(latestDuration + 0.5f); //rush over towards player while playing stop idle animation

        SetAnimatorTrigger("Stab");

        environmentDataController.RemoveWait();
    }
}
