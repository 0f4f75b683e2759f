using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The stock avatars, loaded from "_DefaultAvatarsInfo".
/// </summary>
public class DefaultAvatarsScript : ScriptableObject
{
    public List<Texture2D> Avatars = new List<Texture2D>();
}
