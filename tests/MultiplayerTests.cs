/*
 * Integration tests for the multiplayer client, run against an in-process GameServer that records
 * the requests the client sends and can push replies, messages and room joins back to it. Each
 * test calls Connect first, then either drives MPRequests, FriendsManager or a chat component and
 * inspects what the server recorded, or has the server reply and checks the events and parsed
 * values the client raised. Obj and Arr build the reply payloads, Last reads the parameters of the
 * most recent request for a command, and Frames or Engine.RunFrame advance time for components
 * that wait on rooms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Lorvizo.Multiplayer.Friends;
using Lorvizo.Multiplayer.Managers;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Server;
using Sfs2X.Util;
using UnityEngine;
using Xunit;

public class MultiplayerTests : EngineTest
{
    /// <summary>
    /// Encodes a blank texture of the given size to PNG and widens each byte to a short, the form
    /// in which avatar images travel in "arr_0" fields.
    /// </summary>
    static short[] Png(int width, int height)
    {
        return new Texture2D(width, height).EncodeToPNG().Select(b => (short)b).ToArray();
    }

    [Fact]
    public void RequestsSendTheirCommandsAndParameters()
    {
        var sfs = Connect();
        // The name is 29 characters, but only the first 20 ("Жук" plus seventeen Latin letters)
        // are expected. They are sent as UTF-8 bytes widened to shorts, so each Cyrillic letter
        // takes two entries, and everything goes in one "arr_0" field.
        MPRequests.SetUserName("ЖукabcdefghijklmnopqrstuvwxyzXYZ");
        var p = Last("set_username");
        Assert.Equal(Encoding.UTF8.GetBytes("Жукabcdefghijklmnopq").Select(b => (short)b), p.GetShortArray("arr_0"));
        Assert.Equal((int)SFSDataType.SHORT_ARRAY, p.GetData("arr_0").Type);
        Assert.False(p.ContainsKey("arr_1"));

        // A 32771-character string is split into pieces of at most 32767 characters under numbered
        // keys: "str_0" gets the first 32767 and "str_1" gets "tail", with no third key.
        MPRequests.SetProgress(new string('x', 32767) + "tail");
        p = Last("set_progress");
        Assert.Equal(32767, p.GetUtfString("str_0").Length);
        Assert.Equal("tail", p.GetUtfString("str_1"));
        Assert.False(p.ContainsKey("str_2"));

        MPRequests.SetPassword("old", "new");
        // Only the new password is checked, and it is sent as the lowercase hex MD5 of its UTF-8
        // bytes.
        Assert.Equal(Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("new"))).ToLower(), Last("set_password").GetUtfString("new_password"));

        // The "rs" flag is expected false for UPDATE and ALTER statements and true for the SELECT,
        // and "prot" carries the connected user's own id.
        MPRequests.ExecuteSQL("UPDATE users SET cups = 1");
        Assert.False(Last("exec_sql").GetBool("rs"));
        MPRequests.ExecuteSQL("alter table users");
        Assert.False(Last("exec_sql").GetBool("rs"));
        MPRequests.ExecuteSQL("select * from users");
        Assert.True(Last("exec_sql").GetBool("rs"));
        Assert.Equal(sfs.MySelf.Id, Last("exec_sql").GetInt("prot"));

        // A Check request sends only its type name, while Create also sends the unlock time as a
        // long (3600 here).
        MPRequests.CheastRequest(MPCheastRequestType.Check);
        Assert.Equal("Check", Last("cheast_request").GetUtfString("request_type"));
        Assert.False(Last("cheast_request").ContainsKey("seconds_to_unlock"));
        MPRequests.CheastRequest(MPCheastRequestType.Create, 2, 3600);
        Assert.Equal(3600, Last("cheast_request").GetLong("seconds_to_unlock"));

        // Room-bound commands such as qr_change_car are sent to the joined room, but
        // get_statistics is sent without a room even while one is joined.
        var room = GameServer.JoinRoom("Lobby");
        MPRequests.QRLobbyChangeCar(new[] { 3, 1, 2 });
        var request = GameServer.Requests.OfType<ExtensionRequest>().Last();
        Assert.Equal("qr_change_car", request.Command);
        Assert.Same(room, request.Room);
        MPRequests.GetStatistics();
        Assert.Null(GameServer.Requests.OfType<ExtensionRequest>().Last().Room);
    }

    [Fact]
    public void RepliesRaiseTheirEventsWithParsedValues()
    {
        Connect();
        var users = new List<MPLeaderUser>();
        MPRequests.OnLeaderboardReceived += (type, list) => users = list;
        // The three entries cover the three avatar sources: "local" with an id, "self" with PNG
        // data in "arr_0", and "fb" with a Facebook id. The last entry has no "place", and the
        // test expects long.MaxValue for it.
        GameServer.Reply("get_leaderboard", Obj("type", 1, "users", Arr(
            Obj("source", "local", "local_id", 3, "nickname", "a", "rank", 4, "cups", 5, "cars", 6, "crowns", 7, "country", "NL", "isPlayer", false, "place", 1L),
            Obj("source", "self", "arr_0", Png(3, 2), "nickname", "b", "isPlayer", true, "place", 2L),
            Obj("source", "fb", "fb_id", "fb1", "nickname", "c"))));
        Assert.Equal(new[] { AvatarType.local, AvatarType.self, AvatarType.facebook }, users.Select(u => u.avatar_type));
        Assert.Equal(new[] { 1L, 2L, long.MaxValue }, users.Select(u => u.place));
        Assert.Equal(3, users[0].avatar_local_id);
        Assert.Equal(7, users[0].Crowns);
        Assert.Equal(3, users[1].avatar_texture.width);
        Assert.Equal("fb1", users[2].avatar_facebookID);

        // The king_get and king_update replies go through the same leaderboard-user parsing but
        // raise separate events.
        MPLeaderUser king = null, updated = null;
        MPRequests.OnKingReceived += k => king = k;
        MPRequests.OnKingUpdated += k => updated = k;
        GameServer.Reply("king_get", Obj("source", "fb", "fb_id", "fb2", "nickname", "King", "crowns", 9));
        GameServer.Reply("king_update", Obj("source", "local", "local_id", 2, "nickname", "Next"));
        Assert.Equal("fb2", king.avatar_facebookID);
        Assert.Equal(9, king.Crowns);
        Assert.Equal("Next", updated.name);

        var avatars = new List<string>();
        MPRequests.OnAvatarReceivedLocal += (id, local) => avatars.Add(id + " local " + local);
        MPRequests.OnAvatarReceivedSelf += (id, tex) => avatars.Add(id + " texture " + tex.width);
        MPRequests.OnAvatarReceivedByName += (name, local, tex) => avatars.Add(name + " " + local + " " + (tex == null ? "none" : tex.width.ToString()));
        // An id of int.MinValue switches get_avatar to the by-name event keyed by "title". Source
        // 1 is a local avatar id and source 2 is PNG data. On the by-name path, a local avatar
        // comes with a null texture and a texture avatar comes with local id -1, giving "bob 2
        // none" and "ann -1 2".
        GameServer.Reply("get_avatar", Obj("id", 5, "source", 1, "local_id", 7));
        GameServer.Reply("get_avatar", Obj("id", 5, "source", 2, "arr_0", Png(4, 4)));
        GameServer.Reply("get_avatar", Obj("id", int.MinValue, "source", 1, "title", "bob", "local_id", 2));
        GameServer.Reply("get_avatar", Obj("id", int.MinValue, "source", 2, "title", "ann", "arr_0", Png(2, 2)));
        Assert.Equal(new[] { "5 local 7", "5 texture 4", "bob 2 none", "ann -1 2" }, avatars);

        string progress = null;
        byte[] bytes = null;
        MPRequests.OnProgressReceived += (text, data) => { progress = text; bytes = data; };
        // "str_0" and "str_1" are joined into "abcd". "str_3" is left out because "str_2" is
        // missing, and the "bytes" array is passed through unchanged.
        var saved = Obj("str_0", "ab", "str_1", "cd", "str_3", "lost");
        saved.PutByteArray("bytes", new ByteArray(new byte[] { 1, 2 }));
        GameServer.Reply("get_progress", saved);
        Assert.Equal("abcd", progress);
        Assert.Equal(new byte[] { 1, 2 }, bytes);

        MPCheast[] chests = null;
        MPRequests.OnCheastResponse += (type, list) => { if (type == MPCheastRequestType.Collect) chests = list; };
        // Each entry in "success" becomes one chest. Fields an entry omits keep their defaults, so
        // the first chest is not collected and the second has no unlock time.
        GameServer.Reply("cheast_request", Obj("request_type", "Collect", "success", Arr(Obj("cheast_id", 1, "seconds_to_unlock", 60L), Obj("cheast_id", 2, "isCollected", true, "error", "late"))));
        Assert.Equal(60, chests[0].seconds_to_unlock);
        Assert.True(chests[1].isCollected);
        Assert.Equal("late", chests[1].error);

        MPStatistics stats = null;
        MPRequests.OnStatisticsReceived += s => stats = s;
        GameServer.Reply("get_stat", Obj("crowns", 3, "cups", 40, "was_king", 1));
        Assert.Equal(40, stats.cups);

        // A merge conflict reassembles the saved data from its "str_n" pieces, so "{a" and "}"
        // become "{a}".
        List<MPAccountMerge> duplicates = null;
        MPRequests.OnFacebookIDConflict += d => duplicates = d;
        GameServer.Reply("set_facebook_conflict", Obj("duplicates", Arr(Obj("title", "t9", "nickname", "Old", "str_0", "{a", "str_1", "}"))));
        Assert.Equal("{a}", duplicates.Single().savedData);
        Assert.Equal("Old", duplicates[0].nickname);

        var race = new List<string>();
        MPRequests.OnQRLobbyStartsIn += s => race.Add("lobby " + s);
        MPRequests.OnQRLobbyTimerStopped += () => race.Add("stop");
        MPRequests.OnQRLobbyLoadRace += l => race.Add("level " + l);
        MPRequests.OnQRStartCounter += s => race.Add("count " + s);
        MPRequests.OnQRStart += () => race.Add("go");
        MPRequests.OnQRUserChangeCar += (id, t) => race.Add(id + " car " + t[0]);
        MPRequests.OnQRUserFinish += (id, ms) => race.Add(id + " finish " + ms);
        MPRequests.OnQRAiFinish += id => race.Add("ai " + id);
        MPRequests.OnQRFinishTimer += s => race.Add("finish in " + s);
        MPRequests.OnQRFinishEndRace += () => race.Add("end");
        // The replies are sent in race order, and the expected list shows that each command raises
        // exactly its own event with the parsed seconds, level, tuning, user id or milliseconds.
        GameServer.Reply("qr_lobby_timer", Obj("seconds", 10));
        GameServer.Reply("lobby_timer_stop", Obj());
        GameServer.Reply("qr_lobby_start", Obj("level_id", 4));
        GameServer.Reply("qr_race_timer", Obj("seconds", 3));
        GameServer.Reply("qr_race_start", Obj());
        GameServer.Reply("qr_change_car", Obj("user_id", 8, "tuning", new[] { 2, 0 }));
        GameServer.Reply("qr_user_finish", Obj("user_id", 8, "milliseconds", 1500.5));
        GameServer.Reply("qr_ai_finish", Obj("ai_id", 1));
        GameServer.Reply("qr_finish_timer", Obj("seconds", 20));
        GameServer.Reply("qr_finish_end", Obj());
        Assert.Equal(new[] { "lobby 10", "stop", "level 4", "count 3", "go", "8 car 2", "8 finish 1500.5", "ai 1", "finish in 20", "end" }, race);

        // A reply that carries "error" raises no statistics event, so the cups from the earlier
        // reply (40) are still what the handler last saw.
        GameServer.Reply("get_stat", Obj("error", "not logged in", "crowns", 1));
        Assert.Equal(40, stats.cups);
    }

    /// <summary>
    /// Builds a friend record as the server sends it. State 1 means online, and the other fields
    /// are fixed so that tests vary only title, id and online state.
    /// </summary>
    static ISFSObject User(string title, int id, bool online, string nickname = "nick")
    {
        return Obj("title", title, "nickname", nickname, "id", id, "state", online ? 1 : 0, "rank", 2, "push_id", "p");
    }

    [Fact]
    public void FriendsFollowTheServersReplies()
    {
        Connect();
        List<Friend> found = null;
        FriendsManager.OnFriendSearch += (name, list) => found = list;
        // Search results are expected with online users first, which is why "b", the only online
        // one, comes back at index 0.
        GameServer.Reply("friend_search", Obj("name", "jo", "users", Arr(User("a", 1, false), User("b", 2, true), User("c", 3, false))));
        Assert.Equal("b", found[0].Name);
        Assert.Equal(FriendState.Online, found[0].State);

        var events = new List<string>();
        FriendsManager.OnFriendAddRequest += f => events.Add("request " + f.Name);
        FriendsManager.OnFriendAdded += f => events.Add("added " + f.Name);
        FriendsManager.OnFriendDeleted += f => events.Add("deleted " + f.Name);
        FriendsManager.OnFriendOnline += f => events.Add("online " + f.Name);
        FriendsManager.OnFriendOffline += f => events.Add("offline " + f.Name);
        FriendsManager.OnFriendChangeName += f => events.Add("renamed " + f.Nickname);
        FriendsManager.OnFriendIBeat += (f, prev, curr, my, theirs) => events.Add("I beat " + f.Name + " " + curr);
        FriendsManager.OnFriendMeBeat += (f, prev, curr, my, theirs) => events.Add(f.Name + " beat me " + theirs);

        // Handshake codes as the test drives them: 0 adds a pending request, 1 accepts it into the
        // friend list, 2 drops a pending request without any of the subscribed events, and 4
        // deletes a friend. A request with id int.MinValue is treated as offline.
        GameServer.Reply("friend_handshake", Obj("handshake", 0, "title", "t1", "nickname", "Tom", "id", 10));
        Assert.Single(FriendsManager.PendingRequests);
        GameServer.Reply("friend_handshake", Obj("handshake", 1, "title", "t1", "nickname", "Tom", "id", 10));
        Assert.Empty(FriendsManager.PendingRequests);
        Assert.Equal("t1", FriendsManager.AllFriends.Single().Name);
        GameServer.Reply("friend_handshake", Obj("handshake", 0, "title", "t2", "id", int.MinValue));
        Assert.Equal(FriendState.Offline, FriendsManager.PendingRequests.Single().State);
        GameServer.Reply("friend_handshake", Obj("handshake", 2, "title", "t2"));
        Assert.Empty(FriendsManager.PendingRequests);
        GameServer.Reply("friend_handshake", Obj("handshake", 4, "title", "t1"));
        Assert.Empty(FriendsManager.AllFriends);

        // friend_getall replaces the friend list and puts online friends ("y") before offline ones
        // ("x"). friend_getpending replaces the pending list the same way.
        GameServer.Reply("friend_api", Obj("response", "friend_getall", "friends", Arr(User("x", 5, false), User("y", 6, true))));
        Assert.Equal(new[] { "y", "x" }, FriendsManager.AllFriends.Select(f => f.Name));
        GameServer.Reply("friend_api", Obj("response", "friend_getpending", "friends", Arr(User("p", 7, true))));
        Assert.Equal("p", FriendsManager.PendingRequests.Single().Name);

        // Coming online stores the new user id (15), and going offline resets the id to
        // int.MinValue.
        GameServer.Reply("friend_online", Obj("title", "x", "nickname", "Xavier", "id", 15));
        Assert.Equal(15, FriendsManager.AllFriends.Single(f => f.Name == "x").Id);
        GameServer.Reply("friend_offline", Obj("title", "y", "nickname", "nick"));
        Assert.Equal(int.MinValue, FriendsManager.AllFriends.Single(f => f.Name == "y").Id);
        GameServer.Reply("friend_changename", Obj("title", "x", "nickname", "Xav", "id", 15));
        // Only the first friend_me_beat reply is expected to raise an event. The expected list
        // ends with "x beat me 30", and the second reply with 31 cups adds nothing.
        GameServer.Reply("friend_i_beat", Obj("title", "y", "nickname", "nick", "currPlace", 2));
        GameServer.Reply("friend_me_beat", Obj("title", "x", "nickname", "Xav", "cups", 30));
        GameServer.Reply("friend_me_beat", Obj("title", "x", "nickname", "Xavier", "cups", 31));
        Assert.Equal(new[] { "request t1", "added t1", "request t2", "deleted t1", "online x", "offline y", "renamed Xav", "I beat y 2", "x beat me 30" }, events);
    }

    [Fact]
    public void PrivateMessagesGoToOnlineFriendsAndComeBack()
    {
        var sfs = Connect();
        // "off" has id int.MinValue and offline state. Sending to it records no request at all.
        GameServer.Reply("friend_api", Obj("response", "friend_getall", "friends", Arr(User("on", 5, true), User("off", int.MinValue, false))));
        var online = FriendsManager.AllFriends[0];
        FriendsManager.SendPrivateMessage(FriendsManager.AllFriends[1], "hi", 1);
        Assert.Empty(GameServer.Requests);
        FriendsManager.SendPrivateMessage(online, "hi", 4);
        // The message goes to the friend's user id. Its parameters carry both titles and the smile
        // id, so the same object can be echoed back later.
        var sent = (PrivateMessageRequest)GameServer.Requests.Single();
        Assert.Equal(5, sent.RecipientId);
        Assert.Equal(sfs.MySelf.Name, sent.Parameters.GetUtfString("sender_title"));
        Assert.Equal("on", sent.Parameters.GetUtfString("receiver_title"));
        Assert.Equal(4, sent.Parameters.GetInt("smileId"));

        var got = new List<string>();
        FriendsManager.OnMessageReceived += (f, m, s) => got.Add("from " + f.Name + " " + m + " " + s);
        FriendsManager.OnMessageDelivered += (f, m, s) => got.Add("to " + f.Name + " " + m + " " + s);
        // A message from a friend raises OnMessageReceived. The server echo of our own message
        // raises OnMessageDelivered, and the friend is found through the receiver title.
        GameServer.PrivateMessage(new User(5, "on"), "yo", Obj("smileId", 2));
        GameServer.PrivateMessage(sfs.MySelf, "hi", sent.Parameters);
        Assert.Equal(new[] { "from on yo 2", "to on hi 4" }, got);
    }

    [Fact]
    public void RaceInvitationsAreSentAnsweredAndReported()
    {
        Connect();
        GameServer.Reply("friend_api", Obj("response", "friend_getall", "friends", Arr(User("a", 5, true))));
        var friend = FriendsManager.AllFriends[0];
        // Invitation requests are numbered 0 for send, 1 for accept and 2 for decline, and carry
        // the friend's user id. Accepting or declining with no invitation pending sends nothing,
        // so only the first friend_qr request is recorded.
        FriendsManager.QRInvitationSend(friend);
        Assert.Equal(0, Last("friend_qr").GetInt("request"));
        Assert.Equal(5, Last("friend_qr").GetInt("friend_id"));
        FriendsManager.QRInvitationAccept(friend);
        FriendsManager.QRInvitationDecline(friend);
        Assert.Single(GameServer.Sent("friend_qr"));

        var events = new List<string>();
        FriendsManager.OnFriendQRInvitationReceived += f => events.Add("invited by " + f.Name);
        FriendsManager.OnFriendQRInvitationError += (f, s) => events.Add("error " + s);
        FriendsManager.OnFriendQRInvitationDecline += f => events.Add("declined by " + f.Name);
        // An invitation from id 99, which is not in the friend list, raises nothing. Only the one
        // from friend 5 is stored.
        GameServer.Reply("friend_qr", Obj("request", 0, "friend_id", 99));
        GameServer.Reply("friend_qr", Obj("request", 0, "friend_id", 5));
        Assert.Single(FriendsManager.QRInvitations);
        FriendsManager.QRInvitationAccept(friend);
        Assert.Equal(1, Last("friend_qr").GetInt("request"));
        Assert.Empty(FriendsManager.QRInvitations);
        GameServer.Reply("friend_qr", Obj("request", 0, "friend_id", 5));
        FriendsManager.QRInvitationDecline(friend);
        Assert.Equal(2, Last("friend_qr").GetInt("request"));
        // A reply with request 1 and state 1 is reported as the "Kicked" error, and request 2 as a
        // decline.
        GameServer.Reply("friend_qr", Obj("request", 1, "friend_id", 5, "state", 1));
        GameServer.Reply("friend_qr", Obj("request", 2, "friend_id", 5));
        Assert.Equal(new[] { "invited by a", "invited by a", "error Kicked", "declined by a" }, events);

        // Once in the QR room, kicks and the lobby timer go out as friend_qr requests with a
        // string "request" value. The timer request is bound to that room, and creating a room
        // with friends sets "with_friends" on qr_join.
        var room = GameServer.JoinRoom("QR");
        FriendsManager.QRKickUser(8);
        Assert.Equal("kick_user", Last("friend_qr").GetUtfString("request"));
        Assert.Equal(8, Last("friend_qr").GetInt("userID"));
        FriendsManager.QRStartLobbyTimer();
        var timer = GameServer.Requests.OfType<ExtensionRequest>().Last();
        Assert.Equal("start_lobby_timer", timer.Parameters.GetUtfString("request"));
        Assert.Same(room, timer.Room);
        FriendsManager.QRCreateRoom(100, 10, 3, new[] { 1, 2 });
        Assert.True(Last("qr_join").GetBool("with_friends"));
    }

    /// <summary>
    /// Records each chat callback as "isMe userId smileId" so that the test can compare them
    /// against an expected list.
    /// </summary>
    class ChatProbe : ChatLogic
    {
        public readonly List<string> Received = new List<string>();
        public override void OnUserMessageReceived(bool isMe, int userId, string message, int smileId)
        {
            Received.Add(isMe + " " + userId + " " + smileId);
        }
    }

    [Fact]
    public void RoomChatSubscribesOnceARoomIsJoined()
    {
        var sfs = Connect();
        // One frame without a joined room is not enough for the chat to send, so pressing a smile
        // then records no request.
        var chat = Make<ChatProbe>("Chat");
        Frames(1);
        chat.pressSmile(1);
        Assert.Empty(GameServer.Requests);
        GameServer.JoinRoom("Lobby");
        Engine.RunFrame(0.1f);
        chat.pressSmile(3);
        var sent = (PublicMessageRequest)GameServer.Requests.Single();
        Assert.Equal(3, sent.Parameters.GetInt("smileId"));
        Assert.Same(sfs.LastJoinedRoom, sent.Room);
        // Our own message echoed back is reported with isMe true and our id. A message from user
        // 40 is reported with false.
        GameServer.PublicMessage(sfs.MySelf, sent.Message, sent.Parameters);
        GameServer.PublicMessage(new User(40, "other"), "x", Obj("smileId", 5));
        Assert.Equal(new[] { "True " + sfs.MySelf.Id + " 3", "False 40 5" }, chat.Received);

        // While the chat object is inactive, room messages are not delivered to it, and they
        // resume after it is reactivated.
        chat.gameObject.SetActive(false);
        GameServer.PublicMessage(new User(40, "other"), "x", Obj("smileId", 6));
        Assert.Equal(2, chat.Received.Count);
        chat.gameObject.SetActive(true);
        GameServer.PublicMessage(new User(40, "other"), "x", Obj("smileId", 7));
        Assert.Equal(3, chat.Received.Count);

        // A second lobby visit opens before the server joins the new room; an invitation joins another.
        chat.gameObject.SetActive(false);
        // The chat is re-enabled before the server joins the new room, yet it still receives that
        // room's messages. After an invited join, its smile goes to the last joined room.
        chat.gameObject.SetActive(true);
        GameServer.JoinRoom("Second");
        GameServer.PublicMessage(new User(40, "other"), "x", Obj("smileId", 8));
        GameServer.JoinRoom("Invited", new User(41, "host"));
        chat.pressSmile(4);
        var mine = (PublicMessageRequest)GameServer.Requests.Last();
        Assert.Same(sfs.LastJoinedRoom, mine.Room);
        GameServer.PublicMessage(sfs.MySelf, mine.Message, mine.Parameters);
        Assert.Equal(new[] { "False 40 8", "True " + sfs.MySelf.Id + " 4" }, chat.Received.Skip(3));

        // After reconnecting, a chat that waited 3.5 seconds with no room does not send even after
        // a later join and another frame.
        Connect();
        var late = Make<ChatProbe>("Late");
        Frames(3.5f);
        GameServer.JoinRoom("Lobby");
        Frames(1);
        late.pressSmile(2);
        Assert.Empty(GameServer.Requests);
    }
}
