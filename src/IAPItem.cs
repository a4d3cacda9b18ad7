using UnityEngine;

/// <summary>
/// A store product: the game's item id, the store's product id, the jewels it gives and its price.
/// </summary>
public class IAPItem
{
    public string ItemId;
    public string ProductId;
    public int Jewels;
    public float Price;
}
