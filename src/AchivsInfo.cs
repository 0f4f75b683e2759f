using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The achievements, loaded from "_AchivementsInfo": each kind with its localized title and text,
/// and each level of a kind (AchievementInfo.typeNum) with the progress that reaches it. A level's
/// index is its place in ProgressManager.achivs.
/// </summary>
public class AchivsInfo : ScriptableObject
{
    [System.Serializable]
    public class AchivType
    {
        public string ID;
        public string Title;
        public string Description;
        public Sprite Icon;
    }

    public List<AchivType> Types = new List<AchivType>();
    public List<AchievementInfo> Achivs = new List<AchievementInfo>();

    /// <summary>
    /// Sets the progress of the achievement of that id, and shows the pop-up of each level it
    /// reaches.
    /// </summary>
    public void ReplaseProgress(string id, float value)
    {
        int type = Types.FindIndex(t => t.ID == id);
        if (type < 0)
            return;
        for (int i = 0; i < Achivs.Count; i++)
        {
            if (Achivs[i].typeNum != type)
                continue;
            while (ProgressManager.achivs.Count <= i)
                ProgressManager.achivs.Add(new ProgressManager.AchivProgress());
            ProgressManager.achivs[i].progress = value;
            if (value >= Achivs[i].condition)
                PopUpsManager.instance.ShowAchivs(Types[type].Title, Types[type].Description, Types[type].Icon, 2f, i);
        }
    }
}
