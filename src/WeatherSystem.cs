using UnityEngine;

/// <summary>
/// The race's weather, drifting with the wind while Move is set.
/// </summary>
public class WeatherSystem : MonoBehaviour
{
    public static WeatherSystem instance;

    public bool Move = true;
    public float Wind = 1f;

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        if (Move)
            transform.localPosition = transform.localPosition + new Vector3(Wind * Time.deltaTime, 0, 0);
    }
}
