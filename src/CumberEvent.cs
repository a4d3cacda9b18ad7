using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Random = UnityEngine.Random;

/// <summary>
/// One obstacle event of a level and the squares its obstacles stand on. Each turn step is done by
/// the lava or bag subclass.
/// </summary>
public abstract class CumberEvent
{
    protected List<Square> squares = new List<Square>();

    protected CumberEvent(CumberEventType type)
    {
        eventType = type;
    }

    public CumberEventType eventType { get; private set; }

    public static CumberEvent Create(CumberEventType type)
    {
        if (type == CumberEventType.event_lava)
            return new CumberEventLava();
        return new CumberEventBag();
    }

    public void AddEvent(Square square)
    {
        if (!squares.Contains(square))
            squares.Add(square);
    }

    public virtual void DeleteCumber(Square square)
    {
        squares.Remove(square);
    }

    /// <summary>
    /// The step run at the end of every turn.
    /// </summary>
    public abstract IEnumerator EventProcess();

    /// <summary>
    /// Neighbours holding a normal piece that may move (no ice, no obstacle).
    /// </summary>
    protected static List<Square> GetJellyNeighbors(Square square)
    {
        return square.GetNeighbors().FindAll(n => n.CanMoveItemOut() && n.GetItem() is ItemNormal);
    }
}

/// <summary>
/// Lava: each destroyed lava lowers the level's lava amount; on a turn in which none was destroyed,
/// one lava turns a neighbouring piece into lava and the amount goes up again.
/// </summary>
public class CumberEventLava : CumberEvent
{
    private bool destroyedThisTurn;

    public CumberEventLava() : base(CumberEventType.event_lava)
    {
    }

    /// <summary>
    /// Called before ItemObstruction reports the lava mission, so its bar shows the lowered amount.
    /// </summary>
    public override void DeleteCumber(Square square)
    {
        destroyedThisTurn = true;
        if (square == null || !squares.Remove(square))
            return;

        Mission lava = LevelData.GetMission(MissionType.lava);
        if (lava != null && lava.amount > 0)
            lava.amount--;
    }

    public override IEnumerator EventProcess()
    {
        bool spread = !destroyedThisTurn;
        destroyedThisTurn = false;
        if (!spread)
            yield break;

        List<Square> sources = squares.FindAll(s => GetJellyNeighbors(s).Count > 0);
        if (sources.Count == 0)
            yield break;

        Square source = sources[Random.Range(0, sources.Count)];
        List<Square> jellies = GetJellyNeighbors(source);
        Square target = jellies[Random.Range(0, jellies.Count)];
        SelvezaLogger.Log("CumberEventLava::spread " + source.Row + "," + source.Col + " -> " + target.Row + "," + target.Col);

        // The replaced piece leaves the board, so it leaves the colour counts as a removal does.
        Item jelly = target.GetItem();
        Map.Instance.DecreaseCount(jelly.itemType);
        Map.Instance.GenItem(target, ItemType.lava).Replace(jelly);
        squares.Add(target);

        Mission lava = LevelData.GetMission(MissionType.lava);
        if (lava != null)
            lava.amount++;
        Mission bar = MissionManager.Instance.GetMission(MissionType.lava);
        if (bar != null)
            bar.SetPoint(bar.amount);

        yield return new WaitForSeconds(GamePlay.Instance.ItemRemoveAnimationTime);
    }
}

/// <summary>
/// Bag: never breaks; each turn every bag swaps places with a random neighbouring piece that makes
/// no line of three on the bag's square, one bag after the other. With no such piece it stays.
/// </summary>
public class CumberEventBag : CumberEvent
{
    public CumberEventBag() : base(CumberEventType.event_bag)
    {
    }

    public override IEnumerator EventProcess()
    {
        float time = GamePlay.Instance.EffectBagItemTime;
        for (int i = 0; i < squares.Count; i++)
        {
            Square from = squares[i];
            Item bag = from.GetItem();
            List<Square> jellies = GetJellyNeighbors(from).FindAll(n => !MakesLine(from, n));
            if (bag == null || jellies.Count == 0)
                continue;

            Square to = jellies[Random.Range(0, jellies.Count)];
            Item jelly = to.GetItem();
            squares[i] = to;
            GamePlay.Instance.StartCoroutine(bag.MoveIn(to, time));
            GamePlay.Instance.StartCoroutine(jelly.MoveIn(from, time));
            yield return new WaitForSeconds(time);
        }
    }

    /// <summary>
    /// Whether the jelly's piece, once on the bag's square, stands in a line of three; the jelly's
    /// own square then holds the bag and does not count.
    /// </summary>
    private static bool MakesLine(Square from, Square jelly)
    {
        ItemType type = jelly.GetItem().itemType;
        return Run(from, jelly, type, 0, 1) + Run(from, jelly, type, 0, -1) >= 2
            || Run(from, jelly, type, 1, 0) + Run(from, jelly, type, -1, 0) >= 2;
    }

    private static int Run(Square from, Square jelly, ItemType type, int dRow, int dCol)
    {
        int count = 0;
        Square square = Map.Instance.GetSquare(from.Row + dRow, from.Col + dCol);
        while (square != null && square != jelly && square.CanMoveRemoveItem() && square.GetItem().itemType == type)
        {
            count++;
            square = Map.Instance.GetSquare(square.Row + dRow, square.Col + dCol);
        }
        return count;
    }
}
