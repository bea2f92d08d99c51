using System.Collections.Generic;
using ServiceStack.Text;

namespace Garvanor.UserSettings
{
    /// <summary>
    /// Store the track settings applying to any Maps or specific to a Map.
    /// </summary>
    public class TracksSettingsPool<TTrackSettings> where TTrackSettings : new()
    {
        #region Private member variables
        /// <summary>
        /// Key of the per-track default entry. It shares the dictionary with map accessions, so a
        /// map whose accession equals this key would replace the default.
        /// </summary>
        private const string DEFAULT_SETTINGS_KEY = "default_settings";

        private readonly Dictionary<string, TTrackSettings> mapsDict = new Dictionary<string, TTrackSettings>();
        #endregion

        #region service methods
        private string SerializeSettings(TTrackSettings settings)
        {
            return TypeSerializer.SerializeToString(settings);
        }

        private TTrackSettings DeSerializeSettings(string settings)
        {
            return TypeSerializer.DeserializeFromString<TTrackSettings>(settings);
        }
        #endregion

        #region public Methods
        /// <summary>
        /// How many TTrackSettings has saved.
        /// </summary>
        public int Count
        {
            get { return mapsDict.Count; }
        }

        /// <summary>
        /// Return empty TTrackSettings, if no TTrackSettings has ever been saved.
        /// </summary>
        public TTrackSettings GetSettingsForMap(string mapAccession = null)
        {
            TTrackSettings settings;
            // A null accession, or one with nothing saved, falls back to the default settings, or
            // to new settings, not stored, while no default has been saved.
            if (mapAccession == null || !mapsDict.TryGetValue(mapAccession, out settings))
            {
                if (!mapsDict.TryGetValue(DEFAULT_SETTINGS_KEY, out settings))
                {
                    settings = new TTrackSettings();
                }
            }

            // A round trip through ServiceStack's TypeSerializer gives the caller a copy. Editing
            // the returned object leaves the stored settings unchanged.
            return DeSerializeSettings(SerializeSettings(settings));
        }

        /// <summary>
        /// <para>
        /// Check if TTrackSettings for a map has ever been saved , or all the TTrackSettings share one configuration. 
        /// In the latter scenery, this function check if default TTrackSettings has ever been saved.
        /// </para>
        /// <para>
        /// CAUTION: Caller must claim identity info if TTrackSettings is map specific, because this function cannot judge the difference : 
        /// a) from TTrackSettings saved with empty map accession settings, or 
        /// b) from only default settings have been saved.
        /// </para>
        /// </summary>
        public bool IsSavedSettingsForMap(string mapAccession = null)
        {
            if (mapAccession == null)
            {
                mapAccession = DEFAULT_SETTINGS_KEY;
            }

            return mapsDict.ContainsKey(mapAccession);
        }

        public bool PutSettingsForMap(string mapAccession, TTrackSettings settings)
        {
            // Reports a change unless the existing entry serializes identically. A null value
            // stores nothing, yet it still returns true.
            bool changed = true;

            if (settings != null)
            {
                if (mapAccession == null)
                {
                    mapAccession = DEFAULT_SETTINGS_KEY;
                }

                if (!mapsDict.ContainsKey(mapAccession))
                {
                    // Stores a copy, as GetSettingsForMap hands one out, so later edits to the
                    // caller's object are found changed when it is put again.
                    mapsDict.Add(mapAccession, DeSerializeSettings(SerializeSettings(settings)));
                }
                else if (SerializeSettings(mapsDict[mapAccession]) == SerializeSettings(settings))
                {
                    changed = false;
                }
                else
                {
                    mapsDict[mapAccession] = DeSerializeSettings(SerializeSettings(settings));
                }
            }

            return changed;
        }
        #endregion

        #region for GeneticMapTracksSettings

        /// <summary>
        /// Use this to replace <c>trackSettingsDict</c> in GeneticMapTracksSettings.
        /// </summary>
        public IEnumerable<KeyValuePair<string, TTrackSettings>> AllSettingsReferenceToArray()
        {
            if (mapsDict.Count == 0)
            {
                // A track with no entries gets a default one, so enumerating always yields at
                // least one pair. This also changes Count and IsSavedSettingsForMap.
                mapsDict.Add(DEFAULT_SETTINGS_KEY, new TTrackSettings());
            }

            // Returns a snapshot list, so the dictionary can change while the caller iterates. The
            // settings objects inside are shared.
            return new List<KeyValuePair<string, TTrackSettings>>(mapsDict);
        }
        #endregion
    }
}
