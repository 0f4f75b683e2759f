/*
 * Switches the garage between three windows (cars, upgrades and tuning), with State holding the
 * one shown and PrevState the one to hide on the next switch. InitGarage initializes every window,
 * subscribes RefreshAll to their refresh events and CheckCar to car-scroll changes, then opens the
 * cars window. BlockedShop tracks whether the selected car is unbought.
 */
using UnityEngine;

public class GarageLogic : MonoBehaviour
{

    [Header("CarScroll")]
    public CarSellectModule CarsScroll;
    
    [Header("Windows")]
    public CarsLogic CarsWindow;
    public TuningLogic TuningWindow;
    public UpgradesLogic UpgradesWindow;

    public CurrentState PrevState;
    public CurrentState State;

    public enum CurrentState
    {
        none,
        Car,
        Upgrades,
        Tuning
    }

    public virtual void OnEnable()
    {
        // Multi-touch is off only while the garage is enabled and is turned back on when it is
        // disabled.
        Input.multiTouchEnabled = false;
    }
    public virtual void OnDisable()
    {
        Input.multiTouchEnabled = true;
    }

    public void Start()
    {
        InitGarage();
    }

    public virtual void InitGarage()
    {
        CarsWindow.Init();
        CarsWindow.RefreshCarsEvent += RefreshAll;
        TuningWindow.Init();
        TuningWindow.RefreshTiningEvent += RefreshAll;
        UpgradesWindow.Init();
        UpgradesWindow.RefreshUpgradesEvent += RefreshAll;
        // An upgrade refresh also redraws the stats of the car selected in the scroll.
        UpgradesWindow.RefreshUpgradesEvent += () => { CarsWindow.RefreshStats(CarsScroll.ActiveCar); };
        ShowCars();
        CarsScroll.OnChange += CheckCar;
    }
    public virtual void ShowCars()
    {
        // Re-selecting the current window does nothing, so it is never shown twice.
        if (State == CurrentState.Car)
        {
            return;
        }
        State = CurrentState.Car;
        CarsWindow.Show();
        // Only the window recorded in PrevState is hidden; when PrevState is none, as on the first
        // call, nothing is hidden.
        if (PrevState == CurrentState.Tuning)
        {
            TuningWindow.Hide();
        }
        if (PrevState == CurrentState.Upgrades)
        {
            UpgradesWindow.Hide();
        }
        PrevState = CurrentState.Car;
    }
    public virtual void ShowUpgrades()
    {
        if (State == CurrentState.Upgrades)
        {
            return;
        }
        State = CurrentState.Upgrades;
        // Upgrades are shown for the car ID at the active scroll index.
        UpgradesWindow.Show(CarsScroll.Cars[CarsScroll.ActiveCar]);
        if (PrevState == CurrentState.Car)
        {
            CarsWindow.Hide();
        }
        if (PrevState == CurrentState.Tuning)
        {
            TuningWindow.Hide();
        }
        PrevState = CurrentState.Upgrades;
    }
    public virtual void ShowTuning()
    {
        if (State == CurrentState.Tuning)
        {
            return;
        }
        State = CurrentState.Tuning;
        TuningWindow.Show();
        if (PrevState == CurrentState.Car)
        {
            CarsWindow.Hide();
        }
        if (PrevState == CurrentState.Upgrades)
        {
            UpgradesWindow.Hide();
        }
        PrevState = CurrentState.Tuning;
    }
    /// <summary>
    /// carNum is a scroll index, mapped to a car ID through CarsScroll.Cars.
    /// </summary>
    public void CheckCar(int carNum)
    {
        BlockShop(CarsScroll.Cars[carNum]);
    }

    public bool BlockedShop = true;
    public virtual void BlockShop(int carID)
    {
        // The shop stays blocked while the car is not bought.
        BlockedShop = !ProgressManager.cars[carID].Buyed;
    }

    
    public virtual void RefreshAll()
    {
        BlockShop(CarsScroll.Cars[CarsScroll.ActiveCar]);
    }
}
