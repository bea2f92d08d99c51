/*
 * Keeps a cache for each map set: a sorted contig list, the selected genotype ids, and, for each
 * loaded genotype, the contigs it has SNPs on. A store-wide lock guards the map-set dictionary,
 * and each config's own lock guards that config's collections. SetGenotypes answers from the cache
 * at once when every selected genotype is known. Otherwise it queues a background load: the work
 * step reads the selection current at that moment, and the completion step merges contigs and
 * genotype bits into the config. SetChromosomes only adds contigs. Change events are raised after
 * all locks are released.
 */
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.SnpModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Qualara.Collections.Generic;

namespace NorveRel.Ngs
{
	public class SnpContigsStore : IDisposable
	{
		/// <summary>
		/// Guards mapSets; CreateConfig relies on callers holding at least the upgradeable read, so
		/// only one thread at a time can add a config.
		/// </summary>
		private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
		/// <summary>
		/// Entries are added by CreateConfig and SetChromosomes and never removed here.
		/// </summary>
		private readonly IDictionary<NumId, ChromosomeConfig> mapSets = new Dictionary<NumId, ChromosomeConfig>();

		/// <summary>
		/// If Queue or NgsDaoInternal is null, BeginLoadGenotypes does nothing, so missing
		/// genotypes stay unloaded.
		/// </summary>
		public ITaskQueue Queue { get; set; }
		public IBucket Bucket { get; set; }
		public INgsDaoInternal NgsDaoInternal { get; set; }
		public GenotypeSnpStore GenotypeSnpStore { get; set; }

		/// <summary>
		/// Returns a copy made under the config read lock; an unknown map set is registered with an
		/// empty config and yields an empty list.
		/// </summary>
		public IList<NgsBaseChromModel> GetCachedContigs(NumId mapSetId)
		{
			using (rwLock.AcquireUpgradeableRead("SnpChromosomesStore.GetCachedContigs"))
			{
				ChromosomeConfig config = this.CreateConfig(mapSetId);

				using (config.rwLock.AcquireRead("SnpChromosomesStore.GetContigs_config"))
				{
					return config.Contigs.ToList();
				}
			}		
		}

		/// <summary>
		/// Returns true when the cached state is final, false when a load had to be started.
		/// Example: selection {A,B}, with A cached on contigs {c1,c2} and B unknown, queues a load
		/// and returns false without applying contigs.
		/// </summary>
		public bool SetGenotypes(NumId mapSetId, ICollection<NumId> dnaLibraryIds)
		{
			bool changed = false;
			bool completed = true;
			IList<NgsBaseChromModel> newContigs = null;
			using (rwLock.AcquireUpgradeableRead("SnpChromosomesStore.SetGenotypes"))
			{
				HashSet<NumId> unlockedGenotypes = new HashSet<NumId>();
				HashSet<NumId> unloadedGenotypes = new HashSet<NumId>();
				ChromosomeConfig config = this.CreateConfig(mapSetId);
				using (config.rwLock.AcquireUpgradeableRead("SnpChromosomesStore.SetGenotypes_config"))
				{
					// An unchanged selection raises no event and starts no load.
					if (config.SelectedGenotypes.SequencesEqual(dnaLibraryIds))
						return true; // nothing has changed, because the configured DNA librarys are exactly the same of before
					using (config.rwLock.AcquireWrite("SnpChromosomesStore.SetGenotypes_ids"))
					{
						config.SelectedGenotypes.Clear();
						config.SelectedGenotypes.AddRange(dnaLibraryIds); // we can not access dnaLibraryIds later, because multi threading
					}
					//calculate number of cached genotypes
					foreach (NumId genotypeId in dnaLibraryIds)
					{
						// Union of the contig ids on which each cached genotype has SNPs.
						HashSet<NumId> chromIds;
						if (config.Genotypes.TryGetValue(genotypeId, out chromIds))
						{
							unlockedGenotypes.AddRange(chromIds);
						}
						else
						{
							unloadedGenotypes.Add(genotypeId);
						}
					}

					// Contigs are built from the union of contig ids gathered from the cached
					// genotypes.
					newContigs = this.GenotypeSnpStore.LoadContigs(unlockedGenotypes);

					// refresh if there are no genotypes to be loaded
					if (unloadedGenotypes.Count == 0)
					{

						// Contigs are replaced here only when no load is pending; otherwise the
						// load completion replaces them.
						using (config.rwLock.AcquireWrite("SnpChromosomesStore.SetGenotypes_config"))
							changed = this.UpdateContigs(config, newContigs);
					}
					else
					{
						BeginLoadGenotypes(mapSetId, config);
						completed = false;
					}
				}

			}
			// Raised outside both locks so handlers that call back into the store do not run while
			// it holds its locks.
			if (changed)
				OnChromosomesChanged(new ContigsChangedEventArgs(mapSetId, newContigs));
			return completed;
		}

		/// <summary>
		/// Merges by GenomeDnaId and never removes contigs. It takes the store write lock directly
		/// because it may insert a config.
		/// </summary>
		public void SetChromosomes(NumId mapSetId, IList<NgsBaseChromModel> newChromosomes)
		{
			bool changed = false;
			IList<NgsBaseChromModel> contigs = null;
			using (rwLock.AcquireWrite("SnpChromosomesStore.SetChromosomes"))
			{
				mapSets.TryGetValue(mapSetId, out ChromosomeConfig config);
				if (config == null)
				{ 
					config = new ChromosomeConfig();
					this.mapSets[mapSetId] = config;
				}

				using (config.rwLock.AcquireWrite("SnpChromosomesStore.SetChromosomes_config"))
				{
					HashSet<NumId> allContigIds = new HashSet<NumId>(config.Contigs.Select(c => c.GenomeDnaId));
					foreach (NgsBaseChromModel newChromosome in newChromosomes)
					{
						if (!allContigIds.Contains(newChromosome.GenomeDnaId))
						{
							changed = true;
							config.Contigs.Add(newChromosome);
						}
					}
					if (changed)
					{
						// Keeps the same order that UpdateContigs produces, and the event receives
						// a copy of it.
						config.Contigs.Sort(NgsBaseChromModel.CompareOrderNo);
						contigs = config.Contigs.ToList(); //copy
					}
				}
			}
			if (contigs != null)
				OnChromosomesChanged(new ContigsChangedEventArgs(mapSetId, contigs));
		}
	
		/// <summary>
		/// Passes the config itself rather than the ids, so the work step reads the selection
		/// current when it runs. Completion runs on QualaraTaskQueue.SyncContext.
		/// </summary>
		private void BeginLoadGenotypes(NumId mapSetId, ChromosomeConfig config)
		{
			if (this.Queue == null || this.NgsDaoInternal == null)
				return; // ok while not finished with configuration
			Queue.EnqueueTask(new WorkTaskInfo<LoadGenotypesArgs, ContigsWithSnps>(loadGenotypes_Work, null, loadGenotypes_Complete,
				null, QualaraTaskQueue.SyncContext, true), new LoadGenotypesArgs(mapSetId, config), bucket: Bucket);
		}

		/// <summary>
		/// Copies the selection under both read locks, then loads outside them, so a slow load
		/// holds no lock. Cached genotypes are loaded again too.
		/// </summary>
		private ContigsWithSnps loadGenotypes_Work(LoadGenotypesArgs args, ITaskStatus status)
		{
			List<NumId> selectedGenotypes = new List<NumId>();
			using (rwLock.AcquireRead("SnpChromosomesStore.loadGenotypes_Work"))
			{
				using (args.Config.rwLock.AcquireRead("SnpChromosomesStore.loadGenotypes_Work_config"))
					selectedGenotypes.AddRange(args.Config.SelectedGenotypes);
			}
			return this.GenotypeSnpStore.LoadContigsWithSnps(args.MapSetId, selectedGenotypes);
		}

		/// <summary>
		/// A null args returns without any event; a null result skips merging but still raises
		/// ContigsLoaded.
		/// </summary>
		private void loadGenotypes_Complete(LoadGenotypesArgs args, ContigsWithSnps result)
		{
			IList<NgsBaseChromModel> sortedContigs = null;
			if (args == null)
				return;
			if (result != null)
			// chromosomes may be changed -> put ALL chromosoms to notification queue.
			{
				using (rwLock.AcquireUpgradeableRead("SnpChromosomesStore.loadGenotypes_Complete"))
				{
					ChromosomeConfig config = args.Config;
					using (config.rwLock.AcquireWrite("SnpChromosomesStore.loadGenotypes_Complete_config"))
					{
						if (UpdateContigs(args.Config, result.Contigs))
							sortedContigs = result.Contigs.ToList(); // copy
						// add genotypes to chromosomes
						foreach (var kvp in result.Genotypes) // key: genome-DNA-Id, value is BitArray
						{
							NumId genomeDnaId = kvp.Key;
							BitArray bitArray = kvp.Value;
							if (!config.Genotypes.TryGetValue(genomeDnaId, out HashSet<NumId> chromIds))
							{
								chromIds = new HashSet<NumId>();
								config.Genotypes[genomeDnaId] = chromIds;
							}
							// Bit i refers to result.Contigs[i] in its received order. Example:
							// contigs [c1,c2,c3] with bits 1,0,1 add c1 and c3.
							for (int i = 0; i < result.Contigs.Count; i++) // we have added them before. Same sorting because sorted by chromosome_no
							{
								if (bitArray[i])
									chromIds.Add(result.Contigs[i].GenomeDnaId);
							}
						}
					}
				}
				if (sortedContigs != null)
				{
					// The copy is sorted to match the order stored by UpdateContigs before it is
					// handed to listeners.
					sortedContigs.Sort(NgsBaseChromModel.CompareOrderNo);
					OnChromosomesChanged(new ContigsChangedEventArgs(args.MapSetId, sortedContigs));
				}
			}
			// we call this event allways, even if there was no data received
			OnContigsLoaded(new ContigsLoadedEventArgs(args.MapSetId));
		}

		/// <summary>
		/// Sorts a copy of the input and replaces the stored list only when it differs, returning
		/// whether it did. The caller must hold the config write lock.
		/// </summary>
		private bool UpdateContigs(ChromosomeConfig config, IList<NgsBaseChromModel> newContigs)
		{
			List<NgsBaseChromModel> sortedContigs = new List<NgsBaseChromModel>(newContigs);
			sortedContigs.Sort(NgsBaseChromModel.CompareOrderNo);
			if (config.Contigs.SequencesEqual(sortedContigs))
				return false;
			config.Contigs.Clear();
			config.Contigs.AddRange(sortedContigs);
			return true;
		}
		/// <summary>
		/// Reads without the write lock and takes the write lock only to insert a new config.
		/// </summary>
		private ChromosomeConfig CreateConfig(NumId mapSetId)
		{ 
			if (!this.mapSets.TryGetValue(mapSetId, out ChromosomeConfig config))
			{ 
				config = new ChromosomeConfig();
				using (this.rwLock.AcquireWrite("SnpChromosomesStore.CreateConfig")) 
					this.mapSets[mapSetId] = config;
			}
			return config;
		}
		
		/// <summary>
		/// Cancels every queued task whose argument is a LoadGenotypesArgs.
		/// </summary>
		public void Dispose()
		{
			if (Queue != null)
				Queue.CancelByArgs<LoadGenotypesArgs>((a) => true);
		}

		#region events
		public event EventHandler<ContigsChangedEventArgs> ContigsChanged;

		/// <summary>
		/// Copying the delegate first means an unsubscribe between the null check and the call
		/// cannot cause a null invocation.
		/// </summary>
		protected virtual void OnChromosomesChanged(ContigsChangedEventArgs e)
		{
			EventHandler<ContigsChangedEventArgs> handler = this.ContigsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		public event EventHandler<ContigsLoadedEventArgs> ContigsLoaded;

		protected virtual void OnContigsLoaded(ContigsLoadedEventArgs e)
		{
			EventHandler<ContigsLoadedEventArgs> handler = this.ContigsLoaded;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		#endregion
	}

	/// <summary>
	/// Raised at the end of each load completion that receives non-null args, whether or not data
	/// arrived.
	/// </summary>
	public class ContigsLoadedEventArgs : EventArgs
	{
		public readonly NumId MapSetId;

		public ContigsLoadedEventArgs(NumId mapSetId)
		{
			this.MapSetId = mapSetId;
		}
	}

	/// <summary>
	/// Mutable state for one map set. The fields are readonly references, but their contents change
	/// under rwLock; SelectedGenotypes is written there too.
	/// </summary>
	class ChromosomeConfig
	{
		public readonly HashSet<NumId> SelectedGenotypes; // genomped-dna-ids
		public readonly IList<NgsBaseChromModel> Contigs;
		public readonly IDictionary<NumId, HashSet<NumId>> Genotypes; // key: genome-DNA-id, value: set of genome-DNA-ids
		public readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(); // access to contigs and genotypes
		public ChromosomeConfig()
		{
			this.SelectedGenotypes = new HashSet<NumId>();
			this.Contigs = new List<NgsBaseChromModel>();
			this.Genotypes = new Dictionary<NumId, HashSet<NumId>>();
		}
	}

	/// <summary>
	/// From SetChromosomes and load completion, Contigs is a sorted copy; from SetGenotypes, it is
	/// the list returned by LoadContigs.
	/// </summary>
	public class ContigsChangedEventArgs : EventArgs
	{
		public readonly NumId MapSetId;
		public readonly IList<NgsBaseChromModel> Contigs;

		public ContigsChangedEventArgs(NumId mapSetId, IList<NgsBaseChromModel> contigs)
		{
			this.MapSetId = mapSetId;
			this.Contigs = contigs;
		}
	}
}
