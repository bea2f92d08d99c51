/*
 * Writes export rows as FASTA records to a text writer. CheckParams first validates the options
 * against the supplied columns. Each row is then wrapped so it can be read by column object, and a
 * header is built from the prefix, the chosen header column values and the suffix. The header and
 * the sequence column's text go to Seq.FormatFasta. When a status and a positive expected count
 * are given, progress is reported and cancellation checked every PROGRESS_REPORT_RECORDS rows.
 */
using EvvoLia.Sequence;
using Qualara.Common;
using Qualara.Exceptions;
using Qualara.Threading;
using NorveRel.Export;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace NorveRel.ExportEngine.IO
{
    public class FastaExportWriter : ExportWriterImpl<FastaExportFileOptions>
    {
        public override void WriteRows(TextWriter writer, FastaExportFileOptions options, IList<IExportDataColumn> columns, IEnumerable<ExportRow> rows, int expectedRowCount = -1, bool writeIdColumn = true, ICancellableTask status = null)
        {
            CheckParams(writer, options, columns, rows);

            ExportWriterProgressReporter reporter = null;
            if (status != null && expectedRowCount > 0)
            {
                reporter = new ExportWriterProgressReporter(status);
            }

            var exportContext = new ExportContext(columns);

            // Newlines in the prefix, the suffix and header values become spaces so each header
            // stays on one line; newlines in the sequence are removed.
            var prefix = options.Prefix.ReplaceNewLines(" ");
            var prefixSupplied = !string.IsNullOrEmpty(options.Prefix);

            var suffix = options.Suffix.ReplaceNewLines(" ");
            var suffixSupplied = !string.IsNullOrEmpty(options.Suffix);

            var sep = options.Separator ?? string.Empty;
            // -1 is passed when lines are not split; when they are, CheckParams has already
            // required LineLength to be positive.
            var maxLineLength = options.SplitLines ? options.LineLength : -1;

            var headerBuilder = new StringBuilder(62);

            int rowCount = 0;
            IList<IExportDataColumn> sequenceHeaderColumns = options.HeaderColumns;
            foreach (var row in rows.Select(row => exportContext.WrapRow(row)))
            {
                var sequenceRaw = row[options.SequenceColumn] != null ? row[options.SequenceColumn].ToString().ReplaceNewLines(string.Empty) : string.Empty;

                headerBuilder.Clear();
                if (prefixSupplied)
                    headerBuilder.AppendFormat("{0}", prefix);

                // The separator goes before every header column after the first, even when a value
                // is null. For example, columns Name and Id with Id null and separator | give
                // Name|.
                bool sepPartial = false;
                foreach (var headerColumn in sequenceHeaderColumns)
                {
                    if (sepPartial) headerBuilder.Append(sep);
                    var val = row[headerColumn];
                    if (val != null)
                        headerBuilder.Append(val.ToString().ReplaceNewLines(" "));
                    sepPartial = true;
                }

                if (suffixSupplied)
                    headerBuilder.AppendFormat("{0}", suffix);

                writer.Write(Seq.FormatFasta(headerBuilder.ToString(), sequenceRaw, true, maxLineLength));

                rowCount++;
                // Cancellation is only seen at these report points, once every
                // PROGRESS_REPORT_RECORDS rows.
                if (reporter != null && rowCount % ExportWriterProgressReporter.PROGRESS_REPORT_RECORDS == 0)
                {
                    if (reporter.IsCancelled())
                        break;
                    reporter.Report(new ProgressInfo(rowCount, expectedRowCount));
                }
            }
        }

        /// <summary>
        /// Puts each missing column name on its own indented line; Trim drops the final newline.
        /// </summary>
        private static string CreateMissingHeaderColumnsErrorMessage(IEnumerable<IExportDataColumn> missingHeaderColumns)
        {
            var builder = new StringBuilder();
            foreach (var col in missingHeaderColumns)
            {
                builder.Append($"   - {col.Name}{Environment.NewLine}");
            }
            return $"The following required header columns were not provided in the parameter 'columns.'{Environment.NewLine}{builder}".Trim();
        }

        private static void CheckParams(TextWriter writer, FastaExportFileOptions options, IList<IExportDataColumn> columns, IEnumerable<ExportRow> rows)
        {
            if (columns == null) throw new System.ArgumentNullException("columns");
            if (rows == null) throw new System.ArgumentNullException("rows");
            if (options == null) throw new System.ArgumentNullException("options");
            if (writer == null) throw new System.ArgumentNullException("writer");
            if (options.SequenceColumn == null) throw new QualaraException("options.SequenceColumn cannot be null.");
            // A separator is only needed to join two or more header columns.
            if (options.HeaderColumns.Count > 1 && string.IsNullOrEmpty(options.Separator)) throw new QualaraException("options.Separator must be set if there is more than one header column.");
            if (options.SplitLines && options.LineLength <= 0) throw new QualaraException("When options.SplitLines is true options.LineLength must be greater than zero.");
            // Every header column must be among the export columns, and the message names each one
            // that is not.
            if (!options.HeaderColumns.All(columns.Contains))
                throw new QualaraException(CreateMissingHeaderColumnsErrorMessage(options.HeaderColumns.Where(hc => !columns.Contains(hc))));
        }
    }
}
