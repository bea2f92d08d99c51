namespace Garvanor.Forms.BlastRun
{
	partial class HspPropertyGridControl : DevExpress.XtraEditors.XtraUserControl, IBlastView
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
			this.layoutGrid = new System.Windows.Forms.TableLayoutPanel();
			this.textBoxLogEValue = new DevExpress.XtraEditors.TextEdit();
			this.labelLogEValue = new DevExpress.XtraEditors.LabelControl();
			this.labelFrame = new DevExpress.XtraEditors.LabelControl();
			this.textBoxFrame = new DevExpress.XtraEditors.TextEdit();
			this.labelIdentity = new DevExpress.XtraEditors.LabelControl();
			this.textBoxIdentity = new DevExpress.XtraEditors.TextEdit();
			this.labelEValue = new DevExpress.XtraEditors.LabelControl();
			this.textBoxEValue = new DevExpress.XtraEditors.TextEdit();
			this.labelScore = new DevExpress.XtraEditors.LabelControl();
			this.textBoxScore = new DevExpress.XtraEditors.TextEdit();
			this.intervalGenome = new Garvanor.Forms.BlastRun.IntervalBoxControl();
			this.intervalAlSeq = new Garvanor.Forms.BlastRun.IntervalBoxControl();
			this.labelGeneName = new DevExpress.XtraEditors.LabelControl();
			this.textBoxGeneName = new DevExpress.XtraEditors.TextEdit();
			this.groupAdvanced = new DevExpress.XtraEditors.GroupControl();
			this.layoutAdvanced = new System.Windows.Forms.TableLayoutPanel();
			this.textBoxAnnotId = new DevExpress.XtraEditors.TextEdit();
			this.textBoxGenomeDnaId = new DevExpress.XtraEditors.TextEdit();
			this.labelHitId = new DevExpress.XtraEditors.LabelControl();
			this.textBoxHitId = new DevExpress.XtraEditors.TextEdit();
			this.labelHspId = new DevExpress.XtraEditors.LabelControl();
			this.textBoxHspId = new DevExpress.XtraEditors.TextEdit();
			this.labelGenomeDnaId = new DevExpress.XtraEditors.LabelControl();
			this.textBoxAlSeqId = new DevExpress.XtraEditors.TextEdit();
			this.labelAlSeqId = new DevExpress.XtraEditors.LabelControl();
			this.labelAnnotId = new DevExpress.XtraEditors.LabelControl();
			this.binderHsp = new Qualara.GUI.ObjectUiBinder();
			this.isInternalIdExtender = new Garvanor.Common.IsInternalIdExtender();
			this.layoutGrid.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.textBoxLogEValue.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxFrame.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxIdentity.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxEValue.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxScore.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxGeneName.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.groupAdvanced)).BeginInit();
			this.groupAdvanced.SuspendLayout();
			this.layoutAdvanced.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.textBoxAnnotId.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxGenomeDnaId.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxHitId.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxHspId.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxAlSeqId.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.isInternalIdExtender)).BeginInit();
			this.SuspendLayout();
			// 
			// layoutGrid
			// 
			this.layoutGrid.ColumnCount = 2;
			this.layoutGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutGrid.Controls.Add(this.textBoxLogEValue, 1, 2);
			this.layoutGrid.Controls.Add(this.labelLogEValue, 0, 2);
			this.layoutGrid.Controls.Add(this.intervalGenome, 0, 7);
			this.layoutGrid.Controls.Add(this.labelFrame, 0, 4);
			this.layoutGrid.Controls.Add(this.textBoxFrame, 1, 4);
			this.layoutGrid.Controls.Add(this.labelIdentity, 0, 3);
			this.layoutGrid.Controls.Add(this.textBoxIdentity, 1, 3);
			this.layoutGrid.Controls.Add(this.labelEValue, 0, 1);
			this.layoutGrid.Controls.Add(this.textBoxEValue, 1, 1);
			this.layoutGrid.Controls.Add(this.labelScore, 0, 0);
			this.layoutGrid.Controls.Add(this.textBoxScore, 1, 0);
			this.layoutGrid.Controls.Add(this.intervalAlSeq, 0, 6);
			this.layoutGrid.Controls.Add(this.labelGeneName, 0, 5);
			this.layoutGrid.Controls.Add(this.textBoxGeneName, 1, 5);
			this.layoutGrid.Controls.Add(this.groupAdvanced, 0, 8);
			this.binderHsp.SetDataPropertyName(this.layoutGrid, null);
			this.layoutGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.layoutGrid, false);
			this.layoutGrid.Location = new System.Drawing.Point(0, 0);
			this.layoutGrid.Name = "layoutGrid";
			this.layoutGrid.RowCount = 10;
			this.layoutGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutGrid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutGrid.Size = new System.Drawing.Size(242, 698);
			this.layoutGrid.TabIndex = 0;
			// 
			// textBoxLogEValue
			// 
			this.binderHsp.SetDataPropertyName(this.textBoxLogEValue, null);
			this.textBoxLogEValue.Dock = System.Windows.Forms.DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxLogEValue, false);
			this.textBoxLogEValue.Location = new System.Drawing.Point(51, 55);
			this.textBoxLogEValue.Name = "textBoxLogEValue";
			this.textBoxLogEValue.Properties.ReadOnly = true;
			this.textBoxLogEValue.Size = new System.Drawing.Size(188, 20);
			this.textBoxLogEValue.TabIndex = 14;
			// 
			// labelLogEValue
			// 
			this.labelLogEValue.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.binderHsp.SetDataPropertyName(this.labelLogEValue, null);
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelLogEValue, false);
			this.labelLogEValue.Location = new System.Drawing.Point(15, 58);
			this.labelLogEValue.Name = "labelLogEValue";
			this.labelLogEValue.Size = new System.Drawing.Size(30, 13);
			this.labelLogEValue.TabIndex = 13;
			this.labelLogEValue.Text = "Log E:";
			// 
			// labelFrame
			// 
			this.labelFrame.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.binderHsp.SetDataPropertyName(this.labelFrame, null);
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelFrame, false);
			this.labelFrame.Location = new System.Drawing.Point(11, 110);
			this.labelFrame.Name = "labelFrame";
			this.labelFrame.Size = new System.Drawing.Size(34, 13);
			this.labelFrame.TabIndex = 6;
			this.labelFrame.Text = "Frame:";
			// 
			// textBoxFrame
			// 
			this.binderHsp.SetDataPropertyName(this.textBoxFrame, null);
			this.textBoxFrame.Dock = System.Windows.Forms.DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxFrame, false);
			this.textBoxFrame.Location = new System.Drawing.Point(51, 107);
			this.textBoxFrame.Name = "textBoxFrame";
			this.textBoxFrame.Properties.ReadOnly = true;
			this.textBoxFrame.Size = new System.Drawing.Size(188, 20);
			this.textBoxFrame.TabIndex = 7;
			// 
			// labelIdentity
			// 
			this.labelIdentity.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.binderHsp.SetDataPropertyName(this.labelIdentity, null);
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelIdentity, false);
			this.labelIdentity.Location = new System.Drawing.Point(3, 84);
			this.labelIdentity.Name = "labelIdentity";
			this.labelIdentity.Size = new System.Drawing.Size(42, 13);
			this.labelIdentity.TabIndex = 4;
			this.labelIdentity.Text = "Identity:";
			// 
			// textBoxIdentity
			// 
			this.binderHsp.SetDataPropertyName(this.textBoxIdentity, null);
			this.textBoxIdentity.Dock = System.Windows.Forms.DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxIdentity, false);
			this.textBoxIdentity.Location = new System.Drawing.Point(51, 81);
			this.textBoxIdentity.Name = "textBoxIdentity";
			this.textBoxIdentity.Properties.ReadOnly = true;
			this.textBoxIdentity.Size = new System.Drawing.Size(188, 20);
			this.textBoxIdentity.TabIndex = 5;
			// 
			// labelEValue
			// 
			this.labelEValue.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.binderHsp.SetDataPropertyName(this.labelEValue, null);
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelEValue, false);
			this.labelEValue.Location = new System.Drawing.Point(5, 32);
			this.labelEValue.Name = "labelEValue";
			this.labelEValue.Size = new System.Drawing.Size(40, 13);
			this.labelEValue.TabIndex = 2;
			this.labelEValue.Text = "E-Value:";
			// 
			// textBoxEValue
			// 
			this.binderHsp.SetDataPropertyName(this.textBoxEValue, null);
			this.textBoxEValue.Dock = System.Windows.Forms.DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxEValue, false);
			this.textBoxEValue.Location = new System.Drawing.Point(51, 29);
			this.textBoxEValue.Name = "textBoxEValue";
			this.textBoxEValue.Properties.ReadOnly = true;
			this.textBoxEValue.Size = new System.Drawing.Size(188, 20);
			this.textBoxEValue.TabIndex = 3;
			// 
			// labelScore
			// 
			this.labelScore.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.binderHsp.SetDataPropertyName(this.labelScore, null);
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelScore, false);
			this.labelScore.Location = new System.Drawing.Point(14, 6);
			this.labelScore.Name = "labelScore";
			this.labelScore.Size = new System.Drawing.Size(31, 13);
			this.labelScore.TabIndex = 0;
			this.labelScore.Text = "Score:";
			// 
			// textBoxScore
			// 
			this.binderHsp.SetDataPropertyName(this.textBoxScore, null);
			this.textBoxScore.Dock = System.Windows.Forms.DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxScore, false);
			this.textBoxScore.Location = new System.Drawing.Point(51, 3);
			this.textBoxScore.Name = "textBoxScore";
			this.textBoxScore.Properties.ReadOnly = true;
			this.textBoxScore.Size = new System.Drawing.Size(188, 20);
			this.textBoxScore.TabIndex = 1;
			// 
			// intervalGenome
			// 
			this.intervalGenome.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.layoutGrid.SetColumnSpan(this.intervalGenome, 2);
			this.binderHsp.SetDataPropertyName(this.intervalGenome, null);
			this.isInternalIdExtender.SetIsInternalIdControl(this.intervalGenome, false);
			this.intervalGenome.Location = new System.Drawing.Point(3, 270);
			this.intervalGenome.Name = "intervalGenome";
			this.intervalGenome.Size = new System.Drawing.Size(236, 105);
			this.intervalGenome.TabIndex = 9;
			this.intervalGenome.Title = "Genome:";
			// 
			// intervalAlSeq
			// 
			this.intervalAlSeq.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.layoutGrid.SetColumnSpan(this.intervalAlSeq, 2);
			this.binderHsp.SetDataPropertyName(this.intervalAlSeq, null);
			this.intervalAlSeq.DistanceUnit = NorveRel.CommonModels.Maps.DistanceUnitTypes.BP_DU;
			this.isInternalIdExtender.SetIsInternalIdControl(this.intervalAlSeq, false);
			this.intervalAlSeq.Location = new System.Drawing.Point(3, 159);
			this.intervalAlSeq.Name = "intervalAlSeq";
			this.intervalAlSeq.Size = new System.Drawing.Size(236, 105);
			this.intervalAlSeq.TabIndex = 8;
			this.intervalAlSeq.Title = "Aligned Sequence:";
			// 
			// labelGeneName
			// 
			this.labelGeneName.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.binderHsp.SetDataPropertyName(this.labelGeneName, null);
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelGeneName, false);
			this.labelGeneName.Location = new System.Drawing.Point(16, 136);
			this.labelGeneName.Name = "labelGeneName";
			this.labelGeneName.Size = new System.Drawing.Size(29, 13);
			this.labelGeneName.TabIndex = 10;
			this.labelGeneName.Text = "Gene:";
			// 
			// textBoxGeneName
			// 
			this.binderHsp.SetDataPropertyName(this.textBoxGeneName, "Parent.GeneName");
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxGeneName, false);
			this.textBoxGeneName.Location = new System.Drawing.Point(51, 133);
			this.textBoxGeneName.Name = "textBoxGeneName";
			this.textBoxGeneName.Properties.ReadOnly = true;
			this.textBoxGeneName.Size = new System.Drawing.Size(188, 20);
			this.textBoxGeneName.TabIndex = 11;
			// 
			// groupAdvanced
			// 
			this.groupAdvanced.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right))));
			this.layoutGrid.SetColumnSpan(this.groupAdvanced, 2);
			this.groupAdvanced.Controls.Add(this.layoutAdvanced);
			this.binderHsp.SetDataPropertyName(this.groupAdvanced, null);
			this.isInternalIdExtender.SetIsInternalIdControl(this.groupAdvanced, true);
			this.groupAdvanced.Location = new System.Drawing.Point(3, 381);
			this.groupAdvanced.Name = "groupAdvanced";
			this.groupAdvanced.Size = new System.Drawing.Size(236, 154);
			this.groupAdvanced.TabIndex = 12;
			this.groupAdvanced.Text = "Advanced Properties:";
			// 
			// layoutAdvanced
			// 
			this.layoutAdvanced.ColumnCount = 2;
			this.layoutAdvanced.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutAdvanced.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutAdvanced.Controls.Add(this.textBoxAnnotId, 1, 4);
			this.layoutAdvanced.Controls.Add(this.textBoxGenomeDnaId, 1, 3);
			this.layoutAdvanced.Controls.Add(this.labelHitId, 0, 1);
			this.layoutAdvanced.Controls.Add(this.textBoxHitId, 1, 1);
			this.layoutAdvanced.Controls.Add(this.labelHspId, 0, 0);
			this.layoutAdvanced.Controls.Add(this.textBoxHspId, 1, 0);
			this.layoutAdvanced.Controls.Add(this.labelGenomeDnaId, 0, 3);
			this.layoutAdvanced.Controls.Add(this.textBoxAlSeqId, 1, 2);
			this.layoutAdvanced.Controls.Add(this.labelAlSeqId, 0, 2);
			this.layoutAdvanced.Controls.Add(this.labelAnnotId, 0, 4);
			this.binderHsp.SetDataPropertyName(this.layoutAdvanced, null);
			this.layoutAdvanced.Dock = System.Windows.Forms.DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.layoutAdvanced, false);
			this.layoutAdvanced.Location = new System.Drawing.Point(2, 21);
			this.layoutAdvanced.Name = "layoutAdvanced";
			this.layoutAdvanced.RowCount = 6;
			this.layoutAdvanced.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutAdvanced.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutAdvanced.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutAdvanced.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutAdvanced.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutAdvanced.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutAdvanced.Size = new System.Drawing.Size(232, 131);
			this.layoutAdvanced.TabIndex = 0;
			// 
			// textBoxAnnotId
			// 
			this.binderHsp.SetDataPropertyName(this.textBoxAnnotId, "Parent.AnnotId");
			this.textBoxAnnotId.Dock = System.Windows.Forms.DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxAnnotId, false);
			this.textBoxAnnotId.Location = new System.Drawing.Point(56, 107);
			this.textBoxAnnotId.Name = "textBoxAnnotId";
			this.textBoxAnnotId.Properties.ReadOnly = true;
			this.textBoxAnnotId.Size = new System.Drawing.Size(173, 20);
			this.textBoxAnnotId.TabIndex = 11;
			// 
			// textBoxGenomeDnaId
			// 
			this.binderHsp.SetDataPropertyName(this.textBoxGenomeDnaId, "Parent.GenomeDnaId");
			this.textBoxGenomeDnaId.Dock = System.Windows.Forms.DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxGenomeDnaId, false);
			this.textBoxGenomeDnaId.Location = new System.Drawing.Point(56, 81);
			this.textBoxGenomeDnaId.Name = "textBoxGenomeDnaId";
			this.textBoxGenomeDnaId.Properties.ReadOnly = true;
			this.textBoxGenomeDnaId.Size = new System.Drawing.Size(173, 20);
			this.textBoxGenomeDnaId.TabIndex = 9;
			// 
			// labelHitId
			// 
			this.labelHitId.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.binderHsp.SetDataPropertyName(this.labelHitId, null);
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelHitId, false);
			this.labelHitId.Location = new System.Drawing.Point(19, 32);
			this.labelHitId.Name = "labelHitId";
			this.labelHitId.Size = new System.Drawing.Size(31, 13);
			this.labelHitId.TabIndex = 4;
			this.labelHitId.Text = "Hit ID:";
			// 
			// textBoxHitId
			// 
			this.binderHsp.SetDataPropertyName(this.textBoxHitId, "Parent.Hit.Id");
			this.textBoxHitId.Dock = System.Windows.Forms.DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxHitId, false);
			this.textBoxHitId.Location = new System.Drawing.Point(56, 29);
			this.textBoxHitId.Name = "textBoxHitId";
			this.textBoxHitId.Properties.ReadOnly = true;
			this.textBoxHitId.Size = new System.Drawing.Size(173, 20);
			this.textBoxHitId.TabIndex = 5;
			// 
			// labelHspId
			// 
			this.labelHspId.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.binderHsp.SetDataPropertyName(this.labelHspId, null);
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelHspId, false);
			this.labelHspId.Location = new System.Drawing.Point(13, 6);
			this.labelHspId.Name = "labelHspId";
			this.labelHspId.Size = new System.Drawing.Size(37, 13);
			this.labelHspId.TabIndex = 2;
			this.labelHspId.Text = "HSP ID:";
			// 
			// textBoxHspId
			// 
			this.binderHsp.SetDataPropertyName(this.textBoxHspId, "Id");
			this.textBoxHspId.Dock = System.Windows.Forms.DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxHspId, false);
			this.textBoxHspId.Location = new System.Drawing.Point(56, 3);
			this.textBoxHspId.Name = "textBoxHspId";
			this.textBoxHspId.Properties.ReadOnly = true;
			this.textBoxHspId.Size = new System.Drawing.Size(173, 20);
			this.textBoxHspId.TabIndex = 3;
			// 
			// labelGenomeDnaId
			// 
			this.labelGenomeDnaId.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.binderHsp.SetDataPropertyName(this.labelGenomeDnaId, null);
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelGenomeDnaId, false);
			this.labelGenomeDnaId.Location = new System.Drawing.Point(11, 84);
			this.labelGenomeDnaId.Name = "labelGenomeDnaId";
			this.labelGenomeDnaId.Size = new System.Drawing.Size(39, 13);
			this.labelGenomeDnaId.TabIndex = 8;
			this.labelGenomeDnaId.Text = "DNA ID:";
			// 
			// textBoxAlSeqId
			// 
			this.binderHsp.SetDataPropertyName(this.textBoxAlSeqId, "Parent.Seq.Id");
			this.textBoxAlSeqId.Dock = System.Windows.Forms.DockStyle.Fill;
			this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxAlSeqId, false);
			this.textBoxAlSeqId.Location = new System.Drawing.Point(56, 55);
			this.textBoxAlSeqId.Name = "textBoxAlSeqId";
			this.textBoxAlSeqId.Properties.ReadOnly = true;
			this.textBoxAlSeqId.Size = new System.Drawing.Size(173, 20);
			this.textBoxAlSeqId.TabIndex = 7;
			// 
			// labelAlSeqId
			// 
			this.labelAlSeqId.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.binderHsp.SetDataPropertyName(this.labelAlSeqId, null);
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelAlSeqId, false);
			this.labelAlSeqId.Location = new System.Drawing.Point(14, 58);
			this.labelAlSeqId.Name = "labelAlSeqId";
			this.labelAlSeqId.Size = new System.Drawing.Size(36, 13);
			this.labelAlSeqId.TabIndex = 6;
			this.labelAlSeqId.Text = "Seq ID:";
			// 
			// labelAnnotId
			// 
			this.labelAnnotId.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.binderHsp.SetDataPropertyName(this.labelAnnotId, null);
			this.isInternalIdExtender.SetIsInternalIdControl(this.labelAnnotId, false);
			this.labelAnnotId.Location = new System.Drawing.Point(3, 110);
			this.labelAnnotId.Name = "labelAnnotId";
			this.labelAnnotId.Size = new System.Drawing.Size(47, 13);
			this.labelAnnotId.TabIndex = 10;
			this.labelAnnotId.Text = "Annot ID:";
			// 
			// binderHsp
			// 
			this.binderHsp.PropertyUpdateTrigger = Qualara.GUI.ObjectUiBindController.PropertyUpdateTriggerType.UiValueChanging;
			// 
			// HspPropertyGridControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.layoutGrid);
			this.binderHsp.SetDataPropertyName(this, null);
			this.isInternalIdExtender.ContainerControl = this;
			this.isInternalIdExtender.SetIsInternalIdControl(this, false);
			this.Name = "HspPropertyGridControl";
			this.Size = new System.Drawing.Size(242, 698);
			this.layoutGrid.ResumeLayout(false);
			this.layoutGrid.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.textBoxLogEValue.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxFrame.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxIdentity.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxEValue.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxScore.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxGeneName.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.groupAdvanced)).EndInit();
			this.groupAdvanced.ResumeLayout(false);
			this.layoutAdvanced.ResumeLayout(false);
			this.layoutAdvanced.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.textBoxAnnotId.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxGenomeDnaId.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxHitId.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxHspId.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxAlSeqId.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.isInternalIdExtender)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel layoutGrid;
		private DevExpress.XtraEditors.LabelControl labelFrame;
		private DevExpress.XtraEditors.TextEdit textBoxFrame;
		private DevExpress.XtraEditors.LabelControl labelIdentity;
		private DevExpress.XtraEditors.TextEdit textBoxIdentity;
		private DevExpress.XtraEditors.LabelControl labelEValue;
		private DevExpress.XtraEditors.TextEdit textBoxEValue;
		private DevExpress.XtraEditors.LabelControl labelScore;
		private DevExpress.XtraEditors.TextEdit textBoxScore;
		private IntervalBoxControl intervalAlSeq;
		private IntervalBoxControl intervalGenome;
		private DevExpress.XtraEditors.LabelControl labelGeneName;
		private DevExpress.XtraEditors.TextEdit textBoxGeneName;
		private DevExpress.XtraEditors.GroupControl groupAdvanced;
		private System.Windows.Forms.TableLayoutPanel layoutAdvanced;
		private DevExpress.XtraEditors.TextEdit textBoxGenomeDnaId;
		private DevExpress.XtraEditors.LabelControl labelHitId;
		private DevExpress.XtraEditors.TextEdit textBoxHitId;
		private DevExpress.XtraEditors.LabelControl labelHspId;
		private DevExpress.XtraEditors.TextEdit textBoxHspId;
		private DevExpress.XtraEditors.LabelControl labelGenomeDnaId;
		private DevExpress.XtraEditors.TextEdit textBoxAlSeqId;
		private DevExpress.XtraEditors.LabelControl labelAlSeqId;
		private Qualara.GUI.ObjectUiBinder binderHsp;
		private DevExpress.XtraEditors.TextEdit textBoxAnnotId;
		private DevExpress.XtraEditors.LabelControl labelAnnotId;
		private DevExpress.XtraEditors.TextEdit textBoxLogEValue;
		private DevExpress.XtraEditors.LabelControl labelLogEValue;
		private Garvanor.Common.IsInternalIdExtender isInternalIdExtender;
	}

	
}
