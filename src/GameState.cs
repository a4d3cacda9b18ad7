/*
 * Lists eleven game states numbered 0 to 10, so default(GameState) is WaitConfirm.
 */
using UnityEngine;

public enum GameState
{
    WaitConfirm = 0,
    LoadLevel = 1,
    ShowMission = 2,
    Playing = 3,
    Suffling = 4,
    MenuInGame = 5,
    BonusPlaying = 6,
    Popup = 7,
    TestResult = 8,
    ItemMode = 9,
    ItemEffect = 10,
}
