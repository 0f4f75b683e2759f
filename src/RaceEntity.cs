/// <summary>
/// The race being run.
/// </summary>
public class RaceEntity : RaceManagerBase
{
    public static RaceEntity instance;

    void Awake()
    {
        instance = this;
    }
}
