using UnityEngine;

/// <summary>
/// Indexes LevelData.puzzleProbability.
/// </summary>
public enum PuzzlePrb
{
    MISSION = 0,
    CROSS = 1,
    MATCH3 = 2,
}
