using UnityEngine;

/// <summary>
/// Declared order matters: Map.GetAutoMoveItem compares the values.
/// </summary>
public enum CombineType
{
    none,
    match3,
    match4RL,
    match4UD,
    cross,
    match5,
    matchfrozn,
    matchcrocodile,
    matchlava,
}
