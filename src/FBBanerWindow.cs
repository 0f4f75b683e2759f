/*
 * A lazily created banner that survives scene loads and is hidden as soon as it is made, so the
 * first use of instance shows nothing until ShowWin.
 */
using UnityEngine;

/// <summary>
/// The banner that offers the Facebook login.
/// </summary>
public class FBBanerWindow : MonoBehaviour
{
    private static FBBanerWindow _instance;
    public static FBBanerWindow instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject("FBBanerWindow").AddComponent<FBBanerWindow>();
                DontDestroyOnLoad(_instance.gameObject);
                _instance.Hide();
            }
            return _instance;
        }
    }

    public void ShowWin()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
