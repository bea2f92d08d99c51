/*
 * Merges two values of one column: for NumId columns the existing id wins when valid, otherwise
 * the merge id; any other column keeps the existing value.
 */
using System;
using Qualara.Db;

namespace NorveRel.Export
{
    public class ExportColumnMerger : IExportColumnMerger
    {
        public object MergeColumn(IExportDataColumn column, object existingValue, object mergeValue) {
            if (column.ValueType == typeof(NumId)) {
                NumId id1 = (NumId) existingValue;
                NumId id2 = (NumId) mergeValue;
                return id1.IsValid ? id1 : id2;
            }
            return existingValue;
        }
    }
}
