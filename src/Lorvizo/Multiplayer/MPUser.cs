namespace Lorvizo.Multiplayer
{
    /// <summary>
    /// A player met through the server: in a lobby, or sent a friend request. tuning[0] is the car.
    /// </summary>
    public class MPUser
    {
        public int ID;
        public string Name;
        public int[] tuning;
    }
}
