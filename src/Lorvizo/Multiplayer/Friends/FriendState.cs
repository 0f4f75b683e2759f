namespace Lorvizo.Multiplayer.Friends
{
    /// <summary>
    /// The server's state codes; Online is the greater, so online friends sort first.
    /// </summary>
    public enum FriendState
    {
        Offline = 0,
        Online = 1
    }
}
