/// <summary>
/// The fuel that races spend, kept in ProgressManager.gameEnergy.
/// </summary>
public class GameEnergy
{
    private static GameEnergy _instance;
    public static GameEnergy instance
    {
        get { return _instance ?? (_instance = new GameEnergy()); }
    }

    /// <summary>
    /// Cancels the notification that the energy is full again.
    /// </summary>
    public void RemoveNotification()
    {
        ProgressManager.gameEnergy.notification = false;
    }

    public void RestoreEnergyToFull()
    {
        ProgressManager.gameEnergy.energy = ExtensionMethods.GameConstants.MaxEnergy;
    }

    /// <summary>
    /// Drops the instance, so the next one starts from the progress as it is now.
    /// </summary>
    public static void Reset()
    {
        _instance = null;
    }
}
