/*
 * Keeps the player's progress for the current level as a list of Mission objects and ties it to
 * the HUD, the popups and the win checks. InitMission rebuilds the list from a level's missions
 * with every amount at zero and lays out the HUD icons. AddScore feeds progress in, driving the
 * score gauge and stars for the score type and Mission.SetPoint for the others. IsWin, GetSuccess
 * and GetRemainMissionData compare that progress with the targets in LevelData, and
 * InitMissionObject redraws the same list into the goal or fail popups.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using SimpleJSON;

public class MissionManager
{
    /// <summary>
    /// Set by the constructor, so it points to the most recently created manager.
    /// </summary>
    public static MissionManager Instance;

    /// <summary>
    /// Holds one entry per requested mission. Lookups use List.Find, which returns the first entry
    /// of a type, so only that entry is updated if a type repeats.
    /// </summary>
    private List<Mission> missionInfo = new List<Mission>();

    public MissionManager()
    {
        Instance = this;
    }

    public void InitMission(GameObject parentObj, List<Mission> missions)
    {
        // The earlier missions' UI objects are destroyed before the list is cleared, so a restart
        // leaves no old icons.
        if (missionInfo.Count != 0)
        {
            for (int i = 0; i < missionInfo.Count; ++i)
                missionInfo[i].Destroy();
            missionInfo.Clear();
        }

        for (int i = 0; i < missions.Count; ++i)
        {
            // Only the type is copied; the new entry starts at zero, so the level's requested
            // amounts in missions stay untouched.
            Mission mission = new Mission(0, missions[i].missionType);
            missionInfo.Add(mission);
        }

        for (int i = 0; i < GamePlay.Instance.MissionStar.Length; ++i)
        {
            GamePlay.Instance.MissionStar[i].SetActive(false);
        }

        InsertMissionObject(parentObj, MissionObjType.GameMission);
        // A zero score resets the gauge width to 0 when a score mission exists.
        AddScore(0, MissionType.score);
    }

    public void InitMissionObject(GameObject parentObj, MissionObjType objType)
    {
        if (missionInfo == null || missionInfo.Count == 0)
            return;

        InsertMissionObject(parentObj, objType);
    }

    void InsertMissionObject(GameObject parentObj, MissionObjType objType)
    {
        Transform child;
        // Unity names Instantiate copies with a "(Clone)" suffix, and Destroy is deferred to frame
        // end, so indexing children while destroying stays stable.
        for (int i = 0; i < parentObj.transform.childCount; ++i)
        {
            child = parentObj.transform.GetChild(i);
            if (child.name.Contains("(Clone)"))
            {
                GameObject.Destroy(child.gameObject);
            }
        }

        // Example with three entries and score at index 0: halfPos is -55, so entries 1 and 2 sit
        // at x = -55 and 55, 110 apart and centred.
        float halfPos = 110 - 55 * (missionInfo.Count);

        for (int i = 0; i < missionInfo.Count; ++i)
        {
            // Score draws no icon but keeps its index, which the (i - 1) offset accounts for.
            if (missionInfo[i].missionType == MissionType.score)
                continue;

            Vector3 vec = new Vector3(halfPos + ((i - 1) * 110), 0, 0);
            switch (objType)
            {
                case MissionObjType.GameMission:
                    missionInfo[i].SetInGameObject(parentObj, vec);
                    break;

                case MissionObjType.GoalMission:
                    missionInfo[i].SetGoalObject(parentObj, vec);
                    break;

                case MissionObjType.FailMission:
                    missionInfo[i].SetFailObject(parentObj, vec);
                    break;
            }
        }
    }

    void DestoryTempObject()
    {
        GameObject[] missionobjs = GameObject.FindGameObjectsWithTag("tempmission");
        for (int i = 0; i < missionobjs.Length; ++i)
        {
            GameObject.Destroy(missionobjs[i]);
        }
    }

    public void AddScore(int amount, MissionType missionType)
    {
        Mission obj = this.missionInfo.Find(m => m.missionType == missionType);
        if (obj != null)
        {
            if (missionType == MissionType.score)
            {
                obj.amount += amount;
                Mission scoreM = LevelData.GetMission(missionType);
                if (scoreM != null)
                {
                    // Example: a target of 1000 and a score of 1500 gives 150, lighting the first
                    // star. Divided by 3 that is 50, so the gauge fills 160 of its 320 width; a
                    // full gauge needs triple the target.
                    int percent = 100 * obj.amount / scoreM.amount;//100 %
                    EnableStar(percent);
                    percent = percent / 3;//33 %
                    if (percent > 100)
                        percent = 100;
                    UIManager.Instance.imgGuage.rectTransform.sizeDelta = new Vector2(320 * percent / 100, UIManager.Instance.imgGuage.rectTransform.sizeDelta.y);
                }
            }
            else
            {
                obj.amount += (amount + 1); //테스트용 플러스 1
                // SetPoint receives the running total, not the increment.
                obj.SetPoint(obj.amount);
            }
        }
    }

    /// <summary>
    /// Thresholds of 100, 200 and 300 percent map to star indexes 0, 1 and 2; the lower stars are
    /// switched on without animation.
    /// </summary>
    void EnableStar(int percent)
    {
        GameObject obj = null;
        if (percent >= 300)
        {
            obj = GamePlay.Instance.MissionStar[2];
            if (!GamePlay.Instance.MissionStar[1].activeInHierarchy)
            {
                GamePlay.Instance.MissionStar[1].SetActive(true);
            }
            if (!GamePlay.Instance.MissionStar[0].activeInHierarchy)
            {
                GamePlay.Instance.MissionStar[0].SetActive(true);
            }
        }
        else if (percent >= 200)
        {
            obj = GamePlay.Instance.MissionStar[1];

            if (!GamePlay.Instance.MissionStar[0].activeInHierarchy)
            {
                GamePlay.Instance.MissionStar[0].SetActive(true);
            }
        }
        else if (percent >= 100)
        {
            obj = GamePlay.Instance.MissionStar[0];
        }

        // Only a newly shown star gets the bounce from double size to normal over half a second.
        if (obj != null && !obj.activeInHierarchy)
        {
            obj.SetActive(true);
            obj.transform.localScale = Vector3.one * 2f;
            obj.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBounce);
        }
    }

    public Mission GetMission(MissionType missionType)
    {
        return missionInfo.Find(obj => obj.missionType == missionType);
    }

    public bool IsWin()
    {
        Mission mission;
        // Targets come from LevelData.requestMissions, and the score mission never blocks a win.
        for (int i = 0; i < LevelData.requestMissions.Count; ++i)
        {
            mission = LevelData.requestMissions[i];
            if (mission.missionType == MissionType.score)
                continue;

            // Lava is judged by the level's own counter, which has to reach zero.
            if (mission.missionType == MissionType.lava && mission.amount > 0)
                return false;

            if (GetMission(mission.missionType).amount < mission.amount)
                return false;
        }
        return true;
    }

    public bool GetSuccess(MissionType missionType)
    {
        Mission mission = GetMission(missionType);
        Mission request = LevelData.GetMission(missionType);
        if (mission != null && request != null)
        {
            // True only when collected is strictly above the request, e.g. 11 of 10; exactly 10
            // returns false.
            if (request.amount < mission.amount) return true;
        }
        return false;
    }

    public int GetMissionCount()
    {
        return missionInfo.Count;
    }

    public string GetRemainMissionData()
    {
        JSONClass jc = new JSONClass();
        // Example: 5 moves left and 7 of 10 collected gives {"moves":"5","<type>":"3"}. Values are
        // strings and go negative once a target is exceeded.
        jc.Add("moves", GamePlay.Instance.LimitMoves.ToString()); // current
        int count = this.missionInfo.Count;
        Mission mission = null;
        for (int i = 0; i < count; ++i)
        {
            mission = missionInfo[i];
            jc.Add(mission.missionType.ToString(), (LevelData.GetMission(mission.missionType).amount - mission.amount).ToString());
        }
        return jc.ToString();
    }
}
