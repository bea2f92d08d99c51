using System.Configuration;
using NorveRel.Config;
using DevExpress.Utils;
using JetBrains.Annotations;
using Garvanor.Config;
using Garvanor.Properties;

namespace Garvanor.Map
{
    /// <summary>
    /// Provides static methods to read the MapSetQualitySection and add it to the ResourceConfigFile.
    /// Also presents an instance system to build the resource list image collection from the MapSetQualitySection
    /// properties. 
    /// </summary>
    [AppConfig]
    public class MapSetQualityConfigLoader
    {
        private const string CONFIG_SECTION_PATH = "MapSetQualitySettings";

        /// <summary>
        /// The qualifier name to use for the resource list QualityState column.
        /// </summary>
        public readonly string QualifierName;

        /// <summary>
        /// The ImageCollection for the Resource List QualityState.
        /// </summary>
        public ImageCollection QualityStateImages { get; private set; }

        /// <summary>
        /// Create an instance. Execution loads any specified Images into a local image collection. This
        /// image collection is consumed by ResourceLists that display the QualityStates column.
        /// </summary>
        public MapSetQualityConfigLoader(ConnectionGroupManager cgm = null)
        {
            // Without a connection group, a config file or a MapSetQuality entry, both
            // QualifierName and QualityStateImages stay null.
            var mapSetQualityConfig = cgm?.ConfigFile?.MapSetQuality;
            if (mapSetQualityConfig == null)
                return;

            QualifierName = mapSetQualityConfig.QualifierName;
            // An empty qualifier leaves QualityStateImages null even though a config entry exists.
            if (string.IsNullOrEmpty(QualifierName))
                return;

            // Every icon is sized to match bars0, so the five bar images are expected to share its
            // dimensions. Images are added in order so that index 0 is bars0 and index 4 is bars4.
            var imageCollection = new ImageCollection { ImageSize = Resources.bars0.Size };
            imageCollection.AddImage(Resources.bars0);
            imageCollection.AddImage(Resources.bars1);
            imageCollection.AddImage(Resources.bars2);
            imageCollection.AddImage(Resources.bars3);
            imageCollection.AddImage(Resources.bars4);

            QualityStateImages = imageCollection;
        }

        /// <summary>
        /// Returns false when the section is absent, leaving file.MapSetQuality untouched. The
        /// group argument is not used.
        /// </summary>
        [AppConfig]
        [UsedImplicitly]
        public static bool ReadAppConfig(ResourceConfigFile file, ResourceConfigGroup group)
        {
            var ro = ReadConfigFile();
            if (ro == null)
                return false;

            file.MapSetQuality = ro;
            return true;
        }

        /// <summary>
        /// Return a <see cref="MapSetQualityConfig"/> populated with the properties from the
        /// <see cref="MapSetQualitySection"/> key in the application config file. This is intended 
        /// to be used by other classes to create a specific run-time instance.
        /// </summary>
        private static MapSetQualityConfig ReadConfigFile()
        {
            // The "as" cast yields null both when the section is missing and when it has a
            // different type, so either case reads as not configured.
            var config = ConfigurationManager.GetSection(CONFIG_SECTION_PATH) as MapSetQualitySection;
            if (config == null)
                return null;

            return new MapSetQualityConfig
            {
                QualifierName = config.QualifierName
            };
        }
    }
}
