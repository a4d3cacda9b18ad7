// Stand-in for Unity's object lifetime (no public counterpart): root objects, Awake on activation, deferred and timed Destroy.
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    internal static class World
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();   // every scene's roots, in creation order
        // True while a scene builder runs: Awake waits until the scene is built.
        internal static bool Building => SceneLoader.building != null;
        static readonly List<Object> queued = new List<Object>();
        static readonly List<(Object obj, double due)> timed = new List<(Object, double)>();

        internal static void Awake(MonoBehaviour mb)
        {
            mb.awoken = true;
            Messages.Send(mb, "Awake");
        }

        // Runs the pending Awake calls of the subtree's active objects, in hierarchy order.
        internal static void AwakeTree(GameObject go)
        {
            if (Building || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.awoken && !mb.destroyed && go.activeInHierarchy) Awake(mb);
            foreach (var child in go.transform.children.ToArray()) AwakeTree(child.gameObject);
        }

        internal static void AwakeAll() { foreach (var r in roots.ToArray()) AwakeTree(r); }

        internal static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.destroyed) return;
            if (t > 0) timed.Add((obj, Time.now + t)); else queued.Add(obj);
        }

        // End of frame: timed destroys that are due, then every queued one.
        internal static void EndOfFrame()
        {
            timed.RemoveAll(d => { if (d.due > Time.now + 1e-6) return false; queued.Add(d.obj); return true; });
            while (queued.Count > 0)
            {
                var batch = queued.ToArray();
                queued.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                var all = new List<GameObject>();
                Collect(go, all);
                foreach (var g in all)
                    foreach (var c in g.components.ToArray())
                        if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Messages.Send(mb, "OnDestroy");
                var p = go.transform.parentT;
                if (p != null) p.children.Remove(go.transform); else roots.Remove(go);
                foreach (var g in all) Kill(g);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb && mb.awoken) Messages.Send(mb, "OnDestroy");
                c.gameObject.components.Remove(c);
                Kill(c);
            }
            else obj.destroyed = true;
        }

        // The subtree depth-first; with activeOnly, an object not activeSelf is left out with everything under it.
        internal static void Collect(GameObject go, List<GameObject> list, bool activeOnly = false)
        {
            if (activeOnly && !go.activeSelf) return;
            list.Add(go);
            foreach (var child in go.transform.children) Collect(child.gameObject, list, activeOnly);
        }

        // Marks the object and its components destroyed and stops their coroutines; no callbacks.
        static void Kill(GameObject go)
        {
            go.destroyed = true;
            foreach (var c in go.components) Kill(c);
        }

        static void Kill(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
        }

        // Player.Reset: every object is dropped without callbacks.
        internal static void Clear()
        {
            var all = new List<GameObject>();
            foreach (var r in roots) Collect(r, all);
            foreach (var g in all) Kill(g);
            roots.Clear(); queued.Clear(); timed.Clear();
        }
    }
}
