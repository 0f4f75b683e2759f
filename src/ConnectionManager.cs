/*
 * Connects to the game's server, logs in, and then runs the callback given to Connect. Connect
 * installs a fresh SmartFox session as MPConnection.Session before connecting. A successful
 * connection sends the login, and the login stores the player's id, starts the request and friends
 * managers and runs the callback. A lost connection sends the game back to the Connect scene
 * unless stopCheck is set.
 */
using UnityEngine;
using System;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Requests;
using Lorvizo.Multiplayer.Friends;
using Lorvizo.Multiplayer.Managers;

/// <summary>
/// Connects the session of MPConnection to the game's server and logs in. The server's host and
/// port are its settings, on this machine by default.
/// </summary>
public class ConnectionManager : MonoBehaviour
{
    private static ConnectionManager _instance;
    /// <summary>
    /// Uses one already in the scene if there is one; otherwise creates one that is kept across
    /// scene loads.
    /// </summary>
    public static ConnectionManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ConnectionManager>();
                if (_instance == null)
                {
                    _instance = new GameObject("ConnectionManager").AddComponent<ConnectionManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
            }
            return _instance;
        }
    }

    public static int user_unique_id;

    [Header("Server")]
    public string Host = "127.0.0.1";
    public int Port = 9933;
    public string Zone = "RacingGame";

    /// <summary>
    /// While false, a lost connection takes the game back to the Connect scene.
    /// </summary>
    public bool stopCheck;

    private Action onLoggedIn;

    public bool IsConnected
    {
        get { return MPConnection.Session.IsConnected; }
    }

    public void Connect(Action loggedIn)
    {
        onLoggedIn = loggedIn;
        var sfs = new SmartFox();
        sfs.AddEventListener(SFSEvent.CONNECTION, OnConnection);
        sfs.AddEventListener(SFSEvent.LOGIN, OnLogin);
        sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
        // Installing the session before Connect lets MPRoom and the OnSfsChanged listeners attach
        // before any event arrives; the setter also clears MPRoom.LastJoinedRoom.
        MPConnection.Session = sfs;
        sfs.Connect(Host, Port);
    }

    void OnConnection(BaseEvent e)
    {
        // On a failed connection no login is sent, so onLoggedIn never runs.
        if ((bool)e.Params["success"])
            MPConnection.Session.Send(new LoginRequest("", "", Zone));
    }

    void OnLogin(BaseEvent e)
    {
        // The id is stored before the managers start and before the callback runs.
        user_unique_id = ((User)e.Params["user"]).Id;
        ProgressManager.locinfo.playerID = user_unique_id;
        MPRequests.Init();
        FriendsManager.Init();
        if (onLoggedIn != null)
            onLoggedIn();
    }

    void OnConnectionLost(BaseEvent e)
    {
        if (!stopCheck)
            GameManager.instance.LoadLevel(GameManager.ScenesNames.Connect, GameManager.GameStage.Connect);
    }
}
