// Playing a level from the host: swaps, hints, reshuffle, combos, win, loss, boosters, the map-editor auto test, the FPS label.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Tests that play a level through host commands such as drag, tap, key and call. They set pieces
/// on the board, run frames with Wait and Until, and check GamePlay state, UI windows and saved
/// values.
/// </summary>
public class PlayTests : LevelTest
{
    /// <summary>
    /// Walks the path one name at a time through FindChild, so a missing name makes the next step
    /// throw. It reads a legacy Text if one is present and otherwise a TextMeshProUGUI.
    /// </summary>
    static string Text(GameObject window, string path)
    {
        Transform t = window.transform;
        foreach (string name in path.Split('/')) t = t.FindChild(name);
        Text text = t.GetComponent<Text>();
        return text != null ? text.text : t.GetComponent<TMPro.TextMeshProUGUI>().text;
    }

    /// <summary>
    /// Reads activeSelf, so a child hidden only by an inactive parent still counts as active.
    /// </summary>
    static bool Active(GameObject window, string child) { return window.transform.FindChild(child).gameObject.activeSelf; }

    // Plays the last move with a match that leaves the missions unmet.
    static void LoseLastMove()
    {
        // One move left makes the next match the last one. The fail window must then show within
        // 120 frames.
        Ui.SetLimitMoveText(1);
        MatchTurn();
        Assert.True(Until(() => Ui.objWindowFail.activeSelf, 2));
    }

    [Fact]
    public void TheGoalShowsFirstThenAMatchScoresCountsRefillsAndCostsAMoveWhileNoMatchSwapsBack()
    {
        // Not waiting for play lets the goal window be read before it closes; its goal of 8
        // matches the "3/8" label later.
        Play(1, untilPlaying: false);
        Assert.Equal("8", Text(Ui.objWindowGoal, "Mission_goal(Clone)/point"));
        Assert.True(Until(() => Gp.currentState == GameState.Playing));
        Assert.False(Ui.objWindowGoal.activeSelf);

        Base();
        Put(R, 4, 1);
        var run = new[] { Sq(4, 0).GetItem(), Sq(4, 1).GetItem(), Sq(5, 2).GetItem() };
        // Dragging (5,2) down lands it on (4,2) and finishes a run with (4,0) and (4,1). The score
        // is the three-piece bonus plus three normal scores.
        Cmd("drag 5 2 down");
        Assert.True(Until(() => Sq(4, 0).GetItem() == null, 2));
        Assert.Equal(Gp.bonusScore3Puzzle + 3 * Gp.normalScore, Score);
        Assert.Equal("3/8", Gp.missionManager.GetMission(MissionType.red).mAmount.text);
        Wait(3);
        Assert.All(run, i => Assert.True(Gone(i)));
        // Sixty-four pieces means every cleared square was refilled, and the move count drops from
        // 25 to 24.
        Assert.Equal(64, Pieces().Count);
        Assert.Equal("24", Ui.txtLimitAmount.text);

        Base();
        Item left = Sq(3, 3).GetItem(), right = Sq(3, 4).GetItem();
        // A swap that makes no match is shown at once, is undone within a second and costs no
        // move.
        Cmd("drag 3 3 right");
        Assert.Same(left, Sq(3, 4).GetItem());
        Wait(1);
        Assert.Same(left, Sq(3, 3).GetItem());
        Assert.Same(right, Sq(3, 4).GetItem());
        Assert.Equal(24, Gp.LimitMoves);
    }

    [Fact]
    public void IdlePiecesGetTheHintAfterTheIdleTimeAndFourPiecesAQuarterMove()
    {
        Play(1);
        Func<int> hinted = () => Pieces().Count(i => i.GetItemObject().anim.Parameters.Any(p => p.Key == "hint"));
        // No piece has the hint animation half a second before timeMaxHintNextMove; half a second
        // after, at least three do.
        Wait(Gp.timeMaxHintNextMove - 0.5f);
        Assert.Equal(0, hinted());
        Wait(1);
        Assert.True(hinted() >= 3);

        // The idle round picks four squares in each quarter and waits a second for each.
        Assert.True(Until(() => Gp.timeRandomMove > Gp.timeOutRandomMove, 10));
        // Four quarters times four squares times one second each gives the 16 seconds past
        // timeOutRandomMove.
        Assert.Equal(Gp.timeOutRandomMove + 16, Gp.timeRandomMove);
    }

    [Fact]
    public void ABoardWithoutMovesReshufflesUnderTheNoMatchBanner()
    {
        Play(1);
        Base();
        // The board is checked to have no moves before the hint search is asked to find one.
        Assert.Empty(Map.Instance.FindNextMove(true));
        List<Item> before = Pieces();
        Gp.FindHintItems(false);
        Assert.True(Ui.imgNoMatchMore.activeSelf);
        Assert.True(Until(() => !Ui.imgNoMatchMore.activeSelf, 2));
        Wait(2);
        // The order changes, but sorting both lists by hash code shows the same Item objects
        // remain, so pieces are moved rather than replaced.
        Assert.NotEqual(before, Pieces());
        Assert.Equal(before.OrderBy(i => i.GetHashCode()), Pieces().OrderBy(i => i.GetHashCode()));
    }

    [Fact]
    public void ThreeCascadesShowTheComboBanner()
    {
        Play(1);
        Base();
        // Blue run on row 1, then violets stacked in column 0, then oranges on row 0: three removals in a row.
        Put(ItemType.blue, 1, 0, 1, 1, 2, 2);
        Put(V, 0, 0, 2, 0, 3, 0);
        Put(ItemType.orange, 0, 1, 0, 2, 4, 0, 6, 0, 7, 0);
        Cmd("drag 2 2 down");
        Assert.True(Until(() => Gp.objCombo.activeSelf, 8));
        // Three removals in a row must reach at least the Great combo state.
        Assert.True(Gp.objCombo.GetComponent<Animator>().GetInteger("State") >= (int)ComboType.Great);
    }

    [Fact]
    public void WinningWithMovesLeftRunsTheBonusThenShowsAndSavesTheResult()
    {
        Play(1);
        int hearts = Save.GetHearts();
        Base();
        // Five reds in a row take every red on the board, more than the mission's 8.
        Put(R, 0, 1, 0, 3);
        Cmd("drag 1 2 down");
        // With moves left, the bonus window appears before the result and uses up every move, so
        // the label reads "0".
        Assert.True(Until(() => Ui.objWindowHappytime.activeSelf, 60));
        Assert.True(Until(() => Ui.objWindowSuccess.activeSelf, 120));
        Assert.Equal("0", Ui.txtLimitAmount.text);
        Wait(3.5f);
        // Stars are the score percent divided by 100, e.g. 250% gives 2 stars and lights star1 and
        // star2.
        int stars = Gp.GetScorePercent() / 100;
        Assert.Equal(Score.ToString("N0"), Text(Ui.objWindowSuccess, "txt_score"));
        Assert.Equal("1", Text(Ui.objWindowSuccess, "txt_stage"));
        Assert.Equal(Gp.GetScorePercent() + "%", Text(Ui.objWindowSuccess, "txt_percent"));
        for (int i = 0; i < 3; i++)
            Assert.Equal(i < stars, Active(Ui.objWindowSuccess, "stars/star" + (i + 1)));
        // Level 1 is saved at index 0 with the shown score and stars. The win also adds a heart
        // and counts the stars toward the stars achievement.
        Assert.Equal(new[] { Score, stars }, new[] { Save.GetStageInfo(0).score, Save.GetStageInfo(0).star });
        Assert.Equal(hearts + 1, Save.GetHearts());
        Assert.Equal(stars, Singleton<AchievementsManager>.Instance.GetAchievementKeeper(AchievementType.stars).count);

        Cmd("call GamePlay Clicked success_bnt_next");
        Assert.True(Until(() => Find<SelectController>() != null));
    }

    [Fact]
    public void WinningOnTheLastMoveSkipsTheBonusAndReplayStartsAgainForAHeart()
    {
        Play(1);
        Ui.SetLimitMoveText(1);
        Base();
        Put(R, 0, 1, 0, 3);
        Cmd("drag 1 2 down");
        bool bonus = false;
        // The |= keeps bonus true once the bonus window was seen in any frame, even if it closed
        // before the result showed.
        Assert.True(Until(() => (bonus |= Ui.objWindowHappytime.activeSelf) || Ui.objWindowSuccess.activeSelf, 60));
        Assert.False(bonus);

        int hearts = Save.GetHearts();
        // Replay takes a heart and restarts level 1 with 25 moves and the red mission at 0/8.
        Cmd("call GamePlay Clicked success_bnt_replay");
        Assert.True(Until(() => Ui.objWindowGoal.activeSelf));
        Assert.Equal(hearts - 1, Save.GetHearts());
        Assert.Equal("25", Ui.txtLimitAmount.text);
        Assert.Equal("0/8", Gp.missionManager.GetMission(MissionType.red).mAmount.text);
    }

    [Fact]
    public void OutOfMovesTheFailWindowShowsWhatIsLeftAndFiveMoreMovesCostJewels()
    {
        Play(1);
        LoseLastMove();
        // The fail window lists the unmet mission with its cross. The end-game button stays
        // hidden, as it is only for a game ended from the end window.
        Assert.Equal("8", Text(Ui.objWindowFail, "Mission_fail(Clone)/point"));
        Assert.True(Active(Ui.objWindowFail, "Mission_fail(Clone)/top_check_x"));
        Assert.False(Active(Ui.objWindowFail, "fail_bnt_endgame"));

        // With 5 jewels, five more moves open the jewel shop. Closing the shop goes back to the
        // fail window with nothing spent and no moves added.
        Save.SetJewels(5);
        Cmd("click fail_bnt_move5");
        Assert.True(Until(() => Ui.objWindowJewelShop.activeSelf, 1));
        WindowManager.Instance.CloseWindow();
        Assert.True(Until(() => Ui.objWindowFail.activeSelf, 1));
        Assert.Equal(new[] { 0, 5 }, new[] { Gp.LimitMoves, Save.GetJewels() });

        // With 10 jewels the purchase costs 9, leaving 1, and play resumes with 5 moves.
        Save.SetJewels(10);
        Cmd("click fail_bnt_move5");
        Wait(1);
        Assert.False(Ui.objWindowFail.activeSelf);
        Assert.Equal(GameState.Playing, Gp.currentState);
        Assert.Equal("5", Ui.txtLimitAmount.text);
        Assert.Equal(1, Save.GetJewels());
    }

    [Fact]
    public void RetryCostsAHeartAndWithNoHeartsLeftGoesBackToTheMap()
    {
        Play(1);
        LoseLastMove();
        int hearts = Save.GetHearts();
        // Retry takes a heart and restarts with 25 moves.
        Cmd("click fail_bnt_retry");
        Assert.True(Until(() => Ui.objWindowGoal.activeSelf));
        Assert.Equal(hearts - 1, Save.GetHearts());
        Assert.Equal(25, Gp.LimitMoves);
        Assert.True(Until(() => Gp.currentState == GameState.Playing));

        // With no hearts, retry leaves for the map instead.
        Save.SetHearts(0);
        LoseLastMove();
        Cmd("click fail_bnt_retry");
        Assert.True(Until(() => Find<SelectController>() != null));
    }

    [Fact]
    public void EscapeOpensTheEndWindowWhoseExitEndsTheGameToTheMap()
    {
        Play(1);
        Cmd("key Escape");
        Assert.True(Until(() => Ui.objWindowEnd.activeSelf, 1));
        // Exiting from the end window shows the fail window with the end-game button instead of
        // retry, and that button returns to the map.
        Cmd("click exit_bnt_exit");
        Assert.True(Until(() => Ui.objWindowFail.activeSelf, 2));
        Assert.True(Active(Ui.objWindowFail, "fail_bnt_endgame"));
        Assert.False(Active(Ui.objWindowFail, "fail_bnt_retry"));
        Cmd("click fail_bnt_endgame");
        Assert.True(Until(() => Find<SelectController>() != null));
    }

    /// <summary>
    /// The tap must switch the game out of ItemMode within 10 seconds. The extra half second lets
    /// the board settle before the next check.
    /// </summary>
    static void UseBooster(string key, int row, int col)
    {
        Cmd("call GamePlay ItemMode " + key);
        Assert.Equal(GameState.ItemMode, Gp.currentState);
        Cmd("tap " + row + " " + col);
        Assert.True(Until(() => Gp.currentState == GameState.Playing, 10));
        Wait(0.5f);
    }

    [Fact]
    public void BoostersClearRowColourAndBlockOrAddPointsAndCountDown()
    {
        Play(7);
        // One of each booster makes every booster button usable.
        foreach (string key in GameScene.Boosters) Save.SetItems(key, 1);
        Assert.All(Gp.bntItems, b => Assert.True(b.interactable));

        Base();
        List<Item> row = Pieces().Where(i => i.Row == 6).ToList();
        // The spoon clears every piece in the tapped row 6.
        UseBooster("item_spoon", 6, 3);
        Assert.All(row, i => Assert.True(Gone(i)));

        Base();
        // Three pieces of one colour are placed, including the tapped (4,4); the cane clears every
        // piece of that colour.
        Put(V, 6, 0, 4, 4, 2, 6);
        List<Item> violets = Pieces().Where(i => i.itemType == V).ToList();
        UseBooster("item_cane", 4, 4);
        Assert.All(violets, i => Assert.True(Gone(i)));

        Base();
        // The pudding clears the 3×3 block around (5,3): rows 4 to 6 and columns 2 to 4, nine
        // pieces.
        List<Item> block = Pieces().Where(i => Math.Abs(i.Row - 5) <= 1 && Math.Abs(i.Col - 3) <= 1).ToList();
        UseBooster("item_pudding", 5, 3);
        Assert.All(block, i => Assert.True(Gone(i)));
        Assert.Equal(9, block.Count);

        Base();
        ItemType colour = Sq(5, 3).GetItem().itemType;
        int score = Score;
        // plus1 sets Point to 1 on each normal piece of the tapped colour and 0 on all others, and
        // leaves the score unchanged.
        UseBooster("item_plus1", 5, 3);
        Assert.All(Pieces().OfType<ItemNormal>(), i => Assert.Equal(i.itemType == colour ? 1 : 0, i.Point));
        Assert.Equal(score, Score);

        Assert.All(GameScene.Boosters, k => Assert.Equal(0, Save.GetItemCount(k)));
        // Each booster is used up, and a button with none left shows "+" in place of a count.
        Assert.Equal("+", Text(Go("item_spoon"), "count"));
    }

    [Fact]
    public void ABoosterWithNoneLeftOpensTheBuyWindowWhichBuysWithJewels()
    {
        Play(7);
        Cmd("call UIManager WindowOpen window_tutorial");
        Assert.Equal("Clears every piece in the tapped row.", Text(Ui.objWindowToturial, "item_list/spoon/description"));
        Ui.WindowClose();
        Wait(0.5f);
        // Spoon costs 6, so buying it takes jewels from 10 to 4 and gives 3 spoons.
        Cmd("call GamePlay ItemMode item_spoon");
        Assert.True(Until(() => Ui.objWindowItemBuy.activeSelf, 1));
        Assert.Equal("Spoon", Text(Ui.objWindowItemBuy, "txt_title"));
        Assert.Equal("Clears every piece in the tapped row.", Text(Ui.objWindowItemBuy, "txt_description"));
        Assert.Equal("6", Text(Ui.objWindowItemBuy, "bnt_buy/price"));
        Cmd("call UIManager BuyItem");
        Assert.True(Until(() => !Ui.objWindowItemBuy.activeSelf, 1));
        Assert.Equal(new[] { 3, 4 }, new[] { Save.GetItemCount("item_spoon"), Save.GetJewels() });
        Assert.Equal("3", Text(Go("item_spoon"), "count"));

        Wait(0.5f);
        Cmd("call GamePlay ItemMode item_cane");
        Assert.True(Until(() => Ui.objWindowItemBuy.activeSelf, 1));
        // With 4 jewels left, buying the cane opens the jewel shop and changes nothing.
        Cmd("call UIManager BuyItem");
        Assert.True(Until(() => Ui.objWindowJewelShop.activeSelf, 1));
        Assert.Equal(new[] { 0, 4 }, new[] { Save.GetItemCount("item_cane"), Save.GetJewels() });
    }

    [Fact]
    public void TheMapEditorAutoTestPlaysTheRunsThenShowsRunsWinsAndPercent()
    {
        Play(1);
        Cmd("set GamePlay.isMEMode true");
        // Level 1 is run three times by the auto test. The percent uses integer division, e.g. 2
        // wins give 200/3 = 66.
        Cmd("call GamePlay StartLevel 1 3");
        Assert.True(Until(() => Ui.objWindowMETestResult.activeSelf, 300));
        Assert.Equal("TestCount : 3", Gp.txtMETestCount.text);
        int wins = int.Parse(Gp.txtMEWinCount.text.Substring("WinCount : ".Length));
        Assert.InRange(wins, 0, 3);
        Assert.StartsWith("Percent : " + wins * 100 / 3 + "%", Gp.txtMEPercent.text);
        // isMEMode is static, so it is turned off again after the test.
        Cmd("set GamePlay.isMEMode false");
    }

    [Fact]
    public void TheGameSceneShowsFrameTimeAndFps()
    {
        Play(1);
        Wait(1);
        // One frame at 60 fps is 1000/60 ≈ 16.7 ms; the pattern allows a dot or a comma as the
        // decimal mark.
        Assert.Matches(@"^16[.,]7 ms \(60 fps\)$", GUI.LastLabel);
    }
}
