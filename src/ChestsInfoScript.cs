using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The loot boxes' rewards and the missions, loaded from "_ChestsInfo".
/// </summary>
public class ChestsInfoScript : ScriptableObject
{
    [System.Serializable]
    public class ChestResult
    {
        public int coins;
        public int tickets;
    }

    [System.Serializable]
    public class ChestReward
    {
        public ChestsManager.ChestType Type;
        public int MinCoins;
        public int MaxCoins;
        public int MinTickets;
        public int MaxTickets;
    }

    /// <summary>
    /// Description is a localization key whose "*" stands for the progress.
    /// </summary>
    [System.Serializable]
    public class MissionInfo
    {
        public string Description;
        public int Target;
    }

    public List<ChestReward> Rewards = new List<ChestReward>();
    public List<MissionInfo> Missions = new List<MissionInfo>();

    public MissionInfo GetMissionInfo(int mission)
    {
        return Missions[mission % Missions.Count];
    }

    /// <summary>
    /// A reward for the box, drawn between its least and its most.
    /// </summary>
    public ChestResult GetChestResult(ChestsManager.ChestType type)
    {
        var reward = Rewards.Find(r => r.Type == type);
        return new ChestResult
        {
            coins = Random.Range(reward.MinCoins, reward.MaxCoins + 1),
            tickets = Random.Range(reward.MinTickets, reward.MaxTickets + 1)
        };
    }
}
