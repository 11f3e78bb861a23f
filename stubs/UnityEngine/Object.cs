// Stand-in for Unity's Object (UnityEngine): names, destroy, find, and null-equality of destroyed objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's FindObjectsInactive also has an Exclude value; this stub has only Include.
    /// </summary>
    public enum FindObjectsInactive { Include }

    public class Object
    {
        internal bool destroyed;
        string objectName;

        public string name
        {
            get { return this is Component c && c.gameObject is not null ? c.gameObject.name : objectName; }
            set { if (this is Component c && c.gameObject is not null) c.gameObject.name = value; else objectName = value; }
        }

        public override string ToString() { return (this ? name : "null") + " (" + GetType().FullName + ")"; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && !this; }
        public override int GetHashCode() { return base.GetHashCode(); }

        static bool Alive(Object o) { return o is not null && !o.destroyed; }

        public static implicit operator bool(Object o) { return Alive(o); }

        public static bool operator ==(Object a, Object b)
        {
            bool la = Alive(a), lb = Alive(b);
            if (!la || !lb) return la == lb;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static void Destroy(Object obj)
        {
            if (!Alive(obj) || Engine.pendingDestroy.Contains(obj)) return;
            Engine.pendingDestroy.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // A child object makes its root persist here, while Unity's DontDestroyOnLoad only
            // works for root GameObjects or components on them.
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go is null) return;
            go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        // Components (or ScriptableObjects) of type t, in creation order; components of inactive objects only when asked.
        internal static List<Object> FindAll(Type t, bool includeInactive, bool firstOnly)
        {
            var found = new List<Object>();
            if (typeof(GameObject).IsAssignableFrom(t))
            {
                foreach (var go in Engine.objects)
                    if (!go.destroyed && (includeInactive || go.activeInHierarchy)) { found.Add(go); if (firstOnly) return found; }
                return found;
            }
            foreach (var go in Engine.objects)
            {
                if (go.destroyed || !(includeInactive || go.activeInHierarchy)) continue;
                foreach (var c in go.components)
                    if (!c.destroyed && t.IsInstanceOfType(c)) { found.Add(c); if (firstOnly) return found; }
            }
            foreach (var so in Engine.assets)
                if (!so.destroyed && t.IsInstanceOfType(so)) { found.Add(so); if (firstOnly) return found; }
            return found;
        }

        static T First<T>(bool includeInactive) where T : Object
        {
            var l = FindAll(typeof(T), includeInactive, true);
            return l.Count > 0 ? (T)l[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object { return First<T>(false); }

        public static Object FindObjectOfType(Type type)
        {
            var l = FindAll(type, false, true);
            return l.Count > 0 ? l[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindAll(typeof(T), false, false).ConvertAll(o => (T)o).ToArray();
        }

        public static T FindAnyObjectByType<T>() where T : Object { return First<T>(false); }

        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        {
            return First<T>(findObjectsInactive == FindObjectsInactive.Include);
        }

        public static T FindFirstObjectByType<T>() where T : Object { return First<T>(false); }
    }
}
