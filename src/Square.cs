/*
 * Models one cell of the puzzle grid: its row and column, its SquareType, the Item it holds and
 * the SquareObject that draws it. LoadObjects builds the visuals from GamePlay.Instance prefabs,
 * and the removal methods peel block layers, add mission score and clear the item. The Can*
 * predicates say which types and items stop movement, and CanSearchDirection,
 * CanMoveBlankDirection and SearchCanMoveBlockUp build on them to find where a falling item comes
 * from, always looking at row + 1, straight first and then both diagonals. Neighbours and
 * positions read grid size and origin from Map.Instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Square
{
   

    /// <summary>
    /// Null until LoadObjects runs, which is why RemoveAllObjects, CreateEventSquare and RandomMove
    /// check it.
    /// </summary>
    private SquareObject squareObject = null;
    private Item inItem = null;
    private Transform parent = null;
    private int row = 0;
    private int col = 0;
    /// <summary>
    /// Added to the score mission for each block layer removed.
    /// </summary>
    private int score = 100;
    

    public Square(int row, int col, SquareType sqType)
    {
        this.row = row;
        this.col = col;
        this.squareType = sqType;
    }

    public SquareType squareType{ get; set; }
    
    public void SetItem(Item inItem)
    {
        this.inItem = inItem;
    }

    public Item GetItem()
    {
        return this.inItem;
    }

    public void SetParent(Transform tf)
    {
        this.parent = tf;
    }

    public SquareObject GetSquareObject()
    {
        return squareObject;
    }

    public void RemoveAllObjects()
    {
        if (squareObject != null)
        {
            squareObject.DestoryBackGround();
            squareObject.DestoryBlockObjects();
        }

        DestoryItem();
    }


    public void DestoryItem()
    {
        if(inItem != null)
        {
            inItem.DestroyGameObject();
            inItem = null;
        }
    }

    /// <summary>
    /// Clears block layers and the item but keeps the background; no visuals for the new type are
    /// created here.
    /// </summary>
    public void CreateEventSquare(SquareType type)
    {
        if (squareObject != null)
        {
            squareObject.DestoryBlockObjects();
        }

        DestoryItem();

        this.squareType = type;
    }

    /// <summary>
    /// SetScript must come before AddBackground, which places the tile at this square's Position
    /// through the script. The sprite index alternates like a checkerboard: (0,0) gives 0, (0,1)
    /// and (1,0) give 1, (1,1) gives 0.
    /// </summary>
    public void LoadObjects()
    {    
        GameObject bkSquare = GameObject.Instantiate<GameObject>(GamePlay.Instance.tileObjects[0]);
        parent = GamePlay.Instance.prefab_square;
  
        bkSquare.transform.SetParent(parent);
        bkSquare.transform.localScale = new Vector3(GamePlay.Instance.Scale_BackGroundX, GamePlay.Instance.Scale_BackGroundY, 1f);

        UnityEngine.UI.Image img = bkSquare.GetComponent<UnityEngine.UI.Image>();
        img.sprite = GamePlay.Instance.spriteSquare[(row % 2 + col) % 2];
        img.SetNativeSize();

        squareObject = bkSquare.GetComponent<SquareObject>();
        squareObject.SetScript(this);
        squareObject.AddBackground(bkSquare);

        switch (squareType)
        {
            case SquareType.frozen:
                // A frozen square gets one block layer under the obstacle parent at the same
                // position; SetAnimator points PlayAnimation at this layer instead of the
                // background.
                bkSquare = GameObject.Instantiate<GameObject>(GamePlay.Instance.tileObjects[1]);
                bkSquare.transform.SetParent(GameObject.Find("prefab_obstacle").transform);
                bkSquare.transform.localScale = new Vector3(GamePlay.Instance.Scale_ObstacleX, GamePlay.Instance.Scale_ObstacleY, 1f);

                squareObject.SetAnimator(bkSquare);
                squareObject.AddObject(bkSquare);
                break;
        }
    }

    public void AddItem(Item pItem)
    {
        this.inItem = pItem;
    }

    public void RemoveBlock()
    {
        // Square is not a MonoBehaviour, so the routine runs on GamePlay.Instance.
        GamePlay.Instance.StartCoroutine(RemoveBlockRoutine());
    }

    /// <summary>
    /// Removes only the top layer per call; with no layers it does nothing and adds no score. The
    /// type turns normal as soon as the last layer (topLayer 0) goes, before the wait, so movement
    /// checks see the cell open at once. A frozen square with one layer drops its ice, reports 0 to
    /// the frozen mission if there is one, adds score and becomes normal in a single call.
    /// </summary>
    IEnumerator RemoveBlockRoutine()
    {
        int topLayer = squareObject.GetBlockObjectCount() - 1;
        if (topLayer >= 0)
        {
            switch (squareType)
            {
                default:
                    squareObject.RemoveScalIn(GamePlay.Instance.ItemRemoveAnimationTime);
                    break;
                case SquareType.frozen:
                    squareObject.RemoveDropDown(GamePlay.Instance.SquareRemoveAnimationTime);

                    ItemNormal item = (ItemNormal)GetItem();
                    if (item != null)
                        item.WillRemove = false;

                    Mission mission = MissionManager.Instance.GetMission(MissionType.frozen);

                    if (mission != null)
                    {
                        MissionManager.Instance.AddScore(0, MissionType.frozen);
                    }

                    break;
            }
            MissionManager.Instance.AddScore(score, MissionType.score);

            if (topLayer == 0)
            {
                this.squareType = SquareType.normal;
            }
            yield return new WaitForSeconds(GamePlay.Instance.ItemRemoveAnimationTime);
        }
    }

    public void RemoveItem()
    {
        // StartCoroutine runs the routine up to its first yield before returning, so
        // RemoveBlockRoutine still reads the item; the reference is then dropped without
        // destroying its GameObject, unlike RemoveItemImmediatly.
        RemoveBlock();
        inItem = null;
    }

    public void RemoveItemImmediatly()
    {
        if (inItem != null)
        {
            inItem.DestroyGameObject();
            inItem = null;
        }
    }

    /// <summary>
    /// Order is below (row - 1), left, right, above; edge cells get fewer, two at (0,0).
    /// </summary>
    public List<Square> GetNeighbors()
    {
        List<Square> listNeighbor = new List<Square>();
        if (this.Row > 0)
        {
            listNeighbor.Add(Map.Instance.GetSquare(this.Row - 1, this.Col));
        }

        if (this.Col > 0)
        {
            listNeighbor.Add(Map.Instance.GetSquare(this.Row, this.Col - 1));
        }

        if (this.Col < Map.Instance.maxCol - 1)
        {
            listNeighbor.Add(Map.Instance.GetSquare(this.Row, this.Col + 1));
        }

        if (this.Row < Map.Instance.maxRow - 1)
        {
            listNeighbor.Add(Map.Instance.GetSquare(this.Row + 1, this.Col));
        }

        return listNeighbor;
    }

    /// <summary>
    /// The four of GetNeighbors first, then the diagonals; a corner such as (0,0) gets three.
    /// </summary>
    public List<Square> Get8Neighbors()
    {
        List<Square> listNeighbor = new List<Square>();

        if (this.Row > 0)
        {
            listNeighbor.Add(Map.Instance.GetSquare(this.Row - 1, this.Col));
        }

        if (this.Col > 0)
        {
            listNeighbor.Add(Map.Instance.GetSquare(this.Row, this.Col - 1));
        }

        if (this.Col < Map.Instance.maxCol - 1)
        {
            listNeighbor.Add(Map.Instance.GetSquare(this.Row, this.Col + 1));
        }

        if (this.Row < Map.Instance.maxRow - 1)
        {
            listNeighbor.Add(Map.Instance.GetSquare(this.Row + 1, this.Col));
        }

        if(this.Row < Map.Instance.maxRow - 1 && this.Col < Map.Instance.maxCol - 1)
        {
            listNeighbor.Add(Map.Instance.GetSquare(this.Row + 1, this.Col+1));
        }

        if (this.Row > 0 && this.Col < Map.Instance.maxCol - 1)
        {
            listNeighbor.Add(Map.Instance.GetSquare(this.Row - 1, this.Col + 1));
        }

        if (this.Row < Map.Instance.maxRow - 1 && this.Col > 0)
        {
            listNeighbor.Add(Map.Instance.GetSquare(this.Row + 1, this.Col - 1));
        }

        if (this.Row > 0 && this.Col > 0)
        {
            listNeighbor.Add(Map.Instance.GetSquare(this.Row - 1, this.Col - 1));
        }

        return listNeighbor;
    }

    //Item fall down state
    public bool CanMoveItemIn()
    {
        // An item can fall in only when no item is held and the type is neither empty nor none.
        if (inItem != null)
        {
            return false;
        }
        else
        {
            switch (squareType)
            {
                case SquareType.empty:
                case SquareType.none:
                    return false;
            }
            return true;
        }
    }

    public bool CanRandomMove()
    {
        switch (squareType)
        {
            case SquareType.none:
                return false;
            case SquareType.frozen:
                return false;
        }
        return true;
    }

    // Return true if the square can move the item
    public bool CanMoveItemOut()
    {
        // Empty squares, none and frozen types, and obstruction items give false;
        // CanMoveBlankDirection treats true as the item source it is looking for.
        if (inItem == null)
        {
            return false;
        }
        else
        {
            switch (this.squareType)
            {
                case SquareType.none:
                    return false;
                case SquareType.frozen:
                    return false;
            }

            if (this.inItem is ItemObstruction)
            {
                return false;
            }
            return true;
        }
    }

    //check square block state

    public bool CanMoveRemoveItem()
    {
        // True for any non-obstruction item unless the type is none; frozen and disable answer
        // like every other type.
        if (inItem == null)
        {
            return false;
        }
        else
        {
            if(this.inItem is ItemObstruction)
            {
                return false;
            }

            switch (this.squareType)
            {
                case SquareType.frozen:
                    return true;
                case SquareType.none:
                    return false;
                case SquareType.disable:
                    return true;
            }
            return true;
        }
    }

    //Item can roll
    public bool CanMoveItemThrough()
    {
        // A path may cross an empty square or one with a normal item; none, frozen or an
        // ItemObstruction block it.
        switch (this.squareType)
        {
            case SquareType.none:
                return false;
        }

        if (this.inItem is ItemObstruction)
        {
            return false;
        }

        switch (this.squareType)
        {
            case SquareType.frozen:
                return false;
        }

        return true;
    }

    /// <summary>
    /// Chooses which diagonal is tried first. With maxCol 9, maxCol / 2 is 4, so columns 0 to 3
    /// give -1 and columns 4 to 8 give +1.
    /// </summary>
    int GetDirection()
    {
        int dir = 0;

        if (this.col < Map.Instance.maxCol / 2)
        {
            dir = +(-1);
        }
        else
        {
            dir = +1;
        }
        return dir;
    }

    /// <summary>
    /// Returns the first of straight up, the diagonal toward dir, then the other diagonal that can
    /// take an item and is fed from above, by sitting on the top row or having a source found by
    /// CanMoveBlankDirection; null when none of the three qualifies.
    /// </summary>
    public Square CanSearchDirection()
    {
        Square sq = null;

        sq = Map.Instance.GetSquare(this.row + 1, this.col);
        if (sq != null && sq.CanMoveItemIn())
        {
            if (sq.Row == Map.Instance.maxRow - 1)
            {
                return sq;
            }
            else if (sq.CanMoveBlankDirection() != null)
            {
                return sq;
            }
        }

        int dir = GetDirection();
        sq = Map.Instance.GetSquare(this.row + 1, this.col + dir);
        if (sq != null && sq.CanMoveItemIn())
        {
            if (sq.Row == Map.Instance.maxRow - 1)
            {
                return sq;
            }
            else if (sq.CanMoveBlankDirection() != null)
            {
                return sq;
            }
        }

        sq = Map.Instance.GetSquare(this.row + 1, this.col - dir);
        if (sq != null && sq.CanMoveItemIn())
        {
            if (sq.Row == Map.Instance.maxRow - 1)
            {
                return sq;
            }
            else if (sq.CanMoveBlankDirection() != null)
            {
                return sq;
            }
        }
        return null;
    }

    /// <summary>
    /// Climbs one row per call through passable squares in the same straight, dir, other-diagonal
    /// order. A square qualifies if it holds a movable item, is on the top row, or the search from
    /// it succeeds; the result is the first step of that chain, not its end.
    /// </summary>
    public Square CanMoveBlankDirection()
    {
        Square sq = null;

        sq = Map.Instance.GetSquare(this.row + 1, this.col);

        if (sq != null && sq.CanMoveItemThrough())
        {
            if (sq.CanMoveItemOut() || sq.Row == Map.Instance.maxRow - 1)
            {
                return sq;
            }
            else if (sq.CanMoveBlankDirection() != null)
            {
                return sq;
            }
        }
        int dir = GetDirection();
        sq = Map.Instance.GetSquare(this.row + 1, this.col + dir);

        if (sq != null && sq.CanMoveItemThrough())
        {
            if (sq.CanMoveItemOut() || sq.Row == Map.Instance.maxRow - 1)
            {
                return sq;
            }
            else if (sq.CanMoveBlankDirection() != null)
            {
                return sq;
            }
        }
        sq = Map.Instance.GetSquare(this.row + 1, this.col - dir);

        if (sq != null && sq.CanMoveItemThrough())
        {
            if (sq.CanMoveItemOut() || sq.Row == Map.Instance.maxRow - 1)
            {
                return sq;
            }
            else if (sq.CanMoveBlankDirection() != null)
            {
                return sq;
            }
        }

        return null;
    }

    /// <summary>
    /// Walks CanMoveBlankDirection step by step, adding each Position at z -1, and stops at the
    /// first square whose item can move out; reversing orders the path from that source down to
    /// this square. null means no route, and path keeps the points already added.
    /// </summary>
    public Square SearchCanMoveBlockUp(List<Vector3> path)
    {
        Square sq = this;
        Square last = this;
        path.Add(this.Position + new Vector3(0f, 0f, -1f));

        while ((sq = sq.CanMoveBlankDirection()) != null)
        {
            path.Add(sq.Position + new Vector3(0f, 0f, -1f));
            last = sq;
            if (sq.CanMoveItemOut())
            {
                path.Reverse(); 
                return sq;
            }
        }

        // A chain that reaches the top row without an item means a new item spawns; 300 units past
        // the chain's last square is where it starts.
        if(last.Row == Map.Instance.maxRow - 1)
        {
            path.Add(last.Position + new Vector3(0f, 300f, -1f));
            path.Reverse();
            return this;
        }

        return null;
    }

    /// <summary>
    /// Only a square with visuals and an item passes the request on to the item.
    /// </summary>
    public void RandomMove()
    {
        if (squareObject != null)
        {
            if (inItem != null)
            {
                inItem.RandomMove();
            }
        }
    }

    /// <summary>
    /// Returns State to 0 after timeOutRandomMove only if it is still 2, so a newer state is not
    /// overwritten.
    /// </summary>
    IEnumerator OnRandomMove(Animator anim)
    {
        if (anim != null)
        {
            anim.SetInteger("State", 2);

            yield return new WaitForSeconds(GamePlay.Instance.timeOutRandomMove);

            if (anim != null)
            {
                if (anim.GetInteger("State") == 2)
                    anim.SetInteger("State", 0);
            }
        }   
    }


    public int Row
    {
        get { return this.row; }
        set { this.row = value;}
    }

    public int Col
    {
        get { return this.col; }
        set { this.col = value; }
    }

    public int Score
    {
        get { return this.score; }
        set { this.score = value; }
    }

    //Position X in square space
    public int PositionX
    {
        // Integer offset from the map origin; MAP_START_X -300, SQUARE_WIDTH 75 and col 2 give
        // -150.
        get { return Map.Instance.MAP_START_X + col * GamePlay.Instance.SQUARE_WIDTH; }
    }

    //Position Y in square space
    public int PositionY
    {
        // Row grows along +Y, matching the searches that treat row + 1 as above and the spawn
        // point 300 units higher.
        get { return Map.Instance.MAP_START_Y + row * GamePlay.Instance.SQUARE_HEIGHT; }
    }

    //Position Z in square space
    public int PositionZ
    {
        get { return 0; }
    }

    //Position in square space
    public Vector3 Position
    {
        get { return new Vector3(PositionX, PositionY, PositionZ); }
    }


}
