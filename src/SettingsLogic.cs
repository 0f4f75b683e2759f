/*
 * Backs a settings screen. The sound and music toggles flip flags in ProgressManager.settings,
 * copy them into Audio, and return the new value for the UI. ResetProgress wipes saved progress
 * but carries over the tutorial flags, resolution, player ID and the account object, minus its
 * Facebook link. Tapping ResetNo ten times turns on a debug menu. RestorePurchases passes a
 * callback to InAppManager, which shows one of two dialogs depending on whether any product IDs
 * came back.
 */
using UnityEngine;
using Lorvizo.Multiplayer.Managers;
using Lorvizo.DebugModule;
using System.Collections.Generic;
using Lorvizo.InAppPurchases;

public class SettingsLogic : MonoBehaviour {

    #region sound
    public bool Sound()
    {
        ProgressManager.settings.isSound = !ProgressManager.settings.isSound;
        Audio.soundEnabled = ProgressManager.settings.isSound;
        return ProgressManager.settings.isSound;
    }
    #endregion

    #region music
    public bool Music()
    {
        ProgressManager.settings.isMusic = !ProgressManager.settings.isMusic;
        Audio.musicEnabled = ProgressManager.settings.isMusic;
        return ProgressManager.settings.isMusic;
    }
    #endregion

    #region notifications
    public bool Notifications()
    {
        return false;
    }
    #endregion

    #region tutorial
    public void ResetProgress()
    {
        // These values are captured before ProgressManager.instance.Reset so they can be written
        // back once the reset is done.
        bool isRace = ProgressManager.game.isTutorialRace;
        bool isShowResult = ProgressManager.game.isTutorialShowResult;
        bool isFirstStart = ProgressManager.game.isTutorialFirstStart;

        Vector2 res = ProgressManager.settings.Resolution;
        var playerid = ProgressManager.locinfo.playerID;

        if (FBManager.isInited && FBManager.isLogged)
            FBManager.LogOut();

        // The account reference is held across the reset and put back below, with its Facebook
        // fields cleared to match the logout above.
        ProgressManager.PlayerAccount acc = ProgressManager.account;

        GameEnergy.instance.RemoveNotification();
        ProgressManager.instance.Reset();
        ProgressManager.gameEnergy.energy = ExtensionMethods.GameConstants.MaxEnergy;
        GameEnergy.Reset();

        ProgressManager.statistics.isfirstplay = true;

        ProgressManager.account = acc;
        ProgressManager.account.playerFBID = string.Empty;
        ProgressManager.account.FBisRewarded = false;
        ProgressManager.account.FBAvatarLoaded = false;
        ProgressManager.account.FBNameLoaded = false;

        // The first save persists the cleared account. The save at the end persists the values
        // restored after it.
        MPLogin.Save();

        ChestsManager.instance.ResetChests();

        ProgressManager.game.isTutorialRace = isRace;
        ProgressManager.game.isTutorialShowResult = isShowResult;
        ProgressManager.game.isTutorialFirstStart = isFirstStart;

        ProgressManager.settings.Resolution = res;
        ProgressManager.locinfo.playerID = playerid;

        MPLogin.Save();

    }
    #endregion

    int cheatCounter = 0;

    public void ResetNo()
    {
        cheatCounter++;
        // Uses equality rather than >=, so the debug menu is set up only on the tenth tap, and
        // later taps change nothing.
        if (cheatCounter == 10)
        {
            DebugFacade.Init();
            DebugFacade.CustomAction = MCCheats.CreateCheats;

            FindObjectOfType<SettingsView>().Content.SetActive(false);
            GameManager.instance.OnStateChange(GameManager.GameStage.MainMenu);
        }
    }

    public void RestorePurchases()
    {
        InAppManager.instance.RestorePurchases(OnRestorePurchasesComplete);
    }

    void OnRestorePurchasesComplete(List<string> ids)
    {
        // The state moves to Restor first. The OK button in either dialog returns it to
        // SettingMenu.
        GameManager.instance.OnStateChange(GameManager.GameStage.Restor);
        // A null list is handled like an empty one, so both show the "can't find" dialog.
        if (ids == null || ids.Count == 0)
        {
            Window.instance.Show(
                "RESTORE PURCHASED",
                "CAN'T FIND PURCHASED PRODUCTS",
                new ButtonInfo("OK", () => {
                    GameManager.instance.OnStateChange(GameManager.GameStage.SettingMenu);
                })
                );
        }
        else
        {
            Window.instance.Show(
                "RESTORE PURCHASED",
                "YOUR PREVIOUSLY PURCHASED PRODUCTS HAVE BEEN RESTORED",
                new ButtonInfo("OK", () => {
                    GameManager.instance.OnStateChange(GameManager.GameStage.SettingMenu);
                })
                );
        }
    }
}
