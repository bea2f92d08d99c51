using System;
using System.IO;
using System.Linq;
using System.Threading;
using NorveRel.Export;
using Qualara.Db;
using Qualara.Db.Factory;
using Qualara.Threading;
using static NorveRel.CommonModels.Maps;
using Xunit;

namespace Garvanor.Tests.NorveRel
{
    /// <summary>
    /// An export to file as the export screen starts it: ExportManager queues the job, the
    /// annotation exporter reads the track's rows, and the exon rows of its sequence query (joined
    /// to the genome's storage), from the seeded MariaDB (db/seed.sql), and the writer that the
    /// manager's factory picks for CSV writes them over any older file.
    /// </summary>
    public class ExportManagerTests
    {
        static readonly string ConnectionString = Environment.GetEnvironmentVariable("GARVANOR_DB_CONNECTION")
                                                  ?? "Server=localhost;Port=3306;Database=garvanor;Uid=garvanor;Pwd=garvanor";

        [Fact]
        public void ATracksGenesAreWrittenToTheCsvFileInPlaceOfItsOldContent()
        {
            var file = Path.Combine(Path.GetTempPath(), "garvanor-export-" + Guid.NewGuid() + ".csv");
            File.WriteAllText(file, new string('x', 5000));
            try
            {
                using (var factory = new ThreadLocalDbFactory(ConnectionString, provider: QualaraDb.PROV_NAME_MYSQL))
                using (var manager = new ExportManager { Queue = new QualaraTaskQueue(1) })
                {
                    var exporter = new AnnotRowExporter { QualaraDbFactory = factory };
                    // the Genes track of chr1: track 5 holds the gene of chr2
                    var source = ExportSourceInfo.ExportMapRegion(new NumId(2L));
                    var columns = exporter.GetFixedColumns(source).Where(c => new[] { "Id", "Start", "End", "Strand", "ExonCount", "SplicedSeqLength" }.Contains(c.Name)).ToList();
                    var preferences = new ExportPreferences
                    {
                        ExportRequest = new ExportRequest { ExportSourceInfo = source, Columns = columns },
                        ExportFileName = file,
                        FileExportRows = ExportPreferences.ExportRowsOption.ALL_ROWS,
                        SelectedExportFormatOptions = new CsvExportFileOptions(),
                    };
                    var finished = new ManualResetEventSlim();
                    ExportTask done = null;
                    manager.TaskFinished += (s, e) => { done = e.Task; finished.Set(); };

                    manager.ExportToFile("Genes", exporter, TrackType.ANNOT_TRACK, preferences, null, writeIdColumn: false);

                    Assert.True(finished.Wait(TimeSpan.FromSeconds(60)));
                    Assert.Null(done.Error);
                    Assert.True(done.IsComplete());
                    Assert.Equal("Start,End,Strand,ExonCount,SplicedSeqLength\r\n500,1400,+,2,782\r\n3200,2000,-,2,1082\r\n3800,4600,+,2,682\r\n", File.ReadAllText(file));
                    Assert.Single(manager.FinishedExportToFileTasks);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
