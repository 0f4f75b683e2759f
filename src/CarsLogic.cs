/*
 * Shows the name and power of the car selected in the scroll, refreshed on each selection change
 * and on Show; Init must run first to hook the scroll and hide the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// The garage's car panel: the selected car's name and power.
/// </summary>
public class CarsLogic : MonoBehaviour
{
    public event Action RefreshCarsEvent = delegate { };

    public GameObject Panel;
    public CarSellectModule Scroll;
    public Text Name;
    public Text Power;

    public void Init()
    {
        Scroll.OnChange += RefreshStats;
        Hide();
    }

    public void Show()
    {
        Panel.SetActive(true);
        RefreshStats(Scroll.ActiveCar);
    }

    public void Hide()
    {
        Panel.SetActive(false);
    }

    public void RefreshStats(int index)
    {
        // The index is a place in the scroll, mapped here to a car id, so it must lie within
        // Scroll.Cars.
        int carId = Scroll.Cars[index];
        Name.text = ExtensionMethods.GetCarNameByID(carId);
        Power.text = ExtensionMethods.GetCarPower(carId).ToString();
        RefreshCarsEvent();
    }
}
