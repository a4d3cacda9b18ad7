// Stand-in for Unity's Time and Input (UnityEngine): fixed 1/60 s frames and input fed by UnityStandIn.Player.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal const float Step = 1f / 60f;
        internal static double now;
        static float delta = Step, scale = 1;
        static int frames;

        public static float deltaTime => delta;
        public static float time => (float)now;
        /// <summary>
        /// Unity reports wall-clock seconds here, but this stub gives frames × 1/60 s, so real
        /// elapsed time and timeScale have no effect on it.
        /// </summary>
        public static float realtimeSinceStartup => (float)(frames * (double)Step);
        public static int frameCount => frames;
        public static float timeScale { get => scale; set => scale = value < 0 ? 0 : value; }

        internal static void Advance() { frames++; delta = Step * scale; now += delta; }
        internal static void Reset() { now = 0; frames = 0; scale = 1; delta = Step; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), queuedKeys = new HashSet<KeyCode>();
        // Mouse events wait in a queue; one is applied per frame (kind 0 down, 1 move, 2 up).
        static readonly Queue<(int kind, Vector2 pos)> mouseQueue = new Queue<(int, Vector2)>();
        static bool pressed, released;
        static Vector3 mouse;

        public static Vector3 mousePosition => mouse;
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>
        /// Only button 0 is ever reported in this stub; Unity also reports the right and middle
        /// buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && pressed;
        public static bool GetMouseButtonUp(int button) => button == 0 && released;

        internal static void QueueKey(KeyCode key) { queuedKeys.Add(key); }
        internal static void QueueMouse(int kind, Vector2 pos) { mouseQueue.Enqueue((kind, pos)); }

        internal static void BeginFrame()
        {
            down.UnionWith(queuedKeys); queuedKeys.Clear();
            if (mouseQueue.Count == 0) return;
            var (kind, pos) = mouseQueue.Dequeue();
            mouse = new Vector3(pos.x, pos.y, 0);
            if (kind == 0) pressed = true;
            else if (kind == 2) released = true;
        }

        internal static void EndFrame() { down.Clear(); pressed = released = false; }
        internal static void Reset() { EndFrame(); queuedKeys.Clear(); mouseQueue.Clear(); mouse = Vector3.zero; }
    }
}
