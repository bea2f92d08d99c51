namespace NorveRel.UserSettings
{
    /// <summary>
    /// A store that keeps settings of the user's; the settings form finds every such store and
    /// asks each to delete what it keeps.
    /// </summary>
    public interface IUserSettingsStorage
    {
        void DeleteUserSettings();
    }
}
