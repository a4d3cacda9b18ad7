/*
 * Drives the stage-select screen: it builds the level map from the scene hierarchy, keeps the
 * heart, jewel and achievement counters up to date, centers the map on the chosen level and opens
 * popups through WindowManager. Start registers the window callbacks, runs Init, then
 * ShowWindowManager, which either auto-advances to the next level or opens the opening popups.
 * Every popup open sets selectState to POPUP and every close sets it back to Select, and level
 * clicks are ignored while a popup is open. Purchases and achievement claims read and write
 * hearts, jewels and items through the CognitoManager singleton and then refresh the on-screen
 * counters.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.UI;
using Facebook.Unity;
using UnityEngine.SceneManagement;
using TMPro;

public class SelectController : MonoBehaviour
{
	//	Camera
	public Camera mainCamera;

	//	SelectState
	public SelectState selectState;

	//	WindowObject
	public GameObject objWindowPlay;
	public GameObject objWindowEnd;
	public GameObject objWindowChargeHeart;
	public GameObject objWindowJewelShop;
	public GameObject objWindowLoading;
	public GameObject objPurchsePutton;
	public GameObject objWindowMoregames;
	public GameObject objWindowInvite;
	public GameObject objWindowRateus;
	public GameObject objWindowStarterPack;
	public GameObject objWindowAchievements;
	public GameObject objWindowSupport;
	public GameObject objAchievementsNoti;

	public GameObject bntStarterPack;
	public GameObject bntFBInvite;

	/// <summary>
	/// Static, so these survive scene reloads: countMoreGame picks which more-games link shows
	/// next, and bRateus lets the rate window open only once per run.
	/// </summary>
	static int countMoreGame = 0;
	static bool bRateus = false;

	//	UIObject
	public GameObject Mission_stageselect;
	public GameObject objJewel;
	public Text heartTimeObj;
	public Text heartCountObj;
	public Text txtJewels;
	public GameObject[] play_stars;

	//	Level
	GameObject[] objLevelPoint = null;
	/// <summary>
	/// One-based level number, used as objLevelPoint[currentLevel - 1], so it must stay between 1
	/// and the number of level objects found.
	/// </summary>
	int currentLevel = 0;

	//	Animation
	public float animationSpeed = 1;

	//	Transform
	public RectTransform objContentsRect;
	public RectTransform objScrollView;
	public GameObject heartIcon;
	public GameObject objCursorPoint;
	/// <summary>
	/// Stage containers holding the "levelN" children; SetEnableStage toggles each one's visibility
	/// every frame.
	/// </summary>
	public RectTransform[] objStages = null;

	public Sprite[] mission_sprite;

	
	// Use this for initialization
	void Start()
	{
		//	WindowObject Init
		WindowManager.Instance.SetWindowCallBack(OnWindowOpenStartCallBack, null, null, OnWindowCloseEndCallBack);

		// The life timer calls SetInitHearts with the live count and remaining time, so the heart
		// display updates without polling.
		Singleton<TimeManager>.Instance.OnTimerCallBack = SetInitHearts;

		if(Singleton<CognitoManager>.Instance.IsTitleToSelect == true)
		{
			Singleton<CognitoManager>.Instance.IsTitleToSelect = false;
			Singleton<CognitoManager>.Instance.SynctoCognitoLoad(true);
		}

		Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Title, 0);

		// Init must run first: ShowWindowManager may call MoveNextStage, which needs objLevelPoint
		// and currentLevel to be set.
		Init();

		ShowWindowManager();
	}

	/// <summary>
	/// Cycles 0 to 5 across visits to this screen, so the invite popup shows only on every sixth
	/// visit that is not a stage move.
	/// </summary>
	static int countPopup = 0;

	void Init()
	{
		// Fills objLevelPoint, which SetStageSelect below indexes.
		SetLevelObject();

		Singleton<JalsaVia>.Instance.LogScreen("stageselect");

		//	Timer Init
		Singleton<TimeManager>.Instance.SetLifeTimer();

		//	Set Init Hearts
		SetInitHearts();
		SetJewelInit();
		SetAchievementsInit();

		//	Set Select Level
		if(Singleton<CognitoManager>.Instance.bStageMove) currentLevel = Singleton<CognitoManager>.Instance.GetStartStage();
		else currentLevel = Singleton<CognitoManager>.Instance.GetInitStartStage();

		// A stored start stage of 0 is treated as level 1, keeping the index currentLevel - 1 at
		// zero or above.
		if(currentLevel == 0) currentLevel = 1;

		SetStageSelect();

		bntFBInvite.SetActive(Facebook.Unity.FB.IsLoggedIn);
		bntStarterPack.SetActive(!Singleton<CognitoManager>.Instance.GetIsStartPackPurchased());
	}
	
	void ShowWindowManager()
	{
		// Ads are shown unless the heart count is -1; GoToTitleScene uses the same check before
		// hiding the banner.
		if(Singleton<CognitoManager>.Instance.GetHearts() != -1)
		{
			Singleton<GoogleAdmob>.Instance.Show();
			Singleton<GoogleAdmob>.Instance.ShowInterstitial();
		}

		if(Singleton<CognitoManager>.Instance.bStageMove)
		{
			// The flag is cleared first so that returning to this screen later does not
			// auto-advance again.
			Singleton<CognitoManager>.Instance.bStageMove = false;

			MoveNextStage();
		}
		else
		{
			// With no hearts left, three windows are opened in this order: more games, the starter
			// pack (only if not yet bought), then heart charging.
			if(Singleton<CognitoManager>.Instance.GetHearts() == 0)
			{
				WindowOpen(objWindowMoregames);
				ShowStarterPack();
				WindowOpen(objWindowChargeHeart);
			}
			else 
			{
				if(currentLevel == 1) 
				{
					WindowOpen(objWindowPlay);
				}

				if(countPopup == 0 && Facebook.Unity.FB.IsLoggedIn)
				{
					WindowOpen(objWindowInvite);
				}
			}

			// Counts every visit that is not a stage move, for example 5 wraps to 0, so the next
			// such visit can show the invite popup again.
			countPopup = (countPopup + 1) % 6;
		}
	}

	public void ShowStarterPack()
	{
		bool isStartPacked = Singleton<CognitoManager>.Instance.GetIsStartPackPurchased();
		if(isStartPacked == false)
		{
			WindowOpen(objWindowStarterPack);
		}
	}

	//	Level Object 정리
	void SetLevelObject()
	{
		// Walks every stage container's children whose names contain "level", writes the number
		// into the button text, lights the earned stars, and wires a click only on opened levels.
		List<GameObject> levelList = new List<GameObject>();

		Text objNameTxt = null;
		int stagenumber = 0;

		foreach (var item in objStages)
		{
			Transform objStageTrans = item.transform;
			for (int i = 0; i < objStageTrans.childCount; i++)
			{
				Transform objLevel = objStageTrans.GetChild(i);
				if (objLevel.name.Contains("level"))
				{
					objNameTxt = objLevel.FindChild("btn").transform.FindChild("txt").GetComponent<Text>();
					// A child named "level12" gives 12, and its stage info is read at index 11.
					stagenumber = int.Parse(objLevel.name.Replace("level", string.Empty).Trim());
					objNameTxt.text = stagenumber.ToString();

					CognitoManager.StageData stage = Singleton<CognitoManager>.Instance.GetStageInfo(stagenumber - 1);

					var star1 = objLevel.FindChild("star").FindChild("star1").FindChild("active").gameObject;
					var star2 = objLevel.FindChild("star").FindChild("star2").FindChild("active").gameObject;
					var star3 = objLevel.FindChild("star").FindChild("star3").FindChild("active").gameObject;

					if (stage.star >= 1) star1.SetActive(true);
					if (stage.star >= 2) star2.SetActive(true);
					if (stage.star >= 3) star3.SetActive(true);

					if(stage.isOpened == true)
					{
						var btn = objLevel.transform.FindChild("btn").GetComponent<Button>();
						// btn is declared inside the loop body, so each listener keeps its own
						// button; it passes the parent "levelN" object so OnMenuClicked can parse
						// the number from its name.
						btn.onClick.AddListener(delegate { OnMenuClicked(btn.transform.parent.gameObject); });
						btn.transform.FindChild("active").gameObject.SetActive(true);
					}

					levelList.Add(objLevel.gameObject);
				}
			}
		}

		// Sorted by name with string comparison, so objLevelPoint[n - 1] is level n only while the
		// names sort in the same order as their numbers, for example when they have the same
		// number of digits.
		levelList.Sort(delegate (GameObject x, GameObject y)
		{
			return x.name.CompareTo(y.name);
		});

		objLevelPoint = levelList.ToArray();
	}

	//	버튼 이벤트
	public void OnMenuClicked(GameObject clickedObj)
	{
		// Dispatches on the clicked object's name; a level click while a popup is open returns
		// before the button sound plays.
		string name = clickedObj.name;

		if("gocurrent".Equals(name))
		{
			SetStageSelect();
		}
		else if("exit_bnt_exit".Equals(name))
		{
			WindowClose(objWindowEnd, "exit");
		}
		else if(name.Contains("level") == true)
		{
			if(selectState == SelectState.POPUP) return;

			if(Singleton<CognitoManager>.Instance.GetHearts() == 0)
			{
				WindowOpen(objWindowChargeHeart);
			}
			else
			{
				// The chosen level is stored as the start stage, and the play window's open
				// callback reads it back to fill in its missions and stars.
				int selectStage = int.Parse(name.Replace("level", string.Empty).Trim());
				SelvezaLogger.Log("Selected level = " + selectStage);
				Singleton<CognitoManager>.Instance.SetStartStage(selectStage);
				WindowOpen(objWindowPlay);
			}
		}
		else if("heart_bnt_plus".Equals(name))
		{
			WindowOpen(objWindowChargeHeart);
		}
		else if("play_bnt_play".Equals(name))
		{
			WindowClose(objWindowPlay, "toplay");
		}

		Singleton<SoundEffect>.Instance.PlaySoundRandom(SoundEffect.Button);
	}

	void SetAchievementsInit()
	{
		objAchievementsNoti.SetActive(Singleton<AchievementsManager>.Instance.IsExistClaimAchievement());
	}

	void SetJewelInit()
	{
		int jewels = Singleton<CognitoManager>.Instance.GetJewels();
		txtJewels.text = jewels.ToString();
	}

	/// <summary>
	/// A value of -2 means "read the current value", so the timer callback can pass live values
	/// while Init passes none. For example, 125 seconds shows as "02:05".
	/// </summary>
	void SetInitHearts(int lifeCount = -2, float lifeTimer = -2)
	{
		if(lifeCount == -2) lifeCount = Singleton<CognitoManager>.Instance.GetHearts();
		heartCountObj.text = lifeCount.ToString();
		if(lifeTimer == -2) lifeTimer = Singleton<TimeManager>.Instance.GetLifeTimer();
		int minutes = (int)lifeTimer / 60;
		int seconds = (int)lifeTimer % 60;
		heartTimeObj.text = minutes.ToString("D2") + ":"  +  seconds.ToString("D2");
	}

	void SetEnableStage()
	{
		// The first value is the horizontal center of the viewport in content coordinates, and the
		// second is the vertical center.
		var contentsPointY = -objContentsRect.anchoredPosition.x + (objScrollView.rect.width / 2);
		var contentsPointX = -objContentsRect.anchoredPosition.y + (objScrollView.rect.height / 2);

		foreach (RectTransform item in objStages)
		{
			// A stage is hidden when its center is farther from the viewport center than half
			// their combined size on either axis, meaning they do not overlap. For example, a
			// 1000-wide view and an 800-wide stage give a limit of 900.
			if (System.Math.Abs(contentsPointY - (item.anchoredPosition.x + (item.rect.width / 2))) > (objScrollView.rect.width + item.rect.width) / 2 
				|| System.Math.Abs(contentsPointX - (item.anchoredPosition.y + (item.rect.height / 2))) > (objScrollView.rect.height + item.rect.height) / 2)
			{
				// The activeInHierarchy checks avoid calling SetActive every frame on stages whose
				// state is already correct.
				if(item.gameObject.activeInHierarchy) item.gameObject.SetActive(false);
			}
			else
			{
				if(item.gameObject.activeInHierarchy == false) item.gameObject.SetActive(true);
			}
		}
	}

	void Update()
	{
		SetEnableStage();

		// Escape first closes the settings menu if it is open, otherwise the top window, and only
		// with nothing open leaves for the title scene.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			SelvezaLogger.Log("KeyCode.Escape::IsOpen = " + SettingManager.Instance.IsOpen);
			if(SettingManager.Instance.IsOpen == true)
			{
				SettingManager.Instance.ToggleMenu();
				return;
			}
			var openwindow = WindowManager.Instance.GetOpenWindow();
			if(openwindow == null)
			{
				GoToTitleScene();
			}
			else
			{
				WindowManager.Instance.CloseWindow();
			}
		}
	}

	public void GoToTitleScene()
	{
		if(Singleton<CognitoManager>.Instance.GetHearts() != -1)
		{
			Singleton<GoogleAdmob>.Instance.Hide();
		}

		Singleton<SoundEffect>.Instance.Stop();

		objWindowLoading.SetActive(true);
		LoadingScreenManager.LoadScene(LoadingScreenManager.SceneTitle);
	}

	public void BuyHearts(GameObject obj)
	{
		StartCoroutine(WaitForPurchaseHearts(obj.name));
	}

	/// <summary>
	/// The new totals are computed locally and saved only if affordable. For example, 10 jewels and
	/// a price of 15 give -5, so the jewel shop opens and nothing is saved.
	/// </summary>
	IEnumerator WaitForPurchaseHearts(string name)
	{
		objWindowLoading.SetActive (true);

		int hearts = Singleton<CognitoManager>.Instance.GetHearts ();
		int jewels = Singleton<CognitoManager>.Instance.GetJewels ();
		int price = Singleton<CognitoManager>.Instance.GetPriceOfHeart (name);
		hearts += Singleton<CognitoManager>.Instance.GetValueOfHeart (name);
		jewels = jewels - price;

		if (jewels < 0) {
			WindowOpen (objWindowJewelShop);
			objWindowLoading.SetActive (false);
			yield break;
		}

		Singleton<CognitoManager>.Instance.SetHearts (hearts);
		Singleton<CognitoManager>.Instance.SetJewels (jewels);
		
		// The life timer is restarted after the heart count changes so the countdown matches the
		// new total.
		Singleton<TimeManager>.Instance.SetLifeTimer();
		SetJewelInit();

		WindowClose ();

		objWindowLoading.SetActive (false);

		Singleton<JalsaVia>.Instance.UserTracking("hearts_shop", name, (-price).ToString());

		Singleton<JalsaVia>.Instance.LogEvent("hearts_shop", "touched", name, price);
	}



	public void BuyItem(GameObject obj)
	{
		IAPItem virtualpack = Singleton<RiverPurchaseManager>.Instance.GetIAPItem(obj.name);
		if(virtualpack == null) return;
		StartCoroutine(WaitForItemPurchase(virtualpack));
		
		// Logged right after the purchase coroutine starts, whatever the purchase result turns out
		// to be.
		Singleton<JalsaVia>.Instance.LogEvent("jewel_shop", "touched", virtualpack.ProductId, virtualpack.Jewels);
	}

	IEnumerator WaitForItemPurchase(IAPItem virtualpack)
	{
		objWindowLoading.SetActive(true);

		// Waits for the store flow to finish, then reads its result state; jewels are granted only
		// on Complete.
		yield return StartCoroutine(Singleton<RiverPurchaseManager>.Instance.WaitForMacketPurchse(virtualpack));

		if (Singleton<RiverPurchaseManager>.Instance.GetState() == PurchaseResult.Complete)
		{
			int jewels = Singleton<CognitoManager>.Instance.GetJewels();
			jewels += virtualpack.Jewels;
			Singleton<CognitoManager>.Instance.SetJewels(jewels);

			if("start_pack".Equals(virtualpack.ItemId))
			{
				// The starter pack adds 3 to each of the cane, spoon and pudding item counts on
				// top of its jewels, and hides its button.
				Singleton<CognitoManager>.Instance.SetItems(CognitoManager.key_item_cane, Singleton<CognitoManager>.Instance.GetItemCount(CognitoManager.key_item_cane) + 3);
				Singleton<CognitoManager>.Instance.SetItems(CognitoManager.key_item_spoon, Singleton<CognitoManager>.Instance.GetItemCount(CognitoManager.key_item_spoon) + 3);
				Singleton<CognitoManager>.Instance.SetItems(CognitoManager.key_item_pudding, Singleton<CognitoManager>.Instance.GetItemCount(CognitoManager.key_item_pudding) + 3);

				Singleton<CognitoManager>.Instance.SetStartPack("purchased");

				bntStarterPack.SetActive(false);
			}

			SetJewelInit();

			Singleton<CognitoManager>.Instance.StartSynctoCognito();

			while (Singleton<CognitoManager>.Instance.IsSyncDone == false) yield return null;

			WindowClose();

			
			Singleton<JalsaVia>.Instance.LogTransaction(virtualpack.ItemId, "jewel_shop/" + SceneManager.GetActiveScene().name, virtualpack.Price, 0, 0);
		}

		// The loading overlay is hidden whatever the purchase result was.
		objWindowLoading.SetActive(false);
	}

	/// <summary>
	/// Reparents the cursor to the current level's container and places it on that level, then
	/// moves the content so the cursor sits at the screen center.
	/// </summary>
	public void SetStageSelect()
	{
		var object_LevelPoint = objLevelPoint[currentLevel - 1];

		objCursorPoint.transform.SetParent(object_LevelPoint.transform.parent);
		objCursorPoint.transform.position = object_LevelPoint.transform.position;
		objCursorPoint.transform.localScale = Vector3.one;

		SelvezaLogger.Log("objCursorPoint.transform.position = " + objCursorPoint.transform.position);

		// The content is placed at the origin first, so the cursor's world position is just its
		// offset within the content; subtracting it from the screen-center point centers the
		// cursor.
		objContentsRect.transform.position = Vector3.zero;
		objContentsRect.transform.position = mainCamera.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2, 0)) - objCursorPoint.transform.position;
		// The z value is reset to zero so the camera conversion does not push the content off the
		// canvas plane.
		objContentsRect.anchoredPosition3D = new Vector3(objContentsRect.anchoredPosition3D.x, objContentsRect.anchoredPosition3D.y, 0);

		SelvezaLogger.Log("objContentsRect.transform.position = " + objContentsRect.transform.position);
		SelvezaLogger.Log("objContentsRect.anchoredPosition = " + objContentsRect.anchoredPosition);
	}

	void MoveNextStage()
	{
		// At level 372 or higher nothing happens, so the play window is not opened by a stage move
		// either.
		if (currentLevel >= 372)
		{
			return;
		}
		else
		{
			StartCoroutine(OnMoveNextStage());
		}		
	}

	IEnumerator OnMoveNextStage()
	{
		// Levels are grouped in blocks of 12. Going from 12 to 13 changes the block (0 to 1), so
		// the map jumps with SetStageSelect instead of tweening.
		int preStage = (currentLevel - 1) / 12;
		currentLevel = currentLevel + 1;
		int afterStage = (currentLevel - 1) / 12;

		if(preStage != afterStage)
		{
			SetStageSelect();
		}
		else
		{
			List<Vector3> path = new List<Vector3>();
			path.Add(objCursorPoint.transform.localPosition);
			path.Add(objLevelPoint[currentLevel - 1].transform.localPosition);
			objCursorPoint.transform.DOLocalPath(path.ToArray(), 2).SetEase(Ease.InOutCubic);

			// Measured before the tweens start moving anything, so the content shifts by the same
			// offset the cursor travels and the cursor stays centered.
			Vector3 dest = objLevelPoint[currentLevel - 1].transform.position - objCursorPoint.transform.position;

			path.Clear();
			path.Add(objContentsRect.transform.position);
			path.Add(objContentsRect.transform.position - dest);

			objContentsRect.transform.DOPath(path.ToArray(), 2).SetEase(Ease.InOutCubic);

			yield return new WaitForSeconds(2);
		}

		Singleton<CognitoManager>.Instance.SetStartStage(currentLevel);
		WindowOpen(objWindowPlay);

		// The rate-us popup is opened once per run, the first time an auto-advance reaches level
		// 10 or higher.
		if(currentLevel >= 10 && bRateus == false)
		{
			bRateus = true;
			WindowOpen(objWindowRateus);
		}
	}

	public void WindowOpen(GameObject obj)
	{
		WindowManager.Instance.OpenWindow(obj);
	}

	void OnWindowOpenStartCallBack(GameObject obj, object args)
	{
		// Set before the window contents are filled, so level clicks are blocked while any popup
		// is open.
		selectState = SelectState.POPUP;

		if(obj.Equals(objWindowPlay))
		{
			var currentStage = Singleton<CognitoManager>.Instance.GetStartStage();

			var missions = obj.transform.Find("missions");
			
			for (int i = 0; i < missions.childCount; i++)
			{
				missions.GetChild(i).gameObject.SetActive(false);
			}

			var currentStageText = obj.transform.FindChild("imgStageNumber").GetComponent<Text>();
			currentStageText.text = currentStage.ToString();

			var myMisions = new List<Mission>();
			LoadMissionFromLocal(currentStage, myMisions);
			if(myMisions.Count > 0)
			{
				// Mission slots are 110 apart and centered on zero. Entry 0 is skipped, so Count -
				// 1 slots are shown. For example, 4 missions give slots at -110, 0 and 110.
				var x = -55f * (myMisions.Count - 2);

				Image img = null;
				for (int i = 1; i < myMisions.Count; i++)
				{
					var missionType = myMisions[i].missionType;

					var trans = missions.GetChild(i - 1).gameObject;
					trans.SetActive(true);
					trans.transform.localScale = Vector3.one;
					var position = new Vector3(x + (i - 1) * 110f, 0, 0);
					trans.transform.localPosition = position;

					img = trans.transform.FindChild("item").GetComponent<Image>();
					// The sprite array is indexed by the mission enum value minus one.
					img.sprite = mission_sprite[(int)missionType - 1];
					img.SetNativeSize();

					currentStageText = trans.transform.FindChild("count").GetComponent<Text>();
					currentStageText.text = myMisions[i].amount.ToString();
				}

			}

			for (int j = 0; j < play_stars.Length; j++)
			{
				play_stars[j].SetActive(false);
			}

			CognitoManager.StageData stage = Singleton<CognitoManager>.Instance.GetStageInfo(currentStage - 1);
			// Lights one play-window star per star earned, so play_stars needs at least as many
			// entries as the highest star count.
			for (int i = 0; i < stage.star; i++)
			{
				play_stars[i].SetActive(true);
			}
		}
		else if(obj.Equals(objWindowAchievements))
		{
			SetAchievementWindow(obj);
		}
		else if(obj.Equals(objWindowMoregames))
		{
			Transform objLinks = obj.transform.FindChild("links");
			for (int i = 0; i < objLinks.childCount; i++)
			{
				// Shows one link per opening and rotates through them. With 3 links, the openings
				// show 0, 1, 2, then 0 again.
				objLinks.GetChild(i).gameObject.SetActive(i == countMoreGame);
			}
			countMoreGame = (countMoreGame + 1) % objLinks.childCount;
		}
		else if(obj.Equals(objWindowInvite))
		{
			Toggle Toggle = obj.transform.FindChild("toggleSelectAll").GetComponent<Toggle>();
			Toggle.isOn = true;

			// The friend list is requested only while it is empty; otherwise the already loaded
			// friends are all selected to match the toggle.
			if(FBFriendManager.Instance.friendList.Count == 0)
			{
				FBFriendManager.Instance.RequestInvatableFriends();
			}
			else
			{
				FBFriendManager.Instance.SetSelectAll(Toggle);
			}
		}
	}

	public void WindowClose()
	{
		WindowManager.Instance.CloseWindow();
	}

	void WindowClose(GameObject obj, string arg)
	{
		WindowManager.Instance.CloseWindow(obj, arg);
	}

	void OnWindowCloseEndCallBack(GameObject obj, object arg)
	{
		// Reset on every close, which lets level clicks through again.
		selectState = SelectState.Select;

		if(obj.Equals(objWindowPlay))
		{
			// Only a close with the "toplay" argument starts the game; other ways of closing the
			// play window leave the player on this screen.
			if("toplay".Equals(arg))
			{
				LoadingGame();
			}
		}
		else if(obj.Equals(objWindowEnd))
		{
			if("exit".Equals(arg))
			{
				GoToTitleScene();
			}
		}
		else if(obj.Equals(objWindowAchievements))
		{
			SetAchievementsInit();
		}
		else if(obj.Equals(objWindowJewelShop))
		{
			// Closing the jewel shop offers the starter pack again if it has not been bought.
			ShowStarterPack();
		}
	}

	void LoadingGame()
	{
		Singleton<GoogleAdmob>.Instance.Hide();
		LoadingScreenManager.LoadScene(LoadingScreenManager.SceneGame);
	}

	/// <summary>
	/// Reads the first entry of "levels" and looks up each MissionType name under "mission", adding
	/// missions in enum order; entries with a zero amount are left out, and an empty stored level
	/// adds nothing.
	/// </summary>
	void LoadMissionFromLocal(int level, List<Mission> mission)
	{
		var missionData = LevelData.LoadLocaldata(level);

		if(string.IsNullOrEmpty(missionData) == false)
		{
			var mData = SimpleJSON.JSON.Parse(missionData)["levels"][0];
			
			int missionAmount = 0;
			for (int i = 0, length = System.Enum.GetNames(typeof(MissionType)).Length; i < length; i++)
			{
				missionAmount = mData["mission"][((MissionType)i).ToString()].AsInt;
				
				if (missionAmount != 0)
				{
					MissionType missionType = (MissionType)i;
					mission.Add(new Mission(missionAmount, missionType));
				}
			}
		}
	}

	/// <summary>
	/// Each child's name is the achievement key. The claim button shows when something can be
	/// claimed, and a null current achievement means every grade is done: three stars and the last
	/// grade's message, with no progress shown.
	/// </summary>
	public void SetAchievementWindow(GameObject obj)
	{
		Transform contents = null;

		Transform scrollrect = obj.transform.FindChild("scrollrect");

		contents = scrollrect.FindChild("contents");
		if(!contents) return;

		for (int i = 0; i < contents.childCount; i++)
		{
			var t = contents.GetChild(i);
			Slider slider = t.FindChild("Slider").GetComponent<Slider>();
			Transform stars = t.FindChild("stars");
			GameObject btn = t.FindChild("bnt_claim").gameObject;
			GameObject completed = t.FindChild("completed").gameObject;
			TextMeshProUGUI description = t.FindChild("description").GetComponent<TextMeshProUGUI>();
			TextMeshProUGUI txtProcess = t.FindChild("txtProcess").GetComponent<TextMeshProUGUI>();
			TextMeshProUGUI txtJewels = t.FindChild("txtJewels").GetComponent<TextMeshProUGUI>();
			var name = t.name;

			var achievementKeeper = Singleton<AchievementsManager>.Instance.GetAchievementKeeper(name);
			var canClaim = Singleton<AchievementsManager>.Instance.GetCanClaimAchievement(name);
			var current = Singleton<AchievementsManager>.Instance.GetCurrentAchievement(name);

			btn.SetActive(canClaim != null);
			completed.SetActive(current == null);

			var unlock = current == null ? 3 : achievementKeeper.unlockGrade;
			// Stars are only switched on here, so stars already lit stay lit when the window is
			// refreshed after a claim.
			for (int j = 0; j < unlock; j++)
			{
				var star = stars.GetChild(j).FindChild("enabled").gameObject;
				star.SetActive(true);
			}

			if(current != null)
			{
				slider.value = (float)achievementKeeper.count / (float)current.countToUnlock;
				// The count shown is capped at the target. For example, 12 of 10 shows "10/10",
				// while the slider gets 1.2.
				txtProcess.text = (achievementKeeper.count > current.countToUnlock ? current.countToUnlock : achievementKeeper.count).ToString() + "/" + current.countToUnlock.ToString();
				description.text = current.Message;
				txtJewels.text = current.Jewels.ToString();
			}
			else
			{
				List<Achievement> ach = Singleton<AchievementsManager>.Instance.GetAchievement(name);
				description.text = ach[achievementKeeper.unlockGrade - 1].Message;
				slider.gameObject.SetActive(false);
				txtProcess.gameObject.SetActive(false);
				txtJewels.gameObject.SetActive(false);
			}
		}
	}

	public void ClaimAchievements(GameObject obj)
	{
		// The claim result is the reward in jewels, which is added to the saved balance below.
		var rewardJewels = Singleton<AchievementsManager>.Instance.ClaimAchievements(obj.name);

		int random_easeX = 0;
		int random_easeY = 0;

		for (int i = 0; i < 5; i++)
		{
			var objJewels = GameObject.Instantiate(objJewel);
			objJewels.transform.SetParent(objWindowAchievements.transform);
			objJewels.transform.position = obj.transform.position;
			objJewels.transform.localScale = Vector3.one;

			Sequence s = DOTween.Sequence();
			// Random.Range with ints excludes the upper bound, so each axis gets an ease value
			// from 1 to 31 cast to Ease.
			random_easeX = UnityEngine.Random.Range(1, 32);
			random_easeY = UnityEngine.Random.Range(1, 32);
			s.Append(objJewels.transform.DOMoveX(txtJewels.transform.position.x, 1.5f).SetEase((Ease)random_easeX, 1.5f))
					.Join(objJewels.transform.DOMoveY(txtJewels.transform.position.y, 1.5f).SetEase((Ease)random_easeY, 1.5f))
					.OnComplete(delegate() { 
						GameObject.Destroy(objJewels); 
					});
		}

		Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Drop, 1);

		int prejewels = Singleton<CognitoManager>.Instance.GetJewels();
		int sumjewels = prejewels + rewardJewels;
		// The jewel total is saved at once, while the counter text counts up from the old value to
		// the new one over 2 seconds.
		Singleton<CognitoManager>.Instance.SetJewels(sumjewels);

		DOTween.To(() => prejewels, (x) => { txtJewels.text = x.ToString(); }, sumjewels, 2);

		Singleton<CognitoManager>.Instance.SaveAchievements();

		// Redrawn after the claim so the button, stars and progress reflect the new grade.
		SetAchievementWindow(objWindowAchievements);

		Singleton<JalsaVia>.Instance.LogEvent("achievements", "claim", obj.name, rewardJewels);
	}
}
