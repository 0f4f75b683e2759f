using UnityEngine;

/// <summary>
/// Puts the player's car back on the track, at the last checkpoint passed.
/// </summary>
public class EvacuationManager : MonoBehaviour
{
    public static EvacuationManager instance;

    public Transform LastCheckpoint;

    void Awake()
    {
        instance = this;
    }

    public void Evacuate()
    {
        PlayerController.instance.transform.position = LastCheckpoint.position;
    }
}
