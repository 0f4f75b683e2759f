using UnityEngine;

/// <summary>
/// The achievements, loaded from "_AchivementsInfo".
/// </summary>
public class AchivsInfo : ScriptableObject
{
}
