/*
 * Keeps a downstream sequence length in step between a text box and a range track bar whose left
 * thumb is held at the minimum, so only the right thumb carries the value. Reads parse the text
 * box; writes fill both controls. Unparseable text or a null parameter falls back to 1000.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace LandaNor.ExportEngine.UI.Controls
{

	public partial class DownstreamSequenceLengthControl : ExportDataColumnParameterControl
	{


		[Description("The value of the control. Return ExtraSequenceLength.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Browsable(false)]
		public override object Parameters
		{
			get { return DownstreamSequenceLength; }
			// A null parameter yields 1000; anything else is parsed from its ToString text.
			set { DownstreamSequenceLength = ParsePromoterLength(value); }
		}

		[Description("The length of the downstream sequence.")]
		public int DownstreamSequenceLength
		{
			get { return ParseDownstreamSequenceLength(textDownstreamSequenceLength.Text); }
			set
			{
				// Caps the value at the track bar maximum, 10000 as set up, so both controls show
				// one number.
				if (value > rangePromoterLength.Properties.Maximum)
				{
					value = rangePromoterLength.Properties.Maximum;
				}
				textDownstreamSequenceLength.EditValue = value;
				rangePromoterLength.Value = new DevExpress.XtraEditors.Repository.TrackBarRange(rangePromoterLength.Properties.Minimum, value);
			}
		}

		public DownstreamSequenceLengthControl()
		{
			InitializeComponent();
		}

		private void rangePromoterLength_EditValueChanged(object sender, EventArgs e)
		{
			// When the left thumb was dragged, it is snapped back to the minimum and the text is
			// not updated.
			if (rangePromoterLength.Value.Minimum != rangePromoterLength.Properties.Minimum)
			{
				rangePromoterLength.Value = new DevExpress.XtraEditors.Repository.TrackBarRange(rangePromoterLength.Properties.Minimum, rangePromoterLength.Value.Maximum);
				return;
			}
			textDownstreamSequenceLength.EditValue = rangePromoterLength.Value.Maximum;
		}

		private void textBoxLength_Leave(object sender, EventArgs e)
		{
			int value = ParseDownstreamSequenceLength(textDownstreamSequenceLength.Text);
			// Clamps to the track bar range before echoing back, so 25000 becomes 10000 and 0
			// becomes 1.
			if (value > rangePromoterLength.Properties.Maximum)
			{
				value = rangePromoterLength.Properties.Maximum;
			}
			if (value < rangePromoterLength.Properties.Minimum)
			{
				value = rangePromoterLength.Properties.Minimum;
			}
			textDownstreamSequenceLength.EditValue = value;
			rangePromoterLength.Value = new DevExpress.XtraEditors.Repository.TrackBarRange(rangePromoterLength.Properties.Minimum, value);
		}

		private static int ParsePromoterLength(object parameters)
		{
			return parameters == null ? 1000 : ParseDownstreamSequenceLength(parameters.ToString());
		}

		private static int ParseDownstreamSequenceLength(string length)
		{
			int extraSequenceLength;
			// Only thousands separators of the current culture are allowed, so "1,500" gives 1500,
			// while "-5" fails and gives 1000.
			if (!Int32.TryParse(length, NumberStyles.AllowThousands, null, out extraSequenceLength))
				extraSequenceLength = 1000;
			return extraSequenceLength;
		}
	}
}
