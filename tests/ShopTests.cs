/*
 * Tests the shop and menu windows against a started game. Purchases grant rewards only for
 * products that InAppManager has marked paid. The settings view toggles audio, resets progress
 * while keeping selected fields, restores purchases, and opens a debug overlay. The free-coins
 * window grants video rewards and then enforces cooldowns. Results are read from ProgressManager,
 * the game stage, the UI objects, and the server and analytics recorders.
 */
using System;
using System.IO;
using System.Linq;
using Lorvizo.InAppPurchases;
using Sfs2X.Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests : EngineTest
{
    [Fact]
    public void ShopGrantsOnlyWhatTheStoreReportsPaid()
    {
        var game = StartGame();
        var shop = Make<CurrencyShopLogic>("Shop");
        int coins = ProgressManager.game.currency, tickets = ProgressManager.game.Tickets;
        // None of these products has been marked paid, so currency, tickets, energy and premium
        // all stay unchanged, and a discount remains available.
        shop.BuyCoins(Purchase.VipPack);
        shop.BuyFuel(Purchase.FuelTank);
        shop.BuyPremium();
        shop.AdCoins(50);
        ProgressManager.gameEnergy.energy = 1;
        shop.AdFuel(5);
        Assert.Equal(coins, ProgressManager.game.currency);
        Assert.Equal(tickets, ProgressManager.game.Tickets);
        Assert.Equal(1, ProgressManager.gameEnergy.energy);
        Assert.False(ProgressManager.game.isPremium);
        Assert.True(ProgressManager.game.canDiscount);

        ProgressManager.game.canDiscount = false;
        ProgressManager.game.isDiscount = true;
        // A paid FuelX2 bought while a discount is active adds 20 tickets and leaves the discount
        // unavailable.
        InAppManager.MarkPaid(Purchase.FuelX2);
        shop.BuyFuel(Purchase.FuelX2);
        Assert.Equal(tickets + 20, ProgressManager.game.Tickets);
        Assert.False(ProgressManager.game.canDiscount);

        InAppManager.MarkPaid(Purchase.VipPack);
        shop.BuyCoins(Purchase.VipPack);
        Assert.Equal(coins + 1000, ProgressManager.game.currency);
        Assert.Equal(Audio.Action.OnCoinsPurchase, Audio.LastPlayed);
        Assert.Contains(SpilWrapper.Calls, c => c == "WalletUpdate " + (coins + 1000) + " 1000 BuyCoins");

        // With premium time set, BuyPremium turns premium on, clears the flag, adds 1000 coins and
        // 20 tickets, marks every item in every customisation group as bought, and shows the VIP
        // badge.
        ProgressManager.game.isPremiumTime = true;
        shop.BuyPremium();
        Assert.True(ProgressManager.game.isPremium && shop.isPremium);
        Assert.False(ProgressManager.game.isPremiumTime);
        Assert.Equal(coins + 2000, ProgressManager.game.currency);
        Assert.Equal(tickets + 40, ProgressManager.game.Tickets);
        Assert.All(ProgressManager.cust.SelectMany(kind => kind), item => Assert.True(item.Buyed));
        Assert.True(TopPanelView.instance.VIP.activeSelf);
    }

    [Fact]
    public void SettingsToggleResetRestoreAndOpenTheOverlay()
    {
        var game = StartGame();
        var settings = Make<SettingsView>("Settings", null, s => s.Content = new GameObject("Content"));
        Assert.False(settings.Sound());
        Assert.False(ProgressManager.settings.isSound || Audio.soundEnabled);
        Assert.True(settings.Sound());
        Assert.False(settings.Music());
        Assert.False(Audio.musicEnabled);
        Audio.musicEnabled = true;

        int playerId = ProgressManager.locinfo.playerID;
        ProgressManager.game.isTutorialRace = false;
        ProgressManager.game.currency = 5000;
        ProgressManager.settings.Resolution = new Vector2(1280, 720);
        ProgressManager.account.playerName = "Kept";
        ProgressManager.account.playerFBID = "fb";
        ProgressManager.account.FBisRewarded = true;
        ProgressManager.gameEnergy.energy = 0;
        ChestsManager.instance.ChampionProgress = 4;
        // Resetting sets coins to 100 and energy to 5 and clears champion progress and the
        // Facebook link. The tutorial flag, resolution, player id and player name are kept, the
        // result is written to the progress file, and set_progress is sent twice.
        settings.ResetProgress();
        Assert.Equal(100, ProgressManager.game.currency);
        Assert.False(ProgressManager.game.isTutorialRace);
        Assert.Equal(720, ProgressManager.settings.Resolution.y);
        Assert.Equal(playerId, ProgressManager.locinfo.playerID);
        Assert.Equal("Kept", ProgressManager.account.playerName);
        Assert.Equal("", ProgressManager.account.playerFBID);
        Assert.False(ProgressManager.account.FBisRewarded);
        Assert.Equal(5, ProgressManager.gameEnergy.energy);
        Assert.Equal(0, ChestsManager.instance.ChampionProgress);
        Assert.Contains("\"playerName\":\"Kept\"", File.ReadAllText(ProgressManager.FilePath));
        Assert.Contains("\"playerID\":" + playerId, File.ReadAllText(ProgressManager.FilePath));
        Assert.Equal(2, GameServer.Sent("set_progress").Count);

        // With no purchases found, restoring switches to the Restor stage and shows a message. The
        // window's second button returns to the settings menu.
        settings.RestorePurchases();
        Assert.Equal(GameManager.GameStage.Restor, game.CurrentStage);
        Assert.Equal("CAN'T FIND PURCHASED PRODUCTS", Window.instance.Text.text);
        Window.instance.Buttons.GetChild(1).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(GameManager.GameStage.SettingMenu, game.CurrentStage);

        // Declining a reset nine times changes nothing. The tenth call hides the content, opens a
        // DebugOverlay root and goes back to the main menu.
        for (int i = 0; i < 9; i++) settings.ResetNo();
        Assert.True(settings.Content.activeSelf);
        settings.ResetNo();
        Assert.False(settings.Content.activeSelf);
        Assert.Contains(Engine.Roots, r => r.name == "DebugOverlay");
        Assert.Equal(GameManager.GameStage.MainMenu, game.CurrentStage);
    }

    [Fact]
    public void FreeCoinsOfferVideosWithTheirCooldowns()
    {
        var game = StartGame();
        // At level 5 the offer is 200 coins per video and 2 tickets per ticket video.
        ProgressManager.game.level = 5;
        var window = FreeCoinsWindow.instance;
        window.ShowWin();
        Assert.Equal(GameManager.GameStage.FreeCoins, game.CurrentStage);
        Assert.Equal("+ 200", window.text.text);
        Assert.Equal("+2", window.TixNumText.text);
        Assert.True(window.But.gameObject.activeSelf);
        Assert.False(window.TimerForEnd.gameObject.activeSelf);
        Assert.True(window.TixBut.transform.parent.gameObject.activeSelf);

        int coins = ProgressManager.game.currency;
        // Each of the first three videos adds 200 coins, closes the window and returns to the main
        // menu. After the third, the button is hidden and a countdown starting at 00:29 takes its
        // place.
        for (int i = 1; i <= 3; i++)
        {
            window.But.onClick.Invoke();
            Assert.Equal(coins + 200 * i, ProgressManager.game.currency);
            Assert.False(window.Content.activeSelf);
            Assert.Equal(GameManager.GameStage.MainMenu, game.CurrentStage);
            Assert.Equal(i < 3, window.But.gameObject.activeSelf);
            window.ShowWin();
        }
        Assert.StartsWith("00:29:", window.TimerForEnd.text);
        Assert.True(window.NextInObj.activeSelf);

        int tickets = ProgressManager.game.Tickets;
        window.TixBut.onClick.Invoke();
        Assert.Equal(tickets + 2, ProgressManager.game.Tickets);
        Assert.False(window.TixBut.transform.parent.gameObject.activeSelf);
        Assert.True(window.TixTimerForEnd.gameObject.activeSelf);
        Assert.True(window.Content.activeSelf);

        // Moving the last ticket video 31 minutes into the past lets the window show the ticket
        // offer again after about a second of frames.
        ProgressManager.offers.LastVideoGetedTix = DateTime.UtcNow.AddMinutes(-31);
        Frames(1.2f);
        Assert.True(window.TixBut.transform.parent.gameObject.activeSelf);

        window.pressClose();
        Assert.Equal(GameManager.GameStage.MainMenu, game.CurrentStage);
    }
}
