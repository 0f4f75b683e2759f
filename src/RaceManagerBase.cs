using UnityEngine;

/// <summary>
/// A race's state: Start while the race runs.
/// </summary>
public class RaceManagerBase : MonoBehaviour
{
    public enum RaceComands
    {
        Wait,
        Start,
        Finish
    }

    public RaceComands RaceComand;
}
