using System.Configuration;
using System.Drawing;
using NorveRel.Config;
using Qualara.GUI;
using Qualara.IO;
using JetBrains.Annotations;

namespace Garvanor.Config
{
    /// <summary>
    /// Config info for markers displayed on map isobar or drawn chromsome plates 
    /// that are supposed to be near each other.
    /// </summary>

    [AppConfig]
    internal class DuplicateMarkerConfigLoader
    {
        private const string CONFIG_SECTION_PATH = "DuplicateMarkers";

        /// <summary>
        /// Stays Color.Empty when there is no config or the colour string cannot be parsed.
        /// </summary>
        public Color DuplicateColor { get; private set; } = Color.Empty;

        public DuplicateMarkerConfigLoader([CanBeNull] ConnectionGroupManager cgm = null)
        {
            LoadConfig(cgm);
        }

        private void LoadConfig([CanBeNull] ConnectionGroupManager cgm)
        {
            // A null manager or a missing section leaves the default colour in place.
            DuplicateMarkerConfig dmConfig =
                cgm?.ConfigFile?.DuplicateMarkers;

            if (dmConfig == null) return;

            // Load it from the database config file.
            DuplicateColor = GraphUtil.RgbColorFromString(dmConfig.Color) ?? Color.Empty;
        }

        [AppConfig,
         UsedImplicitly]
        public static bool ReadAppConfig(ResourceConfigFile file, ResourceConfigGroup @group)
        {
            DuplicateMarkerConfig config = ReadConfigFile();

            if (config != null)
            {
                file.DuplicateMarkers = config;
                return true;
            }

            return false;
        }

        /*
         * Reading the DuplicateMarkers configuration section from the executable's app.config.
         */

        private static DuplicateMarkerConfig ReadConfigFile()
        {
            DuplicateMarkerSection section =
                ConfigurationManager.GetSection(CONFIG_SECTION_PATH) as DuplicateMarkerSection;

            // The as-cast also gives null when the section exists but is of another type.
            if (section == null) return null;

            return new DuplicateMarkerConfig
            {
                Color = section.Color
            };
        }
    }
}
