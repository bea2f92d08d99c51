namespace LandaNor.ExportEngine.UI
{
    using System.Collections.Generic;
    using static NorveRel.CommonModels.Maps;
    using NorveRel.Export;
    using static NorveRel.Export.ExportPreferences;

    /// <summary>
    /// Represents the rules associated with an <see cref="ExportFileOptions"/>.  This object serves
    /// as the model for invalidation of an export UI element, relating to whether or not object
    /// columns ought to be displayed against the applied sequence columns ought to be
    /// displayed against based on specified rules.
    /// </summary>
    public struct ExportFileOptionRules
    {
        /// <summary>
        /// Gets an <see cref="ExportFileOptions"/> that these rules should be applied against.
        /// </summary>
        /// <value>The file options for which these rules apply.</value>
        /// <remarks>There must be no more than one instance of this type for each instance of
        /// <see cref="ExportFileOptions"/>, although if this condition is violated the truth behavior
        /// is undefined.</remarks>
        public ExportFileOptions ExportFileOptions { get; }

        /// <summary>
        /// Gets the allowed <see cref="ExportRowsOption"/>s of these rules.
        /// </summary>
        /// <value>The allowed export rows options for the associated file option when these rules are in affect.</value>
        public IList<ExportRowsOption> AllowedExportRowsOptions { get; }

        /// <summary>
        /// Gets the allowed <see cref="TrackType"/>s of these rules.
        /// </summary>
        /// <value>The allowed track types for the associated file option when these rules are in affect.</value>
        public IList<TrackType> AllowedTrackTypes { get; }

        /// <summary>
        /// Gets the allowed <see cref="ExportSourceType"/>s of these rules.
        /// </summary>
        /// <value>The allowed export source types for the associated file option when these rules are in affect.</value>
        public IList<ExportSourceType> AllowedExportSourceTypes { get; }

        /// <summary>
        /// Gets whether the export UI element should allow for a zero sequence column configuration when
        /// the associated <see cref="ExportFileOptions"/> is specified.
        /// </summary>
        /// <value><b>true</b> if the export UI element should allow for a zero sequence state; <b>false</b>
        /// if a single active sequence column configuration is required.</value>
        public bool IsAllowedWithNoSequenceColumns { get; }

        /// <summary>
        /// Instantiates an <see cref="ExportFileOptionRules"/>.
        /// </summary>
        /// <param name="exportFileOptions">The file options for which these rules apply.  While the behavior is undefined, there must be no more than '
        /// one instance of <see cref="ExportFileOptionRules"/> instantiated for each <see cref="ExportFileOptions"/>.</param>
        /// <param name="allowedExportRowsOptions">The export options for the associated file option when these rules are in affect.</param>
        /// <param name="allowedTrackTypes">The track types for the associated file option when these rules are in affect.</param>
        /// <param name="allowedExportSourceTypes">The export source types for the associated file option when these rules are in affect.</param>
        /// <param name="isAllowedWithNoSequenceColumns"><b>true</b> if the export UI element should allow for a zero sequence state and <b>false</b>
        /// if a single active sequence column configuration is required.</param>
        public ExportFileOptionRules(ExportFileOptions exportFileOptions, IList<ExportRowsOption> allowedExportRowsOptions, IList<TrackType> allowedTrackTypes, IList<ExportSourceType> allowedExportSourceTypes, bool isAllowedWithNoSequenceColumns)
        {
            // The lists are stored by reference, so later changes to them show through the rule.
            ExportFileOptions = exportFileOptions;
            AllowedExportRowsOptions = allowedExportRowsOptions;
            AllowedTrackTypes = allowedTrackTypes;
            AllowedExportSourceTypes = allowedExportSourceTypes;
            IsAllowedWithNoSequenceColumns = isAllowedWithNoSequenceColumns;
        }
    }
}
