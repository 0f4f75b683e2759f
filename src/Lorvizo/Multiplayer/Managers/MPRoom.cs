using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace Lorvizo.Multiplayer.Managers
{
    /// <summary>
    /// The room the server last joined the player to, and the public messages said in it; the
    /// smile id rides in the message's data.
    /// </summary>
    public class MPRoom
    {
        public delegate void DelUserMessageReceived(bool isMe, int userId, string message, int smileId);

        public static MPRoom LastJoinedRoom { get; private set; }

        public event DelUserMessageReceived OnUserMessageReceived = delegate { };

        public readonly Room Room;

        private MPRoom(Room room)
        {
            Room = room;
        }

        internal static void Listen(SmartFox sfs)
        {
            LastJoinedRoom = null;
            sfs.AddEventListener(SFSEvent.ROOM_JOIN, e => LastJoinedRoom = new MPRoom((Room)e.Params["room"]));
            sfs.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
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
