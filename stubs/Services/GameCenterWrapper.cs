// Plain stand-in of the platform's Game Center: it shows nothing and writes each call to the log.
using UnityEngine;

public static class GameCenterWrapper
{
    public static void AchievementsShow() { Debug.Log("GameCenterWrapper.AchievementsShow"); }
    public static void LeaderboardUIShow() { Debug.Log("GameCenterWrapper.LeaderboardUIShow"); }
}
