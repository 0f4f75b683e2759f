// Plain stand-in of the analytics service: it records each event and writes it to the log.
using System.Collections.Generic;
using UnityEngine;

public static class AnalyticsEvent
{
    public enum Category { race, video, no_video, chat, profile, currency_shop }
    public enum Action { quit_click, tixFreeCoins, free_coins, entered, clicked, avatars_click }
}

public static class AnalyticsManager
{
    public static readonly List<string> Events = new List<string>();

    public static void LogEvent(AnalyticsEvent.Category category, AnalyticsEvent.Action action, string label)
    {
        var e = category + " " + action + (string.IsNullOrEmpty(label) ? "" : " " + label);
        Events.Add(e);
        Debug.Log("AnalyticsManager.LogEvent " + e);
    }
}
