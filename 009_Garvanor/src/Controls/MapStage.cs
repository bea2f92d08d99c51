using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using NorveRel.CommonModels;
using NorveRel.Files;
using NorveRel.Marker;
using NorveRel.Match;
using NorveRel.Qtl;
using NorveRel.SQLite;
using NorveRel.TO;
using DevExpress.XtraBars;
using LandaNor;
using Garvanor.Controls.BirdEye;
using Garvanor.Forms;
using Garvanor.Forms.ExternalFile;
using Garvanor.IoC;
using Cursors = System.Windows.Forms.Cursors;
using File = System.IO.File;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using JetBrains.Annotations;
using TorleNex.GraphicsDX;
using Qualara.GUI;
using static NorveRel.CommonModels.Maps;
using NorveRel.Session;
using Garvanor.Common;
using Garvanor.Elements;
using Garvanor.Elements.TrackPanels;
using Garvanor.Elements.Connector;
using Garvanor.Tracks;
using Garvanor.Tracks.Colors;
using Garvanor.Controls.Stage;
using Garvanor.Controls.Bookmarks;
using Garvanor.Files;
using Garvanor.UserSettings;
using Garvanor.Elements.Tracks;
using Qualara.Collections.Generic;
using Qualara.Threading;
using NorveRel.Tree;
using Qualara;
using NorveRel.Highlight;
using NorveRel.Bookmarks;
using NorveRel.Plate;
using LandaNor.EngineLib;
using Garvanor.Connectors;
using static Garvanor.Controls.Bookmarks.BookmarkMgmtController;
using System.Runtime.CompilerServices;

namespace Garvanor.Controls {
	public class RelatedTraitTermLinkClickedEventArgs : EventArgs {
		public enum RelationshipType {
			Parent, Child, Other
		}
		public TraitTerm TraitTerm { get; private set; }
		public TraitTerm RelatedTraitTerm { get; private set; }
		public RelationshipType Relationship { get; private set; }
		public RelatedTraitTermLinkClickedEventArgs(TraitTerm traitTerm, TraitTerm relatedTraitTerm, RelationshipType relationship) {
			this.TraitTerm = traitTerm;
			this.RelatedTraitTerm = relatedTraitTerm;
			this.Relationship = relationship;
		}
	}

	/// <summary>
	/// Excel file importer. Parses files as QTL or marker data.
	/// </summary>
	public class ExcelFileImporter : ExternalFileFormImporter {
		private enum ParserType {
			Qtl,
			Marker
		}

		public SQLiteExcelDao SQLiteExcelDao { get; set; }

		public ExcelFileImporter(MapStage parent)
			: this() {
			ParentControl = parent;
		}

		public ExcelFileImporter()
			: base("Excel", new[] { ".xls", ".xlsx", ".csv", ".tab", ".tsv" }) {
		}

		public override IEnumerable<IExternalFileRecord> LoadExternalRecords() {
			return SQLiteExcelDao.GetExternalFileRecords();
		}

		public override bool UpdateMapSet(IExternalFileRecord record, NumId mapSetId, string mapSetName, IEnumerable<KeyValuePair<string, NumId>> mapMatches) {
			return SQLiteExcelDao.UpdateMapSet(record.FilePath, mapSetId, mapSetName, mapMatches);
		}

		protected override IExternalFileRecord LoadRecord(IExternalFileRecord fileRecord) {
			return SQLiteExcelDao.GetExternalFileRecord(fileRecord.FilePath);
		}

		protected override IExternalFileRecord SaveRecord(IExternalFileRecord fileRecord) {
			return SQLiteExcelDao.InsertExternalFileRecord(fileRecord);
		}

		public override bool DeleteRecord(IExternalFileRecord record) {
			return SQLiteExcelDao.DeleteRecord(record.FilePath);
		}

		public override ParsedMapFileResult Parse(IExternalFileRecord record, IParseStatus status) {
			var partialResults = new List<Tuple<ParserType, ParsedMapFileResult>>();
			var loadedMatches = SQLiteExcelDao.LoadMappings(record.FilePath);
			var allMessages = new List<FileParseMessage>();
			ParsedMapFileResult bestPartialResult = null;
			// Qtl is tried before Marker, and the first result that is complete with no Error
			// messages is returned at once, so the Marker parser never runs on a file the Qtl
			// parser fully handles.
			foreach(ParserType parserType in new[] { ParserType.Qtl, ParserType.Marker }) {
				IFileParser parser = null;
				switch(parserType) {
					case ParserType.Qtl:
						parser = new QtlFileParser();
						Hades.AutoWire(parser);
						break;
					case ParserType.Marker:
						parser = new ExcelMarkerFileParser();
						Hades.AutoWire(parser);
						break;
				}
				if(parser != null) {
					// Stored mappings are only applied when the loaded value is a string-to-NumId
					// dictionary; otherwise the parser runs without prior matches.
					if(loadedMatches is IDictionary<string, NumId> castedMatches) {
						parser.LoadedMatches = new LoadedMatches(record.MapSetId, castedMatches);
					}
					ParsedMapFileResult result = parser.ParseFile(record.FilePath, status);
					if(result != null) {
						if(IsResultSuccessful(result)) {
							return result;
						} else {
							partialResults.Add(new Tuple<ParserType, ParsedMapFileResult>(parserType, result));
						}
					}
				}
			}
			foreach(Tuple<ParserType, ParsedMapFileResult> item in partialResults) {
				ParserType currentParserType = item.Item1;
				ParsedMapFileResult result = item.Item2;
				// Picks the partial result with the most external maps; on a tie the earlier entry
				// (Qtl) is kept because the comparison is strictly greater.
				if((result.ExternalMaps?.Count ?? 0) > (bestPartialResult?.ExternalMaps?.Count ?? 0)) {
					bestPartialResult = result;
				}

				// We'll still need to add the messages
				allMessages.AddRange((result.Messages ?? Enumerable.Empty<FileParseMessage>()).Select(m => {
					return new FileParseMessage(m.LineNo, m.Severity, currentParserType + $" parser: " + m.Message);
				}));
			}

			// If we're still here, it means neither parser was complete. So let's just go with whichever parser returned more maps.
			return bestPartialResult ?? new ParsedMapFileResult(default, allMessages, record.FilePath, true);
		}

		/// <summary>
		/// A null message list counts as having no errors.
		/// </summary>
		private bool IsResultSuccessful(ParsedMapFileResult result) => result.IsComplete && !(result.Messages?.Any(m => m.Severity == ErrorSeverity.Error) == true);

		public override IList<BirdEyeChromosome> CreateChromosomes(IList<MapMatch> matches, IEnumerable<IMapItem> maps) {
			bool hasMarkers = false;
			bool hasBiDirectionalMarkers = false;
			bool hasOppDirectionalMarkers = false;
			var enumeratedMatches = matches;
			// If any match is a marker map, every chromosome is built as a marker display, even
			// for maps whose own matches are QTLs.
			foreach(MapMatch match in enumeratedMatches) {
				if(match.ExternalMap is ExternalMarkerMapInfo) {
					hasMarkers = true;
					foreach(Mapping mapping in ((ExternalMarkerMapInfo)match.ExternalMap).Mappings) {
						// Mappings with EndPos equal to StartPos set neither flag.
						if(!hasBiDirectionalMarkers && mapping.EndPos > mapping.StartPos) {
							hasBiDirectionalMarkers = true;
						} else if(!hasOppDirectionalMarkers && mapping.EndPos < mapping.StartPos) {
							hasOppDirectionalMarkers = true;
						}
						if(hasBiDirectionalMarkers && hasOppDirectionalMarkers) {
							break;
						}
					}
					// Scanning stops early once both directions have been seen, since neither flag
					// can change after that.
					if(hasBiDirectionalMarkers && hasOppDirectionalMarkers) {
						break;
					}
				}
			}

			if(!maps.Any()) {
				return new List<BirdEyeChromosome>();
			}
			var birdEyeChromosomes = maps.Select(map => hasMarkers ? (BirdEyeChromosome)new BirdEyeMarkers(map,
				matches.Where(match => match.MapItem.Map.MapId == map.MapId).Select(match => match.ExternalMap).ToList())
					{
						X = 0,
						Y = 0,
						Height = 10,
						IsBiDirectional = hasBiDirectionalMarkers && hasOppDirectionalMarkers
					}
				: new BirdEyeQtls(map,
					matches.Where(match => match.MapItem.Map.MapId == map.MapId).Select(match => match.ExternalMap).OfType<ExternalQtlMapInfo>().ToList())
					{
						X = 0,
						Y = 0,
						Height = 10
					});

			return birdEyeChromosomes.ToList();
		}

	}
}

namespace Garvanor.Controls
{
	public class MapStage: StageControl, IMapStage, IHasStatusText, IBookmarkHost, TorleNex.Menu.ICrsContextMenuHost
	{
		#region Fields
		readonly ReaderWriterLockSlim rwLockConnectorSets = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
		private readonly object lockerDisplayedPlates = new Object();
		private readonly QualaraDictionary<PlateKey, Plate> displayedPlates = new QualaraDictionary<PlateKey, Plate>();
		private readonly List<ConnectorSet> connectorSets = new List<ConnectorSet>();

		PlateController _plateController;
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public NorveRel.Session.ISessionLogger SessionLogger { get; set; }
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public UserSessionManager UserSessionManager { get; set; }
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public UserSettingsManager UserSettingsManager { get; set; }
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ExternalFileManager ExternalFileManager { get; set; }
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PlateController PlateController {
			get { return _plateController; }
			set {
				// Both helpers ignore null, so the controller can be cleared or set for the first
				// time.
				DetachEvents(_plateController);
				_plateController = value;
				AttachEvents(_plateController);
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ProgressTracker ProgressTracker { get; set; }
		public bool HorizontalViewSelectionMode {
			get { return horizontalViewSelectionMode; }
			protected set {
				MainForm.MainFormInstance.SetHorizontalViewButtonCheckedState(value);
				horizontalViewSelectionMode = value;
			}
		}

		private const int PLATE_LANDING_Y = 30;
		private const int PLATE_START_WIDTH = 160;
		private const int GAP_BETWEEN_PLATES = 5;
		public const int MAX_PLATE = 10;

		private BlastDistributionForm blastDistributionForm;
		private Track trackUnderMouse;
		private Plate plateUnderMouse;

		//This must be placed after the fields above whose order need to be preserved
		private System.ComponentModel.IContainer components;
		public static readonly NumId MANUAL_MAP_SET_ID = new NumId(0);

		#endregion

		#region Constructor

		public event EventHandler<TimerEventArgs> TimerEvents;

		public MapStage()
		{
			InitializeComponent();

			BackColor = Color.LightGray;


			if (!GuiUtils.IsDesignMode(this))
			{		
				SessionLogger = IoC.Hades.Get<ISessionLogger>();
				UserSessionManager = IoC.Hades.Get<UserSessionManager>();
				ExternalFileManager = IoC.Hades.Get<ExternalFileManager>();
				UserSettingsManager = IoC.Hades.Get<UserSettingsManager>();

				ExternalFileLauncher externalFileLauncher = IoC.Hades.Get<ExternalFileLauncher>();
				if(externalFileLauncher != null)
				{
					externalFileLauncher.SetParent(this);
					externalFileLauncher.RegisterImporters(this);
				}

				PlateController = IoC.Hades.Get<PlateController>();

				ProgressTracker = IoC.Hades.Get<ProgressTracker>();
				if (ProgressTracker != null)
				{
					this.Load += (s2, e2) => ConfigureProgressTracker();
				}
			}

			respondToMapSelection = true;

			// Font heights are measured only once, the first time a stage is created, while the
			// value is still negative.
			if (LabelElement.FontHeight < 0)
			{
				using (Graphics g = this.CreateGraphics())
				{
					LabelElement.FontHeight = g.MeasureString("X", Globals.FontLabel).Height;
					Globals.FontTrackH = (int)g.MeasureString("X", Globals.FontTrack).Height;
				}
			}
			// The first layout counts as arranged without suppression, since no animation is
			// involved.
			IsAutoArranged = true; // not suppressed for first one, as there is no animation
			suppressAutoArrangeCount = 0;

			alignFeatureController = new AlignConnectedFeaturesController();

			GotFocus += MapStage_GotFocus;

			MarkerColorSet = new ColorSetGdi(512);
			AnnotColorSet = new AnnotColorSetGdi(512);
		}

		private void MapStage_GotFocus(object sender, EventArgs e)
		{
			Invalidate();
		}

		private void ConfigureProgressTracker()
		{
			ProgressTracker.ProgressChanged += (s, e) =>
			{
				if (e.Progress != null)
					MainForm.SetStatusText(e.Progress.UserObject as string);
				else
					MainForm.SetStatusText(String.Empty);
			};

			ProgressTracker.Complete += (s, e) => MainForm.SetStatusText(String.Empty);
		}

		#endregion

		#region Properties

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Point PreviousMouseLocation { get; private set; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ResizableTrack TrackBeingResized { get; private set; }

		#endregion

		/// <summary>
		/// Increments under lockerDisplayedPlates, the same lock RemovePlate and
		/// AutoArrangeIfNeeded use to read the count. Dispose the returned token exactly once to
		/// end the suppression.
		/// </summary>
		public IDisposable SuppressAutoArrange()
		{
			lock (lockerDisplayedPlates)
			{
				suppressAutoArrangeCount++;
				return new SuppressAutoArrangeToken(this);
			}
		}

		private int suppressAutoArrangeCount;
		/// <summary>
		/// Token returned by SuppressAutoArrange(); while any token is undisposed,
		/// suppressAutoArrangeCount stays above zero and automatic arranging is skipped in ShowMap,
		/// RemovePlate and AutoArrangeIfNeeded.
		/// </summary>
		internal struct SuppressAutoArrangeToken: IDisposable
		{
			private MapStage parent;
			public SuppressAutoArrangeToken(MapStage parent)
			{
				this.parent = parent;
			}

			public void Dispose()
			{
				// Clearing parent makes a repeated Dispose on the same token instance a no-op, so
				// one token decrements the count at most once.
				if(parent == null)
					return;
				lock(parent.lockerDisplayedPlates)
				{
					parent.suppressAutoArrangeCount--;
					parent = null;
				}
			}
		}

		#region Overrides

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				var bmController = IoC.Hades.Get<BookmarkMgmtController>();
				bmController.UnregisterHost(this);

				MarkerColorSet.Dispose();
				AnnotColorSet.Dispose();
			}
			base.Dispose(disposing);
		}

		protected override RootElement CreateRootElement()
		{
			return new MapRootElement();
		}

		#endregion

		#region Events

		public delegate void PlatesLoadedHandler(Plate plate);

		#endregion

		#region Map List Model

		private IMapListModel mapListModel;
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IMapListModel MapListModel
		{
			get { return mapListModel; }
			set
			{
				// Assigning the same model again leaves its handlers attached once.
				if (mapListModel == value)
				{
					return;
				}

				if (mapListModel != null)
				{
					DetachEvents(mapListModel);
				}
				mapListModel = value;
				if (mapListModel != null)
				{
					AttachEvents(mapListModel);
				}
			}
		}

		private bool respondToMapSelection;

		private void AttachEvents(IMapListModel model)
		{
			model.SelectedMapChanged += mapListModel_selectedMapChanged;
			model.MapPinnedChanged += mapListModel_pinnedMapChanged;
		}

		private void DetachEvents(IMapListModel model)
		{
			model.SelectedMapChanged -= mapListModel_selectedMapChanged;
			model.MapPinnedChanged -= mapListModel_pinnedMapChanged;
		}

		#endregion

		#region Line Track Controller

		private const int PLATE_Z_LEVEL = 1;
		private const int UNDERLAY_CONNECTORS = -3;

		/// <summary>
		/// Gets displayed plates collection.
		/// Returned collection can not be changed by the consumer code.
		/// </summary>
		/// <returns>Returns collection of displayed plates.</returns>
		public IEnumerable<Plate> GetDisplayedPlates()
		{
			lock (lockerDisplayedPlates)
				return displayedPlates.Values.ToList();
		}

		private void AttachEvents(PlateController controller)
		{
			if (controller == null)
				return;
			controller.ConnectorsCreated += plateController_ConnectorsCreated;
			controller.RibbonsCreated += plateController_RibbonsCreated;
		}

		private void DetachEvents(PlateController controller)
		{
			if (controller == null)
				return;
			controller.ConnectorsCreated -= plateController_ConnectorsCreated;
			controller.RibbonsCreated -= plateController_RibbonsCreated;
		}

		private void mapListModel_pinnedMapChanged(object sender, MapPinnedEventArgs e)
		{
			// Invalid ids cannot be pinned, so there is nothing to react to.
			if (!e.MapId.IsValid)
				return;

			lock (lockerDisplayedPlates)
			{
				//If the "previously selected" plate is not used for display - "close" (remove) it
				Plate p;
				var plateKey = new PlateKey(e.MapId, null, null);
				// A plate is removed only when it is being unpinned and is not the currently
				// selected map; the selected map stays on screen even when unpinned.
				if (displayedPlates.TryGetValue(plateKey, out p)
					&& e.IsPinned == false
					&& (mapListModel.SelectedMap == null
						|| PlateKey.KeyFromMapItem(mapListModel.SelectedMap).Equals(plateKey) == false))
					RemovePlate(plateKey, true, IsAutoArranged);
			}
		}

		private void mapListModel_selectedMapChanged(object sender, SelectedMapChangedEventArgs e)
		{
			if (!respondToMapSelection)
				return;

			if (e.NewMap == null)
			{
				return;
			}

			// The previous map is closed only when it was not pinned, so selecting another map
			// replaces the plate shown for that map.
			if (e.OldMap != null)
			{
				if (e.NewMap.MapId == e.OldMap.MapId)
					return;

				// this allows the algorithm to "unpin" a map that has been selected.
				if (IsMapPinned(e.OldMap.MapId) == false)
				{
					RemovePlate(PlateKey.KeyFromMapItem(e.OldMap), true, true);
				}
			}

			using (new HourGlass())
			{
				// Sometimes we "click" on which is a way to select a map - but the act of clicking causes
				//	the map to get "unpinned".   So if we "click" on a map then set it to be pinned to force
				//	creation and display of the map.  But if we do this and the map is not created because there
				//	are too many pinned plates already then "unpin" the map.
				//
				if (ShowMap(new ShowMapInfo(e.NewMap)) == false)
					SetMapPinned(e.NewMap.MapId, false);
			}
		}

		private static bool _connectNeighborsOnly;

		public Plate GetDisplayedPlateIfAny(PlateKey plateKey)
		{
			Plate plate = null;

			lock (lockerDisplayedPlates)
			{
				displayedPlates.TryGetValue(plateKey, out plate);
			}

			return plate;
		}

		#region ShowMap
		private void RemoveUnpinnedMaps(bool animation, bool autoArrange)
		{
			foreach (PlateKey plateKey in displayedPlates.Keys.ToList())
			{
				Plate plate = displayedPlates[plateKey];
				if (!IsMapPinned(plate.MapId))
				{
					RemovePlate(plateKey, animation, autoArrange);
				}
			}
		}

		public void ShowExternalMap(NumId mapId, IEnumerable<TrackModel> models,
						string mapSetName, string mapName, IntervalD span)
		{
			ShowExternalMap(new MapItem(mapId, mapName) { MapId = mapId, MapName = mapName, MapSet = new MapSetItem { MapSetId = MANUAL_MAP_SET_ID, DisplayName = mapSetName } },
				models, span);
		}

		public void ShowExternalMap(
			[NotNull] IMapItem mapItem,
			IEnumerable<TrackModel> models,
			IntervalD span,
			IEnumerable<IItemHighlight> itemsToHighlight = null,
			IntervalD zoomRegion = null)
		{
			ShowMapInfo showMapInfo = new ShowMapInfo(mapItem)
			{
				HighlightMapNode = false,
				ZoomRegion = zoomRegion ?? new IntervalD(),
				ExtraTracks = new List<TrackModel>(),
				TracksToUnhide = new List<NumId>(),
				MapExtents = span
			};

			foreach (TrackModel t in models)
			{
				if (t.TrackId != null)
					showMapInfo.TracksToUnhide.Add(t.TrackId.Value);
				showMapInfo.ExtraTracks.Add(t);
			}

			if (itemsToHighlight != null)
				showMapInfo.SelectedItems = itemsToHighlight.ToList();

			ShowMap(showMapInfo);
		}

		private bool ValidateShowMapInfo(ShowMapInfo info)
		{
			if (info.MapItem == null)
			{
				Trace.TraceError("ShowMap: No MapItem");
				return false;
			}

			if (info.MapItem.MapId.IsValid == false && MANUAL_MAP_SET_ID != info.MapItem.MapSetId)
			{
				Trace.TraceError("ShowMap: MapId is invalid");
				return false;
			}
			return true;
		}

		public bool ShowMap(ShowMapInfo info)
		{
			// The suppression count is read here, on the calling thread, before switching to the
			// UI thread, so a SuppressAutoArrange() scope held by the caller still applies once
			// the work runs on the UI thread.
			if (!info.SuppressAutoArrange)
				lock (lockerDisplayedPlates)
					info.SuppressAutoArrange = suppressAutoArrangeCount > 0;

			return this.UIThreadInvoke(() =>
			{
				if (!LicenseUtils.CheckLicenseSession(UserSessionManager))
					return false;

				if (!ValidateShowMapInfo(info))
				{
					NorveRel.Session.SessionLogger.LogError("Could resolve ShowMapInfo, not showing the map", null);
					return false;
				}

				NumId mapId = info.MapItem.MapId;

				info.PerformanceTracker = SessionLogger.BeginTrack("MapStage.ShowMap", mapId);

				Plate existingPlate = GetDisplayedPlateIfAny(PlateKey.KeyFromMapItem(info.MapItem));

				// this map is already being displayed
				if (existingPlate != null)
				{
					MainForm.ActivateMapAlignTab();
					SelectMap(info.MapItem);
					if (existingPlate.IsLoaded)
					{
						PlateController.LandBookmark(this, existingPlate, info);
						CreatePlateConnectors(existingPlate);
					
						// record this map usage
						UserSettingsManager.MapUsed(existingPlate.MapId, existingPlate.MapItem.MapSetId);
					}

					return true;
				}

				// Unpinned plates are removed before the limit is checked, so they do not count
				// toward MAX_PLATE.
				RemoveUnpinnedMaps(true, !info.SuppressAutoArrange);

				if(CountPinnedPlates() >= MAX_PLATE)
				{
					MainForm.ShowMessage(String.Format("No more than {0} maps can be displayed at one time.", MAX_PLATE),
						"Garvanor", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return false;
				}

				MainForm.ActivateMapAlignTab();
				SelectMap(info.MapItem);
				if (Properties.Settings.Default.AutoPinPlates)
					SetMapPinned(mapId, true);
		
				// The plate is inserted and placed right away; its data is loaded afterwards,
				// either from ShowMapInfo or asynchronously by PlateController.
				AddPlateThreaded(info);

				return true;
			});
		}

		public void CancelLoadTrack(Plate plate, Track track)
		{
			PlateController.CancelLoadTrack(plate, track);
		}

		public void LoadTrackAsync(
			Plate plate,
			Track track,
			PlateData previousPlateData = null)
		{
			PlateController.LoadTrackAsync(plate, track, previousPlateData);
		}

		/// <summary>
		/// Selects mapItem in a plate in the current Map tree
		/// </summary>
		/// <param name="map">the map to select</param>
		public void SelectMap(IMapItem map)
		{
			if (MapListModel != null)
			{
				// Turned off while setting the selection so that mapListModel_selectedMapChanged
				// ignores the change this stage caused itself and does not show or remove plates
				// again.
				respondToMapSelection = false;
				MapListModel.SelectedMap = map;
				respondToMapSelection = true;
			}
		}

		public void SetHorizontalViewSelectionMode(bool mode)
		{
			HorizontalViewSelectionMode = mode;
			if (!mode)
			{
				Cursor = Cursors.Default;
			}
		}

		#region Pin / Unpin

		public bool IsMapPinned(NumId mapId)
		{
			// An invalid map id (a plate built from external data) counts as pinned, so
			// RemoveUnpinnedMaps and the pinned-plate count never drop such plates on their own.
			if (!mapId.IsValid)
				return true;

			return MapListModel.IsMapPinned(mapId);
		}

		public void SetMapPinned(NumId mapId, bool isPinned)
		{
			if (!mapId.IsValid)
				return;

			MapListModel.SetMapPinned(mapId, isPinned);
		}

		#endregion

		public bool CanShowMaps(IEnumerable<NumId> mapIds)
		{
			lock (lockerDisplayedPlates)
			{
				// this collection consists of all the distinct map IDs for examination
				HashSet<NumId> mapIdsToCheck = new HashSet<NumId>(displayedPlates.Keys.Select(k => k.MapId).Where(IsMapPinned));
				mapIdsToCheck.AddRange(mapIds);

				// Counts distinct ids: pinned displayed maps plus the requested ones. Requesting
				// an already displayed map does not use up another slot.
				return mapIdsToCheck.Count < MAX_PLATE;
			}
		}

		#endregion

		/// <summary>
		/// Returns position where the new plate should be landed.
		/// </summary>
		/// <returns>Landing position expected by AutoArranger</returns>
		private PointF FindLanding()
		{
			// no plates - return standard "at left" position.
			if (displayedPlates.Count == 0)
				return new PointF(0, PLATE_LANDING_Y);

			// try first to fit the plate without overlap
			for (int levt = 0; levt < 1000; levt += 100)
			{
				// narrow interval by 10px (5px gaps on both sides)
				int levtTmp = levt;
				if (displayedPlates.Values.Any(p => new Interval((int)p.X, (int)(p.X + p.Width)).Touches(levtTmp, levtTmp + PLATE_START_WIDTH - 2 * GAP_BETWEEN_PLATES) == true) == false)
					return new PointF(levt, PLATE_LANDING_Y);
			}

			// no place to fit without overlap => put it at right
			// use widen interval value back to 5px gap
			return new PointF(displayedPlates.Values.Max(p => p.X + p.Width) + GAP_BETWEEN_PLATES, PLATE_LANDING_Y);
		}

		/// <summary>
		/// Returns height to be used in AddPlateThreaded().
		/// </summary>
		/// <returns>Expected default height of a Plate upon startup.</returns>
		public int GetDefaultPlateHeight()
		{
			// Make sure the plate has a reasonable initial height - else it can cause problems
			//	later when the genotype lines are drawn with a very small track height.
			return (int) (Height * 0.9);
		}

		private void AddPlateThreaded(ShowMapInfo info)
		{
			// Get location for the new plate
			PointF landing = FindLanding();

			// An empty LandingPix keeps the computed landing; a NaN coordinate keeps only that
			// axis of the computed landing.
			PointF givenLanding = info.LandingPix;
			if (givenLanding.IsEmpty == false)
			{
				if (!float.IsNaN(givenLanding.X))
					landing.X = givenLanding.X;

				if (!float.IsNaN(givenLanding.Y))
					landing.Y = givenLanding.Y;
			}

			var mapId = info.MapItem.MapId;

			SessionLogger.LogUserEventAsync(new UserEvent(UserEventType.LOAD_MAP, mapId));

			int height = GetDefaultPlateHeight();

			Plate plate;
			lock (lockerDisplayedPlates)
			{
				QualaraDictionary<PlateKey, Plate> dict = displayedPlates;
				PlateKey plateKey = PlateKey.KeyFromMapItem(info.MapItem);
				plate = new Plate(new RectangleF(landing.X, landing.Y, PLATE_START_WIDTH, height), mapId, info.MapType, info.MapItem)
				{
					Name = info.MapItem.MapName ?? "Loading..."
				};
				// The plate is registered before it is added to the root element and before
				// loading starts, so later callers of GetDisplayedPlateIfAny already find it and
				// no duplicate is created.
				dict[plateKey] = plate;

				plate.TracksChanged += OnPlateTracksChanged;
			}

			if (InvokeRequired)
			{
				Invoke(new ThreadStart(() => rootElement.AddChild(plate, PLATE_Z_LEVEL)));
			}
			else
			{
				rootElement.AddChild(plate, PLATE_Z_LEVEL);
			}
			Refresh();

			// if this thread doesn't have a SynchronizationContext - set it to UiSyncronizationContext
			// the plate must have a SynchronizationContext to post events to the Control
			if (SynchronizationContext.Current != Program.UiSynchronizationContext)
			{
				SynchronizationContext.SetSynchronizationContext(Program.UiSynchronizationContext);
			}

			plate.Location = landing; // <- FindLanding() belongs to this thread "knows" that there are already displayedPlates.Count Plates and that they will be auto arranged

			if (!info.SuppressAutoArrange && plate.ZoomRegion.IsEmpty && Properties.Settings.Default.AutoArrangeAddingPlate)
			{
				// Arranging happens now, before loading, because only the location is known at
				// this point; it is skipped when the plate has a zoom region or arranging is
				// suppressed.
				AutoArrange(true); //unlike location all other plate properties are UNknown at this time
			}

			Select();

			// Load plate data

			if (!mapId.IsValid)
			{
				PopulatePreLoadedPlate(plate, info);
				// this adds any connectors
				CreatePlateConnectors(plate);
			}
			else
			{
				PlateController.LoadPlateAsync(this, plate, info);
			}

			// Invalidate is added because sometimes MapStage doesn't get a paint notification until the mouse is hovered over MapStage,
			// e.g. when shrinking the window horizontally.
			// Invalidate() which schedules a paint command fixes this.
			Invalidate();
		}

		/// <summary>
		/// Fills a plate whose data is already present (e.g. imported from an external file).
		/// </summary>
		private void PopulatePreLoadedPlate(Plate plate, [CanBeNull] ShowMapInfo showMapInfo)
		{
			if (showMapInfo == null)
				return;

			plate.CreateMapModel(showMapInfo.MapItem);

			// Extents are only set when there are extra tracks; otherwise the model keeps what
			// CreateMapModel gave it.
			if (showMapInfo.ExtraTracks != null && showMapInfo.ExtraTracks.Count > 0)
			{
				TrackModel firstTrack = showMapInfo.ExtraTracks[0];
				if (showMapInfo.MapExtents != null && showMapInfo.MapExtents.IsValid)
				{
					plate.Model.MinCoord = showMapInfo.MapExtents.Start;
					plate.Model.MaxCoord = showMapInfo.MapExtents.End;
				}
				else if (showMapInfo.MapItem.Start.HasValue && showMapInfo.MapItem.End.HasValue)
				{
					plate.Model.MinCoord = showMapInfo.MapItem.Start.Value;
					plate.Model.MaxCoord = showMapInfo.MapItem.End.Value;
				}
				else if (firstTrack.Intervals.Count > 0)
				{
					// When the map item has no Start/End, this branch uses the first track's
					// intervals widened by 1% on each side, e.g. 100..200 becomes 99..202.
					plate.Model.MinCoord = (float)(firstTrack.Intervals.Min(i => i.Left) * 0.99);
					plate.Model.MaxCoord = (float)(firstTrack.Intervals.Max(i => i.Right) * 1.01);
				}
				else
				{
					// With no extents and no intervals a unit range 0..1 is used, so the model
					// never has an empty coordinate span.
					plate.Model.MinCoord = 0;
					plate.Model.MaxCoord = 1;
				}
			}

			// the plate's tracks are its map model's, as a loaded plate's are
			lock (plate.Model.SyncRoot)
			{
				plate.Model.TrackModels.AddRange(showMapInfo.ExtraTracks ?? new List<TrackModel>());
			}
			plate.CreateTrackPanel();
			plate.AddRulerTrack();
			plate.ReplaceAllTracks(showMapInfo.ExtraTracks);
			plate.ConfigureMapOptions(showMapInfo);
			plate.IsLoaded = true;
			PlateController.BuildTracksThatCameWithData(plate);
		}

		#region Connectors

		private void UpdateHeatMap(Track fromTrack, Track toTrack, IList<ConnectorElement> connectors)
		{
			Plate sourceChromPlate = null;
			Plate annotPlate = null;
			HeatMapTrack heatMapTrack = null;

			var plate1 = fromTrack.Parent as Plate;
			var plate2 = toTrack.Parent as Plate;

			// A heat map is updated only when one side is a HeatMapTrack and the other plate is a
			// genetic or chromosome map; every other pair returns unchanged.
			if (fromTrack is HeatMapTrack && plate2 != null && (plate2.Model.MapType == MapType.Genetic || plate2.Model.MapType == MapType.Physical))
			{
				sourceChromPlate = plate1;
				annotPlate = plate2;
				heatMapTrack = (HeatMapTrack)fromTrack;
			}
			else if (toTrack is HeatMapTrack && plate1 != null && (plate1.Model.MapType == MapType.Genetic || plate1.Model.MapType == MapType.Physical))
			{
				sourceChromPlate = plate2;
				annotPlate = plate1;
				heatMapTrack = (HeatMapTrack)toTrack;
			}

			//heatMap only supports:
			//	1) annotation to chrom or genetic map (which system would call marker plates a form of genetic maps)
			if (sourceChromPlate == null || heatMapTrack == null)
				return;

			if (heatMapTrack.HeatMap != null && heatMapTrack.HeatMapVisible)
			{
				// The visible heat map already belongs to this plate, so it is kept instead of
				// being recalculated.
				if (heatMapTrack.HeatMap.LinkedGenPlate == annotPlate)
					return;
				heatMapTrack.HeatMapVisible = false; // hide existing heat map, as we are creating a heatmap to annotplate
			}
			heatMapTrack.CalculateHeatMap(connectors, annotPlate);
		}
		private void AddConnectorElements(Track track1, Track track2, IList<ConnectorElement> connectors)
		{
			//in the case of heat maps this method will be called by they system for each connector
			//returned in the heatmap track2genotype connector, this means that we need to not re-add
			//duplicate connector sets.

			var plate1 = track1.Parent as Plate;
			var plate2 = track2.Parent as Plate;

			if (plate1 == null || plate2 == null)
				return;

			using (rwLockConnectorSets.AcquireWrite("MapStage.AddConnectorElements"))
			{
				bool connectorSetExists = connectorSets.OfType<LineConnectorSet>().Any(c =>
					c.Track1 == track1 && c.Track2 == track2 || c.Track1 == track2 && c.Track2 == track1);

				if (connectorSetExists)
					return;

				LineConnectorSet set = new LineConnectorSet(plate1, plate2, track1, track2, connectors);
				// Tracks are told about the set before its elements go into the root element at
				// z-level 2, above the ribbons at UNDERLAY_CONNECTORS.
				FillConnectedElements(set);
				set.AddConnectors(rootElement, 2);
				connectorSets.Add(set);
			}

			AttachPlateMoved(plate1, plate2);
			// The align controller gets a copy, so later changes to connectorSets do not reach the
			// list it is working on.
			alignFeatureController.ConnectorSets = connectorSets.ToList();
		}

		private void AttachPlateMoved(Plate plate1, Plate plate2)
		{
			// Removing before adding keeps exactly one PlateMoved handler per plate no matter how
			// many connector sets share it.
			plate1.ElementMoved -= PlateMoved;
			plate1.ElementMoved += PlateMoved;
			plate2.ElementMoved -= PlateMoved;
			plate2.ElementMoved += PlateMoved;
		}

		private void FillConnectedElements(LineConnectorSet cset)
		{
			if (null == cset)
				throw new ArgumentNullException("cset");
			cset.Track1.AddConnectorSet(cset);
			cset.Track2.AddConnectorSet(cset);
		}

		public void SetTrackPanelOrientation(TrackPanelStyle style)
		{
			IList<Plate> localList;
			lock (lockerDisplayedPlates)
				localList = displayedPlates.Values.ToList();

			if (localList.Count > 0)
			{
				foreach (var plateValue in localList)
				{
					plateValue.ChangeTrackPanelOrientation(style);
				}
				Invalidate(true);
			}
		}

		public void SetTrackPlacementLabel(TrackLabelPlacementStyle style)
		{
			IList<Plate> localList;
			lock (lockerDisplayedPlates)
				localList = displayedPlates.Values.ToList();

			if (localList.Count > 0)
			{
				foreach (var plateValue in localList)
				{
					plateValue.ChangeTrackPlacementLabel(style);
				}
				Invalidate(true);
			}
		}

		public void SetTrackInfoLabel(TrackLabelInfoStyle style)
		{
			IList<Plate> localList;
			lock (lockerDisplayedPlates)
				localList = displayedPlates.Values.ToList();

			if (localList.Count > 0)
			{
				foreach (var plateValue in localList)
				{
					plateValue.ChangeTrackInfoLabel(style);
				}
				Invalidate(true);
			}
		}

		private void PlateMoved(Object sender, EventArgs e)
		{
			Invalidate();
		}

		private void RemoveConnectors(Plate plate, Track track, bool refreshShownConnectors = true, bool preserveRibbons = false)
		{
			using (rwLockConnectorSets.AcquireWrite("MapStage.RemoveConnectors"))
			{
				// With a null track every set touching the plate is removed; otherwise only sets
				// using that track are removed.
				RemoveConnectors(cs =>
				{
					if (track == null) // plate mode were the plate1 and plate2 are checked
					{
						if (cs.Plate1 == plate || cs.Plate2 == plate)
							return true;
					}
					else // track based check
					{
						if (cs.Track1 == track || cs.Track2 == track)
							return true;
					}
					return false;
				}, preserveRibbons);
			}

			if (refreshShownConnectors)
				RefreshShownConnectors(false);
		}

		private void RemoveConnectors(Func<ConnectorSet, bool> predicate, bool preserveRibbons = false)
		{
			var platesWithConnectors = new HashSet<Plate>();

			for (int i = 0; i < connectorSets.Count; i++)
			{
				ConnectorSet set = connectorSets[i];
				// Ribbon sets are skipped here when asked, so callers can keep ribbons whose order
				// is calculated once for all plate pairs.
				if (preserveRibbons && set is RibbonConnectorSet)
					continue;

				Plate plate1 = set.Plate1;
				Plate plate2 = set.Plate2;

				if (predicate(set))
				{
					if (Plate.IsGenAnnotPlates(plate1, plate2))
					{
						plate1.RemoveHeatMap();
						plate2.RemoveHeatMap();
					}

					plate1.UnsetConnectedElements(connectorSets[i]);
					plate2.UnsetConnectedElements(connectorSets[i]);
					set.RemoveConnectors(rootElement);
					connectorSets.RemoveAt(i);
					// Steps back after RemoveAt so the element shifted into slot i is checked as
					// well.
					i--;
				}
				else
				{
					platesWithConnectors.Add(plate1);
					platesWithConnectors.Add(plate2);
				}
			}

			// check if some of the plates doesn't have any connectors now
			foreach (Plate plateSoFarWithConnectors in GetDisplayedPlates().Where(p => !platesWithConnectors.Contains(p)))
				plateSoFarWithConnectors.ElementMoved -= PlateMoved; // remove the Lines listener

			alignFeatureController.ConnectorSets = connectorSets.ToList();
		}

		public void RemoveConnectors(Plate fromPlate, Plate toPlate, bool exactMatch = false)
		{
			using (rwLockConnectorSets.AcquireWrite("MapStage.RemoveConnectors"))
			{
				if (!exactMatch)
				{
					//remove all connectors that touch either of these plates
					RemoveConnectors(cs => cs.Plate1 == fromPlate || cs.Plate2 == fromPlate, true); // preserve ribbons as we calc ribbon order once for all plate pairs
					RemoveConnectors(cs => cs.Plate1 == toPlate || cs.Plate2 == toPlate, true);
				}
				else
				{
					RemoveConnectors(connSet => connSet.Plate1 == fromPlate && connSet.Plate2 == toPlate || connSet.Plate2 == fromPlate && connSet.Plate1 == toPlate);
				}
			}

			RefreshShownConnectors(false);
		}

		public void InvalidateConnectors(Plate plate)
		{
			Rectangle toInvalidate = connectorSets
				.Where(s => s.IsVisible && (plate == s.Plate1 || plate == s.Plate2))
				.Aggregate(Rectangle.Empty, (current, s) => Rectangle.Union(current, s.DirtyRectangle));

			if (toInvalidate.IsEmpty == false)
				Invalidate(toInvalidate);
		}

		public void RemovePlate(PlateKey plateKey, bool animation, bool autoArrange)
		{
			// do the autoarrange inside the lockerDisplayedPlates, so it cannot get
			//	further modified while the autoArrange is happening.  AutoArrange can still be
			//	suppressed with SuppressAutoArrange()
			Plate plate;
			// Removal, connector cleanup and arranging happen under one lock, so the plate set
			// cannot change in between.
			lock (lockerDisplayedPlates)
			{
				if (displayedPlates.TryGetValue(plateKey, out plate))
				{
					displayedPlates.Remove(plateKey);

					rootElement.RemoveChild(plate);

					plate.TracksChanged -= OnPlateTracksChanged;

					//remove it's connectors
					RemoveConnectors(plate, (Track)null);

					// redraw according the new count of plates in the stage
					if (Properties.Settings.Default.AutoArrangeClosingPlate)
					{
						// The arrange request is honoured only when the setting is on, the caller
						// asked for it and no suppression token is active; if the setting is off
						// the stage is just repainted.
						if(autoArrange && suppressAutoArrangeCount <= 0)
							AutoArrange(animation);
					}
					else
					{
						Invalidate();
					}
				}
			}

			// dispose the plate
			if (plate != null)
			{
				// cancel the task if executing
				PlateController.CancelLoadPlate(this, plate);

				// dispose the plate
				plate.OnPlateClosed();
				plate.Dispose();
			}

			// With the last plate gone the root scale is reset, so the next plate starts unscaled.
			if (displayedPlates.Count == 0)
			{
				rootElement.ResetScale();
			}
		}

		public void RemoveAllPlates()
		{
			lock (lockerDisplayedPlates)
			{
				foreach (Plate plate in displayedPlates.Values.ToList())
				{
					if (plate == null)
					{
						Trace.TraceWarning("A null plate exists in the Plates list");
					}
					else
					{
						// Unpinned before closing so the pin handler does not keep or reopen the
						// map.
						SetMapPinned(plate.MapId, false);
						plate.ClosePlate(false, false);
					}
				}
			}

			Invalidate();
		}

		#endregion Plate management

		#region Marker connector interactions

		public void MapStage_HighlightMarker(object sender, MouseEventArgs e)
		{
			AbstractBaseElement elem = sender as AbstractBaseElement;
			if (elem == null)
				return;

			// so now we just have to check if any line connectors have a marker name
			IEnumerable<LineConnectorSet> lineConnectors = connectorSets.OfType<LineConnectorSet>();

			// for all regular line connectors
			foreach (LineConnectorSet connectorSet in lineConnectors)
			{
				bool shouldInvalidate = false;
				foreach (ConnectorElement connector in connectorSet.Connectors)
				{
					if (connector.StartElement.Name == elem.Name)
					{
						connector.IsHighlighted = true;
						if (!connector.EndElement.IsHighlighted)
						{
							connector.EndElement.Highlight();
							shouldInvalidate = true;
						}
					}
					if (connector.EndElement.Name == elem.Name)
					{
						connector.IsHighlighted = true;
						if (!connector.StartElement.IsHighlighted)
						{
							connector.StartElement.Highlight();
							shouldInvalidate = true;
						}
					}
				}
				if (shouldInvalidate && connectorSet.Container != null)
					connectorSet.Container.Invalidate();
			}
		}

		public void MapStage_UnHighlightMarker(object sender, MouseEventArgs e)
		{
			AbstractBaseElement elem = sender as AbstractBaseElement;
			if (elem == null)
				return;

			// so now we just have to check if any line connectors have a marker name
			IEnumerable<LineConnectorSet> lineConnectors = connectorSets.OfType<LineConnectorSet>();

			// for all regular line connectors
			foreach (LineConnectorSet connectorSet in lineConnectors)
			{
				foreach (ConnectorElement connector in connectorSet.Connectors)
				{
					if (connector.StartElement.Name == elem.Name)
					{
						connector.IsHighlighted = false;
						if (connector.EndElement.IsHighlighted)
						{
							connector.EndElement.UnHighlight();
						}
					}
					if (connector.EndElement.Name == elem.Name)
					{
						connector.IsHighlighted = false;
						if (connector.StartElement.IsHighlighted)
						{
							connector.StartElement.UnHighlight();
						}
					}
				}
			}
			Invalidate();
		}

		#endregion

		#region Ribbon Functions
		private void OnPlateTracksChanged(Plate plate, Track track)
		{
			if (track.IsVisible)
			{
				CreatePlateConnectors(plate);
			}
			else
			{
				RemoveConnectors(plate, track);
			}
		}

		public void ReloadRibbons()
		{
			// Warning: The method is called from a different thread(RibbonAligner/RibbonZoomAligner)
			IList<Plate> localPlates;
			lock (lockerDisplayedPlates)
				localPlates = displayedPlates.Values.ToList();

			//do all current connections.
			for (int ixPlate1 = 0; ixPlate1 < localPlates.Count; ixPlate1++)
			{
				Plate plate1 = localPlates[ixPlate1];
				// Each unordered pair is visited once: 4 plates give 6 ribbon requests.
				for (int ixPlate2 = ixPlate1 + 1; ixPlate2 < localPlates.Count; ixPlate2++)
				{
					Plate plate2 = localPlates[ixPlate2];
					CreateRibbonConnectors(plate1, plate2);
				}
			}
		}

		/// <summary>
		/// Create connectors between specified plate and other plates. Use only for existing Plate(added to MapStage)
		/// CreatePlateConnectors() is not responsible for a Plate which is added but not yet fully loaded 
		/// </summary>
		/// <param name="plate">Plate which is added to MapStage and should have connectors with other loaded Plates</param>
		private void CreatePlateConnectors(Plate plate)
		{
			// The displayed plates are copied inside the lock, because a plate may be removed
			// (e.g. when its track gets turned off) while the connectors are being created.
			List<Plate> localPlates;
			lock (lockerDisplayedPlates)
			{
				localPlates = displayedPlates.Values.ToList();
			}

			// One plate or none has nothing to connect to.
			if (localPlates.Count <= 1)
				return;

			foreach (Plate localPlate in localPlates.Where(p => p != plate))
			{
				CreateRibbonConnectors(localPlate, plate);
				CreateLineConnectors(localPlate, plate);
			}
		}

		private static bool CanCreateConnectors(Plate plate1, Plate plate2)
		{
			// Connectors need two different maps that both have a model and a ruler track, i.e.
			// plates that have finished loading.
			if (plate1 == null || plate2 == null || plate1.MapId == plate2.MapId || plate1.Model == null || plate2.Model == null || plate1.RulerTrack == null || plate2.RulerTrack == null)
				return false;
			return true;
		}

		public void CreateLineConnectors(Plate plate1, Plate plate2)
		{
			if (!CanCreateConnectors(plate1, plate2))
				return;

			PlateController.ConnectPlatesAsync(this, plate1, plate2);
		}

		public bool ConnectorsExist(Plate fromPlate, Plate toPlate, Track fromTrack = null, Track toTrack = null)
		{
			using (rwLockConnectorSets.AcquireRead("MapStage.CreateLineConnectors"))
				return connectorSets.OfType<LineConnectorSet>().Any(cs => cs.PlatesMatch(fromPlate, toPlate, fromTrack, toTrack));
		}

		#region Ribbons

		private void CreateRibbonConnectors(Plate plate1, Plate plate2)
		{
			if (!CanCreateConnectors(plate1, plate2))
				return;

			using (rwLockConnectorSets.AcquireRead("MapStage.CreateRibbonConnectors"))
			{
				// they alreay have ribbons
				if (connectorSets.OfType<RibbonConnectorSet>().Any(cs => cs.PlatesMatch(plate1, plate2)))
					return;
			}

			PlateController.LoadRibbonsAsync(plate1, plate2);
		}

		private void plateController_ConnectorsCreated(object sender, ConnectorsCreatedEventArgs e)
		{
			// handle heat map
			UpdateHeatMap(e.FromTrack, e.ToTrack, e.Connectors);

			// add line connector elements
			AddConnectorElements(e.FromTrack, e.ToTrack, e.Connectors);

			RefreshShownConnectors(true);
		}

		private void plateController_RibbonsCreated(object sender, RibbonsCreatedEventArgs e)
		{
			using (rwLockConnectorSets.AcquireWrite("MapStage.AddConnectorElements"))
			{
				//bail out if connector set already exists
				if (connectorSets.OfType<RibbonConnectorSet>().Any(s => s.Track1 == e.FromTrack && s.Track2 == e.ToTrack || s.Track2 == e.FromTrack && s.Track1 == e.ToTrack))
					return;

				// Add connectors
				RibbonConnectorSet ribbonConnectorSet = new RibbonConnectorSet(e.FromPlate, e.ToPlate, e.FromTrack, e.ToTrack, e.Ribbons);
				// Ribbons go to a negative z-level so they are drawn beneath plates and line
				// connectors.
				ribbonConnectorSet.AddConnectors(rootElement, UNDERLAY_CONNECTORS);
				connectorSets.Add(ribbonConnectorSet);
			}

			AttachPlateMoved(e.FromPlate, e.ToPlate);
			RefreshShownConnectors(true);
			alignFeatureController.ConnectorSets = connectorSets.ToList();
		}

		#endregion

		#endregion

		#region MapStage functions

		public void SetStatusText(string text)
		{
			MainForm.SetStatusText(text);
		}

		private void MapStage_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			// GenericMouseUp() is not getting called with double-clicks
			//	so quick-marker (click on label only) genotype lines get confused.
			//	So we use this event to clear the state.

			AbstractBaseElement.ChildHitArgs args = new AbstractBaseElement.ChildHitArgs(AbstractBaseElement.HitTypes.DoubleClick);
			if (rootElement.IsChildHit(e.Location, args))
			{
				args.HitChild.RaiseDoubleClick(sender, e);
			}
		}

		private void MapStage_MouseDown(object sender, MouseEventArgs e)
		{
			CloseBlastDistributionForm();
		}

		/// <summary>
		/// Closes and disposes the blast result histogram form
		/// </summary>
		private void CloseBlastDistributionForm()
		{
			if (blastDistributionForm != null)
			{
				blastDistributionForm.Close();
				blastDistributionForm.Dispose();
				blastDistributionForm = null;
			}
		}

		/// <summary>
		/// Shows the blast distribution form in the map stage
		/// </summary>
		public void ShowBlastDistribution(BlastResult blastResult, Interval visibleReg, bool isInverted, int x)
		{
			CloseBlastDistributionForm();
			blastDistributionForm = new BlastDistributionForm(blastResult, visibleReg, isInverted);
			blastDistributionForm.ClientSize = new Size(blastDistributionForm.ClientSize.Width, Height);
			blastDistributionForm.Location = PointToScreen(new Point(x, -SystemInformation.CaptionHeight - SystemInformation.Border3DSize.Height - SystemInformation.FrameBorderSize.Height));
			blastDistributionForm.Show(this);
		}

		public void RaiseTimerEvents(TimerEventArgs e)
		{
			if (TimerEvents != null)
			{
				// Marks whether the mouse moved since the previous tick; lastTickPosition is only
				// updated when someone listens.
				if (lastTickPosition == e.MouseLocation)
				{
					e.MousePositionChanged = false;
				}
				else
				{
					e.MousePositionChanged = true;
				}

				TimerEvents(this, e);

				lastTickPosition = e.MouseLocation;
			}
		}

		public void BeginTrackResize(Point mouseLocation, ResizableTrack track)
		{
			PreviousMouseLocation = mouseLocation;
			TrackBeingResized = track;
		}

		public void EndTrackResize()
		{
			PreviousMouseLocation = Point.Empty;
			TrackBeingResized = null;
		}

		// catch a track-resize which is started outside a track, but may enter the track.
		//	such as the extra proportion for the heat map, which is a tiny region starting just above
		//	the track which it's attached to
		private void ResizingGenericTrack(object sender, MouseEventArgs args)
		{
			if (TrackBeingResized != null)
			{
				// Resizing a track turns off the auto-arranged state so later arranging does not
				// undo the user's sizing.
				if (TrackBeingResized.Parent is Plate plate)
				{
					plate.ResizingGenericTrack(this, args);
					IsAutoArranged = false;
				}

				PreviousMouseLocation = args.Location;
			}
		}

		/// <summary>
		/// Defines previous plate state to identify need for neighbours re-evaluation.
		/// </summary>
		private string _plateOrder;

		/// <summary>
		/// Do more conservative ribbon alignment - connect ribbons between two neighbour plates.
		/// </summary>
		public void ChooseNeighborConnectors(bool force = false)
		{
			lock (lockerDisplayedPlates)
			{
				// Check if plate order isn't changed.
				StringBuilder sbPlateOrder = new StringBuilder();
				List<Plate> plates = displayedPlates.Values.OrderBy(p => p.X).ToList();
				foreach (Plate plate in plates)
				{
					sbPlateOrder.Append($"{plate.MapId}.{plate.X}.{plate.Y}");
				}

				if (!force && sbPlateOrder.ToString().Equals(_plateOrder))
				{
					return;
				}

				using (rwLockConnectorSets.AcquireWrite("MapStage.ChooseNeighborConnectors"))
				{
					// hide all connectors
					connectorSets.ForEach(cs => cs.SetVisibilityForAll(false));

					var plateConnectors = new List<ConnectorSet>();
					// for every top
					for (int ixTopPlate = 0; ixTopPlate < plates.Count - 1; ixTopPlate++)
					{
						Plate topPlate = plates[ixTopPlate];
						var topPlateInterval = GetScreenInterval(topPlate);
						// for every lower plate
						for (int ixLowerPlate = ixTopPlate + 1; ixLowerPlate < plates.Count; ixLowerPlate++)
						{
							Plate lowerPlate = plates[ixLowerPlate];
							Interval lowerPlateInterval = GetScreenInterval(lowerPlate);
							bool betweenConnectionExists = false;
							//< ixTopPlate, ixLowerPlate > plates pair creates a pair of neighbours only if there is no another plate between them
							for (int ixPlatePlacedBetween = ixLowerPlate - 1; ixPlatePlacedBetween > ixTopPlate; ixPlatePlacedBetween--)
							{
								Interval placedBetweenPlateInterval = GetScreenInterval(plates[ixPlatePlacedBetween]);
								if (placedBetweenPlateInterval.Touches(topPlateInterval))
								{
									betweenConnectionExists = true;
									break;
								}
							}

							// pair topPlate and lowerPlate are status of: not have ribbonConnector between them
							if (!betweenConnectionExists)
							{
								// find existing connector sets which join those plates

								plateConnectors.Clear();
								plateConnectors.AddRange(GetConnectorSetForPair(topPlate, lowerPlate));
								var hasRibbons = false;
								foreach (ConnectorSet conn in plateConnectors)
								{
									conn.SetVisibilityForAll(true);
									if (conn is LineConnectorSet)
										UpdateHeatMap(conn.Track1, conn.Track2, ((LineConnectorSet)conn).Connectors);
									else if (conn is RibbonConnectorSet)
										hasRibbons = true;
								}

								// Every set of a neighbour pair learns whether that pair also has
								// ribbons.
								foreach (ConnectorSet conn in plateConnectors)
									conn.HasRibbons = hasRibbons;
							}
						}
					}


					// Save the list of plates.
					// The list of plates doesn't change until the plate order is changed.
					_plateOrder = sbPlateOrder.ToString();
				}
			}

			// this method doesn't call refresh shown connectors because the flow likely contains
			// a call to invalidate
			Invalidate();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static Interval GetScreenInterval(Plate plate)
		{
			Rectangle plateLocation = plate.ScreenRect;
			return new Interval(plateLocation.Top, plateLocation.Bottom);
		}

		public IEnumerable<Plate> FindNeighbourPlates(Plate p)
		{
			IList<Plate> orderedPlates;
			lock (lockerDisplayedPlates)
				orderedPlates = displayedPlates.Values.OrderBy(p2 => p2.X).ToList();

			// The plate is ordered by X; at most two neighbours are returned, and none if it is
			// not displayed.
			int idx = orderedPlates.IndexOf(p);
			if (idx == -1)
				yield break;

			if (idx > 0)
				yield return orderedPlates[idx - 1];
			if (idx < orderedPlates.Count - 1)
				yield return orderedPlates[idx + 1];
		}

		public void RevealAllConnectors()
		{
			using (rwLockConnectorSets.AcquireRead("MapStage.RevealAllConnectors"))
			{
				// reshow the hidden connectors
				connectorSets.ForEach(cs => cs.SetVisibilityForAll(true));

				// Clearing the key forces the next ChooseNeighborConnectors call to recompute.
				_plateOrder = "";
			}

			// this method doesn't call refresh shown connectors because the flow likely contains
			// a call to invalidate
			Invalidate();
		}

		public bool ConnectNeighborsOnly
		{
			get { return _connectNeighborsOnly; }
			set
			{
				_connectNeighborsOnly = value;
				this.UIThread(() => RefreshShownConnectors(false));
			}
		}

		public void RefreshShownConnectors(bool force)
		{
			//force refresh of neigbours
			_plateOrder = "";

			if (_connectNeighborsOnly)
				ChooseNeighborConnectors(force);
			else
				RevealAllConnectors();
		}

		public void HandOver(DraggableElement newElementInHand, System.Drawing.Point p)
		{
			System.Drawing.Rectangle bounds = newElementInHand.ScreenRect;

			// Remembers where inside the element the mouse grabbed it, so dragging keeps that
			// offset.
			newElementInHand.clickOffset = new System.Drawing.PointF(p.X - bounds.X, p.Y - bounds.Y);
			inHand = newElementInHand;
		}

		private void MapStage_DragEnter(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.Copy;
		}

		private void MapStage_DragDrop(object sender, DragEventArgs e)
		{
			string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);

			if (fileNames == null || !fileNames.Any()) return;

			foreach (string file in fileNames)
			{
				// did they drag a folder?  If so, go through it and open all files in that folder
				if ((File.GetAttributes(file) & FileAttributes.Directory) == FileAttributes.Directory)
				{
					foreach (string subfileName in Directory.GetFiles(file))
					{
						ExternalFileManager.Open(subfileName, true);
					}
				}
				else
				{
					ExternalFileManager.Open(file, true);
				}
			}
		}

		public void MapStage_KeyDown(object sender, KeyEventArgs e)
		{
			// Space shows all genotype labels while held; KeyUp turns them off again.
			if (e.KeyCode == Keys.Space)
			{
				GenotypeLabelElement.ShowAllGenotypes = true;
				Invalidate();
			}
		}

		private void MapStage_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Space)
			{
				GenotypeLabelElement.ShowAllGenotypes = false;
				Invalidate();
			}
		}

		public void AddGenotypeLabel(BaseElement label)
		{
			rootElement.AddChild(label, 3);
		}

		private Point lastTickPosition;

		#endregion
		#endregion

		#region AutoArranging
		/// <summary>
		/// Arrange the plates
		/// </summary>
		public void AutoArrange(bool animation)
		{
			var plateTransforms = new Dictionary<Plate, PlateTransform>();

			int levx = 0;

			//Arrange the plates left and right to each other such that no overlap occurs

			IOrderedEnumerable<Plate> orderedPlates;
			// Only the enumerable is built inside the lock; it is ordered by X and enumerated
			// later, both during the animation and in the final pass.
			lock (lockerDisplayedPlates)
				orderedPlates = displayedPlates.Values.OrderBy(plate => plate.X);

			if (animation)
			{
				bool needsAnimation = false;

				// calculate transformations
				foreach (Plate plate in orderedPlates)
				{
					// transformation needed to get all plates back into the same size
					plateTransforms[plate] = new PlateTransform
					{
						Multiplier = Math.Exp(Math.Log(plate.ScaleY) / 5), // 5 - number of animation steps
						IncrX = (int)(levx - plate.X) / 5, // 5 - divisor coresponds with same constant in PlateTransform.Multiplier above
						IncrY = (int)(PLATE_LANDING_Y - plate.Y) / 5, // 5 - divisor coresponds with same constant in PlateTransform.Multiplier above
						IncrH = (int)(plate.Height * plate.ScaleY - plate.Height) / 5, // 5 - divisor coresponds with same constant in PlateTransform.Multiplier above
					};

					// levx is where this plate should end up: the sum of the widths of the plates
					// to its left plus a 5 px gap after each.
					levx += (int)plate.Width + GAP_BETWEEN_PLATES;

					// this transformation changes something
					if (!plateTransforms[plate].NoChanges())
						needsAnimation = true;
				}

				PlateTransform rootTransform = new PlateTransform
				{
					Multiplier = Math.Exp(Math.Log(rootElement.ScaleY) / 5), // 5 - number of animation steps
					IncrX = (int)rootElement.X / 5, //same divisor as above.
					IncrY = (int)rootElement.Y / 5//same divisor as above
				};

				if (needsAnimation || !rootTransform.NoChanges())
				{
					InAnimation = true;
					// animate - perform transformation in steps
					for (int i = 0; i < 5; i++) // 5 - number of animation steps
					{
						foreach (var item in plateTransforms)
						{
							Plate plate = item.Key;
							// Shrinks the rendered height (ScaleY * Height) by IncrH this step,
							// expressed as a factor on ScaleY, so after 5 steps the plate is
							// roughly back at its unscaled height.
							float newMultiplier = plate.ScaleY * plate.Height - item.Value.IncrH;
							newMultiplier = newMultiplier / (plate.ScaleY * plate.Height);

							plate.ScaleY *= newMultiplier;
							plate.X += item.Value.IncrX;
							plate.Y += item.Value.IncrY;
						}

						rootElement.X -= rootTransform.IncrX;
						rootElement.Y -= rootTransform.IncrY;
						rootElement.ScaleY /= (float)rootTransform.Multiplier;

						Refresh();
						// Each of the 5 steps pauses MAX_PLATE milliseconds (10), so changing
						// MAX_PLATE also changes the animation pace.
						Thread.Sleep(MAX_PLATE);
					}
					InAnimation = false;
				}
			}

			// Final pass sets exact values regardless of animation, removing the rounding left by
			// the integer per-step increments.
			rootElement.ScaleY = 1;
			rootElement.X = rootElement.Y = 0;

			// after creating transformations or doing animations - allign them just right
			levx = 0;
			foreach (Plate plate in orderedPlates)
			{
				plate.ScaleY = 1;
				plate.Y = PLATE_LANDING_Y;// pixels to start of plate first track
				plate.X = levx;

				levx += (int)plate.Width + GAP_BETWEEN_PLATES;
			}

			IsAutoArranged = true;
			Refresh();
		}

		// we want to call AutoArrange, but don't want to do it until the current state
		//	has finished drawing - so this is a non-animated one just for this purpose.
		public void AutoArrangeIfNeeded()
		{
			lock (lockerDisplayedPlates)
			{
				if (suppressAutoArrangeCount > 0)
					return;
			}

			if (IsAutoArranged)
			{
				if (!InvokeRequired)
				{
					AutoArrange(false);
				}
				else
				{
					BeginInvoke(new ThreadStart(() => AutoArrange(false)));
				}
			}
		}

		/// <summary>
		/// Moves the plates right of the given plate as far as its width now asks, so it covers none;
		/// each keeps its zoom and its height on the stage.
		/// </summary>
		public void MovePlatesOutOfTheWay(Plate plate)
		{
			IList<Plate> platesRight;
			lock (lockerDisplayedPlates)
				platesRight = displayedPlates.Values.Where(p => p != plate && p.X >= plate.X).OrderBy(p => p.X).ToList();

			float levx = plate.X + plate.Width + GAP_BETWEEN_PLATES;
			foreach (Plate next in platesRight)
			{
				next.X = Math.Max(next.X, levx);
				levx = next.X + next.Width + GAP_BETWEEN_PLATES;
			}
			Invalidate();
		}

		/// <summary>
		/// Per-step changes applied to a plate while animating the arrangement.
		/// </summary>
		private class PlateTransform
		{
			private const double EPSILON = 1e-9;

			public double Multiplier;
			public int IncrX;
			public int IncrY;
			public int IncrH;

			public bool NoChanges()
			{
				return Math.Abs(Multiplier - 1) < EPSILON && IncrX == 0 && IncrY == 0 && IncrH == 0;
			}
		}

		#endregion

		#region AutoAlign

		private readonly AlignConnectedFeaturesController alignFeatureController;

		public void AlignConnectedFeatures(AbstractBaseElement targetElement)
		{
			// retrieve elements to align with
			var alignElements = GetConnectedElements(targetElement);
			if (alignElements == null) return;
			// Elements are passed nearest first by horizontal distance from the target.
			alignElements = alignElements
				.OrderBy(e => Math.Abs(e.ScreenRect.X - targetElement.ScreenRect.X))
				.ToList();

			// delegate work to alignmentController
			alignFeatureController.AlignConnectedFeatures(targetElement, alignElements);
		}

		public bool HasConnectedFeatures(AbstractBaseElement targetElement)
		{
			// retrieve elements to align with
			var track = targetElement?.Parent as Track;
			if (track == null) return false;

			// Matches connector ends within 1 px of the element's top; annotations use their whole
			// height down to 1 px below the bottom.
			var limitTop = targetElement.PrecisionScreenRect.Top - 1;
			var limitBottom = targetElement.PrecisionScreenRect.Top + 1;
			if (targetElement is AnnotElement)
				limitBottom = targetElement.PrecisionScreenRect.Bottom + 1;

			using (rwLockConnectorSets.AcquireRead("MapStage.GetConnectedElements"))
				foreach (var conns in connectorSets)
				{
					// we only need to check connectors connected to the respective track
					if (conns.Track1 != track && conns.Track2 != track) continue;

					foreach (var connector in conns.Elements)
					{
						var connc = connector as ConnectorElement;
						// Which end of the connector belongs to the clicked track depends on
						// whether that track is Track1 or Track2 of the set.
						var start = (conns.Track1 == track) ? connc?.StartElement : connc?.EndElement;
						if (start == null) continue;

						// check if element is clicked, and if so - return element at the opposite side
						var height = start.PrecisionScreenRect.Y;
						if (limitTop <= height && height <= limitBottom)
							return true;
					}
				}
			return false;
		}

		/// <summary>
		/// Retrieve all elements connted via connectorSets to the target element.
		/// Elements are recieved via the connectors at the same position as the target element.
		/// 
		/// One element for each connected plate is returned.
		/// </summary>
		/// <param name="targetElement">the clicked element</param>
		/// <returns>connected elements</returns>
		private List<AbstractBaseElement> GetConnectedElements(AbstractBaseElement targetElement)
		{
			var track = targetElement?.Parent as Track;
			if (!(track?.Parent is Plate)) return null;

			// retrieve connected elements
			var limitTop = targetElement.PrecisionScreenRect.Top - 1;
			var limitBottom = targetElement.PrecisionScreenRect.Top + 1;
			if (targetElement is AnnotElement)
				limitBottom = targetElement.PrecisionScreenRect.Bottom + 1;

			var candidates = new List<AbstractBaseElement>();
		
			using (rwLockConnectorSets.AcquireRead("MapStage.GetConnectedElements"))
				foreach (var conns in connectorSets)
				{
					// we only need to check connectors connected to the respective track
					if (conns.Track1 != track && conns.Track2 != track) continue;

					var clickedElements = new List<ConnectorElement>();
					foreach (var connector in conns.Elements)
					{
						var connc = connector as ConnectorElement;
						var start = (conns.Track1 == track) ? connc?.StartElement : connc?.EndElement;
						if (start == null) continue;

						// check if element is clicked, and if so - return element at the opposite side
						var height = start.PrecisionScreenRect.Y;
						if (limitTop <= height && height <= limitBottom)
							clickedElements.Add(connc);
					}

					// handle highlights
					if (clickedElements.Any(c => c.IsHighlighted)) // if highlighted connetors here
						clickedElements.RemoveAll(c => !c.IsHighlighted); // remove all non-highlighted

					candidates.AddRange((conns.Track1 == track) ? clickedElements.Select(c => c.EndElement) : clickedElements.Select(c => c.StartElement));
				}


			// pick only closest elements for each plate
			var ret = new List<AbstractBaseElement>();
			var targetY = targetElement.PrecisionScreenRect.Y;

			foreach (var plate in GetDisplayedPlates())
			{
				if (plate?.RulerTrack == null) continue;

				// pick the closest element of all from this plate
				var minElement = candidates
					.Where(c => c.Parent?.Parent == plate)
					.ArgMin(e => Math.Abs(e.PrecisionScreenRect.Y - targetY));

				if (minElement != null)
					ret.Add(minElement);
			}

			return ret;
		}

		#endregion Align

		#region Connector Set Retrieval
		public IEnumerable<ConnectorSet> GetConnectorSetForPair(Plate plate1, Plate plate2)
		{
			return connectorSets.Where(connectorSet => connectorSet.PlatesMatch(plate1, plate2, null, null));
		}

		public IEnumerable<ConnectorSet> GetConnectorSetsForPlate(Plate plate)
		{
			return connectorSets.Where(s => s.Plate1 == plate || s.Plate2 == plate).ToList();
		}
		#endregion

		#region Count Plates
		public int CountPinnedPlates()
		{
			lock (lockerDisplayedPlates)
			{
				return displayedPlates.Count<KeyValuePair<PlateKey, Plate>>(kvp => IsMapPinned(kvp.Key.MapId));
			}
		}

		#endregion

		#region Zoom To Genotype Features

		private void ZoomPlateToAlignElements(AbstractBaseElement sourceElement, AbstractBaseElement targetElement)
		{
			// extract objects
			var plate = sourceElement?.Parent?.Parent as Plate;
			var ruler = plate?.RulerTrack;
			var targettPlate = targetElement?.Parent?.Parent as Plate;
			var targetRuler = targettPlate?.RulerTrack;
			if (ruler == null || targetRuler == null) return;

			// calculate target position
			var targetPosition = targetRuler.FromLocalToScreenYd(targetElement.Y);
			// The target plate's scale is converted into this plate's model units so both show the
			// same coordinate span per pixel.
			double targetMultiplier = targettPlate.ScaleY * targetRuler.FromModelSizeToLocalSize(1) / ruler.FromModelSizeToLocalSize(1);

			// start aligning
			plate.MoveToPosition(sourceElement.Y, targetPosition, targetMultiplier);
		}

		#endregion

		private void MapStage_MouseLeave(object sender, EventArgs e)
		{
			//invalidate hovering effect
			rootElement.RaiseMouseLeaves(sender, e);
			if(childOver!=null)
				childOver.RaiseMouseLeaves(childOver, e);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.SuspendLayout();
			// 
			// MapStage
			// 
			this.AllowDrop = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.Name = "MapStage";
			this.Size = new System.Drawing.Size(795, 629);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.MapStage_DragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.MapStage_DragEnter);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MapStage_KeyDown);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MapStage_KeyUp);
			this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.MapStage_MouseDoubleClick);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MapStage_MouseDown);
			this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.MapStage_MouseClick);
			this.MouseLeave += new System.EventHandler(this.MapStage_MouseLeave);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ResizingGenericTrack);
			this.ResumeLayout(false);
		}

		#endregion

		#region IMapStage Members

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TorleNex.GraphicsDX.ColorSetGdi MarkerColorSet { get; private set; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public AnnotColorSetGdi AnnotColorSet { get; private set; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsDraft
		{
			// True while the mouse is down or an arrange animation runs.
			get { return IsMouseDown || InAnimation; }
		}
		#endregion

		#region ICrsContextMenuHost Members

		public IEnumerable<TorleNex.Menu.ICrsMenuGroup> GetGroups() => Common.Menu.GarvanorContextMenu.DEFAULT_GROUPS;

		public IEnumerable<TorleNex.Menu.ICrsMenuItem> GetMenuItems(Point mouseScreenPoint) => plateUnderMouse?.CrsContextMenu.GetDefaultMenuItems();

		/// <summary>
		/// A right click opens the menu of the plate under the mouse, with the items of the track
		/// under it.
		/// </summary>
		private void MapStage_MouseClick(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right)
				return;
			plateUnderMouse = GetDisplayedPlates().FirstOrDefault(p => p.ScreenRect.Contains(e.Location));
			trackUnderMouse = plateUnderMouse?.GetTracks().FirstOrDefault(t => t.IsVisible && t.ScreenRect.Contains(e.Location));
			plateUnderMouse?.CrsContextMenu.ShowContextMenu(trackUnderMouse, this, e.X, e.Y);
		}

		#endregion

		#region IBookmarkHost Members

		public const string BOOKMARK_CATEGORY = "mapstage";

		public Rectangle VisibleScreenRect => rootElement.VisibleScreenRect;

		public string BookmarkCategory => BOOKMARK_CATEGORY;

		private const string BookmarksWarning_NoPlates = "Cannot create an empty bookmark";
		private const string BookmarksWarning_LocalPlatesNotSuitable = "Data imported from external file will not be added to the bookmark";
		private const string BookmarksWarning_LocalTracksNotSuitable = "Tracks loaded from external files cannot be bookmarked";

		public string BookmarkTitle => "Main Bookmarks";

        public bool CanCreateBookmark => true;

        public ISynchronizeInvoke ParentHostControl => null;

		/// <summary>
		/// Plates with an invalid map id hold imported data that cannot be reloaded from a
		/// bookmark.
		/// </summary>
		private bool IsExternalDataPlate(Garvanor.Elements.Plate plate)
		{
			// i.e. cannot restore
			return plate.MapId.IsValid == false;
		}

		private Image GetBookmarkThumbnail()
		{
			Bitmap thumbnail = null;
			Rectangle plateArea = Rectangle.Empty;
			var externalPlates = new List<Plate>();
			bool canBookmark = false;
			foreach (Garvanor.Elements.Plate plate in GetDisplayedPlates())
			{
				if (IsExternalDataPlate(plate))
				{
					// Imported plates are hidden so they do not appear in the snapshot; they are
					// made visible again below.
					plate.IsVisible = false;
					externalPlates.Add(plate);
				}
				else
				{
					plateArea = plateArea.SafeUnion(plate.ScreenRect);
					canBookmark = true;
				}
			}

			if (canBookmark)
			{
				// The crop is the union of the bookmarkable plates plus a 20 px margin, limited to
				// the control bounds.
				plateArea.Inflate(20, 20);
				plateArea.Intersect(Bounds);

				if (plateArea.Width > 0 && plateArea.Height > 0)
				{
					thumbnail = new Bitmap(Bounds.Width, Bounds.Height);
					DrawToBitmap(thumbnail, Bounds);

					if (!Equals(plateArea, Bounds))
					{
						var cropped = new Bitmap(plateArea.Width, plateArea.Height);
						using (Graphics g = Graphics.FromImage(cropped))
							g.DrawImage(thumbnail, -plateArea.Left, -plateArea.Top);

						thumbnail.Dispose();
						thumbnail = cropped;
					}
				}
			}

			// restore external plates that we made invisible above
			if (externalPlates.Any())
			{
				foreach (var p in externalPlates)
					p.IsVisible = true;
			}

			if (thumbnail == null)
			{
				// Without any bookmarkable plate a plain 128x128 image in the background colour is
				// used.
				thumbnail = new Bitmap(128, 128);
				using (Graphics g = Graphics.FromImage(thumbnail))
					g.FillRectangle(rootElement.BackBrush, 0, 0, thumbnail.Width, thumbnail.Height);
			}

			return thumbnail;
		}

		#region Bookmark Helpers

		private MapStageBookmarkState CreateBookmarkedState(out IList<string> mapNames, out bool externalPlatesWereSkipped, out bool unsupportedTracksWereSkipped)
		{
			mapNames = new List<string>();

			externalPlatesWereSkipped = false;
			unsupportedTracksWereSkipped = false;
			Rectangle visibleScreenRect = rootElement.VisibleScreenRect;

			var plateStates = new List<PlateBookmarkState>();
			foreach (Garvanor.Elements.Plate plate in GetDisplayedPlates())
			{
				if (IsExternalDataPlate(plate))
				{
					externalPlatesWereSkipped = true;
					continue;
				}

				mapNames.Add(plate.MapSetName + "/ " + plate.MapItem.MapName);

				var tracks = new List<TrackKey>();
				var tracksProps = new List<TrackProperties>();
				foreach (Track track in plate.GetTracks())
				{
					// Hidden tracks are not bookmarked; unsupported ones are skipped and reported
					// through the out flag.
					if (!track.IsVisible || track == plate.RulerTrack) continue;
		
					if (!TrackProperties.IsTrackSupported(track))
					{
						unsupportedTracksWereSkipped = true;
						continue;
					}

					tracks.Add(new TrackKey(track.Model.TrackId ?? NumId.INVALID_ID, track.Model.Name));

					var prop = new TrackProperties(track.Model.TrackType);
					prop.CollectTrackProperties(track);
					tracksProps.Add(prop);
				}

				Rectangle plateRect = plate.ScreenRect;
				// Position and size are stored as fractions of the visible stage, e.g. a plate 200
				// px wide on a 1000 px stage is saved as 0.2; the position is the plate's place on
				// the stage (its screen place less the stage's, dragged aside or not).
				var location = new Point2DF(
					(plateRect.X - visibleScreenRect.X) / (float)visibleScreenRect.Width,
					(plateRect.Y - visibleScreenRect.Y) / (float)visibleScreenRect.Height);
				var size = new Point2DF(
					plateRect.Width / (float)visibleScreenRect.Width,
					plateRect.Height / (float)visibleScreenRect.Height);

				IntervalD visibleRange = plate.GetCurrentZoomInterval();

				var plateState = new PlateBookmarkState
				{
					MapId = plate.MapId,
					TrackList = tracks,
					TrackPropertiesList = tracksProps,
					ScaleY = plate.ScaleY,
					StageRelativeLocation = location,
					StageRelativeSize = size,
					VisibleRange = new Interval<float>((float) visibleRange.Start, (float) visibleRange.End),
					IsInverted = plate.IsInverted
				};

				plateStates.Add(plateState);
			}
	
			return new MapStageBookmarkState
			{
				PlateStates = plateStates
			};
		}

		private void ApplyBookmarkedState(MapStageBookmarkState msBkState)
		{
			// step 1 ... move stage to the bookmarked position
			if (msBkState.StageLocation != null)
			{
				rootElement.Location = (PointF) msBkState.StageLocation;
				Invalidate();
			}

			PlateController.RestoreBookmark(this, msBkState);
		}

		#endregion

		public CreateBookmarkResult CreateBookmark()
		{
			MapStageBookmarkState msBkState = CreateBookmarkedState(out var mapNames, out var externalPlatesWereSkipped, out var unsupportedTracksWereSkipped);

			var warnings = new List<IErrorMessage>();

			bool hasPlates = msBkState.PlateStates != null && msBkState.PlateStates.Count > 0;

			// Skipping imported plates is only a warning when other plates remain; with none it is
			// an error.
			if (externalPlatesWereSkipped)
				warnings.Add(new SimpleErrorMessage(BookmarksWarning_LocalPlatesNotSuitable, null,
					hasPlates ? ErrorSeverity.Warning : ErrorSeverity.Error));
			else if (!hasPlates)
				warnings.Add(new SimpleErrorMessage(BookmarksWarning_NoPlates, null, ErrorSeverity.Error));

			if (hasPlates && unsupportedTracksWereSkipped)
				warnings.Add(new SimpleErrorMessage(BookmarksWarning_LocalTracksNotSuitable, null, ErrorSeverity.Warning));

			var bk = new Bookmark
			{
				Category = BookmarkCategory,
				Label = string.Empty,
				Description = QualaraUtil.JoinString(mapNames, "\r\n"),
				Image = GetBookmarkThumbnail(),
				BookmarkState = msBkState
			};

			return new CreateBookmarkResult(bk, warnings);
		}

		public bool RestoreBookmark(IBookmark bookmark)
        {
            var msBkState = bookmark.BookmarkState as MapStageBookmarkState;
			if (msBkState == null)
				return false;

			// Applied on the UI thread; true only means the state had the right type, not that
			// restoring finished.
			this.UIThread(() => ApplyBookmarkedState(msBkState));
            return true;
		}

		/// <summary>
		/// Let only tracks on the list be visible
		/// </summary>
		/// <param name="plate"></param>
		/// <param name="trackList"></param>
		internal void ShowOnlyGivenTracksOnPlate(Plate plate, IList<NumId> trackList)
		{
			ITrackPanelController tpController = plate.TrackPanelController;
			foreach (Track track in plate.TrackList)
			{
				if (track.IsVisible == false)
					continue;

				// a track without a TrackId (a BLAST run track the bookmark brought back) is not on the list, and stays
				bool isAmongTracks = track.Model.TrackId == null || trackList.Contains(track.Model.TrackId.Value);
				
				if (isAmongTracks == false && tpController != null)
				{
					tpController.SetTrackVisible(track.Name, false);
				}
			}

			foreach (NumId id in trackList)
			{
				if (tpController != null)
				{
					tpController.SetTrackVisible(id, true);
				}
			}

			plate.Invalidate();
		}

		#endregion
	}
}
