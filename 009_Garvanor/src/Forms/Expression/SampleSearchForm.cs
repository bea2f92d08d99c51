/*
 * Lets the user pick samples from a searchable grid into an expression model. Assigning Model
 * gives the model's available samples to both the quick-search panel and the add control, and its
 * picked samples to the add control. Clicking Add passes the grid's current selection to
 * Model.PickSamples, so Model must be assigned before the form is used. ShowHideSpinner switches a
 * busy state on and off: it shows the spinner, the status strip with its marquee bar and "Loading
 * Samples..." text, and a wait cursor, and it disables searching.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using DevExpress.XtraEditors;
using Garvanor.Controls;
using Garvanor.Controls.Expression;

namespace Garvanor.Forms.Expression
{
    public class SampleSearchForm : XtraForm
    {
        #region Properties

        private ExpressionControlModel model;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ExpressionControlModel Model
        {
            get
            {
                return model;
            }
            // The new value is read straight away, so assigning null throws a
            // NullReferenceException.
            set
            {
                model = value;
                quickSearchPanel.Items = Model.AvailableSamples;
                addRemoveItemsControl.AvailableItems = Model.AvailableSamples;
                addRemoveItemsControl.PickedItems = Model.PickedSamples;
            }
        }

        /// <summary>
        /// This is a pass-through to the quick-search panel, and the form keeps no copy.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FieldList Fields
        {
            get
            {
                return quickSearchPanel.Fields;
            }
            set
            {
                quickSearchPanel.Fields = value;
            }
        }

        #endregion
        #region GUI Methods

        public SampleSearchForm()
        {
            InitializeComponent();
            spinnerBusy.BackgroundControl = quickSearchPanel.QuickSearchGrid;
            spinnerBusy.AutoCenter = true;

            // Links the add control to the same grid whose selection the Add handler forwards.
            addRemoveItemsControl.Grid = quickSearchPanel.QuickSearchGrid;
            spinnerBusy.BackgroundControl = quickSearchPanel;
            spinnerBusy.AutoCenter = true;
        }

        /// <summary>
        /// Passing true disables the search panel and shows the wait cursor, spinner and status
        /// strip, and passing false undoes all four. A caller doing a long load should call it with
        /// true before the load and with false after.
        /// </summary>
        public void ShowHideSpinner(bool visible)
        {
            this.UseWaitCursor = visible;
            quickSearchPanel.Enabled = !visible;
            spinnerBusy.Visible = visible;
            statusStrip.Visible = visible;
        }

        #endregion
        #region Event Handlers

        /// <summary>
        /// The selection is passed on as it is, so an empty selection still reaches PickSamples.
        /// </summary>
        private void addRemoveItemsControl_AddButtonClicked(object sender, System.EventArgs e)
        {
            Model.PickSamples(quickSearchPanel.QuickSearchGrid.SelectedItems);
        }

        /// <summary>
        /// buttonClose also has DialogResult Cancel and is the form's CancelButton, so both a click
        /// and Escape end with Cancel.
        /// </summary>
        private void buttonClose_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Setting Marquee here makes the bar animate continuously instead of showing the
        /// designer's fixed Value of 1.
        /// </summary>
        private void SampleSearchForm_Load(object sender, System.EventArgs e)
        {
            progressBar.Style = ProgressBarStyle.Marquee;
        }

        #endregion
        #region Designer

        private IContainer components = null;
        private TableLayoutPanel layoutMain;
        private ToolStripContainer toolStripContainer;
        private StatusStrip statusStrip;
        private ToolStripProgressBar progressBar;
        private ToolStripStatusLabel statusLabel;
        private TableLayoutPanel layoutButtons;
        private SimpleButton buttonClose;
        private AddRemoveItemsControl addRemoveItemsControl;
        private Panel panelGridSpinner;
        private TransparentSpinnerControl spinnerBusy;
        private QuickSearchPanel quickSearchPanel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The main table gives the grid row 100% of the height and lets the button row size
        /// itself. Inside panelGridSpinner the spinner is added before the search panel, which puts
        /// it in front in z-order so it draws over the grid.
        /// </summary>
        private void InitializeComponent()
        {
            this.layoutMain = new TableLayoutPanel();
            this.layoutButtons = new TableLayoutPanel();
            this.buttonClose = new SimpleButton();
            this.addRemoveItemsControl = new AddRemoveItemsControl();
            this.panelGridSpinner = new Panel();
            this.spinnerBusy = new TransparentSpinnerControl();
            this.quickSearchPanel = new QuickSearchPanel();
            this.toolStripContainer = new ToolStripContainer();
            this.statusStrip = new StatusStrip();
            this.progressBar = new ToolStripProgressBar();
            this.statusLabel = new ToolStripStatusLabel();
            this.layoutMain.SuspendLayout();
            this.layoutButtons.SuspendLayout();
            this.panelGridSpinner.SuspendLayout();
            this.toolStripContainer.BottomToolStripPanel.SuspendLayout();
            this.toolStripContainer.ContentPanel.SuspendLayout();
            this.toolStripContainer.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 1;
            this.layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.layoutMain.Controls.Add(this.layoutButtons, 0, 1);
            this.layoutMain.Controls.Add(this.panelGridSpinner, 0, 0);
            this.layoutMain.Dock = DockStyle.Fill;
            this.layoutMain.Location = new Point(0, 0);
            this.layoutMain.Margin = new Padding(0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 2;
            this.layoutMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.layoutMain.RowStyles.Add(new RowStyle());
            this.layoutMain.Size = new Size(741, 479);
            this.layoutMain.TabIndex = 1;
            // 
            // layoutButtons
            // 
            this.layoutButtons.ColumnCount = 2;
            this.layoutButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.layoutButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.layoutButtons.Controls.Add(this.buttonClose, 1, 0);
            this.layoutButtons.Controls.Add(this.addRemoveItemsControl, 0, 0);
            this.layoutButtons.Dock = DockStyle.Top;
            this.layoutButtons.Location = new Point(3, 446);
            this.layoutButtons.Name = "layoutButtons";
            this.layoutButtons.RowCount = 1;
            this.layoutButtons.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.layoutButtons.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.layoutButtons.Size = new Size(735, 30);
            this.layoutButtons.TabIndex = 1;
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = DialogResult.Cancel;
            this.buttonClose.Location = new Point(370, 3);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(75, 24);
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Text = "Close";
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // addRemoveItemsControl
            // 
            this.addRemoveItemsControl.AvailableItems = null;
            this.addRemoveItemsControl.ButtonHeight = 24;
            this.addRemoveItemsControl.ButtonWidth = 0;
            this.addRemoveItemsControl.Dock = DockStyle.Fill;
            this.addRemoveItemsControl.Grid = null;
            this.addRemoveItemsControl.Location = new Point(0, 0);
            this.addRemoveItemsControl.Margin = new Padding(0);
            this.addRemoveItemsControl.Name = "addRemoveItemsControl";
            this.addRemoveItemsControl.PickedItems = null;
            this.addRemoveItemsControl.ShowRemoveButton = false;
            this.addRemoveItemsControl.Size = new Size(367, 30);
            this.addRemoveItemsControl.TabIndex = 2;
            this.addRemoveItemsControl.AddButtonClicked += new System.EventHandler(this.addRemoveItemsControl_AddButtonClicked);
            // 
            // panelGridSpinner
            // 
            this.panelGridSpinner.Controls.Add(this.spinnerBusy);
            this.panelGridSpinner.Controls.Add(this.quickSearchPanel);
            this.panelGridSpinner.Dock = DockStyle.Fill;
            this.panelGridSpinner.Location = new Point(0, 0);
            this.panelGridSpinner.Margin = new Padding(0);
            this.panelGridSpinner.Name = "panelGridSpinner";
            this.panelGridSpinner.Size = new Size(741, 443);
            this.panelGridSpinner.TabIndex = 2;
            // 
            // spinnerBusy
            // 
            this.spinnerBusy.BackColor = Color.Transparent;
            this.spinnerBusy.FirstBladeColor = Color.Black;
            this.spinnerBusy.LastBladeColor = Color.WhiteSmoke;
            this.spinnerBusy.Location = new Point(76, 26);
            this.spinnerBusy.Name = "spinnerBusy";
            this.spinnerBusy.Size = new Size(48, 48);
            this.spinnerBusy.TabIndex = 2;
            this.spinnerBusy.Text = "transparentSpinnerControl1";
            // 
            // quickSearchPanel
            // 
            this.quickSearchPanel.Dock = DockStyle.Fill;
            this.quickSearchPanel.Location = new Point(0, 0);
            this.quickSearchPanel.MaskedFields = null;
            this.quickSearchPanel.Name = "quickSearchPanel";
            this.quickSearchPanel.Size = new Size(741, 443);
            this.quickSearchPanel.TabIndex = 1;
            // 
            // toolStripContainer
            // 
            this.toolStripContainer.BottomToolStripPanel.Controls.Add(this.statusStrip);
            this.toolStripContainer.ContentPanel.Controls.Add(this.layoutMain);
            this.toolStripContainer.ContentPanel.Size = new Size(741, 479);
            this.toolStripContainer.Dock = DockStyle.Fill;
            this.toolStripContainer.Location = new Point(0, 0);
            this.toolStripContainer.Name = "toolStripContainer";
            this.toolStripContainer.Size = new Size(741, 526);
            this.toolStripContainer.TabIndex = 2;
            this.toolStripContainer.Text = "toolStripContainer1";
            // 
            // statusStrip
            // 
            this.statusStrip.Dock = DockStyle.None;
            this.statusStrip.Items.AddRange(new ToolStripItem[] {
            this.progressBar,
            this.statusLabel});
            this.statusStrip.Location = new Point(0, 0);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new Size(741, 22);
            this.statusStrip.TabIndex = 0;
            // 
            // progressBar
            // 
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(100, 16);
            this.progressBar.Value = 1;
            // 
            // statusLabel
            // 
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new Size(106, 17);
            this.statusLabel.Text = "Loading Samples...";
            // 
            // SampleSearchForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new Size(741, 526);
            this.Controls.Add(this.toolStripContainer);
            this.Name = "SampleSearchForm";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Select Samples";
            this.Load += new System.EventHandler(this.SampleSearchForm_Load);
            this.layoutMain.ResumeLayout(false);
            this.layoutButtons.ResumeLayout(false);
            this.panelGridSpinner.ResumeLayout(false);
            this.toolStripContainer.BottomToolStripPanel.ResumeLayout(false);
            this.toolStripContainer.BottomToolStripPanel.PerformLayout();
            this.toolStripContainer.ContentPanel.ResumeLayout(false);
            this.toolStripContainer.ResumeLayout(false);
            this.toolStripContainer.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
