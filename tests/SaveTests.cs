// Boot, title, loading screen and the cloud save: records, identities and sync counts against the server stand-in.
using System;
using System.IO;
using System.Text.Json.Nodes;
using Backend;
using Facebook.Unity;
using Host;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Xunit;

/// <summary>
/// Base for the save tests: shortcuts to the CognitoManager and AchievementsManager singletons, a
/// blocking sync, and steps that boot to a settled title or go on from it to the stage map.
/// </summary>
public abstract class PlayerDataTest : GameTest
{
    protected static CognitoManager Cm => Singleton<CognitoManager>.Instance;
    protected static AchievementsManager Am => Singleton<AchievementsManager>.Instance;
    protected static string Scene() => SceneManager.GetActiveScene().name;

    /// <summary>
    /// Starts a sync and holds the test until IsSyncDone is true again, so the next step sees the
    /// synced state; a sync that never ends fails the assert here.
    /// </summary>
    protected static void Sync()
    {
        Cm.StartSynctoCognito();
        Assert.True(Until(() => Cm.IsSyncDone));
    }

    protected static CognitoManager.StageData Stage(int score, int star) => new CognitoManager.StageData { score = score, star = star };

    /// <summary>The identity's dataset on the server stand-in (SyncCount, Records).</summary>
    protected static JsonNode ServerData(string identity) => Db()["Identities"][identity]["UserInfo"];

    /// <summary>Boots to the title and waits until its start-up (boot sync, version check) is over.</summary>
    protected void ToReadyTitle()
    {
        ToTitle();
        ReadyTitle();
    }

    protected static TitleController ReadyTitle()
    {
        // Waits for three things together: the title object, the end of the boot sync and the end
        // of the version check. It then waits 0.2 seconds more before asserting that the title's
        // loading window is closed.
        Assert.True(Until(() => Find<TitleController>() != null && Cm.IsSyncDone && Singleton<JalsaVia>.Instance.IsGetVersionDone));
        Wait(0.2f);
        Assert.False(Find<TitleController>().objWindowLoading.activeSelf);
        return Find<TitleController>();
    }

    protected static SelectController StartedMap()
    {
        // Waits for the map controller, then lets one more second play before handing it back.
        Assert.True(Until(() => Find<SelectController>() != null));
        Wait(1);
        return Find<SelectController>();
    }

    /// <summary>Boots to the title, lets setup change the save, then plays as guest up to the stage map.</summary>
    protected SelectController MapAfter(Action setup)
    {
        ToReadyTitle();
        // setup runs only after the title is ready and before StartStageSelect, so its changes are
        // in the save when the map's sync starts.
        setup();
        Cmd("call TitleController StartStageSelect");
        return StartedMap();
    }
}

public class SaveTests : PlayerDataTest
{
    [Fact]
    public void BootStartsTheServicesSignsBackInToFacebookAndLoadsTheTitle()
    {
        Boot();
        UnityPurchasing.TestGrantReceipt("pack_unlimited_hearts");
        Assert.True(Until(() => Scene() == "Title" && Cm.IsSyncDone));
        Assert.True(FB.IsInitialized);
        Assert.True(Social.localUser.authenticated);
        Assert.NotEqual("", Cm.GetUserID());
        Assert.True(UTNotifications.Manager.Instance.Initialized);
        Assert.True(Singleton<RiverPurchaseManager>.Instance.IsPurchaedNonComsumable());
        Assert.False(FB.IsLoggedIn);

        // Second half: a Facebook login changes the identity, then hearts and the heart timer are
        // set, and a second Boot must sign back in to the same identity.
        Cmd("call TitleController FBLogin");
        Assert.True(Until(() => Cm.IsSyncDone));
        string facebookId = Cm.GetUserID();
        Cm.SetHearts(4);
        // 600 seconds are left on the heart timer; reading 580 to 600 after the reboot shows it
        // was kept, with at most 20 seconds gone, rather than reset.
        PlayerPrefs.SetFloat(TimeManager.keyLifeTime, 600);
        Boot();
        Assert.True(Until(() => Scene() == "Title" && Cm.IsSyncDone));
        Assert.True(FB.IsLoggedIn);
        Assert.Equal(facebookId, Cm.GetUserID());
        Assert.InRange(Singleton<TimeManager>.Instance.GetLifeTimer(), 580, 600);
    }

    [Fact]
    public void BootGoesOnToTheTitleWhenFacebookFailsToInitialise()
    {
        Player.Reset(Dir);
        // Set after the reset and before Player.Start, so the very first Facebook init fails; the
        // title must still be reached and its boot sync must still end.
        FB.TestFailsInit = true;
        Scenes.Register();
        Player.Start(0);
        Assert.True(Until(() => Scene() == "Title" && Cm.IsSyncDone));
        Assert.False(FB.IsInitialized);
    }

    [Fact]
    public void BootWithTheUnlimitedPackOwnedGivesUnlimitedHearts()
    {
        Boot();
        UnityPurchasing.TestGrantReceipt("pack_unlimited_hearts");
        ReadyTitle();
        // -1 is how GetHearts reports unlimited hearts.
        Assert.Equal(-1, Cm.GetHearts());
    }

    [Fact]
    public void TitleEscapeOpensTheExitWindowWhoseExitQuits()
    {
        ToReadyTitle();
        Cmd("key Escape");
        Assert.True(Find<TitleController>().objWindowExit.activeSelf);
        Cmd("click bnt_exit");
        Assert.True(Player.QuitRequested);
    }

    [Fact]
    public void PlayingAsGuestSyncsAndLoadsTheMapThroughTheLoadingScreen()
    {
        ToReadyTitle();
        string guest = Cm.GetUserID();
        Cmd("call TitleController StartStageSelect");
        // False straight after the call: StartStageSelect itself starts a sync, and the loading
        // scene holds the map until that sync ends.
        Assert.False(Cm.IsSyncDone);
        Assert.True(Until(() => Scene() == "Loading"));
        Assert.True(Until(() => Find<SelectController>() != null));
        Assert.True(Cm.IsSyncDone);
        // A SyncCount of 2 counts the boot sync waited for in ToReadyTitle and this one.
        Assert.Equal(2, (long)ServerData(guest)["SyncCount"]);
    }

    [Fact]
    public void FacebookLoginSwitchesButtonsAndIdentityAndLogoutReturnsToGuest()
    {
        ToReadyTitle();
        TitleController title = Find<TitleController>();
        string guest = Cm.GetUserID();
        Assert.True(title.objPlusJewelsFB.activeSelf);
        Cmd("call TitleController FBLogin");
        Assert.True(title.bntLogout.activeSelf);
        Assert.False(title.bntGuest.activeSelf);
        // The Facebook login goes on by itself to the map, under the new identity.
        Assert.True(Until(() => Find<SelectController>() != null));
        string facebookId = Cm.GetUserID();
        Assert.NotEqual("", facebookId);
        Assert.NotEqual(guest, facebookId);

        Cmd("call SelectController GoToTitleScene");
        title = ReadyTitle();
        Cmd("call TitleController FaceBookLogout");
        // Logout starts a sync; both it and the loading window must be done before the buttons are
        // checked.
        Assert.True(Until(() => Cm.IsSyncDone && !title.objWindowLoading.activeSelf));
        Assert.False(FB.IsLoggedIn);
        Assert.True(title.bntGuest.activeSelf);
        Assert.False(title.bntLogout.activeSelf);
        Assert.False(title.objPlusJewelsFB.activeSelf);
        Assert.Equal(guest, Cm.GetUserID());
    }

    [Fact]
    public void LoadingScreenShowsATipAndHoldsTheMapUntilTheSyncEnds()
    {
        ToReadyTitle();
        // As while a sync is still waiting for the server.
        typeof(CognitoManager).GetProperty(nameof(CognitoManager.IsSyncDone)).SetValue(Cm, false);
        // The sync is marked as running, so the loading scene must stay for the 3 seconds and show
        // exactly one tip.
        LoadingScreenManager.LoadScene(LoadingScreenManager.SceneStageSelect);
        Wait(3);
        Assert.Equal("Loading", Scene());
        Assert.Single(Find<LoadingScreenManager>().objTips, tip => tip.activeSelf);
        // A real sync sets IsSyncDone again and lets the loading scene move on to the map.
        Cm.StartSynctoCognito();
        Assert.True(Until(() => Scene() == "StageSelect", 3));
    }

    [Fact]
    public void NewPlayerStartsWithFiveHeartsTenJewelsNoBoostersAndOnlyLevelOneOpen()
    {
        ToReadyTitle();
        Assert.True(Until(() => Cm.IsSyncDone));
        Assert.Equal(5, Cm.GetHearts());
        Assert.Equal(10, Cm.GetJewels());
        foreach (string booster in new[] { CognitoManager.key_item_plus1, CognitoManager.key_item_spoon, CognitoManager.key_item_cane, CognitoManager.key_item_pudding })
            Assert.Equal(0, Cm.GetItemCount(booster));
        // GetStageInfo is 0-based: index 0 is stage 1, the only one open, and play starts from
        // stage 1.
        Assert.True(Cm.GetStageInfo(0).isOpened);
        Assert.False(Cm.GetStageInfo(1).isOpened);
        Assert.Equal(1, Cm.GetInitStartStage());
    }

    [Fact]
    public void SaveCurrentStageKeepsTheBestOpensTheNextAndMovesTheMapOnce()
    {
        Boot();
        // Stage numbers here are 1-based: saving stage 1 writes index 0, opens index 1 and sets
        // bStageMove to move the map on.
        Cm.SaveCurrentStage(1, Stage(500, 2));
        Assert.True(Cm.bStageMove);
        Assert.True(Cm.GetStageInfo(1).isOpened);
        Assert.False(Cm.GetStageInfo(2).isOpened);
        // With the flag cleared by hand, a second result for the same stage must not set it again.
        // Best values are kept per field, so the score stays 500 while the stars rise from 2 to 3.
        Cm.bStageMove = false;
        Cm.SaveCurrentStage(1, Stage(300, 3));
        Assert.False(Cm.bStageMove);
        Assert.Equal(500, Cm.GetStageInfo(0).score);
        Assert.Equal(3, Cm.GetStageInfo(0).star);
        Assert.Equal(2, Cm.GetInitStartStage());
    }

    [Fact]
    public void FacebookSaveComesBackOnASecondDevice()
    {
        // Both devices share this server file, so the second boot from another folder sees what
        // the first one synced.
        Environment.SetEnvironmentVariable("BACKEND_DB", Path.Combine(Dir, "server.json"));
        ToReadyTitle();
        Cm.SetJewels(42);
        Cm.SaveCurrentStage(1, Stage(900, 2));
        // Guest progress made before the login is carried into the Facebook identity's records and
        // also kept on this device.
        Cmd("call TitleController FBLogin");
        Assert.True(Until(() => Cm.IsSyncDone));
        string facebookId = Cm.GetUserID();
        Assert.Equal("42", (string)ServerData(facebookId)["Records"]["jewels"]);
        Assert.Equal(42, Cm.GetJewels());

        // The second device starts from a fresh folder with the default 10 jewels, until the
        // Facebook login brings back the jewels, the stars and the opened stage.
        string device2 = Directory.CreateDirectory(Path.Combine(Dir, "device2")).FullName;
        Program.Boot(device2);
        ReadyTitle();
        Assert.Equal(10, Cm.GetJewels());
        Cmd("call TitleController FBLogin");
        Assert.True(Until(() => Cm.IsSyncDone));
        Assert.Equal(facebookId, Cm.GetUserID());
        Assert.Equal(42, Cm.GetJewels());
        Assert.Equal(2, Cm.GetStageInfo(0).star);
        Assert.True(Cm.GetStageInfo(1).isOpened);
    }

    [Fact]
    public void GuestAndFacebookSavesKeepTheirOwnIdentityAndSyncCount()
    {
        ToReadyTitle();
        string guest = Cm.GetUserID();
        Sync();
        Sync();
        FB.LogInWithReadPermissions(null, null);
        Cm.FacebookLoginToCognito();
        Assert.True(Until(() => Cm.IsSyncDone));
        string facebookId = Cm.GetUserID();
        Assert.NotEqual(guest, facebookId);
        Cm.SetJewels(21);
        Sync();

        FB.LogOut();
        // Jewels change after the Facebook logout but before the logout sync, so 33 goes to the
        // guest record while the Facebook record keeps its 21.
        Cm.SetJewels(33);
        Cm.FacebookLogoutToCognito();
        Assert.True(Until(() => Cm.IsSyncDone));
        Assert.Equal(guest, Cm.GetUserID());
        Assert.Equal(33, Cm.GetJewels());
        Assert.Equal("33", (string)ServerData(guest)["Records"]["jewels"]);
        Assert.Equal("21", (string)ServerData(facebookId)["Records"]["jewels"]);
        // Guest count 4: the boot sync, the two Sync calls and the logout sync. Facebook count 2:
        // the login sync and the Sync after setting 21 jewels.
        Assert.Equal(4, (long)ServerData(guest)["SyncCount"]);
        Assert.Equal(2, (long)ServerData(facebookId)["SyncCount"]);
    }

    [Fact]
    public void OfflineSyncEndsWithoutChangesAndTheMapStillLoads()
    {
        ToReadyTitle();
        Sync();
        string guest = Cm.GetUserID();
        Cm.SetJewels(7);
        // The server file is read before going offline, so the comparison below proves that the
        // sync wrote nothing.
        string server = File.ReadAllText(Server.DbPath);
        Cmd("offline");
        Cmd("call TitleController StartStageSelect");
        SelectController map = StartedMap();
        // Offline, the sync still reports done and the map loads, keeping the local 7 jewels and
        // the same guest identity.
        Assert.True(Cm.IsSyncDone);
        Assert.Equal(7, Cm.GetJewels());
        Assert.Equal(guest, Cm.GetUserID());
        Assert.Equal(server, File.ReadAllText(Server.DbPath));
        Assert.Equal("7", map.txtJewels.text);
    }

    [Fact]
    public void StarsAchievementTakesTheTotalInsteadOfAdding()
    {
        Boot();
        Am.RegisterEvent(AchievementType.stars, 20);
        // A second 20 leaves the count at 20, not 40: the stars event sets the total instead of
        // adding to it.
        Am.RegisterEvent(AchievementType.stars, 20);
        AchievementKeeper stars = Am.GetAchievementKeeper(AchievementType.stars);
        Assert.Equal(20, stars.count);
        Assert.Equal(1, stars.unlockGrade);
        // Lowering the total to 0 lowers the count but not the grade already unlocked.
        Am.RegisterEvent(AchievementType.stars, 0);
        Assert.Equal(0, stars.count);
        Assert.Equal(1, stars.unlockGrade);
    }
}
