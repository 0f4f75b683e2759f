using UnityEngine;

/// <summary>
/// The game's constants, loaded from "_GameConstants".
/// </summary>
public class CarBonusSettings : ScriptableObject
{
    public int MinCarPower = 100;
    public int MaxCarPower = 300;
    public int MaxEnergy = 5;
    /// <summary>
    /// Coin videos in a row before their cooldown starts.
    /// </summary>
    public int LineVideo = 3;
}
