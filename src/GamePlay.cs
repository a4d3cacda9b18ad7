/*
 * Runs one level of a tile-matching puzzle: it loads a level, routes mouse input to selecting and
 * swapping items, and reacts when the board settles by checking for a win or loss, showing combos
 * and refreshing move hints. currentState decides what Update does each frame. Play moves from
 * WaitConfirm to Playing, and from there to ItemMode, ItemEffect, Suffling or BonusPlaying. Item
 * buttons put the game into ItemMode, where the next tap on the board spends the chosen item. In
 * isMEMode the same level is replayed automatically: animation times are shortened, AutoTest picks
 * each move, and the wins are tallied over METestCountMax runs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using System;

public class GamePlay : MonoBehaviour
{
	/// <summary>
	/// Set in Awake so other components can reach the running game; the last instance to wake wins.
	/// </summary>
	public static GamePlay Instance = null;
	/// <summary>
	/// True from a press on a movable item until release, a click-swap or a drag swap, so a drag
	/// can only trigger one swap per press.
	/// </summary>
	static bool bMouseDown;
	/// <summary>
	/// Name of the item button last chosen; it is also the key used for item counts, item removal
	/// and event logging.
	/// </summary>
	private string selelctItemKey = "item_plus1";
	public Camera mainCamera;
	public GameObject outline_cursor;
	[HideInInspector]
	public Item selectBlock;
	public int currentLevel;
	public int ItemKindCount;
	public int bonusScore3Puzzle;
	public int bonusScore4Puzzle;
	public int bonusScoreCrossPuzzle;
	public int bonusScore5Puzzle;
	public int normalScore;

	/// <summary>
	/// Scale applied to the selection cursor in BlockCursrEnable.
	/// </summary>
	public float Scale_ItemX;
	public float Scale_ItemY;
	public float Scale_ObstacleX;
	public float Scale_ObstacleY;
	public float Scale_Mission_ItemX;
	public float Scale_Mission_ItemY;
	public float Scale_BackGroundX;
	public float Scale_BackGroundY;
	public float Scale_Effect_ItemX;
	public float Scale_Effect_ItemY;

	public int SQUARE_WIDTH;
	public int SQUARE_HEIGHT;
	public Image imgBackGround;

	public int MAP_INIT_X;
	public int MAP_INIT_Y;

	/// <summary>
	/// Drag distance in screen pixels past which a held item is swapped toward the drag; the
	/// horizontal threshold is tested first.
	/// </summary>
	public float ItemDragThresholdX;
	public float ItemDragThresholdY;
	[HideInInspector]
	public float TestAnimationTime;
	public float ItemMoveSpeed;
	public float ItemDropSpeed;
	public float ItemRemoveAnimationTime;
	public float ItemConbineGapTime;
	public float SquareRemoveAnimationTime;
	public float SmoothMovingGapTime;
	public float BonusAnimationTime;
	public float EffectLineTime;
	public float Effect4AnimationGapTime;
	public float Effect5AnimationGapTime;
	public float Effect5AnimationTime;
	public float EffectSpoonItemTime;
	public float EffectBagItemTime;
	public float SufflingTime;
	public float GetPointTime;
	public float NoMoreMatchTime;
	/// <summary>
	/// Countdown in seconds before hint items start hinting; UnHint resets it to
	/// timeMaxHintNextMove.
	/// </summary>
	public float timeHintNextMove;
	public float timeMaxHintNextMove;
	/// <summary>
	/// Countdown in seconds before idle squares are animated; after each burst it is reloaded in
	/// CheckRandomMoving.
	/// </summary>
	public float timeRandomMove;
	public float timeOutRandomMove;
	public string ItemDropStyle;
	public int FPS;
	/// <summary>
	/// Auto-test state: METestCount counts down the runs left, METestCountMax keeps the total for
	/// the result screen.
	/// </summary>
	public int neighborPointProbability;
	public int maxPointPerItem;
	public GameObject[] MissionStar = new GameObject[3];
	public GameObject Mission_goal;
	public GameObject Mission_fail;
	public GameObject Mission_top;
	public GameObject MissionStarFill;
	public bool bBlockTest;
	public Button[] bntItems = null;
	public GameObject[] paticleItems = null;
	public GameObject objCombo = null;

	public Sprite[] spritePuzzle;
	public Sprite[] spriteSquare;
	public GameObject[] puzzleObjects;
	public GameObject[] obstracleObjects;
	public GameObject[] tileObjects;
	public Sprite[] sprietItems;
	public GameObject[] particleList;

	public Transform prefab_items;
	public Transform prefab_obstacle;
	public Transform prefab_effects;
	public Transform prefab_square;
	public Transform prefab_happytime;

	private int METestCount = 1;
	private int METestCountMax = 1;

	private int MEWinCount;
	public static bool isMEMode = false;
	public Text txtMETestCount;
	public Text txtMEWinCount;
	public Text txtMEPercent;

	private bool bBlockInput;
	[HideInInspector]
	public GameState currentState;
	[HideInInspector]
	public int explosionCount;
	[HideInInspector]
	public bool bBounusTime;

	[HideInInspector]
	public System.DateTime GameStartTime;
	[HideInInspector]
	public int LimitMoves;
	/// <summary>
	/// Holds -1 from StartLevel until the first winning CheckWin copies LimitMoves into it, so the
	/// win is logged once per level.
	/// </summary>
	private int remainLimitMoves;

	public MissionManager missionManager;
	public CumberEventManager eventManager;

	/// <summary>
	/// Items of the currently found next move; hinted after the idle countdown and skipped by the
	/// random idle animation.
	/// </summary>
	List<Item> hintItems = new List<Item> ();
	/// <summary>
	/// Up to four idle-animation squares from each board quadrant, shuffled, filled by
	/// FindRandomItems.
	/// </summary>
	List<Square> randomSquare = new List<Square> ();

	private void Awake ()
	{
		// Tweening has to be initialised before any tween is started, and MissionManager and
		// CumberEventManager are created here so they exist before Start loads a level.
		DOTween.Init (true, true, null);
		Instance = this;
		missionManager = new MissionManager ();
		eventManager = new CumberEventManager ();
	}

	void Start ()
	{
		UIManager.Instance.Initialize ();
		bBlockTest = false;
		// The starting stage has to be known before SetInitItems, because item unlocking compares
		// against currentLevel.
		currentLevel = Singleton<CognitoManager>.Instance.GetStartStage ();
		SetInitItems (false);
		Singleton<JalsaVia>.Instance.LogScreen ("gameplay");
		StartLevel (currentLevel);
	}

	/// <summary>
	/// Each button's parent is expected to have the children "locking", "bg_count", "count" and
	/// "txtlocklevel", and its name is the item key used for lookups. Unlocked items show their
	/// count, or "+" when none are left; locked ones show the unlock level, e.g. "Lv.12".
	/// </summary>
	public void SetInitItems (bool bAnimate)
	{
		int itemCount = 0;
		int itemUnlockLevel = 0;
		TextMeshProUGUI textCount = null;
		TextMeshProUGUI textUnlockLevel = null;
		foreach (Button bntItem in bntItems) {
			Transform itemParent = bntItem.transform.parent;
			GameObject locking = itemParent.FindChild ("locking").gameObject;
			GameObject bgCount = itemParent.FindChild ("bg_count").gameObject;
			textCount = (itemParent.FindChild ("count").GetComponent ("TextMeshProUGUI")) as TextMeshProUGUI;
			textUnlockLevel = (itemParent.FindChild ("txtlocklevel").GetComponent ("TextMeshProUGUI")) as TextMeshProUGUI;
			itemUnlockLevel = Singleton<CognitoManager>.Instance.GetItemUnlockLevel (itemParent.name);


			bool IsUnlock = currentLevel >= itemUnlockLevel;
			bntItem.interactable = IsUnlock;
			bgCount.SetActive (IsUnlock);
			textCount.gameObject.SetActive (IsUnlock);

			locking.SetActive (!IsUnlock);
			textUnlockLevel.gameObject.SetActive (!IsUnlock);

			if (IsUnlock) {
				itemCount = Singleton<CognitoManager>.Instance.GetItemCount (itemParent.name);
				if (itemCount < 0)
					itemCount = 0;
				textCount.text = itemCount == 0 ? "+" : itemCount.ToString ();
				// Only the most recently selected item's counter gets the punch animation, for
				// example after buying it.
				if (bAnimate && itemParent.name.Equals (selelctItemKey))
					textCount.transform.DOPunchScale (Vector3.one, 2f, 10, 1);
			} else {
				textUnlockLevel.text = "Lv." + itemUnlockLevel;
			}
		}
		// Hides the item-mode overlay, so calling this also serves as leaving item mode visually.
		UIManager.Instance.alpha_item.SetActive (false);
	}
	#region MapEditor Player Mode

	/// <summary>
	/// Map-editor entry: with testCount 3 the level runs three times (StartLevel lowers METestCount
	/// 3→2→1→0), and the fourth call shows the result window.
	/// </summary>
	public void StartLevel (int level, int testCount)
	{
		METestCount = testCount;
		METestCountMax = testCount;
		MEWinCount = 0;

		SelvezaLogger.debug = false;
		GameStartTime = System.DateTime.Now;
		StartLevel (level);
	}
	#endregion

	public void StartLevel (int level)
	{
		// A heart is taken on every level start, including retries and auto-test runs.
		ReduceHeartCount ();

		RectTransform tranBack = imgBackGround.transform.parent.transform.GetComponent<RectTransform> ();
		// Picks a random offset so the background always covers its parent: with a 1200-wide image
		// in a 1000-wide parent, x falls in [-200, 0] and y likewise within the spare height.
		float limitX = UnityEngine.Random.Range (-(imgBackGround.rectTransform.rect.width - tranBack.rect.width), 0.0f);
		float limitY = UnityEngine.Random.Range (0.0f, imgBackGround.rectTransform.rect.height - tranBack.rect.height);
		imgBackGround.rectTransform.anchoredPosition = new Vector2 (limitX, limitY);
		currentState = GameState.WaitConfirm;
		currentLevel = level;
		// Resets the sentinel so the next win of this level is logged.
		remainLimitMoves = -1;

		if (!isMEMode) {
			// Levels past 372 return to stage select instead of loading level data.
			if (currentLevel > 372) {
				UIManager.Instance.GotoStageSelect (false);
				return;
			}
			LevelData.LoadDataFromLocalJSON (currentLevel);
		} else {
			// In auto-test mode level data is not reloaded, so each run replays the data already
			// in LevelData.
			if (METestCount == 0) {
				ShowTestResult ();
				return;
			} else {
				METestCount = METestCount - 1;
			}
		}

		// The board size has to be set on Map before RemoveMap and LoadMap rebuild it.
		LimitMoves = LevelData.limitMoves;
		Map.Instance.maxCol = LevelData.maxCol;
		Map.Instance.maxRow = LevelData.maxRow;

		explosionCount = 0;

		BlockCursorDisable ();

		UIManager.Instance.txtMapInfo.text = LevelData.puzzleProbability [0] + "/" + LevelData.puzzleProbability [1] + "/" + LevelData.puzzleProbability [2];

		setEventInformation ();
		// load MapData from LevelData.LoadMapData
		Map.Instance.RemoveMap ();
		Map.Instance.LoadMap (LevelData.LoadMapData, LevelData.LoadItemData);
		setMissionInfomation ();

		if (!isMEMode) {
			Singleton<SoundEffect>.Instance.PlaySoundRandom (SoundEffect.BackGround);
			UIManager.Instance.WindowOpen (UIManager.Instance.objWindowGoal);
		} else {
			// Every listed animation time is set to the same test value so automated runs play out
			// quickly.
			float target = TestAnimationTime;
			ItemMoveSpeed = target;
			ItemDropSpeed = target;
			ItemRemoveAnimationTime = target;
			ItemConbineGapTime = target;
			SmoothMovingGapTime = target;
			BonusAnimationTime = target;
			EffectLineTime = target;
			Effect5AnimationTime = target;
			Effect4AnimationGapTime = target;
			Effect5AnimationGapTime = target;
			EffectBagItemTime = target;
			SufflingTime = target;
			GetPointTime = target;
			NoMoreMatchTime = target;

			UIManager.Instance.objWindowMETestResult.SetActive (false);
			UIManager.Instance.objWindowGoal.SetActive (false);

			FindHintItems (false);
			AutoTest ();
			currentState = GameState.Playing;
		}
	}

	/// <summary>
	/// Clears the previous level's events first so events do not pile up across restarts.
	/// </summary>
	private void setEventInformation ()
	{
		eventManager.InitComberEvent ();
		for (int i = 0; i < LevelData.cumberEvent.Count; i++) {
			eventManager.AddCumberEvent (LevelData.cumberEvent [i]);
		}
	}

	private void setMissionInfomation ()
	{
		GameObject topMission = GameObject.Find ("top_info_mission");
		missionManager.InitMission (topMission, LevelData.requestMissions);
		UIManager.Instance.SetLimitMoveText (LimitMoves);
		UIManager.Instance.SetStageNumber (currentLevel);
	}

	/// <summary>
	/// Hearts never go below zero here; at zero the call changes nothing.
	/// </summary>
	public void ReduceHeartCount ()
	{
		int hearts = Singleton<CognitoManager>.Instance.GetHearts ();
		if (hearts > 0) {
			Singleton<CognitoManager>.Instance.SetHearts (--hearts);
			Singleton<TimeManager>.Instance.SetLifeNotification (hearts);
		}
	}

	/// <summary>
	/// Adds a heart only when the stored count is not negative; no upper limit is applied here.
	/// </summary>
	public void PlusHeartCount ()
	{
		int hearts = Singleton<CognitoManager>.Instance.GetHearts ();
		if (hearts >= 0) {
			Singleton<CognitoManager>.Instance.SetHearts (++hearts);
		}
	}

	void Update ()
	{
		// Only Playing and ItemMode read input; in auto-test mode Playing does nothing here
		// because moves come from AutoTest.
		switch (currentState) {
		case GameState.WaitConfirm:
			{
				break;
			}
		case GameState.ShowMission:
			{
				break;
			}
		case GameState.Playing:
			if (!isMEMode) {
				GetInputPlaying ();
				CheckHint ();
				CheckRandomMoving ();
			}
			break;
		case GameState.ItemMode:
			GetInputItemMode ();
			break;
		}
		GlobalKey ();
	}

	/// <summary>
	/// Asks the map for a valid move; when none exists the board is regenerated, otherwise the map
	/// performs the move itself.
	/// </summary>
	public void AutoTest ()
	{
		List<Item> moveItems = new List<Item> ();
		moveItems = Map.Instance.FindNextMove (true);
		if (moveItems.Count == 0)
			Map.Instance.ReGenItems ();
		else
			Map.Instance.GetAutoMoveItem (moveItems);
	}

	private void ShowTestResult ()
	{
		currentState = GameState.TestResult;
		UIManager.Instance.objWindowMETestResult.SetActive (true);
		txtMETestCount.text = "TestCount : " + METestCountMax;
		txtMEWinCount.text = "WinCount : " + MEWinCount;
		// Integer percentage: 7 wins of 10 runs gives 70%.
		txtMEPercent.text = "Percent : " + (MEWinCount * 100 / METestCountMax) + "%, \nTestTime : " + (System.DateTime.Now - GameStartTime);
	}

	/// <summary>
	/// Escape or E is handled in this priority: close the settings menu, then leave item mode, then
	/// open the exit window when nothing is open, or close the open window, with the fail and
	/// success windows mapped to their exit actions.
	/// </summary>
	void GlobalKey ()
	{
		switch (currentState) {
		case GameState.Popup:
		case GameState.ItemMode:
		case GameState.Playing:
			if (Input.GetKeyDown (KeyCode.Escape) || Input.GetKeyDown (KeyCode.E)) {
				if (SettingManager.Instance.IsOpen) {
					SettingManager.Instance.ToggleMenu ();
					return;
				} else if (currentState == GameState.ItemMode) {
					ResumeGameFromItem ();
					return;
				}

				GameObject window = WindowManager.Instance.GetOpenWindow ();
				if (window == null)
					UIManager.Instance.WindowOpen (UIManager.Instance.objWindowEnd);
				else if (window.Equals (UIManager.Instance.objWindowFail))
					UIManager.Instance.WindowClose (UIManager.Instance.objWindowFail, "exit");
				else if (window.Equals (UIManager.Instance.objWindowSuccess))
					UIManager.Instance.WindowClose (UIManager.Instance.objWindowSuccess, "toselect");
				else
					WindowManager.Instance.CloseWindow ();
			}
			break;
		}
	}

	/// <summary>
	/// Dispatches window buttons by GameObject name; the button sound plays even when the name
	/// matches none of them.
	/// </summary>
	public void Clicked (GameObject clickedUIItem)
	{
		string itemName = clickedUIItem.name;
		if ("success_bnt_replay".Equals (itemName)) {
			UIManager.Instance.WindowClose (UIManager.Instance.objWindowSuccess, "replay");
		} else if ("success_bnt_next".Equals (itemName)) {
			UIManager.Instance.WindowClose (UIManager.Instance.objWindowSuccess, "toselect");
		} else if ("fail_bnt_retry".Equals (itemName)) {
			UIManager.Instance.WindowClose (UIManager.Instance.objWindowFail, "retry");
		} else if ("fail_bnt_endgame".Equals (itemName) || "fail_bnt_x".Equals (itemName)) {
			UIManager.Instance.WindowClose (UIManager.Instance.objWindowFail, "exit");
		} else if ("exit_bnt_exit".Equals (itemName)) {
			UIManager.Instance.WindowClose (UIManager.Instance.objWindowEnd, "exit");
		} else if ("fail_bnt_move5".Equals (itemName)) {
			UIManager.Instance.BuyExtra (CognitoManager.key_extra_5moves);
		} else if ("success_bnt_share".Equals (itemName)) {
			ShareControl.Instance.ShareLevelup (currentLevel);
		}
		Singleton<SoundEffect>.Instance.PlaySoundRandom (SoundEffect.Button);
	}

	/// <summary>
	/// Indexing by childCount works because Unity's Destroy only removes objects at the end of the
	/// frame, so the child list does not shrink during the loop.
	/// </summary>
	public void DestoryCloneTag ()
	{
		for (int i = 0; i < prefab_happytime.childCount; i++) {
			Destroy (prefab_happytime.GetChild (i).gameObject);
		}
	}

	/// <summary>
	/// The first raycast hit tagged "items" is used; its parent carries the ItemObject, and the
	/// item is only spent if its square allows the item to be removed.
	/// </summary>
	public void GetInputItemMode ()
	{
		PointerEventData ped = new PointerEventData (EventSystem.current);
		ped.position = Input.mousePosition;

		if (Input.GetMouseButtonDown (0) && !bBlockInput) {
			List<RaycastResult> results = new List<RaycastResult> ();
			EventSystem.current.RaycastAll (ped, results);
			GameObject items = null;
			for (int i = 0; i < results.Count; i++) {
				if (results [i].gameObject.tag == "items") {
					items = results [i].gameObject;
					break;
				}
			}

			if (items) {
				SelvezaLogger.Log ("Choosed jelly for using item .. " + items);
				ItemObject itemObj = items.transform.parent.GetComponent<ItemObject> ();
				Item item = itemObj.GetScript ();
				if (item.GetStaysquare ().CanMoveRemoveItem ()) {
					StartCoroutine (OnWaitDoneItemEffect (item.GetStaysquare ()));
					Singleton<JalsaVia>.Instance.UserTracking ("item_use", selelctItemKey, "-1");
				}
			}

		}
	}

	/// <summary>
	/// Item buttons are disabled for the duration of the effect; ResumeGameFromItem calls
	/// SetInitItems, which re-enables the unlocked ones and refreshes the counts.
	/// </summary>
	private IEnumerator OnWaitDoneItemEffect (Square square)
	{
		UIManager.Instance.alpha_item.SetActive (false);
		currentState = GameState.ItemEffect;
		for (int i = 0; i < bntItems.Length; i++) {
			bntItems [i].interactable = false;
		}
		// The item count is only reduced after the removal coroutine has finished.
		yield return StartCoroutine (Map.Instance.RemoveSpecialItem (square, selelctItemKey));
		ReduceItemCount (selelctItemKey);
		ResumeGameFromItem ();
		Singleton<JalsaVia>.Instance.LogEvent ("item", "use", selelctItemKey, null);
	}

	private void ReduceItemCount (string itemKey)
	{
		int itemCount = Singleton<CognitoManager>.Instance.GetItemCount (itemKey);
		Singleton<CognitoManager>.Instance.SetItems (itemKey, --itemCount);
		Singleton<AchievementsManager>.Instance.RegisterEvent (itemKey, 0);
	}

	/// <summary>
	/// A press selects an item whose square lets it move. Pressing a neighbour of the item under an
	/// active cursor swaps toward it; otherwise the cursor moves to the new item. While the press
	/// is held, dragging past a threshold swaps in the drag direction.
	/// </summary>
	public void GetInputPlaying ()
	{
		PointerEventData ped = new PointerEventData (EventSystem.current);
		ped.position = Input.mousePosition;

		if (Input.GetMouseButtonDown (0)) {
			if (bBlockInput || SettingManager.Instance.IsOpen)
				return;
			List<RaycastResult> results = new List<RaycastResult> ();
			EventSystem.current.RaycastAll (ped, results);
			GameObject items = null;
			for (int i = 0; i < results.Count; i++) {
				if (results [i].gameObject.tag == "items") {
					items = results [i].gameObject;
					break;
				}
			}

			if (items) {
				Item before = selectBlock;
				selectBlock = items.transform.parent.GetComponent<ItemObject> ().GetScript ();
				if (!selectBlock.GetStaysquare ().CanMoveItemOut ()) {
					selectBlock = null;
					return;
				}
				bMouseDown = true;

				// Click-swap: with the previous item at column 3, row 5 and a click at column 4,
				// row 5, dir is (1, 0) and the previous item swaps right.
				if (outline_cursor.gameObject.activeInHierarchy && before != null && before.GetStaysquare ().GetNeighbors ().Contains (selectBlock.GetStaysquare ())) {
					Vector2 dir = new Vector2 ();
					dir.x = selectBlock.Col - before.Col;
					dir.y = selectBlock.Row - before.Row;

					if (dir.x == 0 && dir.y == 0)
						return;

					ItemNormal beforeNormal = (ItemNormal)before;
					beforeNormal.Swap (dir);
					BlockCursorDisable ();
					bMouseDown = false;
				} else if (selectBlock != null) {
					BlockCursrEnable (selectBlock.GetStaysquare ());
				}
			} else {
				bMouseDown = false;
				BlockInput (false);
			}
		} else if (bMouseDown && Input.GetMouseButtonUp (0)) {
			bMouseDown = false;
			BlockInput (false);
		} else if (bMouseDown && selectBlock != null) {

			Vector2 dir = new Vector2 ();
			// Screen-space offset of the pointer from the held item; e.g. 45 px right and 50 px up
			// with thresholds of 30 gives dir (1, 0), because horizontal is tested first.
			float touchCol = ped.position.x - mainCamera.WorldToScreenPoint (selectBlock.Position).x;
			float touchRow = ped.position.y - mainCamera.WorldToScreenPoint (selectBlock.Position).y;
			if (ItemDragThresholdX < Mathf.Abs (touchCol)) {
				// Dividing by the absolute value reduces the offset to its sign, +1 or -1.
				dir.x = touchCol / Mathf.Abs (touchCol);
				dir.y = 0;
			} else if (ItemDragThresholdY < Mathf.Abs (touchRow)) {
				dir.x = 0;
				dir.y = touchRow / Mathf.Abs (touchRow);
			} else
				return;
			bMouseDown = false;
			ItemNormal selectNormal = (ItemNormal)selectBlock;
			selectNormal.Swap (dir);
			BlockCursorDisable ();
		}
	}

	/// <summary>
	/// Fires once when the countdown crosses zero. If no squares are found the timer stays at or
	/// below zero and this method never tries again; otherwise it waits timeOutRandomMove plus one
	/// second per square, e.g. 5 + 4 = 9.
	/// </summary>
	private void CheckRandomMoving ()
	{
		if (timeRandomMove > 0) {
			timeRandomMove -= Time.deltaTime;
			if (timeRandomMove <= 0) {
				FindRandomItems ();
				if (randomSquare.Count > 0) {
					// A 30% chance of playing the special sound with each burst.
					if (UnityEngine.Random.Range (0, 100) < 30)
						Singleton<SoundEffect>.Instance.PlaySound (SoundEffect.Special, 3);
					StartCoroutine (RandomMoving ());
					timeRandomMove = timeOutRandomMove + randomSquare.Count;
				}
			}
		}
	}

	/// <summary>
	/// Animates the squares one after another, about a second each, leaving out those holding a
	/// hinted item so the hint stays visible.
	/// </summary>
	private IEnumerator RandomMoving ()
	{
		for (int i = 0; i < randomSquare.Count; i++) {
			Square square = randomSquare [i];
			if (!hintItems.Contains (square.GetItem ())) {
				yield return StartCoroutine (OnRandomMoving (square));
			}
		}
	}

	private IEnumerator OnRandomMoving (Square square)
	{
		square.RandomMove ();
		yield return new WaitForSeconds (1);
	}

	/// <summary>
	/// Samples the four board quadrants at random, taking up to four distinct squares that can move
	/// from each. countRange2 caps the attempts per quadrant at maxCol × maxRow so sparse quadrants
	/// cannot loop forever.
	/// </summary>
	public void FindRandomItems ()
	{
		int countRange1 = 0, countRange2 = 0;
		randomSquare.Clear ();

		for (int r = 0; r < 2; r++) {
			for (int c = 0; c < 2; c++) {
				countRange2 = Map.Instance.maxCol * Map.Instance.maxRow;
				countRange1 = 4;
				while (countRange1 > 0) {
					countRange2--;
					if (countRange2 < 0) {
						break;
					}
					int row = UnityEngine.Random.Range (r * Map.Instance.maxRow / 2, (r + 1) * (Map.Instance.maxRow / 2));
					int col = UnityEngine.Random.Range (c * Map.Instance.maxCol / 2, (c + 1) * (Map.Instance.maxCol / 2));
					Square select = Map.Instance.GetSquare (row, col);
					if (select.CanRandomMove () && !randomSquare.Contains (select)) {
						randomSquare.Add (select);
						countRange1--;
					}
				}
			}
		}
		// Shuffles by swapping each position n with a random earlier position k, where
		// Random.Range's upper bound n is exclusive.
		int n = randomSquare.Count;
		while (n > 1) {
			n--;
			int k = UnityEngine.Random.Range (0, n);
			Square value = randomSquare [k];
			randomSquare [k] = randomSquare [n];
			randomSquare [n] = value;
		}
	}

	/// <summary>
	/// Hints run once when the countdown reaches zero; they stay on until UnHint resets the timer.
	/// </summary>
	private void CheckHint ()
	{
		if (timeHintNextMove > 0) {
			timeHintNextMove -= Time.deltaTime;
			if (timeHintNextMove <= 0 && hintItems.Count > 0) {
				Hint ();
			}
		}
	}

	private void Hint ()
	{
		for (int i = 0; i < hintItems.Count; i++) {
			hintItems [i].Hint ();
		}
	}

	public void UnHint ()
	{
		timeHintNextMove = timeMaxHintNextMove;
		for (int i = 0; i < hintItems.Count; i++) {
			hintItems [i].UnHint ();
		}
	}

	/// <summary>
	/// Ignored in any state other than Playing or ItemEffect.
	/// </summary>
	public void FindHintItems (bool bTest)
	{
		if (currentState == GameState.Playing || currentState == GameState.ItemEffect)
			StartCoroutine (OnFindHintItems (bTest));
	}

	private IEnumerator OnFindHintItems (bool bTest)
	{
		hintItems.Clear ();
		// The list is replaced by the map's result rather than filled, so the Clear above only
		// affects the old list.
		hintItems = Map.Instance.FindNextMove (false);

		// With no move left, or when bTest forces it, input is paused in Suffling while the notice
		// shows for NoMoreMatchTime, and then the board is regenerated.
		if (hintItems.Count == 0 || bTest) {
			currentState = GameState.Suffling;
			UIManager.Instance.imgNoMatchMore.SetActive (true);
			yield return new WaitForSeconds (NoMoreMatchTime);
			currentState = GameState.Playing;
			UIManager.Instance.imgNoMatchMore.SetActive (false);
			Map.Instance.ReGenItems ();
		} else if (isMEMode) {
			AutoTest ();
		}
	}
		
	/// <summary>
	/// Rates the chain just finished: 3–4 explosions give Great, 5–6 Amazing, 7 or more Incredible;
	/// fewer show nothing. The count is reset in every case.
	/// </summary>
	private void CheckCombos ()
	{
		if (explosionCount >= 3) {
			if (explosionCount <= 4) {
				ShowCombo (ComboType.Great);
			} else if (explosionCount <= 6) {
				ShowCombo (ComboType.Amazing);
			} else {
				ShowCombo (ComboType.Incredible);
			}
		}
		explosionCount = 0;
	}

	public void ShowCombo (ComboType type)
	{
		if (isMEMode)
			return;
		
		StartCoroutine (OnShowCombo (type));
	}

	/// <summary>
	/// The Animator's "State" integer picks the combo animation and is set back to 0 after two
	/// seconds; without an Animator the object is switched off at once.
	/// </summary>
	private IEnumerator OnShowCombo (ComboType type)
	{
		objCombo.SetActive (true);
		Animator ani = objCombo.GetComponent<Animator> ();
		if (ani != null) {
			ani.SetInteger ("State", ((int)type));
			yield return new WaitForSeconds (2);
			ani.SetInteger ("State", 0);
		}
		objCombo.SetActive (false);
	}

	/// <summary>
	/// Called once the board settles. Out of moves without a win means a loss; a win with moves
	/// left starts the bonus, and a win with none opens success, or in auto-test counts the win and
	/// restarts. Otherwise play continues.
	/// </summary>
	public void CheckWin ()
	{
		if (isMEMode) {
			if (LimitMoves <= 0 && !MissionManager.Instance.IsWin ()) {
				StartLevel (currentLevel);
			} else if (LimitMoves >= 0 && MissionManager.Instance.IsWin ()) {
				BlockInput (true);
				if (LimitMoves > 0) {
					Map.Instance.BonusProcess (UIManager.Instance.txtLimitAmount.transform.position);
					currentState = GameState.BonusPlaying;
				} else {
					MEWinCount++;
					StartLevel (currentLevel);
				}
			} else {
				CheckCombos ();
				AutoTest ();
			}
		} else {
			if (LimitMoves <= 0 && !MissionManager.Instance.IsWin ()) {
				UIManager.Instance.WindowOpen (UIManager.Instance.objWindowFail, "retry");
			} else if (LimitMoves >= 0 && MissionManager.Instance.IsWin ()) {
				BlockInput (true);

				if (remainLimitMoves < 0) {
					remainLimitMoves = LimitMoves;
					string stageKey = "stage" + currentLevel.ToString ("D3");
					Singleton<JalsaVia>.Instance.LogEvent ("gameplay", stageKey, "win", remainLimitMoves);
					Singleton<JalsaVia>.Instance.UserTracking (stageKey, "bonus", remainLimitMoves.ToString ());
				}

				if (LimitMoves > 0) {
					Map.Instance.BonusProcess (UIManager.Instance.txtLimitAmount.transform.position);
					currentState = GameState.BonusPlaying;
				} else {
					UIManager.Instance.WindowOpen (UIManager.Instance.objWindowSuccess);
				}
			} else {
				CheckCombos ();
				FindHintItems (false);
				BlockInput (false);
			}
		}
	}

	/// <summary>
	/// Stars are whole hundreds of the score percentage: 150% gives 1 star and the 300% cap gives
	/// 3.
	/// </summary>
	public void SaveDataStage (bool bSuccess)
	{
		if (bSuccess) {
			CognitoManager.StageData stageData = new CognitoManager.StageData ();
			stageData.isOpened = bSuccess;
			stageData.score = missionManager.GetMission (MissionType.score).amount;
			stageData.star = GetScorePercent () / 100;
			// The limit score only changes from level 10 on; a win adds the moves left when the
			// win was first recorded.
			if (currentLevel >= 10) {
				Singleton<CognitoManager>.Instance.AddLimitScore (remainLimitMoves);
			}
			Singleton<CognitoManager>.Instance.SaveCurrentStage (currentLevel, stageData);
			int starCount = Singleton<CognitoManager>.Instance.GetScoreStars ();
			Singleton<AchievementsManager>.Instance.RegisterEvent (AchievementType.stars, starCount);
		} else {
			if (currentLevel >= 10) {
				Singleton<CognitoManager>.Instance.SubLimitScore ();
			}
		}
	}

	/// <summary>
	/// Score as a percentage of the level's target, capped at 300: 1500 points against a 1000
	/// target returns 150. It returns 0 when either score mission is missing.
	/// </summary>
	public int GetScorePercent ()
	{
		int percentScore = 0;
		Mission missionScore = missionManager.GetMission (MissionType.score);
		if (missionScore != null) {
			Mission missionLevelData = LevelData.GetMission (MissionType.score);
			if (missionLevelData != null) {
				percentScore = 100 * missionScore.amount / missionLevelData.amount;
				if (percentScore > 300)
					percentScore = 300;
			}
		}
		return percentScore;
	}

	private void CheckAfterCombine ()
	{
		CheckCombos ();
		if (isMEMode) {
			AutoTest ();
		} else {
			FindHintItems (false);
			BlockInput (false);
		}
	}

	/// <summary>
	/// While set, board clicks and item-button selection are ignored.
	/// </summary>
	public void BlockInput (bool block)
	{
		bBlockInput = block;
	}

	public void BlockCursrEnable (Square square)
	{
		outline_cursor.SetActive (true);
		outline_cursor.transform.localScale = new Vector3 (Scale_ItemX, Scale_ItemY, 1);
		outline_cursor.transform.localPosition = square.Position;
	}

	public void BlockCursorDisable ()
	{
		outline_cursor.SetActive (false);
	}

	/// <summary>
	/// The key is stored even when no items are left, so SetInitItems can animate that counter
	/// after a purchase.
	/// </summary>
	public void ItemMode (GameObject obj)
	{
		if (bBlockInput)
			return;

		BlockCursorDisable ();
		selelctItemKey = obj.name;
		int itemCount = Singleton<CognitoManager>.Instance.GetItemCount (obj.name);
		if (itemCount > 0) {
			currentState = GameState.ItemMode;
			UIManager.Instance.alpha_item.SetActive (true);
		} else {
			UIManager.Instance.WindowOpen (UIManager.Instance.objWindowItemBuy);
		}
	}

	public string GetSelectItemKey ()
	{
		return selelctItemKey;
	}

	/// <summary>
	/// Returns to normal play and rebuilds the item buttons, which also hides the item overlay.
	/// </summary>
	public void ResumeGameFromItem ()
	{
		currentState = GameState.Playing;
		SetInitItems (false);
	}
}
