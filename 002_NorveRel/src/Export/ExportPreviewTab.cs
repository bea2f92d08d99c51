/*
 * Describes one tab of an export preview. A tab is built either with a track type, view model and
 * row exporter for a normal preview, or with only a name and a list of missing names. Tabs compare
 * equal by name and track type alone, so they can be matched or deduplicated in sets and
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using static NorveRel.CommonModels.Maps;
namespace NorveRel.Export
{
    public class ExportPreviewTab : IEquatable<ExportPreviewTab>
    {
        public string Name { get; }

        public ExportViewModel ExportViewModel { get; }

        public IRowExporter RowExporter { get; }

        public TrackType TrackType { get; }

        public IList<object> MissingNames { get; }
        public IRowExporterFactory RowExporterFactory { get; }

        public ExportPreviewTab(string name, TrackType trackType, ExportViewModel exportViewModel,
            IRowExporter rowExporter, IRowExporterFactory rowExporterFactory) {
            Name = name;
            TrackType = trackType;
            ExportViewModel = exportViewModel;
            RowExporter = rowExporter;
            RowExporterFactory = rowExporterFactory;
        }

        /// <summary>
        /// Leaves TrackType at its default value and the exporter members null, so two such tabs
        /// with the same name are equal whatever their missing-name lists hold.
        /// </summary>
        public ExportPreviewTab(string name, IList<object> missingNames) {
            Name = name;
            MissingNames = missingNames;
        }

        #region HashCode & Equals

        public bool Equals(ExportPreviewTab other) {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Exporter, view model, factory and missing names play no part in equality.
            return string.Equals(Name, other.Name) && TrackType == other.TrackType;
        }

        public override bool Equals(object obj) {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && Equals((ExportPreviewTab)obj);
        }

        public override int GetHashCode() {
            unchecked {
                // Combines a null-safe name hash, multiplied by 397, with the track type's integer
                // value, so it agrees with Equals.
                return ((Name != null ? Name.GetHashCode() : 0) * 397) ^ (int)TrackType;
            }
        }

        #endregion
    }
}
