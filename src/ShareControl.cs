/*
 * Handles the game's outside links: an Android text share sheet, Facebook feed posts and app
 * invites, Google Play Games achievements and leaderboards, store pages and support mails. Awake
 * sets the static Instance, which ShowLeaderBoard uses. Most public actions also log an analytics
 * event through JalsaVia.Instance, usually when the action starts rather than when it succeeds.
 * Facebook feed posts need FB initialized first, and the Play Games actions sign the local user in
 * on demand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Facebook.Unity;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms.GameCenter;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;

public class ShareControl : MonoBehaviour
{
    private const string TAG = "ShareManager::";

    public static ShareControl Instance;

    private string NameTitle = "Jelly Jelly Crush - In the sky";
    private string ShareText = "#JellyJellyCrush Enjoy with me :)\n";

    private readonly string EstablishURL = "https://play.google.com/store/apps/details?id=com.example.jellyjellycrush2";
    private readonly string DeveloperURL = "https://play.google.com/store/apps/dev?id=YOUR_DEVELOPER_ID";
    private readonly string AppLinks = "https://fb.me/YOUR_APP_LINK_ID";
    private readonly string imgResourceRoot = "https://cdn.studio.example/games/JellyJellyCrush2/Facebook/img/";

    /// <summary>
    /// Achievement ids indexed directly by stage in SendAchivements; there are 17, so valid stages
    /// are 0 to 16.
    /// </summary>
    public readonly string[] ACH_STAGE = { "CgkIrprPl8IBEAIQBA", "CgkIrprPl8IBEAIQBQ", "CgkIrprPl8IBEAIQBg", "CgkIrprPl8IBEAIQBw", "CgkIrprPl8IBEAIQCA", "CgkIrprPl8IBEAIQCQ", "CgkIrprPl8IBEAIQCg", "CgkIrprPl8IBEAIQCw", "CgkIrprPl8IBEAIQDA", "CgkIrprPl8IBEAIQDQ", "CgkIrprPl8IBEAIQDw", "CgkIrprPl8IBEAIQEA", "CgkIrprPl8IBEAIQEQ", "CgkIrprPl8IBEAIQEg", "CgkIrprPl8IBEAIQEw", "CgkIrprPl8IBEAIQFA", "CgkIrprPl8IBEAIQFQ" };
    public readonly string LEAD_STAGE = "CgkIrprPl8IBEAIQAg";
    public readonly string LEAD_STARS = "CgkIrprPl8IBEAIQDg";

    public List<string> FriendSelectorFilters = new List<string>() { "app_non_users" };

    /// <summary>
    /// Maps a button GameObject's name to the store package id that ConnectMoreGame opens.
    /// </summary>
    private Dictionary<string, string> UrlGames = new Dictionary<string, string>() {
        { "jumpingjelly", "com.example.jellyjump" },
        { "branchspin", "com.example.branchspin" },
        { "shiningslots", "com.example.shiningslots" },
        { "jellybounce", "com.example.jellybounce" },
        { "bounce", "com.example.bounce" },
        { "monkey", "com.example.hellomrmonkey" },
        { "eggmania", "com.example.eggmania" } };

    void Awake()
    {
        Instance = this;
    }

    public void FacebookShareScreenShot()
    {
        StartCoroutine(OnShareScreenshot());
    }

    /// <summary>
    /// Waits for the end of the frame, then, outside the editor, opens an Android chooser for an
    /// ACTION_SEND intent of type text/plain, with the share text plus app link as its text and the
    /// title as subject. The share event is logged in the editor too.
    /// </summary>
    IEnumerator OnShareScreenshot()
    {
        yield return new WaitForEndOfFrame();

        if (!Application.isEditor)
        {
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), ShareText + AppLinks);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), NameTitle);
            intentObject.Call<AndroidJavaObject>("setType", "text/plain");
            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject jChooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, NameTitle);
            currentActivity.Call("startActivity", jChooser);
        }

        JalsaVia.Instance.LogEvent("bnt_share", "touched");
    }

    private void OpenNativeWebView(string aParam)
    {
        Application.OpenURL(aParam);
    }

    public void ShareWin(long score, string machineName)
    {
        ShareFacebook("Big Win!", NameTitle, "I just won " + score + " coins! in " + machineName + " slot :), Click to play with me!",
        imgResourceRoot + "level_clear.jpg");
    }

    public void ShareLevelup(int level)
    {
        ShareFacebook("I just cleared LEVEL " + level, NameTitle, "If you want to play with me, Click right here!",
        imgResourceRoot + "level_clear.jpg");
    }

    /// <summary>
    /// Without an initialized FB this only logs a warning and returns, so no event is logged
    /// either.
    /// </summary>
    private void ShareFacebook(string title, string linkname, string message, string imgUrl)
    {
        if (!FB.IsInitialized)
        {
            SelvezaLogger.LogWarning("YOU MUSE FACEBOOK INIT !!!");
            return;
        }

        // The share_feed event is logged right after the request, before ShareCallback reports the
        // outcome.
        FB.FeedShare(string.Empty, new Uri(AppLinks),
        title, linkname, message, new Uri(imgUrl), string.Empty, ShareCallback);

        JalsaVia.Instance.LogEvent("facebook", "share_feed");
    }

    /// <summary>
    /// Passes no callback, so the invite's result is not observed here.
    /// </summary>
    public void InviteFriends()
    {
        FB.Mobile.AppInvite(new Uri(AppLinks), new Uri(imgResourceRoot + "invite.jpg"), null);
    }

    private void ShareCallback(IResult response)
    {
        SelvezaLogger.Log("result = " + response);
        JalsaVia.Instance.LogEvent("facebook", "feedshare");
    }

    private void InviteCallback(IResult response)
    {
        SelvezaLogger.Log("result = " + response);
        JalsaVia.Instance.LogEvent("facebook", "invite");
    }

    public void ShowAchivements()
    {
        if (Social.localUser.authenticated)
        {
            Social.ShowAchievementsUI();
        }
        else
        {
            // Signs in first; the achievements UI opens only if sign-in succeeds, while the
            // touched event below is logged either way.
            Social.localUser.Authenticate((bool success) =>
            {
                if (success)
                    Social.ShowAchievementsUI();
            });
        }

        JalsaVia.Instance.LogEvent("achivements", "touched");
    }

    /// <summary>
    /// Reports 100% progress for the stage's achievement only when already signed in, otherwise
    /// does nothing. stage must be 0 to 16 or the array lookup throws.
    /// </summary>
    public void SendAchivements(int stage)
    {
        if (Social.localUser.authenticated)
        {
            string achieveID = ACH_STAGE[stage];
            Debug.Log("achieveID = " + achieveID);

            Social.ReportProgress(achieveID, 100.0f, (bSuccess) => { });
        }
    }

    public void ShowLeaderBoard()
    {
        if (Social.localUser.authenticated)
        {
            // Pushes the current level and star scores before opening the stars leaderboard, so
            // the board shows current values; report results are ignored.
            Social.ReportScore(CognitoManager.Instance.GetScoreLevel(), Instance.LEAD_STAGE, (bSuccess) => { });
            Social.ReportScore(CognitoManager.Instance.GetScoreStars(), Instance.LEAD_STARS, (bSuccess) => { });
            PlayGamesPlatform.Instance.ShowLeaderboardUI(LEAD_STARS);
        }
        else
        {
            // After a successful sign-in the method calls itself, which reports the scores, opens
            // the board and logs the touched event a second time.
            Social.localUser.Authenticate((bool success) =>
            {
                if (success)
                {
                    ShowLeaderBoard();
                }
            });
        }

        JalsaVia.Instance.LogEvent("leaderboard", "touched");
    }

    public void ConnectEstablish()
    {
        OpenNativeWebView(EstablishURL);

        JalsaVia.Instance.LogEvent("establish", "touched");
    }

    public void IAPRestore()
    {

    }

    public void ContactUs()
    {
        SendEmail(MyEscapeURL("[FEEDBACK/SUGGESTION]"));
    }

    public void ContactSupport()
    {
        SendEmail(MyEscapeURL("[SUPPORT]"));
    }

    /// <summary>
    /// The body gathers title, scene, device model, OS, app version and the user id from
    /// CognitoManager so support can identify the player; both subject and body reach the mailto
    /// link already escaped.
    /// </summary>
    private void SendEmail(string subject)
    {
        string email = "support@studio.example";

        StringBuilder bodyBuilder = new StringBuilder();

        bodyBuilder.Append("________");
        bodyBuilder.Append("\n\nPlease Do Not Modify This\n\n");

        bodyBuilder.Append("Title: ");
        bodyBuilder.Append(NameTitle);
        bodyBuilder.Append("\n\n");

        bodyBuilder.Append("Scene: ");
        bodyBuilder.Append(SceneManager.GetActiveScene().name);
        bodyBuilder.Append("\n\n");

        bodyBuilder.Append("Model: ");
        bodyBuilder.Append(SystemInfo.deviceModel);
        bodyBuilder.Append("\n\n");

        bodyBuilder.Append("OS: ");
        bodyBuilder.Append(SystemInfo.operatingSystem);
        bodyBuilder.Append("\n\n");

        bodyBuilder.Append("Version: ");
        bodyBuilder.Append(Application.version);
        bodyBuilder.Append("\n\n");

        bodyBuilder.Append("GID: ");
        bodyBuilder.Append(CognitoManager.Instance.GetUserID());
        bodyBuilder.Append("\n\n");

        bodyBuilder.Append("________\n\n");

        bodyBuilder.Append("Please Enter your message here\n\n");

        string body = MyEscapeURL(bodyBuilder.ToString());
        Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
    }

    private string MyEscapeURL(string url)
    {
        return WWW.EscapeURL(url).Replace("+", "%20");
    }

    /// <summary>
    /// Names missing from UrlGames are ignored. For "monkey" the store link gets that package id
    /// plus utm_source set to this app's bundle identifier, utm_medium inapp, utm_content
    /// moregamelink and utm_campaign monkey.
    /// </summary>
    public void ConnectMoreGame(GameObject obj)
    {
        string name = obj.name;
        if (UrlGames.ContainsKey(name))
        {
            StringBuilder url = new StringBuilder();
            url.Append("https://play.google.com/store/apps/details?id=");
            url.Append(UrlGames[name]);
            url.Append("&utm_source=");
            url.Append(Application.bundleIdentifier);
            url.Append("&utm_medium=");
            url.Append("inapp");
            url.Append("&utm_content=");
            url.Append("moregamelink");
            url.Append("&utm_campaign=");
            url.Append(name);

            OpenNativeWebView(url.ToString());

            JalsaVia.Instance.LogEvent("moregames", "touched", name);
        }
    }

}
