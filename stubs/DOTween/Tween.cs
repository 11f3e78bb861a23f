// Stand-in for DOTween's Tween, Tweener, callbacks and enums (DG.Tweening).
using System;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    /// <summary>
    /// Only six eases exist here; DOTween's Ease enum has many more, and it also accepts an
    /// AnimationCurve ease.
    /// </summary>
    public enum Ease { Linear, InQuad, OutQuad, InCubic, OutBack, InExpo }
    /// <summary>
    /// DOTween's Incremental loop type does not exist in this stub.
    /// </summary>
    public enum LoopType { Restart, Yoyo }
    public enum PathType { Linear }
    // Path orientation modes; they only matter for look-ahead rotation, which no caller asks for.
    public enum PathMode { Full3D, TopDown2D }

    public abstract class Tween
    {
        public TweenCallback onComplete;
        internal TweenCallback<int> onWaypointChange;
        internal object target;
        internal float duration, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool isRelative, isIndependentUpdate, started, completed, killed;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        protected abstract void Startup();
        protected abstract void Apply(float easedPosition);

        // Moves the tween to time t (seconds since it was created).
        internal void Goto(float t)
        {
            if (killed || completed) return;
            if (!started) { started = true; Startup(); }
            float local = t, pos;
            bool done = loops >= 0 && local >= duration * loops;
            int loop;
            if (done) { pos = 1; loop = loops - 1; }
            else if (duration <= 0) { pos = 1; loop = 0; }
            else { loop = (int)(local / duration); pos = local / duration - loop; }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) pos = 1 - pos;
            Apply(Evaluate(ease, pos));
            if (done && !completed)
            {
                completed = true;
                killed = true;
                onComplete?.Invoke();
            }
        }

        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete && !completed && loops >= 0) Goto(FullDuration);
            killed = true;
        }

        internal static float Evaluate(Ease e, float t)
        {
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return -t * (t - 2);
                case Ease.InCubic: return t * t * t;
                case Ease.OutBack: { const float s = 1.70158f; t -= 1; return t * t * ((s + 1) * t + s) + 1; }
                case Ease.InExpo: return t <= 0 ? 0 : (float)Math.Pow(2, 10 * (t - 1));
                default: return t;
            }
        }
    }

    public abstract class Tweener : Tween { }

    // A tween of one value read and written through delegates (every DO... shortcut and DOTween.To).
    internal sealed class ValueTweener<T> : Tweener
    {
        readonly Func<T> get;
        readonly Action<T> set;
        readonly Func<T, T, float, T> lerp;
        readonly Func<T, T, T> add, adjustEnd;
        T start, end;

        internal ValueTweener(Func<T> get, Action<T> set, T endValue, Func<T, T, float, T> lerp, Func<T, T, T> add,
            Func<T, T, T> adjustEnd = null)
        { this.get = get; this.set = set; end = endValue; this.lerp = lerp; this.add = add; this.adjustEnd = adjustEnd; }

        protected override void Startup()
        {
            start = get();
            if (isRelative) end = add(start, end);
            if (adjustEnd != null) end = adjustEnd(start, end);
        }

        protected override void Apply(float p) => set(lerp(start, end, p));
    }

    // A tween along a polyline (DOPath, DOShakePosition); fires OnWaypointChange as each point is reached.
    internal sealed class PointsTweener : Tweener
    {
        readonly Func<UnityEngine.Vector3> get;
        readonly Action<UnityEngine.Vector3> set;
        readonly Func<UnityEngine.Vector3, bool, Plugins.Core.PathCore.Path> build;
        Plugins.Core.PathCore.Path path;
        int waypoint = -1;

        internal PointsTweener(Func<UnityEngine.Vector3> get, Action<UnityEngine.Vector3> set,
            Func<UnityEngine.Vector3, bool, Plugins.Core.PathCore.Path> build)
        { this.get = get; this.set = set; this.build = build; }

        protected override void Startup() => path = build(get(), isRelative);

        protected override void Apply(float p)
        {
            set(path.Evaluate(p, out int wp));
            while (waypoint != wp)
            {
                waypoint += waypoint < wp ? 1 : -1;
                onWaypointChange?.Invoke(waypoint);
            }
        }
    }
}
