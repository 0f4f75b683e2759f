namespace Lorvizo.Multiplayer.Managers
{
    /// <summary>
    /// An account already linked to the same Facebook id, with its saved progress.
    /// </summary>
    public class MPAccountMerge
    {
        public readonly string title;
        public readonly string nickname;
        public readonly string savedData;

        public MPAccountMerge(string title, string nickname, string savedData)
        {
            this.title = title;
            this.nickname = nickname;
            this.savedData = savedData;
        }
    }
}
