/*
 * Shows and hides a loading overlay, created on first access to the shared instance, with an
 * optional progress line whose text is looked up as a localization key.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingPanel : MonoBehaviour
{
    private static LoadingPanel _instance = null;
    public static LoadingPanel instance
    {
        get
        {
            // Instantiates the prefab loaded from Resources on first access and takes the
            // LoadingPanel on it or its children; later accesses reuse that component.
            if (_instance == null)
            {
                _instance = (Instantiate(Resources.Load("Loading")) as GameObject).GetComponentInChildren<LoadingPanel>();
            }
            return _instance;
        }
    }
    public Text Progress;
    public void StartLoading()
    {
        gameObject.SetActive(true);
        Progress.gameObject.SetActive(false);
    }

    public void ChangeProgress(string t)
    {
        Progress.gameObject.SetActive(true);
        Progress.font = ExtensionMethods.GetFont();
        Progress.text = SmartLocalization.LanguageManager.Instance.GetTextValue(t);
    }
    public void StopLoading()
    {
        gameObject.SetActive(false);
        Progress.gameObject.SetActive(false);
    }
}
