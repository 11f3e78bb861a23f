using UnityEngine;

// Changes whether an object shows for the rest of a time period; each new period puts it back as the scene had it.
public class TimePeriodObjectDisabler : MonoBehaviour
{
    [SerializeField] private GameObject target;
    [SerializeField] private VoidEventChannel timePeriodUpdated;
    private bool startActive;

    private void Awake()
    {
        // Captured in Awake, before other scripts toggle the target, so each reset returns it to
        // its scene state.
        startActive = target.activeSelf;
    }

    private void OnEnable()
    {
        timePeriodUpdated.OnEventRaised += ResetObject;
    }

    private void OnDisable()
    {
        timePeriodUpdated.OnEventRaised -= ResetObject;
    }

    private void ResetObject()
    {
        SetObjectActive(startActive);
    }

    /// <summary>
    /// The change lasts only until the next timePeriodUpdated event restores startActive.
    /// </summary>
    public void SetObjectActive(bool active)
    {
        target.SetActive(active);
    }
}
