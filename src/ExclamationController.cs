/*
 * Places a single exclamation marker above an actor, parents it to that actor and plays an intro
 * animation. Detaching plays an outro. GoAway2 unparents the marker and parks it at (0, 30, 0)
 * with rotation and scale reset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ExclamationController : MonoBehaviour
{
    [SerializeField] Animation myAnimation;
    Transform currentActor;

    private void Awake()
    {
        
    }

    public void AttachExclamtion(Transform actor) 
    {
        // Attaching to the same actor again is ignored, so the intro does not replay.
        if(currentActor == actor) 
        {
            return;
        }

        StopAllCoroutines();

        currentActor = actor;

        float offset = 0;

        if(actor.GetComponent<NPCBehavior>()) 
        {
            offset = actor.GetComponent<NPCBehavior>().GetOffset();
        }
        else 
        {
            BoxCollider2D box = actor.GetComponent<BoxCollider2D>();
            if(box != null) 
            {
                // Without an NPCBehavior, the height is half the collider's world height plus
                // 0.15. For example, a collider 2 units tall puts the marker 1.15 above the
                // actor's position.
                offset = box.bounds.size.y / 2 + 0.15f;
            }
        }


        transform.position = actor.position + new Vector3 (0,offset,0);
        transform.parent = actor;


        myAnimation.Play("Exclamation_Intro");
    }

    public void DetachExclamation() 
    {
        currentActor = null;
        myAnimation.Play("Exclamation_Outro");
    }

    IEnumerator GoAway() 
    {
        yield return new WaitForSeconds(0.2f);
        transform.position = new Vector3(0, 30, 0);
        transform.eulerAngles = Vector3.zero;
    }

    public void GoAway2()
    {
        transform.parent = null;
        transform.eulerAngles = Vector3.zero;
        transform.position = new Vector3(0, 30, 0);
        transform.localScale = Vector3.one;

    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }
}
