// Stand-in for DOTween's TweenSettingsExtensions (DG.Tweening): chainable settings, callbacks and Sequence building.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        { t.loops = loops == 0 ? 1 : loops < 0 ? -1 : loops; t.loopType = loopType; return t; }

        public static T SetRelative<T>(this T t) where T : Tween => SetRelative(t, true);
        public static T SetRelative<T>(this T t, bool isRelative) where T : Tween { t.isRelative = isRelative; return t; }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        { t.isIndependentUpdate = isIndependentUpdate; return t; }

        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnWaypointChange<T>(this T t, TweenCallback<int> action) where T : Tween
        { t.onWaypointChange = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) => s.Add(s.duration, t, null);
        public static Sequence Join(this Sequence s, Tween t) => s.Add(s.LastStart, t, null);
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) => s.Add(atPosition, t, null);
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) => s.Add(s.duration, null, callback);

        public static Sequence AppendInterval(this Sequence s, float interval) => s.Interval(interval);
    }
}
