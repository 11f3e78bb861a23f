/*
 * Each raise of the event channel flips one flag and applies it to every listed canvas, so all the
 * canvases get the same state.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ColorBlindEnabler : MonoBehaviour
{
    [SerializeField]
    private Canvas[] colorBlindCanvases;

    /// <summary>
    /// Starts false, so the first raise shows the canvases and the second hides them again.
    /// </summary>
    bool cbEnabled = false;

    [SerializeField]
    private VoidEventChannel enableColorBlind = default;

    private void OnEnable()
    {
        enableColorBlind.OnEventRaised += SetColorBlind;
    }
    private void OnDisable()
    {
        enableColorBlind.OnEventRaised -= SetColorBlind;
    }
    void SetColorBlind()
    {
        cbEnabled = !cbEnabled;
        foreach(Canvas canvas in colorBlindCanvases)
        {
            canvas.enabled = cbEnabled;
        }
    }
    void Awake()
    {
    }
}
