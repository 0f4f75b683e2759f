/*
 * Base shop logic for coin, fuel (Tickets) and premium purchases, with empty virtual ShowCoins and
 * ShowFuel hooks for a view subclass to override. Each buy method reads its amounts from the
 * in-app item table. In cheat mode it grants the reward at once. It marks a discount as offerable
 * if none is active, then asks InAppManager for the purchase with a callback that adds the reward.
 * The ad reward methods act only in cheat mode. isPremium mirrors the saved premium flag at Start
 * and is set again when the premium pack is granted.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Lorvizo.InAppPurchases;

public class CurrencyShopLogic : MonoBehaviour
{
	/// <summary>
	/// Tracks which shop menu is open; nothing in these methods reads or writes it.
	/// </summary>
	[HideInInspector]
	public Menu CurrentMenu;


	[HideInInspector]
	public bool isPremium;

	[HideInInspector]
	public bool isUnlimited;



	public enum Menu { none, Coins, Fuel }


	public virtual void Start()
	{
		isPremium = ProgressManager.game.isPremium;
	}


	public virtual void ShowCoins(bool show)
	{
	}

	public virtual void ShowFuel(bool show)
	{
	}


	/// <summary>
	/// The coin amount is read before the request, so the callback adds the same value the item
	/// table gave at call time.
	/// </summary>
	public void BuyCoins(Purchase purchase)
    {
        int currency = ExtensionMethods.InAppInfo.GetPurchaseItem(purchase).coins;

        if(GameManager.instance.isCheat)
        {
            Audio.PlayAction(Audio.Action.OnCoinsPurchase);
            ProgressManager.game.currency += currency;
        }

        // Any purchase attempt makes a discount offerable, unless a discount is already active.
        if(!ProgressManager.game.isDiscount)
        {
			ProgressManager.game.canDiscount = true;
        }

		InAppManager.instance.Purchase(purchase, () =>
		{
			Audio.PlayAction(Audio.Action.OnCoinsPurchase);
			ProgressManager.game.currency += currency;

            // Reports the new coin total, the amount added and a source label to the wallet
            // tracker.
            SpilWrapper.WalletUpdate(ProgressManager.game.currency, currency, "BuyCoins");
		});
    }

    /// <summary>
    /// Only FuelTank and FuelX2 issue a purchase request; any other value only logs and refreshes
    /// the top panel.
    /// </summary>
    public virtual void BuyFuel(Purchase purchase)
    {
        int currency = ExtensionMethods.InAppInfo.GetPurchaseItem(purchase).fuel;

        Debug.Log("currency " + currency + " | purchase " + purchase);

        if(GameManager.instance.isCheat)
		{
			if(purchase == Purchase.FuelTank)
			{
				ProgressManager.game.Tickets += currency;    
			}
			else if(purchase == Purchase.FuelX2)
			{
				ProgressManager.game.Tickets += currency;    
			}
        }

		if(!ProgressManager.game.isDiscount)
		{
			ProgressManager.game.canDiscount = true;
		}

		if(purchase == Purchase.FuelTank)
		{
			InAppManager.instance.Purchase(purchase, () =>
			{
				ProgressManager.game.Tickets += currency;
			});    
		}
		else if(purchase == Purchase.FuelX2)
		{
			InAppManager.instance.Purchase(purchase, () =>
			{
				ProgressManager.game.Tickets += currency;
			});    
		}

	// Runs right after the request is made, not from the purchase callback.
	TopPanelView.instance.ResetPersonalData();

    }

    public void AdCoins(int currency)
    {
        if (GameManager.instance.isCheat)
        {
            Audio.PlayAction(Audio.Action.OnCoinsPurchase);
            ProgressManager.game.currency += currency;
        }
	}

    /// <summary>
    /// The amount argument is not used; in cheat mode energy is refilled to full.
    /// </summary>
    public void AdFuel (int currency)
    {
		if (GameManager.instance.isCheat)
		{
			GameEnergy.instance.RestoreEnergyToFull();
		}
	}

	/// <summary>
	/// The premium pack adds fuel and coins, unlocks three body, three wheel and two wing items,
	/// and sets the premium flags; the cheat path and the callback do the same work, but report to
	/// the wallet under different labels.
	/// </summary>
	public virtual void BuyPremium()
	{
		Debug.Log("BuyPremium");
		InAppInfo.Item inapp = ExtensionMethods.InAppInfo.GetPurchaseItem(Purchase.VipPack);

		if(GameManager.instance.isCheat)
		{
			Audio.PlayAction(Audio.Action.OnCoinsPurchase);
			ProgressManager.game.Tickets += inapp.fuel;

			// The first index picks the part category (0 body, 1 wheel, 2 wing), and the second is
			// the item's enum value cast to int.
			ProgressManager.cust[0][(int)Cust.BodyKart.gpBMW3].Buyed = true;
			ProgressManager.cust[0][(int)Cust.BodyKart.gpMerc1].Buyed = true;
			ProgressManager.cust[0][(int)Cust.BodyKart.gpSubaru].Buyed = true;

			ProgressManager.cust[1][(int)Cust.WheelKart.gpAudio1].Buyed = true;
			ProgressManager.cust[1][(int)Cust.WheelKart.gpFord1].Buyed = true;
			ProgressManager.cust[1][(int)Cust.WheelKart.gpVolkswagen1].Buyed = true;

			ProgressManager.cust[2][(int)Cust.WingKart.gpAlfaRomeo3].Buyed = true;
			ProgressManager.cust[2][(int)Cust.WingKart.gpJaguarF].Buyed = true;

			ProgressManager.game.currency += inapp.coins;

			SpilWrapper.WalletUpdate(ProgressManager.game.currency, inapp.coins, "GetPremium");

			ProgressManager.game.isPremium = true;

			// Clears isPremiumTime when the pack is granted, alongside setting isPremium.
			ProgressManager.game.isPremiumTime = false;
			
			isPremium = true;

			TopPanelView.instance.ResetPersonalData();

			if(!ProgressManager.game.isDiscount)
			{
				ProgressManager.game.canDiscount = true;
			}
		}

		InAppManager.instance.Purchase(Purchase.VipPack, () =>
		{
			Audio.PlayAction(Audio.Action.OnCoinsPurchase);
			ProgressManager.game.Tickets += inapp.fuel;

			ProgressManager.cust[0][(int)Cust.BodyKart.gpBMW3].Buyed = true;
			ProgressManager.cust[0][(int)Cust.BodyKart.gpMerc1].Buyed = true;
			ProgressManager.cust[0][(int)Cust.BodyKart.gpSubaru].Buyed = true;

			ProgressManager.cust[1][(int)Cust.WheelKart.gpAudio1].Buyed = true;
			ProgressManager.cust[1][(int)Cust.WheelKart.gpFord1].Buyed = true;
			ProgressManager.cust[1][(int)Cust.WheelKart.gpVolkswagen1].Buyed = true;

			ProgressManager.cust[2][(int)Cust.WingKart.gpAlfaRomeo3].Buyed = true;
			ProgressManager.cust[2][(int)Cust.WingKart.gpJaguarF].Buyed = true;

			ProgressManager.game.currency += inapp.coins;

			SpilWrapper.WalletUpdate(ProgressManager.game.currency, inapp.coins, "BuyPremium");

			ProgressManager.game.isPremium = true;

			ProgressManager.game.isPremiumTime = false;

			isPremium = true;

			TopPanelView.instance.ResetPersonalData();

			if(!ProgressManager.game.isDiscount)
			{
				ProgressManager.game.canDiscount = true;
			}

		});
	}
}
