/*
 * Holds one leaderboard row: name, rank, cups, cars, crowns, country, place and whether the row is
 * the player's. Each row also carries an avatar from one of three sources. Each constructor fills
 * exactly one avatar field and sets avatar_type to match: local id, texture, or Facebook id.
 * Readers should check avatar_type before choosing which avatar field to read.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lorvizo.Multiplayer.Managers
{
    public class MPLeaderUser
    {
        public AvatarType avatar_type;

        public string name;
        
        /// <summary>
        /// Stays 0 for rows built from a texture or a Facebook id, so it is meaningful only when
        /// avatar_type is local.
        /// </summary>
        public int avatar_local_id;
        public Texture2D avatar_texture;
        public string avatar_facebookID;
        
        public int Rank;
        public int Cups;
        public int Cars;
        public int Crowns;
        public string Country;
        public bool isPlayer;

        /// <summary>
        /// Rows built without a place keep long.MaxValue, a value larger than any real place.
        /// </summary>
        public long place = long.MaxValue;

        public MPLeaderUser(int avatar_local_id, string name, int rank, int cups, int cars, int crowns, string country, bool isPlayer, long place = long.MaxValue)
        {
            avatar_type = AvatarType.local;
            
            this.name = name;
            this.avatar_local_id = avatar_local_id;
            this.Rank = rank;
            this.Cups = cups;
            this.Cars = cars;
            this.Crowns = crowns;
            this.Country = country;
            this.isPlayer = isPlayer;

            this.place = place;
        }

        public MPLeaderUser(Texture2D avatar_texture, string name, int rank, int cups, int cars, int crowns, string country, bool isPlayer, long place = long.MaxValue)
        {
            avatar_type = AvatarType.self;
            
            this.name = name;
            this.avatar_texture = avatar_texture;
            this.Rank = rank;
            this.Cups = cups;
            this.Cars = cars;
            this.Crowns = crowns;
            this.Country = country;
            this.isPlayer = isPlayer;

            this.place = place;
        }

        public MPLeaderUser(string avatar_facebookID, string name, int rank, int cups, int cars, int crowns, string country, bool isPlayer, long place = long.MaxValue)
        {
            avatar_type = AvatarType.facebook;
            
            this.name = name;
            this.avatar_facebookID = avatar_facebookID;
            this.Rank = rank;
            this.Cups = cups;
            this.Cars = cars;
            this.Crowns = crowns;
            this.Country = country;
            this.isPlayer = isPlayer;

            this.place = place;
        }
        
        public override string ToString()
        {
            // place, isPlayer and the avatar fields are not included in this text.
            return string.Format("MPLeaderUser - Cups:{0} Rank:{1} Name:{2} avatar_type:{3} cars:{4} crowns:{5} country:{6}", Cups, Rank, name, avatar_type, Cars, Crowns, Country);
        }
    }
}
