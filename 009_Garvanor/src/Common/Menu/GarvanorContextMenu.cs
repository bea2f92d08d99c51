/*
 * Builds the context-menu items for a map's track panel: default map items, per-track items (hide,
 * properties, export, MultiMap, align, synteny), a display-mode dropdown, and QTL name and filter
 * items. The map model, track panel controller and parent control are held only through weak
 * references, so each handler resolves them again when it runs and does nothing, or falls back to
 * the main form as owner, once they are collected. Most item lists are lazy iterators, so their
 * checks run when the caller enumerates them, not when the method is called. BuildContextMenu lets
 * the base class assemble the strip, then applies feature configuration and hides the MultiMap
 * item when MultiMap is off. The constants supply group names, labels and the feature keys that
 * items are looked up by.
 */
using Qualara.Blast;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.MultiMap;
using TorleNex.Menu;
using LandaNor.EngineLib;
using JetBrains.Annotations;
using Garvanor.Blast;
using Garvanor.Controls.MultiMap;
using MultiMapUtils = Garvanor.Controls.MultiMap.MultiMapUtils;
using Garvanor.Elements;
using Garvanor.Elements.TrackPanels;
using Garvanor.Export;
using Garvanor.Forms;
using Garvanor.Forms.Export;
using Garvanor.Forms.ShowHideTracks;
using Garvanor.Forms.Synteny;
using Garvanor.IoC;
using Garvanor.Tracks;
using Garvanor.UserSettings;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ToolStrip = System.Windows.Forms.ToolStrip;
using TrackType = NorveRel.CommonModels.Maps.TrackType;

namespace Garvanor.Common.Menu
{
    public class GarvanorContextMenu : QualaraContextMenuController
    {
        /// <summary>
        /// These three are weak references, so the menu does not keep the map, controller or host
        /// control alive, and every use goes through GetTargetOrNull.
        /// </summary>
        private readonly WeakReference<MapModel> mapModel;
        private readonly WeakReference<ITrackPanelController> trackPanelController;
        private readonly WeakReference<Control> parentControl;

        /// <summary>
        /// Stays null until it is assigned or until BuildMultiMapMenuItem fills it from Hades on
        /// first need.
        /// </summary>
        [CanBeNull]
        public MultiMapStore MultiMapStore { get; set; }

        /// <summary>
        /// Can only be set from outside; it is passed to ShowHideTracksForm and, negated, to the
        /// display-mode setting.
        /// </summary>
        public bool IsInHorizontalView { private get; set; }

        public GarvanorContextMenu(Control parentControl, ICrsContextMenuHost host, ITrackPanelController trackPanelController, MapModel mapModel)
            : base(host)
        {
            this.parentControl = new WeakReference<Control>(parentControl);
            this.trackPanelController = new WeakReference<ITrackPanelController>(trackPanelController);
            this.mapModel = new WeakReference<MapModel>(mapModel);
            this.IsInHorizontalView = false;
        }

        /// <summary>
        /// Returns the shared static array itself, not a copy.
        /// </summary>
        public IEnumerable<ICrsMenuGroup> GetDefaultGroups()
        {
            return DEFAULT_GROUPS;
        }

        public IEnumerable<ICrsMenuItem> GetDefaultMenuItems()
        {
            // The last argument is each item's order number within its group.
            yield return new QualaraMenuItem(SHOW_HIDE_TRACKS, TRACKS_MENU_GROUP, DisplayShowHideTracksForm, 4);
            yield return new QualaraMenuItem("Map Properties...", PROPERTIES_MENU_GROUP, DisplayMapPropertiesForm, 0);
        }

        /// <summary>
        /// The early exits shape the result: with no live controller nothing is yielded; with no
        /// track model only the Hide item is yielded; with no map model the Hide item and, for a
        /// track with an id, Track Properties are yielded.
        /// </summary>
        public IEnumerable<ICrsMenuItem> GetTrackMenuItems(
            [CanBeNull] TrackModel trackModelArg,
            [CanBeNull] string trackNameArg,
            [CanBeNull] IntervalD visibleRegionArg,
            [CanBeNull] IntervalD selectedRegionArg,
            [CanBeNull] object elementUnderMouseArg,
            [CanBeNull] double? mouseModelPosition)
        {
            // The selection wins only if the mouse is inside it. With a selection of [100, 200], a
            // click at 150 exports 100–200, and a click at 250 exports the visible region instead.
            bool isMenuOpenedWithinSelectedRegion = selectedRegionArg != null && mouseModelPosition != null && selectedRegionArg.Contains(mouseModelPosition.Value);
            TrackModel trackModel = trackModelArg;
            string trackName = trackNameArg;
            object elementUnderMouse = elementUnderMouseArg;

            ITrackPanelController tpc = trackPanelController.GetTargetOrNull();
            if (tpc == null)
            {
                yield break;
            }

            // The menu's own map model is preferred, and the track's own map model is used only
            // when the weak reference is empty.
            MapModel trackMapModel = mapModel.GetTargetOrNull() ?? trackModel?.MapModel;

            string displayName = string.IsNullOrEmpty(trackName) ? trackModel?.Name : trackName;
            // The label uses the display name, but the click hides by the raw trackName, which may
            // be null or empty.
            QualaraMenuItem hideTrackMenuItem = new QualaraMenuItem($"{HIDE_TRACK} ({displayName})", TRACKS_MENU_GROUP, (s, e) => tpc.SetTrackVisible(trackName, false), 99);
            yield return hideTrackMenuItem;

            // Every item below needs a track model, so without one the menu stops after Hide.
            if (trackModel is null)
            {
                yield break;
            }

            if (trackModel.TrackId != null)
            {
                yield return new QualaraMenuItem("Track Properties...", PROPERTIES_MENU_GROUP, (s, e) =>
                {
                    using (MapPropertiesForm form = new MapPropertiesForm(trackMapModel, trackModel.TrackId))
                    {
                        form.ShowDialog(parentControl.GetTargetOrNull() ?? MainForm.MainFormInstance);
                    }
                }, 1);
            }

            if (trackMapModel == null)
            {
                yield break;
            }

            // A BLAST run track qualifies through its HSPs alone; any other track needs an
            // exportable type and a valid id, and a null id counts as not exportable.
            bool canExportTrack = trackModel is BlastRunTrackModel { ExportableHsps: not null } || (ExportUtils.CanExportTrackType(trackModel.TrackType) && (trackModel.TrackId?.IsValid ?? false));
            if (canExportTrack)
            {
                // This region can be null when no visible region was passed, and ExportTrack then
                // exports the whole map.
                IntervalD exportRegion = isMenuOpenedWithinSelectedRegion ? selectedRegionArg : visibleRegionArg;
                // With no selection the modifier is empty, so the label becomes "Export track
                // ...".
                string selectedModifier = isMenuOpenedWithinSelectedRegion ?
                    "(selected " + ModelUtils.GetLocationText(exportRegion.Start, exportRegion.End, Maps.ToString(trackMapModel.DistanceUnitType)) + ")" :
                    string.Empty;

                yield return new QualaraMenuItem($"Export track {selectedModifier}...", EXPORT_FEATURE, EXPORT_MENU_GROUP, Properties.Resources.export_icon, (s, e) => ExportTrack(trackModel, trackName, exportRegion), 5);
            }

            if (elementUnderMouse is ITrackFeature feature)
            {
                if (canExportTrack)
                {
                    // The region export uses the feature's Left and Right edges as the interval.
                    yield return new QualaraMenuItem($"Export {feature.Label} Region ...", EXPORT_OLD_FEATURE_NAME, EXPORT_MENU_GROUP, Properties.Resources.export_icon,
                        (s, e) => ExportTrack(trackModel, trackName, new IntervalD(feature.Span.Left, feature.Span.Right)), 3)
                    {
                        // Zero-width features, with a span under 1e-10 in either direction, get a
                        // disabled item.
                        Enabled = Math.Abs(feature.Span.Start - feature.Span.End) > 0.0000000001
                    };
                }

                // Over a feature, the MultiMap view centres on the feature's span; elsewhere it
                // uses the selected region.
                var viewRelatedLinesMenuItem = BuildMultiMapMenuItem(trackModel, $"Show MultiMap view around {feature.Label} Region...", feature.Span);
                if (viewRelatedLinesMenuItem is not null)
                {
                    yield return viewRelatedLinesMenuItem;
                }
            }
            else
            {
                var viewRelatedLinesMenuItem = BuildMultiMapMenuItem(trackModel, "Show MultiMap view...", selectedRegionArg);
                if (viewRelatedLinesMenuItem is not null)
                {
                    yield return viewRelatedLinesMenuItem;
                }
            }

            if (elementUnderMouse is AbstractBaseElement { } element)
            {
                // With no MapStage, the click does nothing and the item is disabled.
                yield return new QualaraMenuItem("Align connected features", MULTI_MAP_MENU_GROUP, (s, e) => MainForm.MapStage?.AlignConnectedFeatures(element), 10)
                {
                    Enabled = MainForm.MapStage?.HasConnectedFeatures(element) ?? false
                };
            }

            // The feature check defaults to enabled; the item is then shown but disabled unless
            // the track has a valid id and a type in ALL_MULTI_MAP_TRACKS.
            if (Hades.IsFeatureEnabled(FIND_SYNTENY_NEW_FEATURE, true) && trackModelArg is not null)
            {
                QualaraMenuItem item = new QualaraMenuItem("Find Synteny (New)...", FIND_SYNTENY_NEW_FEATURE, FIND_SYNTENY_GROUP, (s, e) =>
                {
                    Hades.Get<SyntenyFormExLauncher>().Show(trackModelArg.TrackInfo, trackModelArg.MapModel?.MapItem, MainForm.MapStage, parentControl.GetTargetOrNull() ?? MainForm.MainFormInstance);
                }, 11);
                if (trackModelArg.TrackId?.IsValid != true || !MultiMapUtils.ALL_MULTI_MAP_TRACKS.Contains(trackModelArg.TrackType))
                {
                    item.Enabled = false;
                }

                yield return item;
            }
        }

        /// <summary>
        /// Returns null unless the track is a marker track and MultiMap is enabled. It needs a
        /// non-empty name and a map set; an unloaded track gets a "(loading)" prefix and is
        /// disabled.
        /// </summary>
        [CanBeNull]
        private QualaraMenuItem BuildMultiMapMenuItem([NotNull] TrackModel trackModel, [NotNull] string label, [NotNull] IntervalD span)
        {
            if (trackModel.TrackType == TrackType.MARKER_TRACK || Maps.IsMarkerTrack(trackModel.TrackType))
            {
                if (Hades.IsMultiMapEnabled())
                {
                    // A null name gives a lifted comparison that is false, so the item is
                    // disabled.
                    var enabled = trackModel.Name?.Length > 0 && trackModel.MapModel?.MapItem?.MapSet is not null;
                    if (enabled && !trackModel.IsLoaded)
                    {
                        label = $"(loading) {label}";
                        enabled = false;
                    }
                    
                    var item = new QualaraMenuItem(label, SHOW_RELATED_VARIETY_LINES, MULTI_MAP_MENU_GROUP, (s, e) => ShowRelatedVarieryLines(trackModel, span), 5)
                    {
                        Enabled = enabled
                    };

                    if (enabled)
                    {
                        // An item that passed the checks is still set disabled here; its
                        // appearance is then left to LoadCustomAppearanceHandler, which returns a
                        // CustomItemAppearance only when the loaded config can display this
                        // organism and track, and null otherwise.
                        item.Enabled = false;

                        if (MultiMapStore == null)
                        {
                            // The resolved store is cached on the property, so later menus reuse
                            // it.
                            MultiMapStore = Hades.Get<MultiMapStore>();
                        }

                        if (MultiMapStore is not null)
                        {
                            // This runs only when enabled, which already proved MapItem.MapSet
                            // non-null; the struct's constructor relies on that. It snapshots the
                            // store, organism and track name for the handler.
                            var args = new MultiMapMenuItemArgs(this, trackModel);
                            item.LoadCustomAppearanceHandler = () =>
                            {
                                var config = args.MultiMapStore?.LoadMultiMapConfig();
                                return config?.CanDisplay(args.OrganismName, args.TrackName) == true ?
                                    new CustomItemAppearance(null, true) :
                                    null;
                            };
                        }
                    }

                    return item;
                } 
            }
            return null;
        }

        private void ShowRelatedVarieryLines(TrackModel trackModel, IntervalD region)
        {
            MainForm.ActivateMultiMapTab();
            // Basepairs are the default distance unit when the track has no map.
            var distanceUnit = trackModel?.MapModel?.DistanceUnitType ?? Maps.DistanceUnitTypes.BP_DU;

            // Use old style compatibility tricks when no map is loaded / to get bogus zero-size map model
            double minCoord = 0;
            // Without a map, a minimum of 0 and a length of 1 describe a zero-based, one-unit
            // placeholder map. trackModel itself must be non-null, since it is dereferenced
            // directly below.
            double length = 1;
            MapModel mapModel = trackModel.MapModel;
            if (mapModel != null)
            {
                minCoord = mapModel.MinCoord;
                length = mapModel.Length;
                // A basepair map starting at 1 is shifted to start at 0; for example, MinCoord 1
                // with Length 5000 becomes MinCoord 0, and the length is unchanged. The tolerance
                // is 1e-6.
                if (distanceUnit == Maps.DistanceUnitTypes.BP_DU && Math.Abs(minCoord - 1.0) < 0.000001)
                {
                    minCoord -= 1;
                }
            }

            var selectLinesFormLauncher = Hades.Get<SelectLinesFormLauncher>();

            // Missing ids fall back to NumId.INVALID_ID, and missing names stay null.
            selectLinesFormLauncher.ShowRelatedLines(new VarietyLine
            {
                LineId = trackModel.TrackId ?? NumId.INVALID_ID,
                MapSetName = trackModel.MapModel?.MapItem?.MapSetName,
                MapSetId = trackModel.MapModel?.MapSetId ?? NumId.INVALID_ID,
                MapId = trackModel.MapModel?.MapId,
                MapName = trackModel.MapModel?.MapItem?.MapName,
                TrackName = trackModel.Name,
                DistanceUnit = distanceUnit,
                Length = length,
                MinCoord = minCoord,
                OrganismName = trackModel.MapModel?.MapItem?.MapSet?.OrganismName,
                TrackType = trackModel.TrackType
            }, region, customPrompt: null);
        }

        public IEnumerable<ICrsMenuItem> GetQtlMenuItems(QtlTrackModel qtlTrackModel, IShowHideQtl qtlStage)
        {
            // With no QTL stage, the filter item is omitted and only the name toggle is offered.
            return GetQtlMenuItems(qtlTrackModel, qtlStage == null ? null : new Action(() => FilterQtl(qtlTrackModel, qtlStage)));
        }

        public IEnumerable<ICrsMenuItem> GetQtlMenuItems(QtlTrackModel qtlTrackModel, Interval seqRange)
        {
            // A null or invalid sequence range likewise drops the filter item.
            return GetQtlMenuItems(qtlTrackModel, seqRange == null || !seqRange.IsValid ? null : new Action(() => FilterQtl(qtlTrackModel, seqRange)));
        }

        /// <summary>
        /// AUTO is always the first child, at order 0, and the allowed modes follow numbered from
        /// 1; an AUTO in allowedDisplayModes is added a second time.
        /// </summary>
        public IEnumerable<ICrsMenuItem> CreateDisplayModeDropdownMenu(TrackModel trackModel, IEnumerable<DisplayMode> allowedDisplayModes, int orderNo = -1)
        {
            QualaraMenuItem displayModeItem = new QualaraMenuItem("Display mode", "DisplayMode", null, orderNo);
            List<ICrsMenuItem> childItems = new List<ICrsMenuItem>();

            childItems.Add(CreateDisplayModeMenuItem(DisplayMode.AUTO, trackModel, 0));
            int no = 1;
            foreach (DisplayMode displayMode in allowedDisplayModes)
            {
                childItems.Add(CreateDisplayModeMenuItem(displayMode, trackModel, no));
                no++;
            }

            displayModeItem.ChildItems = childItems;
            displayModeItem.IsDropdownMenu = true;
            yield return displayModeItem;
        }

        private QualaraMenuItem CreateDisplayModeMenuItem(DisplayMode displayMode, TrackModel trackModel, int orderNo)
        {
            // The handler sets the track's display mode and, when the track has a map item, stores
            // it under that map item and track name, passing the negation of IsInHorizontalView.
            void ClickHandler(object s, EventArgs e)
            {
                if (trackModel != null)
                {
                    trackModel.DisplayMode = displayMode;
                    // kept for its map and view, as a shown map's tracks take it (PlateController.PopulatePlate)
                    if (trackModel.MapModel?.MapItem != null)
                        Hades.Get<UserSettingsManager>().SetDisplayMode(trackModel.MapModel.MapItem, trackModel.Name, displayMode, !IsInHorizontalView);
                }
            }

            QualaraMenuItem menuItem = new QualaraMenuItem(DisplayModeUtils.GetLabel(displayMode), null, ClickHandler, orderNo)
            {
                CheckState = trackModel?.DisplayMode == displayMode ? CheckState.Checked : CheckState.Unchecked,
            };
            return menuItem;
        }

        private IEnumerable<ICrsMenuItem> GetQtlMenuItems(QtlTrackModel qtlTrackModel, Action filterQtls)
        {
            if (qtlTrackModel == null)
            {
                yield break;
            }

            // The label follows the static QtlElement.ShowName, and both labels share the same
            // toggle handler.
            if (!QtlElement.ShowName)
            {
                yield return new QualaraMenuItem(SHOW_QTL_NAMES, TRACKS_MENU_GROUP, ToggleQtlNames, 1);
            }
            else
            {
                yield return new QualaraMenuItem(HIDE_QTL_NAMES, TRACKS_MENU_GROUP, ToggleQtlNames, 1);
            }

            if (filterQtls != null)
            {
                yield return new QualaraMenuItem(FILTER_QTL, TRACKS_MENU_GROUP, (s, e) => filterQtls(), 2);
            }
        }

        private void DisplayShowHideTracksForm(object sender, EventArgs e)
        {
            var model = mapModel.GetTargetOrNull();
            // A collected map model leaves mapItem null, so nothing is shown.
            var mapItem = model?.MapItem;

            // The form needs both a live map item and a live controller; otherwise the click does
            // nothing.
            ITrackPanelController tpc = trackPanelController.GetTargetOrNull();
            if (mapItem != null && tpc != null)
            {
                using (ShowHideTracksForm form = new ShowHideTracksForm(model.MapSetId, $"{mapItem.MapSetName}, {mapItem.MapName}", tpc.GetGroupInfoList(mapItem.MapId), model.MapId,
                    mapItem.MapSetAccession, mapItem.MapAccession ?? mapItem.MapName, IsInHorizontalView, tpc))
                {
                    form.ShowDialog(parentControl.GetTargetOrNull());
                }
            }
        }

        private void DisplayMapPropertiesForm(object sender, EventArgs e)
        {
            using (MapPropertiesForm form = new MapPropertiesForm(mapModel.GetTargetOrNull()))
            {
                form.ShowDialog(parentControl.GetTargetOrNull());
            }
        }

        private void ToggleQtlNames(object s, EventArgs e)
        {
            // ShowName is static, so the toggle affects every QTL element; only this parent
            // control is invalidated to repaint.
            QtlElement.ShowName = !QtlElement.ShowName;
            parentControl.GetTargetOrNull()?.Invalidate();
        }

        private void FilterQtl(QtlTrackModel trackModel, IShowHideQtl qtlStage)
        {
            if (trackModel == null)
            {
                return;
            }

            // A track without a map item passes a null map set to the filter form.
            MapSetItem mapSetItem = null;
            if (trackModel.MapModel?.MapItem != null)
            {
                mapSetItem = trackModel.MapModel.MapItem.MapSet;
            }
            // The stage-based filter passes a null region, and the range-based filter below passes
            // a null stage.
            using (QtlFilterForm form = new QtlFilterForm(trackModel, qtlStage, null, mapSetItem))
            {
                form.ShowDialog(parentControl.GetTargetOrNull());
            }
        }

        private void FilterQtl(QtlTrackModel trackModel, Interval seqRange)
        {
            if (trackModel == null || seqRange == null || !seqRange.IsValid)
            {
                return;
            }
            MapSetItem mapSetItem = null;
            if (trackModel.MapModel?.MapItem != null)
            {
                mapSetItem = trackModel.MapModel.MapItem.MapSet;
            }
            // The integer range is converted to an IntervalD for the form.
            using (QtlFilterForm form = new QtlFilterForm(trackModel, null, seqRange.ToIntervalD(), mapSetItem))
            {
                form.ShowDialog(parentControl.GetTargetOrNull());
            }
        }

        public void ExportTrack(TrackModel trackModel, string trackName, IntervalD exportRegion, Control customParent = null)
        {
            // Once the map model is collected, nothing is exported, BLAST tracks included.
            MapModel model = mapModel.GetTargetOrNull();
            if (model == null)
            {
                return;
            }
            // Without an explicit region, the whole map is exported, in the map's own coordinates
            // as a selected region is (a base-location map is already 0-based once loaded).
            IntervalD region = exportRegion ?? new IntervalD(model.MinCoord, model.MaxCoord);

            var exportFormLauncher = Hades.Get<ExportFormLauncher>();

            // BLAST runs with exportable HSPs export those HSPs and ignore the region, track name
            // and customParent.
            if (trackModel is BlastRunTrackModel { ExportableHsps: { } } blastRunTrackModel)
            {
                exportFormLauncher.Show(blastRunTrackModel.Run, blastRunTrackModel.ExportableHsps);
            }
            else
            {
                exportFormLauncher.Show(model, trackName, region, customParent);
            }
        }

        public override ContextMenuStrip BuildContextMenu(ICrsContextMenuProvider clickedObject, Point mouseScreenPoint)
        {
            // The base class builds the strip, and it can be null, in which case it is returned
            // unchanged.
            var ctxMenu = base.BuildContextMenu(clickedObject, mouseScreenPoint);

            if (ctxMenu is not null)
            {
                // Feature configuration is applied against the parent control first and then
                // against the main form.
                Hades.ConfigureFeatures(ctxMenu, parentControl.GetTargetOrNull());

                Hades.ConfigureFeatures(ctxMenu, MainForm.MainFormInstance);

                // The strip is looked up by the item key, and the string indexer yields null when
                // no MultiMap item was added.
                ToolStripItem smv = ctxMenu.Items[SHOW_RELATED_VARIETY_LINES];
                if (smv is not null)
                {
                    smv.Visible = Hades.IsMultiMapEnabled();
                }
            }
            return ctxMenu;
        }

        /// <summary>
        /// These group names are referenced by the items above; DEFAULT_GROUPS gives their order
        /// numbers.
        /// </summary>
        public const string TRACKS_MENU_GROUP = "Tracks";
        public const string EXPORT_MENU_GROUP = "Export";
        public const string MULTI_MAP_MENU_GROUP = "Structural Variations";
        public const string PROPERTIES_MENU_GROUP = "Properties";
        public const string SNP_MENU_GROUP = "SNPs";
        public const string FIND_SYNTENY_GROUP = "Find Synteny";
        public const string RIBBONS_MENU_GROUP = "Ribbon Connectors";

        /// <summary>
        /// The group with a null name sits at order 1, between Tracks and Export.
        /// </summary>
        public static readonly ICrsMenuGroup[] DEFAULT_GROUPS = new ICrsMenuGroup[]
        {
            new QualaraMenuGroup(TRACKS_MENU_GROUP, 0),
            new QualaraMenuGroup(null, 1),
            new QualaraMenuGroup(EXPORT_MENU_GROUP, 2),
            new QualaraMenuGroup(MULTI_MAP_MENU_GROUP, 3),
            new QualaraMenuGroup(PROPERTIES_MENU_GROUP, 4)
        };

        public const string HIDE_TRACK = "Hide this Track";
        public const string SHOW_HIDE_TRACKS = "Show/Hide Tracks...";
        public const string FILTER_QTL = "Filter QTLs...";
        public const string SHOW_QTL_NAMES = "Show QTL names";
        public const string HIDE_QTL_NAMES = "Hide QTL names";
        public const string CLEAR_SELECTED_ELEMENTS = "Clear Selected Elements";
        public const string CLEAR_SELECTION = "Clear Region Selection";
        public const string INVERT_PLATE = "Invert Plate";
        public const string CLOSE_PLATE = "Close Plate";
        public const string PINDOWN_PLATE = "Pin Plate Down";
        public const string CREATE_NEW_TRACK = "Create new track...";
        public const string EXPORT_TRACK_DISPLAY_NAME = "Export track...";
        public const string EXPORT_TRACK_OLD_DISPLAY_NAME = "Export track (Old)...";
        /// <summary>
        /// These strings are item keys or feature names passed to QualaraMenuItem and Hades, not
        /// labels; SHOW_RELATED_VARIETY_LINES is also the key that BuildContextMenu finds.
        /// </summary>
        public const string EXPORT_FEATURE_NAME = "exportTrackNew";
        public const string EXPORT_OLD_FEATURE_NAME = "exportTrackOld";
        public const string GENERATE_SNP_ASSAYS_FEATURE = "generateSNPAssaysMenuItem";
        public const string SHOW_RELATED_VARIETY_LINES = "showRelatedVarietyLines";
        public const string EXPORT_FEATURE = "exportTrack";
        public const string FIND_SYNTENY_FEATURE = "menuFindSynteny";
        public const string FIND_SYNTENY_NEW_FEATURE = "menuFindSyntenyNew";

        /// <summary>
        /// The struct holds the values the appearance handler reads when it later runs, so the
        /// handler does not keep the track model itself.
        /// </summary>
        private struct MultiMapMenuItemArgs
        {
            public readonly MultiMapStore MultiMapStore;
            public readonly string OrganismName;
            public readonly string TrackName;

            public MultiMapMenuItemArgs(GarvanorContextMenu parent, TrackModel trackModel)
            {
                MultiMapStore = parent.MultiMapStore;
                OrganismName = trackModel.MapModel.MapItem.MapSet.OrganismName;
                TrackName = trackModel.Name;
            }
        }
    }
}
