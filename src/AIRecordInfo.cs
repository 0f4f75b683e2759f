using UnityEngine;

/// <summary>
/// The computer drivers' records, loaded from "_AIsRecordsInfo".
/// </summary>
public class AIRecordInfo : ScriptableObject
{
}
