// Plain stand-in of the billing service: it answers unpaid. Purchase never calls back and
// restoring finds nothing, unless a test's own call has marked the product paid with MarkPaid;
// nothing in the game calls MarkPaid.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Lorvizo.InAppPurchases
{
    public enum Purchase
    {
        FuelTank,
        FuelX2,
        VipPack
    }

    public class InAppManager
    {
        static InAppManager _instance;
        public static InAppManager instance { get { return _instance ?? (_instance = new InAppManager()); } }

        static readonly HashSet<Purchase> paid = new HashSet<Purchase>();

        // For a test only: the store will report this product paid.
        public static void MarkPaid(Purchase product) { paid.Add(product); }

        public static void ClearPaid() { paid.Clear(); }

        public void Purchase(Purchase product, Action onSuccess)
        {
            Debug.Log("InAppManager.Purchase " + product + (paid.Contains(product) ? ": paid" : ": not paid"));
            if (paid.Contains(product)) onSuccess();
        }

        public void RestorePurchases(Action<List<string>> callback)
        {
            callback(paid.Select(p => p.ToString()).ToList());
        }
    }
}
