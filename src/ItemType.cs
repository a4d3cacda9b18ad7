using UnityEngine;

/// <summary>
/// Indexes puzzleObjects and spritePuzzle, so the numbers follow the prefab order; 8 has no piece.
/// </summary>
public enum ItemType
{
    red = 0,
    orange = 1,
    yellow = 2,
    green = 3,
    blue = 4,
    violet = 5,
    crocodile = 6,
    bag = 7,
    lava = 9,
}
