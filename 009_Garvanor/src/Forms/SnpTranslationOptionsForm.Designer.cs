namespace Garvanor.Forms
{
	partial class SnpTranslationOptionsForm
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

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.checkBoxHideSwitcher = new TorleNex.DevEx.CheckBoxEx();
			this.checkBoxExHideHomeSnps = new TorleNex.DevEx.CheckBoxEx();
			this.checkBoxExShowFullName = new TorleNex.DevEx.CheckBoxEx();
			this.clearChangesButton = new DevExpress.XtraEditors.SimpleButton();
			this.checkBoxExHighlightPhaseSet = new TorleNex.DevEx.CheckBoxEx();
			this.closeButton = new DevExpress.XtraEditors.SimpleButton();
			this.restoreSessionControl = new Qualara.GUI.RestoreSessionControl();
			this.tableLayoutPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.checkBoxHideSwitcher.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.checkBoxExHideHomeSnps.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.checkBoxExShowFullName.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.checkBoxExHighlightPhaseSet.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// tableLayoutPanel
			// 
			this.tableLayoutPanel.ColumnCount = 4;
			this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
			this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
			this.tableLayoutPanel.Controls.Add(this.checkBoxHideSwitcher, 1, 1);
			this.tableLayoutPanel.Controls.Add(this.checkBoxExHideHomeSnps, 1, 2);
			this.tableLayoutPanel.Controls.Add(this.checkBoxExShowFullName, 1, 3);
			this.tableLayoutPanel.Controls.Add(this.clearChangesButton, 1, 5);
			this.tableLayoutPanel.Controls.Add(this.checkBoxExHighlightPhaseSet, 1, 4);
			this.tableLayoutPanel.Controls.Add(this.restoreSessionControl, 2, 1);
			this.tableLayoutPanel.Controls.Add(this.closeButton, 2, 5);
			this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			this.tableLayoutPanel.RowCount = 7;
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.Size = new System.Drawing.Size(284, 171);
			this.tableLayoutPanel.TabIndex = 0;
			// 
			// checkBoxHideSwitcher
			// 
			this.checkBoxHideSwitcher.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.checkBoxHideSwitcher.Location = new System.Drawing.Point(13, 15);
			this.checkBoxHideSwitcher.Name = "checkBoxHideSwitcher";
			this.checkBoxHideSwitcher.Properties.Caption = "Hide switcher for homozygous SNPs";
			this.checkBoxHideSwitcher.Size = new System.Drawing.Size(200, 19);
			this.checkBoxHideSwitcher.TabIndex = 28;
			// 
			// checkBoxExHideHomeSnps
			// 
			this.checkBoxExHideHomeSnps.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.checkBoxExHideHomeSnps.Location = new System.Drawing.Point(13, 45);
			this.checkBoxExHideHomeSnps.Name = "checkBoxExHideHomeSnps";
			this.checkBoxExHideHomeSnps.Properties.Caption = "Hide SNPs identical to Ref";
			this.checkBoxExHideHomeSnps.Size = new System.Drawing.Size(200, 19);
			this.checkBoxExHideHomeSnps.TabIndex = 29;
			// 
			// checkBoxExShowFullName
			// 
			this.checkBoxExShowFullName.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.checkBoxExShowFullName.Location = new System.Drawing.Point(13, 75);
			this.checkBoxExShowFullName.Name = "checkBoxExShowFullName";
			this.checkBoxExShowFullName.Properties.Caption = "Show full sample's name";
			this.checkBoxExShowFullName.Size = new System.Drawing.Size(200, 19);
			this.checkBoxExShowFullName.TabIndex = 30;
			// 
			// clearChangesButton
			// 
			this.clearChangesButton.Location = new System.Drawing.Point(13, 133);
			this.clearChangesButton.Name = "clearChangesButton";
			this.clearChangesButton.Size = new System.Drawing.Size(123, 23);
			this.clearChangesButton.TabIndex = 32;
			this.clearChangesButton.Text = "Restore original alleles";
			this.clearChangesButton.ToolTip = "Clear all changes for current lane (swith each SNP to high dosage allele)";
			this.clearChangesButton.Click += new System.EventHandler(this.clearChangesButton_Click);
			// 
			// checkBoxExHighlightPhaseSet
			// 
			this.checkBoxExHighlightPhaseSet.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.checkBoxExHighlightPhaseSet.EditValue = true;
			this.checkBoxExHighlightPhaseSet.Location = new System.Drawing.Point(13, 105);
			this.checkBoxExHighlightPhaseSet.Name = "checkBoxExHighlightPhaseSet";
			this.checkBoxExHighlightPhaseSet.Properties.Caption = "Highlight phase set";
			this.checkBoxExHighlightPhaseSet.Size = new System.Drawing.Size(200, 19);
			this.checkBoxExHighlightPhaseSet.TabIndex = 31;
			// 
			// closeButton
			// 
			this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.closeButton.Location = new System.Drawing.Point(226, 134);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(45, 23);
			this.closeButton.TabIndex = 33;
			this.closeButton.Text = "Close";
			this.closeButton.ToolTip = "Clear all changes for current lane (swith each SNP to high dosage allele)";
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// restoreSessionControl
			// 
			this.restoreSessionControl.IsHidden = true;
			this.restoreSessionControl.Location = new System.Drawing.Point(219, 13);
			this.restoreSessionControl.Name = "restoreSessionControl";
			this.restoreSessionControl.SaveFromRoot = true;
			this.restoreSessionControl.Size = new System.Drawing.Size(14, 10);
			this.restoreSessionControl.TabIndex = 34;
			// 
			// SnpTranslationOptionsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(284, 171);
			this.Controls.Add(this.tableLayoutPanel);
			this.KeyPreview = true;
			this.Name = "SnpTranslationOptionsForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Options";
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.SnpTranslationOptionsForm_KeyPress);
			this.tableLayoutPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.checkBoxHideSwitcher.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.checkBoxExHideHomeSnps.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.checkBoxExShowFullName.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.checkBoxExHighlightPhaseSet.Properties)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private TorleNex.DevEx.CheckBoxEx checkBoxHideSwitcher;
		private TorleNex.DevEx.CheckBoxEx checkBoxExHideHomeSnps;
		private TorleNex.DevEx.CheckBoxEx checkBoxExShowFullName;
		private DevExpress.XtraEditors.SimpleButton clearChangesButton;
		private TorleNex.DevEx.CheckBoxEx checkBoxExHighlightPhaseSet;
		private DevExpress.XtraEditors.SimpleButton closeButton;
		private Qualara.GUI.RestoreSessionControl restoreSessionControl;
	}
}
