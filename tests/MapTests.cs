// The stage map: levels, play window, hearts and jewel shops, advancing after a win, achievements and settings.
using System.Reflection;
using Host;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Tests for the stage map. Each test passes its set-up steps as a lambda to MapAfter and checks
/// the SelectController it returns. It then drives the map with host commands (click, call, key)
/// and checks the UI objects, saved values and open windows.
/// </summary>
public class MapTests : PlayerDataTest
{
    /// <summary>
    /// The path, such as "star/star2/active", is relative to the object found by name through
    /// Commands.FindObject. That root must be in the current scene, since its transform is read
    /// directly.
    /// </summary>
    static GameObject At(string root, string path) => Ui.Go(Go(root).transform, path);
    /// <summary>
    /// Only for legacy Text labels; TextMeshPro labels such as txtProcess are read with
    /// Ui.Get&lt;TextMeshProUGUI&gt; instead.
    /// </summary>
    static string TextAt(string root, string path) => At(root, path).GetComponent<Text>().text;
    /// <summary>
    /// Positions within one world unit count as the same spot, e.g. cursor at (0,0,0) and button at
    /// (0.5,0,0) give 0.5 &lt; 1. This is how the cursor is matched to a level button.
    /// </summary>
    static bool Near(GameObject a, GameObject b) => Vector3.Distance(a.transform.position, b.transform.position) < 1;

    [Fact]
    public void MapShowsLevelsStarsOpenedLevelsCursorHeartsJewelsAndBadge()
    {
        SelectController map = MapAfter(() =>
        {
            Cm.SaveCurrentStage(1, Stage(700, 2));
            Cm.bStageMove = false;
            Cm.SetHearts(4);
            Cm.SetJewels(23);
            Am.RegisterEventAdd("red", 50);
        });
        // Buttons are named with three-digit numbers (the D3 format ToLevel also uses), while the
        // label shows the plain number.
        Assert.Equal("7", TextAt("level007", "btn/txt"));
        Assert.True(At("level001", "star/star2/active").activeSelf);
        Assert.False(At("level001", "star/star3/active").activeSelf);
        // Only the level after the saved one is open: level002 is active and level003 stays
        // locked.
        Assert.True(At("level002", "btn/active").activeSelf);
        Assert.False(At("level003", "btn/active").activeSelf);
        // Clicking the locked level opens no window and leaves the cursor on level002.
        Cmd("click level003");
        Assert.Null(WindowManager.Instance.GetOpenWindow());
        Assert.True(Near(map.objCursorPoint, Go("level002")));
        // With fewer than full hearts the life timer counts down from OneLifeChargeTime. The label
        // is minutes:seconds of what is left, e.g. 1798.4 gives 1798/60 = 29 and 1798%60 = 58, so
        // "29:58".
        Wait(2);
        float timer = Singleton<TimeManager>.Instance.GetLifeTimer();
        Assert.True(timer < TimeManager.OneLifeChargeTime);
        Assert.Equal(((int)timer / 60).ToString("D2") + ":" + ((int)timer % 60).ToString("D2"), map.heartTimeObj.text);
        Assert.Equal("4", map.heartCountObj.text);
        Assert.Equal("23", map.txtJewels.text);
        // Fifty popped reds reach the first red grade (see the achievements test), so the badge
        // shows.
        Assert.True(map.objAchievementsNoti.activeSelf);
    }

    [Fact]
    public void OpenedLevelShowsItsMissionsAndBestStarsAndPlayLoadsTheGameUnlessNoHearts()
    {
        SelectController map = MapAfter(() =>
        {
            Cm.SaveCurrentStage(1, Stage(900, 3));
            Cm.SaveCurrentStage(2, Stage(600, 2));
            Cm.bStageMove = false;
        });
        // With no hearts, clicking an open level opens the heart-charge window instead of the play
        // window, and the start stage stays at 1.
        Cm.SetHearts(0);
        Cmd("click level002");
        Assert.Same(map.objWindowChargeHeart, WindowManager.Instance.GetOpenWindow());
        Assert.Equal(1, Cm.GetStartStage());
        CloseWindows();

        Cm.SetHearts(5);
        Cmd("click level002");
        Assert.Same(map.objWindowPlay, WindowManager.Instance.GetOpenWindow());
        // The play window shows level 2's number, one mission of 10 oranges and no second mission.
        Assert.Equal("2", TextAt("window_play", "imgStageNumber"));
        Assert.Equal("mission_orange", At("window_play", "missions/mission1/item").GetComponent<Image>().sprite.name);
        Assert.Equal("10", TextAt("window_play", "missions/mission1/count"));
        Assert.False(At("window_play", "missions/mission2").activeSelf);
        // ConvertAll maps each star to activeSelf so the whole row is compared at once; two of
        // three match the two stars saved for level 2.
        Assert.Equal(new[] { true, true, false }, System.Array.ConvertAll(map.play_stars, s => s.activeSelf));
        Cmd("call SelectController OnMenuClicked play_bnt_play");
        Assert.True(Until(() => Find<GamePlay>() != null && GamePlay.Instance.currentState == GameState.Playing));
        // currentLevel 2 confirms the clicked level was carried into the game scene.
        Assert.Equal(2, GamePlay.Instance.currentLevel);
    }

    [Fact]
    public void BuyingHeartsSpendsJewelsAndWithTooFewOpensTheJewelShop()
    {
        // Four hearts keeps the life timer running, so the reset to a full timer below can be
        // seen.
        SelectController map = MapAfter(() => Cm.SetHearts(4));
        CloseWindows();
        Wait(2);
        Assert.True(Singleton<TimeManager>.Instance.GetLifeTimer() < TimeManager.OneLifeChargeTime);
        // heart_1 tops hearts up from 4 to 5 and takes jewels from 10 to 7. It also restarts the
        // timer at OneLifeChargeTime, which the label shows as "30:00".
        Cmd("call SelectController BuyHearts heart_1");
        Assert.Equal(5, Cm.GetHearts());
        Assert.Equal(7, Cm.GetJewels());
        Assert.Equal(TimeManager.OneLifeChargeTime, Singleton<TimeManager>.Instance.GetLifeTimer());
        Assert.Equal("30:00", map.heartTimeObj.text);
        Assert.Equal("5", map.heartCountObj.text);
        Assert.Equal("7", map.txtJewels.text);

        Cm.SetHearts(2);
        // With 7 jewels, heart_5 opens the jewel shop without the loading window and spends
        // nothing.
        Cmd("call SelectController BuyHearts heart_5");
        Assert.Same(map.objWindowJewelShop, WindowManager.Instance.GetOpenWindow());
        Assert.False(map.objWindowLoading.activeSelf);
        Assert.Equal(2, Cm.GetHearts());
        Assert.Equal(7, Cm.GetJewels());
    }

    [Fact]
    public void StorePurchasesGrantOnlyWhenPaidAndCloseTheLoadingWindow()
    {
        SelectController map = MapAfter(() => { });
        // The loading window shows at once and must close within 60 frames. An unpaid request is
        // still recorded but grants nothing: jewels stay at 10, no canes, and the starter-pack
        // button remains.
        Cmd("call SelectController BuyItem start_pack");
        Assert.True(map.objWindowLoading.activeSelf);
        Assert.True(Until(() => !map.objWindowLoading.activeSelf, 1));
        Assert.Equal(new[] { "start_pack" }, UnityPurchasing.PurchaseRequests);
        Assert.Equal(10, Cm.GetJewels());
        Assert.Equal(0, Cm.GetItemCount(CognitoManager.key_item_cane));
        Assert.False(Cm.GetIsStartPackPurchased());
        Assert.True(map.bntStarterPack.activeSelf);
        // Once paid, start_pack takes jewels from 10 to 60, gives 3 canes and hides the
        // starter-pack button.
        UnityPurchasing.TestPaysNextPurchase = true;
        Cmd("call SelectController BuyItem start_pack");
        Assert.True(Until(() => !map.objWindowLoading.activeSelf, 1));
        Assert.Equal(60, Cm.GetJewels());
        Assert.Equal(3, Cm.GetItemCount(CognitoManager.key_item_cane));
        Assert.False(map.bntStarterPack.activeSelf);

        Wait(0.5f);
        CloseWindows();
        Cmd("click level001");
        Cmd("call SelectController OnMenuClicked play_bnt_play");
        Assert.True(Until(() => Find<GamePlay>() != null && GamePlay.Instance.currentState == GameState.Playing));
        UIManager ui = Find<UIManager>();
        // A purchase from the game scene goes through the same store and is recorded as the third
        // request. The jewel count still stays at 60.
        Cmd("call UIManager BuyJewels silver_pack");
        Assert.True(ui.objWindowLoading.activeSelf);
        Assert.True(Until(() => !ui.objWindowLoading.activeSelf, 1));
        Assert.Equal(new[] { "start_pack", "start_pack", "silver_pack" }, UnityPurchasing.PurchaseRequests);
        Assert.Equal(60, Cm.GetJewels());
    }

    [Fact]
    public void WinningTheNewestLevelMovesTheCursorOnOpensItsPlayWindowAndAsksForARatingAtLevelTen()
    {
        // A fresh app run: the rate-us window shows once per run.
        typeof(SelectController).GetField("bRateus", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        // Levels 1 to 9 are saved and the start stage is 9. After 1.5 seconds the cursor is
        // expected on level010, bStageMove false and the start stage 10.
        SelectController map = MapAfter(() =>
        {
            for (int level = 1; level <= 9; level++)
                Cm.SaveCurrentStage(level, Stage(100, 1));
            Cm.SetStartStage(9);
        });
        Wait(1.5f);
        Assert.True(Near(map.objCursorPoint, Go("level010")));
        Assert.False(Cm.bStageMove);
        Assert.Equal(10, Cm.GetStartStage());
        // At level ten the rate-us window comes first. The play window for level 10 is expected
        // only after it closes and half a second passes.
        Assert.Same(map.objWindowRateus, WindowManager.Instance.GetOpenWindow());
        WindowManager.Instance.CloseWindow();
        Wait(0.5f);
        Assert.Same(map.objWindowPlay, WindowManager.Instance.GetOpenWindow());
        Assert.Equal("10", TextAt("window_play", "imgStageNumber"));
    }

    [Fact]
    public void PoppedRedJelliesReachAGradeWhoseJewelsAreClaimedOnce()
    {
        SelectController map = MapAfter(() =>
        {
            // The two events add up, 30 + 20 = 50 reds. That is 50/200 on the slider, 0.25, and
            // enough to light the first grade star.
            Am.RegisterEventAdd("red", 30);
            Am.RegisterEventAdd("red", 20);
        });
        Assert.True(map.objAchievementsNoti.activeSelf);
        CloseWindows();
        Cmd("click bnt_achievements");
        GameObject red = At("window_achievements", "scrollrect/contents/red");
        Assert.True(Ui.Go(red.transform, "bnt_claim").activeSelf);
        Assert.Equal(0.25f, Ui.Get<Slider>(red.transform, "Slider").value);
        Assert.Equal("50/200", Ui.Get<TextMeshProUGUI>(red.transform, "txtProcess").text);
        Assert.True(Ui.Go(red.transform, "stars/star1/enabled").activeSelf);
        Assert.False(Ui.Go(red.transform, "stars/star2/enabled").activeSelf);

        // Claiming twice adds jewels only once: 10 + 5 = 15. The claim button then hides and the
        // saved record for red changes to [50,1,1].
        Cmd("call SelectController ClaimAchievements red");
        Cmd("call SelectController ClaimAchievements red");
        Assert.Equal(15, Cm.GetJewels());
        Assert.False(Ui.Go(red.transform, "bnt_claim").activeSelf);
        Assert.Contains("\"red\":[50,1,1]", PlayerPrefs.GetString("achievements"));
        CloseWindows();
        // With nothing left to claim, the map badge goes off once the window closes.
        Assert.False(map.objAchievementsNoti.activeSelf);
    }

    [Fact]
    public void SettingsFlipFlagsAndOverlaysKeepThemAfterARestartAndEscapeClosesTheMenu()
    {
        MapAfter(() => { });
        CloseWindows();
        SettingManager menu = SettingManager.Instance;
        Cmd("call SettingManager ToggleMenu");
        Assert.True(menu.IsOpen);
        Assert.True(menu.objAlpha.activeSelf);
        // Escape closes the open menu and its backdrop but stays in the StageSelect scene.
        Cmd("key Escape");
        Wait(1);
        Assert.False(menu.IsOpen);
        Assert.False(menu.objAlpha.activeSelf);
        Assert.Equal("StageSelect", Scene());

        Cmd("call SettingManager ToggleBGSound");
        Cmd("call SettingManager ToggleEffectSound");
        Cmd("call SettingManager ToggleNotification");
        Assert.False(Singleton<SoundEffect>.Instance.bBgSound);
        Assert.False(Singleton<SoundEffect>.Instance.bEffectSound);
        Assert.True(menu.objMenuBGDisable.activeSelf && menu.objMenuEffectDisable.activeSelf && menu.objMenuNotiDisable.activeSelf);
        Cm.SetHearts(3);
        // With notifications toggled off, asking for a life notification schedules nothing.
        Singleton<TimeManager>.Instance.SetLifeNotification(3);
        Assert.Empty(UTNotifications.Manager.Instance.Scheduled);

        // After a restart through the title, all three settings are read back as they were left.
        ToReadyTitle();
        menu = SettingManager.Instance;
        Assert.False(Singleton<SoundEffect>.Instance.bBgSound);
        Assert.False(Singleton<SoundEffect>.Instance.bEffectSound);
        Assert.True(menu.objMenuBGDisable.activeSelf && menu.objMenuEffectDisable.activeSelf && menu.objMenuNotiDisable.activeSelf);
    }
}
