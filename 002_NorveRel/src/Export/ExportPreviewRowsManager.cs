/*
 * Fills in preview rows whose string values were cut short. Each row is scanned over the columns
 * to export, and any string value whose length reaches maxPreviewStringLength is cleared and its
 * row's object id noted. If nothing was cleared, the rows come back as they were. Otherwise they
 * go into a CompositeRowBuffer, the cleared columns are read again for just those ids through the
 * row exporter as an ID_LIST request, and that result is merged over the first before the buffer's
 * rows are returned.
 */
using Qualara.Db;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Export
{
    /// <summary>
    /// Identifies rows missing data and re-reads these trying to supplement data originally missing.
    /// </summary>
    public class ExportPreviewRowsManager
    {
        private readonly IEnumerable<ExportRow> rowsToExport;
        private readonly IList<IExportDataColumn> rowColumns;
        private readonly IList<IExportDataColumn> columnsToExport;
        private readonly int maxPreviewStringLength;
        private readonly IExportDataColumn primaryKeyColumn;
        private readonly IRowExporter rowExporter;

        public ExportPreviewRowsManager(
            IEnumerable<ExportRow> rows, 
            IList<IExportDataColumn> rowColumns, 
            IList<IExportDataColumn> columnsToExport,
            int maxPreviewStringLength,
            IExportDataColumn primaryKeyColumn, 
            IRowExporter rowExporter)
        {
            rowsToExport = rows;
            this.rowColumns = rowColumns;
            this.columnsToExport = columnsToExport;
            this.maxPreviewStringLength = maxPreviewStringLength;
            this.primaryKeyColumn = primaryKeyColumn;
            this.rowExporter = rowExporter;
        }

        public IList<ExportRow> CompletePreviewRows()
        {
            // The primary key must be among the row's columns, because each truncated row is
            // identified by its value.
            if (!rowColumns.Contains(primaryKeyColumn))
            {
                throw new InvalidOperationException("rowColumns does not contain primaryKeyColumn.");
            }

            var columnsMissingData = new HashSet<IExportDataColumn>();
            var rowsMissingData = new HashSet<NumId>();

            var context = new ExportContext(rowColumns);
            var updatedRows = new List<ExportRow>();
            foreach (var row in rowsToExport.Select(r => context.WrapRow(r)))
            {
                foreach (var column in columnsToExport)
                {
                    if (!IsComplete(column, row[column], maxPreviewStringLength))
                    {
                        // Setting through the row throws KeyNotFoundException if a column to
                        // export is missing from rowColumns.
                        row[column] = null;
                        columnsMissingData.Add(column);
                        // The key must be a CompositeExportRowKey, and a null key fails here.
                        var rowId = (CompositeExportRowKey)row[primaryKeyColumn];
                        if (rowId == null)
                        {
                            throw new InvalidOperationException("Expected a composite row key as row id.");
                        }
                        rowsMissingData.Add(rowId.ObjectId);
                    }
                }
                updatedRows.Add(row.RowData);
            }

            if (columnsMissingData.Count == 0)
            {
                return updatedRows;
            }

            var rowBuffer = new CompositeRowBuffer(primaryKeyColumn)
            {
                // just a safety-guard against exhausting server memory
                MaxUniqueRowCount = updatedRows.Count
            };

            rowBuffer.Merge(rowColumns, updatedRows);

            var missingColumns = columnsMissingData.ToList();
            // The second request always includes the primary key, placed first, alongside the
            // cleared columns.
            if (!missingColumns.Contains(primaryKeyColumn))
            {
                missingColumns.Insert(0, primaryKeyColumn);
            }
            // MaxStringColumnValueLength is set to -1 in place of the preview limit for this
            // second read.
            var missingRowsExportRequest = new ExportRequest
            {
                Columns = missingColumns,
                ExportSourceInfo = new ExportSourceInfo
                {
                    SourceType = ExportSourceType.ID_LIST,
                    IdentifierList = rowsMissingData.Cast<object>().ToList()
                },
                MaxStringColumnValueLength = -1
            };

            var missingRows = rowExporter.GetRows(missingRowsExportRequest, null);
            rowBuffer.Merge(missingColumns, missingRows);

            return rowBuffer.AllRows;
        }

        /// <summary>
        /// Only strings can be incomplete: a null, empty or shorter value counts as complete, so
        /// with a limit of 1000 a 999-character value stays and a 1000-character one is read again.
        /// </summary>
        private static bool IsComplete(IExportDataColumn column, object columnValue, int maxPreviewStringLength = 1000)
        {
            if (column.ValueType != typeof(string))
                return true;

            var str = columnValue?.ToString();
            if (string.IsNullOrEmpty(str)) return true;

            if (str.Length < maxPreviewStringLength) return true;

            return false;
        }
    }
}
