using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The words no player name may hold, in lower case, loaded from "_BadWords".
/// </summary>
public class BadWordsInfo : ScriptableObject
{
    public List<string> Words = new List<string>();
}
