/*
 * Packs a RowColumnBlock into bytes column by column and rebuilds it from those bytes. The static
 * constructor builds one instance and exposes its preferred encoder and a decoder fixed at offset
 * 0 as the Compress and Decompress delegates. The instance constructor registers the one codec
 * version, whose encoder and decoder must keep the same layout. The encoder writes the column
 * count, the row count and then, for each column, its type followed by all of that column's cells
 * through a list compressor chosen by type. The decoder reads that layout back into freshly
 * allocated row arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using Qualara.IO.Block;

namespace NorveRel.Common
{
    /// <summary>
    /// Binary compressor for RowColumnBlock.
    /// </summary>
    public class ColumnCompressor : CodecSelector<RowColumnBlock>
    { 
        public const int VERSION_SIMPLE = 2; 

        /// <summary>
        /// Passed to the base selector as this codec's tag.
        /// </summary>
        public const string TAG = "CLMN";

        public static readonly Func<RowColumnBlock, byte[]> Compress;
        public static readonly Func<byte[], RowColumnBlock> Decompress;
     
        /// <summary>
        /// Both delegates come from one instance built once, so every caller shares the same
        /// registered codec.
        /// </summary>
        static ColumnCompressor()
        {
            var block_compressor = new ColumnCompressor();
            Compress = block_compressor.BuildPreferredCompressor();
            var decompress = block_compressor.BuildDecompressor(true);
            // The decoder is fixed to start at offset 0 of the given array.
            Decompress = bytes => decompress(0, bytes);
        }

        public ColumnCompressor()
            : base(TAG)
        {
            // Registers the encoder and decoder pair under VERSION_SIMPLE, so bytes written by one
            // are read by the other.
            RegisterCodec(VERSION_SIMPLE, SerializeCompressed, DeserializeUncompressed, 0, true);
            SetDefaults(VERSION_SIMPLE, CompressionFormat.None);
        }

        /// <summary>
        /// Writes the header counts and then each column's type and values in column order. For
        /// example, 2 columns (long, string) by 3 rows gives 2, 3, the long type, three packed
        /// integers, the string type and three packed strings.
        /// </summary>
        private static byte[] SerializeCompressed(RowColumnBlock block)
        {
            using (var s = new MemoryStream())
            {
                s.WriteInt32(block.ColumnCount);
                s.WriteInt32(block.RowCount);
                var values = new List<object>(block.RowCount);
                // An empty block writes only the two counts, which is why the reader resets the
                // column count when the row count is 0.
                if (block.ColumnCount > 0 && block.RowCount > 0)
                {
                    // Counts columns so a cell can be picked from each row by position and named
                    // in the error message.
                    int column = 0; 
                    foreach (var column_spec in block.Columns)
                    {
                        s.WriteType(column_spec.DataType);
                        values.Clear();
                        foreach (var row in block.Rows)
                        {
                            // A null row, or a row shorter than the column list, yields null for
                            // that cell.
                            if (row == null)
                                values.Add(null);
                            else
                                values.Add(column < row.Count ? row[column] : null);
                        }
                        // Null cells in integer columns are written as 0, so they come back as 0
                        // rather than null.
                        if (column_spec.DataType == typeof (NumId))
                            ListInt64Compressor.Compress(s, values.Select(n => n == null ? default(NumId) : (NumId)n));
                        else if (column_spec.DataType.IsInteger())
                            ListInt64Compressor.Compress(s, values.Select(n => n == null ? 0L : (long)Convert.ChangeType(n, typeof(long))));
                        else if (column_spec.DataType.IsUnSignedInteger())
                            ListInt64Compressor.Compress(s, values.Select(n => n == null ? 0UL : (ulong)Convert.ChangeType(n, typeof(ulong))));
                        else if (column_spec.DataType.IsFloatingPoint())
                            ListFloatCompressor.Compress(s, values.Select(n => Convert.ToDouble(n)), 4, true);
                        else if (typeof (byte[]) == column_spec.DataType)
                        {
                            // A null blob is written as length 0 with no bytes, so it reads back
                            // as an empty array.
                            var blobs = values.Cast<byte[]>();
                            ListInt64Compressor.Compress(s, blobs.Select(b => b != null ? b.Length : 0));
                            foreach (var b in blobs)
                                if (b != null) s.WriteBuffer(b);
                        }
                        else if (typeof(string) == column_spec.DataType)
                            StringListCompressor.Compress(s, values.Cast<string>(), false);
                        else
                            throw new ArgumentException(string.Format("Column {0} has unsupported data type {1}", 
                                column, column_spec.DataType.ToReadableTypeName()));
                        column++;
                    }
                }
                return s.ToArray();
            }

        }

        /// <summary>
        /// Rebuilds the block from the layout written by SerializeCompressed, starting at offset.
        /// It fills the given block's Columns and Rows and returns that same block.
        /// </summary>
        private static RowColumnBlock DeserializeUncompressed(RowColumnBlock block, byte[] bytes, int offset)
        {
            using (var s = new MemoryStream(bytes))
            {
                if (offset != 0)
                    s.Seek(offset, SeekOrigin.Begin);
                int column_count = s.ReadInt32();
                int row_count = s.ReadInt32();
                // Rejects negative counts and column counts larger than the bytes left in the
                // stream before any arrays are allocated.
                if (column_count < 0 || column_count > s.Length - s.Position)
                    throw new InvalidDataException(string.Format("Invalid column count {0}", column_count));
                if (row_count < 0)
                    throw new InvalidDataException(string.Format("Invalid row count {0}", row_count));
                // A block with no rows is written without its column types.
                if (row_count == 0)
                    column_count = 0;
                var columns = new ColumnSpec[column_count];
                var rows = new IList<object>[row_count];
                if (column_count > 0 && row_count > 0)
                {
                    for (int r = 0; r < row_count; r++) 
                        rows[r] = new object[column_count];
                }
                for (int column = 0; column < column_count; column ++)
                {
                    var data_type = s.ReadType();
                    columns[column] = new ColumnSpec(data_type);
                    IEnumerable<object> cell_values;
                    if (data_type == typeof(NumId))
                        cell_values = ListInt64Compressor.Decompress<NumId>(s, row_count).Cast<object>();
                    else if (data_type.IsInteger()) 
                        cell_values = ListInt64Compressor.Decompress<long>(s, row_count).Select(v => Convert.ChangeType(v, data_type));
                    else if (data_type.IsUnSignedInteger())
                        cell_values = ListInt64Compressor.Decompress<ulong>(s, row_count).Select(v => Convert.ChangeType(v, data_type));
                    else if (data_type.IsFloatingPoint())
                        cell_values = ListFloatCompressor.Decompress<double>(s, row_count).Select(v => Convert.ChangeType(v, data_type));
                    else if (typeof(byte[]) == data_type)
                    {
                        var cell_lengths = ListInt64Compressor.Decompress<int>(s, row_count);
                        var cell_value_list = new List<object>(row_count);
                        foreach (var cell_length in cell_lengths)
                        {
                            // Each blob length is checked against the remaining bytes before its
                            // buffer is allocated.
                            if (cell_length < 0 || cell_length > s.Length - s.Position)
                                throw new InvalidDataException(string.Format("Column {0} has invalid blob length {1}",
                                    column, cell_length));
                            var buffer = new byte[cell_length];
                            s.ReadBuffer(buffer, 0, -1);
                            cell_value_list.Add(buffer);
                        }
                        cell_values = cell_value_list;
                    }
                    else if (typeof(string) == data_type)
                    {
                        int string_count;
                        cell_values = StringListCompressor.Decompress(s, out string_count).Cast<object>();
                    }
                    else
                        throw new ArgumentException(string.Format("Column {0} has unsupported data type {1}", 
                            column, data_type.ToReadableTypeName()));
                    // Cells are written into the row arrays by column index. If a decoder yields
                    // fewer values than rows, it stops early and the remaining cells stay null.
                    using (var cell = cell_values.GetEnumerator())
                    {
                        for (int r = 0; r < row_count; r++)
                        {
                            if (!cell.MoveNext()) break;
                            rows[r][column] = cell.Current;
                        }
                    }
                }
                block.Columns = columns;
                block.Rows = rows;
                return block;
            }
        }
    }
}
