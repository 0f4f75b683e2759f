/*
 * A single dialog, created from the "Window" resource on the first read of instance and kept
 * across scene loads. Show sets the title and text in the game's font. It then removes the buttons
 * left from the previous call and adds one activated clone of ButtonTemplate per ButtonInfo.
 * Pressing a clone hides the dialog, then runs that button's action if it has one.
 */
using UnityEngine;
using UnityEngine.UI;
using Lorvizo.DebugModule;

/// <summary>
/// The dialog: a title, a text and one button per ButtonInfo; a pressed button runs its action
/// and closes the dialog.
/// </summary>
public class Window : MonoBehaviour
{
    private static Window _instance;
    public static Window instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (Instantiate(Resources.Load("Window")) as GameObject).GetComponent<Window>();
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }

    [Header("Content")]
    public Text Title;
    public Text Text;
    public Transform Buttons;
    public Button ButtonTemplate;

    public void Show(string title, string text, params ButtonInfo[] buttons)
    {
        gameObject.SetActive(true);
        Title.font = ExtensionMethods.GetFont();
        Title.text = title;
        Text.font = ExtensionMethods.GetFont();
        Text.text = text;

        // Every child except the template is destroyed, so buttons from an earlier Show don't pile
        // up, while the template stays to be cloned.
        foreach (Transform child in Buttons)
        {
            if (child != ButtonTemplate.transform)
                Destroy(child.gameObject);
        }

        foreach (var info in buttons)
        {
            var button = Instantiate(ButtonTemplate);
            button.transform.SetParent(Buttons);
            button.gameObject.SetActive(true);
            var label = button.GetComponentInChildren<Text>();
            label.font = ExtensionMethods.GetFont();
            label.text = info.text;
            var action = info.action;
            button.onClick.AddListener(() =>
            {
                // Hide comes before the action, so an action that calls Show again leaves the
                // dialog open with its new content.
                Hide();
                if (action != null)
                    action();
            });
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
