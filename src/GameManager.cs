using UnityEngine;
using UnityEngine.SceneManagement;
using System;

/// <summary>
/// The start of the game, kept across scenes: it loads the progress, connects, and then keeps the
/// current stage of the menus.
/// </summary>
public class GameManager : MonoBehaviour
{
    public enum GameStage
    {
        none, Start, Connect, MainMenu, SettingMenu, Restor, FreeCoins, Chests, Results, FriendsRace, Race,
        Leaderboard, FinishRace, Credits, Help, Notifications, Language, CurrencyShop, SingleRace
    }

    public enum ScenesNames
    {
        MainMenu, SinglePlayerLobby, Lobby, OfflineLobby, Chests, Connect, Friendslobby
    }

    public enum RaceType
    {
        OfflineRace, SingleRace, QuickRace
    }

    public static GameManager instance;

    public event Action<GameStage> OnStateChangeEvent = delegate { };

    public GameStage CurrentStage;
    public RaceType CurrentRaceType;
    public bool isCheat;

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        ProgressManager.Load();
        Audio.soundEnabled = ProgressManager.settings.isSound;
        Audio.musicEnabled = ProgressManager.settings.isMusic;
        OnStateChange(GameStage.Start);
        LoadingPanel.instance.StartLoading();
        LoadingPanel.instance.ChangeProgress("CONNECTING");
        ConnectionManager.instance.Connect(() =>
        {
            LoadingPanel.instance.StopLoading();
            TopPanelView.instance.Init();
            PopUpsManager.instance.init();
            LoadLevel(ScenesNames.MainMenu, GameStage.MainMenu);
        });
    }

    // The two messages a game on a phone gets before it may be closed: the progress is saved.
    void OnApplicationPause(bool paused)
    {
        if (paused)
            MPLogin.Save();
    }

    void OnApplicationQuit()
    {
        MPLogin.Save();
    }

    public void LoadLevel(ScenesNames scene, GameStage stage)
    {
        SceneManager.LoadScene(scene.ToString());
        OnStateChange(stage);
    }

    public void OnStateChange(GameStage stage)
    {
        CurrentStage = stage;
        OnStateChangeEvent(stage);
    }
}
