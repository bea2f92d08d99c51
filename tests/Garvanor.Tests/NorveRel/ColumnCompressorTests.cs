using System;
using System.Collections.Generic;
using NorveRel.Common;
using Xunit;

namespace Garvanor.Tests.NorveRel
{
    /// <summary>
    /// A block of typed columns written through the Stream extensions and read back: each column keeps
    /// its type and values by the kind of its type (signed, unsigned, floating point, text, bytes).
    /// </summary>
    public class ColumnCompressorTests
    {
        [Fact]
        public void BlockRoundTrip_KeepsColumnTypesAndValues()
        {
            var rows = new List<IList<object>>
            {
                new object[] { 7, (ushort) 65535, 1.5, "chr1", new byte[] { 1, 2 } },
                new object[] { -300000, (ushort) 0, -2.25, "scaffold_10", new byte[0] },
            };
            var block = new RowColumnBlock(rows);

            var read = ColumnCompressor.Decompress(ColumnCompressor.Compress(block));

            Assert.Equal(2, read.RowCount);
            Assert.Equal(new[] { typeof(int), typeof(ushort), typeof(double), typeof(string), typeof(byte[]) },
                new[] { read.Columns[0].DataType, read.Columns[1].DataType, read.Columns[2].DataType, read.Columns[3].DataType, read.Columns[4].DataType });
            Assert.Equal(rows[0], read.Rows[0]);
            Assert.Equal(rows[1], read.Rows[1]);
            Assert.IsType<ushort>(read.Rows[0][1]);
        }

        [Fact]
        public void UnsupportedColumnType_IsRefusedByName()
        {
            var block = new RowColumnBlock(new List<IList<object>> { new object[] { new DateTime(2020, 1, 2) } });

            var e = Assert.Throws<ArgumentException>(() => ColumnCompressor.Compress(block));
            Assert.Contains("DateTime", e.Message);
        }
    }
}
