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

        public static ISocialPlatform Active { get; set; } = new Local();

        static Social() { Hooks.OnReset += () => { Reported.Clear(); Active = new Local(); }; }

        public static ILocalUser localUser { get { return Active.localUser; } }

        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Reported.Add("progress " + achievementID + " " + progress.ToString(CultureInfo.InvariantCulture));
            Active.ReportProgress(achievementID, progress, callback);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Reported.Add("score " + board + " " + score);
            Active.ReportScore(score, board, callback);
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

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ShowAchievementsUI();
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
    }

    // The default platform: signing in always succeeds; UI and reports are printed.
    public class Local : ISocialPlatform, ILocalUser
    {
        public bool authenticated { get; private set; }
        public ILocalUser localUser { get { return this; } }

        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            Console.Out.WriteLine("Social: signed in");
            if (callback != null) callback(true);
        }

        public void ShowAchievementsUI() { Console.Out.WriteLine("Social: achievements UI"); }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Console.Out.WriteLine("Social: progress " + achievementID + " " + progress.ToString(CultureInfo.InvariantCulture));
            if (callback != null) callback(true);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Console.Out.WriteLine("Social: score " + board + " " + score);
            if (callback != null) callback(true);
        }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    // Only the namespace is used (an import); Game Center itself is iOS only.
    internal static class GameCenterPlatform { }
}
