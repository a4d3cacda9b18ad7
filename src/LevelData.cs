using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

/// <summary>
/// The level being played, read from Resources/Levels/levelN.json. Board arrays are row-major with
/// maxCol entries a row, row 0 the bottom row.
/// </summary>
public static class LevelData
{
    public static int limitMoves;
    public static int maxCol;
    public static int maxRow;

    /// <summary>
    /// [0] chance in 100 that a new piece comes from the mission colours, [1] CROSS and [2] MATCH3
    /// restrict chances (PuzzlePrb).
    /// </summary>
    public static int[] puzzleProbability = new int[3];

    /// <summary>SquareType per square.</summary>
    public static int[] LoadMapData = new int[0];

    /// <summary>ItemType per square, -1 for a random piece.</summary>
    public static int[] LoadItemData = new int[0];

    public static List<ItemType> limitLimitKind = new List<ItemType>();

    /// <summary>
    /// Score first, then every other mission with a nonzero amount in MissionType order. Built anew
    /// at each load because the lava amount changes in play.
    /// </summary>
    public static List<Mission> requestMissions = new List<Mission>();

    public static List<CumberEventType> cumberEvent = new List<CumberEventType>();

    /// <summary>
    /// The level file's text, or null when the level has none.
    /// </summary>
    public static string LoadLocaldata(int level)
    {
        TextAsset asset = Resources.Load("Levels/level" + level) as TextAsset;
        return asset != null ? asset.text : null;
    }

    /// <summary>
    /// Fills every field from the level file; without a file the previous level's data stays.
    /// </summary>
    public static void LoadDataFromLocalJSON(int level)
    {
        string text = LoadLocaldata(level);
        if (string.IsNullOrEmpty(text))
        {
            SelvezaLogger.LogError("LevelData::no data for level " + level);
            return;
        }

        JSONNode data = JSON.Parse(text)["levels"][0];
        limitMoves = data["moves"].AsInt;
        maxCol = data["cols"].AsInt;
        maxRow = data["rows"].AsInt;
        puzzleProbability = ReadInts(data["probability"]);
        LoadMapData = ReadInts(data["squares"]);
        LoadItemData = ReadInts(data["items"]);

        limitLimitKind = new List<ItemType>();
        foreach (int color in ReadInts(data["colors"]))
            limitLimitKind.Add((ItemType)color);

        cumberEvent = new List<CumberEventType>();
        JSONNode events = data["events"];
        for (int i = 0; i < events.Count; i++)
            cumberEvent.Add((CumberEventType)Enum.Parse(typeof(CumberEventType), events[i].Value));

        requestMissions = new List<Mission>();
        foreach (MissionType type in Enum.GetValues(typeof(MissionType)))
        {
            int amount = data["mission"][type.ToString()].AsInt;
            if (amount != 0)
                requestMissions.Add(new Mission(amount, type));
        }

        SelvezaLogger.Log("LevelData::level " + level + " " + maxCol + "x" + maxRow + " moves " + limitMoves);
    }

    public static Mission GetMission(MissionType type)
    {
        return requestMissions.Find(m => m.missionType == type);
    }

    private static int[] ReadInts(JSONNode node)
    {
        int[] values = new int[node.Count];
        for (int i = 0; i < values.Length; i++)
            values[i] = node[i].AsInt;
        return values;
    }
}
