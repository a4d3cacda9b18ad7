using UnityEngine;

public enum SquareType
{
    /// <summary>
    /// A hole: no tile is built and nothing enters it.
    /// </summary>
    empty = 0,
    normal = 1,
    frozen = 2,
    none = 3,
    disable = 4,
}
