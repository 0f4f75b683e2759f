using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A seat of the friends lobby: the player in it and their car.
/// </summary>
public class FriendLobbyPanel : MonoBehaviour
{
    public Text Label;
    public bool isEmpty = true;
    public int ID;
    public int CarNum;
    public int[] Tuning;
    public GameObject MyPodium;
    public GameObject DefPodium;
    public Button DeleteUser;
    public Transform CarPlace;

    public string Name
    {
        get { return Label.text; }
        set { Label.text = value; }
    }
}
