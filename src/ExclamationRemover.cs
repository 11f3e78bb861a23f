/*
 * Forwards RemoveExclamation to the linked ExclamationController's GoAway2, which parks the marker
 * away from view.
 */
using UnityEngine;

public class ExclamationRemover : MonoBehaviour
{
 
    [SerializeField] ExclamationController e;
    public void RemoveExclamation() 
    {
        e.GoAway2();
    }
}
