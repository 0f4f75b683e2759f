// Plain stand-in of the game's server, in this process: it accepts the connection and the login,
// records every request it is sent, and answers nothing else by itself. A test or a manual run
// plays the server: it reads the recorded requests and dispatches the replies.
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

namespace Sfs2X.Server
{
    public static class GameServer
    {
        public static readonly List<IRequest> Requests = new List<IRequest>();
        public static SmartFox Client { get; private set; }
        public static string Host { get; private set; }
        public static int Port { get; private set; }
        static int lastId;

        public static void Reset()
        {
            Requests.Clear();
            Client = null;
            lastId = 0;
        }

        internal static void Connect(SmartFox sfs, string host, int port)
        {
            Client = sfs;
            Host = host;
            Port = port;
            sfs.IsConnected = true;
            sfs.Dispatch(SFSEvent.CONNECTION, new Dictionary<string, object> { { "success", true } });
        }

        internal static void Disconnect(SmartFox sfs, string reason)
        {
            if (!sfs.IsConnected) return;
            sfs.IsConnected = false;
            sfs.Dispatch(SFSEvent.CONNECTION_LOST, new Dictionary<string, object> { { "reason", reason } });
        }

        internal static void Receive(SmartFox sfs, IRequest request)
        {
            Requests.Add(request);
            if (request is LoginRequest login)
            {
                lastId++;
                var name = string.IsNullOrEmpty(login.UserName) ? "Guest#" + lastId : login.UserName;
                sfs.MySelf = new User(lastId, name, true);
                sfs.Dispatch(SFSEvent.LOGIN, new Dictionary<string, object> { { "user", sfs.MySelf } });
            }
        }

        // The parameters of every extension request sent with that command, oldest first.
        public static List<ISFSObject> Sent(string cmd)
        {
            return Requests.OfType<ExtensionRequest>().Where(r => r.Command == cmd).Select(r => r.Parameters).ToList();
        }

        public static void Reply(string cmd, ISFSObject parameters)
        {
            Client.Dispatch(SFSEvent.EXTENSION_RESPONSE, new Dictionary<string, object> { { "cmd", cmd }, { "params", parameters } });
        }

        public static void PrivateMessage(User sender, string message, ISFSObject data)
        {
            Client.Dispatch(SFSEvent.PRIVATE_MESSAGE, new Dictionary<string, object> { { "sender", sender }, { "message", message }, { "data", data } });
        }

        // A public message in the room the player last joined.
        public static void PublicMessage(User sender, string message, ISFSObject data)
        {
            Client.Dispatch(SFSEvent.PUBLIC_MESSAGE, new Dictionary<string, object> { { "room", Client.LastJoinedRoom }, { "sender", sender }, { "message", message }, { "data", data } });
        }

        // Joins the player to a new room with these other users in it.
        public static Room JoinRoom(string name, params User[] users)
        {
            var room = new Room(++lastId, name);
            room.UserList.Add(Client.MySelf);
            room.UserList.AddRange(users);
            Client.LastJoinedRoom = room;
            Client.Dispatch(SFSEvent.ROOM_JOIN, new Dictionary<string, object> { { "room", room } });
            return room;
        }

        public static void UserEnterRoom(User user)
        {
            Client.LastJoinedRoom.UserList.Add(user);
            Client.Dispatch(SFSEvent.USER_ENTER_ROOM, new Dictionary<string, object> { { "room", Client.LastJoinedRoom }, { "user", user } });
        }

        public static void UserExitRoom(User user)
        {
            Client.LastJoinedRoom.UserList.Remove(user);
            Client.Dispatch(SFSEvent.USER_EXIT_ROOM, new Dictionary<string, object> { { "room", Client.LastJoinedRoom }, { "user", user } });
        }

        // The connection drops, as when the network goes away.
        public static void Drop()
        {
            Disconnect(Client, "idle");
        }
    }
}
