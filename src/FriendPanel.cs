using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One friend's row in the friends lobby's lists.
/// </summary>
public class FriendPanel : MonoBehaviour
{
    public int ID;
    public Text NickName;
    public RawImage Icon;
    public Text Position;
    public Text Rank;
    public Button Invite;
    public Button Delice;
    public GameObject Online;
    public GameObject Offline;

    public void SetState(bool online)
    {
        Online.SetActive(online);
        Offline.SetActive(!online);
    }
}
