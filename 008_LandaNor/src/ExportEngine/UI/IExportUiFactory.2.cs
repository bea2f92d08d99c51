using System.Collections.Generic;
using NorveRel.Export;

namespace LandaNor.ExportEngine.UI
{
    /// <summary>
    /// Builds the export screens: the editor for each column, the column tree, captions, and the
    /// rules for file and row options.
    /// </summary>
    public interface IExportUiFactory
    {
        IExportColumnParameterUi GetParametersUi(IExportDataColumn column);
        IList<ExportDataColumnNode> BuildExportColumnTree(IEnumerable<IExportDataColumn> columns);
        string GetCaption(IExportDataColumn column);
        IList<ExportFileOptionRules> CreateExportFileOptionRules(IList<ExportFileOptions> options);
        IList<ExportRowsOptionRules> CreateExportRowsOptionsRules();
    }
}
