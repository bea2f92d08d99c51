/*
 * Edits one upstream sequence length in two linked views: a numeric text box holding the positive
 * length, and a range track bar whose scale runs from -10000 to -1. The left thumb sits at minus
 * the length, and the right thumb is held at -1. Reads come from the text box. A slider drag
 * updates the text as it happens, while typed text is clamped and pushed to the slider only when
 * the box loses focus.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using DevExpress.XtraEditors.Repository;

namespace LandaNor.ExportEngine.UI.Controls
{
    public partial class UpstreamSequenceLengthControl : ExportDataColumnParameterControl
    {
        /// <summary>
        /// The value of the control. Return ExtraSequenceLength.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [Description("The value of the control. Return ExtraSequenceLength.")]
        public override object Parameters
        {
            get
            {
                // Reads the text box, so text that does not parse comes back as 1000.
                return this.UpstreamSequenceLength;
            }

            set
            {
                this.UpstreamSequenceLength = ParsePromoterLength(value);
            }
        }

        [Description("The length of the upstream sequence.")]
        public int UpstreamSequenceLength
        {
            get
            {
                // The text is read, not the slider, so typing counts before focus leaves the box.
                return ParseUpstreamSequenceLength(this.textBoxLength.Text);
            }

            set
            {
                // Caps the value at 10000, since -Minimum = 10000. For example, 25000 becomes
                // 10000.
                if (value > -rangePromoterLength.Properties.Minimum)
                {
                    value = -rangePromoterLength.Properties.Minimum;
                }
                this.textBoxLength.Text = value.ToString(CultureInfo.InvariantCulture);
                // For a length of 1000 this sets the thumbs to (-1000, -1).
                this.rangePromoterLength.Value = new TrackBarRange(-value, rangePromoterLength.Properties.Maximum);
            }
        }

        public UpstreamSequenceLengthControl()
        {
            InitializeComponent();
        }

        private void rangePromoterLength_EditValueChanged(object sender, EventArgs e)
        {
            // Snaps a moved right thumb back to -1 and keeps the left thumb. The text changes only
            // while the right thumb is at -1.
            if (this.rangePromoterLength.Value.Maximum != this.rangePromoterLength.Properties.Maximum)
            {
                this.rangePromoterLength.Value = new TrackBarRange(this.rangePromoterLength.Value.Minimum, this.rangePromoterLength.Properties.Maximum);
            }
            else
            {
                // A left thumb at -2500 shows 2500 in the text.
                this.textBoxLength.EditValue = -this.rangePromoterLength.Value.Minimum;
            }
        }

        private void textBoxLength_Leave(object sender, EventArgs e)
        {
            // Clamps to 1..10000: "12,000" becomes 10000 and "0" becomes 1, while unparsable text
            // becomes 1000.
            var length = ParseUpstreamSequenceLength(this.textBoxLength.Text);
            if (length > -rangePromoterLength.Properties.Minimum)
            {
                length = -rangePromoterLength.Properties.Minimum;
            }
            if (length < -rangePromoterLength.Properties.Maximum)
            {
                length = -rangePromoterLength.Properties.Maximum;
            }
            this.textBoxLength.EditValue = length;
            this.rangePromoterLength.Value = new TrackBarRange(-length, rangePromoterLength.Properties.Maximum);
        }

        private static int ParsePromoterLength(object parameters)
        {
            if (parameters != null)
            {
                return ParseUpstreamSequenceLength(parameters.ToString());
            }
            else
            {
                // A null parameter gets 1000, the same as the designer's starting text.
                return 1000;
            }
        }

        private static int ParseUpstreamSequenceLength(string length)
        {
            int value;
            // With only AllowThousands set and the current culture's separators, a sign,
            // surrounding spaces, null or an int overflow all make the parse fail.
            if (!int.TryParse(length, NumberStyles.AllowThousands, null, out value))
            {
                value = 1000;
            }

            return value;
        }

    }
}
