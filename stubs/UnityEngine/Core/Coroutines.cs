// Stand-in for Unity's coroutines (UnityEngine): Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame, CustomYieldInstruction and their scheduler.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;       // what the routine last yielded
        internal double until;      // WaitForSeconds: game time to resume at
        internal int yieldFrame;    // frame of the last yield
        internal bool yieldAtEnd;   // that yield happened during the end-of-frame step
        internal bool done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Waits while keepWaiting is true (WWW derives from it).
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
}

namespace UnityStandIn
{
    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();
        static bool endPhase;

        // Runs the routine at once up to its first yield, as Unity does.
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            var c = new Coroutine { owner = owner, routine = routine };
            running.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            object current;
            try
            {
                if (!c.routine.MoveNext()) { Finish(c); return; }
                current = c.routine.Current;
            }
            catch (Exception e) { Hooks.LogException(e); Finish(c); return; }
            if (c.done) return;   // stopped while it ran
            c.yieldFrame = Time.frameCount;
            c.yieldAtEnd = endPhase;
            if (current is WaitForSeconds w) c.until = Time.now + w.seconds;
            else if (current is IEnumerator nested && !(current is CustomYieldInstruction)) current = Start(c.owner, nested);
            c.wait = current;
        }

        // A finished coroutine resumes at once the coroutines waiting for it.
        static void Finish(Coroutine c)
        {
            if (c.done) return;
            Stop(c);
            foreach (var w in running.ToArray())
                if (!w.done && w.wait == c) Step(w);
        }

        internal static void Stop(Coroutine c)
        {
            if (c == null || c.done) return;
            c.done = true;
            running.Remove(c);
        }
        internal static void StopAll(MonoBehaviour owner) { foreach (var c in running.ToArray()) if (ReferenceEquals(c.owner, owner)) Stop(c); }

        // The frame's resume step, after Update: every wait except WaitForEndOfFrame.
        internal static void Resume()
        {
            foreach (var c in running.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed) { Stop(c); continue; }
                if (c.yieldFrame >= Time.frameCount || c.wait is WaitForEndOfFrame) continue;
                bool ready = c.wait switch
                {
                    WaitForSeconds _ => Time.now >= c.until - 1e-6,
                    Coroutine k => k.done,
                    CustomYieldInstruction y => !y.keepWaiting,
                    AsyncOperation op => op.isDone,
                    _ => true,
                };
                if (ready) Step(c);
            }
        }

        // End of frame: coroutines that yielded WaitForEndOfFrame before this step.
        internal static void EndOfFrame()
        {
            endPhase = true;
            foreach (var c in running.ToArray())
                if (!c.done && c.wait is WaitForEndOfFrame && (c.yieldFrame < Time.frameCount || !c.yieldAtEnd)) Step(c);
            endPhase = false;
        }

        internal static void Reset() { foreach (var c in running) c.done = true; running.Clear(); endPhase = false; }
    }
}
