/*
 * Shows the waiting dots only while the environment reports a wait and the player is Actionable,
 * and re-checks both values whenever either event channel fires.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaitingLogoBehavior : MonoBehaviour
{
    [SerializeField]
    private VoidEventChannel onWaitStart;
    [SerializeField]
    private VoidEventChannel onPlayerStateUpdated;
    [SerializeField]
    private EnvironmentDataController environmentDataController;

    [SerializeField]
    private Image dots;

    /// <summary>
    /// Subscriptions are paired with the removals in OnDisable, so a disabled logo stops reacting
    /// to channel raises.
    /// </summary>
    private void OnEnable()
    {
        onPlayerStateUpdated.OnEventRaised += OnPlayerStateUpdated;
        onWaitStart.OnEventRaised += OnWaitingUpdated;
    }
    private void OnDisable()
    {
        onPlayerStateUpdated.OnEventRaised -= OnPlayerStateUpdated;
        onWaitStart.OnEventRaised -= OnWaitingUpdated;
    }
    /// <summary>
    /// Both handlers compute the same result from the same two values, so whichever event arrives
    /// last sets the dots correctly.
    /// </summary>
    private void OnPlayerStateUpdated()
    {
        if (environmentDataController.GetPlayerState() == PlayerState.Actionable)
        {
            SetDots(environmentDataController.GetWaiting());
        }
        else
        {
            SetDots(false);
        }
    }
    private void OnWaitingUpdated()
    {
        if (environmentDataController.GetWaiting())
        {
            SetDots(environmentDataController.GetPlayerState() == PlayerState.Actionable);
        }
        else
        {
            SetDots(false);
        }
    }
    private void SetDots(bool visible)
    {
        dots.enabled = visible;
    }
}
