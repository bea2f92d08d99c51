/*
 * Combines data access and user-settings storage with saving and loading a table of link
 * preferences.
 */
using NorveRel.UserSettings;

namespace NorveRel.Plate.Link
{
    public interface ILinkSettingsDao : IDao, IUserSettingsStorage
    {
        void SaveLinkPreferences(LinkPreferenceTable table);
        LinkPreferenceTable LoadLinkPreferences();
    }
}
