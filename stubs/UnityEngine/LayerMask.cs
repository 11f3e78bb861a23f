// Stand-in for Unity's LayerMask (UnityEngine): a bit mask of layers.
namespace UnityEngine
{
    public struct LayerMask
    {
        int mask;

        /// <summary>
        /// Always 0: unlike Unity, nothing converts an int to a LayerMask.
        /// </summary>
        public static implicit operator int(LayerMask m) { return m.mask; }
    }
}
