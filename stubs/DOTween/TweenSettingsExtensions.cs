// Stand-in for DOTween's TweenSettingsExtensions (DG.Tweening): chainable settings and callbacks.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// Unlike DOTween, these setters skip its check that returns a null or killed tween
        /// unchanged.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        { t.loops = loops == 0 ? 1 : loops < 0 ? -1 : loops; t.loopType = loopType; return t; }

        public static T SetRelative<T>(this T t) where T : Tween => SetRelative(t, true);
        public static T SetRelative<T>(this T t, bool isRelative) where T : Tween { t.isRelative = isRelative; return t; }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        { t.isIndependentUpdate = isIndependentUpdate; return t; }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnWaypointChange<T>(this T t, TweenCallback<int> action) where T : Tween
        { t.onWaypointChange = action; return t; }
    }
}
