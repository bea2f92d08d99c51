/*
 * Declares a writer bound to one ExportFileOptions subtype, with Stream and TextWriter overloads
 * that take T. Because T is contravariant, a writer for the base ExportFileOptions can be used
 * where a writer for a subtype is expected. A caller passing a T argument through this interface
 * gets the T overload, because it is more specific.
 */
using System.Collections.Generic;
using System.IO;

using Qualara.Threading;

using NorveRel.Export;

namespace NorveRel.ExportEngine.IO
{
    public interface IExportWriter<in T> : IExportWriter
        where T : ExportFileOptions
    {
        void WriteRows(Stream outputStream,
                       T options,
                       IList<IExportDataColumn> columns,
                       IEnumerable<ExportRow> rows,
                       int expectedRowCount = -1,
                       bool writeIdColumn = true,
                       ICancellableTask status = null);

        void WriteRows(TextWriter writer,
                       T options,
                       IList<IExportDataColumn> columns,
                       IEnumerable<ExportRow> rows,
                       int expectedRowCount = -1,
                       bool writeIdColumn = true,
                       ICancellableTask status = null);
    }
}
