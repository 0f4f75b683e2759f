// Small working replacement of the SmartFox client API: the requests a session sends, the byte
// array wrapper and the password digest.
using System.Security.Cryptography;
using System.Text;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace Sfs2X.Requests
{
    public interface IRequest { }

    public class LoginRequest : IRequest
    {
        public string UserName { get; private set; }
        public string Password { get; private set; }
        public string ZoneName { get; private set; }

        public LoginRequest(string userName, string password, string zoneName)
        {
            UserName = userName;
            Password = password;
            ZoneName = zoneName;
        }
    }

    public class LeaveRoomRequest : IRequest
    {
        public Room Room { get; private set; }
        public LeaveRoomRequest(Room room) { Room = room; }
    }

    public class ExtensionRequest : IRequest
    {
        public string Command { get; private set; }
        public ISFSObject Parameters { get; private set; }
        public Room Room { get; private set; }

        public ExtensionRequest(string extCmd, ISFSObject parameters) : this(extCmd, parameters, null) { }

        public ExtensionRequest(string extCmd, ISFSObject parameters, Room room)
        {
            Command = extCmd;
            Parameters = parameters;
            Room = room;
        }
    }

    public class PrivateMessageRequest : IRequest
    {
        public string Message { get; private set; }
        public int RecipientId { get; private set; }
        public ISFSObject Parameters { get; private set; }

        public PrivateMessageRequest(string message, int recipientId, ISFSObject parameters)
        {
            Message = message;
            RecipientId = recipientId;
            Parameters = parameters;
        }
    }

    public class PublicMessageRequest : IRequest
    {
        public string Message { get; private set; }
        public ISFSObject Parameters { get; private set; }
        public Room Room { get; private set; }

        public PublicMessageRequest(string message, ISFSObject parameters, Room targetRoom)
        {
            Message = message;
            Parameters = parameters;
            Room = targetRoom;
        }
    }
}

namespace Sfs2X.Util
{
    /// <summary>
    /// Only wraps a byte buffer. SmartFox's ByteArray also reads and writes typed values at a
    /// moving position, which this stub lacks.
    /// </summary>
    public class ByteArray
    {
        public byte[] Bytes { get; private set; }
        public ByteArray(byte[] buf) { Bytes = buf; }
    }

    public static class PasswordUtil
    {
        // The MD5 digest of the password, as lower-case hex.
        public static string MD5Password(string pass)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(pass));
            var sb = new StringBuilder();
            foreach (var b in hash) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
