// Stand-in for Unity's LayerMask (UnityEngine): a bit mask of layers.
namespace UnityEngine
{
    public struct LayerMask
    {
        int mask;

        public int value { get { return mask; } set { mask = value; } }

        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { mask = intVal }; }
    }
}
