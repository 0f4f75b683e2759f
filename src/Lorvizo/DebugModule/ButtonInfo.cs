using System;

namespace Lorvizo.DebugModule
{
    /// <summary>
    /// A dialog button: its caption and what pressing it does. id is -1 when the caller has none.
    /// </summary>
    public class ButtonInfo
    {
        public readonly string text;
        public readonly Action action;
        public readonly int id;

        public ButtonInfo(string text, Action action, int id = -1)
        {
            this.text = text;
            this.action = action;
            this.id = id;
        }
    }
}
