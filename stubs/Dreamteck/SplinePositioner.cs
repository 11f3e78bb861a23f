// Stand-in for Dreamteck Splines' SplinePositioner (Dreamteck.Splines).
using System;
using UnityEngine;

namespace Dreamteck.Splines
{
    // Holds a percent along a path; the path is a polyline of world points (the scene's spline, set by the loader).
    public class SplinePositioner : MonoBehaviour
    {
        [SerializeField] private Vector3[] points = new Vector3[0];
        private double percent;

        public void SetPercent(double percent, bool checkTriggers = false, bool handleJuncions = false)
        {
            this.percent = Math.Clamp(percent, 0.0, 1.0);
            Apply();
        }

        // While enabled, the positioner keeps its transform on the path.
        private void LateUpdate() { Apply(); }

        private void Apply()
        {
            if (points == null || points.Length == 0) return;
            if (points.Length == 1) { transform.position = points[0]; return; }
            float total = 0f;
            for (int i = 1; i < points.Length; i++) total += Vector3.Distance(points[i - 1], points[i]);
            float target = (float)percent * total;
            for (int i = 1; i < points.Length; i++)
            {
                float seg = Vector3.Distance(points[i - 1], points[i]);
                if (target <= seg || i == points.Length - 1)
                {
                    transform.position = Vector3.Lerp(points[i - 1], points[i], seg > 0f ? target / seg : 1f);
                    return;
                }
                target -= seg;
            }
        }
    }
}
