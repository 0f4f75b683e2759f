using UnityEngine;

/// <summary>
/// The products of the shop, loaded from "_InAppInfo".
/// </summary>
public class InAppInfo : ScriptableObject
{
}
