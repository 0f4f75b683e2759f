/*
 * Copies ChestsManager's state into fields each frame for a derived screen to draw, and calls the
 * matching update hook only when a box's availability flips. A panel press opens a box only if its
 * cached flag says it is available. Then pressLoad runs and Collect goes to the server. When
 * ChestsManager reports the box collected, getChest receives a reward drawn locally by
 * ChestsInfoScript.
 */
using UnityEngine;
using SmartLocalization;

/// <summary>
/// The loot boxes screen's logic: each frame it reads ChestsManager, and it opens a box that can be
/// opened through the server.
/// </summary>
public class ChestLogic : MonoBehaviour
{
    public bool dailyAvalible;
    public bool championAvalible;
    public bool missionAvalible;
    public float dailyTime;
    public float championTime;
    public int championProgress;
    public string missionText;
    public bool haveBonus;

    /// <summary>
    /// Reading ChestsManager.instance here creates the manager if none exists yet, and that also
    /// sends its first Check.
    /// </summary>
    void OnEnable()
    {
        ChestsManager.instance.OnChestCollected += OnChestCollected;
    }

    void OnDisable()
    {
        ChestsManager.instance.OnChestCollected -= OnChestCollected;
    }

    public virtual void Update()
    {
        var chests = ChestsManager.instance;
        dailyTime = chests.TimeLeft[(int)ChestsManager.ChestType.daily];
        championTime = chests.TimeLeft[(int)ChestsManager.ChestType.champion];
        championProgress = chests.ChampionProgress;
        haveBonus = chests.HaveBonus;
        var text = LanguageManager.Instance.GetTextValue(ExtensionMethods.ChestsInfo.GetMissionInfo(chests.CurrentMission).Description);
        // The mission's key is looked up and its "*" is replaced by the progress, so progress 2
        // with target 5 gives "2 / 5"; a missing text leaves the field empty.
        missionText = text == null ? string.Empty : text.Replace("*", chests.MissionProgress + " / " + chests.MissionTarget);

        bool daily = chests.IsAvalible(ChestsManager.ChestType.daily);
        bool champion = chests.IsAvalible(ChestsManager.ChestType.champion);
        bool mission = chests.IsAvalible(ChestsManager.ChestType.mission);
        // The flags start false, so each hook first fires on the frame its box becomes available.
        if (daily != dailyAvalible)
        {
            dailyAvalible = daily;
            updateDailyState();
        }
        if (champion != championAvalible)
        {
            championAvalible = champion;
            updateChampionState();
        }
        if (mission != missionAvalible)
        {
            missionAvalible = mission;
            updateMissionState();
        }
    }

    #region Hooks
    public virtual void updateDailyState() { }

    public virtual void updateChampionState() { }

    public virtual void updateMissionState() { }

    /// <summary>
    /// Runs while the server's answer to an opening is awaited.
    /// </summary>
    public virtual void pressLoad() { }

    public virtual void getChest(ChestsManager.ChestType t, ChestsInfoScript.ChestResult cr) { }
    #endregion

    public void PressPanelDaily()
    {
        Open(ChestsManager.ChestType.daily, dailyAvalible);
    }

    public void PressPanelChampion()
    {
        Open(ChestsManager.ChestType.champion, championAvalible);
    }

    public void PressPanelMission()
    {
        Open(ChestsManager.ChestType.mission, missionAvalible);
    }

    /// <summary>
    /// Uses the flag from the last Update, not a fresh check.
    /// </summary>
    void Open(ChestsManager.ChestType type, bool avalible)
    {
        if (!avalible)
            return;
        pressLoad();
        ChestsManager.instance.Collect(type);
    }

    void OnChestCollected(ChestsManager.ChestType type)
    {
        getChest(type, ExtensionMethods.ChestsInfo.GetChestResult(type));
    }
}
