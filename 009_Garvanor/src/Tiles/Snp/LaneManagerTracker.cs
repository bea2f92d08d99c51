/*
 * Tracks how many lane bitmaps have been painted, per view, tag and lane, and raises a throttled
 * ProgressChanged event with the summed progress and maximum. Add registers lanes, BitmapPainted
 * advances them, InvalidateBitmap resets them, and the Remove overloads, Clear and Dispose drop
 * them. Every mutator changes the shared dictionary under one ReaderWriterLockSlim and calls
 * ReportProgress only after releasing it. ReportProgress posts totals at once and arms a one-shot
 * timer; while it is armed, further changes are not posted until the timer callback posts the
 * current totals, and nothing is posted while SyncContext is null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Qualara.Db;
using Qualara.Threading;

using ThreadingExt = Qualara.Threading.ThreadingExtensions;

namespace Garvanor.Tiles.Snp {
    internal class LaneProgressTracker : IDisposable {
        public static readonly NumId ASSOCIATION_ID = new NumId(long.MinValue);
        public static readonly object SNP_TAG = "S";
        public static readonly object COVERAGE_TAG = "C";
        public static readonly object ASSOCIATION_TAG = "A";

        /// <summary>
        /// Raised through SyncContext.BeginInvoke, so handlers run on whatever thread that context
        /// marshals to.
        /// </summary>
        public event EventHandler<ProgressInfoEventArgs> ProgressChanged;

        /// <summary>
        /// Default throttle window in milliseconds between an immediate report and the timer's
        /// follow-up report.
        /// </summary>
        public const int DEFAULT_DELAY_MILLIS = 50;

        /// <summary>
        /// Keyed by view, tag and lane; each value counts painted bitmaps against a maximum, and
        /// all access goes through rwLock.
        /// </summary>
        readonly IDictionary<LaneManagerKey, ProgressInfo> progress;
        readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();

        /// <summary>
        /// True from an immediate report until the timer callback, Clear or Dispose resets it;
        /// while true, ReportProgress posts nothing.
        /// </summary>
        bool timerRunning;

        /// <summary>
        /// Null after Dispose, which turns ReportProgress and the timer callback into no-ops.
        /// </summary>
        Timer progressTimer;

        /// <summary>
        /// Read without the lock; while null, DoReportProgress skips every report.
        /// </summary>
        ISynchronizeInvoke syncContext;
        int delayMillis;

        public ISynchronizeInvoke SyncContext {
            get => syncContext;
            set => syncContext = value;
        }

        /// <summary>
        /// A new value applies from the next time ReportProgress arms the timer, not to a timer
        /// already running.
        /// </summary>
        public int DelayMillis {
            get {
                using (ThreadingExt.AcquireRead(rwLock, "LaneProgressTracker.DelayMillis")) {
                    return delayMillis;
                }
            }
            set {
                using (ThreadingExt.AcquireWrite(rwLock, "LaneProgressTracker.DelayMillis")) {
                    delayMillis = value;
                }
            }
        }

        public LaneProgressTracker() {
            timerRunning = false;
            delayMillis = DEFAULT_DELAY_MILLIS;

            progress = new Dictionary<LaneManagerKey, ProgressInfo>();
            // Created disarmed; ReportProgress arms it as a one-shot with no repeat period.
            progressTimer = new Timer(timerCallback, null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Add(ISnpChromView view,
                        ILaneManager manager,
                        object tag,
                        params NumId[] laneIds) {

            if (manager == null)
                return;

            // Only lanes whose bitmap stack holds exactly one bitmap are tracked, each starting at
            // 0 of 1; e.g. stacks of counts 1, 3 and null for lanes a, b, c track only a. The
            // query runs before the lock, so manager calls happen outside it.
            var oneBitmapLaneProgs = (from laneId in laneIds
                select new { laneId, stack = manager.GetLaneBitmapStack(laneId) } into bt
                where bt.stack != null && bt.stack.Count == 1
                select new KeyValuePair<LaneManagerKey, ProgressInfo>(
                    new LaneManagerKey(view, tag, bt.laneId),
                    new ProgressInfo(0, bt.stack.Count)
                )).ToList();

            bool report = false;
            using (ThreadingExt.AcquireWrite(rwLock, "LaneProgressTracker.Add")) {
                // Keys already present keep their progress; only newly added keys trigger a
                // report.
                foreach (var kvp in oneBitmapLaneProgs.Where(kvp => !progress.ContainsKey(kvp.Key))) {
                    progress[kvp.Key] = kvp.Value;
                    report = true;
                }
            }

            if (report) ReportProgress();
        }

        /// <summary>
        /// Keys are copied to a list first because removing from the dictionary while enumerating
        /// its Keys would throw.
        /// </summary>
        void Remove(Func<LaneManagerKey, bool> predicate) {
            bool report = false;
            using (ThreadingExt.AcquireWrite(rwLock, "LaneProgressTracker.Remove")) {
                var keys = progress.Keys
                                   .Where(predicate)
                                   .ToList();
                if (keys.Count > 0) {
                    report = true;
                    foreach (var key in keys)
                        progress.Remove(key);
                }
            }

            if (report) ReportProgress();
        }

        public void Remove(ISnpChromView view, object tag, NumId laneId) {
            // A null tag leaves the tracker unchanged.
            if (tag == null)
                return;

            bool report = false;
            using (ThreadingExt.AcquireWrite(rwLock, "LaneProgressTracker.Remove")) {
                if (progress.Remove(new LaneManagerKey(view, tag, laneId)))
                    report = true;
            }

            if (report) ReportProgress();
        }

        public void Remove(ISnpChromView view, NumId laneId) {
            // Matches any tag, and compares views by reference as LaneManagerKey does.
            Remove(k => ReferenceEquals(k.View, view) && k.LaneId == laneId);
        }

        public void RemoveLane(NumId laneId) {
            Remove(k => k.LaneId == laneId);
        }

        public void RemoveView(ISnpChromView view) {
            Remove(k => ReferenceEquals(k.View, view));
        }

        public void BitmapPainted(ISnpChromView view, object tag, NumId laneId) {
            if (tag == null)
                return;

            bool report = false;
            var key = new LaneManagerKey(view, tag, laneId);
            using (ThreadingExt.AcquireWrite(rwLock, "LaneProgressTracker.BitmapPainted")) {
                // Progress is capped at Maximum; e.g. 0 of 1 becomes 1 of 1, and a second paint
                // changes nothing and posts no report.
                if (progress.TryGetValue(key, out var info) && info.Progress < info.Maximum) {
                    progress[key] = new ProgressInfo(info.Progress + 1, info.Maximum);
                    report = true;
                }
            }

            if (report) ReportProgress();
        }

        public void InvalidateBitmap(ISnpChromView view, ILaneManager manager, NumId laneId) {
            if (manager == null)
                return;

            var report = false;
            var stack = manager.GetLaneBitmapStack(laneId);
            // A lane with no bitmap stack is left as it is.
            if (stack == null)
                return;

            // The key's tag is the one the view's manager is added and painted with.
            var tag = manager == view.SnpLaneManager ? SNP_TAG : manager == view.CoverageLaneManager ? COVERAGE_TAG : ASSOCIATION_TAG;
            var key = new LaneManagerKey(view, tag, laneId);
            using (ThreadingExt.AcquireWrite(rwLock, "LaneProgressTracker.InvalidateBitmap")) {
                // Only a lane that has painted something is reset to 0, keeping its maximum, so
                // invalidating an unpainted lane posts no report.
                if (progress.TryGetValue(key, out var info) && info.Progress > 0) {
                    progress[key] = new ProgressInfo(0, info.Maximum);
                    report = true;
                }
            }

            if (report) ReportProgress();
        }

        void ReportProgress() {
            // An upgradeable read lets the flag be checked under a shared lock and upgraded to a
            // write lock only when the timer must be armed; ReaderWriterLockSlim allows one
            // upgradeable holder at a time.
            using (ThreadingExt.AcquireUpgradeableRead(rwLock, "LaneProgressTracker.ReportProgress")) {
                // With the 50 ms default: a change at t=0 posts at once and arms the timer,
                // changes at t=10 and t=30 post nothing, and the callback at t=50 posts totals
                // that include them.
                if (!timerRunning && progressTimer != null) {
                    using (ThreadingExt.AcquireWrite(rwLock, "LaneProgressTracker.ReportProgress")) {
                        timerRunning = true;
                        progressTimer.Change(delayMillis, Timeout.Infinite);
                        DoReportProgress();
                    }
                }
            }
        }

        void DoReportProgress() {
            if (syncContext == null)
                return;

            // Totals over all tracked entries; e.g. lanes at 1 of 1 and 0 of 1 post 1 of 2, and an
            // empty dictionary posts 0 of 0.
            var progressSum = 0;
            var maximumSum = 0;
            foreach (var info in progress.Values) {
                maximumSum += info.Maximum;
                progressSum += info.Progress;
            }

            // BeginInvoke returns without waiting, so the event runs later on the context's thread
            // with the totals as computed here.
            syncContext.BeginInvoke(
                new ParameterizedThreadStart(OnProgressChanged), new object[] { new ProgressInfoEventArgs(new ProgressInfo(progressSum, maximumSum)) }
            );
        }

        void timerCallback(object state) {
            // Any exception, from the lock or from posting the report, is discarded so nothing
            // escapes on the timer thread.
            try {
                using (ThreadingExt.AcquireWrite(rwLock, "LaneProgressTracker.timerCallback")) {
                    // Clearing the flag lets the next change post at once again.
                    timerRunning = false;
                    if (progressTimer != null) {
                        progressTimer.Change(Timeout.Infinite, Timeout.Infinite);

                        DoReportProgress();
                    }
                }
            } catch { }
        }

        public void Clear() {
            var reportProgress = false;
            using (ThreadingExt.AcquireWrite(rwLock, "LaneProgressTracker.Clear")) {
                // An already empty tracker posts nothing.
                if (progress.Count > 0) {
                    progress.Clear();

                    // Disarming the timer and clearing the flag make the following ReportProgress
                    // post 0 of 0 at once instead of waiting.
                    timerRunning = false;
                    if (progressTimer != null) {
                        progressTimer.Change(Timeout.Infinite, Timeout.Infinite);

                        // report, outside the lock ..
                        reportProgress = true;
                    }
                }
            }

            if (reportProgress) ReportProgress();
        }

        public void Dispose() {
            using (ThreadingExt.AcquireWrite(rwLock, "LaneProgressTracker.Dispose")) {
                // Dispose posts no final report.
                progress.Clear();

                timerRunning = false;
                if (progressTimer != null) {
                    progressTimer.Change(Timeout.Infinite, Timeout.Infinite);

                    progressTimer.Dispose();
                    progressTimer = null;
                }
            }
        }

        /// <summary>
        /// Runs on the SyncContext thread and unboxes the ProgressInfoEventArgs built by
        /// DoReportProgress.
        /// </summary>
        protected virtual void OnProgressChanged(object o) {
            ProgressChanged?.Invoke(this, (ProgressInfoEventArgs) o);
        }
    }

    /// <summary>
    /// Simple struct to serve as a keey in a <see cref="IDictionary{TKey,TValue}"/>.
    /// </summary>
    struct LaneManagerKey : IEquatable<LaneManagerKey> {
        public readonly ISnpChromView View;
        public readonly object Tag;
        public readonly NumId LaneId;

        public LaneManagerKey(ISnpChromView view, object tag, NumId laneId) {
            View = view;
            Tag = tag;
            LaneId = laneId;
        }

        /// <summary>
        /// View matches by reference, Tag by Equals so equal tag values match, and LaneId by its
        /// own Equals.
        /// </summary>
        public bool Equals(LaneManagerKey other) => ReferenceEquals(View, other.View) && Equals(Tag, other.Tag) && LaneId.Equals(other.LaneId);

        public override bool Equals(object obj) {
            if (obj is null) return false;
            return obj is LaneManagerKey key && Equals(key);
        }

        /// <summary>
        /// Combines the three fields by multiplying by 397 and XOR-ing; a null View or Tag
        /// contributes 0, and unchecked lets the products wrap.
        /// </summary>
        public override int GetHashCode() {
            unchecked {
                var hashCode = View != null ? View.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (Tag != null ? Tag.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ LaneId.GetHashCode();
                return hashCode;
            }
        }
    }
}
