using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Every car of the game, loaded from "_CarsInfo".
/// </summary>
public class CarsInfoScript : ScriptableObject
{
    public List<CarInfo> CarsInfo = new List<CarInfo>();
}

[System.Serializable]
public class CarInfo
{
    public int ID = 0;
    public string Name;
    public int Power = 0;
    public GameObject Prefab;
}
