/*
 * Runs a whole export-all-rows through ExportController against the database named by
 * GARVANOR_DB_CONNECTION. The test builds preferences that still carry a one-gene preview range
 * and a row count of 1, then wraps them in a view model and a preview tab. It sets the selected
 * columns as the chooser would, starts the file export and waits on the manager's TaskFinished.
 * The file must hold all three genes, and the controller's model must keep its preview bounds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LandaNor.ExportEngine.UI;
using NorveRel.Export;
using Qualara.Db;
using Qualara.Db.Factory;
using Qualara.Threading;
using static NorveRel.CommonModels.Maps;
using Xunit;

namespace Garvanor.Tests.LandaNor
{
    /// <summary>
    /// The export screen's "export all rows" to a file: ExportController hands the export manager
    /// the model's preferences without the preview's row bounds, so the file holds every row of
    /// the track (read from the seeded MariaDB, db/seed.sql), and without the key column.
    /// </summary>
    public class ExportControllerTests
    {
        /// <summary>
        /// The environment variable, when set, replaces the local default, so the same test can run
        /// against another server.
        /// </summary>
        static readonly string ConnectionString = Environment.GetEnvironmentVariable("GARVANOR_DB_CONNECTION")
                                                  ?? "Server=localhost;Port=3306;Database=garvanor;Uid=garvanor;Pwd=garvanor";

        [Fact]
        public void ExportingAllRowsDropsThePreviewBoundsAndTheKeyColumn()
        {
            // A unique temporary name keeps concurrent runs apart.
            var file = Path.Combine(Path.GetTempPath(), "garvanor-controller-" + Guid.NewGuid() + ".csv");
            try
            {
                using (var factory = new ThreadLocalDbFactory(ConnectionString, provider: QualaraDb.PROV_NAME_MYSQL))
                using (var manager = new ExportManager { Queue = new QualaraTaskQueue(1) })
                using (var controller = new ExportController())
                {
                    var exporter = new AnnotRowExporter { QualaraDbFactory = factory };
                    var source = ExportSourceInfo.ExportMapRegion(new NumId(2L));
                    var all = exporter.GetFixedColumns(source).ToList();
                    // the preview shows the first gene only
                    var first = (CompositeExportRowKey)exporter.GetRows(new ExportRequest { ExportSourceInfo = source, Columns = new List<IExportDataColumn> { RowExporter.ID_FIELD } })
                        .First().ColumnValues[0];
                    // StartId and EndId limit the preview to the first gene, inclusive at both
                    // ends. The export must ignore them and ExportRowCount, because FileExportRows
                    // asks for all rows.
                    var preferences = new ExportPreferences
                    {
                        ExportFormatOptions = new List<ExportFileOptions> { new CsvExportFileOptions() },
                        SelectedExportFormatOptions = new CsvExportFileOptions(),
                        FileExportRows = ExportPreferences.ExportRowsOption.ALL_ROWS,
                        ExportRowCount = 1,
                        ExportRequest = new ExportRequest
                        {
                            ExportSourceInfo = source,
                            Columns = new List<IExportDataColumn>(),
                            StartId = first, EndId = first, IsStartIdInclusive = true, IsEndIdInclusive = true,
                        },
                    };
                    // TotalRowCount 3 matches the three genes the file is expected to hold.
                    var model = new ExportViewModel("Genes", exporter.GetPrimaryKeyColumn(), exporter.GetAllInternalColumns())
                    {
                        AllColumns = all, TotalRowCount = 3, Preferences = preferences,
                    };
                    controller.Init(manager, new ExportPreviewTab("chr1", TrackType.ANNOT_TRACK, model, exporter, null), false);
                    // as the column chooser sets them: the controller puts the key column first
                    controller.SelectedColumns = all.Where(c => c.Name == "Start" || c.Name == "End").ToList();
                    var finished = new ManualResetEventSlim();
                    ExportTask done = null;
                    // Subscribed before the export starts so the finish cannot be missed; done is
                    // read only after finished has been set.
                    manager.TaskFinished += (s, e) => { done = e.Task; finished.Set(); };

                    controller.ExportToFileAsync(file);

                    Assert.True(finished.Wait(TimeSpan.FromSeconds(60)));
                    Assert.Null(done.Error);
                    // The file holds three rows rather than the one the preview bounds would give,
                    // and it has no Id column.
                    Assert.Equal("Start,End\r\n500,1400\r\n3200,2000\r\n3800,4600\r\n", File.ReadAllText(file));
                    // the controller's own model keeps its preview bounds
                    Assert.Equal(first, controller.Model.Preferences.ExportRequest.StartId);
                }
            }
            finally
            {
                // Runs even when an assertion fails; File.Delete does not throw when the file is
                // absent.
                File.Delete(file);
            }
        }
    }
}
