using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The garage's car scroll: the car ids in scroll order and the selected index.
/// </summary>
public class CarSellectModule : MonoBehaviour
{
    public event Action<int> OnChange = delegate { };

    public List<int> Cars = new List<int>();
    public int ActiveCar;

    void Awake()
    {
        if (Cars.Count == 0)
            Cars = ExtensionMethods.CarsConstants.CarsInfo.ConvertAll(c => c.ID);
    }

    public void Select(int index)
    {
        ActiveCar = index;
        OnChange(index);
    }
}
