// Stand-in for LumenWorks' CsvReader (LumenWorks.Framework.IO.Csv), which no registry here serves:
// a small delimited-text reader with the members that the project's files call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;

namespace LumenWorks.Framework.IO.Csv
{
    [Flags]
    public enum ValueTrimmingOptions
    {
        None = 0,
        UnquotedOnly = 1,
        QuotedOnly = 2,
        All = UnquotedOnly | QuotedOnly
    }

    public enum MissingFieldAction
    {
        ParseError,
        ReplaceByEmpty,
        ReplaceByNull
    }

    public enum ParseErrorAction
    {
        RaiseEvent,
        AdvanceToNextLine,
        ThrowException
    }

    public class MalformedCsvException : Exception
    {
        public MalformedCsvException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Reads records of delimited fields. A field may be quoted, where a doubled quote or the
    /// escape character followed by a quote stands for a quote and line breaks are kept; a line
    /// that starts with the comment character is skipped.
    /// </summary>
    public class CsvReader : IDataReader, IEnumerable<string[]>
    {
        public const char DefaultDelimiter = ',';
        public const char DefaultQuote = '"';
        public const char DefaultEscape = '"';
        public const char DefaultComment = '#';

        private TextReader reader;
        private readonly bool hasHeaders;
        private readonly char delimiter;
        private readonly char quote;
        private readonly char escape;
        private readonly char comment;
        private readonly ValueTrimmingOptions trimming;

        private string[] headers;
        private Dictionary<string, int> headerIndexes;
        private string[] record;
        private string[] firstRecord;
        private bool initialized;
        private int fieldCount;

        public bool SkipEmptyLines { get; set; } = true;
        public MissingFieldAction MissingFieldAction { get; set; } = MissingFieldAction.ParseError;
        public ParseErrorAction DefaultParseErrorAction { get; set; } = ParseErrorAction.ThrowException;

        public CsvReader(TextReader reader, bool hasHeaders)
            : this(reader, hasHeaders, DefaultDelimiter, DefaultQuote, DefaultEscape, DefaultComment, ValueTrimmingOptions.UnquotedOnly)
        {
        }

        public CsvReader(TextReader reader, bool hasHeaders, char delimiter, char quote, char escape, char comment, ValueTrimmingOptions trimmingOptions)
        {
            this.reader = reader ?? throw new ArgumentNullException(nameof(reader));
            this.hasHeaders = hasHeaders;
            this.delimiter = delimiter;
            this.quote = quote;
            this.escape = escape;
            this.comment = comment;
            trimming = trimmingOptions;
        }

        public int FieldCount
        {
            get
            {
                EnsureInitialized();
                return fieldCount;
            }
        }

        public string[] GetFieldHeaders()
        {
            EnsureInitialized();
            return headers == null ? new string[0] : (string[]) headers.Clone();
        }

        public string this[int field]
        {
            get
            {
                if (record == null)
                    throw new InvalidOperationException("No current record");
                if (field < 0 || field >= fieldCount)
                    throw new ArgumentOutOfRangeException(nameof(field));
                return record[field];
            }
        }

        public string this[string field] => this[GetFieldIndex(field)];

        public int GetFieldIndex(string header)
        {
            EnsureInitialized();
            int index;
            // An unknown header throws here. LumenWorks' GetFieldIndex returns -1 instead, and
            // only its string indexer throws for an unknown field.
            if (headerIndexes == null || !headerIndexes.TryGetValue(header, out index))
                throw new ArgumentException("No such field: " + header);
            return index;
        }

        public bool ReadNextRecord()
        {
            EnsureInitialized();
            if (firstRecord != null)
            {
                record = firstRecord;
                firstRecord = null;
                return true;
            }
            var fields = ReadFields();
            if (fields == null)
            {
                record = null;
                return false;
            }
            record = Complete(fields);
            return true;
        }

        public void CopyCurrentRecordTo(string[] array)
        {
            if (record == null)
                throw new InvalidOperationException("No current record");
            Array.Copy(record, array, Math.Min(record.Length, array.Length));
        }

        private void EnsureInitialized()
        {
            if (initialized)
                return;
            initialized = true;
            var fields = ReadFields();
            if (fields == null)
                return;
            fieldCount = fields.Length;
            if (hasHeaders)
            {
                headers = fields;
                headerIndexes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                for (var i = 0; i < headers.Length; i++)
                    if (!headerIndexes.ContainsKey(headers[i]))
                        headerIndexes.Add(headers[i], i);
            }
            else
            {
                firstRecord = fields;
            }
        }

        private string[] Complete(string[] fields)
        {
            if (fields.Length == fieldCount)
                return fields;
            if (fields.Length > fieldCount || MissingFieldAction == MissingFieldAction.ParseError)
            {
                var message = $"Record has {fields.Length} fields where {fieldCount} were expected";
                // Only a ThrowException action throws here. In this stub, RaiseEvent and
                // AdvanceToNextLine raise no ParseError event and skip no record: a short or long
                // record is padded or cut to the header's field count below. LumenWorks raises the
                // event or moves on to the next line instead.
                if (DefaultParseErrorAction == ParseErrorAction.ThrowException)
                    throw new MalformedCsvException(message);
            }
            var result = new string[fieldCount];
            for (var i = 0; i < fieldCount; i++)
                result[i] = i < fields.Length ? fields[i] : MissingFieldAction == MissingFieldAction.ReplaceByNull ? null : "";
            return result;
        }

        /// <summary>
        /// The fields of the next record, or null at the end of the text.
        /// </summary>
        private string[] ReadFields()
        {
            while (true)
            {
                if (reader == null)
                    return null;
                var line = reader.ReadLine();
                if (line == null)
                    return null;
                if (line.Length == 0 && SkipEmptyLines)
                    continue;
                if (comment != '\0' && line.Length > 0 && line[0] == comment)
                    continue;
                return SplitRecord(line);
            }
        }

        private string[] SplitRecord(string line)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            var pos = 0;
            while (true)
            {
                field.Clear();
                var quoted = quote != '\0' && pos < line.Length && line[pos] == quote;
                if (quoted)
                {
                    pos++;
                    while (true)
                    {
                        if (pos >= line.Length)
                        {
                            // A quoted field goes on over the line break.
                            var next = reader.ReadLine();
                            if (next == null)
                                throw new MalformedCsvException("Unterminated quoted field");
                            // A quoted field that runs over a line break always gets a single '\n'
                            // here, because ReadLine drops the break it read. LumenWorks keeps the
                            // line-break characters as they stand in the text, so a "\r\n" stays
                            // "\r\n" there.
                            field.Append('\n');
                            line = next;
                            pos = 0;
                            continue;
                        }
                        var c = line[pos];
                        if (c == escape && pos + 1 < line.Length && line[pos + 1] == quote)
                        {
                            field.Append(quote);
                            pos += 2;
                        }
                        else if (c == quote)
                        {
                            pos++;
                            break;
                        }
                        else
                        {
                            field.Append(c);
                            pos++;
                        }
                    }
                    // Whatever follows the closing quote up to the delimiter belongs to the field.
                    while (pos < line.Length && line[pos] != delimiter)
                        field.Append(line[pos++]);
                }
                else
                {
                    while (pos < line.Length && line[pos] != delimiter)
                        field.Append(line[pos++]);
                }
                var value = field.ToString();
                if (quoted ? (trimming & ValueTrimmingOptions.QuotedOnly) != 0 : (trimming & ValueTrimmingOptions.UnquotedOnly) != 0)
                    value = value.Trim();
                fields.Add(value);
                if (pos >= line.Length)
                    break;
                pos++; // the delimiter
            }
            return fields.ToArray();
        }

        public IEnumerator<string[]> GetEnumerator()
        {
            while (ReadNextRecord())
                yield return (string[]) record.Clone();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            Close();
        }

        #region IDataReader

        public void Close()
        {
            reader?.Dispose();
            reader = null;
            record = null;
        }

        public int Depth => 0;
        public bool IsClosed => reader == null;
        public int RecordsAffected => -1;

        public bool Read()
        {
            return ReadNextRecord();
        }

        public bool NextResult()
        {
            return false;
        }

        public DataTable GetSchemaTable()
        {
            // This stub's schema table has just three columns. The IDataReader schema table from
            // LumenWorks also carries columns such as ColumnSize and AllowDBNull.
            var table = new DataTable("SchemaTable");
            table.Columns.Add("ColumnName", typeof(string));
            table.Columns.Add("ColumnOrdinal", typeof(int));
            table.Columns.Add("DataType", typeof(Type));
            for (var i = 0; i < FieldCount; i++)
                table.Rows.Add(GetName(i), i, typeof(string));
            return table;
        }

        object IDataRecord.this[int i] => this[i];
        object IDataRecord.this[string name] => this[name];

        public string GetName(int i)
        {
            EnsureInitialized();
            return headers != null && i < headers.Length ? headers[i] : "Column" + i;
        }

        public int GetOrdinal(string name) => GetFieldIndex(name);
        public string GetDataTypeName(int i) => typeof(string).FullName;
        public Type GetFieldType(int i) => typeof(string);
        public object GetValue(int i) => IsDBNull(i) ? DBNull.Value : this[i];

        public int GetValues(object[] values)
        {
            var n = Math.Min(values.Length, FieldCount);
            for (var i = 0; i < n; i++)
                values[i] = GetValue(i);
            return n;
        }

        public bool IsDBNull(int i) => this[i] == null;
        public string GetString(int i) => this[i];
        /// <summary>
        /// Here only "true" or "false" (any case) parse, so "1" or "0" throws. LumenWorks first
        /// tries the field as an integer and reads any nonzero number as true.
        /// </summary>
        public bool GetBoolean(int i) => bool.Parse(this[i]);
        public byte GetByte(int i) => byte.Parse(this[i], CultureInfo.InvariantCulture);
        public char GetChar(int i) => this[i][0];
        public Guid GetGuid(int i) => new Guid(this[i]);
        public short GetInt16(int i) => short.Parse(this[i], CultureInfo.InvariantCulture);
        public int GetInt32(int i) => int.Parse(this[i], CultureInfo.InvariantCulture);
        public long GetInt64(int i) => long.Parse(this[i], CultureInfo.InvariantCulture);
        public float GetFloat(int i) => float.Parse(this[i], CultureInfo.InvariantCulture);
        public double GetDouble(int i) => double.Parse(this[i], CultureInfo.InvariantCulture);
        public decimal GetDecimal(int i) => decimal.Parse(this[i], CultureInfo.InvariantCulture);
        public DateTime GetDateTime(int i) => DateTime.Parse(this[i], CultureInfo.InvariantCulture);

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            var bytes = Encoding.UTF8.GetBytes(this[i]);
            if (buffer == null)
                return bytes.Length;
            var n = (int) Math.Max(0, Math.Min(length, bytes.Length - fieldOffset));
            Array.Copy(bytes, fieldOffset, buffer, bufferoffset, n);
            return n;
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            var chars = this[i];
            if (buffer == null)
                return chars.Length;
            var n = (int) Math.Max(0, Math.Min(length, chars.Length - fieldoffset));
            chars.CopyTo((int) fieldoffset, buffer, bufferoffset, n);
            return n;
        }

        public IDataReader GetData(int i)
        {
            throw new NotSupportedException("A CSV field holds no nested data");
        }

        #endregion
    }
}
