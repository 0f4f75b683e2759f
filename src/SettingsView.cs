using UnityEngine;

/// <summary>
/// The settings screen.
/// </summary>
public class SettingsView : SettingsLogic
{
    public GameObject Content;
}
