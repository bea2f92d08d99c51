namespace NorveRel.Tree
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Qualara;
	using Qualara.Collections.Generic;
	using Qualara.Common;
	using Qualara.Db;
	using NorveRel.CommonModels;
	using static NorveRel.CommonModels.Maps;
	using NorveRel.DataStore;
	using NorveRel.Match;
	using NorveRel.Session;

	public partial class TreeStore : CacheBackedStore
	{
		/// <summary>
		/// MANUAL and NONE are left out, so the default search only tries criteria that can be
		/// looked up automatically.
		/// </summary>
		private static readonly IList<MatchCriteria> ALL_CRITERIA = Enum.GetValues(typeof(MatchCriteria)).Cast<MatchCriteria>().Where(c => { return c != MatchCriteria.NONE && c != MatchCriteria.MANUAL; }).ToList();

		public IMapDao MapDao { get; set; }

		public ExternalMapMatchStrategy Strategy { get; set; }

		/// <summary>
		/// Returns the track ids available within a map set, loading them from the database if needed.
		/// </summary>
		public IList<GroupInfo> GetTrackIds(NumId mapSetId)
		{
			// The loaded list is indexed under the map set itself, so clearing that map set also
			// removes this entry.
			return LoadIfNeeded(mapSetId, key => MapDao.GetTrackIds(key), (key, value) => IndexByMapSet(mapSetId, mapSetId, value));
		}

		public IList<MapSetTreeNode> GetTreeHierarchy(ICollection<MapType> includedMapTypes = null, ICollection<MapType> excludedMapTypes = null, string qualityQualifier = null)
		{
			TreeHierarchyKey key = new TreeHierarchyKey(includedMapTypes, excludedMapTypes, qualityQualifier);

			// If we don't have a copy of our tree - then get it fresh
			if (!DataStore.TryGetValue(key, out IList<MapSetTreeNode> ret))
			{
				IEnumerable<KeyValuePair<NumId, MapItemList>> mapsById;
				// The DAO returns the tree and the maps grouped by map set in one call, and both
				// are cached here.
				ret = MapDao.GetTreeHierarchy(includedMapTypes, excludedMapTypes, out mapsById, qualityQualifier);

				MapSetTreeNode.CalculateChildrenList(ret);

				// At this point the full tree as requested is stored intact
				IndexMisc(key, ret);

				if (mapsById != null)
				{
					foreach (var pair in mapsById)
					{
						NumId mapSetId = pair.Key;
						// Groups whose id is invalid are skipped, so their maps are never indexed
						// individually.
						if (mapSetId.IsValid)
						{
							IndexByMapSet(mapSetId, mapSetId, pair.Value);
							foreach (MapGridViewItem mapGridViewItem in pair.Value.Maps)
							{
								IndexMapItem(mapGridViewItem);
							}
						}
					}
				}
			}

			// Clone the returned mapsets (all the way down the tree) so that if the caller alters the tree, they do not change the underlying cache.
			ret = ret.Select((x) => (MapSetTreeNode)x.Clone()).ToList();

			// Call CalculateChildrenList to check the tree - and if we are returning a subset - filter the list so 
			// that we get the correct behavior.
			MapSetTreeNode.CalculateChildrenList(ret);

			return ret;
		}

		public ICollection<MapSetTreeItem> LoadAllMapSets()
		{
			var ret = GetTreeHierarchy().Where(node => node.MapSet != null).Select(node => node.MapSet).ToList();
			return ret;
		}

		public IList<string> GetDistinctTrackNames(NumId mapSetId, params TrackType[] trackTypes)
		{
			// When the full track infos are already cached, names are filtered from them and no
			// DAO call or TrackNamesKey entry is made.
			if (DataStore.TryGetValue<DistinctTracksKey, IList<TrackInfo>>(new DistinctTracksKey(mapSetId), out IList<TrackInfo> trackInfos))
			{
				return FilterTracks(trackInfos, trackTypes).Select(t => { return t.Name; }).Distinct().ToList();
			}
			
			TrackNamesKey key = new TrackNamesKey(mapSetId, trackTypes);
			if (!DataStore.TryGetValue(key, out TrackNamesList ret))
			{
				// The caller of this method did not already call GetDistinctTrackInfos on this mapSetId so we don't know if there even are tracks.
				// in the interests of being lazy where possible - we check the database to see if there are track names.
				// If we find track info, we do the filtering here and cache. If that is not to be believed, preload the track
				// names by calling GetDistinctTrackInfos() before calling this method. 
				ret = new TrackNamesList { TrackNames = MapDao.GetDistinctTrackNames(mapSetId, trackTypes) };
				// The entry is indexed under the map set so it is cleared together with the other
				// data for that map set.
				IndexByMapSet(mapSetId, key, ret);
			}

			return ret?.TrackNames;
		}
		
		private static IEnumerable<TrackInfo> FilterTracks(IEnumerable<TrackInfo> tracks, params TrackType[] trackTypes)
		{
			if (tracks == null)
				return null;
			IEnumerable<TrackInfo> filteredTracks = tracks;
			if (trackTypes != null && trackTypes.Length > 0)
			{
				// With no types given, every track is kept.
				filteredTracks = tracks.Where(t => trackTypes.Contains(Maps.TrackTypeFromString(t.TrackType)));
			}

			return filteredTracks;
		}
		
		public IList<TrackInfo> GetDistinctTrackInfos(NumId mapSetId, params TrackType[] trackTypes)
		{
			DistinctTracksKey key = new DistinctTracksKey(mapSetId);
			IList<TrackInfo> trackInfos = LoadIfNeeded(key, k => MapDao.GetDistinctTrackInfos(k.MapSetId), (k, v) => IndexByMapSet(k.MapSetId, k, v));
			// FilterTracks returns null for a null list, and ToList would then throw, so this
			// relies on the DAO returning a list.
			return FilterTracks(trackInfos, trackTypes).ToList();
		}

		public MapSetPropertiesDb GetMapSetProperties(NumId mapSetId)
		{
			// The DAO is called with the captured mapSetId rather than the key, and the two are
			// the same value.
			return LoadIfNeeded(mapSetId, key => MapDao.GetMapSetProperties(mapSetId), (key, result) => IndexByMapSet(key, key, result));
		}

		public string GetMapSetQualifier(NumId mapSetId, string qualifier)
		{
			// A missing qualifier is stored as an empty string, so repeated lookups do not go back
			// to the DAO. Each result is cached per map set and qualifier, indexed under the map set id.
			return LoadAndIndexByMapSetIfNeeded(mapSetId, Tuple.Create(mapSetId, qualifier), id => MapDao.LoadMapSetQualifier(mapSetId, qualifier) ?? String.Empty);
		}

		public string GetMapSetName(NumId mapSetId)
		{
			// Cached sources are checked first, the full map set item and then the properties,
			// before the database is hit.
			if (DataStore.TryGetValue<MapSetItem>(mapSetId, out var mapSetItem))
			{
				return mapSetItem.DisplayName;
			}
			if (DataStore.TryGetValue<MapSetPropertiesDb>(mapSetId, out MapSetPropertiesDb properties))
			{
				return properties.MapSetName;
			}
			mapSetItem = LoadMapSet(mapSetId);
			return mapSetItem?.DisplayName;
		}

		public string GetMapSetAccession(NumId mapSetId)
		{
			if (DataStore.TryGetValue<MapSetItem>(mapSetId, out var mapSetItem))
			{
				return mapSetItem.Accession;
			}
			if (DataStore.TryGetValue<MapSetPropertiesDb>(mapSetId, out MapSetPropertiesDb properties))
			{
				return properties.Accession;
			}
			mapSetItem = LoadMapSet(mapSetId);
			return mapSetItem?.Accession;
		}

		public MapType? GetMapType(NumId mapSetId)
		{
			MapSetItem mapSetItem = null;
			if (DataStore.TryGetValue<MapSetItem>(mapSetId, out mapSetItem))
				return mapSetItem.MapType;
			if (DataStore.TryGetValue<MapSetPropertiesDb>(mapSetId, out MapSetPropertiesDb properties))
			{
				try
				{
					// An unparseable MapType string gives null instead of an exception.
					if (Enum.TryParse(properties.MapType, out MapType mapType))
						return mapType;
					return null;
				}
				catch
				{
					return null;
				}
			}
			mapSetItem = LoadMapSet(mapSetId);
			if (mapSetItem != null)
				return mapSetItem.MapType;
			return null;
		}

		public MapSetItem LoadMapSet(NumId mapSetId)
		{
			return LoadAndIndexByMapSetIfNeeded(mapSetId, mapSetId, id => MapDao.LoadMapSet(mapSetId));
		}

		public MapSetItem LoadMapSetForMap(NumId mapId)
		{
			// If the map is already cached, its map set id avoids the map-to-map-set query.
			if (DataStore.TryGetValue<MapGridViewItem>(mapId, out MapGridViewItem mapItem))
				return LoadMapSet(mapItem.MapSetId);

			return LoadIfNeeded(new MapSetForMapKey(mapId), k => MapDao.LoadMapSetForMap(k.MapId), (k, v) =>
			{
				// Null results are not indexed by map set.
				if (v != null)
				{
					IndexMapSetItem(v);
					IndexByMapSet(v.MapSetId, k, v);
				}
			});
		}

		public virtual MapSetItem LoadMapSet(string mapSetAccession)
		{
			return LoadIfNeeded(mapSetAccession, k => MapDao.LoadMapSet(k), (k, mapSet) => { IndexMapSetItem(mapSet); });
		}

		public virtual IList<MapGridViewItem> GetMapsById(ICollection<NumId> mapIds)
		{
			// Dictionary to preserve order of mapIds maps
			LinkedDictionary<NumId, MapGridViewItem> mapsById = new LinkedDictionary<NumId, MapGridViewItem>(mapIds.Count);

			List<NumId> missingMaps = new List<NumId>();
			foreach (NumId mapId in mapIds)
			{
				MapGridViewItem mapGridViewItem = DataStore.Get<MapGridViewItem>(mapId);
				mapsById[mapId] = mapGridViewItem;
				if (mapGridViewItem == null)
					missingMaps.Add(mapId);
			}

			if (missingMaps.Count > 0)
			{
				IList<MapGridViewItem> maps = MapDao.GetMapsById(missingMaps);
				if (maps != null)
				{
					Dictionary<NumId, MapSetItem> mapSetsById = new Dictionary<NumId, MapSetItem>();
					foreach (MapGridViewItem mapGridViewItem in maps)
					{
						mapsById[mapGridViewItem.MapId] = mapGridViewItem;
						IndexMapItem(mapGridViewItem);
						// Map sets are collected by id so each one is indexed once, however many
						// maps it has.
						mapSetsById[mapGridViewItem.MapSetId] = mapGridViewItem.MapSet;
					}
					foreach (MapSetItem mapSetItem in mapSetsById.Values)
					{
						IndexMapSetItem(mapSetItem);
					}
				}
			}
			return mapsById.Values.Where(m => m != null).ToList();
		}

		public virtual IDictionary<NumId, MapGridViewItem> FindMatchingMaps(NumId mapSetId, 
			IList<ExternalMapInfo> externalMaps, IList<MatchCriteria> requestedCriteria = null)
		{
			IDictionary<NumId, MapGridViewItem> ret = new Dictionary<NumId, MapGridViewItem>();

			HashSet<MatchCriteria> criteria = new HashSet<MatchCriteria>();
			// The helper fills ret with cached hits and fills criteria with only the criteria that
			// missed, so the database is asked only for those.
			var externalMapsToFind = AppendCachedMaps(mapSetId, externalMaps, ret, criteria, requestedCriteria);

			// If we found maps that didn't exist in the cache.  
			if (externalMapsToFind.Count > 0)
			{
				// Ask the data provider about those.
				IDictionary<NumId, MapGridViewItem> fromDb = MapDao.FindMatchingMaps(mapSetId, externalMapsToFind, criteria.ToList()) ?? new Dictionary<NumId, MapGridViewItem>();

				// Add them to the ret and index them in the cache.
				foreach (KeyValuePair<NumId, MapGridViewItem> pair in fromDb)
				{
					ret[pair.Key] = pair.Value;
					IndexMapItem(pair.Value);
				}
			}
			return ret;
		}

		private IList<ExternalMapInfo> AppendCachedMaps(NumId mapSetId, IList<ExternalMapInfo> externalMaps,
			IDictionary<NumId, MapGridViewItem> knownMaps, HashSet<MatchCriteria> criteria, 
			IList<MatchCriteria> requestedCriteria)
		{
			if (requestedCriteria == null || requestedCriteria.Count == 0)
				requestedCriteria = ALL_CRITERIA;

			List<ExternalMapInfo> ret = new List<ExternalMapInfo>();
			foreach (ExternalMapInfo externalMap in externalMaps)
			{
				bool found = false;
				foreach (MatchCriteria matchCriterion in requestedCriteria)
				{
					// A cached entry that is null or has an invalid id counts as found, so it is
					// not queried again and is not returned.
					bool isFound = DataStore.TryGetValue<MapGridViewItem>(CreateKey(mapSetId, externalMap, matchCriterion), out MapGridViewItem map);
					if (!isFound)
					{
						// found means at least one criterion missed the cache, so this external
						// map still has to be queried.
						found = true;
						criteria.Add(matchCriterion);
					}
					else if (map.MapId.IsValid)
						knownMaps[map.MapId] = map;
				}

				if (found)
					ret.Add(externalMap);
			}
			return ret;
		}

		public MapItemList GetMapsByGenomeDnaId(ICollection<NumId> genomeDnaIds)
		{
			MapItemList mapItemList = new MapItemList();
			List<NumId> missingGenomeDnaIds = new List<NumId>(genomeDnaIds.Count);
			foreach (NumId genomeDnaId in genomeDnaIds)
			{
				Common.GenomeDnaIdKey key = new Common.GenomeDnaIdKey(genomeDnaId);
				bool inStore = DataStore.TryGetValue(key, out MapGridViewItem map);
				if (inStore)
				{
					mapItemList.Maps.Add(map);
				}
				else
				{
					missingGenomeDnaIds.Add(genomeDnaId);
				}
			}
			if (missingGenomeDnaIds.Count > 0)
			{
				IList<MapGridViewItem> missingMaps = MapDao.GetMapsByGenomeDnaId(missingGenomeDnaIds);
				if (missingMaps != null)
				{
					Dictionary<NumId, MapSetItem> mapSetsById = new Dictionary<NumId, MapSetItem>();
					foreach (MapGridViewItem map in missingMaps)
					{
						IndexMapItem(map);
						mapItemList.Maps.Add(map);
						mapSetsById[map.MapSetId] = map.MapSet;
					}
					foreach (MapSetItem mapSetItem in mapSetsById.Values)
					{
						IndexMapSetItem(mapSetItem);
					}
				}
			}
			return mapItemList;
		}

		public ICollection<MapSetItem> GetMapSetsById(ICollection<NumId> ids)
		{
			List<MapSetItem> ret = new List<MapSetItem>();

			if (ids == null)
				return ret;

			HashSet<NumId> missingMapIds = new HashSet<NumId>();
			foreach (NumId id in ids)
			{
				if (DataStore.TryGetValue<MapSetItem>(id, out MapSetItem mapSetItem))
				{
					ret.Add(mapSetItem);
				}
				else
				{
					missingMapIds.Add(id);
				}
			}

			if (missingMapIds.Count == 0)
				return ret;

			// We need at least one additional map.
			IEnumerable<MapSetItem> maps = MapDao.LoadMapSetsById(missingMapIds);
			if (maps != null)
			{
				foreach (MapSetItem item in maps)
				{
					ret.Add(item);
					IndexMapSetItem(item);
				}
			}
			return ret;
		}

		/// <summary>
		/// Retrieves the length of the chromosome by genome dna id.
		/// </summary>
		/// <param name="genomeDnaId">The genome dna id.</param>
		/// <returns>Retrieves the length of a committed chromosome AMB/FASTA file in units of bases (or base pairs)</returns>
		public int GetGenomeDnaLength(NumId genomeDnaId)
		{
			MapGridViewItem map = LoadIfNeeded(new Common.GenomeDnaIdKey(genomeDnaId), key =>
			{
				IList<MapGridViewItem> list = MapDao.GetMapsByGenomeDnaId(new NumId[] {key.GenomeDnaId});
				return list?.FirstOrDefault();
			}, (key, value) => { IndexMapItem(value); });

			// A missing map gives 0. The length is cast to int, so values beyond Int32 overflow in
			// the unchecked default.
			return map == null ? 0 : (int) map.GetLength();
		}

		public string GetOrganismsLink()
		{
			// Every outcome is cached, including the empty string after a timeout or error, so a
			// failed fetch is not retried while the entry stays cached.
			return LoadIfNeeded<string, string>("OrganismLinkKey", k =>
			{
				string organismsLink = string.Empty;
				try
				{
					// The DAO call is bounded at 5000 ms.
					organismsLink = Qualara.Threading.ThreadingExtensions.ExecuteWithTimeout(() => MapDao.GetOrganismsLink(), 5000);
				}
				catch (TimeoutException tex)
				{
					SessionLogger.LogError("Timeout exception while retrieving organism link", tex);
					organismsLink = string.Empty;
				}
				catch(Exception ex)
				{
					SessionLogger.LogError($"Unable to retrieve organism link: {ex.FullMessage()}", ex);
					organismsLink = string.Empty;
				}

				return organismsLink;
			});
		}

		private string CreateKey(NumId mapSetId, ExternalMapInfo externalMap, MatchCriteria criterion)
		{
			// The key has the form mapSetId:MapName:criterion. A map name that contains a colon
			// can make two different inputs produce the same key.
			return string.Concat(mapSetId.ToString(), ':', externalMap.MapName, ':', criterion);
		}
	}
}
