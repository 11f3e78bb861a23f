/*
 * Passes the gator's animation events on to the assigned janitor's drag start and end.
 */
using UnityEngine;

public class GatorAnimationEvents : MonoBehaviour
{
    [SerializeField] private Janitor janitor;

    public void DragJanitor() {
        janitor.StartGatorDrag();
    }

    public void EndDrag(){
        janitor.EndGatorDrag();
    }

}
