using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Qualara.Common.Excel;

namespace Qualara.IO
{
    /// <summary>
    /// Writes delimited text (CSV, TSV ...) in the given format, one record a line. A value is
    /// quoted when the format says always, or when it holds the delimiter, the quote, a line break,
    /// or starts with the comment character; inside quotes the quote and escape characters are
    /// escaped. Null values are written empty. Disposing closes the underlying writer or stream
    /// only when asked to at construction.
    /// </summary>
    public class QualaraCsvWriter : IDisposable
    {
        private readonly TextWriter writer;
        private readonly bool closeUnderlying;
        private readonly CsvFormatDescriptor format;
        private readonly bool ownsWriter;

        public QualaraCsvWriter(TextWriter writer, bool closeUnderlying, CsvFormatDescriptor? format = null)
        {
            this.writer = writer;
            this.closeUnderlying = closeUnderlying;
            this.format = format ?? CsvFormatDescriptor.DEFAULT;
        }

        public QualaraCsvWriter(Stream stream, bool closeUnderlying, CsvFormatDescriptor? format = null)
            : this(new StreamWriter(stream, new UTF8Encoding(false), 4096, !closeUnderlying), closeUnderlying, format)
        {
            ownsWriter = true;
        }

        public void WriteHeader(IEnumerable<string> columnNames)
        {
            WriteLine(columnNames);
        }

        public void WriteLine(IEnumerable<string> values)
        {
            writer.Write(string.Join(format.Delimeter.ToString(), values.Select(Format)));
            writer.Write("\r\n");
        }

        private string Format(string value)
        {
            if (value == null)
                return string.Empty;
            bool quote = format.AlwaysQuote
                         || value.IndexOf(format.Delimeter) >= 0
                         || value.IndexOf('\n') >= 0 || value.IndexOf('\r') >= 0
                         || (format.Quote != CsvFormatDescriptor.EMPTY && value.IndexOf(format.Quote) >= 0)
                         || (format.Comment != CsvFormatDescriptor.EMPTY && value.Length > 0 && value[0] == format.Comment);
            if (!quote || format.Quote == CsvFormatDescriptor.EMPTY)
                return value;
            var escape = format.Escape == CsvFormatDescriptor.EMPTY ? format.Quote : format.Escape;
            var sb = new StringBuilder(value.Length + 2);
            sb.Append(format.Quote);
            foreach (char c in value)
            {
                if (c == format.Quote || (c == escape && format.Escape != CsvFormatDescriptor.EMPTY))
                    sb.Append(escape);
                sb.Append(c);
            }
            sb.Append(format.Quote);
            return sb.ToString();
        }

        public void Dispose()
        {
            writer.Flush();
            if (closeUnderlying || ownsWriter)
                writer.Dispose();
        }
    }
}
