/*
 * Shows every map location of one marker in a grid, with the mapping qualifiers of the selected
 * location in a table below it, and opens selected locations on the map stage or in a multi-map
 * view. Callers pass the map stage, marker id and name to Initialize, then pass the loaded details
 * to DisplayMarkerLocations, which fills the grid and preselects a location. The Load handler sets
 * up the grid's fields and docked columns and restores their saved state, which is saved again
 * when the parent form closes. Selection changes use the shared details field to refresh the
 * qualifier table and to enable or disable the buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using NorveRel.CommonModels;
using NorveRel.Highlight;
using NorveRel.MultiMap;
using NorveRel.Qualifier;
using TorleNex.Grid;
using DevExpress.XtraEditors;
using Garvanor.Controls.MultiMap;
using Garvanor.IoC;
using VarietyLine = NorveRel.MultiMap.VarietyLine;

namespace Garvanor.Controls
{
    public partial class MarkerDetailsLocationControl : XtraUserControl
    {
        /// <summary>
        /// Last details passed to DisplayMarkerLocations; while it is null,
        /// ShowSelectedMappingQualifiers does nothing.
        /// </summary>
        private MarkerLocationDetails details;
        /// <summary>
        /// Loading overlay placed over the grid; DisplayMarkerLocations hides it once data arrives.
        /// </summary>
        private readonly TransparentSpinnerOverlay spinnerLocations;
        /// <summary>
        /// Column definitions for the grid, handed to it in the Load handler and then tracked by
        /// the session saver.
        /// </summary>
        public readonly FieldList Fields;
        public const int BASIC_FIELDS_COUNT = 5;

        /// <summary>
        /// When null, Initialize hides the Display Map button and grid_SelectionChanged returns at
        /// once, so neither button is updated from the selection.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private IMapStage MapStage { get; set; }

        /// <summary>
        /// Identifies the marker to highlight, both on a single map and in the multi-map view.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private NumId MarkerId { get; set; }

        /// <summary>
        /// Only used to build the multi-map window title.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal string MarkerDisplayName { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SelectedGridItemChangedEventHandler SelectionEventHandler { get; set; }

        /// <summary>
        /// InitializeComponent has to run first, because the spinner overlay is created on the grid
        /// that it builds.
        /// </summary>
        public MarkerDetailsLocationControl()
        {
            InitializeComponent();
            // Each entry pairs a MarkerLocation property name with a column caption and value
            // type; the Load handler sets MarkerLocation as the grid's item type.
            Fields = new FieldList
                         {
                             new FieldInfo("Organism", "Map Organism", typeof(string), true),

                             new FieldInfo("MapSetName", "Map Set", typeof(string), true),
                             new FieldInfo("MapName", "Map", typeof(string), true),
                             new FieldInfo("TrackName", "Track", typeof(string), false),

                             new FieldInfo("Position", "Map Position", typeof(string), true),

                             new FieldInfo("AccessionNo", "Accession No.", typeof(int?), false),

                             new FieldInfo("MappingType", "Mapping Type", typeof(string), false),
                             new FieldInfo("TrackType", "Track Type", typeof(string), false),
                             new FieldInfo("Analysis", "Analysis", typeof(string), false),

                             new FieldInfo("PctIdentity", "% Identity", typeof(double?), true),
                             new FieldInfo("PctCoverage", "% Coverage", typeof(double?), true),
                             new FieldInfo("AlignmentLength", "Alignment Length", typeof(double?), false),

                             new FieldInfo("Description", "Description", typeof(string), false),
                             new FieldInfo("PValue", "P-Value", typeof(double?), false),
                             new FieldInfo("Log10PValue", "log(P-Value)", typeof(double?), false),
                             new FieldInfo("IsBestString", "Best Match?", typeof(string), false),
                             new FieldInfo("LodScore", "LOD Score", typeof(double?), false),
                             new FieldInfo("LodCode", "LOD Code", typeof(string), false),
                             new FieldInfo("DateCreated", "Date Created", typeof(DateTime?), false),
                             new FieldInfo("DateModified", "Date Modified", typeof(DateTime?), false),
                             new FieldInfo("Score", "Mapping Score", typeof(double?), false)
                         };

            spinnerLocations = GuiUtils.CreateSpinnerOverlay(grid);
        }

        /// <summary>
        /// A null stage disables map display for the life of this control, because the Display Map
        /// button is hidden and is never shown again.
        /// </summary>
        public void Initialize(IMapStage ms, NumId markerId, string markerDisplayName)
        {
            MapStage = ms;
            MarkerId = markerId;
            MarkerDisplayName = markerDisplayName;
            if (MapStage == null)
            {
                this.buttonDisplay.Visible = false;
            }
        }

        /// <summary>
        /// Hiding also removes the small spinner image that the designer puts on the multi-map
        /// button, and showing does not put it back.
        /// </summary>
        public void ShowSpinners(bool show)
        {
            spinnerLocations.Visible = show;
            tableMappingQualifier.SpinnerVisible = show;
            if (!show) buttonMultiMap.Image = null;
        }

        /// <summary>
        /// When details or its location list is null or empty, the grid keeps its previous items
        /// and selection, but the spinners are still hidden. Otherwise the grid is refilled and the
        /// first location whose MappingId equals mappingId is selected; if none match, no selection
        /// is set here.
        /// </summary>
        public void DisplayMarkerLocations(MarkerLocationDetails markerLocationDetails, NumId mappingId)
        {
            details = markerLocationDetails;

            IList<MarkerLocation> entryLocations;
            if (details != null && details.Info != null && details.Info.MarkerLocations.Count > 0)
            {
                grid.Items = new MarkerLocationBindingList(details.Info.MarkerLocations);
                grid.AutoFitColumns();

                var firstMatchingLocation = details.Info.MarkerLocations.FirstOrDefault(loc => loc.MappingId == mappingId);
                if (firstMatchingLocation != null)
                {
                    grid.SelectedItems = new[] { firstMatchingLocation };
                }
            }

            spinnerLocations.Visible = false;

            // The qualifiers follow whatever the grid reports as selected, so the first selected
            // row decides which mapping is shown.
            entryLocations = GetSelectedLocations();
            if (entryLocations.Count > 0)
            {
                ShowSelectedMappingQualifiers(entryLocations[0].MappingId);
            }
            tableMappingQualifier.SpinnerVisible = false;
        }

        /// <summary>
        /// Each non-null selected row gets its own DisplayMap call, so selecting three rows opens
        /// three maps.
        /// </summary>
        private void buttonDisplay_Click(object sender, EventArgs e)
        {
            var entryLocations = grid.GetSelectedItems<MarkerLocation>();
            if (entryLocations == null) return;
            foreach (var row in entryLocations.Where(row => row != null))
            {
                DisplayMap(row);
            }
        }

        /// <summary>
        /// The map is pinned before it is shown. The marker is highlighted over StartPos to EndPos;
        /// when EndPos is null the interval shrinks to a point, e.g. StartPos 12.5 gives [12.5,
        /// 12.5].
        /// </summary>
        private void DisplayMap(MarkerLocation ml)
        {
            if (ml == null || MapStage == null) return;
            MapStage.SetMapPinned(ml.MapId, true);


            MapStage.ShowMap(new ShowMapInfo(new MapItem(ml.MapId, ml.MapName)
                                             {
                                                 MapSet = new MapSetItem
                                                          {
                                                              MapSetId = ml.MapSetId,
                                                              DisplayName = ml.MapSetName,
                                                              DistanceUnit = ml.DistanceUnit
                                                          }
                                             })
                             {
                                 SelectedItems = new List<IItemHighlight>
                                                 {
                                                     new MarkerInfo(MarkerId)
                                                     {
                                                         MappingId = ml.MappingId,
                                                         TrackId = ml.TrackId,
                                                         Location = new IntervalD(ml.StartPos, ml.EndPos ?? ml.StartPos)
                                                     }
                                                 }
                             });
        }

        private IList<MarkerLocation> GetSelectedLocations()
        {
            return grid.GetSelectedItems<MarkerLocation>();
        }

        /// <summary>
        /// Display Map is enabled only when every selected row has a valid MapId and the stage
        /// accepts the distinct set of map ids. The multi-map button and the qualifier table change
        /// only when exactly one row is selected; with zero or several rows they keep their earlier
        /// state.
        /// </summary>
        private void grid_SelectionChanged(object sender, EventArgs e)
        {
            if (MapStage == null) return;

            var selection = GetSelectedLocations();
            buttonDisplay.Enabled = selection.All(m => m.MapId.IsValid) &&
                                    MapStage.CanShowMaps(selection.Select(m => m.MapId).Distinct());
            if (selection.Count != 1) return;

            buttonMultiMap.Enabled = selection[0].CanShowMultiMap;
            ShowSelectedMappingQualifiers(selection[0].MappingId);
        }

        private void ShowSelectedMappingQualifiers(NumId mappingId)
        {
            if (details == null) return;

            var model = details.GetQualifierModel(mappingId);
            tableMappingQualifier.UpdateData(model.Qualifiers, model.QualifierLinks, null);
        }

        /// <summary>
        /// Releases the qualifier table; the grid state is saved separately by the FormClosing
        /// handler.
        /// </summary>
        public void Closing()
        {
            tableMappingQualifier.DisposeTable();
        }

        /// <summary>
        /// Attached to the parent form's FormClosing in the Load handler; saves the state of the
        /// grid fields.
        /// </summary>
        private void MarkerDetailsLocationControl_Closing(object sender, EventArgs e)
        {
            GuiState.SaveState(fieldSessionSaver);
        }

        /// <summary>
        /// The background colour is set before the design-mode check, so it also applies in the
        /// designer. If the control has no parent form at load time, the grid state is restored but
        /// never saved on close.
        /// </summary>
        private void MarkerDetailsLocationControl_Load(object sender, EventArgs e)
        {
            grid.GridBackColor = SystemColors.Control;

            if (GuiUtils.IsDesignMode(this)) return;

            if (ParentForm != null) ParentForm.FormClosing += MarkerDetailsLocationControl_Closing;

            spinnerLocations.AutoCenterIfNeeded();

            grid.DataSource.ItemType = typeof(MarkerLocation);
            grid.Fields = Fields;

            // These five left-docked columns are the first five entries of Fields.
            grid.DockColumn("Organism", DockStyle.Left);
            grid.DockColumn("MapSetName", DockStyle.Left);
            grid.DockColumn("MapName", DockStyle.Left);
            grid.DockColumn("TrackName", DockStyle.Left);
            grid.DockColumn("Position", DockStyle.Left);

            // The saver needs its item before RestoreState, so that the restored state goes into
            // the grid's field list.
            fieldSessionSaver.Item = grid.Fields;
            GuiState.RestoreState(fieldSessionSaver);
        }

        private void chooseColumns_Click(object sender, EventArgs e)
        {
            grid.ShowColumnChooserPopup();
        }

        /// <summary>
        /// The first selected location is the reference line. The other lines come from all grid
        /// rows, not only the selected ones, and skip rows that cannot become a line or that share
        /// the reference's track id.
        /// </summary>
        private void buttonMultiMap_Click(object sender, EventArgs e)
        {
            var selected = GetSelectedLocations();
            if (selected == null || selected.Count == 0) { return; }

            var refLoc = selected[0];
            var refLine = ToVarietyLine(refLoc);
            if (refLine == null) { return; }

            // If the grid items are not an IList<MarkerLocation>, the click does nothing.
            var items = grid.Items as IList<MarkerLocation>;
            if (items == null) { return; }
            var otherLines = items
                .Select(loc => new { loc, line = ToVarietyLine(loc) })
                .Where(a => a.line != null && a.line.LineId != refLine.LineId)
                .Select(a => a.line)
                .ToList();

            // The view range is widened by 1% of the map length on each side: MapLength 200,
            // StartPos 50 and a null EndPos give delta 2 and the range [48, 52].
            var delta = refLoc.MapLength / 100.0;
            var range = new IntervalD(refLoc.StartPos, refLoc.EndPos ?? refLoc.StartPos);
            range = new IntervalD(range.Left - delta, range.Right + delta);

            // The multi-map tab is activated before the line selection is launched.
            MainForm.ActivateMultiMapTab();

            Hades.Get<SelectLinesFormLauncher>().ShowReplacementLines(
                refLine,
                otherLines,
                "Maps related to marker \"" + MarkerDisplayName + "\" on \"" + refLoc.MapName + "\" of \"" + refLoc.MapSetName + "\"",
                new MarkerInfo(MarkerId),
                range
            );
        }

        /// <summary>
        /// Returns null when the track id is missing or invalid, or when the location cannot show a
        /// multi-map. Otherwise the track id becomes the line id, and the distance unit and track
        /// type strings are converted by Maps.
        /// </summary>
        private static IVarietyLine ToVarietyLine(MarkerLocation location)
        {
            if (!location.TrackId.HasValue || !location.TrackId.Value.IsValid || !location.CanShowMultiMap)
            {
                return null;
            }
            return new VarietyLine
            {
                LineId = location.TrackId.Value,
                Length = location.MapLength,
                DistanceUnit = Maps.DistanceUnitFromDbString(location.DistanceUnit),
                TrackName = location.TrackName,
                MapId = location.MapId,
                MapSetId = location.MapSetId,
                MapName = location.MapName,
                MapSetName = location.MapSetName,
                MinCoord = location.MinCoord,
                OrganismName = location.Organism,
                TrackType = Maps.TrackTypeFromString(location.TrackType)
            };
        }
    }
}
