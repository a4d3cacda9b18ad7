using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Facebook.Unity;
using Facebook.MiniJSON;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The player's saved state (hearts, jewels, boosters, stages, limit score, starter pack,
/// achievements), the shop tables and the cloud sync. Every value is a Dataset record read and
/// written on each call, so a sync answer takes effect at once; only achievements live in memory.
/// </summary>
public class CognitoManager : Singleton<CognitoManager>
{
    public const string IdentityPoolId = "YOUR_IDENTITY_POOL_ID";

    public const string key_item_plus1 = "item_plus1";
    public const string key_item_spoon = "item_spoon";
    public const string key_item_cane = "item_cane";
    public const string key_item_pudding = "item_pudding";
    public const string key_extra_5moves = "extra_5moves";

    const string recordHearts = "hearts";
    const string recordJewels = "jewels";
    const string recordStages = "stages";
    const string recordStartStage = "startStage";
    const string recordLimitScore = "limitScore";
    const string recordStartPack = "startPack";
    const string recordAchievements = "achievements";

    /// <summary>
    /// Local only, not synced: whether the player chose Facebook login.
    /// </summary>
    const string keyFBLogin = "keyFBLogin";

    static readonly string[] RecordKeys = { recordHearts, recordJewels, key_item_plus1, key_item_spoon, key_item_cane, key_item_pudding,
        recordStages, recordStartStage, recordLimitScore, recordStartPack, recordAchievements };

    const int StartJewels = 10;
    const int LimitScoreLoss = 5;

    /// <summary>
    /// One level's progress as the map reads it and a win saves it.
    /// </summary>
    public class StageData : StageInfo { }

    class ShopItem
    {
        public string Title;
        public string Description;
        public int Price;
        public int Value;
        public int SpriteID;
        public int UnlockLevel;

        public ShopItem(string title, string description, int price, int value, int spriteID, int unlockLevel)
        {
            Title = title;
            Description = description;
            Price = price;
            Value = value;
            SpriteID = spriteID;
            UnlockLevel = unlockLevel;
        }
    }

    /// <summary>
    /// Boosters: title, description, price in jewels, boosters per purchase, index in
    /// UIManager.spriteItems, unlock level.
    /// </summary>
    static readonly Dictionary<string, ShopItem> shopItems = new Dictionary<string, ShopItem>()
    {
        { key_item_plus1, new ShopItem("Plus One", "Adds one point to every jelly of the tapped colour.", 5, 3, 0, 1) },
        { key_item_spoon, new ShopItem("Spoon", "Clears every piece in the tapped row.", 6, 3, 1, 3) },
        { key_item_cane, new ShopItem("Candy Cane", "Clears every piece of the same kind as the tapped one.", 8, 3, 2, 5) },
        { key_item_pudding, new ShopItem("Pudding", "Clears the 3x3 block around the tapped square.", 7, 3, 3, 7) },
    };

    /// <summary>
    /// Extras and hearts: { price in jewels, amount given }.
    /// </summary>
    static readonly Dictionary<string, int[]> shopExtras = new Dictionary<string, int[]>() { { key_extra_5moves, new[] { 9, 5 } } };
    static readonly Dictionary<string, int[]> shopHearts = new Dictionary<string, int[]>() { { "heart_1", new[] { 3, 1 } }, { "heart_5", new[] { 12, 5 } } };

    Dataset dataset;

    /// <summary>
    /// The parsed "stages" record (level -> {score, star} of each cleared level) and the text it
    /// came from; it is parsed again whenever the record's text changes.
    /// </summary>
    string stagesRaw;
    Dictionary<int, int[]> stages = new Dictionary<int, int[]>();

    /// <summary>
    /// True when no sync is running; the loading screen and purchases wait on it.
    /// </summary>
    public bool IsSyncDone { get; private set; } = true;
    public bool IsTitleToSelect { get; set; }
    /// <summary>
    /// Set when a win opened a new level, so the stage map moves the cursor on to it.
    /// </summary>
    public bool bStageMove = false;

    Dataset Data
    {
        get
        {
            if (dataset == null) Init();
            return dataset;
        }
    }

    #region Init & Sync
    /// <summary>
    /// Builds the dataset, subscribes to sync answers once and loads the stored achievements.
    /// </summary>
    public void Init()
    {
        dataset = new Dataset(new List<string>(RecordKeys));
        stagesRaw = null;
        Singleton<JalsaVia>.Instance.OnEventCognitoSync -= OnCognitoSync;
        Singleton<JalsaVia>.Instance.OnEventCognitoSync += OnCognitoSync;
        LoadAchievements();
    }

    /// <summary>
    /// Stores the achievements first, so the records sent hold the latest progress.
    /// </summary>
    public void StartSynctoCognito()
    {
        IsSyncDone = false;
        SaveAchievements();
        Data.SynchronizeAsync();
    }

    /// <summary>
    /// An error, no answer, or an old answer left while offline changes nothing; a good answer
    /// replaces the records and sets the server time. Either way the sync is over.
    /// </summary>
    void OnCognitoSync(string error, string data)
    {
        SelvezaLogger.Log("OnCognitoSync::error = " + error + " data = " + data);
        try
        {
            Dictionary<string, object> answer = null;
            if (string.IsNullOrEmpty(error) && !string.IsNullOrEmpty(data) && Application.internetReachability != NetworkReachability.NotReachable)
            {
                answer = Json.Deserialize(data) as Dictionary<string, object>;
            }
            if (answer != null)
            {
                Data.UpdateRecords(data);
                SynctoCognitoLoad(true);
                object serverTime;
                if (answer.TryGetValue("ServerTime", out serverTime))
                {
                    Singleton<TimeManager>.Instance.OnGetServerTimeAsync(serverTime as string);
                }
            }
        }
        catch (Exception e)
        {
            SelvezaLogger.LogError("OnCognitoSync failed: " + e.Message);
        }
        IsSyncDone = true;
    }

    /// <summary>
    /// Reloads the stages from the records and, when asked, the achievements.
    /// </summary>
    public void SynctoCognitoLoad(bool bAchievements)
    {
        stagesRaw = null;
        Stages();
        if (bAchievements) LoadAchievements();
    }

    public void SaveAchievements()
    {
        Data.Put(recordAchievements, Singleton<AchievementsManager>.Instance.ExportKeepers());
    }

    void LoadAchievements()
    {
        Singleton<AchievementsManager>.Instance.ImportKeepers(Data.Get(recordAchievements));
    }
    #endregion

    #region Facebook
    /// <summary>
    /// Syncs under the Facebook identity when logged in, else under the guest one.
    /// </summary>
    public void FacebookLoginToCognito()
    {
        if (FB.IsLoggedIn)
        {
            ObscuredPrefs.SetBool(keyFBLogin, true);
            Singleton<AchievementsManager>.Instance.RegisterEvent(AchievementType.facebook_login, 1);
        }
        StartSynctoCognito();
    }

    public void FacebookLogoutToCognito()
    {
        ObscuredPrefs.SetBool(keyFBLogin, false);
        StartSynctoCognito();
    }

    public bool IsFBLogin()
    {
        return ObscuredPrefs.GetBool(keyFBLogin, false);
    }

    /// <summary>
    /// The identity id of the current login state; empty before the first sync answer.
    /// </summary>
    public string GetUserID()
    {
        return Data.GetIdentityId();
    }
    #endregion

    #region Records
    int GetInt(string key, int fallback)
    {
        int value;
        return int.TryParse(Data.Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
    }

    void SetInt(string key, int value)
    {
        Data.Put(key, value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// -1 means unlimited hearts.
    /// </summary>
    public int GetHearts() { return GetInt(recordHearts, TimeManager.FullLifeCount); }
    public void SetHearts(int hearts) { SetInt(recordHearts, hearts); }

    public int GetJewels() { return GetInt(recordJewels, StartJewels); }
    public void SetJewels(int jewels) { SetInt(recordJewels, jewels); }

    /// <summary>
    /// Booster counts by key; other keys have none.
    /// </summary>
    public int GetItemCount(string key) { return Item(key) != null ? GetInt(key, 0) : 0; }

    public void SetItems(string key, int count)
    {
        if (Item(key) != null) SetInt(key, count);
    }

    /// <summary>
    /// The level chosen to play (1 for a new player).
    /// </summary>
    public int GetStartStage() { return GetInt(recordStartStage, 1); }
    public void SetStartStage(int level) { SetInt(recordStartStage, level); }

    /// <summary>
    /// Wins add, losses and long absence subtract.
    /// </summary>
    public void AddLimitScore(int score) { SetInt(recordLimitScore, GetInt(recordLimitScore, 0) + score); }
    public void SubLimitScore() { AddLimitScore(-LimitScoreLoss); }

    public void SetStartPack(string value) { Data.Put(recordStartPack, value); }
    public bool GetIsStartPackPurchased() { return "purchased".Equals(Data.Get(recordStartPack)); }
    #endregion

    #region Stages
    /// <summary>
    /// The record is a JSON object of cleared levels, e.g. {"1":[1200,3],"2":[800,1]}.
    /// </summary>
    Dictionary<int, int[]> Stages()
    {
        string raw = Data.Get(recordStages);
        if (raw == stagesRaw && stagesRaw != null) return stages;

        stagesRaw = raw;
        stages = new Dictionary<int, int[]>();
        Dictionary<string, object> dict = null;
        try
        {
            dict = string.IsNullOrEmpty(raw) ? null : Json.Deserialize(raw) as Dictionary<string, object>;
        }
        catch (Exception e)
        {
            SelvezaLogger.LogError("Stages record unreadable: " + e.Message);
        }
        if (dict == null) return stages;

        foreach (KeyValuePair<string, object> pair in dict)
        {
            int level;
            List<object> values = pair.Value as List<object>;
            if (int.TryParse(pair.Key, out level) && values != null && values.Count >= 2)
            {
                stages[level] = new[] { Convert.ToInt32(values[0]), Convert.ToInt32(values[1]) };
            }
        }
        return stages;
    }

    /// <summary>
    /// Level 1, every cleared level and the level after a cleared one are open.
    /// </summary>
    bool IsOpened(int level)
    {
        return level == 1 || Stages().ContainsKey(level) || Stages().ContainsKey(level - 1);
    }

    /// <summary>
    /// index = level - 1. Never null; an unplayed level has score and star 0.
    /// </summary>
    public StageData GetStageInfo(int index)
    {
        int level = index + 1;
        StageData data = new StageData();
        int[] values;
        if (Stages().TryGetValue(level, out values))
        {
            data.score = values[0];
            data.star = values[1];
        }
        data.isOpened = IsOpened(level);
        return data;
    }

    /// <summary>
    /// Keeps the best score and stars of a cleared level, which opens the next one; when that one
    /// was still closed the map advances to it.
    /// </summary>
    public void SaveCurrentStage(int level, StageData data)
    {
        bool nextOpened = IsOpened(level + 1);
        Dictionary<int, int[]> cleared = Stages();
        int[] best;
        if (!cleared.TryGetValue(level, out best)) best = new int[2];
        cleared[level] = new[] { Math.Max(best[0], data.score), Math.Max(best[1], data.star) };

        Dictionary<string, object> dict = new Dictionary<string, object>();
        foreach (KeyValuePair<int, int[]> pair in cleared)
        {
            dict.Add(pair.Key.ToString(), new List<object>() { pair.Value[0], pair.Value[1] });
        }
        stagesRaw = Json.Serialize(dict);
        Data.Put(recordStages, stagesRaw);

        if (!nextOpened) bStageMove = true;
        SelvezaLogger.Log("SaveCurrentStage::level = " + level + " score = " + cleared[level][0] + " star = " + cleared[level][1]);
    }

    /// <summary>
    /// The highest opened level.
    /// </summary>
    public int GetInitStartStage()
    {
        return GetScoreLevel() + 1;
    }

    /// <summary>
    /// The highest cleared level, 0 when none.
    /// </summary>
    public int GetScoreLevel()
    {
        int level = 0;
        foreach (int key in Stages().Keys) level = Math.Max(level, key);
        return level;
    }

    public int GetScoreStars()
    {
        int stars = 0;
        foreach (int[] values in Stages().Values) stars += values[1];
        return stars;
    }
    #endregion

    #region Shop
    static ShopItem Item(string key)
    {
        ShopItem item;
        return key != null && shopItems.TryGetValue(key, out item) ? item : null;
    }

    static int[] Offer(Dictionary<string, int[]> table, string key)
    {
        int[] offer;
        return key != null && table.TryGetValue(key, out offer) ? offer : new[] { 0, 0 };
    }

    public string GetItemTitle(string key) { return Item(key) != null ? Item(key).Title : string.Empty; }
    public string GetItemDescription(string key) { return Item(key) != null ? Item(key).Description : string.Empty; }
    public int GetItemPrice(string key) { return Item(key) != null ? Item(key).Price : 0; }
    public int GetItemValue(string key) { return Item(key) != null ? Item(key).Value : 0; }
    public int GetItemSpriteID(string key) { return Item(key) != null ? Item(key).SpriteID : 0; }
    public int GetItemUnlockLevel(string key) { return Item(key) != null ? Item(key).UnlockLevel : 0; }

    public int GetPriceOfExtra(string key) { return Offer(shopExtras, key)[0]; }
    public int GetValueOfExtra(string key) { return Offer(shopExtras, key)[1]; }

    /// <summary>
    /// By the heart button's name: heart_1 or heart_5.
    /// </summary>
    public int GetPriceOfHeart(string name) { return Offer(shopHearts, name)[0]; }
    public int GetValueOfHeart(string name) { return Offer(shopHearts, name)[1]; }
    #endregion
}
