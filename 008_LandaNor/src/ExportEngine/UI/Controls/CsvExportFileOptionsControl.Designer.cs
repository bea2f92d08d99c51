namespace LandaNor.ExportEngine.UI.Controls
{
	partial class CsvExportFileOptionsControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tableLayoutMain = new System.Windows.Forms.TableLayoutPanel();
			this.checkEditQuoteValues = new DevExpress.XtraEditors.CheckEdit();
			this.labelIncludeHeader = new DevExpress.XtraEditors.LabelControl();
			this.labelSeparator = new DevExpress.XtraEditors.LabelControl();
			this.labelQuoteValues = new DevExpress.XtraEditors.LabelControl();
			this.checkEditIncludeHeader = new DevExpress.XtraEditors.CheckEdit();
			this.radioGroupSeparator = new DevExpress.XtraEditors.RadioGroup();
			this.tableLayoutMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.checkEditQuoteValues.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.checkEditIncludeHeader.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radioGroupSeparator.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// tableLayoutMain
			// 
			this.tableLayoutMain.ColumnCount = 2;
			this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutMain.Controls.Add(this.checkEditQuoteValues, 1, 2);
			this.tableLayoutMain.Controls.Add(this.labelIncludeHeader, 0, 0);
			this.tableLayoutMain.Controls.Add(this.labelSeparator, 0, 1);
			this.tableLayoutMain.Controls.Add(this.labelQuoteValues, 0, 2);
			this.tableLayoutMain.Controls.Add(this.checkEditIncludeHeader, 1, 0);
			this.tableLayoutMain.Controls.Add(this.radioGroupSeparator, 1, 1);
			this.tableLayoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutMain.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutMain.Name = "tableLayoutMain";
			this.tableLayoutMain.RowCount = 4;
			this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutMain.Size = new System.Drawing.Size(250, 84);
			this.tableLayoutMain.TabIndex = 0;
			// 
			// checkEditQuoteValues
			// 
			this.checkEditQuoteValues.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.checkEditQuoteValues.Location = new System.Drawing.Point(86, 61);
			this.checkEditQuoteValues.Name = "checkEditQuoteValues";
			this.checkEditQuoteValues.Properties.Caption = "";
			this.checkEditQuoteValues.Size = new System.Drawing.Size(35, 19);
			this.checkEditQuoteValues.TabIndex = 3;
			this.checkEditQuoteValues.CheckedChanged += new System.EventHandler(this.checkEditQuoteValues_CheckedChanged);
			// 
			// labelIncludeHeader
			// 
			this.labelIncludeHeader.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelIncludeHeader.Location = new System.Drawing.Point(3, 6);
			this.labelIncludeHeader.Name = "labelIncludeHeader";
			this.labelIncludeHeader.Size = new System.Drawing.Size(77, 13);
			this.labelIncludeHeader.TabIndex = 0;
			this.labelIncludeHeader.Text = "Include Header:";
			// 
			// labelSeparator
			// 
			this.labelSeparator.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelSeparator.Location = new System.Drawing.Point(28, 35);
			this.labelSeparator.Name = "labelSeparator";
			this.labelSeparator.Size = new System.Drawing.Size(52, 13);
			this.labelSeparator.TabIndex = 1;
			this.labelSeparator.Text = "Separator:";
			// 
			// labelQuoteValues
			// 
			this.labelQuoteValues.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelQuoteValues.Location = new System.Drawing.Point(12, 64);
			this.labelQuoteValues.Name = "labelQuoteValues";
			this.labelQuoteValues.Size = new System.Drawing.Size(68, 13);
			this.labelQuoteValues.TabIndex = 2;
			this.labelQuoteValues.Text = "Quote Values:";
			// 
			// checkEditIncludeHeader
			// 
			this.checkEditIncludeHeader.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.checkEditIncludeHeader.Location = new System.Drawing.Point(86, 3);
			this.checkEditIncludeHeader.Name = "checkEditIncludeHeader";
			this.checkEditIncludeHeader.Properties.Caption = "";
			this.checkEditIncludeHeader.Size = new System.Drawing.Size(35, 19);
			this.checkEditIncludeHeader.TabIndex = 1;
			this.checkEditIncludeHeader.CheckedChanged += new System.EventHandler(this.checkEditIncludeHeader_CheckedChanged);
			// 
			// radioGroupSeparator
			// 
			this.radioGroupSeparator.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.radioGroupSeparator.Location = new System.Drawing.Point(86, 28);
			this.radioGroupSeparator.Name = "radioGroupSeparator";
			this.radioGroupSeparator.Properties.Columns = 2;
			this.radioGroupSeparator.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, TAB_DESCRIPTION),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, COMMA_DESCRIPTION)});
			this.radioGroupSeparator.Size = new System.Drawing.Size(161, 27);
			this.radioGroupSeparator.TabIndex = 2;
			this.radioGroupSeparator.SelectedIndexChanged += new System.EventHandler(this.radioGroupSeparator_SelectedIndexChanged);
			// 
			// CsvExportFileOptionsControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutMain);
			this.Name = "CsvExportFileOptionsControl";
			this.Size = new System.Drawing.Size(250, 84);
			this.tableLayoutMain.ResumeLayout(false);
			this.tableLayoutMain.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.checkEditQuoteValues.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.checkEditIncludeHeader.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radioGroupSeparator.Properties)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel tableLayoutMain;
		private DevExpress.XtraEditors.LabelControl labelIncludeHeader;
		private DevExpress.XtraEditors.LabelControl labelSeparator;
		private DevExpress.XtraEditors.LabelControl labelQuoteValues;
		private DevExpress.XtraEditors.CheckEdit checkEditIncludeHeader;
		private DevExpress.XtraEditors.RadioGroup radioGroupSeparator;
		private DevExpress.XtraEditors.CheckEdit checkEditQuoteValues;
	}
}
