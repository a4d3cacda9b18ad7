// Stand-in for Unity's Application, SystemInfo and StackTraceUtility (UnityEngine): an Android player whose values come from UnityStandIn.Settings.
using System;
using System.IO;
using UnityStandIn;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11 }

    public enum NetworkReachability { NotReachable = 0, ReachableViaLocalAreaNetwork = 2 }

    public enum ThreadPriority { BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static bool runInBackground;
        public static ThreadPriority backgroundLoadingPriority = ThreadPriority.BelowNormal;

        static Application()
        {
            Hooks.OnReset += () => { targetFrameRate = -1; runInBackground = false; backgroundLoadingPriority = ThreadPriority.BelowNormal; };
        }

        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static string version { get { return Settings.Get("APP_VERSION", "1.0.0"); } }
        public static string productName { get { return Settings.Get("PRODUCT_NAME", "Game"); } }
        /// <summary>
        /// The value is fixed. Unity, unlike this, returns the app's identifier from the player
        /// settings.
        /// </summary>
        public static string bundleIdentifier { get { return "com.example.game"; } }

        public static string persistentDataPath
        {
            get
            {
                string path = Settings.Get("PERSISTENT_DATA_PATH", "./save");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static NetworkReachability internetReachability
        {
            get { return Hooks.Online ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
        }

        public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL: " + url); }

        /// <summary>
        /// Quit only sets a flag and prints, and the process keeps running. Unity's player, unlike
        /// this, shuts down.
        /// </summary>
        public static void Quit()
        {
            Hooks.QuitRequested = true;
            Console.Out.WriteLine("Application.Quit");
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() { return Environment.StackTrace; }
    }
}
