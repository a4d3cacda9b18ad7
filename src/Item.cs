/*
 * Holds one board piece together with its spawned view and the square it sits in. The constructor
 * copies the normal score and calls the virtual LoadGameObject, which builds the view from the
 * prefab picked by the ItemType value and links the view back to this item. Each placement method
 * (SetStaySquare, NormalIn, DropIn, MoveIn, SuffleMoveIn) records the square on both sides and
 * differs only in the tween it plays. Because Item is not a MonoBehaviour, every timed step runs
 * as a coroutine on GamePlay. Hint, punch and random-move calls pass through to the view's
 * animator, and subclasses supply destruction.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using torraria.com.vranger;
using DG.Tweening;

public class Item
{
    // attribute protected
    protected ItemObject itemObject;

    /// <summary>
    /// Only subclasses write targetSquare; ItemNormal uses it to hold the neighbour's square during
    /// a swap.
    /// </summary>
    protected Square staySquare;
    protected Square targetSquare;

    protected int score;

    // attribute public
    public ItemType itemType { get; set; }

    public Item(ItemType itemType)
    {
        this.itemType = itemType;

        // Each item starts from the shared normal score: ItemObstruction adds it as is when
        // destroyed, and ItemNormal multiplies it by point + 1.
        score = GamePlay.Instance.normalScore;

        // LoadGameObject is virtual, so a subclass override runs here before the subclass
        // constructor body does; only fields set by field initializers are ready at that point.
        LoadGameObject(itemType);
    }

    public ItemObject GetItemObject()
    {
        return this.itemObject;
    }

    public virtual void LoadGameObject(ItemType itemType)
    {
        // The enum value is used as an index into puzzleObjects, so that list must follow
        // ItemType's order.
        int index = (int)itemType;

        GameObject objItem = GameObject.Instantiate(GamePlay.Instance.puzzleObjects[index]) as GameObject;

        itemObject = objItem.GetComponent<ItemObject>();
        itemObject.SetScript(this);

        // Lava and bag views go under the obstacle container, and every other type goes under the
        // items container.
        switch (itemType)
        {
            case ItemType.lava:
            case ItemType.bag:
                objItem.transform.SetParent(GamePlay.Instance.prefab_obstacle);
                break;

            default:
                objItem.transform.SetParent(GamePlay.Instance.prefab_items);
                break;
        }

        objItem.transform.localScale = new Vector3(GamePlay.Instance.Scale_ItemX, GamePlay.Instance.Scale_ItemY, 1f);
    }

    // Set square
    public void SetStaySquare(Square square)
    {
        // Set square
        staySquare = square;

        // Set Item for square
        square.SetItem(this);

        // Locate Object
        itemObject.transform.localPosition = square.Position + new Vector3(0f, 0f, -2f);
    }

    public Square GetStaysquare()
    {
        return staySquare;
    }

    public void NormalIn(Square square)
    {
        GamePlay.Instance.StartCoroutine(OnNormalIn(square, GamePlay.Instance.ItemDropSpeed));
    }

    public IEnumerator OnNormalIn(Square square, float time)
    {
        // Save Data
        square.SetItem(this);
        staySquare = square;

        // The view grows from zero to the item scale over time and keeps whatever position it
        // already has.
        itemObject.transform.localScale = Vector3.zero;
        itemObject.transform.DOScale(new Vector3((float)GamePlay.Instance.Scale_ItemX, (float)GamePlay.Instance.Scale_ItemY, 0f), time);

        // The wait only delays a caller that yields on this coroutine; NormalIn starts it without
        // waiting.
        yield return new WaitForSeconds(time);
    }

    public void DropIn(Square square, List<Vector3> path)
    {
        GamePlay.Instance.StartCoroutine(OnDropIn(square, path, GamePlay.Instance.ItemDropSpeed));
    }

    public IEnumerator OnDropIn(Square square, List<Vector3> path, float time)
    {
        // Save Data
        square.SetItem(this);
        this.staySquare = square;

        // The path points are local positions joined by straight segments with an OutQuad ease;
        // idle is restored once the drop time has passed.
        itemObject.transform.DOLocalPath(path.ToArray(), time, PathType.Linear).SetEase(Ease.OutQuad);
        itemObject.PlayAnimation(ItemAniType.drop);

        // play animation
        yield return new WaitForSeconds(time);
        itemObject.PlayAnimation(ItemAniType.idle);
    }

    // Move into square
    public void MoveIn(Square square)
    {
        GamePlay.Instance.StartCoroutine(MoveIn(square, GamePlay.Instance.ItemMoveSpeed));
    }

    // Move into square
    public IEnumerator MoveIn(Square square, float time)
    {
        // Play sound	
        Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Drop, 0);

        // The square bookkeeping runs in the same frame as the tween start, so Row and Col report
        // the destination while the view is still moving; the -2 z offset matches SetStaySquare.
        itemObject.transform.DOLocalMove(square.Position + new Vector3(0f, 0f, -2f), time, false);

        // Save Data
        square.SetItem(this);
        staySquare = square;

        yield return new WaitForSeconds(time);
    }

    public void SuffleMoveIn(Square square)
    {
        GamePlay.Instance.StartCoroutine(OnSuffleMoveIn(square, GamePlay.Instance.SufflingTime));
    }

    public IEnumerator OnSuffleMoveIn(Square square, float time)
    {
        // Same as MoveIn but with an InOutBack ease and no sound, for board shuffles.
        itemObject.transform.DOLocalMove(square.Position + new Vector3(0f, 0f, -2f), time, false).SetEase(Ease.InOutBack);

        // Save Data
        square.SetItem(this);
        staySquare = square;

        yield return new WaitForSeconds(time);
    }

    public void Hint()
    {
        // An item whose square won't release it shows no hint, while an item with no square still
        // hints.
        if (itemObject != null)
        {
            if (staySquare != null)
            {
                if (staySquare.CanMoveItemOut() == false)
                {
                    return;
                }
            }

            itemObject.PlayAnimation(ItemAniType.hint);
        }
    }

    public void UnHint()
    {
        if (itemObject != null)
        {
            itemObject.PlayAnimation(ItemAniType.idle);
        }

    }

    public void Punch()
    {
        if (itemObject != null)
        {
            itemObject.PlayAnimation(ItemAniType.punch);
        }
    }

    public void RandomMove()
    {
        if (itemType == ItemType.crocodile)
        {
            SelvezaLogger.Log("corocodile");
        }

        if (itemObject != null)
        {
            // Drop serves as the random jiggle but is skipped while a hint is showing, so the hint
            // isn't replaced.
            if (itemObject.GetPreAniType() != ItemAniType.hint)
            {
                itemObject.PlayAnimation(ItemAniType.drop);
            }
        }

    }

    // Destroy
    public virtual void DestroyAnimation(bool bOnlySelf = false)
    {
    }

    public virtual void DestroyOnlyObject()
    {
    }

    public void DestroyGameObject()
    {
        if (itemObject != null)
        {
            if (itemObject.gameObject)
            {
                GameObject.Destroy(itemObject.gameObject);
            }

            // Clearing the reference turns later Hint, UnHint and Punch calls into no-ops.
            itemObject = null;
        }
    }

    public virtual void Replace(Item item)
    {
        // The replaced item's view spins half a turn and shrinks over this time, then is
        // destroyed, while this item takes its square and grows in from zero. With a null item or
        // view, this item keeps its own square and only grows in.
        float time = GamePlay.Instance.ItemRemoveAnimationTime;

        // Destroy target
        if (item != null)
        {
            if (item.itemObject != null)
            {
                item.itemObject.transform.DOLocalRotate(new Vector3(0f, 0f, 180f), time);
                item.itemObject.transform.DOScale(Vector3.zero, time);
                GameObject.Destroy(item.itemObject.gameObject, time);

                // the staySquare is the target square
                this.SetStaySquare(item.staySquare);
            }
        }

        // Build new item
        itemObject.transform.localScale = Vector3.zero;
        itemObject.transform.DOScale(new Vector3((float)GamePlay.Instance.Scale_ItemX, (float)GamePlay.Instance.Scale_ItemY, 0f), time);

        item = null;
    }

    protected int Score
    {
        set
        {
            score = value;
        }
        get
        {
            return score;
        }
    }

    // position
    public Vector3 Position
    {
        get
        {
            // Position and LocalPosition need a live itemObject; DestroyGameObject sets it to
            // null.
            return itemObject.transform.position;
        }
        set
        {
            itemObject.transform.position = value;
        }
    }

    // local position
    public Vector3 LocalPosition
    {
        get
        {
            return itemObject.transform.localPosition;
        }
        set
        {
            itemObject.transform.localPosition = value;
        }
    }

    // row
    public int Row
    {
        get
        {
            // Row and Col read the current square, so they need staySquare to be set.
            return staySquare.Row;
        }
    }

    // col
    public int Col
    {
        get
        {
            return staySquare.Col;
        }
    }
}
