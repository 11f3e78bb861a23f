/*
 * Handles particle collisions in one of two modes. With chopperParts set, the first collision
 * calls HelicopterCrush once per time period. Otherwise, the two gore sounds alternate on every
 * third collision. ResetCatcher resets the flag and counter, but not alt.
 */
using UnityEngine;

public class ChopperPartCatcher : MonoBehaviour
{
    [SerializeField] private VoidEventChannel timePeriodUpdated;
    [SerializeField] private bool chopperParts;
    private bool onlyOnce;
    private int cols;
    private bool alt;

    private void OnEnable()
    {
        timePeriodUpdated.OnEventRaised += ResetCatcher;
    }

    private void OnDisable()
    {
        timePeriodUpdated.OnEventRaised -= ResetCatcher;
    }

    void ResetCatcher()
    {
        onlyOnce = false;
        cols = 0;
    }

    void OnParticleCollision(GameObject other)
    {
        if (chopperParts)
        {
            if (!onlyOnce)
            {
                FindObjectOfType<Felix>().HelicopterCrush();
                onlyOnce = true;
            }
        }
        else
        {
            cols++;
            // Sounds play at collisions 3, 6, … 48, which is 16 in all, and then stop until the
            // next reset.
            if (cols < 50 && cols % 3 == 0)
            {
                if (alt)
                {
                    SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
                }
                else
                {
                    SFXManager.instance.PlayEnvironmentSFX("GoreSplat1");
                }

                alt = !alt;
            }
        }
    }
}
