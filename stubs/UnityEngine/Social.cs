// Stand-in for Unity's social API (UnityEngine, UnityEngine.SocialPlatforms): a local sign-in stand-in; reports are recorded, printed and answered true.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.SocialPlatforms;
using UnityStandIn;

namespace UnityEngine
{
    public static class Social
    {
        /// <summary>Every report made through Social, e.g. "progress &lt;id&gt; 100" or "score &lt;board&gt; 42", for tests; cleared on reset.</summary>
        public static readonly List<string> Reported = new List<string>();

        static LocalUser user = new LocalUser();

        static Social() { Hooks.OnReset += () => { Reported.Clear(); user = new LocalUser(); }; }

        public static ILocalUser localUser { get { return user; } }

        public static void ShowAchievementsUI() { Console.Out.WriteLine("Social: achievements UI"); }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Report("progress " + achievementID + " " + progress.ToString(CultureInfo.InvariantCulture), callback);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Report("score " + board + " " + score, callback);
        }

        static void Report(string line, Action<bool> callback)
        {
            Reported.Add(line);
            Console.Out.WriteLine("Social: " + line);
            callback(true);
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    // Signing in always succeeds.
    class LocalUser : ILocalUser
    {
        public bool authenticated { get; private set; }

        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            Console.Out.WriteLine("Social: signed in");
            callback(true);
        }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    // Only the namespace is used (an import); Game Center itself is iOS only.
    internal static class GameCenterPlatform { }
}
