/*
 * Runs ExportManager jobs on a one-thread QualaraTaskQueue against the database named by
 * GARVANOR_DB_CONNECTION, waiting for TaskFinished before reading any output. Two tests write the
 * Genes track of source 2 as CSV, once to a named file and once to a caller's stream. One checks
 * RowBuffer.MergeOrderedRows on in-memory rows. The last calls back into the manager from a view's
 * Model getter to check that the manager reads view models without holding its own lock.
 */
using System;
using System.Collections.Generic;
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
            // 5000 filler characters are more than the export writes, so any leftover old content
            // would show after the new rows.
            File.WriteAllText(file, new string('x', 5000));
            try
            {
                using (var factory = new ThreadLocalDbFactory(ConnectionString, provider: QualaraDb.PROV_NAME_MYSQL))
                using (var manager = new ExportManager { Queue = new QualaraTaskQueue(1) })
                {
                    var exporter = new AnnotRowExporter { QualaraDbFactory = factory };
                    // the Genes track of chr1: track 5 holds the gene of chr2
                    var source = ExportSourceInfo.ExportMapRegion(new NumId(2L));
                    // Id is among the chosen columns, yet the expected header lacks it because
                    // writeIdColumn is false.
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

                    // The job finishes on the queue's thread, so its result is read only after
                    // TaskFinished fires.
                    manager.ExportToFile("Genes", exporter, TrackType.ANNOT_TRACK, preferences, null, writeIdColumn: false);

                    Assert.True(finished.Wait(TimeSpan.FromSeconds(60)));
                    Assert.Null(done.Error);
                    Assert.True(done.IsComplete());
                    // An exact match proves the 5000 old characters were replaced entirely rather
                    // than partly overwritten.
                    Assert.Equal("Start,End,Strand,ExonCount,SplicedSeqLength\r\n500,1400,+,2,782\r\n3200,2000,-,2,1082\r\n3800,4600,+,2,682\r\n", File.ReadAllText(file));
                    // The finished job is kept in FinishedExportToFileTasks.
                    Assert.Single(manager.FinishedExportToFileTasks);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AnExportToTheCallersStreamLeavesTheNamedFileAlone()
        {
            var file = Path.Combine(Path.GetTempPath(), "garvanor-export-" + Guid.NewGuid() + ".csv");
            // The named file gets known content so the test can show it was left untouched.
            File.WriteAllText(file, "kept");
            try
            {
                using (var factory = new ThreadLocalDbFactory(ConnectionString, provider: QualaraDb.PROV_NAME_MYSQL))
                using (var manager = new ExportManager { Queue = new QualaraTaskQueue(1) })
                using (var stream = new MemoryStream())
                {
                    var exporter = new AnnotRowExporter { QualaraDbFactory = factory };
                    var source = ExportSourceInfo.ExportMapRegion(new NumId(2L));
                    var columns = exporter.GetFixedColumns(source).Where(c => c.Name == "Id" || c.Name == "Start").ToList();
                    var preferences = new ExportPreferences
                    {
                        ExportRequest = new ExportRequest { ExportSourceInfo = source, Columns = columns },
                        ExportFileName = file,
                        FileExportRows = ExportPreferences.ExportRowsOption.ALL_ROWS,
                        SelectedExportFormatOptions = new CsvExportFileOptions(),
                    };
                    var finished = new ManualResetEventSlim();
                    manager.TaskFinished += (s, e) => finished.Set();

                    // With outputStream given, the CSV goes to that stream even though
                    // ExportFileName is also set.
                    manager.ExportToFile("Genes", exporter, TrackType.ANNOT_TRACK, preferences, null, writeIdColumn: false, outputStream: stream);

                    Assert.True(finished.Wait(TimeSpan.FromSeconds(60)));
                    // The stream's bytes are decoded as UTF-8, and a leading byte-order mark is
                    // trimmed if one was written.
                    Assert.Equal("Start\r\n500\r\n3200\r\n3800\r\n", System.Text.Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF'));
                    Assert.Equal("kept", File.ReadAllText(file));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void MergedRowsKeepTheLastRemoteRowInItsOwnColumnAndPlace()
        {
            var id = new ExportDataColumn("Id", ExportDataColumnCategory.BASIC, typeof(CompositeExportRowKey));
            var a = new ExportDataColumn("A", ExportDataColumnCategory.BASIC);
            var b = new ExportDataColumn("B", ExportDataColumnCategory.BASIC);
            // The remote rows carry keys 1 and 3, each with a single B value.
            var remote = new[] { new ExportRow(Key(1), "b1"), new ExportRow(Key(3), "b3") };
            // A local function lets both cases reuse the same columns and remote rows. The merge
            // keys on Id, and the combined columns are wrapped so each value can be read by its
            // column.
            List<string> Merge(params ExportRow[] local)
            {
                // Both row lists are ordered by key. Rows with equal keys join into one, and a key
                // found on only one side gives a row whose other-side column is empty.
                var rows = RowBuffer.MergeOrderedRows(new[] { id, a }, local, new[] { id, b }, remote, out var columns, id);
                var context = new ExportContext(columns);
                // Missing values print as "-", which makes each row's origin visible.
                return rows.Select(context.WrapRow).Select(r => (r[a] ?? "-") + "," + (r[b] ?? "-")).ToList();
            }

            // Key 1 joins a1 with b1, key 2 is local only, and remote key 3 comes after every
            // local row.
            Assert.Equal(new[] { "a1,b1", "a2,-", "-,b3" }, Merge(new ExportRow(Key(1), "a1"), new ExportRow(Key(2), "a2")));
            // The last remote row falls between two local rows.
            Assert.Equal(new[] { "a1,b1", "a2,-", "-,b3", "a4,-" },
                Merge(new ExportRow(Key(1), "a1"), new ExportRow(Key(2), "a2"), new ExportRow(Key(4), "a4")));
        }

        private static TwoColumnExportRowKey Key(long id) => new TwoColumnExportRowKey(new NumId(id));

        /// <summary>
        /// The export form's controller reads its model under its own lock, and holds that lock
        /// while it cancels its preview tasks (as it does when the form closes): the manager must not
        /// read a view's model while it holds its own lock, or the two wait on each other.
        /// </summary>
        [Fact]
        public void AViewsModelIsReadWhileTheManagerIsFreeForOtherCallers()
        {
            using (var factory = new ThreadLocalDbFactory(ConnectionString, provider: QualaraDb.PROV_NAME_MYSQL))
            using (var manager = new ExportManager { Queue = new QualaraTaskQueue(1) })
            {
                var exporter = new AnnotRowExporter { QualaraDbFactory = factory };
                var source = ExportSourceInfo.ExportMapRegion(new NumId(2L));
                var preferences = new ExportPreferences { ExportRequest = new ExportRequest { ExportSourceInfo = source, Columns = exporter.GetFixedColumns(source).ToList() } };
                // The view is given the manager so that its Model getter can call back into it.
                var view = new CallingBackView(manager, new ExportViewModel("Genes", exporter.GetPrimaryKeyColumn(), exporter.GetAllInternalColumns()) { Preferences = preferences });
                manager.AddView(view);

                // The view's Model getter runs during this work, and Update then signals the test.
                manager.CountRows("Genes", exporter, TrackType.ANNOT_TRACK, preferences, null);

                Assert.True(view.Updated.Wait(TimeSpan.FromSeconds(60)));
                // Had the manager held its lock while reading Model, IsBusy on the other thread
                // would block and the five-second wait would turn the flag false.
                Assert.True(view.ManagerWasFree);
            }
        }

        private class CallingBackView : IExportView
        {
            private readonly ExportManager manager;
            private readonly ExportViewModel model;
            public readonly ManualResetEventSlim Updated = new ManualResetEventSlim();
            /// <summary>
            /// Starts true and can only turn false, since every read of Model ANDs in the latest
            /// outcome.
            /// </summary>
            public bool ManagerWasFree = true;

            public CallingBackView(ExportManager manager, ExportViewModel model) { this.manager = manager; this.model = model; }

            public ExportViewModel Model
            {
                get
                {
                    // another thread asks the manager while the view is busy reading its model
                    ManagerWasFree &= System.Threading.Tasks.Task.Run(() => manager.IsBusy(model.Preferences)).Wait(TimeSpan.FromSeconds(5));
                    return model;
                }
            }

            /// <summary>
            /// Signals the test that the manager has delivered its update.
            /// </summary>
            public void Update(ExportData changes) => Updated.Set();
        }
    }
}
