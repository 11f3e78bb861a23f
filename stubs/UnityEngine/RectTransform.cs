// Stand-in for Unity's RectTransform (UnityEngine): a Transform whose anchoredPosition is its local x/y.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// Anchors and pivot are ignored here, unlike Unity.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }
}
