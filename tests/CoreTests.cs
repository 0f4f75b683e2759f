/*
 * Checks the game's core services in a running engine: start-up and reconnection, saving and
 * loading of progress, the lookup helpers in ExtensionMethods, avatar storage and the loading
 * panel. Progress moves between three places that the tests compare: the ProgressManager fields in
 * memory, the file at ProgressManager.FilePath and the set_progress request sent to GameServer.
 * Steps inside each test depend on their order, such as dropping the connection only after
 * StartGame has logged in, or restarting the engine after the quit message so that the saved state
 * must be read back.
 */
using System.IO;
using System.Linq;
using Lorvizo.Multiplayer.Managers;
using Sfs2X.Requests;
using Sfs2X.Server;
using SmartLocalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class CoreTests : EngineTest
{
    [Fact]
    public void StartReachesTheMainMenuConnectedWithTheSavedProgress()
    {
        // The save file is written before StartGame so that the currency and level checked below
        // can only come from loading it.
        File.WriteAllText(ProgressManager.FilePath, "{\"game\": {\"currency\": 777, \"level\": 3}}");
        var game = StartGame();
        Assert.Equal(GameManager.GameStage.MainMenu, game.CurrentStage);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.True(ConnectionManager.instance.IsConnected);
        Assert.Equal("127.0.0.1", GameServer.Host);
        // Start-up logs in once and sends two friend_api requests, and the session's own user id
        // becomes user_unique_id.
        Assert.Single(GameServer.Requests.OfType<LoginRequest>());
        Assert.Equal(MPConnection.Session.MySelf.Id, ConnectionManager.user_unique_id);
        Assert.Equal(2, GameServer.Sent("friend_api").Count);
        Assert.Equal(777, ProgressManager.game.currency);
        Assert.Equal(3, ProgressManager.game.level);
        Assert.DoesNotContain(Engine.Roots, r => r.name.StartsWith("Loading"));
        Assert.Same(game, GameManager.instance);

        var stages = new System.Collections.Generic.List<GameManager.GameStage>();
        // Stage changes are recorded from here on, so the drop below must cause exactly one
        // change, to Connect.
        game.OnStateChangeEvent += stages.Add;
        GameServer.Drop();
        Assert.Equal("Connect", SceneManager.GetActiveScene().name);
        Assert.Equal(new[] { GameManager.GameStage.Connect }, stages);
        // A Unity object converts to false once destroyed, so the GameManager must outlive the
        // return to the Connect scene.
        Assert.True(game);

        // With stopCheck set, a dropped connection no longer sends the game back to Connect; the
        // stage stays MainMenu.
        ConnectionManager.instance.stopCheck = true;
        game.LoadLevel(GameManager.ScenesNames.MainMenu, GameManager.GameStage.MainMenu);
        ConnectionManager.instance.Connect(null);
        GameServer.Drop();
        Assert.Equal(GameManager.GameStage.MainMenu, game.CurrentStage);
    }

    [Fact]
    public void ProgressIsSavedSentAndLoadedBack()
    {
        Connect();
        ProgressManager.game.currency = 1234;
        ProgressManager.settings.Resolution = new Vector2(800, 600);
        ProgressManager.cars[2].Buyed = true;
        // One save both writes the file and sends set_progress, with the whole text under str_0
        // when it fits.
        MPLogin.Save();
        Assert.Contains("1234", File.ReadAllText(ProgressManager.FilePath));
        Assert.Contains("1234", Last("set_progress").GetUtfString("str_0"));
        // Progress wider than ASCII is cut by the UTF string limit of 32767 bytes.
        var wide = new string('я', 20000);
        // Each 'я' takes 2 bytes in UTF-8, so 20000 of them make 40000 bytes and must be split
        // into at least two portions.
        MPRequests.SetProgress(wide);
        // Keys are ordered by length first, so str_10 would come after str_9 and not after str_1,
        // and the portions join back in numeric order.
        var portions = Last("set_progress").GetKeys().OrderBy(k => k.Length).ThenBy(k => k).Select(Last("set_progress").GetUtfString).ToList();
        Assert.All(portions, p => Assert.True(System.Text.Encoding.UTF8.GetByteCount(p) <= 32767));
        Assert.Equal(wide, string.Concat(portions));

        // Reset restores the defaults: 100 coins, one car bought and the video offer ready at
        // once.
        ProgressManager.instance.Reset();
        Assert.Equal(100, ProgressManager.game.currency);
        Assert.Equal(1, ProgressManager.cars.CarsBuyed);
        Assert.Equal("00:00:00", ProgressManager.offers.GetTimeToVideo());

        // Load reads back the file written by MPLogin.Save above.
        ProgressManager.Load();
        Assert.Equal(1234, ProgressManager.game.currency);
        Assert.Equal(600, ProgressManager.settings.Resolution.y);
        Assert.Equal(2, ProgressManager.cars.CarsBuyed);

        // Watched 29 minutes ago, the video still has some wait left, but less than a minute.
        ProgressManager.offers.LastVideoGeted = System.DateTime.UtcNow.AddMinutes(-29);
        Assert.StartsWith("00:00:", ProgressManager.offers.GetTimeToVideo());
        Assert.NotEqual("00:00:00", ProgressManager.offers.GetTimeToVideo());

        // A start, coins won in the free-coins window, the sound off, the application paused and quit.
        StartGame();
        int before = ProgressManager.game.currency;
        FreeCoinsWindow.instance.ShowWin();
        FreeCoinsWindow.instance.But.onClick.Invoke();
        int coins = ProgressManager.game.currency;
        Assert.True(coins > before);
        // The pause message writes the file, so the coins just won are already saved.
        Engine.SendApplicationMessage("OnApplicationPause", true);
        Assert.Contains("\"currency\":" + coins, File.ReadAllText(ProgressManager.FilePath));
        Make<SettingsView>("Settings", null, v => v.Content = new GameObject("Content")).Sound();
        Engine.SendApplicationMessage("OnApplicationQuit");
        // Engine.Reset and a progress reset clear memory and soundEnabled is forced on, so the
        // restart must bring back both the coins and the sound-off setting from what was saved.
        Engine.Reset();
        ProgressManager.instance.Reset();
        Audio.soundEnabled = true;
        StartGame();
        Assert.Equal(coins, ProgressManager.game.currency);
        Assert.False(Audio.soundEnabled);
    }

    [Fact]
    public void ExtensionMethodsFollowTheShippedData()
    {
        // These four codes take the Arialuni font; zh-TW, not among them, gets
        // Cleanvertising-Black.
        foreach (var code in new[] { "ja-JP", "zh-CN", "zh-CHT", "ko-KR" })
        {
            ProgressManager.settings.langCode = code;
            Assert.Equal("Arialuni", ExtensionMethods.GetFont().name);
        }
        ProgressManager.settings.langCode = "zh-TW";
        Assert.Equal("Cleanvertising-Black", ExtensionMethods.GetFont().name);

        Assert.Equal(Location.Dragon, ExtensionMethods.GetLocationByLevelName("Canyon"));
        Assert.Equal(2, ExtensionMethods.GetLevelIDByName("Dragon Pass"));
        // Unknown input falls back rather than fails: level id 1, an empty level name, a 64-wide
        // texture, power 0, a null car name and a car with power 0.
        Assert.Equal(1, ExtensionMethods.GetLevelIDByName("Nowhere"));
        Assert.Equal("Canyon", ExtensionMethods.GetLevelNameByNick("canyon"));
        Assert.Equal("", ExtensionMethods.GetLevelNameByID(9));
        Assert.Equal(64, ExtensionMethods.GetLevelTextureByNick("unknown").width);
        Assert.Equal(0.6f, ExtensionMethods.GetParticleColorNameByLoc(Location.Dragon).g);
        Assert.Equal(200, ExtensionMethods.GetCarPower(1));
        Assert.Equal(0, ExtensionMethods.GetCarPower(9));
        Assert.Equal(2, ExtensionMethods.GetCarIDByPrefabName("Car_Monster"));
        Assert.Equal(1, ExtensionMethods.GetCarIDByPrefab(ExtensionMethods.GetCarPrefabByID("Racer")));
        Assert.Null(ExtensionMethods.GetCarNameByID(9));
        Assert.Equal(0, ExtensionMethods.GetCarByName("Nobody").Power);
        ProgressManager.activeprog.activeCarID = 1;
        Assert.Equal(50, ExtensionMethods.GetCarComplexity);

        // 75.5 s is 1 min 15.5 s, written as minutes, seconds and milliseconds.
        Assert.Equal("01:15.500", ExtensionMethods.ConvertToMinutes(75.5f));
        Assert.Equal("ababab", ExtensionMethods.Characters("ab", 3));
        Assert.Equal("", ExtensionMethods.Characters("ab", -1));

        var root = new GameObject("Root");
        var child = new GameObject("Child");
        var grandchild = new GameObject("Grandchild");
        child.transform.SetParent(root.transform);
        grandchild.transform.SetParent(child.transform);
        root.SetTagRecursively("Player");
        Assert.Equal("Player", grandchild.tag);
    }

    [Fact]
    public void AvatarsAreSavedLoadedAndSent()
    {
        var avatarFile = Path.Combine(Application.persistentDataPath, "avatar.png");
        Connect();
        // The first read picks a default icon by realAvatarID and sends that id as set_avatar
        // local_id.
        var first = ExtensionMethods.GetRealAvatar();
        int id = ProgressManager.account.realAvatarID;
        Assert.Same(ExtensionMethods.DefaultIcons.Avatars[id], first);
        Assert.Equal(id, Last("set_avatar").GetInt("local_id"));

        var picture = new Texture2D(5, 3);
        // Id -1 with a texture means a custom picture: it is written to avatar.png and sent with
        // source "2".
        ExtensionMethods.SaveRealAvatar(-1, picture);
        Assert.True(File.Exists(avatarFile));
        Assert.Equal(-1, ProgressManager.account.realAvatarID);
        Assert.Equal("2", Last("set_avatar").GetUtfString("source"));
        Assert.Equal(5, ExtensionMethods.GetRealAvatar().width);

        // Choosing default icon 2 deletes avatar.png; a call with no arguments sends the current
        // id again.
        ExtensionMethods.SaveRealAvatar(2);
        Assert.False(File.Exists(avatarFile));
        Assert.Equal(2, Last("set_avatar").GetInt("local_id"));
        Assert.Same(ExtensionMethods.DefaultIcons.Avatars[2], ExtensionMethods.GetRealAvatar());
        ExtensionMethods.SaveRealAvatar();
        Assert.Equal(2, Last("set_avatar").GetInt("local_id"));

        // Offline, a custom picture is still written to the file, but nothing is sent and
        // realAvatarID keeps the last value sent, 2.
        GameServer.Drop();
        int sent = GameServer.Sent("set_avatar").Count;
        ExtensionMethods.SaveRealAvatar(-1, picture);
        Assert.True(File.Exists(avatarFile));
        Assert.Equal(sent, GameServer.Sent("set_avatar").Count);
        Assert.Equal(2, ProgressManager.account.realAvatarID);
    }

    [Fact]
    public void LoadingPanelShowsLocalizedProgress()
    {
        var panel = LoadingPanel.instance;
        panel.StartLoading();
        Assert.True(panel.gameObject.activeSelf);
        Assert.False(panel.Progress.gameObject.activeSelf);
        // ChangeProgress takes a localization key, shows its text with a font and makes the label
        // visible.
        panel.ChangeProgress("CONNECTING");
        Assert.True(panel.Progress.gameObject.activeSelf);
        Assert.Equal("CONNECTING...", panel.Progress.text);
        Assert.NotNull(panel.Progress.font);
        panel.StopLoading();
        Assert.False(panel.gameObject.activeSelf);

        Assert.Equal("CONNECTING...", LanguageManager.Instance.GetTextValue("CONNECTING"));
        // A key with no entry gives null, not the key itself.
        Assert.Null(LanguageManager.Instance.GetTextValue("NO SUCH KEY"));
    }
}
