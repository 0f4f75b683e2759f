using UnityEngine;
using Lorvizo.Multiplayer.Managers;

/// <summary>
/// The player profile's logic: the player's avatar and name, renaming through the server, and
/// pictures from the device's camera or gallery.
/// </summary>
public class PlayerSettingsLogic : MonoBehaviour
{
    public GameObject RightPart;

    public Texture2D Avatar { get; set; }
    public string Name { get; protected set; }

    public virtual void OnEnable()
    {
        MPRequests.OnUserNameChanged -= OnRenamed;
        MPRequests.OnUserNameChanged += OnRenamed;
        MPRequests.OnUserNameChangedAlreadyExists -= OnNotRenamed;
        MPRequests.OnUserNameChangedAlreadyExists += OnNotRenamed;
    }

    public virtual void ResetPersonalData()
    {
        Avatar = ExtensionMethods.GetRealAvatar();
        Name = ProgressManager.account.playerName;
    }

    #region Avatar
    public void CameraImage()
    {
        ImagePicker.FromCamera(OnPicture);
    }

    public void GaleryImage()
    {
        ImagePicker.FromGallery(OnPicture);
    }

    private void OnPicture(Texture2D img)
    {
        ConnectionManager.instance.stopCheck = false;
        if (img == null)
            OnAvatarNotReady();
        else
            AvatarChanged(img);
    }

    /// <summary>
    /// A picture came from the device; the view hands it to the cutter.
    /// </summary>
    public virtual void AvatarChanged(Texture2D img)
    {
    }

    public virtual void OnAvatarReady(Texture2D img)
    {
        ExtensionMethods.SaveRealAvatar(-1, img);
        Avatar = img;
    }

    public virtual void OnAvatarNotReady()
    {
    }
    #endregion

    #region Name
    /// <summary>
    /// Sends the new name, unless it holds a word of the bad-word list.
    /// </summary>
    public void Rename(string name)
    {
        string lower = name.ToLowerInvariant();
        if (Resources.Load<BadWordsInfo>("_BadWords").Words.Exists(w => lower.Contains(w)))
        {
            OnBadWordName(Name);
            return;
        }
        MPRequests.SetUserName(name);
    }

    public virtual void OnRenamed(string name)
    {
        ProgressManager.account.playerName = name;
        Name = name;
        MPLogin.Save();
    }

    public virtual void OnNotRenamed(string name)
    {
    }

    public virtual void OnBadWordName(string oldName)
    {
    }
    #endregion
}
