/*
 * Orders rows by the CompositeExportRowKey held in their first column, so every compared row needs
 * that key at index 0.
 */
using Qualara.Db;
using System.Collections.Generic;

namespace NorveRel.Export
{
    public class ExportRowComparer : IComparer<ExportRow>
    {
        public int Compare(ExportRow x, ExportRow y)
        {
            var xRowId = x.ColumnValues[0] as CompositeExportRowKey;
            var yRowId = y.ColumnValues[0] as CompositeExportRowKey;
            return xRowId.CompareTo(yRowId);
        }
    }
}
