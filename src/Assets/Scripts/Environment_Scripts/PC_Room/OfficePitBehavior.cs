/*
 * Opens a trap door with a sound and turns on a sprite mask. It holds a wait on
 * environmentDataController until one second after the door's Close trigger, then releases the
 * wait and turns the mask off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OfficePitBehavior : MonoBehaviour
{
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private EnvironmentDataController environmentDataController;
    [SerializeField]
    private SpriteMask mask;

    public void OpenDoor(float delay)
    {
        SFXManager.instance.PlayEnvironmentSFX("TrapDoorOpen");
        animator.SetTrigger("Open");
        mask.enabled = true;
        StartCoroutine(DelayCloseDoor(delay));
    }

    IEnumerator DelayCloseDoor(float delay)
    {
        // The wait lasts delay plus 1 s; the mask stays on until after the wait is released.
        environmentDataController.AddWait();
        yield return new WaitForSeconds(delay);
        animator.SetTrigger("Close");
        yield return new WaitForSeconds(1);
        environmentDataController.RemoveWait();
        mask.enabled = false;
    }
}
