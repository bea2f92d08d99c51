/*
 * Represents a cloneable export row whose fields are read and written by column or by index.
 * Fields can be merged from another row, limited to the given categories.
 */
using System;

namespace NorveRel.Export
{
    public interface IIndexedRow : ICloneable
    {
        object this[IExportDataColumn column] { get; set; }

        object this[int index] { get; set; }

        ExportRow RowData { get; }

        bool HasData(IExportDataColumn column);

        void MergeFieldsByCategory(IIndexedRow other, 
                                   params ExportDataColumnCategory[] categories);
    }
}
