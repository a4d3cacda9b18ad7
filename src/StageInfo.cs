/*
 * Serializable per-stage record: whether it is opened, its score and star count.
 */
using UnityEngine;

[System.Serializable]
public class StageInfo
{
    public bool isOpened = false;
    public int score = 0;
    public int star = 0;
}
