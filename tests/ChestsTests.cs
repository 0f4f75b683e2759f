/*
 * Exercises the loot-box screen and the mission label in a running game, with the chest answers
 * fed in through ReplyChests and the latest request of a command read back with Last. The first
 * test is one long session: a Check reply lays out three chests, progress counters change the
 * labels, collecting the daily chest pays coins and restarts its timer, and a mission press with
 * no answer ends in the connection-lost dialog. The second builds a MissionText from bare widgets
 * and follows its label and button as the mission progress changes.
 */
using System.Linq;
using Lorvizo.Multiplayer.Managers;
using Sfs2X.Entities.Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ChestsTests : EngineTest
{
    /// <summary>
    /// The given pairs follow cheast_id, so Box(1, "seconds_to_unlock", 3726L) gives an entry with
    /// cheast_id 1 and seconds_to_unlock 3726.
    /// </summary>
    static ISFSObject Box(int id, params object[] pairs)
    {
        return Obj(new object[] { "cheast_id", id }.Concat(pairs).ToArray());
    }


    [Fact]
    public void ChestsScreenShowsOpensAndTimesOut()
    {
        var game = StartGame();
        var chests = ChestsManager.instance;
        Assert.Equal("Check", Last("cheast_request").GetUtfString("request_type"));
        // Chest 0 is the daily one, collected later through chestDaily, and chest 1 the champion
        // one; 0 seconds means unlocked, so Daily/On shows while the champion still counts down.
        ReplyChests("Check", Box(0, "seconds_to_unlock", 0L), Box(1, "seconds_to_unlock", 3726L), Box(2, "seconds_to_unlock", 0L));
        var view = ((GameObject)Object.Instantiate(Resources.Load("Test_Chests"))).GetComponent<ChestView>();
        Engine.RunFrame(0.01f);
        Assert.True(Shows(view, "Daily/On"));
        Assert.False(Shows(view, "Daily/Off"));
        // 3726 s is 01:02:06; the expected 01:02:05 means the label shows one second less once the
        // 0.01 s frame has run.
        Assert.Equal("01:02:05", view.chestChampion.currentState.text);
        Assert.False(Shows(view, "Champion/Icon"));
        Assert.True(Shows(view, "Mission/Off"));
        Assert.Equal("WIN 0 / 3 RACES", view.chestMission.currentState.text);

        // With the champion timer at zero, its label switches from the countdown to the progress,
        // 2 of 5, and its icon appears.
        ReplyChests("Check", Box(1, "seconds_to_unlock", 0L));
        chests.ChampionProgress = 2;
        Engine.RunFrame(0.01f);
        Assert.Equal("2 / 5", view.chestChampion.currentState.text);
        Assert.True(Shows(view, "Champion/Icon"));
        view.PressPanelChampion();
        Assert.Equal("Check", Last("cheast_request").GetUtfString("request_type"));

        int coins = ProgressManager.game.currency;
        // ReloadGame stays true from the collect request until the Collect reply arrives.
        view.chestDaily.but.onClick.Invoke();
        Assert.True(view.ReloadGame);
        Assert.Equal(0, Last("cheast_request").GetInt("cheast_id"));
        ReplyChests("Collect", Box(0, "isCollected", true));
        Assert.False(view.ReloadGame);
        Assert.InRange(ProgressManager.game.currency - coins, 50, 100);
        Assert.True(view.Opener.gameObject.activeSelf);
        Assert.Equal("+" + (ProgressManager.game.currency - coins), view.Opener.Coins.text);
        Assert.Equal("Open", view.DailyOpenCloseAnim.LastPlayed);
        Assert.False(view.chestMission.but.interactable);
        Assert.False(Shows(view, "Back"));
        // After collecting, the daily chest is restarted with 86400 seconds, one day, and its
        // panel turns to Off on the next frame.
        Assert.Equal(86400, Last("cheast_request").GetLong("seconds_to_unlock"));
        Engine.RunFrame(0.01f);
        Assert.True(Shows(view, "Daily/Off"));
        view.Opener.Close.onClick.Invoke();
        Assert.True(view.chestMission.but.interactable);
        Assert.True(Shows(view, "Back"));
        Frames(11);
        Assert.DoesNotContain(Engine.Roots, r => r.GetComponent<Window>() != null && r.activeSelf);

        chests.MissionProgress = 3;
        Engine.RunFrame(0.01f);
        Assert.True(Shows(view, "Mission/On"));
        view.PressPanelMission();
        // The mission press gets no server answer: no window after 9 s, the connection-lost dialog
        // by 10.5 s, and its second button leads back to the Connect scene.
        Frames(9);
        Assert.DoesNotContain(Engine.Roots, r => r.GetComponent<Window>() != null);
        Frames(1.5f);
        Assert.Equal("Connection lost!", Window.instance.Title.text);
        Window.instance.Buttons.GetChild(1).GetComponent<Button>().onClick.Invoke();
        Assert.Equal("Connect", SceneManager.GetActiveScene().name);
        Assert.Equal(GameManager.GameStage.Connect, game.CurrentStage);
    }

    [Fact]
    public void MissionLabelShowsProgressOrLeadsToTheLootBoxes()
    {
        var game = StartGame();
        var label = Make<Text>("Label");
        var button = Make<Button>("Get");
        var mission = Make<MissionText>("Mission", null, m => { m.Mission = label; m.but = button; });
        Assert.True(mission.gameObject.activeSelf);
        Assert.Equal("WIN 0 / 3 RACES", label.text);
        Assert.False(button.interactable);

        ChestsManager.instance.MissionProgress = 3;
        // Turning the object off and on again makes MissionText read the new progress.
        mission.gameObject.SetActive(false);
        mission.gameObject.SetActive(true);
        Assert.True(button.interactable);
        Assert.Equal("GET REWARD FROM THE LOOT BOX", label.text);
        button.onClick.Invoke();
        Assert.Equal(GameManager.GameStage.Chests, game.CurrentStage);
        Assert.Equal("Chests", SceneManager.GetActiveScene().name);

        // With isTutorialRace cleared, a new MissionText deactivates its own object.
        ProgressManager.game.isTutorialRace = false;
        var hidden = Make<MissionText>("Mission", null, m => { m.Mission = Make<Text>("Label"); });
        Assert.False(hidden.gameObject.activeSelf);
    }
}
