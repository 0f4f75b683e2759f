/*
 * Drives the friends lobby for a derived view: lists come from FriendsManager, seats come from the
 * room's enter and exit events, and each action is a call to FriendsManager or MPRequests. Most
 * incoming events end in RefreshInfo, the hook the view redraws from. On Start the player either
 * joins the friend whose pop-up invitation was accepted or hosts a new room, and isMain records
 * which. Handlers are attached in OnEnable and removed in OnDisable, so a disabled lobby reacts to
 * nothing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Lorvizo.Multiplayer;
using Lorvizo.Multiplayer.Friends;
using Lorvizo.Multiplayer.Managers;

/// <summary>
/// The friends lobby's logic over FriendsManager, MPRequests and the lobby's room: the lists it
/// shows, the players in its seats, and the actions sent to the server.
/// </summary>
public class FriendsLogic : MonoBehaviour
{
    public enum State { none, Friends, Invations, Pendings, Search }

    /// <summary>
    /// The friend whose race invitation the player accepted from a pop-up; the lobby accepts it
    /// when it opens.
    /// </summary>
    public static int QRRequestFriend;
    public static bool isFriendsRaceStarted;

    /// <summary>
    /// The tab shown; only the Tabs methods set it.
    /// </summary>
    public State CurrentState;
    /// <summary>
    /// True while the player hosts the lobby: Start sets it for a new room, and so do a kick and
    /// the inviter leaving; AcceptInvite clears it.
    /// </summary>
    public bool isMain;

    public List<Friend> Friends { get { return FriendsManager.AllFriends; } }
    public List<Friend> QRInvations { get { return FriendsManager.QRInvitations; } }
    public List<Friend> Pendings { get { return FriendsManager.PendingRequests; } }
    /// <summary>
    /// Replaced by each search answer.
    /// </summary>
    public List<Friend> SearchRes = new List<Friend>();
    public List<Friend> FriendsSendetInvite = new List<Friend>();
    /// <summary>
    /// The players seen in the room, with at most one entry per ID.
    /// </summary>
    public List<MPUser> usersInRoom = new List<MPUser>();

    private readonly HashSet<string> avatarsAsked = new HashSet<string>();

    /// <summary>
    /// Joins the friend whose invitation was accepted from a pop-up, or else opens the player's
    /// own lobby; then opens the invitations tab when a race invitation waits, the search tab when
    /// the player has no friends, or else the friends list.
    /// </summary>
    public virtual void Start()
    {
        var invitation = QRInvations.Find(f => f.Id == QRRequestFriend);
        // Cleared at once so a later opening of the lobby does not look for the same invitation
        // again.
        QRRequestFriend = 0;
        if (invitation != null)
        {
            AcceptInvite(invitation);
        }
        else
        {
            isMain = true;
            int car = ProgressManager.activeprog.activeCarID;
            // The room is made for the active car's power and the first level marked isMP, with
            // the car id as the tuning array's only element; at least one level must be marked
            // isMP.
            FriendsManager.QRCreateRoom(ExtensionMethods.GetCarPower(car), 0, ExtensionMethods.LevelsConstants.LevelsInfo.Find(l => l.isMP).ID, new[] { car });
        }

        // Pending race invitations take precedence, and an empty friends list sends the player to
        // search.
        if (QRInvations.Count > 0)
            ShowInvations();
        else if (Friends.Count == 0)
            ShowSearch();
        else
            ShowFriends();
    }

    #region Events
    protected virtual void OnEnable()
    {
        FriendsManager.OnFriendSearch += OnFriendSearch;
        FriendsManager.OnFriendAddRequest += OnFriend;
        FriendsManager.OnFriendAdded += OnFriend;
        FriendsManager.OnFriendDeleted += OnFriend;
        FriendsManager.OnFriendOnline += OnFriend;
        FriendsManager.OnFriendOffline += OnFriend;
        FriendsManager.OnFriendQRInvitationReceived += OnFriend;
        FriendsManager.OnFriendQRInvitationDecline += OnFriend;
        FriendsManager.OnFriendsLoaded += OnList;
        FriendsManager.OnPendingRequestsLoaded += OnList;
        FriendsManager.OnFriendChangeName += OnUserChangeName;
        FriendsManager.OnFriendQRInvitationError += OnInvitationError;
        // Avatar answers come by name and are matched against all four friend lists in SetAvatar.
        MPRequests.OnAvatarReceivedByName += SetAvatar;
        MPRequests.OnUserNameReceived += OnName;
        MPRequests.OnQRUserChangeCar += OnChangeCar;
        MPRequests.OnQRLobbyLoadRace += OnRaceStarts;
        MPRoom.OnUserEnterRoom += UserAdded;
        MPRoom.OnUserExitRoom += OnUserExit;
    }

    public virtual void OnDisable()
    {
        FriendsManager.OnFriendSearch -= OnFriendSearch;
        FriendsManager.OnFriendAddRequest -= OnFriend;
        FriendsManager.OnFriendAdded -= OnFriend;
        FriendsManager.OnFriendDeleted -= OnFriend;
        FriendsManager.OnFriendOnline -= OnFriend;
        FriendsManager.OnFriendOffline -= OnFriend;
        FriendsManager.OnFriendQRInvitationReceived -= OnFriend;
        FriendsManager.OnFriendQRInvitationDecline -= OnFriend;
        FriendsManager.OnFriendsLoaded -= OnList;
        FriendsManager.OnPendingRequestsLoaded -= OnList;
        FriendsManager.OnFriendChangeName -= OnUserChangeName;
        FriendsManager.OnFriendQRInvitationError -= OnInvitationError;
        MPRequests.OnAvatarReceivedByName -= SetAvatar;
        MPRequests.OnUserNameReceived -= OnName;
        MPRequests.OnQRUserChangeCar -= OnChangeCar;
        MPRequests.OnQRLobbyLoadRace -= OnRaceStarts;
        MPRoom.OnUserEnterRoom -= UserAdded;
        MPRoom.OnUserExitRoom -= OnUserExit;
    }

    void OnFriendSearch(string name, List<Friend> users)
    {
        SearchRes.Clear();
        SearchRes.AddRange(users);
        RefreshInfo();
    }

    void OnFriend(Friend f)
    {
        RefreshInfo();
    }

    void OnList(List<Friend> list)
    {
        RefreshInfo();
    }

    void OnChangeCar(int userId, int[] tuning)
    {
        // Element 0 is the car and the rest is its tuning: [7, 1, 2] becomes car 7 with tuning [1,
        // 2].
        UserChangedCar(userId, tuning[0], GetOnlyTuning(tuning));
    }

    void OnRaceStarts(int level)
    {
        // Only the flag is kept; the level number is not stored.
        isFriendsRaceStarted = true;
    }

    void OnUserExit(int userID)
    {
        // Another player's exit removes their seat; the player's own exit reaches OnUserExitLobby,
        // which empties the whole list.
        if (userID != ProgressManager.locinfo.playerID)
            UserDeleted(userID);
        OnUserExitLobby(userID);
    }
    #endregion

    #region Hooks
    public virtual void RefreshInfo()
    {
    }

    public virtual void RefreshPanelFriends()
    {
    }

    /// <summary>
    /// A picture for the friends of that name; without one, the stock avatar of that id.
    /// </summary>
    public virtual void SetAvatar(string name, int id, Texture2D t)
    {
        // When no picture came back, id must be a valid index into the stock avatars.
        if (t == null)
            t = ExtensionMethods.DefaultIcons.Avatars[id];
        // Every friend of that name in any of the four lists gets the picture, so a name found in
        // two lists is set in both.
        foreach (var f in Friends.Concat(QRInvations).Concat(Pendings).Concat(SearchRes))
        {
            if (f.Name == name)
                f.texture = t;
        }
    }

    public virtual void OnUserChangeName(Friend f)
    {
    }

    public virtual void UserAdded(MPUser u)
    {
        // Removing the ID first keeps a repeated enter from adding the player twice; the newest
        // MPUser replaces the old one.
        usersInRoom.RemoveAll(user => user.ID == u.ID);
        usersInRoom.Add(u);
        RefreshInfo();
    }

    public virtual void UserDeleted(int id)
    {
        usersInRoom.RemoveAll(user => user.ID == id);
        RefreshInfo();
    }

    protected virtual void OnUserExitLobby(int userID)
    {
        if (userID == ProgressManager.locinfo.playerID)
            usersInRoom.Clear();
        RefreshInfo();
    }

    public virtual void OnName(int id, string name)
    {
        var user = usersInRoom.Find(u => u.ID == id);
        if (user != null)
            user.Name = name;
    }

    public virtual void OnInvitationError(Friend f, InvitationState s)
    {
        // After a failed invitation the room counts as left: only the player's own entry stays.
        usersInRoom.RemoveAll(u => u.ID != ProgressManager.locinfo.playerID);
        if (s == InvitationState.Kicked || s == InvitationState.InviterHasGone)
            isMain = true;
        RefreshInfo();
    }

    public virtual void UserChangedCar(int id, int car, int[] tuning)
    {
        var user = usersInRoom.Find(u => u.ID == id);
        // Rebuilds the array with the car put back at index 0, the inverse of GetOnlyTuning.
        if (user != null)
            user.tuning = new[] { car }.Concat(tuning).ToArray();
    }
    #endregion

    #region Tabs
    public virtual void ShowSearch()
    {
        CurrentState = State.Search;
        RefreshInfo();
    }

    public virtual void ShowFriends()
    {
        CurrentState = State.Friends;
        RefreshInfo();
    }

    public virtual void ShowInvations()
    {
        CurrentState = State.Invations;
        RefreshInfo();
    }
    #endregion

    #region Actions
    public void SearchFriends(string name)
    {
        FriendsManager.FriendSearch(name);
    }

    public void AddFriend(Friend f)
    {
        FriendsManager.FriendAdd(f);
    }

    public void AcceptRequest(Friend f)
    {
        FriendsManager.FriendRequestAccept(f);
    }

    public void DeliceRequest(Friend f)
    {
        FriendsManager.FriendRequestDecline(f);
    }

    public void DeleteFriend(Friend f)
    {
        FriendsManager.FriendRequestDelete(f);
    }

    public void SendInvite(Friend f, Button btn)
    {
        FriendsManager.QRInvitationSend(f);
        // The friend is recorded and the button disabled, so the same invite is not sent again
        // from it.
        FriendsSendetInvite.Add(f);
        btn.interactable = false;
    }

    public virtual void AcceptInvite(Friend f)
    {
        FriendsManager.QRInvitationAccept(f);
        isMain = false;
    }

    public void DeclineInvite(Friend f)
    {
        FriendsManager.QRInvitationDecline(f);
        // Refreshes at once, without waiting for a decline event.
        RefreshInfo();
    }

    public void KickUser(int id)
    {
        FriendsManager.QRKickUser(id);
    }

    public void StartTimer()
    {
        FriendsManager.QRStartLobbyTimer();
    }

    public void FbInvite()
    {
        // A logged-in player gets nothing here; only others see the login banner.
        if (!FBManager.isLogged)
            FBBanerWindow.instance.ShowWin();
    }

    /// <summary>
    /// After delay seconds, asks the server once for the avatar of each friend still without one.
    /// </summary>
    public IEnumerator LoadAvatars(int delay)
    {
        yield return new WaitForSeconds(delay);
        // The lists are copied before the walk. A name goes into avatarsAsked even if no picture
        // ever comes, so this object never asks for it again.
        foreach (var f in Friends.Concat(QRInvations).Concat(Pendings).Concat(SearchRes).ToList())
        {
            if (f.texture == null && avatarsAsked.Add(f.Name))
                MPRequests.GetAvatar(f.Name);
        }
    }
    #endregion

    /// <summary>
    /// A tuning array without its first element, the car number.
    /// </summary>
    public int[] GetOnlyTuning(int[] tuning)
    {
        // An empty array gives an empty result; a one-element array gives no tuning.
        return tuning.Skip(1).ToArray();
    }

    /// <summary>
    /// Shows the car in a seat's place, in place of the one there.
    /// </summary>
    public void ChangeCarIco(int car, int[] tuning, Transform place)
    {
        // Destroy takes effect at the end of the frame, so the old car and the new one share the
        // place until then.
        foreach (Transform child in place)
            Destroy(child.gameObject);
        var prefab = ExtensionMethods.GetCarPrefabByID(car);
        // A car id without a prefab leaves the place empty.
        if (prefab != null)
            Instantiate(prefab).transform.SetParent(place);
    }
}
