/*
 * Drives the player profile screen, which shows the avatar, the name, rank progress and a list of
 * statistics, and passes avatar and rename actions on to the base logic class. Show subscribes to
 * the Facebook event, requests statistics, activates the content and calls OnEnable, which
 * refreshes personal data and statistics. Statistics rows are built by reflection over the
 * statistics object's public fields, reusing existing rows and cloning the first one when more are
 * needed. Gallery and camera images pass through the crop menu, whose cut callback is
 * OnAvatarReady. Hide removes the Facebook handler and refreshes the top panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;
using System.Linq;
using SmartLocalization;

public class PlayerSettingsView : PlayerSettingsLogic {

	public GameObject panel;

	[Header("PlayerInfo")]
	public RawImage Icon;
	public Button ChangeIcon;
	public InputField UserName;
	public Button ChangeUserName;
	public Button FB;

	[Header("Statistics")]
	public Text Rank;
	public Text Exp;
	public Text ID;
	public Text FirstPlases;
	public Image ProgressRank;
	public Text Country;

	[Header("CropMenu")]
	public GameObject CropMenu;
	public AvatarCutter Cutter;
	public Button CancelCrop;

	[Header("CropMenu")]
	public GameObject AddAvatarWin;
	public Button AddGallery;
	public Button AddCamera;
	public Button AddAvatar;
	public Button AddBack;

	[Header("Part")]
	public GameObject Content;
	public GameObject OnAvatarDisable;

	public class StatField
	{
		public GameObject obj;
		public Text Name, Value;
	}
	public List<StatField> StatList = new List<StatField>();

	private float f=0;
	private string _temp = string.Empty;

	private static PlayerSettingsView _instance = null;
	/// <summary>
	/// Lazy singleton that first looks for an instance already in the scene, otherwise instantiates
	/// the "Player Profile" resource and keeps it across scene loads.
	/// </summary>
	public static PlayerSettingsView instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<PlayerSettingsView>();

				if (_instance == null)
				{
					_instance = (Instantiate(Resources.Load("Player Profile")) as GameObject).GetComponent<PlayerSettingsView>();
					DontDestroyOnLoad(_instance.gameObject);
				}
			}
			return _instance;
		}
	}

	public void Show()
	{
		// Each Show adds one handler and OnDisable removes one, so Show and Hide are expected to
		// alternate.
		FacebookBtnLogic.OnFBCarEvent += butFBOffOn;
		ProgressManager.statistics.Friends_in_Game = Lorvizo.Multiplayer.Friends.FriendsManager.AllFriends.Count;
		Lorvizo.Multiplayer.Managers.MPRequests.GetStatistics();
		Content.SetActive (true);
		// Called directly so personal data and statistics refresh on every Show, not only when
		// Unity enables the component.
		OnEnable ();
		AnalyticsManager.LogEvent (AnalyticsEvent.Category.profile, AnalyticsEvent.Action.clicked, string.Empty);
	}

	public void Start()
	{
		AttachButtons ();
		DefaultAvatarMenu.onPressEvent += OnAvatarChoose;
	}

	public override void OnEnable()
	{
		base.OnEnable ();
		ResetPersonalData ();
		resetStatistics ();
		// The Facebook button ends up visible only when the player is not logged in.
		FB.gameObject.SetActive (true);

		if (FBManager.isLogged) {
			FB.gameObject.SetActive (false);
		}
		AddAvatarWin.SetActive (false);
	}
		
	private void OnDisable()
	{
		FacebookBtnLogic.OnFBCarEvent -= butFBOffOn;
	}

	private void butFBOffOn(int c)
	{
		FB.gameObject.SetActive (!FBManager.isLogged);
	}

	public void ActiveRightPanel()
	{
		RightPart.gameObject.SetActive (true);
		DefaultAvatarMenu.Hide ();
		OnAvatarDisable.SetActive (true);
		AddAvatarWin.SetActive (false);
	}

	private void resetStatistics()
	{
		Rank.text = ProgressManager.game.level.ToString ();
			
		Country.text = ProgressManager.account.playerCountry;

		// An empty country falls back to the localized "UNSIGNED" text, shown in the font from
		// GetFont.
		if (Country.text.Length <= 0 || Country.text == string.Empty) {
			Country.font = ExtensionMethods.GetFont ();
			Country.text = LanguageManager.Instance.GetTextValue ("UNSIGNED");
		}

		Exp.text = ProgressManager.game.exp.ToString() + " / " + ExtensionMethods.ExpInfo.RanksInfo[ProgressManager.game.level].Exp.ToString();
		ID.text = ConnectionManager.user_unique_id.ToString ();
		FirstPlases.text = ProgressManager.statistics.crown.ToString ();
		ProgressRank.fillAmount = (float)ProgressManager.game.exp / (float)ExtensionMethods.ExpInfo.RanksInfo[ProgressManager.game.level].Exp;
		ActiveRightPanel ();

		// i counts only displayed fields, so row i always matches the i-th field that is not in
		// the excluded name list.
		FieldInfo[] fields = ProgressManager.statistics.GetType().GetFields();
		int i = 0;
		foreach (FieldInfo field in fields) {
			if (field != null 
				&& field.Name != "ID"
				&& field.Name != "Rank" 
				&& field.Name != "XP" 
				&& field.Name != "isfirstplay" 
				&& field.Name != "daysInGame"
				&& field.Name != "WinsLine" 
				&& field.Name != "crown" 
				&& field.Name != "retention") {
				// Rows are added only when i reaches the list size. The first row wraps the
				// existing panel, and later rows clone row 0 under the same parent with its scale.
				// Rows are never removed, so later refreshes reuse them.
				if (StatList.Count == i) {
					if (i == 0) {
						StatField S = new StatField ();
						S.obj = panel;
						S.Name = panel.transform.FindChild ("Name").GetComponent<Text>();
						S.Value = panel.transform.FindChild ("Value").GetComponent<Text>();
						StatList.Add (S);
					} else {
						GameObject g = Instantiate(StatList[0].obj);
						g.transform.SetParent(StatList[0].obj.transform.parent);
						g.transform.localScale = StatList[0].obj.transform.localScale;
						StatField S = new StatField ();
						S.obj = g;
						S.Name = g.transform.FindChild ("Name").GetComponent<Text>();
						S.Value = g.transform.FindChild ("Value").GetComponent<Text>();
						StatList.Add (S);
					}
				
				}

				// Builds the localization key from the field name: "_0" is removed, then
				// underscores become spaces, so "Total_Air_Time" looks up "Total Air Time".
				_temp = field.Name.Replace ("_0", string.Empty);

				StatList [i].Name.font = ExtensionMethods.GetFont ();
				StatList [i].Name.text = LanguageManager.Instance.GetTextValue (_temp.Replace ("_", " "));

				StatList[i].Value.text =  field.GetValue(ProgressManager.statistics).ToString () ;

				// Air time is displayed divided by ten, so a stored 125 shows as 12.5; if parsing
				// fails, f stays 0 and "0" is shown.
				if (field.Name == "Total_Air_Time") {
					f = 0;
					float.TryParse (StatList [i].Value.text, out f);
					StatList [i].Value.text = (f / 10).ToString ();
					f = 0;
				}
				i++;
			}
		}

	}

	public override void ResetPersonalData()
	{
		base.ResetPersonalData ();
		// Avatar and Name are filled by the base ResetPersonalData, which must run first.
		Icon.texture = Avatar;
		UserName.text = Name;

		Country.text = ProgressManager.account.playerCountry;

		if (Country.text.Length <= 0 || Country.text == string.Empty) {
			Country.font = ExtensionMethods.GetFont ();
			Country.text = LanguageManager.Instance.GetTextValue ("UNSIGNED");
		}

	}

	/// <summary>
	/// Called once from Start; calling it again would register every listener a second time.
	/// ChangeIcon and AddAvatar both open the default avatar menu.
	/// </summary>
	public void AttachButtons()
	{
		ChangeIcon.onClick.AddListener (pressAddAvatar);
		CancelCrop.onClick.AddListener (OnCancelCrop);
		ChangeUserName.onClick.AddListener (OnRename);

		FB.onClick.AddListener (OnFB);

		// Finishing an edit of the name field submits it through OnOk.
		UserName.onEndEdit.AddListener (delegate {
			OnOk (UserName);
		});

		AddGallery.onClick.AddListener (pressAddGallery);
		AddCamera.onClick.AddListener (pressAddCamera);
		AddAvatar.onClick.AddListener (pressAddAvatar);
		AddBack.onClick.AddListener (pressAddClose);
	}

	public void OnCamera()
	{
		ButtonsInteractible (false);
		CameraImage ();
	}

	public void OnGalery()
	{
		ButtonsInteractible (false);
		GaleryImage ();
	}

	public void OnCancelCrop()
	{
		ButtonsInteractible (true);
		pressAddAvatar ();
		CropMenu.gameObject.SetActive (false);
	}
		
	public void OnAvatar()
	{
		AddAvatarWin.SetActive (true);
	}

	private void addRemoveListeners()
	{

	}

	#region AVATAR WINDOW BUTTONS PRESS

	private void pressAddClose()
	{
		addRemoveListeners ();
		AddAvatarWin.SetActive (false);
	}

	private void pressAddGallery()
	{
		addRemoveListeners ();
		ConnectionManager.instance.stopCheck = true;
		GaleryImage ();
	}

	private void pressAddCamera()
	{
		addRemoveListeners ();
		ConnectionManager.instance.stopCheck = true;
		CameraImage ();
	}

	/// <summary>
	/// Swaps the right part for the default avatar menu and the add-avatar window; ActiveRightPanel
	/// reverses these steps.
	/// </summary>
	private void pressAddAvatar()
	{
		addRemoveListeners ();
		RightPart.gameObject.SetActive (false);
		DefaultAvatarMenu.Show ();
		OnAvatarDisable.SetActive (false);
		AddAvatarWin.SetActive (true);
		AnalyticsManager.LogEvent(AnalyticsEvent.Category.profile, AnalyticsEvent.Action.avatars_click, string.Empty);
	}

	#endregion

	/// <summary>
	/// A new image opens the crop menu, and when the cut finishes the cutter calls OnAvatarReady,
	/// which closes the menu and sets the icon.
	/// </summary>
	public override void AvatarChanged(Texture2D img)
	{
		base.AvatarChanged (img);
		ButtonsInteractible (false);
		CropMenu.gameObject.SetActive (true);
		Cutter.SetImage (img);
		Cutter.OnCutAction = OnAvatarReady;
	}

	public override void OnAvatarReady(Texture2D img)
	{
		base.OnAvatarReady (img);
		ButtonsInteractible (true);
		pressAddAvatar ();
		Icon.texture = img;
		CropMenu.gameObject.SetActive (false);
	}

	/// <summary>
	/// num indexes the default avatar list. The choice is saved with a null image and the matching
	/// default icon is shown.
	/// </summary>
	public void OnAvatarChoose(int num)
	{
		ExtensionMethods.SaveRealAvatar (num, null);
		Avatar = ExtensionMethods.DefaultIcons.Avatars [num];
		Icon.texture = Avatar;
	}

	public override void OnAvatarNotReady()
	{
		base.OnAvatarNotReady ();
		ButtonsInteractible (true);
	}

	public void ButtonsInteractible(bool enabled)
	{
	}

	public void OnRename()
	{
		UserName.interactable = true;
		UserName.ActivateInputField ();
		UserName.Select ();
	}

	public void OnFB()
	{
		FBBanerWindow.instance.ShowWin ();
	}

	public void OnOk(InputField input)
	{
		// The field stays locked until OnRename makes it editable again.
		UserName.interactable = false;
		// Quote characters are stripped before the new name is compared and sent; an unchanged
		// name sends nothing.
		UserName.text = UserName.text.Replace ("'", string.Empty);
		UserName.text = UserName.text.Replace ("\"", string.Empty);
		UserName.text = UserName.text.Replace ("`", string.Empty);
		if (UserName.text != Name) {
			Rename (UserName.text);
		}
	}

	public override void OnRenamed(string name)
	{
		Debug.Log ("Renamed");
		base.OnRenamed (name);
	}

	public override void OnNotRenamed(string name)
	{
		base.OnNotRenamed (name);
		// The dialog's OK button closes it without doing anything else.
		Window.instance.Show ("USERNAME ALREADY EXISTS", "Please choose a\ndifferent username", new Lorvizo.DebugModule.ButtonInfo ("OK", delegate {
		}, -1));
	}

	public override void OnBadWordName(string oldName)
	{
		base.OnBadWordName (oldName);
		// The rejected name is replaced with the previous one before the warning appears.
		UserName.text = oldName;
		Window.instance.Show ("Warning!", "Please choose a different username", new Lorvizo.DebugModule.ButtonInfo ("OK", delegate {
		}, -1));
	}


	/// <summary>
	/// OnDisable is called directly so the Facebook handler is removed when the content is hidden.
	/// </summary>
	public void Hide()
	{
		OnDisable ();
		Content.SetActive (false);
		TopPanelView.instance.ResetPersonalData();
	}

}
