namespace Garvanor.Controls
{
    partial class QualifierSelectionControl
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.grid = new System.Windows.Forms.DataGridView();
            this.buttonQualifiers = new DevExpress.XtraEditors.SimpleButton();
            this.spinner = new Qualara.GUI.TransparentSpinnerControl();
            this.layoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            this.SuspendLayout();
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 2;
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.Controls.Add(this.grid, 0, 0);
            this.layoutMain.Controls.Add(this.buttonQualifiers, 1, 1);
            this.layoutMain.Controls.Add(this.spinner, 0, 1);
            this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMain.Location = new System.Drawing.Point(0, 0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 2;
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.layoutMain.Size = new System.Drawing.Size(406, 161);
            this.layoutMain.TabIndex = 0;
            // 
            // grid
            // 
            this.grid.AllowUserToResizeRows = false;
            this.grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.grid.ColumnHeadersHeight = 24;
            this.grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.layoutMain.SetColumnSpan(this.grid, 2);
            this.grid.Location = new System.Drawing.Point(3, 3);
            this.grid.Name = "grid";
            this.grid.ReadOnly = true;
            this.grid.RowHeadersVisible = false;
            this.grid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.grid.Size = new System.Drawing.Size(400, 126);
            this.grid.TabIndex = 8;
            this.grid.DataSourceChanged += new System.EventHandler(this.grid_DataSourceChanged);
            this.grid.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.grid_CellContentClick);
            this.grid.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.grid_DataError);
            // 
            // buttonQualifiers
            // 
            this.buttonQualifiers.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonQualifiers.AutoSize = true;
            this.buttonQualifiers.Location = new System.Drawing.Point(329, 135);
            this.buttonQualifiers.Name = "buttonQualifiers";
            this.buttonQualifiers.Size = new System.Drawing.Size(74, 23);
            this.buttonQualifiers.TabIndex = 9;
            this.buttonQualifiers.Text = "Qualifiers...";
            this.buttonQualifiers.Click += new System.EventHandler(this.buttonQualifiers_Click);
            // 
            // spinner
            // 
            this.spinner.AutoCenter = false;
            this.spinner.BackColor = System.Drawing.Color.Transparent;
            this.spinner.FirstBladeColor = System.Drawing.Color.Black;
            this.spinner.LastBladeColor = System.Drawing.Color.WhiteSmoke;
            this.spinner.Location = new System.Drawing.Point(3, 135);
            this.spinner.Name = "spinner";
            this.spinner.Size = new System.Drawing.Size(35, 23);
            this.spinner.TabIndex = 10;
            this.spinner.Text = "transparentSpinnerControl1";
            // 
            // QualifierSelectionControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.layoutMain);
            this.Name = "QualifierSelectionControl";
            this.Size = new System.Drawing.Size(406, 161);
            this.Load += new System.EventHandler(this.QualifierSelectionControl_Load);
            this.layoutMain.ResumeLayout(false);
            this.layoutMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel layoutMain;
        private DevExpress.XtraEditors.SimpleButton buttonQualifiers;
        private System.Windows.Forms.DataGridView grid;
        private Qualara.GUI.TransparentSpinnerControl spinner;
    }
}
