/*
 * Init hides the panel. Show activates it before raising RefreshTiningEvent, so handlers run while
 * it is active.
 */
using UnityEngine;
using System;

/// <summary>
/// The garage's tuning panel.
/// </summary>
public class TuningLogic : MonoBehaviour
{
    public event Action RefreshTiningEvent = delegate { };

    public GameObject Panel;

    public void Init()
    {
        Hide();
    }

    public void Show()
    {
        Panel.SetActive(true);
        RefreshTiningEvent();
    }

    public void Hide()
    {
        Panel.SetActive(false);
    }
}
