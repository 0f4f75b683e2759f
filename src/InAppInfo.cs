using UnityEngine;
using System.Collections.Generic;
using Lorvizo.InAppPurchases;

/// <summary>
/// The products of the shop and what each grants, loaded from "_InAppInfo".
/// </summary>
public class InAppInfo : ScriptableObject
{
    [System.Serializable]
    public class Item
    {
        public Purchase product;
        public int coins;
        public int fuel;
    }

    public List<Item> Items = new List<Item>();

    public Item GetPurchaseItem(Purchase product)
    {
        return Items.Find(i => i.product == product);
    }
}
