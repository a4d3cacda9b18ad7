// Stand-in for the Unity player loop (no Unity counterpart): the driver the host and the tests use to run frames and feed input.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityStandIn
{
    public static class Player
    {
        static bool quitSent;

        public static void RegisterScene(int buildIndex, string name, Action build) => SceneLoader.Register(buildIndex, name, build);

        // Loads the scene now: its builder runs, then Awake; Start comes with the first frame.
        public static void Start(int buildIndex = 0) => SceneLoader.Load(buildIndex, LoadSceneMode.Single);

        // One frame of 1/60 s (× timeScale) of game time.
        public static void Frame()
        {
            Time.Advance();
            Hooks.TakeDue();
            Input.BeginFrame();
            var scripts = Scripts();
            foreach (var mb in scripts)
                if (Live(mb) && mb.awoken && !mb.started) { mb.started = true; Messages.Send(mb, "Start"); }
            foreach (var mb in scripts)
                if (Live(mb) && mb.started) Messages.Send(mb, "Update");
            Hooks.RaiseFrame();
            Coroutines.Resume();
            foreach (var mb in Scripts())
                if (Live(mb) && mb.started) Messages.Send(mb, "OnGUI");
            Coroutines.EndOfFrame();
            World.EndOfFrame();
            SceneLoader.EndOfFrame();
            if (Hooks.QuitRequested) SendQuit();
            Input.EndFrame();
        }

        // ceil(seconds × 60) frames; stops early once the game asked to quit.
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds * 60 - 1e-3);
            for (int i = 0; i < frames && !Hooks.QuitRequested; i++) Frame();
        }

        // Input takes effect in the next frame; mouse events queue up, one per frame.
        public static void PressKey(KeyCode key) => Input.QueueKey(key);
        public static void MouseDown(Vector2 screenPos) => Input.QueueMouse(0, screenPos);
        public static void MouseMove(Vector2 screenPos) => Input.QueueMouse(1, screenPos);
        public static void MouseUp(Vector2 screenPos) => Input.QueueMouse(2, screenPos);

        public static bool Online { get => Hooks.Online; set => Hooks.Online = value; }
        public static bool QuitRequested => Hooks.QuitRequested;

        public static void Pause(bool paused) => SendAwoken("OnApplicationPause", paused);

        // OnApplicationQuit on every script (once; Application.Quit sends it at the end of its frame).
        public static void Quit() => SendQuit();

        static void SendQuit()
        {
            if (quitSent) return;
            quitSent = true;
            SendAwoken("OnApplicationQuit");
        }

        // The message to every live script that has had Awake.
        static void SendAwoken(string message, params object[] args)
        {
            foreach (var mb in Scripts()) if (Live(mb) && mb.awoken) Messages.Send(mb, message, args);
        }

        // Drops every object without callbacks, clears time, input, scenes and hooks, then raises Hooks.OnReset.
        public static void Reset(string persistentDataPath)
        {
            World.Clear();
            Coroutines.Reset();
            SceneLoader.Reset();
            Time.Reset();
            Input.Reset();
            Hooks.Reset();
            quitSent = false;
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", persistentDataPath);
            Hooks.RaiseReset();
        }

        static bool Live(MonoBehaviour mb) => !mb.destroyed && mb.gameObject.activeInHierarchy;

        // Scripts of active objects in hierarchy order (a snapshot).
        static List<MonoBehaviour> Scripts()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in Hooks.ActiveObjects())
                foreach (var c in go.components)
                    if (c is MonoBehaviour mb) list.Add(mb);
            return list;
        }
    }
}
