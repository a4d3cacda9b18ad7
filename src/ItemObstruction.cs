/*
 * Obstacle pieces (crocodile, lava and bag) that adjacent matches damage. A crocodile builds three
 * layer objects as hidden children and shows the last one; each hit swaps in the next lower layer
 * until one is left, and the hit after that removes it. Lava goes in one hit and notifies the lava
 * event and mission, while a bag hit only adds score. When an obstacle leaves the board,
 * RemoveMission flies its view to the mission icon if there is one, reports an achievement and
 * clears the square.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using torraria.com.vranger;
using DG.Tweening;

public class ItemObstruction : Item
{
    /// <summary>
    /// Crocodile layers, bottom first; the last entry is the layer on show. The base constructor
    /// fills it through LoadGameObject, so it has to be created by this field initializer.
    /// </summary>
    private List<GameObject> blockObjects = new List<GameObject>();

    public ItemObstruction(ItemType itemType) : base(itemType)
    {
    }

    public override void LoadGameObject(ItemType itemType)
    {
        base.LoadGameObject(itemType);

        switch (itemType)
        {
            case ItemType.crocodile:
                GameObject blockCorocodile = null;
                // SetObjItem below activates the last layer as the visible child; the other two
                // stay hidden under the view.
                for (int i = 0; i < 3; i++)
                {
                    blockCorocodile = GameObject.Instantiate(GamePlay.Instance.obstracleObjects[i]) as GameObject;
                    blockCorocodile.transform.SetParent(itemObject.transform);
                    blockCorocodile.transform.localPosition = Vector3.zero;
                    blockCorocodile.transform.localScale = Vector3.one;
                    blockCorocodile.SetActive(false);

                    AddObject(blockCorocodile);
                }

                itemObject.SetObjItem(blockObjects[blockObjects.Count - 1]);
                break;

            case ItemType.lava:
                break;

            case ItemType.bag:
                break;
        }
    }

    // Destroy
    public override void DestroyAnimation(bool bOnlySelf = false)
    {
        GamePlay.Instance.StartCoroutine(DestroyAnimationRoutine(bOnlySelf));
    }

    private IEnumerator DestroyAnimationRoutine(bool bOnlySelf = false)
    {
        // Every obstacle type adds its base score first, including a bag, which stops right after.
        MissionManager.Instance.AddScore(score, MissionType.score);

        switch (itemType)
        {
            case ItemType.lava:
                CumberEvent cumberEvent = CumberEventManager.Instance.GetCumberEvent(CumberEventType.event_lava);

                if (cumberEvent != null)
                {
                    // staySquare is still set here; RemoveMission clears it afterwards.
                    cumberEvent.DeleteCumber(staySquare);
                }

                MissionManager.Instance.AddScore(0, MissionType.lava);
                this.itemObject.PlayAnimation(ItemAniType.disappear);
                RemoveMission(GamePlay.Instance.ItemRemoveAnimationTime);
                break;

            case ItemType.crocodile:
                // A count of 1 means this hit takes the last layer, so the crocodile mission hears
                // of each crocodile once.
                if (blockObjects.Count == 1)
                {
                    MissionManager.Instance.AddScore(0, MissionType.crocodile);
                }

                RemoveScalIn(GamePlay.Instance.ItemRemoveAnimationTime);
                break;

            case ItemType.bag:
                yield break;
        }

        yield return new WaitForSeconds(GamePlay.Instance.ItemRemoveAnimationTime);
    }

    private void AddObject(GameObject obj)
    {
        blockObjects.Add(obj);
    }

    private void RemoveDropDown(float time)
    {
        int topLayer = blockObjects.Count - 1;
        if (topLayer >= 0)
        {
            blockObjects[topLayer].GetComponent<Rigidbody2D>().gravityScale = 800;
            blockObjects[topLayer].GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(-20000, 50000));
            GameObject.Destroy(blockObjects[topLayer], time);
            blockObjects.RemoveAt(topLayer);
        }
    }

    private void RemoveScalIn(float time)
    {
        // Worked example: three layers need three hits. Topmost index 2, then 1, each swaps in a
        // lower layer, and index 0 goes to RemoveMission.
        int topLayer = blockObjects.Count - 1;
        // With layers left, the shown layer shrinks away and the next lower layer grows in. The
        // layer leaves the list at once, so a second hit before the tween ends takes the next one.
        if (topLayer > 0)
        {
            GameObject top = blockObjects[topLayer];
            GameObject next = blockObjects[topLayer - 1];
            blockObjects.RemoveAt(topLayer);
            // The whole view shrinks first, the next layer becomes the child only once it reaches
            // zero, and then the view grows back to item scale.
            itemObject.gameObject.transform.DOScale(Vector3.zero, time).OnComplete(() =>
            {
                GameObject.Destroy(top);

                itemObject.SetObjItem(next);
                itemObject.gameObject.transform.DOScale(new Vector3((float)GamePlay.Instance.Scale_ItemX, (float)GamePlay.Instance.Scale_ItemY, 0f), time);
            });
        }
        else
        {
            RemoveMission(time);
        }
    }

    private void RemoveMission(float time)
    {
        // Only lava and crocodile reach this method, and each picks its own mission.
        MissionType mission = MissionType.crocodile;
        switch (itemType)
        {
            case ItemType.lava:
                mission = MissionType.lava;
                break;
            case ItemType.crocodile:
                mission = MissionType.crocodile;
                break;
        }

        // The view moves from the obstacle container to that container's parent before it flies
        // off.
        itemObject.transform.SetParent(GamePlay.Instance.prefab_obstacle.parent);
        Mission m = GamePlay.Instance.missionManager.GetMission(mission);
        if (m != null)
        {
            // With a mission icon, both the flight and the destroy delay double; without one the
            // view is destroyed in place after time.
            time = time * 2;
            Vector3 location = m.mSprite.gameObject.transform.position;
            itemObject.gameObject.transform.DOMove(location, time).SetEase(Ease.OutCubic);
        }

        GameObject.Destroy(itemObject.gameObject, time);
        Singleton<AchievementsManager>.Instance.RegisterEvent(itemType.ToString(), 0);
        staySquare.RemoveItem();
        staySquare = null;
    }
}
