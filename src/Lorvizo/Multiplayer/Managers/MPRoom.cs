using System;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace Lorvizo.Multiplayer.Managers
{
    /// <summary>
    /// The room the server last joined the player to, one object a session pointed at each room
    /// joined: the players in it, and the public messages said in it; the smile id rides in the
    /// message's data, a player's car in its "tuning" variable.
    /// </summary>
    public class MPRoom
    {
        public delegate void DelUserMessageReceived(bool isMe, int userId, string message, int smileId);

        public static MPRoom LastJoinedRoom { get; private set; }

        /// <summary>
        /// Raised for each player in a joined room, and for each one who enters it later.
        /// </summary>
        public static event Action<MPUser> OnUserEnterRoom = delegate { };
        public static event Action<int> OnUserExitRoom = delegate { };

        public event DelUserMessageReceived OnUserMessageReceived = delegate { };

        public Room Room { get; private set; }

        internal static void Listen(SmartFox sfs)
        {
            LastJoinedRoom = null;
            sfs.AddEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
            sfs.AddEventListener(SFSEvent.USER_ENTER_ROOM, e => OnUserEnterRoom(ToMPUser((User)e.Params["user"])));
            sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, e => OnUserExitRoom(((User)e.Params["user"]).Id));
            sfs.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
        }

        private static void OnRoomJoin(BaseEvent e)
        {
            LastJoinedRoom = LastJoinedRoom ?? new MPRoom();
            LastJoinedRoom.Room = (Room)e.Params["room"];
            foreach (var user in LastJoinedRoom.Room.UserList)
                OnUserEnterRoom(ToMPUser(user));
        }

        private static MPUser ToMPUser(User user)
        {
            var tuning = user.GetVariable("tuning");
            return new MPUser { ID = user.Id, Name = user.Name, tuning = tuning != null ? (int[])tuning.GetValue() : new int[] { 0 } };
        }

        private static void OnPublicMessage(BaseEvent e)
        {
            var room = LastJoinedRoom;
            if (room == null || e.Params["room"] != room.Room)
                return;

            var sender = (User)e.Params["sender"];
            var data = e.Params["data"] as ISFSObject;
            room.OnUserMessageReceived(sender.IsItMe, sender.Id, (string)e.Params["message"], data.GetInt("smileId"));
        }

        public void SendMessage(string message, int smileId)
        {
            var data = new SFSObject();
            data.PutInt("smileId", smileId);
            MPRequests.QRSendMessage(message, data);
        }
    }
}
