/*
 * A dialog that edits which maps appear on one axis of a synteny matrix, and in what order. The
 * controller calls Update, which goes through UIThread to DoUpdate; DoUpdate pulls this axis's
 * available and displayed maps, and FilterMaps splits them into the left "available" grid and the
 * right "selected" grid. The ordered selectedMaps set is the shared state: Add, Remove, Move Up
 * and Move Down edit it, then UpdateSelectedMaps refreshes the grids and sends the new list back
 * to the controller with SetMaps. ToggleButtons runs again after each update and grid selection
 * change so the buttons match what is selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Qualara;
using Qualara.Common;
using Qualara.Collections.Generic;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Threading;
using NorveRel.MultiMap;
using Garvanor.Controls.MultiMap;

namespace Garvanor.Controls.SyntenyMatrix
{
    [Description("Edits a single axis of the Synteny Marix")]
    public partial class EditAxisMapsForm : DevExpress.XtraEditors.XtraForm, IMultiMapView
    {
        /// <summary>
        /// Set once in the constructor; it picks the X or Y getters in DoUpdate and which SetMaps
        /// argument receives selectedMaps.
        /// </summary>
        private bool xAxis;
        /// <summary>
        /// Every map the controller offers for this axis; the available grid shows those not in
        /// selectedMaps, in this list's order.
        /// </summary>
        private IList<IVarietyLine> allMaps;

        /// <summary>
        /// Ordered selection for the axis; MoveSelectedMaps uses the selected grid's row indexes
        /// directly as positions in it.
        /// </summary>
        private readonly LinkedSet<IVarietyLine> selectedMaps;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IMultiMapControllerBase ParentController { get; set; }

        /// <summary>
        /// For example xAxis true and title "Set A" give the caption "X Axis: Set A"; a null or
        /// empty title gives just "X Axis" or "Y Axis".
        /// </summary>
        public EditAxisMapsForm(bool xAxis, string title)
        {
            InitializeComponent();
            this.xAxis = xAxis;
            var text = xAxis ? "X Axis" : "Y Axis";
            if (!string.IsNullOrEmpty(title))
            {
                text += ": " + title;
            }
            Text = text;

            selectedMaps = new LinkedSet<IVarietyLine>();

            // In the designer the grids are left unconfigured, but selectedMaps is created before
            // this return so it is never null.
            if (GuiUtils.IsDesignMode(this))
                return;

            ConfigureGrid(gridAvailable);
            ConfigureGrid(gridSelected);

            ToggleButtons();
        }

        /// <summary>
        /// Gives the grid two columns, the map name and the feature count shown with thousands
        /// separators (N0), and declares IVarietyLine as the row item type.
        /// </summary>
        private void ConfigureGrid(TorleNex.Grid.QuickSearchGridEx grid)
        {
            grid.Fields = new FieldList
            {
                new FieldInfo("MapName", "Map", typeof(string), true),
                new FieldInfo("FeatureCount", "# Features", typeof(int?), false) { ValueFormat = "N0" },
            };
            grid.DataSource.ItemType = typeof (IVarietyLine);
        }

        public MultiMapUpdate SupportedUpdates
        {
            get
            {
                return MultiMapUpdate.DisplayedLines | MultiMapUpdate.AvailableLines |
                       MultiMapUpdate.SortOrder | MultiMapUpdate.Features;
            }
        }

        public void Update(MultiMapUpdate updates)
        {
            this.UIThread(() => DoUpdate(updates));
        }

        private void DoUpdate(MultiMapUpdate updates)
        {
            // Only a synteny controller has the per-axis getters; with any other controller, or
            // none, nothing changes, not even the buttons.
            var controller = ParentController as MultiMapSyntenyController;
            if (controller == null)
                return;

            var shouldFilter = false;

            IList<IVarietyLine> newSelectedMaps = null;
            if ((updates | MultiMapUpdate.AvailableLines) != 0)
            {
                allMaps = xAxis ? controller.GetAvailableXAxisMaps() : controller.GetAvailableYAxisMaps();
                shouldFilter = true;
            }
            
            if ((updates | MultiMapUpdate.DisplayedLines) != 0)
            {
                var selected = xAxis ? controller.GetXAxisMaps() : controller.GetYAxisMaps();
                // A null selection becomes an empty list, which FilterMaps treats as clearing the
                // selection, so all of allMaps goes to the available grid.
                if (selected == null)
                    selected = new List<IVarietyLine>();

                newSelectedMaps = selected;
                shouldFilter = true;
            }

            if (shouldFilter)
                FilterMaps(newSelectedMaps);

            ToggleButtons();
        }


        /// <summary>
        /// The first check covers an explicit empty list and a null list with nothing already
        /// selected; both clear the selection and show every map as available. Otherwise a non-null
        /// list replaces selectedMaps and the selected grid, while null keeps the current selection
        /// and refreshes only the available grid. Example: allMaps [A,B,C,D] with selection [C,A]
        /// gives available [B,D] and selected grid [C,A].
        /// </summary>
        private void FilterMaps(IList<IVarietyLine> newSelectedMaps)
        {
            if ((newSelectedMaps != null && newSelectedMaps.Count == 0) ||
                (newSelectedMaps == null && selectedMaps.Count == 0))
            {
                selectedMaps.Clear();
                SetItems(gridAvailable, allMaps);
                gridSelected.Items = null;
                return;
            }

            var available = new List<IVarietyLine>();
            if (newSelectedMaps != null)
            {
                selectedMaps.Clear();
                selectedMaps.AddRange(newSelectedMaps);
            }

            foreach (var map in allMaps)
            {
                if (!selectedMaps.Contains(map))
                    available.Add(map);
            }

            SetItems(gridAvailable, available);
            if (newSelectedMaps != null)
                SetItems(gridSelected, newSelectedMaps);
        }

        /// <summary>
        /// Items is left alone when the grid already holds the same number of rows and each row
        /// matches the new one at the same position on LineId and FeatureCount, so an unchanged
        /// list does not rebuild the grid. Example: shown [A(10), B(5)] against new [A(10), B(6)]
        /// differs at index 1, so Items is replaced. A null list is always assigned.
        /// </summary>
        private void SetItems(TorleNex.Grid.QuickSearchGridEx grid, IList<IVarietyLine> lines)
        {
            using (grid.PerformUpdate())
            using (grid.PreserveSelection())
            {
                if (lines != null)
                {
                    var items = grid.Items as IList<IVarietyLine>;
                    if (items != null && items.Count == lines.Count)
                    {
                        var refresh = false;
                        for (var n = 0; n < items.Count; n++)
                        {
                            var line1 = items[n];
                            var line2 = lines[n];
                            if (line1.LineId == line2.LineId && line1.FeatureCount == line2.FeatureCount)
                                continue;
                        
                            refresh = true;
                            break;
                        }
                        if (!refresh)
                            return;
                    }
                }

                grid.Items = lines;
            }
        }

        private IList<IVarietyLine> GetSelectedMaps(TorleNex.Grid.QuickSearchGridEx grid)
        {
            return grid.SelectedItems.CastList<IVarietyLine>();
        }

        private void ToggleButtons()
        {
            var availSel = GetSelectedMaps(gridAvailable);
            var selSel = GetSelectedMaps(gridSelected);

            // Add needs a selection in the available grid; Remove needs one in the selected grid.
            buttonAdd.Enabled = availSel != null ? availSel.Count > 0 : false;
            if (selSel != null && selSel.Count > 0)
            {
                buttonRemove.Enabled = true;

                var selRowIndexes = gridSelected.SelectedRowIndexes.CastList<int>();
                if (selRowIndexes != null && selRowIndexes.Count > 0)
                {
                    var selectedCount = (gridSelected.Items as IList<IVarietyLine>)?.Count ?? 0;
                    // Up is disabled if any selected row is the first and Down if any is the last,
                    // which keeps the swaps in MoveSelectedMaps inside the list. Example: 4 rows
                    // with rows 1 and 3 selected leaves Up enabled and disables Down, because 3 >=
                    // 4 - 1.
                    buttonUp.Enabled = !selRowIndexes.Any(n => n < 1);
                    buttonDown.Enabled = !selRowIndexes.Any(n => n >= selectedCount - 1);
                }
                else
                {
                    buttonUp.Enabled = false;
                    buttonDown.Enabled = false;
                }
            }
            else
            {
                buttonRemove.Enabled = false;
                buttonUp.Enabled = false;
                buttonDown.Enabled = false;
            }

        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void grid_SelectionChanged(object sender, EventArgs e)
        {
            ToggleButtons();
        }

        private void EditAxisMapsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Detaches this view from its controller as the form closes; a null ParentController
            // is skipped.
            ParentController?.RemoveView(this);
        }

        private void buttonUp_Click(object sender, EventArgs e)
        {
            MoveSelectedMaps(-1);
        }

        private void buttonDown_Click(object sender, EventArgs e)
        {
            MoveSelectedMaps(1);
        }

        private void MoveSelectedMaps(int direction)
        {
            var gridSel = gridSelected.SelectedRowIndexes.CastList<int>();
            if (gridSel == null || gridSel.Count == 0)
                return;

            // Update indices from largest to smallest if index is increasing;
            // otherwise smallest to largest
            if (direction > 0)
                gridSel.Sort((a, b) => b.CompareTo(a));
            else
                gridSel.Sort((a, b) => a.CompareTo(b));

            // Each selected row swaps with its neighbour in the move direction. Example moving up
            // with rows 1 and 2 selected: sorted ascending, row 1 swaps with row 0, then row 2
            // swaps with the new row 1, so both shift up one and keep their relative order; the
            // descending sort does the same when moving down.
            for (var n = 0; n < gridSel.Count; n++)
            {
                var index0 = gridSel[n];
                var index1 = index0 + direction;

                var line = selectedMaps[index1];
                selectedMaps[index1] = selectedMaps[index0];
                selectedMaps[index0] = line;
            }

            UpdateSelectedMaps();
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            var selected = GetSelectedMaps(gridAvailable);
            if (selected != null && selected.Count > 0)
            {
                // The last row before the add, e.g. 2 when three maps were already selected, so
                // the grid scrolls to where the old list ends and the new maps begin just below
                // it; it is -1 when nothing was selected.
                var lastSelectedIndex = selectedMaps.Count - 1;
                selectedMaps.AddRange(selected);
                ToggleButtons();

                // Make sure the "Selected" grid is repopulated before
                // trying to set the (scroll) position to the end
                using (gridSelected.PerformUpdate())
                {
                    UpdateSelectedMaps();
                    gridSelected.MakeRowVisible(lastSelectedIndex);
                }
            }
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            var selected = GetSelectedMaps(gridSelected);
            if (selected != null && selected.Count > 0)
            {
                // Removal is by item rather than by row index, so the order of the grid selection
                // does not matter.
                selectedMaps.RemoveRange(selected);
                ToggleButtons();
                UpdateSelectedMaps();
            }
        }

        /// <summary>
        /// With null, FilterMaps keeps selectedMaps as it is and refreshes the available grid, or
        /// clears both grids when the selection is now empty; the ordered set then goes to the
        /// controller, in the first SetMaps argument for the X axis and the second for the Y axis.
        /// </summary>
        private void UpdateSelectedMaps()
        {
            FilterMaps(null);          

            var msController = ParentController as MultiMapSyntenyController;
            if (msController != null)
            {
                if (xAxis)
                    msController.SetMaps(selectedMaps, null, true, false, false, true);
                else
                    msController.SetMaps(null, selectedMaps, true, false, true, false);
            }
        }

        /// <summary>
        /// Explicit interface member that returns the form's own Name.
        /// </summary>
        string IMultiMapView.Name
        {
            get
            {
                return Name;
            }
        }
    }
}
