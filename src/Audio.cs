/// <summary>
/// The game's sounds, switched by the settings.
/// </summary>
public static class Audio
{
    public enum Action
    {
        OnCoinsPurchase,
        OnAchievementComplete
    }

    public static bool soundEnabled = true;
    public static bool musicEnabled = true;

    /// <summary>
    /// The action whose sound played last.
    /// </summary>
    public static Action? LastPlayed;

    public static void PlayAction(Action action)
    {
        if (soundEnabled)
            LastPlayed = action;
    }
}
