// Stand-in for DOTween's core (DG.Tweening): tweens and sequences advanced with game time once a frame; eases are kept but interpolation is linear.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        // 1..31: the game casts random numbers in that range to Ease.
        Linear = 1, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }

    public enum PathType { Linear }
    public enum PathMode { Full3D = 1 }
    public enum LogBehaviour { }

    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public static class DOTween
    {
        /// <summary>Nothing to set up here: safe mode (killing tweens whose target is destroyed) is always on.</summary>
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null) { }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            int from = 0;
            return new Tweener(null, duration, () => from = getter(),
                p => setter((int)Math.Round(from + (endValue - from) * (double)p)));
        }

        public static Sequence Sequence() { return new Sequence(); }
    }

    public abstract class Tween
    {
        internal float duration, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1;
        internal TweenCallback onComplete;
        internal bool started, killed, nested, completeFired;

        internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }

        internal abstract void Begin();
        internal abstract void Apply(float p);
        internal abstract bool TargetGone();

        /// <summary>Puts the tween at time t (0 .. FullDuration) counted from its start.</summary>
        internal void Goto(float t)
        {
            if (!started) { started = true; Begin(); }
            if (duration <= 0 || t >= FullDuration) Apply(1f);
            else Apply((t % duration) / duration);
        }

        internal void FireComplete()
        {
            if (completeFired) return;
            completeFired = true;
            try { onComplete?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>One frame of an independent tween: killed silently when its target is destroyed, OnComplete at the end.</summary>
        internal void Step(float dt)
        {
            if (killed) return;
            if (TargetGone()) { killed = true; return; }
            elapsed += dt;
            if (loops < 0 && duration > 0 && elapsed > duration) elapsed %= duration;
            bool done = duration <= 0 || elapsed >= FullDuration - 0.0001f; // frame times add up to a hair under the duration
            try { Goto(done ? FullDuration : elapsed); }
            catch (Exception e) { Debug.LogException(e); killed = true; return; }
            if (!done || killed) return;
            killed = true;
            FireComplete();
        }
    }

    /// <summary>A tween of one value: Begin captures the start value, Apply(p) sets the value at progress p (0..1).</summary>
    public class Tweener : Tween
    {
        readonly Component target;
        readonly Action begin;
        readonly Action<float> apply;

        internal Tweener(Component target, float duration, Action begin, Action<float> apply)
        {
            this.target = target; this.duration = duration; this.begin = begin; this.apply = apply;
            TweenManager.Add(this);
        }

        internal override void Begin() { begin(); }
        internal override void Apply(float p) { apply(p); }
        internal override bool TargetGone()
        {
            return (object)target != null && target == null;
        }
    }

    public class Sequence : Tween
    {
        readonly List<Tween> items = new List<Tween>();
        readonly List<float> starts = new List<float>();
        float lastStart;

        internal Sequence() { TweenManager.Add(this); }

        /// <summary>Adds t to run after everything added so far.</summary>
        public Sequence Append(Tween t) { return Insert(duration, t); }

        /// <summary>Adds t to run together with the tween added last.</summary>
        public Sequence Join(Tween t) { return Insert(lastStart, t); }

        Sequence Insert(float at, Tween t)
        {
            t.nested = true;
            items.Add(t); starts.Add(at);
            lastStart = at;
            duration = Math.Max(duration, at + t.FullDuration);
            return this;
        }

        internal override void Begin() { }

        internal override void Apply(float p)
        {
            float time = p * duration;
            for (int i = 0; i < items.Count; i++)
            {
                Tween t = items[i];
                if (!t.started && time < starts[i]) continue;
                float local = Math.Min(Math.Max(time - starts[i], 0f), t.FullDuration);
                t.Goto(local);
                if (local >= t.FullDuration) t.FireComplete();
            }
        }

        internal override bool TargetGone()
        {
            foreach (Tween t in items) if (t.TargetGone()) return true;
            return false;
        }
    }

    /// <summary>Keeps the running tweens; advances them once a frame after Update and forgets them on reset.</summary>
    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager()
        {
            UnityStandIn.Hooks.OnFrame += Update;
            UnityStandIn.Hooks.OnReset += () => tweens.Clear();
        }

        internal static void Add(Tween t) { tweens.Add(t); }

        static void Update()
        {
            float dt = Time.deltaTime;
            foreach (Tween t in tweens.ToArray())
                if (!t.nested) t.Step(dt);
            tweens.RemoveAll(t => t.killed || t.nested);
        }
    }

    public static class TweenSettingsExtensions
    {
        // The ease is kept but not applied (interpolation is linear), so overshoot has nothing to act on.
        public static T SetEase<T>(this T t, Ease ease, float overshoot = 0) where T : Tween { t.ease = ease; return t; }
        /// <summary>-1: loops for ever.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }
}
