/*
 * A license dialog that shows a rich-text agreement embedded in the assembly. "I Agree" closes it
 * with DialogResult.OK and "Exit" closes it with DialogResult.Cancel.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Garvanor.Forms
{
	public class AgreementForm : XtraForm
	{
		private System.ComponentModel.IContainer components = null;
		private TableLayoutPanel tableLayoutPanelAgreement;
		private SimpleButton buttonAgree;
		private SimpleButton buttonExit;
		private RichTextBox richBoxAgreement;

		public AgreementForm()
		{
			InitializeComponent();
		}

		private void AgreementForm_Load(object sender, EventArgs e)
		{
			// Reads the agreement from the manifest resource when the form loads. If the resource
			// is not found, the stream is null and the text box stays empty.
			Stream stream = Assembly.GetExecutingAssembly().
				GetManifestResourceStream("Garvanor.Resources.UserAgreement.rtf");
			if (stream != null)
			{
				using (stream)
				{
					// Rewinds to the start so that LoadFile reads the whole RTF document.
					stream.Seek(0, SeekOrigin.Begin);
					richBoxAgreement.LoadFile(stream, RichTextBoxStreamType.RichText);
					stream.Close();
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.tableLayoutPanelAgreement = new System.Windows.Forms.TableLayoutPanel();
			this.buttonExit = new DevExpress.XtraEditors.SimpleButton();
			this.buttonAgree = new DevExpress.XtraEditors.SimpleButton();
			this.richBoxAgreement = new System.Windows.Forms.RichTextBox();
			this.tableLayoutPanelAgreement.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanelAgreement
			// 
			this.tableLayoutPanelAgreement.ColumnCount = 3;
			this.tableLayoutPanelAgreement.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanelAgreement.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutPanelAgreement.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanelAgreement.Controls.Add(this.buttonExit, 2, 2);
			this.tableLayoutPanelAgreement.Controls.Add(this.buttonAgree, 0, 2);
			this.tableLayoutPanelAgreement.Controls.Add(this.richBoxAgreement, 0, 0);
			this.tableLayoutPanelAgreement.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanelAgreement.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanelAgreement.Name = "tableLayoutPanelAgreement";
			this.tableLayoutPanelAgreement.RowCount = 3;
			this.tableLayoutPanelAgreement.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanelAgreement.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelAgreement.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 33F));
			this.tableLayoutPanelAgreement.Size = new System.Drawing.Size(548, 348);
			this.tableLayoutPanelAgreement.TabIndex = 0;
			// 
			// buttonExit
			// 
			this.buttonExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonExit.Location = new System.Drawing.Point(287, 318);
			this.buttonExit.Name = "buttonExit";
			this.buttonExit.Size = new System.Drawing.Size(75, 26);
			this.buttonExit.TabIndex = 0;
			this.buttonExit.Text = "E&xit";
			// 
			// buttonAgree
			// 
			this.buttonAgree.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonAgree.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonAgree.Location = new System.Drawing.Point(186, 318);
			this.buttonAgree.Name = "buttonAgree";
			this.buttonAgree.Size = new System.Drawing.Size(75, 26);
			this.buttonAgree.TabIndex = 0;
			this.buttonAgree.Text = "I &Agree";
			// 
			// richBoxAgreement
			// 
			this.tableLayoutPanelAgreement.SetColumnSpan(this.richBoxAgreement, 3);
			this.richBoxAgreement.Dock = System.Windows.Forms.DockStyle.Fill;
			this.richBoxAgreement.Location = new System.Drawing.Point(3, 3);
			this.richBoxAgreement.Name = "richBoxAgreement";
			this.richBoxAgreement.Size = new System.Drawing.Size(542, 309);
			this.richBoxAgreement.TabIndex = 2;
			this.richBoxAgreement.Text = "";
			// 
			// AgreementForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(548, 348);
			this.Controls.Add(this.tableLayoutPanelAgreement);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AgreementForm";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "License Agreement";
			this.Load += new System.EventHandler(this.AgreementForm_Load);
			this.tableLayoutPanelAgreement.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
