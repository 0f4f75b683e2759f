using System.IO;
using System.Linq;
using Sfs2X.Server;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class TopPanelTests : EngineTest
{
    /// <summary>
    /// Finds a button by its slash-separated path under the view, so a test can invoke its click
    /// handler directly.
    /// </summary>
    static Button Btn(Component view, string path)
    {
        return view.transform.FindChild(path).GetComponent<Button>();
    }


    [Fact]
    public void TopPanelShowsTheProgressLayoutsAndOpensItsWindows()
    {
        var game = StartGame();
        var panel = TopPanelView.instance;
        ProgressManager.game.currency = 250;
        ProgressManager.game.exp = 30;
        ProgressManager.game.Tickets = 4;
        // A frame runs so the panel shows the values set above before they are read.
        Engine.RunFrame(0.1f);
        Assert.Equal("250", panel.Coins[0].text);
        Assert.Equal("4", panel.Fuel[0].text);
        Assert.Equal("1", panel.Rang[0].text);
        Assert.Equal("30/100", panel.Exp[0].text);
        // Experience 30 of 100 fills 0.3 of the bar, and 4 tickets fill 0.8 of the fuel bar, which
        // matches a maximum of five.
        Assert.Equal(0.3f, panel.ProgressBars[0].fillAmount, 3);
        Assert.Equal(0.8f, panel.FuelBars[0].fillAmount, 3);
        Assert.Equal("Player", panel.Name.text);
        Assert.Same(ExtensionMethods.DefaultIcons.Avatars[ProgressManager.account.realAvatarID], panel.Avatar.texture);
        Assert.Equal(Color.white, panel.CurrentBuyedCars.color);
        // With every car marked as bought the panel counts 20 and tints the count's blue channel
        // to 249/255, where it was plain white before.
        ProgressManager.cars[19].Buyed = true;
        ProgressManager.cars.list.ForEach(c => c.Buyed = true);
        Engine.RunFrame(0.1f);
        Assert.Equal("20", panel.CurrentBuyedCars.text);
        Assert.Equal(249f / 255f, panel.CurrentBuyedCars.color.b, 3);

        ProgressManager.game.isPremium = ProgressManager.game.isPremiumTime = true;
        // 3726 seconds is 1 hour, 2 minutes and 6 seconds, giving "01:02:06"; after 1.5 seconds of
        // frames the shown seconds fall from 06 to 04.
        ChestsManager.instance.PremiumTime = 3726;
        panel.ResetPersonalData();
        Assert.True(panel.VIP.activeSelf);
        Assert.True(panel.VIPTimer.activeSelf);
        Assert.Equal("01:02:06", panel.Timer.text);
        Frames(1.5f);
        Assert.Equal("01:02:04", panel.Timer.text);

        // An empty reply to the "Check" chest request, followed by re-entering the main menu,
        // makes the chests marker show.
        ReplyChests("Check");
        game.OnStateChange(GameManager.GameStage.MainMenu);

        Assert.True(Shows(panel, "Top/Chests/Marker"));
        // Once all three chests have 60 seconds left, the marker is hidden at the next stage
        // change.
        ChestsManager.instance.TimeLeft = new float[] { 60, 60, 60 };
        // A race hides both the top bar and the back bar, and the settings stage shows both but
        // leaves the coin buttons disabled.
        game.OnStateChange(GameManager.GameStage.Race);
        Assert.False(Shows(panel, "Top"));
        Assert.False(Shows(panel, "Back"));
        game.OnStateChange(GameManager.GameStage.SettingMenu);
        Assert.True(Shows(panel, "Top") && Shows(panel, "Back"));
        Assert.False(panel.CoinsBtns[0].Btn.interactable);
        Assert.False(Shows(panel, "Top/Chests/Marker"));
        game.OnStateChange(GameManager.GameStage.MainMenu);
        Assert.False(Shows(panel, "Back"));
        Assert.True(panel.FuelBtns[0].Btn.interactable);

        // An offer that starts now shows a countdown that begins at 23:59.
        ProgressManager.offers.Offer1Start = System.DateTime.UtcNow;
        game.OnStateChange(GameManager.GameStage.MainMenu);
        Assert.True(panel.specialOfferSale.activeSelf);
        Assert.StartsWith("23:59:", panel.offerTimerTxt.text);

        Btn(panel, "Top/Settings").onClick.Invoke();
        Assert.Equal(GameManager.GameStage.SettingMenu, game.CurrentStage);
        Btn(panel, "Back/Prev").onClick.Invoke();
        Assert.Equal(GameManager.GameStage.MainMenu, game.CurrentStage);
        Btn(panel, "Top/CoinsBtn").onClick.Invoke();
        Assert.Equal(GameManager.GameStage.CurrencyShop, game.CurrentStage);
        Btn(panel, "Top/FB").onClick.Invoke();
        Assert.True(FBBanerWindow.instance.gameObject.activeSelf);
        Btn(panel, "Top/Avatar").onClick.Invoke();
        Assert.True(PlayerSettingsView.instance.Content.activeSelf);
        Assert.True(ProgressManager.game.isFirstOpenProfile);
        Btn(panel, "Top/GCAchievs").onClick.Invoke();
        Assert.Contains("GameCenterWrapper.AchievementsShow", Debug.Logs);
        Btn(panel, "Top/Leaderboard").onClick.Invoke();
        Assert.Equal(GameManager.GameStage.Leaderboard, game.CurrentStage);

        // A "king_get" reply with an empty country hides the country object, and a non-empty
        // country shows it.
        GameServer.Reply("king_get", Obj("source", "local", "local_id", 1, "nickname", "Boss", "country", ""));
        Assert.True(panel.PanelNK.activeSelf);
        Assert.Equal("Boss", panel.NameNK.text);
        Assert.False(panel.CountryNKGO.activeSelf);
        GameServer.Reply("king_get", Obj("source", "local", "local_id", 1, "nickname", "Boss", "country", "Country"));
        Assert.True(panel.CountryNKGO.activeSelf);

        Btn(panel, "Top/Chests").onClick.Invoke();
        Assert.Equal(GameManager.GameStage.Chests, game.CurrentStage);
        // This button loads the scene named MainMenu instead of changing the stage.
        Btn(panel, "Back/ToMainMenu").onClick.Invoke();
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void PremiumTimerShowsLoadingWhenNegative()
    {
        StartGame();
        ProgressManager.game.isPremiumTime = true;
        ChestsManager.instance.PremiumTime = -1;
        TopPanelView.instance.ResetPersonalData();
        Assert.Equal("LOADING", TopPanelView.instance.Timer.text);
        ProgressManager.game.isPremiumTime = false;
        TopPanelView.instance.ResetPersonalData();
        Assert.Equal(0, ChestsManager.instance.PremiumTime);
    }

    [Fact]
    public void ProfileShowsStatisticsRenamesAndChangesTheAvatar()
    {
        StartGame();
        // An air time of 125 is shown as "12.5", a tenth of the stored value.
        ProgressManager.statistics.Total_Air_Time = 125;
        ProgressManager.statistics.crown = 7;
        var profile = PlayerSettingsView.instance;
        profile.Show();
        Engine.RunFrame(0.1f);
        // Showing the profile sends exactly one "get_stat" request.
        Assert.Single(GameServer.Sent("get_stat"));
        Assert.Equal("1", profile.Rank.text);
        Assert.Equal("0 / 100", profile.Exp.text);
        Assert.Equal(ConnectionManager.user_unique_id.ToString(), profile.ID.text);
        Assert.Equal("7", profile.FirstPlases.text);
        Assert.Equal("UNSIGNED", profile.Country.text);
        Assert.Equal(new[] { "Friends in Game", "Nitro King", "Total Air Time" }, profile.StatList.Select(s => s.Name.text));
        Assert.Equal("12.5", profile.StatList[2].Value.text);
        Assert.Same(profile.StatList[0].obj.transform.parent, profile.StatList[2].obj.transform.parent);

        // Quotes and backticks are removed, and "John" is sent as its UTF-8 bytes widened to
        // shorts under "arr_0".
        profile.UserName.text = "Jo'h\"n`";
        profile.UserName.onEndEdit.Invoke(profile.UserName.text);
        Assert.Equal(System.Text.Encoding.UTF8.GetBytes("John").Select(b => (short)b), Last("set_username").GetShortArray("arr_0"));
        GameServer.Reply("set_username", Obj("new_name", "John"));
        Assert.Equal("John", ProgressManager.account.playerName);
        GameServer.Reply("set_username", Obj("exists", "John"));
        Assert.Equal("USERNAME ALREADY EXISTS", Window.instance.Title.text);

        // A rejected name brings back the last name and opens a warning, and no second
        // "set_username" request is sent.
        profile.UserName.text = "BullShit";
        profile.UserName.onEndEdit.Invoke(profile.UserName.text);
        Assert.Equal("John", profile.UserName.text);
        Assert.Equal("Warning!", Window.instance.Title.text);
        Assert.Single(GameServer.Sent("set_username"));

        profile.ChangeIcon.onClick.Invoke();
        var avatars = profile.transform.FindChild("Content/DefaultAvatars/Avatars");
        Assert.True(avatars.gameObject.activeSelf);
        // The third default avatar sends "set_avatar" with local_id 2 and shows that icon at once.
        avatars.GetChild(2).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(2, Last("set_avatar").GetInt("local_id"));
        Assert.Same(ExtensionMethods.DefaultIcons.Avatars[2], profile.Icon.texture);

        profile.AddCamera.onClick.Invoke();
        Assert.False(ConnectionManager.instance.stopCheck);
        // A 6 by 4 picture is cropped to 4 wide, saved as avatar.png, and after Hide the top panel
        // shows it 4 tall.
        profile.AvatarChanged(new Texture2D(6, 4));
        Assert.True(profile.CropMenu.activeSelf);
        profile.Cutter.Done.onClick.Invoke();
        Assert.False(profile.CropMenu.activeSelf);
        Assert.Equal(4, ((Texture2D)profile.Icon.texture).width);
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "avatar.png")));

        profile.Hide();
        Assert.False(profile.Content.activeSelf);
        Assert.Equal("John", TopPanelView.instance.Name.text);
        Assert.Equal(4, ((Texture2D)TopPanelView.instance.Avatar.texture).height);
    }
}
