using System.Collections.Generic;
using NorveRel.Export;

namespace LandaNor.ExportEngine.UI
{
    /// <summary>
    /// Builds the export screens: the editor for each column, the column tree, captions, and the
    /// rules for file and row options.
    /// </summary>
    public partial interface IExportUiFactory
    {
        // Its members (GetParametersUi, BuildExportColumnTree, GetCaption,
        // CreateExportFileOptionRules, CreateExportRowsOptionsRules) are declared in
        // IExportUiFactory.cs.
    }
}
