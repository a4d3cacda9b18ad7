using System;
using System.Collections.Generic;
using Facebook.MiniJSON;

/// <summary>
/// Counts the player's events toward graded achievements and hands out the jewels of reached
/// grades once. Progress is kept in memory; CognitoManager stores it (ExportKeepers) and loads it
/// back (ImportKeepers) with the rest of the synced records.
/// </summary>
public class AchievementsManager : Singleton<AchievementsManager>
{
    /// <summary>
    /// The grades of each achievement, in the order they are reached.
    /// </summary>
    static readonly Dictionary<AchievementType, List<Achievement>> grades = new Dictionary<AchievementType, List<Achievement>>()
    {
        { AchievementType.red, new List<Achievement>() {
            new Achievement(50, "Pop 50 red jellies", 5),
            new Achievement(200, "Pop 200 red jellies", 10),
            new Achievement(500, "Pop 500 red jellies", 20) } },
        { AchievementType.crocodile, new List<Achievement>() {
            new Achievement(5, "Clear 5 crocodiles", 5),
            new Achievement(20, "Clear 20 crocodiles", 10),
            new Achievement(50, "Clear 50 crocodiles", 20) } },
        { AchievementType.item_spoon, new List<Achievement>() {
            new Achievement(3, "Use the spoon 3 times", 5),
            new Achievement(10, "Use the spoon 10 times", 10),
            new Achievement(30, "Use the spoon 30 times", 20) } },
        { AchievementType.stars, new List<Achievement>() {
            new Achievement(10, "Collect 10 stars", 5),
            new Achievement(30, "Collect 30 stars", 10),
            new Achievement(60, "Collect 60 stars", 20) } },
        { AchievementType.facebook_login, new List<Achievement>() {
            new Achievement(1, "Log in with Facebook", 10) } },
    };

    readonly Dictionary<AchievementType, AchievementKeeper> keepers = new Dictionary<AchievementType, AchievementKeeper>();

    /// <summary>
    /// Only exact enum names count; other colours, lava and other boosters are not achievements.
    /// </summary>
    static bool TryGetType(string name, out AchievementType type)
    {
        type = AchievementType.red;
        if (string.IsNullOrEmpty(name) || !Enum.IsDefined(typeof(AchievementType), name))
        {
            return false;
        }
        type = (AchievementType)Enum.Parse(typeof(AchievementType), name);
        return true;
    }

    /// <summary>
    /// A value above 0 sets the count (stars always passes the total, even 0); 0 counts one event.
    /// </summary>
    public void RegisterEvent(AchievementType type, int value)
    {
        AchievementKeeper keeper = GetAchievementKeeper(type);
        if (value > 0 || type == AchievementType.stars)
        {
            keeper.count = value;
        }
        else
        {
            keeper.count++;
        }
        UpdateGrade(type, keeper);
    }

    public void RegisterEvent(string name, int value)
    {
        AchievementType type;
        if (TryGetType(name, out type))
        {
            RegisterEvent(type, value);
        }
    }

    /// <summary>
    /// Adds n events at once, as a popped jelly worth several points does.
    /// </summary>
    public void RegisterEventAdd(string name, int n)
    {
        AchievementType type;
        if (TryGetType(name, out type))
        {
            AchievementKeeper keeper = GetAchievementKeeper(type);
            keeper.count += n;
            UpdateGrade(type, keeper);
        }
    }

    /// <summary>
    /// Grades once reached stay reached, even if a later count is lower.
    /// </summary>
    void UpdateGrade(AchievementType type, AchievementKeeper keeper)
    {
        List<Achievement> list = grades[type];
        while (keeper.unlockGrade < list.Count && keeper.count >= list[keeper.unlockGrade].countToUnlock)
        {
            keeper.unlockGrade++;
            SelvezaLogger.Log("Achievement unlocked: " + type + " grade " + keeper.unlockGrade);
        }
    }

    public AchievementKeeper GetAchievementKeeper(AchievementType type)
    {
        AchievementKeeper keeper;
        if (!keepers.TryGetValue(type, out keeper))
        {
            keeper = new AchievementKeeper();
            keepers.Add(type, keeper);
        }
        return keeper;
    }

    /// <summary>
    /// Returns null for a name that is not an achievement.
    /// </summary>
    public AchievementKeeper GetAchievementKeeper(string name)
    {
        AchievementType type;
        return TryGetType(name, out type) ? GetAchievementKeeper(type) : null;
    }

    public List<Achievement> GetAchievement(string name)
    {
        AchievementType type;
        return TryGetType(name, out type) ? grades[type] : null;
    }

    /// <summary>
    /// The next grade not reached yet, or null when all are reached.
    /// </summary>
    public Achievement GetCurrentAchievement(string name)
    {
        AchievementType type;
        if (!TryGetType(name, out type))
        {
            return null;
        }
        int grade = GetAchievementKeeper(type).unlockGrade;
        return grade < grades[type].Count ? grades[type][grade] : null;
    }

    /// <summary>
    /// The first reached grade whose jewels were not claimed, or null.
    /// </summary>
    public Achievement GetCanClaimAchievement(string name)
    {
        AchievementType type;
        if (!TryGetType(name, out type))
        {
            return null;
        }
        AchievementKeeper keeper = GetAchievementKeeper(type);
        return keeper.claimGrade < keeper.unlockGrade ? grades[type][keeper.claimGrade] : null;
    }

    /// <summary>
    /// Claims one reached grade and returns its jewels; 0 when there is nothing to claim.
    /// </summary>
    public int ClaimAchievements(string name)
    {
        Achievement achievement = GetCanClaimAchievement(name);
        if (achievement == null)
        {
            return 0;
        }
        GetAchievementKeeper(name).claimGrade++;
        return achievement.Jewels;
    }

    public bool IsExistClaimAchievement()
    {
        foreach (AchievementType type in grades.Keys)
        {
            AchievementKeeper keeper = GetAchievementKeeper(type);
            if (keeper.claimGrade < keeper.unlockGrade)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// JSON object name -> [count, unlockGrade, claimGrade], e.g. {"red":[120,1,0]}.
    /// </summary>
    public string ExportKeepers()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        foreach (KeyValuePair<AchievementType, AchievementKeeper> pair in keepers)
        {
            data.Add(pair.Key.ToString(), new List<object>() { pair.Value.count, pair.Value.unlockGrade, pair.Value.claimGrade });
        }
        return Json.Serialize(data);
    }

    /// <summary>
    /// Replaces all progress with the stored one; null, empty or unreadable data gives a fresh start.
    /// </summary>
    public void ImportKeepers(string data)
    {
        keepers.Clear();
        Dictionary<string, object> dict = null;
        try
        {
            dict = string.IsNullOrEmpty(data) ? null : Json.Deserialize(data) as Dictionary<string, object>;
        }
        catch (Exception e)
        {
            SelvezaLogger.LogError("ImportKeepers: " + e.Message);
        }
        if (dict == null)
        {
            return;
        }
        foreach (KeyValuePair<string, object> pair in dict)
        {
            AchievementType type;
            List<object> values = pair.Value as List<object>;
            if (!TryGetType(pair.Key, out type) || values == null || values.Count < 3)
            {
                continue;
            }
            AchievementKeeper keeper = GetAchievementKeeper(type);
            keeper.count = Convert.ToInt32(values[0]);
            keeper.unlockGrade = Math.Min(Convert.ToInt32(values[1]), grades[type].Count);
            UpdateGrade(type, keeper);
            keeper.claimGrade = Math.Min(Convert.ToInt32(values[2]), keeper.unlockGrade);
        }
    }
}
