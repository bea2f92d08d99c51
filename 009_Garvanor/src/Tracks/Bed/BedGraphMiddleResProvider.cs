/*
 * Keeps a scaled, intermediate-resolution summary of a bed-graph track's quantitative values and
 * answers maximum-value queries over a nucleotide range. Setup is lazy: until the model exposes
 * low-res max and min ranges and a tile provider, each entry point retries Init and returns a
 * fallback. Once ready, Init creates a QuantTileScaler and subscribes to tile-ready events so that
 * each arriving tile feeds the scaler. When the track has an id, Init also queues a background
 * load of saved data from the cache or the database. Changed data is written back to the cache at
 * most once per two-second window, under a lock.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using NorveRel.Bed;
using NorveRel.Plate;
using log4net;
using Garvanor.IoC;
using Garvanor.Tiles;
using Garvanor.Tiles.Bed;

namespace Garvanor.Tracks.Bed
{
    public class BedGraphMiddleResProvider : IDisposable
    {
        /// <summary>
        /// Stays null if logger configuration throws; every use goes through ?. so logging then
        /// does nothing.
        /// </summary>
        private static ILog LOG = null;
        /// <summary>
        /// Default lower bound for GetMaxValue, and the value it returns before initialization
        /// succeeds.
        /// </summary>
        private const double EPSILON = 0.0001;
        private QuantTileScaler _tileScaler;
        /// <summary>
        /// The getter runs Init first, so it yields null while the model is not ready.
        /// SaveDataToCache reads _tileScaler directly and does not trigger Init.
        /// </summary>
        public QuantTileScaler TileScaler
        {
            get
            {
                if(!Init())
                {
                    return null;
                }
                else
                {
                    return _tileScaler;
                }
            }
            private set
            {
                _tileScaler = value;
            }
        }
        private BedGraphTrackModel bedGraphTrackModel;
        private readonly QualaraTaskQueue queue;
        /// <summary>
        /// Set once Init succeeds and never cleared. It stops later calls from creating a second
        /// scaler or subscribing twice, and it tells Dispose whether there is a subscription to
        /// undo.
        /// </summary>
        private bool isBaseDataLoded;
        private const long MIN_DELAY_BETWEEN_SAVING_TO_CACHE_MILLISEC = 2000;
        PlateStore plateStore;
        static BedGraphMiddleResProvider()
        {
            //Configure Logger
            try
            {
                log4net.Config.XmlConfigurator.Configure();
                LOG = log4net.LogManager.GetLogger(typeof(BedGraphMiddleResProvider));
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Error initializing the session logger: " + e.FullStackTrace());
            }
        }

        private object syncSave = new object();
        private Stopwatch stopWatch = new Stopwatch();
        /// <summary>
        /// Stopwatch time up to which saves are skipped. Its starting value of 2000 means nothing
        /// is saved during the first two seconds after Init starts the stopwatch.
        /// </summary>
        private long nextSaveMillisec = MIN_DELAY_BETWEEN_SAVING_TO_CACHE_MILLISEC;

        public BedGraphMiddleResProvider(BedGraphTrackModel model)
        {
            this.bedGraphTrackModel = model;
            queue = new QualaraTaskQueue(-1);
            // This may fail if the model is not populated yet; TileScaler, the tile handler and
            // GetMaxValue each retry it.
            Init();
        }

        private bool Init()
        {
            if (isBaseDataLoded)
            {
                return isBaseDataLoded;
            }
            // All three inputs are required before anything is built.
            if (bedGraphTrackModel.LowResMaxRanged != null &&
                bedGraphTrackModel.LowResMinRanged != null &&
                bedGraphTrackModel.TileProvider != null)
            {
                isBaseDataLoded = true;
                // Uses MapItem.End when it is positive and otherwise MaxCoord. For example, End =
                // null and MaxCoord = 5000000 gives 5000000. If MapModel is null, mapEnd stays 0.
                int mapEnd = 0;
                if (bedGraphTrackModel.MapModel != null)
                {
                    if (bedGraphTrackModel.MapModel.MapItem != null)
                    {
                        if (bedGraphTrackModel.MapModel.MapItem.End.HasValue)
                        {
                            mapEnd = (int)bedGraphTrackModel.MapModel.MapItem.End.Value;
                        }
                    }
                    if (mapEnd <= 0)
                    {
                        mapEnd = (int)bedGraphTrackModel.MapModel.MaxCoord;
                    }
                }
                TileScaler = new QuantTileScaler(
                                mapEnd,
                                bedGraphTrackModel.LowResMaxRanged,
                                bedGraphTrackModel.LowResMinRanged);
                // This is the only place the handler is attached; Dispose detaches it only when
                // isBaseDataLoded is true.
                bedGraphTrackModel.TileProvider.AnyTileReady += tileProvider_AnyBatchReady;
                plateStore = Hades.Get<PlateStore>();
                // The cache is keyed by track id, so a track without an id never loads saved data.
                var isUseCache = true;
                if (!bedGraphTrackModel.TrackId.HasValue)
                {
                    isUseCache = false;
                }

                if (isUseCache)
                {
                    BeginLoadIntermediateData();
                }
                // Starts here, so the save throttle counts from the first successful Init.
                stopWatch.Start();
            }
            return isBaseDataLoded;
        }

        /// <summary>
        /// Adds the tile's positive and negative quantized rectangles at the tile's start
        /// coordinate. A save is attempted only when the scaler reports a change.
        /// </summary>
        public void tileProvider_AnyBatchReady(object sender, TileReadyEventArgs e)
        {
            if (Init() == false)
            {
                return;
            }
            var btt = e.Tile as BedGraphTrackTile;
            bool isChanged = TileScaler.AddBedGraphTileData(
                btt.NucRange.Start,
                btt.GetPosQuantRectanles(),
                btt.GetNegQuantRectanles());
            if (isChanged)
            {
                SaveDataToCache();
            }
        }

        /// <summary>
        /// The result is never below minValue. For example, a scaler maximum of 0 with the default
        /// returns 0.0001. Before initialization, EPSILON is returned whatever minValue is.
        /// </summary>
        public double GetMaxValue(Qualara.Common.Interval nucRange, double minValue = EPSILON)
        {
            if (!Init())
            {
                return EPSILON;
            }
            return Math.Max(TileScaler.GetMaxValue(nucRange), minValue);
        }

        public void SaveDataToCache()
        {
            // Returns quietly when there is no map model, no valid track id, no scaler, or nothing
            // has changed.
            if (bedGraphTrackModel == null ||
                bedGraphTrackModel.MapModel == null)
            {
                return;
            }

            if (!bedGraphTrackModel.TrackId.HasValue)
            {
                return;

            }
            if (!bedGraphTrackModel.TrackId.Value.IsValid || _tileScaler == null)
            {
                return;
            }

            //if data is not changed, don't save
            if (!_tileScaler.IsChanged)
            {
                return;
            }

            lock (syncSave)
            {
                //skip caching if the delay time is too short,  
                if (stopWatch.ElapsedMilliseconds <= nextSaveMillisec)
                {
                    return;
                }
                NumId mapSetId = bedGraphTrackModel.MapModel.MapSetId;
                string trackName = bedGraphTrackModel.Name;
                // Snapshot of the scaler's binary data together with its completely-loaded flag.
                var quantTileData = new QuantTileScalerData(bedGraphTrackModel.TrackId.Value, TileScaler.GetBinaryData(), TileScaler.IsDataCompletelyLoaded);
                plateStore.CacheQuantScaledTrackData(bedGraphTrackModel.TrackId.Value, quantTileData);
                nextSaveMillisec = stopWatch.ElapsedMilliseconds + MIN_DELAY_BETWEEN_SAVING_TO_CACHE_MILLISEC;
            }
        }

        /// <summary>
        /// The load runs on the task queue; DoLoadIntermediateDataComplete applies its result to
        /// the scaler.
        /// </summary>
        private void BeginLoadIntermediateData()
        {
            if (!bedGraphTrackModel.TrackId.HasValue)
            {
                return;
            }

            var taskInfo = new WorkTaskInfo<NumId, QuantTileScalerData>(
                workHandler: DoLoadIntermediateData,
                progressHandler: null,
                completeHandler: DoLoadIntermediateDataComplete,
                errorHandler: null,
                syncContext: null);


            queue.EnqueueTask(taskInfo, bedGraphTrackModel.TrackId.Value);
        }

        /// <summary>
        /// Checks the cache first and stops there if the cached data is complete. Otherwise it
        /// reads the database; data found there is marked complete and written back to the cache.
        /// Failures in either step are logged at debug level and swallowed. A partial cache result
        /// is still returned when the database read fails or finds nothing.
        /// </summary>
        private QuantTileScalerData DoLoadIntermediateData(NumId trackId, ITaskStatus s)
        {
            QuantTileScalerData scalerData = null;
            //First load from cache
            try
            {
                scalerData = plateStore.GetCachedQuantScaledTrackData(trackId);
                if (scalerData != null && scalerData.IsDataCompletelyLoaded)
                {
                    return scalerData; //No need to load from DB, since the whole data is loaded from cache.
                }
            }
            catch (Exception e)
            {
                LOG?.Debug("Error loading cached middledata for BedGraphTrack.", e);
            }

            //Then Query DB
            try
            {
                byte[] allData = plateStore.LoadBedGraphIntermediateData(trackId)?.CompressedBytes;

                if (allData != null)
                {
                    scalerData = new QuantTileScalerData(trackId, allData, true);
                    plateStore.CacheQuantScaledTrackData(trackId, scalerData);
                }
            }
            catch (Exception e)
            {
                LOG?.Debug("Error loading middledata from DB and save it to cache for BedGraphTrack.", e);
            }


            return scalerData;
        }


        /// <summary>
        /// Only non-empty data is applied; null or empty data leaves the scaler untouched. Going
        /// through TileScaler runs Init first.
        /// </summary>
        private void DoLoadIntermediateDataComplete(NumId trackId, QuantTileScalerData scalerData)
        {
            if (scalerData?.Data?.Length > 0)
            {
                TileScaler.SetBinaryData(scalerData?.Data);
            }
        }

        #region dispose
        public void Dispose()
        {
            if (isBaseDataLoded)
            {
                bedGraphTrackModel.TileProvider.AnyTileReady -= tileProvider_AnyBatchReady;
            }
            if (_tileScaler != null)
            {
                _tileScaler.Dispose();
            }
            // Cancels any pending background load so its completion does not touch the disposed
            // scaler.
            queue.Cancel();
        }

        #endregion
    }
}
