// Stand-in for Unity's 2D colliders (UnityEngine): Collider2D, BoxCollider2D, CircleCollider2D, CapsuleCollider2D, Collision2D.
// Shapes are axis-aligned in world space (rotation is ignored); a capsule is tested as its box.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Empty in this stub, whereas Unity's Collision2D carries the colliders, rigidbodies, contact
    /// points and relative velocity of a collision.
    /// </summary>
    public class Collision2D { }

    public abstract class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> all = new List<Collider2D>();

        public Vector2 offset;
        public bool isTrigger;

        protected Collider2D() { all.Add(this); }

        public Bounds bounds
        {
            get
            {
                Vector2 c = WorldCenter;
                Vector2 h = IsCircle ? new Vector2(WorldRadius, WorldRadius) : WorldHalfSize;
                return new Bounds(new Vector3(c.x, c.y, transform.position.z), new Vector3(h.x * 2f, h.y * 2f, 0f));
            }
        }

        internal bool IsLive { get { return this != null && enabled && gameObject.activeInHierarchy; } }

        internal virtual bool IsCircle { get { return false; } }
        internal virtual Vector2 LocalHalfSize { get { return Vector2.zero; } }
        internal virtual float LocalRadius { get { return 0f; } }

        internal Vector2 WorldScale
        {
            get
            {
                float sx = 1f, sy = 1f;
                for (Transform t = transform; t != null; t = t.parent) { sx *= t.localScale.x; sy *= t.localScale.y; }
                return new Vector2(Mathf.Abs(sx), Mathf.Abs(sy));
            }
        }

        internal Vector2 WorldCenter
        {
            get
            {
                Vector2 s = WorldScale;
                Vector3 p = transform.position;
                return new Vector2(p.x + offset.x * s.x, p.y + offset.y * s.y);
            }
        }

        internal Vector2 WorldHalfSize
        {
            get { Vector2 s = WorldScale, h = LocalHalfSize; return new Vector2(h.x * s.x, h.y * s.y); }
        }

        internal float WorldRadius
        {
            get { Vector2 s = WorldScale; return LocalRadius * Mathf.Max(s.x, s.y); }
        }

        // The point of this collider nearest to p (p itself when inside).
        internal Vector2 ClosestPoint(Vector2 p)
        {
            Vector2 c = WorldCenter;
            if (IsCircle)
            {
                Vector2 d = p - c;
                float r = WorldRadius;
                return d.magnitude <= r ? p : c + d.normalized * r;
            }
            Vector2 h = WorldHalfSize;
            return new Vector2(Mathf.Clamp(p.x, c.x - h.x, c.x + h.x), Mathf.Clamp(p.y, c.y - h.y, c.y + h.y));
        }

        internal bool Overlaps(Collider2D o)
        {
            if (IsCircle && o.IsCircle) return (WorldCenter - o.WorldCenter).magnitude <= WorldRadius + o.WorldRadius;
            if (IsCircle) return (o.ClosestPoint(WorldCenter) - WorldCenter).magnitude <= WorldRadius;
            if (o.IsCircle) return (ClosestPoint(o.WorldCenter) - o.WorldCenter).magnitude <= o.WorldRadius;
            Vector2 a = WorldCenter, b = o.WorldCenter, ha = WorldHalfSize, hb = o.WorldHalfSize;
            return Mathf.Abs(a.x - b.x) <= ha.x + hb.x && Mathf.Abs(a.y - b.y) <= ha.y + hb.y;
        }

        internal static List<Collider2D> Live()
        {
            all.RemoveAll(c => c == null);
            return all.FindAll(c => c.IsLive);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2 LocalHalfSize { get { return size * 0.5f; } }
    }

    /// <summary>
    /// Unity's CapsuleCollider2D also has a direction, vertical or horizontal, while this stub has
    /// none.
    /// </summary>
    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(0.5f, 1f);
        internal override Vector2 LocalHalfSize { get { return size * 0.5f; } }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override bool IsCircle { get { return true; } }
        internal override float LocalRadius { get { return radius; } }
    }
}
