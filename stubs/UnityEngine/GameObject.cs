// Stand-in for Unity's GameObject (UnityEngine): components, activation, Find and SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    /// <summary>
    /// Unlike Unity's GameObject, this has no tag, CompareTag, FindWithTag, BroadcastMessage or
    /// SendMessageUpwards.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroyOnLoad;
        bool active = true;
        Transform trans;

        /// <summary>
        /// Only the name constructor exists; Unity also has a parameterless one and one taking
        /// component types to add.
        /// </summary>
        public GameObject(string name)
        {
            this.name = name;
            trans = new Transform();
            trans.gameObject = this;
            components.Add(trans);
            Engine.objects.Add(this);
        }

        public Transform transform { get { return trans; } }
        /// <summary>
        /// Any int is stored here; Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get
            {
                for (var t = trans; t is not null; t = t.parent) if (!t.gameObject.active) return false;
                return !destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value || destroyed) return;
            active = value;
            Engine.SyncTree(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.m_Type0 != null && GetComponent(rc.m_Type0) is null) AddComponent(rc.m_Type0);
            if (typeof(Transform).IsAssignableFrom(componentType))
                return componentType == trans.GetType() ? null : ReplaceTransform(componentType);
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            SerializedFields.Fill(c);
            components.Add(c);
            Engine.components.Add(c);
            Engine.Sync(c);
            return c;
        }

        // Adding a RectTransform replaces the object's Transform, keeping its place in the hierarchy.
        Component ReplaceTransform(Type type)
        {
            var old = trans;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.gameObject = this;
            t.CopyFrom(old);
            trans = t;
            components[components.IndexOf(old)] = t;
            old.destroyed = true;
            return t;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> into)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.components) if (!c.destroyed && c is T t) into.Add(t);
            foreach (var child in go.trans.children) Collect(child.gameObject, includeInactive, into);
        }


        /// <summary>
        /// Unity also has an overload with no includeInactive argument; here the flag must be
        /// passed.
        /// </summary>
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = trans; t is not null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (var c in t.gameObject.components) if (!c.destroyed && c is T found) return found;
            }
            return default;
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            var parts = name.Trim('/').Split('/');
            foreach (var go in Engine.objects)
            {
                if (go.destroyed || go.name != parts[parts.Length - 1] || !go.activeInHierarchy) continue;
                var t = go.trans;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--)
                {
                    t = t.parent;
                    ok = t is not null && t.gameObject.name == parts[i];
                }
                if (ok && (!rooted || t.parent is null)) return go;
            }
            return null;
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy)
                foreach (var c in components.ToArray())
                {
                    if (c.destroyed) continue;
                    var m = MessageMethods.FindWithArg(c.GetType(), methodName, value, out var args);
                    if (m == null) continue;
                    received = true;
                    object r = MessageMethods.Invoke(m, c, args);
                    if (r is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
                }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver! (on '" + name + "')");
        }
    }
}
