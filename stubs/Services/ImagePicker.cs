// Plain stand-in of the device's camera and photo gallery: there is no device here, so every
// request answers that no picture was taken (null).
using System;
using UnityEngine;

public static class ImagePicker
{
    public static void FromCamera(Action<Texture2D> onPicked)
    {
        Debug.Log("ImagePicker.FromCamera: no camera");
        onPicked(null);
    }

    public static void FromGallery(Action<Texture2D> onPicked)
    {
        Debug.Log("ImagePicker.FromGallery: no gallery");
        onPicked(null);
    }
}
