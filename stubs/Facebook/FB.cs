// Stand-in for the Facebook SDK's FB class (Facebook.Unity): a local sign-in, app events, friends from a file, requests and shares recorded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Facebook.MiniJSON;

namespace Facebook.Unity
{
    public static class FB
    {
        /// <summary>Every app event and purchase logged, as printed ("FB event: name {k=v,...}").</summary>
        public static readonly List<string> LoggedEvents = new List<string>();
        /// <summary>The recipient list of each app request sent.</summary>
        public static readonly List<List<string>> AppRequests = new List<List<string>>();
        /// <summary>Each feed share: toId, link, linkName, linkCaption, linkDescription, picture, mediaSource.</summary>
        public static readonly List<Dictionary<string, string>> FeedShares = new List<Dictionary<string, string>>();
        /// <summary>Each app invite: appLinkUrl, previewImageUrl.</summary>
        public static readonly List<Dictionary<string, string>> AppInvites = new List<Dictionary<string, string>>();

        static FB() { UnityStandIn.Hooks.OnReset += Reset; }

        static void Reset()
        {
            IsInitialized = false;
            TestFailsInit = false;
            AccessToken.CurrentAccessToken = null;
            LoggedEvents.Clear(); AppRequests.Clear(); FeedShares.Clear(); AppInvites.Clear();
        }

        public static bool IsInitialized { get; private set; }
        /// <summary>Test-only switch: Init calls back without initialising. Cleared on reset.</summary>
        internal static bool TestFailsInit;
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            // The callback runs at once and onHideUnity is never invoked here, while the real SDK
            // calls onHideUnity whenever its dialogs cover the game.
            IsInitialized = !TestFailsInit;
            if (onInitComplete != null) onInitComplete();
        }

        public static void ActivateApp() { Print("FB: app activated"); }

        /// <summary>Logs in the local user named by the setting FB_USER (default "player").</summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            // Permissions are ignored here and no login dialog appears, whereas the real SDK asks
            // the user to grant them.
            string user = UnityStandIn.Settings.Get("FB_USER", "player");
            AccessToken.CurrentAccessToken = new AccessToken("token-" + user, user);
            Print("FB: logged in as " + user);
            if (callback != null)
                callback(Result.Ok(new Dictionary<string, object> { { "access_token", AccessToken.CurrentAccessToken.TokenString }, { "user_id", user } }));
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            Print("FB: logged out");
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            string line = "FB event: " + logEvent;
            if (valueToSum.HasValue) line += " valueToSum=" + valueToSum.Value.ToString(CultureInfo.InvariantCulture);
            if (parameters != null)
                line += " {" + string.Join(",", parameters.Select(kv => kv.Key + "=" + Convert.ToString(kv.Value, CultureInfo.InvariantCulture))) + "}";
            LoggedEvents.Add(line);
            Print(line);
        }

        /// <summary>Logged as the app event fb_mobile_purchase with the amount as valueToSum and the currency as fb_currency.</summary>
        public static void LogPurchase(float amount, string currency = null, Dictionary<string, object> parameters = null)
        {
            var all = new Dictionary<string, object> { { "fb_currency", currency } };
            if (parameters != null) foreach (var kv in parameters) all[kv.Key] = kv.Value;
            LogAppEvent("fb_mobile_purchase", amount, all);
        }

        /// <summary>Graph API, for the one query the game makes ("/me/invitable_friends…"): answers from the JSON file
        /// named by FB_FRIENDS_FILE (none or missing: {"data": []}); needs a logged-in user.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            Result result;
            if (!IsLoggedIn) result = Result.Fail("An active access token must be used to query information about the current user.");
            else
            {
                string file = UnityStandIn.Settings.Get("FB_FRIENDS_FILE", null);
                string text = string.IsNullOrEmpty(file) || !File.Exists(file) ? "{\"data\": []}" : File.ReadAllText(file);
                result = Result.Ok((Dictionary<string, object>)Json.Deserialize(text));
            }
            Print("FB API " + method + " " + query + (result.Error == null ? "" : ": " + result.Error));
            if (callback != null) callback(result);
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            // A null to throws here, while the real SDK then lets the user pick recipients in its
            // dialog; filters, excludeIds, maxRecipients, data and title have no effect here.
            var ids = to.ToList();
            AppRequests.Add(ids);
            Print("FB app request: \"" + message + "\" to " + ids.Count + " [" + string.Join(",", ids) + "]");
            if (callback != null)
                callback(Result.Ok(new Dictionary<string, object> { { "request", "request_" + AppRequests.Count } }));
        }

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "",
            Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            // The share is recorded and answered with a made-up postId, and no share dialog opens
            // as it does in the real SDK.
            var share = new Dictionary<string, string>
            {
                { "toId", toId }, { "link", link?.ToString() }, { "linkName", linkName },
                { "linkCaption", linkCaption }, { "linkDescription", linkDescription },
                { "picture", picture?.ToString() }, { "mediaSource", mediaSource }
            };
            FeedShares.Add(share);
            Print("FB feed share: " + string.Join(", ", share.Select(kv => kv.Key + "=" + kv.Value)));
            string user = IsLoggedIn ? AccessToken.CurrentAccessToken.UserId : "guest";
            if (callback != null) callback(Result.Ok(new Dictionary<string, object> { { "postId", user + "_" + FeedShares.Count } }));
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                // The invite is recorded and reported complete without showing the invite dialog
                // that the real SDK opens.
                var invite = new Dictionary<string, string> { { "appLinkUrl", appLinkUrl.ToString() }, { "previewImageUrl", previewImageUrl?.ToString() } };
                AppInvites.Add(invite);
                Print("FB app invite: " + invite["appLinkUrl"] + " " + invite["previewImageUrl"]);
                if (callback != null) callback(Result.Ok(new Dictionary<string, object> { { "didComplete", true } }));
            }
        }

        static void Print(string line) { Console.WriteLine(line); }
    }
}
