namespace Garvanor.Forms
{
    partial class ExportSnpAssaysForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportSnpAssaysForm));
            this.tableLayoutInput = new System.Windows.Forms.TableLayoutPanel();
            this.labelShoulder = new DevExpress.XtraEditors.LabelControl();
            this.textBoxPos = new TorleNex.DevEx.TextBoxEx();
            this.radioNucleotideCode = new TorleNex.DevEx.RadioGroupEx();
            this.labelSnipPosition = new DevExpress.XtraEditors.LabelControl();
            this.labelNucleotideCode = new DevExpress.XtraEditors.LabelControl();
            this.labelInstructions = new DevExpress.XtraEditors.LabelControl();
            this.labelGenotypesToInclude = new DevExpress.XtraEditors.LabelControl();
            this.radioGroupGenotypesToInclude = new TorleNex.DevEx.RadioGroupEx();
            this.labelUpperCaseExons = new DevExpress.XtraEditors.LabelControl();
            this.radioGroupUppercaseExons = new TorleNex.DevEx.RadioGroupEx();
            this.spinEditShoulderSize = new TorleNex.DevEx.SpinEditEx();
            this.checkBoxShowErrors = new TorleNex.DevEx.CheckBoxEx();
            this.labelDenoteAllDeletion = new DevExpress.XtraEditors.LabelControl();
            this.labelDenoteMixDeletion = new DevExpress.XtraEditors.LabelControl();
            this.checkBoxShowInsDel = new TorleNex.DevEx.CheckBoxEx();
            this.checkBoxShowRef = new TorleNex.DevEx.CheckBoxEx();
            this.textBoxMixDelSymbol = new TorleNex.DevEx.TextBoxEx();
            this.textBoxAllDelSymbol = new TorleNex.DevEx.TextBoxEx();
            this.buttonUpdate = new DevExpress.XtraEditors.SimpleButton();
            this.panelSpinner = new DevExpress.XtraEditors.PanelControl();
            this.spinner = new Qualara.GUI.TransparentSpinnerControl();
            this.richTextBoxSeq = new System.Windows.Forms.RichTextBox();
            this.buttonCopy = new DevExpress.XtraEditors.SimpleButton();
            this.buttonCancel = new DevExpress.XtraEditors.SimpleButton();
            this.restoreSessionControl = new Qualara.GUI.RestoreSessionControl();
            this.hyperlinkLabelControlErrors = new DevExpress.XtraEditors.HyperlinkLabelControl();
            this.tableLayoutInput.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxPos.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioNucleotideCode.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupGenotypesToInclude.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupUppercaseExons.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinEditShoulderSize.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxShowErrors.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxShowInsDel.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxShowRef.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMixDelSymbol.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxAllDelSymbol.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelSpinner)).BeginInit();
            this.panelSpinner.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutInput
            // 
            this.tableLayoutInput.AutoSize = true;
            this.tableLayoutInput.ColumnCount = 6;
            this.tableLayoutInput.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutInput.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutInput.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutInput.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutInput.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutInput.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutInput.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutInput.Controls.Add(this.labelShoulder, 2, 0);
            this.tableLayoutInput.Controls.Add(this.textBoxPos, 1, 0);
            this.tableLayoutInput.Controls.Add(this.radioNucleotideCode, 1, 1);
            this.tableLayoutInput.Controls.Add(this.labelSnipPosition, 0, 0);
            this.tableLayoutInput.Controls.Add(this.labelNucleotideCode, 0, 1);
            this.tableLayoutInput.Controls.Add(this.labelInstructions, 0, 4);
            this.tableLayoutInput.Controls.Add(this.labelGenotypesToInclude, 2, 1);
            this.tableLayoutInput.Controls.Add(this.radioGroupGenotypesToInclude, 4, 1);
            this.tableLayoutInput.Controls.Add(this.labelUpperCaseExons, 0, 2);
            this.tableLayoutInput.Controls.Add(this.radioGroupUppercaseExons, 1, 2);
            this.tableLayoutInput.Controls.Add(this.spinEditShoulderSize, 4, 0);
            this.tableLayoutInput.Controls.Add(this.checkBoxShowErrors, 0, 3);
            this.tableLayoutInput.Controls.Add(this.labelDenoteAllDeletion, 3, 3);
            this.tableLayoutInput.Controls.Add(this.labelDenoteMixDeletion, 2, 2);
            this.tableLayoutInput.Controls.Add(this.checkBoxShowInsDel, 2, 3);
            this.tableLayoutInput.Controls.Add(this.checkBoxShowRef, 1, 3);
            this.tableLayoutInput.Controls.Add(this.textBoxMixDelSymbol, 4, 2);
            this.tableLayoutInput.Controls.Add(this.textBoxAllDelSymbol, 4, 3);
            this.tableLayoutInput.Controls.Add(this.buttonUpdate, 5, 1);
            this.tableLayoutInput.Controls.Add(this.panelSpinner, 0, 5);
            this.tableLayoutInput.Controls.Add(this.buttonCopy, 4, 6);
            this.tableLayoutInput.Controls.Add(this.buttonCancel, 5, 6);
            this.tableLayoutInput.Controls.Add(this.hyperlinkLabelControlErrors, 0, 6);
            this.tableLayoutInput.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutInput.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutInput.Name = "tableLayoutInput";
            this.tableLayoutInput.Padding = new System.Windows.Forms.Padding(3);
            this.tableLayoutInput.RowCount = 7;
            this.tableLayoutInput.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutInput.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutInput.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutInput.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutInput.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutInput.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutInput.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutInput.Size = new System.Drawing.Size(748, 352);
            this.tableLayoutInput.TabIndex = 9;
            // 
            // labelShoulder
            // 
            this.labelShoulder.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.tableLayoutInput.SetColumnSpan(this.labelShoulder, 2);
            this.labelShoulder.Location = new System.Drawing.Point(305, 9);
            this.labelShoulder.Name = "labelShoulder";
            this.labelShoulder.Size = new System.Drawing.Size(228, 13);
            this.labelShoulder.TabIndex = 11;
            this.labelShoulder.Text = "# of extra nucleotides on each side of the SNP:";
            // 
            // textBoxPos
            // 
            this.textBoxPos.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxPos.Location = new System.Drawing.Point(114, 6);
            this.textBoxPos.Name = "textBoxPos";
            this.textBoxPos.Properties.ReadOnly = true;
            this.textBoxPos.Size = new System.Drawing.Size(143, 20);
            this.textBoxPos.TabIndex = 1;
            // 
            // radioNucleotideCode
            // 
            this.radioNucleotideCode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radioNucleotideCode.EditValue = "Standard";
            this.radioNucleotideCode.Location = new System.Drawing.Point(114, 32);
            this.radioNucleotideCode.Name = "radioNucleotideCode";
            this.radioNucleotideCode.Properties.Columns = 2;
            this.radioNucleotideCode.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem("Standard", "Standard"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem("Iupac", "IUPAC")});
            this.radioNucleotideCode.Size = new System.Drawing.Size(143, 24);
            this.radioNucleotideCode.TabIndex = 3;
            this.radioNucleotideCode.ToolTip = "Use the standard or IUPAC notation when generating the assay.";
            this.radioNucleotideCode.SelectedIndexChanged += new System.EventHandler(this.radioGroup_SelectedIndexChanged);
            // 
            // labelSnipPosition
            // 
            this.labelSnipPosition.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelSnipPosition.Location = new System.Drawing.Point(6, 9);
            this.labelSnipPosition.Name = "labelSnipPosition";
            this.labelSnipPosition.Size = new System.Drawing.Size(63, 13);
            this.labelSnipPosition.TabIndex = 9;
            this.labelSnipPosition.Text = "SNP position:";
            // 
            // labelNucleotideCode
            // 
            this.labelNucleotideCode.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelNucleotideCode.Location = new System.Drawing.Point(6, 37);
            this.labelNucleotideCode.Name = "labelNucleotideCode";
            this.labelNucleotideCode.Size = new System.Drawing.Size(82, 13);
            this.labelNucleotideCode.TabIndex = 14;
            this.labelNucleotideCode.Text = "Nucleotide Code:";
            // 
            // labelInstructions
            // 
            this.labelInstructions.Appearance.ForeColor = System.Drawing.Color.Gray;
            this.labelInstructions.Appearance.Options.UseForeColor = true;
            this.labelInstructions.Appearance.Options.UseTextOptions = true;
            this.labelInstructions.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelInstructions.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.tableLayoutInput.SetColumnSpan(this.labelInstructions, 6);
            this.labelInstructions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelInstructions.Location = new System.Drawing.Point(6, 118);
            this.labelInstructions.Name = "labelInstructions";
            this.labelInstructions.Size = new System.Drawing.Size(736, 52);
            this.labelInstructions.TabIndex = 19;
            this.labelInstructions.Text = resources.GetString("labelInstructions.Text");
            // 
            // labelGenotypesToInclude
            // 
            this.labelGenotypesToInclude.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.tableLayoutInput.SetColumnSpan(this.labelGenotypesToInclude, 2);
            this.labelGenotypesToInclude.Location = new System.Drawing.Point(273, 37);
            this.labelGenotypesToInclude.Name = "labelGenotypesToInclude";
            this.labelGenotypesToInclude.Size = new System.Drawing.Size(260, 13);
            this.labelGenotypesToInclude.TabIndex = 23;
            this.labelGenotypesToInclude.Text = "Include SNPs for selected genotypes or all genotypes:";
            // 
            // radioGroupGenotypesToInclude
            // 
            this.radioGroupGenotypesToInclude.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radioGroupGenotypesToInclude.EditValue = "true";
            this.radioGroupGenotypesToInclude.Location = new System.Drawing.Point(539, 32);
            this.radioGroupGenotypesToInclude.Name = "radioGroupGenotypesToInclude";
            this.radioGroupGenotypesToInclude.Properties.Columns = 2;
            this.radioGroupGenotypesToInclude.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem("true", "Selected"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem("false", "All")});
            this.radioGroupGenotypesToInclude.Size = new System.Drawing.Size(139, 24);
            this.radioGroupGenotypesToInclude.TabIndex = 4;
            this.radioGroupGenotypesToInclude.ToolTip = "Display SNPs for only the selected genotypes or for all genotypes in the database.";
            this.radioGroupGenotypesToInclude.SelectedIndexChanged += new System.EventHandler(this.radioGroup_SelectedIndexChanged);
            // 
            // labelUpperCaseExons
            // 
            this.labelUpperCaseExons.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelUpperCaseExons.Location = new System.Drawing.Point(6, 67);
            this.labelUpperCaseExons.Name = "labelUpperCaseExons";
            this.labelUpperCaseExons.Size = new System.Drawing.Size(87, 13);
            this.labelUpperCaseExons.TabIndex = 21;
            this.labelUpperCaseExons.Text = "Uppercase Exons:";
            // 
            // radioGroupUppercaseExons
            // 
            this.radioGroupUppercaseExons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radioGroupUppercaseExons.EditValue = "false";
            this.radioGroupUppercaseExons.Location = new System.Drawing.Point(114, 62);
            this.radioGroupUppercaseExons.Name = "radioGroupUppercaseExons";
            this.radioGroupUppercaseExons.Properties.Columns = 2;
            this.radioGroupUppercaseExons.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem("false", "No"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem("true", "Yes")});
            this.radioGroupUppercaseExons.Size = new System.Drawing.Size(143, 24);
            this.radioGroupUppercaseExons.TabIndex = 5;
            this.radioGroupUppercaseExons.ToolTip = "Display nucleotides that are part of a gene exon as uppercase or lowercase.";
            this.radioGroupUppercaseExons.SelectedIndexChanged += new System.EventHandler(this.radioGroup_SelectedIndexChanged);
            // 
            // spinEditShoulderSize
            // 
            this.spinEditShoulderSize.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.spinEditShoulderSize.EditValue = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.spinEditShoulderSize.Location = new System.Drawing.Point(539, 6);
            this.spinEditShoulderSize.Name = "spinEditShoulderSize";
            this.spinEditShoulderSize.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.spinEditShoulderSize.Properties.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.spinEditShoulderSize.Properties.IsFloatValue = false;
            this.spinEditShoulderSize.Properties.Mask.EditMask = "N00";
            this.spinEditShoulderSize.Properties.MaxValue = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.spinEditShoulderSize.Properties.MinValue = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.spinEditShoulderSize.Size = new System.Drawing.Size(64, 20);
            this.spinEditShoulderSize.TabIndex = 24;
            // 
            // checkBoxShowErrors
            // 
            this.checkBoxShowErrors.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.checkBoxShowErrors.Location = new System.Drawing.Point(6, 92);
            this.checkBoxShowErrors.Name = "checkBoxShowErrors";
            this.checkBoxShowErrors.Properties.Caption = "Underline errors";
            this.checkBoxShowErrors.Size = new System.Drawing.Size(102, 19);
            this.checkBoxShowErrors.TabIndex = 27;
            this.checkBoxShowErrors.ToolTip = "Highlight SNPs that conflict with the nearest SNP.";
            this.checkBoxShowErrors.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // labelDenoteAllDeletion
            // 
            this.labelDenoteAllDeletion.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelDenoteAllDeletion.Location = new System.Drawing.Point(435, 95);
            this.labelDenoteAllDeletion.Name = "labelDenoteAllDeletion";
            this.labelDenoteAllDeletion.Size = new System.Drawing.Size(98, 13);
            this.labelDenoteAllDeletion.TabIndex = 11;
            this.labelDenoteAllDeletion.Text = "deletion in all alleles:";
            this.labelDenoteAllDeletion.ToolTip = "All alleles have deletion at this position.\r\n(Note: One charachter is allowed)";
            // 
            // labelDenoteMixDeletion
            // 
            this.labelDenoteMixDeletion.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.tableLayoutInput.SetColumnSpan(this.labelDenoteMixDeletion, 2);
            this.labelDenoteMixDeletion.Location = new System.Drawing.Point(385, 67);
            this.labelDenoteMixDeletion.Name = "labelDenoteMixDeletion";
            this.labelDenoteMixDeletion.Size = new System.Drawing.Size(148, 13);
            this.labelDenoteMixDeletion.TabIndex = 11;
            this.labelDenoteMixDeletion.Text = "Symbol to denote mix deletion:";
            this.labelDenoteMixDeletion.ToolTip = "At least one allele (but not all) has deletion at this postion.\r\n(Note: One charachter is allowed)\r\n";
            // 
            // checkBoxShowInsDel
            // 
            this.checkBoxShowInsDel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.checkBoxShowInsDel.Location = new System.Drawing.Point(263, 92);
            this.checkBoxShowInsDel.Name = "checkBoxShowInsDel";
            this.checkBoxShowInsDel.Properties.Caption = "Show indel symbols";
            this.checkBoxShowInsDel.Size = new System.Drawing.Size(118, 19);
            this.checkBoxShowInsDel.TabIndex = 27;
            this.checkBoxShowInsDel.ToolTip = "Show insertion (\"( )\") and deletion (\"-\") for each allele.\r\n(Note: Only for Standard nucleotide code)";
            this.checkBoxShowInsDel.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // checkBoxShowRef
            // 
            this.checkBoxShowRef.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.checkBoxShowRef.Location = new System.Drawing.Point(114, 92);
            this.checkBoxShowRef.Name = "checkBoxShowRef";
            this.checkBoxShowRef.Properties.Caption = "Show Ref for every SNP";
            this.checkBoxShowRef.Size = new System.Drawing.Size(138, 19);
            this.checkBoxShowRef.TabIndex = 27;
            this.checkBoxShowRef.ToolTip = "Show the reference sequence for every SNP.\r\n(Note: Only for Standard nucleotide code)";
            this.checkBoxShowRef.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // textBoxMixDelSymbol
            // 
            this.textBoxMixDelSymbol.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.textBoxMixDelSymbol.EditValue = "*";
            this.textBoxMixDelSymbol.Location = new System.Drawing.Point(539, 64);
            this.textBoxMixDelSymbol.Name = "textBoxMixDelSymbol";
            this.textBoxMixDelSymbol.Properties.MaxLength = 1;
            this.textBoxMixDelSymbol.Size = new System.Drawing.Size(19, 20);
            this.textBoxMixDelSymbol.TabIndex = 28;
            this.textBoxMixDelSymbol.ToolTip = "At least one allele (but not all) has deletion at this postion.\r\n(Note: One charachter is allowed)\r\n";
            // 
            // textBoxAllDelSymbol
            // 
            this.textBoxAllDelSymbol.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.textBoxAllDelSymbol.EditValue = "x";
            this.textBoxAllDelSymbol.Location = new System.Drawing.Point(539, 92);
            this.textBoxAllDelSymbol.Name = "textBoxAllDelSymbol";
            this.textBoxAllDelSymbol.Properties.MaxLength = 1;
            this.textBoxAllDelSymbol.Size = new System.Drawing.Size(19, 20);
            this.textBoxAllDelSymbol.TabIndex = 28;
            this.textBoxAllDelSymbol.ToolTip = "All alleles have deletion at this position.\r\n(Note: One charachter is allowed)";
            // 
            // buttonUpdate
            // 
            this.buttonUpdate.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonUpdate.Location = new System.Drawing.Point(684, 32);
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.Size = new System.Drawing.Size(58, 23);
            this.buttonUpdate.TabIndex = 6;
            this.buttonUpdate.Text = "Update";
            this.buttonUpdate.ToolTip = "Updates the SNP assay text in the box below";
            this.buttonUpdate.Click += new System.EventHandler(this.buttonUpdate_Click);
            // 
            // panelSpinner
            // 
            this.tableLayoutInput.SetColumnSpan(this.panelSpinner, 6);
            this.panelSpinner.Controls.Add(this.spinner);
            this.panelSpinner.Controls.Add(this.richTextBoxSeq);
            this.panelSpinner.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelSpinner.Location = new System.Drawing.Point(3, 173);
            this.panelSpinner.Margin = new System.Windows.Forms.Padding(0);
            this.panelSpinner.Name = "panelSpinner";
            this.panelSpinner.Size = new System.Drawing.Size(742, 147);
            this.panelSpinner.TabIndex = 29;
            // 
            // spinner
            // 
            this.spinner.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.spinner.AutoCenter = true;
            this.spinner.BackColor = System.Drawing.Color.Transparent;
            this.spinner.FirstBladeColor = System.Drawing.Color.Black;
            this.spinner.LastBladeColor = System.Drawing.Color.WhiteSmoke;
            this.spinner.Location = new System.Drawing.Point(351, 53);
            this.spinner.Name = "spinner";
            this.spinner.Size = new System.Drawing.Size(40, 40);
            this.spinner.TabIndex = 13;
            this.spinner.Text = "spinnerProtein";
            this.spinner.Visible = false;
            // 
            // richTextBoxSeq
            // 
            this.richTextBoxSeq.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBoxSeq.Location = new System.Drawing.Point(2, 2);
            this.richTextBoxSeq.Name = "richTextBoxSeq";
            this.richTextBoxSeq.Size = new System.Drawing.Size(738, 143);
            this.richTextBoxSeq.TabIndex = 9;
            this.richTextBoxSeq.Text = "";
            // 
            // buttonCopy
            // 
            this.buttonCopy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonCopy.Location = new System.Drawing.Point(539, 323);
            this.buttonCopy.Name = "buttonCopy";
            this.buttonCopy.Size = new System.Drawing.Size(139, 23);
            this.buttonCopy.TabIndex = 7;
            this.buttonCopy.Text = "Copy SNP Assay";
            this.buttonCopy.ToolTip = "Copies the SNP assay text in the text box to the clipboard";
            this.buttonCopy.Click += new System.EventHandler(this.buttonCopy_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(684, 323);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(58, 23);
            this.buttonCancel.TabIndex = 8;
            this.buttonCancel.Text = "Close";
            this.buttonCancel.ToolTip = "Closes the form";
            // 
            // restoreSessionControl
            // 
            this.restoreSessionControl.IsHidden = true;
            this.restoreSessionControl.Location = new System.Drawing.Point(718, 0);
            this.restoreSessionControl.Name = "restoreSessionControl";
            this.restoreSessionControl.SaveFromRoot = true;
            this.restoreSessionControl.Size = new System.Drawing.Size(10, 10);
            this.restoreSessionControl.TabIndex = 10;
            // 
            // hyperlinkLabelControlErrors
            // 
            this.hyperlinkLabelControlErrors.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.tableLayoutInput.SetColumnSpan(this.hyperlinkLabelControlErrors, 2);
            this.hyperlinkLabelControlErrors.Cursor = System.Windows.Forms.Cursors.Hand;
            this.hyperlinkLabelControlErrors.Location = new System.Drawing.Point(6, 328);
            this.hyperlinkLabelControlErrors.Name = "hyperlinkLabelControlErrors";
            this.hyperlinkLabelControlErrors.Size = new System.Drawing.Size(132, 13);
            this.hyperlinkLabelControlErrors.TabIndex = 30;
            this.hyperlinkLabelControlErrors.Text = "hyperlinkLabelControlErrors";
            // 
            // ExportSnpAssaysForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(748, 352);
            this.Controls.Add(this.tableLayoutInput);
            this.Controls.Add(this.restoreSessionControl);
            this.Name = "ExportSnpAssaysForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Export SNP Assay";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ExportSnpAssaysForm_FormClosing);
            this.tableLayoutInput.ResumeLayout(false);
            this.tableLayoutInput.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxPos.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioNucleotideCode.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupGenotypesToInclude.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupUppercaseExons.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinEditShoulderSize.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxShowErrors.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxShowInsDel.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxShowRef.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMixDelSymbol.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxAllDelSymbol.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelSpinner)).EndInit();
            this.panelSpinner.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutInput;
        private DevExpress.XtraEditors.SimpleButton buttonCancel;
        private DevExpress.XtraEditors.LabelControl labelShoulder;
        private TorleNex.DevEx.TextBoxEx textBoxPos;
        private DevExpress.XtraEditors.SimpleButton buttonUpdate;
        private DevExpress.XtraEditors.LabelControl labelNucleotideCode;
        private TorleNex.DevEx.RadioGroupEx radioNucleotideCode;
        private DevExpress.XtraEditors.LabelControl labelSnipPosition;
        private System.Windows.Forms.RichTextBox richTextBoxSeq;
        private DevExpress.XtraEditors.LabelControl labelInstructions;
        private DevExpress.XtraEditors.SimpleButton buttonCopy;
        private DevExpress.XtraEditors.LabelControl labelUpperCaseExons;
        private TorleNex.DevEx.RadioGroupEx radioGroupUppercaseExons;
        private DevExpress.XtraEditors.LabelControl labelGenotypesToInclude;
        private TorleNex.DevEx.RadioGroupEx radioGroupGenotypesToInclude;
        private Qualara.GUI.RestoreSessionControl restoreSessionControl;
        private TorleNex.DevEx.SpinEditEx spinEditShoulderSize;
        private TorleNex.DevEx.CheckBoxEx checkBoxShowRef;
        private DevExpress.XtraEditors.LabelControl labelDenoteAllDeletion;
        private TorleNex.DevEx.TextBoxEx textBoxAllDelSymbol;
        private TorleNex.DevEx.TextBoxEx textBoxMixDelSymbol;
        private TorleNex.DevEx.CheckBoxEx checkBoxShowInsDel;
        private TorleNex.DevEx.CheckBoxEx checkBoxShowErrors;
        private DevExpress.XtraEditors.LabelControl labelDenoteMixDeletion;
        private DevExpress.XtraEditors.PanelControl panelSpinner;
        private Qualara.GUI.TransparentSpinnerControl spinner;
        private DevExpress.XtraEditors.HyperlinkLabelControl hyperlinkLabelControlErrors;
    }
}
