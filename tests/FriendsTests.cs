/*
 * Runs the friends features against GameServer: the lobby scene loaded from the Test_Friends
 * resource, its invitations and seats, and the pop-ups that friend, king, achievement and loot-box
 * events raise. Server answers are injected with GameServer.Reply, JoinRoom and the user enter and
 * exit calls, and the client's requests are read back with Last and GameServer.Sent. The helpers
 * build friend records, users carrying a tuning variable whose first value picks the car, and
 * lists of the active panels under a named child of the lobby. Each test is one long script whose
 * steps depend on the state earlier steps left.
 */
using System.Linq;
using Lorvizo.Multiplayer.Friends;
using Lorvizo.Multiplayer.Managers;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Server;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class FriendsTests : EngineTest
{
    /// <summary>
    /// One 0.1 s frame lets the view set itself up before the checks.
    /// </summary>
    static FriendsView OpenLobby()
    {
        var lobby = ((GameObject)Object.Instantiate(Resources.Load("Test_Friends"))).GetComponentInChildren<FriendsView>();
        Engine.RunFrame(0.1f);
        return lobby;
    }

    static ISFSObject Friend(string title, int id, bool online)
    {
        // The nickname is the title upper-cased, so Friend("bob", ...) shows as BOB; state 1 means
        // online.
        return Obj("title", title, "nickname", title.ToUpper(), "id", id, "state", online ? 1 : 0, "rank", 3);
    }

    static FriendPanel[] Shown(FriendsView lobby, string list)
    {
        // Only active FriendPanel children of the named list count; hidden panels are left out.
        return lobby.transform.FindChild(list).Cast<Transform>().Select(t => t.GetComponent<FriendPanel>()).Where(p => p != null && p.gameObject.activeSelf).ToArray();
    }

    static User Player(int id, string name, params int[] tuning)
    {
        var user = new User(id, name);
        user.SetVariable(new SFSUserVariable("tuning", tuning));
        return user;
    }

    [Fact]
    public void LobbySearchesInvitesAndSeatsThePlayers()
    {
        StartGame();
        var lobby = OpenLobby();
        // A fresh lobby opens on Search and sends qr_join with with_friends set.
        Assert.Equal(FriendsLogic.State.Search, lobby.CurrentState);
        Assert.True(lobby.AddFriendsObj.activeSelf && !lobby.FriendsObj.activeSelf);
        Assert.True(lobby.isMain);
        Assert.True(Last("qr_join").GetBool("with_friends"));
        // Quotes and backticks are stripped from the search name, leaving bob, and the button is
        // disabled right after the request.
        lobby.Name.text = "b'o\"b`";
        lobby.SearchFriendsBtn.onClick.Invoke();
        Assert.Equal("bob", Last("friend_search").GetUtfString("name"));
        Assert.False(lobby.SearchFriendsBtn.interactable);
        GameServer.Reply("friend_search", Obj("name", "bob", "users", Arr()));
        Assert.True(lobby.SearchNotResult.activeSelf);
        GameServer.Reply("friend_search", Obj("name", "bob", "users", Arr(Friend("bob", 7, true))));
        var found = Shown(lobby, "Search").Single();
        Assert.Equal("BOB", found.NickName.text);
        found.Invite.onClick.Invoke();
        Assert.Equal("bob", Last("friend_handshake").GetUtfString("fr_title"));

        // With a friends list received, a reopened lobby starts on Friends and lists them in reply
        // order with online markers and rank.
        GameServer.Reply("friend_api", Obj("response", "friend_getall", "friends", Arr(Friend("ann", 5, true), Friend("max", 6, false))));
        Object.Destroy(lobby.transform.root.gameObject);
        lobby = OpenLobby();
        Assert.Equal(FriendsLogic.State.Friends, lobby.CurrentState);
        var friends = Shown(lobby, "Friends");
        Assert.Equal(new[] { "ANN", "MAX" }, friends.Select(p => p.NickName.text));
        Assert.True(friends[0].Online.activeSelf && friends[1].Offline.activeSelf);
        Assert.Equal("3", friends[0].Rank.text);
        // After 1.1 s avatars are asked for by title; the reply is matched by title, since its id
        // is int.MinValue, and local_id 2 picks default icon 2.
        Frames(1.1f);
        Assert.Equal(new[] { "ann", "max" }, GameServer.Sent("get_avatar").Select(p => p.GetUtfString("title")));
        GameServer.Reply("get_avatar", Obj("id", int.MinValue, "source", 1, "title", "ann", "local_id", 2));
        Assert.Same(ExtensionMethods.DefaultIcons.Avatars[2], friends[0].Icon.texture);

        // An invite disables that friend's button until a friend_qr reply with request 2 for the
        // same friend.
        friends[0].Invite.onClick.Invoke();
        Assert.Equal(5, Last("friend_qr").GetInt("friend_id"));
        Assert.False(friends[0].Invite.interactable);
        GameServer.Reply("friend_qr", Obj("request", 2, "friend_id", 5));
        Assert.True(friends[0].Invite.interactable);

        int me = MPConnection.Session.MySelf.Id;
        // Alone in the room the player sits in seat 0 and Race is disabled; a second player
        // enables it and gets a remove button that the own seat lacks.
        GameServer.JoinRoom("Lobby", Player(me, "Me", 0));
        var seats = lobby.CarsInfoPanels;
        Assert.True(seats[0].MyPodium.activeSelf);
        Assert.False(lobby.Race.interactable);
        GameServer.UserEnterRoom(Player(5, "ANN", 1, 0));
        Assert.Equal("ANN", seats[1].Name);
        Assert.True(seats[1].DeleteUser.gameObject.activeSelf && !seats[0].DeleteUser.gameObject.activeSelf);
        Assert.True(lobby.Race.interactable);
        // The first tuning value picks the car, 1 giving Car_Racer; after qr_change_car with 2,
        // CarNum changes at once but the model becomes Car_Monster only on the next frame.
        Assert.Equal("Car_Racer(Clone)", seats[1].CarPlace.GetChild(0).name);
        GameServer.Reply("qr_change_car", Obj("user_id", 5, "tuning", new[] { 2, 1 }));
        Assert.Equal(2, seats[1].CarNum);
        Engine.RunFrame(0.1f);
        Assert.Equal("Car_Monster(Clone)", seats[1].CarPlace.Cast<Transform>().Single().name);

        lobby.Chat.onClick.Invoke();
        Assert.True(ChatViewFriends.instance.Content.activeSelf && lobby.ChatActive.transform.parent.gameObject.activeSelf);
        // A smile from user 5 shows the texture for smileId 1, placed at that user's seat x.
        GameServer.PublicMessage(new User(5, "ann"), "x", Obj("smileId", 1));
        var smile = ChatViewFriends.instance.Content.transform.Cast<Transform>().Select(t => t.GetComponent<RawImage>()).Single(r => r.gameObject.activeSelf);
        Assert.Same(ExtensionMethods.ChatSmilesList1.GetSmile(1), smile.texture);
        Assert.Equal(seats[1].transform.position.x, smile.transform.position.x);

        // Removing sends friend_qr with userID; the seat empties only when the server reports the
        // user leaving.
        seats[1].DeleteUser.onClick.Invoke();
        Assert.Equal(5, Last("friend_qr").GetInt("userID"));
        GameServer.UserExitRoom(GameServer.Client.LastJoinedRoom.UserList[1]);
        Assert.True(seats[1].isEmpty);
        Assert.Equal("NOT CONNECTED", seats[1].Name);

        GameServer.UserEnterRoom(Player(6, "MAX", 0));
        // Starting sends start_lobby_timer and hides the remove buttons; qr_lobby_start then marks
        // the friends race as started.
        lobby.Race.onClick.Invoke();
        Assert.Equal("start_lobby_timer", Last("friend_qr").GetUtfString("request"));
        Assert.False(seats[1].DeleteUser.gameObject.activeSelf);
        GameServer.Reply("qr_lobby_start", Obj("level_id", 2));
        Assert.True(FriendsLogic.isFriendsRaceStarted);
    }

    [Fact]
    public void LobbyAnswersInvitationsAndRequests()
    {
        StartGame();
        // Before the lobby opens come a friends list, a race invite from friend 5 (request 0) and
        // a friend request from pat (handshake 0); the lobby must show both on opening.
        GameServer.Reply("friend_api", Obj("response", "friend_getall", "friends", Arr(Friend("ann", 5, true))));
        GameServer.Reply("friend_qr", Obj("request", 0, "friend_id", 5));
        GameServer.Reply("friend_handshake", Obj("handshake", 0, "title", "pat", "nickname", "PAT", "id", 9));
        var lobby = OpenLobby();
        Assert.True(lobby.InvationsObj.activeSelf);
        Assert.Equal("ANN", Shown(lobby, "Invations").First().NickName.text);
        Assert.Contains(Shown(lobby, "Invations"), p => p.NickName.text == "PAT");

        // Accepting pat's request answers handshake 1; declining ann's race invite answers request
        // 2 and empties QRInvitations.
        Shown(lobby, "Invations").Last().Invite.onClick.Invoke();
        Assert.Equal(1, Last("friend_handshake").GetInt("handshake"));
        Shown(lobby, "Invations").First().Delice.onClick.Invoke();
        Assert.Equal(2, Last("friend_qr").GetInt("request"));
        Assert.Empty(FriendsManager.QRInvitations);

        GameServer.Reply("friend_qr", Obj("request", 0, "friend_id", 5));
        lobby.ShowInvations();
        // Accepting a race invite answers request 1 and moves the view to Friends with isMain
        // false.
        Shown(lobby, "Invations").First().Invite.onClick.Invoke();
        Assert.Equal(1, Last("friend_qr").GetInt("request"));
        Assert.False(lobby.isMain);
        Assert.Equal(FriendsLogic.State.Friends, lobby.CurrentState);
        Assert.True(lobby.FriendsObj.activeSelf);

        // In another player's room no remove button shows; request 1 with state 2 then leaves
        // three seats empty and makes the lobby main again.
        GameServer.JoinRoom("Lobby", Player(5, "ANN", 1), Player(6, "MAX", 0));
        Assert.False(lobby.CarsInfoPanels[1].DeleteUser.gameObject.activeSelf);
        GameServer.Reply("friend_qr", Obj("request", 1, "friend_id", 5, "state", 2));
        Assert.Equal(3, lobby.CarsInfoPanels.Count(s => s.isEmpty));
        Assert.True(lobby.isMain);

        // With QRRequestFriend set before opening, the lobby accepts that invite at once, sends no
        // new qr_join and clears the field to 0.
        Object.Destroy(lobby.transform.root.gameObject);
        GameServer.Reply("friend_qr", Obj("request", 0, "friend_id", 5));
        FriendsLogic.QRRequestFriend = 5;
        int joins = GameServer.Sent("qr_join").Count;
        lobby = OpenLobby();
        Assert.Equal(1, Last("friend_qr").GetInt("request"));
        Assert.Equal(joins, GameServer.Sent("qr_join").Count);
        Assert.Equal(0, FriendsLogic.QRRequestFriend);
    }

    [Fact]
    public void PopUpsShowOnceWhereTheyMay()
    {
        System.IO.File.WriteAllText(ProgressManager.FilePath, "{\"game\": {\"level\": 2}}");
        var game = StartGame();
        var popups = PopUpsManager.instance;
        // The king pop-up plays Pop_up_open; get_stat then raises the crowns to 4 while OldCrowns
        // keeps the earlier 2, and the pop-up closes within 2.6 s.
        ProgressManager.statistics.crown = 2;
        GameServer.Reply("king_update", Obj("source", "local", "local_id", 1, "nickname", "King"));
        Assert.True(popups.gameObject.activeSelf && popups.KingPref.activeSelf);
        Assert.Equal("Pop_up_open", popups.Anim.LastPlayed);
        GameServer.Reply("get_stat", Obj("crowns", 4, "cups", 1, "was_king", 1));
        Assert.Equal(4, ProgressManager.statistics.crown);
        Assert.Equal(2, ProgressManager.game.OldCrowns);
        Frames(2.6f);
        Assert.False(popups.gameObject.activeSelf);

        // An online friend's pop-up waits for that friend's avatar, asked for by id; local_id -1
        // still gives one of the default icons.
        GameServer.Reply("friend_online", Obj("title", "ann", "nickname", "ANN", "id", 5));
        Assert.Equal(5, Last("get_avatar").GetInt("id"));
        GameServer.Reply("get_avatar", Obj("id", 5, "source", 1, "local_id", 3));
        Assert.True(popups.OnLinePref.activeSelf);
        Assert.Same(ExtensionMethods.DefaultIcons.Avatars[3], popups.OnLineIco.texture);
        Assert.Equal("ANN", popups.OnLineName.text);
        GameServer.Reply("friend_online", Obj("title", "bob", "nickname", "BOB", "id", 6));
        GameServer.Reply("get_avatar", Obj("id", 6, "source", 1, "local_id", -1));
        Assert.Equal("BOB", popups.OnLineName.text);
        Assert.Contains(popups.OnLineIco.texture, ExtensionMethods.DefaultIcons.Avatars);

        // Completing Friendly shows its pop-up with a sound; progress reported again after it
        // closes shows nothing.
        ExtensionMethods.AchivementsInfo.ReplaseProgress("Friendly", 1);
        Assert.True(popups.AchivsPref.activeSelf);
        Assert.Equal("FRIENDLY", popups.AchivsTitle.text);
        Assert.Equal("Have friends in the game", popups.AchivsDesc.text);
        Assert.Equal(Audio.Action.OnAchievementComplete, Audio.LastPlayed);
        Frames(3);
        ExtensionMethods.AchivementsInfo.ReplaseProgress("Friendly", 2);
        Assert.False(popups.gameObject.activeSelf);

        // The loot boxes wait for the server's Check answer, then follow its countdown.
        var chests = ChestsManager.instance;
        Assert.False(Shows(TopPanelView.instance, "Top/Chests/Marker"));
        // A 7200 s countdown keeps the chest marker and pop-up off until it runs out; running 7200
        // s then brings the daily chest pop-up, which closes within 4 s.
        ReplyChests("Check", Obj("cheast_id", 0, "seconds_to_unlock", 7200L));
        game.OnStateChange(GameManager.GameStage.MainMenu);
        Frames(1);
        Assert.False(popups.gameObject.activeSelf || Shows(TopPanelView.instance, "Top/Chests/Marker"));
        Engine.RunFrame(7200);
        Frames(0.2f);
        Assert.True(popups.ChestsPref.activeSelf && popups.ChestsIcoDaily.activeSelf);
        Assert.Equal("Open the Loot Box to Get Reward", popups.ChestsText.text);
        Frames(4);
        Assert.False(popups.gameObject.activeSelf);
        // At level 1 a finished mission shows no pop-up, and neither does a finished champion
        // chest while on the Chests stage.
        ProgressManager.game.level = 1;
        chests.MissionProgress = 3;
        Frames(1);
        Assert.False(popups.gameObject.activeSelf);
        game.OnStateChange(GameManager.GameStage.Chests);
        chests.ChampionProgress = 5;
        Frames(0.2f);
        Assert.False(popups.gameObject.activeSelf);

        game.OnStateChange(GameManager.GameStage.MainMenu);
        GameServer.Reply("friend_handshake", Obj("handshake", 0, "title", "pat", "nickname", "PAT", "id", 9));
        // Avatar replies for other players show no request.
        GameServer.Reply("get_avatar", Obj("id", 7, "source", 1, "local_id", 2));
        GameServer.Reply("get_avatar", Obj("id", 7, "source", 2, "arr_0", new short[0]));
        Assert.False(popups.gameObject.activeSelf);
        // The JOIN pop-up appears only once the avatar for pat's id 9 arrives; Yes answers the
        // handshake by title and closes it.
        GameServer.Reply("get_avatar", Obj("id", 9, "source", 1, "local_id", 0));
        Assert.Equal("JOIN", popups.ReqvestCuption.text);
        popups.ReqvestYes.onClick.Invoke();
        Assert.Equal("pat", Last("friend_handshake").GetUtfString("fr_title"));
        Assert.False(popups.gameObject.activeSelf);

        GameServer.Reply("friend_api", Obj("response", "friend_getall", "friends", Arr(Friend("ann", 5, true))));
        GameServer.Reply("friend_qr", Obj("request", 0, "friend_id", 5));
        // A race invite shows RACE WITH with the friend's avatar; after No, an avatar sent as PNG
        // bytes, one short per byte, still raises it, and Yes goes to the friends lobby with
        // QRRequestFriend 5.
        GameServer.Reply("get_avatar", Obj("id", 5, "source", 1, "local_id", 2));
        Assert.Equal("RACE WITH", popups.ReqvestCuption.text);
        Assert.Same(ExtensionMethods.DefaultIcons.Avatars[2], popups.ReqvestIco.texture);
        popups.ReqvestNo.onClick.Invoke();
        GameServer.Reply("friend_qr", Obj("request", 0, "friend_id", 5));
        GameServer.Reply("get_avatar", Obj("id", 5, "source", 2, "arr_0", new Texture2D(2, 2).EncodeToPNG().Select(b => (short)b).ToArray()));
        Assert.Equal("RACE WITH", popups.ReqvestCuption.text);
        popups.ReqvestYes.onClick.Invoke();
        Assert.Equal(5, FriendsLogic.QRRequestFriend);
        Assert.Equal("Friendslobby", SceneManager.GetActiveScene().name);
        Assert.Equal(GameManager.GameStage.FriendsRace, game.CurrentStage);

        GameServer.Reply("friend_qr", Obj("request", 0, "friend_id", 5));
        // Already in the friends race, an invite shows no pop-up; back in the main menu with
        // isFriendsRaceStarted set, neither an invite nor a direct ShowReqvest shows one.
        GameServer.Reply("get_avatar", Obj("id", 5, "source", 2, "arr_0", new short[0]));
        Assert.False(popups.gameObject.activeSelf);
        game.OnStateChange(GameManager.GameStage.MainMenu);
        FriendsLogic.isFriendsRaceStarted = true;
        GameServer.Reply("friend_qr", Obj("request", 0, "friend_id", 5));
        popups.ShowReqvest("ANN", null, 1);
        Assert.False(popups.gameObject.activeSelf);
        // Quitting the friends race from the race menu ends its block.
        Make<MultiplayerRaceManager>("Multiplayer");
        game.CurrentRaceType = GameManager.RaceType.QuickRace;
        Make<GameLogic>("Menu").MainMenu();
        GameServer.Reply("friend_handshake", Obj("handshake", 0, "title", "pat", "nickname", "PAT", "id", 9));
        GameServer.Reply("get_avatar", Obj("id", 9, "source", 1, "local_id", 0));
        Assert.True(popups.ReqvestPref.activeSelf);
    }
}
