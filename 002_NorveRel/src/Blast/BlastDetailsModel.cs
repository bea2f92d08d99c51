/*
 * Keeps an in-memory, lock-guarded cache of one realtime BLAST result and answers selection and
 * display queries from it. PopulateRealTimeBlast installs the hit, HSP, aligned-sequence and
 * alignment collections, and Update then merges later server replies into them. The Get methods
 * read these caches and return the map and sequence ids still missing or incomplete, which callers
 * can fetch and pass back through Update or UpdateMapItems. Every public reader and writer locks
 * the instance's SyncRoot, except DoGetAlignedSequenceForHsp and the BlastFilePath and
 * BlastResponseText getters.
 */
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.Common;
using System.Collections.Generic;
using System;
using System.Linq;
using NorveRel.Plate;
using NorveRel.Tree;
using NorveRel.CommonModels;

namespace NorveRel.Blast
{
	/*
	 * Temporary container for realtime blast that is not yet synchronized
	 */
	public class BlastDetailsModel
	{
		private BlastRun blastRun;

		public BlastRun BlastRun
		{
			get
			{
				lock (SyncRoot)
				{
					return blastRun;
				}
			}
			// The setter takes no lock of its own; its only caller, PopulateRealTimeBlast, already
			// holds SyncRoot.
			private set => blastRun = value;
		}

		public BlastResultMeta BlastResultMeta { get; private set; }
		public IList<BlastHspResult> AllResults { get; private set; }

		/* hitsById holds Hit. It's used as a cache to get Map so it's not heavy due to hits */
		private IDictionary<NumId, BlastHitResult> hitsById;
		/* hspsById holds Hsp. It's used as a cache to get hsp by id */
		private IDictionary<NumId, BlastHspResult> hspsById;
		/* alignedSeqs holds sequences of the query. It's used as a cache to get aligned seq by id */
		private IDictionary<NumId, BlastAlignedSeqInfo> alignedSeqs;
		/// <summary>
		/// Filled only by PopulateRealTimeBlast; no method here reads it.
		/// </summary>
		private IDictionary<NumId, string> alignmentCache;
		/// <summary>
		/// Map lists cached per map set id, written by Update and read by GetMapsForMapSet and
		/// GetMapSetHspsForHsp.
		/// </summary>
		readonly IDictionary<NumId, MapItemList> mapsByMapSet;
		/// <summary>
		/// Map ids reported as unavailable; they only accumulate and are used to stop those ids
		/// being requested again.
		/// </summary>
		readonly ISet<NumId> invalidMapIds;
		private string _blastFilePath;
		private string _blastResponseText;

		public string BlastFilePath
		{
			get { return _blastFilePath; }
			set { lock (SyncRoot) { _blastFilePath = value; } }
		}

		public string BlastResponseText
		{
			get { return _blastResponseText; }
			set { lock (SyncRoot) { _blastResponseText = value; } }
		}

		/* Each instance has own lock. Note that the locking on BlastRunsMgr is global as it serializes all cache about all instances */
		public readonly object SyncRoot = new object();

		public BlastDetailsModel(BlastResultMeta blastResultMeta = null)
		{
			this.BlastResultMeta = blastResultMeta;
			this.hitsById = new LinkedDictionary<NumId, BlastHitResult>();
			this.hspsById = new LinkedDictionary<NumId, BlastHspResult>();
			this.alignedSeqs = new Dictionary<NumId, BlastAlignedSeqInfo>();
			this.alignmentCache = new Dictionary<NumId, string>();
			this.mapsByMapSet = new Dictionary<NumId, MapItemList>();
			this.invalidMapIds = new HashSet<NumId>();
		}

		/// <summary>
		/// Replaces the cache collections with the references held by data, so later merges change
		/// those same objects. The map-set cache, the invalid-map set, BlastResultMeta and
		/// BlastResponseText keep their values.
		/// </summary>
		public void PopulateRealTimeBlast(RealTimeBlastData data)
		{
			lock (SyncRoot)
			{
				AllResults = data.AllResults;
				BlastRun = data.BlastRun;
				alignedSeqs = data.AlignedSeqs;
				alignmentCache = data.AlignmentCache;
				hspsById = data.HspsById;
				hitsById = data.HitsById;
				_blastFilePath = data.BlastFilePath;
			}
		}

		/* get the first hsp visible */
		public BlastHspResult GetFirstVisibleHsp(ICollection<NumId> alignedSeqIds)
		{
			lock (SyncRoot)
			{
				if (hspsById == null || hspsById.Count == 0)
				{
					return null;
				}
				BlastHspResult selectedHsp = null;
				// Keeps whichever matching HSP compares greater than the current pick under
				// BlastHspResult.CompareByOrder, starting from null; with no match the result is
				// null.
				foreach (BlastHspResult hsp in hspsById.Values.Where(h => alignedSeqIds.Contains(h.AlignedSeqId)))
				{
					if (BlastHspResult.CompareByOrder(hsp, selectedHsp) > 0)
					{
						selectedHsp = hsp;
					}
				}
				return selectedHsp;
			}
		}

		public BlastSelection ResolveSelection(BlastSelection selection)
		{
			// Works on a copy so the caller's selection object is never modified; its collections
			// are read, and any changed ones are replaced by new collections.
			selection = new BlastSelection { SelectedAlignedSeqIds = selection.SelectedAlignedSeqIds, SelectedHspIds = selection.SelectedHspIds, SelectedMapIds = selection.SelectedMapIds };
			bool addHsp = selection.SelectedHspIds != null && selection.SelectedHspIds.Count > 0;
			lock (SyncRoot)
			{
				/* automatically select the first HSP when the query is selected */
				if (!addHsp && selection.SelectedAlignedSeqIds != null && selection.SelectedAlignedSeqIds.Count > 0)
				{
					// Monitor locks are re-entrant, so this nested lock on SyncRoot does not
					// block.
					BlastHspResult selectedHsp = GetFirstVisibleHsp(selection.SelectedAlignedSeqIds);
					if (selectedHsp != null)
					{
						selection.SelectedHspIds = new List<NumId>() { selectedHsp.Id };
						addHsp = true;
					}
				}

				if (addHsp)
				{
					var alignedSeqIdSet = new HashSet<NumId>();
					var mapIdSet = new HashSet<NumId>();
					// HSP ids not in the cache, or whose hit has no parent, add nothing. For
					// example, an HSP whose hit has sequence 7 and map 3 adds 7 and 3 to the sets.
					foreach (var hid in selection.SelectedHspIds)
					{
						if (hspsById.TryGetValue(hid, out var hsp))
						{
							if (hsp.Parent != null)
							{
								var seq = hsp.Parent.Seq;
								if (seq != null)
								{
									alignedSeqIdSet.Add(seq.Id);
								}
								var map = hsp.Parent.MapItem;
								if (map != null)
								{
									mapIdSet.Add(map.MapId);
								}
							}
						}
					}
					if (mapIdSet.Count > 0)
					{
						// The selected map ids are replaced only when at least one map was found;
						// otherwise the incoming map selection is kept.
						selection.SelectedMapIds = mapIdSet;
					}
					if (alignedSeqIdSet.Count > 0)
					{
						if (selection.SelectedAlignedSeqIds != null)
						{
							// The derived sequence ids are unioned with the ones the caller
							// already selected.
							alignedSeqIdSet.AddRange(selection.SelectedAlignedSeqIds);
						}
						selection.SelectedAlignedSeqIds = alignedSeqIdSet;
					}
				}
			}
			return selection;
		}

		public MapItemList GetMapsForMapSet(NumId mapSetId)
		{
			lock (SyncRoot)
			{
				if (mapsByMapSet.TryGetValue(mapSetId, out var maps))
				{
					return maps;
				}
				return null;
			}
		}

		/// <summary>
		/// Returns only the metadata of each cached sequence, in a new list taken under the lock.
		/// </summary>
		public IList<BlastAlignedSequence> ListAlignedSequences()
		{
			lock (SyncRoot)
			{
				return alignedSeqs.Values.Select(seq => seq.Metadata).ToList();
			}
		}

		public int CountAlignedSequences()
		{
			lock (SyncRoot)
			{
				return alignedSeqs.Count;
			}
		}

		public bool TryGetAlignedSeqText(NumId alignedSeqId, out BlastAlignedSeqInfo info)
		{
			lock (SyncRoot)
			{
				// An unknown id gives true with info null. A known id gives a copy of the entry,
				// and false only when its sequence text is still null.
				if (!alignedSeqs.TryGetValue(alignedSeqId, out var seqInfo))
				{
					info = null;
					return true;
				}
				info = new BlastAlignedSeqInfo { Metadata = seqInfo.Metadata, SeqText = seqInfo.SeqText };
				return seqInfo.SeqText != null;
			}
		}

		public bool GetAlignedSequenceForHsp(NumId hspId, out BlastAlignedSequence seq)
		{
			lock (SyncRoot)
			{
				return DoGetAlignedSequenceForHsp(hspId, out seq);
			}
		}

		/// <summary>
		/// Reads hspsById without locking; GetAlignedSequenceForHsp is the locked entry point.
		/// </summary>
		public bool DoGetAlignedSequenceForHsp(NumId hspId, out BlastAlignedSequence seq)
		{
			if (hspsById.TryGetValue(hspId, out var hsp) && hsp.Parent != null)
			{
				seq = hsp.Parent.Seq;
				return true;
			}
			seq = null;
			return false;
		}

		public ICollection<NumId> GetMissingSeqIds(IEnumerable<NumId> seqIds)
		{
			lock (SyncRoot)
			{
				return seqIds.Where(id2 => !alignedSeqs.ContainsKey(id2)).ToList();
			}
		}

		public ICollection<NumId> RemoveInvalidMapIds(ICollection<NumId> mapIds)
		{
			// Null or empty input is returned unchanged without taking the lock; any other input
			// yields a new set, so duplicate ids collapse.
			if (mapIds == null || mapIds.Count == 0)
			{
				return mapIds;
			}
			lock (SyncRoot)
			{
				return new HashSet<NumId>(mapIds.Where(id => !invalidMapIds.Contains(id)));
			}
		}

		public bool GetMapSetIdForHsp(NumId hspId, out NumId hitMapSetId)
		{
			// Stays INVALID_ID whenever the method returns false.
			hitMapSetId = NumId.INVALID_ID;
			lock (SyncRoot)
			{
				if (!hspsById.TryGetValue(hspId, out var hsp))
				{
					return false;
				}
				var hit = hsp.Parent;
				if (hit == null)
				{
					return false;
				}
				/* could be the case that the map hasn't been loaded ?? */
				if (hit.MapItem == null || hit.MapItem.MapSet == null)
				{
					return false;
				}
				hitMapSetId = hit.MapItem.MapSetId;
				return true;
			}
		}

		public void Update(IEnumerable<BlastDetailsUpdate> updates)
		{
			lock (SyncRoot)
			{
				// Updates are applied in the order given; for each one, hits are merged before the
				// map lists so that the map steps can fill in the hits just added.
				foreach (var update in updates)
				{
					var hitMaps = update.MapList?.Maps;
					if (update.Sequences != null)
					{
						foreach (var seq in update.Sequences)
						{
							if (seq.SequenceId.IsValid)
							{
								if (!alignedSeqs.TryGetValue(seq.SequenceId, out var seqInfo))
								{
									// A new sequence id stores the incoming info object itself, or
									// an empty one; an existing entry only gets its null text or
									// metadata filled and never loses a value.
									seqInfo = seq.AlignedSeq ?? new BlastAlignedSeqInfo(); /* updater only has AlignedSeqInfo, when it comes back from DB. */
									alignedSeqs[seq.SequenceId] = seqInfo;
								}
								if (seq.AlignedSeq != null)
								{
									if (seqInfo.SeqText == null)
									{
										seqInfo.SeqText = seq.AlignedSeq.SeqText;
									}
									if (seqInfo.Metadata == null)
									{
										seqInfo.Metadata = seq.AlignedSeq.Metadata;
									}
								}
							}
						}
					}

					/* update hsps from returned update.HitResults */
					if (update.HitResults != null)
					{
						MergeMapHits(hitMaps, update.HitResults);
					}

					if (update.MapSetMapList != null)
					{
						if (update.RequestedMapSetId.IsValid)
						{
							// A complete list (for example 12 of TotalCount 12) replaces the
							// cached map set, while a partial one (5 of 12) is merged into it.
							if (update.MapSetMapList.Maps.Count == update.MapSetMapList.TotalCount)
							{
								/* get all the maps in the mapset */
								ReplaceMapsByMapSet(update.RequestedMapSetId, update.MapSetMapList);
							}
							else
							{
								/* get some of the maps contained in the same mapset */
								MergeMapsByMapSet(update.RequestedMapSetId, update.MapSetMapList);
							}
						}
					}

					/* update hit.MapItem */
					if (update.MapList != null)
					{
						// Only hit map items that are present but not fully loaded are swapped for
						// the matching incoming map.
						MergeMapItems(update.MapList.Maps);

						/* sometimes some maps contain gdnaId instead of mapId */
						MergeMapsByGdnaId(update.MapList.Maps);

						/* distribute into MapSet->Maps cache */
						DistributeMapsAmongMapSets(update.MapList.Maps);
					}

					/* remember not-available map Ids */
					MergeInvalidMapIds(update.InvalidMapIds);

					/* update genenames */
					if (update.Annots != null)
					{
						/* update the hit.MapItem when genename is updated because MapItem doesn't autoload genename */
						MergeAnnots(update.Annots, hitMaps);
					}
				}
			}
		}

		/// <summary>
		/// Null lists are ignored so a failed reply cannot erase a cached map set.
		/// </summary>
		private void ReplaceMapsByMapSet(NumId mapSetId, MapItemList maps)
		{
			if (maps?.Maps == null)
			{
				return;
			}
			mapsByMapSet[mapSetId] = maps;
		}

		private void MergeMapsByMapSet(NumId mapSetId, MapItemList maps)
		{
			if (maps?.Maps == null)
			{
				return;
			}
			if(mapsByMapSet.TryGetValue(mapSetId, out var maps1))
			{
				mapsByMapSet[mapSetId] = MapItemList.Merge(maps1, maps);
			}
			else
			{
				mapsByMapSet[mapSetId] = maps;
			}
		}

		private void DistributeMapsAmongMapSets(IEnumerable<MapGridViewItem> maps)
		{
			if (maps == null)
			{
				return;
			}
			foreach (var map in maps)
			{
				// Maps are only added to map sets already cached, and a map whose MapId is already
				// listed is skipped; no map-set entry is created here.
				if (mapsByMapSet.TryGetValue(map.MapSetId, out var rmaps))
				{
					if (!rmaps.Maps.Any(m => m.MapId == map.MapId))
					{
						rmaps.Maps.Add(map);
					}
				}
			}
		}

		private void MergeInvalidMapIds(IEnumerable<NumId> mapIds)
		{
			if (mapIds == null)
			{
				return;
			}
			invalidMapIds.AddRange(mapIds);
		}

		private void MergeAnnots<T>(IEnumerable<BlastAnnotInfo> annots, IEnumerable<T> maps) where T : MapItem, new()
		{
			// Duplicate MapIds in maps make ToDictionary throw.
			var rmaps = maps == null ? new Dictionary<NumId, T>() : maps.ToDictionary(m => m.MapId);
			/* NOTE: different annotations appear to have the same annotId */
			var rannots = new Dictionary<NumId, BlastAnnotInfo>();
			if (annots != null)
			{
				foreach (var annot in annots)
				{
					// An annotation replaces the stored one with the same id when the stored gene
					// name is null, or when the new gene name is longer; with stored "ab" and new
					// "abcd", the new one is kept.
					if (!rannots.TryGetValue(annot.AnnotId, out var oldAnnot) || (oldAnnot.GeneName == null || (annot.GeneName != null && oldAnnot.GeneName.Length < annot.GeneName.Length)))
					{
						rannots[annot.AnnotId] = annot;
					}
				}
			}

			/* shortcut to prevent repeated getting MapInfo (GetMapInfo involves accessing ConcurrentDictionary */
			NumId curAnnotId = NumId.INVALID_ID;
			BlastAnnotInfo curAnnot = null;
			T curMap = default;
			/* hitsById contains the maps information loaded from the database so let's clone them, modify the info and insert to the cache */
			foreach (RealTimeBlastHitResult hit in hitsById.Values.OfType<RealTimeBlastHitResult>())
			{
				// Consecutive hits with the same AnnotId reuse the annotation and map found for
				// the first of them, so the lookups happen once per run of equal ids.
				if (hit.AnnotId != curAnnotId)
				{
					/* enter new context */
					if (hit.AnnotId.IsValid)
					{
						curAnnotId = hit.AnnotId;
						if (!rannots.TryGetValue(hit.AnnotId, out curAnnot))
						{
							// On an unknown annotId curAnnotId is still advanced and curAnnot is
							// left null; later hits with the same id then skip the lookup.
							continue;
						}
						// When no incoming map has the annotation's MapId, a placeholder carrying
						// only that MapId is used.
						if (!rmaps.TryGetValue(curAnnot.MapId, out curMap))
						{
							curMap = new T { MapId = curAnnot.MapId };
						}
					}
					else
					{
						curAnnotId = hit.AnnotId;
						curAnnot = null;
					}
				}
				if (curAnnot != null)
				{
					hit.GeneName = curAnnot.GeneName;
					// A fully loaded map item on the hit is kept; only a missing or partial one is
					// overwritten.
					if (hit.MapItem == null || !hit.MapItem.IsFullyLoaded())
					{
						hit.MapItem = curMap;
					}

					if (hit.Hit.Hsps != null)
					{
						/* update genomeStart-End */
						var genomeSpan = new Interval(curAnnot.GenomeDnaStart, curAnnot.GenomeDnaEnd);
						// Every HSP of the hit receives the same Interval instance built from the
						// annotation's genome start and end.
						foreach (var hsp in hit.Hit.Hsps)
						{
							hsp.GenomeSpan = genomeSpan;
						}
					}
				}
			}
		}

		private void MergeMapsByGdnaId<T>(IEnumerable<T> maps) where T : class, IMapItem
		{
			if (maps == null)
			{
				return;
			}
			// Duplicate GenomeDnaIds in maps make ToDictionary throw.
			var map2ByGdnaId = maps.ToDictionary(m => m.GenomeDnaId);
			T curMap = null;
			NumId curGdnaId = NumId.INVALID_ID;
			foreach (var hit in hitsById.Values.OfType<RealTimeBlastHitResult>())
			{
				// Only hits whose map item has a valid genome DNA id but no map name are
				// considered.
				if (hit.MapItem != null && hit.MapItem.GenomeDnaId.IsValid && hit.MapItem.MapName == null)
				{
					if (hit.MapItem.GenomeDnaId != curGdnaId)
					{
						curGdnaId = hit.GenomeDnaId;
						// When the lookup fails, TryGetValue sets curMap to null, so later hits
						// with the same id fall through to the null check and stay unchanged.
						if (!map2ByGdnaId.TryGetValue(hit.GenomeDnaId, out curMap))
						{
							continue;
						}
					}
					if (curMap == null)
					{
						continue;
					}
					hit.MapItem = curMap;
				}
			}
		}

		private void MergeMapHits<T>(IEnumerable<T> maps, IEnumerable<BlastHitResult> hitResults) where T : IMapItem
		{
			#region no mapMergerThread

			foreach (var r in hitResults)
			{
				// A known hit keeps any map item it already has and merges its HSPs; an unknown
				// hit is stored whole under its id.
				if (hitsById.TryGetValue(r.Hit.Id, out var oldHit))
				{
					/* MapItem may have been updated through GetMapInfo (by mapId) so don't lose that setting */
					if (oldHit.MapItem == null)
					{
						oldHit.MapItem = r.MapItem;
					}
					MergeHitHsps(oldHit.Hit, r.Hit);
				}
				else
				{
					hitsById.Add(r.Hit.Id, r);
				}
			}
			MergeMapItems(maps);

			#endregion
		}

		/// <summary>
		/// Null or empty input returns before the lock is taken.
		/// </summary>
		public void UpdateMapItems(ICollection<IMapItem> mapItems)
		{
			if (mapItems == null || mapItems.Count == 0)
			{
				return;
			}
			lock (SyncRoot)
			{
				MergeMapItems(mapItems);
			}
		}

		private void MergeMapItems<T>(IEnumerable<T> maps) where T : IMapItem
		{
			if (maps == null)
			{
				return;
			}
			// Duplicate MapIds in maps make ToDictionary throw.
			var mapsById = maps.ToDictionary(m => m.MapId);
			if (mapsById.Count == 0)
			{
				return;
			}
			/* HitResult.MapItem may be either incomplete (due to defaultMapFile like scaffolds.map) or null so let's update them here  */
			foreach (var hit in hitsById.Values)
			{
				// Hits whose MapItem is null are left untouched; only incomplete items are
				// replaced.
				if (hit.MapItem != null && !hit.MapItem.IsFullyLoaded())
				{
					if (mapsById.TryGetValue(hit.MapItem.MapId, out var map))
					{
						hit.MapItem = map;
					}
				}
			}
		}

		public IList<BlastHspResult> GetHspResults(ICollection<NumId> alignedSequenceIds, out ICollection<NumId> missingMapIds, out ICollection<NumId> missingSeqIds)
		{
			var hspResults = new List<BlastHspResult>();
			missingMapIds = new HashSet<NumId>();
			lock (SyncRoot)
			{
				// Starts with every requested id that has no cached sequence and removes each one
				// that turns out to have an HSP. With requested {1,2}, nothing cached and an HSP
				// for sequence 1, the result is {2}.
				missingSeqIds = new HashSet<NumId>(alignedSequenceIds.Where(aid => !alignedSeqs.Keys.Contains(aid)));
				foreach (var defHit in hspsById.Values)
				{
					if (alignedSequenceIds.Contains(defHit.Parent.Seq.Id))
					{
						// The caller receives clones, so changes to the returned HSPs do not touch
						// the cache.
						hspResults.Add((BlastHspResult)defHit.Clone());
						missingSeqIds.Remove(defHit.Parent.Seq.Id);
						if (defHit.Parent.MapItem != null && !defHit.Parent.MapItem.IsFullyLoaded())
						{
							var mapId = defHit.Parent.MapItem.MapId;
							// Only valid ids of maps that are not fully loaded are reported for
							// fetching.
							if (mapId.IsValid)
							{
								missingMapIds.Add(mapId);
							}
						}
					}
				}
			}
			return hspResults;
		}

		public IList<BlastHspResult> GetHspsById(IEnumerable<NumId> hspIds)
		{
			var hspResults = new List<BlastHspResult>();
			lock (SyncRoot)
			{
				foreach (var id in hspIds)
				{
					if (hspsById.TryGetValue(id, out var hsp))
					{
						hspResults.Add(hsp);
					}
				}
			}
			return hspResults;
		}

		public ICollection<NumId> GetMapsByHspIds(IEnumerable<NumId> hspIds)
		{
			/* get map ids whose MapItem is not perfect so that we could send to server to fill the map information */
			var mapIds = new HashSet<NumId>();
			lock (SyncRoot)
			{
				foreach (var id in hspIds)
				{
					// Every HSP with a map contributes its MapId, whether or not the map is fully
					// loaded; unknown HSP ids are skipped.
					if (hspsById.TryGetValue(id, out var hsp) && hsp.Parent != null && hsp.Parent.MapItem != null)
					{
						mapIds.Add(hsp.Parent.MapItem.MapId);
					}
				}
			}
			return mapIds;
		}

		public BlastMapSetInfo GetMapSetHspsForHsp(IEnumerable<NumId> selectedAlignedSeqIds, NumId selectedHspId, 
			out ICollection<NumId> missingMapIds, out ICollection<NumId> missingSeqIds,
			out NumId? missingMapId, out NumId? missingMapSetId)
		{
			lock (SyncRoot)
			{
				var mapSet = new BlastMapSetInfo();
				missingMapIds = new HashSet<NumId>();
				missingSeqIds = new HashSet<NumId>();
				missingMapId = missingMapSetId = null;
				/* return empty BlastMapSetInfo if nothing is found */
				if (!hspsById.TryGetValue(selectedHspId, out var selectedHsp) || selectedHsp.Parent?.MapItem == null)
				{
					return mapSet;
				}
				var selectedMap = selectedHsp.Parent.MapItem;
				if (selectedMap == null)
				{
					return mapSet;
				}
				var mapInfos = new LinkedDictionary<NumId, BlastMapInfo>();
				MapSetItem infoParent = null/* gets populated below by the first map that contains an initialized instance other wise last attempted */;


				// A map with no map set that is not known to be invalid leaves mapInfos empty and
				// reports its id in missingMapId, so the map-set lookup waits until the map is
				// fetched.
				if (selectedMap.MapSet == null && !invalidMapIds.Contains(selectedMap.MapId))
				{
					/* we need to ask the server for this map first in order to get mapSetId */
					missingMapId = selectedMap.MapId;
				}
				else
				{
					infoParent = selectedMap.MapSet;

					// With a cached map set, every map in it gets an entry, even maps with no
					// HSPs. Otherwise only the selected map gets one, and the map set id is
					// reported for fetching.
					if (mapsByMapSet.TryGetValue(selectedMap.MapSetId, out var mapMaps))
					{
						foreach (var m in mapMaps.Maps)
						{
							mapInfos[m.MapId] = new BlastMapInfo(m);
						}
					}
					else
					{
						mapInfos[selectedMap.MapId] = new BlastMapInfo(selectedMap);
						missingMapSetId = selectedMap.MapSetId;
					}
				}


				#region prepare lookup for/search hsps

				IEnumerable<BlastHspResult> hspResults;
				if (selectedAlignedSeqIds != null)
				{
					var seqIdsSet = new HashSet<NumId>();
					foreach (var seqid in selectedAlignedSeqIds)
					{
						if (!alignedSeqs.ContainsKey(seqid))
						{
							missingSeqIds.Add(seqid);
						}
						seqIdsSet.Add(seqid);   // add for loop below 
					}
					// Candidate HSPs are all those whose hit map belongs to the selected map's map
					// set and whose sequence is selected. Without a sequence selection, only the
					// selected HSP is used.
					hspResults = hspsById.Values.Select(hsp => new { hsp, hit = hsp.Parent })
						.Where(a => a.hit != null && a.hit.MapItem != null && a.hit.MapItem.MapSetId == selectedMap.MapSetId)
						.Select(a => new { a, seq = a.hit.Seq })
						.Where(a => seqIdsSet.Contains(a.seq.Id))
						.Select(anv => anv.a.hsp);
				}
				else
				{
					if (hspsById.TryGetValue(selectedHspId, out var hsp))
					{
						hspResults = new[] { hsp };
						if (hsp.Parent?.Seq != null && !alignedSeqs.ContainsKey(hsp.Parent.Seq.Id))
						{
							missingSeqIds.Add(hsp.Parent.Seq.Id);
						}
					}
					else
					{
						hspResults = new BlastHspResult[] { };
					}
				}
				#endregion
				foreach (var hsp in hspResults)
				{
					// An HSP whose map has no entry yet adds a new entry only if that map is fully
					// loaded. Otherwise the HSP is dropped, and its map id is requested unless it
					// is known to be invalid.
					if (!mapInfos.TryGetValue(hsp.Parent.MapItem.MapId, out var mapInfo))
					{
						var map = hsp.Parent.MapItem;
						if (map.IsFullyLoaded())
						{
							mapInfo = new BlastMapInfo(map);
							mapInfos[map.MapId] = mapInfo;
						}
						else
						{
							var mapId = hsp.Parent.MapItem.MapId;
							if (invalidMapIds.Contains(mapId))
							{
								continue;
							}
							/* still request loading an incomplete one to see if it gets loaded in hit.MapItem */
							missingMapIds.Add(mapId);

							continue;
						}
					}
					mapInfo.Hsps.Add(hsp);
				}

				// Any entry whose map is still incomplete is requested. The first fully loaded one
				// supplies the map set when none was set above.
				foreach (var mapInfo in mapInfos.Values.Select(m => m.MapItem))
				{
					if (!mapInfo.IsFullyLoaded())
					{
						if (!invalidMapIds.Contains(mapInfo.MapId))
						{
							missingMapIds.Add(mapInfo.MapId);
						}
					}
					else if (infoParent == null)
					{
						infoParent = mapInfo.MapSet;
					}
				}

				var maps = QualaraUtil.CastList<BlastMapInfo>(mapInfos.Values);
				// The returned maps are sorted with BlastMapInfo.CompareByTypeOrderNameLength.
				CollectionsExtension.Sort(maps, BlastMapInfo.CompareByTypeOrderNameLength);

				return new BlastMapSetInfo { MapSet = infoParent, Maps = maps };
			}
		}

		public BlastMapInfo GetHspsForMap(ICollection<NumId> selectedAlignedSeqIds, NumId mapId, out NumId? missingMapId, out ICollection<NumId> missingSeqIds)
		{
			lock (SyncRoot)
			{
				missingMapId = null;
				missingSeqIds = new HashSet<NumId>();
				foreach (var seqid in selectedAlignedSeqIds)
				{
					if (!alignedSeqs.ContainsKey(seqid))
					{
						missingSeqIds.Add(seqid);
					}
				}
				// Picks the HSPs on the given map whose sequence is among the selected ids; the
				// list is built under the lock.
				var hsps = hspsById.Values.Select(hsp => new { hsp, hit = hsp.Parent })
					.Where(a => a.hit != null && a.hit.MapItem != null && a.hit.MapItem.MapId == mapId)
					.Select(a => new { a, seq = a.hit.Seq })
					.Where(a => selectedAlignedSeqIds.Contains(a.seq.Id))
					.Select(anv => anv.a.hsp)
					.ToList();

				IMapItem map = null;
				// Prefers the first fully loaded map item among these HSPs and otherwise keeps the
				// first non-null one.
				foreach (var hsp in hsps)
				{
					var m = hsp.Parent.MapItem;
					if (m != null)
					{
						if (m.IsFullyLoaded())
						{
							map = m;
							break;
						}
						if(map == null)
						{
							map = m;
						}
					}
				}
				// The map id is reported once when no fully loaded item exists, unless it is in
				// the invalid set.
				if (map == null || !map.IsFullyLoaded())
				{
					if (!invalidMapIds.Contains(mapId))
					{
						missingMapId = mapId;
					}
				}
				// With no HSPs at all, a new MapItem built from mapId alone is returned with an
				// empty HSP list.
				return new BlastMapInfo { MapItem = map ?? new MapItem(mapId, null), Hsps = hsps };
			}
		}

		private void MergeHitHsps(BlastHit oldHit, BlastHit newHit)
		{
			// A non-empty existing name is kept; the new name is used only when the old one is
			// null or empty.
			if (string.IsNullOrEmpty(oldHit.Name))
			{
				oldHit.Name = newHit.Name;
			}

			// An HSP counts as complete when it is a BlastHsp instance; the merged list is
			// assigned back to the old hit.
			var mergedHsps = MergeLists(oldHit.Hsps, newHit.Hsps, hsp => hsp is BlastHsp);
			oldHit.Hsps = mergedHsps;
		}

		private IList<T> MergeLists<T>(IList<T> oldList, IList<T> newList, Func<T, bool> testComplete)
		{
			if (newList == null)
			{
				return oldList;
			}
			if (oldList == null)
			{
				return newList;
			}

			// With equal counts the lists are merged by position: new items that pass testComplete
			// win, and the old item is kept otherwise. For old [a,b] and new [c,d] where only c
			// passes, the result is [c,b].
			if (oldList.Count != newList.Count)
			{
				/* if counts are different, unconditionally copy new ones */
				return newList;
			}
			var temp = new T[newList.Count];
			for (var i = 0; i < newList.Count; i++)
			{
				var oldItem = oldList[i];
				var newItem = newList[i];
				temp[i] = testComplete(newItem) ? newItem : oldItem;
			}
			return temp;
		}
	}
}
