/*
 * Shows the maps of one map set in a virtual-mode DataGridView that is fed by an IMapListModel,
 * and keeps the grid's rows, pin checkboxes and selection in step with that model. SelectMapSet
 * either shows the model's cached list at once or clears the grid and hands a load to loadMaps,
 * whose completion reaches DisplayMaps. DisplayMaps copies the maps into _maps, and
 * CellValueNeeded reads _maps to paint each cell. The model's pinned, selected, loaded and busy
 * events are subscribed in the Model setter and update single rows. The fireEvents flag is cleared
 * around the control's own grid changes, so SelectionChanged and the model handlers skip the
 * changes the control makes itself.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Tree;
using TorleNex;
using LandaNor.Properties;

namespace LandaNor {

    public class MapGridViewControl : UserControl {
        /// <summary>
        /// Raised by dataGridView_KeyDown when Space is pressed while the current row lies inside
        /// _maps; the args carry that map and its grid row.
        /// </summary>
        public event System.EventHandler<MapSpacePressedEventArgs> MapSpacePressed;

        /// <summary>
        /// Default for MaxMapsInList. A list that reaches this size also makes the search box
        /// appear.
        /// </summary>
        public const int MAX_MAPS_IN_LIST = 100;

        /// <summary>
        /// Added to the application's message filters on the grid's MouseEnter and removed on
        /// MouseLeave, so it is active only while the pointer is over the grid.
        /// </summary>
        readonly ScrollMessageFilter filter;
        IMapListModel model;
        bool showPinColumn;

        [Description("The Model that provides maps for this control.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IMapListModel Model {
            get {
                return model;
            }
            // Detaches all four handlers from the old model before attaching them to the new one,
            // so a replaced model no longer drives this control. Assigning the same instance
            // returns early, which keeps handlers from being attached twice. Assigning null only
            // detaches, and Dispose relies on that.
            set {
                if (model == value) {
                    return;
                }
                if (model != null) {
                    model.MapPinnedChanged -= model_mapPinnedChanged;
                    model.SelectedMapChanged -= model_selectedMapChanged;
                    model.MapItemLoaded -= model_mapItemLoaded;
                    model.SearchBusyChanged -= model_searchBusyChanged;
                }
                model = value;
                if (model != null) {
                    model.MapPinnedChanged += model_mapPinnedChanged;
                    model.SelectedMapChanged += model_selectedMapChanged;
                    model.MapItemLoaded += model_mapItemLoaded;
                    model.SearchBusyChanged += model_searchBusyChanged;
                }
            }
        }

        [Description("The currently selected map ID, or INVALID_ID if no map is selected.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public NumId SelectedMapId {
            // Reads the grid's own selection rather than Model.SelectedMap. In virtual mode row i
            // shows _maps[i], so the row index is looked up in _maps.
            get {
                var selection = dataGridView.SelectedRows;
                if (selection.Count < 1) {
                    return NumId.INVALID_ID;
                }
                // Returns INVALID_ID when no row is selected or the selected row has no
                // entry in the map list.
                var index = selection[0].Index;
                if (_maps != null && index >= 0 && index < _maps.Count && _maps[index] != null) {
                    return _maps[index].MapId;
                }
                return NumId.INVALID_ID;
            }
        }

        [Description("The maximum number of maps to be displayed in the map list.")]
        [DefaultValue(MAX_MAPS_IN_LIST)]
        public int MaxMapsInList { get; set; }

        #region LoadMapsResult
        /// <summary>
        /// Carries the loaded list back to loadMaps_complete together with the limit that was used
        /// to load it.
        /// </summary>
        internal struct LoadMapsResult {
            public readonly MapItemList NewMaps;
            public readonly int MaxMapsInList;

            public LoadMapsResult(MapItemList newMaps, int maxMapsInList) {
                NewMaps = newMaps;
                MaxMapsInList = maxMapsInList;
            }
        }
        #endregion LoadMapsResult

        #region LoadMapsArg
        /// <summary>
        /// Captures the map set, the limit and any cached list when the load is requested, so the
        /// load does not read the control's fields later.
        /// </summary>
        internal struct LoadMapsArg {
            public readonly NumId MapSetId;
            public readonly int MaxMapsInList;
            public readonly MapItemList CachedMaps;

            public LoadMapsArg(NumId mapSetId, int maxMapsInList, MapItemList cachedMaps) {
                MapSetId = mapSetId;
                MaxMapsInList = maxMapsInList;
                CachedMaps = cachedMaps;
            }
        }
        #endregion LoadMapsArg

        /// <summary>
        /// The grid rows in display order. Null means no list has been loaded, which handlers treat
        /// differently from an empty list; nearly every handler returns early on null.
        /// </summary>
        List<MapGridViewItem> _maps;
        /// <summary>
        /// Total map count reported with the loaded list; shown as the "of N" part of labelMore.
        /// </summary>
        int _totalCount;
        /// <summary>
        /// The map set the grid is meant to show. Set by SelectMapSet and Clear; load results and
        /// revealed maps for any other set are ignored.
        /// </summary>
        NumId selectedMapSetId;
        /// <summary>
        /// While false, SelectionChanged and the pinned and selected-map handlers do nothing. Code
        /// that changes the grid or the model sets it false first and true again afterwards.
        /// </summary>
        bool fireEvents;

        readonly TransparentSpinnerOverlay spinner;
        /// <summary>
        /// Runs loadMaps_execute to produce the list and loadMaps_complete to show it, using the
        /// spinner overlay built over the grid.
        /// </summary>
        readonly SingleTaskExecutor<LoadMapsArg, LoadMapsResult> loadMaps;
        /// <summary>
        /// Grid row that was selected when a pin checkbox was pressed, or -1 if no row was
        /// selected.
        /// </summary>
        int restoreSelectionRowIndex;
        /// <summary>
        /// Tells the next SelectionChanged that gets through to put the remembered row back instead
        /// of pushing a new selection to the Model.
        /// </summary>
        bool restoreSelection;
        /// <summary>
        /// A selection that arrived while no list was loaded. DisplayMaps reveals it and then
        /// resets the field to null.
        /// </summary>
        IMapItem mapToSelect;

        public bool SearchBoxVisible { get { return textBoxSearch.Visible; } }

        [Description("If false, hides the \"Pin\" column and its checkbox.")]
        [DefaultValue(true)]
        public bool ShowPinColumn {
            get {
                return showPinColumn;
            }
            set {
                showPinColumn = value;
                ShowHidePinColumn();
            }
        }

        /// <summary>
        /// InitializeComponent must run first because every later line uses the designer-created
        /// grid, label and columns.
        /// </summary>
        public MapGridViewControl() {
            InitializeComponent();
            showPinColumn = true;
            mapToSelect = null;
            MaxMapsInList = MAX_MAPS_IN_LIST;
            selectedMapSetId = NumId.INVALID_ID;

            // Column values come from CellValueNeeded, so columns must not be generated from a
            // data source.
            dataGridView.AutoGenerateColumns = false;
            dataGridView.ReadOnly = true;
            filter = new ScrollMessageFilter(dataGridView);
            label.Text = string.Empty;
            fireEvents = true;
            spinner = GuiUtils.CreateSpinnerOverlay(dataGridView);
            _maps = null;
            _totalCount = 0;
            loadMaps = new SingleTaskExecutor<LoadMapsArg, LoadMapsResult>(
                    loadMaps_execute, loadMaps_complete, spinner, this) { AlwaysExecute = true };
            // Each sortable column keeps its comparer in Tag. SortMaps and the header click
            // handler read it from there, and a column without one cannot be sorted.
            columnPin.Tag = MapGridViewItem.PIN_COMPARER;
            columnMapName.Tag = MapGridViewItem.NAME_COMPARER;
            columnLength.Tag = MapGridViewItem.LENGTH_COMPARER;
            // Deferred to Load, when the control has its final size, so the spinner can be centred
            // and search box visibility applied to whatever list is already present.
            this.Load += (s, e) => {
                spinner.AutoCenterIfNeeded();
                ShowSearchBoxIfNeeded();
            };
            restoreSelection = false;
            restoreSelectionRowIndex = -1;
        }

        /// <summary>
        /// Skips the call when columnPin has not been created yet.
        /// </summary>
        void ShowHidePinColumn() {
            if (columnPin != null) {
                columnPin.Visible = showPinColumn;
            }
        }

        #region Async
        /// <summary>
        /// Example: if CachedMaps holds a list with Maps set, that list is returned unchanged. If
        /// CachedMaps is null or has null Maps, the model is asked for at most MaxMapsInList maps
        /// of MapSetId.
        /// </summary>
        LoadMapsResult loadMaps_execute(LoadMapsArg arg) {
            // When a cached list with Maps was passed in, it is used as is and the Model is not queried.
            // GetMapsForMapSet runs only when CachedMaps or its Maps is null.
            var cached = arg.CachedMaps != null && arg.CachedMaps.Maps != null ? arg.CachedMaps : null;
            return new LoadMapsResult(cached ?? Model.GetMapsForMapSet(arg.MapSetId, arg.MaxMapsInList), arg.MaxMapsInList);
        }
        /// <summary>
        /// If SelectMapSet or Clear has moved to another map set since the load began, the ids
        /// differ and the result is dropped, so a slow load cannot overwrite a newer list.
        /// </summary>
        void loadMaps_complete(LoadMapsArg arg, LoadMapsResult result) {
            if (arg.MapSetId == selectedMapSetId) {
                DisplayMaps(result.NewMaps);
            }
        }
        #endregion Async

        #region Model
        /// <summary>
        /// False when there is no model or no selected map.
        /// </summary>
        bool IsMapSelected(NumId mapId) {
            return model?.SelectedMap != null && model.SelectedMap.MapId == mapId;
        }

        /// <summary>
        /// Tell this control to put the specified map set on display. This control will detect
        /// model.SelectedMap and scroll to and highlight the selected map when this method
        /// returns.
        /// 
        /// If no maps are cached locally for the specified map set, this will clear the
        /// map list and perform an asynchronous search. model.SelectedMap may or may not
        /// be cached locally, depending on prior activity. If a selected map was pinned,
        /// it should always be cached locally.
        /// </summary>
        /// <param name="mapSetId"></param>
        public void SelectMapSet(NumId mapSetId) {
            // Asking again for the set already shown is a no-op, so repeated calls do not reload
            // or reset the grid.
            if (this.selectedMapSetId == mapSetId || Model == null) {
                return;
            }
            // Configure the next search before starting it. It might return right away.
            if (Model.SelectedMap != null && Model.SelectedMap.MapSetId != mapSetId) {
                Model.SelectedMap = null;  // must not share maps with a different mapset
            }
            // The cached list is shown directly only if it exists, has Maps, and holds no more
            // than MaxMapsInList maps. Otherwise the cached list, which may be null, is handed to
            // the load.
            MapItemList cachedMaps = Model.GetCachedMapsForMapSet(mapSetId);
            if (cachedMaps != null && cachedMaps.Maps != null && cachedMaps.Maps.Count <= MaxMapsInList) {
                // Set before DisplayMaps, because DisplayMaps and the handlers it triggers compare
                // against selectedMapSetId.
                selectedMapSetId = mapSetId;
                DisplayMaps(cachedMaps);
            } else {
                Clear(mapSetId);  // nothing cached, so clear the map list up front
                // Clear has already set selectedMapSetId to mapSetId, so loadMaps_complete accepts
                // this result unless another SelectMapSet or Clear happens first.
                loadMaps.Execute(new LoadMapsArg(mapSetId, MaxMapsInList, cachedMaps), false);
            }
        }

        void model_mapPinnedChanged(object sender, MapPinnedEventArgs e) {
            // No else-branch: Only Model should fire this event, but we might not have
            // any maps loaded, or the maps we have might not be pinned.
            if (!fireEvents || Model == null) { return; }
            SyncPinnedMaps(e);
        }

        void model_selectedMapChanged(object sender, SelectedMapChangedEventArgs e) {
            // No else-branch: Only Model should fire this event, but we might not have
            // any maps loaded.
            if (!fireEvents || Model == null) { return; }
            SyncSelectedMap(e);
        }

        /// <summary>
        /// Has no fireEvents check; RevealMap itself ignores maps when no list is loaded or when
        /// they belong to another set.
        /// </summary>
        void model_mapItemLoaded(object sender, MapLoadedEventArgs e) {
            RevealMap(e.MapItem);
        }

        /// <summary>
        /// Shows the model's search-busy state on the small spinner next to the search label,
        /// separate from the overlay spinner used while loading.
        /// </summary>
        void model_searchBusyChanged(object sender, SearchBusyChangedEventArgs e) {
            spinnerSearch.Visible = e.Busy;
        }

        /// <summary>
        /// Swaps an IMapItem for the model's MapGridViewItem with the same id. Returns false when
        /// there is no model, the id is invalid, or the model returns null. The item itself must be
        /// non-null, and callers check this.
        /// </summary>
        bool ResolveMapItem(IMapItem item, out MapGridViewItem resolved) {
            resolved = null;
            if (Model == null) { return false; }
            if (!item.MapId.IsValid) { return false; }
            resolved = Model.GetMapItemAsync(item.MapId);
            return resolved != null;
        }

        /// <summary>
        /// With a list loaded, this repaints the rows of the new and old map so CellValueNeeded
        /// reapplies the row selection, then scrolls the new map into view. The header click
        /// handler calls it with OldMap null just to follow the selected map to its new row.
        /// </summary>
        void SyncSelectedMap(SelectedMapChangedEventArgs e) {
            if (_maps == null) {
                // The events that fire on setting/changing Model may occur before
                // the application calls SelectMapSet(). DisplayMaps() will select the
                // map later, via this.mapToSelect. This assumes that SelectMapSet()
                // will be called for some superset of the current map list.
                mapToSelect = e.NewMap;
                return;
            }
            mapToSelect = null;
            if (e.NewMap != null && ResolveMapItem(e.NewMap, out var mgvi)) {
                InvalidateMapRow(mgvi);
                ScrollRowIntoView(FindMapIndex(mgvi.MapId));
            }
            if (e.OldMap != null) {
                InvalidateMapRow(e.OldMap);
            }
            dataGridView.Refresh();
        }
        /// <summary>
        /// Does nothing for a map that is not in the current list.
        /// </summary>
        void InvalidateMapRow(IMapItem mapItem) {
            var rowIndex = FindMapIndex(mapItem.MapId);
            if (rowIndex >= 0) {
                dataGridView.InvalidateRow(rowIndex);
            }
        }
        /// <summary>
        /// Ensure that the specified map will be visible in the map list.
        ///
        /// If the current scope of displayed maps may need to be widened to show this map,
        /// that must be done at a higher level. For instance, SortedMapListModel fires
        /// MapLoadedEvent when a map will appear in GetMapsForMapSet() even if it was not
        /// listed there and would otherwise be cut off to limit the number of results.
        /// </summary>
        void RevealMap(MapGridViewItem map) {
            if (_maps == null || map.MapSetId != selectedMapSetId) { return; }
            if (_maps.Any(m => m.MapSetId != map.MapSetId)) {
                return;  // found the wrong map set in the list!
            }
            // Add the missing map and sort. Over time, this will cause the map list to accumulate
            // few enough extra maps to tolerate. Search mode helps while sorted by name.
            if (_maps.All(m => m.MapId != map.MapId)) {
                // The added map is written back into the model's cache with the unchanged total,
                // then the list is re-sorted by the column showing a sort glyph. RowCount is
                // updated last so the grid asks for values only after _maps holds the new row.
                _maps.Add(map);
                Model.UpdateMapCache(map.MapSetId, new MapItemList { Maps = _maps, TotalCount = _totalCount});
                SortMaps();
                ShowSearchBoxIfNeeded();
                dataGridView.RowCount = _maps.Count;
            }
            if (IsMapSelected(map.MapId)) {
                ScrollRowIntoView(FindMapIndex(map.MapId));
            }
            dataGridView.Refresh();
        }

        void ScrollRowIntoView(int rowIndex) {
            // As of .NET 4 at least, setting FirstDisplayedScrollingRowIndex cannot scroll the grid
            // to a row partially hidden by the horizontal scrollbar.
            if (rowIndex < 0) {
                return;
            }
            // Example: first = 10 with 15 fully shown rows gives last = 24. Row 30 then becomes
            // the top row, and row 12 causes no scroll. DisplayedRowCount(false) leaves out a
            // partly shown bottom row, so that row also counts as out of view.
            var first = dataGridView.FirstDisplayedScrollingRowIndex;
            var last = first + dataGridView.DisplayedRowCount(false) - 1;
            if (rowIndex > last || rowIndex < first) {
                dataGridView.FirstDisplayedScrollingRowIndex = rowIndex;
            }
        }

        /// <summary>
        /// Uses the first column that has a sort glyph and a comparer in its Tag. With no such
        /// column the list keeps its current order.
        /// </summary>
        void SortMaps() {
            if (_maps == null) {
                return;
            }
            IComparer<MapGridViewItem> comparer = null;
            foreach (DataGridViewColumn col in dataGridView.Columns) {
                if (col.HeaderCell.SortGlyphDirection != SortOrder.None) {
                    comparer = col.Tag as IComparer<MapGridViewItem>;
                    if (comparer != null) {
                        break;
                    }
                }
            }
            if (comparer == null) {
                return;
            }
            _maps.Sort(comparer);
        }

        /// <summary>
        /// Linear scan over _maps, so the index is the grid row that shows the map.
        /// </summary>
        int FindMapIndex(NumId mapId) {
            if (_maps == null) {
                return -1;
            }
            // Negative result means not found.
            for (int i = 0; i < _maps.Count; i++) {
                if (_maps[i].MapId == mapId) {
                    return i;
                }
            }
            return -1;
        }
        #endregion Model

        #region MapGridView
        /// <summary>
        /// fireEvents stays false for the whole rebuild, so the selection changes caused by
        /// resetting RowCount are not pushed to the Model.
        /// </summary>
        void DisplayMaps(MapItemList newMaps) {
            fireEvents = false;
            // The incoming list is copied, so later Add and Sort calls on _maps change only this
            // control's list, not newMaps.Maps.
            _maps = newMaps.Maps.ToList();
            _totalCount = newMaps.TotalCount;
            if (_maps.Count > 0) {
                // The title changes only when the list has at least one map; an empty list keeps
                // the current label text.
                label.Text = string.Format("Map Set: {0}", newMaps.Maps[0].MapSetName);
            }
            foreach (var item in _maps) {
                if (Model != null) {
                    // Pin flags are re-read from the model, because a cached list may hold flags
                    // set before later pin changes.
                    item.IsPinned = Model.IsMapPinned(item.MapId);
                }
            }
            // Going through 0 makes the grid drop every existing row and build new rows, even when
            // the count is unchanged, so no row state from the previous list remains.
            dataGridView.RowCount = 0;
            dataGridView.RowCount = _maps.Count;
            dataGridView.RightAlignColumn(columnLength.Name);
            // Only the glyph is set here; _maps keeps the order it arrived in. SortMaps and the
            // header click handler use this glyph later.
            dataGridView.SetSortGlyph(columnMapName, System.Windows.Forms.SortOrder.Ascending);
            ShowSearchBoxIfNeeded();
            // Applies a selection that arrived before any list existed, then clears it so it is
            // applied only once.
            if (mapToSelect != null) {
                if (ResolveMapItem(mapToSelect, out var item)) {
                    RevealMap(item);
                }
                mapToSelect = null;
            }
            dataGridView.Refresh();
            ShowHidePinColumn();
            fireEvents = true;
        }

        void ShowSearchBoxIfNeeded() {
            // Example with MaxMapsInList 100: a list of 100 maps shows the search controls, and a
            // list of 99 hides them. Reaching the limit is the sign that more maps may exist.
            var showSearchBox = _maps != null && _maps.Count >= MaxMapsInList;
            labelMore.Visible = showSearchBox;
            textBoxSearch.Visible = showSearchBox;
            buttonSearch.Visible = showSearchBox;
            if (showSearchBox) {
                UpdateSearchLabel();
            }
        }

        void UpdateSearchLabel() {
            if (_maps == null) {
                labelMore.Text = "";
            } else if (!SearchBoxVisible) {
                labelMore.Text = string.Format("{0} maps", _maps.Count);
            } else {
                // The "#,0" format adds group separators: 100 maps of 12345 shows as "Showing 100
                // of 12,345 maps", with the separator taken from the current culture.
                labelMore.Text = string.Format("Showing {0:#,0} of {1:#,0} maps", _maps.Count, _totalCount);
            }
        }

        /// <summary>
        /// The optional id lets SelectMapSet record which set a pending load belongs to; without
        /// it, the control ends up with INVALID_ID and no set. Any half-finished pin click is also
        /// forgotten.
        /// </summary>
        public void Clear(NumId? mapSetId = null) {
            _maps = null;
            _totalCount = 0;
            selectedMapSetId = mapSetId ?? NumId.INVALID_ID;
            label.Text = string.Empty;
            restoreSelection = false;
            restoreSelectionRowIndex = -1;
            fireEvents = false;
            dataGridView.RowCount = 0;
            dataGridView.Refresh();
            fireEvents = true;
        }

        /// <summary>
        /// Works in one of two modes. After a pin checkbox press, it puts back the row that was
        /// selected before and leaves the Model alone. Otherwise it pushes the selected row's map
        /// to Model.SelectedMap. fireEvents is cleared meanwhile so the selection changes made here
        /// do not re-enter.
        /// </summary>
        void dataGridView_SelectionChanged(object sender, System.EventArgs e) {
            if (_maps == null || !fireEvents) {
                return;
            }
            fireEvents = false;
            if (restoreSelection) {
                dataGridView.ClearSelection();
                if (restoreSelectionRowIndex >= 0 && restoreSelectionRowIndex < _maps.Count) {
                    var row = dataGridView.Rows[restoreSelectionRowIndex];
                    row.Selected = true;
                    dataGridView.CurrentCell = row.Cells[0];
                }
                restoreSelection = false;
            } else {
                var selection = this.dataGridView.SelectedRows;
                if (selection.Count > 0) {
                    var row = selection[0];
                    if (row.Index >= 0 && row.Index < _maps.Count) {
                        var map = _maps[row.Index];
                        // This is the primary way for a map to be selected interactively.
                        Model.SelectedMap = map;
                        // Fixes bug where map doesn't appear in client until pinned is checked
                        if(SyncPinnedMaps(new MapPinnedEventArgs(map.MapId, Model.IsMapPinned(map.MapId)))){
                            this.Refresh();
                        }
                    }
                }
            }
            fireEvents = true;
        }

        /// <summary>
        /// Returns true only when a listed map's pin flag actually changed. In that case the row is
        /// invalidated and Update repaints it at once. A map not in the list, or a flag that
        /// already matches, leaves the grid untouched.
        /// </summary>
        bool SyncPinnedMaps(MapPinnedEventArgs e) {
            if (_maps == null) { return false; }
            bool repainted = false;
            fireEvents = false;
            var rowIndex = FindMapIndex(e.MapId);
            if (rowIndex >= 0) {
                var row = _maps[rowIndex];
                if (row.IsPinned != e.IsPinned) {
                    row.IsPinned = e.IsPinned;
                    dataGridView.InvalidateRow(rowIndex);
                    dataGridView.Update();
                    repainted = true;
                }
            }
            fireEvents = true;
            return repainted;
        }

        private void dataGridView_MouseEnter(object sender, System.EventArgs e) {
            System.Windows.Forms.Application.AddMessageFilter(filter);
        }

        private void dataGridView_MouseLeave(object sender, System.EventArgs e) {
            System.Windows.Forms.Application.RemoveMessageFilter(filter);
        }
        
        /// <summary>
        /// Only Space is handled, and only for a current row that maps into _maps; other keys fall
        /// through to the grid.
        /// </summary>
        void dataGridView_KeyDown(object sender, KeyEventArgs e) {
            if (_maps == null) { return; }
            if (e.KeyCode == System.Windows.Forms.Keys.Space) {
                var selectedRow = dataGridView.CurrentRow;
                if (selectedRow != null && selectedRow.Index >= 0 && selectedRow.Index < _maps.Count) {
                    OnMapSpacePressed(new MapSpacePressedEventArgs(_maps[selectedRow.Index], selectedRow));
                }
            }
        }

        void buttonSearch_Click(object sender, System.EventArgs e) {
            SearchMaps();
        }

        void textBoxSearch_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == System.Windows.Forms.Keys.Return) {
                SearchMaps();
                // Handled and SuppressKeyPress keep the Return key from reaching the text box.
                e.Handled = true;
                e.SuppressKeyPress = true;  // swallow beep
            }
        }

        void SearchMaps() {
            if (_maps == null || model == null) { return; }
            // Example: "  Harbor " becomes "*harbor*" before being passed to the model. Input that
            // is blank after trimming starts no search.
            string nameContains = textBoxSearch.Text.Trim().ToLower();
            if (nameContains.Length == 0) { return; }
            model.SearchMaps(selectedMapSetId, "*" + nameContains + "*");
        }

        /// <summary>
        /// Raises MapSpacePressed; subclasses can override it to act before or instead of the
        /// event.
        /// </summary>
        protected virtual void OnMapSpacePressed(MapSpacePressedEventArgs e) {
            this.MapSpacePressed?.Invoke(this, e);
        }

        /// <summary>
        /// Virtual-mode callback for each painted cell. It leaves null for rows or columns outside
        /// range, maps the pin, name and length columns to the item's fields, and sets the row's
        /// selection so it matches the model's selected map while painting.
        /// </summary>
        void dataGridView_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e) {
            e.Value = null;
            if (_maps == null || e.RowIndex < 0 || e.RowIndex >= _maps.Count) {
                return;
            }
            if (e.ColumnIndex < 0 || e.ColumnIndex >= dataGridView.Columns.Count) {
                return;
            }
            var map = _maps[e.RowIndex];
            if (map == null) {
                return;
            }
            if (e.ColumnIndex == columnPin.Index) {
                e.Value = map.IsPinned;
            } else if (e.ColumnIndex == columnMapName.Index) {
                e.Value = map.MapName;
            } else if (e.ColumnIndex == columnLength.Index) {
                e.Value = map.LengthText;
            }
            // Keep the row selection in sync with the model's selected map.
            var selected = model != null && model.SelectedMap != null && model.SelectedMap.MapId == map.MapId;
            var row = dataGridView.Rows[e.RowIndex];
            if (row.Selected != selected) {
                row.Selected = selected;
            }
        }
        #endregion MapGridView

        #region Sorting
        /// <summary>
        /// The first click on a column, or a click on a column not sorted ascending, sorts
        /// ascending; a second click on the same column sorts descending through ReverseComparer.
        /// Columns with no comparer in Tag are ignored.
        /// </summary>
        void dataGridView_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e) {
            if (_maps == null || e.ColumnIndex < 0 || e.ColumnIndex >= dataGridView.Columns.Count) {
                return;
            }
            var col = dataGridView.Columns[e.ColumnIndex];
            var comparer = col.Tag as IComparer<MapGridViewItem>;
            if (comparer == null) {
                return;
            }
            // The checkbox causes multiple SelectionChanged events, some of which would
            // redundantly update the selected map. Suspend event handling for values that
            // change.
            fireEvents = false;
            if (col.HeaderCell.SortGlyphDirection != SortOrder.Ascending) {
                dataGridView.SetSortGlyph(col, SortOrder.Ascending);
                _maps.Sort(comparer);
            } else {
                dataGridView.SetSortGlyph(col, SortOrder.Descending);
                _maps.Sort(new ReverseComparer<MapGridViewItem>(comparer));
            }
            dataGridView.Refresh();
            // The selection must remain in the same row, so sync without updating Model.
            SyncSelectedMap(new SelectedMapChangedEventArgs(null, Model.SelectedMap));
            fireEvents = true;
        }
        #endregion Sorting

        #region Pinning
        /// <summary>
        /// Returns the pin cell only for a row and column inside the grid, in the pin column, while
        /// a list and a model exist; otherwise returns null.
        /// </summary>
        DataGridViewCheckBoxCell GetClickedCheckBox(object sender, DataGridViewCellMouseEventArgs e) {
            if (!(sender is DataGridView dgv) || _maps == null || model == null
                    || e.RowIndex < 0 || e.RowIndex >= dgv.Rows.Count) {
                return null;
            }
            if (e.ColumnIndex < 0 || e.ColumnIndex >= dgv.Columns.Count) {
                return null;
            }
            if (dgv.Columns[e.ColumnIndex] != columnPin) {
                return null;
            }
            return dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex] as DataGridViewCheckBoxCell;
        }

        /// <summary>
        /// Only a left press on the pin checkbox arms restoreSelection, keeping whichever row was
        /// selected at that moment. Any other left press disarms it, so a stale restore cannot fire
        /// later.
        /// </summary>
        void dataGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e) {
            if (e.Button != MouseButtons.Left) { return; }

            if (GetClickedCheckBox(sender, e) != null) { // Is the clicked checkbox
                restoreSelection = true;
                var selection = dataGridView.SelectedRows;
                if (selection.Count > 0) {
                    restoreSelectionRowIndex = selection[0].Index;
                } else {
                    restoreSelectionRowIndex = -1;
                }
            } else {
                restoreSelection = false;
                restoreSelectionRowIndex = -1;
            }
        }

        void dataGridView_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e) {
            if (e.Button != MouseButtons.Left) { return; }
            var cell = GetClickedCheckBox(sender, e);
            if (cell == null) { return; }
            // The local flag is flipped first, and the model is then told the new value.
            // fireEvents stays off during SetMapPinned, so a MapPinnedChanged raised back by the
            // model is ignored. Pinning also selects the map; unpinning leaves the selection as it
            // is.
            var map = _maps[cell.OwningRow.Index];
            map.IsPinned = !map.IsPinned;
            fireEvents = false;
            Model.SetMapPinned(map.MapId, map.IsPinned);
            fireEvents = true;
            // If pinned, don't make selection depend on sort order.
            if (map.IsPinned) {
                Model.SelectedMap = map;
            }
            dataGridView.InvalidateRow(e.RowIndex);
            dataGridView.Update();
        }

        void dataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e) {
            // This occurs when you edit a cell with an improper value (e.g. non-number in a number column),
            // and then move out of that cell.
            // VirtualMode prevents this by refusing to acknowledge the error and change the cell.
            // Workaround provided by Microsoft.
            // http://msdn.microsoft.com/en-us/library/7eey7h8e.aspx
            Trace.TraceWarning("Data error -- ignoring: {0}", e.Exception);
            e.ThrowException = false;

            // The row that raised the error and every selected row are repainted, so the grid
            // shows values taken from CellValueNeeded again.
            dataGridView.InvalidateRow(e.RowIndex);
            foreach (DataGridViewRow row in dataGridView.SelectedRows) {
                dataGridView.InvalidateRow(row.Index);
            }

            dataGridView.Refresh();
        }
        #endregion Pinning

        #region Component Designer generated code
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.TableLayoutPanel layoutGrid;
        private DevExpress.XtraEditors.SimpleButton buttonSearch;
        private System.Windows.Forms.Label labelMore;
        private Qualara.GUI.QuickSearchGrid.DoubleBufferedDataGridView dataGridView;
        private Qualara.GUI.TextBoxWithPrompt textBoxSearch;
        private System.Windows.Forms.Panel panelGrid;
        private System.Windows.Forms.Label labelGridPrompt;
        /// <summary>
        /// Shown and hidden by model_searchBusyChanged.
        /// </summary>
        private System.Windows.Forms.PictureBox spinnerSearch;
        /// <summary>
        /// Its Index picks the pin value in CellValueNeeded, and GetClickedCheckBox compares
        /// clicked columns against it.
        /// </summary>
        private System.Windows.Forms.DataGridViewCheckBoxColumn columnPin;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnMapName;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnLength;

        /// <summary>
        /// Setting Model to null goes through the setter, which detaches all four model handlers.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            // a disposed list no longer follows the model, which outlives it
            if (disposing) { Model = null; }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a four-row table: the title label in row 0, the grid panel in row 1, labelMore
        /// with spinnerSearch in row 2, and the search box with its button in row 3. The grid has
        /// VirtualMode on, so cells come from CellValueNeeded. It also has full-row single
        /// selection and programmatic editing. The three displayed columns use programmatic sort
        /// mode, so header clicks sort only through dataGridView_ColumnHeaderMouseClick.
        /// </summary>
        private void InitializeComponent() {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.label = new System.Windows.Forms.Label();
            this.layoutGrid = new System.Windows.Forms.TableLayoutPanel();
            this.buttonSearch = new DevExpress.XtraEditors.SimpleButton();
            this.labelMore = new System.Windows.Forms.Label();
            this.textBoxSearch = new Qualara.GUI.TextBoxWithPrompt();
            this.panelGrid = new System.Windows.Forms.Panel();
            this.labelGridPrompt = new System.Windows.Forms.Label();
            this.dataGridView = new Qualara.GUI.QuickSearchGrid.DoubleBufferedDataGridView();
            this.spinnerSearch = new System.Windows.Forms.PictureBox();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnPin = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.columnMapName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnLength = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.layoutGrid.SuspendLayout();
            this.panelGrid.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinnerSearch)).BeginInit();
            this.SuspendLayout();
            // 
            // label
            // 
            this.label.AutoSize = true;
            this.layoutGrid.SetColumnSpan(this.label, 2);
            this.label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label.Location = new System.Drawing.Point(3, 0);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(287, 20);
            this.label.TabIndex = 1;
            this.label.Text = "Available Maps";
            this.label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // layoutGrid
            // 
            this.layoutGrid.ColumnCount = 2;
            this.layoutGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutGrid.Controls.Add(this.buttonSearch, 1, 3);
            this.layoutGrid.Controls.Add(this.label, 0, 0);
            this.layoutGrid.Controls.Add(this.labelMore, 0, 2);
            this.layoutGrid.Controls.Add(this.textBoxSearch, 0, 3);
            this.layoutGrid.Controls.Add(this.panelGrid, 0, 1);
            this.layoutGrid.Controls.Add(this.spinnerSearch, 1, 2);
            this.layoutGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutGrid.Location = new System.Drawing.Point(0, 0);
            this.layoutGrid.Margin = new System.Windows.Forms.Padding(0);
            this.layoutGrid.Name = "layoutGrid";
            this.layoutGrid.RowCount = 4;
            this.layoutGrid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.layoutGrid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutGrid.Size = new System.Drawing.Size(293, 359);
            this.layoutGrid.TabIndex = 2;
            // 
            // buttonSearch
            // 
            this.buttonSearch.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonSearch.Location = new System.Drawing.Point(241, 336);
            this.buttonSearch.Name = "buttonSearch";
            this.buttonSearch.Size = new System.Drawing.Size(49, 20);
            this.buttonSearch.TabIndex = 2;
            this.buttonSearch.Text = "Search";
            this.buttonSearch.Click += new System.EventHandler(this.buttonSearch_Click);
            // 
            // labelMore
            // 
            this.labelMore.AutoSize = true;
            this.labelMore.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelMore.Location = new System.Drawing.Point(3, 314);
            this.labelMore.Name = "labelMore";
            this.labelMore.Padding = new System.Windows.Forms.Padding(3);
            this.labelMore.Size = new System.Drawing.Size(232, 19);
            this.labelMore.TabIndex = 3;
            this.labelMore.Text = "Showing 1 of 9000 maps";
            // 
            // textBoxSearch
            // 
            this.textBoxSearch.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxSearch.Location = new System.Drawing.Point(3, 336);
            this.textBoxSearch.Name = "textBoxSearch";
            this.textBoxSearch.PromptColor = System.Drawing.Color.DarkGray;
            this.textBoxSearch.PromptText = "Map Name";
            this.textBoxSearch.Size = new System.Drawing.Size(232, 20);
            this.textBoxSearch.TabIndex = 4;
            this.textBoxSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxSearch_KeyDown);
            // 
            // panelGrid
            // 
            this.layoutGrid.SetColumnSpan(this.panelGrid, 2);
            this.panelGrid.Controls.Add(this.labelGridPrompt);
            this.panelGrid.Controls.Add(this.dataGridView);
            this.panelGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelGrid.Location = new System.Drawing.Point(0, 20);
            this.panelGrid.Margin = new System.Windows.Forms.Padding(0);
            this.panelGrid.Name = "panelGrid";
            this.panelGrid.Size = new System.Drawing.Size(293, 294);
            this.panelGrid.TabIndex = 5;
            // 
            // labelGridPrompt
            // 
            this.labelGridPrompt.AutoSize = true;
            this.labelGridPrompt.BackColor = System.Drawing.Color.White;
            this.labelGridPrompt.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelGridPrompt.ForeColor = System.Drawing.Color.Black;
            this.labelGridPrompt.Location = new System.Drawing.Point(76, 59);
            this.labelGridPrompt.Margin = new System.Windows.Forms.Padding(0);
            this.labelGridPrompt.Name = "labelGridPrompt";
            this.labelGridPrompt.Padding = new System.Windows.Forms.Padding(3);
            this.labelGridPrompt.Size = new System.Drawing.Size(171, 22);
            this.labelGridPrompt.TabIndex = 0;
            this.labelGridPrompt.Text = "Search for a map below";
            this.labelGridPrompt.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelGridPrompt.Visible = false;
            // 
            // dataGridView
            // 
            this.dataGridView.BackColor = System.Drawing.SystemColors.Control;
            this.dataGridView.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.WhiteSmoke;
            this.dataGridView.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnPin,
            this.columnMapName,
            this.columnLength});
            this.dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dataGridView.Location = new System.Drawing.Point(0, 0);
            this.dataGridView.MultiSelect = false;
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.ReadOnly = true;
            this.dataGridView.RowHeadersVisible = false;
            this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView.ShowCellErrors = false;
            this.dataGridView.ShowEditingIcon = false;
            this.dataGridView.Size = new System.Drawing.Size(293, 294);
            this.dataGridView.TabIndex = 0;
            this.dataGridView.VirtualMode = true;
            this.dataGridView.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView_CellMouseDown);
            this.dataGridView.CellMouseUp += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView_CellMouseUp);
            this.dataGridView.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.dataGridView_CellValueNeeded);
            this.dataGridView.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView_ColumnHeaderMouseClick);
            this.dataGridView.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dataGridView_DataError);
            this.dataGridView.SelectionChanged += new System.EventHandler(this.dataGridView_SelectionChanged);
            this.dataGridView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataGridView_KeyDown);
            this.dataGridView.MouseEnter += new System.EventHandler(this.dataGridView_MouseEnter);
            this.dataGridView.MouseLeave += new System.EventHandler(this.dataGridView_MouseLeave);
            // 
            // spinnerSearch
            // 
            this.spinnerSearch.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.spinnerSearch.Image = global::LandaNor.Properties.Resources.spinner_small;
            this.spinnerSearch.Location = new System.Drawing.Point(238, 317);
            this.spinnerSearch.Margin = new System.Windows.Forms.Padding(0);
            this.spinnerSearch.Name = "spinnerSearch";
            this.spinnerSearch.Size = new System.Drawing.Size(55, 16);
            this.spinnerSearch.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.spinnerSearch.TabIndex = 6;
            this.spinnerSearch.TabStop = false;
            this.spinnerSearch.Visible = false;
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.DataPropertyName = "MapName";
            this.dataGridViewTextBoxColumn1.FillWeight = 127.1574F;
            this.dataGridViewTextBoxColumn1.HeaderText = "Map Name";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Width = 148;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.DataPropertyName = "Length";
            this.dataGridViewTextBoxColumn2.FillWeight = 127.1574F;
            this.dataGridViewTextBoxColumn2.HeaderText = "Length";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.Width = 147;
            // 
            // columnPin
            // 
            this.columnPin.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.columnPin.FillWeight = 25.92029F;
            this.columnPin.HeaderText = "Pin";
            this.columnPin.Name = "columnPin";
            this.columnPin.ReadOnly = true;
            this.columnPin.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.columnPin.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.columnPin.Width = 30;
            // 
            // columnMapName
            // 
            this.columnMapName.FillWeight = 114.6973F;
            this.columnMapName.HeaderText = "Map Name";
            this.columnMapName.Name = "columnMapName";
            this.columnMapName.ReadOnly = true;
            this.columnMapName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // columnLength
            // 
            this.columnLength.FillWeight = 114.6973F;
            this.columnLength.HeaderText = "Length";
            this.columnLength.Name = "columnLength";
            this.columnLength.ReadOnly = true;
            this.columnLength.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // MapGridViewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.layoutGrid);
            this.Name = "MapGridViewControl";
            this.Size = new System.Drawing.Size(293, 359);
            this.layoutGrid.ResumeLayout(false);
            this.layoutGrid.PerformLayout();
            this.panelGrid.ResumeLayout(false);
            this.panelGrid.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinnerSearch)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
