// Stand-in for Unity's scene management (UnityEngine.SceneManagement, AsyncOperation): scenes are built by code registered with UnityStandIn.Player.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly UnityStandIn.SceneData data;
        internal Scene(UnityStandIn.SceneData data) { this.data = data; }
        public string name => data?.name;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(UnityStandIn.SceneLoader.active);

        // Happens at the end of the frame.
        public static void LoadScene(int sceneBuildIndex) => UnityStandIn.SceneLoader.Request(sceneBuildIndex, LoadSceneMode.Single, null);

        // progress reaches 0.9 on the next frame; the scene loads once allowSceneActivation is true.
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) =>
            UnityStandIn.SceneLoader.Request(sceneBuildIndex, mode, new AsyncOperation());

        // Destroys the scene's root objects now.
        public static bool UnloadScene(string sceneName) => UnityStandIn.SceneLoader.Unload(sceneName);
    }
}

namespace UnityStandIn
{
    internal sealed class SceneData
    {
        internal string name;
    }

    internal static class SceneLoader
    {
        static readonly Dictionary<int, (string name, Action build)> registry = new Dictionary<int, (string, Action)>();
        static readonly List<SceneData> loaded = new List<SceneData>();
        static readonly List<(int index, LoadSceneMode mode, AsyncOperation op, int frame)> pending = new List<(int, LoadSceneMode, AsyncOperation, int)>();
        internal static readonly SceneData dontDestroy = new SceneData { name = "DontDestroyOnLoad" };
        internal static SceneData active, building;

        // The scene new root objects belong to: the one being built, else the active one.
        internal static SceneData Current => building ?? active;

        internal static void Register(int index, string name, Action build) { registry[index] = (name, build); }

        internal static AsyncOperation Request(int index, LoadSceneMode mode, AsyncOperation op)
        {
            pending.Add((index, mode, op, Time.frameCount));
            return op;
        }

        // Builds the scene now; Awake runs after the builder for everything it made.
        internal static void Load(int index, LoadSceneMode mode)
        {
            // A build index that was never registered throws KeyNotFoundException here, at the
            // end-of-frame load, while Unity logs an error and loads nothing.
            var reg = registry[index];
            if (mode == LoadSceneMode.Single)
            {
                foreach (var root in World.roots.ToArray())
                    if (root.sceneData != dontDestroy) World.DestroyNow(root);
                loaded.Clear();
            }
            var scene = new SceneData { name = reg.name };
            loaded.Add(scene);
            if (mode == LoadSceneMode.Single || active == null) active = scene;
            var outer = building;
            building = scene;
            try { reg.build(); }
            catch (Exception e) { Hooks.LogException(e); }
            finally { building = outer; }
            World.AwakeAll();
        }

        // End of frame: queued loads, and async loads whose activation is allowed.
        internal static void EndOfFrame()
        {
            foreach (var r in pending.ToArray())
            {
                if (r.op != null)
                {
                    if (Time.frameCount <= r.frame) continue;
                    if (r.op.progress < 0.9f) r.op.progress = 0.9f;
                    if (!r.op.allowSceneActivation) continue;
                }
                pending.Remove(r);
                Load(r.index, r.mode);
                if (r.op != null) { r.op.progress = 1; r.op.isDone = true; }
            }
        }

        internal static bool Unload(string name)
        {
            var scene = loaded.Find(s => s.name == name);
            if (scene == null) return false;
            foreach (var root in World.roots.ToArray())
                if (root.sceneData == scene) World.DestroyNow(root);
            loaded.Remove(scene);
            // Unloading the only loaded scene succeeds here and leaves no active scene, while
            // Unity refuses to unload the last loaded scene.
            if (active == scene) active = loaded.Count > 0 ? loaded[loaded.Count - 1] : null;
            return true;
        }

        internal static void Reset() { registry.Clear(); loaded.Clear(); pending.Clear(); active = building = null; }
    }
}
