// The services around the game through its own classes: store, ads, notifications, hearts timer, sharing, map links and invites.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook.Unity;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityStandIn;
using Xunit;

public abstract class ServiceTestBase : GameTest
{
    protected ServiceTestBase()
    {
        // Set in the constructor, so each test's server file lives in its own folder before the
        // test body boots anything.
        Environment.SetEnvironmentVariable("BACKEND_DB", Path.Combine(Dir, "server.json"));
    }

    protected static JsonArray Table(string name)
    {
        return Db()["Tables"][name].AsArray();
    }

    // An item stored through the server's own dynamodb create request.
    protected static void Create(string table, JsonObject item)
    {
        var request = new JsonObject { ["operation"] = "create", ["payload"] = new JsonObject { ["TableName"] = table, ["Item"] = item } };
        // Goes through Server.TryHandle as a game request would; the asserts fail on a refused
        // request or on any error text.
        Assert.True(Backend.Server.TryHandle("https://api.puzzle-backend.example/puzzle/dynamodb", Encoding.UTF8.GetBytes(request.ToJsonString()), out _, out string error));
        Assert.Null(error);
    }

    // What the action prints (OpenURL and the sign-in stand-ins only print).
    protected static string Printed(Action action)
    {
        // Console.Out is swapped for a StringWriter and put back in finally, even when the action
        // throws.
        TextWriter old = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { action(); } finally { Console.SetOut(old); }
        return output.ToString();
    }
}

public class ServiceTests : ServiceTestBase
{
    static PurchaseResult Purchase(string item)
    {
        RiverPurchaseManager store = RiverPurchaseManager.Instance;
        // Runs the store's purchase coroutine on the store itself, waits for it to finish, then
        // returns its state.
        store.StartCoroutine(store.WaitForMacketPurchse(store.GetIAPItem(item)));
        Assert.True(Until(store.IsDone, 2));
        return store.GetState();
    }

    [Fact]
    public void StorePurchaseFailsUnpaidAndCompletesOnlyWhenTheStorePays()
    {
        ToTitle();
        Assert.Equal(PurchaseResult.Fail, Purchase("silver_pack"));
        // The flag pays only the next purchase: silver_pack completes, the following gold_pack
        // fails again, and all three requests still reach the store.
        UnityPurchasing.TestPaysNextPurchase = true;
        Assert.Equal(PurchaseResult.Complete, Purchase("silver_pack"));
        Assert.Equal(PurchaseResult.Fail, Purchase("gold_pack"));
        Assert.Equal(new[] { "silver_pack", "silver_pack", "gold_pack" }, UnityPurchasing.PurchaseRequests);
    }

    [Fact]
    public void UnlimitedPackCountsOnlyWithItsReceiptThenHeartsShowUnlimitedAndNoAds()
    {
        ToTitle();
        Assert.False(RiverPurchaseManager.Instance.IsPurchaedNonComsumable());
        // Owning the pack depends on the receipt alone; TimeManager.Init then rereads it, and
        // hearts read -1.
        UnityPurchasing.TestGrantReceipt("unlimited_pack");
        Assert.True(RiverPurchaseManager.Instance.IsPurchaedNonComsumable());
        TimeManager.Instance.Init();
        Assert.Equal(-1, CognitoManager.Instance.GetHearts());

        Cmd("call TitleController StartStageSelect");
        Assert.True(Until(() => Find<SelectController>() != null));
        Wait(1);
        Assert.Equal("-1", Find<SelectController>().heartCountObj.text);
        // With the pack owned, the map shows no banner.
        Assert.Empty(BannerView.Live);
    }

    [Fact]
    public void MapVisitShowsTheBannerAnInterstitialEveryFourthCallAndHidesThemBeforeAGame()
    {
        ToMap();
        Assert.True(BannerView.AnyShowing);
        var shown = new List<int>();
        // Calls are numbered from 2, the map visit being the first; the fourth and the eighth
        // calls show one each.
        for (int call = 2; call <= 8; call++)
        {
            GoogleAdmob.Instance.ShowInterstitial();
            Wait(0.1f);
            shown.Add(InterstitialAd.ShownCount);
        }
        Assert.Equal(new[] { 0, 0, 1, 1, 1, 1, 2 }, shown);
        GoogleAdmob.Instance.HideInterstitial();
        // After HideInterstitial, four more calls add exactly one show.
        for (int call = 1; call <= 4; call++) GoogleAdmob.Instance.ShowInterstitial();
        Wait(0.1f);
        Assert.Equal(3, InterstitialAd.ShownCount);

        CloseWindows();
        Cmd("click level001");
        Cmd("call SelectController OnMenuClicked play_bnt_play");
        // Pressing play removes every banner before GamePlay exists.
        Assert.True(Until(() => BannerView.Live.Count == 0, 2));
        Assert.Null(Find<GamePlay>());
    }

    [Fact]
    public void NotificationsAreScheduledForFullHeartsAndTheDailySpinAndSwitchingOffCancelsAll()
    {
        ToLevel(1);
        var scheduled = UTNotifications.Manager.Instance.Scheduled;
        // Entering level 1 spent one heart, so slot 1 fires when the missing heart is charged,
        // after 1800 seconds.
        Assert.Equal(4, CognitoManager.Instance.GetHearts());
        Assert.Equal(1800, scheduled[1].TriggerInSeconds);
        Wait(1);
        GamePlay.Instance.ReduceHeartCount();
        // One second later a second heart goes: about 1799 seconds left on the running charge plus
        // 1800 for the next give 3590 to 3599.
        Assert.InRange(scheduled[1].TriggerInSeconds, 3590, 3599);
        TimeManager.Instance.SetDailyBonusGetTime();
        // Slot 2 is the daily spin, one day (86400 seconds) after taking it.
        Assert.Equal(86400, scheduled[2].TriggerInSeconds);

        // Switching notifications off clears the schedule, and later heart losses and spins add
        // nothing.
        Cmd("call SettingManager ToggleNotification");
        Assert.Empty(scheduled);
        GamePlay.Instance.ReduceHeartCount();
        TimeManager.Instance.SetDailyBonusGetTime();
        Assert.Empty(scheduled);
    }

    static void MovePauseDateBack(double seconds)
    {
        // The pause date is written as now minus the given seconds, so the next resume counts them
        // as time away.
        ObscuredPrefs.SetString(TimeManager.keyPauseDate, DateTime.UtcNow.AddSeconds(-seconds).ToString());
    }

    [Fact]
    public void AHeartComesBackWhenTheChargeTimeRunsOutButNotAboveFive()
    {
        ToMap();
        SelectController map = Find<SelectController>();
        CognitoManager.Instance.SetHearts(4);
        // 1790 seconds of an 1800-second charge have already passed, leaving 8 to 10 seconds.
        MovePauseDateBack(1790);
        TimeManager.Instance.ResumeProcess();
        Assert.InRange(TimeManager.Instance.GetLifeTimer(), 8, 10);
        Wait(8);
        Assert.Equal(4, CognitoManager.Instance.GetHearts());
        // The heart arrives between 8 and 12 seconds; at five hearts the timer shows a full 30:00
        // and no sixth heart comes.
        Wait(4);
        Assert.Equal(5, CognitoManager.Instance.GetHearts());
        Assert.Equal("5", map.heartCountObj.text);
        Assert.Equal("30:00", map.heartTimeObj.text);
        Wait(3);
        Assert.Equal(5, CognitoManager.Instance.GetHearts());
    }

    [Fact]
    public void TimeAwayWhilePausedIsCountedOnResumeUpToFiveHearts()
    {
        ToMap();
        SelectController map = Find<SelectController>();
        CognitoManager.Instance.SetHearts(1);
        Player.Pause(true);
        // 4000 seconds away from 1 heart: two full 1800-second charges give 3 hearts, and 400
        // seconds into the next leave about 1400.
        MovePauseDateBack(4000);
        Wait(2);
        Player.Pause(false);
        Assert.Equal(3, CognitoManager.Instance.GetHearts());
        Assert.InRange(TimeManager.Instance.GetLifeTimer(), 1398.5f, 1400);
        Assert.Equal("3", map.heartCountObj.text);
        // A resume with no pause before it adds nothing.
        Player.Pause(false);
        Assert.Equal(3, CognitoManager.Instance.GetHearts());

        Player.Pause(true);
        // 20000 seconds would give more hearts than allowed; they stop at 5 and the timer is full
        // again.
        MovePauseDateBack(20000);
        Player.Pause(false);
        Assert.Equal(5, CognitoManager.Instance.GetHearts());
        Assert.Equal(1800, TimeManager.Instance.GetLifeTimer());
    }

    [Fact]
    public void ShareButtonsReachFacebookAndroidPlayGamesMailAndTheStorePage()
    {
        ToLevel(1);
        Cmd("call GamePlay Clicked success_bnt_share");
        // Sharing the win posts one feed entry named after the level.
        Assert.Equal("I just cleared LEVEL 1", Assert.Single(FB.FeedShares)["linkName"]);

        Cmd("call ShareControl FacebookShareScreenShot");
        Wait(0.1f);
        // The screenshot share starts exactly one Android send intent.
        string intent = Assert.Single(AndroidJavaObject.StartedActivities);
        Assert.Contains("action=android.intent.action.SEND type=text/plain", intent);
        Assert.Contains("#JellyJellyCrush", intent);

        CognitoManager.Instance.SaveCurrentStage(1, new CognitoManager.StageData { score = 1200, star = 3 });
        CognitoManager.Instance.SaveCurrentStage(2, new CognitoManager.StageData { score = 900, star = 2 });
        // ShowAchivements only prints, so Printed captures it.
        Assert.Contains("Social: achievements UI", Printed(() => Cmd("call ShareControl ShowAchivements")));
        Cmd("call ShareControl ShowLeaderBoard");
        Cmd("call ShareControl SendAchivements 2");
        Assert.Equal(new[] { "score CgkIrprPl8IBEAIQAg 2", "score CgkIrprPl8IBEAIQDg 5", "progress CgkIrprPl8IBEAIQBg 100" }, Social.Reported);
        Assert.Equal(new[] { "CgkIrprPl8IBEAIQDg" }, GooglePlayGames.PlayGamesPlatform.LeaderboardsShown);

        Assert.Contains("OpenURL: mailto:support@studio.example?subject=%5BFEEDBACK%2FSUGGESTION%5D&body=", Printed(() => Cmd("call ShareControl ContactUs")));
        Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=com.example.jellyjellycrush2\n", Printed(() => Cmd("call ShareControl ConnectEstablish")));
    }

    static int ShownLink()
    {
        // Index of the one active child of links; Assert.Single fails when none or several are
        // active.
        Transform links = Go("window_moregames").transform.FindChild("links");
        var active = Enumerable.Range(0, links.childCount).Where(i => links.GetChild(i).gameObject.activeSelf).ToList();
        return Assert.Single(active);
    }

    [Fact]
    public void MoreGamesShowsTheNextLinkEachVisitAndSupportMailCarriesTheUserId()
    {
        ToMap();
        CloseWindows();
        Cmd("click bnt_moregames");
        int first = ShownLink();
        CloseWindows();
        Cmd("click bnt_moregames");
        // Each visit moves on by one link, wrapping after the seventh.
        Assert.Equal((first + 1) % 7, ShownLink());
        string url = Printed(() => Cmd("call ShareControl ConnectMoreGame monkey"));
        Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=com.example.hellomrmonkey&utm_source=com.example.game&utm_medium=inapp&utm_content=moregamelink&utm_campaign=monkey", url);
        // A name that isn't a game opens nothing.
        Assert.Equal("", Printed(() => Cmd("call ShareControl ConnectMoreGame window_moregames")));

        CloseWindows();
        Cmd("click bnt_support");
        // Unescaped so that the user id and scene lines can be matched as written.
        string mail = Uri.UnescapeDataString(Printed(() => Cmd("click bnt_contact")));
        Assert.Contains("OpenURL: mailto:support@studio.example?subject=[SUPPORT]&body=", mail);
        Assert.Contains("GID: " + CognitoManager.Instance.GetUserID() + "\n", mail);
        Assert.Contains("Scene: StageSelect\n", mail);
    }

    [Fact]
    public void InviteListsEveryFriendSelectedAndSendsFiftyARequest()
    {
        var friends = new JsonArray();
        // 120 friends are written to a file that FB reads through FB_FRIENDS_FILE, set before the
        // login.
        for (int i = 1; i <= 120; i++) friends.Add(new JsonObject { ["id"] = "f" + i, ["name"] = "Friend " + i });
        string file = Path.Combine(Dir, "friends.json");
        File.WriteAllText(file, new JsonObject { ["data"] = friends }.ToJsonString());
        Environment.SetEnvironmentVariable("FB_FRIENDS_FILE", file);
        ToTitle();
        Cmd("call TitleController FBLogin");
        Assert.True(Until(() => Find<SelectController>() != null));
        Wait(1);
        CloseWindows();
        Cmd("click bnt_fbinvite");
        Wait(0.5f);

        List<FBFriend> listed = FBFriendManager.Instance.friendList;
        Assert.Equal(120, listed.Count);
        Assert.Equal("Friend 120", listed[119].txtName.text);
        // Every friend is listed and preselected.
        Assert.All(listed, f => Assert.True(f.toggle.isOn));
        Cmd("click bnt_invite");
        Wait(0.1f);
        // Sending splits the 120 friends into requests of 50, 50 and 20, keeping their order.
        Assert.Equal(new[] { 50, 50, 20 }, FB.AppRequests.Select(r => r.Count));
        Assert.Equal(Enumerable.Range(1, 120).Select(i => "f" + i), FB.AppRequests.SelectMany(r => r));
    }
}
