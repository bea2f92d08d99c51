/*
 * Static helpers for export columns and rows: building column codes, comparing column lists with
 * or without order and parameters, picking distinct-test columns, copying rows between column
 * layouts, and turning annotation, marker and QTL search hits into sorted resolved elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.Collections.Generic;
using Qualara.Db;
using NorveRel.Search;

namespace NorveRel.Export
{
    public static class ExportUtils
    {
        public static string GetColumnCode(IExportDataColumn column)
        {
            return GetColumnCode(column.Category.ToString(), column.Name);
        }

        /// <summary>
        /// Category A and name B give A_B.
        /// </summary>
        public static string GetColumnCode(string columnCategory, string columnName)
        {
            return columnCategory + "_" + columnName;
        }

        /// <summary>
        /// Order matters: the same columns in another order count as changed. Two null lists are
        /// unchanged, one null list is a change, and at each index both column equality and
        /// Parameters equality are checked, whether or not the column supports parameters.
        /// </summary>
        public static bool CheckSelectedColumnsChanged(IList<IExportDataColumn> oldColumns, IList<IExportDataColumn> newColumns)
        {
            if (oldColumns == null && newColumns == null)
            {
                return false;
            }

            if (oldColumns == null || newColumns == null)
            {
                return true;
            }

            if (oldColumns.Count != newColumns.Count)
            {
                return true;
            }

            for (int i = 0; i < oldColumns.Count; i++)
            {
                if (!Equals(oldColumns[i], newColumns[i]))
                {
                    return true;
                }
                if (!Equals(oldColumns[i].Parameters, newColumns[i].Parameters))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Keeps columns with TestDistinct set, in input order; an empty input gives an empty list.
        /// </summary>
        public static IList<IExportDataColumn> GetDistinctColumns(IList<IExportDataColumn> columns) {
            List<IExportDataColumn> distinctColumns = new List<IExportDataColumn>();
            foreach (IExportDataColumn column in columns)
            {
                if (column.TestDistinct) {
                    distinctColumns.Add(column);
                }
            }
            return distinctColumns;
        }

        /// <summary>
        /// Lazy: nothing is read until the result is enumerated. Each source row is wrapped by the
        /// old context, every column of the new context is copied into a fresh row, and that row's
        /// raw data is yielded.
        /// </summary>
        public static IEnumerable<ExportRow> TranslateRows(IEnumerable<ExportRow> rows, ExportContext context, ExportContext newContext) {
            
            foreach (var streamedRow in rows.Select(context.WrapRow))
            {
                var newStreamedRow = newContext.CreateRow();
                foreach (IExportDataColumn column in newContext.Keys)
                { 
                    newStreamedRow[column] = streamedRow[column];
                }
                yield return newStreamedRow.RowData;
            }
        }

        /// <summary>
        /// Ignores order and checks both directions, comparing parameters only when the column
        /// being looked up supports them. IndexOf finds the first match and counts are not
        /// compared, so [A, A] and [A] are equal.
        /// </summary>
        public static bool ColumnListsWithParametersEqual(IList<IExportDataColumn> list1, IList<IExportDataColumn> list2) {
            foreach (var column1 in list1) {
                int pos = list2.IndexOf(column1);
                if (pos < 0) {
                    return false;
                }
                if (column1.SupportsParameters && !Equals(column1.Parameters, list2[pos].Parameters)) {
                    return false;
                }
            }
            foreach (var column2 in list2) {
                int pos = list1.IndexOf(column2);
                if (pos < 0) {
                    return false;
                }
                if (column2.SupportsParameters && !Equals(column2.Parameters, list1[pos].Parameters)) {
                    return false;
                }
            }

            return true;
        }

        public static bool ColumnAndParametersEqual(IExportDataColumn column1, IExportDataColumn column2) {
            if (!Equals(column1, column2)) {
                return false;
            }
            // Parameters count only when column1 supports them; otherwise equal columns are equal
            // whatever their parameters.
            if (column1.SupportsParameters && !Equals(column1.Parameters, column2.Parameters)) {
                return false;
            }

            return true;
        }

        public static ICollection<ResolvedExportElement> BuildResolvedAnnotElements(IEnumerable<AnnotSearchHit> annotations) {
            List<ResolvedExportElement> resolvedExportElements = new List<ResolvedExportElement>();
            foreach (AnnotSearchHit searchHit in annotations) {
                // The smaller of start and end is used, so a hit stored with end before start
                // still keys on its lower coordinate; both are cast to int.
                int start = Math.Min((int)searchHit.Start.Value, (int)searchHit.End.Value);
                var rowKey = new AnnotExportRowKey(searchHit.MapId.Value, start, searchHit.Id);
                resolvedExportElements.Add(new ResolvedExportElement(searchHit.Id.ToString(), rowKey));
            }

            // Output order follows ResolvedExportElementComparer, not the order of the hits.
            resolvedExportElements.Sort(new ResolvedExportElementComparer());

            return resolvedExportElements;
        }

        public static ICollection<ResolvedExportElement> BuildResolvedMarkerElements(IEnumerable<MarkerSearchHit> markers) {
            List<ResolvedExportElement> resolvedExportElements = new List<ResolvedExportElement>();
            foreach (MarkerSearchHit searchHit in markers) {
                // A marker without a mapping id gets NumId.INVALID_ID in its row key.
                resolvedExportElements.Add(new ResolvedExportElement(searchHit.Id.ToString(), new MarkerExportRowKey(searchHit.Id, searchHit.MappingId ?? NumId.INVALID_ID)));
            }

            resolvedExportElements.Sort(new ResolvedExportElementComparer());

            return resolvedExportElements;
        }

        public static ICollection<ResolvedExportElement> BuildResolvedQtlElements(IEnumerable<QtlSearchHit> qtls)
        {
            List<ResolvedExportElement> resolvedExportElements = new List<ResolvedExportElement>();
            foreach (QtlSearchHit searchHit in qtls)
            {
                // QTL hits use the marker row key type, with the same NumId.INVALID_ID fallback
                // for a missing mapping id.
                resolvedExportElements.Add(new ResolvedExportElement(searchHit.Id.ToString(), new MarkerExportRowKey(searchHit.Id, searchHit.MappingId ?? NumId.INVALID_ID)));
            }

            resolvedExportElements.Sort(new ResolvedExportElementComparer());

            return resolvedExportElements;
        }

    }
}
