/*
 * Shows BLAST aligned sequences in a grid and keeps its row selection in step with a
 * BlastHitDetailsController both ways. When the controller reports changes, HandleDataChanged
 * reloads rows if the set of sequences differs, then reselects rows by the ids in the controller's
 * selection. When the user changes the selection, grid_SelectionChanged sends the selected ids
 * back to the controller. The handleSelection flag is cleared on both paths so that a selection
 * set by code is not sent back as a user change. Controller must be set before data notifications
 * arrive, since HandleDataChanged uses it without a null check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using NorveRel;
using NorveRel.Blast;
using NorveRel.Plate;
using TorleNex.DevEx;
using TorleNex.Grid;

namespace Garvanor.Forms.BlastRun
{
    [Description("Displays the blast aligned sequence metadata in a list")]
    public class BlastSeqListControl : System.Windows.Forms.UserControl, IBlastView
    {
        #region Properties

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public BlastHitDetailsController Controller { private get; set; }

        #endregion

        #region Fields

        /// <summary>
        /// While false, grid selection events are ignored; the constructor sets it to true.
        /// </summary>
        bool handleSelection;

        #endregion

        #region Private methods

        void grid_Load(object sender, EventArgs e)
        {
            // Builds the data source only at run time, not when hosted in the designer.
            if (Qualara.GUI.GuiUtils.IsDesignMode(this)) return;

            grid.DataSource = new QuickSearchDataSourceEx
            {
                ItemType = typeof(BlastAlignedSequence),
                Fields = new FieldList
                {

                    new FieldInfo("Name", "Name", typeof(string), true),
                    new FieldInfo("Length", "Length", typeof(int?), true)
                    {
                        ValueFormat = "N0"
                    },
                    new FieldInfo("Accession", "Accession", typeof(string), true),
                    new FieldInfo("Desciption", "Desciption", typeof(string), true)
                }
            };

            grid.DockColumn("Name", System.Windows.Forms.DockStyle.Left);
            grid.DockColumn("Length", System.Windows.Forms.DockStyle.Left);
        }

        void grid_SelectionChanged(object sender, EventArgs e)
        {
            if (handleSelection && Controller != null)
            {
                // Stays cleared while the controller is told, so a selection pushed back into this
                // view through HandleDataChanged during the call does not start another round.
                handleSelection = false;
                var selected = grid.GetSelectedItems<BlastAlignedSequence>();

                // HandleDataChanged treats a null or empty id list as no selection and clears the
                // grid.
                var selectedIds = selected == null ? null : selected.Select(item => item.Id).ToList();
                Controller.Select(new BlastSelection
                {
                    SelectedAlignedSeqIds = selectedIds
                });

                handleSelection = true;
            }
        }

        #endregion

        #region IBlastView

        #region Update methods

        public BlastSeqListControl()
        {
            InitializeComponent();
            handleSelection = true;
        }


        #endregion
        #region IBlastView

        public void HandleDataChanged(BlastHitDetailsController.Items loadedItems, BlastHitDetailsController.Items selectedItems)
        {
            // Restoring the saved value in finally, rather than setting it to true, keeps the flag
            // cleared when this runs inside grid_SelectionChanged's call, and restores it on the
            // early returns below.
            bool prevHandleSelection = handleSelection;
            handleSelection = false;
            try
            {
                // Items is tested bit by bit, so one call can reload rows, update the selection,
                // or both.
                if ((loadedItems & BlastHitDetailsController.Items.AlignedSeqs) != 0)
                {
                    var oldValue = grid.Items as IList<BlastAlignedSequence>;
                    var newValue = Controller.GetAlignedSequences();
                    // PreserveSelection keeps the current selection across the row swap.
                    if (!QualaraUtil.ContainsSameElements(oldValue, newValue))
                    {
                        using (grid.PreserveSelection())
                        {
                            grid.Items = newValue;
                        }
                    }
                }

                if ((selectedItems & BlastHitDetailsController.Items.AlignedSeqs) != 0)
                {
                    var allAlignedSeqs = grid.Items as IList<BlastAlignedSequence>;
                    if (allAlignedSeqs == null)
                        return;

                    var selectedIds = Controller.Selection.SelectedAlignedSeqIds;

                    if (selectedIds == null || selectedIds.Count == 0)
                    {
                        grid.SelectNone();
                        return;
                    }

                    // Selects rows whose Id is in the selection: rows with ids 7, 3, 9 and a
                    // selection of {9, 7} give rows 0 and 2.
                    grid.SelectedRowIndexes = allAlignedSeqs.IndexesWhere(al => selectedIds.Contains(al.Id));
                }
            }
            finally { handleSelection = prevHandleSelection; }
        }

        public void HandleBusyChanged(BlastHitDetailsController.Items busyItems)
        {
            // Other busy bits do not affect the spinner.
            grid.SpinnerVisible = (busyItems & BlastHitDetailsController.Items.AlignedSeqs) != 0;
        }

        #endregion
        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never creates components; the grid is disposed as a child
            // control by base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            this.grid = new TorleNex.Grid.QuickSearchGridEx();
            this.SuspendLayout();
            // 
            // grid
            // 
            this.grid.CellStyleHandler = null;
            this.grid.CellWidgetHandler = null;
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EvenRowColor = System.Drawing.Color.Empty;
            this.grid.GridBackColor = System.Drawing.SystemColors.Control;
            this.grid.Location = new System.Drawing.Point(0, 0);
            this.grid.MaskedFieldNames = null;
            this.grid.Name = "grid";
            this.grid.OddRowColor = System.Drawing.Color.Empty;
            this.grid.SearchText = "";
            this.grid.Size = new System.Drawing.Size(493, 205);
            this.grid.TabIndex = 0;
            this.grid.SelectionChanged += new System.EventHandler(this.grid_SelectionChanged);
            this.grid.Load += new System.EventHandler(this.grid_Load);
            // 
            // BlastSeqListControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grid);
            this.Name = "BlastSeqListControl";
            this.Size = new System.Drawing.Size(493, 205);
            this.ResumeLayout(false);

        }

        #endregion

        #region Fields

        System.ComponentModel.IContainer components;
        TorleNex.Grid.QuickSearchGridEx grid;

        #endregion
    }
}
