/*
 * Models one level goal of a given MissionType and draws it in three UI forms. The first is a live
 * HUD icon, built by SetInGameObject and updated by SetPoint. The second is a goal-popup copy
 * showing the requested amount, and the third is a fail-popup copy showing what was left. Targets
 * come from LevelData.GetMission, while amount holds the player's progress. SetPoint and
 * SetSuccess write through mObject, mCheckBox and mAmount, so SetInGameObject has to run before
 * either of them.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Mission
{
    public GameObject mObject;
    public Image mSprite;
    public GameObject mCheckBox;

    public Text mAmount;
    /// <summary>
    /// Progress toward the goal: the collected count, or for the score type the running score kept
    /// by MissionManager.
    /// </summary>
    public int amount;

    public Mission(int pAmount, MissionType missionType)
    {
        this.amount = pAmount;
        this.missionType = missionType;
    }

    public MissionType missionType
    {
        get; set;
    }

    public void SetInGameObject(GameObject parentObj, Vector3 vector)
    {
        mObject = GameObject.Instantiate(GamePlay.Instance.Mission_top);
        mObject.transform.SetParent(parentObj.transform);
        mObject.transform.localScale = Vector3.one;
        mObject.transform.localPosition = vector;

        mCheckBox = mObject.transform.FindChild("top_check").gameObject;
        // Starting at triple size and hidden lets SetSuccess tween it down to normal size with a
        // bounce when the goal is met.
        mCheckBox.transform.localScale = Vector3.one * 3f;
        mCheckBox.SetActive(false);

        mSprite = mObject.transform.FindChild("item").gameObject.GetComponent<Image>();
        SetSpriteID(mSprite);

        mAmount = mObject.transform.FindChild("point").GetComponent<Text>();
        // Shows the starting "0/target" label, or for lava the level's remaining amount.
        SetPoint(0);
    }

    public void SetGoalObject(GameObject parentObj, Vector3 vector)
    {
        GameObject obj = GameObject.Instantiate(GamePlay.Instance.Mission_goal);
        obj.transform.SetParent(parentObj.transform);
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = vector;

        Image spriteObj = obj.transform.FindChild("item").gameObject.GetComponent<Image>();
        SetSpriteID(spriteObj);

        Text amount = obj.transform.FindChild("point").GetComponent<Text>();
        // The goal popup shows the full requested amount from the level, not the player's
        // progress.
        int listcount = LevelData.GetMission(missionType).amount;
        amount.text = listcount.ToString();
    }

    public void SetFailObject(GameObject parentObj, Vector3 vector)
    {
        GameObject obj = GameObject.Instantiate(GamePlay.Instance.Mission_fail);
        obj.transform.SetParent(parentObj.transform);
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = vector;

        Image spriteObj = obj.transform.FindChild("item").gameObject.GetComponent<Image>();
        SetSpriteID(spriteObj);

        Text amount = obj.transform.FindChild("point").GetComponent<Text>();

        // Remaining is requested minus collected. For example, 10 requested and 7 collected shows
        // 3 with the X mark, while 12 collected gives -2, clamped to 0, which shows the check
        // mark. Lava shows the level's own amount directly.
        int listcount = 0;
        switch (missionType)
        {
            case MissionType.lava:
                listcount = LevelData.GetMission(missionType).amount;
                break;
            default:
                listcount = (LevelData.GetMission(missionType).amount - this.amount);
                break;
        }

        if (listcount <= 0)
            listcount = 0;

        amount.text = listcount.ToString();
        obj.transform.FindChild("top_check").gameObject.SetActive((listcount == 0));
        obj.transform.FindChild("top_check_x").gameObject.SetActive(!(listcount == 0));
    }

    void SetSpriteID(Image spriteObj)
    {
        // Types without a special case index spritePuzzle by enum value minus one, so their order
        // in MissionType must line up with that array.
        int spriteId = (int)missionType - 1;
        switch (missionType)
        {
            case MissionType.crocodile:
                spriteObj.sprite = GamePlay.Instance.spritePuzzle[6];
                break;

            case MissionType.frozen:
                spriteObj.sprite = GamePlay.Instance.spriteSquare[2];
                break;

            case MissionType.lava:
                spriteObj.sprite = GamePlay.Instance.spritePuzzle[9];
                break;

            default:
                spriteObj.sprite = GamePlay.Instance.spritePuzzle[spriteId];
                break;
        }
        // Resizes the Image to the chosen sprite's pixel size.
        spriteObj.SetNativeSize();
    }

    public void SetPoint(int point)
    {
        // Score has no HUD counter here; MissionManager.AddScore drives the score gauge instead.
        if (missionType == MissionType.score)
            return;

        int target = LevelData.GetMission(missionType).amount;
        this.amount = point;

        if (missionType == MissionType.lava)
        {
            // Lava counts down in the level data itself, so success comes when the level's amount
            // reaches zero, and the label shows that amount rather than point.
            if (target <= 0)
            {
                SetSuccess();
            }
            mAmount.text = target.ToString();
        }
        else
        {
            if (amount >= target)
            {
                SetSuccess();
            }

            // For example, 4 collected of 10 reads "4/10"; once the target is reached, the text
            // lands on the point_check label swapped in by SetSuccess.
            if (null != mAmount)
                mAmount.text = amount + "/" + target;
        }
    }

    void SetSuccess()
    {
        // The sound plays only on the first success, while the checkbox is still hidden.
        if (!mCheckBox.activeInHierarchy)
            Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Special, 0);

        mCheckBox.SetActive(true);
        mCheckBox.transform.DOScale(Vector3.one, 0.1f).SetEase(Ease.OutBounce);

        mAmount.gameObject.SetActive(false);
        // mAmount is redirected to the point_check label, so later SetPoint text goes there.
        mAmount = mObject.transform.FindChild("point_check").GetComponent<Text>();
        mAmount.gameObject.SetActive(true);
    }

    public void SetCheckBox(bool bSucess)
    {
        if (null != mCheckBox)
        {
            mCheckBox.transform.FindChild("top_check").gameObject.SetActive(bSucess);
        }
    }

    /// <summary>
    /// Removes the Image, checkbox and Text, then the HUD root; destroying the root also takes its
    /// children.
    /// </summary>
    public void Destroy()
    {
        if (null != this.mSprite)
        {
            GameObject.Destroy(this.mSprite);
        }

        if (null != this.mCheckBox)
        {
            GameObject.Destroy(this.mCheckBox);
        }

        if (null != this.mAmount)
        {
            GameObject.Destroy(this.mAmount);
        }

        if (null != this.mObject)
        {
            GameObject.Destroy(this.mObject);
        }
    }
} //end class
