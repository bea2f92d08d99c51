/*
 * Copies records from the database into a Solr index: annotations, markers, QTLs, tracks, maps and
 * map sets, with their qualifiers. It either rebuilds them per map set (UpdateIndex) or compares
 * ids held in the database and in Solr and patches only the differences (SyncIndex). Lazy loaders
 * (GetAnnots, GetMarkers, GetItemsWithLogger, GetTracksMapsAndMapSet) stream items into
 * UpdateIndexInternal. That method drops tracks excluded by the search options, converts qualifier
 * values to typed lists, flags annotation names and functions, and hands each item to
 * PutItemToSolr. PutItemToSolr buffers items in itemLists and sends full batches, optionally on
 * one background Task. The injected DAOs, SolrClient and CrsDbFactory must be set before any call,
 * and Dispose waits for the last background send.
 */
using System;
using System.Collections.Generic;
using NorveRel.Search.SolrSearch;
using Qualara.Exceptions;
using Qualara.Db;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using Qualara.Common;
using Qualara.IO;
using static NorveRel.CommonModels.Maps;
using NorveRel.Search;
using NorveRel.DataStore;
using NorveRel.Qualifier;
using WwwShared.Map;
using Qualara.Collections.Generic;
using System.Diagnostics;
using Qualara.Threading;
using NorveRel.Tracks;
using Qualara.Db.Factory;


namespace EvtaTo.Search.SolrSearch
{
    public class SolrIndexUpdater : IDisposable
    {
        /// <summary>
        /// Number of track ids passed to each updateAll call when sync re-indexes tracks that are
        /// missing in Solr.
        /// </summary>
        private const int BATCH_SIZE_OF_TRACK_SYNC = 500;
        /// <summary>
        /// Serves two purposes: the page size for Solr id queries in getItemIdsFromSolr, and the
        /// cap on summed track counts when map sets are grouped into buckets during track sync.
        /// </summary>
        private const int PAGINATION_LENGTH = 5000000;
        /// <summary>
        /// Used both as the progress log interval and as the pause after the final
        /// commit in sync.
        /// </summary>
        private const int PROGRESS_UPDATE_DELAY_MILLISECONDS = 1000;
        /// <summary>
        /// Buffer filled by PutItemToSolr until a flush. After each flush it is replaced by a new
        /// list rather than cleared, because a background send may still be reading the old list.
        /// </summary>
        private List<BaseSolrItem> itemLists = new List<BaseSolrItem>();
        /// <summary>
        /// The list the running background send reads. It is reassigned only after the previous
        /// task has been waited on, so a task never sees its list swapped underneath it.
        /// </summary>
        private List<BaseSolrItem> itemListsForTread = new List<BaseSolrItem>();
        private ITrackDao _crsDbTrackDao;
        private TrackSearchOptionResolver _optionResolver;

        /// <summary>
        /// Collaborators set by the caller. Apart from the track DAO and property store, which are
        /// built lazily from CrsDbFactory, nothing here creates them.
        /// </summary>
        public ISolrCoreClient SolrClient { get; set; }
        public IQualaraDbSolrItemDao ItemDao { get; set; }
        public WwwShared.Dao.IWwwQualaraDbMapDao WwwCrsDbMapDao { get; set; }
        public TrackStore TrackStore { get; set; }
        public ICollection<IQualifierFilter> QualifierFilters { get; set; }
        public IQualaraDbFactory CrsDbFactory { get; set; }


        /// <summary>
        /// Null until the first GetQualType call. It is then filled from ItemDao and grows with a
        /// STRING entry for each unknown qualifier name.
        /// </summary>
        Dictionary<string, QualifierValueType> qualifierTypesDict;
        /// <summary>
        /// Caches ANNOTATION_SEARCH config rows per map set, organism and genome version for the
        /// lifetime of this instance. Entries are never evicted, so each key hits the property
        /// store once.
        /// </summary>
        IDictionary<SolrOrganismConfigKey, ICollection<OrganismConfigRow>> annotationConfigsDict = new Dictionary<SolrOrganismConfigKey, ICollection<OrganismConfigRow>>();

        private ITrackDao TrackDao
        {
            // Built on first access with whatever CrsDbFactory holds at that moment. Assigning
            // CrsDbFactory later does not rebuild it.
            get { return _crsDbTrackDao ?? (_crsDbTrackDao = new CrsDbTrackDao { QualaraDbFactory = this.CrsDbFactory }); }
        }
        private TrackSearchOptionResolver SearchOptionResolver
        {
            get
            {
                // Search options are loaded once per instance, so database changes made during a
                // long run are not seen.
                if (_optionResolver == null)
                    _optionResolver = new TrackSearchOptionResolver(TrackDao.LoadSearchOptions());
                return _optionResolver;
            }
        }
        public ISolrIndexUpdateParameters Config { get; set; }
        private SolrFilter _solrFilter;
        /// <summary>
        /// Built from QualifierFilters on first use. A later assignment to QualifierFilters has no
        /// effect on it.
        /// </summary>
        private SolrFilter SolrFilter { get { return _solrFilter == null ? _solrFilter = new SolrFilter(QualifierFilters) : _solrFilter; } }
        private int UpdatePortionLength
        {
            get
            {
                // A missing Config or a value below 1 falls back to 20000. For example, 0 gives
                // 20000 and 500 gives 500.
                var portionLength = Config?.UpdatePortionLength ?? 0;
                return portionLength >= 1 ? portionLength : 20000;
            }
        }
        private bool InstantHardCommit { get { return Config?.InstantHardCommit ?? false; } }
        private bool TestMode { get { return Config?.TestMode ?? false; } }
        /// <summary>
        /// Multi-threaded unless SingleThread is exactly true, so a null Config or a null
        /// SingleThread both mean multi-threaded sending.
        /// </summary>
        private bool MultipleThreads { get { return Config?.SingleThread != true; } }

        public IMessageLogger Logger { get; set; }
        public ICollection<NumId> ValidMapsets { get; set; }
        public ICollection<string> ValidQualifiers { get; set; }
        public ICollection<string> ValidTrackNames { get; set; }

        /// <summary>
        /// Loads the qualifier type table once. Every later call returns at once, even after
        /// GetQualType has added entries.
        /// </summary>
        private void InitQualifiersTypes()
        {
            if (qualifierTypesDict != null)
                return;
            qualifierTypesDict = new Dictionary<string, QualifierValueType>();
            foreach (var item in ItemDao.GetQualifiersType())
                qualifierTypesDict[item.Key] = item.Value;
        }

        /// <summary>
        /// Names unknown to the database default to STRING. That default is stored, so repeated
        /// lookups of the same unknown name do not touch the database again.
        /// </summary>
        private QualifierValueType GetQualType(string qualName)
        {
            InitQualifiersTypes();
            QualifierValueType result;
            if (!qualifierTypesDict.TryGetValue(qualName, out result))
            {
                result = QualifierValueType.STRING;
                qualifierTypesDict[qualName] = result;
            }
            return result;
        }

        /// <summary>
        /// Only DOUBLE and LONG qualifiers get a typed list; STRING qualifiers are left as they
        /// are. Values that fail to parse are dropped, so the typed list can be shorter than
        /// QualifierValues.
        /// </summary>
        private void CorrectQualType(QualifierSolrItem qualItem)
        {
            if (qualItem.QualifierValues != null && qualItem.QualifierValues.Count > 0)
            {
                QualifierValueType valueType = GetQualType(qualItem.QualifierName);
                if (valueType == QualifierValueType.DOUBLE)
                {
                    qualItem.QualifierValuesDouble = new List<double>();
                    foreach (string s in qualItem.QualifierValues)
                    {
                        double d;
                        // Invariant culture makes '.' the decimal point whatever the machine
                        // locale is. For example "2.5" becomes 2.5 and "abc" is skipped.
                        if (double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                            qualItem.QualifierValuesDouble.Add(d);
                    }
                }
                else if (valueType == QualifierValueType.LONG)
                {
                    qualItem.QualifierValuesLong = new List<long>();
                    foreach (string s in qualItem.QualifierValues)
                    {
                        long d;
                        // Parses with the default integer style, so a value such as "2.5" is
                        // rejected for a LONG qualifier and left out.
                        if (long.TryParse(s, out d))
                            qualItem.QualifierValuesLong.Add(d);
                    }
                }
            }
        }

        /// <summary>
        /// Only ever sets the flags to true, never back to false. The genome version passed is
        /// null, so the config lookup key carries no genome version.
        /// </summary>
        void CheckAnnotNameAndFunction(QualifierSolrItem qualItem)
        {
            if (QualifierIsGeneNameForAnnotation(qualItem.QualifierName, qualItem.MapSetId, null, qualItem.OrganismId))
                qualItem.IsName = true;
            if (QualifierIsFunctionForAnnotation(qualItem.QualifierName, qualItem.MapSetId, null, qualItem.OrganismId))
                qualItem.IsFunction = true;
        }

        /// <summary>
        /// Adds an item to the buffer and flushes when the buffer reaches UpdatePortionLength, or
        /// on finalize when anything is buffered. Returns the number of items sent in this call and
        /// 0 otherwise. In test mode a flush still empties the buffer but sends nothing and returns
        /// 0.
        /// </summary>
        private int PutItemToSolr(BaseSolrItem item, bool finalize = false)
        {
            int result = 0;
            if (item != null)
            {
                itemLists.Add(item);
            }
            // With the default portion of 20000, the 20000th buffered item triggers a send. A
            // finalize call with an empty buffer does nothing and returns 0.
            if (itemLists.Count >= UpdatePortionLength || (finalize && itemLists.Count > 0))
            {
                if (!TestMode)
                {
                    // Only the final flush, or every flush when InstantHardCommit is set, passes
                    // commit as true. The fourth argument always gets the opposite value.
                    bool commit = finalize || InstantHardCommit;
                    if (MultipleThreads)
                    {
                        // Waiting first keeps at most one send in flight. Task.Wait also rethrows
                        // any failure of the previous send here, wrapped in an AggregateException.
                        if (taskPutItemToSolr != null)
                        {
                            taskPutItemToSolr.Wait();
                            taskPutItemToSolr.Dispose();
                        }
                        itemListsForTread = itemLists;
                        taskPutItemToSolr = new Task(() =>
                        {
                            // The lambda reads the field itemListsForTread when it runs. It sees
                            // this batch because the field is not reassigned until this task has
                            // been waited on.
                            SolrClient.AddDocuments(itemListsForTread, null, commit, !commit, true);
                        });
                        taskPutItemToSolr.Start();
                        // This counts the items handed to the background task, not a count
                        // confirmed by Solr.
                        result = itemLists.Count;
                    }
                    else
                    {
                        result = SolrClient.AddDocuments(itemLists, null, commit, !commit, true);
                    }
                }
                // A fresh list instead of Clear, so the list captured by the background send stays
                // intact.
                itemLists = new List<BaseSolrItem>(UpdatePortionLength);
            }
            return result;
        }

        /// <summary>
        /// Returns a result that counts processed items, and turns any exception into a failed
        /// result instead of rethrowing. The processed count then holds whatever was sent before
        /// the failure.
        /// </summary>
        public SolrUpdateResult UpdateIndex(SolrItemType itemType, UpdateMode updateMode, ICancellableTask status = null)
        {
            SolrUpdateResult result = new SolrUpdateResult() { Success = true };
            try
            {
                var validMapsets = ValidMapsets;
                var swTask = Stopwatch.StartNew();
                // For MAP, TRACK and MAPSET with no map set filter, one MAP pass covers tracks,
                // maps and map sets in a single sweep. The per-map-set loop is skipped via goto.
                if (itemType == SolrItemType.MAP || itemType == SolrItemType.TRACK || itemType == SolrItemType.MAPSET)
                {
                    if (validMapsets == null)
                    {
                        result.ProcessedItems += (int)UpdateIndexInternal(SolrItemType.MAP, updateMode, null, null, null, ValidTrackNames, status);
                        goto exit;
                    }
                }
                // With no map set filter, OVERWRITE removes every Solr item of this type (narrowed
                // only by ValidTrackNames) before reloading. The per-map-set calls below then find
                // nothing left to delete.
                if (validMapsets == null || validMapsets.Count == 0)
                {
                    if (!TestMode)
                    {
                        if (updateMode == UpdateMode.OVERWRITE)
                        {
                            if (Logger != null)
                                Logger.WriteLine("    Deleting existing items (" + itemType + ") from Solr...");
                            SolrClient?.DeleteItems(itemType, null, null, null, null, ValidTrackNames);
                        }
                    }
                }

                IList<WwwMapSetItem> mapsets;
                // A null filter loads every map set; a non-null one loads only the listed map
                // sets.
                if (validMapsets == null)
                    mapsets = WwwCrsDbMapDao.GetMapSetItemList(false);
                else
                    mapsets = WwwCrsDbMapDao.GetMapSetItem(validMapsets, false);

                for (var i = 0; i < mapsets.Count; i++)
                {
                    var mapSetItem = mapsets[i];
                    // The position counter is logged only when there is more than one map set to
                    // process.
                    if (mapsets.Count > 1)
                    {
                        string infoMsg = $" #{i + 1:N0}/{mapsets.Count:N0}";
                        if (Logger != null)
                            Logger.WriteLine("  Process MapSet" + infoMsg + " \"" + mapSetItem.MapSetName + "\"");
                    }
                    // Each map set is indexed on its own, so the OVERWRITE delete inside
                    // UpdateIndexInternal is limited to that map set.
                    result.ProcessedItems += (int)UpdateIndexInternal(itemType, updateMode, new[] { mapSetItem.MapSetId }, null, null, ValidTrackNames, status);
                }
                // Both the single MAP pass and the per-map-set loop end here, so the summary line
                // is written in either case.
                exit:

                if (Logger != null)
                    Logger.WriteLine($"Processed {result.ProcessedItems:N0} items, time: {ProgressCalculator.MillisecToTime(swTask.ElapsedMilliseconds)}");
            }
            catch (Exception err)
            {
                result.Fail(err.Message, err);
            }
            return result;
        }

        /// <summary>
        /// Builds a query for the item type field, ANDed with an OR-list of valid map set ids and,
        /// for tracks only, an OR-list of valid track names. It asks for one row, since only the
        /// count filled in through the ref parameter is used.
        /// </summary>
        private int getItemCountFromSolr(SolrItemType itemType)
        {
            var filterValue = "";
            if (ValidMapsets != null && ValidMapsets.Count > 0)
                filterValue += " AND (" + SolrCoreClient.CreateQueryFieldInList(BaseSolrItem.FIELD_NAME_MAPSET_ID, ValidMapsets.Select(m => m.ToString()).ToList(), true, "OR") + ")";
            if (itemType == SolrItemType.TRACK &&  ValidTrackNames != null && ValidTrackNames.Any())
                filterValue += " AND (" + SolrCoreClient.CreateQueryFieldInList(BaseSolrItem.FIELD_NAME_TRACK_NAME, ValidTrackNames, true, "OR") + ")";
            var solrQuery = $"({BaseSolrItem.FIELD_NAME_ITEM_TYPE}:{(int)itemType}){filterValue}";
            var count = 0;
            SolrClient.SearchDocuments(solrQuery, ref count, null, 1, null, null, 0);
            return count;
        }

        /// <summary>
        /// Lazily yields Solr item ids for each map set bucket, running one paged query per bucket.
        /// A null or empty bucket list becomes a single unfiltered pass. Ids that are not numeric
        /// are skipped without notice.
        /// </summary>
        private IEnumerable<long> getItemIdsFromSolr(SolrItemType itemType, ICollection<ICollection<NumId>> validMapsetsBuckets)
        {
            if (validMapsetsBuckets == null || validMapsetsBuckets.Count == 0)
            {
                validMapsetsBuckets = new List<ICollection<NumId>>();
                // A null bucket means the map set filter below is left out entirely.
                validMapsetsBuckets.Add(null);
            }
            foreach (var validMapsets in validMapsetsBuckets)
            {
                var filterValue = "";
                if (validMapsets != null && validMapsets.Count > 0)
                    filterValue += " AND (" + SolrCoreClient.CreateQueryFieldInList(BaseSolrItem.FIELD_NAME_MAPSET_ID, validMapsets.Select(m => m.ToString()).ToList(), true, "OR") + ")";
                if (itemType == SolrItemType.TRACK && ValidTrackNames != null && ValidTrackNames.Any())
                    filterValue += " AND (" + SolrCoreClient.CreateQueryFieldInList(BaseSolrItem.FIELD_NAME_TRACK_NAME, ValidTrackNames, true, "OR") + ")";
                var solrQuery = $"({BaseSolrItem.FIELD_NAME_ITEM_TYPE}:{(int)itemType}){filterValue}";
                var fieldList = new List<string>();
                fieldList.Add(BaseSolrItem.FIELD_NAME_ITEM_ID);
                fieldList.Add(BaseSolrItem.FIELD_NAME_ITEM_TYPE);
                // Paging by offset: 12,000,000 ids are read at offsets 0, 5,000,000 and
                // 10,000,000. The third page returns 2,000,000 ids, which is fewer than a page, so
                // the loop stops.
                var pagingCount = PAGINATION_LENGTH;
                int cur = 0;
                while (true)
                {
                    var solrIdList = SolrClient.SearchIds(solrQuery, null, pagingCount, null, cur);
                    if (solrIdList == null)
                        break;
                    var solrIds = solrIdList.ToList();
                    foreach (var solrId in solrIds)
                    {
                        long id;
                        if (long.TryParse(solrId, out id))
                            yield return id;
                    }
                    // A short page ends the bucket. When the total is an exact multiple of the
                    // page size, one more query runs and returns fewer ids.
                    if (solrIds.Count < pagingCount)
                        break;
                    cur += pagingCount;
                }
            }
        }

        /// <summary>
        /// Value copy of the fields a qualifier needs from its parent marker, mapping or
        /// annotation. Parents can then be kept in dictionaries without holding whole items.
        /// </summary>
        struct QualifierParent : ISolrQualifierParent
        {
            /// <summary>
            /// Unique id of item type + parentId
            /// </summary>
            public string UniqueId { get; set; }
            public int ItemType { get; set; }
            public string MapSetId { get; set; }
            public string OrganismId { get; set; }
            public MapType MapType { get; set; }
            public string TrackName { get; set; }
            public string TrackId { get; set; }

            /// <summary>
            /// Copies every field of the given parent into the struct.
            /// </summary>
            public QualifierParent(ISolrQualifierParent parent)
            {
                this.UniqueId = parent.UniqueId;
                this.ItemType = parent.ItemType;
                this.MapSetId = parent.MapSetId;
                this.OrganismId = parent.OrganismId;
                this.MapType = parent.MapType;
                this.TrackName = parent.TrackName;
                this.TrackId = parent.TrackId;
            }
        }

        /// <summary>
        /// Returns a parent whose map set, organism, track name and track id strings are shared
        /// through stringCache. Millions of parents with repeated values then reuse one string
        /// instance each. Every one of those four strings must be non-null, because Dictionary
        /// throws on a null key.
        /// </summary>
        private QualifierParent createParentUsingDictStringCache(IDictionary<string, string> stringCache, ISolrQualifierParent parent)
        {
            string mapSetId;
            if (!stringCache.TryGetValue(parent.MapSetId, out mapSetId))
            {
                mapSetId = parent.MapSetId;
                stringCache[mapSetId] = mapSetId;
            }
            string organismId;
            if (!stringCache.TryGetValue(parent.OrganismId, out organismId))
            {
                organismId = parent.OrganismId;
                stringCache[organismId] = organismId;
            }
            string trackName;
            if (!stringCache.TryGetValue(parent.TrackName, out trackName))
            {
                trackName = parent.TrackName;
                stringCache[trackName] = trackName;
            }
            string trackId;
            if (!stringCache.TryGetValue(parent.TrackId, out trackId))
            {
                trackId = parent.TrackId;
                stringCache[trackId] = trackId;
            }

            // UniqueId and ItemType are copied directly; only the four repeated strings go through
            // the cache.
            return new QualifierParent()
            {
                UniqueId = parent.UniqueId,
                ItemType = parent.ItemType,
                MapSetId = mapSetId,
                OrganismId = organismId,
                MapType = parent.MapType,
                TrackName = trackName,
                TrackId = trackId,
            };
        }

        /// <summary>
        /// Lazy iterator in three phases. First it yields marker items while building markerDict
        /// (marker id to one parent per mapping) and mappingDict (mapping id to parent). Then it
        /// yields marker qualifiers, one per parent, so a marker with three mappings turns each of
        /// its qualifiers into three items. Last it yields mapping qualifiers. The finally block
        /// disposes the qualifier queues even when the consumer stops early.
        /// </summary>
        private IEnumerable<BaseSolrItem> GetMarkers(ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICollection<string> trackNames, ICancellableTask status)
        {
            ProgressCalculator calc = new ProgressCalculator();

            // GET MARKERS

            if (Logger != null)
                Logger.Write("    Loading markers ...");
            // A marker id can appear in several rows, one per mapping, so each id maps to a list
            // of parents.
            var markerDict = new Dictionary<NumId, List<QualifierParent>>();
            var mappingDict = new Dictionary<NumId, QualifierParent>();
            int allMappingsCount = 0;
            QueueThread<SimpleSolrQualifier> qualsQueue = null;
            QueueThread<SimpleSolrQualifier> mapQualsQueue = null;
            try
            {
                IEnumerable<SimpleSolrQualifier> markerQuals = ItemDao.GetQualsOfMarkerSolrItems(mapSetIds, mapIds, trackIds, trackNames, ValidQualifiers);
                var markerStringsCache = new Dictionary<string, string>();
                var markers = ItemDao.GetMarkerSolrItems(mapSetIds, mapIds, trackIds, trackNames);
                // In multi-thread mode the qualifier sequence is wrapped in a QueueThread and read
                // through its GetItems. This happens only when there is at least one marker.
                if (MultipleThreads && markers.Any())
                {
                    qualsQueue = new QueueThread<SimpleSolrQualifier>(markerQuals, 100000);
                    markerQuals = qualsQueue.GetItems();
                }
                foreach (var marker in markers)
                {
                    var markerId = new NumId(marker.ItemId);
                    if (!markerId.IsValid)
                        continue;
                    if (!markerDict.ContainsKey(markerId))
                    {
                        markerDict[markerId] = new List<QualifierParent>();
                        // AddItem counts distinct markers and AddSize counts mappings. A marker
                        // with two mappings adds 1 item and 2 to the size.
                        calc.AddItem(1);
                    }
                    allMappingsCount++;
                    calc.AddSize(1);
                    var markerParent = createParentUsingDictStringCache(markerStringsCache, marker);
                    markerDict[markerId].Add(markerParent);
                    // A mapping id seen twice keeps only its last parent.
                    mappingDict[new NumId(marker.MappingId)] = markerParent;
                    if (calc.OnUpdate(PROGRESS_UPDATE_DELAY_MILLISECONDS))
                    {
                        if (Logger != null)
                            Logger.Write(calc.GetLogString("\r    Loading markers: {0,8:N0}, {5,5:N2}{6} mappings/sec  "));
                        if (status != null)
                        {
                            // Cancellation is checked only on a progress tick, which is about once
                            // per second. It ends the whole sequence without running the qualifier
                            // phases.
                            if (status.IsCancelled())
                                yield break;
                            status.Progress = new ProgressInfo((int)calc.GetPercentage(), 100);
                        }
                    }
                    yield return marker;
                }
                // Overwrites the in-place progress line with spaces before the final summary is
                // printed.
                if (Console.BufferWidth > 0)
                {
                    if (Logger != null)
                        Logger.Write("\r" + new string(' ', Console.BufferWidth - 1));
                }
                if (Logger != null)
                    Logger.WriteLine(calc.GetFinalLogString("\r    Loaded {0,8:N0} markers, {5,3:N2}{6} mappings/sec, time: {7}"));
                // Without markers there are no parents to attach qualifiers to, so both qualifier
                // phases are skipped.
                if (markerDict.Count == 0)
                    yield break;
                // Ranks marker ids in ascending order for use as progress positions. Ids 30, 10
                // and 20 map to 10→0, 20→1 and 30→2.
                var sortedMarkerIndex = new Dictionary<NumId, int>(markerDict.Count);
                foreach (var markerId in markerDict.Keys.OrderBy(i => i))
                    sortedMarkerIndex[markerId] = sortedMarkerIndex.Count;

                // PUT QUALIFIERS OF MARKERS

                calc.Reset();
                calc.SetItemsCount(markerDict.Count);
                IEnumerable<SimpleSolrQualifier> mappingQuals = ItemDao.GetQualsOfMappingSolrItems(mapSetIds, mapIds, trackIds, trackNames, ValidQualifiers);
                if (MultipleThreads && markerDict.Count > 0)
                {
                    mapQualsQueue = new QueueThread<SimpleSolrQualifier>(mappingQuals, 100000);
                    mappingQuals = mapQualsQueue.GetItems();
                }

                // A qualifier whose parent marker was not loaded gets an empty parent list and so
                // produces no item.
                Func<SimpleSolrQualifier, IEnumerable<QualifierParent>> getMarkerParents = qual =>
                {
                    List<QualifierParent> parents;
                    return markerDict.TryGetValue(qual.ParentId, out parents) ? parents : new List<QualifierParent>();
                };
                // Pairs each qualifier with each of its marker's parents, one pair per mapping.
                var queuedQuals = from qual in markerQuals
                                  from ps in getMarkerParents(qual)
                                  select new KeyValuePair<ISolrQualifierParent, SimpleSolrQualifier>(ps, qual);

                // Both qualifier phases apply the validity function of the MARKER parent type.
                foreach (var qual in GetQueuedQuals(queuedQuals, "marker", status, sortedMarkerIndex, SolrFilter.GetIsValidFunc(QualifierParentType.MARKER)))
                    yield return qual;

                // PUT QUALIFIERS OF MAPPINGS

                var sortedMappingIndex = new Dictionary<NumId, int>(allMappingsCount);
                foreach (var mappingId in mappingDict.Keys.OrderBy(i => i))
                    sortedMappingIndex[mappingId] = sortedMappingIndex.Count;

                // Qualifiers whose mapping was not loaded become null and are filtered out. Only
                // matched pairs reach GetQueuedQuals.
                var queuedMappingQuals = mappingQuals
                    .Select(qual =>
                    {
                        QualifierParent mappingParent;
                        if (mappingDict.TryGetValue(qual.ParentId, out mappingParent))
                            return (KeyValuePair<ISolrQualifierParent, SimpleSolrQualifier>?)new KeyValuePair<ISolrQualifierParent, SimpleSolrQualifier>(mappingParent, qual);
                        return null;
                    })
                    .Where(q => q.HasValue)
                    .Select(q => q.Value);

                // When there are no mapping qualifiers, this phase and its log lines are skipped.
                if (mappingQuals.Any())
                {
                    foreach (var qual in GetQueuedQuals(queuedMappingQuals, "mapping", status, sortedMappingIndex, SolrFilter.GetIsValidFunc(QualifierParentType.MARKER)))
                        yield return qual;
                }
            }
            finally
            {
                // Runs on normal completion, on an early yield break, and when a consumer disposes
                // the enumerator part-way through.
                if (mapQualsQueue != null)
                    mapQualsQueue.Dispose();
                if (qualsQueue != null)
                    qualsQueue.Dispose();
            }
        }

        /// <summary>
        /// Lazy iterator in two phases. It yields annotation items while recording each valid one
        /// as a parent keyed by annotation id. It then yields the annotation qualifiers whose
        /// parent was loaded, filtered by the ANNOT validity function. Cancellation during loading
        /// ends the sequence early.
        /// </summary>
        private IEnumerable<BaseSolrItem> GetAnnots(ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICollection<string> trackNames, ICancellableTask status)
        {
            ProgressCalculator calc = new ProgressCalculator();
            var annotDict = new Dictionary<NumId, QualifierParent>();

            // GET ANNOTATIONS

            if (Logger != null)
                Logger.Write("    Loading annotation ...");
            var annotStringsCache = new Dictionary<string, string>();
            QueueThread<SimpleSolrQualifier> qualsThread = null;
            try
            {
                var qualifiersData = ItemDao.GetAnnotSolrItems(mapSetIds, mapIds, trackIds, trackNames);
                IEnumerable<SimpleSolrQualifier> qualifiers = ItemDao.GetQualsOfAnnotSolrItems(mapSetIds, mapIds, trackIds, trackNames, ValidQualifiers);
                // In multi-thread mode the qualifier sequence is read through a QueueThread, and
                // only when there is at least one annotation.
                if (MultipleThreads && qualifiersData.Any())
                {
                    qualsThread = new QueueThread<SimpleSolrQualifier>(qualifiers, 100000);
                    qualifiers = qualsThread.GetItems();
                }
                foreach (var annot in qualifiersData)
                {
                    var annotId = new NumId(annot.ItemId);
                    if (!annotId.IsValid)
                        continue;
                    // Each annotation row counts as one item. A repeated id overwrites its earlier
                    // parent in annotDict.
                    calc.AddItem(1);
                    var parent = createParentUsingDictStringCache(annotStringsCache, annot);
                    annotDict[annotId] = parent;
                    if (calc.OnUpdate(PROGRESS_UPDATE_DELAY_MILLISECONDS))
                    {
                        if (Logger != null)
                            Logger.Write(calc.GetLogString("\r    Loading features: {0,8:N0}   {3,5:N2}{4} features/sec  "));
                        if (status != null)
                        {
                            if (status.IsCancelled())
                                yield break;
                            status.Progress = new ProgressInfo((int)calc.GetPercentage(), 100);
                        }
                    }
                    yield return annot;
                }
                if (Console.BufferWidth > 0)
                {
                    if (Logger != null)
                        Logger.Write("\r" + new string(' ', Console.BufferWidth - 1));
                }
                if (Logger != null)
                    Logger.WriteLine(calc.GetFinalLogString("\r    Loaded {0,8:N0} features, {1,3:N2}{2} features/sec, time: {7} "));
                // Without annotations no qualifier can find a parent, so the qualifier phase is
                // skipped.
                if (annotDict.Count == 0)
                    yield break;

                // PUT QUALIFIERS OF ANNOTATIONS

                var sortIndex = new Dictionary<NumId, int>(annotDict.Count);
                foreach (var annotId in annotDict.Keys.OrderBy(i => i))
                    sortIndex[annotId] = sortIndex.Count;

                // Qualifiers with no loaded parent annotation are projected to null and dropped.
                var queuedQuals = qualifiers
                    .Select(qual =>
                    {
                        QualifierParent qualParent;
                        if (annotDict.TryGetValue(qual.ParentId, out qualParent))
                            return (KeyValuePair<ISolrQualifierParent, SimpleSolrQualifier>?)new KeyValuePair<ISolrQualifierParent, SimpleSolrQualifier>(qualParent, qual);
                        return null;
                    })
                    .Where(q => q.HasValue)
                    .Select(q => q.Value);
                foreach (var qual in GetQueuedQuals(queuedQuals, "annot", status, sortIndex, SolrFilter.GetIsValidFunc(QualifierParentType.ANNOT)))
                    yield return qual;
            }
            finally
            {
                if (qualsThread != null)
                    qualsThread.Dispose();
            }
        }

        /// <summary>
        /// Yields tracks, then maps, then map sets. When filtering by track ids or names, the maps
        /// and map sets of the yielded tracks are collected, so only the maps and sets holding
        /// those tracks follow. Count queries and progress checks run only when withLogger is true;
        /// otherwise progress stays at zero and cancellation is never checked.
        /// </summary>
        private IEnumerable<BaseSolrItem> GetTracksMapsAndMapSet(
            ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICollection<string> trackNames, 
            ICancellableTask status, bool withLogger)
        {
            ProgressCalculator calc = new ProgressCalculator();
            // Copies are made so that the ids added below never change the caller's collections.
            var mapSetHashSet = new HashSet<NumId>(mapSetIds ?? new List<NumId>());
            var mapHashSet = new HashSet<NumId>(mapIds ?? new List<NumId>());
            int itemsCount = 0;
            if (withLogger)
            {
                if (Logger != null)
                    Logger.Write("    Calculating Tracks count...");
                itemsCount = ItemDao.GetItemsCount(SolrItemType.TRACK, mapSetIds, mapIds, trackIds, trackNames);
                if (Logger != null)
                    Logger.WriteLine($"  Done: {itemsCount:N0} items, time: {calc.GetElapsedTimeString()}");
            }
            calc.Reset();
            calc.SetItemsCount(itemsCount);
            int processedItems = 0;
            foreach (var trackItem in ItemDao.GetTracks(mapSetIds, mapIds, trackIds, trackNames))
            {
                calc.AddItem(1);
                if (withLogger && calc.OnUpdate(PROGRESS_UPDATE_DELAY_MILLISECONDS))
                {
                    if (Logger != null)
                        Logger.Write(calc.GetLogString("\r    Processed {0,8:N0}, {1,6:N2}%, {3,5:N2}{4} items/sec, ETA: {2}     "));
                    if (status != null)
                    {
                        if (status.IsCancelled())
                            goto cancel;
                        status.Progress = new ProgressInfo((int)calc.GetPercentage(), 100);
                    }
                }
                // For example, trackIds {T1}, where T1 lies on map M3 in map set S2, makes the map
                // phase load M3 and the map set phase load S2, plus any ids passed in.
                if (trackIds?.Count > 0 || trackNames?.Count > 0)
                {
                    mapSetHashSet.Add(new NumId(trackItem.MapSetId));
                    mapHashSet.Add(new NumId(trackItem.MapId));
                }
                processedItems++;
                yield return trackItem;
            }
            var mapSetsDict = new Dictionary<string, int>();
            if (withLogger)
            {
                if (processedItems > 0)
                {
                    if (Logger != null)
                        Logger.WriteLine(calc.GetFinalLogString("\r    Processed {0,8:N0}, {1,5:N2}{2} items/sec, time: {7}          "));
                }
                calc.Reset();
                if (Logger != null)
                    Logger.Write("    Calculating Maps count...");
                itemsCount = ItemDao.GetItemsCount(SolrItemType.MAP, mapSetHashSet.ToList(), mapHashSet.ToList(), null, null);
                if (Logger != null)
                    Logger.WriteLine($"  Done: {itemsCount:N0} items, time: {calc.GetElapsedTimeString()}");
            }

            calc.Reset();
            calc.SetItemsCount(itemsCount);
            processedItems = 0;
            foreach (var mapItem in ItemDao.GetMaps(mapSetHashSet.ToList(), mapHashSet.ToList()))
            {
                calc.AddItem(1);
                // Counts the maps yielded in this run per map set. With a map filter, MapsCount
                // therefore reflects only the maps loaded here, not every map of the set.
                if (mapSetsDict.ContainsKey(mapItem.MapSetId))
                    mapSetsDict[mapItem.MapSetId]++;
                else
                    mapSetsDict[mapItem.MapSetId] = 1;
                if (withLogger && calc.OnUpdate(PROGRESS_UPDATE_DELAY_MILLISECONDS))
                {
                    if (Logger != null)
                        Logger.Write(calc.GetLogString("\r    Processed {0,8:N0}, {1,6:N2}%, {3,5:N2}{4} items/sec, ETA: {2}     "));
                    if (status != null)
                    {
                        if (status.IsCancelled())
                            goto cancel;
                        status.Progress = new ProgressInfo((int)calc.GetPercentage(), 100);
                    }
                }
                // Map sets are added from maps only when a map filter is active; otherwise the map
                // set set stays as given.
                if (mapHashSet.Count > 0)
                {
                    mapSetHashSet.Add(new NumId(mapItem.MapSetId));
                }
                processedItems++;
                yield return mapItem;
            }
            if (withLogger)
            {
                if (processedItems > 0)
                {
                    if (Logger != null)
                        Logger.WriteLine(calc.GetFinalLogString("\r    Processed {0,8:N0}, {1,5:N2}{2} items/sec, time: {7}          "));
                }
                calc.Reset();
                if (Logger != null)
                    Logger.Write("    Calculating Map Sets count...");
                itemsCount = ItemDao.GetItemsCount(SolrItemType.MAPSET, mapSetHashSet.ToList(), null, null, null);
                if (Logger != null)
                    Logger.WriteLine($"  Done: {itemsCount:N0} items, time: {calc.GetElapsedTimeString()}");
            }
            calc.Reset();
            calc.SetItemsCount(itemsCount);
            processedItems = 0;
            foreach (var msItem in ItemDao.GetMapSets(mapSetHashSet.ToList()))
            {
                calc.AddItem(1);
                if (mapSetsDict.ContainsKey(msItem.MapSetId))
                    msItem.MapsCount = mapSetsDict[msItem.MapSetId];
                else
                    msItem.MapsCount = 0;
                if (withLogger && calc.OnUpdate(PROGRESS_UPDATE_DELAY_MILLISECONDS))
                {
                    if (Logger != null)
                        Logger.Write(calc.GetLogString("\r    Processed {0,8:N0}, {1,6:N2}%, {3,5:N2}{4} items/sec, ETA: {2}     "));
                    if (status != null)
                    {
                        if (status.IsCancelled())
                            goto cancel;
                        status.Progress = new ProgressInfo((int)calc.GetPercentage(), 100);
                    }
                }
                processedItems++;
                yield return msItem;
            }
            if (withLogger)
            {
                if (processedItems > 0)
                {
                    if (Logger != null)
                        Logger.WriteLine(calc.GetFinalLogString("\r    Processed {0,8:N0}, {1,5:N2}{2} items/sec, time: {7}          "));
                }
            }
            // Cancellation jumps here and ends the iteration without the final log lines.
            cancel:;
        }

        /// <summary>
        /// Wraps an item stream with progress logging based on a count taken from the database.
        /// When that count is zero or less, nothing is yielded even if the stream has items.
        /// Qualifier items are not counted, so the percentage follows parent items only.
        /// </summary>
        private IEnumerable<BaseSolrItem> GetItemsWithLogger(SolrItemType itemType, IEnumerable<BaseSolrItem> itemsFromDB, 
            ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICollection<string> trackNames, ICancellableTask status)
        {
            ProgressCalculator calc = new ProgressCalculator();
            if (Logger != null)
                Logger.Write("    Calculating items count...");
            var itemsCount = ItemDao.GetItemsCount(itemType, mapSetIds, mapIds, trackIds, trackNames);
            if (Logger != null)
                Logger.WriteLine($"  Done: {itemsCount:N0} items, {calc.GetElapsedTimeString()}");
            if (itemsCount <= 0)
                yield break;

            calc.Reset();
            calc.SetItemsCount(itemsCount);
            // Progress timing is paused until the first item arrives, so query start-up time does
            // not lower the reported rate.
            calc.Pause();
            bool firstItemFromDb = true;
            foreach (var item in itemsFromDB)
            {
                if (firstItemFromDb)
                {
                    firstItemFromDb = false;
                    calc.Resume();
                }

                if (!(item is QualifierSolrItem))
                    calc.AddItem(1);
                if (calc.OnUpdate(PROGRESS_UPDATE_DELAY_MILLISECONDS))
                {
                    if (Logger != null)
                        Logger.Write(calc.GetLogString("\r    Processed {0,8:N0}, {1,6:N2}%, {3,5:N2}{4} items/sec, ETA: {2}     "));
                    if (status != null)
                    {
                        // Unlike the other loaders, cancellation here breaks out of the loop, so
                        // the closing log line is still written.
                        if (status.IsCancelled())
                            break;
                        status.Progress = new ProgressInfo((int)calc.GetPercentage(), 100);
                    }

                }
                yield return item;
            }
            if (Logger != null)
                Logger.WriteLine(calc.GetLogString("\r    Processed {0,8:N0}, {1,6:N2}%, {3,5:N2}{4} items/sec, ETA: {2}     "));
        }

        /// <summary>
        /// Turns (parent, qualifier) pairs into qualifier Solr items and drops those that fail
        /// isValidQualFunc. Progress is set from the parent's rank in indexDict. With 1000 parents,
        /// a qualifier whose parent ranks 250 shows about 25 percent, which works as an estimate
        /// when qualifiers arrive ordered by parent id.
        /// </summary>
        private IEnumerable<QualifierSolrItem> GetQueuedQuals(IEnumerable<KeyValuePair<ISolrQualifierParent, SimpleSolrQualifier>> items,
            string qualLabel, ICancellableTask status, Dictionary<NumId, int> indexDict,
            Func<string, string, bool> isValidQualFunc)
        {
            ProgressCalculator calc = new ProgressCalculator();
            calc.Reset();
            calc.SetItemsCount(indexDict.Count);
            if (Logger != null)
                Logger.Write("    Loading " + qualLabel + " qualifiers ...");
            calc.Pause();
            bool firstItemFromDb = true;
            int notValid = 0;
            // Adds a "Skipped: n" part to the log only when something was skipped.
            string getSkippedLogString(int skippedCount)
            {
                return skippedCount > 0 ? "Skipped: " + ProgressCalculator.ToShorterWithMultiplicatorKM(skippedCount) + ", " : "";
            }
            foreach (var data in items)
            {
                if (firstItemFromDb)
                {
                    firstItemFromDb = false;
                    calc.Resume();
                }

                int index;
                // A parent id missing from indexDict leaves the progress position where it was.
                if (indexDict.TryGetValue(data.Value.ParentId, out index))
                    calc.SetProcessedItems(index);

                if (isValidQualFunc != null)
                {
                    // Only the first value is checked. First throws on an empty value list, so
                    // every qualifier must carry at least one value.
                    if (!isValidQualFunc(data.Value.Name, data.Value.Values.First()))
                    {
                        notValid++;
                        // An invalid qualifier is not yielded but still counts toward size and
                        // progress.
                        goto exit;
                    }
                }
                yield return CrsDbSolrItemDao.CreateQualifierItem(data.Key, data.Value);
                exit:
                calc.AddSize(1);
                if (calc.OnUpdate(PROGRESS_UPDATE_DELAY_MILLISECONDS))
                {
                    if (Logger != null)
                        Logger.Write(calc.GetLogString("\r    Loading " + qualLabel + " quals: {7,8:N0}, {1,5:N2}%, {5,3:N2}{6} quals/sec, " +
                        getSkippedLogString(notValid) + "ETA: {2} "));
                    if (status != null)
                    {
                        // Cancellation is checked on a progress tick and ends the sequence without
                        // the closing log.
                        if (status.IsCancelled())
                            yield break;
                        status.Progress = new ProgressInfo((int)calc.GetPercentage(), 100);
                    }
                }
            }
            if (Console.BufferWidth > 0)
            {
                if (Logger != null)
                    Logger.Write("\r" + new string(' ', Console.BufferWidth - 1));
            }
            if (Logger != null)
                Logger.WriteLine($"\r    Loaded {calc.ProcessedSize,8:N0} {qualLabel} quals, "
                    + getSkippedLogString(notValid)
                    + calc.GetFinalLogString("{5,5:N2}{2} quals/sec, time: {7}  "));
        }

        /// <summary>
        /// Syncs map sets, then maps, then tracks, checking for cancellation after each step and
        /// returning a "Canceled by user" failure when cancelled. Exceptions are caught and
        /// returned as a failed result.
        /// </summary>
        public SolrUpdateResult SyncIndex(ICancellableTask status = null)
        {
            SolrUpdateResult result = new SolrUpdateResult() { Success = true };
            var failed = new SolrUpdateResult() { Message = "Canceled by user", Success = false };

            try
            {
                var swTask = Stopwatch.StartNew();
                syncMapSetsMapsTracks(SolrItemType.MAPSET, "map set", status);
                if (status?.IsCancelled() == true)
                    return failed;
                syncMapSetsMapsTracks(SolrItemType.MAP, "map", status);
                if (status?.IsCancelled() == true)
                    return failed;
                syncMapSetsMapsTracks(SolrItemType.TRACK, "track", status);
                if (status?.IsCancelled() == true)
                    return failed;
                Logger?.WriteLine("Solr synchronization process completed, time: " + ProgressCalculator.MillisecToTime(swTask.ElapsedMilliseconds));
            }
            catch (Exception err)
            {
                result.Fail(err.Message, err);
            }
            return result;
        }

        /// <summary>
        /// Collects item ids from the database and from Solr and computes the difference. Ids
        /// missing in Solr are rebuilt through updateAll, which reindexes annotations, markers,
        /// QTLs and maps for them. Ids found only in Solr are deleted. Each step returns early when
        /// the status reports cancellation.
        /// </summary>
        private void syncMapSetsMapsTracks(SolrItemType itemType, string itemLabel, ICancellableTask status)
        {
            Logger?.WriteLine("Synchronizing " + itemLabel + "s..." + (TestMode ? "(Test mode)" : ""));
            Logger?.WriteLine("   Collecting data from DB and Solr server ...");

            int dbCount;
            IEnumerable<NumId> dbIds;
            int solrCount;
            IEnumerable<long> solrIds;
            // By default there is a single bucket holding ValidMapsets; null means no map set
            // filter in the Solr id query.
            var valudMapsetBuckets = new List<ICollection<NumId>>(){ValidMapsets};

            if (itemType == SolrItemType.MAPSET)
            {
                // Map set ids come from the map set list itself, filtered by ValidMapsets when it
                // is set.
                if (ValidMapsets == null)
                    dbIds = WwwCrsDbMapDao.GetMapSetItemList(false).Select(ms => ms.MapSetId).ToList();
                else
                    dbIds = WwwCrsDbMapDao.GetMapSetItem(ValidMapsets, false).Select(ms => ms.MapSetId).ToList();
                dbCount = dbIds.Count();
            }
            else if (itemType == SolrItemType.MAP)
            {
                dbIds = WwwCrsDbMapDao.GetMapIdList(ValidMapsets);
                if (status?.IsCancelled() == true)
                    return;
                dbCount = WwwCrsDbMapDao.GetMapsCount(ValidMapsets);
            }
            else if (itemType == SolrItemType.TRACK)
            {
                // Track counts per map set, used to size the buckets for the Solr id queries.
                var tracksCountGroupByMapset = WwwCrsDbMapDao.GetTracksCountInMapSets(ValidMapsets).ToList();
                // Valid map sets without any tracks are added with a count of 0, so they still
                // land in a bucket and their Solr tracks are queried.
                if (tracksCountGroupByMapset.Count < ValidMapsets?.Count)
                {
                    // check for empty mapsets
                    var tracksCkeckDictionary = new HashSet<NumId>(tracksCountGroupByMapset.Select(p => p.Key));
                    foreach (var msId in ValidMapsets)
                    {
                        if (!tracksCkeckDictionary.Contains(msId))
                            tracksCountGroupByMapset.Add(new KeyValuePair<NumId, int>(msId, 0));
                    }
                }
                if (status?.IsCancelled() == true) return;
                dbCount = tracksCountGroupByMapset.Sum(p => p.Value);
                // Sorts by descending track count so each bucket starts with the largest remaining
                // map set.
                tracksCountGroupByMapset.Sort((p1, p2) => p2.Value - p1.Value);
                valudMapsetBuckets = new List<ICollection<NumId>>();
                {
                    var mapsetList = tracksCountGroupByMapset.ToList();
                    while (mapsetList.Count > 0)
                    {
                        var list = new List<int>();
                        int count = mapsetList[0].Value;
                        list.Add(0);
                        // A map set whose own count reaches the cap forms a bucket by itself.
                        if (count < PAGINATION_LENGTH)
                            for (int i = 1; i < mapsetList.Count; i++)
                            {
                                if (count + mapsetList[i].Value < PAGINATION_LENGTH)
                                {
                                    list.Add(i);
                                    count += mapsetList[i].Value;
                                }
                            }
                        var idsList = new List<NumId>();
                        // Indices in list are ascending, so removing them from last to first keeps
                        // the earlier indices valid.
                        for (int i = list.Count - 1; i >= 0; i--)
                        {
                            idsList.Add(mapsetList[list[i]].Key);
                            mapsetList.RemoveAt(list[i]);
                        }
                        valudMapsetBuckets.Add(idsList);
                    }
                }
                // Database track ids are gathered per bucket with skipped tracks left out. dbCount
                // still includes those tracks, and the difference shows up as "skipped" in the
                // diff log.
                dbIds = getTracksByMapsetBuckets(valudMapsetBuckets);
            }
            else
                throw new Exception("Can not sync item " + itemType + ", can sync MAP_SET, MAP and TRACK only");

            if (status?.IsCancelled() == true) return;
            // Lazy: Solr is queried only while GetDiffIdsOnSolrAndDb enumerates the ids.
            solrIds = getItemIdsFromSolr(itemType, valudMapsetBuckets);
            if (status?.IsCancelled() == true) return;
            // The count uses the whole ValidMapsets filter, not the buckets, and serves only
            // progress and logging.
            solrCount = getItemCountFromSolr(itemType);
            if (status?.IsCancelled() == true) return;

            if (Logger != null)
                Logger.WriteLine($"      Items  DB: {dbCount:N0} Solr: {solrCount:N0}");
            if (status?.IsCancelled() == true)
                return;
            // Key holds ids present only in the database (missing in Solr); Value holds ids
            // present only in Solr. Both are null after cancellation, which the status check below
            // catches.
            KeyValuePair<IList<string>, IList<string>> syncResult
                = GetDiffIdsOnSolrAndDb(dbCount, dbIds.Select(id => id.Value), solrCount, solrIds, status);
            if (status?.IsCancelled() == true)
                return;
            Logger?.Write("      Synchronization result:");
            if (syncResult.Key?.Count == 0 && syncResult.Value?.Count == 0)
                Logger?.WriteLine(" same sets");
            else
            {
                if (syncResult.Key?.Count > 0)
                    Logger?.Write($" {syncResult.Key.Count:N0} {itemLabel}s missing in Solr");
                if (syncResult.Value?.Count > 0)
                    Logger?.Write($" {syncResult.Value.Count:N0} {itemLabel}s should be deleted from Solr");
                Logger?.WriteLine("");
            }

            if (syncResult.Key?.Count > 0)
            {
                Logger?.WriteLine($"Updating {syncResult.Key.Count:N0} {itemLabel}(s)");
                if (itemType == SolrItemType.MAPSET)
                {
                    // Each missing map set is rebuilt with its own full updateAll pass.
                    var addedMapSets = WwwCrsDbMapDao.GetMapSetItem(syncResult.Key.Select(id => new NumId(id)), false);
                    for (var i = 0; i < addedMapSets.Count; i++)
                    {
                        var mapSetItem = addedMapSets[i];
                        if (addedMapSets.Count > 1)
                        {
                            string infoMsg = $" #{i + 1:N0}/{addedMapSets.Count:N0}";
                            if (Logger != null)
                                Logger.WriteLine("  Process MapSet" + infoMsg + " \"" + mapSetItem.MapSetName + "\"");
                        }
                        updateAll(new[] { mapSetItem.MapSetId }, null, null, status);
                        if (status?.IsCancelled() == true)
                            break;
                    }
                }
                else if (itemType == SolrItemType.MAP)
                {
                    // All missing maps are rebuilt in one updateAll call.
                    var addedMaps = syncResult.Key.Select(id => new NumId(id)).ToList();
                    updateAll(null, addedMaps, null, status);
                }
                else if (itemType == SolrItemType.TRACK)
                {
                    var addedTracks = syncResult.Key.Select(id => new NumId(id)).ToList();
                    int processedCount = 0;
                    // Missing tracks go in batches of 500. For 1,200 tracks the batches are 500,
                    // 500 and 200, and before the third batch the log shows 1,000 tracks done
                    // (83%).
                    foreach (var tracksBatchEnum in addedTracks.SplitSequence(BATCH_SIZE_OF_TRACK_SYNC))
                    {
                        var tracksBatch = tracksBatchEnum.ToList();
                        // Batch progress is logged only when there is more than one batch.
                        if (tracksBatch.Count < addedTracks.Count)
                        {
                            Logger?.WriteLine(
                                $"  processing batch of {tracksBatch.Count:N0} tracks, {processedCount:N0}"
                                + $" ({processedCount*100/addedTracks.Count}%) tracks done");
                        }
                        processedCount += tracksBatch.Count;
                        updateAll(null, null, tracksBatch, status);
                        if (status?.IsCancelled() == true)
                            break;
                    }
                }
            }
            if (status?.IsCancelled() == true)
                return;
            if (syncResult.Value.Count > 0)
            {
                var sw = Stopwatch.StartNew();
                Logger?.Write($"   Deleting {syncResult.Value.Count:N0} {itemLabel}(s) from Solr ... ");
                if (!TestMode)
                {
                    ProgressCalculator psc = new ProgressCalculator();
                    psc.SetItemsCount(syncResult.Value.Count);
                    // Deletes in chunks of 10000 ids. Each chunk goes into the id slot that
                    // matches the item type, and no item type filter is passed.
                    int stepLen = 10000;
                    Logger?.WriteLine("");

                    foreach (var deleteItems in QueryUtils.SplitInClause(syncResult.Value, stepLen))
                    {
                        var deleteListAsList = deleteItems.ToList();
                        var mapSetIdList = itemType == SolrItemType.MAPSET ? (ICollection<string>)deleteListAsList : null;
                        var mapIdList = itemType == SolrItemType.MAP ? (ICollection<string>)deleteListAsList : null;
                        var trackIdList = itemType == SolrItemType.TRACK ? (ICollection<string>)deleteListAsList : null;
                        SolrClient.DeleteItems(null, null, mapSetIdList, mapIdList, trackIdList, null);
                        psc.AddItem(deleteListAsList.Count());
                        if (psc.OnUpdate(PROGRESS_UPDATE_DELAY_MILLISECONDS))
                        {
                            Logger?.Write(psc.GetLogString("\r      Deleted {0,8:N0}, {1,6:N2}%, {3,5:N2}{4} items/sec, ETA: {2}     "));
                            if (status != null)
                            {
                                if (status.IsCancelled())
                                    break;
                                status.Progress = new ProgressInfo((int)psc.GetPercentage(), 100);
                            }
                        }
                    }
                    Logger?.Write(psc.GetLogString("\r      Deleted {0,8:N0}, {1,6:N2}%, {3,5:N2}{4} items/sec, ETA: {2}     "));
                    Logger?.WriteLine($"Done, time: {ProgressCalculator.MillisecToTime(sw.ElapsedMilliseconds)}");
                }
                else
                    Logger?.WriteLine("Skip (Test mode)");
            }

            if (status?.IsCancelled() == true)
                return;
            // A commit and a one-second pause happen here only when there were both additions and
            // deletions. Additions otherwise rely on the commit made by the finalizing
            // PutItemToSolr call.
            if (syncResult.Key?.Count > 0 && syncResult.Value?.Count > 0)
            {
                SolrClient.Commit();
                Thread.Sleep(PROGRESS_UPDATE_DELAY_MILLISECONDS);
            }
        }

        /// <summary>
        /// In OVERWRITE mode, outside test mode, first deletes the existing Solr items in scope. It
        /// then streams items from the loader for the given type, drops tracks the search options
        /// exclude from indexing, fixes qualifier types and annotation flags, and buffers
        /// everything through PutItemToSolr. Returns the number of items sent.
        /// </summary>
        private long UpdateIndexInternal(SolrItemType itemType, UpdateMode updateMode, ICollection<NumId> mapSetIds,
            ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICollection<string> trackNames, ICancellableTask status = null)
        {
            int result = 0;
            Stopwatch sw = Stopwatch.StartNew();
            if (!TestMode)
            {
                if (updateMode == UpdateMode.OVERWRITE)
                {
                    var mapSetStringIds = mapSetIds?.Select(m => m.ToString()).ToList();
                    var mapStringIds = mapIds?.Select(m => m.ToString()).ToList();
                    var trackStringIds = trackIds?.Select(m => m.ToString()).ToList();
                    sw.Restart();
                    // MAP without a track filter deletes maps in scope, and also map sets when no
                    // map filter is given. With track ids it deletes TRACK items in chunks of
                    // 10000. With only track names and no track ids, nothing is deleted.
                    if (itemType == SolrItemType.MAP)
                    {
                        if ((trackNames == null || trackNames.Count == 0) && (trackStringIds == null || trackStringIds.Count == 0))
                        {
                            if (mapStringIds == null || mapStringIds.Count == 0)
                                SolrClient.DeleteItems(SolrItemType.MAPSET, null, mapSetStringIds, null, null, null);
                            SolrClient.DeleteItems(SolrItemType.MAP, null, mapSetStringIds, mapStringIds, trackStringIds, trackNames);
                        }
                        if (trackStringIds?.Count > 0)
                        {
                            foreach (var deletingIds in QueryUtils.SplitInClause(trackStringIds, 10000))
                                SolrClient.DeleteItems(SolrItemType.TRACK, null, mapSetStringIds, mapStringIds, deletingIds.ToList(), trackNames);
                        }
                    }
                    else
                    {
                        // Other types count first and delete only when Solr holds matching items,
                        // logging the deletion time in seconds.
                        var count = SolrClient.GetItemsCount(itemType, null, mapSetStringIds, mapStringIds, trackStringIds, trackNames);
                        if (count > 0)
                        {
                            if (Logger != null)
                                Logger.Write($"    Deleting {count:N0} items ({itemType}) from Solr...");
                            SolrClient.DeleteItems(itemType, null, mapSetStringIds, mapStringIds, trackStringIds, trackNames);
                            if (Logger != null)
                                Logger.WriteLine($"  Done. {sw.ElapsedMilliseconds / 1000} sec");
                        }
                    }
                }
            }
            IEnumerable<BaseSolrItem> dbItemsEnum = null;
            // ANNOTATION, MARKER, QTL and MAP each have a loader; the MAP loader covers tracks,
            // maps and map sets together. Any other type throws.
            if (itemType == SolrItemType.ANNOTATION)
            {
                dbItemsEnum = GetAnnots(mapSetIds, mapIds, trackIds, trackNames, status);
            }
            else if (itemType == SolrItemType.MARKER)
            {
                dbItemsEnum = GetMarkers(mapSetIds, mapIds, trackIds, trackNames, status);
            }
            else if (itemType == SolrItemType.QTL)
            {
                dbItemsEnum = GetItemsWithLogger(itemType, ItemDao.GetQTLWithQualSolrItems(mapSetIds, mapIds, trackIds, trackNames, ValidQualifiers), mapSetIds, mapIds, trackIds, trackNames, status);
            }
            else if (itemType == SolrItemType.MAP)
            {
                dbItemsEnum = GetTracksMapsAndMapSet(mapSetIds, mapIds, trackIds, trackNames, status, true);
            }

            if (dbItemsEnum == null)
                throw new QualaraProgrammerException(string.Format("UpdateIndexInternal: Solr item type {0} is not supported yet", itemType));
            foreach (var item in dbItemsEnum)
            {
                if (!SearchOptionResolver.IsTrackSkippedIndex(item.TrackName, item.MapSetId))
                {
                    var qualItem = item as QualifierSolrItem;
                    if (qualItem != null)
                    {
                        CorrectQualType(qualItem);
                        if (itemType == SolrItemType.ANNOTATION)
                            CheckAnnotNameAndFunction(qualItem);
                    }
                    result += PutItemToSolr(item);
                }
            }
            // Cancellation skips the final flush. Items still buffered stay in itemLists and go
            // out with this instance's next flush.
            if (status == null || !status.IsCancelled())
                result += PutItemToSolr(null, true);
            return result;
        }

        /// <summary>
        /// Rebuilds everything in scope in a fixed order: annotations, markers, QTLs, then tracks,
        /// maps and map sets. Each step is in OVERWRITE mode, and the sequence stops at the first
        /// cancellation.
        /// </summary>
        private void updateAll(ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICancellableTask status)
        {
            UpdateIndexInternal(SolrItemType.ANNOTATION, UpdateMode.OVERWRITE, mapSetIds, mapIds, trackIds, null, status);
            if (status != null && status.IsCancelled())
                return;
            UpdateIndexInternal(SolrItemType.MARKER, UpdateMode.OVERWRITE, mapSetIds, mapIds, trackIds, null, status);
            if (status != null && status.IsCancelled())
                return;
            UpdateIndexInternal(SolrItemType.QTL, UpdateMode.OVERWRITE, mapSetIds, mapIds, trackIds, null, status);
            if (status != null && status.IsCancelled())
                return;
            UpdateIndexInternal(SolrItemType.MAP, UpdateMode.OVERWRITE, mapSetIds, mapIds, trackIds, null, status);
        }

        /// <summary>
        /// Lazily yields track ids, one database query per bucket, leaving out tracks the search
        /// options exclude from indexing.
        /// </summary>
        private IEnumerable<NumId> getTracksByMapsetBuckets(IEnumerable<ICollection<NumId>> mapsetBuckets)
        {
            foreach (var bucket in mapsetBuckets)
            {
                var bucketTrackItems = WwwCrsDbMapDao.GetTrackNamesList(bucket).Where(nInfo => !SearchOptionResolver.IsTrackSkippedIndex(nInfo.TrackName, nInfo.MapSetId));
                var bucketTrackIds = bucketTrackItems.Select(nInfo => nInfo.TrackId);
                foreach (var bkTrackId in bucketTrackIds)
                {
                    yield return bkTrackId;
                }
            }
        }

        /// <summary>
        /// Walks both id sequences in lockstep, one id from each side per round. Each id cancels a
        /// pending id from the other side, or else is held as pending on its own side. With DB
        /// [1,2,4] and Solr [1,3,4], the result is Key ["2"] and Value ["3"]. Order does not change
        /// the result; matching orders only keep the pending sets small.
        /// </summary>
        private KeyValuePair<IList<string>, IList<string>> GetDiffIdsOnSolrAndDb(int dbCount, IEnumerable<long> dbIdsSorted, int solrCount, IEnumerable<long> solrIdsSorted, ICancellableTask status)
        {
            var calc = new ProgressCalculator();
            var dbEnumerator = dbIdsSorted.GetEnumerator();
            var solrEnumerator = solrIdsSorted.GetEnumerator();
            bool hasDbNext = dbEnumerator.MoveNext();
            bool hasSolrNext = solrEnumerator.MoveNext();
            var solrOnlySets = new FragmentedHashSetLong(256);
            var dbOnlySets = new FragmentedHashSetLong(256);
            // The total is computed as a long so that adding two large int counts cannot overflow.
            calc.SetItemsCount((long)solrCount + dbCount);
            int notSkipped = 0;
            while (hasDbNext || hasSolrNext)
            {
                if (hasDbNext)
                {
                    long dbItemId = dbEnumerator.Current;
                    // An id already pending on the same side is reported as a duplicate and
                    // otherwise ignored.
                    if (solrOnlySets.Contains(dbItemId))
                        solrOnlySets.Remove(dbItemId);
                    else if (!dbOnlySets.Add(dbItemId))
                        Logger?.Write(calc.GetLogString($"\n   Warning: Duplicated Map (ID:{dbItemId})\n"));
                    calc.AddItem(1);
                    hasDbNext = dbEnumerator.MoveNext();
                    // Counts database ids actually enumerated. When this differs from dbCount, for
                    // example because skipped tracks were left out, the final log reports the gap
                    // as skipped.
                    notSkipped++;
                }
                if (hasSolrNext)
                {
                    long solrItemId = solrEnumerator.Current;
                    if (dbOnlySets.Contains(solrItemId))
                        dbOnlySets.Remove(solrItemId);
                    else if (!solrOnlySets.Add(solrItemId))
                        Logger?.Write(calc.GetLogString($"\n   Warning: Duplicated Map (ID:{solrItemId})\n"));
                    calc.AddItem(1);
                    hasSolrNext = solrEnumerator.MoveNext();
                }
                if (calc.OnUpdate(PROGRESS_UPDATE_DELAY_MILLISECONDS))
                    Logger?.Write(calc.GetLogString($"\r      Synchronized {calc.ProcessedItems / 2,8:N0}, {{1,6:N2}}%, ETA:{{2}} (In memory {solrOnlySets.Count + dbOnlySets.Count:N0})   "));
                if (status != null && status.IsCancelled())
                    return new KeyValuePair<IList<string>, IList<string>>(null, null);
            }
            Logger?.Write(calc.GetLogString($"\r      Synchronized {calc.ProcessedItems / 2,8:N0}, {{1,6:N2}}%, ETA:{{2}},  {(notSkipped == dbCount ? "" : $"{Math.Abs(notSkipped - dbCount):N0} skipped, ")}"));
            Logger?.WriteLine(" Done " + calc.GetElapsedTimeString() + "           ");
            return new KeyValuePair<IList<string>, IList<string>>(dbOnlySets.Select(id=>id.ToString()).ToList(), solrOnlySets.Select(id=>id.ToString()).ToList());
        }

        /// <summary>
        /// Key for annotationConfigsDict, with value equality over map set id, organism id and
        /// genome version, where null equals only null.
        /// </summary>
        public struct SolrOrganismConfigKey
        {
            public string MapSetId { get; set; }
            public string OrganismId { get; set; }
            public int? GenomeVersion { get; set; }
            /// <summary>
            /// String comparison is ordinal; each field must be null on both sides or equal on both
            /// sides.
            /// </summary>
            public bool Equals(SolrOrganismConfigKey other)
            {
                if (this.MapSetId != null && other.MapSetId != null)
                {
                    if (this.MapSetId != other.MapSetId)
                        return false;
                }
                else if (this.MapSetId != null || other.MapSetId != null)
                    return false;

                if (this.OrganismId != null && other.OrganismId != null)
                {
                    if (this.OrganismId != other.OrganismId)
                        return false;
                }
                else if (this.OrganismId != null || other.OrganismId != null)
                    return false;

                if (this.GenomeVersion.HasValue)
                {
                    if (other.GenomeVersion.HasValue)
                    {
                        if (this.GenomeVersion.Value != other.GenomeVersion.Value)
                            return false;
                    }
                    else
                        return false;
                }
                else if (other.GenomeVersion.HasValue)
                    return false;

                return true;
            }
            /// <summary>
            /// Anything that is not a SolrOrganismConfigKey compares unequal; otherwise the field
            /// comparison decides.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((SolrOrganismConfigKey)obj);
            }
            /// <summary>
            /// Combines the three field hashes with 17 and 23, letting overflow wrap inside
            /// unchecked. Null fields contribute 0, which matches how Equals treats null.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = 17;
                    hashCode = hashCode * 23 + (MapSetId != null ? MapSetId.GetHashCode() : 0);
                    hashCode = hashCode * 23 + (OrganismId != null ? OrganismId.GetHashCode() : 0);
                    hashCode = hashCode * 23 + (GenomeVersion.HasValue ? GenomeVersion.GetHashCode() : 0);
                    return hashCode;
                }
            }
            /// <summary>
            /// Id strings that are null or not parseable become null in the resulting
            /// OrganismConfigKey.
            /// </summary>
            public OrganismConfigKey ToOrganismConfigKey()
            {
                NumId? mapSetId = null, organismId = null;

                NumId tmp;
                if (NumId.TryParse(MapSetId, out tmp))
                    mapSetId = tmp;
                if (NumId.TryParse(OrganismId, out tmp))
                    organismId = tmp;

                return new OrganismConfigKey(mapSetId, organismId, GenomeVersion);
            }
        }

        PropertyStore propertyStore;
        /// <summary>
        /// Builds the property store once, with its own qualifier DAO and an in-memory cache, on
        /// the first config lookup.
        /// </summary>
        void InitPropertyStore()
        {
            if (propertyStore == null)
            {
                propertyStore = new PropertyStore()
                {
                    QualifierDao = new CrsDbQualifierDao { QualaraDbFactory = this.CrsDbFactory },
                    DataStore = new Qualara.DataStore.CacheDataStore() { Cache = new Qualara.Cache.GenericCache() }
                };
            }
        }

        /// <summary>
        /// True when the ANNOTATION_SEARCH config rows for this map set, organism and genome
        /// version contain a row whose key is typeName and whose value is qualifierName. For
        /// example, a row ("GeneName", "gene") flags a qualifier named "gene" as a name. An empty
        /// map set id returns false without any lookup.
        /// </summary>
        bool GeneQualifierIs(string typeName, string qualifierName, string mapSetId, int? genomeVersion, string organismId)
        {
            InitPropertyStore();

            if (string.IsNullOrEmpty(mapSetId))
                return false;

            SolrOrganismConfigKey key = new SolrOrganismConfigKey()
            {
                MapSetId = mapSetId,
                OrganismId = organismId,
                GenomeVersion = genomeVersion,
            };
            ICollection<OrganismConfigRow> rows;
            if (!annotationConfigsDict.TryGetValue(key, out rows))
            {
                // The result is cached even when it has no rows, so each key queries the property
                // store at most once.
                rows = propertyStore.GetOrganismConfigItems("ANNOTATION_SEARCH", key.ToOrganismConfigKey());
                annotationConfigsDict.Add(key, rows);
            }
            foreach (var row in rows)
            {
                if (row.ConfigKey == typeName && row.ConfigValue == qualifierName)
                    return true;
            }
            return false;
        }

        private bool QualifierIsFunctionForAnnotation(string qualifierName, string mapSetId, int? genomeVersion, string organismId)
        {
            return GeneQualifierIs("GeneFunction", qualifierName, mapSetId, genomeVersion, organismId);
        }

        private bool QualifierIsGeneNameForAnnotation(string qualifierName, string mapSetId, int? genomeVersion, string organismId)
        {
            return GeneQualifierIs("GeneName", qualifierName, mapSetId, genomeVersion, organismId);
        }

        /// <summary>
        /// The pending background send, if any. PutItemToSolr keeps at most one at a time.
        /// </summary>
        Task taskPutItemToSolr;
        /// <summary>
        /// Waits for the last background send, so items handed off are not abandoned. A failure of
        /// that send is rethrown here through Wait. The field is cleared, so a second Dispose does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (taskPutItemToSolr != null)
            {
                taskPutItemToSolr.Wait();
                taskPutItemToSolr.Dispose();
                taskPutItemToSolr = null;
            }
        }
    }
}
