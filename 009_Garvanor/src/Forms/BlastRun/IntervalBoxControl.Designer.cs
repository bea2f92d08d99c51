namespace Garvanor.Forms.BlastRun
{
	partial class IntervalBoxControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.groupBoxMain = new DevExpress.XtraEditors.GroupControl();
			this.layoutGrid = new System.Windows.Forms.TableLayoutPanel();
			this.labelLength = new DevExpress.XtraEditors.LabelControl();
			this.textBoxLength = new DevExpress.XtraEditors.TextEdit();
			this.labelEnd = new DevExpress.XtraEditors.LabelControl();
			this.textBoxEnd = new DevExpress.XtraEditors.TextEdit();
			this.labelStart = new DevExpress.XtraEditors.LabelControl();
			this.textBoxStart = new DevExpress.XtraEditors.TextEdit();
			((System.ComponentModel.ISupportInitialize)(this.groupBoxMain)).BeginInit();
			this.groupBoxMain.SuspendLayout();
			this.layoutGrid.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.textBoxLength.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxEnd.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxStart.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBoxMain
			// 
			this.groupBoxMain.Controls.Add(this.layoutGrid);
			this.groupBoxMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxMain.Location = new System.Drawing.Point(0, 0);
			this.groupBoxMain.Name = "groupBoxMain";
			this.groupBoxMain.Size = new System.Drawing.Size(210, 104);
			this.groupBoxMain.TabIndex = 0;
			// 
			// layoutGrid
			// 
			this.layoutGrid.ColumnCount = 2;
			this.layoutGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutGrid.Controls.Add(this.labelLength, 0, 2);
			this.layoutGrid.Controls.Add(this.textBoxLength, 1, 2);
			this.layoutGrid.Controls.Add(this.labelEnd, 0, 1);
			this.layoutGrid.Controls.Add(this.textBoxEnd, 1, 1);
			this.layoutGrid.Controls.Add(this.labelStart, 0, 0);
			this.layoutGrid.Controls.Add(this.textBoxStart, 1, 0);
			this.layoutGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutGrid.Location = new System.Drawing.Point(2, 21);
			this.layoutGrid.Name = "layoutGrid";
			this.layoutGrid.RowCount = 4;
			this.layoutGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutGrid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutGrid.Size = new System.Drawing.Size(206, 81);
			this.layoutGrid.TabIndex = 0;
			// 
			// labelLength
			// 
			this.labelLength.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelLength.Location = new System.Drawing.Point(3, 58);
			this.labelLength.Name = "labelLength";
			this.labelLength.Size = new System.Drawing.Size(37, 13);
			this.labelLength.TabIndex = 4;
			this.labelLength.Text = "Length:";
			// 
			// textBoxLength
			// 
			this.textBoxLength.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxLength.Location = new System.Drawing.Point(46, 55);
			this.textBoxLength.Name = "textBoxLength";
			this.textBoxLength.Properties.ReadOnly = true;
			this.textBoxLength.Size = new System.Drawing.Size(157, 20);
			this.textBoxLength.TabIndex = 5;
			// 
			// labelEnd
			// 
			this.labelEnd.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelEnd.Location = new System.Drawing.Point(18, 32);
			this.labelEnd.Name = "labelEnd";
			this.labelEnd.Size = new System.Drawing.Size(22, 13);
			this.labelEnd.TabIndex = 2;
			this.labelEnd.Text = "End:";
			// 
			// textBoxEnd
			// 
			this.textBoxEnd.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxEnd.Location = new System.Drawing.Point(46, 29);
			this.textBoxEnd.Name = "textBoxEnd";
			this.textBoxEnd.Properties.ReadOnly = true;
			this.textBoxEnd.Size = new System.Drawing.Size(157, 20);
			this.textBoxEnd.TabIndex = 3;
			// 
			// labelStart
			// 
			this.labelStart.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelStart.Location = new System.Drawing.Point(12, 6);
			this.labelStart.Name = "labelStart";
			this.labelStart.Size = new System.Drawing.Size(28, 13);
			this.labelStart.TabIndex = 0;
			this.labelStart.Text = "Start:";
			// 
			// textBoxStart
			// 
			this.textBoxStart.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxStart.Location = new System.Drawing.Point(46, 3);
			this.textBoxStart.Name = "textBoxStart";
			this.textBoxStart.Properties.ReadOnly = true;
			this.textBoxStart.Size = new System.Drawing.Size(157, 20);
			this.textBoxStart.TabIndex = 1;
			// 
			// IntervalBoxControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBoxMain);
			this.Name = "IntervalBoxControl";
			this.Size = new System.Drawing.Size(210, 104);
			((System.ComponentModel.ISupportInitialize)(this.groupBoxMain)).EndInit();
			this.groupBoxMain.ResumeLayout(false);
			this.layoutGrid.ResumeLayout(false);
			this.layoutGrid.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.textBoxLength.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxEnd.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxStart.Properties)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private DevExpress.XtraEditors.GroupControl groupBoxMain;
		private System.Windows.Forms.TableLayoutPanel layoutGrid;
		private DevExpress.XtraEditors.LabelControl labelStart;
		private DevExpress.XtraEditors.LabelControl labelLength;
		private DevExpress.XtraEditors.TextEdit textBoxLength;
		private DevExpress.XtraEditors.LabelControl labelEnd;
		private DevExpress.XtraEditors.TextEdit textBoxEnd;
		private DevExpress.XtraEditors.TextEdit textBoxStart;
	}
}
