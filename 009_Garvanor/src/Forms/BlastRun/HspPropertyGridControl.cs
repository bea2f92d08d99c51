/*
 * Shows one BLAST HSP as read-only labelled fields. Setting DataSource hands the object to the
 * binder, then fills the formatted boxes by reading property paths back through that binder, with
 * paths that depend on whether the object is a BlastHspResult wrapping a base HSP. The
 * controller's data-changed call pushes in the first selected HSP, and busy calls disable the
 * control while HSPs load.
 */
using System.ComponentModel;
using System.Windows.Forms;
using NorveRel.Blast;
using ServiceStack;
using NorveRel.Plate;

namespace Garvanor.Forms.BlastRun
{
	[Description("Displays HSP properties in a vertical grid-like table")]
	public partial class HspPropertyGridControl : DevExpress.XtraEditors.XtraUserControl, IBlastView
	{
		public HspPropertyGridControl()
		{
			InitializeComponent();
			binderHsp.ReadOnly = true;
		}

		[Description("The HSP to display")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IBlastHsp DataSource
		{
			get { return binderHsp.DataSource as IBlastHsp; }
			set
			{
				// The binder must hold the value first, because FormatText reads through it.
				binderHsp.DataSource = value;
				ShowHsp(value);
			}
		}

		private void ShowHsp(IBlastHsp hsp)
		{
			var hspResult = hsp as BlastHspResult;
			// detailedHsp is null unless the base is a BlastHsp, which leaves both E-value boxes
			// blank.
			var baseHsp = hspResult == null ? hsp as BlastHspBase : hspResult.HspBase;
			var detailedHsp = baseHsp as BlastHsp;

			// With the N3 format, a score of 52.5 shows as "52.500" under en-US culture.
			textBoxScore.Text = FormatText(baseHsp, hspResult == null ? "HspScore" : "HspBase.HspScore", "{0:N3}");
			textBoxEValue.Text = FormatText(detailedHsp, hspResult == null ? "EValue" : "Hsp.EValue", "{0:G1}");
			textBoxLogEValue.Text = FormatText(detailedHsp, hspResult == null ? "Log10EValue" : "Hsp.Log10EValue", "{0:N0}");
			textBoxIdentity.Text = FormatText(baseHsp, hspResult == null ? "PercentIdentity" : "HspBase.PercentIdentity", "{0:N1}");
			// Frame is only read from a BlastHspResult, so a plain HSP leaves it empty and hidden.
			textBoxFrame.Text = FormatText(hspResult, "Frame", "{0}");

			intervalAlSeq.Interval = baseHsp == null ? null : baseHsp.AlignedSequenceSpan;
			intervalGenome.Interval = hsp == null ? null : hsp.GenomeSpan;

			HideIfEmpty(labelGeneName, textBoxGeneName);
			HideIfEmpty(labelFrame, textBoxFrame);
			HideIfEmpty(labelAnnotId, textBoxAnnotId);
		}

		private void HideIfEmpty(DevExpress.XtraEditors.LabelControl labelControl, DevExpress.XtraEditors.TextEdit textBox)
		{
			labelControl.Visible = textBox.Visible = !string.IsNullOrEmpty(textBox.Text);
		}

		private string FormatText(object hsp, string propertyPath, string format)
		{
			if (hsp == null) return "";
			var option = binderHsp.GetPropertyValue(propertyPath);
			return option == null ? "" : string.Format(format, option);
		}

		public void HandleDataChanged(BlastHitDetailsController.Items loadedItems, BlastHitDetailsController.Items selectedItems)
		{
			ShowSelectedHsp();
		}

		public void HandleBusyChanged(BlastHitDetailsController.Items busyItems)
		{
			// Items is a bit mask, so only the Hsps flag disables the control.
			Enabled = (busyItems & BlastHitDetailsController.Items.Hsps) == 0;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public BlastHitDetailsController Controller { get; set; }

		private void ShowSelectedHsp()
		{
			// Controller must be set before this runs; a null selection makes DataSource null,
			// clearing every field.
			var hspsOrNull = Controller.GetSelectedHsps();
			var firstHsp = hspsOrNull == null ? null : hspsOrNull.FirstNonDefault();
			DataSource = firstHsp;
		}

	}
}
