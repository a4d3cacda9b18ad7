// Stand-in plumbing for Unity's engine loop (no Unity counterpart): frame/reset events shared by every stand-in.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandIn
{
    internal static class Hooks
    {
        // Raised once every frame, after all Update() calls.
        internal static event Action OnFrame;
        // Raised by Player.Reset after all objects are gone.
        internal static event Action OnReset;
        internal static bool Online = true;
        internal static bool QuitRequested;

        static List<Action> queued = new List<Action>(), due = new List<Action>();

        // Runs a at the next frame, at the same point as OnFrame.
        internal static void NextFrame(Action a) { queued.Add(a); }

        // Every active-in-hierarchy GameObject: roots in creation order, each depth-first (a snapshot).
        internal static IEnumerable<GameObject> ActiveObjects()
        {
            var list = new List<GameObject>();
            foreach (var root in World.roots) World.Collect(root, list, true);
            return list;
        }

        // Prints an exception the way Unity's console does, without stopping the loop.
        internal static void LogException(Exception e)
        {
            while (e is System.Reflection.TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Console.Error.WriteLine(e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace);
        }

        internal static void TakeDue() { due = queued; queued = new List<Action>(); }

        internal static void RaiseFrame()
        {
            if (OnFrame != null)
                foreach (Action h in OnFrame.GetInvocationList()) Safe(h);
            var run = due; due = new List<Action>();
            foreach (var a in run) Safe(a);
        }

        static void Safe(Action a) { try { a(); } catch (Exception e) { LogException(e); } }

        internal static void Reset()
        {
            Online = true; QuitRequested = false;
            queued.Clear(); due.Clear();
        }

        internal static void RaiseReset() { OnReset?.Invoke(); }
    }
}
