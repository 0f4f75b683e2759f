// The host: creates the start object as the first scene would, runs frames until the main menu is
// loaded, prints the active objects and their texts, and quits.
using System;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    static int Main()
    {
        new GameObject("GameManager").AddComponent<GameManager>();
        for (int frame = 0; frame < 600 && GameManager.instance.CurrentStage != GameManager.GameStage.MainMenu; frame++)
            Engine.RunFrame(1f / 30);
        for (int frame = 0; frame < 5; frame++)
            Engine.RunFrame(1f / 30);
        Console.WriteLine("Stage: " + GameManager.instance.CurrentStage + ", connected: " + ConnectionManager.instance.IsConnected);
        foreach (var root in Engine.Roots)
            Print(root, 0);
        Engine.SendApplicationMessage("OnApplicationQuit");
        return GameManager.instance.CurrentStage == GameManager.GameStage.MainMenu ? 0 : 1;
    }

    static void Print(GameObject go, int depth)
    {
        if (!go.activeSelf)
            return;
        var text = go.GetComponent<Text>();
        Console.WriteLine(new string(' ', depth * 2) + go.name + (text != null && text.text != "" ? ": " + text.text : ""));
        foreach (Transform child in go.transform)
            Print(child.gameObject, depth + 1);
    }
}
