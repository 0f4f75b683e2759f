/*
 * Gives the race lobby's screen one instance, found in the scene or created on first use, and
 * hides that screen on back.
 */
using UnityEngine;

/// <summary>
/// The race lobby's screen.
/// </summary>
public class LobbyView : MonoBehaviour
{
    private static LobbyView _instance;
    public static LobbyView instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<LobbyView>();
                if (_instance == null)
                    _instance = new GameObject("LobbyView").AddComponent<LobbyView>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Leaves the lobby's screen.
    /// </summary>
    public void OnBack()
    {
        // This only deactivates the object; nothing is destroyed.
        gameObject.SetActive(false);
    }
}
