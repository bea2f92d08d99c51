using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Qualara;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.IO;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Files;
using NorveRel.Match;
using NorveRel.Plate;
using NorveRel.Tree;
using log4net;
using Garvanor.Files;
using Garvanor.Forms;
using Garvanor.IoC;

namespace Garvanor.Controls.BirdEye
{
	/// <summary>
	/// The controller for the MvcV3 pattern used in ExcelMapMatch, PepProbeMatch, VcfMapMatch
	/// </summary>
	///
	public class ExternalMapMatchController: IDisposable
	{
		/// <summary>
		/// LinkedSet keeps each view once, so a view attached twice is updated only once per
		/// change.
		/// </summary>
		private readonly LinkedSet<IExternalMapView> views;
		private bool displayAllMaps;
		private bool allMapsLoaded;
		private string mapNameOfErrorRange;
		private ParsedMapFileResult parseResult;
		private IList<BirdEyeChromosome> selectedMaps;
		private NumId selectedMapSetId;
		private ProgressInfo progress;
		private IExternalFileRecord record;
		private IList<IMapItem> loadedMaps;

		private readonly IMapSetTreeModel treeModel;
		private IBirdEyeChromosomeFactory chromosomeFactory;
		/// <summary>
		/// Runs one map-set load at a time; completions for a map set that is no longer selected
		/// are dropped in the callback.
		/// </summary>
		private readonly SingleTaskExecutor<NumId, IList<IMapItem>> loadMapsExecutor;

		public PlateStore PlateStore { get; set; }
		public MapMatchingController MatchingController { get; set; }
		public bool DisplayAllMaps
		{
			get { return displayAllMaps; }
			set
			{
				if (displayAllMaps != value)
				{
					displayAllMaps = value;
					// Turning the flag on only loads maps when a map set is selected; turning it
					// off cancels any pending load and redraws with just the matched maps.
					if (value && selectedMapSetId.IsValid)
					{
						loadMapsExecutor.Execute(selectedMapSetId);
					}
					else
					{
						loadMapsExecutor.Cancel();
						OnStateChanged(ExternalFileItems.Chromosomes);
					}
				}
			}
		}

		/// <summary>
		/// Indicates whether all map names are loaded into this controller. When all
		/// map names are loaded and all or none are drawn,
		/// the matching algorithm takes the error range for positions not in the 
		/// loaded maps within the best matched map (one of the loaded maps). If not all
		/// loaded, then errors are not counted for map names not in the loaded maps list.
		/// </summary>
		///
		public bool AllMapsLoaded
		{
			get { return allMapsLoaded; }
			set
			{
				if (allMapsLoaded != value)
				{
					allMapsLoaded = value;
					OnStateChanged(ExternalFileItems.AllMatches | ExternalFileItems.MatchCriteria);
				}
			}
		}
		public bool MessageFetched { get; set; }

		/// <summary>
		/// The name of the loaded map that most closely matches the externally loaded maps.
		/// See AllMapsLoaded.
		/// The MapNameOfErrorRange is used to define which external marker positions fall
		/// outside the range of the marker positions of that map as error markers.
		/// </summary>
		///
		public string MapNameOfErrorRange
		{
			get { return mapNameOfErrorRange; }
			// A new error-range map resets MessageFetched so the message about it is taken again.
			private set { 
				mapNameOfErrorRange = value;
				MessageFetched = false;
			}
		}

		/// <summary>
		/// This is the result from parsing an external file. The External file could be of
		/// several types: Microsoft Excel file, Delimited XML file, PepSeq BLAST output file,
		/// Vcf VariantCallFormat file.
		/// The result of parsing any of these files is a list of external maps (see ExternalMaps)
		/// and a list of file messages (see Messages).
		/// The file messages may indicate that any number of errors and/or warnings were
		/// deteted while parsing.
		/// </summary>
		public ParsedMapFileResult ParseResult
		{
			get { return parseResult; }
			set
			{
				var mapsChanged = false;
				var items = ExternalFileItems.Messages | ExternalFileItems.Progress | ExternalFileItems.ParseResult | ExternalFileItems.Chromosomes;
				// Maps count as changed when the result goes from null to a value, from a value to
				// null, or to a different set of external maps; null to null changes nothing and
				// notifies no one.
				if (parseResult == null)
				{
					if (value == null) return;
					mapsChanged = true;
				}
				else
				{
					if (value == null)
						mapsChanged = true;
					else if (!QualaraUtil.SetsEqual(parseResult.ExternalMaps, value.ExternalMaps))
						mapsChanged = true;
				}

				parseResult = value;
				if (parseResult != null)
				{
					// A result that turns complete or incomplete also counts as a map change, so
					// matching reruns with the new error-range rule.
					if (allMapsLoaded != parseResult.IsComplete)
					{
						allMapsLoaded = parseResult.IsComplete;
						mapsChanged = true;
					}

					// A complete parse drops the progress so views stop showing it.
					if (parseResult.IsComplete) progress = null;
				}

				// Old best matches are cleared before views are notified, so they never draw
				// matches for maps that changed.
				if (mapsChanged)
					BestMatches = null;

				if (MatchingController != null && Record != null)
				{
					MatchingController.ExternalFileName = Record.FileName;
					if (parseResult != null)
						MatchingController.ExternalMapInfos = parseResult.ExternalMaps;
				}

				OnStateChanged(items);
				if (mapsChanged)
					MatchMaps(Record?.MapSetId);
			}
		}

		public IList<MapMatch> BestMatches { get; private set; }
		public IList<MatchResults> AllMatches { get; private set; }

		public IList<BirdEyeChromosome> SelectedMaps
		{
			get { return selectedMaps; }
			set
			{
				selectedMaps = value; 
				OnStateChanged(ExternalFileItems.SelectedMaps);
			}
		}

		public NumId SelectedMapSetId
		{
			get { return selectedMapSetId; }
			set
			{
				if (selectedMapSetId != value)
					OnStateChanged(SetSelectedMapSetId(value));
			}
		}

		public IList<MatchCriteria> SelectedCriteria
		{
			get { return MatchingController == null ? null : MatchingController.SelectedCriteria; }
		}
		
		public IList<FileParseMessage> Messages 
		{ 
			get { return parseResult == null ? null : parseResult.Messages; }
		}

		public ProgressInfo Progress
		{
			get { return progress; } 
			set
			{
				progress = value;
				OnStateChanged(ExternalFileItems.Progress | ExternalFileItems.Busy);
			}
		}

		/// <summary>
		/// The External File that has been loaded.
		/// </summary>
		public IExternalFileRecord Record
		{
			get { return record; }
			set
			{
				// A record with the same file path and the same map set only refreshes messages
				// and skips rematching.
				var matchMaps = true;
				var oldRecord = record;
				record = value;
				var items = ExternalFileItems.All;
				if (oldRecord == null)
				{
					if (record == null)
						return;
				}
				else if (record != null)
				{
					if (Equals(oldRecord.FilePath, record.FilePath))
					{
						items = ExternalFileItems.Messages;
						if (oldRecord.MapSetId != record.MapSetId)
						{
							items = items | ExternalFileItems.SelectedMapSet | ExternalFileItems.Chromosomes;
							items |= SetSelectedMapSetId(record.MapSetId);
						}
						else
						{
							matchMaps = false;
						}
					}
					else
					{
						items = ExternalFileItems.All;
						// A different file invalidates the previous parse result; views get All so
						// everything redraws.
						parseResult = null;
					}
				}
				else
				{
					parseResult = null;
				}
				OnStateChanged(items);
				if (matchMaps && record != null)
					MatchMaps(record.MapSetId);
			}
		}

		/// <summary>
		/// Busy stays true while the parse is incomplete, even when matching is idle;
		/// MatchingController must be set.
		/// </summary>
		public bool Busy { get { return MatchingController.Busy || !allMapsLoaded; } }
		
		public ExternalFileManager ExternalFileManager { get; set; }

		public IMapSetTreeModel TreeModel { get { return treeModel; } }
		public IList<IMapItem> LoadedMaps { get { return loadedMaps; } }

		public ExternalMapMatchController(IMapSetTreeModel treeModel, IBirdEyeChromosomeFactory chromosomeFactory = null)
		{
			views = new LinkedSet<IExternalMapView>();

			this.treeModel = treeModel;
			this.chromosomeFactory = chromosomeFactory;
			loadedMaps = null;
			treeModel.MapSetSelected += treeModel_MapSetSelected;
			selectedMapSetId = treeModel.SelectedMapSetId;
			PlateStore = Hades.Get<PlateStore>();
			MatchingController = new MapMatchingController {
				PlateStore = this.PlateStore,
				TreeStore = Hades.Get<TreeStore>(),
				CriteriaMapMatcher = Hades.Get<CriteriaMapMatcher>()
			};
			MatchingController.MatchingComplete += MatchingComplete_Handler;
			// The loader reads its argument, so it loads the set that was requested.
			loadMapsExecutor = new SingleTaskExecutor<NumId, IList<IMapItem>>(mapSetId => {
				var mapsResult = PlateStore.GetMapsForMapSet(mapSetId);
				if (mapsResult?.Maps != null)
					return mapsResult.Maps.CastList<IMapItem>();
				return null;
			}, (mapSetId, maps) => {
				// Ignores results for a map set that was replaced while loading.
				if (mapSetId == selectedMapSetId)
				{
					loadedMaps = maps;
					OnStateChanged(ExternalFileItems.Chromosomes);
				}
			}) {AlwaysExecute = true};
			parseResult = null;
		}

		private void MatchingComplete_Handler(object sender, MatchEventArgs e)
		{
			// Refreshed without notifying views; the OnStateChanged calls below carry the change.
			if (parseResult != null)
				allMapsLoaded = parseResult.IsComplete;
			var result = e.Result;
			if (result == null) return;
			// A new matching result replaces all matches and stores the best pairs with the file;
			// otherwise only the best matches under the changed criteria are replaced.
			if (e.NewMatchingResult)
			{
				AllMatches = result.MatchResults;
				BestMatches = result.Matches;
				MapNameOfErrorRange = result.MapNameOfErrorRange;
				if (ExternalFileManager != null)
					ExternalFileManager.UpdateMapSetAsync(record == null ? null : record.FilePath, MatchingController.MapSetId, null, GetBestMatchPairs(BestMatches));
				OnStateChanged(ExternalFileItems.BestMatches | ExternalFileItems.AllMatches | ExternalFileItems.Chromosomes);
			}
			else
			{
				BestMatches = result.Matches;
				OnStateChanged(ExternalFileItems.MatchCriteria | ExternalFileItems.Chromosomes);
			}
		}

		private static IEnumerable<KeyValuePair<string, NumId>> GetBestMatchPairs(IList<MapMatch> bestMatches)
		{
			if (bestMatches == null) return null;
			// Matches without a map item are left out, so only matched external maps are stored.
			return bestMatches.Where(match => match.MapItem != null)
				.Select(match => new KeyValuePair<string, NumId>(match.ExternalMap.MapName, match.MapItem.Map.MapId));
		}

		/// <summary>
		/// Register and unregister maps when selected map set changes.
		/// </summary>
		///
		public ExternalFileItems SetSelectedMapSetId(NumId newMapSetId)
		{
			selectedMapSetId = newMapSetId;
			MatchingController.MapSetId = selectedMapSetId;
			loadedMaps = null;
			// Guarded so the tree's MapSetSelected event does not loop back into this setter.
			if (treeModel.SelectedMapSetId != newMapSetId)
				treeModel.SelectedMapSetId = newMapSetId;
			if (newMapSetId.IsValid && displayAllMaps)
				loadMapsExecutor.Execute(newMapSetId);
			else
				loadMapsExecutor.Cancel();
			MatchingController.MatchMaps();
			return ExternalFileItems.SelectedMapSet;
		}

		public void SwitchTo(IExternalFileRecord newRecord, ParsedMapFileResult newResult, ProgressInfo parseProgress, IBirdEyeChromosomeFactory factory = null)
		{
			// Fields are set directly to avoid the per-property notifications and rematching; one
			// All update follows.
			record = newRecord;
			parseResult = newResult;
			if (newRecord == null)
				allMapsLoaded = true;
			else
				allMapsLoaded = newResult != null && newResult.IsComplete;
			progress = newResult != null && newResult.IsComplete ? null : parseProgress;
			chromosomeFactory = factory;
			BestMatches = null;
			AllMatches = null;
			if (MatchingController != null)
				MatchingController.ResetResult();
			OnStateChanged(ExternalFileItems.All);
			// The parse result's map set wins over the record's; with neither, the id is invalid.
			var newMapSetId = newResult?.MapSetId ?? (record == null ? NumId.INVALID_ID : record.MapSetId);
			SetSelectedMapSetId(newMapSetId);
		}

		private void treeModel_MapSetSelected(object sender, MapSetEventArgs e)
		{
			if (SelectedMapSetId != treeModel.SelectedMapSetId)
				SelectedMapSetId = treeModel.SelectedMapSetId;
		}

		#region MVC registration: void AttachView(IExternalMapView view), DetachView(IExternalMapView view)
		/// <summary>
		/// Add a view to be tracked through the EventHandler mechanism.
		/// 1. The view must not already be registered with another controller.
		/// 2. After adding, the view gets update from the controller done once initially
		/// after registration.
		/// </summary>
		///
		public void AttachView(IExternalMapView view)
		{
			// A view already attached here is accepted again without error; TryAdd keeps it from
			// being added or updated twice.
			if (view.Controller != null && view.Controller != this)
				throw new QualaraException("View " + view + " is already attached to another controller " + view.Controller);
			if (views.TryAdd(view))
			{
				view.Controller = this;
				view.Update(ExternalFileItems.All);
			}
		}

		/// <summary>
		/// Stop tracking a view through the EventHandler mechanism.
		/// If the view is attached to another controller, an exception is thrown.
		/// </summary>
		///
		public void DetachView(IExternalMapView view)
		{
			if (view.Controller != null && view.Controller != this)
				throw new QualaraException("View " + view + " is not registered to this controller.");
			views.Remove(view);
			view.Controller = null;
		}
		#endregion

		private void OnStateChanged(ExternalFileItems items)
		{
			foreach (var view in GetViews(items))
			{
				// Copies the loop variable into a local so each queued lambda updates its own
				// view.
				var v = view;
				(view as Control).OnUiThread(() => v.Update(items));
			}
		}

		private void MatchMaps(NumId? oldMapSetId)
		{
			if (parseResult == null || parseResult.ExternalMaps == null) return;

			if (MatchingController == null) return;

			MatchingController.MatchMaps();
		}

		public IList<BirdEyeChromosome> BuildChromosomes(IExternalMapView view)
		{
			// No factory or parse result yields an empty list, while a parse with no best matches
			// yet yields null.
			if (chromosomeFactory == null || ParseResult == null) return new BirdEyeChromosome[0];
			var matches = BestMatches;
			if (matches == null) return null;
			IList<IMapItem> mapItems = null;
			var dmView = view as BirdEyeChromosomesControl;
			// With all maps shown, matched maps come first, then loaded maps that matched nothing;
			// each map id appears once.
			if (displayAllMaps && loadedMaps != null)
			{
				var mapById = new Dictionary<NumId, IMapItem>();
				foreach (var item in loadedMaps)
					mapById[item.MapId] = item;
				mapItems = new List<IMapItem>();
				foreach (var match in matches)
				{
					if (match.MapItem == null)
						continue;
					// The loaded instance is preferred over the match's own map item.
					if (mapById.TryGetValue(match.MapItem.Map.MapId, out var mapItem))
					{
						mapItems.Add(mapItem);
						mapById.Remove(match.MapItem.Map.MapId);
					}
					else
						mapItems.Add(match.MapItem.Map);
				}

				foreach (var mapItem in mapById.Values)
					mapItems.Add(mapItem);
			}

			if (mapItems == null)
				mapItems = (from match in matches
					where match.MapItem != null
					select UpdateMapLength(match.MapItem.Map, match.ExternalMap)).ToList();

			// Natural ordering puts names like "chr2" before "chr10".
			mapItems.Sort((m1, m2) => QualaraUtil.NaturalCompare(m1.MapName, m2.MapName, false));
			var chromosomes = chromosomeFactory.CreateChromosomes(matches, mapItems);
			foreach (var chromosome in chromosomes)
				chromosome.ParentControl = dmView;

			return chromosomes;
		}

		private static IMapItem UpdateMapLength(IMapItem mapItem, ExternalMapInfo externalMap)
		{
			// Maps with a valid id are kept as is; only maps without one take the external file's
			// start and end.
			if (mapItem.MapId.IsValid) return mapItem;
			if (externalMap.StartPos == mapItem.Start && externalMap.EndPos == mapItem.End) return mapItem;
			return new MapItem
			{
				Chromosome = mapItem.Chromosome,
				GenomeDnaId = mapItem.GenomeDnaId,
				SequenceInfo = mapItem.SequenceInfo,
				GenomeVersion = mapItem.GenomeVersion,
				MapAccession = mapItem.MapAccession,
				MapDescription = mapItem.MapDescription,
				MapId = mapItem.MapId,
				MapName = mapItem.MapName,
				MapSet = mapItem.MapSet,
				OrderNo = mapItem.OrderNo,
				OriginalId = mapItem.OriginalId,
				Start = externalMap.StartPos,
				End = externalMap.EndPos
			};
		}

		private IList<IExternalMapView> GetViews(ExternalFileItems items)
		{
			return views.Where(v => (v.SupportedItems & items) != 0).ToList();
		}

		public void Dispose()
		{
			// Views are not told they were detached; their Controller stays set to this
			// controller.
			views.Clear();
			treeModel.MapSetSelected -= treeModel_MapSetSelected;
		}
	}
}
