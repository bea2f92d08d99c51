/*
 * Combines any number of registered INgsDao sources behind one INgsDao, caching each source's map
 * sets and genotype results and tracking, per map set, whether that cache is dirty. Each request
 * first reads cached data under a reader-writer lock. It then asks the sources still missing data,
 * either in parallel through TaskUtils.MapReduce or as queued tasks, and merges their answers
 * under the write lock. dnaLibDaoMap is filled as genotypes are fetched or low-res tiles are
 * found, and it routes later per-library tile and coverage calls to the owning source. So
 * genotypes must be fetched before those calls find anything. Map-set change events from
 * updateable sources mark caches dirty, drop genotypes of a removed origin and are re-raised to
 * listeners.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using NorveRel.CommonModels;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI.QuickSearchGrid;
using NorveRel.Snp;
using NorveRel.SnpModels;
using Qualara.Threading;
using JetBrains.Annotations;

namespace NorveRel.Ngs
{
	public class GenotypeSnpStore :  INgsDao
	{
		/// <summary>
		/// Guards daos, dnaLibDaoMap, mapSets, contigs and every DaoInfo cache. Calls into the
		/// sources are made outside it, and only the merge steps take the write lock.
		/// </summary>
		private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();
		/// <summary>
		/// Library id to owning source. Filled by the genotype fetch reduce steps and by the
		/// LoadLowResTiles fallback, and read by SplitDaos. Libraries missing here are left out of
		/// every batch load.
		/// </summary>
		private readonly IDictionary<NumId, DaoInfo> dnaLibDaoMap;
		private readonly IList<DaoInfo> daos;
		/// <summary>
		/// Merged, name-sorted union of all sources' map sets, rebuilt by GetNgsMapSets.
		/// </summary>
		private readonly LinkedSet<NgsMapSet> mapSets;
		/// <summary>
		/// Contig cache keyed by genome DNA id. Entries are added or overwritten by LoadContigs and
		/// never removed.
		/// </summary>
		private readonly IDictionary<NumId, NgsBaseChromModel> contigs;

		public event EventHandler<GenotypesChangedEventArgs> GenotypesLoaded;
		public event EventHandler<GenotypesChangedEventArgs> GenotypesRemoved;
		public event EventHandler<MapSetChangedEventArgs> MapSetChanged;
		public event EventHandler<MapSetInvalidatedEventArgs> MapSetInvalidated;

		/// <summary>
		/// Source for contigs and chromosomes. It must be set before LoadContigs,
		/// LoadContigsWithSnps or GetChromosomesForMapSet run.
		/// </summary>
		public INgsDaoInternal NgsDaoInternal { get; set; }
		public ITaskQueue Queue { get; set; }
		/// <summary>
		/// When set, it replaces each source's own bucket for queued genotype fetches. Snp count
		/// tasks always use the source bucket.
		/// </summary>
		public IBucket FastBucket { get; set; }

		public GenotypeSnpStore()
		{
			dnaLibDaoMap = new Dictionary<NumId, DaoInfo>();
			daos = new List<DaoInfo>();
			mapSets = new LinkedSet<NgsMapSet>();
			contigs = new Dictionary<NumId, NgsBaseChromModel>();
		}

        /// <summary>
        /// True as soon as one source is registered, whatever that source's own IsAvailable
        /// reports.
        /// </summary>
        public bool IsAvailable => daos.Count > 0;

        public bool Reconnect()
		{
			// Reconnect results of the sources are ignored, so the method reports true in every
			// case.
			foreach (var dao in daos)
			{
				dao.Dao.Reconnect();
			}
			return true;
		}

		/// <summary>
		/// The bucket is kept in the DaoInfo and used for that source's queued tasks. Dispose
		/// removes the handler added here.
		/// </summary>
		public void RegisterDao([NotNull] INgsDao dao, IBucket bucket = null)
		{
			using (rwLock.AcquireWrite("GenotypeSnpStore.RegisterDao"))
			{
				daos.Add(new DaoInfo(dao, bucket));

				if (dao is INgsDaoUpdateable updateable)
				{
					updateable.MapSetChanged += HandleMapSetChanged;
				}
			}
		}

		/// <summary>
		/// Runs in two phases. Cache hits are read under the read lock; missing ids are loaded
		/// through NgsDaoInternal with no lock held and then cached under the write lock. Ids the
		/// loader doesn't return are simply absent. Example: ids {A,B,C} with A cached and the
		/// loader returning only B gives [A,B], sorted by order number whatever the input order
		/// was.
		/// </summary>
		public IList<NgsBaseChromModel> LoadContigs(ICollection<NumId> genomeDnaIds)
		{
			var missing = new List<NumId>(genomeDnaIds.Count);
			var result = new List<NgsBaseChromModel>(genomeDnaIds.Count);

			using (rwLock.AcquireRead("SnpContigsStore.LoadContigs"))
			{
				foreach (var genomeDnaId in genomeDnaIds)
				{
					if (contigs.TryGetValue(genomeDnaId, out var contig))
					{
						result.Add(contig);
					}
					else
					{
						missing.Add(genomeDnaId);
					}
				}
			}

			if (missing.Count > 0)
			{
				// Two callers missing the same id may both load it, and the later write to the
				// cache wins.
				var loadedContigs = NgsDaoInternal.LoadContigs(missing);
				if (loadedContigs != null)
				{
					using (rwLock.AcquireWrite("SnpContigsStore.LoadContigs"))
					{
						foreach (var contig in loadedContigs)
						{
							result.Add(contig);
							contigs[contig.GenomeDnaId] = contig;
						}
					}
				}
			}

			result.Sort(NgsBaseChromModel.CompareOrderNo);
			return result;
		}

		/// <summary>
		/// Only available sources flagged AnyDirty are asked again. If there are none, the cached
		/// list object itself is returned, not a copy. When MapReduce reports a failure the method
		/// returns null, although sources that succeeded already have their lists replaced.
		/// Otherwise the merged list is rebuilt from all sources and a copy is returned.
		/// </summary>
		public IList<NgsMapSet> GetNgsMapSets()
		{
			var daosToQuery = new List<DaoInfo>();
			using (rwLock.AcquireRead("GenotypeSnpStore.GetNgsMapSets"))
			{
				daosToQuery.AddRange(daos.Where(d => d.AnyDirty && d.Dao.IsAvailable));
			}

			if (daosToQuery.Count <= 0)
			{
				return mapSets;
			}

			var success = TaskUtils.MapReduce(daosToQuery, a => a.Dao.GetNgsMapSets(), (a, r) =>
				{
					using (rwLock.AcquireWrite("GenotypeSnpStore.GetNgsMapSets_dao"))
					{
						// Each source's list is swapped under the write lock, so readers never see
						// it half filled.
						a.MapSets.Clear();
						a.MapSets.AddRange(r);
					}
				});

			if (!success)
			{
				return null;
			}

			using (rwLock.AcquireWrite("GenotypeSnpStore.GetNgsMapSets_update"))
			{
				mapSets.Clear();
				mapSets.AddRange(daos.SelectMany(d => d.MapSets));
				// Natural ordering keeps names with embedded numbers in numeric order rather than
				// plain character order.
				mapSets.Sort((m1, m2) => QualaraUtil.NaturalCompare(m1.Name, m2.Name));
				return mapSets.ToList();
			}
		}

		/// <summary>
		/// For each available source, uses the cached result when the map set is clean and a result
		/// is stored. Any other source is added to remainingDaos. IsDirty records an unseen map set
		/// as dirty, so the first call for a map set sends every source to remainingDaos.
		/// </summary>
		private void CollectCachedGenotypes(NumId mapSetId, IList<GenotypeItem> genotypes, HashSet<NgsBaseChromModel> chromosomes, FieldTree fieldTree, out IList<DaoInfo> remainingDaos, out ICollection<string> longestGenotypeNames)
		{
			longestGenotypeNames = new SortedSet<string>(StringExtension.StringLengthComparer);
			remainingDaos = new List<DaoInfo>();

			using (rwLock.AcquireRead("GenotypeSnpStore.FetchGenotypes"))
			{
				foreach (var dao in daos.Where(d => d.Dao.IsAvailable))
				{
					if (!dao.IsDirty(mapSetId))
					{
						var result = dao.GetGenotypes(mapSetId);
						if (result != null)
						{
							Append(genotypes, chromosomes, fieldTree, result);
							longestGenotypeNames.AddRange(result.LongestGenotypeNames);
							continue;
						}
					}

					remainingDaos.Add(dao);
				}
			}
		}

		/// <summary>
		/// Blocking fetch. Cached parts are merged first, then each remaining source is fetched in
		/// parallel. The map step clears the source's dirty flag on a non-null result. The reduce
		/// step merges into the shared accumulators, records which source owns each library and
		/// caches the result. Returns null if any fetch failed, though the successful results stay
		/// cached.
		/// </summary>
		public FetchGenotypesResult FetchGenotypes(NumId mapSetId)
		{
			var ok = true;
			var genotypes = new List<GenotypeItem>();
			var chromosomes = new HashSet<NgsBaseChromModel>();
			var fieldTree = new FieldTree();

			var longestGenotypeNames = new SortedSet<string>(StringExtension.StringLengthComparer);
			ICollection<string> serverLongestGenotypeNames;
			CollectCachedGenotypes(mapSetId, genotypes, chromosomes, fieldTree, out var remainingDaos, out serverLongestGenotypeNames);

			longestGenotypeNames.AddRange(serverLongestGenotypeNames);

			if (remainingDaos.Count > 0)
			{
				ok = TaskUtils.MapReduce(remainingDaos, a =>
				{
					var r = a.Dao.FetchGenotypes(mapSetId);
					if (r != null)
					{
						using (rwLock.AcquireWrite("GenotypeSnpStore.FetchGenotypes_map"))
						{
							// The flag is cleared here, before the reduce step stores the result.
							a.SetDirty(mapSetId, false);
						}
					}
					return r;
				}, (a, r) =>
				{
					if (r == null)
					{
						return;
					}

					// One lock object guards genotypes, chromosomes, fieldTree and
					// longestGenotypeNames, because reduce steps for several sources may merge at
					// the same time.
					lock (genotypes)
					{
						longestGenotypeNames.AddRange(r.LongestGenotypeNames);
						Append(genotypes, chromosomes, fieldTree, r);
					}

					using (rwLock.AcquireWrite("GenotypeSnpStore.FetchGenotypes_reduce"))
					{
						foreach (var g in r.Genotypes)
						{
							dnaLibDaoMap[g.Id] = a;
						}

						a.SetGenotypes(mapSetId, r);
					}
				});
			}

			// At most 100 names are kept, taken in the order of the length comparer. Example: 250
			// collected names keep the first 100, and 30 names keep all 30.
			var keptGenotypeCount = Math.Min(longestGenotypeNames.Count, 100);
			var keptGenotypeNames = new List<string>(keptGenotypeCount);
			using (var sortedI = longestGenotypeNames.GetEnumerator())
			{
				while (sortedI.MoveNext() && keptGenotypeCount > 0)
				{
					keptGenotypeCount--;
					keptGenotypeNames.Add(sortedI.Current);
				}
			}


			// Trimming runs before this check, but on failure its result is thrown away.
			if (!ok)
			{
				return null;
			}

			// Chromosomes are deduplicated by the HashSet and then ordered by name.
			var chromArray = chromosomes.OrderBy(c => c.Name).ToList();

			return new FetchGenotypesResult(mapSetId, genotypes, chromArray, keptGenotypeNames)
			{
				FieldTree = fieldTree.Nodes?.Any() == true ? fieldTree : null
			};
		}

		/// <summary>
		/// Asynchronous fetch. When cached genotypes exist they are reported at once with the count
		/// of sources still pending. Then one task per remaining source is enqueued inside a
		/// Queue.Suspend scope. completeHandler is called once for the cached part and once per
		/// source whose fetch returns data, each time with only that source's genotypes. Example:
		/// three sources with one cached gives handler(early, 2), then results carrying 1 and 0 as
		/// tasks finish.
		/// </summary>
		public void BeginFetchGenotypes<TPostProcess>(NumId mapSetId, Func<FetchGenotypesResult, int, TPostProcess> postProcessHandler, FetchGenotypesResultHandler<TPostProcess> completeHandler, ISynchronizeInvoke sync = null)
		{
			var genotypes = new List<GenotypeItem>();
			var chromosomes = new HashSet<NgsBaseChromModel>();
			var fieldTree = new FieldTree();

			ICollection<string> longestGenotypeNames;
			CollectCachedGenotypes(mapSetId, genotypes, chromosomes, fieldTree, out var remainingDaos, out longestGenotypeNames);
			var remaining = remainingDaos.Count;
			if (genotypes.Count > 0)
			{
				var earlyResult = new FetchGenotypesResult(mapSetId, genotypes, chromosomes.OrderBy(c => c.Name).ToList(), longestGenotypeNames)
				{
					FieldTree = fieldTree.Nodes?.Any() == true ? fieldTree : null
				};
				// For the early result, postProcessHandler runs on the calling thread. For queued
				// results it runs on the worker thread.
				var postProcessResult = postProcessHandler != null ? postProcessHandler(earlyResult, remaining) : default(TPostProcess);
				// A null sync, or one not requiring a thread switch, means the handler is called
				// directly.
				if (sync?.InvokeRequired != true)
				{
					completeHandler(earlyResult, postProcessResult, remaining);
				}
				else
				{
					sync.BeginInvoke(new ThreadStart(() => completeHandler(earlyResult, postProcessResult, remaining)), null);
				}
			}

			if (remaining == 0)
			{
				return;
			}

			using (Queue.Suspend())
			{
				foreach (var dao in remainingDaos)
				{
					// FetchGenotypesArgs carries the map set id, which lets
					// CancelFetchGenotypesExcept pick out these tasks.
					var taskInfo = new WorkTaskInfo<FetchGenotypesArgs, AsyncResult<KeyValuePair<FetchGenotypesResult, TPostProcess>>>((a, s) =>
					{
						// Cancellation is checked before and after the fetch. A task cancelled
						// after fetching has already cleared the dirty flag but stores nothing, so
						// the next collect still puts that source in remainingDaos because
						// GetGenotypes returns null.
						if (s.IsCancelled())
						{
							return null;
						}
						var r = a.Dao.Dao.FetchGenotypes(mapSetId);
						// The count is decremented even when the fetch returns null, so it still
						// reaches zero when sources fail.
						Interlocked.Decrement(ref remaining);

						TPostProcess postProcessResult = default;
						if (r != null)
						{
							using (rwLock.AcquireWrite("GenotypeSnpStore.FetchGenotypes_map"))
							{
								a.Dao.SetDirty(a.MapSetId, false);
							}

							if (postProcessHandler != null)
							{
								postProcessResult = postProcessHandler(r, remaining);
							}
						}

						if (s.IsCancelled())
						{
							return null;
						}

						return new AsyncResult<KeyValuePair<FetchGenotypesResult, TPostProcess>>(
							new KeyValuePair<FetchGenotypesResult, TPostProcess>(r, postProcessResult), remaining);

					}, null, (a, r) =>
					{
						// A cancelled task or a failed fetch yields no result, and completeHandler
						// is not called for that source.
						if (r?.Result.Key == null)
						{
							return;
						}

						using (rwLock.AcquireWrite("GenotypeSnpStore.FetchGenotypes_reduce"))
						{
							foreach (var g in r.Result.Key.Genotypes)
							{
								dnaLibDaoMap[g.Id] = a.Dao;
							}

							a.Dao.SetGenotypes(a.MapSetId, r.Result.Key);
						}

						// Return results even if some dnaLibs failed
						completeHandler(r.Result.Key, r.Result.Value, r.Remaining);
					}, null, sync ?? dao.SyncContext);
					Queue.EnqueueTask(taskInfo, new FetchGenotypesArgs(mapSetId, dao), bucket: FastBucket ?? dao.Bucket);
				}
			}
		}

		/// <summary>
		/// Cancels queued fetch and snp-count tasks for every map set other than the given one, and
		/// returns the queue's count.
		/// </summary>
		public int CancelFetchGenotypesExcept(NumId mapSetId)
		{
			return Queue.CancelByArgs<FetchGenotypesArgs>(a => a.MapSetId != mapSetId);
		}

		/// <summary>
		/// Takes no lock itself, so callers must hold the lock that guards the accumulators. Nodes
		/// is created only when some result has a field tree; a tree that stays null is later
		/// turned into a null FieldTree.
		/// </summary>
		private static void Append(IList<GenotypeItem> genotypes, HashSet<NgsBaseChromModel> chromosomes, FieldTree fieldTree, FetchGenotypesResult result)
		{
			if (result == null)
			{
				return;
			}

			genotypes.AddRange(result.Genotypes);
			foreach (var c in result.Chromosomes) chromosomes.Add(c);

			if (result.FieldTree != null)
			{
				fieldTree.Nodes = fieldTree.Nodes ?? new List<FieldNode>();
				fieldTree.Nodes.AddRange(result.FieldTree.Nodes);
			}
		}


		/// <summary>
		/// Reads counts from every available source's cached genotype items, whatever the dirty
		/// flag says. An id with a count is removed from remainingIds. A source with no cached
		/// result, or with any item lacking a count, is added to remainingDaos. Example: ids
		/// {1,2,3}, cache has 1 with count 5 and 2 with none, giving {1:5}, remaining {2,3}, and
		/// the source left to query.
		/// </summary>
		private IDictionary<NumId, int> CollectCachedSnpCounts(NumId mapSetId, IEnumerable<NumId> dnaLibIds, out HashSet<NumId> remainingIds, out IList<DaoInfo> remainingDaos)
		{
			var dict = new Dictionary<NumId, int>();
			remainingIds = new HashSet<NumId>(dnaLibIds);
			remainingDaos = new List<DaoInfo>();

			using (rwLock.AcquireRead("GenotypeSnpStore.GetSnpCounts"))
			{
				foreach (var dao in daos.Where(d => d.Dao.IsAvailable))
				{
					var result = dao.GetGenotypes(mapSetId);
					var allAvailable = true;

					if (result == null)
					{
						allAvailable = false;
					}
					else
					{
						foreach (var item in result.Genotypes)
						{
							if (item.Count != null)
							{
								dict[item.Id] = item.Count.Value;
								remainingIds.Remove(item.Id);
							}
							else
							{
								allAvailable = false;
							}
						}
					}

					if (!allAvailable)
					{
						remainingDaos.Add(dao);
					}
				}
			}

			return dict;
		}

		/// <summary>
		/// Each remaining source is asked for all remaining ids. The MapReduce outcome is ignored,
		/// so failures yield a partial dictionary. Each reduce step writes into dict under its own
		/// lock and pushes the counts into that source's cached items.
		/// </summary>
		public IDictionary<NumId, int> GetSnpCounts(NumId mapSetId, ICollection<NumId> dnaLibIds)
		{
			var dict = CollectCachedSnpCounts(
				mapSetId,
				dnaLibIds,
				out var remainingIds, out var remainingDaos);

			if (remainingIds.Count > 0)
			{
				TaskUtils.MapReduce(
					remainingDaos,
					a => a.Dao.GetSnpCounts(mapSetId, remainingIds), (a, r) =>
					{
						if (r == null)
						{
							return;
						}

						lock (dict)
						{
							foreach (var kvp in r)
							{
								dict[kvp.Key] = kvp.Value;
							}
						}

						using (rwLock.AcquireWrite("GenotypeSnpStore.GetSnpCounts_merge"))
						{
							a.UpdateSnpCounts(mapSetId, r);
						}
					});
			}

			return dict;
		}

		/// <summary>
		/// Reports cached counts at once if there are any. Then it queues one task per remaining
		/// source, and each task passes only its own source's counts to completeHandler, not the
		/// merged dictionary.
		/// </summary>
		public void BeginGetSnpCounts(NumId mapSetId, IList<GenotypeItem> genotypes, GetSnpCountsResultHandler completeHandler, ISynchronizeInvoke sync = null)
		{
			var dict = CollectCachedSnpCounts(
				mapSetId,
				genotypes.Select(g => g.Id),
				out var remainingIds, out var remainingDaos);

			var remaining = remainingDaos.Count;
			if (dict.Count > 0)
			{
				if (sync?.InvokeRequired != true)
				{
					completeHandler(mapSetId, genotypes, dict, remaining);
				}
				else
				{
					sync.BeginInvoke(new ThreadStart(() => completeHandler(mapSetId, genotypes, dict, remaining)), null);
				}
			}

			using (Queue.Suspend())
			{
				foreach (var dao in remainingDaos)
				{
					var taskInfo = new WorkTaskInfo<FetchGenotypesArgs, IDictionary<NumId, int>>((a, s) =>
					{
						if (s.IsCancelled())
						{
							return null;
						}

						var r = a.Dao.Dao.GetSnpCounts(mapSetId, remainingIds);
						// Decremented whether or not the call returned counts, so the count
						// reaches zero even when sources fail.
						Interlocked.Decrement(ref remaining);

						if (s.IsCancelled())
						{
							return null;
						}

						return r;
					}, null, (a, r) =>
					{
						if (r == null)
						{
							return;
						}

						using (rwLock.AcquireWrite("GenotypeSnpStore.BeginGetSnpCounts_reduce"))
						{
							a.Dao.UpdateSnpCounts(mapSetId, r);
						}
						// Return results even if some dnaLibs failed
						completeHandler(mapSetId, genotypes, r, remaining);
					}, null, sync ?? dao.SyncContext);
					Queue.EnqueueTask(taskInfo, new FetchGenotypesArgs(mapSetId, dao), bucket: dao.Bucket);
				}
			}
		}

		/// <summary>
		/// A library with a known owner is asked only of that owner. If the owner is unavailable
		/// the result is null and no other source is tried. An unknown library is tried on the
		/// available sources in registration order; the first non-null result wins and is recorded
		/// as a new DaoInfo, with empty caches and no bucket.
		/// </summary>
		public LoadTilesResult LoadLowResTiles(NumId genomeDnaId, NumId dnaLibId, bool loadSnps, bool loadCoverage)
		{
			DaoInfo daoInfo;
			IList<INgsDao> allDaos = null;

			using (rwLock.AcquireRead("GenotypeSnpStore.LoadLowResTiles"))
			{
				if (!dnaLibDaoMap.TryGetValue(dnaLibId, out daoInfo))
				{
					daoInfo = null;
					allDaos = daos.Select(d => d.Dao).Where(dd => dd.IsAvailable).ToList();
				}
			}

			if (daoInfo?.Dao.IsAvailable == true)
			{
				return daoInfo.Dao.LoadLowResTiles(genomeDnaId, dnaLibId, loadSnps, loadCoverage);
			}

			if (allDaos != null && allDaos.Count > 0)
			{
				foreach (var dao in allDaos)
				{
					var result = dao.LoadLowResTiles(genomeDnaId, dnaLibId, loadSnps, loadCoverage);
					if (result != null)
					{
						using (rwLock.AcquireWrite("GenotypeSnpStore.LoadLowResTiles_update"))
						{
							dnaLibDaoMap[dnaLibId] = new DaoInfo(dao, null);
						}

						return result;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Libraries are grouped by owner, with formats paired by position, and each group makes
		/// one call. The first non-null list is adopted, and later lists are appended to it. The
		/// result is null when there are no batches or every call returns null, including when the
		/// id and format counts differ.
		/// </summary>
		public IList<SnpTile> LoadHighResTiles(NumId genomeDnaId, ICollection<NumId> dnaLibIds, int tileStartPos, ICollection<SnpPloidFormat> ploidFormats)
		{
			var locker = new object();
			IList<SnpTile> chunks = null;

			IList<DaoBatch> daosAndDnaLibs;

			using (rwLock.AcquireRead("GenotypeSnpStore.LoadHighResTiles"))
			{
				daosAndDnaLibs = this.SplitDaos(dnaLibIds, ploidFormats);
			}

			TaskUtils.MapReduce(daosAndDnaLibs, a => a.Dao.Dao.LoadHighResTiles(genomeDnaId, a.DnaLibIds, tileStartPos, a.PloidFormats), (a, r) =>
			{
				lock (locker)
				{
					if (chunks == null)
					{
						chunks = r;
					}
					else if (r != null)
					{
						chunks.AddRange(r);
					}
				}
			});

			return chunks;
		}

		/// <summary>
		/// Coverage maps from all batches are merged by library id, and a later batch overwrites an
		/// earlier entry for the same key.
		/// </summary>
		public IDictionary<NumId, Tuple<byte[], bool>> LoadCompressedCoverage(NumId genomeDnaId, IEnumerable<NumId> dnaLibraryIds, int startNuc, int endNuc)
		{
			var locker = new object();
			IDictionary<NumId, Tuple<byte[], bool>> chunks = null;

			IList<DaoBatch> daosAndDnaLibs;
			using (rwLock.AcquireRead("GenotypeSnpStore.LoadHighResTiles"))
			{
				daosAndDnaLibs = SplitDaos(dnaLibraryIds);
			}

			TaskUtils.MapReduce(daosAndDnaLibs,
				a => a.Dao.Dao.LoadCompressedCoverage(genomeDnaId, a.DnaLibIds, startNuc, endNuc),
				(a, r) =>
				{
					lock (locker)
					{
						if (chunks == null)
						{
							chunks = r;
						}
						else if (r != null)
						{
							foreach (var kvp in r)
							{
								chunks[kvp.Key] = kvp.Value;
							}
						}
					}
				});
			return chunks;
		}

		/// <summary>
		/// The first result to arrive becomes the bin, and later results are merged into it through
		/// SumMaxBin.Update.
		/// </summary>
		public SumMaxBin LoadGlobalMaxCoverage(NumId genomeDnaId, ICollection<NumId> dnaLibraryIds)
		{
			var locker = new object();
			SumMaxBin bin = null;

			IList<DaoBatch> daosAndDnaLibs;
			using (rwLock.AcquireRead("GenotypeSnpStore.LoadHighResTiles"))
			{
				daosAndDnaLibs = this.SplitDaos(dnaLibraryIds);
			}

			TaskUtils.MapReduce(daosAndDnaLibs,
				a => a.Dao.Dao.LoadGlobalMaxCoverage(genomeDnaId, a.DnaLibIds),
				(a, r) =>
				{
					lock (locker)
					{
						if (bin == null)
						{
							bin = r;
						}
						else
						{
							bin.Update(r);
						}
					}
				});

			return bin;
		}

		/// <summary>
		/// Every available source gets the full library list. Only one non-null result is returned,
		/// and which one depends on the order the reduce steps ran.
		/// </summary>
		public LoadScoresResult LoadAssociationScores(NumId genomeDnaId, IEnumerable<NumId> dnaLibraryIds, string qualifierName, Type qualifierDataType, int minGenotypesCount, float minPValue, float maxPValue)
		{
			IList<INgsDao> allDaos = null;
			using (rwLock.AcquireRead("GenotypeSnpStore.LoadLowResTiles"))
			{
				allDaos = daos.Select(d => d.Dao).Where(dd => dd.IsAvailable).ToList();
			}

			var results = new List<LoadScoresResult>();
			if (allDaos.Count > 0)
			{
				TaskUtils.MapReduce(allDaos,
					a => a.LoadAssociationScores(genomeDnaId, dnaLibraryIds, qualifierName, qualifierDataType, minGenotypesCount, minPValue, maxPValue),
					(a, r) =>
					{
						if (r == null)
						{
							return;
						}
						lock (results)
						{
							results.Add(r);
						}
					});
			}

			if (results.Count > 0)
			{
				return results[0];
			}

			return null;
		}

		/// <summary>
		/// Each result pairs a contig list with a bit vector per library, where bit i refers to
		/// contig i of that result's own list. Merging keeps the existing contig order, appends
		/// unseen contigs and remaps bits. Example: [X,Y] merged with [Y,Z] gives [X,Y,Z]; the
		/// incoming bits for Y and Z move to indexes 1 and 2.
		/// </summary>
		public ContigsWithSnps LoadContigsWithSnps(NumId mapSetId, IList<NumId> dnaLibraryIds)
		{
			var locker = new object();
			ContigsWithSnps result = null;

			IList<DaoBatch> daosAndDnaLibs;
			using (rwLock.AcquireRead("GenotypeSnpStore.LoadHighResTiles"))
			{
				daosAndDnaLibs = this.SplitDaos(dnaLibraryIds);
			}

			TaskUtils.MapReduce(daosAndDnaLibs,
				a => a.Dao.Dao.LoadContigsWithSnps(mapSetId, a.DnaLibIds),
				(a, r) =>
				{
					lock (locker)
					{
						if (r?.Contigs == null)
						{
							return;
						}
						if (result == null)
						{
							result = r;
						}
						else
						{
							var indexMap = new Dictionary<NumId, int>();
							for (var i = 0; i < result.Contigs.Count; i++)
							{
								indexMap[result.Contigs[i].GenomeDnaId] = i;
							}

							var sharedContigs = new List<NgsBaseChromModel>(result.Contigs);
							foreach (var c in r.Contigs)
							{
								if (indexMap.ContainsKey(c.GenomeDnaId))
								{
									continue;
								}

								sharedContigs.Add(c);
								indexMap[c.GenomeDnaId] = sharedContigs.Count - 1;
							}

							var mergedVectors = new Dictionary<NumId, System.Collections.BitArray>();
							// Both sides are remapped into fresh arrays sized to the shared contig
							// count.
							MergeVectors(mergedVectors, result.Genotypes, result.Contigs, indexMap);
							MergeVectors(mergedVectors, r.Genotypes, r.Contigs, indexMap);

							result.Genotypes = mergedVectors;
							result.Contigs = sharedContigs;
						}
					}
				});

			if (result != null && result.Contigs != null)
			{
				// Contigs with no positive length are replaced with fully loaded ones.
				result.Contigs = ResolveContigs(result.Contigs);
			}

			return result;
		}

        /// <summary>
        /// Asks every registered source in turn. Tiles are merged per library into sets
        /// deduplicated by tile position. The SafeDictionary factory supplies an empty set the
        /// first time a library is indexed.
        /// </summary>
        public IDictionary<NumId, ICollection<SnpTile>> LoadSnpTilesInRegion(
            NumId genomeDnaId, 
            [NotNull] Interval region, 
            ICollection<NumId> dnaLibsToSkip = null)
        {
            var results = new SafeDictionary<NumId, ICollection<SnpTile>>(() => new HashSet<SnpTile>(SnpTile.TILE_POS_COMPARER));
            
            foreach (var daoInfo in daos)
            {
                var r = daoInfo.Dao.LoadSnpTilesInRegion(genomeDnaId, region, dnaLibsToSkip);
                MergeTilesInRegion(results, r);
            }

            return results;
        }

        public IEnumerable<KeyValuePair<NumId, SnpTile>> StreamSnpTilesInRegion(NumId genomeDnaId, Interval region, ICollection<NumId> dnaLibsToSkip = null)
        {
            // The region is loaded in full first, and only then converted to a stream.
            return NgsDaoExtensions.ConvertToStream(this, LoadSnpTilesInRegion(genomeDnaId, region, dnaLibsToSkip));
        }

        /// <summary>
        /// Builds a union across sources of variant strings per position, with duplicates dropped
        /// by the per-position HashSet.
        /// </summary>
        public IDictionary<int, ICollection<string>> ExtractVariantsInRegion(
            NumId genomeDnaId, 
            Interval region, 
            ICollection<NumId> dnaLibsToSkip = null,
            char deletionSymbol = '-')
        {
            var results = new SafeDictionary<int, ICollection<string>>(() => new HashSet<string>());
            
            foreach (var daoInfo in daos)
            {
                var r = daoInfo.Dao.ExtractVariantsInRegion(genomeDnaId, region, dnaLibsToSkip, deletionSymbol);
                MergeSnpsInRegion(results, r);
            }

            return results;
        }

        /// <summary>
        /// Load SnpTiles in region with hint on tiles already loaded
        /// </summary>
        public IDictionary<NumId, ICollection<SnpTile>> LoadSnpTilesInRegion(NumId genomeDnaId, [NotNull] Interval region, [CanBeNull] IEnumerable<KeyValuePair<NumId, ICollection<SnpTile>>> cachedChunks)
        {
            // Cached tiles touching the region are reused. Libraries whose cache covers every tile
            // position in the region are skipped when loading. Because HashSet.Add keeps an
            // existing element, a cached tile wins over a loaded tile at the same position.
            var results = CollectCachedTilesInRegion(region, cachedChunks, out var dnaLibsToSkip);

            var loadedTiles = LoadSnpTilesInRegion(genomeDnaId, region, dnaLibsToSkip);
            MergeTilesInRegion(results, loadedTiles);

            return results;
        }

        /// <summary>
        /// Required tile count is Right/size - Left/size + 1. Example: if SNP_TILE_SIZE were 1000,
        /// region 1500–3200 spans tiles 1 to 3. A library with three distinct cached tile positions
        /// touching the region is then skipped.
        /// </summary>
        private SafeDictionary<NumId, ICollection<SnpTile>> CollectCachedTilesInRegion(
            [NotNull] Interval region,
            [CanBeNull] IEnumerable<KeyValuePair<NumId, ICollection<SnpTile>>> cachedChunks,
            out HashSet<NumId> dnaLibsToSkip)
        {
            var results = new SafeDictionary<NumId, ICollection<SnpTile>>(() => new HashSet<SnpTile>(SnpTile.TILE_POS_COMPARER));

            dnaLibsToSkip = new HashSet<NumId>();
            var firstRedundantTile = region.Left / Snps.SNP_TILE_SIZE;
            var redundantTileRange = region.Right / Snps.SNP_TILE_SIZE - firstRedundantTile + 1;

            if (cachedChunks != null)
            {
                var cachedTilePositions = new HashSet<int>();
                foreach (var kvp in cachedChunks)
                {
                    var dnaLibId = kvp.Key;
                    var tiles = kvp.Value;
                    if (tiles == null)
                    {
                        continue;
                    }

                    // The set is reused across libraries, so it is cleared for each library.
                    cachedTilePositions.Clear();
                    foreach (var tile in tiles)
                    {
                        if (tile != null && new Interval(tile.Pos, tile.Pos + Snps.SNP_TILE_SIZE).Touches(region))
                        {
                            cachedTilePositions.Add(tile.Pos);
                            results[dnaLibId].Add(tile);
                        }
                    }

                    if (cachedTilePositions.Count >= redundantTileRange)
                    {
                        dnaLibsToSkip.Add(dnaLibId);
                    }
                }
            }

            return results;
        }

        public IDictionary<int, ICollection<string>> ExtractVariantsInRegion(
            NumId genomeDnaId,
            [NotNull] Interval region,
            [CanBeNull] IEnumerable<KeyValuePair<NumId, ICollection<SnpTile>>> cachedChunks,
            char deletionSymbol = '-')
        {
            // Variants come first from all cached tiles that touch the region, flattened across
            // libraries. Then only the libraries not fully covered are loaded. The cast needs
            // SnpUtils to return a SafeDictionary and throws InvalidCastException otherwise.
            var variants = SnpUtils.ExtractVariantsInRegion(
                CollectCachedTilesInRegion(region, cachedChunks, out var dnaLibsToSkip).Where(kvp => kvp.Value != null).SelectMany(kvp => kvp.Value),
                region, 
                deletionSymbol);

            var loadedVariants = ExtractVariantsInRegion(genomeDnaId, region, dnaLibsToSkip, deletionSymbol);
            MergeSnpsInRegion((SafeDictionary<int, ICollection<string>>)variants, loadedVariants);

            return variants;
        }

        /// <summary>
        /// Null maps and null tile lists are skipped. Tiles go into the per-library
        /// position-deduplicated sets.
        /// </summary>
        private static void MergeTilesInRegion(SafeDictionary<NumId, ICollection<SnpTile>> results, IEnumerable<KeyValuePair<NumId, ICollection<SnpTile>>> loadedTiles)
        {
            if (loadedTiles == null)
            {
                return;
            }

            foreach (var kvp in loadedTiles)
            {
                var dnaLibId = kvp.Key;
                var tiles = kvp.Value;
                if (tiles != null)
                {
                    foreach (var tile in tiles)
                    {
                        results[dnaLibId].Add(tile);
                    }
                }
            }
        }

        /// <summary>
        /// Indexing result creates the position's set if needed before the strings are added.
        /// </summary>
        private static void MergeSnpsInRegion(SafeDictionary<int, ICollection<string>> result, IEnumerable<KeyValuePair<int, ICollection<string>>> loadedSnps)
        {
            if (loadedSnps == null)
            {
                return;
            }

            foreach (var kvp in loadedSnps)
            {
                var pos = kvp.Key;
                var snps = kvp.Value;
                var merger = result[pos];
                foreach (var snp in snps) {
                    merger.Add(snp);
                }
            }
        }

        /// <summary>
        /// Sets a bit in the merged vector for each set bit whose contig exists in indexMap. Each
        /// incoming vector needs at least as many bits as its contig list has entries, or
        /// BitArray.Get throws ArgumentOutOfRangeException.
        /// </summary>
        private void MergeVectors(Dictionary<NumId, System.Collections.BitArray> vectors, IEnumerable<KeyValuePair<NumId, System.Collections.BitArray>> genotypes, IList<NgsBaseChromModel> resultContigs, Dictionary<NumId, int> indexMap)
		{
			var newSize = indexMap.Count;
			foreach (var kvp in genotypes)
			{
				var genotypeDnaId = kvp.Key;
				var vector = kvp.Value;
				if (!vectors.TryGetValue(genotypeDnaId, out var merged))
				{
					merged = new System.Collections.BitArray(newSize, false);
					vectors[genotypeDnaId] = merged;
				}

				for (var index = 0; index < resultContigs.Count; index++)
				{
					if (!vector.Get(index) || !indexMap.TryGetValue(resultContigs[index].GenomeDnaId, out var mappedIndex))
					{
						continue;
					}

					merged.Set(mappedIndex, true);
				}
			}
		}

		/// <summary>
		/// Keeps the input order. Contigs with Length &lt;= 0 are looked up through LoadContigs,
		/// using the cache and then NgsDaoInternal, and replaced in place when the loaded contig
		/// has a positive length. For a repeated id only its last position is recorded, so only
		/// that position is replaced.
		/// </summary>
		private IList<NgsBaseChromModel> ResolveContigs(IEnumerable<NgsBaseChromModel> newContigs)
		{
			var map = new Dictionary<NumId, int>();
			var result = new List<NgsBaseChromModel>();
			var index = 0;
			foreach (var c in newContigs)
			{
				result.Add(c);
				if (c.Length <= 0)
				{
					map[c.GenomeDnaId] = index;
				}
				index++;
			}

			var loadedContigs = LoadContigs(map.Keys);
			foreach (var c in loadedContigs)
			{
				if (c != null && c.Length > 0)
				{
					result[map[c.GenomeDnaId]] = c;
				}
			}

			return result;
		}

		/// <summary>
		/// Walks the cached results of every source and every map set. Genotypes whose OriginId
		/// equals origin are collected and returned. A result's Genotypes list is replaced by a
		/// filtered copy only when something was removed. The caller must hold the write lock.
		/// </summary>
		private IList<GenotypeItem> RemoveOrigin(Origin origin)
		{
			var result = new List<GenotypeItem>();
			foreach (var r in daos.SelectMany(d => d.GetAllGenotypes()))
			{
				var changes = false;
				if (r.Genotypes != null)
				{
					var cleanGenotypes = new List<GenotypeItem>();
					foreach (var g in r.Genotypes)
					{
						if (object.Equals(g.OriginId, origin))
						{
							changes = true;
							result.Add(g);
						}
						else
						{
							cleanGenotypes.Add(g);
						}
					}
					if (changes)
					{
						r.Genotypes = cleanGenotypes;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Marks the old and new map sets dirty in every source, so the next fetch goes back to the
		/// sources and GetNgsMapSets asks again through AnyDirty. Events are raised only after the
		/// write lock is released. Removed genotypes are reported under the old map set id.
		/// </summary>
		private void HandleMapSetChanged(object sender, MapSetChangedEventArgs e)
		{
			IList<GenotypeItem> removed = null;
			using (rwLock.AcquireWrite("GenotypeSnpStore.MarkDirty"))
			{
				if (e.OldMapSetId.IsValid)
				{
					foreach (var dao in daos)
					{
						dao.SetDirty(e.OldMapSetId, true);
					}
				}

				if (e.NewMapSetId.IsValid)
				{
					foreach (var dao in daos)
					{
						dao.SetDirty(e.NewMapSetId, true);
					}
				}

				if (e.Origin != null)
				{
					removed = RemoveOrigin(e.Origin);
				}
			}

			OnMapSetChanged(e);
			if (e.OldMapSetId.IsValid)
			{
				OnMapSetInvalidated(new MapSetInvalidatedEventArgs(e.OldMapSetId));
			}

			if (e.NewMapSetId.IsValid)
			{
				OnMapSetInvalidated(new MapSetInvalidatedEventArgs(e.NewMapSetId));
			}

			if (removed != null && removed.Count > 0)
			{
				OnGenotypesRemoved(new GenotypesChangedEventArgs(e.OldMapSetId, removed));
			}
		}

		/// <summary>
		/// Groups library ids by owning source while keeping the input order within each group.
		/// Unknown libraries and unavailable owners are skipped. Groups are keyed by DaoInfo
		/// instance, and callers hold the read lock.
		/// </summary>
		private IList<DaoBatch> SplitDaos(IEnumerable<NumId> dnaLibIds)
		{
			var groupedByDao = new Dictionary<DaoInfo, IList<NumId>>();
			foreach (var dnaLibId in dnaLibIds)
			{
				if (dnaLibDaoMap.TryGetValue(dnaLibId, out var dao) && dao.Dao.IsAvailable)
				{
					if (!groupedByDao.TryGetValue(dao, out var ids))
					{
						ids = new List<NumId>();
						groupedByDao[dao] = ids;
					}
					ids.Add(dnaLibId);
				}
			}

			return groupedByDao.Select(kvp => new DaoBatch(kvp.Key, kvp.Value)).ToList();
		}
		/// <summary>
		/// Ids and formats are paired by position. Lists of different length produce no batches, so
		/// the caller loads nothing.
		/// </summary>
		private IList<DaoBatch> SplitDaos(IEnumerable<NumId> dnaLibIds, IEnumerable<SnpPloidFormat> ploidFormats)
		{
			var dnaLibs = dnaLibIds.ToArray();
			var formats = ploidFormats.ToArray();
			if (dnaLibs.Length != formats.Length)
			{
				return new List<DaoBatch>();
			}
			var groupedByDao = new Dictionary<DaoInfo, IList<Tuple<NumId, SnpPloidFormat>>>();
			for (var i = 0; i < dnaLibs.Length; i++)
			{
				var dnaLibId = dnaLibs[i];
				if (dnaLibDaoMap.TryGetValue(dnaLibId, out var dao) && dao.Dao.IsAvailable)
				{
					if (!groupedByDao.TryGetValue(dao, out var ids))
					{
						ids = new List<Tuple<NumId, SnpPloidFormat>>();
						groupedByDao[dao] = ids;
					}
					ids.Add(Tuple.Create(dnaLibId, formats[i]));
				}
			}

			return groupedByDao.Select(kvp => new DaoBatch(kvp.Key, kvp.Value.Select(ids => ids.Item1).ToList(), kvp.Value.Select(ids => ids.Item2).ToList())).ToList();
		}

		/// <summary>
		/// Per-source cache state holding a dirty flag and a genotype result per map set, plus its
		/// map-set list. Only IsDirty synchronizes itself; every other access relies on the store's
		/// rwLock.
		/// </summary>
		private class DaoInfo : IQueueAware
		{
			public readonly INgsDao Dao;
			private readonly IDictionary<NumId, bool> dirtyMap;
			private readonly IDictionary<NumId, NorveRel.SnpModels.FetchGenotypesResult> genotypes;
			public readonly IList<NgsMapSet> MapSets;

			public DaoInfo(INgsDao dao, IBucket bucket)
			{
				Dao = dao;
				Bucket = bucket;
				dirtyMap = new Dictionary<NumId, bool>();
				genotypes = new Dictionary<NumId, NorveRel.SnpModels.FetchGenotypesResult>();
				MapSets = new List<NgsMapSet>();
			}

			public ITaskQueue Queue => null;
			public ISynchronizeInvoke SyncContext => null;
			public IBucket Bucket { get; private set; }

			/// <summary>
			/// Reading an unseen map set also writes a dirty entry. Since this happens under the
			/// store's read lock, the private lock on dirtyMap serializes those writes.
			/// </summary>
			public bool IsDirty(NumId mapSetId)
			{
				lock (dirtyMap)
				{
					if (!dirtyMap.TryGetValue(mapSetId, out var dirty))
					{
						dirtyMap[mapSetId] = dirty = true;
					}

					return dirty;
				}
			}

			public void SetDirty(NumId mapSetId, bool dirty)
			{
				dirtyMap[mapSetId] = dirty;
			}

			public NorveRel.SnpModels.FetchGenotypesResult GetGenotypes(NumId mapSetId)
			{
				if (genotypes.TryGetValue(mapSetId, out var result))
				{
					return result;
				}

				return null;
			}

			public void SetGenotypes(NumId mapSetId, NorveRel.SnpModels.FetchGenotypesResult result)
			{
				genotypes[mapSetId] = result;
			}

			public IEnumerable<NorveRel.SnpModels.FetchGenotypesResult> GetAllGenotypes()
			{
				return genotypes.Values;
			}

			/// <summary>
			/// True for a source never asked about any map set, or when any entry is dirty.
			/// Example: {} gives true, {M1:false} gives false.
			/// </summary>
			public bool AnyDirty => dirtyMap.Count == 0 || dirtyMap.Values.Any(v => v);

			/// <summary>
			/// Updates counts in place on the cached items and does nothing when no result is
			/// cached for the map set.
			/// </summary>
			public void UpdateSnpCounts(NumId mapSetId, IDictionary<NumId, int> dict)
			{
				var g = GetGenotypes(mapSetId);
				if (g != null)
				{
					foreach (var item in g.Genotypes)
					{
						if (dict.TryGetValue(item.Id, out var count))
						{
							item.Count = count;
						}
					}
				}
			}

			public override string ToString()
			{
				return $"Dao {Dao.GetType().Name} bucket {Bucket}";
			}
		}

		/// <summary>
		/// One source with the library ids it owns. PloidFormats is aligned by index with DnaLibIds
		/// and stays null when the first constructor is used.
		/// </summary>
		private class DaoBatch : IQueueAware
		{
			public readonly DaoInfo Dao;
			public readonly IList<NumId> DnaLibIds;
			public IList<SnpPloidFormat> PloidFormats;

			public DaoBatch(DaoInfo dao, IList<NumId> dnaLibIds)
			{
				Dao = dao;
				DnaLibIds = dnaLibIds;
			}

			public DaoBatch(DaoInfo dao, IList<NumId> dnaLibIds, IList<SnpPloidFormat> ploidFormats)
			{
				Dao = dao;
				DnaLibIds = dnaLibIds;
				PloidFormats = ploidFormats;
			}

			public ITaskQueue Queue => null;
			public IBucket Bucket => Dao.Bucket;
			public System.ComponentModel.ISynchronizeInvoke SyncContext => null;

			public override string ToString()
			{
				return $"Load {DnaLibIds.Count} tiles from {Dao.Dao.GetType().Name}";
			}
		}

		/// <summary>
		/// Task argument for both genotype fetch and snp-count tasks, so cancelling by map set id
		/// affects both kinds.
		/// </summary>
		private class FetchGenotypesArgs
		{
			public readonly NumId MapSetId;
			public readonly DaoInfo Dao;

			public FetchGenotypesArgs(NumId mapSetId, DaoInfo dao)
			{
				MapSetId = mapSetId;
				Dao = dao;
			}
		}

		/// <summary>
		/// Pairs a result with the pending-source count as the worker read it after its own
		/// decrement.
		/// </summary>
		private class AsyncResult<T>
		{
			public readonly T Result;
			public readonly int Remaining;

			public AsyncResult(T result, int remaining)
			{
				Result = result;
				Remaining = remaining;
			}
		}

		/// <summary>
		/// Only detaches the MapSetChanged handlers added in RegisterDao. Sources and caches are
		/// left as they are.
		/// </summary>
		public void Dispose()
		{
			using (rwLock.AcquireWrite("GenotypeSnpStore.Dispose"))
			{
				foreach (var dao in daos)
				{
					if (dao.Dao is INgsDaoUpdateable updateable)
					{
						updateable.MapSetChanged -= HandleMapSetChanged;
					}
				}
			}
		}

        /// <summary>
        /// Shared empty array returned by GetGenotypeQualifiers, so the store reports no
        /// qualifiers.
        /// </summary>
        private static readonly QualifierInfo[] EMPTY_QUALIFIERS = new QualifierInfo[0];

        public IList<QualifierInfo> GetGenotypeQualifiers()
        {
            return EMPTY_QUALIFIERS;
        }

        /// <summary>
        /// Served by NgsDaoInternal, not by the registered sources.
        /// </summary>
        public IList<NgsBaseChromModel> GetChromosomesForMapSet(NumId mapSetId, ICollection<NumId> dnaLibIds = null)
        {
            return NgsDaoInternal.GetChromosomesForMapSet(mapSetId, dnaLibIds);
        }


		protected virtual void OnGenotypesLoaded(GenotypesChangedEventArgs e)
		{
			GenotypesLoaded?.Invoke(this, e);
		}

		/// <summary>
		/// Raised by HandleMapSetChanged with the genotypes stripped for a removed origin.
		/// </summary>
		protected virtual void OnGenotypesRemoved(GenotypesChangedEventArgs e)
		{
			GenotypesRemoved?.Invoke(this, e);
		}

		protected virtual void OnMapSetChanged(MapSetChangedEventArgs e)
		{
			MapSetChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Raised once for each valid old or new map set id in a change event.
		/// </summary>
		protected virtual void OnMapSetInvalidated(MapSetInvalidatedEventArgs e)
		{
			MapSetInvalidated?.Invoke(this, e);
		}
	}
}
