using UnityEngine;

/// <summary>
/// The names are the Animator triggers of a square's obstacle layer.
/// </summary>
public enum SquareAniType
{
    idle,
    disappear,
}
