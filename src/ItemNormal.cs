/*
 * Matchable piece that the player swaps with a neighbour and that scores when cleared, with a
 * bonus point value. A swap blocks input, moves both items with MoveIn, then asks Map for
 * combines. With none, the items swap back and input is unblocked; otherwise the combines are
 * removed, a move is spent and Map's combine-done routine takes over. Destruction on a frozen
 * square only removes the square's block. Otherwise it breaks adjacent obstructions, plays a
 * particle, sends the view to its collect mission or shrinks it, and clears the square, and scores
 * are reported on both paths.
 */
using UnityEngine;
using System.Collections;
using torraria.com.vranger;
using DG.Tweening;

public class ItemNormal : Item
{
    // Variable
    private bool updated;
    private bool willremove;
    private int point;

    // S Constructor
    public ItemNormal(ItemType itemType) : base(itemType)
    {
        willremove = false;
        updated = false;
        point = 0;
    }

    // M Method
    public override void DestroyAnimation(bool bOnlySelf = false)
    {
        GamePlay.Instance.StartCoroutine(DestroyAnimationRoutine(bOnlySelf));
    }

    public override void DestroyOnlyObject()
    {
        // Only the view goes away; the square still holds this item and no score is reported.
        itemObject.gameObject.transform.DOScale(Vector3.zero, GamePlay.Instance.ItemRemoveAnimationTime);
        GameObject.Destroy(itemObject.gameObject, GamePlay.Instance.ItemRemoveAnimationTime);
    }

    private IEnumerator DestroyAnimationRoutine(bool bOnlySelf = false)
    {
        if (staySquare != null)
        {
            // Worked example: with Score 10 and point 2, the score mission gets (2 + 1) * 10 = 30.
            int getPoint = (point + 1) * Score;

            // A frozen square takes the hit. Its block is removed while the item stays, yet the
            // score and achievement calls below still run.
            if (staySquare.squareType == SquareType.frozen)
            {
                staySquare.RemoveBlock();
            }
            else
            {
                // destroy near obstacle
                if (bOnlySelf == false)
                {
                    // Unless bOnlySelf is set, each neighbouring obstruction starts its own
                    // destruction coroutine.
                    foreach (Square neighbor in staySquare.GetNeighbors())
                    {
                        var curItem = neighbor.GetItem();
                        if (curItem is ItemObstruction)
                        {
                            ItemObstruction curObs = (ItemObstruction)curItem;
                            curObs.DestroyAnimation();
                        }
                    }
                }

                // Create Particle
                GameObject obj = GameObject.Instantiate(GamePlay.Instance.particleList[0]) as GameObject;
                obj.transform.SetParent(GamePlay.Instance.prefab_square);
                obj.transform.localPosition = staySquare.Position;
                obj.transform.localScale = Vector3.one;

                // Destroy particle
                if (GamePlay.Instance.ItemRemoveAnimationTime == 0)
                {
                    GameObject.Destroy(obj);
                }
                else
                {
                    GameObject.Destroy(obj, 2f);
                }

                if (itemObject != null)
                {
                    itemObject.transform.SetParent(GamePlay.Instance.prefab_effects);

                    // The collect mission is found by adding one to the ItemType value, so
                    // MissionType must list each item's mission one slot after the item's own
                    // value; an item worth 3 maps to mission value 4.
                    Mission mission = GamePlay.Instance.missionManager.GetMission(((MissionType)itemType + 1));
                    if (mission != null)
                    {
                        Vector3 location = mission.mSprite.gameObject.transform.position;
                        // The flight to the mission icon takes twice the removal time, and the
                        // view is destroyed as it arrives.
                        var flyTime = GamePlay.Instance.ItemRemoveAnimationTime * 2;
                        itemObject.gameObject.transform.DOMove(location, flyTime).SetEase(Ease.OutCubic);
                        GameObject.Destroy(itemObject.gameObject, flyTime);
                    }
                    else
                    {
                        itemObject.gameObject.transform.DOScale(Vector3.zero, GamePlay.Instance.ItemRemoveAnimationTime);
                        GameObject.Destroy(itemObject.gameObject, GamePlay.Instance.ItemRemoveAnimationTime);
                    }
                }

                Map.Instance.DecreaseCount(itemType);

                // The square is cleared before staySquare is reset, so Row and Col can't be used
                // on this item afterwards.
                staySquare.RemoveItem();
                staySquare = null;
            }

            // Both the frozen and the normal path reach these reports.
            MissionManager.Instance.AddScore(getPoint, MissionType.score);
            // AddScore adds one more to a collect mission, so it counts point + 1, as achievements do.
            MissionManager.Instance.AddScore(point, ((MissionType)itemType + 1));
            Singleton<AchievementsManager>.Instance.RegisterEventAdd(itemType.ToString(), point + 1);
            // This wait only delays a caller that yields; DestroyAnimation starts the coroutine
            // and returns.
            yield return new WaitForSeconds(GamePlay.Instance.ItemRemoveAnimationTime);
        }
    }

    public void GetPointAnimation()
    {
        GamePlay.Instance.StartCoroutine(OnGetPointAnimation());
    }

    private IEnumerator OnGetPointAnimation()
    {
        if (itemObject != null)
        {
            Vector3 scale = new Vector3((float)GamePlay.Instance.Scale_ItemX, (float)GamePlay.Instance.Scale_ItemY, 0);
            
            // The view pops from 0.7 back to the item scale over GetPointTime.
            itemObject.gameObject.transform.localScale = new Vector3(0.7f, 0.7f, 0f);
            itemObject.gameObject.transform.DOScale(scale, GamePlay.Instance.GetPointTime);

            yield return new WaitForSeconds(GamePlay.Instance.GetPointTime);
        }
    }

    #region AI

    public void Swap(Vector2 direction)
    {
        // direction.x is the column step and direction.y the row step; for example (1, 0) from row
        // 2, col 3 targets row 2, col 4. An out-of-bounds target returns before hints are cleared.
        if (direction.magnitude != 0)
        {
            var newRow = staySquare.Row + (int)direction.y;
            var newCol = staySquare.Col + (int)direction.x;

            if (newRow < 0 || newRow >= Map.Instance.maxRow)
            {
                return;
            }

            if (newCol < 0 || newCol >= Map.Instance.maxCol)
            {
                return;
            }

            var neighbor = Map.Instance.GetSquare(newRow, newCol);

            GamePlay.Instance.UnHint();

            if (neighbor.CanMoveItemOut() == false)
            {
                return;
            }

            // The cast requires the neighbour's item to be an ItemNormal.
            GamePlay.Instance.StartCoroutine(OnSwap((ItemNormal)neighbor.GetItem()));
        }
    }

    public void Swap(Square neighborSquare)
    {
        if (neighborSquare != null)
        {
            GamePlay.Instance.UnHint();

            if (neighborSquare.CanMoveItemOut() == false)
            {
                return;
            }

            GamePlay.Instance.StartCoroutine(OnSwap((ItemNormal)neighborSquare.GetItem()));
        }
    }

    private IEnumerator OnSwap(ItemNormal neighbor)
    {
        // Input stays blocked for the whole exchange; only the swap-back path unblocks it here.
        GamePlay.Instance.BlockInput(true);
        // targetSquare must be read before the moves, because neighbor.MoveIn replaces the
        // neighbour's staySquare with this item's square.
        targetSquare = neighbor.staySquare;

        neighbor.MoveIn(staySquare);
        this.MoveIn(targetSquare);

        yield return new WaitForSeconds(GamePlay.Instance.ItemMoveSpeed);

        // After both moves, staySquare is the neighbour's old square and now holds this item, so
        // Map receives this item and the neighbour.
        var combine = Map.Instance.MoveFromUserCombine(staySquare.GetItem(), neighbor);

        if (combine.Count == 0)
        {
            // Swap back
            targetSquare = neighbor.staySquare;
            neighbor.MoveIn(staySquare);
            this.MoveIn(targetSquare);

            yield return new WaitForSeconds(GamePlay.Instance.ItemMoveSpeed);

            GamePlay.Instance.BlockInput(false);
        }
        else
        {
            // Remove
            yield return GamePlay.Instance.StartCoroutine(Map.Instance.RemoveCombines(combine, false));

            // A move is spent only when the swap made a combine; the decremented count is written
            // back to GamePlay and shown.
            UIManager.Instance.SetLimitMoveText(--GamePlay.Instance.LimitMoves);

            // Done
            yield return GamePlay.Instance.StartCoroutine(Map.Instance.CombineCheckDone());
        }
    }

    #endregion

    // Variable
    public bool Updated
    {
        get
        {
            return updated;
        }
        set
        {
            updated = value;
        }
    }

    // Variable
    public bool WillRemove
    {
        get
        {
            return willremove;
        }
        set
        {
            willremove = value;
        }
    }

    // Point
    public int Point
    {
        get
        {
            return point;
        }
        set
        {
            // A value above maxPointPerItem is refused, and the label shows the stored point.
            if (value <= GamePlay.Instance.maxPointPerItem)
            {
                point = value;
            }

            // SetPoint hides the label when the stored point is zero.
            this.itemObject.SetPoint(point);
        }
    }

}
