/*
 * Keeps the client's friend lists in step with a SmartFox server extension. The public static
 * methods pack an SFSObject and send it as an extension or private-message request. Replies arrive
 * through OnExtensionResponse and OnPrivateMessage, which update the shared static lists
 * PendingRequests, AllFriends and QRInvitations and then raise the static events. Init must run
 * before any reply can be handled, because it registers both listeners on the current session. It
 * also subscribes to MPConnection.OnSfsChanged, so a replacement SmartFox object gets the same
 * listeners. Matching between replies and stored entries is mostly by Name (the "title" field)
 * rather than Id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Entities;
using Sfs2X.Core;
using Sfs2X.Requests;
using Lorvizo.Multiplayer.Managers;

namespace Lorvizo.Multiplayer.Friends
{
    /// <summary>
    /// Static class of methods for using by Friends list. See OnXXXX events. 
    /// </summary>
    public class FriendsManager
    {
        /// <summary>
        /// These codes are sent as the int "handshake" field and read back from friend_handshake
        /// replies. The reply handler has no branch for Blocked, so a Blocked reply changes no list
        /// and raises no event.
        /// </summary>
        private enum FriendHandshakeResponse : int
        { 
            Pending  = 0,
            Accepted = 1, 
            Declined = 2, 
            Blocked  = 3, 
            Deleted  = 4,  
        }
    
        public delegate void DelFriend(Friend friend);
        public delegate void DelFriendSearch(string name, List<Friend> users);
        
        /// <summary>
        /// previousPlace and currentPlace are filled from prevPlace and currPlace in the reply.
        /// cupsMy comes from cups_my and cupsFriend from cups.
        /// </summary>
        public delegate void DelFriendBeat(Friend friend, int previousPlace, int currentPlace, int cupsMy, int cupsFriend);
        public delegate void DelFriendInvitationError(Friend friend, InvitationState state);
        public delegate void DelFriendSendMessage(Friend friend, string message, int smileId = -1);
        
        public delegate void DelListOfFriendsUpdated(List<Friend> list);
        
        /// <summary>
        /// Each event starts with an empty handler, so the handler code can invoke it without a
        /// null check even when nothing has subscribed.
        /// </summary>
        public static event DelFriendSearch OnFriendSearch = delegate(string a, List<Friend> b) {};
        public static event DelFriend OnFriendAddRequest = delegate(Friend a) {};
        public static event DelFriend OnFriendAdded = delegate(Friend a) {};
        public static event DelFriend OnFriendDeleted = delegate(Friend a) {};
        public static event DelFriend OnFriendOnline = delegate(Friend a) {};
        public static event DelFriend OnFriendOffline = delegate(Friend a) {};
        public static event DelFriend OnFriendQRInvitationReceived = delegate(Friend a) {};
        public static event DelFriend OnFriendQRInvitationDecline = delegate(Friend a) {};
        public static event DelFriend OnFriendChangeName = delegate(Friend a) {};
        
        public static event DelFriendBeat OnFriendIBeat = delegate(Friend a, int b, int c, int d, int e) {};
        public static event DelFriendBeat OnFriendMeBeat = delegate(Friend a, int b, int c, int d, int e) {};
        public static event DelFriendInvitationError OnFriendQRInvitationError = delegate(Friend a, InvitationState b) {};
        
        public static event DelListOfFriendsUpdated OnPendingRequestsLoaded = delegate(List<Friend> a) {};
        public static event DelListOfFriendsUpdated OnFriendsLoaded = delegate(List<Friend> a) {};
        
        public static event DelFriendSendMessage OnMessageReceived = delegate(Friend a, string b, int c) {};
        public static event DelFriendSendMessage OnMessageDelivered = delegate(Friend a, string b, int c) {};
        
        private static FriendsManager pInstance = null;
        
        /// <summary>
        /// Guards Init against adding the listeners twice. DeInit clears it, so a later Init
        /// registers them again.
        /// </summary>
        private static bool isInited = false;
        private static FriendsManager Instance
        {
            get
            {
                if (pInstance == null)
                    pInstance = new FriendsManager();
                
                return pInstance;
            }
            set
            {
                pInstance = value;
            }
        }
        
        /// <summary>
        /// New friends request, but not accepted.
        /// </summary>
        public static readonly List<Friend> PendingRequests = new List<Friend>();
        
        /// <summary>
        /// All your friends in game. Accepted friends
        /// </summary>
        public static readonly List<Friend> AllFriends = new List<Friend>();
        /// <summary>
        /// Friends online servered states
        /// </summary>
        public static List<Friend> FriendsOnline
        {
            get
            {
                // Builds a new list on every read, so adding to or removing from the result leaves
                // AllFriends unchanged. The order follows AllFriends, which UpdateFriend keeps
                // sorted.
                return AllFriends.FindAll(f => f.State == FriendState.Online);
            }
        }
        
        /// <summary>
        /// Friends offline servered states
        /// </summary>
        public static List<Friend> FriendsOffline
        {
            get
            {
                // Friends whose State is neither Online nor Offline appear in neither this list
                // nor FriendsOnline.
                return AllFriends.FindAll(f => f.State == FriendState.Offline);
            }
        }
        
        /// <summary>
        /// QR invitations received
        /// </summary>
        public static readonly List<Friend> QRInvitations = new List<Friend>();
    
        
        /// <summary>
        /// Listeners are registered only on the first call. With autoLoad, however, every call
        /// sends both list requests again. The return value is true whenever the method finishes,
        /// because isInited is set by then.
        /// </summary>
        public static bool Init(bool autoLoad = true)
        {
            if (!isInited)
            {
                // When MPConnection swaps its SmartFox object, OnSfsChanged re-adds both listeners
                // to the new one; without this, replies on the new connection would go unhandled.
                MPConnection.OnSfsChanged += OnSfsChanged;
                MPConnection.Session.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
                MPConnection.Session.AddEventListener(SFSEvent.PRIVATE_MESSAGE, OnPrivateMessage);


                isInited = true;
            }
            
            if (autoLoad)
            {
                LoadPendingRequests();
                LoadFriendsInGame();
            }
            
            return isInited;
        }
        
        public static void DeInit()
        {
            if (isInited)
            {
                // Removal targets only the current MPConnection.Session, mirroring the
                // registration done in Init.
                MPConnection.OnSfsChanged -= OnSfsChanged;
                MPConnection.Session.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
                MPConnection.Session.RemoveEventListener(SFSEvent.PRIVATE_MESSAGE, OnPrivateMessage);

                isInited = false;
            }
        }
        
        /// <summary>
        /// Request to add new friend in game
        /// </summary>
        /// <param name="friend">Need nickname and real name</param>
        public static void FriendAdd(Friend friend)
        {
            // The target is identified by fr_title and fr_nickname. The MPUser overload below
            // identifies it by numeric id instead. The server's answer comes back as a
            // friend_handshake reply.
            ISFSObject par = new SFSObject();
            par.PutUtfString("fr_title", friend.Name);
            par.PutUtfString("fr_nickname", friend.Nickname);
            par.PutInt("handshake", (int)FriendHandshakeResponse.Pending);

            Send("friend_handshake", par);
        }

        /// <summary>
        /// Request to add new friend in game
        /// </summary>
        /// <param name="user">Need id and name</param>
        public static void FriendAdd(MPUser user)
        {
            // Sends the numeric id and nickname but no fr_title, so the server must resolve this
            // target by id.
            ISFSObject par = new SFSObject();
            par.PutInt("id", user.ID);
            par.PutUtfString("fr_nickname", user.Name);
            par.PutInt("handshake", (int)FriendHandshakeResponse.Pending);

            Send("friend_handshake", par);
        }

        /// <summary>
        /// Accept friend incomed request
        /// </summary>
        /// <param name="friend">Friend</param>
        public static void FriendRequestAccept(Friend friend)
        {
            // Accept, Decline, Block and Delete differ only in the handshake code. Each needs the
            // friend's Name and Nickname to be filled.
            ISFSObject par = new SFSObject();
            par.PutUtfString("fr_title", friend.Name);
            par.PutUtfString("fr_nickname", friend.Nickname);
            par.PutInt("handshake", (int)FriendHandshakeResponse.Accepted);

            Send("friend_handshake", par);
        }
        
        /// <summary>
        /// Decline the friend incomed request
        /// </summary>
        /// <param name="friend">Friend</param>
        public static void FriendRequestDecline(Friend friend)
        {
            ISFSObject par = new SFSObject();
            par.PutUtfString("fr_title", friend.Name);
            par.PutUtfString("fr_nickname", friend.Nickname);
            par.PutInt("handshake", (int)FriendHandshakeResponse.Declined);

            Send("friend_handshake", par);
        }
        
        /// <summary>
        /// Block friend request
        /// </summary>
        /// <param name="friend">Friend</param>
        public static void FriendRequestBlock(Friend friend)
        {
            ISFSObject par = new SFSObject();
            par.PutUtfString("fr_title", friend.Name);
            par.PutUtfString("fr_nickname", friend.Nickname);
            par.PutInt("handshake", (int)FriendHandshakeResponse.Blocked);

            Send("friend_handshake", par);
        }
        
        /// <summary>
        /// Delete friend request
        /// </summary>
        /// <param name="friend">Friend</param>
        public static void FriendRequestDelete(Friend friend)
        {
            ISFSObject par = new SFSObject();
            par.PutUtfString("fr_title", friend.Name);
            par.PutUtfString("fr_nickname", friend.Nickname);
            par.PutInt("handshake", (int)FriendHandshakeResponse.Deleted);

            Send("friend_handshake", par);
        }
        
        /// <summary>
        /// Results return as a friend_search reply. They are sorted by State and passed to
        /// OnFriendSearch together with the name echoed by the server.
        /// </summary>
        public static void FriendSearch(string name, int maxCount = 10)
        {
            ISFSObject par = new SFSObject();
            par.PutUtfString("name", name);
            par.PutInt("maxCount", maxCount);

            Send("friend_search", par);
        }
        
        /// <summary>
        /// Answered by a friend_api reply whose response field is friend_getpending; that reply
        /// replaces PendingRequests entirely.
        /// </summary>
        public static void LoadPendingRequests()
        {
            ISFSObject par = new SFSObject();
            par.PutUtfString("request", "get_pending");

            Send("friend_api", par);
        }
        
        /// <summary>
        /// Answered by a friend_api reply whose response field is friend_getall; that reply merges
        /// into AllFriends by Name and removes nothing.
        /// </summary>
        public static void LoadFriendsInGame()
        {
            ISFSObject par = new SFSObject();
            par.PutUtfString("request", "get_friends");

            Send("friend_api", par);
        }

        /// <summary>
        /// Because of params, callers can pass ids one by one or as an array. Passing none sends an
        /// empty array.
        /// </summary>
        public static void FriendsAddFacebook(string facebookID, params string[] friendsFacebookIds)
        {
            ISFSObject par = new SFSObject();
            par.PutUtfString("fb_id", facebookID);
            par.PutUtfStringArray("fb_friends_ids", friendsFacebookIds);

            Send("friend_fb_add", par);
        }

        public static void SendPrivateMessage(Friend friend, string message, int smileId)
        {
            // Sends only to a friend marked Online with a known id. Offline entries carry
            // int.MinValue (see the friend_offline case), so messages to them are logged and
            // dropped.
            if (friend.State == FriendState.Online && friend.Id != int.MinValue)
            {
                var data = new SFSObject();
                // The sender and receiver titles travel in the data object so OnPrivateMessage can
                // match both ends against Friend.Name. smileId travels with them.
                data.PutUtfString("sender_title", MPConnection.Session.MySelf.Name);
                data.PutUtfString("receiver_title", friend.Name);
                data.PutInt("smileId", smileId);

                // The server addresses the message by friend.Id. The copy that comes back to this
                // client with sender.IsItMe is reported as delivered in OnPrivateMessage.
                MPConnection.Session.Send(new PrivateMessageRequest(message, friend.Id, data));
            }
            else
            {
                Debug.LogError("Error sending message to " + friend.ToString() + ".\nPlayer Is Offline?");
            }
        }
        
        /// <summary>
        /// Sent to the zone with with_friends set to true. The switch in OnExtensionResponse has no
        /// qr_join case, so no event here follows a reply to it.
        /// </summary>
        public static void QRCreateRoom(int carPower, int carPowerRadius, int level_id, int[] tuning, int maxPlayers = 4)
        {
            var par = new SFSObject();
            par.PutInt("carPower", carPower);
            par.PutInt("carPowerRadius", carPowerRadius);
            par.PutInt("level_id", level_id);
            par.PutIntArray("tuning", tuning);
            par.PutInt("maxPlayers", maxPlayers);
            par.PutBool("with_friends", true);
            
            Send("qr_join", par);
        }
        
        /// <summary>
        /// Request codes 0, 1 and 2 on friend_qr mean invite, accept and decline. The same numbers
        /// select the branches of the friend_qr reply case.
        /// </summary>
        public static void QRInvitationSend(Friend friend)
        {
            ISFSObject par = new SFSObject();
            par.PutInt("friend_id", friend.Id);
            par.PutInt("request", 0);
            Send("friend_qr", par);
        }

        /// <summary>
        /// Kick user from lobby
        /// </summary>
        /// <param name="userID">User ID.</param>
        public static void QRKickUser(int userID)
        {
            // Kicking and starting the lobby timer use a string request and go to LastJoinedRoom,
            // so the caller must already be in the lobby room.
            ISFSObject par = new SFSObject();
            par.PutUtfString("request", "kick_user");
            par.PutInt("userID", userID);
            Send("friend_qr", par, true);
        }

        /// <summary>
        /// Accept invitation to join to some room. Callback OnFriendQRInvitationError will be invoked if somethink wrong
        /// </summary>
        /// <param name="friend"></param>
        public static void QRInvitationAccept(Friend friend)
        {
            // The accept is sent only if an invitation from this id was stored locally. RemoveAll
            // also drops duplicate invitations from the same friend, so a second accept sends
            // nothing.
            var n = QRInvitations.RemoveAll(fr => fr.Id == friend.Id);
            if (n > 0)
            {
                ISFSObject par = new SFSObject();
                par.PutInt("friend_id", friend.Id);
                par.PutInt("request", 1);
                Send("friend_qr", par);
            }
        }

        /// <summary>
        /// Decline invitation to join to some room. Friend will be notified.
        /// </summary>
        /// <param name="friend">Friend</param>
        public static void QRInvitationDecline(Friend friend)
        {
            // Mirrors QRInvitationAccept: nothing is sent unless a stored invitation from this id
            // was removed.
            var n = QRInvitations.RemoveAll(fr => fr.Id == friend.Id);
            if (n > 0)
            {
                ISFSObject par = new SFSObject();
                par.PutInt("friend_id", friend.Id);
                par.PutInt("request", 2);
                Send("friend_qr", par);
            }
        }
        
        public static void QRStartLobbyTimer()
        {
            ISFSObject par = new SFSObject();
            par.PutUtfString("request", "start_lobby_timer");
            
            Send("friend_qr", par, true);
        }
        
        private static void OnSfsChanged(SmartFox sfs)
        {
            // Only adds listeners to the new object; listeners on the previous SmartFox object are
            // left as they were.
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
            sfs.AddEventListener(SFSEvent.PRIVATE_MESSAGE, OnPrivateMessage);
        }
        
        /// <summary>
        /// With toRoom, the request is handled by the extension of the last joined room; otherwise
        /// it goes to the zone-level extension.
        /// </summary>
        private static void Send(string extCmd, ISFSObject parameters, bool toRoom = false)
        {
            if (toRoom)
            {
                MPConnection.Session.Send(new ExtensionRequest(extCmd, parameters, MPConnection.Session.LastJoinedRoom));
            }
            else
            {
                MPConnection.Session.Send(new ExtensionRequest(extCmd, parameters));
            }
        }
        
        private static void UpdateFriend(Friend friend)
        {
            // Entries are matched by Name because offline updates carry int.MinValue instead of an
            // id. For example, an online reply for a friend replaces that friend's offline entry
            // rather than adding a second one.
            int index = AllFriends.FindIndex(f => f.Name == friend.Name);
            
            if (index < 0)
            {
                AllFriends.Add(friend);  
            }
            else
            {
                // The stored object is replaced, not updated. References held elsewhere keep the
                // old data, and texture or avatarID set on the old object are lost.
                AllFriends[index] = friend;
            }
            
            // Uses Friend.CompareTo, so higher State values come first. List.Sort is not stable,
            // so friends with equal State may change their relative order.
            AllFriends.Sort();
        }
        
        private static void OnExtensionResponse (BaseEvent e)
        {
            ISFSObject response = (ISFSObject)e.Params["params"];

            // An error reply is logged and handling stops, so no list changes and no event fires
            // for it.
            if (response.ContainsKey("error"))
            {
                Debug.Log(response.GetUtfString("error"));
                
                if (response.ContainsKey("errorRequest"))
                    Debug.Log(response.GetUtfString("errorRequest"));

                return;
            }
            
            string responseCmd = (string)e.Params["cmd"];

            switch (responseCmd)
			{
                case "friend_search":
                {
                    string name = response.GetUtfString("name");
                    ISFSArray sfsArray = response.GetSFSArray("users");
                    
                    List<Friend> list = new List<Friend> ();

                    for (int i = 0; i < sfsArray.Count; i++)
                    {
                        var user = sfsArray.GetElementAt(i) as ISFSObject;
                        
                        var n = user.GetUtfString("nickname");
                        var rn = user.GetUtfString("title");
                        var pushID = user.GetUtfString("push_id");
                        var st = (FriendState)user.GetInt("state");
                        var id = user.GetInt("id");
                        var rank = user.GetInt("rank");
                        
                        list.Add(new Friend(n, rn, pushID, st, id, rank));
                    }
                    
                    // Results are sorted with Friend.CompareTo before subscribers see them.
                    list.Sort();
                    
                    OnFriendSearch(name, list);
                    
                    break;
                }

                case "friend_handshake":
                {
                    FriendHandshakeResponse handshake = (FriendHandshakeResponse)response.GetInt("handshake");
                    var n = response.GetUtfString("nickname");
                    var rn = response.GetUtfString("title");
                    var pushID = response.GetUtfString("push_id");
                    var id = response.GetInt("id");
                    var rank = response.GetInt("rank");
                    // The state is derived from the id rather than read. An id of int.MinValue
                    // gives Offline; any other value, such as 42, gives Online.
                    Friend friend = new Friend(n, rn, pushID, id > int.MinValue ? FriendState.Online : FriendState.Offline, id, rank);

                    if (handshake == FriendHandshakeResponse.Pending)
                    {
                        // No duplicate check is made, so two Pending replies for the same Name
                        // leave two entries until an Accepted, Declined or Deleted reply removes
                        // them all.
                        PendingRequests.Add(friend);
                        OnFriendAddRequest(friend);
                    }
                    else
                    if (handshake == FriendHandshakeResponse.Accepted)
                    {
                        // The friend is added to or replaced in AllFriends first; then every
                        // pending request with that Name is dropped.
                        UpdateFriend(friend);
                        PendingRequests.RemoveAll(fr => fr.Name == friend.Name);
                        
                        OnFriendAdded(friend);
                    }
                    else
                    if (handshake == FriendHandshakeResponse.Declined)
                    {
                        // A decline clears the name from both lists but, unlike Deleted below,
                        // raises no event.
                        AllFriends.RemoveAll(fr => fr.Name == friend.Name);
                        PendingRequests.RemoveAll(fr => fr.Name == friend.Name);
                    }
                    else
                    if (handshake == FriendHandshakeResponse.Deleted)
                    {
                        AllFriends.RemoveAll(fr => fr.Name == friend.Name);
                        PendingRequests.RemoveAll(fr => fr.Name == friend.Name);
                        
                        OnFriendDeleted(friend);
                    }
                }
                break;

                case "friend_api":
                {
                    // The response field picks which list the "friends" array fills.
                    var a = response.GetUtfString("response");

                    if (a.Equals("friend_getall"))
                    {
                        ISFSArray list = response.GetSFSArray("friends");

                        for (int i = 0; i < list.Size(); i++)
                        {
                            ISFSObject user = list.GetElementAt(i) as ISFSObject;
                            
                            var n = user.GetUtfString("nickname");
                            var rn = user.GetUtfString("title");
                            var pushID = user.GetUtfString("push_id");
                            var st = (FriendState)user.GetInt("state");
                            var id = user.GetInt("id");
                            var rank = user.GetInt("rank");
                            Friend friend = new Friend(n, rn, pushID, st, id, rank);
                            
                            // Merges each entry by Name. Friends missing from this reply stay in
                            // AllFriends.
                            UpdateFriend(friend);
                        }

                        // Subscribers receive the live AllFriends list, not a copy, so later
                        // updates show through it.
                        OnFriendsLoaded(AllFriends);
                    }
                    else
                    if (a.Equals("friend_getpending"))
                    {
                        // Cleared first so that the reply fully replaces the pending list. The
                        // live list is then passed to subscribers.
                        PendingRequests.Clear();

                        ISFSArray list = response.GetSFSArray("friends");

                        for (int i = 0; i < list.Size(); i++)
                        {
                            ISFSObject user = list.GetElementAt(i) as ISFSObject;
                            
                            var n = user.GetUtfString("nickname");
                            var rn = user.GetUtfString("title");
                            var pushID = user.GetUtfString("push_id");
                            var st = (FriendState)user.GetInt("state");
                            var id = user.GetInt("id");
                            var rank = user.GetInt("rank");
                            Friend friend = new Friend(n, rn, pushID, st, id, rank);

                            PendingRequests.Add(friend);
                        }
                        
                        OnPendingRequestsLoaded(PendingRequests);
                    }
                }
                break;

                case "friend_offline":
                {
                    var n = response.GetUtfString("nickname");
                    var rn = response.GetUtfString("title");
                    var pushID = response.GetUtfString("push_id");
                    var rank = response.GetInt("rank");
                    // An offline reply carries no id, so the entry gets int.MinValue.
                    // SendPrivateMessage refuses this friend until a friend_online reply supplies
                    // an id.
                    Friend user = new Friend(n, rn, pushID, FriendState.Offline, int.MinValue, rank);
                    
                    UpdateFriend(user);
                    
                    OnFriendOffline(user);
                }
                break;

                case "friend_online":
                {
                    var n = response.GetUtfString("nickname");
                    var rn = response.GetUtfString("title");
                    var pushID = response.GetUtfString("push_id");
                    var id = response.GetInt("id");
                    var rank = response.GetInt("rank");
                    // Replaces the entry with the same Name, restoring an id for an entry that an
                    // earlier offline reply had set to int.MinValue.
                    Friend user = new Friend(n, rn, pushID, FriendState.Online, id, rank);
                    
                    UpdateFriend(user);
                    
                    OnFriendOnline(user);
                }
                break;

                case "friend_changename":
                {
                    var n = response.GetUtfString("nickname");
                    var rn = response.GetUtfString("title");
                    var id = response.GetInt("id");

                    // Both Name and Id must match, so an offline entry, whose Id is int.MinValue,
                    // is skipped unless the reply also carries int.MinValue.
                    var f = AllFriends.Find(fr => (fr.Name == rn && fr.Id == id));
                    
                    if (f != null)
                    {
                        // The nickname is changed in place, unlike UpdateFriend's replacement, so
                        // existing references see the new value.
                        f.Nickname = n;
                        OnFriendChangeName(f);
                    }
                }
                break;

                case "friend_qr":
                {
                    int request = response.GetInt("request");
                    
                    if (request == 0)    // incomming invitation
                    {
                        var friendID = response.GetInt("friend_id");
                        // Invitations from ids not in AllFriends are ignored. Repeated invitations
                        // from the same friend add repeated entries, which accept or decline
                        // remove together.
                        var friend = AllFriends.Find(fr => fr.Id == friendID);
                        
                        if (friend != null)
                        {
                            QRInvitations.Add(friend);
                            OnFriendQRInvitationReceived(friend);
                        }
                        
                        break;
                    }

                    if (request == 1)    // incomming error on accepting invitation
                    {
                        int state = response.GetInt("state");
                        int friendID = response.GetInt("friend_id");
                        
                        // friend can be null when the sender is not in AllFriends; subscribers must
                        // handle a null friend.
                        Friend friend = AllFriends.Find(fr => fr.Id == friendID);
                        
                        OnFriendQRInvitationError(friend, (InvitationState)state);
                        
                        break;
                    }
                    
                    if (request == 2)   // incomming response on decline
                    {
                        int friendID = response.GetInt("friend_id");
                        
                        Friend friend = AllFriends.Find(fr => fr.Id == friendID);
                        
                        if (friend != null)
                        {
                            // Clears every stored invitation from that friend before subscribers
                            // hear of the decline.
                            QRInvitations.RemoveAll(fr => fr.Id == friend.Id);
                            OnFriendQRInvitationDecline(friend);
                        }

                        break;
                    }
                }
                // Request values other than 0, 1 and 2 fall through to here and are ignored.
                break;
                
                case "friend_i_beat":
                {
                    // Both Name and Nickname must match. If no entry matches, for example because
                    // a stored nickname is out of date, the event is skipped.
                    var f = AllFriends.Find(fr => fr.Name == response.GetUtfString("title") && fr.Nickname == response.GetUtfString("nickname"));
                    
                    // The arguments map prevPlace, currPlace, cups_my and cups onto previousPlace,
                    // currentPlace, cupsMy and cupsFriend.
                    if (f != null)
                        OnFriendIBeat(f, response.GetInt("prevPlace"), response.GetInt("currPlace"), response.GetInt("cups_my"), response.GetInt("cups"));
                }
                break;
                
                case "friend_me_beat":
                {
                    var f = AllFriends.Find(fr => fr.Name == response.GetUtfString("title") && fr.Nickname == response.GetUtfString("nickname"));
                    
                    if (f != null)
                        OnFriendMeBeat(f, response.GetInt("prevPlace"), response.GetInt("currPlace"), response.GetInt("cups_my"), response.GetInt("cups"));
                }
                break;

				default:
				break;
			}
        }

        private static void OnPrivateMessage(BaseEvent ev)
        {
            var sender = (User)ev.Params["sender"];
            
            var msg = (string)ev.Params["message"];
                
            var data = (ISFSObject)ev.Params["data"];

            // smileId is read from the data object that SendPrivateMessage attaches.
            int smileId = data.GetInt("smileId");

            // IsItMe marks the copy of this client's own message. That copy is matched to a friend
            // through the receiver_title stored in its data.
            if (sender.IsItMe)
            {
                var receiver_name = data.GetUtfString("receiver_title");

                var f = AllFriends.Find(fr => fr.Name == receiver_name);

                // f is null when no entry in AllFriends has that Name, and the event is raised
                // with the null anyway.
                OnMessageDelivered(f, msg, smileId);
            }
            else
            {
                var sender_title = sender.Name;

                // The sender's user Name is compared with Friend.Name, the same value
                // SendPrivateMessage writes as sender_title. The event may also receive a null
                // friend.
                var f = AllFriends.Find(fr => fr.Name == sender_title);
                OnMessageReceived(f, msg, smileId);
            }
        }
    }
}
