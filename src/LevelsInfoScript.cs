using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The tracks, their locations' icons and their grounds' particle colours, loaded from
/// "_LevelsInfo".
/// </summary>
public class LevelsInfoScript : ScriptableObject
{
    [System.Serializable]
    public class LocationInfo
    {
        public Location Location;
        public Texture2D Ico;
    }

    [System.Serializable]
    public class GroundInfo
    {
        public Location Location;
        public Color GroundParticle;
    }

    public List<LevelInfo> LevelsInfo = new List<LevelInfo>();
    public List<LocationInfo> LocationsInfo = new List<LocationInfo>();
    public List<GroundInfo> GroundsInfo = new List<GroundInfo>();
}
