using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lorvizo.Multiplayer.Friends;
using Lorvizo.Multiplayer.Managers;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Server;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from an empty scene and drives it frame by frame through the engine stand-in.
public abstract class EngineTest
{
    // The game's static events as they start, before any script subscribed.
    static readonly Dictionary<FieldInfo, object> events = new Dictionary<FieldInfo, object>();

    static EngineTest()
    {
        foreach (var type in new[] { typeof(MPRequests), typeof(FriendsManager), typeof(MPRoom), typeof(DefaultAvatarMenu), typeof(FacebookBtnLogic) })
            foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                    events[field] = field.GetValue(null);
    }

    protected EngineTest()
    {
        foreach (var e in events)
            e.Key.SetValue(null, e.Value);
        Engine.Reset();
        GameServer.Reset();
        MPConnection.Session = new SmartFox();
        var data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", data);
        ProgressManager.instance.Reset();
        Lorvizo.InAppPurchases.InAppManager.ClearPaid();
        FriendsManager.AllFriends.Clear();
        FriendsManager.PendingRequests.Clear();
        FriendsManager.QRInvitations.Clear();
        FriendsLogic.QRRequestFriend = 0;
        FriendsLogic.isFriendsRaceStarted = false;
    }

    // The game as the first scene starts it, run until its main menu.
    protected static GameManager StartGame()
    {
        var game = new GameObject("GameManager").AddComponent<GameManager>();
        for (int i = 0; i < 30 && game.CurrentStage != GameManager.GameStage.MainMenu; i++)
            Engine.RunFrame(0.1f);
        return game;
    }

    // A new object under parent, inactive while the script's fields are wired when wired is given.
    protected static T Make<T>(string name, Transform parent = null, Action<T> wire = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent);
        var c = go.AddComponent<T>();
        if (wire != null) wire(c);
        go.SetActive(true);
        return c;
    }

    // A new session, connected and logged in, with the multiplayer layer listening to it.
    protected static SmartFox Connect()
    {
        GameServer.Reset();
        var sfs = new SmartFox();
        MPConnection.Session = sfs;
        sfs.Connect("127.0.0.1", 9933);
        sfs.Send(new LoginRequest("", "", "Game"));
        MPRequests.Init();
        FriendsManager.Init(false);
        GameServer.Requests.Clear();
        return sfs;
    }

    // An SFSObject from key and value pairs, each value put with its own type.
    protected static SFSObject Obj(params object[] pairs)
    {
        var o = new SFSObject();
        for (int i = 0; i < pairs.Length; i += 2)
        {
            var key = (string)pairs[i];
            switch (pairs[i + 1])
            {
                case int v: o.PutInt(key, v); break;
                case long v: o.PutLong(key, v); break;
                case bool v: o.PutBool(key, v); break;
                case double v: o.PutDouble(key, v); break;
                case string v: o.PutUtfString(key, v); break;
                case int[] v: o.PutIntArray(key, v); break;
                case short[] v: o.PutShortArray(key, v); break;
                case ISFSArray v: o.PutSFSArray(key, v); break;
            }
        }
        return o;
    }

    protected static SFSArray Arr(params ISFSObject[] items)
    {
        var a = new SFSArray();
        foreach (var item in items) a.AddSFSObject(item);
        return a;
    }

    // The server's answer to a loot-box request, with these boxes.
    protected static void ReplyChests(string request, params ISFSObject[] chests)
    {
        GameServer.Reply("cheast_request", Obj("request_type", request, "success", Arr(chests)));
    }

    protected static ISFSObject Last(string cmd)
    {
        return GameServer.Sent(cmd).LastOrDefault();
    }

    protected static bool Shows(Component root, string path)
    {
        return root.transform.FindChild(path).gameObject.activeInHierarchy;
    }

    protected static void Frames(float seconds, float step = 0.1f)
    {
        for (float t = 0; t < seconds - 1e-4f; t += step) Engine.RunFrame(step);
    }
}
