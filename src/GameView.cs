using UnityEngine;

/// <summary>
/// The race's screen.
/// </summary>
public class GameView : MonoBehaviour
{
    public static GameView instance;

    public MessagesManager messagesManager;

    void Awake()
    {
        instance = this;
    }
}
