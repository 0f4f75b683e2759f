using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// The stock avatars to pick from: one button each, built on first Show; a pick raises
/// onPressEvent with the avatar's index.
/// </summary>
public class DefaultAvatarMenu : MonoBehaviour
{
    public static event Action<int> onPressEvent = delegate { };

    private static DefaultAvatarMenu instance;

    public GameObject Content;

    void Awake()
    {
        instance = this;
    }

    public static void Show()
    {
        if (instance == null)
            return;
        if (instance.Content.transform.childCount == 0)
        {
            var avatars = ExtensionMethods.DefaultIcons.Avatars;
            for (int i = 0; i < avatars.Count; i++)
            {
                int index = i;
                var go = new GameObject("Avatar " + i);
                go.transform.SetParent(instance.Content.transform);
                go.AddComponent<RawImage>().texture = avatars[i];
                go.AddComponent<Button>().onClick.AddListener(() => onPressEvent(index));
            }
        }
        instance.Content.SetActive(true);
    }

    public static void Hide()
    {
        if (instance != null)
            instance.Content.SetActive(false);
    }
}
