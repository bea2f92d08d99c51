namespace Garvanor.Controls.BirdEye {
    partial class NameCompareControl {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.tableLayoutNames = new System.Windows.Forms.TableLayoutPanel();
            this.checkEditHidePrefix = new DevExpress.XtraEditors.CheckEdit();
            this.prefixControlMapNames = new PrefixControl();
            this.prefixControlExternalNames = new PrefixControl();
            this.groupCtrl = new DevExpress.XtraEditors.GroupControl();
            this.spinner = new Qualara.GUI.TransparentSpinnerControl();
            this.tableLayoutNames.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditHidePrefix.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupCtrl)).BeginInit();
            this.groupCtrl.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutNames
            // 
            this.tableLayoutNames.ColumnCount = 2;
            this.tableLayoutNames.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutNames.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutNames.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutNames.Controls.Add(this.checkEditHidePrefix, 0, 1);
            this.tableLayoutNames.Controls.Add(this.prefixControlMapNames, 0, 0);
            this.tableLayoutNames.Controls.Add(this.prefixControlExternalNames, 1, 0);
            this.tableLayoutNames.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutNames.Location = new System.Drawing.Point(2, 2);
            this.tableLayoutNames.Name = "tableLayoutNames";
            this.tableLayoutNames.RowCount = 2;
            this.tableLayoutNames.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutNames.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutNames.Size = new System.Drawing.Size(196, 296);
            this.tableLayoutNames.TabIndex = 0;
            // 
            // checkEditHidePrefix
            // 
            this.tableLayoutNames.SetColumnSpan(this.checkEditHidePrefix, 2);
            this.checkEditHidePrefix.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkEditHidePrefix.Location = new System.Drawing.Point(3, 274);
            this.checkEditHidePrefix.Name = "checkEditHidePrefix";
            this.checkEditHidePrefix.Properties.Caption = "Hide Prefix";
            this.checkEditHidePrefix.Size = new System.Drawing.Size(190, 19);
            this.checkEditHidePrefix.TabIndex = 1;
            this.checkEditHidePrefix.CheckedChanged += new System.EventHandler(this.checkEditHidePrefix_CheckedChanged);
            // 
            // prefixControlMapNames
            // 
            this.prefixControlMapNames.Dock = System.Windows.Forms.DockStyle.Fill;
            this.prefixControlMapNames.Label = "Very long label name goes here blah blah";
            this.prefixControlMapNames.Loading = true;
            this.prefixControlMapNames.Location = new System.Drawing.Point(3, 3);
            this.prefixControlMapNames.Name = "prefixControlMapNames";
            this.prefixControlMapNames.Size = new System.Drawing.Size(92, 265);
            this.prefixControlMapNames.TabIndex = 1;
            // 
            // prefixControlExternalNames
            // 
            this.prefixControlExternalNames.Dock = System.Windows.Forms.DockStyle.Fill;
            this.prefixControlExternalNames.Label = "Very long label name goes here blah blah";
            this.prefixControlExternalNames.Loading = true;
            this.prefixControlExternalNames.Location = new System.Drawing.Point(101, 3);
            this.prefixControlExternalNames.Name = "prefixControlExternalNames";
            this.prefixControlExternalNames.Size = new System.Drawing.Size(92, 265);
            this.prefixControlExternalNames.TabIndex = 2;
            // 
            // groupCtrl
            // 
            this.groupCtrl.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.groupCtrl.Controls.Add(this.tableLayoutNames);
            this.groupCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupCtrl.Location = new System.Drawing.Point(0, 0);
            this.groupCtrl.Name = "groupCtrl";
            this.groupCtrl.ShowCaption = false;
            this.groupCtrl.Size = new System.Drawing.Size(200, 300);
            this.groupCtrl.TabIndex = 1;
            // 
            // spinner
            // 
            this.spinner.BackColor = System.Drawing.Color.Transparent;
            this.spinner.BladeThickness = 1;
            this.spinner.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spinner.FirstBladeColor = System.Drawing.Color.Black;
            this.spinner.InnerRadius = 5;
            this.spinner.LastBladeColor = System.Drawing.Color.WhiteSmoke;
            this.spinner.Location = new System.Drawing.Point(0, 0);
            this.spinner.Name = "spinner";
            this.spinner.OuterRadius = 11;
            this.spinner.Size = new System.Drawing.Size(200, 300);
            this.spinner.TabIndex = 5;
            this.spinner.Text = "Loading...";
            // 
            // NameCompareControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.spinner);
            this.Controls.Add(this.groupCtrl);
            this.Name = "NameCompareControl";
            this.Size = new System.Drawing.Size(200, 300);
            this.tableLayoutNames.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.checkEditHidePrefix.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupCtrl)).EndInit();
            this.groupCtrl.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutNames;
        private PrefixControl prefixControlMapNames;
        private PrefixControl prefixControlExternalNames;
        private DevExpress.XtraEditors.CheckEdit checkEditHidePrefix;
        private DevExpress.XtraEditors.GroupControl groupCtrl;
        private Qualara.GUI.TransparentSpinnerControl spinner;
    }
}
