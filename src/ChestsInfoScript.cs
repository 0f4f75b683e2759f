using UnityEngine;

/// <summary>
/// The loot boxes and their rewards, loaded from "_ChestsInfo".
/// </summary>
public class ChestsInfoScript : ScriptableObject
{
}
