/*
 * Writes export rows to a string through the CSV writer with four fixed columns, two of them both
 * named Name, and compares the whole text, line ends included.
 */
using System.Collections.Generic;
using System.IO;
using NorveRel.Export;
using NorveRel.ExportEngine.IO;
using Xunit;

namespace Garvanor.Tests.NorveRel
{
    /// <summary>
    /// The CSV export's row rules: repeated column names get a numbered suffix, short rows are
    /// padded to the column count, and the id column can be left out.
    /// </summary>
    public class CsvExportTests
    {
        private static string Export(bool writeIdColumn, params ExportRow[] rows)
        {
            // The second Name column is the one the header writes as Name(1).
            var columns = new List<IExportDataColumn>
            {
                new ExportDataColumn("Id", ExportDataColumnCategory.BASIC),
                new ExportDataColumn("Name", ExportDataColumnCategory.BASIC),
                new ExportDataColumn("Name", ExportDataColumnCategory.BASIC),
                new ExportDataColumn("Start", ExportDataColumnCategory.BASIC),
            };
            var writer = new StringWriter();
            new CsvExportWriter().WriteRows(writer, new CsvExportFileOptions(), columns, rows, writeIdColumn: writeIdColumn);
            return writer.ToString();
        }

        [Fact]
        public void RepeatedNamesAreNumbered_ShortRowsArePadded()
        {
            // Row 8 gives only two of the four values, so its last two fields are empty. Every
            // line ends with CRLF.
            var csv = Export(true, new ExportRow(7, "gene1", "alias1", 100), new ExportRow(8, "gene2"));

            Assert.Equal("Id,Name,Name(1),Start\r\n7,gene1,alias1,100\r\n8,gene2,,\r\n", csv);
        }

        [Fact]
        public void WithoutTheIdColumn_TheFirstColumnIsLeftOut()
        {
            // With writeIdColumn false, both the header and the row drop their first value, here
            // Id and 7.
            var csv = Export(false, new ExportRow(7, "gene1", "alias1", 100));

            Assert.Equal("Name,Name(1),Start\r\ngene1,alias1,100\r\n", csv);
        }
    }
}
