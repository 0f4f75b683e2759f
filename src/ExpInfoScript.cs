using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The experience each rank needs, by level, loaded from "_RanksInfo".
/// </summary>
public class ExpInfoScript : ScriptableObject
{
    public List<RankInfo> RanksInfo = new List<RankInfo>();
}
