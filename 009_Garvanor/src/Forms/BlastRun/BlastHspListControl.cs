/*
 * Shows the BLAST HSP results of a run in a quick-search grid and keeps it in step with a
 * BlastHitDetailsController in both directions. The constructor defines the columns and data
 * source. The controller pushes changes in through HandleDataChanged and HandleBusyChanged; rows
 * are rebuilt only when the result list really differs, and the controller's selected HSP ids are
 * then mirrored into the grid. User selection and filter changes flow back through
 * Controller.Select and FilterHspIdsList. The handleSelection flag is shared by both paths so that
 * a selection made in code is not echoed back to the controller, and Controller must be assigned
 * before data or filter events arrive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara;
using Qualara.Blast;
using Qualara.Common;
using Qualara.Db;
using Qualara.Collections.Generic;
using Qualara.GUI;
using TorleNex.DevEx;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Utils;
using Garvanor.IoC;
using Garvanor.Config;
using Garvanor.Forms.Annot;
using NorveRel.Blast;
using TorleNex;
using TorleNex.Common;
using TorleNex.Grid;
using NorveRel.Plate;
using QuickSearchGrid = Qualara.GUI.QuickSearchGrid;

namespace Garvanor.Forms.BlastRun
{
    using Blast = Qualara.Blast.Blast;

    [Description("Displays the grid of blast HSPs for a blast run")]
    public partial class BlastHspListControl : DevExpress.XtraEditors.XtraUserControl, IBlastView, ISavedStateProvider
    {
        /// <summary>
        /// Grid field names; they are passed as the first FieldInfo argument, which the link
        /// handler reads back as the field's PropertyName on BlastHspResult.
        /// </summary>
        private const string ANNOT_ID = "AnnotId";
        private const string GENE_NAME = "SubjectName";
        private const string MAP_NAME = "MapName";
        private const string MAPSET_NAME = "MapSetName";
        private const string FRAME = "Frame";
        private const string QUERY_NAME = "QueryName";
        private const string ORDER_NO = "OrderNo";
        private const string IDENTITY = "PercentIdentity";
        /// <summary>
        /// Identity percentages mapped to the low end of the identity colour scale; blastn uses the
        /// higher floor.
        /// </summary>
        private const double MIN_IDENTITY_PERC = 30;
        private const double MIN_IDENTITY_PERC_BLASTN = 70;

        /// <summary>
        /// Captured on each RebuildHits; null when there is no run, which selects the non-blastn
        /// threshold.
        /// </summary>
        private Blast.BlastTypes? blastType;
        /// <summary>
        /// False while the grid selection is being changed from code, so grid_SelectionChanged does
        /// not report it back to the controller.
        /// </summary>
        private bool handleSelection;
        /// <summary>
        /// Hash code of each HSP keyed by its Id, taken at the last rebuild, so AnyItemsChanged can
        /// detect items changed in place.
        /// </summary>
        private IDictionary<NumId, int> itemsHashCodes;
        private const BlastHitDetailsController.Items ITEMS_OF_INTEREST = BlastHitDetailsController.Items.Maps | BlastHitDetailsController.Items.Hsps;

        #region Properties

        /// <summary>
        /// Write-only from outside; HandleDataChanged, RebuildHits and the filter path dereference
        /// it without a null check.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public BlastHitDetailsController Controller { private get; set; }

        /// <summary>
        /// Null when the grid holds no list of BlastHspResult.
        /// </summary>
        public IList<BlastHspResult> Items => grid.Items as IList<BlastHspResult>;

        #endregion

        /// <summary>
        /// Read once when the control is created; later changes to the setting do not affect this
        /// instance.
        /// </summary>
        private bool showInternalIds = Properties.Settings.Default.ShowInternalIds;

        public BlastHspListControl()
        {
            InitializeComponent();

            handleSelection = true;

            // In the designer no columns, settings or handlers are set up.
            if (GuiUtils.IsDesignMode(this)) return;

            var fields = new QuickSearchGrid.FieldList
            {
                new QuickSearchGrid.FieldInfo(QUERY_NAME, "Query", typeof(string), true),
                new QuickSearchGrid.FieldInfo("QueryLength", "Query Length", typeof(int?), false) { ValueFormat = "N0" },
                new QuickSearchGrid.FieldInfo(MAPSET_NAME, "MapSet", typeof(string), true),
                new QuickSearchGrid.FieldInfo(MAP_NAME, "Map", typeof(string), true),
                new QuickSearchGrid.FieldInfo(GENE_NAME, "Gene ID", typeof(string), true),
                new QuickSearchGrid.FieldInfo(ANNOT_ID, "Annot ID", typeof(NumId), true) { Widget = QuickSearchGrid.FieldInfo.WidgetType.Link },
                new QuickSearchGrid.FieldInfo("GenomeDnaId", "Genome DNA ID", typeof(NumId), false),
                new QuickSearchGrid.FieldInfo(IDENTITY, "Identity", typeof(double), true) { ValueFormat = "N1", HAlignment = HorizontalAlignment.Left },
                new QuickSearchGrid.FieldInfo("SubjectStart1", "Genome Start", typeof(int?), true) { ValueFormat = "N0" },
                new QuickSearchGrid.FieldInfo("SubjectEnd1", "Genome End", typeof(int?), true) { ValueFormat = "N0" },
                new QuickSearchGrid.FieldInfo("QueryStart1", "Query Start", typeof(int?), false) { ValueFormat = "N0" },
                new QuickSearchGrid.FieldInfo("QueryEnd1", "Query End", typeof(int?), false) { ValueFormat = "N0" },
                new QuickSearchGrid.FieldInfo("Length", "Length", typeof(int), true) { ValueFormat = "N0" },
                new QuickSearchGrid.FieldInfo("ScoreInt", "Score", typeof(int?), true) { ValueFormat = "N0",
                    ToolTipPropertyName = "Score", ToolTipDataType =  typeof(double?), ToolTipFormat = "{0:N3}" },
                new QuickSearchGrid.FieldInfo("EValue", "E-Value", typeof(double?), true) { ValueFormat = "g1" },
                new QuickSearchGrid.FieldInfo(FRAME, FRAME, typeof(int?), true),
                new QuickSearchGrid.FieldInfo(ORDER_NO, "Order", typeof(int?), false),
            };

            // Applies the saved column visibility string on top of the default visible flags given
            // above.
            fields.ParseFieldVisibilityString(Properties.Settings.Default.BlastHspListControl_gridFields, false);

            Hades.Get<FeatureManager>().CheckIdFields(fields, ANNOT_ID);

            grid.DataSource = new QuickSearchDataSourceEx
            {
                ItemType = typeof(BlastHspResult),
                Fields = fields,
            };
            grid.CellWidgetHandler = this.grid_cellWidget;
            grid.GridSortHandler = this.grid_Sort;
            grid.FilterChanged += this.grid_FilterChanged;
        }

        /// <summary>
        /// Returning null leaves the comparison to the grid; only MapName gets a natural
        /// comparison, so "Map2" sorts before "Map10".
        /// </summary>
        private int? grid_Sort(object row1, object row2, string fieldName)
        {
            if (!Equals(MAP_NAME, fieldName)) return null;
            var item1 = row1 as BlastHspResult;
            var item2 = row2 as BlastHspResult;
            if (item1 == null || item2 == null) return null;
            return QualaraUtil.NaturalCompare(item1.MapName, item2.MapName);
        }

        private void grid_cellWidget(ICellWidgetEventArgs e)
        {
            if (e.FieldName.Equals(IDENTITY))
            {
                // The identity is rescaled so the threshold maps to 0 and 100% to 1, e.g. blastn
                // 85% gives (85-70)/30 = 0.5, other types 65% gives (65-30)/70 = 0.5.
                double minIdentity = blastType == Blast.BlastTypes.blastn ? MIN_IDENTITY_PERC_BLASTN : MIN_IDENTITY_PERC;
                double identity = e.FieldValue == null ? 0
                    : ((double)e.FieldValue - minIdentity) / (100-minIdentity);
                // Values below the threshold go negative and are clamped to 0; a null value also
                // gives the minimum colour.
                identity = identity.Clamp(0, 1);
                // Both bar ends use the same blended colour, so the bar is a single shade for that
                // row.
                Color identityColor = Properties.Settings.Default.BlastIdentityColorMin.BlendedWith(
                    Properties.Settings.Default.BlastIdentityColorMax, identity);
                QuickSearchGrid.FieldInfo.WidgetSettings widgetSettings = new QuickSearchGrid.FieldInfo.WidgetSettings
                {
                    PercentView = true,
                    BarStartColor = identityColor,
                    BarEndColor = identityColor,
                };
                e.WidgetSettings = widgetSettings;
                e.Widget = QuickSearchGrid.FieldInfo.WidgetType.Progress;
            }
        }

        // Called after the tab has changed or selection changed in parent controls.
        // Setting anything on Items' props must be wrapped by handleSelection = false/= true due to SelectionChanged event.
        public void HandleDataChanged(
            BlastHitDetailsController.Items loadedItems,
            BlastHitDetailsController.Items selectedItems)
        {
            // The previous flag is kept and restored in finally, so nested calls and the early
            // return below leave it as it was.
            var oldHandleSelection = handleSelection;
            handleSelection = false;
            try
            {
                bool alignedSeqsChanged = false;
                // Rows are rebuilt when maps or HSPs were loaded, or when the aligned-sequence
                // selection changed.
                if ((loadedItems & (BlastHitDetailsController.Items.Maps | BlastHitDetailsController.Items.Hsps)) != 0
                    || (selectedItems & BlastHitDetailsController.Items.AlignedSeqs) != 0)
                {
                    RebuildHits();

                    // Set for any rebuild, which forces the grid selection and the query column to
                    // be refreshed.
                    alignedSeqsChanged = true;
                }

                // An HSP selection change is mirrored only if the caller had not already
                // suppressed selection handling.
                if (alignedSeqsChanged
                    || oldHandleSelection && (selectedItems & BlastHitDetailsController.Items.Hsps) != 0)
                {
                    var items = grid.Items as IList<BlastHspResult>;

                    // Returning here still restores the flag in finally but skips
                    // ShowHideQueryName.
                    if (items == null) return;
                    var selectedIds = Controller.Selection.SelectedHspIds;
                    if (selectedIds == null || selectedIds.Count == 0)
                    {
                        grid.SelectNone();
                    }
                    else
                    {
                        var indexes = items.IndexesWhere(item => selectedIds.Contains(item.Hsp.Id)).ToArray();
                        var gridIndexes = QualaraUtil.CastList<int>(grid.SelectedRowIndexes);
                        // The selection is reassigned only when it differs, avoiding needless
                        // selection events and scrolling.
                        if (!indexes.ContainsSameElements(gridIndexes))
                        {
                            grid.SelectedRowIndexes = indexes;
                            // Scrolls the first matching row into view.
                            if (indexes.Length > 0)
                                grid.MakeRowVisible(indexes[0]);
                        }
                    }
                }

                if (alignedSeqsChanged)
                {
                    ShowHideQueryName();
                }
            }
            finally
            {
                handleSelection = oldHandleSelection;
            }
        }

        /// <summary>
        /// The query column is shown only when more than one aligned sequence exists.
        /// </summary>
        private void ShowHideQueryName()
        {
            var queryField = grid.Fields[QUERY_NAME];
            if (queryField != null)
                queryField.Visible = Controller.CountAlignedSequences() > 1;
        }

        private void RebuildHits()
        {
            // Updated even when the items have not changed, so the identity colours follow the
            // current run.
            blastType = Controller.BlastRun?.BlastType;
            var hspResults = Controller.GetVisibleHspResults();
            var oldItems = grid.Items as IList<BlastHspResult>;
            // Skips resetting items, columns, sort and widths when nothing changed.
            if (!AnyItemsChanged(oldItems, hspResults))
                return;
            bool multipleMapSets = false;
            var meta = Controller.BlastResultMeta as BlastVsMultipleTargetsResultMeta;
            // The MapSet column is shown only for multi-target results with more than one map set.
            if ((meta?.MapSetIds != null) && (meta.MapSetIds.Count > 1))
                multipleMapSets = true;

            // Genes exist when any HSP's parent is a RealTimeBlastHitResult with a valid AnnotId.
            bool hasGenes = hspResults.Select(item => new { item, rh = item.Parent as RealTimeBlastHitResult })
                .Where(a => a.rh != null && a.rh.AnnotId.IsValid)
                .Select(a => a.rh).Any();
            // Only the first 100 rows are checked, so frames that appear only later do not show
            // the Frame column.
            bool hasFrames = hspResults.Take(100).Where(item => item.Frame != null).Any();
            using (grid.PerformUpdate())
            {
                grid.Fields[ANNOT_ID].Visible = hasGenes && showInternalIds;
                grid.Fields[GENE_NAME].Visible = hasGenes;
                if (hasGenes)
                {
                    // With gene data present no field is masked; otherwise the two gene fields are
                    // added to the masked list, each at most once.
                    grid.MaskedFieldNames = null;
                }
                else
                {
                    if (grid.MaskedFieldNames == null)
                        grid.MaskedFieldNames = new List<string>();
                    if (!grid.MaskedFieldNames.Contains(ANNOT_ID))
                        grid.MaskedFieldNames.Add(ANNOT_ID);
                    if (!grid.MaskedFieldNames.Contains(GENE_NAME))
                        grid.MaskedFieldNames.Add(GENE_NAME);
                }

                grid.Fields[FRAME].Visible = hasFrames;

                grid.Fields[MAPSET_NAME].Visible = multipleMapSets;

                grid.Items = hspResults;

                // ToDictionary throws ArgumentException if two results share an Id.
                itemsHashCodes = hspResults.ToDictionary(x => x.Id, x => x.GetHashCode());

                // always sort by this ordering
                grid.SortBy(new[] { new KeyValuePair<string, ListSortDirection>(ORDER_NO, ListSortDirection.Ascending) });

                // Column widths are refitted to the new rows.
                grid.AutoFitColumns(null, false);

                // The new rows may be partly hidden by an active filter, so the controller's
                // filtered list is refreshed.
                UpdateFilteredHspsOnController();
            }
        }

        /// <summary>
        /// Lists that are the same reference count as unchanged; a null on one side or a different
        /// count counts as changed. Otherwise rows are compared by position on Id and, where a
        /// snapshot exists, on hash code; e.g. the same Ids in a new order, or an item whose hash
        /// differs from the snapshot, returns true. Only the first 100,000 rows are compared.
        /// </summary>
        private bool AnyItemsChanged(IList<BlastHspResult> oldItems, IList<BlastHspResult> items)
        {
            if (ReferenceEquals(oldItems, items)) return false;
            if (oldItems == null) return items != null;
            if (items == null) return true;
            if (oldItems.Count != items.Count) return true;
            int hash = 0;
            for (int i = 0; i < items.Count && i < 100_000; i++)
            {
                var item = items[i];
                if (oldItems[i].Id != item.Id
                    || itemsHashCodes?.TryGetValue(item.Id, out hash) == true && hash != item.GetHashCode())
                    return true;
            }

            return false;
        }

        public void HandleBusyChanged(BlastHitDetailsController.Items busyItems)
        {
            // The spinner shows while hits or HSPs load; the map column shows its own busy state
            // while maps load.
            grid.SpinnerVisible = (busyItems & (BlastHitDetailsController.Items.Hits | BlastHitDetailsController.Items.Hsps)) != 0;
            var mapField = grid.Fields[MAP_NAME];
            if (mapField != null)
                mapField.Busy = (busyItems & BlastHitDetailsController.Items.Maps) != 0;
        }

        private void grid_SelectionChanged(object sender, EventArgs e)
        {
            // Ignores selection changes raised while the grid is updated from code.
            if (handleSelection)
                HandleGridSelectionChanged();
        }

        private void grid_FilterChanged(object sender, EventArgs e)
        {
            UpdateFilteredHspsOnController();
        }

        /// <summary>
        /// When filtered, the Ids of the displayed rows are sent to the controller; otherwise null
        /// is sent.
        /// </summary>
        private void UpdateFilteredHspsOnController()
        {
            if (grid.IsFiltered)
            {
                var items = grid.GetDisplayedItems<BlastHspResult>();
                Controller.FilterHspIdsList(items?.Select(x => x.Id).ToList());
            }
            else
            {
                Controller.FilterHspIdsList(null);
            }
        }

        private void HandleGridSelectionChanged()
        {
            if (Controller == null)
                return;

            var selectedItems = grid.GetSelectedItems<BlastHspResult>();
            IEnumerable<BlastHspResult> items = selectedItems ?? Enumerable.Empty<BlastHspResult>();
            // Materialised because the sequence is enumerated twice below.
            items = items.ToArray();

            var oldHandleSelection = handleSelection;
            // Suppressed while the controller processes the selection, in case it calls back into
            // this control.
            handleSelection = false;
            Controller.Select(new BlastSelection
            {
                SelectedHspIds = items.Select(r => r.Id).ToList(),
                SelectedMapIds = items.Select(item => new { item, parent = item.Parent })
                .Where(a => a.parent != null)
                .Select(a => new { a, map = a.parent.MapItem })
                .Where(a => a.map != null)
                .Select(a => a.map.MapId).ToList(),
            });
            handleSelection = oldHandleSelection;
        }

        public void CopyToClipboard()
        {
            grid.CopyToClipboard(true, false);
        }

        #region Interface

        private void grid_CellLinkClicked(object sender, CellLinkClickedEventArgs e)
        {
            // Only Annot ID links open the annotation details, and only when the row has a
            // real-time parent and a map item.
            if (!Equals(ANNOT_ID, e.Field.PropertyName))
                return;
            var hspItem = e.RowItem as BlastHspResult;
            if (hspItem == null || hspItem.Parent == null || hspItem.RealTimeBlastParent == null || hspItem.Parent.MapItem == null)
                return;
            AnnotDetailsForm.ShowForm(hspItem.RealTimeBlastParent.AnnotId, hspItem.Parent.MapItem.MapId, hspItem.Parent.MapItem.MapSetId, null,
                MainForm.MapStage, MainForm.MainFormInstance);
        }

        public bool CollectControlState(out object state)
        {
            state = null;
            // Collects the field layout when grid and Fields exist; the method returns false
            // whatever is collected.
            grid?.Fields?.CollectControlState(out state);
            return false;
        }

        public void RestoreControlState(object state)
        {
            // Does nothing if the grid or its fields are null.
            grid?.Fields?.RestoreControlState(state);
        }

        #endregion

    }
}
