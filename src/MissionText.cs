/*
 * Shows the current loot box mission and its progress. Once the mission is available, it shows a
 * localized reward prompt and enables a button that leaves the lobby for the chests scene. Each
 * enable disables the button and refreshes the text, and each disable removes the button's
 * listeners.
 */
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

public class MissionText : MonoBehaviour {
	public Text Mission;
	public Button but;
	public string OnAvalible="GET REWARD FROM THE LOOT BOX";
	#region mono
	public void OnEnable(){
		if(but!=null){
			but.interactable=false;
		}
		SetText();
		if(!ProgressManager.game.isTutorialRace)
			gameObject.SetActive(false);
		else
			gameObject.SetActive(true);
	}
	public void OnDisable(){
		if(but!=null){
			but.onClick.RemoveAllListeners();
		}
	}
	#endregion
	#region private
	void press(){
		LobbyView.instance.OnBack();
		GameManager.instance.LoadLevel(GameManager.ScenesNames.Chests,GameManager.GameStage.Chests);
	}
	#endregion
	#region public
	public void SetText(){
		if(!ChestsManager.instance.MissionAvalible){
			var a=LanguageManager.Instance.GetTextValue(ExtensionMethods.ChestsInfo.GetMissionInfo(ChestsManager.instance.CurrentMission).Description);
			if(a!=null){
				Mission.font=ExtensionMethods.GetFont();
				// The description's * becomes "progress / target", so progress 3 with target 10
				// reads "3 / 10".
				Mission.text=a.Replace("*",ChestsManager.instance.MissionProgress.ToString()+" / "+ChestsManager.instance.MissionTarget.ToString());
			}
		}else{
			if(but!=null){
				but.interactable=true;
				but.onClick.AddListener(press);
			}
			Mission.font=ExtensionMethods.GetFont();
			Mission.text=LanguageManager.Instance.GetTextValue(OnAvalible);
		}
	}
	#endregion
}
