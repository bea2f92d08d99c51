/*
 * Shows two owner-drawn dropdowns, labeled Control and Treatment, that list cluster numbers and
 * keep them in step with a ClusterSelectionModel in both directions. A user pick sends both values
 * to the model through SetClusters. Cluster changes in the model update the dropdowns and are
 * re-raised as this control's ClustersChanged, and a change to the color list rebuilds both lists.
 * The busy flag is set while code changes the dropdowns, so the SelectedIndexChanged events this
 * causes are not sent back to the model.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Qualara.GUI;
using NorveRel.Expression;
using DevExpress.XtraEditors;

namespace Garvanor.Controls.Expression
{
    /// <summary>
    /// A control that allows the user to select clusters - to be used to color certain classifications in
    /// the gene classification tree.
    /// </summary>
    public class ClusterSelectionControl : XtraUserControl
    {
        private ClusterSelectionModel clusterSelectionModel;
        /// <summary>
        /// True while code is filling or setting the dropdowns; dropdown_SelectedIndexChanged
        /// ignores events raised meanwhile.
        /// </summary>
        private bool busy;

        #region Properties

        /// <summary>
        /// The ClusterSelectionModel that is represented by this cluster selection control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ClusterSelectionModel ClusterSelectionModel
        {
            get { return clusterSelectionModel; }
            // Moves both event subscriptions from the old model to the new one before rebuilding,
            // so a replaced model no longer drives this control. Setting null leaves the existing
            // items in place, because RebuildDropdowns then does nothing.
            set
            {
                if (clusterSelectionModel == value) return;
                if (clusterSelectionModel != null)
                {
                    clusterSelectionModel.ClustersChanged -= HandleClustersChanged;
                    clusterSelectionModel.ClusterColorsChanged -= colors_ListChanged;
                }
                clusterSelectionModel = value;
                if (clusterSelectionModel != null)
                {
                    clusterSelectionModel.ClustersChanged += HandleClustersChanged;
                    clusterSelectionModel.ClusterColorsChanged += colors_ListChanged;
                }
                RebuildDropdowns();
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Triggered when new clusters are selected in the cluster dropdowns.
        /// </summary>
        [Description("Fires when new clusters are selected in the cluster dropdowns.")]
        public event EventHandler ClustersChanged;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new ClusterSelectionControl.
        /// </summary>
        public ClusterSelectionControl()
        {
            busy = false;
            InitializeComponent();
        }

        #endregion

        #region Methods

        private void RebuildDropdowns()
        {
            busy = true;
            if (clusterSelectionModel != null)
            {
                PopulateDropdown(dropdownControl, clusterSelectionModel.ControlCluster);
                PopulateDropdown(dropdownTreatment, clusterSelectionModel.TreatmentCluster);
            }
            busy = false;
        }

        private void PopulateDropdown(ComboBox dropdown, int? selectedCluster)
        {
            if (clusterSelectionModel?.ClusterColors == null) return;
            dropdown.BeginUpdate();
            dropdown.Items.Clear();
            // Items are the integers 0 to count-1, so five colors give items 0 through 4. Each
            // item's index thus equals its cluster number, which dropdown_drawItem relies on to
            // pick the color.
            for (var i = 0; i < clusterSelectionModel.ClusterColors.Count; i++)
            {
                dropdown.Items.Add(i);
            }
            dropdown.EndUpdate();
            // The selection is set only when the model has a cluster and the list is non-empty;
            // otherwise the cleared dropdown is left with no selection.
            if (selectedCluster != null && clusterSelectionModel.ClusterColors.Count > 0)
            {
                dropdown.SelectedItem = selectedCluster.Value;
            }
        }

        private void SetDropdownValue(ComboBox dropdown, int? cluster)
        {
            // Assigns only when the value differs, to avoid an extra SelectedIndexChanged. An
            // empty selection converts to 0, so a cluster of 0 counts as already selected.
            if (cluster != null && Convert.ToInt32(dropdown.SelectedItem) != cluster)
            {
                dropdown.SelectedItem = cluster.Value;
            }
        }

        private void HandleClustersChanged(object sender, EventArgs e)
        {
            busy = true;
            SetDropdownValue(dropdownControl, clusterSelectionModel.ControlCluster);
            SetDropdownValue(dropdownTreatment, clusterSelectionModel.TreatmentCluster);
            busy = false;
            // Raised after busy is reset, when the dropdowns already match the model.
            OnClustersChanged(e);
        }

        private void dropdown_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (busy) return;
            if (clusterSelectionModel != null)
            {
                // Both values are sent together whichever dropdown changed, and an empty selection
                // is converted to 0.
                clusterSelectionModel.SetClusters(Convert.ToInt32(dropdownControl.SelectedItem),
                    Convert.ToInt32(dropdownTreatment.SelectedItem));
            }
        }

        /// <summary>
        /// Centers text vertically only; horizontal alignment keeps its default.
        /// </summary>
        private static readonly StringFormat CENTERED_FORMAT = new StringFormat {LineAlignment = StringAlignment.Center};

        /// <summary>
        /// Handles drawing the items in a dropdown.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void dropdown_drawItem(object sender, DrawItemEventArgs e)
        {
            // Skips drawing when there is no model or color list, and for index -1, which is
            // passed when there is no item to draw.
            if (clusterSelectionModel == null || clusterSelectionModel.ClusterColors == null || e.Index < 0 ||
                e.Index >= clusterSelectionModel.ClusterColors.Count)
            {
                return;
            }
            var graphics = e.Graphics;
            var color = clusterSelectionModel.ClusterColors[e.Index];
            // Each item is filled with its cluster color and labeled with its number in a
            // contrasting color; each brush is disposed right after use.
            using (var backgroundBrush = new SolidBrush(color))
            {
                graphics.FillRectangle(backgroundBrush, e.Bounds);
            }
            using (var foregroundBrush = new SolidBrush(color.ContrastingColor()))
            {
                graphics.DrawString(e.Index.ToString(CultureInfo.CurrentCulture), e.Font, foregroundBrush,
                    e.Bounds, CENTERED_FORMAT);
            }
            if ((e.State & DrawItemState.Focus) > 0)
            {
                e.DrawFocusRectangle();
            }
        }

        #endregion

        #region ClusterColors ListChanged handler

        /// <summary>
        /// Rebuilds the dropdowns when the cluster colors are changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void colors_ListChanged(object sender, ListChangedEventArgs e)
        {
            //this occurs when the list of cluster colors is changed ==> nuke and rebuild the entire control
            RebuildDropdowns();
        }

        #endregion

        #region Event Triggers

        // The event trigger for ClustersChanged.
        /// <summary>
        /// Triggers the ClustersChanged event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnClustersChanged(EventArgs e)
        {
            ClustersChanged?.Invoke(this, e);
        }

        #endregion

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ComboBox dropdownControl;
        private System.Windows.Forms.ComboBox dropdownTreatment;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.LabelControl labelControl2;

        /// <summary>
        /// Lays out one row of four cells: the Control label, the control dropdown, the Treatment
        /// label and the treatment dropdown. Both dropdowns are owner drawn, accept list values
        /// only and share the same draw and selection handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.dropdownControl = new System.Windows.Forms.ComboBox();
            this.dropdownTreatment = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dropdownControl
            // 
            this.dropdownControl.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.dropdownControl.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.dropdownControl.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dropdownControl.FormattingEnabled = true;
            this.dropdownControl.Location = new System.Drawing.Point(157, 3);
            this.dropdownControl.Name = "dropdownControl";
            this.dropdownControl.Size = new System.Drawing.Size(40, 22);
            this.dropdownControl.TabIndex = 5;
            this.dropdownControl.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.dropdown_drawItem);
            this.dropdownControl.SelectedIndexChanged += new System.EventHandler(this.dropdown_SelectedIndexChanged);
            // 
            // dropdownTreatment
            // 
            this.dropdownTreatment.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.dropdownTreatment.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.dropdownTreatment.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dropdownTreatment.FormattingEnabled = true;
            this.dropdownTreatment.Location = new System.Drawing.Point(48, 3);
            this.dropdownTreatment.Name = "dropdownTreatment";
            this.dropdownTreatment.Size = new System.Drawing.Size(43, 22);
            this.dropdownTreatment.TabIndex = 3;
            this.dropdownTreatment.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.dropdown_drawItem);
            this.dropdownTreatment.SelectedIndexChanged += new System.EventHandler(this.dropdown_SelectedIndexChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.labelControl1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.dropdownControl, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelControl2, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.dropdownTreatment, 3, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(210, 25);
            this.tableLayoutPanel1.TabIndex = 6;
            // 
            // labelControl1
            // 
            this.labelControl1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelControl1.Location = new System.Drawing.Point(3, 7);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(39, 13);
            this.labelControl1.TabIndex = 4;
            this.labelControl1.Text = "Control:";
            // 
            // labelControl2
            // 
            this.labelControl2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelControl2.Location = new System.Drawing.Point(97, 7);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(54, 13);
            this.labelControl2.TabIndex = 5;
            this.labelControl2.Text = "Treatment:";
            // 
            // ClusterSelectionControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ClusterSelectionControl";
            this.Size = new System.Drawing.Size(213, 29);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
