/*
 * Combines an existing value and an incoming value for one export column.
 */
namespace NorveRel.Export
{
    public interface IExportColumnMerger
    {
        object MergeColumn(IExportDataColumn column, object existingValue, object mergeValue);
    }
}
