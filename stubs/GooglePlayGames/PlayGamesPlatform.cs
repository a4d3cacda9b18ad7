// Stand-in for Google Play Games' platform (GooglePlayGames): a sign-in stand-in; UI calls print and are recorded.
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using UnityStandIn;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        static PlayGamesPlatform instance;

        /// <summary>Leaderboard ids whose UI was shown, for tests; cleared on reset.</summary>
        public static readonly List<string> LeaderboardsShown = new List<string>();

        static PlayGamesPlatform() { Hooks.OnReset += () => { instance = null; LeaderboardsShown.Clear(); }; }

        PlayGamesPlatform() { }

        public static PlayGamesPlatform Instance
        {
            get { return instance ?? (instance = new PlayGamesPlatform()); }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration config)
        {
            instance = new PlayGamesPlatform();
        }

        public static PlayGamesPlatform Activate()
        {
            UnityEngine.Debug.Log("Play Games activated as the social platform");
            return Instance;
        }

        public void ShowLeaderboardUI(string leaderboardId)
        {
            LeaderboardsShown.Add(leaderboardId);
            UnityEngine.Debug.Log("Play Games leaderboard UI: " + leaderboardId);
        }
    }
}
