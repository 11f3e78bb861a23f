/*
 * Stores one overlay's Inspector-assigned name, sprite and two Vector2 offsets, and exposes each
 * only through a getter, so other code can read them but cannot set them.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/Overlay")]
public class OverlaySO : ScriptableObject
{
    [SerializeField] string overlayName;
    [SerializeField] Sprite overlaySprite;
    [SerializeField] Vector2 overlayOffset;
    [SerializeField] Vector2 overlayWorldOffset;

    public string GetOverlayName()
    {
        return overlayName;
    }

    public Sprite GetOverlaySprite()
    {
        return overlaySprite;
    }

    public Vector2 GetOverlayOffset()
    {
        return overlayOffset;
    }
    public Vector2 GetOverlayWorldOffset()
    {
        return overlayWorldOffset;
    }
}
