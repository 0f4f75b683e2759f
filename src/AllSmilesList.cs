using UnityEngine;

/// <summary>
/// Every smile, loaded from "_AllSmilesList".
/// </summary>
public class AllSmilesList : ScriptableObject
{
}
