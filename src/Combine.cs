using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One match: its pieces, its kind and the square where its effect shows. A new Combine is a
/// match3; Map.SetCombine sets the other kinds.
/// </summary>
public class Combine
{
    public CombineType type = CombineType.match3;
    public Square square;

    private List<Item> items = new List<Item>();

    public void AddItem(Item item)
    {
        if (!items.Contains(item))
        {
            items.Add(item);
        }
    }

    public void AddItems(List<Item> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            AddItem(list[i]);
        }
    }

    /// <summary>
    /// The live list, so callers' edits change this combine.
    /// </summary>
    public List<Item> GetItems()
    {
        return items;
    }

    public IEnumerator DestoryAnimation(bool bOnlySelf)
    {
        for (int i = 0; i < items.Count; i++)
        {
            items[i].DestroyAnimation(bOnlySelf);
        }

        yield return new WaitForSeconds(GamePlay.Instance.ItemRemoveAnimationTime);
    }
}
