/*
 * Writes export rows as CSV to a stream or a text writer. Both public overloads build a CSV writer
 * from the options and share one private loop. That loop writes an optional header of
 * de-duplicated column names, then one record per row, padding short rows with empty fields. When
 * a status and a positive expected count are given, it reports progress and checks for
 * cancellation every PROGRESS_REPORT_RECORDS rows.
 */
using Qualara.Common.Excel;
using Qualara.IO;
using NorveRel.Export;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NorveRel.ExportEngine.IO
{
    public class CsvExportWriter : ExportWriterImpl<CsvExportFileOptions>
    {
        public override void WriteRows(Stream outputStream, CsvExportFileOptions options, IList<IExportDataColumn> columns, IEnumerable<ExportRow> rows, int expectedRowCount = -1, bool writeIdColumn = true, Qualara.Threading.ICancellableTask status = null)
        {
            WriteRows(CreateCsvWriter(outputStream, options), options.IncludeHeader, columns, rows, expectedRowCount, writeIdColumn, status);
            outputStream.Flush();
        }

        public override void WriteRows(TextWriter writer, CsvExportFileOptions options, IList<IExportDataColumn> columns, IEnumerable<ExportRow> rows, int expectedRowCount = -1, bool writeIdColumn = true, Qualara.Threading.ICancellableTask status = null)
        {
            WriteRows(CreateCsvWriter(writer, options), options.IncludeHeader, columns, rows, expectedRowCount, writeIdColumn, status);
            writer.Flush();
        }

        private QualaraCsvWriter CreateCsvWriter(TextWriter writer, CsvExportFileOptions options)
        {
            var fmt = OptionsToFormat(options);
            return new QualaraCsvWriter(writer, false, fmt);
        }

        private QualaraCsvWriter CreateCsvWriter(Stream outputStream, CsvExportFileOptions options)
        {
            var fmt = OptionsToFormat(options);
            return new QualaraCsvWriter(outputStream, false, fmt);
        }

        private CsvFormatDescriptor? OptionsToFormat(CsvExportFileOptions options)
        {
            // The separator, the header flag and the always-quote flag come from the options; the
            // other three characters are the same for every export.
            return new CsvFormatDescriptor(options.Separator, '\"', '\\', '#', options.IncludeHeader, options.AlwaysQuoteValues);
        }

        private void WriteRows(QualaraCsvWriter csv, bool includeHeader, IList<IExportDataColumn> columns, IEnumerable<ExportRow> rows, int expectedRowCount = -1, bool writeIdColumn = true, Qualara.Threading.ICancellableTask status = null)
        {
            if (columns == null) throw new System.ArgumentNullException("columns");

            ExportWriterProgressReporter reporter = null;
            if (status != null && expectedRowCount > 0)
            {
                reporter = new ExportWriterProgressReporter(status);
            }

            using (csv)
            {
                if (includeHeader)
                {
                    var headerDuplicateCtrDict = new Qualara.Collections.Generic.SafeDictionary<string, int>();
                    var columnHeaders = new List<string>();

                    // With writeIdColumn false, the first column is left out of both the header
                    // and the records.
                    var startIndex = writeIdColumn ? 0 : 1;
                    var names = columns.Select(c => c.Name).ToList();

                    // Repeated names get a counter from their second occurrence on, so names Id,
                    // A, B, A, A give headers Id, A, B, A(1), A(2).
                    for (var i = startIndex; i < names.Count; i++)
                    {
                        var name = names[i];
                        int pos = headerDuplicateCtrDict[name];
                        columnHeaders.Add(pos == 0 ? name : $"{name}({pos})");
                        pos++;
                        headerDuplicateCtrDict[name] = pos;
                    }
                    csv.WriteHeader(columnHeaders);
                }

                int rowsWritten = 0;
                foreach (var row in rows)
                {
                    var record = new List<string>();
                    var startIndex = writeIdColumn ? 0 : 1;
                    int j = startIndex;
                    for (; j < row.ColumnValues.Count; j++)
                        record.Add(row.ColumnValues[j] != null ? row.ColumnValues[j].ToString() : string.Empty);

                    // Padding to the column count gives each record as many fields as the header.
                    // With 4 columns, 3 values and writeIdColumn false, values 1 and 2 are written
                    // plus one empty field, so 3 fields sit under a 3-name header.
                    for (; j < columns.Count; j++)
                        record.Add(string.Empty);

                    csv.WriteLine(record);

                    rowsWritten++;
                    // Cancellation is only checked at these report points, so up to 49 more rows
                    // can be written after a cancel; breaking out still disposes the CSV writer.
                    if (reporter != null && rowsWritten % ExportWriterProgressReporter.PROGRESS_REPORT_RECORDS == 0 && rowsWritten != 1)
                    {
                        if (reporter.IsCancelled())
                            break;
                        reporter.Report(new Qualara.Threading.ProgressInfo(rowsWritten, expectedRowCount));
                    }
                }
            }
        }
    }
}
