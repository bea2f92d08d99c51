namespace Garvanor.Forms.BlastRun {
	partial class HitSelectionControl {

		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
			this.buttonNext = new DevExpress.XtraEditors.SimpleButton();
			this.buttonPrevious = new DevExpress.XtraEditors.SimpleButton();
			this.panelMap = new Qualara.GUI.DoubleBufferedPanel();
			this.layoutMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// layoutMain
			// 
			this.layoutMain.ColumnCount = 3;
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 32F));
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 32F));
			this.layoutMain.Controls.Add(this.buttonNext, 2, 0);
			this.layoutMain.Controls.Add(this.buttonPrevious, 0, 0);
			this.layoutMain.Controls.Add(this.panelMap, 1, 0);
			this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutMain.Location = new System.Drawing.Point(0, 0);
			this.layoutMain.Margin = new System.Windows.Forms.Padding(0);
			this.layoutMain.Name = "layoutMain";
			this.layoutMain.RowCount = 1;
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.layoutMain.Size = new System.Drawing.Size(630, 30);
			this.layoutMain.TabIndex = 0;
			// 
			// buttonNext
			// 
			this.buttonNext.Dock = System.Windows.Forms.DockStyle.Fill;
			this.buttonNext.Location = new System.Drawing.Point(601, 3);
			this.buttonNext.Name = "buttonNext";
			this.buttonNext.Size = new System.Drawing.Size(26, 24);
			this.buttonNext.TabIndex = 2;
			this.buttonNext.Text = ">>";
			this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
			// 
			// buttonPrevious
			// 
			this.buttonPrevious.Dock = System.Windows.Forms.DockStyle.Fill;
			this.buttonPrevious.Location = new System.Drawing.Point(3, 3);
			this.buttonPrevious.Name = "buttonPrevious";
			this.buttonPrevious.Size = new System.Drawing.Size(26, 24);
			this.buttonPrevious.TabIndex = 1;
			this.buttonPrevious.Text = "<<";
			this.buttonPrevious.Click += new System.EventHandler(this.buttonPrevious_Click);
			// 
			// panelMap
			// 
			this.panelMap.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelMap.Location = new System.Drawing.Point(32, 0);
			this.panelMap.Margin = new System.Windows.Forms.Padding(0);
			this.panelMap.Name = "panelMap";
			this.panelMap.Size = new System.Drawing.Size(566, 30);
			this.panelMap.TabIndex = 3;
			this.panelMap.SizeChanged += new System.EventHandler(this.panelMap_SizeChanged);
			this.panelMap.Paint += new System.Windows.Forms.PaintEventHandler(this.panelMap_Paint);
			this.panelMap.MouseClick += new System.Windows.Forms.MouseEventHandler(this.panelMap_MouseClick);
			this.panelMap.MouseLeave += new System.EventHandler(this.panelMap_MouseLeave);
			this.panelMap.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelMap_MouseMove);
			// 
			// HitSelectionControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.layoutMain);
			this.Name = "HitSelectionControl";
			this.Size = new System.Drawing.Size(630, 30);
			this.layoutMain.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.TableLayoutPanel layoutMain;
		private DevExpress.XtraEditors.SimpleButton buttonNext;
		private DevExpress.XtraEditors.SimpleButton buttonPrevious;
		private Qualara.GUI.DoubleBufferedPanel panelMap;
	}
}
