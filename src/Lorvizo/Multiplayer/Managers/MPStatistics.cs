namespace Lorvizo.Multiplayer.Managers
{
    /// <summary>
    /// The player's statistics kept on the server.
    /// </summary>
    public class MPStatistics
    {
        public int crowns;
        public int cups;
        public int was_king;
    }
}
