namespace Garvanor.Forms.ShowHideTracks
{
  partial class ShowHideTracksForm
  {
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.TextBox textBoxName;
    private System.Windows.Forms.Label labelMapOrMapSet;
    private System.Windows.Forms.Label label2;
    private DevExpress.XtraEditors.SimpleButton buttonOK;
    private DevExpress.XtraEditors.SimpleButton buttonCancel;
    private TorleNex.Tree.QuickSearchTreeEx trackSearchTree;
    private System.Windows.Forms.TableLayoutPanel layoutMain;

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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ShowHideTracksForm));
      this.textBoxName = new System.Windows.Forms.TextBox();
      this.labelMapOrMapSet = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.buttonOK = new DevExpress.XtraEditors.SimpleButton();
      this.buttonCancel = new DevExpress.XtraEditors.SimpleButton();
      this.trackSearchTree = new TorleNex.Tree.QuickSearchTreeEx();
      this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
      this.layoutMain.SuspendLayout();
      this.SuspendLayout();
      // 
      // textBoxName
      // 
      this.layoutMain.SetColumnSpan(this.textBoxName, 4);
      this.textBoxName.Dock = System.Windows.Forms.DockStyle.Fill;
      this.textBoxName.Location = new System.Drawing.Point(59, 3);
      this.textBoxName.Name = "textBoxName";
      this.textBoxName.ReadOnly = true;
      this.textBoxName.Size = new System.Drawing.Size(402, 21);
      this.textBoxName.TabIndex = 0;
      // 
      // labelMapOrMapSet
      // 
      this.labelMapOrMapSet.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.labelMapOrMapSet.AutoSize = true;
      this.labelMapOrMapSet.Location = new System.Drawing.Point(3, 7);
      this.labelMapOrMapSet.Name = "labelMapOrMapSet";
      this.labelMapOrMapSet.Size = new System.Drawing.Size(50, 13);
      this.labelMapOrMapSet.TabIndex = 1;
      this.labelMapOrMapSet.Text = "Map Set:";
      // 
      // label2
      // 
      this.label2.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(11, 27);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(42, 13);
      this.label2.TabIndex = 3;
      this.label2.Text = "Tracks:";
      // 
      // buttonOK
      // 
      this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.buttonOK.Location = new System.Drawing.Point(149, 270);
      this.buttonOK.Name = "buttonOK";
      this.buttonOK.Size = new System.Drawing.Size(75, 23);
      this.buttonOK.TabIndex = 0;
      this.buttonOK.Text = "OK";
      this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
      // 
      // buttonCancel
      // 
      this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Location = new System.Drawing.Point(230, 270);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(75, 23);
      this.buttonCancel.TabIndex = 5;
      this.buttonCancel.Text = "Cancel";
      // 
      // trackSearchTree
      // 
      this.trackSearchTree.CellStyleHandler = null;
      this.trackSearchTree.CellWidgetHandler = null;
      this.layoutMain.SetColumnSpan(this.trackSearchTree, 5);
      this.trackSearchTree.Dock = System.Windows.Forms.DockStyle.Fill;
      this.trackSearchTree.EnableSelectedNodeClickedEvents = false;
      this.trackSearchTree.Location = new System.Drawing.Point(3, 44);
      this.trackSearchTree.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.trackSearchTree.MaskedFieldNames = null;
      this.trackSearchTree.MaskedNodeKeys = null;
      this.trackSearchTree.Name = "trackSearchTree";
      this.trackSearchTree.SearchText = "";
      this.trackSearchTree.ShowColumnHeaders = false;
      this.trackSearchTree.Size = new System.Drawing.Size(458, 219);
      this.trackSearchTree.SpinnerVisible = true;
      this.trackSearchTree.TabIndex = 8;
      this.trackSearchTree.UseAdvancedColumnAutoFit = false;
      // 
      // layoutMain
      // 
      this.layoutMain.ColumnCount = 5;
      this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 36.84211F));
      this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 63.15789F));
      this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
      this.layoutMain.Controls.Add(this.labelMapOrMapSet, 0, 0);
      this.layoutMain.Controls.Add(this.buttonCancel, 3, 3);
      this.layoutMain.Controls.Add(this.trackSearchTree, 0, 2);
      this.layoutMain.Controls.Add(this.buttonOK, 2, 3);
      this.layoutMain.Controls.Add(this.textBoxName, 1, 0);
      this.layoutMain.Controls.Add(this.label2, 0, 1);
      this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
      this.layoutMain.Location = new System.Drawing.Point(0, 0);
      this.layoutMain.Name = "layoutMain";
      this.layoutMain.RowCount = 4;
      this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.layoutMain.Size = new System.Drawing.Size(464, 296);
      this.layoutMain.TabIndex = 9;
      // 
      // ShowHideTracksForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(464, 296);
      this.Controls.Add(this.layoutMain);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "ShowHideTracksForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Define default tracks…";
      this.Load += new System.EventHandler(this.ShowHideTracksForm_Load);
      this.layoutMain.ResumeLayout(false);
      this.layoutMain.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion
  }
}
