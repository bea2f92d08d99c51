/*
 * Adds CSV export of a data source's items and columns to any IQuickSearchControl. The path
 * overloads open a StreamWriter on the file and pass it on. The non-generic overloads call the
 * generic ones with T as object, and the generic TextWriter overload does the writing.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Qualara.Common.Excel;
using Qualara.GUI.QuickSearchGrid;
using Qualara.IO;

namespace TorleNex.Grid
{
    using System.Linq;

    public static class GridExtensions
    {
        /// <summary>
        /// Writes nothing when there is no data source or the items are not enumerable.
        /// OfType&lt;T&gt; drops nulls and items that are not a T, and the columns come from
        /// DataSource.Fields.
        /// </summary>
        public static void ExportCsv<T>(this IQuickSearchControl control, TextWriter writer, bool includeHeaders = true,
                                        bool selectedItemsOnly = false, CsvFormatDescriptor? formatDescriptor = null)
        {
            if (control.DataSource == null) return;
            IEnumerable items;
            if (selectedItemsOnly)
                items = control.GetSelectedItems<object>();
            else
                items = control.DataSource.Items as IEnumerable;
            if (items == null) return;

            var objList = items.OfType<T>();
            using (var qualaraWriter = new QualaraCsvWriter(writer, false, formatDescriptor))
                qualaraWriter.WriteData(objList, control.DataSource.Fields, includeHeaders);
        }

        public static void ExportCsv(this IQuickSearchControl control, TextWriter writer, bool includeHeaders = true,
                                     bool selectedItemsOnly = false, CsvFormatDescriptor? formatDescriptor = null)
        {
            control.ExportCsv<object>(writer, includeHeaders, selectedItemsOnly, formatDescriptor);
        }

        public static void ExportCsv<T>(this IQuickSearchControl control, string path, bool includeHeaders = true,
                                        bool selectedItemsOnly = false, CsvFormatDescriptor? formatDescriptor = null)
        {
            // StreamWriter(path) creates or overwrites the file, and disposing it flushes and
            // closes the file once the export finishes.
            using (var writer = new StreamWriter(path))
                control.ExportCsv<T>(writer, includeHeaders, selectedItemsOnly, formatDescriptor);
        }

        public static void ExportCsv(this IQuickSearchControl control, string path, bool includeHeaders = true, 
            bool selectedItemsOnly = false, CsvFormatDescriptor? formatDescriptor = null)
        {
            using (var writer = new StreamWriter(path))
                control.ExportCsv(writer, includeHeaders, selectedItemsOnly, formatDescriptor);
        }
    }
}
