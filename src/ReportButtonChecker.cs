using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps a report button pressable only while connected, since reports go to the server.
/// </summary>
public class ReportButtonChecker : MonoBehaviour
{
    void Update()
    {
        var button = GetComponent<Button>();
        if (button != null)
            button.interactable = ConnectionManager.instance.IsConnected;
    }
}
