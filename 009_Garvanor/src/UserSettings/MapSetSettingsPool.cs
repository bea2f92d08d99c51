/*
 * Keeps per-track settings pools for one map set, keyed by track name, and loads and saves them
 * through an IUserSettingsDao as flat records of track name, map accession and settings. Reads and
 * writes by map go through GetSettingsPollForTrackName, which creates a pool for an unknown track.
 * The isChanged flag is set by a new track pool, a changing put, Clear or SetChanged, and cleared
 * by loading or writing. WriteToDao skips the DAO call while it is false. It starts true, so a new
 * pool is written on its first save.
 */
using System.Collections.Generic;
using NorveRel.UserSettings;
using System.Collections.ObjectModel;

namespace Garvanor.UserSettings
{
    /// <summary>
    /// Store the track display information for all the MapSets, each such information is stored with a unique Map.
    /// </summary>
    /// <remarks>
    /// Caller must use separate instances for mapAccession and mapSetAccession.
    /// This class is not thread-safe.
    /// </remarks>
    public class MapSetSettingsPool<TTrackSettings> where TTrackSettings : new()
    {
        #region Private member variables
        private const string FILE_NAME_BEGIN = "map_";
        private const string FILE_NAME_EXTENTION = "settings";

        /// <summary>
        /// Each track name maps to a pool holding that track's settings per map accession, plus an
        /// optional default.
        /// </summary>
        private readonly Dictionary<string, TracksSettingsPool<TTrackSettings>> tracksDict =
            new Dictionary<string, TracksSettingsPool<TTrackSettings>>();

        private bool isChanged = true;
        #endregion

        /// <summary>
        /// Forces the next WriteToDao to save even when nothing was put.
        /// </summary>
        public void SetChanged()
        {
            isChanged = true;
        }

        #region public Methods
        /// <summary>
        /// A null name gives null, so callers check for null first; an unknown name gets a new
        /// empty pool and marks the set changed, even when reached through a read such as
        /// GetTrackSetting.
        /// </summary>
        private TracksSettingsPool<TTrackSettings> GetSettingsPollForTrackName(string trackName)
        {
            if (trackName == null)
            {
                return null;
            }

            TracksSettingsPool<TTrackSettings> tracksSettingsPool;
            if (!tracksDict.TryGetValue(trackName, out tracksSettingsPool))
            {
                tracksSettingsPool = new TracksSettingsPool<TTrackSettings>();
                tracksDict.Add(trackName, tracksSettingsPool);
                isChanged = true;
            }

            return tracksSettingsPool;
        }

        public void PutTrackSetting(string mapAccession, string trackName, TTrackSettings value)
        {
            if (trackName == null)
            {
                return;
            }

            // Marks the set changed unless the track pool finds the stored settings already
            // serialize equal to value; a null mapAccession stores the track's default settings.
            if (GetSettingsPollForTrackName(trackName).PutSettingsForMap(mapAccession, value))
            {
                isChanged = true;
            }
        }

        public TTrackSettings GetTrackSetting(string mapAccession, string trackName)
        {
            if (trackName == null)
            {
                // A null track name gets fresh settings that are not stored; otherwise the track
                // pool returns a serialized copy, falling back to its default.
                return new TTrackSettings();
            }

            return GetSettingsPollForTrackName(trackName).GetSettingsForMap(mapAccession);
        }

        /// <summary>
        /// Check if a specific setting has been once saved for a track and a map. 
        /// CAUTION: If a default settings has saved for the track, it always returns false.
        /// </summary>
        public bool IsSavedTrackSetting(string mapAccession, string trackName)
        {
            if (trackName == null)
            {
                return false;
            }

            return GetSettingsPollForTrackName(trackName).IsSavedSettingsForMap(mapAccession);
        }
        #endregion

        public int LoadFromDao(string mapSetAccession, IUserSettingsDao settingsDao, bool useCompression)
        {
            int nLoaded = 0;
            // The old contents are dropped first, so a null DAO or no stored data leaves the pool
            // empty.
            tracksDict.Clear();

            var mapTrackSettings = settingsDao?.GetMapSetSettings<MapTrackSettings>(mapSetAccession, useCompression);
            if (mapTrackSettings != null)
            {
                foreach (var mapTrackSetting in mapTrackSettings)
                {
                    // Records with a null TrackName give no pool, so they are skipped and not
                    // counted.
                    TracksSettingsPool<TTrackSettings> tracksSettingsPool = GetSettingsPollForTrackName(mapTrackSetting.TrackName);
                    if (tracksSettingsPool != null)
                    {
                        tracksSettingsPool.PutSettingsForMap(mapTrackSetting.MapAccession, mapTrackSetting.TrackSettings);
                        nLoaded++;
                    }
                }
            }

            // Loading creates pools and so sets isChanged; clearing it here keeps just-loaded data
            // from being saved back unchanged.
            isChanged = false;
            return nLoaded;
        }

        public void WriteToDao(string mapSetAccession, IUserSettingsDao settingsDao, bool useCompression)
        {
            if (isChanged && settingsDao != null)
            {
                // The flag is cleared before saving, and the whole map set is rewritten each time,
                // not only the changed tracks.
                isChanged = false;

                var mapTrackSettings = new Collection<MapTrackSettings>();

                foreach (var trackSettings in tracksDict)
                {
                    // A track with nothing stored gets a new default entry added, so each track
                    // yields at least one record; default entries are written with the default key
                    // as their map accession.
                    foreach (var mapSetting in trackSettings.Value.AllSettingsReferenceToArray())
                    {
                        var mapTrackSetting = new MapTrackSettings();
                        mapTrackSetting.TrackName = trackSettings.Key;
                        mapTrackSetting.MapAccession = mapSetting.Key;
                        mapTrackSetting.TrackSettings = mapSetting.Value;
                        mapTrackSettings.Add(mapTrackSetting);
                    }
                }

                settingsDao.SaveMapSetSettings(mapSetAccession, mapTrackSettings, useCompression);
            }
        }

        #region for GeneticMapTracksSettings

        /// <summary>
        /// Use this to replace <c>trackSettingsDict</c> in GeneticMapTracksSettings.
        /// </summary>
        public IEnumerable<KeyValuePair<string, TTrackSettings>> AllSettingsReferenceToArray(string trackName)
        {
            if (trackName == null)
            {
                return null;
            }

            // Returns a new list, but its values are the stored objects, not the serialized copies
            // that GetTrackSetting hands out.
            return GetSettingsPollForTrackName(trackName).AllSettingsReferenceToArray();
        }
        #endregion

        public void Clear()
        {
            // Marked changed so the next WriteToDao saves an empty set in place of the old data.
            isChanged = true;
            tracksDict.Clear();
        }

        /// <summary>
        /// One flat record per track and map, the form in which the DAO stores and returns the map
        /// set.
        /// </summary>
        public class MapTrackSettings
        {
            public string MapAccession { get; set; }
            public string TrackName { get; set; }
            public TTrackSettings TrackSettings { get; set; }
        }
    }
}
