using System.Collections.Generic;
using System.Linq;
using global::Garvanor.Export;
using NorveRel.Blast;
using NorveRel.Export;
using NorveRel.Plate;
using Qualara.Common;
using Qualara.Db;
using Xunit;

namespace Garvanor.Tests.Garvanor.Export
{
    /// <summary>
    /// The BLAST HSP exporter writes one row an HSP: its key first (never twice), then the asked
    /// columns, gap-free lines with the gaps taken out, the alignment as three trimmed lines, and
    /// a property column read from the HSP.
    /// </summary>
    public class BlastHspRowExporterTests
    {
        private static BlastHspResult Hsp(long id, string query, string top, string bottom) => new BlastHspResult
        {
            Parent = new BlastHitResult { Seq = new BlastAlignedSequence { Name = query } },
            HspBase = new BlastHsp { Id = new NumId(id), GenomeSpan = new Interval(10, 20), Score = 42.0 },
            TopAlignmentLine = top,
            MiddleAlignmentLine = "|| ||\r\n",
            BottomAlignmentLine = bottom
        };

        [Fact]
        public void WritesKeyFirstThenTheAskedColumns()
        {
            var exporter = new BlastHspRowExporter(null, new List<BlastHspResult>
            {
                Hsp(7, "q1", "AC-GT\n", "ACTGT"),
                Hsp(9, "q2", "AAA", "A-A")
            }, null);
            var request = new ExportRequest
            {
                Columns = new List<IExportDataColumn>
                {
                    BlastHspRowExporter.QUERY_FIELD, BlastHspRowExporter.ID_FIELD, BlastHspRowExporter.TOP_NO_GAPS_FIELD,
                    BlastHspRowExporter.BOTTOM_NO_GAPS_FIELD, BlastHspRowExporter.ALIGNMENT_FIELD
                }
            };

            var rows = exporter.GetRows(request).ToList();

            Assert.Equal(2, exporter.CountRows(request));
            Assert.Equal(2, rows.Count);
            Assert.Equal(new object[] { new BlastHspExportKey(new NumId(7)), "q1", "ACGT", "ACTGT", "AC-GT\n|| ||\nACTGT" },
                rows[0].ColumnValues);
            Assert.Equal(new object[] { new BlastHspExportKey(new NumId(9)), "q2", "AAA", "AA", "AAA\n|| ||\nA-A" },
                rows[1].ColumnValues);
        }
    }
}
