/*
 * Unity asset holding an ordered texture list, read by clamped index or numeric string and
 * searched by reference.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChatSmilesList1 : ScriptableObject
{
    [SerializeField]
    public List<Texture2D> Smiles = new List<Texture2D>();

    public Texture2D GetSmile(int i = 0)
    {
        // An empty list yields a new 1x1 texture rather than null.
        if(Smiles.Count == 0)
            return new Texture2D(1,1);

        // Index 7 with three entries clamps to entry 2; -1 gives entry 0.
        return Smiles[Mathf.Clamp(i, 0, Smiles.Count - 1)];
    }

    public Texture2D GetSmile(string i = "0")
    {
        int iSmile = 0;
        if (Smiles.Count == 0 || !int.TryParse(i, out iSmile))
            return new Texture2D(1, 1);
        else
        {
            int.TryParse(i, out iSmile);
            return Smiles[Mathf.Clamp(iSmile, 0, Smiles.Count - 1)];
        }
    }

    public int GetSmileID(Texture2D tex)
    {
        for (int i = 0; i < Smiles.Count; i++)
        {
            if(Smiles[i] == tex)
                return i;
        }

        // Textures not in the list return 0, the same as the first entry.
        return 0;
    }
}
