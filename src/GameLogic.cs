using UnityEngine;

public class GameLogic : MonoBehaviour {
    /// <summary>
    /// Set by Pause and cleared by Resume; nothing in this class reads it, so other code can use it
    /// to check the pause state.
    /// </summary>
    public bool Paused;

	public void Pause(){
		// Only offline and single races freeze time; other race types keep simulating while the
		// pause flag is set.
		if (GameManager.instance.CurrentRaceType == GameManager.RaceType.OfflineRace || GameManager.instance.CurrentRaceType == GameManager.RaceType.SingleRace) {
			Time.timeScale = 0;
		}

		if (PlayerController.instance.idleAudio != null) {
			PlayerController.instance.idleAudio.Stop ();
		}
        if(PlayerController.instance.nitro != null)
        {
            PlayerController.instance.nitro.Stop();
        }

		// Stops the weather motion, which time scale may not freeze in race types that keep time
		// running.
		WeatherSystem.instance.Move = false;
		Paused = true;
	}
	public void Resume(){

		if (GameManager.instance.CurrentRaceType == GameManager.RaceType.OfflineRace || GameManager.instance.CurrentRaceType == GameManager.RaceType.SingleRace) {
			Time.timeScale = 1;
		}

		WeatherSystem.instance.Move = true;
		Paused = false;
	}

    bool showFPS = false;
	/// <summary>
	/// Each call flips showFPS: odd calls add the HUDFPS component to this object and even calls
	/// destroy it.
	/// </summary>
	public void FPS(){ 
		showFPS = !showFPS;
		if (showFPS) {
			gameObject.AddComponent<Lorvizo.DebugModule.HUDFPS>();

		} else {
			Destroy (gameObject.GetComponent<Lorvizo.DebugModule.HUDFPS>());
		}
	}

	/// <summary>
	/// Finish and Loose only restore normal time for offline and single races, the same cases that
	/// Pause freezes.
	/// </summary>
	public void Finish() { 
		if (GameManager.instance.CurrentRaceType == GameManager.RaceType.OfflineRace || GameManager.instance.CurrentRaceType == GameManager.RaceType.SingleRace) {
			Time.timeScale = 1;
		}
	}
	public void Loose() {
		if (GameManager.instance.CurrentRaceType == GameManager.RaceType.OfflineRace || GameManager.instance.CurrentRaceType == GameManager.RaceType.SingleRace) {
			Time.timeScale = 1;
		}
	}

	public void MainMenu(){ 
		// Ends any multiplayer session before changing scene.
		if (FindObjectOfType<MultiplayerRaceManager> ())
			MultiplayerRaceManager.instance.Quit ();
        
        // Both branches reset the time scale, because offline and single races may have been paused.
        if (GameManager.instance.CurrentRaceType != GameManager.RaceType.SingleRace) {
            Time.timeScale = 1;
            GameManager.instance.LoadLevel (GameManager.ScenesNames.MainMenu, GameManager.GameStage.MainMenu);
        } else {
            Time.timeScale = 1;
            GameManager.instance.LoadLevel (GameManager.ScenesNames.SinglePlayerLobby, GameManager.GameStage.SingleRace);
        }

        // Logs the quit with an empty label after the scene load has been requested.
        AnalyticsManager.LogEvent(AnalyticsEvent.Category.race, AnalyticsEvent.Action.quit_click, string.Empty);
    }
    public void Evacuator()
    {
        EvacuationManager.instance.Evacuate();
    }

	public void NextRace(){
		
		if (FindObjectOfType<MultiplayerRaceManager> ())
			MultiplayerRaceManager.instance.Quit ();

		if (GameManager.instance.CurrentRaceType == GameManager.RaceType.OfflineRace || GameManager.instance.CurrentRaceType == GameManager.RaceType.SingleRace) {
			Time.timeScale = 1;
		}

		// Quick races return to Lobby; every other race type, single races included, goes to
		// OfflineLobby.
		if(GameManager.instance.CurrentRaceType == GameManager.RaceType.QuickRace)
			GameManager.instance.LoadLevel(GameManager.ScenesNames.Lobby, GameManager.GameStage.none);
		else
			GameManager.instance.LoadLevel(GameManager.ScenesNames.OfflineLobby, GameManager.GameStage.none);
	}

    public bool Sound
    {
        get
        {
            // Each read of Sound flips the saved setting before returning it, so reading the
            // property is a toggle: starting from true, the first read returns false and the
            // second returns true.
            ProgressManager.settings.isSound = !ProgressManager.settings.isSound;
            Audio.soundEnabled = ProgressManager.settings.isSound;
            return ProgressManager.settings.isSound;
        }
    }
    public bool Music {
        get
        {
            // Music toggles the same way on every read, keeping Audio.musicEnabled in step with
            // the saved setting.
            ProgressManager.settings.isMusic = !ProgressManager.settings.isMusic;
            Audio.musicEnabled = ProgressManager.settings.isMusic;
            return ProgressManager.settings.isMusic;
        }
    }
}
