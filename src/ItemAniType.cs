using UnityEngine;

/// <summary>
/// The names are the Animator triggers of a piece.
/// </summary>
public enum ItemAniType
{
    idle = 0,
    drop,
    hint,
    punch,
    disappear,
}
