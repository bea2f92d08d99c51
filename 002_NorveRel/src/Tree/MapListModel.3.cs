using System;
using System.ComponentModel;
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using NorveRel.Session;
using JetBrains.Annotations;

namespace NorveRel.Tree
{
    public class MapListModel : MapListModelImpl, IDisposable
    {
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public ISessionLogger Logger { get; set; }

        protected ITaskQueue queue;
        protected IBucket dbBucket;
        protected ISynchronizeInvoke syncContext;

        public MapListModel(ITaskQueue queue = null, IBucket dbBucket = null, ISynchronizeInvoke syncContext = null)
        {
            this.queue  = queue;
            this.dbBucket = dbBucket;
            this.syncContext = syncContext;
        }

        public override MapItemList GetMapsForMapSet(NumId mapSetId)
        {
            using (SessionLogger.TrackPerformance(Logger, "MapListModel.GetMapsForMapSet", mapSetId))
            {
                return MapGridViewControlDb.GetGridViewItems(mapSetId);
            }
        }

        public override MapItemList GetMapsForMapSet(NumId mapSetId, int maxMaps)
        {
            using (SessionLogger.TrackPerformance(Logger, "MapListModel.GetMapsForMapSet.FirstN", mapSetId))
            {
                return MapGridViewControlDb.GetGridViewItems(mapSetId, maxMaps);
            }
        }

        /// <summary>
        /// Intentionally empty: this model keeps no map cache, so results are always read from the
        /// database.
        /// </summary>
        public override void UpdateMapCache(NumId mapSetId, MapItemList result)
        {
        }

        public override NumId GetMapSetForMap(NumId mapId)
        {
            // An unknown map yields NumId.INVALID_ID rather than an exception.
            return MapGridViewControlDb.GetMapSetId(mapId, out NumId pMapSetId) 
                       ? pMapSetId 
                       : NumId.INVALID_ID;
        }

        public override MapGridViewItem GetMapItem(NumId mapId)
        {
            using (SessionLogger.TrackPerformance(Logger, "MapListModel.GetMapGridViewItem", mapId))
            {
                return MapGridViewControlDb.GetGridViewItem(mapId);
            }
        }

        /// <summary>
        /// Get map info asynchronously. Returns null immediately and fires event when done.
        /// </summary>
        /// <param name="mapId">Map to get.</param>
        public override MapGridViewItem GetMapItemAsync(NumId mapId)
        {
            // Creates a queue on first use when none was injected; the -1 argument gives it
            // unlimited concurrency.
            if (queue == null)
                queue = new QualaraTaskQueue(-1); // unlimited concurrency

            // Falls back to the queue's shared synchronization context so the completion handler
            // runs on that context when none was supplied.
            var loadTask = new LoadMapTask(mapId, DoLoadMap, this_taskComplete, syncContext ?? QualaraTaskQueue.SyncContext);
            // Tasks equal by map id, so the queue can treat repeated requests for the same map as
            // the same task.
            queue.EnqueueTask(loadTask, mapId, bucket: dbBucket);
            return null;
        }

        protected virtual MapGridViewItem DoLoadMap(NumId mapId, ITaskStatus status)
        {
            using (SessionLogger.TrackPerformance(Logger, "MapListModel.GetMapItemAsync", mapId))
            {
                return MapGridViewControlDb.GetGridViewItem(mapId);
            }
        }

        private void this_taskComplete(NumId mapId, object result)
        {
            if (result is MapGridViewItem mapItem)
            {
                OnMapItemLoaded(new MapLoadedEventArgs(mapItem));
            }
        }

        /// <summary>
        /// Cancels only the pending load tasks; no completion events are raised for them after
        /// cancellation.
        /// </summary>
        public void Dispose()
        {
            queue?.Cancel<LoadMapTask>();
        }

        private class LoadMapTask : WorkTaskInfo<NumId, object>, IEquatable<LoadMapTask>
        {
            private readonly NumId mapId;

            public LoadMapTask(NumId mapId, [NotNull] Func<NumId, ITaskStatus, object> workHandler, Action<NumId, object> completeHandler = null, ISynchronizeInvoke syncContext = null)
                : base(workHandler, completeHandler: completeHandler, syncContext: syncContext)
            {
                this.mapId = mapId;
            }

            public bool Equals(LoadMapTask other)
            {
                if (other == null)
                    return false;
                if (ReferenceEquals(this, other))
                    return true;
                return mapId.Equals(other.mapId);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;
                if (ReferenceEquals(this, obj))
                    return true;
                // Requires the exact runtime type, so a subclass task with the same map id is not
                // equal to this one.
                if (obj.GetType() != this.GetType())
                    return false;
                return Equals((LoadMapTask) obj);
            }

            public override int GetHashCode()
            {
                return mapId.GetHashCode();
            }

            public override string ToString()
            {
                return "Load MAP_ID " + mapId;
            }
        }
    }
}
