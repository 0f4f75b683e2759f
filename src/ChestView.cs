/*
 * Drives the three chest panels (daily, champion, mission) on top of the availability, timer and
 * progress values kept by ChestLogic. Every frame, Update shows or hides each panel's on and off
 * objects and rewrites its label as a countdown, a win count or mission text. Pressing a button
 * goes to the base PressPanel methods. When a chest arrives through getChest, the matching
 * animation is handed to ChestOpener, and the buttons and OffObject stay disabled until OnOpened
 * runs. pressLoad starts a 10-second wait that a later getChest cancels; if nothing arrives in
 * time, a connection-lost dialog sends the player back to the connect scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChestView : ChestLogic
{
	[SerializeField]
	public ChestPanel chestDaily;

	[SerializeField]
	public ChestPanel chestChampion;

	[SerializeField]
	public ChestPanel chestMission;

	/// <summary>
	/// Objects hidden while a chest opening is shown and shown again by OnOpened.
	/// </summary>
	public List<GameObject> OffObject = new List<GameObject>();

    public Animation ChempionOpenCloseAnim;
    public Animation DailyOpenCloseAnim;
    public Animation MissionOpenCloseAnim;

	public ChestOpener Opener;

	public bool ReloadGame;

	/// <summary>
	/// Holds the open or close animation picked in getChest; a chest type matching no branch reuses
	/// the previous one.
	/// </summary>
	Animation tAnim = new Animation();

	[Serializable]
	public class ChestPanel
	{
		public Button but;
		public Text currentState;
		public List<GameObject> onState = new List<GameObject>();
		public List<GameObject> offState = new List<GameObject>();
		public GameObject Icon;
		/// <summary>
		/// Reused each frame to turn a remaining-seconds value into a clock string.
		/// </summary>
		public DateTime dt = new DateTime();
	}

	void Start()
	{
		AttachButtons();

		// Cleared at start so no connection timeout is pending before the first load request.
		ReloadGame = false;
	}



	private void AttachButtons()
	{
		chestDaily.but.onClick.AddListener(pressChestDaily);
		chestChampion.but.onClick.AddListener(pressChestChampion);
		chestMission.but.onClick.AddListener(pressChestMission);
	}

	private void pressChestDaily()
	{
		PressPanelDaily();
	}

	private void pressChestChampion()
	{
		PressPanelChampion();
	}

	private void pressChestMission()
	{
		PressPanelMission();
	}


	/// <summary>
	/// Each state override lets the base logic recompute availability first, then refreshes that
	/// panel's visuals.
	/// </summary>
	public override void updateDailyState()
	{
		base.updateDailyState();
		resetChests(ChestsManager.ChestType.daily);
	}

	public override void updateChampionState()
	{
		base.updateChampionState();
		resetChests(ChestsManager.ChestType.champion);
	}

	public override void updateMissionState()
	{
		base.updateMissionState();
		resetChests(ChestsManager.ChestType.mission);
	}


	/// <summary>
	/// Objects in onState are active exactly when the chest is available, and offState objects are
	/// active when it is not; a type outside these three cases changes nothing.
	/// </summary>
	public void resetChests(ChestsManager.ChestType t)
	{
		switch (t)
		{
			#region daily
			case ChestsManager.ChestType.daily:
				for (int i = 0; i < chestDaily.onState.Count; i++)
				{
					chestDaily.onState[i].SetActive(dailyAvalible);
				}
				for (int i = 0; i < chestDaily.offState.Count; i++)
				{
					chestDaily.offState[i].SetActive(!dailyAvalible);
				}
				break;
			#endregion
			#region champion
			case ChestsManager.ChestType.champion:
				for (int i = 0; i < chestChampion.onState.Count; i++)
				{
					chestChampion.onState[i].SetActive(championAvalible);
				}
				for (int i = 0; i < chestChampion.offState.Count; i++)
				{
					chestChampion.offState[i].SetActive(!championAvalible);
				}
				break;
			#endregion
			#region mission
			case ChestsManager.ChestType.mission:
				for (int i = 0; i < chestMission.onState.Count; i++)
				{
					chestMission.onState[i].SetActive(missionAvalible);
				}
				for (int i = 0; i < chestMission.offState.Count; i++)
				{
					chestMission.offState[i].SetActive(!missionAvalible);
				}
				break;
				#endregion
		}
	}

	public override void pressLoad()
	{
		// Coroutines can only start on an active GameObject, so a hidden view sets no timeout.
		if (this.gameObject.activeSelf)
		{
			ReloadGame = true;
			StartCoroutine(timeOut());
		}
	}

	public override void getChest(ChestsManager.ChestType t, ChestsInfoScript.ChestResult cr)
	{
		base.getChest(t, cr);
		// Clearing the flag ends the timeOut loop, so a chest that arrives within 10 seconds
		// prevents the connection-lost dialog.
		ReloadGame = false;
		if (t == ChestsManager.ChestType.champion)
		{
			tAnim = ChempionOpenCloseAnim;
		}
		else if (t == ChestsManager.ChestType.daily)
		{
			tAnim = DailyOpenCloseAnim;
		}
		else if (t == ChestsManager.ChestType.mission)
		{
			tAnim = MissionOpenCloseAnim;
		}

		// The discount flag is true only for a daily chest when a discount can be offered and none
		// is active yet.
		Opener.Show(t, cr, haveBonus, t == ChestsManager.ChestType.daily && ProgressManager.game.canDiscount && !ProgressManager.game.isDiscount, tAnim);
		resetChests(t);

		// All buttons stay locked until OnOpened, so a second chest cannot be requested during the
		// opening.
		chestDaily.but.interactable = false;
		chestChampion.but.interactable = false;
		chestMission.but.interactable = false;

		for (int i = 0; i < OffObject.Count; i++)
		{
			OffObject[i].gameObject.SetActive(false);
		}
	}

	public void OnOpened()
	{
		for (int i = 0; i < OffObject.Count; i++)
		{
			OffObject[i].gameObject.SetActive(true);
		}

		chestDaily.but.interactable = true;
		chestChampion.but.interactable = true;
		chestMission.but.interactable = true;
	}

    public IEnumerator timeOut()
    {
        float t = 0;

        // Adds up frame time, so the limit is about 10 seconds of play time rather than 10 frames.
        while (t < 10)
        {
            if(!ReloadGame)
                break;

            t += Time.deltaTime;

            yield return null;
        }

        // Still true only if no getChest arrived before the limit, because the break path leaves
        // it false.
        if (ReloadGame)
        {
            Window.instance.Show("Connection lost!", "Check your internet connection and try again",  new Lorvizo.DebugModule.ButtonInfo("OK", () =>
            {
                GameManager.instance.LoadLevel(GameManager.ScenesNames.Connect, GameManager.GameStage.Connect);
            }));
        }
    }

    public override void Update()
	{
		base.Update();
		resetChests(ChestsManager.ChestType.champion);
		resetChests(ChestsManager.ChestType.mission);
		resetChests(ChestsManager.ChestType.daily);

		// Seconds become ticks, so 3725.5 becomes 37,255,000,000 ticks and shows 01:02:05; HH
		// shows hours within a day, so 90000 seconds shows 01:00:00.
		if (dailyTime >= 0)
		{
			chestDaily.dt = new DateTime((long)(dailyTime * TimeSpan.TicksPerSecond));
			chestDaily.currentState.text = chestDaily.dt.ToString("HH:mm:ss");
		}



		// With the timer run out and the chest still locked, the label shows win progress such as
		// 3 / 5; once the chest is available, this block leaves the text as it was.
		if (championTime <= 0 && !championAvalible)
		{
			chestChampion.currentState.text = championProgress.ToString() + " / " + ChestsManager.ChampionWins;
			chestChampion.Icon.SetActive(true);
		}
		else if (championTime > 0)
		{
			chestChampion.dt = new DateTime((long)(championTime * TimeSpan.TicksPerSecond));
			chestChampion.currentState.text = chestChampion.dt.ToString("HH:mm:ss");
			chestChampion.Icon.SetActive(false);
		}

		chestMission.currentState.font = ExtensionMethods.GetFont();
		chestMission.currentState.text = missionText;
	}
}
