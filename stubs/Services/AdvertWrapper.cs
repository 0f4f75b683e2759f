// Plain stand-in of the advert service: a video plays at once and is reported watched.
using System;
using UnityEngine;

public class AdvertWrapper
{
    static AdvertWrapper _instance;
    public static AdvertWrapper instance { get { return _instance ?? (_instance = new AdvertWrapper()); } }

    public void ShowSpilVideo(bool rewarded, string placement, Action<bool> onFinished, Action onNoVideo)
    {
        Debug.Log("AdvertWrapper.ShowSpilVideo " + placement);
        onFinished(true);
    }
}
