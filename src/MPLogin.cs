using System.IO;
using Lorvizo.Multiplayer.Managers;

/// <summary>
/// Keeps the progress: in its file, and on the server while connected.
/// </summary>
public static class MPLogin
{
    public static void Save()
    {
        string data = ProgressManager.ToJson();
        File.WriteAllText(ProgressManager.FilePath, data);
        if (ConnectionManager.instance.IsConnected)
            MPRequests.SetProgress(data);
    }
}
