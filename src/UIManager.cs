/*
 * Scene-level UI controller, reachable through the static Instance set in Awake. Initialize hands
 * its four callbacks to WindowManager. The open-start callback switches the game to the Popup
 * state, fills the opened window from GamePlay, MissionManager and CognitoManager data, and blocks
 * input. The close-end callback restores Playing and unblocks input, then acts on the string
 * passed at close (replay, toselect, retry, exit, add_5_moves). The purchase methods spend or add
 * jewels through CognitoManager, update GamePlay and log through JalsaVia.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using SimpleJSON;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Set only once Awake has run; MissionManager reaches the score gauge through it.
    /// </summary>
    public static UIManager Instance;

    public GameObject objWindowLoading;
    public GameObject objWindowFail;
    public GameObject objWindowEnd;
    public GameObject objWindowGoal;
    public GameObject objWindowSuccess;
    public GameObject objWindowItemBuy;
    public GameObject objWindowJewelShop;
    public GameObject objWindowMETestResult;
    public GameObject objWindowToturial;
    public GameObject objWindowPause;
    public GameObject objWindowHappytime;

    public Image imgGuage;
    public GameObject imgNoMatchMore;
    public Text txtLimitAmount;
    public Text txtMapInfo;
    public Text txtStageNumber;

    public GameObject alpha_item;
    public Sprite[] spriteItems;

    #region [ Unity Function ]
    private void Awake()
    {
        Instance = this;
    }
    #endregion

    public void Initialize()
    {
        WindowManager.Instance.SetWindowCallBack(OnWindowOpenStartCallback, OnWindowOpenEndCallback, OnWindowCloseStartCallback, OnWindowCloseEndCallback);
    }

    public void GotoStageSelect(bool sync)
    {
        // Achievements are saved before the scene change, and cloud sync starts only when sync is
        // true.
        Singleton<CognitoManager>.Instance.SaveAchievements();
        if (sync) Singleton<CognitoManager>.Instance.StartSynctoCognito();
        LoadingScreenManager.LoadScene(LoadingScreenManager.SceneStageSelect);
    }

    public void SetLimitMoveText(int limitAmount)
    {
        // Negative values clamp to 0, so -2 shows 0, and the clamped value is written back to
        // GamePlay.LimitMoves so the label and the count agree.
        if (limitAmount < 0)
        {
            limitAmount = 0;
        }
        GamePlay.Instance.LimitMoves = limitAmount;
        txtLimitAmount.text = string.Empty + limitAmount;
    }

    public void SetStageNumber(int currentLevel)
    {
        txtStageNumber.text = currentLevel.ToString();
    }

    #region [ Window Method ]
    public void WindowOpen(GameObject obj)
    {
        WindowOpen(obj, string.Empty);
    }

    public void WindowOpen(GameObject obj, string arg)
    {
        // The arg string is passed on and later compared by the callbacks, e.g. "exit" on the fail
        // window.
        WindowManager.Instance.OpenWindow(obj, arg, true);
    }

    //팝업이 생성되고 실행되기 직전
    public void OnWindowOpenStartCallback(GameObject obj, object arg)
    {
        // The previous state is kept because the tutorial branch fills its list only when opened
        // from Playing.
        GameState preState = GamePlay.Instance.currentState;
        GamePlay.Instance.currentState = GameState.Popup;
        if (obj.Equals(objWindowToturial))
        {
            if (preState != GameState.Playing)
                return;

            Transform transItems = obj.transform.FindChild("item_list");
            for (int i = 0; i < transItems.childCount; ++i)
            {
                // Each child's name serves as the shown title and, prefixed with "item_", as the
                // description key.
                Transform child = transItems.GetChild(i).transform;
                TextMeshProUGUI txtTitle = child.FindChild("name").GetComponent<TextMeshProUGUI>();
                txtTitle.text = child.name;
                TextMeshProUGUI txtDesc = child.FindChild("description").GetComponent<TextMeshProUGUI>();
                txtDesc.text = Singleton<CognitoManager>.Instance.GetItemDescription("item_" + child.name);
            }
        }
        else if (obj.Equals(objWindowGoal))
        {
            GamePlay.Instance.DestoryCloneTag();
            MissionManager.Instance.InitMissionObject(objWindowGoal, MissionObjType.GoalMission);
            // This unblock does not last, because the method ends with BlockInput(true), so input
            // stays blocked until the close callback.
            GamePlay.Instance.BlockInput(false);
            GamePlay.Instance.FindHintItems(false);
        }
        else if (obj.Equals(objWindowSuccess))
        {
            // A cleared stage grants a heart and saves the stage as won before the score is shown.
            GamePlay.Instance.PlusHeartCount();
            GamePlay.Instance.SaveDataStage(true);
            GamePlay.Instance.DestoryCloneTag();

            Text txtScore = obj.transform.FindChild("txt_score").GetComponent<Text>();
            Mission scoreMission = MissionManager.Instance.GetMission(MissionType.score);
            int score = 0;
            if (scoreMission != null)
            {
                score = scoreMission.amount;
                // The getter always returns 0, so the label counts up from 0 to the final score
                // over one second, formatted with group separators by N0.
                DOTween.To(() => 0,
                    x => { txtScore.text = x.ToString("N0"); },
                    score, 1f);
            }

            Text txtStage = obj.transform.FindChild("txt_stage").GetComponent<Text>();
            txtStage.text = GamePlay.Instance.currentLevel.ToString();

            Text txtPercent = obj.transform.FindChild("txt_percent").GetComponent<Text>();
            txtPercent.text = GamePlay.Instance.GetScorePercent().ToString() + "%";
        }
        else if (obj.Equals(objWindowFail))
        {
            Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Special, 1);
            MissionManager.Instance.InitMissionObject(objWindowFail, MissionObjType.FailMission);
            // An "exit" argument shows only the end-game button; otherwise the retry button and
            // the five-moves offer are shown.
            bool isExit = "exit".Equals(arg);
            this.objWindowFail.transform.FindChild("fail_bnt_endgame").gameObject.SetActive(isExit);
            this.objWindowFail.transform.FindChild("fail_bnt_retry").gameObject.SetActive(!isExit);
            this.objWindowFail.transform.FindChild("fail_bnt_move5").gameObject.SetActive(!isExit);

            Text txtStage = obj.transform.FindChild("txt_stage").GetComponent<Text>();
            txtStage.text = GamePlay.Instance.currentLevel.ToString();

            GamePlay.Instance.SaveDataStage(false);
            // save data
            // log data
            string stageName = "stage" + GamePlay.Instance.currentLevel.ToString("D3");
            if (isExit)
            {
                Singleton<JalsaVia>.Instance.LogEvent("gameplay", stageName, "lose", "endgameinmenu");
            }
            else
            {
                // For an ordinary loss, the JSON of remaining goals from GetRemainMissionData goes
                // to both the tracking log and the event log.
                Singleton<JalsaVia>.Instance.UserTracking(stageName, "lose", MissionManager.Instance.GetRemainMissionData());
                Singleton<JalsaVia>.Instance.LogEvent("gameplay", stageName, "lose", MissionManager.Instance.GetRemainMissionData());
            }
        }
        else if (obj.Equals(objWindowItemBuy))
        {
            // The image, description, title and price, along with the jewel balance, are looked up
            // by the selected item key.
            string selectItemKey = GamePlay.Instance.GetSelectItemKey();
            Image itemImg = this.objWindowItemBuy.transform.FindChild("img_Items").GetComponent<Image>();
            itemImg.sprite = spriteItems[Singleton<CognitoManager>.Instance.GetItemSpriteID(selectItemKey)];

            TextMeshProUGUI txtDesc = this.objWindowItemBuy.transform.FindChild("txt_description").GetComponent<TextMeshProUGUI>();
            txtDesc.text = Singleton<CognitoManager>.Instance.GetItemDescription(selectItemKey);

            TextMeshProUGUI txtTitle = this.objWindowItemBuy.transform.FindChild("txt_title").GetComponent<TextMeshProUGUI>();
            txtTitle.text = Singleton<CognitoManager>.Instance.GetItemTitle(selectItemKey);

            TextMeshProUGUI txtJewel = this.objWindowItemBuy.transform.FindChild("txt_jewel").GetComponent<TextMeshProUGUI>();
            txtJewel.text = Singleton<CognitoManager>.Instance.GetJewels().ToString();

            Transform btnItemBuy = this.objWindowItemBuy.transform.FindChild("bnt_buy");
            TextMeshProUGUI txtBtn = btnItemBuy.FindChild("price").GetComponent<TextMeshProUGUI>();
            txtBtn.text = Singleton<CognitoManager>.Instance.GetItemPrice(selectItemKey).ToString();
        }
        // Every opened window ends with input blocked, whichever branch ran.
        GamePlay.Instance.BlockInput(true);
    }

    //팝업이 실행되고 로딩이 끝나면..호출되는 함수
    public void OnWindowOpenEndCallback(GameObject obj, object arg)
    {
        if (obj.Equals(objWindowGoal))
        {
            // The goal and happy-time windows close themselves on timers, after 1 and 1.3 seconds.
            WindowManager.Instance.CloseWindowTimer(1f);
        }
        else if (obj.Equals(objWindowHappytime))
        {
            WindowManager.Instance.CloseWindowTimer(1.3f);
        }
        else if( obj.Equals(objWindowSuccess))
        {
            StartCoroutine(OnStarAnimation(obj));
            // Stars are whole hundreds of score percent, so 250 gives 2; at 0 the Animator's Level
            // is left untouched.
            int starCount = GamePlay.Instance.GetScorePercent() / 100;
            if (starCount > 0)
            {
                obj.gameObject.GetComponent<Animator>().SetInteger("Level", starCount);
            }
        }
    }

    IEnumerator OnStarAnimation(GameObject obj)
    {
        int starCount = GamePlay.Instance.GetScorePercent() / 100;
        Transform trans = obj.transform.FindChild("stars");
        for (int i = 0; i < trans.childCount; ++i)
            trans.GetChild(i).gameObject.SetActive(false);

        if (null == trans)
            yield break;

        // After all stars are hidden, the loop walks every child one per second, showing index i
        // only while i is below starCount. With 2 stars and 3 children, the third stays off and
        // the walk still takes 3 seconds.
        for (int i = 0; i < trans.childCount; ++i)
        {
            trans.GetChild(i).gameObject.SetActive(i < starCount);
            yield return new WaitForSeconds(1);//나와야할 별 개수까지만 1초안격으로 별불빛 나옴
        }
    }

    public void WindowClose()
    {
        WindowManager.Instance.CloseWindow();
    }

    public void WindowClose(GameObject obj, string arg)
    {
        WindowManager.Instance.CloseWindow(obj, arg);
    }

    //팝업이 닫히기 직전
    public void OnWindowCloseStartCallback(GameObject obj, object arg)
    {
        
    }

    public void OnWindowCloseEndCallback(GameObject obj, object arg)
    {
        // Every close first returns to Playing with input unblocked; branches below can override
        // this, as the happy-time branch does.
        GamePlay.Instance.currentState = GameState.Playing;
        GamePlay.Instance.BlockInput(false);

        if (obj.Equals(objWindowGoal))
        {
            GamePlay.Instance.currentState = GameState.Playing;
            GamePlay.Instance.FindHintItems(false);
        }
        else if (obj.Equals(objWindowSuccess))
        {
            if ("replay".Equals(arg))
            {
                GamePlay.Instance.StartLevel(GamePlay.Instance.currentLevel);
            }
            else if ("toselect".Equals(arg))
            {
                GotoStageSelect(true);
            }
        }
        else if (obj.Equals(objWindowFail))
        {
            if ("retry".Equals(arg))
            {
                GamePlay.Instance.DestoryCloneTag();
                // Retrying with no hearts left sends the player to stage select without a cloud
                // sync.
                if (Singleton<CognitoManager>.Instance.GetHearts() == 0)
                {
                    GotoStageSelect(false);
                }
                else
                {
                    GamePlay.Instance.StartLevel(GamePlay.Instance.currentLevel);
                }
            }
            else if ("exit".Equals(arg))
            {
                GotoStageSelect(false);
            }
            else if ("add_5_moves".Equals(arg))
            {
                // The extra moves were already added by BuyExtra before it closed this window with
                // this argument.
                GamePlay.Instance.currentState = GameState.Playing;
            }
        }
        else if (obj.Equals(objWindowEnd))
        {
            if ("exit".Equals(arg))
            {
                // Closing the end window with exit reopens the fail window in its exit form,
                // showing only the end-game button.
                WindowOpen(objWindowFail, "exit");
            }
            else
            {
                GamePlay.Instance.currentState = GameState.Playing;
            }
        }
        else if (obj.Equals(objWindowHappytime))
        {
            GamePlay.Instance.BlockInput(true);
            GamePlay.Instance.currentState = GameState.BonusPlaying;
        }
    }
    #endregion

    public void BuyExtra(string extraItem)
    {
        // The price check compares the balance with the price, and for the five-moves extra the
        // price is deducted, so 30 jewels and a price of 10 leave 20.
        int priceOfExtra = Singleton<CognitoManager>.Instance.GetPriceOfExtra(extraItem);
        int currentJewels = Singleton<CognitoManager>.Instance.GetJewels();
        if (currentJewels >= priceOfExtra)
        {
            if (extraItem.Equals(CognitoManager.key_extra_5moves))
            {
                currentJewels -= priceOfExtra;
                Singleton<CognitoManager>.Instance.SetJewels(currentJewels);
                int countOfExtra = Singleton<CognitoManager>.Instance.GetValueOfExtra(extraItem);
                // Moves are added to GamePlay, then SetLimitMoveText refreshes and clamps the
                // label before a two-second punch-scale draws attention to it.
                GamePlay.Instance.LimitMoves += countOfExtra;
                SetLimitMoveText(GamePlay.Instance.LimitMoves);
                txtLimitAmount.transform.DOPunchScale(Vector3.one, 2f, 10, 1);
                // Closing the fail window with add_5_moves lets OnWindowCloseEndCallback resume
                // play.
                WindowClose(objWindowFail, "add_5_moves");

            }
            Singleton<JalsaVia>.Instance.UserTracking("extra_shop", CognitoManager.key_extra_5moves, (-priceOfExtra).ToString());
            Singleton<JalsaVia>.Instance.LogEvent("extra_shop", "purchase", extraItem, priceOfExtra);
        }
        else
        {
            // With too few jewels, the jewel shop opens instead and the failure is logged with the
            // current balance.
            WindowOpen(objWindowJewelShop);
            Singleton<JalsaVia>.Instance.LogEvent("extra_shop", "fail", extraItem, currentJewels);
        }
    }

    public void BuyItem()
    {
        string selectItemKey = GamePlay.Instance.GetSelectItemKey();
        int priceOfItems = Singleton<CognitoManager>.Instance.GetItemPrice(selectItemKey);
        int currentJewels = Singleton<CognitoManager>.Instance.GetJewels();
        if (currentJewels >= priceOfItems)
        {
            currentJewels -= priceOfItems;
            Singleton<CognitoManager>.Instance.SetJewels(currentJewels);
            // The purchase adds the pack's value to the owned count, so owning 2 with a value of 3
            // stores 5.
            int count = Singleton<CognitoManager>.Instance.GetItemCount(selectItemKey);
            int value = Singleton<CognitoManager>.Instance.GetItemValue(selectItemKey);
            Singleton<CognitoManager>.Instance.SetItems(selectItemKey, count + value);


            // SetInitItems(true) refreshes the in-game item state before the buy window is closed.
            GamePlay.Instance.SetInitItems(true);
            WindowClose();

            Singleton<JalsaVia>.Instance.UserTracking("item_shop", selectItemKey, (-priceOfItems).ToString());
            Singleton<JalsaVia>.Instance.UserTracking("item_buy", selectItemKey, value.ToString());
            Singleton<JalsaVia>.Instance.LogEvent("item_shop", "purchase", selectItemKey, priceOfItems);
        }
        else
        {
            WindowOpen(objWindowJewelShop);
            Singleton<JalsaVia>.Instance.LogEvent("item_shop", "fail", selectItemKey, currentJewels);
        }
    }

    public void BuyJewels(GameObject obj)
    {
        // The clicked button's name is the product lookup key, and an unknown name does nothing.
        IAPItem virtualpack = Singleton<RiverPurchaseManager>.Instance.GetIAPItem(obj.name);
        if (virtualpack == null) return;
        StartCoroutine(WaitForPurchase(virtualpack));
        Singleton<JalsaVia>.Instance.LogEvent("jewel_shop", "touched", virtualpack.ProductId, virtualpack.Jewels);
    }

    IEnumerator WaitForPurchase(IAPItem virtualpack)
    {
        // The loading overlay covers the whole purchase and is hidden afterwards whether or not it
        // completed.
        objWindowLoading.SetActive(true);
        yield return StartCoroutine(Singleton<RiverPurchaseManager>.Instance.WaitForMacketPurchse(virtualpack));
        if (Singleton<RiverPurchaseManager>.Instance.GetState() == PurchaseResult.Complete)
        {
            // add jewel
            int jewels = Singleton<CognitoManager>.Instance.GetJewels() + virtualpack.Jewels;
            Singleton<CognitoManager>.Instance.SetJewels(jewels);
            Singleton<CognitoManager>.Instance.StartSynctoCognito();
            // Waits frame by frame until the cloud sync reports done, so the window refresh
            // happens only after the sync finishes.
            while (!Singleton<CognitoManager>.Instance.IsSyncDone)
                yield return null;

            WindowClose();
            // Calling the open-start callback directly refills the item-buy window, including the
            // new jewel balance; it also sets the Popup state and blocks input.
            OnWindowOpenStartCallback(objWindowItemBuy, null);

            Singleton<JalsaVia>.Instance.LogTransaction(virtualpack.ItemId, "jewel_shop/" + SceneManager.GetActiveScene().name, virtualpack.Price, 0, 0);
        }
        objWindowLoading.SetActive(false);
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Unity calls this with true when the app is paused, and the pause window opens only
        // during active play.
        if (pauseStatus && GamePlay.Instance.currentState == GameState.Playing)
        {
            Instance.WindowOpen(objWindowPause);
        }
    }
} //end class
