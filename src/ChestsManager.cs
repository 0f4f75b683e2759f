/*
 * Tracks three loot boxes against a server: a lazily created instance that survives scene loads
 * sends Check on Awake, each response updates the per-box countdowns, and Update runs them down in
 * real time. A box is available only after the first Check answer and once its countdown is zero.
 * The champion box also needs enough wins, and the mission box a finished mission. A successful
 * collect resets that box's counter, starts its cooldown locally, asks the server to create the
 * next box, then raises OnChestCollected.
 */
using UnityEngine;
using System;
using Lorvizo.Multiplayer.Managers;

/// <summary>
/// The three loot boxes: whether each can be opened and the seconds left before it can, the
/// champion box's wins and the current mission. The boxes are kept on the server: Check reads
/// them, Collect opens one, and Create starts the next one's countdown.
/// </summary>
public class ChestsManager : MonoBehaviour
{
    public enum ChestType { daily, champion, mission }

    public const int ChampionWins = 5;
    /// <summary>
    /// 24 hours in seconds, 86400; only the daily box waits after being opened.
    /// </summary>
    public const float DailyCooldown = 24 * 60 * 60;

    private static ChestsManager _instance;
    public static ChestsManager instance
    {
        get
        {
            if (_instance == null)
            {
                // AddComponent runs Awake at once, so the first read of instance also subscribes
                // to responses and sends Check.
                _instance = new GameObject("ChestsManager").AddComponent<ChestsManager>();
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }

    public event Action<ChestType> OnChestCollected = delegate { };

    public float[] TimeLeft = new float[3];
    public int ChampionProgress;
    public int CurrentMission;
    public int MissionProgress;

    /// <summary>
    /// Seconds of premium time left.
    /// </summary>
    public float PremiumTime;

    public int MissionTarget
    {
        get { return ExtensionMethods.ChestsInfo.GetMissionInfo(CurrentMission).Target; }
    }

    public bool MissionAvalible
    {
        get { return MissionProgress >= MissionTarget; }
    }

    public bool HaveBonus
    {
        get { return ProgressManager.game.isPremium || PremiumTime > 0; }
    }

    // Set by the server's first answer to Check: no box is available before it.
    private bool isChecked;

    public bool IsAvalible(ChestType type)
    {
        if (!isChecked || TimeLeft[(int)type] > 0)
            return false;
        if (type == ChestType.champion)
            return ChampionProgress >= ChampionWins;
        if (type == ChestType.mission)
            return MissionAvalible;
        return true;
    }

    void Awake()
    {
        MPRequests.OnCheastResponse += OnCheastResponse;
        MPRequests.CheastRequest(MPCheastRequestType.Check);
    }

    void OnDestroy()
    {
        MPRequests.OnCheastResponse -= OnCheastResponse;
    }

    private bool[] wasAvalible = new bool[3];

    void Update()
    {
        // A pop-up shows only on the frame a box turns available, not on every frame it stays so.
        for (int i = 0; i < wasAvalible.Length; i++)
        {
            bool avalible = IsAvalible((ChestType)i);
            if (avalible && !wasAvalible[i])
                PopUpsManager.instance.ShowChests("Open the Loot Box to Get Reward", i, 3f);
            wasAvalible[i] = avalible;
        }
        for (int i = 0; i < TimeLeft.Length; i++)
            TimeLeft[i] = Mathf.Clamp(TimeLeft[i] - Time.unscaledDeltaTime, 0, float.MaxValue);
        if (PremiumTime > 0)
            PremiumTime = Mathf.Clamp(PremiumTime - Time.unscaledDeltaTime, 0, float.MaxValue);
    }

    public void Collect(ChestType type)
    {
        MPRequests.CheastRequest(MPCheastRequestType.Collect, (int)type);
    }

    public void ResetChests()
    {
        TimeLeft = new float[3];
        ChampionProgress = 0;
        CurrentMission = 0;
        MissionProgress = 0;
        foreach (ChestType type in Enum.GetValues(typeof(ChestType)))
            MPRequests.CheastRequest(MPCheastRequestType.Create, (int)type, 0);
    }

    void OnCheastResponse(MPCheastRequestType request, params MPCheast[] cheasts)
    {
        // Once a Check answer sets the flag it stays set; Collect and Create answers never clear
        // it.
        isChecked |= request == MPCheastRequestType.Check;
        foreach (var cheast in cheasts)
        {
            // Answers with an error or an id outside the three boxes are skipped.
            if (cheast.error != null || cheast.cheast_id < 0 || cheast.cheast_id >= TimeLeft.Length)
                continue;
            var type = (ChestType)cheast.cheast_id;
            // Check and Create answers carry the server's countdown, copied as is.
            if (request != MPCheastRequestType.Collect)
            {
                TimeLeft[cheast.cheast_id] = cheast.seconds_to_unlock;
            }
            else if (cheast.isCollected)
            {
                float cooldown = type == ChestType.daily ? DailyCooldown : 0;
                if (type == ChestType.champion)
                    ChampionProgress = 0;
                if (type == ChestType.mission)
                {
                    // The mission index only grows; GetMissionInfo wraps it over the mission list.
                    CurrentMission++;
                    MissionProgress = 0;
                }
                TimeLeft[cheast.cheast_id] = cooldown;
                MPRequests.CheastRequest(MPCheastRequestType.Create, cheast.cheast_id, (long)cooldown);
                OnChestCollected(type);
            }
        }
    }
}
