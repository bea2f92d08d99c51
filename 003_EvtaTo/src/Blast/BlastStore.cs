/*
 * Serves BLAST data for the web layer by combining the tree and plate stores, several DAOs and a
 * cache inherited from CacheBackedStore. Detail requests are answered partly from local map
 * lookups, and only the remaining flags go to IBlastDetailsDao. Genome info and database lists are
 * loaded through LoadIfNeeded under fixed or per-limit keys. Run requests are first widened with
 * non-chromosome maps and then handed to IWwwBlastDao. The store and DAO properties are plain
 * setters and must be assigned before the matching method is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Blast;
using Qualara.Collections.Generic;
using Qualara.DataStore;
using Qualara.Db;
using NorveRel.Blast;
using NorveRel.CommonModels;
using NorveRel.DataStore;
using NorveRel.Plate;
using NorveRel.Tree;
using WwwShared.Blast;
using WwwShared.Dao;
using WwwShared.Map;

namespace EvtaTo.Blast {
	public class BlastStore : CacheBackedStore {
		/// <summary>
		/// Cache key for the whole BlastGenomeInfo. The second key indexes its accession flag on
		/// its own.
		/// </summary>
		private const string BLAST_GENOME_KEY = "BlastGenomeCacheKey";
		private const string BLAST_GENOME_MAP_SET_ACC_KEY = "BlastDbNameContainsMapSetAccession";

		/// <summary>
		/// Cache key for database lists, one entry per maxMapsItems value. Equality and hash use
		/// only that integer, so two calls with 100 share an entry whose key string is "bdl:100".
		/// </summary>
		public struct BlastDbListKey : IEquatable<BlastDbListKey>, IItemKey {
			public readonly int MaxMapsItems;

			public BlastDbListKey(int maxMapsItems) {
				MaxMapsItems = maxMapsItems;
			}

			public bool Equals(BlastDbListKey other) {
				return MaxMapsItems == other.MaxMapsItems;
			}

			public override bool Equals(object obj) {
				if (obj == null) return false;
				if (obj is BlastDbListKey)
					return Equals((BlastDbListKey) obj);

				return false;
			}

			public override int GetHashCode() {
				return MaxMapsItems;
			}

			public string ToKeyString() {
				return "bdl:" + MaxMapsItems;
			}
		}

		public TreeStore TreeStore { get; set; }
		public IBlastDetailsDao BlastDetailsDao { get; set; }
		public IRealTimeBlastDao RealTimeBlastDao { get; set; }
		public IWwwBlastDao WwwBlastDao { get; set; }
		public PlateStore PlateStore { get; set; }

		/// <summary>
		/// When itemsOverride is None, request.Items is used. For example, GenomeDna|MapsWithHits|X
		/// with both id lists set leaves only X for the DAO, while maps come from TreeStore and are
		/// merged.
		/// </summary>
		public BlastDetailsUpdate LoadBlastDetails(BlastDetailsRequest request,
				BlastDetailsRequest.Item itemsOverride = BlastDetailsRequest.Item.None) {

			MapItemList mapList = null;

			BlastDetailsRequest.Item itemsFlags = itemsOverride == BlastDetailsRequest.Item.None ?
					request.Items : itemsOverride;

			// The GenomeDna bit is cleared only when ids are present. Without ids, the bit stays
			// set and the DAO is asked for it.
			if ((itemsFlags & BlastDetailsRequest.Item.GenomeDna) > 0 && request.GenomeDnaIds != null) {
				mapList = TreeStore.GetMapsByGenomeDnaId(request.GenomeDnaIds);
				itemsFlags &= ~BlastDetailsRequest.Item.GenomeDna;
			}

			if ((itemsFlags & BlastDetailsRequest.Item.MapsWithHits) > 0 && request.MapIds != null) {
				var maps = TreeStore.GetMapsById(request.MapIds);
				itemsFlags &= ~BlastDetailsRequest.Item.MapsWithHits;
				mapList = MapItemList.Merge(mapList, maps);
			}

			BlastDetailsUpdate update;
			if (itemsFlags != BlastDetailsRequest.Item.None) {
				// The request is cloned so the caller's object keeps its original Items flags.
				var req = (BlastDetailsRequest)request.Clone();
				req.Items = itemsFlags;

				update = BlastDetailsDao.LoadBlastDetails(req);
			} else {
				// All requested parts were served locally, so the DAO is not called.
				update = new BlastDetailsUpdate();
			}

			// Locally loaded maps replace any MapList the DAO returned.
			if (mapList != null)
				update.MapList = mapList;

			// Requested map ids missing from the final list are reported. A request for 1, 2 and 3
			// with maps 1 and 3 found gives [2]. With no map list, every requested id is marked
			// invalid.
			if (request.MapIds != null) {
				var mapListMaps = update.MapList?.Maps;
				if (mapListMaps != null) {
					var existingIds = new HashSet<NumId>(mapListMaps.Select(m => m.MapId));
					update.InvalidMapIds = request.MapIds.Where(id => !existingIds.Contains(id)).ToList();
				} else
					update.InvalidMapIds = new List<NumId>(request.MapIds);
			}

			return update;
		}

		/// <summary>
		/// The loader ignores its key and asks RealTimeBlastDao. The callback, for a non-null
		/// result, indexes both the object and its flag. That lets
		/// BlastDbNameContainsMapSetAccession read the flag without the whole object.
		/// </summary>
		public BlastGenomeInfo GetBlastGenome() {
			return LoadIfNeeded<string, BlastGenomeInfo>(BLAST_GENOME_KEY,
					dummy => {
						return RealTimeBlastDao.GetBlastGenome();
					},
					(key, value) => {
						if (value != null) {
							IndexMisc(key, value);
							IndexMisc(BLAST_GENOME_MAP_SET_ACC_KEY, value.BlastDbNameContainsMapSetAccession);
						}
				});
		}

		/// <summary>
		/// The separately indexed flag is read first. Otherwise the genome info is loaded, which
		/// also indexes the flag. A null genome counts as false.
		/// </summary>
		public bool BlastDbNameContainsMapSetAccession() {
			if (DataStore.TryGetValue(BLAST_GENOME_MAP_SET_ACC_KEY, out bool containsAcc))
				return containsAcc;

			return GetBlastGenome()?.BlastDbNameContainsMapSetAccession ?? false;
		}

		/// <summary>
		/// A null DAO result is stored as an empty list. ToList hands each caller a new list, so
		/// edits by callers do not reach the cached value.
		/// </summary>
		public IList<BlastDbItem> GetBlastDbList(int maxMapsItems) {
			var value = LoadIfNeeded(new BlastDbListKey(maxMapsItems), 
					k => {
						return WwwBlastDao.GetBlastDbListWithChromosomes(k.MaxMapsItems) ?? new List<BlastDbItem>();
					});
			return value == null ? null : value.ToList();
		}

		/// <summary>
		/// This function handles the call for blasting, it will check the blastRequestItems first to 
		/// see if any entry has IncludeAllNonChromosomeMaps set, then will send the list and the sequence to WwwBlastDao
		/// for actual blasting
		/// </summary>
		/// <param name="sequence">The sequence being Blasted</param>
		/// <param name="blastRequestItems">List of each map set with the map ids being blasted</param>
		/// <param name="sequenceIsProtein">Indicate if the sequence is protein</param>
		/// <param name="subjectIsProtein">Indicate if the subject is protein</param>
		/// <param name="additionalParams">any additional parameter to be passed for to blast config file</param>
		/// <param name="streamOutput">whether stream out Blast Output</param>
		/// <returns>A BlastRunResult that shows the Blast result from the Blast run</returns>
		public BlastRunResult RunBlast(string sequence, IList<BlastRequestItem> blastRequestItems,
			bool sequenceIsProtein, bool subjectIsProtein, string additionalParams, bool streamOutput = false) {

			// The caller's request items are changed in place before the run.
			AddMissingMapsIntoBlastRequest(blastRequestItems);

			return WwwBlastDao.RunBlast(sequence, blastRequestItems, 
				sequenceIsProtein, subjectIsProtein, additionalParams, streamOutput);
		}

		/// <summary>
		/// Only items with IncludeAllNonChromosomeMaps set are touched. Each distinct map set is
		/// fetched once from PlateStore, even when several items share it. The GenomeDnaId of every
		/// map with no chromosome is appended after any ids already present.
		/// </summary>
		private void AddMissingMapsIntoBlastRequest(IList<BlastRequestItem> blastRequestItems) {
			var setIncludeAllRequests = blastRequestItems.Where(item => item.IncludeAllNonChromosomeMaps).ToList();

			if (setIncludeAllRequests.Count == 0)
				return;

			var mapSetIdsSet = new HashSet<NumId>(setIncludeAllRequests.Select(x => new NumId(x.MapSetId)));
			var mapSetIdToMapSetMapListMap = new Dictionary<NumId, MapItemList>();

			foreach (var mapSetId in mapSetIdsSet)
				mapSetIdToMapSetMapListMap.Add(mapSetId, PlateStore.GetMapsForMapSet(mapSetId));

			foreach (var request in setIncludeAllRequests) {
				if (!mapSetIdToMapSetMapListMap.TryGetValue(new NumId(request.MapSetId), out MapItemList mapItemList))
					continue;

				// A null id list is replaced so that the append below has a list to add to.
				if (request.GenomeDnaIds == null)
					request.GenomeDnaIds = new List<string>();

				request.GenomeDnaIds.AddRange(mapItemList.Maps.Where(mi => mi.Chromosome == null).Select(mi => mi.GenomeDnaId));
			}
		}
	}
}
