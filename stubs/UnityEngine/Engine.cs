// Stand-in for Unity's player loop (UnityEngine): frames, life-cycle messages, deferred destroys (internal API for host and tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameDuration = 1f / 60f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<ScriptableObject> assets = new List<ScriptableObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static int frameCount;
        internal static int holdAwake;      // > 0 while a scene builder runs: Awake/OnEnable wait until it returns

        public static void Frame()
        {
            frameCount++;
            Time.BeginFrame();
            foreach (var c in components.ToArray()) if (Runnable(c) && !c.started) CallStart(c);
            Time.fixedAccumulator += Time.deltaTime;
            while (Time.fixedAccumulator >= Time.fixedDeltaTime - 1e-6)
            {
                Time.fixedAccumulator -= Time.fixedDeltaTime;
                float dt = Time.deltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Dispatch("FixedUpdate");
                Time.deltaTime = dt;
            }
            Dispatch("Update");
            Coroutine.RunPhase(false);
            Dispatch("LateUpdate");
            Coroutine.RunPhase(true);
            FlushDestroys();
            SceneManager.RunPendingLoad();
            FlushDestroys();
        }

        public static void Run(float seconds)
        {
            int n = (int)Math.Ceiling(seconds / FrameDuration - 1e-4);
            for (int i = 0; i < n; i++) Frame();
        }

        public static void Reset()
        {
            pendingDestroy.Clear();
            foreach (var go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            foreach (var so in assets.ToArray()) DestroyNow(so);
            objects.Clear(); components.Clear(); assets.Clear(); pendingDestroy.Clear();
            ScriptableObject.heldAssets.Clear();
            Coroutine.Clear();
            frameCount = 0;
            holdAwake = 0;
            Time.ResetClock();
            PlayerPrefs.ResetCache();
            SceneManager.ResetState();
            Random.Reset();
        }

        static bool Runnable(Component c)
        {
            return !c.destroyed && c.gameObject.activeInHierarchy && c.IsEnabled;
        }

        static void CallStart(Component c)
        {
            c.started = true;
            Send(c, "Start");
        }

        static void Dispatch(string message)
        {
            foreach (var c in components.ToArray())
            {
                if (MessageMethods.Find(c.GetType(), message) == null || !Runnable(c)) continue;
                if (!c.started) { CallStart(c); if (!Runnable(c)) continue; }
                Send(c, message);
            }
        }

        // Brings a component's Awake/OnEnable/OnDisable state in line with its object's active state and enabled flag.
        internal static void Sync(Component c)
        {
            if (c.destroyed || c is Transform || holdAwake > 0) return;
            bool active = c.gameObject.activeInHierarchy;
            if (active && !c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
                if (c.destroyed) return;
                active = c.gameObject.activeInHierarchy;
            }
            bool want = active && c.IsEnabled;
            if (want && !c.onEnabled) { c.onEnabled = true; Send(c, "OnEnable"); }
            else if (!want && c.onEnabled) { c.onEnabled = false; Send(c, "OnDisable"); }
            if (!active && c is MonoBehaviour mb) Coroutine.StopAll(mb);
        }

        internal static void SyncTree(GameObject go)
        {
            foreach (var c in go.components.ToArray()) Sync(c);
            foreach (var child in go.transform.children.ToArray()) SyncTree(child.gameObject);
        }

        internal static void Send(Object target, string message)
        {
            var m = MessageMethods.Find(target.GetType(), message);
            if (m == null) return;
            object r = MessageMethods.Invoke(m, target, null);
            // Any message that returns an IEnumerator is started as a coroutine here, while Unity
            // accepts Start as a coroutine but rejects Awake and Update written as one.
            if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
        }

        internal static void FlushDestroys()
        {
            for (int guard = 0; pendingDestroy.Count > 0 && guard < 100; guard++)
            {
                var batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed) return;
            if (o is GameObject go) DestroyGameObject(go);
            else if (o is Transform t) Debug.LogError("Can't destroy Transform component of '" + t.gameObject.name + "'.");
            else if (o is Component c) DestroyComponent(c);
            else if (o is ScriptableObject so)
            {
                Send(so, "OnDisable");
                Send(so, "OnDestroy");
                so.destroyed = true;
                assets.Remove(so);
            }
            else o.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.onEnabled) { c.onEnabled = false; Send(c, "OnDisable"); }
            if (c is MonoBehaviour mb) Coroutine.StopAll(mb);
            if (c.awoken) Send(c, "OnDestroy");
            c.destroyed = true;
            c.gameObject.components.Remove(c);
            components.Remove(c);
        }

        static void DestroyGameObject(GameObject go)
        {
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (var g in all)
                foreach (var c in g.components.ToArray())
                {
                    if (c.onEnabled) { c.onEnabled = false; Send(c, "OnDisable"); }
                    if (c is MonoBehaviour mb) Coroutine.StopAll(mb);
                }
            foreach (var g in all)
                foreach (var c in g.components.ToArray())
                    if (c.awoken && !c.destroyed) Send(c, "OnDestroy");
            foreach (var g in all)
            {
                foreach (var c in g.components) { c.destroyed = true; components.Remove(c); }
                g.destroyed = true;
                objects.Remove(g);
            }
            var p = go.transform.parent;
            if (p is not null) p.children.Remove(go.transform);
        }

        static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.transform.children) Collect(child.gameObject, into);
        }
    }

    // Finds messages (life-cycle methods, SendMessage targets) by name on a type and its base types, private ones too.
    internal static class MessageMethods
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var m)) return m;
            m = null;
            for (var t = type; t != null && t != typeof(Object) && m == null; t = t.BaseType)
                foreach (var mi in t.GetMethods(Flags))
                    if (mi.Name == name && mi.GetParameters().Length == 0 && !mi.IsGenericMethodDefinition) { m = mi; break; }
            cache[(type, name)] = m;
            return m;
        }

        // A method taking the argument, else one converting it from a string, else one with no parameter, for SendMessage.
        internal static MethodInfo FindWithArg(Type type, string name, object arg, out object[] args)
        {
            MethodInfo converted = null, bare = null;
            object[] convertedArgs = null;
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (var mi in t.GetMethods(Flags))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                    var ps = mi.GetParameters();
                    if (ps.Length == 0) { bare = bare ?? mi; continue; }
                    if (ps.Length != 1) continue;
                    var pt = ps[0].ParameterType;
                    if (arg == null ? !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null : pt.IsInstanceOfType(arg))
                    {
                        if (arg == null) continue;
                        args = new[] { arg }; return mi;
                    }
                    if (converted == null && arg is string s && (pt.IsPrimitive || pt.IsEnum))
                    {
                        try { convertedArgs = new[] { pt.IsEnum ? Enum.Parse(pt, s) : Convert.ChangeType(s, pt, System.Globalization.CultureInfo.InvariantCulture) }; converted = mi; }
                        catch (Exception) { }
                    }
                }
            if (converted != null) { args = convertedArgs; return converted; }
            args = null;
            return bare;
        }

        internal static object Invoke(MethodInfo m, object target, object[] args)
        {
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogException(e); return null; }
        }
    }
}
