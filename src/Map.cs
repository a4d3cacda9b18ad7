/*
 * Builds and runs a match-three board. LoadMap turns row-major square and item arrays into Square
 * objects, fills the squares with pieces and draws a border, and GetSquare maps (row, col) to
 * entry row * maxCol + col of that list. MoveFromUserCombine scores a swap and CheckCombine scans
 * the whole board; both feed SetCombine. RemoveCombines then awards points, removes pieces,
 * refills through SmoothIn and calls CheckCombine again, so one call runs a whole cascade before
 * CombineCheckDone resets points and checks for a win. New pieces are drawn by weight from a
 * mission list and a common list, and common weights fall for types created more often.
 * FindNextMove and GetAutoMoveItem look for possible swaps, while ListShuffle, RemoveSpecialItem
 * and OnBonusProcess reshuffle the board, apply booster items and run the bonus phase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

using Random = UnityEngine.Random;

public class Map : MonoBehaviour {
    /// <summary>
    /// Set in Awake. Several methods here look up squares through Map.Instance rather than this, so
    /// they read whichever Map woke last.
    /// </summary>
    public static Map Instance;

    [HideInInspector]
    public int maxCol;
    [HideInInspector]
    public int maxRow;
    [HideInInspector]
    public int MAP_START_X;
    [HideInInspector]
    public int MAP_START_Y;

    /// <summary>
    /// These hold the square type and the item code for each cell. Both are row-major, with maxCol
    /// entries per row, as handed to LoadMap. In mapItem a negative code means a random piece.
    /// </summary>
    private int[] mapSquare;
    private int[] mapItem;

    /// <summary>
    /// These are only defaults. LoadMap replaces both with the values held by GamePlay before
    /// computing MAP_START_X and MAP_START_Y.
    /// </summary>
    private int MAP_INIT_X = -276;  // 맵 그리기 시작점 x
    private int MAP_INIT_Y = -276;  // 맵 그리기 시작점 y

    private int TOP_ROW;
    public enum DropStyle {
        vertical,
        diagonal,
        
    };

    /// <summary>
    /// Cast to int, these values index GamePlay.Instance.particleList. The literal indexes 7, 8 and
    /// 3 to 5 used in the bonus code are the positions of happytime_back, happytime_move and the
    /// three explosion_3x3 members.
    /// </summary>
    public enum ParticleStyle {
        explosion_puzzle,
        explosion_4_horizen,
        explosion_4_vertical,
        explosion_3x3_1,
        explosion_3x3_2,
        explosion_3x3_3,
        explosion_5,
        happytime_back,
        happytime_move,
    };

    private List<Square> squares = new List<Square>();
    /// <summary>
    /// An 8x8 grid of item codes, read only by GenItemInit when GamePlay's bBlockTest is set. Its
    /// rows are read from the bottom, so board row 0 takes the last line and row 7 the first. The
    /// stride is always 8, whatever maxCol is.
    /// </summary>
    int[] testBlock = new int[] {    0, 0, 1, 2, 3, 1, 2, 0     // 2
                                    ,2, 1, 0, 0, 3, 2, 2, 3    // 3
                                    ,1, 0, 1, 0, 4, 2, 2, 3    // 4
                                    ,  0, 1, 1, 2, 4, 4, 0, 4  // 5
                                    ,1, 0, 0, 1, 1, 3, 2, 1    // 6
                                    ,0, 0, 1, 3, 0, 0, 3, 0    // 7
                                    ,1, 4, 5, 1, 1, 4, 5, 0    // 8
                                    ,  0, 1, 0, 0, 1, 1, 0, 3  // 9
                                };
                                                                //    0 1 2 3 4 5 6 7
    


    public class Puzzle 
    {
        /// <summary>
        /// type is the piece kind and probability is its integer weight in GetItemProbability's
        /// draw. count is how many pieces of that type GetItemClass has made; it is only kept for
        /// the common list, since IncreaseCount searches only that list.
        /// </summary>
        public ItemType type;
        public int probability;
        public int count;
    }

    /// <summary>
    /// The mission list holds one entry per requested mission whose item type is allowed on this
    /// level, weighted by mission amount. The common list holds every allowed type.
    /// InitItemProbability rebuilds both.
    /// </summary>
    private List<Puzzle> missionPuzzles = new List<Puzzle>();
    private List<Puzzle> commonPuzzles = new List<Puzzle>();

    /// <summary>
    /// Each pattern is a five-cell window around a centre cell (bit 2), read as binary, in which at
    /// least three set bits form one run covering the centre. 11100 and 00111 are threes at either
    /// end, 01110 is a centred three, 11110 and 01111 are fours, and 11111 is a five.
    /// </summary>
    static public string[] VHPattern = new string[] { "11100", "11110", "11111", "01110", "01111", "00111" };       // 가로 5x5    

    #region init
    void Awake() {
        Instance = this;
    }

    // 맵 로딩
    public void LoadMap(int[] pMap, int[] pMapItem) {
        // The arrays are stored as given. In this class they are read only while this load builds
        // squares and items.
        mapSquare = pMap;
        mapItem = pMapItem;
        MAP_INIT_X = GamePlay.Instance.MAP_INIT_X;
        MAP_INIT_Y = GamePlay.Instance.MAP_INIT_Y;

        // Each column missing from a full width of 8 moves the start by half a square, which
        // centres a narrower board in the space of eight. With SQUARE_WIDTH 70 and maxCol 6, the
        // start is MAP_INIT_X + 35 * 2 = MAP_INIT_X + 70. SQUARE_WIDTH / 2 is integer division, so
        // an odd width drops its half.
        MAP_START_X = MAP_INIT_X + GamePlay.Instance.SQUARE_WIDTH / 2 * (8 - maxCol);
        MAP_START_Y = MAP_INIT_Y + GamePlay.Instance.SQUARE_HEIGHT / 2 * (8 - maxRow);

        // The order matters. The probability lists must exist before GenItems draws random pieces.
        // The squares must exist before GenItems and RoundSquares look them up through GetSquare,
        // and RoundSquares needs the square objects loaded by GenSquare.
        InitItemProbability();
        GenSquares();
        GenItems();

        RoundSquares();
    }

    // 맵에 필요한 레벨에 필요한 요소 생성
    void GenSquares() {
        // Rows run outer and columns inner, so squares are appended in the row-major order
        // GetSquare relies on. squares is appended to, not reset, so RemoveMap must clear it
        // before another load.
        int squareRow = maxRow;
        int squareCol = maxCol;
        
        // 스퀘어 생성
        for (int row = 0; row < squareRow; row++) {
            for (int col = 0; col < squareCol; col++) {
                GenSquare(row, col);
            }
        }
    }

    void RoundSquares() {
        // Draws a border around the playable area. For each non-empty square, its left, right,
        // down and up child objects are switched on when the neighbour on that side is off the
        // board or empty. Row - 1 is the down side, so row 0 is the bottom row.
        GameObject[] obj = new GameObject[4];
        Square tmpsquare = null;
        Square square = null;

        for (int row = 0; row < maxRow; row++) {
            for (int col = 0; col < maxCol; col++) {

                square = Map.Instance.GetSquare(row, col);
                if (square.squareType == SquareType.empty) {
                    continue;
                }
                tmpsquare = Map.Instance.GetSquare(row, col - 1);
                obj[0] = square.GetSquareObject().transform.FindChild("left").gameObject;
                if (tmpsquare == null || (tmpsquare != null && tmpsquare.squareType == SquareType.empty)) {
                    obj[0].SetActive(true);
                }
                

                tmpsquare = Map.Instance.GetSquare(row, col + 1);
                obj[1] = square.GetSquareObject().transform.FindChild("right").gameObject;
                if (tmpsquare == null || (tmpsquare != null && tmpsquare.squareType == SquareType.empty)) {
                    obj[1].SetActive(true);
                }
                

                tmpsquare = Map.Instance.GetSquare(row - 1, col);
                obj[2] = square.GetSquareObject().transform.FindChild("down").gameObject;
                if (tmpsquare == null || (tmpsquare != null && tmpsquare.squareType == SquareType.empty)) {
                    obj[2].SetActive(true);
                }

                tmpsquare = Map.Instance.GetSquare(row + 1, col);
                obj[3] = square.GetSquareObject().transform.FindChild("up").gameObject;
                if (tmpsquare == null || (tmpsquare != null && tmpsquare.squareType == SquareType.empty)) {
                    obj[3].SetActive(true);
                }
                
                // A corner piece appears only when both adjoining edges are shown and the diagonal
                // cell is also off the board or empty. activeInHierarchy also requires the square
                // object itself to be active, so an inactive square shows no corners.
                if (obj[0].activeInHierarchy && obj[2].activeInHierarchy) {
                    tmpsquare = Map.Instance.GetSquare(row - 1, col - 1);
                    if (tmpsquare == null || (tmpsquare != null && tmpsquare.squareType == SquareType.empty)) {
                        square.GetSquareObject().transform.FindChild("leftdown").gameObject.SetActive(true);
                    }
                }
                if (obj[0].activeInHierarchy && obj[3].activeInHierarchy) {
                    tmpsquare = Map.Instance.GetSquare(row + 1, col - 1);
                    if (tmpsquare == null || (tmpsquare != null && tmpsquare.squareType == SquareType.empty)) {
                        square.GetSquareObject().transform.FindChild("lefttop").gameObject.SetActive(true);
                    }
                }
                if (obj[1].activeInHierarchy && obj[2].activeInHierarchy) {
                    tmpsquare = Map.Instance.GetSquare(row - 1, col + 1);
                    if (tmpsquare == null || (tmpsquare != null && tmpsquare.squareType == SquareType.empty)) {
                        square.GetSquareObject().transform.FindChild("rightdown").gameObject.SetActive(true);
                    }
                }
                if (obj[1].activeInHierarchy && obj[3].activeInHierarchy) {
                    tmpsquare = Map.Instance.GetSquare(row + 1, col + 1);
                    if (tmpsquare == null || (tmpsquare != null && tmpsquare.squareType == SquareType.empty)) {
                        square.GetSquareObject().transform.FindChild("righttop").gameObject.SetActive(true);
                    }
                }


                
            }
        }
    }

    // 맵에 필요한 행과 열에 스퀘어를 생성 
    public void GenSquare(int row, int col) {
        
        Square newSquare = null;
        // Empty squares are still created and added, without their objects loaded. This keeps one
        // list entry per cell, so row * maxCol + col stays valid.
        int type = mapSquare[row * maxCol + col];
        SquareType mSqType = (SquareType)type;
        newSquare = new Square(row, col, mSqType);
        newSquare.SetParent(GamePlay.Instance.prefab_square);
        if (mSqType != SquareType.empty) {
            newSquare.LoadObjects();
        }
        squares.Add(newSquare); // 리스트(행렬)에 추가
    }

    // 각 스퀘어에 아이템 장착
    

    public void GenItems() {
        // Only squares that can take an item are filled. A code of 0 or more in mapItem places
        // that exact type. A negative code asks GenItemInit for a random type that would not
        // complete a line with pieces placed earlier in this pass.
        int lavaCount = 0;
        for (int row = 0; row < maxRow; row++) {
            for (int col = 0; col < maxCol; col++) {
                Square square = Map.Instance.GetSquare(row, col);
                if (square.CanMoveItemIn()) {
                    int type = mapItem[row * maxCol + col];
                    if (type >= 0) {
                        GenItem(square, (ItemType)type).NormalIn(square);
                                                   
                        // Lava and bag pieces also register their square with the matching cumber
                        // event. The event is created the first time one of these pieces is met.
                        switch ((ItemType)type) {
                            case ItemType.lava:
                                if (GamePlay.Instance.eventManager.GetCumberEvent(CumberEventType.event_lava) == null) {
                                    GamePlay.Instance.eventManager.AddCumberEvent(CumberEventType.event_lava);
                                }
                                CumberEventManager.Instance.GetCumberEvent(CumberEventType.event_lava).AddEvent(square);
                                lavaCount++;
                                break;
                            case ItemType.bag:
                                if (GamePlay.Instance.eventManager.GetCumberEvent(CumberEventType.event_bag) == null) {
                                    GamePlay.Instance.eventManager.AddCumberEvent(CumberEventType.event_bag);
                                }
                                CumberEventManager.Instance.GetCumberEvent(CumberEventType.event_bag).AddEvent(square);
                                break;
                        }

                    } else {
                        GenItemInit(square).NormalIn(square);
                    }
                    
                }
            }
        }
        // If a lava event exists, the lava mission's amount is overwritten with the number of lava
        // pieces placed in this pass.
        if (GamePlay.Instance.eventManager.GetCumberEvent(CumberEventType.event_lava) != null) {
            Mission lava = LevelData.GetMission(MissionType.lava); 
            if (lava != null) {
                lava.amount = lavaCount;
            }
        }
        // Turns the counts raised by GetItemClass during the fill into the common weights used for
        // pieces that drop in later.
        ResettingCommonPuzzlesProbability();
    }

    public void ReGenItems() {
        StartCoroutine(OnReGenItems());
    }

    IEnumerator OnReGenItems() {
        // Input is blocked and the hint and cursor are cleared before any piece moves. Only
        // squares passing CanMoveItemOut take part, so other cells keep what they hold.
        List<Square> list = new List<Square>();
        float time = GamePlay.Instance.SufflingTime;

        GamePlay.Instance.BlockInput(true);
        GamePlay.Instance.UnHint();
        GamePlay.Instance.BlockCursorDisable();

        for (int row = 0; row < maxRow; row++) {
            for (int col = 0; col < maxCol; col++) {
                Square square = Map.Instance.GetSquare(row, col);
                if (square.CanMoveItemOut()) {
                    list.Add(square);
                }
            }
        }

        ListShuffle(list);
        // By this point ListShuffle has handed each square its new piece through SetItem.
        // SuffleMoveIn is given that same square as its destination.
        for (int i = 0; i < list.Count; i++) {
            list[i].GetItem().SuffleMoveIn(list[i]);
        }
        
        // The wait covers the shuffle animation. CheckCombine then clears any line the shuffle
        // still made, for example after a forced placement in ListShuffle.
        yield return new WaitForSeconds(time);
        yield return StartCoroutine(CheckCombine());

        GamePlay.Instance.CheckWin();

    }

    /// <summary>
    /// Shuffles the pieces with Fisher–Yates, then puts them back cell by cell, skipping any piece
    /// that would form three in a row with two neighbours on either side. When every remaining
    /// piece is skipped, lsubcount wraps to 0 and the first remaining piece is placed unchecked.
    /// </summary>
    public void ListShuffle(List<Square> list) {
        List<Item> subItems = new List<Item>();
        for (int i = 0; i < list.Count; i++) {
            subItems.Add(list[i].GetItem());
        }

        // Each pass draws index from 0..count-1 after count has been decremented. So with 3
        // pieces, the first pass swaps slot 2 with slot 0 or slot 1.
        int count = subItems.Count;
        while (count > 1) {
            count--;
            int index = Random.Range(0, count);
            Item tmp = subItems[index];
            subItems[index] = subItems[count];
            subItems[count] = tmp;
        }

        // lsubcount walks the shuffled pieces looking for one that fits cell list[shuffleIndex].
        // shuffleIndex advances once per placement, so cells are filled in the order they were
        // collected: row by row from row 0.
        int lsubcount = 0;
        int shuffleIndex = 0;

        while (subItems.Count > 0) {
            if (lsubcount > subItems.Count - 1) {
                lsubcount = 0;
            } else {
                // 매칭 체크
                int rowArg, colArg;
                ItemType itemtype;

                itemtype = subItems[lsubcount].itemType;
                rowArg = list[shuffleIndex].Row;
                colArg = list[shuffleIndex].Col;

                // The guards keep both inspected cells on the board. colArg > 1 means col - 2 is
                // at least 0, and colArg < maxCol - 2 means col + 2 is at most maxCol - 1. With
                // maxCol 8, the right-hand check runs for columns 0 to 5.
                if (colArg > 1) {
                    Square tmpSq = GetSquare(rowArg, colArg - 1);
                    if (tmpSq.CanMoveRemoveItem() && tmpSq.GetItem().itemType == itemtype) {
                        tmpSq = GetSquare(rowArg, colArg - 2);
                        if (tmpSq.CanMoveRemoveItem() && tmpSq.GetItem().itemType == itemtype) {
                            lsubcount++;
                            continue;
                        }
                    }
                }

                if (rowArg > 1) {
                    Square tmpSq = GetSquare(rowArg - 1, colArg);
                    if (tmpSq.CanMoveRemoveItem() && tmpSq.GetItem().itemType == itemtype) {
                        tmpSq = GetSquare(rowArg - 2, colArg);
                        if (tmpSq.CanMoveRemoveItem() && tmpSq.GetItem().itemType == itemtype) {
                            lsubcount++;
                            continue;
                        }
                    }
                }

                if (colArg < maxCol - 2) {
                    Square tmpSq = GetSquare(rowArg, colArg + 1);
                    if (tmpSq.CanMoveRemoveItem() && tmpSq.GetItem().itemType == itemtype) {
                        tmpSq = GetSquare(rowArg, colArg + 2);
                        if (tmpSq.CanMoveRemoveItem() && tmpSq.GetItem().itemType == itemtype) {
                            lsubcount++;
                            continue;
                        }
                    }
                }

                if (rowArg < maxRow - 2) {
                    Square tmpSq = GetSquare(rowArg + 1, colArg);
                    if (tmpSq.CanMoveRemoveItem() && tmpSq.GetItem().itemType == itemtype) {
                        tmpSq = GetSquare(rowArg + 2, colArg);
                        if (tmpSq.CanMoveRemoveItem() && tmpSq.GetItem().itemType == itemtype) {
                            lsubcount++;
                            continue;
                        }
                    }
                }

                // 매칭 체크는 여기까지
            }
            // This is reached either when all four checks pass or right after the wrap to 0. The
            // chosen piece leaves subItems, so the loop ends once every cell has been given
            // exactly one piece.
            list[shuffleIndex].SetItem(subItems[lsubcount]);
            subItems.RemoveAt(lsubcount);
            shuffleIndex++;
            lsubcount = 0;
        }   // while
    }

    public IEnumerator RemoveSpecialItem(Square clickedsq, string itemkey) {
        // Handles a booster used on clickedsq. Spoon, cane and pudding gather their targets into
        // one Combine, which goes through RemoveCombines with bOnlySelf set and then
        // CombineCheckDone. plus1 only raises points and returns before that.
        SelvezaLogger.Log("RemoveSpecialItem::selectitem = " + itemkey);

        List<Combine> combines = new List<Combine>();
        List<Item> subCombines = new List<Item>();
        Square tmpSq = null;

        if (itemkey.Equals(CognitoManager.key_item_spoon)) {
            // Collected from the last column down to 0, so subCombines[0] is the rightmost
            // removable piece in the row. The spoon effect therefore travels from right to left.
            for (int col = maxCol - 1; col >= 0; col--) {
                tmpSq = GetSquare(clickedsq.Row, col);
                if (tmpSq != null && tmpSq.CanMoveRemoveItem()) {
                    subCombines.Add(tmpSq.GetItem());
                }
            }

            yield return StartCoroutine(OnEffectSpoonItem(subCombines));

        } else if (itemkey.Equals(CognitoManager.key_item_cane)) {
            // Cane takes every removable piece on the board whose type equals the clicked piece's
            // type, wherever it sits.
            ItemType lItemType = clickedsq.GetItem().itemType;

            for (int row = 0; row < maxRow; row++) {
                for (int col = 0; col < maxCol; col++) {
                    tmpSq = GetSquare(row, col);
                    if (tmpSq != null && tmpSq.CanMoveRemoveItem() && tmpSq.GetItem().itemType == lItemType) {
                        subCombines.Add(tmpSq.GetItem());
                    }
                }
            }

            yield return StartCoroutine(OnEffectStickItem(clickedsq));
        } else if (itemkey.Equals(CognitoManager.key_item_pudding)) {
            // Covers the 3x3 block centred on the clicked cell. GetSquare returns null past the
            // edge, so at a board corner at most 4 cells can be taken.
            for (int row = 0; row < 3; row ++) {
                for (int col = 0; col < 3; col++) {
                    tmpSq = GetSquare(clickedsq.Row - 1 + row, clickedsq.Col - 1 + col);
                    if (tmpSq != null && tmpSq.CanMoveRemoveItem()) {
                        subCombines.Add(tmpSq.GetItem());
                    }
                }
            }

            yield return StartCoroutine(OnEffectPuddingItem(clickedsq));

        } else if (itemkey.Equals(CognitoManager.key_item_plus1)) {
            // Raises Point by 1 on every normal piece of the clicked type that can move out, with
            // a particle on each. Nothing is removed, so no cascade follows.
            ItemType lItemType = clickedsq.GetItem().itemType;

            for (int row = 0; row < maxRow; row++) {
                for (int col = 0; col < maxCol; col++) {
                    tmpSq = GetSquare(row, col);
                    if (tmpSq != null && tmpSq.CanMoveItemOut() && tmpSq.GetItem().itemType == lItemType && tmpSq.GetItem() as ItemNormal != null) {
                        OnEffectPlus1Item(tmpSq);
                        ItemNormal itemNormal = (ItemNormal)tmpSq.GetItem();
                        itemNormal.Point = itemNormal.Point + 1;
                    }
                }
            }
            Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Explosion, 2);
            yield break;
        }


        Combine combine = new Combine();
        combine.AddItems(subCombines);
        combines.Add(combine);

        yield return StartCoroutine(RemoveCombines(combines, true));
        yield return StartCoroutine(CombineCheckDone());
    }

    private IEnumerator OnEffectSpoonItem(List<Item> subCombines) {
        // The three booster effects reuse the pooled objects paticleItems[0], [1] and [2], only
        // switching them on and off. The spoon plays for 2 seconds at the first collected piece,
        // then tweens to the last one over EffectSpoonItemTime and waits that long before hiding.
        GameObject obj = GamePlay.Instance.paticleItems[0];
        obj.SetActive(true);
        obj.transform.localPosition = subCombines[0].GetStaysquare().Position;

        Animator animator = obj.GetComponent<Animator>();

        animator.SetTrigger("play");
        yield return new WaitForSeconds(2.0f);
        animator.SetTrigger("idle");
        obj.transform.DOLocalMove(subCombines[subCombines.Count - 1].GetStaysquare().Position, GamePlay.Instance.EffectSpoonItemTime);

        yield return new WaitForSeconds(GamePlay.Instance.EffectSpoonItemTime);

        obj.SetActive(false);
    }


    /// <summary>
    /// The fixed waits in the stick and pudding effects hold RemoveSpecialItem, which yields on
    /// them before anything is removed, until each animation has played.
    /// </summary>
    private IEnumerator OnEffectStickItem(Square square) {
        GameObject obj = GamePlay.Instance.paticleItems[1];
        obj.SetActive(true);
        obj.transform.localPosition = square.Position;

        Animator animator = obj.GetComponent<Animator>();

        animator.SetTrigger("play");
        yield return new WaitForSeconds(2.5f);
        animator.SetTrigger("idle");

        obj.SetActive(false);
    }

    private IEnumerator OnEffectPuddingItem(Square square) {
        GameObject obj = GamePlay.Instance.paticleItems[2];
        obj.SetActive(true);
        obj.transform.localPosition = square.Position;

        Animator animator = obj.GetComponent<Animator>();

        animator.SetTrigger("play");
        yield return new WaitForSeconds(2.33f);
        animator.SetTrigger("idle");

        obj.SetActive(false);
    }


    private void OnEffectPlus1Item(Square square) {
        GameObject obj;

        // Unlike the pooled booster effects, a new copy of particleList[0] is made for every
        // raised piece and destroyed after 2 seconds. It sits under the happy-time parent at z -2.
        obj = (GameObject)Instantiate(GamePlay.Instance.particleList[0]);
        obj.SetActive(true);
        obj.transform.SetParent(GamePlay.Instance.prefab_happytime);
        obj.transform.localPosition = new Vector3(square.PositionX, square.PositionY, -2f);
        obj.transform.localScale = new Vector3(1f, 1f, 1f);
        Destroy(obj, 2.0f);

    }

    public Item GenItem(Square square) {
        // Calls the three-argument form with allow3 false and no vertical offset, so the new piece
        // starts at the square itself.
        return GenItem(square, false, 0);
    }

    public Item GenItemInit(Square square) {
        // Used for the initial fill. Keeps every common type that would not make three with the
        // pieces already placed to its left or below, then picks one of those uniformly, ignoring
        // weights. GenItems fills from row 0 and column 0 upward, so only those directions hold
        // pieces yet.
        int row = square.Row;
        int col = square.Col;

        List<ItemType> itemExceptionList = new List<ItemType>();
        ItemType randomType = ItemType.red;
        if (GamePlay.Instance.bBlockTest) {
            // In block-test mode the type comes from testBlock with the rows flipped. For example,
            // row 0, column 2 reads index 7 * 8 + 2 = 58.
            randomType = (ItemType)testBlock[(7 - row) * 8 + col];
            return GetItemClass(square.Position, randomType);
        } else {
            Square tmpSq;
            int commonPuzzleCount = commonPuzzles.Count;
            for (int i = 0; i < commonPuzzleCount; i++) {
                bool bAllow = true;
                randomType = commonPuzzles[i].type;

                // A type is ruled out when the two cells to its left both hold it, or when the
                // cells two and three to its left both hold it. The row checks do the same with
                // the cells below. The guards col > 1 and col > 2 keep col - 2 and col - 3 on the
                // board.
                if (col > 1) {
                    tmpSq = GetSquare(row, col - 1);
                    if (tmpSq.GetItem() != null && tmpSq.GetItem().itemType == randomType) {
                        tmpSq = GetSquare(row, col - 2);
                        if (tmpSq.GetItem() != null && tmpSq.GetItem().itemType == randomType) {
                            bAllow = false;
                        }
                    }
                }
                if (col > 2) {
                    tmpSq = GetSquare(row, col - 2);
                    if (tmpSq.GetItem() != null && tmpSq.GetItem().itemType == randomType) {
                        tmpSq = GetSquare(row, col - 3);
                        if (tmpSq.GetItem() != null && tmpSq.GetItem().itemType == randomType) {
                            bAllow = false;
                        }
                    }
                }
                if (row > 1) {
                    tmpSq = GetSquare(row - 1, col);
                    if (tmpSq.GetItem() != null && tmpSq.GetItem().itemType == randomType) {
                        tmpSq = GetSquare(row - 2, col);
                        if (tmpSq.GetItem() != null && tmpSq.GetItem().itemType == randomType) {
                            bAllow = false;
                        }
                    }
                }
                if (row > 2) {
                    tmpSq = GetSquare(row - 2, col);
                    if (tmpSq.GetItem() != null && tmpSq.GetItem().itemType == randomType) {
                        tmpSq = GetSquare(row - 3, col);
                        if (tmpSq.GetItem() != null && tmpSq.GetItem().itemType == randomType) {
                            bAllow = false;
                        }
                    }
                }
                if (bAllow) {
                    itemExceptionList.Add(randomType);
                }
            }
        }
        // Random.Range with int bounds excludes the upper bound, so each allowed type is equally
        // likely.
        int result = Random.Range(0, itemExceptionList.Count);
        randomType = itemExceptionList[result];

        return GetItemClass(square.Position, randomType);
    }

    public Item GenItem(Square square, bool allow3, float createPostionY) {
        // Used for pieces that drop in. Draws a weighted type and, by chance, rejects one that
        // equals a neighbour. createPostionY lifts the start position above the square so the
        // piece can fall into place.
        int row = square.Row;
        int col = square.Col;

        List<ItemType> itemExceptionList = new List<ItemType>();
        ItemType randomType = ItemType.red;

        while (true) {
            bool bAllow = true;

            // puzzleProbability[0] is the percent chance of drawing from the mission list instead
            // of the common list.
            randomType = GetItemProbability(LevelData.puzzleProbability[0]);     // 아이템 확률                            

            // A type already rejected is simply drawn again, without being tested or counted a
            // second time.
            if (!itemExceptionList.Contains(randomType)) {
                Square tmpSq;
                // Each call to IsDestrictPuzzle rolls again. With a CROSS entry of 40, the left,
                // right and row-below neighbours are checked on about 40% of draws. The row-above
                // neighbour is checked on the MATCH3 share of draws.
                if (IsDestrictPuzzle(PuzzlePrb.CROSS)) {
                    if (col > 0) {
                        tmpSq = GetSquare(row, col - 1);
                        if (tmpSq.CanMoveRemoveItem() && tmpSq.GetItem().itemType == randomType) {
                            bAllow = false;
                        }
                    }
                    if (col < maxCol - 1) {
                        tmpSq = GetSquare(row, col + 1);
                        if (tmpSq.CanMoveRemoveItem() && tmpSq.GetItem().itemType == randomType) {
                            bAllow = false;
                        }
                    }
                    if (row > 0) {
                        tmpSq = GetSquare(row - 1, col);
                        if (tmpSq.CanMoveRemoveItem() && tmpSq.GetItem().itemType == randomType) {
                            bAllow = false;
                        }
                    }
                }
                if (IsDestrictPuzzle(PuzzlePrb.MATCH3)) {
                    if (row < maxRow - 1) {
                        tmpSq = GetSquare(row + 1, col);
                        if (tmpSq.CanMoveRemoveItem() && tmpSq.GetItem().itemType == randomType) {
                            bAllow = false;
                        }
                    }
                }

                if (bAllow) {
                    break;
                }

                itemExceptionList.Add(randomType);
            }
            // Once as many types have been rejected as the level allows, the loop stops. The last
            // drawn type is then used even though it was rejected; with six allowed types, the
            // sixth rejection ends the search.
            if (LevelData.limitLimitKind.Count <= itemExceptionList.Count) {
                break;
            }
        }

        // SmoothIn passes the gap between the path start and the square, so a new piece appears at
        // the top of its drop path.
        return GetItemClass(square.Position + new Vector3(0, createPostionY, 0), randomType);   // 스폰시 리젠높이 만큼 생성

    }

    public Item GenItem(Square square, ItemType itemType) {
        // Creates a fixed type for pieces defined by the map. It is still counted by GetItemClass
        // like any random piece.
        return GetItemClass(square.Position, itemType);
    }

    public void DecreaseCount(ItemType type) {
        // Only the common list is searched, so a type the level does not allow is ignored here and
        // in IncreaseCount.
        Puzzle puzzle = commonPuzzles.Find(delegate(Puzzle obj) {
            return obj.type == type;
        });
        if (puzzle != null) {
            puzzle.count--;
        }
    }

    public void IncreaseCount(ItemType type) {
        Puzzle puzzle = commonPuzzles.Find(delegate(Puzzle obj) {
            return obj.type == type;
        });
        if (puzzle != null) {
            puzzle.count++;
        }
    }

    public void InitItemProbability() {
        // Mission types map to item types by subtracting 1 from the enum value, the inverse of the
        // + 1 in GetAutoMoveItem. Missions whose type is not in limitLimitKind are skipped in both
        // loops.
        int alpha = 0;

        missionPuzzles.Clear();
        commonPuzzles.Clear();

        for (int i = 0; i < LevelData.requestMissions.Count; i++) {
            ItemType type = (ItemType)((int)(LevelData.requestMissions[i].missionType) - 1);
            if (LevelData.limitLimitKind.Contains(type)) {
                alpha += LevelData.requestMissions[i].amount;
            }
        }

        for (int i = 0; i < LevelData.requestMissions.Count; i++) {
            ItemType type = (ItemType)((int)(LevelData.requestMissions[i].missionType) - 1);
            if (LevelData.limitLimitKind.Contains(type)) {
                Puzzle puzzle = new Puzzle();
                puzzle.type = type;
                // Gives each mission its integer percent share of all counted mission amounts. For
                // example, missions of 30 and 10 get 3000 / 40 = 75 and 1000 / 40 = 25.
                puzzle.probability = LevelData.requestMissions[i].amount * 100 / alpha;

                missionPuzzles.Add(puzzle);
            }
        }

        for (int i = 0; i < LevelData.limitLimitKind.Count; i++) {
            Puzzle puzzle = new Puzzle();
            puzzle.type = LevelData.limitLimitKind[i];
            puzzle.count = 0;
            // Every common type starts with the same weight, 100 / count in integer division, so
            // six types get 16 each. GetItemProbability sums the weights, so the total does not
            // need to reach 100.
            puzzle.probability = 100 / LevelData.limitLimitKind.Count;

            commonPuzzles.Add(puzzle);
        }
    }

    private void ResettingCommonPuzzlesProbability() {
        // A type's weight falls with its share of all pieces created so far. Counts of 10, 20 and
        // 10 give a total of 40 and weights of 100 - 25 = 75, 100 - 50 = 50 and 75. So the most
        // common type is drawn least often.
        int total = 0;
        for (int i = 0; i < commonPuzzles.Count; i++) {
            total += commonPuzzles[i].count;
        }
        for (int i = 0; i < commonPuzzles.Count; i++) {
            Puzzle puzzle = commonPuzzles[i];
            puzzle.probability = 100 - (100 * puzzle.count / total);
        }

    }


    private ItemType GetItemProbability(int probability) {
        // A roll of 0..99 below probability picks the mission list; otherwise the common list is
        // used. With probability 30, about 30% of draws go to the mission list.
        int alpha = Random.Range(0, 100);

        List<Puzzle> puzzles = null;

        if (alpha >= probability) {
            puzzles = commonPuzzles;
        } else {
            puzzles = missionPuzzles;
        }

        int sum = 0;
        for (int i = 0; i < puzzles.Count; i++) {
            sum += puzzles[i].probability;
        }

        // This is a weighted pick over cumulative sums. Weights 75, 50 and 75 sum to 200; a roll
        // of 130 passes 75 and 125 and stops at 200, returning the third type.
        alpha = Random.Range(0, sum);

        int current = 0;
        for (int i = 0; i < puzzles.Count; i++) {
            current += puzzles[i].probability;
            if (alpha < current) {
                return puzzles[i].type;
            }
        }

        // Only reached when no cumulative sum exceeds the roll, as when the list is empty or all
        // its weights are 0, because Random.Range(0, 0) returns 0.
        alpha = Random.Range(0, puzzles.Count);     // Common만 한개 남았을때는 확률계산이 안되니 강제로 뽑는다.

        return (ItemType)alpha;

    }

    private bool IsDestrictPuzzle(PuzzlePrb prb) {
        // Returns true with the percent chance stored at the enum's index in puzzleProbability. If
        // a level's array is too short for that index, the rule never applies.
        int alpha = Random.Range(0, 100);
        int index = (int)prb;
        if (index >= LevelData.puzzleProbability.Length) {
            return false;
        }
        if (alpha < LevelData.puzzleProbability[index]) {
            return true;
        }
        return false;
    }

    private Item GetItemClass(UnityEngine.Vector3 vector3, ItemType itemType) {
        // Every created piece, random or fixed, raises its common count here.
        // ResettingCommonPuzzlesProbability later turns these counts into weights.
        IncreaseCount(itemType);

        Item item = null;
        // The six colours become ItemNormal and the three obstacle kinds become ItemObstruction.
        // Only ItemNormal pieces carry the Point and WillRemove values used below.
        switch (itemType) {
            case ItemType.red:
            case ItemType.orange:
            case ItemType.yellow:
            case ItemType.green:
            case ItemType.blue:
            case ItemType.violet:
                item = new ItemNormal(itemType);
                break;
            case ItemType.crocodile:
                item = new ItemObstruction(itemType);
                break;
            case ItemType.lava:
                item = new ItemObstruction(itemType);
                break;
            case ItemType.bag:
                item = new ItemObstruction(itemType);
                break;
        }

        item.LocalPosition = vector3;
        return item;
    }
    #endregion


    public Square GetSquare(int row, int col) {
        // Off-board coordinates give null rather than an exception, which the neighbour scans rely
        // on. Inside the board the index is row-major, so with maxCol 7, cell (2, 3) is
        // squares[17].
        if (row < 0 || row > maxRow - 1 || col < 0 || col > maxCol - 1) {
            return null;
        }
        return squares[row * maxCol + col];
    }

    public List<Combine> MoveFromUserCombine(Item stayItem, Item neighbor) {
        // Finds the lines made by a swap, checking each of the two swapped items along both axes.
        // Each line found is marked WillRemove and passed to SetCombine, anchored at the item's
        // square. A second-axis line that shares an item with an earlier line is merged into it as
        // a cross.
        List<Combine> findcustomCombines = new List<Combine>();
        List<Item> subCombines = new List<Item>();
        ItemType lItemType;  // 기준 아이템
        bool bCross = false;

        Item[] finditems = new Item[2];
        finditems[0] = stayItem;
        finditems[1] = neighbor;

        Square tmpSq;
        int row, col;
        for (int i = 0; i < 2; i++) {       // 두 아이템 모두 체크
            // 기준 row
            col = finditems[i].Col;
            row = finditems[i].Row;
            lItemType = finditems[i].itemType;
            // Bit k stands for the cell at offset k - 2 from the item, so bit 2 is the item's own
            // cell. The first scan varies the row and the second varies the column.
            int HCheckBit = 0;
            int VCheckBit = 0;

            // 가로 방향 체크
            for (int k = 0; k < 5; k++) {
                tmpSq = GetSquare(row - 2 + k, col);
                if (tmpSq != null) {
                    if (tmpSq.CanMoveRemoveItem() && tmpSq.GetItem().itemType == lItemType) {
                        HCheckBit = HCheckBit | (1 << (k & 31));
                    }
                }
            }

            // A run broken on one side keeps only the three-cell part that contains the centre.
            // 11101 has offsets +2, +1, 0 and -2 set; masking with 11100 drops the lone -2, so the
            // mask can then be tested against VHPattern as one run.
            if (HCheckBit == Convert.ToInt32("11101", 2)) {
                HCheckBit = HCheckBit & Convert.ToInt32("11100", 2);
            } else if (HCheckBit == Convert.ToInt32("10111", 2)) {
                HCheckBit = HCheckBit & Convert.ToInt32("00111", 2);
            }

            // A match on any pattern takes the set cells as one line. For example, mask 11110
            // covers offsets -1 to +2 and yields four items.
            for (int j = 0; j < VHPattern.Length; j++) {
                if (Convert.ToInt32(VHPattern[j], 2) == HCheckBit) {
                    for (int k = 0; k < 5; k++) {
                        if ((HCheckBit & 1 << k) != 0) {
                            tmpSq = GetSquare(row - 2 + k, col);
                            if (!subCombines.Contains(tmpSq.GetItem())) {
                                if (tmpSq.GetItem() as ItemNormal != null) {
                                    ((ItemNormal)tmpSq.GetItem()).WillRemove = true;
                                }
                                subCombines.Add(tmpSq.GetItem());
                            }
                        }
                    }

                    SetCombine(findcustomCombines, subCombines, finditems[i].GetStaysquare(), false);
                    subCombines.Clear();
                    break;
                }
            }

            // 세로 방향 체크
            for (int k = 0; k < 5; k++) {
                tmpSq = GetSquare(row, col - 2 + k);
                if (tmpSq != null) {
                    if (tmpSq.CanMoveRemoveItem() && tmpSq.GetItem().itemType == lItemType) {
                        VCheckBit = VCheckBit | (1 << (k & 31));
                    }
                }
            }

            if (VCheckBit == Convert.ToInt32("11101", 2)) {
                VCheckBit = VCheckBit & Convert.ToInt32("11100", 2);
            } else if (VCheckBit == Convert.ToInt32("10111", 2)) {
                VCheckBit = VCheckBit & Convert.ToInt32("00111", 2);
            }

            for (int j = 0; j < VHPattern.Length; j++) {
                if (Convert.ToInt32(VHPattern[j], 2) == VCheckBit) {
                    for (int k = 0; k < 5; k++) {
                        if ((VCheckBit & 1 << k) != 0) {
                            tmpSq = GetSquare(row, col - 2 + k);
                            if (!subCombines.Contains(tmpSq.GetItem())) {
                                // Meeting an item that is already in an earlier line marks this
                                // line as a cross, so SetCombine merges the two lines.
                                if (IsIncludeItem(findcustomCombines, tmpSq.GetItem())) {
                                    bCross = true;
                                }
                                if (tmpSq.GetItem() as ItemNormal != null) {
                                    ((ItemNormal)tmpSq.GetItem()).WillRemove = true;
                                }
                                subCombines.Add(tmpSq.GetItem());
                            }
                        }
                    }

                    SetCombine(findcustomCombines, subCombines, finditems[i].GetStaysquare(), bCross);
                    subCombines.Clear();
                    // Reset so that the next item's second-axis line starts without the cross
                    // flag.
                    bCross = false;
                    break;
                }
            }
        }   // 두 아이템 모두 체크

        return findcustomCombines;
    }


    // 조합 결과를 넣고 리턴
    private void SetCombine(List<Combine> combines, List<Item> subCombines, Square setSquare, bool bCross) {
        // Four items are typed by orientation: when the first two share a column the line runs
        // through rows and is match4RL, otherwise it is match4UD. Five or more become match5 and
        // are stored at once, without cross merging. Other counts keep the type Combine starts
        // with, unless bCross applies.
        Combine combine = new Combine();
        combine.AddItems(subCombines);
        combine.square = setSquare;

        if (subCombines.Count == 4) {
            if (subCombines[0].Col == subCombines[1].Col) {
                combine.type = CombineType.match4RL;
            } else {
                combine.type = CombineType.match4UD;
            }
        } else if (subCombines.Count >= 5) {
            combine.type = CombineType.match5;
            combines.Add(combine);
            subCombines.Clear();
            return;
        }

        // A cross takes over the first stored line that holds the anchor item and inherits match5
        // from it. It takes that line's other items, removing the anchor first because the new
        // line already holds it, and replaces the old line in the list.
        if (bCross) {
            combine.type = CombineType.cross;
            for (int j = 0; j < combines.Count; j++) {
                List<Item> tmparr = combines[j].GetItems();
                if (tmparr.Contains(setSquare.GetItem())) {
                    if (combines[j].type == CombineType.match5) {
                        combine.type = CombineType.match5;
                    }

                    tmparr.Remove(setSquare.GetItem());
                    combine.AddItems(tmparr);
                    combines.Remove(combines[j]);
                    break;
                }
            }
        }

        combines.Add(combine);
        subCombines.Clear();
    }

    private bool IsIncludeItem(List<Combine> combines, Item item) {
        for (int i = 0; i < combines.Count; i++) {
            if (combines[i].GetItems().Contains(item)) {
                return true;
            }
        }
        return false;
    }

    public IEnumerator CheckCombine() {
        // Scans the whole board, rows first and then columns, and builds a combine for every run
        // of three or more. If any are found it hands them to RemoveCombines, which calls back
        // here after each refill until no run is left.
        List<Combine> combines = new List<Combine>();
        List<Item> subCombines = new List<Item>();

        Square square = null;
        Square neighbor = null;
        Square setSquare = null;

        // 가로줄 체크
        for (int row = 0; row < maxRow; row++) {
            int col;
            // col stops at maxCol - 3 so that both look-ahead cells, col + 1 and col + 2, are on
            // the board. A mask of 11 means both equal the start piece.
            for (col = 0; col < maxCol - 2; col++) {
                square = GetSquare(row, col);
                int HCheckBit = 0x00;

                // 3개만 체크
                for (int j = 0; j < 2; j++) {
                    neighbor = GetSquare(row, col + 1 + j);
                    // CanMoveRemoveItem is tested before GetItem in each comparison, so a square
                    // without a removable piece never reaches the type test.
                    if (square.CanMoveRemoveItem() && neighbor.CanMoveRemoveItem() && square.GetItem().itemType == neighbor.GetItem().itemType) {
                        HCheckBit = HCheckBit | (1 << (j & 31));
                    }
                }

                // 3개 이상 찾았을 경우
                if (HCheckBit == Convert.ToInt32("11", 2)) {
                    // The run is extended to its end, and the scan goes on from the first cell that
                    // breaks it, or past the board edge, so the run is not found again.
                    for (int j = col; j <= maxCol; j++) {
                        // Example: for a row A A A A B starting at col 0, the run collects cols 0
                        // to 3, breaks on B at col 4 and sets col to 3. The loop's col++ then
                        // resumes the scan at col 4.
                        neighbor = GetSquare(row, j);
                        if (neighbor != null && square.CanMoveRemoveItem() && neighbor.CanMoveRemoveItem() && square.GetItem().itemType == neighbor.GetItem().itemType) {
                            if (neighbor.GetItem() as ItemNormal != null) {
                                ItemNormal itemNormal = (ItemNormal)neighbor.GetItem();
                                itemNormal.WillRemove = true;
                            }
                            subCombines.Add(neighbor.GetItem());
                        } else {
                            col = j - 1;
                            break;
                        }
                    }

                    SetCombine(combines, subCombines, square, false);
                    subCombines.Clear();
                }
            }
        }

        // 세로줄 체크
        bool bCross = false;

        // The column pass works the same way, but a piece already in a row line moves the anchor
        // to that piece's square and sets bCross. So an L or T shape becomes one cross combine
        // anchored at the crossing.
        for (int col = 0; col < maxCol; col++) {
            int row;
            for (row = 0; row < maxRow - 2; row++) {
                square = GetSquare(row, col);
                setSquare = square;
                int VCheckBit = 0x00;

                for (int j = 0; j < 2; j++) {
                    neighbor = GetSquare(row + j + 1, col);
                    if (square.CanMoveRemoveItem() && neighbor.CanMoveRemoveItem() && square.GetItem().itemType == neighbor.GetItem().itemType) {
                        VCheckBit = VCheckBit | (1 << (j & 31));
                    }
                }

                if (VCheckBit == Convert.ToInt32("11", 2)) {
                    for (int j = row; j <= maxRow; j++) {
                        neighbor = GetSquare(j, col);
                        if (neighbor != null && square.CanMoveRemoveItem() && neighbor.CanMoveRemoveItem() && square.GetItem().itemType == neighbor.GetItem().itemType) {
                            if (IsIncludeItem(combines, neighbor.GetItem())) {
                                setSquare = neighbor;
                                bCross = true;
                            }
                            if (neighbor.GetItem() as ItemNormal != null) {
                                ItemNormal itemNormal = (ItemNormal)neighbor.GetItem();
                                itemNormal.WillRemove = true;
                            }
                            subCombines.Add(neighbor.GetItem());
                        } else {
                            // As in the row pass, row = j - 1 plus the loop's row++ resumes the
                            // scan at the piece that ended the run.
                            row = j - 1;
                            break;
                        }
                    }

                    SetCombine(combines, subCombines, setSquare, bCross);
                    subCombines.Clear();
                    bCross = false;
                }
            }
        }

        // With nothing found the coroutine ends at once, which ends the cascade started by
        // RemoveCombines.
        if (combines.Count > 0) {
            yield return StartCoroutine(RemoveCombines(combines));
        }
    }

    public void BonusProcess(Vector3 vector) {
        StartCoroutine(OnBonusProcess(vector));
    }

    private void CreateHappyBack(Vector3 vector) {
        float x = 1;
        float y = 1;

        // Each call instantiates a new copy of particleList[7], tagged clone, at the given board
        // position with z -2, under the happy-time parent.
        GameObject obj = (GameObject)Instantiate(GamePlay.Instance.particleList[7]);
        obj.SetActive(true);
        obj.transform.SetParent(GamePlay.Instance.prefab_happytime);
        obj.transform.localPosition = new Vector3(vector.x, vector.y, -2);
        obj.tag = "clone";
        obj.transform.localScale = new Vector3(x, y, 1f);

    }

    // 해피타임
    IEnumerator OnBonusProcess(Vector3 vector) {

        // The intro runs only outside ME mode and while playing. It rings the board edge with
        // clone particles, using the same empty-or-off-board rule as RoundSquares, plays sounds,
        // and waits one frame at a time until the happy-time window closes.
        if (GamePlay.isMEMode == false && GamePlay.Instance.currentState == GameState.Playing) {
            
            // Half a square places each border particle on the edge between a square and its empty
            // neighbour.
            float distance = GamePlay.Instance.SQUARE_WIDTH / 2;
            Square tmpSq = null;
            for (int row = 0; row < maxRow; row++) {
                for (int col = 0; col < maxCol; col++) {
                    Square square = Map.Instance.GetSquare(row, col);
                    if (square.squareType == SquareType.empty) {
                        continue;
                    }
                    tmpSq = Map.Instance.GetSquare(row, col - 1);
                    if (tmpSq == null || (tmpSq != null && tmpSq.squareType == SquareType.empty)) {
                        CreateHappyBack(square.Position + new Vector3(-distance, 0, -2));
                    }

                    tmpSq = Map.Instance.GetSquare(row, col + 1);
                    if (tmpSq == null || (tmpSq != null && tmpSq.squareType == SquareType.empty)) {
                        CreateHappyBack(square.Position + new Vector3(distance, 0, -2));
                    }

                    tmpSq = Map.Instance.GetSquare(row - 1, col);
                    if (tmpSq == null || (tmpSq != null && tmpSq.squareType == SquareType.empty)) {
                        CreateHappyBack(square.Position + new Vector3(0, -distance, -2));
                    }

                    tmpSq = Map.Instance.GetSquare(row + 1, col);
                    if (tmpSq == null || (tmpSq != null && tmpSq.squareType == SquareType.empty)) {
                        CreateHappyBack(square.Position + new Vector3(0, distance, -2));
                    }
                }
            }
            
            Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Special, 2);           // happytime
            Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Explosion, 1);
            UIManager.Instance.WindowOpen(UIManager.Instance.objWindowHappytime);
            while (UIManager.Instance.objWindowHappytime.activeInHierarchy) {           // happytime open
                yield return null;
            }
            

        }
        // 3개 골라내기
        List<Square> bonusList = new List<Square>();

        // Picks up to three distinct random squares, fewer when fewer moves remain: 2 moves left
        // gives 2 picks. limitloop caps the tries at the number of cells, so a board with few
        // movable squares can end with fewer picks.
        int remainMoves = GamePlay.Instance.LimitMoves;
        int limitloop = maxCol * maxRow;
        int checkMove = remainMoves > 2 ? 3 : remainMoves;

        while (checkMove > 0) {
            limitloop--;
            if (limitloop < 0) {
                break;
            }
            int row = 0;
            int col = 0;
            row = Random.Range(0, maxRow);
            col = Random.Range(0, maxCol);

            Square square = Map.Instance.GetSquare(row, col);
            if (square.CanMoveItemOut()) {
                if (bonusList.Contains(square) == false) {
                    bonusList.Add(square);
                    checkMove--;
                }
            }
        }
       
        //Animation Start
        GameObject obj;
        List<GameObject> effects = new List<GameObject>();
        for (int i = 0; i < bonusList.Count; i++) {
            // Each pick flies a copy of particleList[8] from the given world position to its
            // square with an InBack ease. It takes one move off LimitMoves and waits out the
            // flight, so the picks play one after another.
            obj = (GameObject)Instantiate(GamePlay.Instance.particleList[8]);
            obj.SetActive(true);
            effects.Add(obj);
            obj.transform.SetParent(GamePlay.Instance.prefab_happytime);
            // The position is set in world space first and z is then reset in local space, so only
            // x and y come from vector.
            obj.transform.position = new Vector3(vector.x, vector.y, -1f);
            obj.transform.localPosition = new Vector3(obj.transform.localPosition.x, obj.transform.localPosition.y, -2f);
            obj.transform.localScale = new Vector3(0.392f, 0.392f, 1f);

            Sequence mySequence = DOTween.Sequence();
            mySequence.Append(obj.transform.DOLocalMoveX(bonusList[i].Position.x, GamePlay.Instance.BonusAnimationTime).SetEase(Ease.InBack, 1f))
                .Join(obj.transform.DOLocalMoveY(bonusList[i].Position.y, GamePlay.Instance.BonusAnimationTime).SetEase(Ease.InBack, 1f));


            GamePlay.Instance.LimitMoves--;
            UIManager.Instance.SetLimitMoveText(GamePlay.Instance.LimitMoves);
            Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Special, 4);

            yield return new WaitForSeconds(GamePlay.Instance.BonusAnimationTime);
        }
        for (int i = 0; i < effects.Count; i++) {
            Destroy(effects[i]);
        }

        effects.Clear();



        List<Combine> combines = new List<Combine>();
        List<Item> subCombines = new List<Item>();
        for (int i = 0; i < bonusList.Count; i++) {
            Square neighbor = null;
            // Every normal removable piece in the picked square's column and row is marked
            // WillRemove and gathered. The WillRemove test keeps a piece where two lines cross,
            // even across picks, from being gathered twice.
            for (int row = 0; row < maxRow; row++) {        // 세로줄
                neighbor = GetSquare(row, bonusList[i].Col);
                if (neighbor.CanMoveRemoveItem() && neighbor.GetItem() as ItemNormal != null) {
                    ItemNormal itemNormal = (ItemNormal)neighbor.GetItem();
                    if (itemNormal.WillRemove == false) {
                        itemNormal.WillRemove = true;
                        subCombines.Add(neighbor.GetItem());
                    }
                }
            }
            for (int col = 0; col < maxCol; col++) {        // 가로줄
                neighbor = GetSquare(bonusList[i].Row, col);
                if (neighbor.CanMoveRemoveItem() && neighbor.GetItem() as ItemNormal != null) {
                    ItemNormal itemNormal = (ItemNormal)neighbor.GetItem();
                    if (itemNormal.WillRemove == false) {
                        itemNormal.WillRemove = true;
                        subCombines.Add(neighbor.GetItem());
                    }
                }
            }

            MissionManager.Instance.AddScore(GamePlay.Instance.bonusScoreCrossPuzzle, MissionType.score);
            // i runs from 0 to 2 at most, so these are the three pooled explosion_3x3 slots, one
            // per pick.
            obj = GamePlay.Instance.particleList[3 + i];
            obj.transform.localPosition = new Vector3(bonusList[i].Position.x, bonusList[i].Position.y, obj.transform.localPosition.z);
            obj.SetActive(true);
            effects.Add(obj);
        }

        Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Explosion, 1);
        yield return new WaitForSeconds(GamePlay.Instance.EffectLineTime);

        for (int i = 0; i < effects.Count; i++) {       // 터뜨리기
            effects[i].SetActive(false);
        }

        // All lines form one combine, with no type set here. RemoveCombines removes it with
        // bOnlySelf false, and CombineCheckDone then finishes the turn.
        Combine combine = new Combine();
        combine.AddItems(subCombines);
        combines.Add(combine);

        yield return StartCoroutine(RemoveCombines(combines));
        yield return StartCoroutine(CombineCheckDone());
    }

    private void ResetItemPointNoUpdatedupdated() {
        // Points last one round. A piece raised during this cascade has Updated cleared and keeps
        // its Point; any other normal piece drops to 0. CombineCheckDone runs this after each
        // cascade.
        Square square = null;
        for (int row = 0; row < maxRow; row++) {
            for (int col = 0; col < maxCol; col++) {
                square = GetSquare(row, col);
                if (square.CanMoveItemOut() && square.GetItem() as ItemNormal != null) {
                    ItemNormal itemNormal = (ItemNormal)square.GetItem();
                    if (itemNormal.Updated) {
                        itemNormal.Updated = false;
                    } else {
                        itemNormal.Point = 0;
                    }
                }
            }
        }
    }

    private IEnumerator OccurePoint(List<Combine> combines, bool bOnlySelf = false) {
        // Works from the front of the list until it is empty, rather than by index, because
        // OnEffect5Show can take other combines out of the list while it runs.
        while (combines.Count != 0) {
            Combine combine = combines[0];
            if (combine != null) {
                // match3 gives 1 point to neighbours. A four gives 1 to neighbours and 2 along its
                // line. A cross gives 2 along both its row and its column, plus 1 to neighbours.
                // Each point is granted only if its roll in SetProbablityPoint succeeds.
                if (combine.type == CombineType.match3) {
                    IncreasePointNeighbors(combine, 1);
                    MissionManager.Instance.AddScore(GamePlay.Instance.bonusScore3Puzzle, MissionType.score);
                    // 기본점수 ++
                } else if (combine.type == CombineType.match4RL || combine.type == CombineType.match4UD) {
                    Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Explosion, 3);             // 4개 효과음
                    int direction = 0;

                    // match4RL, a four along a column, maps to direction 1 (the column) for both
                    // the line effect and IncreasePointLine. match4UD maps to 0, the row.
                    if (combine.type == CombineType.match4RL) {
                        direction = 1;
                    } else {
                        direction = 0;
                    }
                    
                    yield return StartCoroutine(OnEffectShowLine(combine.square.Position, GamePlay.Instance.ItemRemoveAnimationTime, direction, 3));
                    IncreasePointNeighbors(combine, 1);
                    IncreasePointLine(combine, direction, 2);
                    MissionManager.Instance.AddScore(GamePlay.Instance.bonusScore4Puzzle, MissionType.score);
                } else if (combine.type == CombineType.match5) {
                    Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Explosion, 3);             // 5개 효과음
                    yield return StartCoroutine(OnEffect5Show(combines, combine));
                    MissionManager.Instance.AddScore(GamePlay.Instance.bonusScore5Puzzle, MissionType.score);
                } else if (combine.type == CombineType.cross) {
                    Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Explosion, 3);             // crosss 효과음
                    yield return StartCoroutine(OnEffectCrossShow(combine.square));
                    IncreasePointLine(combine, 0, 2);
                    IncreasePointLine(combine, 1, 2);
                    IncreasePointNeighbors(combine, 1);
                    MissionManager.Instance.AddScore(GamePlay.Instance.bonusScoreCrossPuzzle, MissionType.score);
                }

                // bOnlySelf is passed on as received. In this class only RemoveSpecialItem passes
                // true.
                yield return StartCoroutine(combine.DestoryAnimation(bOnlySelf));
                combines.Remove(combine);
            }
        }
    }

    private IEnumerator OnEffectShowLine(Vector3 vector, float time, int direction, int effect) {
        // Direction 1 picks the vertical four effect. Both the line effect and the cross effect
        // are shown for Effect5AnimationGapTime.
        GameObject obj = GamePlay.Instance.particleList[(direction == 1 ? (int)ParticleStyle.explosion_4_vertical : (int)ParticleStyle.explosion_4_horizen)];
        obj.transform.localPosition = new Vector3(vector.x, vector.y, obj.transform.localPosition.z);
        obj.SetActive(true);

        yield return new WaitForSeconds(GamePlay.Instance.Effect5AnimationGapTime);

        obj.SetActive(false);
    }

    private IEnumerator OnEffectCrossShow(Square square) {
        GameObject obj = GamePlay.Instance.particleList[(int)ParticleStyle.explosion_3x3_1];
        obj.transform.localPosition = new Vector3(square.PositionX, square.PositionY, obj.transform.localPosition.z);
        obj.SetActive(true);

        yield return new WaitForSeconds(GamePlay.Instance.Effect5AnimationGapTime);

        obj.SetActive(false);
    }

    private IEnumerator OnEffect5Show(List<Combine> combines, Combine combine) {
        Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Special, 0);               // match 5 special 효과음
        List<Item> items = new List<Item>();
        // A five clears every movable piece of its type. A piece already set to go in another line
        // has that line dropped from combines, so it is not scored twice; any other piece loses
        // its points. All such pieces are then marked and added to this combine.
        ItemType type = combine.GetItems()[0].itemType;
        for (int row = 0; row < maxRow; row++) {    
            for (int col = 0; col < maxCol; col++) {
                Square square = Map.Instance.GetSquare(row, col);
                if (square.CanMoveItemOut() && square.GetItem().itemType == type) {
                    if (square.GetItem() as ItemNormal != null) {
                        ItemNormal itemNormal = (ItemNormal)square.GetItem();
                        if (itemNormal.WillRemove) {
                            RemoveItemInList(combines, square.GetItem());
                        } else {
                            itemNormal.Point = 0;
                        }
                        itemNormal.WillRemove = true;
                    }
                    combine.AddItem(square.GetItem());
                    items.Add(square.GetItem());
                }
            }
        }

        GameObject obj = GamePlay.Instance.particleList[(int)ParticleStyle.explosion_5];
        obj.transform.localPosition = new Vector3(combine.square.PositionX, combine.square.PositionY, obj.transform.localPosition.z);
        obj.SetActive(true);

        yield return new WaitForSeconds(GamePlay.Instance.Effect5AnimationGapTime);

        obj.SetActive(false);
    }

    /// <summary>
    /// The combines that hold the item are collected, then removed from combines.
    /// </summary>
    private void RemoveItemInList(List<Combine> combines, Item item) {

        // Matches are gathered into a separate list first, so that removing them does not disturb
        // the index loop over combines.
        List<Combine> findcombines = new List<Combine>();
        for (int i = 0; i < combines.Count; i++) {
            if (combines[i].GetItems().Contains(item)) {
                findcombines.Add(combines[i]);
            }
        }
        for (int i = 0; i < findcombines.Count; i++) {
            combines.Remove(findcombines[i]);
        }
    }

    private void IncreasePointLine(Combine combine, int direction, int point) {
        // Direction 0 covers the whole row of the combine's anchor square and 1 covers its whole
        // column. The combine's own pieces are skipped, and empty cells pass a null that
        // SetProbablityPoint ignores.
        List<Item> arrItems = combine.GetItems();
        if (direction == 0) {       // Horizontal
            for (int i = 0; i < maxCol; i++) {
                Square square = GetSquare(combine.square.Row, i);
                if (arrItems.Contains(square.GetItem()) == false) {
                    SetProbablityPoint(square.GetItem(), point);
                }
            }
        } else {                    // Vertical
            for (int i = 0; i < maxRow; i++) {
                Square square = GetSquare(i, combine.square.Col);
                if (arrItems.Contains(square.GetItem()) == false) {
                    SetProbablityPoint(square.GetItem(), point);
                }
            }
        }
    }
    private void SetProbablityPoint(Item itemArg, int point) {
        if (itemArg == null) {
            return;
        }
        int probability = 0;

        // Pieces on squares that cannot move an item out are left alone.
        if (itemArg.GetStaysquare() != null) {
            if (!itemArg.GetStaysquare().CanMoveItemOut()) {
                return;
            }
        }

        // Integer division turns 0..9999 into 0..99, so a neighborPointProbability of 30 grants a
        // point on about 30% of rolls.
        probability = Random.Range(0, 10000) / 100;

        if (probability < GamePlay.Instance.neighborPointProbability && itemArg as ItemNormal != null) {
            ItemNormal item = (ItemNormal)itemArg;
            // Points add up within a cascade but restart from a stale value. A piece at Point 3
            // that is not yet Updated goes to 1 on a gain of 1, then to 2 on the next gain.
            if (item.Updated) {
                item.Point += point;
            } else {
                item.Point = point;
                item.Updated = true;
            }
            item.GetPointAnimation();
        }
    }

    private void IncreasePointNeighbors(Combine combine, int point) {        // 이웃한 제이루시드 포인트증가수
        // Each combine piece rolls once for each neighbour outside the combine. The list is
        // cleared after every piece, so a neighbour next to two combine pieces gets two rolls and,
        // once Updated, can gain twice.
        List<Item> arrItems = new List<Item>();  // 중복방지용
        List<Square> neighbors;
        Item item;

        // 가운데 포함한 3x3 영역
        List<Item> listCombine = combine.GetItems();

        for (int t = 0; t < listCombine.Count; t++) {
            item = listCombine[t];
            if (item.GetStaysquare() != null) {
                neighbors = item.GetStaysquare().GetNeighbors();
                for (int i = 0; i < neighbors.Count; i++) {
                    if (!combine.GetItems().Contains(neighbors[i].GetItem()) && neighbors[i].CanMoveItemOut()) {
                        arrItems.Add(neighbors[i].GetItem());
                    }
                }
                if (arrItems.Count != 0) {
                    for (int j = 0; j < arrItems.Count; j++) {
                        SetProbablityPoint(arrItems[j], point);
                    }
                }
                arrItems.Clear();
            }
        }
    }

    public IEnumerator RemoveCombines(List<Combine> combines, bool bOnlySelf = false) {
        // explosionCount rises once per call, which is once per step of a cascade, since
        // CheckCombine calls back in after every refill.
        GamePlay.Instance.explosionCount += 1;

        GamePlay.Instance.UnHint();
        yield return StartCoroutine(OccurePoint(combines, bOnlySelf));
        // The order matters: pieces are scored and destroyed, the holes are refilled, and only
        // then is the new board scanned. The weights are updated after the whole nested cascade
        // has returned.
        yield return StartCoroutine(SmoothIn());
        yield return StartCoroutine(CheckCombine());             //  새로 드랍된 튜브 조합 찾기 
        ResettingCommonPuzzlesProbability();
    }

    public IEnumerator CombineCheckDone() {
        SelvezaLogger.Log("CombineCheckDone::" + GamePlay.Instance.currentState);
        // Cumber events, such as lava and bag, only advance while the game is in the Playing
        // state.
        if (GamePlay.Instance.currentState == GameState.Playing) {
            yield return StartCoroutine(GamePlay.Instance.eventManager.EventProcess());
        }

        ResetItemPointNoUpdatedupdated();
        GamePlay.Instance.CheckWin();
    }

    // 스무스 드롭 처리
    public IEnumerator SmoothIn() {
        // Fills holes column by column from row 0 upward. For each square that can take an item,
        // every head cell from that row up asks SearchCanMoveBlockUp for a source and a path. The
        // source's piece drops down the path to the head, or a new piece is made when the head
        // itself is returned.
        List<Vector3> path = new List<Vector3>(); bool bDelay = false;
        bDelay = false;
        for (int col = 0; col < maxCol; col++) {
            int headCol = col;
            Square head = null;
            Square target = null;

            for (int row = 0; row < maxRow; row++) {
                Square square = GetSquare(row, col);
                if (square.CanMoveItemIn()) {
                    for (int k = row; k < maxRow; k++) {
                        head = GetSquare(k, headCol);
                        // Heads that cannot take a piece are passed over. A head with no source
                        // ends the walk up this column.
                        if (head.CanMoveItemIn() == false) continue;
                        path.Clear();
                        target = head.SearchCanMoveBlockUp(path);
                        if (target != null) {
                            if (target == head) {
                                // When target is head there is no piece above, so a fresh one is
                                // generated at the path's start above the chain and dropped into place.
                                GenItem(target, true, path[0].y - target.Position.y).DropIn(target, path);
                            } else {
                                target.GetItem().DropIn(head, path);
                                target.SetItem(null);
                            }
                            bDelay = true;
                            // CanSearchDirection may point one column aside. headCol follows it by
                            // one step, so the next head lies along a diagonal drop.
                            target = head.CanSearchDirection();
                            if (target != null) {
                                if (headCol > target.Col) {
                                    headCol--;
                                } else if (headCol < target.Col) {
                                    headCol++;
                                }
                            }
                        } else {
                            break;
                        }
                    }
                    // The short gap after each filled square staggers the drops. headCol goes back
                    // to the scanned column before the next row.
                    yield return new WaitForSeconds(GamePlay.Instance.SmoothMovingGapTime);
                }
                headCol = col;
            }
        }

        // A final wait of ItemDropSpeed, only when something moved, lets the last drops land
        // before CheckCombine scans.
        if (bDelay)
            yield return new WaitForSeconds(GamePlay.Instance.ItemDropSpeed);
    }

    
    public List<Item> FindNextMove(bool bAllReturn) {
        // Finds swaps that would make a line by looking for two equal pieces side by side or one
        // cell apart. ScreeningNextMove then looks for a third piece that could move into the open
        // cell. With bAllReturn set, every such piece is returned once; otherwise one random
        // candidate's pieces. When nothing is found the list is empty, because ScreeningNextMove
        // always clears it.
        List<Combine> combines = new List<Combine>();
        List<Item> nextmovelist = new List<Item>();

        // 다음 이동을 찾고 넣음

        int res,res2;
        Square square = null;
        Square neighbor = null;
        for (int row = 0; row < maxRow; row++) {
            for (int col = 0; col < maxCol - 1; col++) {
                square = GetSquare(row, col);
                if (square.CanMoveRemoveItem() == false) {
                    continue;
                }

                // res is a 4-bit mask over columns col - 1 to col + 2, from bit 3 down to bit 0.
                // Bit 2, the start piece, is preset as 4. (1 - i & 31) parses as ((1 - i) & 31),
                // so col + 1 sets bit 1 and col + 2 sets bit 0.
                res = 4;
                // 하나의 제거 아이템을 찾았을 경우, 동일한 3개 체크
                for (int i = 0; i < 2; i++) {
                    neighbor = GetSquare(row, ((col + 1) + i));
                    if (neighbor == null) {
                        break;
                    }
                    if (square.CanMoveRemoveItem() && neighbor.CanMoveRemoveItem() && square.GetItem().itemType == neighbor.GetItem().itemType) {
                        res = res | (1 << (1 - i & 31));
                    }

                }

                // 0110 is a pair at col and col + 1 with col + 2 different; 0101 is a gap, with
                // equal pieces at col and col + 2. Three in a row (0111) is skipped. After a pair,
                // col++ steps past the partner so the pair is not found again from its second
                // piece.
                if (res == Convert.ToInt32("0110", 2) || res == Convert.ToInt32("0101", 2)) {
                    ScreeningNextMove(res, combines, nextmovelist, square, 0);
                    if (res == Convert.ToInt32("0110", 2)) col++;
                }
            }
        }
        // The same scan runs down each column, with the row taking the place of the column and
        // direction set to 1.
        for (int col = 0; col < maxCol; col++) {
            for (int row = 0; row < maxRow - 1; row++) {
                square = GetSquare(row, col);
                if (square.CanMoveRemoveItem() == false) {
                    continue;
                }
                res2 = 4;
                for (int i = 0; i < 2; i++) {
                    neighbor = GetSquare(((row + 1) + i), col);
                    if (neighbor == null) {
                        break;
                    }
                    if (square.CanMoveRemoveItem() && neighbor.CanMoveRemoveItem() && square.GetItem().itemType == neighbor.GetItem().itemType) {
                        res2 = res2 | (1 << (1 - i & 31));
                    }

                }

                if (res2 == Convert.ToInt32("0110", 2) || res2 == Convert.ToInt32("0101", 2)) {
                    ScreeningNextMove(res2, combines, nextmovelist, square, 1);
                    if (res2 == Convert.ToInt32("0110", 2)) row++;
                }
            }
        }

        if (combines.Count != 0) {
            if (bAllReturn) {
                List<Item> returnall = new List<Item>();
                List<Item> itemsall;
                for (int k = 0; k < combines.Count; k++) {
                    itemsall = combines[k].GetItems();
                    for (int j = 0; j < itemsall.Count; j++) {
                        if (returnall.Contains(itemsall[j]) == false) {
                            returnall.Add(itemsall[j]);
                        }
                    }
                }
                return returnall;
            } else {
                // Without bAllReturn, each candidate combine is equally likely to be chosen.
                int randomIndex = Random.Range(0, combines.Count);
                return combines[randomIndex].GetItems();
            }
        }

        return nextmovelist;
    }

    private void ScreeningNextMove(int checkbit, List<Combine> combines, List<Item> nextmovelist, Square square, int direction) {
        // For a pair the open cells are col - 1 and col + 2; for a gap the open cell is col + 1.
        // start sets where the loop begins, and a clear bit (3 - i) for the cell at col - 1 + i
        // marks it open. outsq is the partner at col + 1 for a pair, or the piece at col + 2 for a
        // gap.
        if (square == null) {
            return;
        }

        int row, col; int start = 0; ItemType itemtype;
        bool bCheckFlag = false;
        Square outsq = null;

        row = square.Row; col = square.Col;
        itemtype = square.GetItem().itemType;
        if (checkbit == Convert.ToInt32("0110", 2)) {
            start = 0;
        } else {
            start = 1;
        }

        if (direction == 0) {
            outsq = GetSquare(row, (col + 1) + start);
        } else {
            outsq = GetSquare((row + 1) + start, col);
        }

        nextmovelist.Add(square.GetItem());
        nextmovelist.Add(outsq.GetItem());

        for (int i = start; i < 4; i++) {
            Square tmptemp = null;
            if (direction == 0) {
                tmptemp = GetSquare(row, (col - 1) + i);
            } else {
                tmptemp = GetSquare((row - 1) + i, col);
            }
            if ((checkbit & 1 << (3 - i)) == 0 && tmptemp != null && tmptemp.CanMoveItemOut()) {

                List<Square> AroundList = tmptemp.GetNeighbors();
                Square aroundSq = null;
                for (int j = 0; j < AroundList.Count; j++) {
                    aroundSq = AroundList[j];
                    // The neighbours of an open cell are searched for a piece of the same type,
                    // skipping the two known pieces and any cell that cannot move out. The first
                    // match found completes the set and ends the search.
                    if (aroundSq == square || aroundSq == outsq || aroundSq.CanMoveItemOut() == false) {
                        continue;
                    } else {
                        if (aroundSq.GetItem() != null) {
                            if (aroundSq.GetItem().itemType == itemtype) {
                                nextmovelist.Add(aroundSq.GetItem());
                                bCheckFlag = true;
                                break;
                            }
                        }
                    }
                }

                if (bCheckFlag) {
                    break;
                }
            }
        }

        // Only a full set of three becomes a candidate combine. The list is cleared either way,
        // ready for the caller's next check.
        if (nextmovelist.Count >= 3) {
            Combine combine = new Combine();
            combine.AddItems(nextmovelist);
            combines.Add(combine);

        }

        nextmovelist.Clear();
    }

    public void RemoveMap() {
        for (int i = 0; i < squares.Count; i++) {
            squares[i].RemoveAllObjects();
        }
        squares.Clear();
    }


    /// <summary>
    /// 자동 이동.
    /// </summary>
    public void GetAutoMoveItem(List<Item> findNextMove) {
        Item first = null, next = null;
        Mission firstmission = null;
        CombineType firtCombinetype = CombineType.none;
        Item tmpitem = null;

        // Chooses one swap among the suggested pieces and performs it. Each candidate is tested
        // with MadeCrossCheck against every neighbour of a different type. A frozen, crocodile or
        // five result is taken and ends that piece's neighbour loop. Ordinary lines prefer an
        // unfinished mission, and a new option is dropped when the stored piece's row is lower
        // than its neighbour's row.
        for (int i = 0; i < findNextMove.Count; i++) {
            tmpitem = findNextMove[i];
            if (tmpitem.GetStaysquare().CanMoveItemOut() == false) {
                continue;
            }

            CombineType tmpCombinetype = CombineType.none;
            bool bSpecial = false;

            // Mission types are one above item types, matching the - 1 in InitItemProbability.
            Mission tmpmission = MissionManager.Instance.GetMission((MissionType)((int)tmpitem.itemType + 1));

            List<Square> neighborslist = tmpitem.GetStaysquare().GetNeighbors();
            Square tmpsq;
            for (int j = 0; j < neighborslist.Count; j++) {
                tmpsq = neighborslist[j];
                if (tmpsq.CanMoveItemOut() == false || tmpsq.GetItem().itemType == tmpitem.itemType) {
                    continue;
                }
                tmpCombinetype = MadeCrossCheck(tmpitem.GetStaysquare(), tmpsq);

                // A result with no case here, such as matchlava, leaves the switch and is taken
                // like any other. Inside a case, continue skips this neighbour and break accepts
                // it.
                switch (tmpCombinetype) {
                    case CombineType.none:
                        continue;
                    case CombineType.matchfrozn:       // 얼음포함시
                    case CombineType.matchcrocodile:    // 악어 포함시
                    case CombineType.match5:             // 매치 5 포함시
                        {
                            bSpecial = true;
                        }
                        break;
                    case CombineType.match3:
                    case CombineType.match4RL:
                    case CombineType.match4UD:
                    case CombineType.cross:
                        {
                            // Once the stored choice has a type after match4RL in CombineType's
                            // order, ordinary lines no longer replace it.
                            if (firtCombinetype > CombineType.match4RL) {
                                continue;
                            }
                            // A cross is treated as special while LevelData.limitMoves is above 1.
                            if (tmpCombinetype == CombineType.cross && LevelData.limitMoves > 1) {
                                bSpecial = true;
                            } else {
                                if (tmpmission != null && MissionManager.Instance.GetSuccess(tmpmission.missionType) == false) {
                                    if (firstmission != null && first != null && first.Row < tmpsq.Row) {
                                        continue;
                                    }
                                    firstmission = tmpmission;
                                } else {
                                    if (firstmission != null) {
                                        continue;
                                    }
                                    if (first != null && first.Row < tmpsq.Row) {
                                        continue;
                                    }
                                }
                            }
                        }
                        break;

                }

                next = tmpsq.GetItem();
                first = tmpitem;
                firtCombinetype = tmpCombinetype;

                if (bSpecial) {
                    break;
                }

            }
        }

        if (first == null || next == null) {
            return;
        }

        // The chosen piece is cast to ItemNormal and swapped into its partner's square.
        ItemNormal item = (ItemNormal)first;
        item.Swap(next.GetStaysquare());
    }

    private CombineType MadeCrossCheck(Square origin, Square target) {
        // Predicts what moving origin's piece onto target would make. Scans five cells across and
        // five down through target, counting pieces of origin's type. origin itself is left out,
        // because after the swap it holds target's piece.
        CombineType returnType = CombineType.none;

        Square tmpsq = null;

        int horizentalBitValue = 0;
        int verticalBitValue = 0;

        for (int i = 0; i < 5; i++) {
            tmpsq = GetSquare(target.Row, target.Col + i - 2);
            if (tmpsq != null && tmpsq.CanMoveRemoveItem() && target != null && target.CanMoveItemOut() && tmpsq != origin && tmpsq.GetItem().itemType == origin.GetItem().itemType) {
                // Here i = 0, two cells left or above, is bit 4, the reverse of
                // MoveFromUserCombine; the pattern set is symmetric, so matching is unchanged.
                // Example: origin red, with reds to target's left and right, gives 01010.
                horizentalBitValue = horizentalBitValue | (1 << (4 - i & 31));
            }

            tmpsq = GetSquare(target.Row + i - 2, target.Col);
            if (tmpsq != null && tmpsq.CanMoveRemoveItem() && target != null && target.CanMoveItemOut() && tmpsq != origin && tmpsq.GetItem().itemType == origin.GetItem().itemType) {
                verticalBitValue = verticalBitValue | (1 << (4 - i & 31));
            }
        }

        // The centre bit is forced because target still holds its own, different piece until the
        // swap. The example 01010 becomes 01110, a match3.
        horizentalBitValue = horizentalBitValue | (1 << 2);
        verticalBitValue = verticalBitValue | (1 << 2);

        if (horizentalBitValue == Convert.ToInt32("11101", 2)) {
            horizentalBitValue = horizentalBitValue & Convert.ToInt32("11100", 2);
        } else if (horizentalBitValue == Convert.ToInt32("10111", 2)) {
            horizentalBitValue = horizentalBitValue & Convert.ToInt32("00111", 2);
        }

        if (verticalBitValue == Convert.ToInt32("11101", 2)) {
            verticalBitValue = verticalBitValue & Convert.ToInt32("11100", 2);
        } else if (verticalBitValue == Convert.ToInt32("10111", 2)) {
            verticalBitValue = verticalBitValue & Convert.ToInt32("00111", 2);
        }


        // A five in either direction returns match5 at once, skipping the obstacle checks below. A
        // four across is match4RL, and a four down is also match4RL when nothing matched across.
        // Lines in both directions become cross.
        if (horizentalBitValue == Convert.ToInt32(VHPattern[2], 2)) {
            return CombineType.match5;
        } else {
            if (horizentalBitValue == Convert.ToInt32(VHPattern[1], 2) || horizentalBitValue == Convert.ToInt32(VHPattern[4], 2)) {
                returnType = CombineType.match4RL;
            } else if (horizentalBitValue == Convert.ToInt32(VHPattern[0], 2) || horizentalBitValue == Convert.ToInt32(VHPattern[3], 2) || horizentalBitValue == Convert.ToInt32(VHPattern[5], 2)) {
                returnType = CombineType.match3;
            } else {
                horizentalBitValue = 0x00;
            }
        }

        if (verticalBitValue == Convert.ToInt32(VHPattern[2], 2)) {
            return CombineType.match5;
        } else {
            if (verticalBitValue == Convert.ToInt32(VHPattern[1], 2) || verticalBitValue == Convert.ToInt32(VHPattern[4], 2)) {
                if (returnType == CombineType.match3 || returnType == CombineType.match4RL) {
                    returnType = CombineType.cross;
                } else {
                    returnType = CombineType.match4RL;
                }
            } else if (verticalBitValue == Convert.ToInt32(VHPattern[0], 2) || verticalBitValue == Convert.ToInt32(VHPattern[3], 2) || verticalBitValue == Convert.ToInt32(VHPattern[5], 2)) {
                if (returnType == CombineType.match3 || returnType == CombineType.match4RL) {
                    returnType = CombineType.cross;
                } else {
                    returnType = CombineType.match3;
                }
            } else {
                verticalBitValue = 0x00;
            }

        }

        // For ordinary results each cell of the line is checked. A frozen square turns the result
        // into matchfrozn, and a crocodile or lava piece next to the cell turns it into
        // matchcrocodile or matchlava. Later cells overwrite earlier findings, so the last one met
        // decides.
        switch (returnType) {
            case CombineType.match3:
            case CombineType.match4RL:
            case CombineType.match4UD:
            case CombineType.cross:
                {
                    for (int i = 0; i < 5; i++) {
                        if (((horizentalBitValue & 1 << (4 - i)) != 0)) {
                            tmpsq = GetSquare(target.Row, target.Col + i - 2);
                            if (tmpsq != null) {
                                if (tmpsq.squareType == SquareType.frozen) {
                                    returnType = CombineType.matchfrozn;
                                }

                                List<Square> checkSquares = tmpsq.GetNeighbors();
                                foreach (Square putOnSq in checkSquares) {
                                    if (putOnSq.GetItem() != null) {
                                        if (putOnSq.GetItem().itemType == ItemType.crocodile) {
                                            returnType = CombineType.matchcrocodile;
                                        } else if (putOnSq.GetItem().itemType == ItemType.lava) {
                                            returnType = CombineType.matchlava;
                                        }
                                    }
                                }
                            }
                        }
                        if (((verticalBitValue & 1 << (4 - i)) != 0)) {
                            tmpsq = GetSquare(target.Row + i - 2, target.Col);
                            if (tmpsq != null) {
                                if (tmpsq.squareType == SquareType.frozen) {
                                    returnType = CombineType.matchfrozn;
                                }

                                List<Square> checkSquares = tmpsq.GetNeighbors();
                                foreach (Square putOnSq in checkSquares) {
                                    if (putOnSq.GetItem() != null) {
                                        if (putOnSq.GetItem().itemType == ItemType.crocodile) {
                                            returnType = CombineType.matchcrocodile;
                                        } else if (putOnSq.GetItem().itemType == ItemType.lava) {
                                            returnType = CombineType.matchlava;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                }
        }
        return returnType;
    }
}
