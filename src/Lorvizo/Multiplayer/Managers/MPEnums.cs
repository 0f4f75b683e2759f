namespace Lorvizo.Multiplayer.Managers
{
    /// <summary>
    /// The server's avatar source codes.
    /// </summary>
    public enum MPAvatarSource
    {
        Local = 1
    }

    /// <summary>
    /// The leaderboards, as the server numbers them.
    /// </summary>
    public enum LeaderboardType
    {
    }

    /// <summary>
    /// Which avatar field of a leaderboard row is filled in.
    /// </summary>
    public enum AvatarType
    {
        local,
        self,
        facebook
    }
}
