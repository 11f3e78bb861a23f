/*
 * Holds an EnvironmentDataController reference for other objects to reach through this component.
 */
using UnityEngine;

public class EnvironmentDataReference : MonoBehaviour
{
    public EnvironmentDataController environmentDataController;
}
