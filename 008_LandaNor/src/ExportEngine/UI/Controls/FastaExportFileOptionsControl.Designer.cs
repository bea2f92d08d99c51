namespace LandaNor.ExportEngine.UI.Controls
{
  partial class FastaExportFileOptionsControl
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
      if ( disposing && ( components != null ) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.tableLayoutMain = new System.Windows.Forms.TableLayoutPanel();
      this.groupControlHeader = new DevExpress.XtraEditors.GroupControl();
      this.tableLayoutHeader = new System.Windows.Forms.TableLayoutPanel();
      this.labelSuffix = new DevExpress.XtraEditors.LabelControl();
      this.textSuffix = new DevExpress.XtraEditors.TextEdit();
      this.labelPrefix = new DevExpress.XtraEditors.LabelControl();
      this.textPrefix = new DevExpress.XtraEditors.TextEdit();
      this.labelColumns = new DevExpress.XtraEditors.LabelControl();
      this.labelSeparator = new DevExpress.XtraEditors.LabelControl();
      this.textSeparator = new DevExpress.XtraEditors.TextEdit();
      this.labelAvailableFields = new DevExpress.XtraEditors.LabelControl();
      this.panelSelectedColumns = new System.Windows.Forms.Panel();
      this.panelUnselectedColumns = new System.Windows.Forms.Panel();
      this.restoreSessionControl = new Qualara.GUI.RestoreSessionControl();
      this.groupControlSequence = new DevExpress.XtraEditors.GroupControl();
      this.tableLayoutSequence = new System.Windows.Forms.TableLayoutPanel();
      this.labelSequence = new DevExpress.XtraEditors.LabelControl();
      this.lookUpSequenceColumn = new TorleNex.DevEx.LookUpEx();
      this.checkEditSplitLines = new DevExpress.XtraEditors.CheckEdit();
      this.labelSplitLines = new DevExpress.XtraEditors.LabelControl();
      this.spinEditLineLength = new DevExpress.XtraEditors.SpinEdit();
      this.labelChars = new System.Windows.Forms.Label();
      this.tableLayoutMain.SuspendLayout();
      ( (System.ComponentModel.ISupportInitialize)( this.groupControlHeader ) ).BeginInit();
      this.groupControlHeader.SuspendLayout();
      this.tableLayoutHeader.SuspendLayout();
      ( (System.ComponentModel.ISupportInitialize)( this.textSuffix.Properties ) ).BeginInit();
      ( (System.ComponentModel.ISupportInitialize)( this.textPrefix.Properties ) ).BeginInit();
      ( (System.ComponentModel.ISupportInitialize)( this.textSeparator.Properties ) ).BeginInit();
      ( (System.ComponentModel.ISupportInitialize)( this.groupControlSequence ) ).BeginInit();
      this.groupControlSequence.SuspendLayout();
      this.tableLayoutSequence.SuspendLayout();
      ( (System.ComponentModel.ISupportInitialize)( this.lookUpSequenceColumn.Properties ) ).BeginInit();
      ( (System.ComponentModel.ISupportInitialize)( this.checkEditSplitLines.Properties ) ).BeginInit();
      ( (System.ComponentModel.ISupportInitialize)( this.spinEditLineLength.Properties ) ).BeginInit();
      this.SuspendLayout();
      // 
      // tableLayoutMain
      // 
      this.tableLayoutMain.ColumnCount = 1;
      this.tableLayoutMain.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
      this.tableLayoutMain.Controls.Add( this.groupControlHeader, 0, 0 );
      this.tableLayoutMain.Controls.Add( this.groupControlSequence, 0, 1 );
      this.tableLayoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutMain.Location = new System.Drawing.Point( 0, 0 );
      this.tableLayoutMain.Name = "tableLayoutMain";
      this.tableLayoutMain.RowCount = 2;
      this.tableLayoutMain.RowStyles.Add( new System.Windows.Forms.RowStyle() );
      this.tableLayoutMain.RowStyles.Add( new System.Windows.Forms.RowStyle() );
      this.tableLayoutMain.Size = new System.Drawing.Size( 822, 217 );
      this.tableLayoutMain.TabIndex = 0;
      // 
      // groupControlHeader
      // 
      this.groupControlHeader.AutoSize = true;
      this.groupControlHeader.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.groupControlHeader.Controls.Add( this.tableLayoutHeader );
      this.groupControlHeader.Controls.Add( this.restoreSessionControl );
      this.groupControlHeader.Dock = System.Windows.Forms.DockStyle.Fill;
      this.groupControlHeader.Location = new System.Drawing.Point( 3, 3 );
      this.groupControlHeader.Name = "groupControlHeader";
      this.groupControlHeader.Size = new System.Drawing.Size( 816, 132 );
      this.groupControlHeader.TabIndex = 8;
      this.groupControlHeader.Text = "Header";
      // 
      // tableLayoutHeader
      // 
      this.tableLayoutHeader.AutoSize = true;
      this.tableLayoutHeader.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.tableLayoutHeader.ColumnCount = 4;
      this.tableLayoutHeader.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
      this.tableLayoutHeader.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
      this.tableLayoutHeader.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
      this.tableLayoutHeader.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
      this.tableLayoutHeader.Controls.Add( this.labelSuffix, 0, 3 );
      this.tableLayoutHeader.Controls.Add( this.textSuffix, 1, 3 );
      this.tableLayoutHeader.Controls.Add( this.labelPrefix, 0, 0 );
      this.tableLayoutHeader.Controls.Add( this.textPrefix, 1, 0 );
      this.tableLayoutHeader.Controls.Add( this.labelColumns, 0, 1 );
      this.tableLayoutHeader.Controls.Add( this.labelSeparator, 2, 1 );
      this.tableLayoutHeader.Controls.Add( this.textSeparator, 3, 1 );
      this.tableLayoutHeader.Controls.Add( this.labelAvailableFields, 0, 2 );
      this.tableLayoutHeader.Controls.Add( this.panelSelectedColumns, 1, 1 );
      this.tableLayoutHeader.Controls.Add( this.panelUnselectedColumns, 1, 2 );
      this.tableLayoutHeader.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutHeader.Location = new System.Drawing.Point( 2, 20 );
      this.tableLayoutHeader.Name = "tableLayoutHeader";
      this.tableLayoutHeader.RowCount = 4;
      this.tableLayoutHeader.RowStyles.Add( new System.Windows.Forms.RowStyle() );
      this.tableLayoutHeader.RowStyles.Add( new System.Windows.Forms.RowStyle() );
      this.tableLayoutHeader.RowStyles.Add( new System.Windows.Forms.RowStyle() );
      this.tableLayoutHeader.RowStyles.Add( new System.Windows.Forms.RowStyle() );
      this.tableLayoutHeader.Size = new System.Drawing.Size( 812, 110 );
      this.tableLayoutHeader.TabIndex = 0;
      // 
      // labelSuffix
      // 
      this.labelSuffix.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
      this.labelSuffix.Location = new System.Drawing.Point( 14, 87 );
      this.labelSuffix.Name = "labelSuffix";
      this.labelSuffix.Size = new System.Drawing.Size( 32, 13 );
      this.labelSuffix.TabIndex = 3;
      this.labelSuffix.Text = "Suffix:";
      // 
      // textSuffix
      // 
      this.tableLayoutHeader.SetColumnSpan( this.textSuffix, 3 );
      this.textSuffix.Dock = System.Windows.Forms.DockStyle.Fill;
      this.textSuffix.Location = new System.Drawing.Point( 52, 87 );
      this.textSuffix.Name = "textSuffix";
      this.textSuffix.Size = new System.Drawing.Size( 757, 20 );
      this.textSuffix.TabIndex = 4;
      this.textSuffix.TextChanged += new System.EventHandler( this.textSuffix_TextChanged );
      // 
      // labelPrefix
      // 
      this.labelPrefix.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.labelPrefix.Location = new System.Drawing.Point( 14, 6 );
      this.labelPrefix.Name = "labelPrefix";
      this.labelPrefix.Size = new System.Drawing.Size( 32, 13 );
      this.labelPrefix.TabIndex = 0;
      this.labelPrefix.Text = "Prefix:";
      // 
      // textPrefix
      // 
      this.tableLayoutHeader.SetColumnSpan( this.textPrefix, 3 );
      this.textPrefix.Dock = System.Windows.Forms.DockStyle.Fill;
      this.textPrefix.Location = new System.Drawing.Point( 52, 3 );
      this.textPrefix.Name = "textPrefix";
      this.textPrefix.Size = new System.Drawing.Size( 757, 20 );
      this.textPrefix.TabIndex = 1;
      this.textPrefix.TextChanged += new System.EventHandler( this.textPrefix_TextChanged );
      // 
      // labelColumns
      // 
      this.labelColumns.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.labelColumns.Location = new System.Drawing.Point( 4, 32 );
      this.labelColumns.Name = "labelColumns";
      this.labelColumns.Size = new System.Drawing.Size( 42, 13 );
      this.labelColumns.TabIndex = 1;
      this.labelColumns.Text = "Name: >";
      // 
      // labelSeparator
      // 
      this.labelSeparator.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.labelSeparator.Location = new System.Drawing.Point( 596, 32 );
      this.labelSeparator.Name = "labelSeparator";
      this.labelSeparator.Size = new System.Drawing.Size( 52, 13 );
      this.labelSeparator.TabIndex = 2;
      this.labelSeparator.Text = "Separator:";
      // 
      // textSeparator
      // 
      this.textSeparator.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right ) ) );
      this.textSeparator.Location = new System.Drawing.Point( 654, 29 );
      this.textSeparator.Name = "textSeparator";
      this.textSeparator.Size = new System.Drawing.Size( 155, 20 );
      this.textSeparator.TabIndex = 3;
      this.textSeparator.TextChanged += new System.EventHandler( this.textSeparator_TextChanged );
      // 
      // labelAvailableFields
      // 
      this.labelAvailableFields.Location = new System.Drawing.Point( 3, 55 );
      this.labelAvailableFields.Name = "labelAvailableFields";
      this.labelAvailableFields.Size = new System.Drawing.Size( 43, 26 );
      this.labelAvailableFields.TabIndex = 5;
      this.labelAvailableFields.Text = "Available\r\nFields:";
      // 
      // panelSelectedColumns
      // 
      this.panelSelectedColumns.AutoSize = true;
      this.panelSelectedColumns.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.panelSelectedColumns.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.panelSelectedColumns.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panelSelectedColumns.Location = new System.Drawing.Point( 52, 29 );
      this.panelSelectedColumns.Name = "panelSelectedColumns";
      this.panelSelectedColumns.Size = new System.Drawing.Size( 538, 20 );
      this.panelSelectedColumns.TabIndex = 6;
      // 
      // panelUnselectedColumns
      // 
      this.panelUnselectedColumns.AutoSize = true;
      this.panelUnselectedColumns.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.panelUnselectedColumns.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tableLayoutHeader.SetColumnSpan( this.panelUnselectedColumns, 3 );
      this.panelUnselectedColumns.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panelUnselectedColumns.Location = new System.Drawing.Point( 52, 55 );
      this.panelUnselectedColumns.Name = "panelUnselectedColumns";
      this.panelUnselectedColumns.Size = new System.Drawing.Size( 757, 26 );
      this.panelUnselectedColumns.TabIndex = 7;
      // 
      // restoreSessionControl
      // 
      this.restoreSessionControl.IsHidden = true;
      this.restoreSessionControl.Location = new System.Drawing.Point( 761, 7 );
      this.restoreSessionControl.Name = "restoreSessionControl";
      this.restoreSessionControl.SaveFromRoot = true;
      this.restoreSessionControl.Size = new System.Drawing.Size( 163, 35 );
      this.restoreSessionControl.TabIndex = 1;
      // 
      // groupControlSequence
      // 
      this.groupControlSequence.Controls.Add( this.tableLayoutSequence );
      this.groupControlSequence.Dock = System.Windows.Forms.DockStyle.Fill;
      this.groupControlSequence.Location = new System.Drawing.Point( 3, 141 );
      this.groupControlSequence.Name = "groupControlSequence";
      this.groupControlSequence.Size = new System.Drawing.Size( 816, 90 );
      this.groupControlSequence.TabIndex = 9;
      this.groupControlSequence.Text = "Sequence";
      // 
      // tableLayoutSequence
      // 
      this.tableLayoutSequence.ColumnCount = 5;
      this.tableLayoutSequence.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
      this.tableLayoutSequence.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
      this.tableLayoutSequence.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
      this.tableLayoutSequence.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
      this.tableLayoutSequence.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
      this.tableLayoutSequence.Controls.Add( this.labelSequence, 0, 0 );
      this.tableLayoutSequence.Controls.Add( this.lookUpSequenceColumn, 1, 0 );
      this.tableLayoutSequence.Controls.Add( this.checkEditSplitLines, 1, 1 );
      this.tableLayoutSequence.Controls.Add( this.labelSplitLines, 2, 1 );
      this.tableLayoutSequence.Controls.Add( this.spinEditLineLength, 3, 1 );
      this.tableLayoutSequence.Controls.Add( this.labelChars, 4, 1 );
      this.tableLayoutSequence.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutSequence.Location = new System.Drawing.Point( 2, 20 );
      this.tableLayoutSequence.Name = "tableLayoutSequence";
      this.tableLayoutSequence.RowCount = 2;
      this.tableLayoutSequence.RowStyles.Add( new System.Windows.Forms.RowStyle() );
      this.tableLayoutSequence.RowStyles.Add( new System.Windows.Forms.RowStyle() );
      this.tableLayoutSequence.Size = new System.Drawing.Size( 812, 68 );
      this.tableLayoutSequence.TabIndex = 0;
      // 
      // labelSequence
      // 
      this.labelSequence.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.labelSequence.Location = new System.Drawing.Point( 3, 6 );
      this.labelSequence.Name = "labelSequence";
      this.labelSequence.Size = new System.Drawing.Size( 51, 13 );
      this.labelSequence.TabIndex = 4;
      this.labelSequence.Text = "Sequence:";
      // 
      // lookUpSequenceColumn
      // 
      this.tableLayoutSequence.SetColumnSpan( this.lookUpSequenceColumn, 4 );
      this.lookUpSequenceColumn.DataSource = null;
      this.lookUpSequenceColumn.DisplayMember = "";
      this.lookUpSequenceColumn.Dock = System.Windows.Forms.DockStyle.Fill;
      this.lookUpSequenceColumn.Location = new System.Drawing.Point( 60, 3 );
      this.lookUpSequenceColumn.Name = "lookUpSequenceColumn";
      this.lookUpSequenceColumn.Properties.Buttons.AddRange( new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton( DevExpress.XtraEditors.Controls.ButtonPredefines.Combo )} );
      this.lookUpSequenceColumn.Properties.HideSelection = false;
      this.lookUpSequenceColumn.Properties.NullText = "";
      this.lookUpSequenceColumn.SelectedIndex = -1;
      this.lookUpSequenceColumn.Size = new System.Drawing.Size( 749, 20 );
      this.lookUpSequenceColumn.TabIndex = 5;
      this.lookUpSequenceColumn.ValueMember = "";
      this.lookUpSequenceColumn.EditValueChanged += new System.EventHandler( this.lookUpSequenceColumn_EditValueChanged );
      // 
      // checkEditSplitLines
      // 
      this.checkEditSplitLines.EditValue = true;
      this.checkEditSplitLines.Location = new System.Drawing.Point( 60, 29 );
      this.checkEditSplitLines.Name = "checkEditSplitLines";
      this.checkEditSplitLines.Properties.Caption = "";
      this.checkEditSplitLines.Size = new System.Drawing.Size( 19, 19 );
      this.checkEditSplitLines.TabIndex = 6;
      this.checkEditSplitLines.CheckedChanged += new System.EventHandler( this.checkEditSplitLines_CheckedChanged );
      // 
      // labelSplitLines
      // 
      this.labelSplitLines.Location = new System.Drawing.Point( 85, 29 );
      this.labelSplitLines.Name = "labelSplitLines";
      this.labelSplitLines.Size = new System.Drawing.Size( 64, 13 );
      this.labelSplitLines.TabIndex = 5;
      this.labelSplitLines.Text = "Split Lines at:";
      // 
      // spinEditLineLength
      // 
      this.spinEditLineLength.EditValue = new decimal( new int[] {
            10,
            0,
            0,
            0} );
      this.spinEditLineLength.Location = new System.Drawing.Point( 155, 29 );
      this.spinEditLineLength.Name = "spinEditLineLength";
      this.spinEditLineLength.Properties.Buttons.AddRange( new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton( DevExpress.XtraEditors.Controls.ButtonPredefines.Combo )} );
      this.spinEditLineLength.Properties.Increment = new decimal( new int[] {
            10,
            0,
            0,
            0} );
      this.spinEditLineLength.Properties.Mask.EditMask = "N0";
      this.spinEditLineLength.Properties.Mask.UseMaskAsDisplayFormat = true;
      this.spinEditLineLength.Properties.MaxValue = new decimal( new int[] {
            999999,
            0,
            0,
            0} );
      this.spinEditLineLength.Properties.MinValue = new decimal( new int[] {
            10,
            0,
            0,
            0} );
      this.spinEditLineLength.Size = new System.Drawing.Size( 80, 20 );
      this.spinEditLineLength.TabIndex = 7;
      this.spinEditLineLength.EditValueChanged += new System.EventHandler( this.spinEditLineLength_EditValueChanged );
      // 
      // labelChars
      // 
      this.labelChars.AutoSize = true;
      this.labelChars.Location = new System.Drawing.Point( 241, 29 );
      this.labelChars.Margin = new System.Windows.Forms.Padding( 3 );
      this.labelChars.Name = "labelChars";
      this.labelChars.Size = new System.Drawing.Size( 60, 13 );
      this.labelChars.TabIndex = 8;
      this.labelChars.Text = "Characters";
      this.labelChars.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // FastaExportFileOptionsControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add( this.tableLayoutMain );
      this.Name = "FastaExportFileOptionsControl";
      this.Size = new System.Drawing.Size( 822, 217 );
      this.Load += new System.EventHandler( this.FastaExportFileOptionsControl_Load );
      this.tableLayoutMain.ResumeLayout( false );
      this.tableLayoutMain.PerformLayout();
      ( (System.ComponentModel.ISupportInitialize)( this.groupControlHeader ) ).EndInit();
      this.groupControlHeader.ResumeLayout( false );
      this.groupControlHeader.PerformLayout();
      this.tableLayoutHeader.ResumeLayout( false );
      this.tableLayoutHeader.PerformLayout();
      ( (System.ComponentModel.ISupportInitialize)( this.textSuffix.Properties ) ).EndInit();
      ( (System.ComponentModel.ISupportInitialize)( this.textPrefix.Properties ) ).EndInit();
      ( (System.ComponentModel.ISupportInitialize)( this.textSeparator.Properties ) ).EndInit();
      ( (System.ComponentModel.ISupportInitialize)( this.groupControlSequence ) ).EndInit();
      this.groupControlSequence.ResumeLayout( false );
      this.tableLayoutSequence.ResumeLayout( false );
      this.tableLayoutSequence.PerformLayout();
      ( (System.ComponentModel.ISupportInitialize)( this.lookUpSequenceColumn.Properties ) ).EndInit();
      ( (System.ComponentModel.ISupportInitialize)( this.checkEditSplitLines.Properties ) ).EndInit();
      ( (System.ComponentModel.ISupportInitialize)( this.spinEditLineLength.Properties ) ).EndInit();
      this.ResumeLayout( false );

    }

    #endregion

    private System.Windows.Forms.TableLayoutPanel tableLayoutMain;
    private DevExpress.XtraEditors.LabelControl labelPrefix;
    private DevExpress.XtraEditors.LabelControl labelSplitLines;
    private DevExpress.XtraEditors.LabelControl labelColumns;
    private DevExpress.XtraEditors.LabelControl labelSeparator;
    private DevExpress.XtraEditors.LabelControl labelSuffix;
    private DevExpress.XtraEditors.LabelControl labelSequence;
    private DevExpress.XtraEditors.TextEdit textPrefix;
    private DevExpress.XtraEditors.TextEdit textSuffix;
    private DevExpress.XtraEditors.TextEdit textSeparator;
    private DevExpress.XtraEditors.CheckEdit checkEditSplitLines;
    private DevExpress.XtraEditors.SpinEdit spinEditLineLength;
    private TorleNex.DevEx.LookUpEx lookUpSequenceColumn;
    private DevExpress.XtraEditors.GroupControl groupControlHeader;
    private System.Windows.Forms.TableLayoutPanel tableLayoutHeader;
    private DevExpress.XtraEditors.GroupControl groupControlSequence;
    private System.Windows.Forms.TableLayoutPanel tableLayoutSequence;
    private System.Windows.Forms.Label labelChars;
    private DevExpress.XtraEditors.LabelControl labelAvailableFields;
    private System.Windows.Forms.Panel panelSelectedColumns;
    private System.Windows.Forms.Panel panelUnselectedColumns;
    private Qualara.GUI.RestoreSessionControl restoreSessionControl;
  }
}
