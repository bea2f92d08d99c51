/*
 * Carries the settings of one export so the next one can reuse them: the request, file name, row
 * choice, format options and any rows, ids or identifier lists chosen beforehand. The request is
 * cloned on both read and write, so no caller holds the stored instance. Clone copies the request,
 * the format options and the row lists but shares OriginalList and ResolvedIdsBySubjectType with
 * the original. PreferencesEqual decides whether two sets of preferences point at the same export
 * source.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Export
{
    /// <summary>
    /// A class to persist export preferences between export invocations.
    /// </summary>
    public class ExportPreferences : ICloneable
    {
        public enum ExportRowsOption
        {
            ALL_ROWS = 1,
            PREVIEW_ROWS = 2,
            SELECTED_ROWS = 3
        }

        private IExportRequest exportRequest;
        public IExportRequest ExportRequest
        {
            get
            {
                // Returns a fresh copy on each read, so changes to the returned request do not
                // reach these preferences.
                return (IExportRequest)exportRequest.Clone();
            }
            set
            {
                // Skipped only when the very same instance is assigned again; any other value is
                // stored as a copy.
                if (exportRequest == value) return;
                exportRequest = (IExportRequest)value.Clone();
            }
        }

        private string exportFileName;
        public string ExportFileName
        {
            get
            {
                return exportFileName;
            }
            set
            {
                if (Equals(exportFileName, value)) return;
                exportFileName = value;
            }
        }

        public ExportRowsOption FileExportRows { get; set; }

        public IList<ExportFileOptions> ExportFormatOptions { get; set; }
        public ExportFileOptions SelectedExportFormatOptions { get; set; }

        public IList<ExportRow> SelectedExportRows { get; set; }
        public IList<int> SelectedExportRowIndexes { get; set; }
        public string IdentifierListHash { get; set; }

        public IList<string> OriginalList { get; set; }
        public Common.SubjectTypes OriginalSubjectTypes { get; set; }

        /// <summary>
        /// This is only valid until an export is initiated.  Once export has been initiated the row numbers change
        /// because we are using composite rows.
        /// </summary>
        public int ExportStartRow { get; set; }

        public int ExportRowCount { get; set; }

        /// <summary>
        /// For Feature Lists we have already resolved their names to Ids.
        /// No reason to search again.
        /// The Id type determines which track/table the export must originate from.
        /// </summary>
        public IDictionary<Common.SubjectTypes, ICollection<ResolvedExportElement>> ResolvedIdsBySubjectType
        {
            get; set;
        }

        #region Implementation of ICloneable

        public object Clone()
        {
            // MemberwiseClone copies every field shallowly, and the lines below replace the
            // mutable parts. The request goes through the property, so it is cloned by the getter
            // and again by the setter.
            var clone = (ExportPreferences)MemberwiseClone();
            clone.ExportRequest = (IExportRequest)ExportRequest.Clone();
            clone.ExportFormatOptions = ExportFormatOptions?.Select(opt => (ExportFileOptions)opt.Clone()).ToList();
            clone.SelectedExportFormatOptions = (ExportFileOptions)SelectedExportFormatOptions?.Clone();
            // New lists that hold the same row objects and indexes.
            clone.SelectedExportRows = SelectedExportRows?.ToList();
            clone.SelectedExportRowIndexes = SelectedExportRowIndexes?.ToList();
            // Shared with the original, not copied.
            clone.OriginalList = OriginalList;
            clone.IdentifierListHash = IdentifierListHash;
            clone.ExportRowCount = ExportRowCount;
            clone.ResolvedIdsBySubjectType = ResolvedIdsBySubjectType;
            clone.OriginalSubjectTypes = OriginalSubjectTypes;
            return clone;
        }

        #endregion

        #region Equality

        /// <summary>
        /// Decides whether two sets of preferences describe the same export source, whatever their
        /// columns.
        /// </summary>
        public static bool PreferencesEqual(ExportPreferences a, ExportPreferences b)
        {
            return PreferencesEqual(a, b, false);
        }

        /// <summary>
        /// ID_LIST sources match by IdentifierListHash and BLAST_HSPS sources always match, both
        /// before columns are looked at. SINGLE_TRACK compares TrackId, MAP_SET compares MapSetId
        /// and TrackName, and any other source type goes on to the column check. With
        /// respectColumns set, the two requests' column lists must match in the same order.
        /// </summary>
        public static bool PreferencesEqual(ExportPreferences a, ExportPreferences b, bool respectColumns)
        {
            if (a == null) return b == null;
            if (b == null) return false;

            var sa = a.ExportRequest.ExportSourceInfo;
            var sb = b.ExportRequest.ExportSourceInfo;

            if (sa.SourceType != sb.SourceType) return false;

            switch (sa.SourceType)
            {
                case ExportSourceType.BLAST_HSPS:
                    return true;

                case ExportSourceType.SINGLE_TRACK:
                    if (sa.TrackId != sb.TrackId) return false;
                    break;

                case ExportSourceType.MAP_SET:
                    if (sa.MapSetId != sb.MapSetId) return false;
                    if (sa.TrackName != sb.TrackName) return false;
                    break;

                case ExportSourceType.ID_LIST:
                    return Equals(a.IdentifierListHash, b.IdentifierListHash);
            }

            if (!respectColumns) return true;

            if (!a.ExportRequest.Columns.SequenceEqual(b.ExportRequest.Columns))
                return false;

            return true;
        }

        #endregion
    }
}
