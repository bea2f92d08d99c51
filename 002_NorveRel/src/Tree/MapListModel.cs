/*
 * Supplies the maps of a map set to list views, keeps per-model pinned and selected state, and
 * finds maps whose text matches a value under a named category. MapListModelImpl holds the shared
 * map cache, the SyncRoot lock and the change events. DelegatingMapListModel and
 * FilteredMapListModel wrap another model and narrow the map lists it returns. MapListModel reads
 * from the database, either directly or by queuing a LoadMapTask whose completion raises
 * MapItemLoaded. MapMatcher maps category names to text extractors, and its lookups compare each
 * extracted value against the search text.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Db;
using JetBrains.Annotations;
using System;
using Qualara.Common;
using NorveRel.CommonModels;
using NorveRel.Match;
using System.ComponentModel;
using Qualara.Threading;
using NorveRel.Session;

namespace NorveRel.Tree
{
	/// <summary>
	/// Every IMapListModel query is forwarded to the wrapped model, but only the three map-list
	/// methods pass through FilterMaps. Single-map lookups, search and result display reach the
	/// inner model unchanged. Pinned and selected state are not forwarded: they live in this
	/// wrapper's own base fields.
	/// </summary>
	public class DelegatingMapListModel : MapListModelImpl
	{
		private readonly IMapListModel model;

		public DelegatingMapListModel(IMapListModel model)
		{
			this.model = model;
		}

		/// <summary>
		/// Hook for subclasses to narrow a list. The default returns the same list untouched.
		/// </summary>
		protected virtual MapItemList FilterMaps(MapItemList maps)
		{
			return maps;
		}

		public override MapItemList GetMapsForMapSet(NumId mapSetId)
		{
			return FilterMaps(model.GetMapsForMapSet(mapSetId));
		}

		public override MapItemList GetMapsForMapSet(NumId mapSetId, int maxMaps)
		{
			return FilterMaps(model.GetMapsForMapSet(mapSetId, maxMaps));
		}

		/// <summary>
		/// Reads the wrapped model's cache view, then filters it, so a filtering subclass also
		/// narrows cached lists.
		/// </summary>
		public override MapItemList GetCachedMapsForMapSet(NumId mapSetId)
		{
			return FilterMaps(model.GetCachedMapsForMapSet(mapSetId));
		}

		public override NumId GetMapSetForMap(NumId mapId)
		{
			return model.GetMapSetForMap(mapId);
		}

		public override MapGridViewItem GetMapItem(NumId mapId)
		{
			return model.GetMapItem(mapId);
		}

		public override MapGridViewItem GetMapItemAsync(NumId mapId)
		{
			return model.GetMapItemAsync(mapId);
		}

		public override bool SearchMaps(NumId mapSetId, string mapName)
		{
			return model.SearchMaps(mapSetId, mapName);
		}

		public override bool ShowMapSearchResults(string mapName, IList<MapGridViewItem> foundMaps)
		{
			return model.ShowMapSearchResults(mapName, foundMaps);
		}
	}

	public class FilteredMapListModel : DelegatingMapListModel
	{
		/// <summary>
		/// Guarded by SyncRoot. It starts empty, so until RetainMaps is called every non-empty list
		/// filters down to no maps.
		/// </summary>
		private HashSet<NumId> retainedMapIds;

		public FilteredMapListModel(IMapListModel model)
			: base(model)
		{
			retainedMapIds = new HashSet<NumId>();
		}

		/// <summary>
		/// Replaces the whole retained set rather than adding to it; duplicate ids collapse. The
		/// sequence is enumerated while the lock is held.
		/// </summary>
		public void RetainMaps(IEnumerable<NumId> mapIds)
		{
			lock (this.SyncRoot)
			{
				retainedMapIds.Clear();
				retainedMapIds.AddRange(mapIds);
			}
		}

		protected override MapItemList FilterMaps(MapItemList maps)
		{
			// Null or empty input is returned as is, without taking the lock.
			if (maps == null || maps.Maps == null || maps.Maps.Count == 0)
			{
				return maps;
			}

			lock (this.SyncRoot)
			{
				// Example: with Maps [1, 2, 3] and retained {2, 5}, Maps becomes [2]. The new list
				// is assigned back onto the MapItemList object that was passed in rather than onto
				// a copy.
				maps.Maps = maps.Maps.Where(m => retainedMapIds.Contains(m.MapId)).ToList();
				return maps;
			}
		}
	}

	public class MapPinnedEventArgs : EventArgs
	{
		public readonly NumId MapId;
		public readonly bool IsPinned;

		public MapPinnedEventArgs(NumId mapId, bool isPinned)
		{
			this.MapId = mapId;
			this.IsPinned = isPinned;
		}
	}

	public class MapLoadedEventArgs : EventArgs
	{
		public readonly MapGridViewItem MapItem;

		public MapLoadedEventArgs(MapGridViewItem mapItem)
		{
			this.MapItem = mapItem;
		}
	}

	public class SelectedMapChangedEventArgs : EventArgs
	{
		public readonly IMapItem OldMap;
		public readonly IMapItem NewMap;

		public SelectedMapChangedEventArgs(IMapItem oldMap, IMapItem newMap)
		{
			this.OldMap = oldMap;
			this.NewMap = newMap;
		}
	}

	public class SearchBusyChangedEventArgs : EventArgs
	{
		public readonly bool Busy;

		public SearchBusyChangedEventArgs(bool busy)
		{
			this.Busy = busy;
		}
	}

	/// <summary>
	/// Base model that holds the pinned-map set and the selected map under SyncRoot. Its setters
	/// raise their change events only after the lock is released.
	/// </summary>
	public abstract class MapListModelImpl : IMapListModel
	{
		public const string MAP_CACHE_NAME = "MapGridViewControl.MapsByMapSet";

		/// <summary>
		/// Static, so one cache keyed by map set id is shared by all instances of every subclass.
		/// </summary>
		protected static readonly ObjectCache<NumId, MapItemList> MapCache
			= ObjectCacheManager.Instance.GetCache<NumId, MapItemList>(MAP_CACHE_NAME, 250);

		/// <summary>
		/// Public so that subclasses such as FilteredMapListModel guard their own state with the
		/// same lock.
		/// </summary>
		public readonly object SyncRoot = new object();

		private readonly HashSet<NumId> pinnedMaps;
		private IMapItem selectedMap;

		protected MapListModelImpl()
		{
			this.pinnedMaps = new HashSet<NumId>();
			this.selectedMap = null;
		}

		public event EventHandler<MapPinnedEventArgs> MapPinnedChanged;

		public bool IsMapPinned(NumId mapId)
		{
			lock (SyncRoot)
			{
				return pinnedMaps.Contains(mapId);
			}
		}

		/// <summary>
		/// changed is true only when Add or Remove actually altered the set. Pinning an already
		/// pinned map, or unpinning one that is not pinned, therefore raises no event.
		/// </summary>
		public void SetMapPinned(NumId mapId, bool isPinned)
		{
			bool changed;
			lock (SyncRoot)
			{
				changed = isPinned ? this.pinnedMaps.Add(mapId) : this.pinnedMaps.Remove(mapId);
			}

			if (changed)
			{
				OnMapPinnedChanged(new MapPinnedEventArgs(mapId, isPinned));
			}
		}

		/// <summary>
		/// Shows the results of a map search. The base implementation does nothing.
		/// </summary>
		/// <param name="mapName">Map name.</param>
		/// <param name="foundMaps">The found maps.</param>
		public virtual bool ShowMapSearchResults(string mapName, IList<MapGridViewItem> foundMaps)
		{
			return false;
		}

		public abstract MapItemList GetMapsForMapSet(NumId mapSetId);
		public abstract MapItemList GetMapsForMapSet(NumId mapSetId, int maxMaps);

		/// <summary>
		/// Overwrites any existing entry for the map set.
		/// </summary>
		public virtual void UpdateMapCache(NumId mapSetId, MapItemList result)
		{
			MapCache[mapSetId] = result;
		}

		/// <summary>
		/// Returns null when the map set has no cache entry.
		/// </summary>
		public virtual MapItemList GetCachedMapsForMapSet(NumId mapSetId)
		{
			MapItemList result;
			if (MapCache.TryGetValue(mapSetId, out result))
			{
				return result;
			}

			return null;
		}

		public virtual bool SearchMaps(NumId mapSetId, string mapName)
		{
			return false;
		}

		public abstract NumId GetMapSetForMap(NumId mapId);

		public abstract MapGridViewItem GetMapItem(NumId mapId);

		public abstract MapGridViewItem GetMapItemAsync(NumId mapId);

		public IMapItem SelectedMap
		{
			get
			{
				lock (SyncRoot)
				{
					return this.selectedMap;
				}
			}
			set
			{
				IMapItem oldMap;

				lock (SyncRoot)
				{
					// Compares by reference, so assigning the same instance is ignored. A
					// different object for the same map still raises the event.
					if (this.selectedMap == value)
					{
						return;
					}

					oldMap = this.selectedMap;
					this.selectedMap = value;
				}

				// Raised after the lock is released, so handlers run without holding SyncRoot.
				OnSelectedMapChanged(new SelectedMapChangedEventArgs(oldMap, value));
			}
		}

		public event EventHandler<SelectedMapChangedEventArgs> SelectedMapChanged;

		public event EventHandler<MapLoadedEventArgs> MapItemLoaded;

		public event EventHandler<SearchBusyChangedEventArgs> SearchBusyChanged;

		protected virtual void OnMapPinnedChanged(MapPinnedEventArgs e)
		{
			// Copying the delegate to a local keeps the null check and the call on the same value
			// even if a handler unsubscribes in between.
			EventHandler<MapPinnedEventArgs> handler = this.MapPinnedChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		protected virtual void OnSelectedMapChanged(SelectedMapChangedEventArgs e)
		{
			EventHandler<SelectedMapChangedEventArgs> handler = this.SelectedMapChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		protected virtual void OnMapItemLoaded(MapLoadedEventArgs e)
		{
			EventHandler<MapLoadedEventArgs> handler = this.MapItemLoaded;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		protected virtual void OnSearchBusyChanged(SearchBusyChangedEventArgs e)
		{
			EventHandler<SearchBusyChangedEventArgs> handler = this.SearchBusyChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
	}

	public class FindMapResult
	{
		public MapItem Map { get; set; }
		public string Category { get; set; }

		/// <summary>
		/// Parses Category as an enum name. A null category, or one registered under a string that
		/// is not a MatchCriteria name, yields NONE.
		/// </summary>
		public MatchCriteria MatchCriteria
		{
			get
			{
				if (Category == null)
				{
					return MatchCriteria.NONE;
				}
				try
				{
					return (MatchCriteria)Enum.Parse(typeof(MatchCriteria), Category);
				}
				catch
				{
					return MatchCriteria.NONE;
				}
			}
		}
	}

	/// <summary>
	/// Encapsulates the ability to find a given map by category for a dataset.
	/// </summary>
	public class MapMatcher : IMapMatcher
	{
		/// <summary>
		/// Keyed by category name. FindMap(availableMaps, mapText) walks this dictionary in its
		/// enumeration order and returns at the first category that hits, so that order decides
		/// which category wins when the text matches more than one.
		/// </summary>
		private readonly LinkedDictionary<string, Func<MapItem, string>> extractors;

		public MapMatcher()
		{
			extractors = new LinkedDictionary<string, Func<MapItem, string>>();

			RegisterExtractor(MatchCriteria.MAP_ID, m => m.MapId.ToString());
			RegisterExtractor(MatchCriteria.MAP_NAME, m => m.MapName);
			RegisterExtractor(MatchCriteria.ACCESSION, m => m.MapAccession);
			RegisterExtractor(MatchCriteria.CHROM_NAME, m => m.Chromosome?.Name);
			RegisterExtractor(MatchCriteria.GENOME_DNA_ID, m => m.GenomeDnaId.ToString());
			// Yields null when the original id is absent or invalid, so such maps never match
			// under this category.
			RegisterExtractor(MatchCriteria.ORIGINAL_ID, m => (m.OriginalId.HasValue && m.OriginalId.Value.IsValid) ? m.OriginalId.ToString() : null);
		}

		public void RegisterExtractor(string category, Func<MapItem, string> extractor)
		{
			// Registering an existing category replaces its extractor.
			extractors[category] = extractor;
		}

		public void RegisterExtractor(MatchCriteria category, Func<MapItem, string> extractor)
		{
			RegisterExtractor(category.ToString(), extractor);
		}

		/// <summary>
		/// Returns the first map whose extracted text equals mapText by ordinal, case-sensitive
		/// comparison. Null or empty extracted values are skipped, so an empty mapText never
		/// matches.
		/// </summary>
		public MapItem FindMap(Func<MapItem, string> extractor, string mapText, MapItemList availableMaps)
		{
			if (availableMaps == null || availableMaps.Maps == null || availableMaps.Maps.Count == 0)
			{
				return null;
			}

			return availableMaps.Maps.FirstOrDefault(m =>
			{
				string test = extractor(m);
				return !string.IsNullOrEmpty(test) && test.Equals(mapText);
			});
		}

		/// <summary>
		/// Looks up the extractor by category name; an unregistered category gives null rather than
		/// an exception.
		/// </summary>
		public MapItem FindMap(string category, string mapText, MapItemList availableMaps)
		{
			Func<MapItem, string> extractor;
			if (extractors.TryGetValue(category, out extractor))
			{
				return FindMap(extractor, mapText, availableMaps);
			}

			return null;
		}

		public MapItem FindMap(MatchCriteria category, string mapText, MapItemList availableMaps)
		{
			return FindMap(category.ToString(), mapText, availableMaps);
		}

		/// <summary>
		/// Collects distinct, non-empty extracted values in first-seen order. Example: names A, B,
		/// A and "" give [A, B]. Returns an empty list when maps is null or the criterion has no
		/// extractor.
		/// </summary>
		public IList<string> MapNameReduce(MapItemList maps, MatchCriteria criteria)
		{
			IList<string> results = new List<string>();

			Func<MapItem, string> extractor;
			if (maps != null && maps.Maps != null && extractors.TryGetValue(criteria.ToString(), out extractor))
			{
				foreach (MapItem map in maps.Maps)
				{
					string dedupe = extractor(map);
					if (!string.IsNullOrEmpty(dedupe) && !results.Contains(dedupe))
					{
						results.Add(dedupe);
					}
				}
			}

			return results;
		}

		/// <summary>
		/// Returns null when the map is null or the criterion has no extractor.
		/// </summary>
		public string MapNameReduce(MapItem map, MatchCriteria criteria)
		{
			string result = null;

			Func<MapItem, string> extractor;
			if (map != null && extractors.TryGetValue(criteria.ToString(), out extractor))
			{
				result = extractor(map);
			}

			return result;
		}

		/// <summary>
		/// Tries each registered category in turn and reports the first map found, together with
		/// the category that matched.
		/// </summary>
		public FindMapResult FindMap(MapItemList availableMaps, string mapText)
		{
			if (availableMaps == null || availableMaps.Maps == null || availableMaps.Maps.Count == 0 || string.IsNullOrEmpty(mapText))
			{
				return null;
			}

			foreach (KeyValuePair<string, Func<MapItem, string>> pair in extractors)
			{
				MapItem map = FindMap(pair.Value, mapText, availableMaps);
				if (map != null)
				{
					return new FindMapResult
					{
						Category = pair.Key,
						Map = map
					};
				}
			}

			return null;
		}

		/// <summary>
		/// Find all matching maps by the given category.
		/// </summary>
		public IEnumerable<MapItem> FilterMaps(
			MapItemList availableMaps,
			string category,
			ICollection<ExternalMarkerMapInfo> externalMaps)
		{
			Func<MapItem, string> extractor;
			// Any missing input, or an unknown category, gives an empty sequence.
			if (string.IsNullOrEmpty(category) || externalMaps == null || externalMaps.Count == 0 ||
			    !extractors.TryGetValue(category, out extractor))
			{
				return Enumerable.Empty<MapItem>();
			}

			// Builds the set of allowed text from the external map names, dropping null and empty
			// names.
			var allowedText = new HashSet<string>(externalMaps.Select(m => new { m, m.MapName }).Where(a => !string.IsNullOrEmpty(a.MapName)).Select(a => a.MapName));

			// Evaluated lazily, so the extractor runs only when the caller enumerates the result.
			return availableMaps.Maps.Select(m => new { m, t = extractor(m) })
				.Where(a => !string.IsNullOrEmpty(a.t) && allowedText.Contains(a.t))
				.Select(a => (MapItem)a.m);
		}

		/// <summary>
		/// Keeps a map when any requested criterion's extracted value is among the external map
		/// names. Criteria with no registered extractor are ignored.
		/// </summary>
		public IEnumerable<MapItem> FilterMaps(
			MapItemList availableMaps,
			IEnumerable<MatchResults> categories,
			IEnumerable<ExternalMarkerMapInfo> externalMaps)
		{
			if (categories == null)
			{
				return Enumerable.Empty<MapItem>();
			}

			var localExtractors = new List<Func<MapItem, string>>();
			foreach (MatchResults category in categories)
			{
				Func<MapItem, string> extractor;
				if (extractors.TryGetValue(category.Criterion.ToString(), out extractor))
				{
					localExtractors.Add(extractor);
				}
			}

			// If none of the requested criteria has an extractor, no map can match, so an empty
			// sequence is returned.
			if (localExtractors.Count == 0)
			{
				return Enumerable.Empty<MapItem>();
			}

			var allowedText = new HashSet<string>(externalMaps.Select(m => new { m, m.MapName }).Where(a => !string.IsNullOrEmpty(a.MapName)).Select(a => a.MapName));

			// Materialised with ToList, unlike the single-category overload.
			return availableMaps.Maps.Where(availableMap => localExtractors.Select(extractor => extractor(availableMap)).Any(t => !string.IsNullOrEmpty(t) && allowedText.Contains(t))).Cast<MapItem>().ToList();
		}
	}

	public class ExternalMatchList
	{
		public readonly ExternalMapInfo ExternalMap;
		public readonly IDictionary<MatchCriteria, IMapItem> Matches;

		public ExternalMatchList(ExternalMapInfo externalMap)
			: this(externalMap, new Dictionary<MatchCriteria, IMapItem>())
		{
		}

		public ExternalMatchList(ExternalMapInfo externalMap, IDictionary<MatchCriteria, IMapItem> matches)
		{
			this.ExternalMap = externalMap;
			this.Matches = matches;
		}

		/// <summary>
		/// When an override exists for the external map's name, records it under MANUAL as a
		/// MapItem built from the override's map id. The dictionary is new at this point, so the
		/// Add cannot collide.
		/// </summary>
		public ExternalMatchList(ExternalMapInfo externalMap, IDictionary<string, MapMatchOverride> matchOverrides) : this(externalMap)
		{
			MapMatchOverride matchOverride;
			if (matchOverrides.TryGetValue(externalMap.MapName, out matchOverride))
			{
				Matches.Add(MatchCriteria.MANUAL, new MapItem(matchOverride.MapId, null));
			}
		}
	}

	public class MapSetEventArgs : EventArgs
	{
		public readonly IEnumerable<NumId> MapSetIds;

		/// <summary>
		/// Reports only the first id of the sequence; a null sequence gives NumId.INVALID_ID.
		/// </summary>
		public NumId MapSetId
		{
			get
			{
				if (MapSetIds != null)
				{
					return MapSetIds.FirstOrDefault();
				}

				return NumId.INVALID_ID;
			}
		}

		public MapSetEventArgs(IEnumerable<NumId> mapSetIds)
		{
			this.MapSetIds = mapSetIds;
		}

		/// <summary>
		/// Creates a new MapSetEventArgs with a given map set ID.
		/// </summary>
		/// <param name="mapSetId">Map set ID to report for this event.</param>
		public MapSetEventArgs(NumId mapSetId)
			: this(new[] { mapSetId })
		{
		}
	}

    /// <summary>
    /// Database-backed model: each lookup is wrapped in performance tracking against Logger.
    /// </summary>
    public class MapListModel : MapListModelImpl, IDisposable
    {
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public ISessionLogger Logger { get; set; }

        protected ITaskQueue queue;
        protected IBucket dbBucket;
        protected ISynchronizeInvoke syncContext;

        /// <summary>
        /// All dependencies are optional; a null queue is replaced by a new queue on the first
        /// asynchronous load.
        /// </summary>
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
        /// Empty override, so this model never writes the shared cache, though
        /// GetCachedMapsForMapSet still reads it.
        /// </summary>
        public override void UpdateMapCache(NumId mapSetId, MapItemList result)
        {
        }

        public override NumId GetMapSetForMap(NumId mapId)
        {
            // Gives NumId.INVALID_ID when the lookup reports failure.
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
            if (queue == null)
                queue = new QualaraTaskQueue(-1); // unlimited concurrency

            // Completion is delivered through the given sync context, or the queue's default one
            // when none was supplied.
            var loadTask = new LoadMapTask(mapId, DoLoadMap, this_taskComplete, syncContext ?? QualaraTaskQueue.SyncContext);
            // Queued under the map id with the optional database bucket. The caller receives null
            // now and the item later through MapItemLoaded.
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

        /// <summary>
        /// Raises MapItemLoaded only when the result is a MapGridViewItem; a null or other result
        /// raises nothing.
        /// </summary>
        private void this_taskComplete(NumId mapId, object result)
        {
            if (result is MapGridViewItem mapItem)
            {
                OnMapItemLoaded(new MapLoadedEventArgs(mapItem));
            }
        }

        public void Dispose()
        {
            // Cancels queued LoadMapTask work. queue stays null if no asynchronous load ever ran.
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

            /// <summary>
            /// Two tasks are equal when they load the same map id, whatever their handlers are.
            /// </summary>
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
                // Requires the exact same runtime type, so instances of a derived type never
                // compare equal to a base LoadMapTask.
                if (obj.GetType() != this.GetType())
                    return false;
                return Equals((LoadMapTask) obj);
            }

            public override int GetHashCode()
            {
                // Hashes the map id alone, which keeps the hash consistent with Equals.
                return mapId.GetHashCode();
            }

            public override string ToString()
            {
                return "Load MAP_ID " + mapId;
            }
        }
    }
}
