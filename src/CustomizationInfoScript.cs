using UnityEngine;

/// <summary>
/// The customization items, loaded from "_CustomizationInfo".
/// </summary>
public class CustomizationInfoScript : ScriptableObject
{
}
