namespace Garvanor.Controls
{
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	partial class ChromStage
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private IContainer components;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.contextMenuStrip1 = new ContextMenuStrip(this.components);
			this.hideThisQTLToolStripMenuItem = new ToolStripMenuItem();
			this.hideQTLsToolStripMenuItem = new ToolStripMenuItem();
			this.showQTLNamesToolStripMenuItem = new ToolStripMenuItem();
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new ToolStripItem[]
				{
					this.showQTLNamesToolStripMenuItem,
					this.hideThisQTLToolStripMenuItem,
					this.hideQTLsToolStripMenuItem
				});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new Size(173, 92);
			// 
			// hideThisQTLToolStripMenuItem
			// 
			this.hideThisQTLToolStripMenuItem.Name = "hideThisQTLToolStripMenuItem";
			this.hideThisQTLToolStripMenuItem.Size = new Size(172, 22);
			this.hideThisQTLToolStripMenuItem.Text = "Hide this QTL";
			this.hideThisQTLToolStripMenuItem.Click += this.hideThisQTLToolStripMenuItem_Click;
			// 
			// hideQTLsToolStripMenuItem
			// 
			this.hideQTLsToolStripMenuItem.Name = "hideQTLsToolStripMenuItem";
			this.hideQTLsToolStripMenuItem.Size = new Size(172, 22);
			this.hideQTLsToolStripMenuItem.Text = "Show/Hide QTLs...";
			this.hideQTLsToolStripMenuItem.Click += this.hideQTLsToolStripMenuItem_Click;
			// 
			// showQTLNamesToolStripMenuItem
			// 
			this.showQTLNamesToolStripMenuItem.Name = "showQTLNamesToolStripMenuItem";
			this.showQTLNamesToolStripMenuItem.Size = new Size(172, 22);
			this.showQTLNamesToolStripMenuItem.Text = "Show QTL names";
			this.showQTLNamesToolStripMenuItem.Click += this.showQTLNamesToolStripMenuItem_Click;
			// 
			// ChromStage
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BorderStyle = BorderStyle.FixedSingle;
			this.Name = "ChromStage";
			this.Size = new Size(616, 512);
			this.Load += this.ChromStage_Load;
			this.SizeChanged += this.ChromStage_SizeChanged;
			this.Paint += this.ChromStage_Paint;
			this.MouseDown += this.ChromStage_MouseDown;
			this.MouseEnter += this.ChromStage_MouseEnter;
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		private ContextMenuStrip contextMenuStrip1;
		private ToolStripMenuItem hideThisQTLToolStripMenuItem;
		private ToolStripMenuItem hideQTLsToolStripMenuItem;
		private ToolStripMenuItem showQTLNamesToolStripMenuItem;
	}
}
