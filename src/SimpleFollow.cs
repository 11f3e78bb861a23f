/*
 * Once StartFollowing is called, snaps to the target's world position every LateUpdate, after the
 * frame's Update moves.
 */
using UnityEngine;

public class SimpleFollow : MonoBehaviour
{
    [SerializeField] private Transform target;
    private bool following;

    public void StartFollowing()
    {
        following = true;
    }

    private void LateUpdate()
    {
        if (following)
        {
            transform.position = target.position;
        }
    }
}
