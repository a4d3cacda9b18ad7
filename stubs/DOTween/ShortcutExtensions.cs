// Stand-in for DOTween's Transform shortcuts (DG.Tweening.ShortcutExtensions): move, scale, rotate, path and punch tweens.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Vector3 Lerp(Vector3 a, Vector3 b, float p) { return a + (b - a) * p; }

        // The target's position, local or world.
        static Vector3 Position(Transform target, bool local) { return local ? target.localPosition : target.position; }

        static void Place(Transform target, bool local, Vector3 v)
        {
            if (local) target.localPosition = v; else target.position = v;
        }

        // A tween of one Vector3 value of the target, from its value at the start to endValue.
        static Tweener To(Transform target, Func<Vector3> get, Action<Vector3> set, Vector3 endValue, float duration)
        {
            Vector3 from = default(Vector3);
            return new Tweener(target, duration, () => from = get(), p => set(Lerp(from, endValue, p)));
        }

        // A tween of one axis (0 x, 1 y) of the target's position (local or world).
        static Tweener ToAxis(Transform target, bool local, int axis, float endValue, float duration)
        {
            float from = 0;
            return new Tweener(target, duration, () => from = axis == 0 ? Position(target, local).x : Position(target, local).y, p =>
            {
                Vector3 v = Position(target, local);
                if (axis == 0) v.x = from + (endValue - from) * p; else v.y = from + (endValue - from) * p;
                Place(target, local, v);
            });
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, () => target.position, v => target.position = v, endValue, duration);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration) { return ToAxis(target, false, 0, endValue, duration); }
        public static Tweener DOMoveY(this Transform target, float endValue, float duration) { return ToAxis(target, false, 1, endValue, duration); }

        /// <summary>snapping is not done (the game passes false).</summary>
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return To(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration) { return ToAxis(target, true, 0, endValue, duration); }
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) { return ToAxis(target, true, 1, endValue, duration); }

        /// <summary>Rotates localEulerAngles straight from the current angles to endValue.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration);
        }

        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D)
        {
            return Path(target, true, path, duration);
        }

        public static Tweener DOPath(this Transform target, Vector3[] path, float duration) { return Path(target, false, path, duration); }

        /// <summary>localScale swings out by punch and back, vibrato half-swings fading to nothing; elasticity (0..1) scales the swings past the start.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector3 from = default(Vector3);
            return new Tweener(target, duration, () => from = target.localScale, p =>
            {
                float s = p >= 1f ? 0f : (float)Math.Sin(Math.PI * vibrato * p) * (1f - p);
                if (s < 0) s *= elasticity;
                target.localScale = from + punch * s;
            });
        }

        // Moves the position (local or world) from where it is through the points, at even speed along the straight segments.
        static Tweener Path(Transform target, bool local, Vector3[] path, float duration)
        {
            Vector3[] points = new Vector3[path.Length + 1];
            path.CopyTo(points, 1);
            return new Tweener(target, duration, () => points[0] = Position(target, local), p => Place(target, local, PointAt(points, p)));
        }

        static Vector3 PointAt(Vector3[] points, float p)
        {
            float total = 0;
            for (int i = 1; i < points.Length; i++) total += Vector3.Distance(points[i - 1], points[i]);
            if (p >= 1f || total <= 0f) return points[points.Length - 1];
            float left = total * p;
            for (int i = 1; i < points.Length; i++)
            {
                float d = Vector3.Distance(points[i - 1], points[i]);
                if (left <= d && d > 0) return Lerp(points[i - 1], points[i], left / d);
                left -= d;
            }
            return points[points.Length - 1];
        }
    }
}
