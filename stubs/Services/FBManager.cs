// Plain stand-in of the Facebook sign-in: never initialised, never logged in.
using UnityEngine;

public static class FBManager
{
    public static bool isInited { get; private set; }
    public static bool isLogged { get; private set; }

    public static void LogOut()
    {
        isLogged = false;
        Debug.Log("FBManager.LogOut");
    }
}
