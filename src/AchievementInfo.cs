/// <summary>
/// Serializable record of four integer fields, each zero by default.
/// </summary>
[System.Serializable()]
public class AchievementInfo
{
    public int typeNum = 0;
    public int level = 0;
    public int condition = 0;
    public int revard = 0;
}
