using UnityEngine;
using System;

/// <summary>
/// The Facebook login button; OnFBCarEvent tells of the car rewarded for the login.
/// </summary>
public class FacebookBtnLogic : MonoBehaviour
{
    public static event Action<int> OnFBCarEvent = delegate { };
}
