// Stand-in for DOTween's DOTween class (DG.Tweening): tween creation and the frame loop that runs the tweens.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenUpdater updater;

        /// <summary>
        /// Only a float overload of To exists here; DOTween also has To for Vector2, Vector3, Color
        /// and more.
        /// </summary>
        public static Tweener To(Core.DOGetter<float> getter, Core.DOSetter<float> setter, float endValue, float duration)
            => Add(new ValueTweener<float>(() => getter(), x => setter(x), endValue, (a, b, t) => a + (b - a) * t, (a, b) => a + b),
                null, duration);

        internal static T Add<T>(T t, object target, float duration) where T : Tween
        {
            if (updater == null)
            {
                tweens.Clear(); // the updater is gone (first use, or Engine.Reset): tweens of the old run are dropped
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                updater = go.AddComponent<DOTweenUpdater>();
            }
            t.target = target;
            t.duration = duration;
            tweens.Add(t);
            return t;
        }

        internal static int Kill(object target, bool complete)
        {
            if (updater == null) { tweens.Clear(); return 0; }
            int n = 0;
            foreach (Tween t in tweens.ToArray())
                if (!t.killed && ReferenceEquals(t.target, target)) { t.Kill(complete); n++; }
            tweens.RemoveAll(t => t.killed);
            return n;
        }

        internal static void Step()
        {
            // Every tween steps in Update here, whereas DOTween can also step tweens in
            // LateUpdate, in FixedUpdate or manually.
            float dt = Time.deltaTime, udt = Time.unscaledDeltaTime;
            foreach (Tween t in tweens.ToArray())
            {
                if (t.killed) continue;
                if (t.target is UnityEngine.Object o && o == null) { t.killed = true; continue; }
                t.elapsed += t.isIndependentUpdate ? udt : dt;
                try { t.Goto(t.elapsed); }
                catch (Exception e) { t.killed = true; Debug.LogError("DOTween: tween callback threw: " + e); }
            }
            tweens.RemoveAll(t => t.killed);
        }
    }

    // Hidden DontDestroyOnLoad component that advances every active tween once per frame.
    internal sealed class DOTweenUpdater : MonoBehaviour
    {
        void Update() => DOTween.Step();
    }
}
