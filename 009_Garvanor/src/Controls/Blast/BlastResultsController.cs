using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Threading;
using NorveRel.Blast;
using JetBrains.Annotations;

namespace Garvanor.Controls.Blast
{
    /// <summary>
    /// Keeps a cached list of saved BLAST results and runs Dao work on a single queue bucket. Every
    /// queued task raises the busy count once on enqueue and lowers it once on completion, error or
    /// cancel, so Busy stays true while any task is pending.
    /// </summary>
    public class BlastResultsController : IDisposable
    {
        #region Obtain Info From Dao

        /// <summary>
        /// Shared with queue workers; every read or write goes through lockerResults, and callers
        /// only ever get deep copies.
        /// </summary>
        private readonly IList<BlastResultMeta> blastResults;
        /// <summary>
        /// Reset to false to force the next worker to reread the Dao list; set to true only after a
        /// reload.
        /// </summary>
        private bool blastResultsUpToDate;
        private IBucket blastResultsBucket;

        public IBlastResultsDao BlastResultsDao { get; set; }

        private readonly Object lockerResults = new object();
        private ITaskQueue _queue;
        private int busyCount;
        private readonly object lockerBusy = new object();

        #endregion

        public ITaskQueue Queue
        {
            get => _queue;
            set
            {
                if (_queue != value)
                {
                    _queue = value;
                    // The bucket belongs to the queue that created it, so it is recreated whenever
                    // the queue is replaced. Assigning null throws here.
                    blastResultsBucket = _queue.CreateBucket(1, "BlastResults");
                }
            }
        }

        public event UpdateEventHandler BlastResultsUpdated;
        public event DataLoadedEventHandler BlastDataLoaded;

        public NorveRel.Session.ISessionLogger Logger { get; set; }

        /// <summary>
        /// Busy means at least one load, save or delete is queued or running; the count itself is
        /// never exposed.
        /// </summary>
        public bool Busy { get { lock (lockerBusy) { return busyCount > 0; } } }

        #region Constructor

        public BlastResultsController()
        {
            blastResults = new List<BlastResultMeta>();
            busyCount = 0;
        }

        public void Dispose()
        {
            // Cancels only this controller's bucket and leaves other work on the shared queue
            // alone. It throws if Queue was never set.
            Queue.Cancel(blastResultsBucket);
        }

        #endregion


        #region Load Blast Results From Dao

        /// <summary>
        /// Returns currently loaded copy of blast results list.
        /// Might contain outdated information if those changed in Dao but controller
        /// did not reload them from Dao yet.
        /// </summary>
        public IList<BlastResultMeta> GetBlastResultsList()
        {
            // Returns deep copies so callers can change items without touching the cache or racing
            // workers.
            lock (lockerResults)
            {
                // this operation is thread-safe
                return blastResults.Select(b => b.DeepCopy()).ToList();
            }
        }

        /// <summary>
        /// Loads Blast Results List from Dao into internal controller cache.
        /// If the list is already up-to-date, no new work will be done.
        /// </summary>
        public void LoadBlastResultsListAsync()
        {
            lock (lockerResults)
            {
                // Marking the cache stale makes the queued worker reload even if an earlier load
                // already ran.
                blastResultsUpToDate = false;
            }

            EnqueueTask(
                arg_workHandler: (IBlastResultArgs args, ICancellableTask status) => LoadBlastResultsList_worker(), 
                arg_completionHandler: null,
                arg_errorHandler: null, 
                taksArg: null,
                taskDisplayName: "Load blast results list");
        }

        /// <summary>
        /// Loads Blast Results List from Dao into internal controller cache.
        /// If the list is already up-to-date, no new work will be done.
        /// Then looks for the passed ResultMeta in the list and starts its data load.
        /// </summary>
        public void LoadBlastResultAsync(BlastResultMeta item)
        {
            EnqueueTask(
                arg_workHandler: (BlastResultItemArgs args, ICancellableTask status) =>
                {
                    // Each item task refreshes the list first, so the name lookup below runs
                    // against current Dao state.
                    var flags = LoadBlastResultsList_worker();

                    var found = FindItemInListByName(args.ResultMeta);
                    if (found == null)
                    {
                        return flags;    // the item was not found in the up-to-date list
                    }

                    // Passes the task's own copy of the meta, not the cached item, so cache
                    // changes made meanwhile do not affect the load.
                    var data = BlastResultsDao.LoadBlastResult(args.ResultMeta);
                    if (data != null)
                    {
                        OnDataLoaded(new BlastDataLoadArgs(BlastDataLoadUpdate.BlastDataLoaded, args.ResultMeta, data));
                    }

                    return flags;
                },
                arg_completionHandler: null,
                arg_errorHandler: null, 
                taksArg: new BlastResultItemArgs(item.DeepCopy()),
                taskDisplayName: "Load blast result");
        }

        /// <summary>
        /// Loads Blast Results List from Dao into internal controller cache.
        /// If the list is already up-to-date, no new work will be done.
        /// Then looks for the passed ResultMeta in the list and starts its data load.
        /// This method is blocking. Dao errors are reported through BlastResultsUpdated.
        /// </summary>
        public BlastResultData LoadBlastResult(BlastResultMeta item)
        {
            // Raises Busy by hand because this call bypasses the queue; only a 0 to 1 change sets
            // the Busy flag.
            var flags = UpdateBusyCount(1);
            // notify interested parties, we are busy now
            OnResultsUpdated(new BlastResultsUpdateArgs(flags));

            // The flags are reset after the busy notice so the final event carries only list
            // changes and the busy drop.
            flags = BlastResultsUpdate.None;
            BlastResultData result = null;

            var argMeta = item.DeepCopy();
            try
            {
                flags |= LoadBlastResultsList_worker();

                var found = FindItemInListByName(argMeta);
                if (found != null)
                {
                    result = BlastResultsDao.LoadBlastResult(argMeta);
                }

                // Skipped when an exception is thrown; HandleError then lowers the count instead,
                // so the count still drops exactly once.
                flags |= UpdateBusyCount(-1);
            }
            // Catch all exceptions in case of error
            catch (Exception e)
            {
                HandleError(null, e);
            }

            // Stays null after an error or when the name is missing from the list, so no load
            // event is raised.
            if (result != null)
            {
                OnDataLoaded(new BlastDataLoadArgs(BlastDataLoadUpdate.BlastDataLoaded, argMeta, result));
            }

            // notify, we have busy flag reset
            OnResultsUpdated(new BlastResultsUpdateArgs(flags));

            return result;
        }

        /// <summary>
        /// Loads Blast Results List from Dao into internal controller cache.
        /// If the list is already up-to-date, no new work will be done.
        /// Then looks for the passed ResultMeta in the list and starts its raw data load.
        /// </summary>
        public void LoadBlastRawResultAsync(BlastResultMeta item)
        {
            EnqueueTask(
                arg_workHandler: (BlastResultItemArgs args, ICancellableTask status) =>
                {
                    var flags = LoadBlastResultsList_worker();

                    var found = FindItemInListByName(args.ResultMeta);
                    if (found == null)
                    {
                        return flags; // the item was not found in the up-to-date list
                    }

                    var data = BlastResultsDao.LoadRawBlastResults(args.ResultMeta);
                    if (data != null)
                    {
                        OnDataLoaded(new BlastDataLoadArgs(BlastDataLoadUpdate.BlastDataLoaded, args.ResultMeta, null, data));
                    }

                    return flags;
                },
                arg_completionHandler: null,
                arg_errorHandler: null, 
                taksArg: new BlastResultItemArgs(item.DeepCopy()),
                taskDisplayName: "Load blast result text");
        }

        /// <summary>
        /// Loads Blast Results List from Dao into internal controller cache.
        /// If the list is already up-to-date, no new work will be done.
        /// Then looks for the passed ResultMeta in the list and starts its raw data load.
        /// This method is blocking. A Dao error is returned in the error parameter.
        /// </summary>
        public string LoadBlastRawResult(BlastResultMeta item, out Exception error)
        {
            error = null;

            // Same busy bookkeeping as LoadBlastResult; the caller also gets the exception through
            // error.
            var flags = UpdateBusyCount(1);
            // notify interested parties, we are busy now
            OnResultsUpdated(new BlastResultsUpdateArgs(flags));

            flags = BlastResultsUpdate.None;
            string result = null;

            var argMeta = item.DeepCopy();
            try
            {
                flags |= LoadBlastResultsList_worker();

                var found = FindItemInListByName(argMeta);
                if (found != null)
                {
                    result = BlastResultsDao.LoadRawBlastResults(argMeta);
                }

                flags |= UpdateBusyCount(-1);
            }
            // Catch all exceptions in case of error
            catch (Exception e)
            {
                HandleError(null, e);

                error = e;
            }

            if (result != null)
            {
                OnDataLoaded(new BlastDataLoadArgs(BlastDataLoadUpdate.BlastDataLoaded, argMeta, null, result));
            }

            // notify interested parties, we have busy flag reset
            OnResultsUpdated(new BlastResultsUpdateArgs(flags));

            return result;
        }

        #endregion


        #region Delete Blast Result Data


        public void DeleteBlastResultAsync(BlastResultMeta item)
        {
            EnqueueTask(
                arg_workHandler: (BlastResultItemArgs args, ICancellableTask status) =>
                {
                    var flags = LoadBlastResultsList_worker();

                    // Searches by the caller's original item, while the Dao removal below uses the
                    // task's copy. Both carry the same name.
                    var found = FindItemInListByName(item);

                    if (found == null)
                    {
                        // the item has been already deleted or was not found in the up-to-date list
                        // NOTE: if someone manually changed Dao state, deleting nonexistent entry might raise an exception
                        // we ignore those kind of mistakes from the users
                        return flags;
                    }

                    // delete item from disk
                    if (BlastResultsDao.RemoveResult(args.ResultMeta.Name))
                    {
                        // if successfully deleted, remove it from our controller's list as well
                        var removed = 0;
                        lock (lockerResults)
                        {
                            // Removes every cached entry with that name, so duplicates do not
                            // survive a delete.
                            removed = blastResults.RemoveWhere(b => object.Equals(b.Name, args.ResultMeta.Name));
                        }

                        if (removed > 0)
                        {
                            flags |= BlastResultsUpdate.ListChanged;
                        }
                    }

                    return flags;
                },
                arg_completionHandler: null,
                arg_errorHandler: null, 
                taksArg: new BlastResultItemArgs(item.DeepCopy()),
                taskDisplayName: "Delete blast result");
        }

        #endregion

        #region Save Blast Result Data

        public void SaveBlastResultAsync(BlastResultMeta meta, string rawBlastResponse, bool isTemporary)
        {
            // An empty name gets a new GUID name here, on the caller's object, before the copy is
            // queued.
            if (string.IsNullOrEmpty(meta.Name))
            {
                meta.Name = GenerateNewResultName();
            }

            meta.Temporary = isTemporary;

            EnqueueTask(
                arg_workHandler: (SaveBlastResultDataArgs args, ICancellableTask status) =>
                {
                    var flags = LoadBlastResultsList_worker();

                    var found = false;
                    lock (lockerResults)
                    {
                        var found_item = FindItemInListByName(args.ResultMeta);
                        if (found_item != null)
                        {
                            found = true;

                            // A temporary save of a name already in the list does nothing; only
                            // permanent saves overwrite existing entries.
                            if (!isTemporary)
                            {
                                // For existing blast results, use original creation time, not the new one (currently UTC now)
                                args.ResultMeta.CreationTime = found_item.CreationTime;
                                // Called inside lockerResults; UpdateBlastResult_worker takes the
                                // same lock again, which works because Monitor locks are
                                // reentrant.
                                flags |= UpdateBlastResult_worker(args);
                            }
                        }
                    }

                    if (!found) // hasn't been saved before
                    {
                        // First saves stamp the creation time in UTC; updates keep the time they
                        // were first created with.
                        args.ResultMeta.CreationTime = DateTime.UtcNow;
                        flags |= SaveBlastResult_worker(args, status);
                    }

                    return flags;
                },
                arg_completionHandler: null,
                arg_errorHandler: null, 
                taksArg: new SaveBlastResultDataArgs(meta.DeepCopy(), rawBlastResponse),
                taskDisplayName: $"Save {(isTemporary ? "temporary " : "")}blast result");
        }

        /// <summary>
        /// This method changes Temporary flag of the passed ResultMeta to false
        /// and saves its raw data permanently to disk, overwriting any previous data.
        /// </summary>
        public void ReSaveBlastResultPermanentlyAsync(BlastResultMeta meta)
        {
            EnqueueTask(
                arg_workHandler: (BlastResultItemArgs args, ICancellableTask status) =>
                {
                    var flags = LoadBlastResultsList_worker();

                    BlastResultMeta found = null;
                    lock (lockerResults)
                    {
                        var found_item = FindItemInListByName(args.ResultMeta);
                        // check that what we found exists in our list and is temporary, otherwise keep 'found' as null
                        if (found_item != null && found_item.Temporary)
                        {
                            // Copied so clearing Temporary below does not change the cached item
                            // before the Dao confirms it.
                            found = found_item.DeepCopy();
                        }
                    }

                    if (found != null)
                    {
                        found.Temporary = false;
                        flags |= UpdateBlastResult_worker(new BlastResultItemArgs(found));
                    }

                    return flags;
                },
                arg_completionHandler: null,
                arg_errorHandler: null, 
                taksArg: new BlastResultItemArgs(meta.ShallowCopy()),
                taskDisplayName: "Save blast result");
        }

        public bool CanSaveResultAsPermanent(BlastResultMeta item)
        {
            // first check if we have up-to-date list
            lock (lockerResults)
            {
                // A stale cache answers false at once and queues a reload; BlastResultsUpdated
                // with ListChanged tells callers when to ask again.
                if (!blastResultsUpToDate)
                {
                    LoadBlastResultsListAsync();
                    return false;
                }
            }

            // check that conditions are met to save result as permanent (it should exist among all results
            //   and its Temporary flag should be true)
            if (item == null)
            {
                return false;
            }

            if (item.Name == null)
            {
                return false;
            }

            var found = FindItemInListByName(item);
            if (found != null)
            {
                // Only an existing temporary result can be made permanent; permanent or unknown
                // names give false.
                return found.Temporary;
            }

            return false;
        }

        #endregion


        /// <summary>
        /// Returns bit-flags of state changes for reflecting in the GUI.
        /// </summary>
        private BlastResultsUpdate LoadBlastResultsList_worker()
        {
            BlastResultsUpdate flags = BlastResultsUpdate.None;

            lock (lockerResults)
            {
                // The up-to-date check and the Dao read are under separate locks, so two tasks can
                // both reload; the compare below keeps the second one from reporting a change.
                if (blastResultsUpToDate)
                {
                    return flags;
                }
            }

            // Called outside the lock so a slow Dao read does not block GUI threads that copy the
            // list.
            var newResults = BlastResultsDao.LoadBlastResultsList();

            lock (lockerResults)
            {
                // A null Dao list with an empty cache counts as no change, so the list flag is not
                // raised for nothing.
                if (newResults == null && blastResults.Count == 0)
                {
                    // for thread-safety, check if we need to do something, e.g. we might get previously enqueued task
                    // this won't guarantee that results aren't out-of-sync. If it was changed, it will be updated later
                }
                else if (!QualaraUtil.SequencesEqual(newResults, blastResults))
                {
                    blastResults.Clear();
                    if (newResults != null)
                    {
                        blastResults.AddRange(newResults);
                    }

                    flags |= BlastResultsUpdate.ListChanged;
                }

                // Set even when nothing changed, so later tasks skip the Dao read until something
                // marks the cache stale again.
                blastResultsUpToDate = true;
            }

            return flags;
        }

        private BlastResultsUpdate SaveBlastResult_worker(SaveBlastResultDataArgs args, ICancellableTask status)
        {
            BlastResultsUpdate flags = BlastResultsUpdate.None;

            // Checked only before the Dao write; once the save starts it is not cancelled.
            if (status.IsCancelled())
            {
                return flags;
            }

            var savedName = args.ResultMeta.Name;

            string prevTempItemName = null;
            if (args.ResultMeta.Temporary)
            {
                lock (lockerResults)
                {
                    // Only one temporary result is kept: any other temporary entry is named here
                    // so the Dao removes it in the same save.
                    var prevTempItem = blastResults.FirstOrDefault(b => b.Temporary && !object.Equals(b.Name, savedName));
                    if (prevTempItem != null)
                    {
                        // NOTE that we want to keep previous temp item name because BlastResultsDao.SaveResultAndRemoveOther
                        //   will remove it
                        prevTempItemName = prevTempItem.Name;
                    }
                }
            }

            // if it fails to save permanently - quit, don't change GUI
            if (!BlastResultsDao.SaveResultAndRemoveOther(args.ResultMeta, args.RawResultData, prevTempItemName))
            {
                return flags;
            }

            lock (lockerResults)
            {
                // The cache is touched only after the Dao reports success, so a failed save leaves
                // the list as it was.
                blastResults.Add(args.ResultMeta.DeepCopy());
            
                // remove previous temp item from list
                if (prevTempItemName != null)
                {
                    // we don't keep track if blastResults has this particular occurence
                    // of temp item to save a bit of performance
                    blastResults.RemoveWhere(b => object.Equals(b.Name, prevTempItemName));
                }
            }

            flags |= BlastResultsUpdate.ListChanged | BlastResultsUpdate.BlastAdded;
            return flags;
        }

        private BlastResultsUpdate UpdateBlastResult_worker(IBlastResultArgs args)
        {
            // A false result from the Dao leaves the cache unchanged and reports no change.
            if (!BlastResultsDao.UpdateResult(args.ResultMeta))
            {
                // no results saved in Dao - do not update controller's list
                return BlastResultsUpdate.None;
            }

            var updated = false;

            lock (lockerResults)
            {
                int i = 0;
                foreach (var result in blastResults)
                {
                    if (object.Equals(result.Name, args.ResultMeta.Name))
                    {
                        // Assigning inside the foreach is fine because it breaks out right after,
                        // before the enumerator moves again.
                        blastResults[i] = args.ResultMeta.DeepCopy();
                        updated = true;
                        break;
                    }

                    i += 1;
                }
            }

            // Thrown so the queue error path logs it and raises Error; the Dao and cache now
            // disagree until the next reload.
            if (!updated)
            {
                // this is an error, we updated Dao, but not controller's list
                throw new Exception("Blast Result item was updated in Dao, but we didn't find it in controller's list");
            }

            return BlastResultsUpdate.ListChanged;
        }

        private BlastResultMeta FindItemInListByName(BlastResultMeta meta)
        {
            // Takes its own lock so it can be called with or without lockerResults held.
            lock (lockerResults)
            {
                // IMPORTANT: keep this function thread-safe by keeping all locks inside
                return blastResults.FirstOrDefault(b => object.Equals(b.Name, meta.Name));
            }
        }

        private void OnResultsUpdated(BlastResultsUpdateArgs args)
        {
            // No event is raised when nothing changed, so handlers never get an empty update.
            if (args.UpdateType == BlastResultsUpdate.None)
            {
                return;
            }

            // Events are raised on whichever thread runs the worker; GUI handlers must marshal to
            // the UI thread themselves.
            if (BlastResultsUpdated == null)
            {
                return;
            }

            BlastResultsUpdated(this, args);
        }

        private void OnDataLoaded(BlastDataLoadArgs args)
        {
            if (BlastDataLoaded == null)
            {
                return;
            }

            BlastDataLoaded(this, args);
        }

        private IWorkTaskInfo EnqueueTask<TArg>(
            Func<TArg, ICancellableTask, BlastResultsUpdate> arg_workHandler,
            Func<TArg, BlastResultsUpdate, BlastResultsUpdate> arg_completionHandler,
            Action<TArg, Exception> arg_errorHandler,
            IBlastResultArgs taksArg,
            string taskDisplayName = null)
            where TArg : IBlastResultArgs
        {
            var task = new WorkTaskInfo<TArg, BlastResultsUpdate>(
                arg_workHandler,
                null,
                (TArg args, BlastResultsUpdate updateFlags) =>
                {
                    if (arg_completionHandler != null)
                    {
                        updateFlags |= arg_completionHandler(args, updateFlags);
                    }

                    // Lowers the busy count on success; the error and cancel callbacks lower it on
                    // their own paths, so each task lowers it once.
                    updateFlags |= UpdateBusyCount(-1);
                    // One event merges the worker's flags with the busy change, so listeners
                    // refresh once per task.
                    OnResultsUpdated(new BlastResultsUpdateArgs(updateFlags, args != null ? args.ResultMeta : null));
                },
                (TArg args, Exception ex) =>
                {
                    arg_errorHandler?.Invoke(args, ex);
                    HandleError(args, ex);
                },
                null,
                false,
                (TArg args) =>
                {
                    // A cancelled task never reaches completion, so only the busy count is
                    // lowered, with no event.
                    UpdateBusyCount(-1);
                });

            if (taskDisplayName != null)
            {
                task.DisplayName = taskDisplayName;
            }

            // The busy count goes up only when the queue accepts the task; a rejected enqueue
            // leaves Busy unchanged and raises no event.
            if (Queue.EnqueueTask(task, taksArg, true, blastResultsBucket))
            {
                var flags = UpdateBusyCount(1);
                if (flags != BlastResultsUpdate.None)
                {
                    OnResultsUpdated(new BlastResultsUpdateArgs(flags));
                }
            }

            return task;
        }

        private void HandleError(IBlastResultArgs args, Exception error)
        {
            NorveRel.Session.SessionLogger.LogExceptionAsync(Logger, error, null);

            // Error is always set; Busy is added when this drop ends the last pending task.
            var flags = BlastResultsUpdate.Error | UpdateBusyCount(-1);
            OnResultsUpdated(new BlastResultsUpdateArgs(flags, error));
        }

        private string GenerateNewResultName()
        {
            // "N" format gives 32 hex digits with no dashes, unique enough to avoid name clashes.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Returns the Busy flag if the busy state changed.
        /// </summary>
        private BlastResultsUpdate UpdateBusyCount(int delta)
        {
            lock (lockerBusy)
            {
                var wasBusy = busyCount > 0;
                busyCount += delta;
                // Reports only changes: with a count of 1, a delta of +1 gives None (1 to 2),
                // while a delta of -1 gives Busy (1 to 0).
                return (busyCount > 0) != wasBusy ? BlastResultsUpdate.Busy : BlastResultsUpdate.None;
            }
        }

        public delegate void UpdateEventHandler(BlastResultsController sender, BlastResultsUpdateArgs updateArgs);
        public delegate void DataLoadedEventHandler(BlastResultsController sender, BlastDataLoadArgs updateArgs);

        private interface IBlastResultArgs
        {
            [NotNull] BlastResultMeta ResultMeta { get; }
        }

        /// <summary>
        /// Equality is by the meta value, so two tasks for the same item compare equal.
        /// </summary>
        private class BlastResultItemArgs : IEquatable<BlastResultItemArgs>, IBlastResultArgs
        {
            [NotNull]
            public BlastResultMeta ResultMeta { get; private set; }

            public BlastResultItemArgs([NotNull] BlastResultMeta resultMeta)
            {
                if (resultMeta == null)
                {
                    throw new ArgumentNullException(nameof(resultMeta));
                }
                ResultMeta = resultMeta;
            }

            public bool Equals(BlastResultItemArgs other)
            {
                if (ReferenceEquals(null, other)) return false;
                if (ReferenceEquals(this, other)) return true;
                return Equals(ResultMeta, other.ResultMeta);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((BlastResultItemArgs) obj);
            }

            public override int GetHashCode()
            {
                return (ResultMeta != null ? ResultMeta.GetHashCode() : 0);
            }
        }

        private class SaveBlastResultDataArgs : IEquatable<SaveBlastResultDataArgs>, IBlastResultArgs
        {
            [NotNull]
            public BlastResultMeta ResultMeta { get; private set; }

            [NotNull]
            public string RawResultData { get; private set; }

            public SaveBlastResultDataArgs([NotNull] BlastResultMeta resultMeta, [NotNull] string rawResultData)
            {
                if (resultMeta == null)
                {
                    throw new ArgumentNullException(nameof(resultMeta));
                }

                if (rawResultData == null)
                {
                    throw new ArgumentNullException(nameof(rawResultData));
                }

                ResultMeta = resultMeta;
                RawResultData = rawResultData;
            }

            public bool Equals(SaveBlastResultDataArgs other)
            {
                if (ReferenceEquals(null, other)) return false;
                if (ReferenceEquals(this, other)) return true;
                return Equals(ResultMeta, other.ResultMeta) && Equals(RawResultData, other.RawResultData);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((SaveBlastResultDataArgs) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // 397 is an odd prime multiplier that spreads the two hashes; unchecked lets
                    // the product overflow without throwing.
                    return ((ResultMeta != null ? ResultMeta.GetHashCode() : 0) * 397) ^ (RawResultData != null ? RawResultData.GetHashCode() : 0);
                }
            }
        }
    }

    public struct BlastResultsUpdateArgs
    {
        public readonly BlastResultsUpdate UpdateType;

        [CanBeNull]
        public readonly BlastResultMeta BlastResultMeta;

        [CanBeNull]
        public readonly Exception Error;

        public BlastResultsUpdateArgs(BlastResultsUpdate updateType, [CanBeNull] BlastResultMeta blastResultMeta = null, [CanBeNull] Exception error = null)
        {
            UpdateType = updateType;
            BlastResultMeta = blastResultMeta;
            Error = error;
        }

        /// <summary>
        /// Lets callers pass an error without naming the meta argument.
        /// </summary>
        public BlastResultsUpdateArgs(BlastResultsUpdate updateType, Exception error)
            : this(updateType, null, error)
        {
        }
    }

    public struct BlastDataLoadArgs
    {
        public readonly BlastDataLoadUpdate UpdateType;

        [NotNull]
        public readonly BlastResultMeta BlastResultMeta;

        [CanBeNull]
        public readonly BlastResultData BlastResultData;

        [CanBeNull]
        public readonly string BlastResultRawData;

        public BlastDataLoadArgs(BlastDataLoadUpdate updateType, [NotNull] BlastResultMeta blastResultMeta, [CanBeNull] BlastResultData blastResultData = null, [CanBeNull] string blastResultRawData = null)
        {
            UpdateType = updateType;

            BlastResultMeta = blastResultMeta;
            BlastResultData = blastResultData;
            BlastResultRawData = blastResultRawData;
        }
    }
}
