// The game's server through the game's own classes: version check, cloud save, analytics records, content download, server time.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json.Nodes;
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook.Unity;
using UnityStandIn;
using Xunit;

public class ServerTests : ServiceTestBase
{
    bool UpdateWindowAfterBoot(string serverVersion, bool online = true)
    {
        // Deleting the server file leaves only the two version rows below; the other title's 9.9.9
        // row must not count for this game.
        File.Delete(Backend.Server.DbPath);
        Create("VersionData", new JsonObject { ["Title"] = "Other", ["Platform"] = "Android", ["Version"] = "9.9.9" });
        Create("VersionData", new JsonObject { ["Title"] = "Game", ["Platform"] = "Android", ["Version"] = serverVersion });
        Boot();
        Player.Online = online;
        Assert.True(Until(() => JalsaVia.Instance.IsGetVersionDone && !Find<TitleController>().objWindowLoading.activeSelf));
        return Find<TitleController>().objWindowUpdate.activeSelf;
    }

    [Fact]
    public void UpdateWindowOpensOnlyWhenTheServersVersionForTheProductIsHigher()
    {
        // Against the game's 1.0.0, the versions 1.0.1 and 1.1 are higher and open the window; the
        // same version, an offline check and the unparsable 1.0.x do not.
        Assert.True(UpdateWindowAfterBoot("1.0.1"));
        Assert.False(UpdateWindowAfterBoot("1.0.0"));
        Assert.True(UpdateWindowAfterBoot("1.1"));
        Assert.False(UpdateWindowAfterBoot("1.0.1", online: false));
        Assert.False(UpdateWindowAfterBoot("1.0.x"));
    }

    [Fact]
    public void SyncAppliesTheServersRecordsAndKeepsGuestAndFacebookIdentitiesApart()
    {
        ToTitle();
        Assert.True(Until(() => CognitoManager.Instance.IsSyncDone));
        string guest = CognitoManager.Instance.GetUserID();
        Assert.NotEmpty(guest);
        JsonNode db = Db();
        JsonNode saved = db["Identities"][guest]["UserInfo"];
        // The server's guest record now holds 77 jewels and SyncCount 5 while the device holds 3;
        // the sync takes the server's values and count.
        saved["Records"]["jewels"] = "77";
        saved["SyncCount"] = 5;
        File.WriteAllText(Backend.Server.DbPath, db.ToJsonString());
        CognitoManager.Instance.SetJewels(3);

        Sync(() => CognitoManager.Instance.StartSynctoCognito());
        Assert.Equal(77, CognitoManager.Instance.GetJewels());
        Assert.Equal("5", ObscuredPrefs.GetString("prefsGuestDatasetSyncCount"));

        // Sets the Facebook user; the server maps that user's token to the new identity, whose
        // record starts from the device's 77 jewels.
        Environment.SetEnvironmentVariable("FB_USER", "alice");
        Sync(() => { FB.LogInWithReadPermissions(null, null); CognitoManager.Instance.FacebookLoginToCognito(); });
        string fb = CognitoManager.Instance.GetUserID();
        Assert.NotEqual(guest, fb);
        Assert.Equal(fb, (string)Db()["Tokens"]["token-alice"]);
        Assert.Equal("77", (string)Db()["Identities"][fb]["UserInfo"]["Records"]["jewels"]);

        Sync(() => Cmd("call TitleController FaceBookLogout"));
        Assert.False(FB.IsLoggedIn);
        Assert.Equal(guest, CognitoManager.Instance.GetUserID());
        // The logout sync raises the guest count from 5 to 6 and leaves the Facebook count at 1;
        // logging back in reaches the same identity and raises that count to 2.
        Assert.Equal("6", ObscuredPrefs.GetString("prefsGuestDatasetSyncCount"));
        Assert.Equal("1", ObscuredPrefs.GetString("prefsFBDatasetSyncCount"));

        Sync(() => { FB.LogInWithReadPermissions(null, null); CognitoManager.Instance.FacebookLoginToCognito(); });
        Assert.Equal(fb, CognitoManager.Instance.GetUserID());
        Assert.Equal("2", ObscuredPrefs.GetString("prefsFBDatasetSyncCount"));
    }

    static void Sync(Action start)
    {
        start();
        // False right after start proves that start began a sync, rather than finding the previous
        // one done.
        Assert.False(CognitoManager.Instance.IsSyncDone);
        Assert.True(Until(() => CognitoManager.Instance.IsSyncDone));
    }

    [Fact]
    public void ScreensPurchasesWinsAndLossesGoToFacebookEventsAndTheServersTrackingTable()
    {
        ToLevel(1);
        Assert.Subset(FB.LoggedEvents.ToHashSet(), new[] { "FB event: scene_title", "FB event: scene_stageselect", "FB event: scene_gameplay" }.ToHashSet());

        // The store pays only the next purchase; the 9.99 in the purchase event belongs to the
        // silver pack.
        UnityEngine.Purchasing.UnityPurchasing.TestPaysNextPurchase = true;
        Cmd("call UIManager BuyJewels silver_pack");
        Assert.True(Until(() => FB.LoggedEvents.Any(e => e.StartsWith("FB event: fb_mobile_purchase valueToSum=9.99"))));
        // No moves left gives a loss on the first CheckWin; filling every non-score mission to its
        // target then gives a win.
        GamePlay.Instance.LimitMoves = 0;
        GamePlay.Instance.CheckWin();
        foreach (Mission target in LevelData.requestMissions.Where(m => m.missionType != MissionType.score))
            GamePlay.Instance.missionManager.GetMission(target.missionType).amount = target.amount;
        GamePlay.Instance.CheckWin();
        Wait(0.1f);
        Assert.Contains(FB.LoggedEvents, e => e.StartsWith("FB event: gameplay {version=1.0.0,eventAction=stage001,eventLabel=lose"));
        Assert.Contains("FB event: gameplay {version=1.0.0,eventAction=stage001,eventLabel=win,value=0}", FB.LoggedEvents);

        // Each of these also reaches the server's UserTracking table; the loss record carries the
        // identity, version, platform and a UTC stamp to the millisecond.
        JsonArray records = Table("UserTracking");
        Assert.Contains(records, r => (string)r["Action"] == "receipt" && ((string)r["Data"]).Contains("silver_pack"));
        Assert.Contains(records, r => (string)r["Action"] == "stage001" && (string)r["Data"] == "{\"bonus\":\"0\"}");
        JsonNode loss = records.Single(r => (string)r["Action"] == "stage001" && ((string)r["Data"]).StartsWith("{\"lose\":"));
        Assert.Equal(CognitoManager.Instance.GetUserID(), (string)loss["IdentityId"]);
        Assert.Equal("1.0.0", (string)loss["Version"]);
        Assert.Equal("Android", (string)loss["Platform"]);
        Assert.True(DateTime.TryParseExact((string)loss["DateCreated"], "yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture, DateTimeStyles.None, out _));
    }

    [Fact]
    public void ContentDownloadUnpacksANewVersionOnceAndKeepsItsVersion()
    {
        string root = Path.Combine(Dir, "files");
        string served = Path.Combine(root, "games", "Game", "levels", "Android");
        Directory.CreateDirectory(served);
        Environment.SetEnvironmentVariable("FILES_ROOT", root);
        Zip(Path.Combine(served, "levels_2.zip"), "level13.json", "{\"v\":2}");
        ToTitle();
        string unpacked = Path.Combine(UnityEngine.Application.persistentDataPath, "levels");

        // Version 2 is downloaded and unpacked, and the loader records 2 and reports done.
        Cmd("call FileFromS3DonwLoader OnVersionCheck 2");
        Wait(0.2f);
        Assert.Equal("{\"v\":2}", File.ReadAllText(Path.Combine(unpacked, "level13.json")));
        Assert.Equal("2", FileFromS3DonwLoader.Instance.GetVersion());
        Assert.True(FileFromS3DonwLoader.Instance.IsDone);

        // The served archive changes but its version does not. A repeated 2 downloads nothing, and
        // 3 has no archive to fetch, so level14 never appears and the version stays 2.
        Zip(Path.Combine(served, "levels_2.zip"), "level14.json", "{}");
        Cmd("call FileFromS3DonwLoader OnVersionCheck 2");
        Cmd("call FileFromS3DonwLoader OnVersionCheck 3");
        Wait(0.2f);
        Assert.False(File.Exists(Path.Combine(unpacked, "level14.json")));
        Assert.Equal("2", FileFromS3DonwLoader.Instance.GetVersion());
    }

    static void Zip(string path, string entry, string text)
    {
        // A scratch folder next to the archive is cleared first so that old entries are not packed
        // again; the old archive is deleted because CreateFromDirectory throws when the
        // destination exists.
        string folder = path + ".d";
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, entry), text);
        File.Delete(path);
        ZipFile.CreateFromDirectory(folder, path);
    }

    [Fact]
    public void DailySpinFollowsServerTimeAndALongAbsenceLowersTheLimitScore()
    {
        Player.Reset(Dir);
        // A last connection four days back, set before the boot that reads it.
        ObscuredPrefs.SetString(TimeManager.keyConnectTime, DateTime.UtcNow.AddDays(-4).ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture));
        Boot();
        // No spin is allowed before the server's time has arrived; once it has, the long absence
        // has set limitScore to -100.
        Assert.False(TimeManager.Instance.CanDailyBonusSpin());
        Assert.True(Until(() => CognitoManager.Instance.IsSyncDone && TimeManager.Instance.IsServerTimeSet));
        Assert.Equal("-100", ObscuredPrefs.GetString("limitScore"));
        Assert.True(TimeManager.Instance.CanDailyBonusSpin());

        TimeManager.Instance.SetDailyBonusGetTime();
        Assert.False(TimeManager.Instance.CanDailyBonusSpin());
        // A spin taken one day and one minute ago allows a new one, but not while offline.
        ObscuredPrefs.SetString(TimeManager.keyDailyBonusTime, DateTime.UtcNow.AddDays(-1).AddMinutes(-1).ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture));
        Assert.True(TimeManager.Instance.CanDailyBonusSpin());
        Player.Online = false;
        Assert.False(TimeManager.Instance.CanDailyBonusSpin());

        // A device calendar other than the Gregorian one reads the server's stamps all the same.
        Player.Online = true;
        // The default calendar of ar-SA is the Um Al Qura one; the finally block puts the
        // invariant culture back for the tests that follow.
        CultureInfo.CurrentCulture = new CultureInfo("ar-SA");
        try
        {
            TimeManager.Instance.OnGetServerTimeAsync(DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture));
            Assert.True(TimeManager.Instance.CanDailyBonusSpin());
        }
        finally { CultureInfo.CurrentCulture = CultureInfo.InvariantCulture; }
    }
}
