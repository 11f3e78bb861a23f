// Stand-in for Unity's Transform (UnityEngine): hierarchy, position = parent position + local position, rotation and scale kept as values.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        Vector3 local;
        Quaternion localRot = Quaternion.identity;
        Vector3 scale = Vector3.one;

        internal void CopyFrom(Transform old)
        {
            parentTransform = old.parentTransform;
            local = old.local; localRot = old.localRot; scale = old.scale;
            if (parentTransform is not null) parentTransform.children[parentTransform.children.IndexOf(old)] = this;
            foreach (var c in old.children) { c.parentTransform = this; children.Add(c); }
            old.children.Clear();
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get { var t = this; while (t.parentTransform is not null) t = t.parentTransform; return t; }
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentTransform)) return;
            for (var t = p; t is not null; t = t.parentTransform)
                if (ReferenceEquals(t, this)) { Debug.LogError("Can't parent '" + name + "' under its own child."); return; }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            if (parentTransform is not null) parentTransform.children.Remove(this);
            parentTransform = p;
            if (p is not null) p.children.Add(this);
            // Only position and rotation are kept. Unity's SetParent with worldPositionStays also
            // adjusts the local scale so that the world scale stays the same.
            if (worldPositionStays) { position = worldPos; rotation = worldRot; }
            if (wasActive != gameObject.activeInHierarchy) Engine.SyncTree(gameObject);
        }

        public Vector3 localPosition { get { return local; } set { local = value; } }

        public Vector3 position
        {
            // A parent's rotation and scale do not move its children here, while Unity rotates and
            // scales the local position by the parent.
            get { return parentTransform is null ? local : parentTransform.position + local; }
            set { local = parentTransform is null ? value : value - parentTransform.position; }
        }

        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }

        public Quaternion rotation
        {
            get { return parentTransform is null ? localRot : parentTransform.rotation * localRot; }
            set { localRot = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }
        public Vector3 localScale { get { return scale; } set { scale = value; } }

        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = FromTo(Vector3.up, value); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = FromTo(Vector3.right, value); } }

        // The shortest rotation turning unit vector a onto direction b (half a turn about z when they are opposite).
        static Quaternion FromTo(Vector3 a, Vector3 b)
        {
            b = b.normalized;
            float dot = a.x * b.x + a.y * b.y + a.z * b.z;
            if (dot < -0.999999f) return new Quaternion(0f, 0f, 1f, 0f);
            var q = new Quaternion(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x, 1f + dot);
            float n = (float)System.Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
        }

        public Transform GetChild(int index) { return children[index]; }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.gameObject.name == part) { next = c; break; }
                if (next is null) return null;
                t = next;
            }
            return t;
        }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    }
}
