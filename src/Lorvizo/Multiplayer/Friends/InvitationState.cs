namespace Lorvizo.Multiplayer.Friends
{
    /// <summary>
    /// Why a race invitation failed, as the server's state code.
    /// </summary>
    public enum InvitationState
    {
        none = 0,
        Kicked = 1,
        InviterHasGone = 2
    }
}
