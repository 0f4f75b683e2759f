// Small working replacement of the SmartFox client API: the session, its events, users and rooms.
// No socket is opened: the session talks to the server stand-in (GameServer) in this process.
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Requests;
using Sfs2X.Server;

namespace Sfs2X
{
    public class SmartFox
    {
        readonly Dictionary<string, List<EventListenerDelegate>> listeners = new Dictionary<string, List<EventListenerDelegate>>();

        public bool IsConnected { get; internal set; }
        public User MySelf { get; internal set; }
        public Room LastJoinedRoom { get; internal set; }

        public void AddEventListener(string eventType, EventListenerDelegate listener)
        {
            if (!listeners.TryGetValue(eventType, out var list)) listeners[eventType] = list = new List<EventListenerDelegate>();
            list.Add(listener);
        }

        public void RemoveEventListener(string eventType, EventListenerDelegate listener)
        {
            if (listeners.TryGetValue(eventType, out var list)) list.Remove(listener);
        }

        /// <summary>
        /// No socket is opened and the connection succeeds at once, within this call. SmartFox
        /// connects asynchronously and can report a failed connection.
        /// </summary>
        public void Connect(string host, int port) { GameServer.Connect(this, host, port); }

        public void Disconnect() { GameServer.Disconnect(this, "manual"); }

        // Requests reach the server only while connected.
        public void Send(IRequest request)
        {
            if (IsConnected) GameServer.Receive(this, request);
        }

        /// <summary>
        /// Listeners run at once, inside the call that raised the event. SmartFox's Unity client
        /// instead queues events and runs them only when ProcessEvents is called, which this stub
        /// lacks.
        /// </summary>
        internal void Dispatch(string type, Dictionary<string, object> parameters)
        {
            if (!listeners.TryGetValue(type, out var list)) return;
            var evt = new BaseEvent(type, parameters);
            foreach (var listener in list.ToArray()) listener(evt);
        }
    }
}

namespace Sfs2X.Core
{
    public delegate void EventListenerDelegate(BaseEvent evt);

    public class BaseEvent
    {
        public string Type { get; private set; }
        public IDictionary<string, object> Params { get; private set; }

        public BaseEvent(string type, IDictionary<string, object> parameters)
        {
            Type = type;
            Params = parameters;
        }
    }

    public static class SFSEvent
    {
        public const string CONNECTION = "connection";
        public const string CONNECTION_LOST = "connectionLost";
        public const string LOGIN = "login";
        public const string ROOM_JOIN = "roomJoin";
        public const string USER_ENTER_ROOM = "userEnterRoom";
        public const string USER_EXIT_ROOM = "userExitRoom";
        public const string PUBLIC_MESSAGE = "publicMessage";
        public const string PRIVATE_MESSAGE = "privateMessage";
        public const string EXTENSION_RESPONSE = "extensionResponse";
    }
}

namespace Sfs2X.Entities
{
    public class User
    {
        readonly System.Collections.Generic.Dictionary<string, Variables.UserVariable> variables = new System.Collections.Generic.Dictionary<string, Variables.UserVariable>();

        public int Id { get; private set; }
        public string Name { get; private set; }
        public bool IsItMe { get; private set; }

        public Variables.UserVariable GetVariable(string name)
        {
            return variables.TryGetValue(name, out var v) ? v : null;
        }

        public void SetVariable(Variables.UserVariable variable) { variables[variable.Name] = variable; }

        public User(int id, string name, bool isItMe = false)
        {
            Id = id;
            Name = name;
            IsItMe = isItMe;
        }
    }

    public class Room
    {
        public int Id { get; private set; }
        public string Name { get; private set; }
        public System.Collections.Generic.List<User> UserList { get; private set; }

        public Room(int id, string name)
        {
            Id = id;
            Name = name;
            UserList = new System.Collections.Generic.List<User>();
        }
    }
}

namespace Sfs2X.Entities.Variables
{
    public interface UserVariable
    {
        string Name { get; }
        object GetValue();
    }

    public class SFSUserVariable : UserVariable
    {
        readonly object value;
        public string Name { get; private set; }
        public SFSUserVariable(string name, object value) { Name = name; this.value = value; }
        public object GetValue() { return value; }
    }
}
