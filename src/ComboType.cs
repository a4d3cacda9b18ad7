/*
 * Names three combo tiers valued 1 to 3; default(ComboType) is 0, which matches none of them.
 */
using UnityEngine;
using DG.Tweening;

public enum ComboType
{
    Great = 1,
    Amazing = 2,
    Incredible = 3
}
