/*
 * Shows a blast run's name and description in two read-only text boxes placed side by side in one
 * row. Assigning the BlastRun property is the only thing that refreshes them, through ShowRun, and
 * a null run clears both boxes and the tooltip. The name box's tooltip holds the run's Id, which
 * neither box displays.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using LandaNor;

namespace Garvanor.Forms.BlastRun
{
	[Description("Displays BlastRun metadata, most of which is hidden behind a popup form.")]
	public class BlastRunPropertiesControl : XtraUserControl
	{
		NorveRel.Plate.BlastRun _blastRun = null;

		private IContainer components = null;
		private TableLayoutPanel layoutMain;
		private LabelControl labelRunName;
		private TextEdit textBoxRunName;
		private LabelControl labelRunDescription;
		private TextEdit textBoxDescription;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public NorveRel.Plate.BlastRun BlastRun
		{
			get { return _blastRun; }
			set
			{
				// The refresh is skipped when the new value compares equal to the current one, so
				// edits to a run that is already shown won't appear until a different value is
				// assigned.
				if (_blastRun != value)
				{
					_blastRun = value;
					ShowRun(_blastRun);
				}
			}
		}

		/// <summary>
		/// Updates the display based on metadata about a blast run.
		/// </summary>
		/// <param name="blastRun">Metadata about a blast run to be displayed, or null to clear the controls.</param>
		void ShowRun(NorveRel.Plate.BlastRun blastRun)
		{
			if (blastRun == null)
			{
				GuiUtils.SetTextOrDisable(textBoxRunName, null);
				GuiUtils.SetTextOrDisable(textBoxDescription, null);
				textBoxRunName.ToolTip = "";
			}
			else
			{
				GuiUtils.SetTextOrDisable(textBoxRunName, blastRun.Name);
				GuiUtils.SetTextOrDisable(textBoxDescription, blastRun.Description);
				// The Id goes only into the tooltip and is never shown as visible text.
				textBoxRunName.ToolTip = "RUN_ID: " + blastRun.Id;
			}
		}

		public BlastRunPropertiesControl()
		{
			InitializeComponent();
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
			this.layoutMain = new TableLayoutPanel();
			this.labelRunName = new LabelControl();
			this.textBoxRunName = new TextEdit();
			this.labelRunDescription = new LabelControl();
			this.textBoxDescription = new TextEdit();
			this.layoutMain.SuspendLayout();
			((ISupportInitialize)(this.textBoxRunName.Properties)).BeginInit();
			((ISupportInitialize)(this.textBoxDescription.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// layoutMain
			// 
			this.layoutMain.ColumnCount = 5;
			this.layoutMain.ColumnStyles.Add(new ColumnStyle());
			this.layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
			this.layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
			this.layoutMain.ColumnStyles.Add(new ColumnStyle());
			this.layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 75F));
			this.layoutMain.Controls.Add(this.labelRunName, 0, 0);
			this.layoutMain.Controls.Add(this.textBoxRunName, 1, 0);
			this.layoutMain.Controls.Add(this.labelRunDescription, 3, 0);
			this.layoutMain.Controls.Add(this.textBoxDescription, 4, 0);
			this.layoutMain.Dock = DockStyle.Fill;
			this.layoutMain.Location = new Point(0, 0);
			this.layoutMain.Name = "layoutMain";
			this.layoutMain.RowCount = 1;
			this.layoutMain.RowStyles.Add(new RowStyle());
			this.layoutMain.Size = new Size(659, 28);
			this.layoutMain.TabIndex = 0;
			// 
			// labelRunName
			// 
			this.labelRunName.Anchor = AnchorStyles.Right;
			this.labelRunName.Location = new Point(3, 7);
			this.labelRunName.Name = "labelRunName";
			this.labelRunName.Size = new Size(46, 13);
			this.labelRunName.TabIndex = 0;
			this.labelRunName.Text = "Blast run:";
			// 
			// textBoxRunName
			// 
			this.textBoxRunName.Dock = DockStyle.Fill;
			this.textBoxRunName.Location = new Point(55, 3);
			this.textBoxRunName.Name = "textBoxRunName";
			this.textBoxRunName.Properties.ReadOnly = true;
			this.textBoxRunName.Size = new Size(125, 20);
			this.textBoxRunName.TabIndex = 1;
			// 
			// labelRunDescription
			// 
			this.labelRunDescription.Anchor = AnchorStyles.Right;
			this.labelRunDescription.Location = new Point(206, 7);
			this.labelRunDescription.Name = "labelRunDescription";
			this.labelRunDescription.Size = new Size(57, 13);
			this.labelRunDescription.TabIndex = 2;
			this.labelRunDescription.Text = "Description:";
			// 
			// textBoxDescription
			// 
			this.textBoxDescription.Dock = DockStyle.Fill;
			this.textBoxDescription.Location = new Point(269, 3);
			this.textBoxDescription.Name = "textBoxDescription";
			this.textBoxDescription.Properties.ReadOnly = true;
			this.textBoxDescription.Size = new Size(387, 20);
			this.textBoxDescription.TabIndex = 1;
			// 
			// BlastRunPropertiesControl
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.layoutMain);
			this.Name = "BlastRunPropertiesControl";
			this.Size = new Size(659, 28);
			this.layoutMain.ResumeLayout(false);
			this.layoutMain.PerformLayout();
			((ISupportInitialize)(this.textBoxRunName.Properties)).EndInit();
			((ISupportInitialize)(this.textBoxDescription.Properties)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
