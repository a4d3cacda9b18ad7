using UnityEngine;

/// <summary>
/// Contiguous, since SelectController walks the names; a jelly's mission is its ItemType + 1.
/// </summary>
public enum MissionType
{
    score = 0,
    red = 1,
    orange = 2,
    yellow = 3,
    green = 4,
    blue = 5,
    violet = 6,
    crocodile = 7,
    bag = 8,
    frozen = 9,
    lava = 10,
}
