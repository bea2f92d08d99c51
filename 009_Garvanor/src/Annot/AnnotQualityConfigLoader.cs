/*
 * Loads annotation-quality settings in two stages. The static ReadAppConfig copies the
 * AnnotationQualitySettings section of the application config into an AnnotationQualityConfig and
 * stores it on a ResourceConfigFile. The constructor reads AnnotationQuality from a
 * ConnectionGroupManager's ConfigFile, turns each color string into a Color, and exposes the
 * qualifier name, the value-to-color map and the default track-mark setting. More than
 * MAX_VALUES_COUNT distinct values makes the constructor throw a QualaraException.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using Qualara.Exceptions;
using Qualara.GUI;
using NorveRel.Config;
using JetBrains.Annotations;
using Garvanor.Config;

namespace Garvanor.Annot
{
    [AppConfig]
    public class AnnotQualityConfigLoader
    {
        private const string CONFIG_SECTION_PATH = "AnnotationQualitySettings";

        public string QualifierName { get; private set; }

        public IReadOnlyDictionary<string, Color> ValuesToColors { get; private set; }

        public const int MAX_VALUES_COUNT = 255;

        public bool ShowTrackMarksByDefault { get; private set; }


        public AnnotQualityConfigLoader(ConnectionGroupManager cgm = null)
        {
            // Starts with an empty map so callers get a non-null dictionary even when LoadConfig
            // returns early.
            ValuesToColors = new Dictionary<string, Color>();

            LoadConfig(cgm);

        }

        private void LoadConfig(ConnectionGroupManager cgm)
        {
            // A null manager, config file or quality block leaves every property at its default:
            // an empty map, a null QualifierName and false.
            var quality = cgm?.ConfigFile?.AnnotationQuality;

            if (quality == null)
                return;

            var valuesToColors = new Dictionary<string, Color>();

            if (quality.Values != null)
            {
                foreach (var qualityValue in quality.Values)
                {
                    // Indexer assignment lets a later duplicate key overwrite an earlier one. When
                    // RgbColorFromString returns null, the value maps to Color.Empty.
                    valuesToColors[qualityValue.Key] =
                        GraphUtil.RgbColorFromString(qualityValue.Value) ?? Color.Empty;
                }
            }

            // Checked after the map is built, so duplicate keys count once. For example, 256
            // distinct values throws and 255 passes.
            if (valuesToColors.Count > MAX_VALUES_COUNT)
            {
                throw new QualaraException(
                    $"Quality values number is too high, expected max {MAX_VALUES_COUNT} but have {valuesToColors.Count}");
            }

            // Properties are assigned only after the limit check, so a throw leaves the earlier
            // empty map in place.
            QualifierName = quality.QualifierName;
            ValuesToColors = valuesToColors;
            ShowTrackMarksByDefault = quality.ShowTrackQualityMarksByDefault;
        }



        /// <summary>
        /// Returns true only when the section exists and its contents were placed on
        /// file.AnnotationQuality; otherwise file is left untouched.
        /// </summary>
        [AppConfig]
        [UsedImplicitly]
        public static bool ReadAppConfig(ResourceConfigFile file, ResourceConfigGroup group)
        {
            var quality = ReadConfigFile();

            if (quality != null)
            {
                file.AnnotationQuality = quality;
                return true;
            }
            
            return false;
        }

        private static AnnotationQualityConfig ReadConfigFile()
        {
            // The type pattern yields null both when the section is absent and when it is not an
            // AnnotationQualitySection.
            if (!(ConfigurationManager.GetSection(CONFIG_SECTION_PATH) is AnnotationQualitySection garvanorSection))
                return null;

            var values = new Dictionary<string, string>();

            foreach (AnnotationQualityValueElement annotationQualityItem in garvanorSection.Values)
            {
                // Keyed by each element's Value and mapped to its Color string; a repeated Value
                // keeps the last color.
                values[annotationQualityItem.Value] = annotationQualityItem.Color;
            }

            return new AnnotationQualityConfig()
            {
                QualifierName = garvanorSection.QualifierName,
                Values = values,
                ShowTrackQualityMarksByDefault = garvanorSection.ShowTrackQualityMarksByDefault
            };
        }
    }
}
