using UnityEngine;
using Sfs2X.Requests;
using Lorvizo.Multiplayer.Managers;

/// <summary>
/// A multiplayer race, played in a room on the server.
/// </summary>
public class MultiplayerRaceManager : MonoBehaviour
{
    public static MultiplayerRaceManager instance;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Leaves the race's room on the server, and so ends a friends race.
    /// </summary>
    public void Quit()
    {
        FriendsLogic.isFriendsRaceStarted = false;
        MPConnection.Session.Send(new LeaveRoomRequest(MPConnection.Session.LastJoinedRoom));
    }
}
