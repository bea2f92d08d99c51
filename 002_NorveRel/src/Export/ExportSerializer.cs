/*
 * Writes export rows to a binary stream and reads them back in the same layout: a column count and
 * each column's metadata, then each row as a marker byte, a value count and values tagged by type
 * code. Reading parses the column header at once and returns a lazy sequence that reads one row
 * per step, so the stream must stay open and unmoved until enumeration ends. Both directions
 * report progress to an optional cancellable task and stop when it says so; ReadValue also reads
 * the values of name-value streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Qualara.Db;
using Qualara.Threading;

namespace NorveRel.Export
{
    /// <summary>
    /// Export rows as a binary stream: the column count and each column (name, display name,
    /// value type, category, compression), then each row as a marker byte and its values, each
    /// value as its type code and the value; a zero marker ends the stream.
    /// </summary>
    public class ExportSerializer : IExportSerializer
    {
        /// <summary>
        /// A reader stops at any byte other than ROW, so END is only the usual terminator.
        /// </summary>
        private const byte ROW = 1;
        private const byte END = 0;
        /// <summary>
        /// Above every TypeCode value (they end at String, 18), so the reader can tell it apart.
        /// </summary>
        private const byte NUM_ID = 100;

        public int WriteRows(Stream outputStream, IList<IExportDataColumn> columns, IEnumerable<ExportRow> rows,
                             long expectedRowCount = Export.UNKNOWN_ROW_COUNT, ICancellableTask status = null)
        {
            // leaveOpen is true, so the caller keeps the stream; Flush at the end pushes out the
            // writer's buffer.
            var writer = new BinaryWriter(outputStream, Encoding.UTF8, true);
            writer.Write(columns.Count);
            foreach (var column in columns)
            {
                writer.Write(column.Name);
                // Null is written as empty and ReadRows maps empty back to null, so an empty
                // display name comes back as null.
                writer.Write(column.DisplayName ?? string.Empty);
                // The assembly-qualified name lets Type.GetType resolve the type when reading.
                writer.Write(column.ValueType?.AssemblyQualifiedName ?? string.Empty);
                writer.Write((int)column.Category);
                writer.Write((byte)column.CompressionMethod);
            }
            int count = 0;
            foreach (var row in rows)
            {
                // Cancelling stops before the next row but still writes END, so the stream stays
                // readable and holds exactly the returned count of rows.
                if (status != null && !status.CanContinue(Progress(count, expectedRowCount)))
                    break;
                writer.Write(ROW);
                // Each row carries its own value count, so a reader does not rely on the column
                // count.
                writer.Write(row.ColumnValues.Count);
                foreach (var value in row.ColumnValues)
                    WriteValue(writer, value);
                count++;
            }
            writer.Write(END);
            writer.Flush();
            return count;
        }

        public IEnumerable<ExportRow> ReadRows(Stream inputStream, out IList<IExportDataColumn> columns,
                                               long expectedRowCount = Export.UNKNOWN_ROW_COUNT, ICancellableTask status = null)
        {
            var reader = new BinaryReader(inputStream, Encoding.UTF8, true);
            int columnCount = reader.ReadInt32();
            columns = new List<IExportDataColumn>(columnCount);
            for (int i = 0; i < columnCount; i++)
            {
                string name = reader.ReadString();
                string displayName = reader.ReadString();
                string typeName = reader.ReadString();
                var category = (ExportDataColumnCategory)reader.ReadInt32();
                var compression = (ColumnCompressionMethod)reader.ReadByte();
                // Type.GetType returns null for a name it cannot resolve, leaving that column
                // without a type.
                columns.Add(new ExportDataColumn(name, category, typeName.Length == 0 ? null : Type.GetType(typeName))
                {
                    DisplayName = displayName.Length == 0 ? null : displayName,
                    CompressionMethod = compression
                });
            }
            // The header is read before this returns; rows are read only as the caller enumerates.
            return ReadRows(reader, expectedRowCount, status);
        }

        private static IEnumerable<ExportRow> ReadRows(BinaryReader reader, long expectedRowCount, ICancellableTask status)
        {
            int count = 0;
            // A stream that ends without END makes ReadByte throw EndOfStreamException.
            while (reader.ReadByte() == ROW)
            {
                // Cancelling ends the sequence with the stream just past that row's marker.
                if (status != null && !status.CanContinue(Progress(count, expectedRowCount)))
                    yield break;
                int valueCount = reader.ReadInt32();
                var row = new ExportRow();
                for (int i = 0; i < valueCount; i++)
                    row.ColumnValues.Add(ReadValue(reader));
                count++;
                yield return row;
            }
        }

        private static ProgressInfo Progress(int count, long expectedRowCount)
        {
            // With no positive expected count nothing is reported; the count is capped at the
            // total, so 120 rows against an expected 100 report 100 of 100.
            return expectedRowCount > 0 ? new ProgressInfo((int)Math.Min(count, expectedRowCount), (int)expectedRowCount) : null;
        }

        /// <summary>A value as its type code and the value: null, NumId, or a convertible value (DateTime as its ticks).</summary>
        internal static void WriteValue(BinaryWriter writer, object value)
        {
            // NumId goes first because it is written under its own tag, not a TypeCode.
            if (value is NumId id)
            {
                writer.Write(NUM_ID);
                writer.Write(id.Value);
                return;
            }
            // Types that Convert gives no specific code fall to the default branch and are
            // rejected.
            var code = value == null ? TypeCode.Empty : Convert.GetTypeCode(value);
            writer.Write((byte)code);
            switch (code)
            {
                case TypeCode.Empty:
                case TypeCode.DBNull: break;
                case TypeCode.Boolean: writer.Write((bool)value); break;
                case TypeCode.Char: writer.Write((char)value); break;
                case TypeCode.SByte: writer.Write((sbyte)value); break;
                case TypeCode.Byte: writer.Write((byte)value); break;
                case TypeCode.Int16: writer.Write((short)value); break;
                case TypeCode.UInt16: writer.Write((ushort)value); break;
                case TypeCode.Int32: writer.Write((int)value); break;
                case TypeCode.UInt32: writer.Write((uint)value); break;
                case TypeCode.Int64: writer.Write((long)value); break;
                case TypeCode.UInt64: writer.Write((ulong)value); break;
                case TypeCode.Single: writer.Write((float)value); break;
                case TypeCode.Double: writer.Write((double)value); break;
                case TypeCode.Decimal: writer.Write((decimal)value); break;
                // Only the ticks are kept, so ReadValue returns a DateTime of unspecified kind.
                case TypeCode.DateTime: writer.Write(((DateTime)value).Ticks); break;
                case TypeCode.String: writer.Write((string)value); break;
                default: throw new NotSupportedException("Export values of type " + value.GetType() + " cannot be serialized");
            }
        }

        internal static object ReadValue(BinaryReader reader)
        {
            byte code = reader.ReadByte();
            // Checked before the cast because this tag is not a TypeCode value.
            if (code == NUM_ID)
                return new NumId(reader.ReadInt64());
            switch ((TypeCode)code)
            {
                case TypeCode.Empty: return null;
                case TypeCode.DBNull: return DBNull.Value;
                case TypeCode.Boolean: return reader.ReadBoolean();
                case TypeCode.Char: return reader.ReadChar();
                case TypeCode.SByte: return reader.ReadSByte();
                case TypeCode.Byte: return reader.ReadByte();
                case TypeCode.Int16: return reader.ReadInt16();
                case TypeCode.UInt16: return reader.ReadUInt16();
                case TypeCode.Int32: return reader.ReadInt32();
                case TypeCode.UInt32: return reader.ReadUInt32();
                case TypeCode.Int64: return reader.ReadInt64();
                case TypeCode.UInt64: return reader.ReadUInt64();
                case TypeCode.Single: return reader.ReadSingle();
                case TypeCode.Double: return reader.ReadDouble();
                case TypeCode.Decimal: return reader.ReadDecimal();
                case TypeCode.DateTime: return new DateTime(reader.ReadInt64());
                case TypeCode.String: return reader.ReadString();
                // An unknown code means the reader is not at a value, so the rest of the stream
                // cannot be read.
                default: throw new InvalidDataException("Unknown value type code " + code + " in the export stream");
            }
        }
    }
}
