namespace Garvanor.Forms
{
    partial class QtlDetailsForm
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QtlDetailsForm));
            this.tabControl = new DevExpress.XtraTab.XtraTabControl();
            this.tabPageProperties = new DevExpress.XtraTab.XtraTabPage();
            this.spinnerProperties = new System.Windows.Forms.PictureBox();
            this.qtlBasicPropertiesControl = new Garvanor.Controls.QtlBasicPropertiesControl();
            this.tabPageStudy = new DevExpress.XtraTab.XtraTabPage();
            this.studyPropertiesControl = new Garvanor.Controls.StudyPropertiesControl();
            this.groupControlQualifiers = new DevExpress.XtraEditors.GroupControl();
            this.tableStudyQualifiers = new LandaNor.QualifierDispTable();
            this.tabPageLocations = new DevExpress.XtraTab.XtraTabPage();
            this.qtlLocationsControl = new Garvanor.Controls.QtlLocationsControl();
            this.buttonClose = new DevExpress.XtraEditors.SimpleButton();
            this.tableLayoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.splitContainerControlStudy = new DevExpress.XtraEditors.SplitContainerControl();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).BeginInit();
            this.tabControl.SuspendLayout();
            this.tabPageProperties.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinnerProperties)).BeginInit();
            this.tabPageStudy.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlQualifiers)).BeginInit();
            this.groupControlQualifiers.SuspendLayout();
            this.tabPageLocations.SuspendLayout();
            this.tableLayoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControlStudy)).BeginInit();
            this.splitContainerControlStudy.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Location = new System.Drawing.Point(3, 3);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedTabPage = this.tabPageProperties;
            this.tabControl.Size = new System.Drawing.Size(618, 627);
            this.tabControl.TabIndex = 0;
            this.tabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabPageProperties,
            this.tabPageStudy,
            this.tabPageLocations});
            this.tabControl.SelectedPageChanged += new DevExpress.XtraTab.TabPageChangedEventHandler(this.tabControl_SelectedPageChanged);
            // 
            // tabPageProperties
            // 
            this.tabPageProperties.Controls.Add(this.spinnerProperties);
            this.tabPageProperties.Controls.Add(this.qtlBasicPropertiesControl);
            this.tabPageProperties.Name = "tabPageProperties";
            this.tabPageProperties.Size = new System.Drawing.Size(612, 599);
            this.tabPageProperties.Text = "Basic Properties";
            // 
            // spinnerProperties
            // 
            this.spinnerProperties.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.spinnerProperties.Image = global::Garvanor.Properties.Resources.spinner_small;
            this.spinnerProperties.InitialImage = null;
            this.spinnerProperties.Location = new System.Drawing.Point(593, 3);
            this.spinnerProperties.Name = "spinnerProperties";
            this.spinnerProperties.Size = new System.Drawing.Size(16, 16);
            this.spinnerProperties.TabIndex = 20;
            this.spinnerProperties.TabStop = false;
            this.spinnerProperties.Visible = false;
            // 
            // qtlBasicPropertiesControl
            // 
            this.qtlBasicPropertiesControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.qtlBasicPropertiesControl.Location = new System.Drawing.Point(0, 0);
            this.qtlBasicPropertiesControl.Margin = new System.Windows.Forms.Padding(4);
            this.qtlBasicPropertiesControl.MinimumSize = new System.Drawing.Size(562, 373);
            this.qtlBasicPropertiesControl.Name = "qtlBasicPropertiesControl";
            this.qtlBasicPropertiesControl.PropertyNotAvailableText = "Not available";
            this.qtlBasicPropertiesControl.Size = new System.Drawing.Size(612, 599);
            this.qtlBasicPropertiesControl.TabIndex = 0;
            // 
            // tabPageStudy
            // 
            this.tabPageStudy.Controls.Add(this.splitContainerControlStudy);
            this.tabPageStudy.Name = "tabPageStudy";
            this.tabPageStudy.Size = new System.Drawing.Size(612, 599);
            this.tabPageStudy.Text = "Study";
            // 
            // studyPropertiesControl
            // 
            this.studyPropertiesControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.studyPropertiesControl.Location = new System.Drawing.Point(0, 0);
            this.studyPropertiesControl.MinimumSize = new System.Drawing.Size(562, 300);
            this.studyPropertiesControl.Name = "studyPropertiesControl";
            this.studyPropertiesControl.Size = new System.Drawing.Size(612, 377);
            this.studyPropertiesControl.TabIndex = 1;
            // 
            // groupControlQualifiers
            // 
            this.groupControlQualifiers.Controls.Add(this.tableStudyQualifiers);
            this.groupControlQualifiers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupControlQualifiers.Location = new System.Drawing.Point(0, 0);
            this.groupControlQualifiers.Name = "groupControlQualifiers";
            this.groupControlQualifiers.Size = new System.Drawing.Size(612, 217);
            this.groupControlQualifiers.TabIndex = 198;
            this.groupControlQualifiers.Text = "Qualifiers";
            // 
            // tableStudyQualifiers
            // 
            this.tableStudyQualifiers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableStudyQualifiers.Location = new System.Drawing.Point(2, 20);
            this.tableStudyQualifiers.Name = "tableStudyQualifiers";
            this.tableStudyQualifiers.Size = new System.Drawing.Size(608, 195);
            this.tableStudyQualifiers.TabIndex = 20;
            // 
            // tabPageLocations
            // 
            this.tabPageLocations.Controls.Add(this.qtlLocationsControl);
            this.tabPageLocations.Name = "tabPageLocations";
            this.tabPageLocations.Size = new System.Drawing.Size(612, 599);
            this.tabPageLocations.Text = "All Locations";
            // 
            // qtlLocationsControl
            // 
            this.qtlLocationsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.qtlLocationsControl.Location = new System.Drawing.Point(0, 0);
            this.qtlLocationsControl.Margin = new System.Windows.Forms.Padding(4);
            this.qtlLocationsControl.Name = "qtlLocationsControl";
            this.qtlLocationsControl.QtlId = ((Qualara.Db.NumId)(resources.GetObject("qtlLocationsControl.QtlId")));
            this.qtlLocationsControl.Size = new System.Drawing.Size(612, 599);
            this.qtlLocationsControl.TabIndex = 0;
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonClose.Location = new System.Drawing.Point(274, 636);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Text = "Close";
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // tableLayoutMain
            // 
            this.tableLayoutMain.ColumnCount = 1;
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMain.Controls.Add(this.tabControl, 0, 0);
            this.tableLayoutMain.Controls.Add(this.buttonClose, 0, 1);
            this.tableLayoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutMain.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutMain.Name = "tableLayoutMain";
            this.tableLayoutMain.RowCount = 2;
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.Size = new System.Drawing.Size(624, 662);
            this.tableLayoutMain.TabIndex = 2;
            // 
            // splitContainerControlStudy
            // 
            this.splitContainerControlStudy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerControlStudy.Horizontal = false;
            this.splitContainerControlStudy.Location = new System.Drawing.Point(0, 0);
            this.splitContainerControlStudy.Name = "splitContainerControlStudy";
            this.splitContainerControlStudy.Panel1.Controls.Add(this.studyPropertiesControl);
            this.splitContainerControlStudy.Panel1.Text = "Panel1";
            this.splitContainerControlStudy.Panel2.Controls.Add(this.groupControlQualifiers);
            this.splitContainerControlStudy.Panel2.Text = "Panel2";
            this.splitContainerControlStudy.Size = new System.Drawing.Size(612, 599);
            this.splitContainerControlStudy.SplitterPosition = 377;
            this.splitContainerControlStudy.TabIndex = 2;
            this.splitContainerControlStudy.Text = "splitContainerControl1";
            // 
            // QtlDetailsForm
            // 
            this.AcceptButton = this.buttonClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(624, 662);
            this.Controls.Add(this.tableLayoutMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "QtlDetailsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "QTL Details";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.QtlDetailsForm_FormClosing);
            this.Shown += new System.EventHandler(this.QtlDetailsForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.tabPageProperties.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spinnerProperties)).EndInit();
            this.tabPageStudy.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupControlQualifiers)).EndInit();
            this.groupControlQualifiers.ResumeLayout(false);
            this.tabPageLocations.ResumeLayout(false);
            this.tableLayoutMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControlStudy)).EndInit();
            this.splitContainerControlStudy.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private DevExpress.XtraTab.XtraTabControl tabControl;
        private DevExpress.XtraTab.XtraTabPage tabPageProperties;
        private System.Windows.Forms.PictureBox spinnerProperties;
        private Garvanor.Controls.QtlBasicPropertiesControl qtlBasicPropertiesControl;
        private DevExpress.XtraTab.XtraTabPage tabPageLocations;
        private Garvanor.Controls.QtlLocationsControl qtlLocationsControl;
        private DevExpress.XtraEditors.SimpleButton buttonClose;
        private DevExpress.XtraTab.XtraTabPage tabPageStudy;
        private Garvanor.Controls.StudyPropertiesControl studyPropertiesControl;
        private DevExpress.XtraEditors.GroupControl groupControlQualifiers;
        private LandaNor.QualifierDispTable tableStudyQualifiers;
        private System.Windows.Forms.TableLayoutPanel tableLayoutMain;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControlStudy;
    }
}
