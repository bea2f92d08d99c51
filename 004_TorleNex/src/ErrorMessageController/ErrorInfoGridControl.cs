/*
 * A user control that shows error messages in a grid, with the selected message's description in a
 * collapsible panel below it. Messages and field definitions are kept in private lists that are
 * handed to the grid on Load. Setters called before Load therefore only fill the lists, and later
 * ErrorMessages assignments refresh the grid. Row text is coloured by severity through a cell
 * style handler, and a selection change copies the description into the text box.
 * GetSelectedErrorDetails builds tab-separated text from the selected row.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Collections.Generic;
using Qualara.Common;
using TorleNex.HugeTextBoxEx;
using Qualara.Collections;
using TorleNex.Grid;

namespace TorleNex.ErrorMessageController
{
    [Description("Displays Error messages in a grid and a text box for the selected error's description " +
        "seperated by a splitter control.")]
    public class ErrorInfoGridControl : XtraUserControl
    {
        private readonly FieldList fieldList;
        /// <summary>
        /// These lists become the grid's own sources in the Load handler, so the setters clear and
        /// refill them in place rather than replacing them.
        /// </summary>
        private readonly IList<IErrorMessage> errorMessages;

        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl;
        private TorleNex.Grid.QuickSearchGridEx gridErrorMessages;
        private TorleNex.HugeTextBoxEx.HugeTextBoxEx textBoxDescription;
        private DevExpress.XtraEditors.GroupControl groupControlDescription;

        private static readonly Color ERROR_COLOR = Color.Red;
        private static readonly Color WARNING_COLOR = Color.DarkGoldenrod;
        private static readonly Color MESSAGE_COLOR = Color.Black;

        #region Public Properties
        [Description("The selected error message in the grid."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public IErrorMessage SelectedErrorMessage
        {
            get
            {
                // The grid is single-select, so the first selected item is the only one.
                var selectedItems = gridErrorMessages.SelectedItems;
                if (selectedItems.Count > 0)
                    return selectedItems[0] as IErrorMessage;
                else
                    return null;
            }
        }

        [Description("Whether or not to show the advanced mode in the grid.")]
        public bool ShowGridAdvancedMode
        {
            get { return gridErrorMessages.ShowAdvancedGroupPanel; }
            set
            {
                gridErrorMessages.ShowAdvancedGroupPanel = value;
                gridErrorMessages.ShowModeSwitch = value;
                gridErrorMessages.SearchEnabled = value;
            }
        }

        [Description("The fields to show in the grid."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public IList<FieldInfo> Fields
        {
            get
            {
                // The getter reads the grid's field list, while the setter writes the local list.
                // Before Load, the two can differ.
                return gridErrorMessages.Fields;
            }
            set
            {
                fieldList.Clear();
                if (value != null)
                    fieldList.AddRange(value);
            }
        }

        [Description("If true, shows advanced fields, else hides them."), DefaultValue(true)]
        public bool ShowAdvancedFields
        {
            // The description panel (Panel2) is the collapsible one, so showing the advanced
            // fields means keeping it expanded.
            get { return splitContainerControl.Collapsed == false; }
            set { splitContainerControl.Collapsed = !value; }
        }

        [Description("A list of the error messages to display in the grid."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public IList<IErrorMessage> ErrorMessages
        {
            // Returns a copy, so callers cannot change the list the grid is bound to.
            get { return errorMessages.ToList(); }
            set
            {
                errorMessages.Clear();
                if (value != null)
                    errorMessages.AddRange(value);
                // Refresh so the grid picks up the in-place changes to the bound list.
                gridErrorMessages.RefreshDataSource();
            }
        }
        #endregion

        #region Constructor/Initialization Methods
        public ErrorInfoGridControl()
        {
            //
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            InitializeComponent();
            errorMessages = new List<IErrorMessage>();
            fieldList = new FieldList();
            gridErrorMessages.SelectedRowsHighlightColor = Color.LightSkyBlue;
            gridErrorMessages.FocusedRowHighlightColor = Color.SkyBlue;
            // Must come after InitializeComponent, which sets CellStyleHandler to null.
            gridErrorMessages.CellStyleHandler = new DevEx.CellStyleHandler(gridErrorMessages_CellStyleHandler);
        }
        #endregion

        #region Event Handlers
        private void gridErrorMessages_CellStyleHandler(DevEx.ICellStyleEventArgs nodeStyle)
        {
            IErrorMessage errorItem = nodeStyle.Item as IErrorMessage;
            if (errorItem == null)
                return;
            Color color;
            // Error is red, Warning is dark goldenrod, and any other severity is black.
            switch (errorItem.Severity)
            {
                case ErrorSeverity.Error:
                    color = ERROR_COLOR;
                    break;
                case ErrorSeverity.Warning:
                    color = WARNING_COLOR;
                    break;
                default:
                    color = MESSAGE_COLOR;
                    break;
            }
            nodeStyle.ForeColor = color;
        }

        private void ErrorInfoGridControl_Load(object sender, EventArgs e)
        {
            gridErrorMessages.Fields = fieldList;
            gridErrorMessages.Items = errorMessages;
        }
        #endregion

        #region Public Methods
        private void gridErrorMessages_SelectionChanged(object sender, EventArgs e)
        {
            // Clears the text when nothing is selected.
            textBoxDescription.Text = SelectedErrorMessage?.Description ?? string.Empty;
        }

        public string GetSelectedErrorDetails()
        {
            var selectedRows = gridErrorMessages.GetSelectedRowColumnValues();
            if (selectedRows == null || selectedRows.Count == 0)
                return String.Empty;
            // Uses only the first selected row. For example, columns Severity and Code with values
            // Error and 42 give "Severity\tCode", a new line, then "Error\t42".
            var headerRow = selectedRows[0].Select(i => i.Key.Caption);
            var valueRow = selectedRows[0].Select(i => i.Value);
            var ret = QualaraUtil.JoinString(headerRow, "\t");
            ret += Environment.NewLine + QualaraUtil.JoinString(valueRow, "\t");
            // The description is added only while its panel is expanded.
            if (ShowAdvancedFields)
            {
                var selectedError = this.SelectedErrorMessage;
                ret += Environment.NewLine + "Description:" + Environment.NewLine + selectedError.Description;
            }
            return ret;
        }

        public void CopyToClipBoard()
        {
            gridErrorMessages.CopyToClipboard(true, false);
        }
        #endregion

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
            this.components = new System.ComponentModel.Container();
            this.splitContainerControl = new DevExpress.XtraEditors.SplitContainerControl();
            this.gridErrorMessages = new TorleNex.Grid.QuickSearchGridEx();
            this.groupControlDescription = new DevExpress.XtraEditors.GroupControl();
            this.textBoxDescription = new TorleNex.HugeTextBoxEx.HugeTextBoxEx();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl)).BeginInit();
            this.splitContainerControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlDescription)).BeginInit();
            this.groupControlDescription.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainerControl
            // 
            this.splitContainerControl.CollapsePanel = DevExpress.XtraEditors.SplitCollapsePanel.Panel2;
            this.splitContainerControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerControl.Horizontal = false;
            this.splitContainerControl.Location = new System.Drawing.Point(0, 0);
            this.splitContainerControl.Name = "splitContainerControl";
            this.splitContainerControl.Panel1.Controls.Add(this.gridErrorMessages);
            this.splitContainerControl.Panel1.Text = "Panel1";
            this.splitContainerControl.Panel2.Controls.Add(this.groupControlDescription);
            this.splitContainerControl.Panel2.Text = "Panel2";
            this.splitContainerControl.Size = new System.Drawing.Size(445, 291);
            this.splitContainerControl.SplitterPosition = 138;
            this.splitContainerControl.TabIndex = 0;
            this.splitContainerControl.Text = "splitContainerControl1";
            // 
            // gridErrorMessages
            // 
            this.gridErrorMessages.CellCustomPaintHandler = null;
            this.gridErrorMessages.CellStyleHandler = null;
            this.gridErrorMessages.CellWidgetHandler = null;
            this.gridErrorMessages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridErrorMessages.EvenRowColor = System.Drawing.Color.Empty;
            this.gridErrorMessages.GridBackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.gridErrorMessages.GridSortHandler = null;
            this.gridErrorMessages.Location = new System.Drawing.Point(0, 0);
            this.gridErrorMessages.MaskedFieldNames = null;
            this.gridErrorMessages.MultiSelect = false;
            this.gridErrorMessages.Name = "gridErrorMessages";
            this.gridErrorMessages.OddRowColor = System.Drawing.Color.Empty;
            this.gridErrorMessages.RowPinHandler = null;
            this.gridErrorMessages.SearchEnabled = false;
            this.gridErrorMessages.SearchText = "";
            this.gridErrorMessages.Size = new System.Drawing.Size(445, 138);
            this.gridErrorMessages.TabIndex = 0;
            this.gridErrorMessages.SelectionChanged += new System.EventHandler(this.gridErrorMessages_SelectionChanged);
            // 
            // groupControlDescription
            // 
            this.groupControlDescription.Controls.Add(this.textBoxDescription);
            this.groupControlDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupControlDescription.Location = new System.Drawing.Point(0, 0);
            this.groupControlDescription.Name = "groupControlDescription";
            this.groupControlDescription.Size = new System.Drawing.Size(445, 148);
            this.groupControlDescription.TabIndex = 1;
            this.groupControlDescription.Text = "Description";
            // 
            // textBoxDescription
            // 
            this.textBoxDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxDescription.Location = new System.Drawing.Point(2, 20);
            this.textBoxDescription.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.textBoxDescription.Name = "textBoxDescription";
            this.textBoxDescription.Size = new System.Drawing.Size(441, 126);
            this.textBoxDescription.TabIndex = 0;
            // 
            // ErrorInfoGridControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainerControl);
            this.Name = "ErrorInfoGridControl";
            this.Size = new System.Drawing.Size(445, 291);
            this.Load += new System.EventHandler(this.ErrorInfoGridControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl)).EndInit();
            this.splitContainerControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupControlDescription)).EndInit();
            this.groupControlDescription.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
