// Stand-in for Unity's Bounds (UnityEngine): an axis-aligned box.
namespace UnityEngine
{
    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
    }
}
