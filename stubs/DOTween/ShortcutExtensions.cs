// Stand-in for DOTween's shortcut extension methods (DG.Tweening): DO... on Unity components, UI and TextMeshPro.
using System;
using DG.Tweening.Plugins.Core.PathCore;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        // ---- Transform ----
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => TweenVector3(target, () => target.position, v => target.position = v, endValue, duration, snapping);
        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => TweenFloat(target, () => target.position.x, x => { Vector3 p = target.position; target.position = new Vector3(x, p.y, p.z); }, endValue, duration, snapping);
        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => TweenFloat(target, () => target.position.y, y => { Vector3 p = target.position; target.position = new Vector3(p.x, y, p.z); }, endValue, duration, snapping);
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => TweenVector3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => TweenFloat(target, () => target.localPosition.x, x => { Vector3 p = target.localPosition; target.localPosition = new Vector3(x, p.y, p.z); }, endValue, duration, snapping);
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => TweenFloat(target, () => target.localPosition.y, y => { Vector3 p = target.localPosition; target.localPosition = new Vector3(p.x, y, p.z); }, endValue, duration, snapping);

        // Rotations take the shortest way to the end angles, as DOTween's default RotateMode.Fast does.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
            => DOTween.Add(new ValueTweener<Vector3>(() => target.eulerAngles, v => target.eulerAngles = v, endValue, Lerp, Plus, Shortest), target, duration);
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
            => DOTween.Add(new ValueTweener<Vector3>(() => target.localEulerAngles, v => target.localEulerAngles = v, endValue, Lerp, Plus, Shortest), target, duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => TweenVector3(target, () => target.localScale, v => target.localScale = v, endValue, duration, false);
        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
            => TweenFloat(target, () => target.localScale.y, y => { Vector3 s = target.localScale; target.localScale = new Vector3(s.x, y, s.z); }, endValue, duration, false);

        // Linear path through the waypoints at constant speed (world position). resolution only shapes curved paths.
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10)
        {
            // pathType and pathMode are never read here, so every path is a straight polyline.
            // DOTween can also build CatmullRom and CubicBezier curves through the same waypoints.
            Vector3[] wps = (Vector3[])path.Clone();
            return DOTween.Add(new PointsTweener(() => target.position, v => target.position = v, (start, relative) =>
            {
                var pts = new Vector3[wps.Length + 1];
                pts[0] = start;
                for (int i = 0; i < wps.Length; i++) pts[i + 1] = relative ? Plus(start, wps[i]) : wps[i];
                return new Path(pts, true);
            }), target, duration);
        }

        // Random offsets in the XY plane (vibrato per second), decaying to zero when fadeOut, ending at the start position.
        public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato, float randomness,
            bool snapping, bool fadeOut)
        {
            // Every argument is required here, while DOTween's DOShakePosition gives defaults for
            // all of them except duration.
            Func<Vector3, bool, Path> build = (start, relative) =>
            {
                int shakes = Math.Max(1, (int)(vibrato * duration));
                var pts = new Vector3[shakes + 2];
                pts[0] = pts[shakes + 1] = start;
                float angle = UnityEngine.Random.Range(0f, 360f);
                for (int i = 0; i < shakes; i++)
                {
                    if (i > 0) angle = angle - 180 + UnityEngine.Random.Range(-randomness, randomness);
                    float mag = fadeOut ? strength * (1 - (float)i / shakes) : strength, rad = angle * (float)Math.PI / 180;
                    Vector3 p = new Vector3(start.x + (float)Math.Cos(rad) * mag, start.y + (float)Math.Sin(rad) * mag, start.z);
                    pts[i + 1] = snapping ? new Vector3((float)Math.Round(p.x), (float)Math.Round(p.y), (float)Math.Round(p.z)) : p;
                }
                return new Path(pts, false);
            };
            return DOTween.Add(new PointsTweener(() => target.localPosition, v => target.localPosition = v, build), target, duration)
                .SetEase(Ease.Linear);
        }

        // Kills the tweens whose target is this component (completing them first when complete is true).
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        // ---- RectTransform, Camera, CanvasGroup ----
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
            => TweenFloat(target, () => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration, snapping);

        public static Tweener DOOrthoSize(this Camera target, float endValue, float duration)
            => TweenFloat(target, () => target.orthographicSize, v => target.orthographicSize = v, endValue, duration, false);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => TweenFloat(target, () => target.alpha, v => target.alpha = v, endValue, duration, false);

        // ---- Colors: DOColor tweens the whole color, DOFade only the alpha of the current color ----
        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
            => TweenColor(target, () => target.color, c => target.color = c, endValue, duration);
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
            => TweenAlpha(target, () => target.color, c => target.color = c, endValue, duration);
        public static Tweener DOColor(this Image target, Color endValue, float duration)
            => TweenColor(target, () => target.color, c => target.color = c, endValue, duration);
        public static Tweener DOFade(this Image target, float endValue, float duration)
            => TweenAlpha(target, () => target.color, c => target.color = c, endValue, duration);
        public static Tweener DOColor(this TMP_Text target, Color endValue, float duration)
            => TweenColor(target, () => target.color, c => target.color = c, endValue, duration);
        public static Tweener DOFade(this TMP_Text target, float endValue, float duration)
            => TweenAlpha(target, () => target.color, c => target.color = c, endValue, duration);

        // ---- helpers ----
        static Tweener TweenFloat(object target, Func<float> get, Action<float> set, float end, float duration, bool snapping)
            => DOTween.Add(new ValueTweener<float>(get, set, end,
                (a, b, t) => snapping ? (float)Math.Round(a + (b - a) * t) : a + (b - a) * t, (a, b) => a + b), target, duration);

        static Tweener TweenVector3(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration, bool snapping)
            => DOTween.Add(new ValueTweener<Vector3>(get, set, end, (a, b, t) =>
            {
                Vector3 v = Lerp(a, b, t);
                return snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
            }, Plus), target, duration);

        static Tweener TweenColor(object target, Func<Color> get, Action<Color> set, Color end, float duration)
            => DOTween.Add(new ValueTweener<Color>(get, set, end, (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t,
                a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t), (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a)), target, duration);

        static Tweener TweenAlpha(object target, Func<Color> get, Action<Color> set, float end, float duration)
            => TweenFloat(target, () => get().a, a => { Color c = get(); set(new Color(c.r, c.g, c.b, a)); }, end, duration, false);

        static Vector3 Lerp(Vector3 a, Vector3 b, float t) => new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        static Vector3 Plus(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        static Vector3 Shortest(Vector3 from, Vector3 to) => new Vector3(from.x + Delta(from.x, to.x), from.y + Delta(from.y, to.y), from.z + Delta(from.z, to.z));
        static float Delta(float from, float to)
        {
            float d = (to - from) % 360;
            if (d > 180) d -= 360;
            else if (d < -180) d += 360;
            return d;
        }
    }
}
