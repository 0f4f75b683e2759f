using UnityEngine;

/// <summary>
/// The single-player races, loaded from "_SinglePlayerInfo".
/// </summary>
public class SinglePlayerInfoScript : ScriptableObject
{
}
