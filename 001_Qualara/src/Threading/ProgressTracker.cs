/*
 * Aggregates the progress of keyed tasks into one running total and raises throttled
 * ProgressChanged and Complete events, passed through an optional ISynchronizeInvoke. Tasks enter
 * through RegisterTask, either directly or wrapped around a BackgroundWorker or Task, update their
 * share through ReportProgress, and leave through RemoveTask or RemoveTasks. Each of these keeps
 * totalProgress equal to the sum of every registered item's progress and maximum. Every change
 * builds its snapshot under the write lock and raises events only after the lock is released. A
 * key that is removed before it was registered is remembered, so its later registration is
 * refused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Qualara.Threading
{
    public class ProgressTracker : IDisposable
    {
        public event EventHandler<ProgressInfoEventArgs> ProgressChanged;
        public event EventHandler Complete; 

        /// <summary>
        /// default minimum gap between two intermediate progress notifications
        /// </summary>
        public const long DEFAULT_INTERVAL_MILLIS = 50;

        private readonly IDictionary<object, ProgressItemNode> progressMap;
        /// <summary>
        /// the map gives lookup by key; the list keeps registration order so the newest remaining
        /// task supplies the label in GetCurrentProgress
        /// </summary>
        private readonly LinkedList<ProgressItemNode> progressList;

        /// <summary>
        /// sum of Progress and Maximum over every registered item; starts at 0/0
        /// </summary>
        private ProgressInfo totalProgress;

        private ProgressInfo lastProgress;

        /// <summary>
        /// keys passed to RemoveTasks that were not registered; RegisterTask consumes the mark and
        /// refuses that key once
        /// </summary>
        private readonly HashSet<object> removedTaskKeys;

        /// <summary>
        /// measures the time since the last notification that was actually raised
        /// </summary>
        private readonly Stopwatch watch;

        private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        public long ProgressIntervalMillis { get; set; }

        public ISynchronizeInvoke SyncContext { get; set; }

        public ProgressTracker(ISynchronizeInvoke syncContext = null, long progressIntervalMillis = DEFAULT_INTERVAL_MILLIS)
        {
            ProgressIntervalMillis = progressIntervalMillis;
            watch = new Stopwatch();
            watch.Start();

            progressMap = new Dictionary<object, ProgressItemNode>();
            progressList = new LinkedList<ProgressItemNode>();

            SyncContext = syncContext;
            lastProgress = null;
            totalProgress = new ProgressInfo(0,0);

            removedTaskKeys = new HashSet<object>();
        }

        /// <summary>
        /// registers the worker as a 100-step task because ProgressChangedEventArgs carries a
        /// percentage; the worker must not be running yet. Handlers are attached only when
        /// registration succeeded, and RunWorkerCompleted removes the task whether the work
        /// finished, failed or was cancelled
        /// </summary>
        public ProgressItem RegisterBackgroundWorker(object key, string label, BackgroundWorker worker)
        {
            if (worker.IsBusy)
            {
                throw new ArgumentException("Worker is already running", nameof(worker));
            }

            var pi = RegisterTask(key, label, 100);

            if (pi != null)
            {
                worker.ProgressChanged += (s, e) =>
                {
                    ReportProgress(key, new ProgressInfo(e.ProgressPercentage, 100));
                };

                worker.RunWorkerCompleted += (s, e) =>
                {
                    RemoveTask(key);
                };
            }

            return pi;
        }

        public ProgressItem RegisterTask(object key, string label, Task task, UiTaskExecutor progressHandler)
        {
            var pi = RegisterTask(key, label, 100);

            if (pi != null)
            {
                // the continuation runs on the handler's scheduler whatever the task's outcome and
                // removes the entry, which may raise Complete
                task.ContinueWith((t)=> RemoveTask(key), 
                    CancellationToken.None, TaskContinuationOptions.None, progressHandler.TaskScheduler);
            }

            return pi;
        }

        /// <summary>
        /// returns the live node, so later ReportProgress calls change its Progress, or null when
        /// the key is already registered or was marked by an earlier RemoveTasks
        /// </summary>
        public ProgressItem RegisterTask(object key, string label, int maxProgress = 100)
        {
            ProgressItemNode itemNode;

            ProgressInfo newProgress = null;

            using (rwLock.AcquireWrite("ProgressTracker.RegisterTask"))
            {
                if (removedTaskKeys.Contains(key))
                {
                    removedTaskKeys.Remove(key);
                    return null;
                }

                if (!progressMap.TryGetValue(key, out itemNode))
                {
                    itemNode = new ProgressItemNode(key, label, new ProgressInfo(0, maxProgress));
                    progressMap[key] = itemNode;
                    itemNode.Node = progressList.AddLast(itemNode);
                    // only the maximum grows, so a new task lowers the overall fraction: 50/100
                    // plus a 100-step task becomes 50/200
                    totalProgress = new ProgressInfo(
                        totalProgress.Progress, totalProgress.Maximum + maxProgress);

                    newProgress = new ProgressInfo(
                        totalProgress.Progress,
                        totalProgress.Maximum)
                    {
                        UserObject = label
                    };
                }
                else
                {
                    itemNode = null;
                }
            }

            // raised outside the lock; newProgress stays null for a refused key, which
            // OnProgressChanged ignores
            OnProgressChanged(newProgress);

            return itemNode;
        }

        /// <summary>
        /// replaces the item's contribution instead of adding to it; unknown keys are ignored and
        /// raise nothing
        /// </summary>
        public void ReportProgress(object key, ProgressInfo progress)
        {
            ProgressInfo newProgress = null;

            using (rwLock.AcquireWrite("ProgressTracker.RegisterTask"))
            {
                ProgressItemNode itemNode;
                if (progressMap.TryGetValue(key, out itemNode))
                {
                    // example: a total of 150/300 with this item at 50/100 leaves the others at
                    // 100/200; reporting 80/100 makes the total 180/300
                    var otherProgress = totalProgress.Progress - itemNode.Progress.Progress;
                    var otherMaximum = totalProgress.Maximum - itemNode.Progress.Maximum;

                    itemNode.Progress = progress;
                    totalProgress = new ProgressInfo(
                        otherProgress + progress.Progress,
                        otherMaximum + progress.Maximum);

                    newProgress = new ProgressInfo(
                        totalProgress.Progress,
                        totalProgress.Maximum)
                    {
                        UserObject = itemNode.Label
                    };
                }
            }

            OnProgressChanged(newProgress);
        }

        public bool RemoveTask(object key)
        {
            return RemoveTasks(new[] {key});
        }

        /// <summary>
        /// removes each known key and subtracts its share, and marks unknown keys in
        /// removedTaskKeys. Only the snapshot after the last removal is reported, and Complete is
        /// raised once when the map ends up empty. Returns whether any key was removed
        /// </summary>
        public bool RemoveTasks<T>(IEnumerable<T> keys)
        {
            ProgressInfo newProgress = null;

            var complete = false;
            var taskRemoved = false;

            using (rwLock.AcquireWrite("ProgressTracker.RegisterTask"))
            {
                foreach (var key in keys)
                {
                    ProgressItemNode itemNode;

                    if (progressMap.TryGetValue(key, out itemNode))
                    {
                        progressMap.Remove(key);
                        progressList.Remove(itemNode.Node);
                        taskRemoved = true;

                        totalProgress = new ProgressInfo(
                            totalProgress.Progress - itemNode.Progress.Progress,
                            totalProgress.Maximum - itemNode.Progress.Maximum);
                                                
                        // labelled with the newest remaining task, or empty when none remain
                        newProgress = GetCurrentProgress();

                        if (progressMap.Count == 0)
                        {
                            complete = true;
                        }
                    }
                    else
                    {
                        removedTaskKeys.Add(key);
                    }
                }
            }

            OnProgressChanged(newProgress);

            if (complete)
            {
                OnComplete();
            }

            return taskRemoved;
        }

        /// <summary>
        /// keys of a type other than T are skipped by OfType; the upgradeable read keeps writers
        /// out between matching and removing, and the inner RemoveTasks upgrades to the write lock
        /// </summary>
        public bool RemoveTasks<T>(Func<T, bool> predicate)
        {
            using (rwLock.AcquireUpgradeableRead("ProgressTracker.RemoveTasks"))
            {
                var removeKeys = progressMap.Keys
                    .OfType<T>()
                    .Where(predicate)
                    .ToList();

                if (removeKeys.Count > 0)
                {
                    return RemoveTasks(removeKeys);
                }

                return false;
            }
        }

        /// <summary>
        /// the caller must hold the lock; returns a new object so callers cannot change
        /// totalProgress
        /// </summary>
        private ProgressInfo GetCurrentProgress()
        {
            var currentTask = progressList.Count > 0 ? progressList.Last.Value.Label : "";
            return new ProgressInfo(totalProgress.Progress, totalProgress.Maximum)
            {
                UserObject = currentTask
            };
        }

        public ProgressInfo GetTotalProgress()
        {
            using (rwLock.AcquireRead("ProgressTracker.GetTotalProgress"))
            {
                return GetCurrentProgress();
            }
        }

        /// <summary>
        /// only stops the stopwatch; subscribers and registered tasks stay
        /// </summary>
        public void Dispose()
        {
            watch.Stop();
        }

        /// <summary>
        /// ignores null and does nothing at all when ProgressChanged has no subscribers, so
        /// Complete is not raised from here in that case
        /// </summary>
        protected virtual void OnProgressChanged(ProgressInfo progress)
        {
            if (progress == null) return;

            if (ProgressChanged != null)
            {
                // a zero maximum, with no tasks or only zero-sized ones, is shown as progress/1,
                // so 0/0 becomes 0/1
                if (progress.Maximum <= 0) progress = new ProgressInfo(progress.Progress, 1);

                var report = false;
                var complete = false;
                using (rwLock.AcquireRead("ProgressTracker.OnProgressChanged"))
                {
                    // Counts as complete at or past the maximum. RemoveTasks raises Complete when no tasks remain.
                    complete = progress.Progress >= progress.Maximum;
                    // intermediate reports that arrive within ProgressIntervalMillis of the last
                    // raised one are dropped, not queued; final and single-step reports always
                    // pass
                    report = complete || progress.Maximum == 1
                             || watch.ElapsedMilliseconds > ProgressIntervalMillis;
                }

                if (report)
                {
                    // Update time only if notification is true
                    // This is to even out the frequency of updating progress
                    // If the user changes this value, then progress notification frequency changes accordingly.
                    watch.Reset();
                    watch.Start();
                    DoOnProgressChanged(progress);
                }

                if (complete)
                {
                    OnComplete();
                }
            }
        }


        private void DoOnProgressChanged(ProgressInfo progress)
        {
            var handler = ProgressChanged;
            if (handler != null)
            {
                var args = new ProgressInfoEventArgs(progress);
                // when the sync context needs it, the handler runs asynchronously through
                // BeginInvoke; otherwise it runs synchronously on the reporting thread
                if (SyncContext != null && SyncContext.InvokeRequired)
                    SyncContext.BeginInvoke(new ThreadStart(() => handler(this, args)), new object[0]);
                else
                    handler(this, args);
            }
        }

        protected virtual void OnComplete()
        {
            var handler = Complete;
            if (handler != null)
            {
                if (SyncContext != null && SyncContext.InvokeRequired)
                    SyncContext.BeginInvoke(new ThreadStart(() => handler(this, EventArgs.Empty)), new object[0]);
                else
                    handler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// public view of a tracked task; the setters are internal so only the tracker changes it
    /// </summary>
    public class ProgressItem
    {
        public object Key { get; internal set; }
        public string Label { get; internal set; }
        public ProgressInfo Progress { get; internal set; }

        internal ProgressItem(object key, string label, ProgressInfo progress)
        {
            Key = key;
            Label = label;
            Progress = progress;
        }
    }

    internal class ProgressItemNode : ProgressItem
    {
        /// <summary>
        /// the item's own list node, so removal from progressList needs no search
        /// </summary>
        internal LinkedListNode<ProgressItemNode> Node;

        public ProgressItemNode(object key, string label, ProgressInfo progress) 
            : base(key, label, progress)
        {
        }

        /// <summary>
        /// a detached ProgressItem with the current values, not linked to the list
        /// </summary>
        public ProgressItem GetCopy()
        {
            return new ProgressItem(Key, Label, Progress);
        }
    }
}
