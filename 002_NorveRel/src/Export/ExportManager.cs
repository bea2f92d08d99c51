/*
 * Tracks export jobs and runs them on a task queue. Each public operation (counting rows, loading
 * dynamic columns, exporting to a file, finding the start and end ids, previewing rows) works the
 * same way. It builds a work handler delegate, then under SyncRoot creates an ExportTask with a
 * new id and a clone of the preferences, adds it to the task list, and enqueues it. The queue
 * callbacks (task_Progress, task_Complete, task_Error, task_Cancelled) update the task, drop it
 * from the list once it is neither BUSY nor PENDING, and push ExportData to each view whose model
 * preferences match. For file exports they also record the task as finished and raise
 * TaskFinished. Queue must be assigned before any operation, because enqueueing dereferences it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Qualara.Db;
using Qualara.Threading;
using static NorveRel.CommonModels.Maps;
using NorveRel.ExportEngine.IO;
using JetBrains.Annotations;

namespace NorveRel.Export
{
    /// <summary>
    /// Owns the live task list, the finished file-export history and the registered views, all
    /// guarded by SyncRoot; public getters hand out clones made under that lock.
    /// </summary>
    public class ExportManager : IDisposable
    {
        private const int DEFAULT_MIN_PROGRESS_DIFF = 1;
        /// <summary>
        /// With this default, PreviewRows merges and reports buffered rows at most about every 400
        /// ms; a value of 0 or less switches it to merging and reporting one row at a time.
        /// </summary>
        private const int DEFAULT_PROGRESS_THROTTLE_MILLIS = 400;
        private const string FILE_EXPORT_BUCKET_NAME = "ExportManager.File";

        /// <summary>
        /// Created by the Queue setter from the current queue; only ExportToFile enqueues into it,
        /// while the other operations use the queue without a bucket.
        /// </summary>
        private IBucket fileExportBucket;

        private ITaskQueue _queue;

        /// <summary>
        /// Starts at 1 and is advanced only by GenerateTaskId, which is reached only through
        /// CreateExportTask while SyncRoot is held, so ids stay distinct.
        /// </summary>
        private long nextTaskId;

        /// <summary>
        /// Guards tasks, finishedExportToFileTasks, views, and the task fields changed in the queue
        /// callbacks.
        /// </summary>
        private readonly object SyncRoot = new object();
        /// <summary>
        /// Tasks that are PENDING or BUSY, plus any task RemoveTask skipped because its status was
        /// still BUSY or PENDING at that moment.
        /// </summary>
        private readonly IList<ExportTask> tasks;

        /// <summary>
        /// Non-preview tasks that reached a complete, error or cancel callback; they stay here
        /// until ClearFinishedTasks.
        /// </summary>
        private IList<ExportTask> finishedExportToFileTasks;

        private readonly IList<IExportView> views;

        /// <summary>
        /// Queue is not set here, so it stays null until assigned, and every operation that
        /// enqueues needs it first.
        /// </summary>
        public ExportManager()
        {
            tasks = new List<ExportTask>();
            finishedExportToFileTasks = new List<ExportTask>();
            views = new List<IExportView>();
            nextTaskId = 1;
            ExportWriterFactory = new SimpleExportWriterFactory();
            ProgressThrottleMillis = DEFAULT_PROGRESS_THROTTLE_MILLIS;
            MinimumReportingProgressDifference = DEFAULT_MIN_PROGRESS_DIFF;
        }

        /// <summary>
        /// This is the queue that all export jobs will go onto.
        /// </summary>
        public ITaskQueue Queue
        {
            get => _queue;
            set
            {
                // Assigning a new queue makes a new bucket on that queue; assigning null also sets
                // the bucket to null.
                _queue = value;
                fileExportBucket = _queue?.CreateBucket(1, FILE_EXPORT_BUCKET_NAME);
            }
        }

        /// <summary>
        /// The amount of time between progress updates for the preview tasks
        /// </summary>
        public int ProgressThrottleMillis { get; set; }

        public int MinimumReportingProgressDifference { get; set; }

        public IExportWriterFactory ExportWriterFactory { get; set; }

#region Task/Status Related

        /// <summary>
        /// All tasks both preview and not.
        /// </summary>
        public IList<ExportTask> Tasks
        {
            get
            {
                lock (SyncRoot)
                {
                    // Each task is cloned inside the lock, so the snapshot can't change under
                    // concurrent adds or removals.
                    return this.tasks.Select(t => (ExportTask) t.Clone()).ToList();
                }
            }
        }

        /// <summary>
        /// All export to file tasks.
        /// </summary>
        public IList<ExportTask> ExportToFileTasks
        {
            get {
                var result = new List<ExportTask>();
                lock (SyncRoot)
                {
                    foreach (var task in this.tasks) 
                    {
                        // Preview tasks are left out; only tasks created with isPreview false
                        // (ExportToFile) are listed.
                        if (!task.IsPreview) result.Add((ExportTask) task.Clone());
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// All finished export to file tasks.
        /// </summary>
        public IList<ExportTask> FinishedExportToFileTasks
        {
            get
            {
                var result = new List<ExportTask>();
                lock (SyncRoot)
                {
                    foreach (var task in this.finishedExportToFileTasks)
                    {
                        result.Add((ExportTask) task.Clone());
                    }
                }
                return result;
            }
        }

        public void ClearFinishedTasks ()
        {
            lock (SyncRoot)
            {
                // Only the finished history is cleared; live tasks in the task list are not
                // touched.
                this.finishedExportToFileTasks.Clear();
            }
        }

        public bool AddView (IExportView view)
        {
            lock (SyncRoot)
            {
                // Uses Contains, so registering a view that is already present returns false and
                // adds nothing.
                if (views.Contains(view)) return false;
                views.Add(view);
                return true;
            }
        }
        
        public bool RemoveView (IExportView view)
        {
            lock (SyncRoot)
            {
                return views.Remove(view);
            }
        }

        /// <summary>
        /// Checks if a task is already working on a preferences object.
        /// </summary>
        /// <param name="preferences">Preferences object to check</param>
        /// <returns></returns>
        public bool IsBusy (ExportPreferences preferences)
        {
            lock (SyncRoot)
            {
                // A PENDING task counts as busy too, so preferences are reported busy from enqueue
                // until the task leaves those two states.
                return this.tasks.Any(t => (t.Status == ExportTaskStatus.BUSY || t.Status == ExportTaskStatus.PENDING) 
                                           && ExportPreferences.PreferencesEqual(t.Preferences, preferences));
            }
        }

        /// <summary>
        /// Locates an ExportPreferences object
        /// </summary>
        /// <param name="sourceInfo"></param>
        /// <returns></returns>
        public ExportPreferences FindPreferences (ExportSourceInfo sourceInfo)
        {
            lock (SyncRoot)
            {
                foreach (var t in tasks)
                {
                    // Only live non-preview tasks are searched, so a finished export's preferences
                    // are not found here. The first match is returned as a clone; with no match
                    // the result is null.
                    if (!t.IsPreview && t.Preferences.ExportRequest.ExportSourceInfo.Equals(sourceInfo))
                    {
                        return (ExportPreferences) t.Preferences.Clone();
                    }
                }
            }
            return null;
        }

        public virtual ExportTask CountRows (string description, [CanBeNullAttribute]IRowExporter exporter, TrackType trackType,
            ExportPreferences preferences, IRowExporterFactory rowExporterFactory)
        {
            // The exporter is given null instead of the task status, so row counting gets no
            // status object for progress or cancellation.
            var task = CreateWorkTaskInfo((t, status) => {
                t.MarkBusy();
                var count = t.Exporter.CountRows(t.Preferences.ExportRequest, null);

                return new ExportData(t.TaskId, t.IsPreview) 
                       { ExpectedRowCount = count };
            }, false);

            ExportTask exportTask;
            lock (SyncRoot) 
            {
                // isPreview keeps its default of true, so counting tasks are not listed as file
                // exports and never enter the finished history.
                exportTask = CreateExportTask(description, exporter, trackType, preferences, rowExporterFactory);
                tasks.Add(exportTask);
            }

            // Enqueued outside the lock; the queue later hands this ExportTask to the handler as
            // t.
            Queue.EnqueueTask(task, exportTask);
            OnTasksChanged();
            
            return exportTask;
        }

        public virtual ExportTask LoadDynamicColumns (string description, [CanBeNullAttribute]IRowExporter exporter, TrackType trackType,
            ExportPreferences preferences, IRowExporterFactory rowExporterFactory)
        {
            var task = CreateWorkTaskInfo((t, status) => {
                t.MarkBusy();
                var columns = t.Exporter.GetDynamicColumns(t.Preferences.ExportRequest, status);
                // A cancelled column load returns null instead of ExportData.
                if (status != null && status.IsCancelled()) return null;

                // A null column result becomes an empty list, so views always receive a list.
                return new ExportData(t.TaskId, t.IsPreview) 
                       { RetrievedColumns = columns?.ToList()
                                            ?? new List<IExportDataColumn>() };
            }, false);

            ExportTask exportTask;
            lock (SyncRoot) 
            {
                exportTask = CreateExportTask(description, exporter, trackType, preferences, rowExporterFactory);
                tasks.Add(exportTask);
            }
            Queue.EnqueueTask(task, exportTask);
            OnTasksChanged();
            
            return exportTask;
        }

        public virtual ExportTask ExportToFile (string description, [CanBeNullAttribute]IRowExporter exporter, TrackType trackType,
            ExportPreferences preferences, IRowExporterFactory rowExporterFactory, int expectedRowCount = -1,
            bool writeIdColumn = true, Stream outputStream = null)
        {
            var task = CreateWorkTaskInfo((t, status) => {
                t.MarkBusy();
                // Progress starts at 0 of 100 before any rows are read.
                if (status != null) status.Progress = new ProgressInfo(0, 100);
                var exportColumns = t.Preferences.ExportRequest.Columns;

                IEnumerable<ExportRow> rowSource;
                // ALL_ROWS streams every row from the exporter. Any other option rebuilds the
                // selected rows through ExportPreviewRowsManager, with the request's columns
                // passed twice. This test reads the preferences argument the lambda captured,
                // while the rows come from the task's cloned preferences.
                if (preferences.FileExportRows == ExportPreferences.ExportRowsOption.ALL_ROWS)
                {
                     rowSource = t.Exporter.GetRows(t.Preferences.ExportRequest, null);
                }
                else
                {
                    var previewRowsManager = new ExportPreviewRowsManager(
                        t.Preferences.SelectedExportRows,
                        exportColumns,
                        exportColumns,
                        1000,
                        t.Exporter.GetPrimaryKeyColumn(),
                        t.Exporter);
                    rowSource = previewRowsManager.CompletePreviewRows();
                }

                // Cancellation is checked once, after the row source is built and before the
                // target file is touched, so a cancelled export leaves an existing file unchanged.
                if (status != null && status.IsCancelled())
                {
                    t.Cancel();
                    return null;
                }

                // File.OpenWrite does not truncate an existing file, so without this delete a
                // shorter export would keep the old file's trailing bytes. A caller-supplied
                // stream is never deleted or replaced.
                if (outputStream == null && File.Exists(t.Preferences.ExportFileName)) File.Delete(t.Preferences.ExportFileName);

                var outStream = outputStream;
                // Only a stream opened here is disposed in finally; a caller's stream is flushed
                // but left open for the caller.
                bool shouldClose;
                if (outStream == null)
                {
                    outStream = File.OpenWrite (t.Preferences.ExportFileName);
                    shouldClose = true;
                }
                else
                {
                    shouldClose = false;
                }

                try
                {
                    // Rows pass through RowBuffer.DeduplicateRows on the export columns before
                    // writing, and the status is passed on so the writer gets it for progress and
                    // cancellation.
                    t.ExportWriter.WriteRows(outStream, 
                                             t.Preferences.SelectedExportFormatOptions,
                                             exportColumns, 
                                             RowBuffer.DeduplicateRows(rowSource, exportColumns), 
                                             expectedRowCount, 
                                             writeIdColumn, 
                                             status);

                    outStream.Flush();
                }
                finally
                {
                    if (shouldClose) outStream.Dispose();
                }

                // expectedRowCount is echoed back unchanged, -1 when the caller gave none.
                return new ExportData(t.TaskId, t.IsPreview)
                       { Complete = true,
                         ExpectedRowCount = expectedRowCount
                       };
            }, true);

            ICollection<ExportTask> tasksToCancel;
            ExportTask exportTask;
            lock (SyncRoot)
            {
                // The writer is looked up before anything is cancelled, so a format with no writer
                // throws ArgumentException and leaves existing tasks and the queue untouched.
                var exportWriter = ExportWriterFactory.GetExportWriter(preferences.SelectedExportFormatOptions);
                if (exportWriter == null) throw new ArgumentException("Could not find an IExportWriter for " + preferences.SelectedExportFormatOptions);

                // Removes from the list and the queue any non-preview task that writes the same
                // file name or has equal preferences, so the new export replaces it.
                tasksToCancel = CancelTasks(t =>
                        (Equals(t.Preferences.ExportFileName, preferences.ExportFileName)
                        || ExportPreferences.PreferencesEqual(t.Preferences, preferences))
                        && !t.IsPreview);

                // isPreview false marks this as a file export, which puts it in ExportToFileTasks
                // and, when it ends, in the finished history.
                exportTask = CreateExportTask(description, exporter, trackType, preferences, rowExporterFactory, false);
                exportTask.ExportWriter = exportWriter;
                exportTask.ExpectedRowCount = expectedRowCount;
                tasks.Add(exportTask);
            }

            Queue.EnqueueTask(task, exportTask, true, bucket : fileExportBucket);
            // The replaced tasks are cancelled and their views notified only after the lock is
            // released and the new task is enqueued, so a view may call back into this manager.
            foreach (var taskToCancel in tasksToCancel)
            {
                taskToCancel.Cancel();
                FireEvents (taskToCancel, new ExportData(taskToCancel.TaskId, taskToCancel.IsPreview)
                                          { Cancelled = true });
            }

            OnTasksChanged();

            return exportTask;
        }

        public ExportTask RetrieveStartAndEnd (TrackType trackType, [CanBeNullAttribute]IRowExporter exporter, ExportPreferences preferences,
            IRowExporterFactory rowExporterFactory)
        {
            var task = CreateWorkTaskInfo((t, status) => {
                t.MarkBusy();

                // The scan reads only the id column, plus the mapping column when the exporter has
                // one. The start and end ids are cleared, so it begins at the first row of the
                // data and not inside an earlier range.
                var idColumns = new List<IExportDataColumn> { RowExporter.ID_FIELD };
                var mappingColumn = t.Exporter.GetMappingColumn();

                if (mappingColumn != null) idColumns.Add(mappingColumn);

                var retrieveExportRequest = t.Preferences.ExportRequest.ReplaceColumns(idColumns);
                retrieveExportRequest.StartId = null;
                retrieveExportRequest.EndId = null;

                CompositeExportRowKey start = null;
                CompositeExportRowKey end = null;
                using (var enumerator = t.Exporter.GetRows(retrieveExportRequest, status)?.GetEnumerator())
                {
                    // A null row source gives a pair of null keys.
                    if (enumerator == null) return new ExportData(t.TaskId) { StartEndId = new Tuple<CompositeExportRowKey, CompositeExportRowKey>(null, null) };

                    ExportRow lastScanned = null;
                    var rowCount = 0;
                    if (enumerator.MoveNext ())
                    {
                        lastScanned = enumerator.Current;

                        // Column 0 is ID_FIELD, because idColumns lists it first.
                        start = (CompositeExportRowKey) lastScanned.ColumnValues[0];
                        rowCount++;
                    }

                    // MoveNext runs before the count test. With ExportRowCount 3 and rows a, b, c,
                    // d: a becomes start (count 1), then b and c are taken (count 3), d is
                    // advanced past and the test fails, so end is c. With a count of 0 or less,
                    // start and end are both the first row.
                    while (enumerator.MoveNext () && rowCount < t.Preferences.ExportRowCount)
                    {
                        lastScanned = enumerator.Current;
                        rowCount++;
                    }

                    // end stays null only when the source had no rows; a single row makes start
                    // and end the same key.
                    if (lastScanned != null) end = (CompositeExportRowKey) lastScanned.ColumnValues[0];
                }

                return new ExportData(t.TaskId, t.IsPreview)
                       { StartEndId = new Tuple<CompositeExportRowKey, CompositeExportRowKey>(start, end) };
            }, false);

            ExportTask retrieveIdTask;
            lock (this.SyncRoot) 
            {
                // The default isPreview of true applies, so this lookup task never appears among
                // the file exports.
                retrieveIdTask = CreateExportTask("Retrieve Start and End Id", exporter, trackType, preferences, rowExporterFactory,
                                                  status : ExportTaskStatus.PENDING);
                retrieveIdTask.ExpectedRowCount = preferences.ExportRowCount;

                tasks.Add(retrieveIdTask);
            }
            Queue.EnqueueTask(task, retrieveIdTask);
            OnTasksChanged();
            
            return retrieveIdTask;
        }
        
        
        public virtual ExportTask PreviewRows (string description, [CanBeNullAttribute]IRowExporter exporter, TrackType trackType,
            ExportPreferences preferences, IRowExporterFactory rowExporterFactory, 
            IRowBuffer rowBuffer)
        {
            var task = CreateWorkTaskInfo((t, status) => {
                t.MarkBusy();
                if (status != null) status.Progress = new ProgressInfo(0, 100);
                var loadedColumns = t.Preferences.ExportRequest.Columns;
                var rows = t.Exporter.GetRows(t.Preferences.ExportRequest, status);

                if (status != null && status.IsCancelled()) return new ExportData(t.TaskId) { Cancelled = true };
                // The input context wraps raw rows in the loaded-column layout; the output context
                // is taken from rowBuffer after its first merge and wraps the buffer's filtered
                // rows.
                var inputExportContext = new ExportContext(loadedColumns);
                ExportContext outputExportContext = null;

                if (ProgressThrottleMillis > 0)
                {
                    var buffer = new List<ExportRow> ();
                    var throttleWatch = new Stopwatch();
                    throttleWatch.Start();
                    foreach (var row in rows)
                    {
                        buffer.Add (row);

                        // Elapsed time is checked only when a row arrives, so a slow source can
                        // hold its rows in the buffer past the throttle interval.
                        if (throttleWatch.ElapsedMilliseconds >= ProgressThrottleMillis)
                        {
                            if (status != null && status.IsCancelled()) return new ExportData(t.TaskId){ Cancelled = true };
                            rowBuffer.Merge(loadedColumns, buffer);

                            if (outputExportContext == null)
                                outputExportContext = rowBuffer.ExportContext;

                            var filteredRows = rowBuffer.GetFilteredUniqueRows().ToList();

                            IIndexedRow outOfBoundRow = null;
                            // Only when the filtered unique rows number exactly ExportRowCount is
                            // the last of them taken as the boundary row.
                            if (filteredRows.Count == t.Preferences.ExportRowCount)
                                outOfBoundRow = outputExportContext.WrapRow(filteredRows[filteredRows.Count - 1]);

                            if (outOfBoundRow != null)
                            {
                                var lastBufferedInputRow = inputExportContext.WrapRow(buffer[buffer.Count - 1]);

                                var outOfBoundRowId = (CompositeExportRowKey)outOfBoundRow[RowExporter.ID_FIELD];
                                var lastBufferedInputRowId = (CompositeExportRowKey)lastBufferedInputRow[RowExporter.ID_FIELD];

                                // Reading stops once the boundary row's id is at or below the
                                // newest input row's id. For example, a boundary id of 7 and an
                                // input id of 9 stop the loop, while an input id of 5 goes on. The
                                // break skips this batch's progress report.
                                if (outOfBoundRowId.CompareTo(lastBufferedInputRowId) <= 0) break;
                            }

                            // The batch size is reported as the progress count, and the whole
                            // buffer content (GetAllRows) is sent as LoadedRows.
                            ReportIncrementalRowProgress(t.TaskId, status, loadedColumns, buffer.Count, t.Preferences.ExportRowCount, rowBuffer.GetAllRows(loadedColumns).ToList(), t.IsPreview);
                            buffer.Clear();
                            // The buffer is emptied and the clock restarted, so the next batch is
                            // timed from this report.
                            throttleWatch.Restart();
                        }
                    }

                    // Rows still in the buffer when the loop exits are merged and reported once
                    // more, after a last cancellation check.
                    if (buffer.Count > 0)
                    {
                        if (status != null && status.IsCancelled()) return new ExportData(t.TaskId) { Cancelled = true };
                        rowBuffer.Merge(loadedColumns, buffer);
                        ReportIncrementalRowProgress(t.TaskId, status, loadedColumns, buffer.Count, t.Preferences.ExportRowCount, rowBuffer.GetAllRows(loadedColumns).ToList(), t.IsPreview);
                    }
                }
                else
                {
                    // Without throttling, each row is checked for cancellation, merged and
                    // reported on its own.
                    foreach (var row in rows)
                    {
                        IIndexedRow outOfBoundRow = null;
                        if (status != null && status.IsCancelled()) return new ExportData(t.TaskId) { Cancelled = true };
                        rowBuffer.Merge(loadedColumns, new[] { row });
                        if (outputExportContext == null) outputExportContext = rowBuffer.ExportContext;

                        var filteredRows = rowBuffer.GetFilteredUniqueRows().ToList();

                        if (filteredRows.Count == t.Preferences.ExportRowCount)
                            outOfBoundRow = outputExportContext.WrapRow (filteredRows [filteredRows.Count - 1]);

                        if (outOfBoundRow != null)
                        {
                            var lastBufferedInputRow = inputExportContext.WrapRow (row);
                            var outOfBoundRowId = (CompositeExportRowKey)outOfBoundRow[RowExporter.ID_FIELD];
                            var lastBufferedInputRowId = (CompositeExportRowKey)lastBufferedInputRow[RowExporter.ID_FIELD];

                            if (outOfBoundRowId.CompareTo(lastBufferedInputRowId) <= 0) break;
                        }

                        ReportIncrementalRowProgress(t.TaskId, status, loadedColumns, 1, t.Preferences.ExportRowCount, rowBuffer.GetAllRows(loadedColumns).ToList(), t.IsPreview);
                    }
                }

                // The final result carries only the columns and Complete; rows reach views through
                // the progress reports.
                return new ExportData(t.TaskId, t.IsPreview)
                       { LoadedColumns = t.Preferences.ExportRequest.Columns,
                         Progress = null,
                         Cancelled = false,
                         Complete = true
                       };
            }, false);

            ExportTask exportTask;
            lock (SyncRoot) 
            {
                exportTask = CreateExportTask(description, exporter, trackType, preferences, rowExporterFactory, true);
                exportTask.ExpectedRowCount = preferences.ExportRowCount;
                
                tasks.Add(exportTask);
            }

            Queue.EnqueueTask(task, exportTask);
            OnTasksChanged();
            
            return exportTask;
        }

        /// <summary>
        /// The ExportData is stored in UserObject because task_Progress forwards the ExportData it
        /// finds there to the views, instead of a bare progress value.
        /// </summary>
        private void ReportIncrementalRowProgress(
            NumId taskId,
            ITaskStatus status,
            IList<IExportDataColumn> loadedColumns,
            int rowCount,
            int expectedRowCount,
            IList<ExportRow> newRows,
            bool isPreview)
        {
            // rowCount is the size of this batch, not a running total; a batch of 40 with
            // ExportRowCount 100 gives progress 40 of 100.
            var progress = new ProgressInfo(rowCount, expectedRowCount);
            progress.UserObject = new ExportData (taskId, isPreview) 
                                  { Progress = progress, 
                                    Complete = false, 
                                    Cancelled = false, 
                                    LoadedColumns = loadedColumns, 
                                    LoadedRows = newRows
                                  };

            status.Progress = progress;
        }

        /// <summary>
        /// Post-increment: the first id issued is 1. There is no lock here; callers already hold
        /// SyncRoot.
        /// </summary>
        private NumId GenerateTaskId()
        {
            return new NumId (nextTaskId++);
        }
        
        private ExportTask CreateExportTask (
            string description,
            [CanBeNullAttribute]IRowExporter exporter,
            TrackType trackType,
            ExportPreferences preferences,
            IRowExporterFactory rowExporterFactory,
            bool isPreview = true,
            ExportTaskStatus status = ExportTaskStatus.PENDING)
        {
            // The task holds the result of preferences.Clone() rather than the caller's object.
            // ResolveExporter may throw before the task exists, and then no id is issued.
            return new ExportTask(GenerateTaskId(), description,
                                  ResolveExporter(exporter, trackType, rowExporterFactory),
                                  (ExportPreferences) preferences.Clone(),
                                  status,
                                  isPreview,
                                  this); 
        }

        private IWorkTaskInfo CreateWorkTaskInfo(Func<ExportTask, ITaskStatus, ExportData> workHandler, bool isUnique)
        {
            // Wires the handler to this manager's four callbacks on QualaraTaskQueue.SyncContext;
            // isUnique is true only for ExportToFile.
            return new WorkTaskInfo<ExportTask, ExportData> (workHandler,
                                                        task_Progress,
                                                        task_Complete,
                                                        task_Error,
                                                        QualaraTaskQueue.SyncContext,
                                                        isUnique, task_Cancelled);
        }

        public event EventHandler<EventArgs> TasksChanged;
        public event EventHandler<ExportTaskEventArgs> TaskFinished;

        /// <summary>
        /// Progress 1 of 1 marks the task as done for views. This callback does not change the
        /// status, and RemoveTask skips a task still BUSY or PENDING.
        /// </summary>
        private void task_Cancelled (ExportTask task)
        {
            lock (this.SyncRoot) 
            {
                task.Progress = new ProgressInfo(1, 1);
            }

            RemoveTask(task);
            FireEvents (task, new ExportData(task.TaskId){ Cancelled = true });
            OnTaskFinished(task);
        }

        /// <summary>
        /// Views receive both Error and Cancelled true for a failed task.
        /// </summary>
        private void task_Error (ExportTask task, Exception error)
        {
            lock (this.SyncRoot) 
            {
                task.SetError(error);
                task.Progress = new ProgressInfo(1, 1);
            }
            RemoveTask(task);
            FireEvents (task, new ExportData(task.TaskId)
                              { Error = error,
                                Cancelled = true
                              });
            OnTaskFinished(task);
        }

        /// <summary>
        /// task.Complete() runs before RemoveTask, which only drops the task if it is no longer
        /// BUSY or PENDING; views then receive the handler's own ExportData.
        /// </summary>
        private void task_Complete (ExportTask task, ExportData data)
        {
            lock (this.SyncRoot) 
            {
                task.Complete();
                task.Progress = new ProgressInfo(1, 1);
            }
            RemoveTask(task);
            FireEvents (task, data);
            OnTaskFinished(task);
        }

        /// <summary>
        /// Preview tasks end silently; TaskFinished is raised outside the lock with the live task,
        /// not a clone.
        /// </summary>
        private void OnTaskFinished (ExportTask task)
        {
            if (task.IsPreview) return;
            lock (this.SyncRoot) 
            {
                this.finishedExportToFileTasks.Add(task);
            }

            this.TaskFinished?.Invoke(this, new ExportTaskEventArgs(task));
        }

        /// <summary>
        /// The progress is stored under the lock before TasksChanged is raised, so handlers reading
        /// Tasks see the new value.
        /// </summary>
        private void task_Progress (ExportTask task, ProgressInfo progress)
        {
            lock (this.SyncRoot) 
            {
                task.Progress = progress;
            }
            OnTasksChanged();

            // Progress from ReportIncrementalRowProgress carries its ExportData in UserObject; any
            // other progress is wrapped in a new ExportData.
            var data = progress.UserObject as ExportData ?? new ExportData(task.TaskId, task.IsPreview) 
                                                             { Progress = progress };
            FireEvents (task, data);
        }
        
        private void FireEvents (ExportTask task, ExportData data)
        {
            ICollection<IExportView> views;
            lock (this.SyncRoot) 
            {
                // The views are copied under the lock; their models are read and Update is called
                // outside it, so a view can call back into this manager (a view reads its model
                // under its own lock, which it may hold while it cancels a task here).
                views = this.views.ToList();
            }

            // Only views whose model preferences equal the task's receive the update.
            foreach (var view in views.Where (v => ExportPreferences.PreferencesEqual (v.Model.Preferences, task.Preferences))) view.Update (data);
        }

        /// <summary>
        /// An explicit exporter wins. With no factory the result is null. A factory that returns
        /// null throws ArgumentException, which is raised inside CreateExportTask before the task
        /// is added.
        /// </summary>
        private IRowExporter ResolveExporter (IRowExporter exporter, TrackType trackType, IRowExporterFactory rowExporterFactory)
        {
            if (exporter != null) return exporter;
            if (rowExporterFactory == null) return null;
            exporter = rowExporterFactory.GetExporter(trackType);
            if (exporter == null)
                throw new ArgumentException ($"No exporter found for track type {trackType}");
            return exporter;
        }
        
        
        /// <summary>
        /// Cancels tasks based on a predicate
        /// </summary>
        /// <param name="predicate">If this evaluates to true the task will be cancelled</param>
        /// <returns>Returns a collection of all tasks that were cancelled</returns>
        private ICollection<ExportTask> CancelTasks (Func<ExportTask, bool> predicate)
        {
            // Callers must hold SyncRoot. Matches are only removed from the list and the queue,
            // without calling Cancel or firing events, and are returned so the caller can do that
            // outside the lock.
            var cancelledTasks = new List<ExportTask>();
            // Walking backwards keeps RemoveAt from shifting entries not yet visited.
            for (var i = tasks.Count - 1; i >= 0; i--)
            {
                var task = tasks[i];
                if (!predicate (task)) continue;
                tasks.RemoveAt(i);
                cancelledTasks.Add(task);
                Queue.CancelByArgs<ExportTask>(t => Equals(task, t));
            }
            return cancelledTasks;
        }

        /// <summary>
        /// Adds without taking SyncRoot and raises TasksChanged.
        /// </summary>
        private void AddTask (ExportTask task)
        {
            tasks.Add(task);
            OnTasksChanged();
        }

        private void OnTasksChanged ()
        {
            // Raised synchronously on whichever thread changed the tasks.
            TasksChanged?.Invoke(this, EventArgs.Empty);
        }

        public void CancelTask (ExportPreferences preferences, bool isPreview)
        {
            lock (SyncRoot) 
            {
                // Backwards, because each match can be removed from tasks during CancelTask; the
                // nested locks work because C# lock is reentrant on one thread.
                for (var i = tasks.Count - 1; i >= 0; i--)
                {
                    if (ExportPreferences.PreferencesEqual(tasks[i].Preferences, preferences)
                        && tasks[i].IsPreview == isPreview)
                        this.CancelTask (tasks[i]);
                }
            }
        }

        /// <summary>
        /// Attempts to cancel a task.
        /// <remarks>Cancel refers to cancelling execution of a running task BEFORE it completes and not destroying
        /// a task that is finished.</remarks>
        /// </summary>
        /// <param name="exportTask">Task to cancel.</param>
        /// <returns>True if the task was attempted cancelled, else false.</returns>
        public bool CancelTask(ExportTask exportTask)
        {
            ExportTask task;

            lock (SyncRoot) 
            {
                // IndexOf uses Equals, and the match found is the stored entry that gets
                // cancelled.
                var idx = tasks.IndexOf(exportTask);
                if (idx == -1) return false;

                task = tasks[idx];
            }

            // Returns true whenever the task was in the list, whether or not the queue still held
            // it.
            CancelExportTask(task);
            return true;
        }

        /// <summary>
        /// Remove a task only if it is not busy.  This will not remove a task if it is busy or pending.
        /// </summary>
        /// <param name="exportTask">Task to remove.</param>
        private void RemoveTask (ExportTask exportTask)
        {
            lock (SyncRoot) 
            {
                var idx = tasks.IndexOf(exportTask);
                if (idx == -1) return;
                
                var task = tasks[idx];
                // Tasks still BUSY or PENDING stay in the list; removal here happens only for
                // tasks in another state.
                if (task.Status == ExportTaskStatus.BUSY || task.Status == ExportTaskStatus.PENDING) return;
                if (!tasks.Remove(task)) return;
            }
            // TasksChanged is raised only when an entry was actually removed.
            OnTasksChanged();
        }
        
        /// <summary>
        /// Dequeues a task, marks it as cancelled, and removes it.
        /// </summary>
        /// <param name="task">Task to cancel</param>
        private void CancelExportTask(ExportTask task)
        {
            lock (SyncRoot) 
            {
                // Removes queued work whose argument equals this task, then marks it cancelled;
                // removal and view notification follow outside this lock.
                this.Queue.CancelByArgs<ExportTask>(t => t.Equals(task));
                task.MarkCancelled();
            }
            RemoveTask (task);
            FireEvents (task, new ExportData(task.TaskId, task.IsPreview){ Cancelled = true });
        }

        /// <summary>
        /// Destroy all tasks - use with caution.
        /// </summary>
        public void Dispose ()
        {
            // Walks from the end, since CancelExportTask may remove the entry at i.
            for (var i = tasks.Count - 1; i >= 0; i--)
                CancelExportTask (tasks[i]);
        }

#endregion
    }

    /// <summary>
    /// Carries the live ExportTask to TaskFinished handlers.
    /// </summary>
    public class ExportTaskEventArgs : EventArgs
    {
        public ExportTask Task { get; }

        public ExportTaskEventArgs(ExportTask task)
        {
            Task = task;
        }
    }
}
