/*
 * Immutable value that pairs an export column with a start row and a row count, stored exactly as
 * given with no checks.
 */
using NorveRel.Export;

namespace LandaNor.ExportEngine.UI
{
    public struct ColumnRowDataInfo
    {
        public readonly IExportDataColumn Column;

        public readonly int StartRow;

        public readonly int RowCount;

        public ColumnRowDataInfo(IExportDataColumn column, int startRow, int rowCount)
        {
            Column = column;
            StartRow = startRow;
            RowCount = rowCount;
        }
    }
}
