using UnityEngine;

/// <summary>
/// The player's car in a race, with its engine's sounds.
/// </summary>
public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;

    public AudioSource idleAudio;
    public AudioSource nitro;

    void Awake()
    {
        instance = this;
    }
}
