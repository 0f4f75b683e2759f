/*
 * Shows one pop-up at a time from a singleton that is loaded from Resources and kept across
 * scenes: a new king, a friend coming online, an achievement, a loot box, or a friend or race
 * request. Every display runs unactiveAll, activates one panel, then starts Timer to animate the
 * pop-up and hide it again. init subscribes to friend and multiplayer events. Friend events ask
 * for an avatar and temporarily subscribe to two avatar reply events, and the first matching reply
 * removes both subscriptions and shows the pop-up. The prepare methods store ReqvestFriendId,
 * ReqName, friend and friendReq, which the reply handlers and the Yes button later read.
 */
using Lorvizo.Multiplayer;
using Lorvizo.Multiplayer.Friends;
using Lorvizo.Multiplayer.Managers;
using SmartLocalization;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PopUpsManager : MonoBehaviour {
	public GameObject KingPref;
	public GameObject OnLinePref;
	public RawImage OnLineIco;
	public Text OnLineName;
	public GameObject AchivsPref;
	public Image AchivsIco;
	public Text AchivsTitle;
	public Text AchivsDesc;
	public GameObject ChestsPref;
	public GameObject ChestsIcoDaily;
	public GameObject ChestsIcoChampion;
	public GameObject ChestsIcoRacers;
	public Text ChestsText;
	public bool dailyShow;
	public bool ChampionShow;
	public bool MissionShow;
	public GameObject ReqvestPref;
	public RawImage ReqvestIco;
	public Text ReqvestCuption;
	public Text ReqvestName;
	public Button ReqvestYes;
	public Button ReqvestNo;
	private string ReqName;
	private int ReqvestFriendId;
	private int OnlineFriendId;
	private bool friendReq;
	public Animation Anim;
	Friend friendOnline;
	Friend friend;
	static PopUpsManager _instance=null;
	/// <summary>
	/// The first access instantiates the prefab and marks it DontDestroyOnLoad. Unity's null check
	/// also rebuilds it if the object was destroyed.
	/// </summary>
	public static PopUpsManager instance{
		get{
			if(!_instance){
				_instance=((GameObject)Instantiate(Resources.Load("Pop_up_window 1"))).GetComponent<PopUpsManager>();
				DontDestroyOnLoad(_instance.gameObject);
			}
			return _instance;
		}
	}
	#region public
	/// <summary>
	/// Must run before any network pop-up can appear. Each call adds another subscription to each
	/// of the four events, so a second call makes every handler run twice per event.
	/// </summary>
	public void init(){
		FriendsManager.OnFriendAddRequest+=prepareShowReqvest;
		FriendsManager.OnFriendQRInvitationReceived+=prepareShowReqvestRace;
		FriendsManager.OnFriendOnline+=prepareShowFriendsOnline;
		MPRequests.OnKingUpdated+=NewKing;

	}
	/// <summary>
	/// Asks for fresh statistics through a one-shot handler and shows the king panel for 2 seconds.
	/// </summary>
	void NewKing(MPLeaderUser king){
		MPRequests.OnStatisticsReceived+=getStats;
		MPRequests.GetStatistics();
		unactiveAll();
		instance.gameObject.SetActive(true);
		KingPref.SetActive(true);
		StartCoroutine(Timer(2.0f));
	}
	/// <summary>
	/// Saves the previous crown count in OldCrowns before overwriting it, then unsubscribes so
	/// later statistics replies no longer reach this handler.
	/// </summary>
	void getStats(MPStatistics stat){
		ProgressManager.game.OldCrowns=ProgressManager.statistics.crown;
		ProgressManager.statistics.crown=stat.crowns;
		ProgressManager.statistics.Nitro_King=stat.was_king;
		MPRequests.OnStatisticsReceived-=getStats;
	}
	/// <summary>
	/// The id and friend are stored before the request, because the reply handlers match on
	/// OnlineFriendId and ShowOnLine reads friendOnline's nickname.
	/// </summary>
	void prepareShowFriendsOnline(Friend f){
		friendOnline=f;
		OnlineFriendId=f.Id;
		MPRequests.OnAvatarReceivedSelf+=getAvatarOnLine;
		MPRequests.OnAvatarReceivedLocal+=OnAvatarReceivedLocalOnline;
		MPRequests.GetAvatar(f.Id);
	}
	void getAvatarOnLine(int id,Texture2D img){
		if(id!=OnlineFriendId)
			return;

		if(id==OnlineFriendId){
			MPRequests.OnAvatarReceivedLocal-=OnAvatarReceivedLocalOnline;
			MPRequests.OnAvatarReceivedSelf-=getAvatarOnLine;
			ShowOnLine(img);
		}
	}
	void OnAvatarReceivedLocalOnline(int id,int avatar_id){
		if(id==OnlineFriendId){
			MPRequests.OnAvatarReceivedSelf-=getAvatarOnLine;
			MPRequests.OnAvatarReceivedLocal-=OnAvatarReceivedLocalOnline;
			// A negative avatar_id picks a random default avatar; with 8 defaults,
			// Random.Range(0,8) gives 0 to 7.
			if(avatar_id<0)
				avatar_id=Random.Range(0,ExtensionMethods.DefaultIcons.Avatars.Count);
			ShowOnLine(ExtensionMethods.DefaultIcons.Avatars[avatar_id]);
		}

	}
	void ShowOnLine(Texture2D img){
		Debug.Log("Show online");
		unactiveAll();
		instance.gameObject.SetActive(true);
		OnLinePref.SetActive(true);
		OnLineIco.texture=img;
		OnLineName.text=friendOnline.Nickname;
		StartCoroutine(Timer(2.0f));
	}
	/// <summary>
	/// Skipped during Connect. The popUpShow flag on achievement i is set before display, so that
	/// achievement pops up only while the flag is still clear. title and text are localization
	/// keys.
	/// </summary>
	public void ShowAchivs(string title,string text,Sprite img,float dilay,int i){
		if(GameManager.instance!=null && GameManager.instance.CurrentStage==GameManager.GameStage.Connect )
			return;
		if(ProgressManager.achivs[i].popUpShow)
			return;
		ProgressManager.achivs[i].popUpShow=true;

		unactiveAll();
		instance.gameObject.SetActive(true);
		AchivsPref.SetActive(true);
		AchivsIco.sprite=img;
		AchivsTitle.font=ExtensionMethods.GetFont();
		AchivsTitle.text=LanguageManager.Instance.GetTextValue(title);
		AchivsDesc.font=ExtensionMethods.GetFont();
		AchivsDesc.text=LanguageManager.Instance.GetTextValue(text);
		StartCoroutine(Timer(dilay));
		Audio.PlayAction(Audio.Action.OnAchievementComplete);
	}
	/// <summary>
	/// Returns without showing when there is no GameManager, when the stage is Results, Chests,
	/// Connect or Start, or when the index's flag is already set. Only a level above 1 shows
	/// anything.
	/// </summary>
	public void ShowChests(string text,int index,float dilay){

		if(GameManager.instance==null || GameManager.instance.CurrentStage==GameManager.GameStage.Results ||
		   GameManager.instance.CurrentStage==GameManager.GameStage.Chests ||
		   GameManager.instance.CurrentStage==GameManager.GameStage.Connect ||
		   GameManager.instance.CurrentStage==GameManager.GameStage.Start)
			return;
		if(index==0 && dailyShow || index==1 && ChampionShow || index==2 && MissionShow)
			return;
		if(ProgressManager.game.level>1)
		{
			unactiveAll();
			instance.gameObject.SetActive(true);
			ChestsPref.SetActive(true);
			// Index 0, 1 and 2 choose the daily, champion and racers icon and set that index's
			// flag. Any other index still shows the panel and runs the timer, but with no icon and
			// unchanged text.
			if(index==0){
				ChestsIcoDaily.SetActive(true);
				ChestsText.font=ExtensionMethods.GetFont();
				ChestsText.text=LanguageManager.Instance.GetTextValue("Open the Loot Box to Get Reward");
				dailyShow=true;
			}else if(index==1){
				ChestsIcoChampion.SetActive(true);
				ChestsText.font=ExtensionMethods.GetFont();
				ChestsText.text=LanguageManager.Instance.GetTextValue("Open the Loot Box to Get Reward");
				ChampionShow=true;
			}else if(index==2){
				ChestsIcoRacers.SetActive(true);
				ChestsText.font=ExtensionMethods.GetFont();
				ChestsText.text=LanguageManager.Instance.GetTextValue("Open the Loot Box to Get Reward");
				MissionShow=true;
			}
			StartCoroutine(Timer(dilay));
		}

	}
	/// <summary>
	/// Avatar replies come for any id; only the requested friend's shows the pop-up.
	/// </summary>
	void getAvatar(int id,Texture2D img){
		if(id!=ReqvestFriendId)
			return;
		if(id==ReqvestFriendId){
			MPRequests.OnAvatarReceivedSelf-=getAvatar;
			MPRequests.OnAvatarReceivedLocal-=OnAvatarReceivedLocal;
		}
		// Both listeners are already removed, so if ShowReqvest's stage check rejects this reply,
		// the request's pop-up is dropped and not retried.
		ShowReqvest(ReqName,img,4.0f);
	}
	void OnAvatarReceivedLocal(int id,int avatar_id){
		if(id!=ReqvestFriendId)
			return;
		if(id==ReqvestFriendId){
			MPRequests.OnAvatarReceivedSelf-=getAvatar;
			MPRequests.OnAvatarReceivedLocal-=OnAvatarReceivedLocal;
		}
		if(avatar_id<0)
			avatar_id=Random.Range(0,ExtensionMethods.DefaultIcons.Avatars.Count);
		ShowReqvest(ReqName,ExtensionMethods.DefaultIcons.Avatars[avatar_id],4.0f);
	}
	/// <summary>
	/// Ignored during a friends race or Connect. friendReq true makes ShowReqvest wire Yes to
	/// pressAccept. A newer request overwrites ReqvestFriendId, so a pending avatar reply for an
	/// older friend fails the id check.
	/// </summary>
	void prepareShowReqvest(Friend f){
		if((GameManager.instance!=null && (GameManager.instance.CurrentStage==GameManager.GameStage.FriendsRace
			|| GameManager.instance.CurrentStage==GameManager.GameStage.Connect))||FriendsLogic.isFriendsRaceStarted)
			return;
		friendReq=true;
		MPRequests.OnAvatarReceivedSelf+=getAvatar;
		MPRequests.OnAvatarReceivedLocal+=OnAvatarReceivedLocal;
		ReqName=f.Nickname;
		ReqvestFriendId=f.Id;
		MPRequests.GetAvatar(f.Id);
		friend=f;
	}
	/// <summary>
	/// Race invitations listen for both avatar kinds; friendReq false makes ShowReqvest wire the
	/// Yes button to pressYes.
	/// </summary>
	void prepareShowReqvestRace(Friend f){
		if((GameManager.instance!=null && (GameManager.instance.CurrentStage==GameManager.GameStage.FriendsRace
		   || GameManager.instance.CurrentStage==GameManager.GameStage.Connect))||FriendsLogic.isFriendsRaceStarted)
			return;
		friendReq=false;
		MPRequests.OnAvatarReceivedSelf+=getAvatar;
		MPRequests.OnAvatarReceivedLocal+=OnAvatarReceivedLocal;
		ReqName=f.Nickname;
		ReqvestFriendId=f.Id;
		MPRequests.GetAvatar(f.Id);
		friend=f;
	}
	/// <summary>
	/// Also skips the Race stage, which the prepare methods do not check. Listeners are cleared
	/// before new ones are added, so handlers from an earlier request do not pile up on the
	/// buttons.
	/// </summary>
	public void ShowReqvest(string name,Texture img,float dilay){
		if((GameManager.instance!=null && (GameManager.instance.CurrentStage==GameManager.GameStage.FriendsRace
		   || GameManager.instance.CurrentStage==GameManager.GameStage.Connect||
		   GameManager.instance.CurrentStage==GameManager.GameStage.Race))||FriendsLogic.isFriendsRaceStarted)
			return;
		Debug.Log("asd");
		unactiveAll();
		instance.gameObject.SetActive(true);
		ReqvestPref.SetActive(true);
		ReqvestIco.texture=img;
		ReqvestName.text=name;
		ReqvestNo.onClick.RemoveAllListeners();
		ReqvestYes.onClick.RemoveAllListeners();
		if(friendReq){
			ReqvestCuption.font=ExtensionMethods.GetFont();
			ReqvestCuption.text=LanguageManager.Instance.GetTextValue("JOIN");
			ReqvestNo.onClick.AddListener(pressNo);
			ReqvestYes.onClick.AddListener(pressAccept);
		}else{
			ReqvestCuption.font=ExtensionMethods.GetFont();
			ReqvestCuption.text=LanguageManager.Instance.GetTextValue("RACE WITH");
			ReqvestNo.onClick.AddListener(pressNo);
			ReqvestYes.onClick.AddListener(pressYes);
		}
		StartCoroutine(Timer(dilay));
	}
	void pressNo(){
		close();
	}
	void pressYes(){
		// Stores the inviting friend's id for the friends lobby before loading it in the
		// FriendsRace stage.
		FriendsLogic.QRRequestFriend=friend.Id;
		GameManager.instance.LoadLevel(GameManager.ScenesNames.Friendslobby,GameManager.GameStage.FriendsRace);
		close();
	}
	void pressAccept(){
		FriendsManager.FriendRequestAccept(friend);
		close();
	}
	/// <summary>
	/// Deactivating the root object also stops the running Timer, since Unity stops a GameObject's
	/// coroutines when it is deactivated.
	/// </summary>
	void close(){
		ReqvestNo.onClick.RemoveListener(pressNo);
		ReqvestYes.onClick.RemoveListener(pressYes);
		instance.gameObject.SetActive(false);
		unactiveAll();
	}
	/// <summary>
	/// Plays the open animation, waits dilay seconds, then the close animation for 0.5 s before
	/// hiding. A new pop-up stops the earlier timer in unactiveAll, so it gets its whole time.
	/// </summary>
	public IEnumerator Timer(float dilay){
		Anim.Play("Pop_up_open");
		float t=0;
		while(t<dilay){
			t+=Time.deltaTime;
			yield return null;
		}
		t=0;
		Anim.Play("Pop_up_closed");
		while(t<0.5f){
			t+=Time.deltaTime;
			yield return null;
		}
		// Only the root object is hidden and the panel stays active; the next pop-up's unactiveAll
		// clears it.
		instance.gameObject.SetActive(false);
	}
	#endregion
	#region private
	/// <summary>
	/// Hides every panel and loot box icon and stops the earlier timer, so a new pop-up never shows
	/// leftovers from the one before.
	/// </summary>
	void unactiveAll(){
		StopAllCoroutines();
		KingPref.SetActive(false);
		AchivsPref.SetActive(false);
		ChestsPref.SetActive(false);
		ChestsIcoDaily.SetActive(false);
		ChestsIcoChampion.SetActive(false);
		ChestsIcoRacers.SetActive(false);
		ReqvestPref.SetActive(false);
		OnLinePref.SetActive(false);
	}
	#endregion
}
