/*
 * Writes export rows and their columns to a stream and reads them back, optionally reporting to a
 * cancellable status.
 */
using System.Collections.Generic;
using System.IO;

using Qualara.Threading;

namespace NorveRel.Export
{
    public interface IExportSerializer
    {
        int WriteRows(Stream outputStream, 
                      IList<IExportDataColumn> columns, 
                      IEnumerable<ExportRow> rows, 
                      long expectedRowCount = Export.UNKNOWN_ROW_COUNT, 
                      ICancellableTask status = null);

        /// <summary>
        /// A method with an out parameter cannot be an iterator block. Implementations must
        /// therefore assign columns before they return the row sequence.
        /// </summary>
        IEnumerable<ExportRow> ReadRows(Stream inputStream, 
                                        out IList<IExportDataColumn> columns, 
                                        long expectedRowCount = Export.UNKNOWN_ROW_COUNT, 
                                        ICancellableTask status = null);
    }
}
