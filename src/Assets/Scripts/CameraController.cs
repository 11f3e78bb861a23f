/*
 * Caches the Camera component on its own GameObject in Awake; Update performs no work.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    [SerializeField]
    private Transform player;

    private Camera mainCamera;
    private Transform cameraTarget;

    private void Awake()
    {
        mainCamera = GetComponent<Camera>();
    }

    private void Update()
    {

    }
}
