/*
 * Tracks one export job: its id, description, exporter, preferences, preview flag, status and
 * latest progress. Status and progress are read and written under a private lock so callers on
 * different threads see consistent values. MarkBusy moves a task from PENDING to BUSY and Complete
 * moves it to COMPLETE, while MarkCancelled and SetError overwrite any status. Cancellation is
 * requested through the owning ExportManager, and CanContinue lets the exporting loop record
 * progress and stop once cancelled. Tasks compare and hash by TaskId alone.
 */
using Qualara.Db;
using Qualara.Threading;
using System;
using System.Runtime.CompilerServices;
using NorveRel.ExportEngine.IO;

namespace NorveRel.Export
{

    public class ExportTask: IExportTask, ICancellableTask, IProgress<ProgressInfo>, ICloneable
    {
        public NumId TaskId { get; }
        public ExportTaskStatus Status
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                lock (SyncRoot)
                {
                    return _status;
                }
            }
        }
        public string Description { get; }
        public readonly IRowExporter Exporter;
        public bool IsPreview { get; }
        public ExportPreferences Preferences { get; }
        public ProgressInfo Progress
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                lock (SyncRoot)
                {
                    return _progress;
                }
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                lock (SyncRoot)
                {
                    _progress = value;
                }
            }
        }
        public Exception Error { get; set; }
        public IExportWriter ExportWriter { get; internal set; }
        public int ExpectedRowCount { get; internal set; }


        private readonly object SyncRoot = new object();
        private ExportTaskStatus _status;
        private ProgressInfo _progress;

        private readonly ExportManager exportManager;

        public ExportTask(NumId taskId, string description, IRowExporter exporter, ExportPreferences preferences, ExportTaskStatus status, bool isPreview, ExportManager exportManager)
            :this(exportManager)
        {
            Description = description;
            TaskId = taskId;
            Exporter = exporter;
            Preferences = preferences;
            _status = status;
            IsPreview = isPreview;
        }

        /// <summary>
        /// Leaves id, description, exporter, preferences and status at their defaults.
        /// </summary>
        protected ExportTask(ExportManager exportManager) {
            this.exportManager = exportManager;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Cancel() {
            // Returns the manager's result; any status change comes from the manager, not from
            // this method.
            return exportManager.CancelTask(this);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void MarkCancelled() {
            lock (SyncRoot) {
                _status = ExportTaskStatus.CANCELLED;
            }
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Complete()
        {
            lock (SyncRoot) {
                // A cancelled, errored or already complete task keeps its status and returns
                // false. Completing also clears progress, so Progress reads null afterwards.
                if (_status != ExportTaskStatus.BUSY && _status != ExportTaskStatus.PENDING) {
                    return false;
                }
                _status = ExportTaskStatus.COMPLETE;
                _progress = null;
                return true;
            }

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsComplete()
        {
            lock (SyncRoot) {
                return _status == ExportTaskStatus.COMPLETE;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void MarkBusy()
        {
            lock (SyncRoot) {
                // Any status other than PENDING is left alone, so a task cancelled before it
                // starts stays cancelled.
                if (_status != ExportTaskStatus.PENDING)
                {
                    return;
                }
                _status = ExportTaskStatus.BUSY;
            }
        }

        public void SetError(Exception error)
        {
            lock (SyncRoot) {
                // Overwrites any status, including COMPLETE or CANCELLED, and stores the exception
                // under the same lock so Status and Error change together.
                _status = ExportTaskStatus.ERROR;
                Error = error;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsCancelled() {
            return Status == ExportTaskStatus.CANCELLED;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Report(ProgressInfo value) {
            Progress = value;
        }

        public bool CanContinue(ProgressInfo progress) {
            lock (SyncRoot) {
                // Status takes the same lock again; Monitor locks are re-entrant on one thread, so
                // this does not deadlock. A null progress keeps the last recorded value.
                if (Status == ExportTaskStatus.CANCELLED) {
                    return false;
                }
                if (progress != null) {
                    _progress = progress;
                }
                return true;
            }
        }

        public object Clone()
        {
            // Shallow copy: the clone shares the lock object, exporter and manager with the
            // original, so holding the lock on one blocks the other.
            return (ExportTask) MemberwiseClone();
        }

        #region Equality Stuff
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(object obj) {
            if (obj == null) return false;
            if (obj == this) return true;
            return obj is ExportTask && Equals((ExportTask)obj);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(ExportTask other) {
            if (other == null) return false;
            if (other == this) return true;
            // Only TaskId counts, so a clone equals its original even after their statuses
            // diverge.
            return TaskId == other.TaskId;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode() {
            return TaskId.GetHashCode();
        }
        #endregion

    }
    
}
