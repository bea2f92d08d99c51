namespace Garvanor.Forms.Export
{
    partial class ExportForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportForm));
            this.tableLayoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.labelExportSubject = new DevExpress.XtraEditors.LabelControl();
            this.tabControlTrackModels = new DevExpress.XtraTab.XtraTabControl();
            this.exportIdListControl = new LandaNor.ExportEngine.UI.Controls.ExportIdListControl();
            this.hyperlinkLabelControlErrors = new DevExpress.XtraEditors.HyperlinkLabelControl();
            this.spinner = new Qualara.GUI.TransparentSpinnerControl();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.tableLayoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabControlTrackModels)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutMain
            // 
            this.tableLayoutMain.ColumnCount = 2;
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMain.Controls.Add(this.labelExportSubject, 1, 0);
            this.tableLayoutMain.Controls.Add(this.tabControlTrackModels, 1, 1);
            this.tableLayoutMain.Controls.Add(this.exportIdListControl, 0, 1);
            this.tableLayoutMain.Controls.Add(this.hyperlinkLabelControlErrors, 0, 2);
            this.tableLayoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutMain.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutMain.Name = "tableLayoutMain";
            this.tableLayoutMain.RowCount = 3;
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.Size = new System.Drawing.Size(1276, 707);
            this.tableLayoutMain.TabIndex = 0;
            // 
            // labelExportSubject
            // 
            this.labelExportSubject.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.labelExportSubject.Appearance.Font = new System.Drawing.Font("Tahoma", 12F);
            this.labelExportSubject.Appearance.Options.UseFont = true;
            this.labelExportSubject.Location = new System.Drawing.Point(714, 3);
            this.labelExportSubject.Name = "labelExportSubject";
            this.labelExportSubject.Size = new System.Drawing.Size(56, 19);
            this.labelExportSubject.TabIndex = 0;
            this.labelExportSubject.Text = "Map Set";
            // 
            // tabControlTrackModels
            // 
            this.tabControlTrackModels.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlTrackModels.Location = new System.Drawing.Point(212, 28);
            this.tabControlTrackModels.Name = "tabControlTrackModels";
            this.tabControlTrackModels.Size = new System.Drawing.Size(1061, 657);
            this.tabControlTrackModels.TabIndex = 1;
            this.tabControlTrackModels.SelectedPageChanged += new DevExpress.XtraTab.TabPageChangedEventHandler(this.tabControlTrackModels_SelectedPageChanged);
            // 
            // exportIdListControl
            // 
            this.exportIdListControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.exportIdListControl.IdentifierList = ((System.Collections.Generic.ICollection<string>)(resources.GetObject("exportIdListControl.IdentifierList")));
            this.exportIdListControl.Location = new System.Drawing.Point(3, 28);
            this.exportIdListControl.Name = "exportIdListControl";
            this.exportIdListControl.Size = new System.Drawing.Size(203, 657);
            this.exportIdListControl.TabIndex = 6;
            this.exportIdListControl.ResolveIdsRequested += new System.EventHandler(this.exportIdListControl_ResolveIdsRequested);
            this.exportIdListControl.ResolveIdsCancelled += new System.EventHandler(this.exportIdListControl_ResolveIdsCancelled);
            // 
            // hyperlinkLabelControlErrors
            // 
            this.hyperlinkLabelControlErrors.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.tableLayoutMain.SetColumnSpan(this.hyperlinkLabelControlErrors, 2);
            this.hyperlinkLabelControlErrors.Cursor = System.Windows.Forms.Cursors.Hand;
            this.hyperlinkLabelControlErrors.Location = new System.Drawing.Point(583, 691);
            this.hyperlinkLabelControlErrors.Name = "hyperlinkLabelControlErrors";
            this.hyperlinkLabelControlErrors.Size = new System.Drawing.Size(109, 13);
            this.hyperlinkLabelControlErrors.TabIndex = 7;
            this.hyperlinkLabelControlErrors.Text = "hyperlinkLabelControl1";
            // 
            // spinner
            // 
            this.spinner.AutoCenter = true;
            this.spinner.BackColor = System.Drawing.Color.Transparent;
            this.spinner.FirstBladeColor = System.Drawing.Color.Black;
            this.spinner.InnerRadius = 12;
            this.spinner.LastBladeColor = System.Drawing.Color.WhiteSmoke;
            this.spinner.Location = new System.Drawing.Point(568, 313);
            this.spinner.Name = "spinner";
            this.spinner.OuterRadius = 30;
            this.spinner.Size = new System.Drawing.Size(156, 120);
            this.spinner.TabIndex = 0;
            this.spinner.Text = "transparentSpinnerControl1";
            this.spinner.Visible = false;
            // 
            // helpProvider1
            // 
            this.helpProvider1.HelpNamespace = Garvanor.Properties.Settings.Default.HelpUrl + "/Export.html";
            // 
            // ExportForm
            // 
            this.helpProvider1.SetShowHelp(this, true);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1276, 707);
            this.Controls.Add(this.tableLayoutMain);
            this.Controls.Add(this.spinner);
            this.Name = "ExportForm";
            this.ShowIcon = false;
            this.Text = "Export";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ExportForm_FormClosing);
            this.Shown += new System.EventHandler(this.ExportForm_Shown);
            this.tableLayoutMain.ResumeLayout(false);
            this.tableLayoutMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabControlTrackModels)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutMain;
        private DevExpress.XtraEditors.LabelControl labelExportSubject;
        private DevExpress.XtraTab.XtraTabControl tabControlTrackModels;
        private LandaNor.ExportEngine.UI.Controls.ExportIdListControl exportIdListControl;
        private Qualara.GUI.TransparentSpinnerControl spinner;
        private DevExpress.XtraEditors.HyperlinkLabelControl hyperlinkLabelControlErrors;
        private System.Windows.Forms.HelpProvider helpProvider1;
    }
}
