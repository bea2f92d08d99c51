/*
 * Shows the maps of the selected map set as side-by-side ChromStage columns inside panelGraphs,
 * with a trait colour legend above them. Users select columns with list-view-style clicks, widen a
 * column by dragging its right edge, and send the selected maps to MapStage. A study model arrives
 * through SetStudyList, usually from the search form's ShowMapClicked event. ReloadMaps then
 * clears the panel and starts loadMapsExecutor, whose fetch step reads DataStore or QtlDao and
 * whose completion step merges duplicate map models and calls DisplayMaps. State shared between
 * the handlers includes Model, hiddenQtlMappingIds, the selection anchor lastSelectedOrderNo and
 * the drag target expandingControl.
 */
namespace Garvanor.Controls {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using Qualara.Collections.Generic;
    using Qualara.GUI;
    using Qualara.DataStore;
    using Qualara.Db;
    using Qualara.Threading;
    using NorveRel.Qtl;
    using Qualara;
    using Qualara.Common;
    using NorveRel.CommonModels;
    using NorveRel.QtlModels;
    using NorveRel.TO;
    using NorveRel.Tree;
    using DevExpress.XtraEditors;
    using Forms;
    using Garvanor.Controls.QTL;
    using IoC;

    public partial class QtlGraphControl : XtraUserControl, IShowHideQtl, IHasStatusText {
        /// <summary>
        /// Horizontal gap in pixels after each stage, used by both SpreadChroms and
        /// RearrangeChromStages. For example, three stages 40 wide sit at x = 0, 60 and 120, and
        /// the panel becomes 180 wide.
        /// </summary>
        private const int BETWEEN_CHROMS = 20;
        /// <summary>
        /// Stage height is panelGraphs.Height minus this value; stages start at y = 10, which
        /// leaves 40 px below them.
        /// </summary>
        private const int BOTTOMH = 50;
        /// <summary>
        /// Starting x used by SpreadChroms; RearrangeChromStages starts at 0 directly.
        /// </summary>
        private const int OFFSET_X = 0;
        /// <summary>
        /// Upper limit on selected maps plus the other maps MapStage already displays. Going over
        /// it disables the Display Selected Maps button and shows the red link label.
        /// </summary>
        private const int MAXIMUM_PLATES = 10;
        
        /// <summary>
        /// Pairs loadMaps_execute, which fetches the maps, with loadMaps_complete, which displays
        /// them; ReloadMaps is its only caller here.
        /// </summary>
        private readonly SingleTaskExecutor<LoadMapsArgs, IList<QtlMapModel>> loadMapsExecutor;
        /// <summary>
        /// OrderNo of the stage most recently selected by a click or by auto-selection; it anchors
        /// Shift range selection. Null means there is no anchor.
        /// </summary>
        private int? lastSelectedOrderNo;
        /// <summary>
        /// Set at the end of Load so that VisibleChanged does not call
        /// OnSelectedChromStagesChanged, which uses MapStage, before Load has run.
        /// </summary>
        private bool isLoaded = false;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public QtlStudiesModel Model { get; set; }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDataStore DataStore { get; set; }
        /// <summary>
        /// Created on demand in ActivateSearch, hidden rather than closed when the user closes it,
        /// and closed when this control is disposed.
        /// </summary>
        public QtlSearchForm QtlSearchForm;

        /// <summary>
        /// Re-evaluated on every access by filtering panelGraphs.Controls, so it always reflects
        /// the stages currently added.
        /// </summary>
        private IEnumerable<ChromStage> ChromStages { get { return panelGraphs.Controls.OfType<ChromStage>(); } }
        /// <summary>
        /// Excludes stages hidden by Remove Unselected Maps or SetMapVisible; those stages stay in
        /// Controls.
        /// </summary>
        private IEnumerable<ChromStage> VisibleChromStages { get { return panelGraphs.Controls.OfType<ChromStage>().Where(cs => cs.Visible); } }
        /// <summary>
        /// Selection only counts among visible stages, so a hidden stage's IsSelected flag has no
        /// effect here.
        /// </summary>
        private IEnumerable<ChromStage> SelectedChromStages { get { return VisibleChromStages.Where(vcs => vcs.IsSelected); } }
        /// <summary>
        /// Builds a new set on each access, which is why callers keep the result in a local. With
        /// no selected study details it is empty, so every study filter below matches nothing.
        /// </summary>
        private ICollection<NumId> SelectedStudyIds {get {
            var selectedStudies = studyMapSetsControl.Model.SelectedStudyDetails;
            return selectedStudies == null
                       ? new HashSet<NumId>()
                       : new HashSet<NumId>(selectedStudies.Select(s => s.StudyId));
        }}
        /// <summary>
        /// Guards creation, showing and hiding of QtlSearchForm.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// Mapping ids to hide once maps are displayed; null makes DisplayMaps show every QTL.
        /// </summary>
        private ICollection<NumId> hiddenQtlMappingIds = null;
        
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IMapStage MapStage { get; set; }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IQtlDao QtlDao { get; set; }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TreeStore TreeStore { get; set; }

        /// <summary>
        /// Initialize a new QtlGraphControl
        /// </summary>
        public QtlGraphControl() {
            InitializeComponent();

            spinnerMaps.BackgroundControl = panelGraphsContainer;
            spinnerMaps.AutoCenter = true;

            QtlSearchForm = null;
            hiddenQtlMappingIds = null;

            // The executor is given both callbacks, spinnerMaps and this control.
            this.loadMapsExecutor = new SingleTaskExecutor<LoadMapsArgs, IList<QtlMapModel>>(this.loadMaps_execute, this.loadMaps_complete, this.spinnerMaps, this, null) { AlwaysExecute = true };

            // Lets the owned search form be closed when this control is disposed.
            this.Disposed += this_Disposed;
        }

        /// <summary>
        /// Decides whether the selected maps can be shown. It counts the selected map ids plus the
        /// plates MapStage already displays, excluding plates that are among the selection so a
        /// shown map is not counted twice. For example, 7 selected plus 5 displayed, 2 of them
        /// selected, gives 7 + 3 = 10, which is allowed; an eighth selection gives 11, which is
        /// blocked.
        /// </summary>
        private void OnSelectedChromStagesChanged() {

            var selectedMapIds = SelectedChromStages.Select(scs => scs.Map).Select(map => map.MapId).ToList();
            var displayedPlateIds = MapStage.GetDisplayedPlates().Where(dp => !selectedMapIds.Contains(dp.MapId)).ToList();

            if ((selectedMapIds.Count + displayedPlateIds.Count) > MAXIMUM_PLATES) {
                btnDisplayMaps.Enabled = false;
                linkLabelTooManyMaps.Visible = true;
            }
            else {
                linkLabelTooManyMaps.Visible = false;
                // Within the limit, the button is enabled only when at least one map is selected.
                btnDisplayMaps.Enabled = selectedMapIds.Count > 0;
            }
        }

        // ReSharper disable once InconsistentNaming
        private void this_Disposed(object sender, EventArgs e) {
            // Closes the owned search form and drops the reference, then unhooks this handler.
            if (QtlSearchForm != null) {
                QtlSearchForm.Close();
                QtlSearchForm = null;
            }
            Disposed -= this_Disposed;
        }

        private void QtlGraphControl_Load(object sender, EventArgs e) {
            // Skips wiring while the control is hosted in the designer.
            if (GuiUtils.IsDesignMode(this)) return;

            IoC.Hades.AutoWire(this);

            buttonShowHideMaps.Enabled = false;

            isLoaded = true;
        }

        /// <summary>
        /// Rebuilds the trait colour legend. It collects trait ids of visible QTLs that lie on
        /// visible stages, belong to selected studies and have a non-empty colour, reduces them
        /// with GetRepresentativeParents, and sorts the result by name. It then adds one list item
        /// per trait, each with a 16x16 swatch.
        /// </summary>
        private void RebuildColorIcons() {

            if (Model == null || Model.TraitOntologyModel == null) return;

            listViewColors.BeginUpdate();
            try {
                // Bitmaps from the previous build are disposed before the list is cleared and a
                // fresh ImageList is assigned; ToList copies the images first so disposal does not
                // run while enumerating them.
                if (listViewColors.SmallImageList != null) {
                    foreach (var im in listViewColors.SmallImageList.Images.OfType<IDisposable>().ToList()) {
                        im.Dispose();
                    }
                }
                listViewColors.Clear();
                listViewColors.SmallImageList = new ImageList();
                var traits = new List<TraitTerm>(Model.TraitOntologyModel.GetRepresentativeParents(new HashSet<NumId>(VisibleChromStages
                    .SelectMany(cs => cs.Map.Qtls, (cs, mapping) => new {cs, mapping})
                    .Where(a => a.mapping.Qtl.IsVisible && SelectedStudyIds.Contains(a.mapping.Qtl.StudyId))
                    .Select(a => new {a, trait = a.mapping.Qtl.Trait})
                    .Where(a => a.trait != null && !a.trait.Color.IsEmpty)
                    .Select(a => a.trait.TraitId)
                )));
                traits.Sort((t1, t2) => QualaraUtil.NaturalCompare(t1.Name, t2.Name, true));
                foreach (var t in traits) {
                    var lvi = new ListViewItem(t.Name);
                    var c = t.Color;
                    // Both the text and the swatch border use a darker shade of the trait colour.
                    lvi.ForeColor = c.DarkerColor();
                    var b = new Bitmap(16, 16);
                    var g = Graphics.FromImage(b);
                    g.Clear(c);
                    // A 15x15 rectangle starting at 0,0 covers pixels 0 through 15, so the border
                    // sits exactly on the edge of the 16 px bitmap.
                    g.DrawRectangle(new Pen(lvi.ForeColor), 0, 0, 15, 15);
                    lvi.ImageKey = lvi.Name = t.Name;

                    listViewColors.SmallImageList.Images.Add(b);
                    // The item points to its swatch by index, which is the position of the bitmap
                    // just added.
                    listViewColors.Items.Add(new ListViewItem(t.Name, listViewColors.SmallImageList.Images.Count - 1));
                }
            }
            finally {
                listViewColors.EndUpdate();
            }
        }

        /// <summary>
        /// Creates the search form if there is none or it was disposed, subscribing to its events
        /// once per instance. It shows the form owned by this control, or brings it forward if
        /// already visible, and then either syncs its selection or applies a filter.
        /// </summary>
        public void ActivateSearch(SearchArgs searchArgs) {
            if (searchArgs == null)
                throw new ArgumentNullException("searchArgs");

            lock (syncRoot) {
                if (QtlSearchForm == null || QtlSearchForm.IsDisposed) {
                    QtlSearchForm = new QtlSearchForm();
                    QtlSearchForm.ShowMapClicked += SetStudyListMethod;
                    QtlSearchForm.FormClosing += QtlSearchForm_Closing;
                    QtlSearchForm.VisibleChanged += QtlSearchForm_VisibleChanged;             
                }

                if (!QtlSearchForm.Visible) {
                    QtlSearchForm.Show(this);
                }
                else {
                    QtlSearchForm.Activate();
                    QtlSearchForm.BringToFront();
                }
            
                // Back to browser uses this mode to return to the current study selection without
                // applying a new filter.
                if (searchArgs.Mode == SearchArgs.SearchMode.SyncWithExistingSearch) {
                    // just set the selected rows in the search form to match the currently selected study sets
                    QtlSearchForm.SyncSelection(Model);
                } else
                    QtlSearchForm.SetFilter(searchArgs);
            }
        }


        /// <summary>
        /// Any close other than the owner closing is cancelled and the form is only hidden, so the
        /// next ActivateSearch reuses the same instance with its state. When the owner closes, the
        /// form is allowed to close.
        /// </summary>
        private void QtlSearchForm_Closing(object sender, FormClosingEventArgs e) {
            lock (syncRoot) {
                if (e.CloseReason != CloseReason.FormOwnerClosing) {
                    e.Cancel = true;
                    QtlSearchForm.Visible = false;
                }
            }

            // Repaints this control after the search form is hidden.
            Refresh();
        }

        private void QtlSearchForm_VisibleChanged(object sender, EventArgs e) {
            Refresh();
        }

        private void QtlGraphControl_VisibleChanged(object sender, EventArgs e) {
            if (!isLoaded) return;
            // Re-checks the map limit when the control becomes visible again, because MapStage's
            // displayed plates may have changed in the meantime.
            OnSelectedChromStagesChanged();
        }

        /// <summary>
        /// Handles the search form's ShowMapClicked event: switches to the QTL tab if needed, then
        /// loads the form's model with no hidden mappings, so every QTL is shown.
        /// </summary>
        private void SetStudyListMethod(object sender, EventArgs args) {

            if (!MainForm.IsQtlTabActive())
                MainForm.ActivateQtlTab(false);

            SetStudyList(QtlSearchForm.Model, null);
        }

        public bool IsEmpty() {
            // True when there is no model, no studies list, or an empty one.
            return studyMapSetsControl.Model == null || studyMapSetsControl.Model.Studies == null || studyMapSetsControl.Model.Studies.Count <= 0;
        }

        /// <summary>
        /// Replaces the current model and hidden mapping ids, pushes the model into the
        /// study/map-set selector and reloads the maps. The Show/Hide Maps button is enabled again
        /// by ReloadMaps only when the map set id is valid.
        /// </summary>
        private void SetStudyList(QtlStudiesModel model, ICollection<NumId> newHiddenQtlMappingIds) {
            Model = model;
            hiddenQtlMappingIds = newHiddenQtlMappingIds;

            studyMapSetsControl.Model = model;

            buttonShowHideMaps.Enabled = false;

            ReloadMaps();
        }

        private void ReloadMaps() {
            // Removes all existing stages first, so both the loading and the invalid branch start
            // from an empty panel.
            panelGraphs.Controls.Clear();
            if (Model != null) {
                var mapSetId = Model.SelectedMapSetId;
                if (mapSetId.IsValid) {
                    // A valid map set enables all six buttons before loading starts; any other
                    // case falls through to disable them.
                    buttonShowHideMaps.Enabled = buttonHideQTLs.Enabled = btnDisplayMaps.Enabled = btnRemoveUnselected.Enabled = buttonBack.Enabled = btnSelectAll.Enabled = true;
                    // The loaded maps arrive in loadMaps_complete.
                    loadMapsExecutor.Execute(new LoadMapsArgs(Model.SelectedMapSetId), false, null);
                    return;
                }
            }
            buttonShowHideMaps.Enabled = buttonHideQTLs.Enabled = btnDisplayMaps.Enabled = btnRemoveUnselected.Enabled = buttonBack.Enabled = btnSelectAll.Enabled = false;
        }

        //this function merges all QtlMappingModel's for each map into a single instance of QtlMapModel per map
        private IList<QtlMapModel> MergeMaps(IList<QtlMapModel> maps) {
            // Keeps the first model of each map. If nothing was dropped, the list is returned as
            // is. Otherwise every map's QTL mappings are gathered per MapId into a set that uses
            // the mapping comparer, which collapses repeated mappings. The merged set is then
            // written back onto the surviving model. For example, A(q1,q2), B, A(q2,q3) becomes
            // A(q1,q2,q3), B.
            var resultMaps = maps.Distinct(QtlMapModel.DefaultQtlMapModelEqualityComparer).ToList();

            //check if we got duplicate QtlMapModel instances for any map
            if (resultMaps.Count == maps.Count)
                return resultMaps; //no, return the full list as is

            //yes, create dictionary of unique maps
            var qmmCache = new SafeDictionary<NumId, ICollection<QtlMappingModel>>(() => new HashSet<QtlMappingModel>(QtlMappingModel.DefaultQtlMappingModelEqualityComparer));

            //fill it with QtlMappingModels merging from possibly duplicate QtlMapModels
            foreach (var m in maps) {
                // The indexer is used without a prior add, relying on the dictionary's factory to
                // supply an empty set for each new map id.
                qmmCache[m.MapId].AddRange(m.Qtls);
            }

            //cycle through the unique maps and set their Qtls collection based on already merged QtlMappingModels 
            foreach (var m in resultMaps) {
                m.Qtls = qmmCache[m.MapId].ToList();
            }

            return resultMaps;
        }

        /// <summary>
        /// Adds one stage per map, visible when mapsToShow is null or contains its id. It then
        /// updates the button state, packs and sorts the columns, rebuilds the legend, passes the
        /// selected studies and hidden QTLs to each stage, and finally sets the selection through
        /// SelectChromStagesWithQtls.
        /// </summary>
        private void DisplayMaps(IList<QtlMapModel> maps, ICollection<NumId> mapsToShow = null) {
            buttonShowHideMaps.Enabled = true;
            
            int addCount = maps.Count;
            var selectedStudyIds = SelectedStudyIds;
            

            if (addCount > 0) {
                
                // add map graphs in order
                foreach (var map in maps) {

                    var cs = new ChromStage(map, selectedStudyIds, this) { Visible = mapsToShow == null || mapsToShow.Contains(map.MapId) };

                    // A provisional selection of stages with any QTL; SelectChromStagesWithQtls at
                    // the end replaces it.
                    if (cs.Map.Qtls.Count > 0) {
                        cs.IsSelected = true;
                        lastSelectedOrderNo = cs.Map.OrderNo;
                    }

                    cs.MouseClicked += chromStage_MouseClicked;
                    panelGraphs.Controls.Add(cs);
                }
            }

            OnSelectedChromStagesChanged();
            SpreadChroms();
            RearrangeChromStages();
            RebuildColorIcons();
            foreach (var stage in this.ChromStages) {
                stage.ChangeStudyIds(selectedStudyIds);
                // When hidden ids are set, each stage hides those mappings; otherwise every QTL on
                // the stage is shown again.
                if (this.hiddenQtlMappingIds != null) {
                    stage.HideQtls(this.hiddenQtlMappingIds);
                }
                else {
                    stage.ShowAllQtls();
                }
            }
            SelectChromStagesWithQtls();
        }

        /// <summary>
        /// Load request keyed by map set id alone; Equals and GetHashCode both compare only
        /// MapSetId.
        /// </summary>
        private struct LoadMapsArgs : IEquatable<LoadMapsArgs> {

            public readonly NumId MapSetId;

            public LoadMapsArgs(NumId mapSetId) {

                this.MapSetId = mapSetId;
            }


            public bool Equals(LoadMapsArgs other) {
                return this.MapSetId.Equals(other.MapSetId);
            }

            public override bool Equals(object obj) {
                if (ReferenceEquals(null, obj)) {
                    return false;
                }

                // Rejects objects of any other type before the unboxing cast below.
                if (obj.GetType() != this.GetType()) {
                    return false;
                }

                return Equals((LoadMapsArgs)obj);
            }

            public override int GetHashCode() {
                return this.MapSetId.GetHashCode();
            }
        }

        /// <summary>
        /// Returns the cached list for the map set when DataStore has one. Otherwise it fetches
        /// from QtlDao and stores the result, so later loads of the same set skip the DAO.
        /// </summary>
        private IList<QtlMapModel> loadMaps_execute(LoadMapsArgs args) {

            IList<QtlMapModel> maps;
            if (DataStore.TryGetValue(args.MapSetId, out maps))
                return maps;

            maps = QtlDao.GetQtlMapsForMapSet(args.MapSetId, null);
            DataStore.Set(args.MapSetId, maps);

            return maps;
        }

        private void loadMaps_complete(LoadMapsArgs args, IList<QtlMapModel> results) {
            // No mapsToShow is passed, so every loaded map becomes a visible stage.
            DisplayMaps(MergeMaps(results));
        }

        private void QtlGraphControl_SizeChanged(object sender, EventArgs e) {
            // Stage heights depend on panelGraphs.Height, so the layout is recomputed on resize.
            RearrangeChromStages();
        }

        /// <summary>
        /// Passes the new study selection to every stage. The layout is then redone, because
        /// RearrangeChromStages recomputes the shared width from GetOptimumWidth, and the legend is
        /// rebuilt for the new studies.
        /// </summary>
        private void studyMapSetsControl_SelectionChanged(object sender, EventArgs e) {
            var select = SelectedStudyIds;
            foreach (var v in ChromStages) {
                v.ChangeStudyIds(select);
            }
            RearrangeChromStages();
            RebuildColorIcons();
        }

        private void studyMapSetsControl_SelectedMapSetChanged(object sender, EventArgs e) {
            ReloadMaps();
        }

        /// <summary>
        /// Pins and shows each selected visible map in MapStage, together with the QTL ids that
        /// stage currently shows. The plate limit is enforced only through this button being
        /// disabled.
        /// </summary>
        private void btnDisplayMaps_Click(object sender, EventArgs e) {
            if (this.MapStage == null) return;
            var maps = VisibleChromStages.Where(cs => cs.IsSelected).ToList();
            if (maps.Count == 0) {
                XtraMessageBox.Show(this, "No maps are selected", "Garvanor", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            foreach (var cs in maps) {
                var map = cs.Map;
                this.MapStage.SetMapPinned(map.MapId, true);
                this.MapStage.ShowMap(
                    new ShowMapInfo(new MapItem(map.MapId, map.MapName) { MapSet = new MapSetItem { MapSetId = map.MapSetId } }) { QtlsToShow = cs.GetShownQtlIds() });
            }
        }

        /// <summary>
        /// Deselects every stage, including hidden ones, and clears the range anchor. The refresh
        /// is optional so that callers which reselect right away can repaint once.
        /// </summary>
        private void ClearChromStageSelection(bool refresh) {
            foreach (var cs in ChromStages) {
                cs.IsSelected = false;
            }
            OnSelectedChromStagesChanged();
            lastSelectedOrderNo = null;
            if (refresh) {
                panelGraphs.Refresh();
            }
        }
        
        private void panelGraphs_MouseClick(object sender, MouseEventArgs e) {
            // Fires only for clicks on empty panel space between columns, and clears the
            // selection.
            ClearChromStageSelection(true);
        }

        private void chromStage_MouseClicked(ChromStage chromStage, MouseEventArgs mouseEvent) {
            // Only left clicks change the selection. ModifierKeys must match exactly, so
            // combinations such as Ctrl+Shift change nothing.
            if (mouseEvent.Button != MouseButtons.Left) return;
            
            // respond to mouse clicks with modifiers, like a list view would
            switch (ModifierKeys) {
                // range add
                case Keys.Shift:
                    // With no anchor, Shift selects every visible stage whose OrderNo is at or
                    // below the clicked one.
                    if (lastSelectedOrderNo == null) {
                        foreach (var cs in VisibleChromStages) {
                            cs.IsSelected = (cs.Map.OrderNo <= chromStage.Map.OrderNo);
                        }
                        panelGraphs.Refresh();
                    }
                    else if (chromStage.Map != null) {
                        // With an anchor, Shift selects the inclusive OrderNo range and deselects
                        // the rest. For example, anchor 3 and a click on 7 selects 3 to 7. The
                        // anchor does not move, so the next Shift click extends from the same
                        // point.
                        var orderFrom = Math.Min(lastSelectedOrderNo.Value, chromStage.Map.OrderNo);
                        var orderTo = Math.Max(lastSelectedOrderNo.Value, chromStage.Map.OrderNo);
                        foreach (var cs in VisibleChromStages) {
                            cs.IsSelected = cs.Map.OrderNo >= orderFrom && cs.Map.OrderNo <= orderTo;
                        }
                        panelGraphs.Refresh();
                    }
                    break;
                // toggle, removing this selection
                case Keys.Control:
                    // Ctrl toggles just this stage and moves the anchor to it.
                    chromStage.IsSelected = !chromStage.IsSelected;
                    chromStage.Refresh();
                    lastSelectedOrderNo = chromStage.Map.OrderNo;
                    break;
                // none, clear the whole selection
                case Keys.None:
                    // A plain click makes the clicked stage the only selection and the new anchor.
                    ClearChromStageSelection(false);
                    chromStage.IsSelected = true;
                    lastSelectedOrderNo = chromStage.Map.OrderNo;
                    panelGraphs.Refresh();
                    break;
            }
            OnSelectedChromStagesChanged();
        }

        /// <summary>
        /// Selects each visible stage that has a visible QTL from a selected study and deselects
        /// the others. The anchor ends on the last such stage in Controls order, or null if none
        /// qualifies.
        /// </summary>
        private void SelectChromStagesWithQtls() {
            var selectedStudies = SelectedStudyIds;
            lastSelectedOrderNo = null;
            foreach (var chromStage in VisibleChromStages) {
                chromStage.IsSelected = false;
                if (chromStage.Map.Qtls.Any(qmm => selectedStudies.Contains(qmm.Qtl.StudyId) && qmm.Qtl.IsVisible)) {
                    chromStage.IsSelected = true;
                    lastSelectedOrderNo = chromStage.Map.OrderNo;
                }
            }
            OnSelectedChromStagesChanged();
            panelGraphs.Refresh();
        }

        private void btnSelectAll_Click(object sender, EventArgs e) {
            SelectChromStagesWithQtls();
        }

        /// <summary>
        /// Sorts visible stages by OrderNo, then by natural map-name order, and gives all of them
        /// the largest optimum width. It places them at y = 10 with a step of width + 20. For
        /// example, optimum widths 30, 45 and 40 become 45 each, at x = 0, 65 and 130, with a panel
        /// width of 195. The sort changes positions only, not the order of Controls.
        /// </summary>
        private void RearrangeChromStages() {
            var cs = VisibleChromStages.ToList();
            if (cs.Count == 0) return;

            cs.Sort((cs1, cs2) => {
                var map1 = cs1.Map;
                var map2 = cs2.Map;

                int c = map1.OrderNo.CompareTo(map2.OrderNo);
                if (c == 0) {
                    return QualaraUtil.NaturalCompare(map1.MapName, map2.MapName, false);
                }
                return c;
            });
            int x = 0, w = 0;
            var wMax = cs.Select(chromStage => chromStage.GetOptimumWidth()).MaxOrDefault(23);
            foreach (var v in cs) {
                v.Width = wMax;
                v.Location = new Point(x, 10);
                v.Height = panelGraphs.Height - BOTTOMH;
                w = x + v.Width + BETWEEN_CHROMS;
                x += v.Width + BETWEEN_CHROMS;
            }
            panelGraphs.Width = w;
        }

        /// <summary>
        /// Unselected stages are only hidden; they stay in Controls and SetMapVisible can show them
        /// again.
        /// </summary>
        private void btnRemoveUnselected_Click(object sender, EventArgs e) {
            foreach (var cs in VisibleChromStages.Where(cs => !cs.IsSelected)) {
                cs.Visible = false;
            }
            RearrangeChromStages();
        }

        private void buttonShowHideMaps_Click(object sender, EventArgs e) {
            // Opens a modal dialog that is given this control.
            var f = new ShowHideQtlMapsForm(this) {};
            f.ShowDialog(this);
        }

        /// <summary>
        /// Toggles the first stage with the given map id, then redoes the layout, legend and button
        /// state. It returns false when no stage has that id.
        /// </summary>
        public bool SetMapVisible(NumId mapId, bool isVisible) {
            var cs = ChromStages.FirstOrDefault(c => c.Map.MapId == mapId);
            if (cs != null) {
                cs.Visible = isVisible;
                SpreadChroms();
                RearrangeChromStages();
                RebuildColorIcons();
                OnSelectedChromStagesChanged();
                return true;
            }
            return false;
        }

        private void btnResetPositions_Click(object sender, EventArgs e) {
            foreach (var cs in ChromStages) {
                cs.ResetPositions();
            }
        }

        /// <summary>
        /// Builds a map-name-to-QTLs table from every stage, hidden ones included, for the modal
        /// filter dialog. Dictionary.Add throws if two stages share a MapName.
        /// </summary>
        private void buttonHideQTLs_Click(object sender, EventArgs e) {
            var taxonNames = new Dictionary<string, IEnumerable<QtlMappingModel>>();

            foreach (var chromStage in this.ChromStages) {
                var currentMap = chromStage.Map;
                var mapName = currentMap.MapName;
                taxonNames.Add(mapName, chromStage.GetQtls());
            }   
            // Without a model, the dialog receives no map set item.
            var mapSetItem = this.Model != null ? this.TreeStore.LoadMapSet(Model.SelectedMapSetId) : null;

            var showHideQtlForm = new QtlFilterForm(taxonNames, this, mapSetItem);
            showHideQtlForm.ShowDialog();
        }

        /// <summary>
        /// Stage whose right edge is being dragged; MouseDown sets it and MouseUp clears it.
        /// </summary>
        private Control expandingControl = null;

        private void panelGraphs_MouseMove(object sender, MouseEventArgs e) {
            // While dragging with the left button, the width follows the cursor; for example, left
            // 60 and mouse x 130 give width 70. The old bounds widened by 12 px and the new bounds
            // widened by 2 px are invalidated, so the separator line drawn at Right + 2 is erased
            // and redrawn. Without the left button, the columns are repacked.
            if (expandingControl != null) {
                Cursor.Current = Cursors.SizeWE;
                if ((e.Button & MouseButtons.Left) > 0) {
                    var r = expandingControl.Bounds;
                    r.Inflate(12, 0);
                    panelGraphs.Invalidate(r);

                    expandingControl.Width = e.X - expandingControl.Left;

                    r = expandingControl.Bounds;
                    r.Inflate(2, 0);
                    panelGraphs.Invalidate(r);
                    expandingControl.Refresh();
                }
                else {
                    Cursor.Current = Cursors.Default;
                    SpreadChroms();
                }
            }
            else {
                // When not dragging, the resize cursor appears within 10 px of any visible stage's
                // right edge.
                if (VisibleChromStages.Any(cs => Math.Abs(e.X - cs.Right) < 10)) {
                    Cursor.Current = Cursors.SizeWE;
                }
                else {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Packs visible stages left to right in Controls order, keeping each one's own width,
        /// unlike RearrangeChromStages, which makes them equal. For example, widths 70 and 45 give
        /// x = 0 and 90, with a panel width of 155.
        /// </summary>
        private void SpreadChroms() {
            var x = OFFSET_X;
            foreach (var cs in VisibleChromStages) {
                cs.Left = x;
                x += cs.Width + BETWEEN_CHROMS;
            }
            panelGraphs.Width = x;
            Invalidate();
        }

        private void panelGraphs_MouseUp(object sender, MouseEventArgs e) {
            if (expandingControl != null) {
                // Repacks so the columns to the right shift to fit the new width, then ends the
                // drag.
                SpreadChroms();
                expandingControl = null;
            }
        }

        private void panelGraphs_Paint(object sender, PaintEventArgs e) {
            foreach (var cs in VisibleChromStages) {
                // Gray separator 2 px right of each visible stage, marking its draggable edge.
                e.Graphics.DrawLine(Pens.Gray, cs.Right + 2, cs.Top, cs.Right + 2, cs.Bottom);
            }
        }

        private void panelGraphs_MouseDown(object sender, MouseEventArgs e) {
            // The first visible stage within 10 px of the click wins; only the left button starts
            // a drag.
            foreach (var cs in VisibleChromStages) {
            if (Math.Abs(e.X - cs.Right) < 10) {
                    Cursor.Current = Cursors.SizeWE;
                    if ((e.Button & MouseButtons.Left) > 0) {
                        expandingControl = cs;
                    }
                    return;
                }
            }
        }

        public void SetStatusText(string text) {
            // Null becomes an empty string.
            statusLabel.Text = string.IsNullOrEmpty(text) ? "" : text;
        }

        public void SpreadQtlElements() {
            // Toggles the static QtlElement.ShowName flag shared by all QTL elements, so calling
            // this twice restores the previous state. Each stage then re-spreads its elements and
            // repaints.
            Garvanor.Elements.QtlElement.ShowName = !Garvanor.Elements.QtlElement.ShowName;

            var cs = ChromStages;
            if (cs != null) {
                foreach (var chromStage in cs) {
                    chromStage.SpreadQtlElements();
                    chromStage.Invalidate();
                }
            }
        }

        /// <summary>
        /// One row of map summary data per stage.
        /// </summary>
        internal class QtlMapCountInfo {
            public NumId MapId;
            public string MapName;
            public int QtlCount;
            public bool Visible;
        }
        /// <summary>
        /// Lazy sequence over all stages, hidden ones included. QtlCount counts mappings from the
        /// selected studies whatever the QTL's visibility, and the study set is captured once at
        /// call time.
        /// </summary>
        internal IEnumerable<QtlMapCountInfo> GetMapInfos() {
            var studyIds = SelectedStudyIds;
            return ChromStages.Select(chromStage => new QtlMapCountInfo() { 
                MapId = chromStage.Map.MapId, 
                MapName = chromStage.Map.MapName, 
                QtlCount = chromStage.Map.Qtls.Where(qmm => studyIds.Contains(qmm.Qtl.StudyId)).Count(), 
                Visible = chromStage.Visible });
        }

        private void buttonBack_Click(object sender, EventArgs e) {
            // Reopens the search form synced to the current studies instead of applying a new
            // filter.
            ActivateSearch(new SearchArgs(SearchArgs.SearchMode.SyncWithExistingSearch, null));
        }

        /// <summary>
        /// Repeats the counting done in OnSelectedChromStagesChanged and picks a message by how
        /// many other maps are displayed. For example, with none displayed and 13 selected, it says
        /// to deselect at least 3 maps. With 1 displayed and 12 selected, {2} becomes " and
        /// deselect 2 maps," and {3} becomes "3 maps".
        /// </summary>
        private void linkLabelTooManyMaps_Click(object sender, EventArgs e) {
            var selectedMapIds = SelectedChromStages.Select(scs => scs.Map).Select(map => map.MapId).ToList();
            var displayedPlateIds = MapStage.GetDisplayedPlates().Where(dp => !selectedMapIds.Contains(dp.MapId)).ToList();
            var message = string.Empty;

            switch (displayedPlateIds.Count) {
                case 0:
                    message = string.Format(TOO_MANY_MAPS_NO_MAPS_DISPLAYED_MESSAGE_FORMAT,
                                            selectedMapIds.Count, MAXIMUM_PLATES, selectedMapIds.Count-MAXIMUM_PLATES == 1 ? "1 map" : $"{selectedMapIds.Count-MAXIMUM_PLATES} maps");
                    break;
                case 1:
                    message = string.Format(TOO_MANY_MAPS_ONE_MAP_DISPLAYED_MESSAGE_FORMAT,
                                            MAXIMUM_PLATES, selectedMapIds.Count,
                                            selectedMapIds.Count == MAXIMUM_PLATES ? string.Empty : $" and deselect {(selectedMapIds.Count-MAXIMUM_PLATES == 1 ? "1 map," : $"{selectedMapIds.Count-MAXIMUM_PLATES} maps,")}",
                                            selectedMapIds.Count + displayedPlateIds.Count - MAXIMUM_PLATES == 1 ? "1 map" : $"{selectedMapIds.Count + displayedPlateIds.Count - MAXIMUM_PLATES} maps");
                    break;
                default:
                    // With exactly one map selected, the count to close is displayed minus limit
                    // plus one; for example, 12 displayed gives 3. With no map selected, the
                    // message stays empty.
                    if (selectedMapIds.Count == 1) {
                        message = string.Format(TOO_MANY_MAPS_ONE_MAP_SELECTED_MESSAGE_FORMAT,
                                                displayedPlateIds.Count - MAXIMUM_PLATES + 1);
                    } else if (selectedMapIds.Count > 1) {
                        message = string.Format(TOO_MANY_MAPS_MAPS_DISPLAYED_MESSAGE_FORMAT,
                                                MAXIMUM_PLATES, displayedPlateIds.Count,
                                                selectedMapIds.Count > 1
                                                    ? $"{selectedMapIds.Count} maps are selected"
                                                    : "1 map is selected",
                                                selectedMapIds.Count + displayedPlateIds.Count - MAXIMUM_PLATES);
                    }
                    break;
            }

            XtraMessageBox.Show(LookAndFeel, this, message, "Unable to display selected maps");
        }

        /// <summary>
        /// Placeholders: {0} is the selected count, {1} the limit and {2} the number of maps to
        /// deselect.
        /// </summary>
        private const string TOO_MANY_MAPS_NO_MAPS_DISPLAYED_MESSAGE_FORMAT = "{0} maps are selected, you can only display {1} maps at a time. Deselect at least {2} to enable the \"Display Selected Maps\" button.";
        /// <summary>
        /// {0} is the number of displayed maps to close.
        /// </summary>
        private const string TOO_MANY_MAPS_ONE_MAP_SELECTED_MESSAGE_FORMAT = "Too many maps other than those currently selected are already being displayed. Close at least {0} maps to enable the \"Display Selected Maps\" button.";
        /// <summary>
        /// {0} is the limit, {1} the selected count, {2} an optional deselect phrase and {3} the
        /// number of maps to close or deselect.
        /// </summary>
        private const string TOO_MANY_MAPS_ONE_MAP_DISPLAYED_MESSAGE_FORMAT = "You can only display {0} maps at a time. {1} maps are selected and another map is being displayed. Close the currently displayed map{2} or deselect {3} to enable the \"Display Selected Maps\" button.";
        /// <summary>
        /// {0} is the limit, {1} the displayed count, {2} the selected phrase and {3} the total
        /// over the limit.
        /// </summary>
        private const string TOO_MANY_MAPS_MAPS_DISPLAYED_MESSAGE_FORMAT = "You can only display {0} maps at a time.{2} and another {1} maps are being displayed. Close or deselect a combination of {3} map(s) to enable the \"Display Selected Maps\" button.";

        // ReSharper disable once InconsistentNaming
        public void ShowHideQtl(QtlModel qtl, bool toShow) {
            // Forwarded to every stage, hidden ones included.
            foreach(var chromStage in ChromStages)
                chromStage.ShowHideQtl(qtl, toShow);
        }
        
        public void ShowOnlyTheseQtls(IEnumerable<NumId> qtlIds) {
            // Materialises the ids once so each stage does not re-enumerate the source; an
            // existing list is reused as is.
            var ids = qtlIds as IList<NumId> ?? qtlIds.ToList();
           
            ChromStages.ForEach(stage => stage.ShowOnlyTheseQtls(ids));            
        }
        // ReSharper disable once InconsistentNaming
        public bool IsQtlVisible(QtlModel qtl) {
            // True when any visible stage reports the QTL as visible.
            return VisibleChromStages.Any(stage => stage.IsQtlVisible(qtl));
        }

        public bool IsFiltered {
            // The getter checks only visible stages, while the setter applies to every stage.
            get { return VisibleChromStages.Any(stage => stage.IsFiltered); }
            set { ChromStages.ForEach(stage => stage.IsFiltered=value); }            
        }
        public void Relevel() {
            // Forwarded to every stage, hidden ones included.
            ChromStages.ForEach(stage => stage.Relevel());
        }
    }
}
