// Board rules: matches and their kinds, level loading into board and bar, obstacles (lava, bag, ice, crocodile), special effects.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Starts levels from the map and sets known pieces on the board with the game's own classes.
public abstract class LevelTest : GameTest
{
    /// <summary>
    /// Short aliases for the two colours the tests paint with in Put calls.
    /// </summary>
    protected const ItemType R = ItemType.red, V = ItemType.violet;

    protected static GamePlay Gp { get { return GamePlay.Instance; } }
    protected static UIManager Ui { get { return UIManager.Instance; } }
    protected static CognitoManager Save { get { return Singleton<CognitoManager>.Instance; } }
    /// <summary>
    /// Points are read from the score mission's amount, so tests measure a turn's points as the
    /// difference before and after it.
    /// </summary>
    protected static int Score { get { return Gp.missionManager.GetMission(MissionType.score).amount; } }

    // Chooses the level on the map (as a level button does) and plays it; waits for play or for the goal window.
    protected void Play(int level, bool untilPlaying = true)
    {
        ToMap();
        CloseWindows();
        Cmd("click level001");
        Save.SetStartStage(level);
        Cmd("call SelectController OnMenuClicked play_bnt_play");
        // With untilPlaying false the wait stops at the goal window, before play begins; if
        // neither state is reached in time, Until's false fails the assertion.
        Assert.True(Until(() => Find<GamePlay>() != null && (untilPlaying ? Gp.currentState == GameState.Playing : Ui.objWindowGoal.activeSelf)));
    }

    protected static Square Sq(int row, int col) { return Map.Instance.GetSquare(row, col); }

    // Replaces the pieces on the given (row, col) pairs by new pieces of that type, keeping the map's colour counts; obstacles stay.
    protected static void Put(ItemType type, params int[] rowCols)
    {
        // rowCols is read in pairs, so Put(V, 4, 0, 4, 1) paints (4,0) and (4,1); the count must
        // be even or the last pair reads past the end.
        for (int i = 0; i < rowCols.Length; i += 2)
        {
            Square sq = Sq(rowCols[i], rowCols[i + 1]);
            // An obstacle square is skipped entirely, so a Put on it leaves the obstacle and adds
            // nothing.
            if (sq.GetItem() is ItemObstruction) continue;
            if (sq.GetItem() != null)
            {
                // The old piece's type is taken off the map's count before the piece is destroyed;
                // without this the removed colour would stay counted.
                Map.Instance.DecreaseCount(sq.GetItem().itemType);
                sq.GetItem().DestroyGameObject();
            }
            Map.Instance.GenItem(sq, type).SetStaySquare(sq);
        }
    }

    // Repaints the board with the level's first four colours, (col + 2 row) % 4: no run and no move.
    protected static void Base()
    {
        // Worked: (0,0) gets colour 0, (0,1) colour 1, (1,0) colour 2, (2,0) colour 0 again;
        // neighbours across differ by 1 and neighbours down by 2 (mod 4), so no touching squares
        // match. The level must list at least four colours.
        for (int r = 0; r < Map.Instance.maxRow; r++)
            for (int c = 0; c < Map.Instance.maxCol; c++)
                Put(LevelData.limitLimitKind[(c + 2 * r) % 4], r, c);
    }

    // A colour the level never drops, so pieces of it only come from the test.
    protected static ItemType Foreign
    {
        // Tries the first six ItemType values in order; if the level drops all six, First throws
        // InvalidOperationException.
        get { return Enumerable.Range(0, 6).Select(i => (ItemType)i).First(t => !LevelData.limitLimitKind.Contains(t)); }
    }

    /// <summary>
    /// The scan is row by row from (0,0), so the order is stable and tests can compare two lists of
    /// pieces directly.
    /// </summary>
    protected static List<Item> Pieces()
    {
        var list = new List<Item>();
        for (int r = 0; r < Map.Instance.maxRow; r++)
            for (int c = 0; c < Map.Instance.maxCol; c++)
                if (Sq(r, c).GetItem() != null) list.Add(Sq(r, c).GetItem());
        return list;
    }

    /// <summary>
    /// A piece counts as removed once its item object is gone.
    /// </summary>
    protected static bool Gone(Item item) { return item.GetItemObject() == null; }

    // Drags the piece with the host's command and lets the turn play out.
    protected static void Swap(int row, int col, string dir, float seconds = 3)
    {
        // In the drag command "down" lowers the row by one and "up" raises it, "left" and "right"
        // change the column: Swap(5, 2, "down") moves the piece at (5,2) to (4,2).
        Cmd("drag " + row + " " + col + " " + dir);
        Wait(seconds);
    }

    // A base board and a swap lining up three pieces of the foreign colour on row 4.
    protected static void MatchTurn()
    {
        Base();
        Put(Foreign, 4, 0, 4, 1, 5, 2);
        // The piece at (5,2) goes to (4,2) and completes (4,0), (4,1), (4,2).
        Swap(5, 2, "down");
    }
}

public class BoardTests : LevelTest
{
    // Exchanges the two squares' pieces as a swap leaves them and asks the map for the swap's matches.
    static List<Combine> SwapCombines(int row, int col, int toRow, int toCol)
    {
        // Only the two pieces' squares are exchanged; no drag or turn runs, so nothing is removed
        // until a test starts RemoveCombines itself.
        Item moved = Sq(row, col).GetItem(), other = Sq(toRow, toCol).GetItem();
        moved.SetStaySquare(Sq(toRow, toCol));
        other.SetStaySquare(Sq(row, col));
        return Map.Instance.MoveFromUserCombine(moved, other);
    }

    [Fact]
    public void ASwapLiningUpThreeMakesOneMatch3AndRemovesExactlyItsPieces()
    {
        Play(1);
        Base();
        Put(V, 4, 0, 4, 1, 5, 2);
        var run = new[] { Sq(4, 0).GetItem(), Sq(4, 1).GetItem(), Sq(5, 2).GetItem() };
        List<Combine> combines = SwapCombines(5, 2, 4, 2);
        Combine match = Assert.Single(combines);
        Assert.Equal(CombineType.match3, match.type);
        // Both sides are sorted by column so the check does not depend on the order the combine
        // lists its pieces.
        Assert.Equal(run.OrderBy(i => i.Col), match.GetItems().OrderBy(i => i.Col));
        List<Item> others = Pieces().Except(run).ToList();

        Gp.StartCoroutine(Map.Instance.RemoveCombines(combines));
        Assert.True(Until(() => Sq(4, 0).GetItem() == null, 2));
        // Once (4,0) is empty, the board must hold exactly the other pieces in their scan order:
        // only the three run squares are empty and nothing else has moved yet.
        Assert.Equal(others, Pieces());
        Wait(2);
        Assert.All(run, i => Assert.True(Gone(i)));
        // 64 is the full 8 × 8 board after the refill.
        Assert.Equal(64, Pieces().Count);
    }

    [Fact]
    public void FourInARowIsMatch4AndAnLShapeIsCross()
    {
        Play(1);
        Base();
        Put(V, 2, 0, 2, 1, 2, 3, 3, 2);
        // Moving (3,2) to (2,2) fills row 2 from column 0 to 3; either four-in-a-row kind is
        // accepted.
        Combine four = Assert.Single(SwapCombines(3, 2, 2, 2));
        Assert.Contains(four.type, new[] { CombineType.match4RL, CombineType.match4UD });
        Assert.Equal(4, four.GetItems().Count);

        // Moving (4,6) to (5,6) completes row 5 columns 4 to 6 and column 6 rows 5 to 7, five
        // pieces sharing (5,6).
        Put(V, 5, 4, 5, 5, 6, 6, 7, 6, 4, 6);
        Combine cross = Assert.Single(SwapCombines(4, 6, 5, 6));
        Assert.Equal(CombineType.cross, cross.type);
        Assert.Equal(5, cross.GetItems().Count);
    }

    [Fact]
    public void RunsAgainstTheRightAndTopEdgeAreFoundOnceByTheBoardScan()
    {
        Play(1);
        Base();
        // Row 2 columns 4 to 7 meets the right edge and column 0 rows 4 to 7 meets the top row; no
        // swap is made, the whole-board scan must find both.
        Put(V, 2, 4, 2, 5, 2, 6, 2, 7, 4, 0, 5, 0, 6, 0, 7, 0);
        int score = Score;
        Gp.StartCoroutine(Map.Instance.CheckCombine());
        Assert.True(Until(() => Sq(2, 7).GetItem() == null, 2));
        Assert.True(Until(() => Sq(2, 7).GetItem() != null && Sq(7, 0).GetItem() != null, 4));
        // Each 4-run is worth one bonus plus four normal pieces; a run counted twice would add one
        // more share.
        Assert.Equal(2 * (Gp.bonusScore4Puzzle + 4 * Gp.normalScore), Score - score);
    }

    [Fact]
    public void NewPiecesForAColumnEmptiedToTheTopStartAboveTheBoard()
    {
        Play(1);
        Base();
        // Column 2 rows 3 to 7 reaches the top row, so the whole column above row 2 is emptied.
        Put(V, 3, 2, 4, 2, 5, 2, 6, 2, 7, 2);
        List<Item> old = Pieces();
        var starts = new Dictionary<Item, float>();
        Gp.StartCoroutine(Map.Instance.CheckCombine());
        for (int frame = 0; frame < 180; frame++)
        {
            UnityStandIn.Player.Frame();
            // A new piece's local y is recorded only on the first frame it appears, so its later
            // fall does not overwrite the start.
            foreach (Item item in Pieces().Except(old).Where(i => !starts.ContainsKey(i)))
                starts[item] = item.GetItemObject().transform.localPosition.y;
        }
        Assert.True(starts.Count >= 5);
        // Row 7 is the top row, so a start above its square's y means the piece entered from above
        // the board.
        Assert.All(starts.Values, y => Assert.True(y > Sq(7, 2).Position.y));
    }

    [Fact]
    public void LevelOneBuildsItsBoardMissionBarAndBoostersFromItsFile()
    {
        Play(1);
        Assert.Equal(new[] { 25, 8, 8 }, new[] { LevelData.limitMoves, LevelData.maxCol, LevelData.maxRow });
        Assert.Equal(new[] { "score 400", "red 8" }, LevelData.requestMissions.Select(m => m.missionType + " " + m.amount));
        // All 64 squares hold normal pieces of the level's colours, so level 1 has no obstacles.
        Assert.Equal(64, Pieces().Count(i => i is ItemNormal && LevelData.limitLimitKind.Contains(i.itemType)));
        Assert.Equal("25", Ui.txtLimitAmount.text);
        Assert.Equal("1", Ui.txtStageNumber.text);
        Transform entry = Go("top_info_mission").transform.FindChild("Mission_top(Clone)");
        // The mission bar starts the red 8 mission at "0/8".
        Assert.Equal("0/8", entry.FindChild("point").GetComponent<Text>().text);
        Assert.Equal("jelly_red", entry.FindChild("item").GetComponent<Image>().sprite.name);

        Assert.True(Gp.bntItems[0].interactable);
        Assert.False(Gp.bntItems[1].interactable);
        // The first booster is open and the second is locked, its label naming the level that
        // unlocks it.
        Assert.Equal("Lv.3", Go("item_spoon").transform.FindChild("txtlocklevel").GetComponent<TMPro.TextMeshProUGUI>().text);
    }

    [Fact]
    public void HolesGetNoPieceWhenTheBoardIsBuiltOrRefilled()
    {
        Play(4);
        // Index i maps to row i / 8 and column i % 8, so i = 10 is (1,2); this assumes an 8 × 8
        // board.
        Func<IEnumerable<Square>> holes = () => Enumerable.Range(0, 64).Select(i => Sq(i / 8, i % 8)).Where(q => q.squareType == SquareType.empty);
        Assert.Equal(8, holes().Count());
        Assert.All(holes(), q => Assert.Null(q.GetItem()));
        // 64 squares less 8 holes leaves 56 pieces.
        Assert.Equal(56, Pieces().Count);

        Gp.AutoTest();
        Wait(4);
        Assert.Equal(24, Gp.LimitMoves);
        Assert.All(holes(), q => Assert.Null(q.GetItem()));
        // After one automatic move the holes are still empty and the count is back to 56, so the
        // refill skips them.
        Assert.Equal(56, Pieces().Count);
    }

    [Fact]
    public void TheLavaMissionIsTheNumberOfLavaPlaced()
    {
        Play(7);
        Assert.Equal(3, Pieces().Count(i => i.itemType == ItemType.lava));
        Assert.Equal(3, LevelData.GetMission(MissionType.lava).amount);

        // The level's array is cloned before the first lava entry is set to -1, so the level data
        // keeps its own copy unchanged.
        int[] items = (int[])LevelData.LoadItemData.Clone();
        items[Array.IndexOf(items, (int)ItemType.lava)] = -1;
        Gp.eventManager.InitComberEvent();
        Map.Instance.RemoveMap();
        Map.Instance.LoadMap(LevelData.LoadMapData, items);
        Assert.Equal(2, Pieces().Count(i => i.itemType == ItemType.lava));
        // The mission amount follows what LoadMap places: one lava fewer gives 2 instead of 3.
        Assert.Equal(2, LevelData.GetMission(MissionType.lava).amount);
    }

    [Fact]
    public void LavaSpreadsOnlyOnTurnsWithoutLavaDestroyedAndTheLevelIsWonAtZero()
    {
        Play(7);
        Mission lava = LevelData.GetMission(MissionType.lava);
        Func<int> onBoard = () => Pieces().Count(i => i.itemType == ItemType.lava);
        Base();
        Put(V, 0, 1, 1, 1, 2, 0);
        // The match lines up column 1 rows 0 to 2; going by the expected 2, it takes one lava, and
        // lava does not spread on that turn.
        Swap(2, 0, "right");
        Assert.Equal(new[] { 2, 2 }, new[] { lava.amount, onBoard() });
        Assert.Equal("2", Gp.missionManager.GetMission(MissionType.lava).mAmount.text);
        Assert.False(MissionManager.Instance.IsWin());

        MatchTurn();
        // A turn that removes no lava lets it spread, 2 to 3.
        Assert.Equal(new[] { 3, 3 }, new[] { lava.amount, onBoard() });

        // The list is copied first because destroying pieces changes the board; the level is not
        // won before each hit, including the last.
        foreach (Item item in Pieces().Where(i => i.itemType == ItemType.lava).ToList())
        {
            Assert.False(MissionManager.Instance.IsWin());
            item.DestroyAnimation();
        }
        Wait(1);
        Assert.Equal(new[] { 0, 0 }, new[] { lava.amount, onBoard() });
        Assert.True(MissionManager.Instance.IsWin());
    }

    [Fact]
    public void ABagBlocksSwapsSurvivesMatchesAndMovesToANeighbourKeepingEveryPiece()
    {
        Play(8);
        Base();
        Item bag = Sq(2, 2).GetItem();
        Swap(2, 2, "right", 0.5f);
        Swap(2, 3, "left", 0.5f);
        Assert.Same(bag, Sq(2, 2).GetItem());
        // Dragging the bag and dragging a neighbour into it are both refused, so no move is spent.
        Assert.Equal(25, Gp.LimitMoves);

        Dictionary<Item, Square> bags = Pieces().Where(i => i.itemType == ItemType.bag).ToDictionary(i => i, i => i.GetStaysquare());
        Put(V, 3, 0, 3, 1, 4, 2);
        Swap(4, 2, "down");
        Assert.Equal(24, Gp.LimitMoves);
        // After the match each bag sits on a neighbour of the square it had before.
        Assert.All(bags, b => Assert.Contains(b.Key.GetStaysquare(), b.Value.GetNeighbors()));
        Assert.Equal(3, Pieces().Count(i => i.itemType == ItemType.bag));
        Assert.Equal(64, Pieces().Distinct().Count());
        // 64 distinct pieces, each pointing to a square that points back, means no piece was lost
        // or placed twice.
        Assert.All(Pieces(), i => Assert.Same(i, i.GetStaysquare().GetItem()));
    }

    [Fact]
    public void ABagStaysWhenEveryNeighbourWouldCompleteALineOnItsSquare()
    {
        Play(8);
        Base();
        Item bag = Sq(2, 2).GetItem();
        // Every neighbour of the bag at (2,2) is V, so any of them moving onto its square would
        // line up three; the swap up to (7,7) makes a match on row 7.
        Put(V, 1, 2, 3, 2, 2, 1, 2, 3, 7, 5, 7, 6, 6, 7);
        Swap(6, 7, "up");
        Assert.Equal(24, Gp.LimitMoves);
        Assert.Same(bag, Sq(2, 2).GetItem());
        Func<int, int, int, int, bool> line = (r, c, dr, dc) => Enumerable.Range(0, 3).All(k => Sq(r + k * dr, c + k * dc)?.GetItem() is ItemNormal n && n.itemType == Sq(r, c).GetItem().itemType);
        // No run of three normal pieces across or up is left anywhere on the board.
        Assert.DoesNotContain(Pieces(), i => i is ItemNormal && (line(i.Row, i.Col, 0, 1) || line(i.Row, i.Col, 1, 0)));
    }

    [Fact]
    public void SpecialMatchesShowTheirEffectsAndScoreTheirBonus()
    {
        Play(1);
        GameObject line = Gp.particleList[(int)Map.ParticleStyle.explosion_4_horizen];
        Base();
        Put(V, 2, 0, 2, 1, 2, 3, 3, 2);
        int score = Score;
        Cmd("drag 3 2 down");
        Assert.True(Until(() => line.activeSelf, 2));
        Assert.True(Until(() => Sq(2, 0).GetItem() == null, 2));
        // A four-run scores its bonus plus four normal pieces.
        Assert.Equal(Gp.bonusScore4Puzzle + 4 * Gp.normalScore, Score - score);
        Wait(3);

        Base();
        Put(V, 5, 4, 5, 5, 6, 6, 7, 6, 4, 6);
        score = Score;
        Cmd("drag 4 6 up");
        Assert.True(Until(() => Gp.particleList[(int)Map.ParticleStyle.explosion_3x3_1].activeSelf, 2));
        Assert.True(Until(() => Sq(5, 4).GetItem() == null, 2));
        // A cross scores its bonus plus five normal pieces.
        Assert.Equal(Gp.bonusScoreCrossPuzzle + 5 * Gp.normalScore, Score - score);
        Wait(3);

        // A 5-run of one colour and a 3-run of another in the same swap: both are removed in that turn.
        Base();
        Put(V, 0, 2, 1, 2, 3, 2, 4, 2, 2, 3, 0, 4, 7, 0);
        Put(ItemType.blue, 2, 2, 2, 4, 2, 5);
        // V moves to (2,2), making column 2 rows 0 to 4 a five-run, and blue moves to (2,3),
        // making row 2 columns 3 to 5 a three-run.
        Cmd("drag 2 3 left");
        Assert.True(Until(() => Gp.particleList[(int)Map.ParticleStyle.explosion_5].activeSelf, 2));
        Wait(2);
        Assert.DoesNotContain(Pieces(), i => i.itemType == V || i.itemType == ItemType.blue);
    }

    [Fact]
    public void IceBreaksUnderAMatchAndCountsTheFrozenMission()
    {
        Play(5);
        Base();
        Put(R, 1, 1, 1, 2, 2, 0);
        Item onIce = Sq(1, 1).GetItem(), moved = Sq(2, 0).GetItem();
        Swap(2, 0, "down");
        // The match breaks the ice under (1,1) and (1,2), the mission showing 2 of 12, while (1,3)
        // stays frozen.
        Assert.Equal("2/12", Gp.missionManager.GetMission(MissionType.frozen).mAmount.text);
        Assert.Equal(new[] { SquareType.normal, SquareType.normal, SquareType.frozen }, new[] { Sq(1, 1).squareType, Sq(1, 2).squareType, Sq(1, 3).squareType });
        Assert.Equal(0, Sq(1, 1).GetSquareObject().GetBlockObjectCount());
        Assert.Same(onIce, Sq(1, 1).GetItem());
        // The piece on the ice is still in place, while the piece moved in by the swap is gone.
        Assert.True(Gone(moved));
    }

    /// <summary>
    /// The sprite name shows the crocodile's layers left, from crocodile_3 down to crocodile_1.
    /// </summary>
    static string Layer(Item croc) { return croc.GetItemObject().ObjItem.GetComponent<Image>().sprite.name; }

    [Fact]
    public void ACrocodileLosesALayerAHitAndCountsWhenTheLastGoes()
    {
        Play(6);
        Item croc = Sq(0, 6).GetItem();
        Mission mission = Gp.missionManager.GetMission(MissionType.crocodile);
        Assert.Equal("crocodile_3", Layer(croc));
        Base();
        Put(V, 0, 7, 1, 7, 2, 6);
        // Column 7 rows 0 to 2 is matched beside the crocodile at (0,6): one hit, 3 layers to 2.
        Swap(2, 6, "right");
        Assert.Equal("crocodile_2", Layer(croc));
        Assert.Equal(4, Pieces().Count(i => i.itemType == ItemType.crocodile));

        croc.DestroyAnimation();
        Wait(1);
        Assert.Equal("crocodile_1", Layer(croc));
        // Calling DestroyAnimation directly counts as a hit; the mission only counts once the last
        // layer goes.
        Assert.Equal(0, mission.amount);
        croc.DestroyAnimation();
        Wait(1);
        Assert.Equal(1, mission.amount);
        Assert.True(Gone(croc));
        Assert.NotSame(croc, Sq(0, 6).GetItem());
    }

    [Fact]
    public void TwoHitsInOneTurnTakeTwoLayersOffACrocodile()
    {
        Play(6);
        Item croc = Sq(1, 3).GetItem();
        Base();
        Put(V, 0, 2, 1, 2, 2, 3, 2, 4, 3, 2);
        // Moving (3,2) to (2,2) matches column 2 rows 0 to 2 and row 2 columns 2 to 4, with pieces
        // at (1,2) and (2,3) next to the crocodile at (1,3): two hits, 3 layers to 1.
        Swap(3, 2, "down");
        Assert.Equal("crocodile_1", Layer(croc));
    }
}
