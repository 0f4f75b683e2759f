/*
 * Update copies coins, Tickets, level and experience from the progress into public fields each
 * frame, then calls UpdateInfo, which a subclass overrides to draw them. CheckLayout records the
 * last two stages, so ShowPrevLayout can go back one step. The Have… methods give the bools that
 * decide which markers show.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The top panel's logic: it reads the player's coins, fuel, rank and experience each frame, and
/// each Show…/Press… opens the screen its name gives.
/// </summary>
public class TopPanelLogic : MonoBehaviour
{
    public int CurrentCoins;
    /// <summary>
    /// Read from game.Tickets, while MaxFuel comes from the MaxEnergy constant.
    /// </summary>
    public int CurrentFuel;
    public int MaxFuel;
    public int CurrentRang;
    public int CurrentExp;
    public int MaxExp;

    /// <summary>
    /// Starts as none, the enum's first value.
    /// </summary>
    private GameManager.GameStage currentStage;
    /// <summary>
    /// Starts at MainMenu, so ShowPrevLayout returns there until a second stage has been seen.
    /// </summary>
    private GameManager.GameStage prevStage = GameManager.GameStage.MainMenu;

    public virtual void Init()
    {
    }

    public virtual void Update()
    {
        CurrentCoins = ProgressManager.game.currency;
        CurrentFuel = ProgressManager.game.Tickets;
        MaxFuel = ExtensionMethods.GameConstants.MaxEnergy;
        CurrentRang = ProgressManager.game.level;
        CurrentExp = ProgressManager.game.exp;
        var ranks = ExtensionMethods.ExpInfo.RanksInfo;
        // The level indexes the rank table, clamped to its bounds. For example, with 10 ranks,
        // level 12 reads index 9 and level 1 reads index 1.
        MaxExp = ranks[Mathf.Clamp(ProgressManager.game.level, 0, ranks.Count - 1)].Exp;
        UpdateInfo();
    }

    public virtual void CheckLayout(GameManager.GameStage stage)
    {
        if (stage != currentStage)
        {
            // Never stores none as the previous stage, so going back never lands on it.
            if (currentStage != GameManager.GameStage.none)
                prevStage = currentStage;
            currentStage = stage;
        }
    }

    public virtual void UpdateInfo()
    {
    }

    #region Windows
    public void ShowAchivements() { GameCenterWrapper.AchievementsShow(); }

    /// <summary>
    /// ShowMissions and PressDaily load this same scene and stage.
    /// </summary>
    public void ShowChests() { GameManager.instance.LoadLevel(GameManager.ScenesNames.Chests, GameManager.GameStage.Chests); }

    public void ShowFuel() { GameManager.instance.OnStateChange(GameManager.GameStage.CurrencyShop); }

    /// <summary>
    /// Opens the same currency shop stage as ShowFuel.
    /// </summary>
    public void ShowCoins() { GameManager.instance.OnStateChange(GameManager.GameStage.CurrencyShop); }

    public void ShowLeaderboard() { GameManager.instance.OnStateChange(GameManager.GameStage.Leaderboard); }

    public void ShowProfile() { PlayerSettingsView.instance.Show(); }

    public void ShowSettings() { GameManager.instance.OnStateChange(GameManager.GameStage.SettingMenu); }

    public void ShowMissions() { GameManager.instance.LoadLevel(GameManager.ScenesNames.Chests, GameManager.GameStage.Chests); }

    public void PressFB() { FBBanerWindow.instance.ShowWin(); }

    public void ShowReport() { GameManager.instance.OnStateChange(GameManager.GameStage.Help); }

    public void PressDaily() { GameManager.instance.LoadLevel(GameManager.ScenesNames.Chests, GameManager.GameStage.Chests); }

    public void ShowPrevLayout() { GameManager.instance.OnStateChange(prevStage); }

    /// <summary>
    /// Loads the scene without OnStateChange, so CurrentStage and its listeners are not told.
    /// </summary>
    public void ShowScene(GameManager.ScenesNames scene) { SceneManager.LoadScene(scene.ToString()); }
    #endregion

    #region Markers
    public bool HaveAchivements() { return ProgressManager.achivs.Exists(a => a.popUpShow); }

    public bool HaveChests()
    {
        var chests = ChestsManager.instance;
        return chests.IsAvalible(ChestsManager.ChestType.daily) || chests.IsAvalible(ChestsManager.ChestType.champion) || chests.IsAvalible(ChestsManager.ChestType.mission);
    }

    /// <summary>
    /// True once Tickets reach 0 or less, which flags the fuel button.
    /// </summary>
    public bool HaveFuel() { return ProgressManager.game.Tickets <= 0; }

    /// <summary>
    /// True when the video cooldown is over or no video was ever taken.
    /// </summary>
    public bool HaveCoins() { return ProgressManager.offers.GetTimeToVideo() == "00:00:00"; }

    /// <summary>
    /// True while the crowns exceed the stored OldCrowns count.
    /// </summary>
    public bool HaveLeaderboard() { return ProgressManager.statistics.crown > ProgressManager.game.OldCrowns; }

    public bool HaveSettings() { return false; }

    public bool HaveMissions() { return ChestsManager.instance.MissionAvalible; }
    #endregion
}
