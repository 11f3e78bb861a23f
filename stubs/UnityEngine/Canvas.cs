// Stand-in for Unity's Canvas and CanvasGroup (UnityEngine).
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour { }

    /// <summary>
    /// Unity's CanvasGroup also has interactable and ignoreParentGroups, which this stub lacks.
    /// </summary>
    public class CanvasGroup : Behaviour
    {
        private float alphaValue = 1f;
        public float alpha { get { return alphaValue; } set { alphaValue = Mathf.Clamp01(value); } }
        public bool blocksRaycasts = true;
    }
}
