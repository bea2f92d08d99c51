/*
 * Writes small .xlsx and .tsv files to the temp directory, loads them into DataTables and compares
 * headers and cells as strings. QualaraExcel picks a loader from the extension. XlsxDataLoader is
 * also called directly on a stream that can't seek. Every file is deleted in a finally block, so a
 * failed assert leaves nothing behind.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using NPOI.XSSF.UserModel;
using Qualara.Common;
using Qualara.Common.Excel;
using Xunit;

namespace Garvanor.Tests.Qualara
{
    /// <summary>
    /// Loading spreadsheets and tab-separated files into tables, through QualaraExcel, which picks
    /// the loader by the file's extension, and through the .xlsx loader itself.
    /// </summary>
    public class ExcelTests
    {
        /// <summary>
        /// A GUID name keeps parallel runs from sharing a file.
        /// </summary>
        static string TempFile(string extension)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        }

        /// <summary>
        /// Sheet "Markers": a header row of "Name", a blank and "Name" again, then ("m1", 12, "a") and ("m2", 340, "b"),
        /// from column firstCol on.
        /// </summary>
        static string WriteXlsx(int firstCol = 0)
        {
            var path = TempFile(".xlsx");
            var book = new XSSFWorkbook();
            var sheet = book.CreateSheet("Markers");
            // The null cell is never created, which leaves a blank header between the two "Name"
            // cells.
            object[][] rows = { new object[] { "Name", null, "Name" }, new object[] { "m1", 12.0, "a" }, new object[] { "m2", 340.0, "b" } };
            for (int r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < rows[r].Length; c++)
                {
                    if (rows[r][c] is string s) row.CreateCell(firstCol + c).SetCellValue(s);
                    else if (rows[r][c] is double d) row.CreateCell(firstCol + c).SetCellValue(d);
                }
            }
            using (var file = File.Create(path))
                book.Write(file);
            return path;
        }

        static string[][] Cells(DataTable table)
        {
            // Numbers come back as text ("12"), and empty cells are DBNull, which `as string`
            // turns into null.
            return table.Rows.Cast<DataRow>().Select(r => r.ItemArray.Select(o => o as string).ToArray()).ToArray();
        }

        static string[] Columns(DataTable table)
        {
            return table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
        }

        [Fact]
        public void XlsxRowsComeBackUnderHeadersThatAreMadeUnique()
        {
            var path = WriteXlsx();
            try
            {
                var table = new QualaraExcel(path).GetData();
                // A blank header becomes "Column" and a repeated one gets a suffix, both numbered
                // by the zero-based column index: 1 for the blank, 2 for the second Name.
                Assert.Equal(new[] { "Name", "Column001", "Name002" }, Columns(table));
                Assert.Equal(new[] { new[] { "m1", "12", "a" }, new[] { "m2", "340", "b" } }, Cells(table));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void XlsxWhoseCellsStartInTheSecondColumnKeepsTheFirstColumnEmpty()
        {
            var path = WriteXlsx(1);
            try
            {
                var table = new QualaraExcel(path).GetData();
                // Shifted one column right, the indexes move too: Column000, Name, Column002,
                // Name003.
                Assert.Equal(new[] { "Column000", "Name", "Column002", "Name003" }, Columns(table));
                Assert.Equal(new[] { new[] { null, "m1", "12", "a" }, new[] { null, "m2", "340", "b" } }, Cells(table));
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// The stream is a gzip decompressor, which can't seek, so the loader first copies it to a temporary file.
        /// </summary>
        [Fact]
        public void XlsxFromAStreamThatCantSeekAndWithoutHeaderRowGetsGeneratedColumnsAndKeepsTheFirstRow()
        {
            var path = WriteXlsx();
            try
            {
                // leaveOpen is true so the gzip writer's disposal flushes without closing zipped.
                // The Position is then rewound for the reader.
                var zipped = new MemoryStream();
                using (var zip = new GZipStream(zipped, CompressionMode.Compress, true))
                    zip.Write(File.ReadAllBytes(path), 0, (int) new FileInfo(path).Length);
                zipped.Position = 0;
                DataTable table;
                using (var stream = new GZipStream(zipped, CompressionMode.Decompress))
                    table = new KoograDataLoader.XlsxDataLoader().LoadData(stream, "Markers", false);
                // Without a header row the names are one-based Col001 to Col003, and the first
                // sheet row stays as data.
                Assert.Equal(new[] { "Col001", "Col002", "Col003" }, Columns(table));
                Assert.Equal(new[] { new[] { "Name", null, "Name" }, new[] { "m1", "12", "a" }, new[] { "m2", "340", "b" } }, Cells(table));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void TsvRowsComeBackUnderTheirHeaders()
        {
            var path = TempFile(".tsv");
            File.WriteAllText(path, "marker\tpos\nm1\t12\nm2\t340\n");
            try
            {
                var table = new QualaraExcel(path).GetData();
                Assert.Equal(new[] { "marker", "pos" }, Columns(table));
                Assert.Equal(new[] { new[] { "m1", "12" }, new[] { "m2", "340" } }, Cells(table));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void UnknownExtensionsAndMissingFilesAreRefused()
        {
            // An unknown extension fails in the constructor. A .xlsx path that was never created
            // fails with the loader's own exception.
            Assert.Throws<UnsupportedFormatException>(() => new QualaraExcel("markers.doc"));
            Assert.Throws<QualaraExcelException>(() => new QualaraExcel(TempFile(".xlsx")));
        }
    }
}
