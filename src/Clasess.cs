/*
 * Serializable data holders: a bonus type with a Vector2 chance, a rank number with experience,
 * and a level's ID, names, location, type and isMP flag.
 */
using System;
using UnityEngine;

[Serializable]
public class Bonus
{
    public TBonus Type;
    public Vector2 Chance;
}

[System.Serializable]
public class RankInfo
{
    public int Num = 0;
    public int Exp = 0;
}

[System.Serializable]
public class LevelInfo
{
	public int ID = 0;
	public string Name;
	public string NickName;
    public Location Location;
    public LevelType Type;
    public bool isMP = false;
}
