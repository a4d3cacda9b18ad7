/*
 * Three mission object kinds, valued 0 to 2 in declared order.
 */
using UnityEngine;

public enum MissionObjType
{
    GameMission,
    GoalMission,
    FailMission,
}
