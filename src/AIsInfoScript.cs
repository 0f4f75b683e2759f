using UnityEngine;

/// <summary>
/// The computer drivers, loaded from "_AIsInfo".
/// </summary>
public class AIsInfoScript : ScriptableObject
{
}
