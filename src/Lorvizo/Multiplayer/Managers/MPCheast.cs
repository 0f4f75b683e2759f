namespace Lorvizo.Multiplayer.Managers
{
    /// <summary>
    /// The names are sent to the server as the request type.
    /// </summary>
    public enum MPCheastRequestType
    {
        Check,
        Create,
        Collect
    }

    /// <summary>
    /// A loot box as the server keeps it.
    /// </summary>
    public class MPCheast
    {
        public int cheast_id;
        public long seconds_to_unlock;
        public bool isCollected;
        public string error;
    }
}
