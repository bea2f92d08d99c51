/*
 * Dialog that hosts an ExternalFileManagerControl above a Close button. The button is both the
 * accept and the cancel button and returns OK, so Enter, Escape and the button all close the
 * dialog.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI;
using Qualara.GUI.FileSource;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Threading;
using NorveRel.Files;
using TorleNex.DevEx;
using TorleNex.Grid;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout.Utils;
using Garvanor.Forms.ExternalFile;
using Garvanor.IoC;
using ServiceStack;

namespace Garvanor.Files
{
	public class ExternalFileManagerForm : XtraForm
	{
		private IContainer components;

		private System.Windows.Forms.TableLayoutPanel layoutMain;
		private ExternalFileManagerControl fileManagerControl;
		private SimpleButton buttonClose;

		public ExternalFileManagerForm(ExternalFileManager manager)
		{
			InitializeComponent();

			// Assigned after InitializeComponent, when the control exists. The assignment
			// subscribes the control to the manager and builds its columns.
			fileManagerControl.ExternalFileManager = manager;
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
				components.Dispose();

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
			this.fileManagerControl = new ExternalFileManagerControl();
			this.buttonClose = new DevExpress.XtraEditors.SimpleButton();
			this.layoutMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// layoutMain
			// 
			this.layoutMain.ColumnCount = 1;
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutMain.Controls.Add(this.fileManagerControl, 0, 0);
			this.layoutMain.Controls.Add(this.buttonClose, 0, 1);
			this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutMain.Location = new System.Drawing.Point(0, 0);
			this.layoutMain.Name = "layoutMain";
			this.layoutMain.RowCount = 2;
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutMain.Size = new System.Drawing.Size(608, 371);
			this.layoutMain.TabIndex = 0;
			// 
			// fileManagerControl
			// 
			this.fileManagerControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.fileManagerControl.Location = new System.Drawing.Point(3, 3);
			this.fileManagerControl.Name = "fileManagerControl";
			this.fileManagerControl.Size = new System.Drawing.Size(602, 336);
			this.fileManagerControl.TabIndex = 0;
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonClose.Location = new System.Drawing.Point(530, 345);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(75, 23);
			this.buttonClose.TabIndex = 1;
			this.buttonClose.Text = "Close";
			// 
			// ExternalFileManagerForm
			// 
			this.AcceptButton = this.buttonClose;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(608, 371);
			this.Controls.Add(this.layoutMain);
			this.Name = "ExternalFileManagerForm";
			this.ShowIcon = false;
			this.Text = "External Files";
			this.layoutMain.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
