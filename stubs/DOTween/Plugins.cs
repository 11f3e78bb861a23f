// Stand-in for DOTween's path and plugin-options namespaces (DG.Tweening.Plugins.*), imported by src.
using UnityEngine;

namespace DG.Tweening.Plugins.Options
{
    // Placeholder: src imports this namespace but names none of its types.
    internal struct PathOptions { }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    // A polyline with the time fraction at which each point is reached.
    internal sealed class Path
    {
        readonly Vector3[] points;
        readonly float[] at;

        // byLength: constant speed along the segment lengths; otherwise every segment takes the same time.
        internal Path(Vector3[] points, bool byLength)
        {
            this.points = points;
            at = new float[points.Length];
            float total = 0;
            for (int i = 1; i < points.Length; i++)
            {
                total += byLength ? Distance(points[i - 1], points[i]) : 1;
                at[i] = total;
            }
            for (int i = 1; i < points.Length; i++) at[i] = total > 0 ? at[i] / total : 1;
        }

        // Position at fraction p of the path; waypoint = index of the last point reached.
        internal Vector3 Evaluate(float p, out int waypoint)
        {
            int n = points.Length - 1;
            waypoint = 0;
            while (waypoint < n && p >= at[waypoint + 1]) waypoint++;
            if (waypoint >= n) return points[n];
            Vector3 a = points[waypoint], b = points[waypoint + 1];
            float span = at[waypoint + 1] - at[waypoint], t = span > 0 ? (p - at[waypoint]) / span : 1;
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        static float Distance(Vector3 a, Vector3 b)
        {
            float x = b.x - a.x, y = b.y - a.y, z = b.z - a.z;
            return (float)System.Math.Sqrt(x * x + y * y + z * z);
        }
    }
}
