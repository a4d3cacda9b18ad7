/*
 * Holds the scene objects that draw one Square: the background tile, a stack of block layers whose
 * last element is the top, and the Animator that PlayAnimation triggers. SetScript has to come
 * before placing objects, since placement reads the Square's Position. The removal methods take
 * the top layer off the stack at once and let its GameObject be destroyed after an animation.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;


public class SquareObject: MonoBehaviour
{
    private Square squareScript = null; //square script on this board
    private GameObject squareBackground = null; //gameobject of background
    private List<GameObject> blockObjects = new List<GameObject>(); //gameobject of frozen block

    private Animator anim = null;

    private void Awake()
    {
        // Until SetAnimator is called again, the Animator comes from this tile's own hierarchy.
        SetAnimator(gameObject);
    }

    public void SetAnimator(GameObject obj)
    {
        anim = obj.GetComponentInChildren<Animator>();
    }

    public void SetScript(Square itemScript)
    {
        // Starts an empty layer stack; layers added earlier are forgotten, not destroyed.
        this.blockObjects = new List<GameObject>();

        this.squareScript = itemScript;
    }

    public Square GetScript()
    {
        return squareScript;
    }

    public void AddBackground(GameObject obj)
    {
        this.squareBackground = obj;
        obj.transform.localPosition = this.squareScript.Position;
    }
    public void AddObject(GameObject obj)
    {
        obj.transform.localPosition = this.squareScript.Position;
        blockObjects.Add(obj);
    }

    public GameObject GetTopLayerObject()
    {
        // With no layers the index is -1 and the list throws, so check GetBlockObjectCount first.
        int top = blockObjects.Count - 1;
        return blockObjects[top];
    }

    public int GetBlockObjectCount()
    {
        return blockObjects.Count;
    }

    public void DestoryBackGround()
    {
        if (squareBackground)
        {
            Destroy(squareBackground);
        }        
    }

    public void DestoryBlockObjects()
    {
        for (int i = 0; i < blockObjects.Count; i++)
        {
            // Objects already destroyed compare as false in Unity and are skipped.
            if ( blockObjects[i])
            {
                Destroy(blockObjects[i]);
            }
        }

        blockObjects.Clear();
    }

    public void RemoveDropDown(float time)
    {
        int top = blockObjects.Count - 1;
        
        if(top >= 0)
        {
            // Makes the layer a dynamic body with double gravity and a push of (-40, 100) in its
            // own axes, so it falls off before being destroyed after time seconds.
            blockObjects[top].GetComponent<Rigidbody2D>().gravityScale = 2f;
            blockObjects[top].GetComponent<Rigidbody2D>().isKinematic = false;
            blockObjects[top].GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(-40f, 100f));

            PlayAnimation(SquareAniType.disappear);

            Destroy(blockObjects[top].gameObject, time);
            // Removed from the stack now, so GetBlockObjectCount drops while the object is still
            // visible.
            blockObjects.RemoveAt(top);
        }
    }

    public void RemoveScalIn(float time)
    {
        int top = blockObjects.Count - 1;

        if (top >= 0)
        {
            // Tween and delayed destroy share one duration, so the object vanishes as its scale
            // reaches zero.
            blockObjects[top].transform.DOScale(Vector3.zero, time);
            Destroy(blockObjects[top].gameObject, time);
            blockObjects.RemoveAt(top);
        }
    }

    public void PlayAnimation(SquareAniType type)
    {
        if (anim != null)
        {
            // The trigger name is the enum member's name, such as "disappear".
            anim.SetTrigger(type.ToString());
        }
    }
}
