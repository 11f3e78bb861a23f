// Stand-in for Unity's Physics2D queries and RaycastHit2D (UnityEngine): casts are tested against the live colliders'
// world-space boxes and circles (queries that start inside a collider hit it at distance 0, triggers included).
// It also keeps the trigger contacts of moving bodies and sends OnTriggerEnter2D / OnTriggerExit2D.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's RaycastHit2D, this keeps only the hit point, the collider and its transform;
    /// it has no normal, distance, fraction or rigidbody.
    /// </summary>
    public struct RaycastHit2D
    {
        public Vector2 point;
        public Collider2D collider;
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public class Physics2D
    {
        private const int DefaultRaycastLayers = ~(1 << 2);
        private static readonly HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, 0f, direction, distance, layerMask);
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, radius, direction, distance, layerMask);
        }

        // Casts a circle of radius r (0 = a ray) from origin; returns the nearest collider hit within distance.
        private static RaycastHit2D Cast(Vector2 o, float r, Vector2 dir, float distance, int mask)
        {
            RaycastHit2D best = new RaycastHit2D();
            bool still = dir.sqrMagnitude < 1e-12f;
            Vector2 d = still ? Vector2.zero : dir.normalized;
            float bestT = float.PositiveInfinity;
            foreach (Collider2D c in Collider2D.Live())
            {
                if (((1 << c.gameObject.layer) & mask) == 0) continue;
                float t;
                if (!CastAgainst(c, o, r, d, still, out t) || t > distance || t >= bestT) continue;
                bestT = t;
                Vector2 at = o + d * t;
                best.collider = c;
                best.point = r > 0f ? c.ClosestPoint(at) : at;
            }
            return best;
        }

        private static bool CastAgainst(Collider2D c, Vector2 o, float r, Vector2 d, bool still, out float t)
        {
            t = 0f;
            if ((c.ClosestPoint(o) - o).magnitude <= r) return true;
            if (still) return false;
            Vector2 ctr = c.WorldCenter;
            if (c.IsCircle) return RayCircle(o, d, ctr, c.WorldRadius + r, out t);
            Vector2 h = c.WorldHalfSize;
            bool hit = false;
            t = float.PositiveInfinity;
            float u;
            if (RayBox(o, d, ctr, new Vector2(h.x + r, h.y), out u) && u < t) { t = u; hit = true; }
            if (r > 0f)
            {
                if (RayBox(o, d, ctr, new Vector2(h.x, h.y + r), out u) && u < t) { t = u; hit = true; }
                for (int i = 0; i < 4; i++)
                {
                    Vector2 corner = ctr + new Vector2(i % 2 == 0 ? -h.x : h.x, i < 2 ? -h.y : h.y);
                    if (RayCircle(o, d, corner, r, out u) && u < t) { t = u; hit = true; }
                }
            }
            return hit;
        }

        private static bool RayBox(Vector2 o, Vector2 d, Vector2 c, Vector2 h, out float t)
        {
            float tmin = 0f, tmax = float.PositiveInfinity;
            t = 0f;
            for (int axis = 0; axis < 2; axis++)
            {
                float oi = axis == 0 ? o.x : o.y, di = axis == 0 ? d.x : d.y;
                float lo = (axis == 0 ? c.x - h.x : c.y - h.y), hi = (axis == 0 ? c.x + h.x : c.y + h.y);
                if (Mathf.Abs(di) < 1e-9f)
                {
                    if (oi < lo || oi > hi) return false;
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                tmin = Mathf.Max(tmin, t1);
                tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            t = tmin;
            return true;
        }

        private static bool RayCircle(Vector2 o, Vector2 d, Vector2 c, float r, out float t)
        {
            t = 0f;
            Vector2 m = o - c;
            float b = Vector2.Dot(m, d), cc = Vector2.Dot(m, m) - r * r;
            if (cc <= 0f) return true;
            float disc = b * b - cc;
            if (b > 0f || disc < 0f) return false;
            t = -b - Mathf.Sqrt(disc);
            return true;
        }

        // Called by a Rigidbody2D after it moved: pairs of its colliders and others, one of them a trigger,
        // that start or stop overlapping get OnTriggerEnter2D / OnTriggerExit2D on both sides.
        internal static void UpdateTriggers(Rigidbody2D body)
        {
            List<Collider2D> live = Collider2D.Live();
            List<Collider2D> mine = live.FindAll(c => c.GetComponentInParent<Rigidbody2D>() == body);
            foreach (Collider2D a in mine)
            {
                foreach (Collider2D b in live)
                {
                    if (mine.Contains(b) || (!a.isTrigger && !b.isTrigger)) continue;
                    Touch(a, b, body.simulated && a.Overlaps(b));
                }
            }
            // A contact ends (with exit messages) when one of its colliders is disabled, deactivated or destroyed.
            foreach (var p in new List<(Collider2D, Collider2D)>(contacts))
            {
                if (p.Item1 != null && p.Item1.IsLive && p.Item2 != null && p.Item2.IsLive) continue;
                contacts.Remove(p);
                Notify(p.Item1, p.Item2, "OnTriggerExit2D");
                Notify(p.Item2, p.Item1, "OnTriggerExit2D");
            }
        }

        private static void Touch(Collider2D a, Collider2D b, bool now)
        {
            bool was = contacts.Contains((a, b)) || contacts.Contains((b, a));
            // Only enter and exit are sent here; unlike Unity, no OnTriggerStay2D is sent while a
            // contact lasts.
            if (now && !was)
            {
                contacts.Add((a, b));
                Notify(a, b, "OnTriggerEnter2D");
                Notify(b, a, "OnTriggerEnter2D");
            }
            else if (!now && was)
            {
                contacts.Remove((a, b));
                contacts.Remove((b, a));
                Notify(a, b, "OnTriggerExit2D");
                Notify(b, a, "OnTriggerExit2D");
            }
        }

        private static void Notify(Collider2D self, Collider2D other, string message)
        {
            if (self == null) return;
            self.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            Rigidbody2D rb = self.GetComponentInParent<Rigidbody2D>();
            if (rb != null && rb.gameObject != self.gameObject) rb.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }
    }
}
