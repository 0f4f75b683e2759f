/*
 * Tests in-race screens: the pause menu in GameLogic across the single, quick and offline race
 * types, stunt messages that react to the race command, and the garage's panel switching. Each
 * test builds its objects with Make or from test prefabs, acts through the public UI methods, and
 * checks time scale, audio, scenes, the game stage and object activity.
 */
using System.Linq;
using Lorvizo.DebugModule;
using Sfs2X.Requests;
using Sfs2X.Server;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class RaceTests : EngineTest
{
    [Fact]
    public void RaceMenuPausesQuitsAndMovesOn()
    {
        var game = StartGame();
        game.CurrentRaceType = GameManager.RaceType.SingleRace;
        var player = Make<PlayerController>("Player");
        player.idleAudio = player.gameObject.AddComponent<AudioSource>();
        player.nitro = player.gameObject.AddComponent<AudioSource>();
        player.idleAudio.Play();
        player.nitro.Play();
        var weather = Make<WeatherSystem>("Weather");
        var menu = Make<GameLogic>("Menu");

        // In a single race, pausing stops time and both player audio sources. After one second of
        // frames the weather has not moved, and after resuming it reaches x = 1.
        menu.Pause();
        Assert.Equal(0, Time.timeScale);
        Assert.False(player.idleAudio.isPlaying || player.nitro.isPlaying);
        Frames(1);
        Assert.Equal(0, weather.transform.localPosition.x);
        menu.Resume();
        Assert.Equal(1, Time.timeScale);
        Frames(1);
        Assert.Equal(1, weather.transform.localPosition.x, 3);
        game.CurrentRaceType = GameManager.RaceType.QuickRace;
        // In a quick race, pausing leaves the time scale at 1 and only stops the weather from
        // moving.
        menu.Pause();
        Assert.Equal(1, Time.timeScale);
        Assert.False(weather.Move);

        // FPS toggles the HUDFPS component: the first call adds it and the second removes it.
        menu.FPS();
        Assert.NotNull(menu.GetComponent<HUDFPS>());
        menu.FPS();
        Assert.Null(menu.GetComponent<HUDFPS>());

        var checkpoint = new GameObject("Checkpoint");
        checkpoint.transform.position = new Vector3(5, 2, 0);
        Make<EvacuationManager>("Evacuation", null, e => e.LastCheckpoint = checkpoint.transform);
        menu.Evacuator();
        Assert.Equal(new Vector3(5, 2, 0), player.transform.position);

        // Each read of Sound or Music flips the setting and returns the new value, so two reads go
        // from false back to true.
        Assert.False(menu.Sound);
        Assert.False(Audio.soundEnabled);
        Assert.True(menu.Sound);
        Assert.False(menu.Music);
        Assert.True(menu.Music);

        game.CurrentRaceType = GameManager.RaceType.OfflineRace;
        Time.timeScale = 0;
        menu.Finish();
        Assert.Equal(1, Time.timeScale);
        Time.timeScale = 0;
        menu.Loose();
        Assert.Equal(1, Time.timeScale);

        // Moving on from a quick race with a multiplayer race manager present loads the Lobby
        // scene and sends one request to leave the room.
        Make<MultiplayerRaceManager>("Multiplayer");
        game.CurrentRaceType = GameManager.RaceType.QuickRace;
        menu.NextRace();
        Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
        Assert.Single(GameServer.Requests.OfType<LeaveRoomRequest>());

        game.CurrentRaceType = GameManager.RaceType.SingleRace;
        Time.timeScale = 0;
        // Quitting a single race restores time, opens SinglePlayerLobby, logs the quit event, and
        // adds no further leave-room request.
        menu = Make<GameLogic>("Menu");
        menu.MainMenu();
        Assert.Equal(1, Time.timeScale);
        Assert.Equal("SinglePlayerLobby", SceneManager.GetActiveScene().name);
        Assert.Equal(GameManager.GameStage.SingleRace, game.CurrentStage);
        Assert.Contains("race quit_click", AnalyticsManager.Events);
        Assert.Single(GameServer.Requests.OfType<LeaveRoomRequest>());

        game.CurrentRaceType = GameManager.RaceType.OfflineRace;
        Make<GameLogic>("Menu").NextRace();
        Assert.Equal("OfflineLobby", SceneManager.GetActiveScene().name);
        Time.timeScale = 0;
        Make<GameLogic>("Menu").MainMenu();
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(GameManager.GameStage.MainMenu, game.CurrentStage);
    }

    [Fact]
    public void StuntMessagesShowOnlyWhileTheRaceRuns()
    {
        var race = Make<RaceEntity>("Race");
        var messages = ((GameObject)Object.Instantiate(Resources.Load("Test_Messages"))).GetComponent<MessagesManager>();
        Make<GameView>("GameView", null, v => v.messagesManager = messages);
        Assert.Same(messages, MessagesManager.instance);
        Engine.RunFrame(0.1f);
        var flips = messages.Messages[0].Messages;
        Assert.False(flips[0].gameObject.activeSelf);

        messages.ShowMessage(MessagesManager.Type.FrontFlip);
        Assert.False(flips[0].gameObject.activeSelf);

        // Before the race starts, ShowMessage does nothing. Once it is running, repeated flips
        // fill slots 40 units apart with a tilt of at most 10 degrees.
        race.RaceComand = RaceManagerBase.RaceComands.Start;
        messages.ShowMessage(MessagesManager.Type.FrontFlip, false);
        messages.ShowMessage(MessagesManager.Type.FrontFlip, false);
        messages.ShowMessage(MessagesManager.Type.FrontFlip, false);
        Assert.True(flips[0].gameObject.activeSelf && flips[1].gameObject.activeSelf);
        Assert.Equal(0, flips[0].transform.localPosition.y);
        Assert.Equal(-40, flips[1].transform.localPosition.y);
        Assert.InRange(flips[1].transform.eulerAngles.z, -10, 10);
        // ChangeMessage updates the text of the newest shown slot, here to "FLIP x2", and leaves
        // the other message types hidden.
        messages.ChangeMessage(MessagesManager.Type.FrontFlip, "x2");
        Assert.Equal("FLIP x2", flips[1].GetComponentInChildren<UnityEngine.UI.Text>().text);
        Assert.False(messages.Messages[1].Messages[0].gameObject.activeSelf);

        // HideMessage has no effect after the race finishes. While the race runs, it clears every
        // flip slot within two seconds.
        race.RaceComand = RaceManagerBase.RaceComands.Finish;
        messages.HideMessage(MessagesManager.Type.FrontFlip);
        Frames(2);
        Assert.True(flips[0].gameObject.activeSelf);
        race.RaceComand = RaceManagerBase.RaceComands.Start;
        messages.HideMessage(MessagesManager.Type.FrontFlip);
        Frames(2);
        Assert.False(flips[0].gameObject.activeSelf || flips[1].gameObject.activeSelf);
    }

    [Fact]
    public void GarageShowsOnePanelAndBlocksTheShopForCarsNotOwned()
    {
        var garage = ((GameObject)Object.Instantiate(Resources.Load("Test_Garage"))).GetComponent<GarageLogic>();
        Engine.RunFrame(0.1f);
        // Multitouch is turned off while the garage is active and back on once it is deactivated.
        Assert.False(Input.multiTouchEnabled);
        bool Shows(string path) => garage.transform.FindChild(path + "/Panel").gameObject.activeSelf;
        Assert.True(Shows("Cars") && !Shows("Tuning") && !Shows("Upgrades"));
        Assert.Equal("Buggy", garage.CarsWindow.Name.text);

        // Selecting car 1 blocks the shop and shows its power. The upgrades window keeps car id 1
        // even after car 0 is selected and upgrades are reopened.
        garage.CarsScroll.Select(1);
        Assert.True(garage.BlockedShop);
        Assert.Equal("200", garage.CarsWindow.Power.text);
        garage.ShowUpgrades();
        Assert.True(!Shows("Cars") && !Shows("Tuning") && Shows("Upgrades"));
        Assert.Equal(1, garage.UpgradesWindow.CarID);
        garage.CarsScroll.Select(0);
        garage.ShowUpgrades();
        Assert.Equal(1, garage.UpgradesWindow.CarID);
        Assert.False(garage.BlockedShop);
        garage.ShowTuning();
        Assert.True(!Shows("Cars") && Shows("Tuning") && !Shows("Upgrades"));
        garage.ShowCars();
        Assert.True(Shows("Cars") && !Shows("Tuning") && !Shows("Upgrades"));

        garage.gameObject.SetActive(false);
        Assert.True(Input.multiTouchEnabled);
    }
}
