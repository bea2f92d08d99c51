/*
 * Writes export rows in the format given by ExportFileOptions, to either a Stream or a TextWriter.
 * Both overloads default expectedRowCount to -1 and writeIdColumn to true, and they take an
 * optional cancellable status.
 */
using System.Collections.Generic;
using System.IO;

using Qualara.Threading;

using NorveRel.Export;

using JetBrains.Annotations;

namespace NorveRel.ExportEngine.IO
{
    public interface IExportWriter
    {
        void WriteRows(Stream outputStream,
                       ExportFileOptions options,
                       IList<IExportDataColumn> columns,
                       IEnumerable<ExportRow> rows,
                       int expectedRowCount = -1,
                       bool writeIdColumn = true,
                       ICancellableTask status = null);

        /// <summary>
        /// Takes the same parameters as the Stream overload; only the target differs.
        /// </summary>
        void WriteRows(TextWriter writer,
                       ExportFileOptions options,
                       IList<IExportDataColumn> columns,
                       IEnumerable<ExportRow> rows,
                       int expectedRowCount = -1,
                       bool writeIdColumn = true,
                       ICancellableTask status = null);
    }
}
