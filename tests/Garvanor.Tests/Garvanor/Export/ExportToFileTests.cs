/*
 * Drives an ExportManager on a one-worker queue to write two BLAST HSPs as CSV, with an
 * ExportTasksProgressTracker attached to it. The test waits for the TaskFinished event, then reads
 * the file. It then waits for the tracker's Progress to go back to null, and checks that a maximum
 * of 100 was seen while the task ran.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using global::Garvanor.Export;
using NorveRel.Blast;
using NorveRel.Export;
using NorveRel.Plate;
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using Xunit;
using static NorveRel.CommonModels.Maps;

namespace Garvanor.Tests.Garvanor.Export
{
    /// <summary>
    /// Exporting BLAST HSPs to a file, as the export form starts it: the export manager writes the
    /// exporter's rows as CSV, and the progress tracker that the export tasks form shows counts the
    /// task while it runs and clears once no task is left.
    /// </summary>
    public class ExportToFileTests
    {
        /// <summary>
        /// The query name comes from the parent hit's sequence, and the top alignment line carries
        /// the gaps that the export strips.
        /// </summary>
        private static BlastHspResult Hsp(long id, string query, string top) => new BlastHspResult
        {
            Parent = new BlastHitResult { Seq = new BlastAlignedSequence { Name = query } },
            HspBase = new BlastHsp { Id = new NumId(id), GenomeSpan = new Interval(10, 20) },
            TopAlignmentLine = top
        };

        [Fact]
        public void WritesTheHspRowsToACsvFile()
        {
            var file = Path.GetTempFileName();
            try
            {
                using (var queue = new QualaraTaskQueue(1))
                using (var manager = new ExportManager { Queue = queue })
                {
                    var tracker = new ExportTasksProgressTracker(manager);
                    var maxima = new List<int>();
                    // Records the progress maximum at each change, or -1 once there is none; the
                    // lock guards against updates from other threads.
                    tracker.ProgressChanged += (s, e) => { lock (maxima) maxima.Add(tracker.Progress?.Maximum ?? -1); };
                    var finished = new ManualResetEventSlim();
                    manager.TaskFinished += (s, e) => finished.Set();

                    var exporter = new BlastHspRowExporter(null, new List<BlastHspResult> { Hsp(7, "q1", "AC-GT"), Hsp(9, "q2", "A-A") }, null);
                    var preferences = new ExportPreferences
                    {
                        ExportRequest = new ExportRequest
                        {
                            Columns = new List<IExportDataColumn> { BlastHspRowExporter.ID_FIELD, BlastHspRowExporter.QUERY_FIELD, BlastHspRowExporter.TOP_NO_GAPS_FIELD },
                            ExportSourceInfo = new ExportSourceInfo { SourceType = ExportSourceType.BLAST_HSPS }
                        },
                        ExportFileName = file,
                        FileExportRows = ExportPreferences.ExportRowsOption.ALL_ROWS,
                        SelectedExportFormatOptions = new CsvExportFileOptions()
                    };

                    // Returns at once; the writing happens on the queue's worker, hence the wait
                    // on the finished event.
                    manager.ExportToFile("BLAST hits", exporter, TrackType.REAL_BLAST_TRACK, preferences, null, 2, false);

                    Assert.True(finished.Wait(20000));
                    // Gaps are dropped from the top line: "AC-GT" becomes "ACGT" and "A-A" becomes
                    // "AA".
                    Assert.Equal(new[] { "QueryName,TopNoGaps", "q1,ACGT", "q2,AA" }, File.ReadAllLines(file));
                    // The tracker may clear after TaskFinished fires, so this waits up to 5
                    // seconds for it.
                    SpinWait.SpinUntil(() => tracker.Progress == null, 5000);
                    Assert.Null(tracker.Progress);
                    lock (maxima) Assert.Contains(100, maxima);
                }
            }
            finally
            {
                // The temp file goes even when an assertion fails.
                File.Delete(file);
            }
        }
    }
}
