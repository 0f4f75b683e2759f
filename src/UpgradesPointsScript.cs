using UnityEngine;

/// <summary>
/// The upgrade points of the cars, loaded from "_UpgradesInfo".
/// </summary>
public class UpgradesPointsScript : ScriptableObject
{
}
