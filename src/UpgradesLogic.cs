/*
 * Shows one car's upgrades panel: Show stores CarID, opens the panel and sets the car's name, then
 * raises RefreshUpgradesEvent, whose empty default delegate lets it be raised with no subscribers.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// The garage's upgrades panel, for one car.
/// </summary>
public class UpgradesLogic : MonoBehaviour
{
    public event Action RefreshUpgradesEvent = delegate { };

    public GameObject Panel;
    public Text CarName;
    public int CarID;

    public void Init()
    {
        Hide();
    }

    public void Show(int carID)
    {
        CarID = carID;
        Panel.SetActive(true);
        CarName.text = ExtensionMethods.GetCarNameByID(carID);
        RefreshUpgradesEvent();
    }

    public void Hide()
    {
        Panel.SetActive(false);
    }
}
