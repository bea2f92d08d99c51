namespace Garvanor.Controls.QTL {
	partial class StudyDetailsControl {
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.gridStudies = new TorleNex.Grid.QuickSearchGridEx();
			this.SuspendLayout();
			// 
			// gridStudies
			// 
			this.gridStudies.AutoFitColumnsOnFieldChange = false;
			this.gridStudies.CellCustomPaintHandler = null;
			this.gridStudies.CellStyleHandler = null;
			this.gridStudies.CellWidgetHandler = null;
			this.gridStudies.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridStudies.EvenRowColor = System.Drawing.Color.Empty;
			this.gridStudies.GridBackColor = System.Drawing.Color.FromArgb(255, 255, 255);
			this.gridStudies.GridSortHandler = null;
			this.gridStudies.Location = new System.Drawing.Point(0, 0);
			this.gridStudies.Margin = new System.Windows.Forms.Padding(0);
			this.gridStudies.MaskedFieldNames = null;
			this.gridStudies.Name = "gridStudies";
			this.gridStudies.OddRowColor = System.Drawing.Color.Empty;
			this.gridStudies.RowPinHandler = null;
			this.gridStudies.SearchEnabled = false;
			this.gridStudies.SearchText = "";
			this.gridStudies.Size = new System.Drawing.Size(683, 336);
			this.gridStudies.TabIndex = 1;
			this.gridStudies.SelectionChanged += new System.EventHandler(this.gridStudies_SelectionChanged);
			// 
			// StudyDetailsControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.gridStudies);
			this.Name = "StudyDetailsControl";
			this.Size = new System.Drawing.Size(683, 336);
			this.Load += new System.EventHandler(this.StudyDetailsControl_Load);
			this.ResumeLayout(false);
		}

		private TorleNex.Grid.QuickSearchGridEx gridStudies;
	}
}
