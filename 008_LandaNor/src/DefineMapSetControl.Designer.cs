namespace LandaNor {
  partial class DefineMapSetControl {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      this.buttonAddNode = new DevExpress.XtraEditors.SimpleButton();
      this.buttonVersion = new DevExpress.XtraEditors.SimpleButton();
      this.textBoxChromVersion = new TorleNex.DevEx.TextBoxEx();
      this.labelControl10 = new DevExpress.XtraEditors.LabelControl();
      this.groupNewMapSet = new DevExpress.XtraEditors.GroupControl();
      this.labelControl6 = new DevExpress.XtraEditors.LabelControl();
      this.buttonUndo = new DevExpress.XtraEditors.SimpleButton();
      this.textBoxMapSetDisplayName = new TorleNex.DevEx.TextBoxEx();
      this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
      this.buttonAdd = new DevExpress.XtraEditors.SimpleButton();
      this.organismExControl1 = new OrganismExControl();
      this.labelControl7 = new DevExpress.XtraEditors.LabelControl();
      this.textBoxParentNode = new TorleNex.DevEx.TextBoxEx();
      this.textDescription = new TorleNex.DevEx.MemoEditEx();
      this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
      this.mapSetTree = new TorleNex.Tree.QuickSearchTreeEx();
      this.radioNewMapSet = new System.Windows.Forms.RadioButton();
      this.radioExistingMapSet = new System.Windows.Forms.RadioButton();
      ((System.ComponentModel.ISupportInitialize)(this.textBoxChromVersion.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.groupNewMapSet)).BeginInit();
      this.groupNewMapSet.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.textBoxMapSetDisplayName.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.textBoxParentNode.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.textDescription.Properties)).BeginInit();
      this.SuspendLayout();
      // 
      // buttonAddNode
      // 
      this.buttonAddNode.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      this.buttonAddNode.Location = new System.Drawing.Point(51, 341);
      this.buttonAddNode.Name = "buttonAddNode";
      this.buttonAddNode.Size = new System.Drawing.Size(159, 23);
      this.buttonAddNode.TabIndex = 28;
      this.buttonAddNode.Text = "Add Empty Node...";
      this.buttonAddNode.Click += new System.EventHandler(this.buttonAddNode_Click);
      // 
      // buttonVersion
      // 
      this.buttonVersion.Enabled = false;
      this.buttonVersion.Location = new System.Drawing.Point(206, 266);
      this.buttonVersion.Name = "buttonVersion";
      this.buttonVersion.Size = new System.Drawing.Size(293, 23);
      this.buttonVersion.TabIndex = 27;
      this.buttonVersion.Text = "<---  Get next available version number from database";
      this.buttonVersion.Click += new System.EventHandler(this.buttonVersion_Click);
      // 
      // textBoxChromVersion
      // 
      this.textBoxChromVersion.Location = new System.Drawing.Point(131, 265);
      this.textBoxChromVersion.Name = "textBoxChromVersion";
      this.textBoxChromVersion.Size = new System.Drawing.Size(41, 20);
      this.textBoxChromVersion.TabIndex = 26;
      this.textBoxChromVersion.EditValueChanged += new System.EventHandler(this.textBoxChromVersion_EditValueChanged);
      // 
      // labelControl10
      // 
      this.labelControl10.Location = new System.Drawing.Point(4, 268);
      this.labelControl10.Name = "labelControl10";
      this.labelControl10.Size = new System.Drawing.Size(121, 13);
      this.labelControl10.TabIndex = 25;
      this.labelControl10.Text = "Genome Version Number:";
      // 
      // groupNewMapSet
      // 
      this.groupNewMapSet.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.groupNewMapSet.Controls.Add(this.labelControl6);
      this.groupNewMapSet.Controls.Add(this.buttonVersion);
      this.groupNewMapSet.Controls.Add(this.buttonUndo);
      this.groupNewMapSet.Controls.Add(this.textBoxChromVersion);
      this.groupNewMapSet.Controls.Add(this.textBoxMapSetDisplayName);
      this.groupNewMapSet.Controls.Add(this.labelControl10);
      this.groupNewMapSet.Controls.Add(this.labelControl5);
      this.groupNewMapSet.Controls.Add(this.buttonAdd);
      this.groupNewMapSet.Controls.Add(this.organismExControl1);
      this.groupNewMapSet.Controls.Add(this.labelControl7);
      this.groupNewMapSet.Controls.Add(this.textBoxParentNode);
      this.groupNewMapSet.Controls.Add(this.textDescription);
      this.groupNewMapSet.Location = new System.Drawing.Point(299, 28);
      this.groupNewMapSet.Name = "groupNewMapSet";
      this.groupNewMapSet.Size = new System.Drawing.Size(702, 310);
      this.groupNewMapSet.TabIndex = 24;
      this.groupNewMapSet.Text = "New Map Set";
      // 
      // labelControl6
      // 
      this.labelControl6.Location = new System.Drawing.Point(5, 29);
      this.labelControl6.Name = "labelControl6";
      this.labelControl6.Size = new System.Drawing.Size(64, 13);
      this.labelControl6.TabIndex = 7;
      this.labelControl6.Text = "Parent Node:";
      // 
      // buttonUndo
      // 
      this.buttonUndo.Enabled = false;
      this.buttonUndo.Location = new System.Drawing.Point(132, 159);
      this.buttonUndo.Name = "buttonUndo";
      this.buttonUndo.Size = new System.Drawing.Size(200, 23);
      this.buttonUndo.TabIndex = 15;
      this.buttonUndo.Text = "Remove the New Node from Tree";
      this.buttonUndo.Click += new System.EventHandler(this.buttonUndo_Click);
      // 
      // textBoxMapSetDisplayName
      // 
      this.textBoxMapSetDisplayName.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.textBoxMapSetDisplayName.Location = new System.Drawing.Point(133, 58);
      this.textBoxMapSetDisplayName.Name = "textBoxMapSetDisplayName";
      this.textBoxMapSetDisplayName.Size = new System.Drawing.Size(555, 20);
      this.textBoxMapSetDisplayName.TabIndex = 5;
      this.textBoxMapSetDisplayName.EditValueChanged += new System.EventHandler(this.textBoxMapSetDisplayName_EditValueChanged);
      // 
      // labelControl5
      // 
      this.labelControl5.Location = new System.Drawing.Point(5, 62);
      this.labelControl5.Name = "labelControl5";
      this.labelControl5.Size = new System.Drawing.Size(97, 13);
      this.labelControl5.TabIndex = 6;
      this.labelControl5.Text = "New Map Set Name:";
      // 
      // buttonAdd
      // 
      this.buttonAdd.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      this.buttonAdd.Location = new System.Drawing.Point(478, 159);
      this.buttonAdd.Name = "buttonAdd";
      this.buttonAdd.Size = new System.Drawing.Size(210, 23);
      this.buttonAdd.TabIndex = 13;
      this.buttonAdd.Text = "Preview in a Tree";
      this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
      // 
      // organismExControl1
      // 
      this.organismExControl1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.organismExControl1.Location = new System.Drawing.Point(56, 188);
      this.organismExControl1.Margin = new System.Windows.Forms.Padding(4);
      this.organismExControl1.Name = "organismExControl1";
      this.organismExControl1.Size = new System.Drawing.Size(632, 71);
      this.organismExControl1.TabIndex = 23;
      this.organismExControl1.Ready += new System.EventHandler<Qualara.GUI.BoolEventArgs>(this.organismExControl1_Ready);
      // 
      // labelControl7
      // 
      this.labelControl7.Location = new System.Drawing.Point(5, 97);
      this.labelControl7.Name = "labelControl7";
      this.labelControl7.Size = new System.Drawing.Size(123, 13);
      this.labelControl7.TabIndex = 6;
      this.labelControl7.Text = "New Map Set Description:";
      // 
      // textBoxParentNode
      // 
      this.textBoxParentNode.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.textBoxParentNode.EditValue = "<none>";
      this.textBoxParentNode.Location = new System.Drawing.Point(133, 27);
      this.textBoxParentNode.Name = "textBoxParentNode";
      this.textBoxParentNode.Properties.ReadOnly = true;
      this.textBoxParentNode.Size = new System.Drawing.Size(555, 20);
      this.textBoxParentNode.TabIndex = 8;
      // 
      // textDescription
      // 
      this.textDescription.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.textDescription.Location = new System.Drawing.Point(133, 95);
      this.textDescription.Name = "textDescription";
      this.textDescription.Size = new System.Drawing.Size(555, 58);
      this.textDescription.TabIndex = 9;
      // 
      // labelControl2
      // 
      this.labelControl2.Location = new System.Drawing.Point(6, 8);
      this.labelControl2.Name = "labelControl2";
      this.labelControl2.Size = new System.Drawing.Size(204, 13);
      this.labelControl2.TabIndex = 22;
      this.labelControl2.Text = "Select a parent node for the new map set:";
      // 
      // mapSetTree
      // 
      this.mapSetTree.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      this.mapSetTree.CellStyleHandler = null;
      this.mapSetTree.CellWidgetHandler = null;
      this.mapSetTree.EnableSelectedNodeClickedEvents = false;
      this.mapSetTree.KeyFieldName = "NodeId";
      this.mapSetTree.Location = new System.Drawing.Point(0, 28);
      this.mapSetTree.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.mapSetTree.MaskedFieldNames = null;
      this.mapSetTree.MaskedNodeKeys = null;
      this.mapSetTree.Name = "mapSetTree";
      this.mapSetTree.PreserveNodeState = true;
      this.mapSetTree.SearchEnabled = false;
      this.mapSetTree.SearchText = "";
      this.mapSetTree.SelectOnClick = true;
      this.mapSetTree.ShowCheckboxes = false;
      this.mapSetTree.ShowColumnHeaders = false;
      this.mapSetTree.Size = new System.Drawing.Size(254, 309);
      this.mapSetTree.TabIndex = 21;
      this.mapSetTree.SelectionChanged += new System.EventHandler<TorleNex.Tree.SelectedNodeEventArgs>(this.mapSetTree_SelectionChanged);
      // 
      // radioNewMapSet
      // 
      this.radioNewMapSet.AutoSize = true;
      this.radioNewMapSet.Checked = true;
      this.radioNewMapSet.Location = new System.Drawing.Point(279, 28);
      this.radioNewMapSet.Name = "radioNewMapSet";
      this.radioNewMapSet.Size = new System.Drawing.Size(14, 13);
      this.radioNewMapSet.TabIndex = 29;
      this.radioNewMapSet.TabStop = true;
      this.radioNewMapSet.UseVisualStyleBackColor = true;
      this.radioNewMapSet.CheckedChanged += new System.EventHandler(this.radioNewMapSet_CheckedChanged);
      // 
      // radioExistingMapSet
      // 
      this.radioExistingMapSet.AutoSize = true;
      this.radioExistingMapSet.Location = new System.Drawing.Point(279, 345);
      this.radioExistingMapSet.Name = "radioExistingMapSet";
      this.radioExistingMapSet.Size = new System.Drawing.Size(296, 17);
      this.radioExistingMapSet.TabIndex = 30;
      this.radioExistingMapSet.Text = "Use Existing Map Set (Select a Map Set node in the tree)";
      this.radioExistingMapSet.UseVisualStyleBackColor = true;
      this.radioExistingMapSet.CheckedChanged += new System.EventHandler(this.radioExistingMapSet_CheckedChanged);
      // 
      // DefineMapSetControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.radioExistingMapSet);
      this.Controls.Add(this.radioNewMapSet);
      this.Controls.Add(this.buttonAddNode);
      this.Controls.Add(this.groupNewMapSet);
      this.Controls.Add(this.labelControl2);
      this.Controls.Add(this.mapSetTree);
      this.Name = "DefineMapSetControl";
      this.Size = new System.Drawing.Size(1004, 382);
      this.Load += new System.EventHandler(this.DefineMapSetControl_Load);
      ((System.ComponentModel.ISupportInitialize)(this.textBoxChromVersion.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.groupNewMapSet)).EndInit();
      this.groupNewMapSet.ResumeLayout(false);
      this.groupNewMapSet.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.textBoxMapSetDisplayName.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.textBoxParentNode.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.textDescription.Properties)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private DevExpress.XtraEditors.SimpleButton buttonAddNode;
    private DevExpress.XtraEditors.SimpleButton buttonVersion;
    private TorleNex.DevEx.TextBoxEx textBoxChromVersion;
    private DevExpress.XtraEditors.LabelControl labelControl10;
    private DevExpress.XtraEditors.GroupControl groupNewMapSet;
    private DevExpress.XtraEditors.LabelControl labelControl6;
    private DevExpress.XtraEditors.SimpleButton buttonUndo;
    private TorleNex.DevEx.TextBoxEx textBoxMapSetDisplayName;
    private DevExpress.XtraEditors.LabelControl labelControl5;
    private DevExpress.XtraEditors.SimpleButton buttonAdd;
    private DevExpress.XtraEditors.LabelControl labelControl7;
    private TorleNex.DevEx.TextBoxEx textBoxParentNode;
    private TorleNex.DevEx.MemoEditEx textDescription;
    private OrganismExControl organismExControl1;
    private DevExpress.XtraEditors.LabelControl labelControl2;
    private TorleNex.Tree.QuickSearchTreeEx mapSetTree;
    private System.Windows.Forms.RadioButton radioNewMapSet;
    private System.Windows.Forms.RadioButton radioExistingMapSet;
  }
}
