namespace Garvanor.Forms.BlastRun
{
  partial class HitListControl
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

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.gridHits = new TorleNex.Grid.QuickSearchGridEx();
      this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
      this.labelHeader = new DevExpress.XtraEditors.LabelControl();
      this.layoutMain.SuspendLayout();
      this.SuspendLayout();
      // 
      // gridHits
      // 
      this.gridHits.Dock = System.Windows.Forms.DockStyle.Fill;
      this.gridHits.EvenRowColor = System.Drawing.Color.Empty;
      this.gridHits.GridBackColor = System.Drawing.SystemColors.Control;
      this.gridHits.Location = new System.Drawing.Point(3, 22);
      this.gridHits.MaskedFieldNames = null;
      this.gridHits.MultiSelect = false;
      this.gridHits.Name = "gridHits";
      this.gridHits.OddRowColor = System.Drawing.Color.Empty;
      this.gridHits.SearchEnabled = false;
      this.gridHits.SearchText = "";
      this.gridHits.Size = new System.Drawing.Size(308, 211);
      this.gridHits.TabIndex = 0;
      this.gridHits.SelectionChanged += new System.EventHandler(this.gridHits_SelectionChanged);
      // 
      // layoutMain
      // 
      this.layoutMain.ColumnCount = 1;
      this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.layoutMain.Controls.Add(this.gridHits, 0, 1);
      this.layoutMain.Controls.Add(this.labelHeader, 0, 0);
      this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
      this.layoutMain.Location = new System.Drawing.Point(0, 0);
      this.layoutMain.Margin = new System.Windows.Forms.Padding(0);
      this.layoutMain.Name = "layoutMain";
      this.layoutMain.RowCount = 2;
      this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.layoutMain.Size = new System.Drawing.Size(314, 236);
      this.layoutMain.TabIndex = 1;
      // 
      // labelHeader
      // 
      this.labelHeader.Location = new System.Drawing.Point(3, 3);
      this.labelHeader.Name = "labelHeader";
      this.labelHeader.Size = new System.Drawing.Size(67, 13);
      this.labelHeader.TabIndex = 1;
      this.labelHeader.Text = "Available hits:";
      // 
      // HitListControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.layoutMain);
      this.Name = "HitListControl";
      this.Size = new System.Drawing.Size(314, 236);
      this.Load += new System.EventHandler(this.HitListControl_Load);
      this.layoutMain.ResumeLayout(false);
      this.layoutMain.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion

    private TorleNex.Grid.QuickSearchGridEx gridHits;
    private System.Windows.Forms.TableLayoutPanel layoutMain;
    private DevExpress.XtraEditors.LabelControl labelHeader;
  }
}
