/*
 * Holds one friend entry that the friends manager builds from server replies. CompareTo orders
 * entries by State in descending order, so List.Sort puts higher states first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Lorvizo.Multiplayer.Managers;

namespace Lorvizo.Multiplayer.Friends
{
    [Serializable]
    public class Friend : IComparable<Friend>
    {
        /// <summary>
        /// int.MinValue means no id is known. The manager stores it for offline friends and will
        /// not send private messages while it is set.
        /// </summary>
        public readonly int Id = int.MinValue;
        public readonly int Rank = int.MinValue;
        public string Nickname;
        public readonly string Name;
        public string OneSignalPushID;
        public Texture2D texture;
        public FriendState State;

        public int avatarID = -1;
        
        public Friend() { }
        
        public Friend(string Nickname, string Name, string oneSignalPushID, FriendState State, int Id, int Rank)
        {
            this.Nickname = Nickname;
            this.Name     = Name;
            this.OneSignalPushID = oneSignalPushID;
            this.State    = State;
            this.Id       = Id;
            this.Rank     = Rank;
        }
        
        public override string ToString()
        {
            return string.Format("Id: {0}\t Nickname: {1}\t RealName: {2}\t State: {3}\t PushID{4}",
                                  Id, Nickname, Name, State.ToString(), OneSignalPushID == null ? "null" : OneSignalPushID);
        }
        
        public int CompareTo(Friend other)
        {
            // The operands are swapped, so a friend whose State has the larger underlying value
            // sorts earlier than one with a smaller value.
            return other.State.CompareTo(this.State);
        }
    }
}
