// Stand-in for Unity's Gizmos (UnityEngine): editor drawing; the boxes asked for are only recorded.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Gizmos
    {
        internal static readonly List<(Bounds box, Color color, bool wire)> drawn = new List<(Bounds, Color, bool)>();

        public static Color color { get; set; } = Color.white;

        public static void DrawCube(Vector3 center, Vector3 size) { drawn.Add((new Bounds(center, size), color, false)); }
        public static void DrawWireCube(Vector3 center, Vector3 size) { drawn.Add((new Bounds(center, size), color, true)); }
    }
}
