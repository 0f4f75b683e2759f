using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// The friends lobby's chat: smiles sent in the room show at their senders' seats.
/// </summary>
public class ChatViewFriends : ChatLogic
{
    public static ChatViewFriends instance;

    public GameObject Content;
    public RawImage SmileTemplate;

    private readonly Dictionary<int, RawImage> smiles = new Dictionary<int, RawImage>();

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Shows the chat, or hides it when it shows; tells whether it now shows.
    /// </summary>
    public bool Show_Hide_Func()
    {
        Content.SetActive(!Content.activeSelf);
        return Content.activeSelf;
    }

    public override void OnUserMessageReceived(bool isMe, int userId, string masage, int smileId)
    {
        base.OnUserMessageReceived(isMe, userId, masage, smileId);
        if (!diction.ContainsKey(userId))
            return;
        RawImage smile;
        if (!smiles.TryGetValue(userId, out smile) || smile == null)
        {
            smile = Instantiate(SmileTemplate);
            smile.transform.SetParent(SmileTemplate.transform.parent);
            smiles[userId] = smile;
        }
        smile.texture = ExtensionMethods.ChatSmilesList1.GetSmile(smileId);
        smile.transform.position = diction[userId];
        smile.gameObject.SetActive(true);
    }
}
