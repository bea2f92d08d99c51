using System.Windows.Forms;

namespace Garvanor.Forms {
    partial class ParseErrorsForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel layoutMain;
        private DevExpress.XtraGrid.GridControl gridMessages;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewMessages;
        private DevExpress.XtraGrid.Columns.GridColumn columnLineNo;
        private DevExpress.XtraGrid.Columns.GridColumn columnSeverity;
        private DevExpress.XtraGrid.Columns.GridColumn columnMessage;
        private DevExpress.XtraEditors.SimpleButton buttonClose;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            layoutMain = new TableLayoutPanel();
            gridMessages = new DevExpress.XtraGrid.GridControl();
            gridViewMessages = new DevExpress.XtraGrid.Views.Grid.GridView();
            columnLineNo = new DevExpress.XtraGrid.Columns.GridColumn();
            columnSeverity = new DevExpress.XtraGrid.Columns.GridColumn();
            columnMessage = new DevExpress.XtraGrid.Columns.GridColumn();
            buttonClose = new DevExpress.XtraEditors.SimpleButton();
            layoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) gridMessages).BeginInit();
            ((System.ComponentModel.ISupportInitialize) gridViewMessages).BeginInit();
            SuspendLayout();
            // 
            // layoutMain
            // 
            layoutMain.ColumnCount = 1;
            layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            layoutMain.Controls.Add(gridMessages, 0, 0);
            layoutMain.Controls.Add(buttonClose, 0, 1);
            layoutMain.Dock = DockStyle.Fill;
            layoutMain.Location = new System.Drawing.Point(0, 0);
            layoutMain.Name = "layoutMain";
            layoutMain.RowCount = 2;
            layoutMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            layoutMain.RowStyles.Add(new RowStyle());
            layoutMain.Size = new System.Drawing.Size(624, 442);
            layoutMain.TabIndex = 2;
            // 
            // gridMessages
            // 
            gridMessages.Dock = DockStyle.Fill;
            gridMessages.Location = new System.Drawing.Point(3, 3);
            gridMessages.LookAndFeel.UseDefaultLookAndFeel = false;
            gridMessages.MainView = gridViewMessages;
            gridMessages.Name = "gridMessages";
            gridMessages.Size = new System.Drawing.Size(618, 407);
            gridMessages.TabIndex = 2;
            gridMessages.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridViewMessages });
            // 
            // gridViewMessages
            // 
            gridViewMessages.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] { columnLineNo, columnSeverity, columnMessage });
            gridViewMessages.GridControl = gridMessages;
            gridViewMessages.Name = "gridViewMessages";
            gridViewMessages.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.False;
            gridViewMessages.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.False;
            gridViewMessages.OptionsBehavior.AutoPopulateColumns = false;
            gridViewMessages.OptionsBehavior.Editable = false;
            gridViewMessages.OptionsBehavior.ReadOnly = true;
            gridViewMessages.OptionsFind.AllowFindPanel = false;
            gridViewMessages.OptionsSelection.EnableAppearanceFocusedCell = false;
            gridViewMessages.OptionsSelection.MultiSelect = true;
            gridViewMessages.OptionsView.ShowFilterPanelMode = DevExpress.XtraGrid.Views.Base.ShowFilterPanelMode.Never;
            gridViewMessages.OptionsView.ShowGroupPanel = false;
            gridViewMessages.RowStyle += gridViewMessages_RowStyle;
            // 
            // columnLineNo
            // 
            columnLineNo.Caption = "Line";
            columnLineNo.DisplayFormat.FormatString = "N0";
            columnLineNo.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            columnLineNo.FieldName = "LineNo";
            columnLineNo.Name = "columnLineNo";
            columnLineNo.Visible = true;
            columnLineNo.VisibleIndex = 0;
            columnLineNo.Width = 65;
            // 
            // columnSeverity
            // 
            columnSeverity.Caption = "Severity";
            columnSeverity.FieldName = "Severity";
            columnSeverity.Name = "columnSeverity";
            columnSeverity.Visible = true;
            columnSeverity.VisibleIndex = 1;
            columnSeverity.Width = 65;
            // 
            // columnMessage
            // 
            columnMessage.Caption = "Message";
            columnMessage.FieldName = "Message";
            columnMessage.Name = "columnMessage";
            columnMessage.Visible = true;
            columnMessage.VisibleIndex = 2;
            columnMessage.Width = 470;
            // 
            // buttonClose
            // 
            buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonClose.Location = new System.Drawing.Point(567, 416);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new System.Drawing.Size(54, 23);
            buttonClose.TabIndex = 3;
            buttonClose.Text = "&Close";
            // 
            // ParseErrorsForm
            // 
            AcceptButton = buttonClose;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonClose;
            ClientSize = new System.Drawing.Size(624, 442);
            Controls.Add(layoutMain);
            IconOptions.ShowIcon = false;
            Name = "ParseErrorsForm";
            Text = "Errors";
            Load += ParseErrorsForm_Load;
            layoutMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize) gridMessages).EndInit();
            ((System.ComponentModel.ISupportInitialize) gridViewMessages).EndInit();
            ResumeLayout(false);
        }

        #endregion
    }
}
