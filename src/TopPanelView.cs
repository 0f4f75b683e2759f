/*
 * Drives the persistent top bar of the menus. It is created once from a Resources prefab and kept
 * across scene loads. Init wires each configured button to its window or scene action, and on each
 * game-stage change CheckLayout switches which layouts, markers and buttons are visible. Each
 * frame it refreshes the bought-car count, and coroutines keep the premium countdown and the offer
 * timer text current. Most values come from ProgressManager and from members inherited from
 * TopPanelLogic, such as CurrentCoins and the Have checks.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System;

public class TopPanelView : TopPanelLogic
{
	[Header("fuel")]
	public GameObject icoFuel;
	public Button buttonFuel;
	public GameObject icoUnlimitedFuel;
	public GameObject TextFuel;
	[Header("NitroKing")]
	public GameObject PanelNK;
	public Text NameNK;
	public Text CountryNK;
	public GameObject CountryNKGO;
	public RawImage IcoNK;
	[Header("Presonal Data")]
	public RawImage Avatar;
	public Text Name;
	public GameObject VIP;
	public GameObject VIPAvatarFlag;
	
	public GameObject VIPTimer;
	public Text Timer;
	public Animation Anim;
	public Animation AnimPremCoins;
	[Space(10)]
	public Button btnGCLeaders;
	public Button btnGCAchievs;
	public RectTransform topBg;

	public GameObject offerGO;
	public Text offerTimerTxt;

	public GameObject specialOfferSale;
	public Text CurrentBuyedCars;
	
	[Header("Constructor")]
	[SerializeField] public List<Layout> Layouts = new List<Layout>();
	[Header("Texts")]
	public List<Text> Coins = new List<Text>();
	public List<Text> Fuel = new List<Text>();
	public List<Text> Exp = new List<Text>();
	public List<Text> Rang = new List<Text>();
	[Header("Bars")]
	public List<Image> ProgressBars = new List<Image>();
	public List<Image> FuelBars = new List<Image>();
	[Header("WindowsButtons")]
	public List<WidowsButton> AchivementsBtns = new List<WidowsButton>();
	public List<WidowsButton> ChestsBtns = new List<WidowsButton>();
	public List<WidowsButton> FuelBtns = new List<WidowsButton>();
	public List<WidowsButton> CoinsBtns = new List<WidowsButton>();
	public List<WidowsButton> LeaderboardBtns = new List<WidowsButton>();
	public List<WidowsButton> SettingsBtns = new List<WidowsButton>();
	public List<WidowsButton> ProfilesBtns = new List<WidowsButton>();
	public List<WidowsButton> MissionsBtns = new List<WidowsButton>();
	public List<WidowsButton> FBBtns = new List<WidowsButton>();
	public List<WidowsButton> FBBtnsNoReward = new List<WidowsButton>();
	public List<WidowsButton> ReportBtns = new List<WidowsButton>();
	public List<WidowsButton> DailyBtns = new List<WidowsButton>();
	[Header("InScensButtons")]
	public List<PrevMenuButton> PrevMenuBtns = new List<PrevMenuButton>();
	[Header("BetweenScensButtons")]
	public List<PrevSceneButton> PrevSceneBtns = new List<PrevSceneButton>();

	[Header("Force disable on WEB")]
	[Space(10)]
	public List<GameObject> igroreInWeb = new List<GameObject>();
	public List<GameObject> enableInWeb = new List<GameObject>();

	private static TopPanelView _instance = null;
	public static TopPanelView instance
	{
		get 	
		{ 
			if (_instance == null)
			{
				// The panel is instantiated on first access and marked DontDestroyOnLoad, so the
				// same panel survives scene changes and later accesses return it.
				_instance = (Instantiate(Resources.Load("Panel")) as GameObject).GetComponent<TopPanelView>();
				DontDestroyOnLoad(_instance.gameObject);
			}
			return _instance; 
		}
	}
	
	public override void Init()
	{
		// The stage-event subscription makes CheckLayout run on every stage change from now on.
		// AddEvents only adds listeners, so it belongs here once.
		base.Init();
		GameManager.instance.OnStateChangeEvent += CheckLayout;
		AddEvents();
		ResetPersonalData();
		// Once the profile or the coins shop has been opened, the related attention animation is
		// kept from playing automatically again.
		if (ProgressManager.game.isFirstOpenProfile)
		{
			Anim.playAutomatically = false;
		}

		if (ProgressManager.game.isFirstCurrencyCoinsOpen)
		{
			AnimPremCoins.playAutomatically = false;
			AnimPremCoins.gameObject.SetActive(false);
		}

		UpdateSpecialOfferState();
	}
	
	public override void Update()
	{
		CurrentBuyedCars.text = string.Format("{0}", ProgressManager.cars.CarsBuyed);
		// Counts up to 18 show white; higher counts show the colour built from 2, 219 and 249 out
		// of 255.
		if (ProgressManager.cars.CarsBuyed <= 18)
		{
			CurrentBuyedCars.color = Color.white;
		}
		else
		{
			CurrentBuyedCars.color = new Color(2f / 255f, 219f / 255f, 249f / 255f, 1f);
		}
		
		base.Update();
	}

	public void UpdateSpecialOfferState()
	{
		// The sale object simply follows whether the first offer is available.
		specialOfferSale.SetActive(ProgressManager.offers.isOffer1Available(false));
	}

    void OnEnable()
    {
        FacebookBtnLogic.OnFBCarEvent += FBoff;
        Lorvizo.Multiplayer.Managers.MPRequests.OnKingReceived += setKing;
        // The king panel starts hidden and is shown only by setKing. RecheckOffer runs here
        // because it cannot start its timer while the object is inactive.
        PanelNK.SetActive(false);
        RecheckOffer();
    }

    void OnDisable()
    {
        // Deactivating stops the premium countdown, so the next reset starts it again.
        counting = false;
        FacebookBtnLogic.OnFBCarEvent -= FBoff;
        // These unsubscriptions pair with the subscriptions in OnEnable, so a disabled panel
        // receives no FB or king events.
        Lorvizo.Multiplayer.Managers.MPRequests.OnKingReceived -= setKing;
    }

    void setKing(Lorvizo.Multiplayer.Managers.MPLeaderUser king)
    {
        // Results that arrive outside the leaderboard stage are ignored, so the panel stays hidden
        // elsewhere.
        if (GameManager.instance.CurrentStage != GameManager.GameStage.Leaderboard) return;
        PanelNK.SetActive(true);
        CountryNKGO.SetActive(true);	
        NameNK.text = king.name;
        CountryNK.text = king.Country;	
        // An empty or null country hides the country row.
        if (CountryNK.text == null || CountryNK.text == string.Empty) CountryNKGO.SetActive(false);
        IcoNK.texture = king.avatar_texture;
        // The literal value "Country" is replaced by its localized text and font.
        if (CountryNK.text == "Country")
        {
            CountryNK.font = ExtensionMethods.GetFont();
            CountryNK.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Country");
        }
    }

    private void FBoff(int c)
    {
        // Both FB button lists are hidden once logged in; nothing here shows them again.
        if (FBManager.isLogged)
        {
            for (int i = 0; i < FBBtns.Count; i++)
            {
                FBBtns[i].Btn.gameObject.SetActive(false);
            }
            for (int i = 0; i < FBBtnsNoReward.Count; i++)
            {
                FBBtnsNoReward[i].Btn.gameObject.SetActive(false);
            }
        }
    }

	public void CheckFuelButton()
	{
		// Puts the fuel icon, button and text back in their normal state; CheckLayout calls it on
		// every stage change.
		icoFuel.SetActive(true);
		buttonFuel.interactable = true;
		icoUnlimitedFuel.SetActive(false);
		TextFuel.gameObject.SetActive(true);
	}

    #region Personal Data

    public void ResetPersonalData()
    {
		Avatar.texture = ExtensionMethods.GetRealAvatar();
        Name.text = ProgressManager.account.playerName;
        VIP.SetActive(ProgressManager.game.isPremium);
		VIPAvatarFlag.SetActive(ProgressManager.game.isPremium);
		VIPTimer.SetActive(ProgressManager.game.isPremiumTime);
		 // The counting flag keeps a second countdown from starting while one runs; without
		 // premium time the stored time is reset to 0.
		 if (!counting && ProgressManager.game.isPremiumTime) StartCoroutine(PremiumCount());
		if (!ProgressManager.game.isPremiumTime) ChestsManager.instance.PremiumTime = 0;
    }

	bool counting;
	public IEnumerator PremiumCount()
	{
		counting = true;
		string format = "HH:mm:ss";
		// The remaining time is read once at the start, so later changes to PremiumTime take
		// effect only when a new countdown starts.
		float ptime = ChestsManager.instance.PremiumTime;
		Debug.Log(ptime);

	    if (ptime >= 0)
	    {
            // Whole seconds become ticks and are formatted as a time of day, so 3725.4 s shows
            // 01:02:05.
            var dt = new DateTime((int)ptime * TimeSpan.TicksPerSecond);
            while (ptime >= 0)
			{
                this.Timer.text = dt.ToString(format);
                yield return null;
                dt = new DateTime((int)ptime * TimeSpan.TicksPerSecond);
                // Unscaled delta keeps the countdown running while the game's time scale is paused
                // or slowed.
                ptime -= Time.unscaledDeltaTime;
			}
	    }
	    else
	    {
	        // A negative stored time shows the localized LOADING text instead of a countdown.
	        Timer.font = ExtensionMethods.GetFont();
	        Timer.text = SmartLocalization.LanguageManager.Instance.GetTextValue("LOADING");
	    }
		counting = false;
	}
    #endregion

    #region Widnows and scenes controlberts
    public void AddEvents()
    {
        // Each loop adds listeners without removing earlier ones, so a second call would make
        // every button run its action twice and give each report button a second
        // ReportButtonChecker.
        for (int i = 0; i < AchivementsBtns.Count; i++)
		{
			AchivementsBtns[i].Btn.onClick.AddListener(ShowAchivements);
		}
        for (int i = 0; i < ChestsBtns.Count; i++)
        {
            ChestsBtns[i].Btn.onClick.AddListener(ShowChests);
        }
        for (int i = 0; i < FuelBtns.Count; i++)
        {
            FuelBtns[i].Btn.onClick.AddListener(ShowFuel);
        }
        for (int i = 0; i < CoinsBtns.Count; i++)
        {
            // Besides opening the shop, a coins button records that the shop was opened, hides the
            // attention animation and logs an analytics click event.
            CoinsBtns[i].Btn.onClick.AddListener(() =>
            {
                ShowCoins();
                ProgressManager.game.isFirstCurrencyCoinsOpen = true;
                AnimPremCoins.playAutomatically = false;
                AnimPremCoins.gameObject.SetActive(false);
                AnalyticsManager.LogEvent(
                    AnalyticsEvent.Category.currency_shop,
                    AnalyticsEvent.Action.clicked,
                    string.Empty);
            });
        }
        for (int i = 0; i < LeaderboardBtns.Count; i++)
        {
            LeaderboardBtns[i].Btn.onClick.AddListener(ShowLeaderboard);
        }
        for (int i = 0; i < ProfilesBtns.Count; i++)
        {
            ProfilesBtns[i].Btn.onClick.AddListener(PressProfileTranzit);
        }
        for (int i = 0; i < SettingsBtns.Count; i++)
        {
            SettingsBtns[i].Btn.onClick.AddListener(ShowSettings);
        }
        for (int i = 0; i < MissionsBtns.Count; i++)
        {
            MissionsBtns[i].Btn.onClick.AddListener(ShowMissions);
        }
        for (int i = 0; i < FBBtns.Count; i++)
        {
            FBBtns[i].Btn.onClick.AddListener(PressFB);
        }
        for (int i = 0; i < FBBtnsNoReward.Count; i++)
        {
            FBBtnsNoReward[i].Btn.onClick.AddListener(PressFB);
        }
        for (int i = 0; i < ReportBtns.Count; i++)
        {
            ReportBtns[i].Btn.onClick.AddListener(ShowReport);
            ReportBtns[i].Btn.gameObject.AddComponent<ReportButtonChecker>();
        }
        for (int i = 0; i < DailyBtns.Count; i++)
        {
            DailyBtns[i].Btn.onClick.AddListener(PressDaily);
        }
        for (int i = 0; i < PrevMenuBtns.Count; i++)
        {
            InitPrevMenuBtn(PrevMenuBtns[i].Btn);
        }
        for (int i = 0; i < PrevSceneBtns.Count; i++)
        {
            InitPrevSceneBtn(PrevSceneBtns[i].Scene, PrevSceneBtns[i].Btn);
        }

        btnGCAchievs.onClick.AddListener(GameCenterWrapper.AchievementsShow);
        btnGCLeaders.onClick.AddListener(GameCenterWrapper.LeaderboardUIShow);
    }

    void PressProfileTranzit()
    {
        ShowProfile();
        // Opening the profile once stops its attention animation from playing automatically again.
        Anim.playAutomatically = false;
        ProgressManager.game.isFirstOpenProfile = true;
    }

    public void InitPrevMenuBtn(Button b)
    {
        b.onClick.AddListener(() =>
        {
            ShowPrevLayout();
        });
    }

    public void InitPrevSceneBtn(GameManager.ScenesNames s, Button b)
    {
        // Passing s through this method gives each listener its own captured scene value.
        b.onClick.AddListener(() =>
        {
            ShowScene(s);
        });
    }
    #endregion

    #region LayOuts
    public override void CheckLayout(GameManager.GameStage s)
    {
        base.CheckLayout(s);
        CheckFuelButton();
        // If the previous stage matched no layout, every child was deactivated, so they are all
        // reactivated before the layouts are checked again.
        if (!haveInterface)
        {
            for (int i = 0; i < instance.transform.childCount; i++)
            {
                instance.transform.GetChild(i).gameObject.SetActive(true);
            }
        }
        haveInterface = false;
        for (int i = 0; i < Layouts.Count; i++)
        {
            // A finishing training race hides every layout, so haveInterface stays false and the
            // whole panel is hidden below.
            if (s == GameManager.GameStage.FinishRace && ProgressManager.game.TrainingRace)
            {
                Layouts[i].Object.SetActive(false);
                continue;
            }
            // Any layout whose list contains s is shown, so several layouts can be active at once.
            if (Layouts[i].Name.Contains(s))
            {
                Layouts[i].Object.SetActive(true);
                haveInterface = true;
            }
            else
            {
                Layouts[i].Object.SetActive(false);
            }
        }
        // Fuel and coin buttons cannot be pressed on these stages and are enabled again on every
        // other stage.
        if (s == GameManager.GameStage.SettingMenu ||
            s == GameManager.GameStage.Leaderboard ||
            s == GameManager.GameStage.Credits ||
            s == GameManager.GameStage.Help ||
            s == GameManager.GameStage.Notifications ||
            s == GameManager.GameStage.Language ||
            s == GameManager.GameStage.CurrencyShop)
        {
            for (int i = 0; i < FuelBtns.Count; i++)
            {
                FuelBtns[i].Btn.interactable = false;
            }
            for (int i = 0; i < CoinsBtns.Count; i++)
            {
                CoinsBtns[i].Btn.interactable = false;
            }
        }
        else
        {
            for (int i = 0; i < FuelBtns.Count; i++)
            {
                FuelBtns[i].Btn.interactable = true;
            }
            for (int i = 0; i < CoinsBtns.Count; i++)
            {
                CoinsBtns[i].Btn.interactable = true;
            }
        }
        // With no matching layout all of the panel's children are hidden. Otherwise markers are
        // refreshed and FB buttons are hidden once logged in, or for the reward list also once the
        // reward was given.
        if (!haveInterface)
        {
            for (int i = 0; i < instance.transform.childCount; i++)
            {
                instance.transform.GetChild(i).gameObject.SetActive(false);
            }
        }
        else
        {
            for (int i = 0; i < AchivementsBtns.Count; i++)
            {
                if (AchivementsBtns[i].marker != null) AchivementsBtns[i].marker.SetActive(HaveAchivements());
            }
            for (int i = 0; i < ChestsBtns.Count; i++)
            {
                if (ChestsBtns[i].marker != null) ChestsBtns[i].marker.SetActive(HaveChests());
            }
            for (int i = 0; i < FuelBtns.Count; i++)
            {
                if (FuelBtns[i].marker != null) FuelBtns[i].marker.SetActive(HaveFuel());
            }
            for (int i = 0; i < CoinsBtns.Count; i++)
            {
                if (CoinsBtns[i].marker != null) CoinsBtns[i].marker.SetActive(HaveCoins());
            }
            for (int i = 0; i < LeaderboardBtns.Count; i++)
            {
                if (LeaderboardBtns[i].marker != null) LeaderboardBtns[i].marker.SetActive(HaveLeaderboard());
            }
            for (int i = 0; i < SettingsBtns.Count; i++)
            {
                if (SettingsBtns[i].marker != null) SettingsBtns[i].marker.SetActive(HaveSettings());
            }
            for (int i = 0; i < MissionsBtns.Count; i++)
            {
                if (MissionsBtns[i].marker != null) MissionsBtns[i].marker.SetActive(HaveMissions());
            }
            for (int i = 0; i < FBBtns.Count; i++)
            {
                if (FBManager.isLogged || ProgressManager.account.FBisRewarded)
                {
                    FBBtns[i].Btn.gameObject.SetActive(false);
                }
            }
            for (int i = 0; i < FBBtnsNoReward.Count; i++)
            {
                if (FBManager.isLogged)
                {
                    FBBtnsNoReward[i].Btn.gameObject.SetActive(false);
                }
            }
        }
        if (ProgressManager.game.isFirstCurrencyCoinsOpen)
        {
            AnimPremCoins.gameObject.SetActive(false);
        }
        // The king panel is hidden on every stage change; setKing shows it again only on the
        // leaderboard stage.
        PanelNK.SetActive(false);
        FBoff(0);
        RecheckOffer();

        UpdateSpecialOfferState();
    }

    private void RecheckOffer()
    {
        // An unavailable offer just hides its object. Otherwise any running timer is stopped and a
        // new one is created; it starts now only if the object is active, and otherwise OnEnable
        // starts it.
        if (!ProgressManager.offers.isOffer1Available(false))
        {
            offerGO.SetActive(false);
        }
        else
        {				
            if (iiOfferTimer != null) StopCoroutine(iiOfferTimer);
            iiOfferTimer = iOfferTimer();
            if (gameObject.activeSelf) StartCoroutine(iiOfferTimer);
        }
    }

    private IEnumerator iiOfferTimer;
    private IEnumerator iOfferTimer()
    {
        while (true)
        {
            // Availability is checked about once per second of real time. iiOfferTimer is cleared
            // when the loop stops, so RecheckOffer does not try to stop a finished coroutine.
            if (!ProgressManager.offers.isOffer1Available(false))
            {
                offerGO.SetActive(false);
                iiOfferTimer = null;
                yield break;
            }

            offerTimerTxt.text = ProgressManager.offers.GetTimeOffer1();
            var dt = 1f;
            while (dt > 0)
            {
                dt -= Time.unscaledDeltaTime;
                yield return null;
            }
        }
    }

    #endregion

    #region Updates And Actions
    /// <summary>
    /// True when the last CheckLayout matched at least one layout; the next call reads it before
    /// resetting it.
    /// </summary>
    private bool haveInterface;
    public override void UpdateInfo()
    {
        base.UpdateInfo();
        for (int i = 0; i < Coins.Count; i++)
        {
            Coins[i].text = CurrentCoins + "";
        }
        for (int i = 0; i < Fuel.Count; i++)
        {
            Fuel[i].text = ProgressManager.game.Tickets + "";
        }
        for (int i = 0; i < Rang.Count; i++)
        {
            Rang[i].text = CurrentRang + "";
        }
        for (int i = 0; i < Exp.Count; i++)
        {
            Exp[i].text = CurrentExp + "/" + MaxExp;
        }
        for (int i = 0; i < ProgressBars.Count; i++)
        {
            // The fill is experience over the maximum, so 30 of 120 fills 0.25; zero or negative
            // experience gives an empty bar.
            ProgressBars[i].fillAmount = CurrentExp > 0 ? (float)CurrentExp / (float)MaxExp : 0;
        }
        for (int i = 0; i < FuelBars.Count; i++)
        {
            // The fuel bar is filled the same way, from CurrentFuel over MaxFuel.
            FuelBars[i].fillAmount = CurrentFuel > 0 ? (float)CurrentFuel / (float)MaxFuel : 0;
        }
    }

    /// <summary>
    /// Runs the same steps as the coins-button listener set up in AddEvents.
    /// </summary>
    void PressCoins()
    {
        ShowCoins();
        ProgressManager.game.isFirstCurrencyCoinsOpen = true;
        AnimPremCoins.playAutomatically = false;
        AnimPremCoins.gameObject.SetActive(false);
        AnalyticsManager.LogEvent(
            AnalyticsEvent.Category.currency_shop,
            AnalyticsEvent.Action.clicked,
            string.Empty);
    }
    #endregion
    [Serializable]
    public class Layout
    {
        public GameObject Object;
        /// <summary>
        /// The stages in which Object is active, checked with Contains by CheckLayout.
        /// </summary>
        public List<GameManager.GameStage> Name = new List<GameManager.GameStage>();
    }
    [Serializable]
    public class WidowsButton
    {
        /// <summary>
        /// May be left empty; CheckLayout skips a null marker.
        /// </summary>
        public GameObject marker;
        public Button Btn;
    }
    [Serializable]
    public class PrevMenuButton
    {
        public Button Btn;
    }
    [Serializable]
    public class PrevSceneButton
    {
        /// <summary>
        /// The scene passed to ShowScene when Btn is clicked; AddEvents attaches the listener.
        /// </summary>
        public GameManager.ScenesNames Scene;
        public Button Btn;
    }
}
