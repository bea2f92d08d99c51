using Garvanor.Controls.Blast;

namespace Garvanor.Forms.BlastRun
{
	partial class BlastResultsFormEx
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose (bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose ();
			}
			base.Dispose (disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent ()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof (BlastResultsFormEx));
			this.splitterAlignment = new DevExpress.XtraEditors.SplitContainerControl ();
			this.splitterHitSelector = new DevExpress.XtraEditors.SplitContainerControl ();
			this.groupBoxSeqs = new DevExpress.XtraEditors.GroupControl ();
			this.seqListControl = new BlastSeqListControl ();
			this.groupBoxHsps = new DevExpress.XtraEditors.GroupControl ();
			this.hitListControl = new BlastHspListControl ();
			this.layoutBottom = new System.Windows.Forms.TableLayoutPanel ();
			this.buttonShowMapClose = new DevExpress.XtraEditors.SimpleButton ();
			this.buttonShowMap = new DevExpress.XtraEditors.SimpleButton ();
			this.buttonClose = new DevExpress.XtraEditors.SimpleButton ();
			this.splitterHspProps = new DevExpress.XtraEditors.SplitContainerControl ();
			this.splitterAlignmentText = new DevExpress.XtraEditors.SplitContainerControl ();
			this.tabControlAlignment = new DevExpress.XtraTab.XtraTabControl ();
			this.tabPageMaps = new DevExpress.XtraTab.XtraTabPage ();
			this.blastMapSetControl = new BlastMapSetControl ();
			this.tabPageAlignment = new DevExpress.XtraTab.XtraTabPage ();
			this.blastHitPanel = new BlastHitPanel ();
			this.tabPageAlignedSeq = new DevExpress.XtraTab.XtraTabPage ();
			this.alignedSeqPropertiesControl = new AlignedSeqPropertiesControlEx ();
			this.tabPageBlastText = new DevExpress.XtraTab.XtraTabPage ();
			this.blastFileTextControl = new BlastFileTextControl ();
			this.hspAlignmentControl = new HspAlignmentControl ();
			this.scrollHspProperties = new DevExpress.XtraEditors.XtraScrollableControl ();
			this.hspPropertyGrid = new HspPropertyGridControl ();
			this.buttonCopy = new DevExpress.XtraEditors.SimpleButton ();
			this.buttonExportResults = new DevExpress.XtraEditors.SimpleButton ();
			this.restoreSessionControl = new Qualara.GUI.RestoreSessionControl ();
			this.buttonSave = new DevExpress.XtraEditors.SimpleButton ();
			this.buttonSavedResults = new DevExpress.XtraEditors.SimpleButton ();
			this.helpProvider1 = new System.Windows.Forms.HelpProvider ();
			this.labelError = new DevExpress.XtraEditors.HyperlinkLabelControl ();
			((System.ComponentModel.ISupportInitialize) (this.splitterAlignment)).BeginInit ();
			this.splitterAlignment.SuspendLayout ();
			((System.ComponentModel.ISupportInitialize) (this.splitterHitSelector)).BeginInit ();
			this.splitterHitSelector.SuspendLayout ();
			((System.ComponentModel.ISupportInitialize) (this.groupBoxSeqs)).BeginInit ();
			this.groupBoxSeqs.SuspendLayout ();
			((System.ComponentModel.ISupportInitialize) (this.groupBoxHsps)).BeginInit ();
			this.groupBoxHsps.SuspendLayout ();
			this.layoutBottom.SuspendLayout ();
			((System.ComponentModel.ISupportInitialize) (this.splitterHspProps)).BeginInit ();
			this.splitterHspProps.SuspendLayout ();
			((System.ComponentModel.ISupportInitialize) (this.splitterAlignmentText)).BeginInit ();
			this.splitterAlignmentText.SuspendLayout ();
			((System.ComponentModel.ISupportInitialize) (this.tabControlAlignment)).BeginInit ();
			this.tabControlAlignment.SuspendLayout ();
			this.tabPageMaps.SuspendLayout ();
			this.tabPageAlignment.SuspendLayout ();
			this.tabPageAlignedSeq.SuspendLayout ();
			this.tabPageBlastText.SuspendLayout ();
			this.scrollHspProperties.SuspendLayout ();
			this.SuspendLayout ();
			// 
			// splitterAlignment
			// 
			this.splitterAlignment.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitterAlignment.Horizontal = false;
			this.splitterAlignment.Location = new System.Drawing.Point (0, 0);
			this.splitterAlignment.Name = "splitterAlignment";
			this.splitterAlignment.Panel1.Controls.Add (this.splitterHitSelector);
			this.splitterAlignment.Panel1.Text = "Panel1";
			this.splitterAlignment.Panel2.Controls.Add (this.layoutBottom);
			this.splitterAlignment.Panel2.Text = "Panel2";
			this.splitterAlignment.Size = new System.Drawing.Size (1008, 662);
			this.splitterAlignment.SplitterPosition = 202;
			this.splitterAlignment.TabIndex = 0;
			this.splitterAlignment.Text = "splitContainerControl1";
			// 
			// splitterHitSelector
			// 
			this.splitterHitSelector.CollapsePanel = DevExpress.XtraEditors.SplitCollapsePanel.Panel1;
			this.splitterHitSelector.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitterHitSelector.Location = new System.Drawing.Point (0, 0);
			this.splitterHitSelector.Margin = new System.Windows.Forms.Padding (0);
			this.splitterHitSelector.Name = "splitterHitSelector";
			this.splitterHitSelector.Panel1.Controls.Add (this.groupBoxSeqs);
			this.splitterHitSelector.Panel1.Text = "Panel1";
			this.splitterHitSelector.Panel2.Controls.Add (this.groupBoxHsps);
			this.splitterHitSelector.Panel2.Text = "Panel2";
			this.splitterHitSelector.Size = new System.Drawing.Size (1008, 202);
			this.splitterHitSelector.SplitterPosition = 305;
			this.splitterHitSelector.TabIndex = 0;
			this.splitterHitSelector.Text = "splitContainerControl1";
			// 
			// groupBoxSeqs
			// 
			this.groupBoxSeqs.Controls.Add (this.seqListControl);
			this.groupBoxSeqs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxSeqs.Location = new System.Drawing.Point (0, 0);
			this.groupBoxSeqs.Name = "groupBoxSeqs";
			this.groupBoxSeqs.Size = new System.Drawing.Size (305, 202);
			this.groupBoxSeqs.TabIndex = 1;
			this.groupBoxSeqs.Text = "Aligned Sequences";
			// 
			// seqListControl
			// 
			this.seqListControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.seqListControl.Location = new System.Drawing.Point (2, 21);
			this.seqListControl.Name = "seqListControl";
			this.seqListControl.Size = new System.Drawing.Size (301, 179);
			this.seqListControl.TabIndex = 0;
			// 
			// groupBoxHsps
			// 
			this.groupBoxHsps.Controls.Add (this.hitListControl);
			this.groupBoxHsps.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxHsps.Location = new System.Drawing.Point (0, 0);
			this.groupBoxHsps.Name = "groupBoxHsps";
			this.groupBoxHsps.Size = new System.Drawing.Size (698, 202);
			this.groupBoxHsps.TabIndex = 1;
			this.groupBoxHsps.Text = "HSPs";
			// 
			// hitListControl
			// 
			this.hitListControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.hitListControl.Location = new System.Drawing.Point (2, 21);
			this.hitListControl.Name = "hitListControl";
			this.hitListControl.Size = new System.Drawing.Size (694, 179);
			this.hitListControl.TabIndex = 0;
			// 
			// layoutBottom
			// 
			this.layoutBottom.ColumnCount = 11;
			this.layoutBottom.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutBottom.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
			this.layoutBottom.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
			this.layoutBottom.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Absolute, 8F));
			this.layoutBottom.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
			this.layoutBottom.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
			this.layoutBottom.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Absolute, 8F));
			this.layoutBottom.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
			this.layoutBottom.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
			this.layoutBottom.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Absolute, 8F));
			this.layoutBottom.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
			this.layoutBottom.Controls.Add (this.buttonShowMapClose, 8, 3);
			this.layoutBottom.Controls.Add (this.buttonShowMap, 7, 3);
			this.layoutBottom.Controls.Add (this.buttonClose, 10, 3);
			this.layoutBottom.Controls.Add (this.splitterHspProps, 0, 0);
			this.layoutBottom.Controls.Add (this.buttonCopy, 5, 3);
			this.layoutBottom.Controls.Add (this.buttonExportResults, 4, 3);
			this.layoutBottom.Controls.Add (this.restoreSessionControl, 0, 3);
			this.layoutBottom.Controls.Add (this.buttonSave, 2, 3);
			this.layoutBottom.Controls.Add (this.buttonSavedResults, 1, 3);
			this.layoutBottom.Controls.Add (this.labelError, 0, 2);
			this.layoutBottom.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutBottom.Location = new System.Drawing.Point (0, 0);
			this.layoutBottom.Name = "layoutBottom";
			this.layoutBottom.RowCount = 4;
			this.layoutBottom.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutBottom.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Absolute, 5F));
			this.layoutBottom.RowStyles.Add (new System.Windows.Forms.RowStyle ());
			this.layoutBottom.RowStyles.Add (new System.Windows.Forms.RowStyle ());
			this.layoutBottom.Size = new System.Drawing.Size (1008, 455);
			this.layoutBottom.TabIndex = 1;
			// 
			// buttonShowMapClose
			// 
			this.buttonShowMapClose.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonShowMapClose.Location = new System.Drawing.Point (811, 429);
			this.buttonShowMapClose.Name = "buttonShowMapClose";
			this.buttonShowMapClose.Size = new System.Drawing.Size (132, 23);
			this.buttonShowMapClose.TabIndex = 3;
			this.buttonShowMapClose.Text = "Display Map and &Close";
			this.buttonShowMapClose.Click += new System.EventHandler (this.buttonShowMapClose_Click);
			// 
			// buttonShowMap
			// 
			this.buttonShowMap.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonShowMap.Location = new System.Drawing.Point (726, 429);
			this.buttonShowMap.Name = "buttonShowMap";
			this.buttonShowMap.Size = new System.Drawing.Size (79, 23);
			this.buttonShowMap.TabIndex = 3;
			this.buttonShowMap.Text = "&Display Map";
			this.buttonShowMap.Click += new System.EventHandler (this.buttonShowMap_Click);
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.Location = new System.Drawing.Point (957, 429);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size (48, 23);
			this.buttonClose.TabIndex = 4;
			this.buttonClose.Text = "Close";
			this.buttonClose.Click += new System.EventHandler (this.buttonClose_Click);
			// 
			// splitterHspProps
			// 
			this.splitterHspProps.CollapsePanel = DevExpress.XtraEditors.SplitCollapsePanel.Panel2;
			this.layoutBottom.SetColumnSpan (this.splitterHspProps, 11);
			this.splitterHspProps.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitterHspProps.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.Panel2;
			this.splitterHspProps.Location = new System.Drawing.Point (3, 3);
			this.splitterHspProps.Name = "splitterHspProps";
			this.splitterHspProps.Panel1.Controls.Add (this.splitterAlignmentText);
			this.splitterHspProps.Panel1.Text = "Panel1";
			this.splitterHspProps.Panel2.Controls.Add (this.scrollHspProperties);
			this.splitterHspProps.Panel2.Text = "Panel2";
			this.splitterHspProps.Size = new System.Drawing.Size (1002, 396);
			this.splitterHspProps.SplitterPosition = 173;
			this.splitterHspProps.TabIndex = 5;
			this.splitterHspProps.Text = "splitContainerControl1";
			// 
			// splitterAlignmentText
			// 
			this.splitterAlignmentText.CollapsePanel = DevExpress.XtraEditors.SplitCollapsePanel.Panel2;
			this.splitterAlignmentText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitterAlignmentText.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.Panel2;
			this.splitterAlignmentText.Horizontal = false;
			this.splitterAlignmentText.Location = new System.Drawing.Point (0, 0);
			this.splitterAlignmentText.Name = "splitterAlignmentText";
			this.splitterAlignmentText.Panel1.Controls.Add (this.tabControlAlignment);
			this.splitterAlignmentText.Panel1.Text = "Panel1";
			this.splitterAlignmentText.Panel2.Controls.Add (this.hspAlignmentControl);
			this.splitterAlignmentText.Panel2.Text = "Panel2";
			this.splitterAlignmentText.Size = new System.Drawing.Size (824, 396);
			this.splitterAlignmentText.SplitterPosition = 65;
			this.splitterAlignmentText.TabIndex = 1;
			this.splitterAlignmentText.Text = "splitContainerControl1";
			// 
			// tabControlAlignment
			// 
			this.tabControlAlignment.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControlAlignment.Location = new System.Drawing.Point (0, 0);
			this.tabControlAlignment.Name = "tabControlAlignment";
			this.tabControlAlignment.SelectedTabPage = this.tabPageMaps;
			this.tabControlAlignment.Size = new System.Drawing.Size (824, 326);
			this.tabControlAlignment.TabIndex = 0;
			this.tabControlAlignment.TabPages.AddRange (new DevExpress.XtraTab.XtraTabPage[] {
			this.tabPageMaps,
			this.tabPageAlignment,
			this.tabPageAlignedSeq,
			this.tabPageBlastText});
			this.tabControlAlignment.SelectedPageChanged += new DevExpress.XtraTab.TabPageChangedEventHandler (this.tabControlAlignment_SelectedPageChanged);
			// 
			// tabPageMaps
			// 
			this.tabPageMaps.Controls.Add (this.blastMapSetControl);
			this.tabPageMaps.Name = "tabPageMaps";
			this.tabPageMaps.Size = new System.Drawing.Size (818, 298);
			this.tabPageMaps.Text = "Maps";
			// 
			// blastMapSetControl
			// 
			this.blastMapSetControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.blastMapSetControl.Location = new System.Drawing.Point (0, 0);
			this.blastMapSetControl.Name = "blastMapSetControl";
			this.blastMapSetControl.Size = new System.Drawing.Size (818, 298);
			this.blastMapSetControl.TabIndex = 0;
			// 
			// tabPageAlignment
			// 
			this.tabPageAlignment.Controls.Add (this.blastHitPanel);
			this.tabPageAlignment.Name = "tabPageAlignment";
			this.tabPageAlignment.Size = new System.Drawing.Size (818, 317);
			this.tabPageAlignment.Text = "Alignment";
			// 
			// blastHitPanel
			// 
			this.blastHitPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.blastHitPanel.Location = new System.Drawing.Point (0, 0);
			this.blastHitPanel.Name = "blastHitPanel";
			this.blastHitPanel.Size = new System.Drawing.Size (818, 317);
			this.blastHitPanel.TabIndex = 0;
			// 
			// tabPageAlignedSeq
			// 
			this.tabPageAlignedSeq.Controls.Add (this.alignedSeqPropertiesControl);
			this.tabPageAlignedSeq.Name = "tabPageAlignedSeq";
			this.tabPageAlignedSeq.Size = new System.Drawing.Size (818, 317);
			this.tabPageAlignedSeq.Text = "Aligned Seq";
			// 
			// alignedSeqPropertiesControl
			// 
			this.alignedSeqPropertiesControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.alignedSeqPropertiesControl.Location = new System.Drawing.Point (0, 0);
			this.alignedSeqPropertiesControl.Name = "alignedSeqPropertiesControl";
			this.alignedSeqPropertiesControl.Size = new System.Drawing.Size (818, 317);
			this.alignedSeqPropertiesControl.TabIndex = 0;
			// 
			// tabPageBlastText
			// 
			this.tabPageBlastText.Controls.Add (this.blastFileTextControl);
			this.tabPageBlastText.Name = "tabPageBlastText";
			this.tabPageBlastText.Size = new System.Drawing.Size (818, 317);
			this.tabPageBlastText.Text = "BLAST File";
			// 
			// blastFileTextControl
			// 
			this.blastFileTextControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.blastFileTextControl.Location = new System.Drawing.Point (0, 0);
			this.blastFileTextControl.Name = "blastFileTextControl";
			this.blastFileTextControl.Size = new System.Drawing.Size (818, 317);
			this.blastFileTextControl.TabIndex = 0;
			// 
			// hspAlignmentControl
			// 
			this.hspAlignmentControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.hspAlignmentControl.Location = new System.Drawing.Point (0, 0);
			this.hspAlignmentControl.Name = "hspAlignmentControl";
			this.hspAlignmentControl.Padding = new System.Windows.Forms.Padding (0, 0, 4, 0);
			this.hspAlignmentControl.Size = new System.Drawing.Size (824, 65);
			this.hspAlignmentControl.TabIndex = 0;
			// 
			// scrollHspProperties
			// 
			this.scrollHspProperties.Controls.Add (this.hspPropertyGrid);
			this.scrollHspProperties.Dock = System.Windows.Forms.DockStyle.Fill;
			this.scrollHspProperties.Location = new System.Drawing.Point (0, 0);
			this.scrollHspProperties.Name = "scrollHspProperties";
			this.scrollHspProperties.Size = new System.Drawing.Size (173, 396);
			this.scrollHspProperties.TabIndex = 0;
			// 
			// hspPropertyGrid
			// 
			this.hspPropertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.hspPropertyGrid.Location = new System.Drawing.Point (0, 23);
			this.hspPropertyGrid.Name = "hspPropertyGrid";
			this.hspPropertyGrid.Size = new System.Drawing.Size (156, 540);
			this.hspPropertyGrid.TabIndex = 0;
			// 
			// buttonCopy
			// 
			this.buttonCopy.Location = new System.Drawing.Point (573, 429);
			this.buttonCopy.Name = "buttonCopy";
			this.buttonCopy.Size = new System.Drawing.Size (139, 23);
			this.buttonCopy.TabIndex = 9;
			this.buttonCopy.Text = "Copy Results to Clipboard";
			this.buttonCopy.Click += new System.EventHandler (this.buttonCopy_Click);
			// 
			// buttonExportResults
			// 
			this.buttonExportResults.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.buttonExportResults.Enabled = false;
			this.buttonExportResults.Location = new System.Drawing.Point (475, 429);
			this.buttonExportResults.Name = "buttonExportResults";
			this.buttonExportResults.Size = new System.Drawing.Size (92, 23);
			this.buttonExportResults.TabIndex = 8;
			this.buttonExportResults.Text = "Export Results";
			this.buttonExportResults.Click += new System.EventHandler (this.buttonExportResults_Click);
			// 
			// restoreSessionControl
			// 
			this.restoreSessionControl.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.restoreSessionControl.BackColor = System.Drawing.Color.Transparent;
			this.restoreSessionControl.IsHidden = true;
			this.restoreSessionControl.Location = new System.Drawing.Point (93, 435);
			this.restoreSessionControl.Name = "restoreSessionControl";
			this.restoreSessionControl.SaveFromRoot = true;
			this.restoreSessionControl.Size = new System.Drawing.Size (10, 10);
			this.restoreSessionControl.TabIndex = 8;
			// 
			// buttonSave
			// 
			this.buttonSave.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.buttonSave.Location = new System.Drawing.Point (369, 429);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size (92, 23);
			this.buttonSave.TabIndex = 7;
			this.buttonSave.Text = "Save Results";
			this.buttonSave.Click += new System.EventHandler (this.buttonSave_Click);
			// 
			// buttonSavedResults
			// 
			this.buttonSavedResults.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.buttonSavedResults.Location = new System.Drawing.Point (199, 429);
			this.buttonSavedResults.Name = "buttonSavedResults";
			this.buttonSavedResults.Size = new System.Drawing.Size (164, 23);
			this.buttonSavedResults.TabIndex = 6;
			this.buttonSavedResults.Text = "Show Saved BLAST Results...";
			this.buttonSavedResults.Click += new System.EventHandler (this.buttonSavedResults_Click);
			// 
			// helpProvider1
			// 
			this.helpProvider1.HelpNamespace = global::Garvanor.Properties.Settings.Default.HelpUrl + "/BLASTResultsWindow.html";
			// 
			// labelError
			// 
			this.labelError.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelError.Appearance.ForeColor = System.Drawing.Color.Red;
			this.labelError.Appearance.LinkColor = System.Drawing.Color.Red;
			this.labelError.Appearance.PressedColor = System.Drawing.Color.Red;
			this.labelError.Appearance.VisitedColor = System.Drawing.Color.Red;
			this.layoutBottom.SetColumnSpan (this.labelError, 11);
			this.labelError.Cursor = System.Windows.Forms.Cursors.Hand;
			this.labelError.Location = new System.Drawing.Point (3, 410);
			this.labelError.Name = "labelError";
			this.labelError.Size = new System.Drawing.Size (24, 13);
			this.labelError.TabIndex = 10;
			this.labelError.Text = "Error";
			this.labelError.Visible = false;
			// 
			// BlastResultsFormEx
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF (6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size (1008, 662);
			this.Controls.Add (this.splitterAlignment);
			this.HelpButton = true;
			this.Icon = ((System.Drawing.Icon) (resources.GetObject ("$this.Icon")));
			this.Name = "BlastResultsFormEx";
			this.helpProvider1.SetShowHelp (this, true);
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "BLAST Results";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler (this.BlastResultsFormEx_FormClosing);
			((System.ComponentModel.ISupportInitialize) (this.splitterAlignment)).EndInit ();
			this.splitterAlignment.ResumeLayout (false);
			((System.ComponentModel.ISupportInitialize) (this.splitterHitSelector)).EndInit ();
			this.splitterHitSelector.ResumeLayout (false);
			((System.ComponentModel.ISupportInitialize) (this.groupBoxSeqs)).EndInit ();
			this.groupBoxSeqs.ResumeLayout (false);
			((System.ComponentModel.ISupportInitialize) (this.groupBoxHsps)).EndInit ();
			this.groupBoxHsps.ResumeLayout (false);
			this.layoutBottom.ResumeLayout (false);
			this.layoutBottom.PerformLayout ();
			((System.ComponentModel.ISupportInitialize) (this.splitterHspProps)).EndInit ();
			this.splitterHspProps.ResumeLayout (false);
			((System.ComponentModel.ISupportInitialize) (this.splitterAlignmentText)).EndInit ();
			this.splitterAlignmentText.ResumeLayout (false);
			((System.ComponentModel.ISupportInitialize) (this.tabControlAlignment)).EndInit ();
			this.tabControlAlignment.ResumeLayout (false);
			this.tabPageMaps.ResumeLayout (false);
			this.tabPageAlignment.ResumeLayout (false);
			this.tabPageAlignedSeq.ResumeLayout (false);
			this.tabPageBlastText.ResumeLayout (false);
			this.scrollHspProperties.ResumeLayout (false);
			this.ResumeLayout (false);

		}

		#endregion

		private DevExpress.XtraEditors.SplitContainerControl splitterAlignment;
		private DevExpress.XtraEditors.SplitContainerControl splitterHitSelector;
		private DevExpress.XtraEditors.GroupControl groupBoxSeqs;
		private DevExpress.XtraEditors.GroupControl groupBoxHsps;
		private DevExpress.XtraTab.XtraTabControl tabControlAlignment;
		private DevExpress.XtraTab.XtraTabPage tabPageAlignment;
		private DevExpress.XtraTab.XtraTabPage tabPageMaps;
		private BlastHspListControl hitListControl;
		private BlastSeqListControl seqListControl;
		private BlastHitPanel blastHitPanel;
		private BlastMapSetControl blastMapSetControl;
		private System.Windows.Forms.TableLayoutPanel layoutBottom;
		private DevExpress.XtraEditors.SimpleButton buttonShowMapClose;
		private DevExpress.XtraEditors.SimpleButton buttonShowMap;
		private DevExpress.XtraEditors.SimpleButton buttonClose;
		private DevExpress.XtraEditors.SplitContainerControl splitterHspProps;
		private DevExpress.XtraEditors.XtraScrollableControl scrollHspProperties;
		private HspPropertyGridControl hspPropertyGrid;
		private DevExpress.XtraEditors.SplitContainerControl splitterAlignmentText;
		private HspAlignmentControl hspAlignmentControl;
		private DevExpress.XtraTab.XtraTabPage tabPageBlastText;
		private BlastFileTextControl blastFileTextControl;
		private DevExpress.XtraTab.XtraTabPage tabPageAlignedSeq;
		private AlignedSeqPropertiesControlEx alignedSeqPropertiesControl;
		private DevExpress.XtraEditors.SimpleButton buttonCopy;
		private System.Windows.Forms.HelpProvider helpProvider1;
		private DevExpress.XtraEditors.SimpleButton buttonExportResults;
		private Qualara.GUI.RestoreSessionControl restoreSessionControl;
		private DevExpress.XtraEditors.SimpleButton buttonSave;
		private DevExpress.XtraEditors.SimpleButton buttonSavedResults;
		private DevExpress.XtraEditors.HyperlinkLabelControl labelError;
	}
}
