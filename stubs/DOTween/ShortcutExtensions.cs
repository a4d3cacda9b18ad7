// Stand-in for DOTween's Transform shortcuts (DG.Tweening.ShortcutExtensions): move, scale, rotate, path and punch tweens.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Vector3 Lerp(Vector3 a, Vector3 b, float p)
        {
            return new Vector3(a.x + (b.x - a.x) * p, a.y + (b.y - a.y) * p, a.z + (b.z - a.z) * p);
        }

        static float Lerp(float a, float b, float p) { return a + (b - a) * p; }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = default(Vector3);
            return new Tweener(target, duration, () => from = target.localScale, p => target.localScale = Lerp(from, endValue, p));
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            Vector3 from = default(Vector3);
            return new Tweener(target, duration, () => from = target.position, p => target.position = Snap(Lerp(from, endValue, p), snapping));
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float from = 0;
            return new Tweener(target, duration, () => from = target.position.x,
                p => { Vector3 v = target.position; v.x = Snap(Lerp(from, endValue, p), snapping); target.position = v; });
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float from = 0;
            return new Tweener(target, duration, () => from = target.position.y,
                p => { Vector3 v = target.position; v.y = Snap(Lerp(from, endValue, p), snapping); target.position = v; });
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            Vector3 from = default(Vector3);
            return new Tweener(target, duration, () => from = target.localPosition, p => target.localPosition = Snap(Lerp(from, endValue, p), snapping));
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float from = 0;
            return new Tweener(target, duration, () => from = target.localPosition.x,
                p => { Vector3 v = target.localPosition; v.x = Snap(Lerp(from, endValue, p), snapping); target.localPosition = v; });
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float from = 0;
            return new Tweener(target, duration, () => from = target.localPosition.y,
                p => { Vector3 v = target.localPosition; v.y = Snap(Lerp(from, endValue, p), snapping); target.localPosition = v; });
        }

        /// <summary>Rotates localEulerAngles straight from the current angles to endValue.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = default(Vector3);
            return new Tweener(target, duration, () => from = target.localEulerAngles, p => target.localEulerAngles = Lerp(from, endValue, p));
        }

        /// <summary>Moves localPosition from where it is through the points, at even speed along the straight segments.</summary>
        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D)
        {
            Vector3[] points = null;
            return new Tweener(target, duration, () => points = WithStart(target.localPosition, path),
                p => target.localPosition = PointAt(points, p));
        }

        /// <summary>Like DOLocalPath, in world position.</summary>
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D)
        {
            Vector3[] points = null;
            return new Tweener(target, duration, () => points = WithStart(target.position, path),
                p => target.position = PointAt(points, p));
        }

        /// <summary>localScale swings out by punch and back, vibrato half-swings fading to nothing; elasticity (0..1) scales the swings past the start.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector3 from = default(Vector3);
            return new Tweener(target, duration, () => from = target.localScale, p =>
            {
                float s = p >= 1f ? 0f : (float)Math.Sin(Math.PI * Math.Max(vibrato, 1) * p) * (1f - p);
                if (s < 0) s *= elasticity;
                target.localScale = new Vector3(from.x + punch.x * s, from.y + punch.y * s, from.z + punch.z * s);
            });
        }

        static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
        }

        static float Snap(float v, bool snapping) { return snapping ? (float)Math.Round(v) : v; }

        static Vector3[] WithStart(Vector3 start, Vector3[] path)
        {
            Vector3[] points = new Vector3[path.Length + 1];
            points[0] = start;
            Array.Copy(path, 0, points, 1, path.Length);
            return points;
        }

        static float Distance(Vector3 a, Vector3 b)
        {
            float x = b.x - a.x, y = b.y - a.y, z = b.z - a.z;
            return (float)Math.Sqrt(x * x + y * y + z * z);
        }

        static Vector3 PointAt(Vector3[] points, float p)
        {
            float total = 0;
            for (int i = 1; i < points.Length; i++) total += Distance(points[i - 1], points[i]);
            if (p >= 1f || total <= 0f) return points[points.Length - 1];
            float left = total * p;
            for (int i = 1; i < points.Length; i++)
            {
                float d = Distance(points[i - 1], points[i]);
                if (left <= d && d > 0) return Lerp(points[i - 1], points[i], left / d);
                left -= d;
            }
            return points[points.Length - 1];
        }
    }
}
