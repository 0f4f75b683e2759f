using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Cuts a picture to a centred square when Done is pressed, and hands it to OnCutAction.
/// </summary>
public class AvatarCutter : MonoBehaviour
{
    public Button Done;
    public RawImage Preview;

    public Action<Texture2D> OnCutAction;

    private Texture2D image;

    void Awake()
    {
        Done.onClick.AddListener(Cut);
    }

    public void SetImage(Texture2D img)
    {
        image = img;
        Preview.texture = img;
    }

    public void Cut()
    {
        int size = Mathf.Clamp(image.width, 0, image.height);
        var square = new Texture2D(size, size);
        square.SetPixels(image.GetPixels((image.width - size) / 2, (image.height - size) / 2, size, size));
        square.Apply();
        if (OnCutAction != null)
            OnCutAction(square);
    }
}
