/*
 * Keeps SNP lane display in step for groups of chromosome views that share a key, with one
 * RenderConfig per key holding render options, selected genotypes, lane order, delayed lanes and
 * distance bookkeeping. Choosing genotypes creates lane models and queues background tile loads;
 * each load completion stores tiles and coverage and queues one bitmap render task per stack level
 * on the matching lane managers. Variant and association calculations run as separate queued
 * tasks, and their completions trigger repaints. SNP render completions feed per-lane distances
 * into the config's collector, and once every requested value has arrived the lanes are ordered by
 * distance and LanesOrdered is raised. The configs map and the view list are guarded by one
 * recursive lock, usually taken before a chromosome's lock and then a lane's lock. Logger, Queue,
 * DbBucket and SnpStore must be assigned before views are attached or genotypes are set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Threading;
using static NorveRel.CommonModels.Snps;
using NorveRel.CommonModels;
using NorveRel.Ngs;
using NorveRel.QuantModels;
using NorveRel.Session;
using NorveRel.SnpModels;
using TorleNex.Common;
using JetBrains.Annotations;
using Garvanor.Elements.Bitmaps;
using Garvanor.Tracks.Snp;

namespace Garvanor.Tiles.Snp
{
	public class SnpController : IDisposable
	{
		/// <summary>
		/// Stands in for a null key in configs and in view matching. As a fresh object it equals
		/// only itself.
		/// </summary>
		private static readonly object DEFAULT_KEY = new object();

		/// <summary>
		/// One entry per key, added lazily by CreateConfig. No code here removes an entry;
		/// DetachView only empties parts of one.
		/// </summary>
		private readonly IDictionary<object, RenderConfig> configs;
		/// <summary>
		/// Views in attach order. Several views may share a key and the same chromosome model.
		/// </summary>
		private readonly IList<ISnpChromView> chromViews;
		/// <summary>
		/// Counts queued against painted bitmaps per view, tag and lane; its ProgressChanged
		/// triggers view refreshes and is re-raised by this controller.
		/// </summary>
		private readonly LaneProgressTracker laneProgress;
		/// <summary>
		/// Performance tracker opened by SetGenotypes when none is open and closed in config_Ready;
		/// null means no tracking is in progress.
		/// </summary>
		private PerformanceTracker changeTracker;
		/// <summary>
		/// Receives the stack traces of failed tile and association loads.
		/// </summary>
		private readonly ScrollingLogFormController errorForm;
		/// <summary>
		/// Recursion is needed because methods that hold the write lock call others that take it
		/// again, for example RemoveGenotypes calling SetGenotypes, or SetGenotypes reaching
		/// RepaintCoverage, which takes a read lock.
		/// </summary>
		private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		public event EventHandler<SnpRenderOptionsChangedEventArgs> SnpRenderOptionsChanged
		{
			// Each handler is wrapped by MakeWeak, which is given a callback that removes the
			// wrapper from the backing event. The remove accessor does nothing, so that callback
			// is the only path by which a handler leaves.
			add { snpRenderOptionsChanged += value.MakeWeak(eh => snpRenderOptionsChanged -= eh); }
			remove { } // added to appease the resharper gods
		}

		/// <summary>
		/// Used to track performance and to log failures in AttachView; it must be set before
		/// SetGenotypes or AttachView runs.
		/// </summary>
		public ISessionLogger Logger { get; set; }
		/// <summary>
		/// Every load, calculation and render task goes through this queue; Suspend,
		/// MoveToFrontByArgs and CancelByArgs are also used on it to batch, reorder and cancel
		/// tasks.
		/// </summary>
		public QualaraTaskQueue Queue { get; set; }
		public IBucket DbBucket { get; set; }
		/// <summary>
		/// Source of low-resolution tiles, coverage and association scores, read on the queue's
		/// worker side.
		/// </summary>
		public GenotypeSnpStore SnpStore { get; set; }
		private event EventHandler<SnpRenderOptionsChangedEventArgs> snpRenderOptionsChanged;

		public event EventHandler<LanesOrderedEventArgs> LanesOrdered
		{
			add { lanesOrdered += value.MakeWeak(eh => lanesOrdered -= eh); }
			remove { } // added to appease the resharper gods
		}
		private event EventHandler<LanesOrderedEventArgs> lanesOrdered;

		public event EventHandler<ProgressInfoEventArgs> ProgressChanged
		{
			add { progressChanged += value.MakeWeak(eh => progressChanged -= eh); }
			remove { } // added to appease the resharper gods
		}
		/// <summary>
		/// Backing delegate for ProgressChanged, invoked by OnProgressChanged.
		/// </summary>
		public event EventHandler<ProgressInfoEventArgs> progressChanged;

		/// <summary>
		/// Subscribes to the progress tracker for the controller's lifetime. The error window is
		/// owned by the main form instance.
		/// </summary>
		public SnpController()
		{
			laneProgress = new LaneProgressTracker();
			laneProgress.ProgressChanged += laneProgress_ProgressChanged;
			chromViews = new List<ISnpChromView>();
			configs = new Dictionary<object, RenderConfig>();
			errorForm = new ScrollingLogFormController("Error", "An error occurred while loading SNPs", MainForm.MainFormInstance);
			changeTracker = null;
		}

		/// <summary>
		/// Only the lane progress tracker receives the context; the controller keeps no copy of it.
		/// </summary>
		public void Initialize(ISynchronizeInvoke syncContext)
		{
			laneProgress.SyncContext = syncContext;
		}

		/// <summary>
		/// Compares the new options with the stored ones and acts only on transitions: it pushes
		/// the options to the key's views, starts or clears coverage, starts or cancels variant
		/// calculation, repaints SNPs when colouring-related settings change, and loads, clears or
		/// reloads association. If the options are equal it returns without raising the event.
		/// </summary>
		public void SetSnpRenderOptions(object key, SnpRenderOptions options)
		{
			SnpRenderOptions oldOptions;
			using (rwLock.AcquireWrite("SnpController.SnpRenderOptions_set"))
			{
				// Fetching through CreateConfig means the first call for a key is compared against
				// the defaults. For example, a first call with ShowCoverage true sees an old value
				// of false and so starts coverage loading.
				RenderConfig config = CreateConfig(key);
				oldOptions = config.Options;
				if (Equals(oldOptions, options))
					return;
				config.Options = options;
				foreach (ISnpChromView view in GetViews(key))
					view.SnpRenderOptions = options;

				if (options.ShowCoverage && !oldOptions.ShowCoverage)
					ShowCoverage(key, options);
				else if (!options.ShowCoverage && oldOptions.ShowCoverage)
					ClearCoverage(key);

				bool repaintSnps = false;
				// Turning variants-only on queues a calculation whose completion repaints. If it
				// was already on, any other change only needs a repaint. Turning it off cancels
				// pending calculations and repaints only when the colour options differ.
				if (options.VariantsOnly)
				{
					if (!oldOptions.VariantsOnly)
						QueueCalculateVariantsIfNeeded(key);
					else
						repaintSnps = true;
				}
				else
				{
					if (oldOptions.VariantsOnly)
						CancelCalculateVariants(key);
					if (!oldOptions.SnpColorOptionsEqual(options))
						repaintSnps = true;
				}
				if (options.HideReference != oldOptions.HideReference)
					repaintSnps = true;
				// A changed distance metric makes every cached distance stale. Clearing nulls each
				// lane's distance and requests it again, so lane ordering is reported anew after
				// the repaint.
				if (!options.DistanceMetricEquals(oldOptions))
				{
					ClearDistanceMap(config);
					repaintSnps = true;
				}
				if (repaintSnps)
					RepaintSnps(key);
				// Association has three cases: newly shown, so load and paint; hidden, so cancel
				// and clear; or still shown with a different qualifier, so cancel and load again.
				if (options.ShowAssociation && !oldOptions.ShowAssociation)
					RepaintAssociation(key);
				else if (oldOptions.ShowAssociation && !options.ShowAssociation)
				{
					CancelCalculateAssociation(key);
					ClearAssociation(key);
				}
				else if (options.ShowAssociation && oldOptions.ShowAssociation && !Equals(oldOptions.AssociationQualifier, options.AssociationQualifier))
				{
					CancelCalculateAssociation(key);
					RepaintAssociation(key);
				}
			}
			// The event is raised after the write lock is released, so handlers do not run while
			// it is held. The event carries both the old and the new options.
			OnSnpRenderOptionsChanged(new SnpRenderOptionsChangedEventArgs(key, oldOptions, options));
		}

		/// <summary>
		/// Walks every attached view, not only those of one key. It nulls each lane's DistanceToRef
		/// and requests a value for each lane key again after resetting the collector. Callers hold
		/// the controller write lock before this takes the chromosome and lane locks.
		/// </summary>
		private void ClearDistanceMap(RenderConfig config)
		{
			config.ComboDistanceMap.Clear();
			config.DistanceCollector.Reset();
			foreach (ISnpChromView view in chromViews)
			{
				SnpChromModel chromModel = view.ChromModel;
				using (chromModel.rwLock.AcquireWrite("SnpController_ClearDistanceMap"))
				{
					foreach (SnpChromLaneModel laneModel in chromModel.Lanes.Values)
					{
						using (laneModel.rwLock.AcquireWrite("SnpController_ClearDistanceMap"))
						{
							laneModel.DistanceToRef = null;
							config.DistanceCollector.Request(new ChromLaneKey(chromModel.GenomeDnaId, laneModel.LaneId));
						}
					}
				}
			}
		}

		/// <summary>
		/// Because it wasn't feasible to remove just the distances for genotypes that were removed
		/// </summary>
		/// <param name="config"></param>
		private void RebuildDistanceMap(RenderConfig config)
		{
			config.ComboDistanceMap.Clear();
			config.DistanceCollector.Reset();
			HashSet<NumId> distanceChromIds = new HashSet<NumId>(config.SelectedGenomeDnaIds);
			foreach (var chromId in distanceChromIds)
				foreach (NumId genoId in config.SelectedGenotypes?.Select(gi => gi.Id) ?? Enumerable.Empty<NumId>())
					config.DistanceCollector.Request(new ChromLaneKey(chromId, genoId));
			// Views with no chromosome model are skipped, as are models whose GenomeDnaId is not
			// among the selected chromosomes.
			foreach (SnpChromModel chromModel in chromViews.Select(view => new
				{
					view,
					ch = view.ChromModel
				}).Where(a => a.ch != null && distanceChromIds.Contains(a.ch.GenomeDnaId)).Select(a => a.ch))
			{
				using (chromModel.rwLock.AcquireRead("SnpController_ClearDistanceMap"))
				{
					foreach (SnpChromLaneModel laneModel in chromModel.Lanes.Values)
					{
						using (laneModel.rwLock.AcquireRead("SnpController_ClearDistanceMap"))
						{
							if (laneModel.DistanceToRef.HasValue)
								UpdateDistance(config, chromModel.GenomeDnaId, laneModel.LaneId, laneModel.DistanceToRef.Value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Takes no lock, and creates a default config for an unknown key.
		/// </summary>
		public SnpRenderOptions GetSnpRenderOptions(object key)
		{
			return CreateConfig(key).Options;
		}

		/// <summary>
		/// Returns a copy, so callers can enumerate it without the lock. The write lock is taken
		/// because CreateConfig may insert an entry.
		/// </summary>
		public IDictionary<NumId, float> GetLaneDistanceMap(object key)
		{
			using (rwLock.AcquireWrite("SnpController.GetLaneDistanceMap"))
				return new Dictionary<NumId, float>(CreateConfig(key).ComboDistanceMap);
		}

		/// <summary>
		/// A new config gets default options (reference-genome colouring, every display option off,
		/// no parents). Its collector's completion event is hooked only at creation, so each config
		/// subscribes once. Because this inserts into configs, most callers hold the write lock.
		/// </summary>
		private RenderConfig CreateConfig(object key)
		{
			if (key == null)
				key = DEFAULT_KEY;
			RenderConfig config;
			if (!configs.TryGetValue(key, out config))
			{
				config = new RenderConfig();
				config.Options = new SnpRenderOptions
				{
					ColorMode = ColorMode.RefGenome,
					ShowAssociation = false,
					ShowCoverage = false,
					SlidingWindow = false,
					UseGradient = false,
					VariantsOnly = false,
					Parent1Id = null,
					Parent2Id = null,
				};
				configs[key] = config;
				config.DistanceCollector.AllValuesCollected += config_Ready;
			}
			return config;
		}

		/// <summary>
		/// Finds the config whose collector raised the event by reference comparison, and reads the
		/// distance-ordered lanes and a snapshot of the views while holding the lock. The event is
		/// raised and the views are refreshed after the lock is released. If no config matches,
		/// there is no ordering event, but the views still refresh.
		/// </summary>
		private void config_Ready(object sender, KeyValueEventArgs<ChromLaneKey, float> e)
		{
			IList<ISnpChromView> views = null;
			IList<NumId> orderedLanes = null;
			object key = null;
			using (rwLock.AcquireWrite("SnpController.config_Ready"))
			{
				KeyValuePair<object, RenderConfig>? pair = null;
				foreach (KeyValuePair<object, RenderConfig> kvp in configs)
				{
					if (kvp.Value.DistanceCollector == sender)
					{
						pair = kvp;
						break;
					}
				}
				if (pair != null)
				{
					key = pair.Value.Key;
					orderedLanes = pair.Value.Value.GetLanesByDistanceOrder();
				}
				views = chromViews.ToList();
				// Closes the tracker opened by SetGenotypes, so a run of genotype changes is timed
				// until its distances are complete.
				if (changeTracker != null)
				{
					Logger.EndTrack(changeTracker);
					changeTracker = null;
				}
			}
			if (orderedLanes != null)
				OnLanesOrdered(new LanesOrderedEventArgs(key, orderedLanes));

			foreach (ISnpChromView view in views)
				view.RefreshView();
		}

		/// <summary>
		/// Lazy filter over chromViews, evaluated when enumerated. A null key is replaced by
		/// DEFAULT_KEY before views are compared by Equals.
		/// </summary>
		private IEnumerable<ISnpChromView> GetViews(object key)
		{
			if (key == null)
				key = DEFAULT_KEY;
			return chromViews.Where(v => Equals(v.Key, key));
		}

		private IEnumerable<ISnpChromView> GetViews(object key, SnpChromModel chromModel)
		{
			return GetViews(key).Where(v => Equals(v.ChromModel, chromModel));
		}

		private IEnumerable<SnpChromModel> GetChromosomes(object key)
		{
			// Distinct chromosome models among the key's views. It is also lazy, so callers
			// enumerate it under the lock.
			return GetViews(key).Select(v => v.ChromModel).Distinct();
		}

		/// <summary>
		/// Rejects a view that is already attached. Only lanes with data already loaded are painted
		/// here: SNP lanes with chunks and coverage lanes with low-res coverage. Association is
		/// painted if its scores are loaded and queued for calculation otherwise. If an exception
		/// occurs after the view is added, it is logged, the method returns false, and the view
		/// stays attached.
		/// </summary>
		public bool AttachView(ISnpChromView view)
		{
			using (rwLock.AcquireWrite("SnpController.AttachView"))
			{
				if (chromViews.Contains(view))
					return false;
				// The suspension is disposed in finally, so it ends on the success, exception and
				// early-return paths alike.
				IDisposable suspension = Queue.Suspend();

				try
				{
					chromViews.Add(view);
					SnpChromModel chromModel = view.ChromModel;
					using (chromModel.rwLock.AcquireRead("SnpController.AttachView_chrom"))
					{
						ConfigureView(view);
						RenderConfig config = CreateConfig(view.Key);

						// Forced to true, so any non-null SNP or coverage manager paints loaded
						// lanes, even when ShowCoverage is off.
						bool canPaintSnps = CanPaint(view.SnpLaneManager, true);
						bool canPaintCoverage = CanPaint(view.CoverageLaneManager, true);
						if (canPaintSnps || canPaintCoverage)
						{
							foreach (SnpChromLaneModel model in chromModel.Lanes.Values)
							{
								using (model.rwLock.AcquireRead("SnpController.AttachView_lane"))
								{
									if (canPaintSnps && model.LowResChunks != null)
										QueuePaintLane(view, view.SnpLaneManager, model, LaneProgressTracker.SNP_TAG);
									if (canPaintCoverage && model.HaveLowResCoverage)
										QueuePaintLane(view, view.CoverageLaneManager, model, LaneProgressTracker.COVERAGE_TAG);
								}
							}
						}
						if (CanPaint(view.AssociationLaneManager, config.Options.ShowAssociation))
						{
							AssociationScoreModel scoreModel = view.ChromModel.SnpScoreModel as AssociationScoreModel;
							if (scoreModel != null)
							{
								if (scoreModel.IsLoaded)
									QueuePaintAssociation(view.Key, view.ChromModel);
								else
									QueueCalculateAssociationIfNeeded(view.Key, view.ChromModel, config);
							}
						}

						return true;
					}
				}
				catch (Exception numException)
				{
					Logger.LogExceptionAsync(numException, "Error configuring view " + view);
					return false;
				}
				finally
				{
					suspension.Dispose();
				}
			}
		}

		/// <summary>
		/// The manager must exist, and either the caller forces painting or the manager is always
		/// active. For example, with ShowAssociation false and AlwaysActive false, nothing is
		/// painted.
		/// </summary>
		private bool CanPaint(ILaneManager manager, bool force)
		{
			return manager != null && (force || manager.AlwaysActive);
		}

		/// <summary>
		/// Removing a view cancels that view's tasks and progress, and removing the last view
		/// cancels everything. When no view of the key remains, the delayed lanes and distance sums
		/// are cleared, but the options and selected genotypes are kept for a later attach.
		/// </summary>
		public bool DetachView(ISnpChromView view)
		{
			object key = view.Key;
			using (rwLock.AcquireWrite("SnpController.DetachView"))
			{
				if (!chromViews.Remove(view))
					return false;
				CancelView(view);
				if (chromViews.Count < 1)
					Cancel();
				if (!GetViews(key).Any())
				{
					RenderConfig config = CreateConfig(key);
					config.DelayedLanes.Clear();
					config.ComboDistanceMap.Clear();
				}
			}
			return true;
		}

		/// <summary>
		/// Moves queued tasks for the view's chromosome and the given libraries to the front,
		/// whatever their key. A HashSet argument is reused as is; anything else is copied.
		/// </summary>
		public void RenderFirst(ISnpChromView view, IEnumerable<NumId> laneIds)
		{
			HashSet<NumId> idSet = laneIds as HashSet<NumId> ?? new HashSet<NumId>(laneIds);

			Queue.MoveToFrontByArgs<ISnpTaskArgs>(a => Equals(a.GenomeDnaId, view.ChromModel.GenomeDnaId) &&
				idSet.Contains(a.DnaLibraryId));
		}

		/// <summary>
		/// Rebuilds the key's genotype selection. On each of the key's chromosomes it removes lanes
		/// that are no longer selected, creates and loads new ones, and invalidates variants and
		/// association when the lane set changed. It then reconfigures the key's views so their
		/// managers and lane order match.
		/// </summary>
		public void SetGenotypes(object key, IEnumerable<GenotypeItem> genotypes)
		{
			using (Queue.Suspend())
			{
				using (rwLock.AcquireWrite("SnpController.SetGenotypes"))
				{
					RenderConfig config = CreateConfig(key);
					// A tracker is opened only if none is pending, so several changes made before
					// distances complete share one timing.
					if (changeTracker == null)
						changeTracker = Logger.TrackPerformance("SnpController.SetGenotypes", key);
					LinkedDictionary<NumId, GenotypeItem> newSelected = new LinkedDictionary<NumId, GenotypeItem>();
					// Duplicate Ids collapse to one entry, which holds the last item given.
					foreach (GenotypeItem item in genotypes)
						newSelected[item.Id] = item;
					config.SelectedGenotypes = newSelected.Values.ToList();
					// New lanes load coverage if the option is on or if any view of the key has an
					// always-active coverage manager.
					bool loadCoverage = AlwaysLoadCoverage(key) || config.Options.ShowCoverage;

					//Call this once per chromosome
					foreach (SnpChromModel chromModel in GetChromosomes(key))
					{
						bool changeOccurred = false, genoLoaded = false, maxDecreased = false;
						using (chromModel.rwLock.AcquireWrite("SnpController.SetGenotypes_chrom"))
						{
							// A snapshot of the keys, because lanes are removed inside the loop.
							HashSet<NumId> currentLanes = new HashSet<NumId>(chromModel.Lanes.Keys);
							SumMaxBin oldMax = chromModel.MaxCoverage;
							//Remove lanes that are currently loaded but not selected
							foreach (NumId laneDnaLibId in currentLanes)
							{
								SnpChromLaneModel laneModel;
								if (!newSelected.ContainsKey(laneDnaLibId)
									&& chromModel.Lanes.TryGetValue(laneDnaLibId, out laneModel))
								{
									config.DistanceCollector.Remove(new ChromLaneKey(chromModel.GenomeDnaId, laneModel.LaneId));
									chromModel.Lanes.Remove(laneDnaLibId);
									config.OrderedLanes.Remove(laneDnaLibId);
									CancelLaneTasks(key, laneModel);
									using (laneModel.rwLock.AcquireRead("SnpController.SetGenotypes_lane"))
									{
										// If a removed lane's coverage reaches the old chromosome
										// maximum in sum or in max, the maximum may drop. For
										// example, with an old sum of 500 and a removed lane
										// summing 500, coverage must be rescaled and repainted.
										if (laneModel.LowResCoverage != null && oldMax != null)
										{
											SumMaxBin coverageMax = laneModel.LowResCoverage.MaxBin;
											if (coverageMax.Sum >= oldMax.Sum || coverageMax.Max >= oldMax.Max)
												maxDecreased = true;
										}
									}
									changeOccurred = true;
								}
							}
							//Add lanes that need to be loaded
							foreach (KeyValuePair<NumId, GenotypeItem> kvp in newSelected)
							{
								// Each new lane gets a distance request, a queued load and a place
								// at the end of the lane order.
								if (!chromModel.Lanes.ContainsKey(kvp.Key))
								{
									config.DistanceCollector.Request(new ChromLaneKey(chromModel.GenomeDnaId, kvp.Key));
									CreateAndLoadLane(key, chromModel, kvp.Value, loadCoverage);
									config.OrderedLanes.Add(kvp.Value.Id);
									genoLoaded = true;
									changeOccurred = true;
								}
							}

							// Variants and association depend on the whole lane set, so any change
							// clears them for this chromosome.
							if (changeOccurred)
							{
								chromModel.OnLanesChanged(EventArgs.Empty);

								// When lanes were added, their load completion recomputes the
								// maximum and repaints coverage, so the explicit repaint runs only
								// for removals.
								if (!genoLoaded && maxDecreased)
								{
									CancelPaintCoverage(key, chromModel);
									if (config.Options.ShowCoverage || AlwaysLoadCoverage(key))
										RepaintCoverage(key, chromModel);
								}
								CancelCalculateVariants(key, chromModel);
								ClearVariants(chromModel);
								CancelCalculateAssociation(key, chromModel);
								chromModel.SnpScoreModel.Clear();
								foreach (ISnpChromView view in GetViews(key, chromModel))
								{
									if (CanPaint(view.AssociationLaneManager, config.Options.ShowAssociation))
										InvalidateAssociation(view);
								}
							}
							// Called whether or not anything changed; each method checks its own
							// conditions before queuing.
							QueueCalculateVariantsIfNeeded(key, chromModel, config);
							QueueCalculateAssociationIfNeeded(key, chromModel, config);
						}
					}
					// Runs after all loads are queued, so the parent libraries' tasks can be moved
					// ahead of them.
					LoadParentsFirst(config.Options);
					foreach (ISnpChromView view in GetViews(key))
					{
						ConfigureView(view);
						view.ArrangeLanes(config.OrderedLanes);
					}
				}
			}
		}

		/// <summary>
		/// Applies to every key. Only configs that actually lost a genotype call SetGenotypes.
		/// kvp.Key is already in configs, so CreateConfig inside SetGenotypes does not add to the
		/// dictionary being enumerated.
		/// </summary>
		public void RemoveGenotypes(IEnumerable<GenotypeItem> genotypes)
		{
			HashSet<NumId> genotypesToRemove = new HashSet<NumId>(genotypes.Select(g => g.Id));
			using (rwLock.AcquireWrite("SnpController.RemoveGenotypes"))
			{
				foreach (KeyValuePair<object, RenderConfig> kvp in configs)
				{
					RenderConfig config = kvp.Value;
					if (config.SelectedGenotypes != null)
					{
						List<GenotypeItem> remainingGenotypes = config.SelectedGenotypes.Where(g => !genotypesToRemove.Contains(g.Id)).ToList();
						if (remainingGenotypes.Count != config.SelectedGenotypes.Count)
							SetGenotypes(kvp.Key, remainingGenotypes);
					}
				}
			}
		}

		/// <summary>
		/// Returns copies of the lists, or null for a key that has never been configured; no config
		/// is created here.
		/// </summary>
		public IVariantConfig GetVariantConfig(object key)
		{
			using (rwLock.AcquireRead("SnpController.GetVariantConfig"))
			{
				RenderConfig config;
				if (configs.TryGetValue(key ?? DEFAULT_KEY, out config))
				{
					return new VariantConfig
					{
						Chromosomes = config.Chromosomes.ToList(),
						Genotypes = (config.SelectedGenotypes == null) ? new List<GenotypeItem>() : config.SelectedGenotypes.ToList(),
						SelectedGenomeDnaIds = config.SelectedGenomeDnaIds.ToList(),
					};
				}
				return null;
			}
		}

		/// <summary>
		/// Each list is replaced only when its argument is non-null. The distance map is rebuilt
		/// even when neither list changed. An unknown key does nothing.
		/// </summary>
		public void UpdateVariantConfigChromosomes(object key, IEnumerable<NgsBaseChromModel> chromosomes, IEnumerable<NumId> selectedChromosomeIds)
		{
			using (rwLock.AcquireWrite("SnpController.GetVariantConfig"))
			{
				RenderConfig config;
				if (configs.TryGetValue(key ?? DEFAULT_KEY, out config))
				{
					if (chromosomes != null)
					{
						config.Chromosomes.Clear();
						config.Chromosomes.AddRange(chromosomes);
					}
					if (selectedChromosomeIds != null)
					{
						config.SelectedGenomeDnaIds.Clear();
						config.SelectedGenomeDnaIds.AddRange(selectedChromosomeIds);
					}
					RebuildDistanceMap(config);
				}
			}
		}

		private bool AlwaysLoadCoverage(object key)
		{
			return GetViews(key).Select(v => v.CoverageLaneManager).Where(manager => manager != null).Any(manager => manager.AlwaysActive);
		}

		/// <summary>
		/// Takes no lock. The stored order is what ConfigureView later reapplies to views.
		/// </summary>
		public void ArrangeLanes(object key, IList<NumId> orderedLaneIds)
		{
			RenderConfig config = CreateConfig(key);
			config.OrderedLanes.Clear();
			config.OrderedLanes.AddRange(orderedLaneIds);
			foreach (ISnpChromView view in GetViews(key))
				view.ArrangeLanes(config.OrderedLanes);
		}

		public void ReconfigureView(ISnpChromView view)
		{
			ConfigureView(view);
		}

		/// <summary>
		/// Pushes the key's options to the view. Until genotypes have been chosen, it stops there.
		/// The SNP manager is always synchronised with the model's lanes; the coverage manager only
		/// when coverage is shown or the manager is always active. Coverage progress is tracked
		/// only when ShowCoverage is on, and association progress uses the single ASSOCIATION_ID
		/// entry.
		/// </summary>
		private void ConfigureView(ISnpChromView view)
		{
			RenderConfig config = CreateConfig(view.Key);
			view.SnpRenderOptions = config.Options;

			if (config.SelectedGenotypes == null)
				return;

			//When set lane metadata again, order could have been lost
			NumId[] genoIds = config.OrderedLanes.ToArray();

			bool canPaintCoverage = CanPaint(view.CoverageLaneManager, config.Options.ShowCoverage);
			bool canPaintAssociation = CanPaint(view.AssociationLaneManager, config.Options.ShowAssociation);
			SnpChromModel chromModel = view.ChromModel;
			using (chromModel.rwLock.AcquireRead("SnpController.ConfigureView_chrom"))
			{
				ConfigureViewLanes(view.SnpLaneManager, chromModel.Lanes, true);
				laneProgress.Add(view, view.SnpLaneManager, LaneProgressTracker.SNP_TAG, genoIds);
				ConfigureViewLanes(view.CoverageLaneManager, chromModel.Lanes, canPaintCoverage);
				if (config.Options.ShowCoverage)
					laneProgress.Add(view, view.CoverageLaneManager, LaneProgressTracker.COVERAGE_TAG, genoIds);
				if (canPaintAssociation)
				{
					laneProgress.Add(view, view.AssociationLaneManager, LaneProgressTracker.ASSOCIATION_TAG, new[] { LaneProgressTracker.ASSOCIATION_ID });
					QueueCalculateAssociationIfNeeded(view.Key, view.ChromModel, config);
				}
			}

			if (config.OrderedLanes != null)
				view.ArrangeLanes(genoIds);
		}

		/// <summary>
		/// Reference-genome colouring needs no parents. SelGenotype checks only Parent1, and
		/// TwoParents checks both. An unset parent id passes. For example, TwoParents with Parent1
		/// loaded and Parent2's chunks still null returns false, so the lane is deferred.
		/// </summary>
		private bool HaveParents(SnpChromModel chromModel, SnpRenderOptions options)
		{
			if (options.ColorMode != ColorMode.RefGenome)
			{
				NumId? parent1Id = options.Parent1Id;
				NumId? parent2Id = options.ColorMode == ColorMode.TwoParents ? options.Parent2Id : null;
				//if user specified a parent, it must be loaded
				if (parent1Id != null && !LaneSnpsLoaded(chromModel, (NumId)parent1Id))
					return false;
				if (parent2Id != null && !LaneSnpsLoaded(chromModel, (NumId)parent2Id))
					return false;
			}
			return true;
		}

		/// <summary>
		/// The lane must exist on this chromosome and have its SNP chunks loaded.
		/// </summary>
		private bool LaneSnpsLoaded(SnpChromModel chromModel, NumId laneId)
		{
			SnpChromLaneModel laneModel;
			return chromModel.Lanes.TryGetValue(laneId, out laneModel) && laneModel.LowResChunks != null;
		}

		/// <summary>
		/// True when every lane has variant positions, which includes a chromosome with no lanes.
		/// </summary>
		private bool CanPaintVariants(SnpChromModel chromModel)
		{
			return chromModel.Lanes.Values.All(l => l.VariantSnpPositions != null);
		}

		/// <summary>
		/// Matches by DnaLibId. Manager lanes absent from the model are removed, and model lanes
		/// missing from the manager are added. An inactive manager is left untouched unless it is
		/// always active.
		/// </summary>
		private void ConfigureViewLanes(ILaneManager manager, IDictionary<NumId, SnpChromLaneModel> lanes, bool active)
		{
			if (manager == null || (!active && !manager.AlwaysActive))
				return;
			LinkedSet<NumId> newLaneIds = new LinkedSet<NumId>(manager.LaneIds());
			foreach (NumId laneId in newLaneIds)
			{
				if (!lanes.ContainsKey(laneId))
					manager.RemoveLane(laneId);
			}
			foreach (SnpChromLaneModel lane in lanes.Values)
			{
				if (!newLaneIds.Contains(lane.DnaLibId))
					manager.AddLane(lane);
			}
		}

		/// <summary>
		/// Runs after a lane's load completes, once for each config that selected this lane. If
		/// coverage arrived and is wanted, it recomputes the chromosome maximum from all lanes and,
		/// when every lane has coverage, repaints all coverage lanes because the scale depends on
		/// that maximum. The lane's SNP bitmap is then painted unless variants are still pending or
		/// the parents are not loaded.
		/// </summary>
		private void PaintSnpAndCoverageLanes(SnpChromLaneModel laneModel, bool coverageLoaded)
		{
			SnpChromModel chromModel = laneModel.ChromModel;
			//Prevent change to these maps if a different thread is trying to update
			using (rwLock.AcquireWrite("SnpController.PaintLanes"))
			{
				foreach (KeyValuePair<object, RenderConfig> kvp in configs)
				{
					object key = kvp.Key;
					RenderConfig config = kvp.Value;
					if (config.SelectedGenotypes == null)
						continue;
					if (config.SelectedGenotypes.All(g => g.Id != laneModel.DnaLibId))
						continue; //don't bother doing work if this lane isn't required

					bool variantsOnly = config.Options.VariantsOnly;

					// The upgradeable read lets MaxCoverage be written without releasing the lock.
					using (chromModel.rwLock.AcquireUpgradeableRead("SnpController.PaintLanes_chrom"))
					{
						if (coverageLoaded && (AlwaysLoadCoverage(key) || config.Options.ShowCoverage))
						{
							bool validMax = true;
							SumMaxBin chromMax = new SumMaxBin();
							foreach (SnpChromLaneModel model in chromModel.Lanes.Values)
							{
								using (model.rwLock.AcquireRead("SnpController.PaintLanes_lane"))
								{
									// For example, with lanes summing 120 and 300 and a third lane
									// still loading, no maximum is stored and coverage waits for
									// the third lane's load.
									if (!model.HaveLowResCoverage)
									{
										validMax = false;
										break; //no point iterating if we don't have max
									}
								}
								chromMax.Update(model.LowResCoverage.MaxBin);
							}
							if (validMax)
							{
								if (!Equals(chromModel.MaxCoverage, chromMax))
								{
									using (chromModel.rwLock.AcquireWrite("SnpController.PaintLanes_chrom"))
										chromModel.MaxCoverage = chromMax;
								}
								foreach (ISnpChromView view in GetViews(key, chromModel))
								foreach (SnpChromLaneModel model in chromModel.Lanes.Values)
									QueuePaintLane(view, view.CoverageLaneManager, model, LaneProgressTracker.COVERAGE_TAG);
							}
						}

						using (laneModel.rwLock.AcquireRead("SnpController.PaintLanes_lane"))
						{
							// These continue statements move on to the next config. In
							// variants-only mode, the variant calculation's completion does the
							// repaint.
							if (variantsOnly && !CanPaintVariants(chromModel))
								continue;
							if (!HaveParents(chromModel, config.Options))
							{
								// The lane is deferred until a load satisfies the parent check; at
								// that point it is painted along with the lane that arrived.
								config.DelayedLanes.Add(laneModel.DnaLibId);
								continue;
							}

							foreach (ISnpChromView view in GetViews(key, chromModel))
							{
								QueuePaintLane(view, view.SnpLaneManager, laneModel, LaneProgressTracker.SNP_TAG);
								// Iterating backwards keeps the indexes still to be visited valid
								// after RemoveAt. Deferred lanes that are not on this chromosome
								// stay in the list.
								for (int i = config.DelayedLanes.Count - 1; i >= 0; i--)
								{
									NumId laneId = config.DelayedLanes[i];
									SnpChromLaneModel delayedLane;
									if (chromModel.Lanes.TryGetValue(laneId, out delayedLane))
									{
										QueuePaintLane(view, view.SnpLaneManager, delayedLane, LaneProgressTracker.SNP_TAG);
										config.DelayedLanes.RemoveAt(i);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// True when no lane exists or when every lane has SNP chunks.
		/// </summary>
		private bool AllLanesLoaded(SnpChromModel chromModel)
		{
			foreach (SnpChromLaneModel model in chromModel.Lanes.Values)
			{
				using (model.rwLock.AcquireRead("SnpController.PaintSnpLanes_lane"))
				{
					if (model.LowResChunks == null)
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Reuses the model of any attached view with the same GenomeDnaId, whatever that view's
		/// key. A new model is not stored here, so until a view holding it is attached, a second
		/// call for the same chromosome builds another model. A new model gets lanes and queued
		/// loads for the key's selected genotypes.
		/// </summary>
		public SnpChromModel GetOrCreateChromModel(object key, NgsBaseChromModel item)
		{
			using (rwLock.AcquireWrite("SnpController.GetOrCreateChromModel"))
			{
				SnpChromModel chromModel = chromViews.Where(v => v.ChromModel.GenomeDnaId == item.GenomeDnaId).Select(v => v.ChromModel).FirstOrDefault();
				if (chromModel == null)
				{
					chromModel = new SnpChromModel(item.GenomeDnaId)
					{
						Length = item.Length,
						Name = item.Name,
						MapId = item.MapId,
					};
					chromModel.SnpScoreModel = new AssociationScoreModel(chromModel);
					RenderConfig config = CreateConfig(key);
					IList<GenotypeItem> genos = config.SelectedGenotypes;
					bool loadCoverage = AlwaysLoadCoverage(key) || config.Options.ShowCoverage;
					if (genos != null)
					{
						using (Queue.Suspend())
						{
							foreach (GenotypeItem geno in genos)
								CreateAndLoadLane(key, chromModel, geno, loadCoverage);
							LoadParentsFirst(config.Options);
						}
					}
				}
				return chromModel;
			}
		}

		/// <summary>
		/// Reconfigures each of the key's views so its coverage manager has lanes. Lanes without
		/// coverage get a load queued; LoadSnps is set only if their chunks are also missing. If
		/// every lane already has coverage, it repaints at once; otherwise PaintSnpAndCoverageLanes
		/// repaints when the last load arrives.
		/// </summary>
		private void ShowCoverage(object key, SnpRenderOptions options)
		{
			using (Queue.Suspend())
			{
				using (rwLock.AcquireWrite("SnpController.ShowCoverage"))
				{
					foreach (ISnpChromView view in GetViews(key))
					{
						SnpChromModel chromModel = view.ChromModel;
						using (chromModel.rwLock.AcquireRead("SnpController.ShowCoverage_chrom"))
						{
							ConfigureView(view);
							bool laneReady = true;
							foreach (SnpChromLaneModel laneModel in chromModel.Lanes.Values)
							{
								using (laneModel.rwLock.AcquireRead("SnpController.ShowCoverage_lane"))
								{
									if (laneModel.LowResCoverage != null) //only paint lanes where we need a coverage track
										continue;
								}
								laneReady = false;
								QueueLoadTiles(key, laneModel, true);
							}
							if (laneReady)
								RepaintCoverage(key, chromModel);
						}
					}
					LoadParentsFirst(options);
				}
			}
		}

		/// <summary>
		/// Callers hold the chromosome write lock, as SetGenotypes does.
		/// </summary>
		private void ClearVariants(SnpChromModel chromModel)
		{
			foreach (SnpChromLaneModel laneModel in chromModel.Lanes.Values)
				using (laneModel.rwLock.AcquireWrite("SnpController.ClearVariants_lane"))
					laneModel.VariantSnpPositions = null;
		}

		/// <summary>
		/// Leaves always-active managers alone. Progress entries are removed before the clear, so
		/// progress totals do not wait on lanes that were cleared.
		/// </summary>
		private void ClearCoverage(object key)
		{
			foreach (ISnpChromView view in GetViews(key))
			{
				ILaneManager manager = view.CoverageLaneManager;
				if (manager != null && !manager.AlwaysActive)
				{
					foreach (NumId laneId in manager.LaneIds())
						laneProgress.Remove(view, LaneProgressTracker.COVERAGE_TAG, laneId);
					manager.Clear();
				}
			}
		}

		/// <summary>
		/// Matches tasks carrying this exact key object and this chromosome's GenomeDnaId.
		/// </summary>
		private Func<T, bool> ChromKeyPredicate<T>(object key, SnpChromModel chromModel) where T : ISnpTaskArgs
		{
			return a => Equals(key, a.Key) && Equals(chromModel.GenomeDnaId, a.GenomeDnaId);
		}

		/// <summary>
		/// Clears the view's progress and cancels every queued SNP task that targets it.
		/// </summary>
		private void CancelView(ISnpChromView view)
		{
			if (view == null)
				return;
			laneProgress.RemoveView(view);
			Queue.CancelByArgs<ISnpTaskArgs>(a => a.View == view);
		}

		/// <summary>
		/// Promotes the parent libraries' tasks, because HaveParents holds back the painting of
		/// other lanes until the parents' chunks are loaded.
		/// </summary>
		private void LoadParentsFirst(SnpRenderOptions options)
		{
			switch (options.ColorMode)
			{
				case ColorMode.RefGenome:
					return;
				case ColorMode.SelGenotype:
					LoadFirst(options.Parent1Id);
					break;
				case ColorMode.TwoParents:
					LoadFirst(options.Parent1Id);
					LoadFirst(options.Parent2Id);
					break;
			}
		}

		/// <summary>
		/// A null id does nothing. Otherwise every task for that library is moved, on any
		/// chromosome and under any key.
		/// </summary>
		private void LoadFirst(NumId? dnaLibId)
		{
			if (dnaLibId != null)
				Queue.MoveToFrontByArgs<ISnpTaskArgs>(t => t.DnaLibraryId == dnaLibId);
		}

		/// <summary>
		/// Leaves always-active association managers untouched.
		/// </summary>
		private void ClearAssociation(object key)
		{
			foreach (ISnpChromView view in GetViews(key))
			{
				ILaneManager laneManager = view.AssociationLaneManager;
				if (laneManager != null && !laneManager.AlwaysActive)
					laneManager.Clear();
			}
		}

		/// <summary>
		/// Setting IsLoaded to false lets QueueCalculateAssociationIfNeeded queue a reload. The
		/// association lane bitmap is keyed by the chromosome's GenomeDnaId, while its progress
		/// entry uses ASSOCIATION_ID.
		/// </summary>
		private void InvalidateAssociation(ISnpChromView view)
		{
			AssociationScoreModel scoreModel = view.ChromModel.SnpScoreModel as AssociationScoreModel;
			if (scoreModel == null)
				return;
			using (scoreModel.rwLock.AcquireWrite("SnpController.InvalidateAssociation"))
				scoreModel.IsLoaded = false;
			ILaneManager laneManager = view.AssociationLaneManager;
			if (laneManager != null)
			{
				laneManager.InvalidateLaneBitmap(view.ChromModel.GenomeDnaId);
				laneProgress.InvalidateBitmap(view, laneManager, LaneProgressTracker.ASSOCIATION_ID);
			}
		}

		/// <summary>
		/// Invalidates every lane bitmap and its progress in the matching views, but queues paints
		/// only for lanes that pass readyTest; the others are painted when their load completes. A
		/// null chromModel means all of the key's views. Callers that already hold the write lock
		/// may take this read lock because the lock allows recursion.
		/// </summary>
		private void RepaintLanes(object key, Func<ISnpChromView, ILaneManager> getter, object tag, Func<SnpChromLaneModel, bool> readyTest, SnpChromModel chromModel = null)
		{
			using (rwLock.AcquireRead("SnpController.RepaintLanes"))
			{
				foreach (ISnpChromView view in chromModel == null ? GetViews(key) : GetViews(key, chromModel))
				{
					ILaneManager manager = getter(view);
					if (manager == null)
						continue;
					SnpChromModel model = view.ChromModel;
					using (model.rwLock.AcquireRead("SnpController.RepaintLanes"))
					{
						foreach (SnpChromLaneModel laneModel in model.Lanes.Values)
						{
							manager.InvalidateLaneBitmap(laneModel.DnaLibId);
							laneProgress.InvalidateBitmap(view, manager, laneModel.DnaLibId);
							using (laneModel.rwLock.AcquireRead("SnpController_RepaintLanes_lane"))
							{
								if (readyTest(laneModel))
									QueuePaintLane(view, manager, laneModel, tag);
							}
						}
					}
				}
			}
		}

		private void RepaintSnps(object key, SnpChromModel chromModel = null)
		{
			RepaintLanes(key, view => view.SnpLaneManager, LaneProgressTracker.SNP_TAG, lane => lane.LowResChunks != null, chromModel);
		}

		private void RepaintCoverage(object key, SnpChromModel chromModel = null)
		{
			RepaintLanes(key, view => view.CoverageLaneManager, LaneProgressTracker.COVERAGE_TAG, lane => lane.HaveLowResCoverage, chromModel);
		}

		/// <summary>
		/// Stores the lane under item.Id, replacing any lane already there, renumbers lanes with
		/// duplicate names, and queues its load.
		/// </summary>
		private SnpChromLaneModel CreateAndLoadLane(object key, SnpChromModel chromModel, GenotypeItem item, bool loadCoverage)
		{
			SnpChromLaneModel laneModel = new SnpChromLaneModel(chromModel, item.Id, item.Name, item.OriginId);
			chromModel.Lanes[item.Id] = laneModel;
			RenameLanesIfNeeded(key, chromModel);
			QueueLoadTiles(key, laneModel, loadCoverage);
			return laneModel;
		}

		/// <summary>
		/// Counts lanes sharing a LocalName, database lanes first and then the others, using the
		/// same counters. For example, two database lanes named "A" get 0 and 1, and a non-database
		/// "A" then gets 2.
		/// </summary>
		public void RenameLanesIfNeeded(object key, SnpChromModel chromModel = null)
		{
			IEnumerable<SnpChromModel> chroms = chromModel == null ? GetChromosomes(key) : new List<SnpChromModel> { chromModel };
			foreach (SnpChromModel chrom in chroms)
			{
				Dictionary<string, List<NumId>> dup = new Dictionary<string, List<NumId>>();
				UpdateLanesDublicatedOrderNo(dup, chrom.Lanes.Where(l => l.Value.IsDatabase()));
				UpdateLanesDublicatedOrderNo(dup, chrom.Lanes.Where(l => !l.Value.IsDatabase()));
			}
		}

		/// <summary>
		/// The first lane with a name gets 0 and the nth gets n-1, in the order the lanes are
		/// enumerated.
		/// </summary>
		private void UpdateLanesDublicatedOrderNo(Dictionary<string, List<NumId>> dict, IEnumerable<KeyValuePair<NumId, SnpChromLaneModel>> lanes)
		{
			foreach (KeyValuePair<NumId, SnpChromLaneModel> lane in lanes)
			{
				string name = lane.Value.LocalName;
				if (dict.ContainsKey(name))
				{
					lane.Value.DublicateOrderNo = dict[name].Count;
					dict[name].Add(lane.Key);
				}
				else
				{
					dict[name] = new List<NumId> { lane.Key };
					lane.Value.DublicateOrderNo = 0;
				}
			}
		}

		/// <summary>
		/// A null pair repeats the check for every config through nested calls. For one config, it
		/// supplies the stored distances of the view's chromosome and computes the distance order;
		/// LanesOrdered is raised only for a non-null order, and after this call's own lock
		/// acquisition ends.
		/// </summary>
		private void CheckDistance(KeyValuePair<object, RenderConfig>? kvp, ISnpChromView view)
		{
			object key;
			IList<NumId> orderedLanes;
			using (rwLock.AcquireWrite("SnpController.CheckDistance"))
			{
				if (kvp == null)
				{
					foreach (KeyValuePair<object, RenderConfig> pair in configs)
						CheckDistance(pair, view);
					return;
				}
				key = kvp.Value.Key;
				RenderConfig config = kvp.Value.Value;
				SnpChromModel chromModel = view.ChromModel;
				if (chromModel == null)
					return;

				using (chromModel.rwLock.AcquireRead("SnpController.CheckDistance_chrom"))
				{
					foreach (SnpChromLaneModel laneModel in chromModel.Lanes.Values)
					{
						using (laneModel.rwLock.AcquireRead("SnpController.CheckDistance_lane"))
						{
							if (laneModel.DistanceToRef.HasValue)
								UpdateDistance(config, chromModel.GenomeDnaId, laneModel.DnaLibId, laneModel.DistanceToRef.Value);
						}
					}
					orderedLanes = config.GetLanesByDistanceOrder();
				}
			}
			if (orderedLanes != null)
				OnLanesOrdered(new LanesOrderedEventArgs(key, orderedLanes));
		}

		/// <summary>
		/// The distance is added only when the collector accepts it, and sums are kept per library
		/// across chromosomes; for example, 0.2 on one chromosome and 0.5 on another give 0.7. The
		/// completion check may raise config_Ready on this thread, which takes the recursive write
		/// lock again.
		/// </summary>
		private void UpdateDistance(RenderConfig config, NumId genomeDnaId, NumId dnaLibId, float distance)
		{
			if (config.DistanceCollector.Supply(new ChromLaneKey(genomeDnaId, dnaLibId), distance, false))
			{
				config.ComboDistanceMap[dnaLibId] += distance;
				config.DistanceCollector.CheckForCompletion(true);
			}
		}

		/// <summary>
		/// Clears all progress and cancels every queued SNP task, whatever its key or view.
		/// </summary>
		private void Cancel()
		{
			laneProgress.Clear();
			Queue.CancelByArgs<ISnpTaskArgs>(a => true);
		}

		/// <summary>
		/// Views stay attached and event subscriptions stay in place.
		/// </summary>
		public void Dispose()
		{
			laneProgress.Dispose();
			Cancel();
		}

		/// <summary>
		/// When progress reaches its maximum, all views are refreshed from a snapshot taken under
		/// the read lock, so the refresh runs unlocked. The event is passed on in every case.
		/// </summary>
		void laneProgress_ProgressChanged(object sender, ProgressInfoEventArgs e)
		{
			if (e.Progress.Progress >= e.Progress.Maximum)
			{
				IList<ISnpChromView> views;
				using (rwLock.AcquireRead("SnpController.laneProgress_ProgressChanged"))
					views = chromViews.ToList();
				foreach (ISnpChromView view in views)
					view.RefreshView();
			}
			OnProgressChanged(e);
		}

		#region Loading SNPs

		/// <summary>
		/// LoadSnps is false when chunks are already present, so a coverage-only reload skips the
		/// SNP tiles. Load errors go to the error window.
		/// </summary>
		private void QueueLoadTiles(object key, SnpChromLaneModel laneModel, bool loadCoverage)
		{
			WorkTaskInfo<LoadTilesArgs, LoadTilesResult> taskInfo = new WorkTaskInfo<LoadTilesArgs, LoadTilesResult>(
				loadSnps_Work, null, loadSnps_Complete, (a, e) => errorForm.AppendText(e.FullStackTrace(), "Error", "Error loading SNPs"), null, true, null);
			Queue.EnqueueTask(taskInfo, new LoadTilesArgs
			{
				DnaLibraryId = laneModel.DnaLibId,
				GenomeDnaId = laneModel.ChromModel.GenomeDnaId,
				Key = key,
				LoadCoverage = loadCoverage,
				LoadSnps = laneModel.LowResChunks == null,
				Origin = laneModel.Origin,
			}, false, DbBucket);
		}

		/// <summary>
		/// Uses only the args, so it touches no controller state while running.
		/// </summary>
		private LoadTilesResult loadSnps_Work(LoadTilesArgs args, ITaskStatus status)
		{
			return SnpStore.LoadLowResTiles(args.GenomeDnaId, args.DnaLibraryId, args.LoadSnps, args.LoadCoverage);
		}

		/// <summary>
		/// A null result is ignored. The chromosome is found through the key's views, and the lane
		/// may have been removed meanwhile. Tiles are stored only when SnpTilesLoaded is true.
		/// Variant calculation and painting are queued while the locks are held, and
		/// OnLowResChunksLoaded is raised only after every lock is released.
		/// </summary>
		private void loadSnps_Complete(LoadTilesArgs args, LoadTilesResult result)
		{
			if (result == null)
				return;

			List<SnpChromLaneModel> loaded = new List<SnpChromLaneModel>();
			using (rwLock.AcquireWrite("SnpController.loadSnps_Complete"))
			{
				SnpChromModel chromModel = GetChromosomes(args.Key).FirstOrDefault(c => c.GenomeDnaId == args.GenomeDnaId);
				if (chromModel == null)
					return;
				using (chromModel.rwLock.AcquireUpgradeableRead("SnpController.loadSnps_Complete_chrom"))
				{
					SnpChromLaneModel laneModel;
					if (!chromModel.Lanes.TryGetValue(args.DnaLibraryId, out laneModel))
						return; //If render options changed and loading came back with old genotype, the lane won't exist anymore
					using (laneModel.rwLock.AcquireWrite("SnpController.loadSnps_Complete_lane"))
					{
						if (result.LowResTiles != null && result.SnpTilesLoaded)
						{
							laneModel.LowResChunks = result.LowResTiles;
							loaded.Add(laneModel);
						}
						if (result.LowResCoverage != null)
						{
							laneModel.LowResCoverage = result.LowResCoverage;
							laneModel.OnLowResCoverageLoaded(EventArgs.Empty);
						}
					}
					RenderConfig config = CreateConfig(args.Key);
					QueueCalculateVariantsIfNeeded(args.Key, chromModel, config);
					PaintSnpAndCoverageLanes(laneModel, result.CoverageLoaded);
				}
			}

			foreach (SnpChromLaneModel laneModel in loaded)
				laneModel.OnLowResChunksLoaded(EventArgs.Empty);
		}

		/// <summary>
		/// Cancels queued tasks of any kind for this library under this key.
		/// </summary>
		private void CancelLaneTasks(object key, SnpChromLaneModel lane)
		{
			laneProgress.RemoveLane(lane.DnaLibId);
			Queue.CancelByArgs<ISnpTaskArgs>(t => Equals(t.DnaLibraryId, lane.DnaLibId) && Equals(t.Key, key));
		}

		/// <summary>
		/// Acts only in variants-only mode and once every lane has its chunks. Existing variants
		/// are repainted right away, yet a recalculation is still queued. The tiles are copied into
		/// lists under the locks so the worker reads a snapshot. The worker passes each lane's
		/// decompressed SNPs and the lane count to FindNonIdenticalSnpPositions.
		/// </summary>
		private void QueueCalculateVariantsIfNeeded(object key, SnpChromModel chromModel, RenderConfig config)
		{
			if (!config.Options.VariantsOnly)
				return;
			if (!AllLanesLoaded(chromModel))
				return;
			bool anyVariants = chromModel.Lanes.Values.All(l => l.VariantSnpPositions != null);
			if (anyVariants)
				RepaintSnps(key, chromModel);
			List<KeyValuePair<NumId, IList<SnpTile>>> snpTiles = new List<KeyValuePair<NumId, IList<SnpTile>>>();
			using (chromModel.rwLock.AcquireRead("VariantLoadingQueue.QueueFindVariants_chrom"))
			{
				foreach (SnpChromLaneModel laneModel in chromModel.Lanes.Values)
				{
					using (laneModel.rwLock.AcquireRead("VariantLoadingQueue.QueueFindVariants_lane"))
					{
						if (laneModel.LowResChunks != null)
							snpTiles.Add(new KeyValuePair<NumId, IList<SnpTile>>(laneModel.DnaLibId, laneModel.LowResChunks.Tiles.ToList()));
					}
				}
			}
			Queue.EnqueueTask<CalcVariantsArgs, IList<int>>(
				(a, s) => SnpRenderUtils.FindNonIdenticalSnpPositions(
					a.Tiles.Select(kvp => new KeyValuePair<NumId, IList<SnpModel>>(kvp.Key, SnpRenderUtils.DecomressSnps(kvp.Value).ToList())),
					a.Tiles.Count),
				calcVariants_complete, new CalcVariantsArgs(key, chromModel, snpTiles));
		}

		/// <summary>
		/// Applies the result only if the same model is still shown by one of the key's views. The
		/// single result list is shared by every lane in the snapshot. If a lane was added after
		/// the snapshot, the repaint is skipped with a warning; that lane's own load completion
		/// queues a new calculation.
		/// </summary>
		private void calcVariants_complete(CalcVariantsArgs args, IList<int> result)
		{
			HashSet<NumId> ids = new HashSet<NumId>(args.Tiles.Select(kvp => kvp.Key));
			using (rwLock.AcquireRead("SnpController_setVariants"))
			{
				SnpChromModel chromModel = GetViews(args.Key, args.ChromModel).Select(v => v.ChromModel).FirstOrDefault();
				if (chromModel == null)
					return;
				using (chromModel.rwLock.AcquireRead("SnpController_setVariants_chrom"))
				{
					List<SnpChromLaneModel> snpLanes = chromModel.Lanes.Values.ToList();
					bool allIdsPresent = true;
					foreach (SnpChromLaneModel model in snpLanes)
					{
						if (ids.Contains(model.DnaLibId))
						{
							using (model.rwLock.AcquireWrite("SnpController_setVariants_lane"))
								model.VariantSnpPositions = result;
						}
						else
							allIdsPresent = false;
					}
					if (!allIdsPresent)
					{
						Trace.TraceWarning("Not all variants computed for chromosome {0}", chromModel.GenomeDnaId);
						return;
					}
					RepaintSnps(args.Key, chromModel);
				}
			}
		}

		/// <summary>
		/// Runs the per-chromosome overload for each distinct chromosome of the key, while holding
		/// that chromosome's read lock.
		/// </summary>
		private void QueueCalculateVariantsIfNeeded(object key)
		{
			RenderConfig config = CreateConfig(key);
			if (!config.Options.VariantsOnly)
				return;
			foreach (SnpChromModel chromModel in GetViews(key).Select(v => v.ChromModel).Distinct())
				using (chromModel.rwLock.AcquireRead("SnpController.variants_chrom"))
					QueueCalculateVariantsIfNeeded(key, chromModel, config);
		}

		private void CancelCalculateVariants(object key, [NotNull] SnpChromModel chromModel)
		{
			Queue.CancelByArgs<CalcVariantsArgs>(ChromKeyPredicate<CalcVariantsArgs>(key, chromModel));
		}

		private void CancelCalculateVariants(object key)
		{
			Queue.CancelByArgs<CalcVariantsArgs>(a => Equals(key, a.Key));
		}
		#endregion

		#region Loading Associations

		/// <summary>
		/// Lane ids are copied under the chromosome lock. The performance tracker travels in the
		/// args and is closed by the completion. The completion is given
		/// QualaraTaskQueue.SyncContext.
		/// </summary>
		private void QueueLoadAssociation(object key, SnpChromModel chromModel, IPropertyInfo qualifier)
		{
			IList<NumId> laneIds;
			using (chromModel.rwLock.AcquireRead("SnpController.QueueLoadAssociation"))
				laneIds = chromModel.Lanes.Keys.ToList();
			PerformanceTracker tracker = Logger.TrackPerformance("SnpController.LoadAssociation", qualifier);
			WorkTaskInfo<SnpAssocArgs, LoadScoresResult> taskInfo = new WorkTaskInfo<SnpAssocArgs, LoadScoresResult>(
				loadAssociation_Work, null, loadAssociation_Complete, (a, e) => errorForm.AppendText(e.FullStackTrace(), "Error", "Error loading association"),
				QualaraTaskQueue.SyncContext, false, null);
			Queue.EnqueueTask(taskInfo, new SnpAssocArgs(key, chromModel.GenomeDnaId, laneIds, qualifier, null, tracker), true, DbBucket);
		}

		private LoadScoresResult loadAssociation_Work(SnpAssocArgs args, ITaskStatus status)
		{
			return SnpStore.LoadAssociationScores(args.GenomeDnaId, args.DnaLibIds,
				args.Qualifier.PropertyName, args.Qualifier.DataType, 10, AssociationScoreModel.MIN_P_VALUE, AssociationScoreModel.MAX_P_VALUE);
		}

		/// <summary>
		/// The args carry no view, so the chromosome is found by key and GenomeDnaId. A null result
		/// leaves an empty model with no scores and a default scale. IsLoaded becomes true either
		/// way, so no reload is queued until it is invalidated. Painting is queued only where
		/// association is shown or the manager is always active.
		/// </summary>
		private void loadAssociation_Complete(SnpAssocArgs args, LoadScoresResult result)
		{
			using (rwLock.AcquireWrite("SnpController.loadAssociation_Complete"))
			{
				RenderConfig config = CreateConfig(args.Key);
				SnpChromModel chromModel = args.View != null ? args.View.ChromModel : GetChromosomes(args.Key).FirstOrDefault(c => c.GenomeDnaId == args.GenomeDnaId);
				if (chromModel == null)
					return;
				foreach (ISnpChromView view in GetViews(args.Key, chromModel))
				{
					using (view.ChromModel.rwLock.AcquireRead("SnpController.loadAssociation_Complete_chrom"))
					{
						AssociationScoreModel model = (AssociationScoreModel)view.ChromModel.SnpScoreModel;
						using (model.rwLock.AcquireWrite("SnpController.loadAssociation_Complete_assoc"))
						{
							if (result == null)
							{
								model.IsQualitative = false;
								model.Scores = null;
								model.Scale = new NormScale();
							}
							else
							{
								model.IsQualitative = result.IsQualitative;
								model.SelectedQualifier = args.Qualifier.PropertyName;
								if (result.Scores == null)
									model.Scores = null;
								else
									model.Scores = (result.Scores as SparseSortedList<float>) ?? new SparseSortedList<float>(result.Scores);
								model.Scale = result.Scale;
							}
							model.IsLoaded = true;
						}
						ILaneManager laneManager = view.AssociationLaneManager;
						if (laneManager != null && (config.Options.ShowAssociation || laneManager.AlwaysActive))
							QueuePaintAssociation(args.Key, view.ChromModel);
					}
				}
			}
			if (args.Tracker != null)
				Logger.EndTrack(args.Tracker);
		}

		/// <summary>
		/// Returns true only when a load was queued. That needs a qualifier, at least one
		/// association manager of the key on this chromosome that is visible or always active, and
		/// an association model that is not loaded yet.
		/// </summary>
		private bool QueueCalculateAssociationIfNeeded(object key, SnpChromModel chromModel, RenderConfig config)
		{
			if (config.Options.AssociationQualifier == null)
				return false;
			bool associationVisible = config.Options.ShowAssociation;
			if (GetViews(key, chromModel).Select(view => view.AssociationLaneManager).Count(manager => manager != null && (associationVisible || manager.AlwaysActive)) == 0)
				return false;
			AssociationScoreModel assoc = chromModel.SnpScoreModel as AssociationScoreModel;
			if (assoc == null || assoc.IsLoaded)
				return false; //already loaded
			QueueLoadAssociation(key, chromModel, config.Options.AssociationQualifier);
			return true;
		}

		private void CancelCalculateAssociation(object key, [NotNull] SnpChromModel chromModel)
		{
			laneProgress.RemoveLane(LaneProgressTracker.ASSOCIATION_ID);
			Queue.CancelByArgs<SnpAssocArgs>(ChromKeyPredicate<SnpAssocArgs>(key, chromModel));
		}

		/// <summary>
		/// Besides cancelling, marks every chromosome of the key as not loaded. When only the
		/// qualifier changes, the RepaintAssociation that follows therefore queues fresh loads.
		/// </summary>
		private void CancelCalculateAssociation(object key)
		{
			laneProgress.RemoveLane(LaneProgressTracker.ASSOCIATION_ID);
			Queue.CancelByArgs<SnpAssocArgs>(a => Equals(key, a.Key));
			using (rwLock.AcquireWrite("SnpController.CancelAssociation"))
			{
				foreach (SnpChromModel chrom in GetChromosomes(key))
				{
					AssociationScoreModel model = chrom.SnpScoreModel as AssociationScoreModel;
					if (model != null)
						model.IsLoaded = false;
				}
			}
		}

		#endregion

		#region Bitmap Painting

		/// <summary>
		/// Without a lane, the chromosome id comes from the view's model and the library stays
		/// INVALID_ID.
		/// </summary>
		private bool QueueRenderBitmap(BitmapStack stack, int level, SnpChromLaneModel laneModel, ISnpChromView view, object tag)
		{
			NumId genomeDnaId = NumId.INVALID_ID, dnaLibId = NumId.INVALID_ID;
			if (laneModel == null)
			{
				if (view != null)
				{
					SnpChromModel chromModel = view.ChromModel;
					if (chromModel != null)
						genomeDnaId = chromModel.GenomeDnaId;
				}
			}
			else
			{
				genomeDnaId = laneModel.ChromModel.GenomeDnaId;
				dnaLibId = laneModel.DnaLibId;
			}
			return QueueRenderBitmap(stack, level, genomeDnaId, dnaLibId, view, tag);
		}

		/// <summary>
		/// True when the queue returned a task for the render.
		/// </summary>
		private bool QueueRenderBitmap(BitmapStack stack, int level, NumId genomeDnaId, NumId dnaLibraryId, ISnpChromView view, object tag)
		{
			return Queue.EnqueueUiTask<SnpRenderBitmapArgs, bool>(renderBitmap_work, null, renderBitmap_complete, new SnpRenderBitmapArgs(genomeDnaId, dnaLibraryId, view, stack, level, tag)) != null;
		}

		private bool renderBitmap_work(SnpRenderBitmapArgs args, ITaskStatus status)
		{
			args.BitmapStack.RenderBitmap(args.Level);
			return true;
		}

		/// <summary>
		/// The tag selects which manager refreshes the lane. SNP renders also run a distance check
		/// whenever Queue.Count is a multiple of 5: a count of 10 or 0 checks, and 7 does not. A
		/// null key checks every config. Progress is recorded last.
		/// </summary>
		private void renderBitmap_complete(SnpRenderBitmapArgs args, bool success)
		{
			bool hasVariants = false;
			ILaneManager laneManager = null;
			if (args.Tag == LaneProgressTracker.SNP_TAG)
			{
				laneManager = args.View.SnpLaneManager;
				hasVariants = true;
			}
			else if (args.Tag == LaneProgressTracker.COVERAGE_TAG)
				laneManager = args.View.CoverageLaneManager;
			else if (args.Tag == LaneProgressTracker.ASSOCIATION_TAG)
				laneManager = args.View.AssociationLaneManager;
			if (laneManager != null)
				laneManager.RefreshLane(args.DnaLibraryId);

			if (hasVariants && Queue.Count%5 == 0)
			{
				KeyValuePair<object, RenderConfig>? kvp = null;
				using (rwLock.AcquireWrite("SnpController.renderBitmap_complete"))
				{
					if (args.Key != null)
					{
						kvp = new KeyValuePair<object, RenderConfig>(args.Key, CreateConfig(args.Key));
					}
					CheckDistance(kvp, args.View);
				}
			}
			laneProgress.BitmapPainted(args.View, args.Tag, args.DnaLibraryId);
		}

		/// <summary>
		/// Queues one render task per stack level and returns the level count, whether or not each
		/// task was queued.
		/// </summary>
		private int QueuePaintLane(ISnpChromView view, ILaneManager manager, SnpChromLaneModel lane, object tag)
		{
			if (manager == null)
				return 0;
			BitmapStack stack = manager.GetLaneBitmapStack(lane.DnaLibId);
			if (stack == null)
				return 0;
			for (int i = 0, count = stack.Count; i < count; i++)
				QueueRenderBitmap(stack, i, lane, view, tag);
			return stack.Count;
		}

		private void CancelPaintCoverage(object key, SnpChromModel chromModel)
		{
			// Coverage render tasks for the chromosome and key are cancelled, and coverage progress
			// for its lanes is cleared in every view, ahead of a coverage repaint.
			Func<SnpRenderBitmapArgs, bool> chromKey = ChromKeyPredicate<SnpRenderBitmapArgs>(key, chromModel);
			Queue.CancelByArgs<SnpRenderBitmapArgs>(a => chromKey(a) && Equals(a.Tag, LaneProgressTracker.COVERAGE_TAG));
			IList<NumId> dnaLibIds;
			// Lane ids are copied under the read lock so the progress updates below run without
			// it.
			using (chromModel.rwLock.AcquireRead("SnpController.CancelPaintCoverage"))
				dnaLibIds = chromModel.Lanes.Values.Select(l => l.DnaLibId).ToList();

			foreach (ISnpChromView view in chromViews)
			{
				foreach (NumId laneId in dnaLibIds)
					laneProgress.Remove(view, LaneProgressTracker.COVERAGE_TAG, laneId);
			}
		}

		/// <summary>
		/// Queues score loads first and then paints every eligible view. A view whose scores are
		/// not loaded yet is painted again by loadAssociation_Complete. The queue is suspended
		/// while these tasks are queued.
		/// </summary>
		private void RepaintAssociation(object key)
		{
			RenderConfig config = CreateConfig(key);
			using (Queue.Suspend())
			{
				foreach (SnpChromModel chromModel in GetViews(key).Select(v => v.ChromModel).Distinct())
					QueueCalculateAssociationIfNeeded(key, chromModel, config);
				foreach (ISnpChromView view in GetViews(key))
				{
					if (CanPaint(view.AssociationLaneManager, config.Options.ShowAssociation) && view.ChromModel.SnpScoreModel is AssociationScoreModel)
						QueuePaintAssociation(view);
				}
			}
		}

		/// <summary>
		/// Sums the enqueued render counts over the key's views of this chromosome.
		/// </summary>
		private int QueuePaintAssociation(object key, SnpChromModel chromModel)
		{
			int count = 0;
			foreach (ISnpChromView view in GetViews(key, chromModel))
				count += QueuePaintAssociation(view);
			return count;
		}

		/// <summary>
		/// Unlike QueuePaintLane, counts only the render tasks that were actually queued. The
		/// association lane is keyed by GenomeDnaId in the manager, while its progress uses
		/// ASSOCIATION_ID.
		/// </summary>
		private int QueuePaintAssociation(ISnpChromView view)
		{
			ILaneManager manager = view.AssociationLaneManager;
			if (manager == null)
				return 0;
			NumId dnaId = view.ChromModel.GenomeDnaId;
			manager.InvalidateLaneBitmap(dnaId);
			laneProgress.InvalidateBitmap(view, manager, LaneProgressTracker.ASSOCIATION_ID);
			BitmapStack stack = manager.GetLaneBitmapStack(view.ChromModel.GenomeDnaId);
			if (stack == null)
				return 0;
			int count = 0;
			for (int i = 0; i < stack.Count; i++)
			{
				if (QueueRenderBitmap(stack, i, dnaId, LaneProgressTracker.ASSOCIATION_ID, view, LaneProgressTracker.ASSOCIATION_TAG))
					count++;
			}
			return count;
		}
		#endregion

		#region Event Handling
		/// <summary>
		/// Each raiser copies the delegate to a local first, so a removal between the null check
		/// and the call cannot make it null.
		/// </summary>
		protected virtual void OnSnpRenderOptionsChanged(SnpRenderOptionsChangedEventArgs e)
		{
			var handler = snpRenderOptionsChanged;
			if (handler != null) handler(this, e);
		}

		protected virtual void OnLanesOrdered(LanesOrderedEventArgs e)
		{
			var handler = lanesOrdered;
			if (handler != null) handler(this, e);
		}

		protected virtual void OnProgressChanged(ProgressInfoEventArgs e)
		{
			var handler = progressChanged;
			if (handler != null) handler(this, e);
		}

		#endregion
	}
}
