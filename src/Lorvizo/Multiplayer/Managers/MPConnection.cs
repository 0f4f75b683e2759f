using System;
using Sfs2X;

namespace Lorvizo.Multiplayer.Managers
{
    /// <summary>
    /// Holds the current SmartFox session; a new session raises OnSfsChanged so that listeners
    /// attach to it.
    /// </summary>
    public static class MPConnection
    {
        public static event Action<SmartFox> OnSfsChanged = delegate { };

        private static SmartFox session;

        public static SmartFox Session
        {
            get
            {
                return session ?? (Session = new SmartFox());
            }
            set
            {
                if (value == session)
                    return;
                session = value;
                MPRoom.Listen(value);
                OnSfsChanged(value);
            }
        }
    }
}
