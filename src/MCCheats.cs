using UnityEngine;

/// <summary>
/// The game's own entry in the debug overlay. It changes nothing in the progress and never sets
/// GameManager.isCheat, so purchases stay in force.
/// </summary>
public static class MCCheats
{
    public static void CreateCheats()
    {
        Debug.Log("MCCheats: the debug overlay offers no cheats");
    }
}
