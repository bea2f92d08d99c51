namespace LandaNor.ExportEngine.UI
{
    using System.Collections.Generic;
    using NorveRel.Export;
    using static NorveRel.Export.ExportPreferences;

    /// <summary>
    /// Represents rules surrounding the invalidation of an export UI element based on which
    /// <see cref="ExportFileOptions"/> are to be used.
    /// </summary>
    public struct ExportRowsOptionRules
    {
        /// <summary>
        /// Gets the <see cref="ExportRowsOption"/> which these rules should be applied against.  There must
        /// only ever be one of these per instance of <see cref="ExportRowsOption"/>, although if this condition is
        /// violated the behavior is considered undefined.
        /// </summary>
        /// <value>The export rows option which these rules should be applied against.</value>
        public ExportRowsOption ExportRowsOption { get; }

        /// <summary>
        /// Gets the allowed <see cref="ExportFileOptions"/> for when these rules are in affect.
        /// </summary>
        /// <value>The allowed export options when these rules are in affect.</value>
        public IList<ExportFileOptions> AllowedExportFileOptions { get; }

        /// <summary>
        /// Instantiates a new <see cref="ExportRowsOptionRules"/>.
        /// </summary>
        /// <param name="exportRowsOption">The export rows option which these rules should be applied against.  While the
        /// behavior is undefined when there are more than one instances of <see cref="ExportRowsOption"/>, only one
        /// should ever exist at a time.</param>
        /// <param name="allowedExportFileOptions">The allowed export options when these rules are in affect.</param>
        public ExportRowsOptionRules(ExportRowsOption exportRowsOption, IList<ExportFileOptions> allowedExportFileOptions)
        {
            // As a struct, a default instance has DataViewOnly or whichever member is zero and a
            // null list.
            ExportRowsOption = exportRowsOption;
            AllowedExportFileOptions = allowedExportFileOptions;
        }
    }
}
