// Stand-in for Unity's Renderer family (UnityEngine): Renderer, SpriteRenderer, SpriteMask, TrailRenderer, LineRenderer.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }

    public class Renderer : Component
    {
        private Material mat;
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;

        // Unity hands out the renderer's own material instance on first access.
        public Material material
        {
            get { if (mat == null) mat = new Material(name); return mat; }
            set { mat = value; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
        public SpriteMaskInteraction maskInteraction;
    }

    public class SpriteMask : Renderer { }

    public class TrailRenderer : Renderer
    {
        private readonly List<Vector3> points = new List<Vector3>();
        public bool emitting = true;
        public SpriteMaskInteraction maskInteraction;

        // The trail records where its transform has been (the last second) while emitting; Clear forgets it.
        private void LateUpdate()
        {
            if (!enabled || !emitting) return;
            points.Add(transform.position);
            if (points.Count > 60) points.RemoveAt(0);
        }

        public void Clear() { points.Clear(); }
    }

    public class LineRenderer : Renderer
    {
        private readonly List<Vector3> positions = new List<Vector3> { Vector3.zero, Vector3.zero };

        public void SetPosition(int index, Vector3 position)
        {
            while (positions.Count <= index) positions.Add(Vector3.zero);
            positions[index] = position;
        }
    }
}
