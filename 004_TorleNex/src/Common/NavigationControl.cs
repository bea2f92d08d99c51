/*
 * Shows a navigation history as back and forward buttons plus a drop-down list of labels, all
 * driven by an attached NavigationController. Each label comes from evaluating an OGNL expression
 * against each history entry. The list is rebuilt whenever the controller's buffer changes or a
 * new controller or expression is set. Clicks and list picks ask the controller to move and raise
 * OnButtonClick only when that move succeeds. Nothing is shown until both a controller and an
 * expression are present.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Qualara.GUI;
using Qualara.OGNL;
namespace TorleNex.Common {
    /// <summary>
    /// Displays a forward and a backward button alongside with a RichTextBox which displays the navigation history. 
    /// </summary>
    [Description("Displays a forward and a backward button alongside with a RichTextBox which displays the navigation history. ")]
    public class NavigationControl : DevExpress.XtraEditors.XtraUserControl
    {
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.SimpleButton buttonForward;
        private DevExpress.XtraEditors.SimpleButton buttonBackward;
        private System.Windows.Forms.TableLayoutPanel tableLayout;
        private DevExpress.XtraEditors.LookUpEdit lookUpEditHistoryNames;
        private DevExpress.XtraEditors.LabelControl labelHistory;

        /// <summary>
        /// Fired when one of the buttons is clicked.
        /// </summary>
        [Description("Fired when one of the buttons is clicked.")]
        public event EventHandler OnButtonClick;

        /// <summary>
        /// Current controller. It may be null, in which case every handler returns early.
        /// </summary>
        NavigationController controller;
        /// <summary>
        /// Sets or gets the NavigationController member
        /// </summary>
        public NavigationController Controller
        {
            get { return controller; }
            set
            {
                // Each assignment subscribes to BufferChanged, so later buffer changes rebuild the
                // list through DisplayLabels(true).
                controller = value;
                if (controller != null)
                {
                    controller.BufferChanged += Controller_BufferChanged;
                }
                DisplayLabels(true);
            }
        }

        private void Controller_BufferChanged(object sender, EventArgs e)
        {
            DisplayLabels(true);
        }

        public NavigationControl(OgnlExpression ognl) : this()
        {
            this.ognl = ognl;
        }

        /// <summary>
        /// Construction a novel control instance. 
        /// </summary>
        public NavigationControl()
        {
            InitializeComponent();
            ognl = null;
            // Disabling the text editor means the user can only pick an entry from the list. The
            // hidden ID column keys each row, while Name is what is displayed.
            lookUpEditHistoryNames.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            lookUpEditHistoryNames.Properties.ShowHeader = false; // to hide header
            lookUpEditHistoryNames.Properties.DisplayMember = "Name";
            lookUpEditHistoryNames.Properties.ValueMember = "ID";
            lookUpEditHistoryNames.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("ID", "ID"));
            lookUpEditHistoryNames.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Name", "Name"));
            lookUpEditHistoryNames.Properties.Columns["ID"].Visible = false;
        }

        OgnlExpression ognl;
        /// <summary>
        /// Sets the OGNL expression for the labeling. 
        /// </summary>
        public void SetLabelProperty(OgnlExpression ognl)
        {
            this.ognl = ognl;
            DisplayLabels(true);
        }

        void EnableButtons()
        {
            // Both buttons start disabled and are re-enabled only when the controller's
            // PeekBackward or PeekForward returns true. With no controller, both stay off.
            buttonBackward.Enabled = false;
            buttonForward.Enabled = false;
            if (controller != null)
            {
                if (controller.PeekBackward())
                {
                    buttonBackward.Enabled = true;
                }
                if (controller.PeekForward())
                {
                    buttonForward.Enabled = true;
                }
            }
        }

        void DisplayLabels (bool bControllerBufferUpdated = false)
        {
            // With no expression, no controller or an empty history, this returns before
            // EnableButtons, so the buttons are not refreshed on this path.
            if (ognl == null || controller == null || controller.IsEmptyList()) return;

            // Each entry becomes its label through ognl.Get(item).ToString(), in the order GetAll
            // returns them.
            List<string> labels = controller.GetAll().Select(item => ognl.Get(item).ToString()).ToList();
            if (labels.Count <= 0) return;

            if (bControllerBufferUpdated)
            {
                // Inserting at 0 reverses the order while keeping each ID equal to the label's
                // position in GetAll. For labels [a, b, c], the rows become c (ID 2), b (ID 1), a
                // (ID 0).
                IList<HistoryItem> datasource = new List<HistoryItem>();
                int i = 0;
                foreach (var m in labels)
                    datasource.Insert(0, new HistoryItem { ID = i++, Name = m });
                lookUpEditHistoryNames.Properties.DataSource = null;// set datasource to null to refresh the list when buffer updated
                lookUpEditHistoryNames.Properties.DataSource = datasource;
            }
            // Selects the row whose ID equals the controller's current index. This runs even when
            // the rows were not rebuilt.
            lookUpEditHistoryNames.EditValue = controller.GetCurrentIndex();

            EnableButtons();
        }

        private void buttonBackward_Click(object sender, EventArgs e)
        {
            if (controller == null)
                return;
            // OnButtonClick is raised only when the move succeeds. DisplayLabels runs without
            // rebuilding the rows, refreshing just the selection and the buttons.
            if (controller.GoBackward())
            {
                if (OnButtonClick != null) OnButtonClick(sender, e);
            }
            DisplayLabels();
        }

        private void buttonForward_Click(object sender, EventArgs e)
        {
            if (controller == null)
                return;
            if (controller.GoForward())
            {
                if (OnButtonClick != null) OnButtonClick(sender, e);
            }
            DisplayLabels();
        }

        private void comboBoxNames_Properties_Closed(object sender, DevExpress.XtraEditors.Controls.ClosedEventArgs e)
        {
            if (controller == null) return;
            // Reads the row chosen when the drop-down closes. Closing without a selection returns
            // null, and nothing happens.
            HistoryItem item = (HistoryItem)lookUpEditHistoryNames.GetSelectedDataRow();
            if (item == null) return;
            // The row's ID is passed to GoTo as the target position.
            if (controller.GoTo(item.ID))
                if (OnButtonClick != null) OnButtonClick(sender, e);
            DisplayLabels();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.buttonBackward = new DevExpress.XtraEditors.SimpleButton();
            this.buttonForward = new DevExpress.XtraEditors.SimpleButton();
            this.lookUpEditHistoryNames = new DevExpress.XtraEditors.LookUpEdit();
            this.labelHistory = new DevExpress.XtraEditors.LabelControl();
            this.tableLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lookUpEditHistoryNames.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayout
            // 
            this.tableLayout.ColumnCount = 4;
            this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayout.Controls.Add(this.buttonBackward, 0, 0);
            this.tableLayout.Controls.Add(this.buttonForward, 1, 0);
            this.tableLayout.Controls.Add(this.lookUpEditHistoryNames, 3, 0);
            this.tableLayout.Controls.Add(this.labelHistory, 2, 0);
            this.tableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayout.Location = new System.Drawing.Point(0, 0);
            this.tableLayout.Name = "tableLayout";
            this.tableLayout.RowCount = 1;
            this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayout.Size = new System.Drawing.Size(458, 27);
            this.tableLayout.TabIndex = 0;
            // 
            // buttonBackward
            // 
            this.buttonBackward.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBackward.Image = TorleNex.Properties.Resources.Backward16;
            this.buttonBackward.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
            this.buttonBackward.Location = new System.Drawing.Point(3, 3);
            this.buttonBackward.Name = "buttonBackward";
            this.buttonBackward.Size = new System.Drawing.Size(32, 21);
            this.buttonBackward.TabIndex = 2;
            this.buttonBackward.Click += new System.EventHandler(this.buttonBackward_Click);
            // 
            // buttonForward
            // 
            this.buttonForward.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonForward.Image = TorleNex.Properties.Resources.Forward16;
            this.buttonForward.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
            this.buttonForward.Location = new System.Drawing.Point(41, 3);
            this.buttonForward.Name = "buttonForward";
            this.buttonForward.Size = new System.Drawing.Size(32, 21);
            this.buttonForward.TabIndex = 1;
            this.buttonForward.Click += new System.EventHandler(this.buttonForward_Click);
            // 
            // lookUpEditHistoryNames
            // 
            this.lookUpEditHistoryNames.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lookUpEditHistoryNames.Location = new System.Drawing.Point(123, 3);
            this.lookUpEditHistoryNames.Name = "lookUpEditHistoryNames";
            this.lookUpEditHistoryNames.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.lookUpEditHistoryNames.Properties.HighlightedItemStyle = DevExpress.XtraEditors.HighlightStyle.Skinned;
            this.lookUpEditHistoryNames.Properties.NullText = "";
            this.lookUpEditHistoryNames.Properties.Closed += new DevExpress.XtraEditors.Controls.ClosedEventHandler(this.comboBoxNames_Properties_Closed);
            this.lookUpEditHistoryNames.Size = new System.Drawing.Size(332, 20);
            this.lookUpEditHistoryNames.TabIndex = 3;
            // 
            // labelHistory
            // 
            this.labelHistory.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelHistory.Location = new System.Drawing.Point(79, 3);
            this.labelHistory.Name = "labelHistory";
            this.labelHistory.Size = new System.Drawing.Size(38, 21);
            this.labelHistory.TabIndex = 4;
            this.labelHistory.Text = "History:";
            // 
            // NavigationControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayout);
            this.Name = "NavigationControl";
            this.Size = new System.Drawing.Size(458, 27);
            this.tableLayout.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lookUpEditHistoryNames.Properties)).EndInit();
            this.ResumeLayout(false);
        }
    }
    /// <summary>
    /// One drop-down row. Equality and hashing use only ID, so two rows with the same ID but
    /// different names count as equal.
    /// </summary>
    public class HistoryItem
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public override bool Equals(object obj)
        {
            HistoryItem item = obj as HistoryItem;
            if (item == null)
                return false;
            return this.ID == item.ID;
        }
        public override int GetHashCode()
        {
            return this.ID.GetHashCode();
        }
    }

}
