using System.Collections.Generic;
using NorveRel.Blast;
using Qualara.Db;

namespace NorveRel.UserSettings
{
    /// <summary>
    /// Keeps the user's own settings: the track settings of each map set, the BLAST arguments and
    /// the recently used map sets.
    /// </summary>
    public interface IUserSettingsDao : IDao, IUserSettingsStorage
    {
        IEnumerable<TMapTrackSettings> GetMapSetSettings<TMapTrackSettings>(string mapSetAccession, bool useCompression);
        void SaveMapSetSettings<TMapTrackSettings>(string mapSetAccession, IEnumerable<TMapTrackSettings> mapTrackSettings, bool useCompression);
        void GetBlastSettings(out UserBlastArguments ncbiBlast, out UserBlastArguments wuBlast);
        void SaveBlastSettings(UserBlastArguments ncbiBlast, UserBlastArguments wuBlast);
        List<NumId> GetRecentlyUsedMapSets(string tag = null);
        void SaveRecentlyUsedMapSets(IList<NumId> recentlyUsedMaps, string tag = null);
    }
}
