namespace Garvanor.Controls.MultiMap
{
	partial class MatrixViewForm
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

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MatrixViewForm));
			this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
			this.buttonClose = new DevExpress.XtraEditors.SimpleButton();
			this.multiPlotControl = new TorleNex.MatrixChart.MultiPlotControl();
			this.labelStatus = new DevExpress.XtraEditors.LabelControl();
			this.progressControl = new MultiMapProgressControl();
			this.checkBoxShowConnectors = new DevExpress.XtraEditors.CheckEdit();
			this.layoutMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.checkBoxShowConnectors.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// layoutMain
			// 
			this.layoutMain.ColumnCount = 3;
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutMain.Controls.Add(this.buttonClose, 2, 2);
			this.layoutMain.Controls.Add(this.multiPlotControl, 0, 1);
			this.layoutMain.Controls.Add(this.labelStatus, 0, 2);
			this.layoutMain.Controls.Add(this.progressControl, 0, 0);
			this.layoutMain.Controls.Add(this.checkBoxShowConnectors, 1, 2);
			this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutMain.Location = new System.Drawing.Point(0, 0);
			this.layoutMain.Name = "layoutMain";
			this.layoutMain.RowCount = 3;
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutMain.Size = new System.Drawing.Size(1008, 729);
			this.layoutMain.TabIndex = 0;
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.Location = new System.Drawing.Point(957, 705);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(48, 21);
			this.buttonClose.TabIndex = 0;
			this.buttonClose.Text = "&Close";
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// multiPlotControl
			// 
			this.layoutMain.SetColumnSpan(this.multiPlotControl, 3);
			this.multiPlotControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.multiPlotControl.Location = new System.Drawing.Point(3, 8);
			this.multiPlotControl.Name = "multiPlotControl";
			this.multiPlotControl.ShowScreenshotButton = true;
			this.multiPlotControl.Size = new System.Drawing.Size(1002, 691);
			this.multiPlotControl.TabIndex = 1;
			// 
			// labelStatus
			// 
			this.labelStatus.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelStatus.Location = new System.Drawing.Point(3, 709);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new System.Drawing.Size(31, 13);
			this.labelStatus.TabIndex = 2;
			this.labelStatus.Text = "Status";
			// 
			// progressControl
			// 
			this.layoutMain.SetColumnSpan(this.progressControl, 3);
			this.progressControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.progressControl.Location = new System.Drawing.Point(0, 0);
			this.progressControl.Margin = new System.Windows.Forms.Padding(0);
			this.progressControl.Name = "progressControl";
			this.progressControl.Size = new System.Drawing.Size(1008, 5);
			this.progressControl.TabIndex = 3;
			// 
			// checkBoxShowConnectors
			// 
			this.checkBoxShowConnectors.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.checkBoxShowConnectors.Location = new System.Drawing.Point(40, 706);
			this.checkBoxShowConnectors.Margin = new System.Windows.Forms.Padding(3, 3, 10, 3);
			this.checkBoxShowConnectors.Name = "checkBoxShowConnectors";
			this.checkBoxShowConnectors.Properties.Caption = "Show in MultiMap";
			this.checkBoxShowConnectors.Size = new System.Drawing.Size(104, 19);
			this.checkBoxShowConnectors.TabIndex = 4;
			this.checkBoxShowConnectors.Visible = false;
			// 
			// MatrixViewForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(1008, 729);
			this.Controls.Add(this.layoutMain);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "MatrixViewForm";
			this.Text = "Matrix View";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MatrixViewForm_FormClosed);
			this.layoutMain.ResumeLayout(false);
			this.layoutMain.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.checkBoxShowConnectors.Properties)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel layoutMain;
		private DevExpress.XtraEditors.SimpleButton buttonClose;
		private TorleNex.MatrixChart.MultiPlotControl multiPlotControl;
		private DevExpress.XtraEditors.LabelControl labelStatus;
		private MultiMapProgressControl progressControl;
		private DevExpress.XtraEditors.CheckEdit checkBoxShowConnectors;
	}
}
