// Plain stand-in of the publisher's SDK: it records each wallet update and writes it to the log.
using System.Collections.Generic;
using UnityEngine;

public static class SpilWrapper
{
    public static readonly List<string> Calls = new List<string>();

    public static void WalletUpdate(int wallet, int delta, string reason, int a = 0, int b = 0)
    {
        var call = "WalletUpdate " + wallet + " " + delta + " " + reason;
        Calls.Add(call);
        Debug.Log("SpilWrapper." + call);
    }
}
