/*
 * Unity component on each item's view that points back to its Item, finds the visible child named
 * "item" and the "point" label, and drives the Animator. Init runs on Awake and again each time
 * SetObjItem swaps the visible child, refreshing objItem, anim and imgBlock. PlayAnimation fires
 * triggers named after ItemAniType values and remembers the last one for GetPreAniType.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemObject : MonoBehaviour
{
    private Item itemScript;
    private Text txtPoint;
    private Image imgBlock;

    // object
    public GameObject objItem;

    // animation
    public Animator anim;

    private ItemAniType preAniType;

    public GameObject ObjItem
    {
        get
        {
            return objItem;
        }
    }

    public Animator Anim
    {
        get
        {
            return anim;
        }
    }

    public void SetScript(Item itemScript)
    {
        this.itemScript = itemScript;
    }

    public Item GetScript()
    {
        return itemScript;
    }

    public void SetPoint(int point)
    {
        if (null != txtPoint)
        {
            // Zero hides the label; any other value shows it with a plus sign, so 3 becomes "+3".
            if (point != 0)
            {
                txtPoint.gameObject.SetActive(true);
                txtPoint.GetComponent<Text>().text = "+" + point;
            }
            else
            {
                txtPoint.gameObject.SetActive(false);
            }
        }
    }

    public void SetSprite(ItemType itemType)
    {
        if (imgBlock)
        {
            // ItemType also indexes spritePuzzle, so that array must follow the enum order.
            int index = (int)itemType;

            imgBlock.sprite = GamePlay.Instance.spritePuzzle[index];
            imgBlock.SetNativeSize();
        }
        else
        {
            SelvezaLogger.LogError("imgBlock is null");
        }
    }

    private void Awake()
    {
        Init();
    }

    private void Init()
    {
        Transform trans = this.transform.FindChild("item");
        if (trans)
        {
            objItem = trans.gameObject;
            anim = objItem.GetComponent<Animator>();
            imgBlock = objItem.GetComponent<Image>();

            // When the "item" child has no Image, the sprite is taken from its "Stick_Image"
            // child.
            if (imgBlock == null)
            {
                imgBlock = this.transform.FindChild("item").FindChild("Stick_Image").gameObject.GetComponent<Image>();
            }
        }

        // The "point" child must exist; it stays hidden until SetPoint receives a non-zero value.
        txtPoint = this.transform.FindChild("point").gameObject.GetComponent<Text>();
        txtPoint.gameObject.SetActive(false);
    }

    /// <summary>
    /// Swaps the visible child: the old one is taken off and destroyed and the new one renamed
    /// "item" so Init finds it.
    /// </summary>
    public void SetObjItem(GameObject _objitem)
    {
        if (objItem)
        {
            objItem.transform.SetParent(null);
            GameObject.Destroy(objItem);
        }

        _objitem.transform.SetParent(this.transform);
        _objitem.name = "item";
        _objitem.SetActive(true);
        _objitem.gameObject.transform.localPosition = Vector3.zero;

        Init();
    }

    public void PlayAnimation(ItemAniType type)
    {
        switch (type)
        {
            case ItemAniType.drop:
                // A drop request right after a punch is ignored, so the punch isn't replaced by a
                // drop.
                if (preAniType == ItemAniType.punch)
                {
                    return;
                }
                break;

            case ItemAniType.hint:
                break;
        }

        if (anim != null)
        {
            // Resetting the previous trigger keeps an unconsumed trigger from firing after the new
            // one.
            anim.ResetTrigger(preAniType.ToString());
            anim.SetTrigger(type.ToString());
            preAniType = type;
        }
    }

    public ItemAniType GetPreAniType()
    {
        return preAniType;
    }
}
