/*
 * Shows one HSP's figures in read-only text boxes. Setting Hsp stores the object and refreshes
 * every box at once through ShowHsp. Each value is formatted through GuiUtils.SetTextOrDisable,
 * which gets null for any field that does not apply. Only a BlastHsp fills the score, E-value and
 * P-value boxes. SpinnerVisible just toggles the picture box placed beside the P-Value label.
 */
using System.ComponentModel;
using System.Linq;
using Qualara.Common;
using NorveRel.Plate;
using DevExpress.XtraEditors;

namespace Garvanor.Forms.BlastRun
{
    [Description("Displays metadata details about a single HSP.")]
    public partial class HspPropertiesControl : XtraUserControl
    {
        private BlastHspBase _hsp;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public BlastHspBase Hsp
        {
            set
            {
                _hsp = value;
                ShowHsp(_hsp);
            }
            get => _hsp;
        }

        [DefaultValue(false)]
        [Description("If true, shows the loading spinner")]
        public bool SpinnerVisible
        {
            set => spinner.Visible = value;
            get => spinner.Visible;
        }

        public HspPropertiesControl()
        {
            InitializeComponent();
            _hsp = null;
        }

        private void ShowHsp(BlastHspBase hsp)
        {
            if (hsp == null)
            {
                // Every text box is a direct child of layoutMain (panel1 holds only the spinner
                // and a label), so this loop reaches all eight.
                foreach (var textBox in layoutMain.Controls.OfType<TextEdit>())
                    GuiUtils.SetTextOrDisable(textBox, null);
                labelIdentity.ToolTip = null;
                return;
            }

            // N0 rounds to a whole number, so an identity of 97.6 shows as "98%".
            GuiUtils.SetTextOrDisable(textBoxIdentity, "{0:N0}%", hsp.PercentIdentity);
            labelIdentity.ToolTip = "HSP_ID: " + hsp.Id;

            // Any other subtype gets null for all five scoring boxes, so values from a previous
            // HSP are not left showing.
            if (hsp is BlastHsp blastHsp)
            {
                GuiUtils.SetTextOrDisable(textBoxScore, "{0:N03}", blastHsp.Score);
                GuiUtils.SetTextOrDisable(textBoxEValue, "{0:E3}", blastHsp.EValue);
                SetLogText(textBoxLog10EValue, blastHsp.Log10EValue);
                GuiUtils.SetTextOrDisable(textBoxPValue, "{0:E3}", blastHsp.PValue);
                SetLogText(textBoxLog10PValue, blastHsp.Log10PValue);
            }
            else
            {
                GuiUtils.SetTextOrDisable(textBoxScore, null);
                GuiUtils.SetTextOrDisable(textBoxEValue, null);
                GuiUtils.SetTextOrDisable(textBoxLog10EValue, null);
                GuiUtils.SetTextOrDisable(textBoxPValue, null);
                GuiUtils.SetTextOrDisable(textBoxLog10PValue, null);
            }

            GuiUtils.SetTextOrDisable(textBoxAlignedSeqSpan, FormatSpan(hsp.AlignedSequenceSpan));
            GuiUtils.SetTextOrDisable(textBoxGenomeSpan, FormatSpan(hsp.GenomeSpan));
        }

        private static void SetLogText(TextEdit textBox, double? log)
        {
            // The cast truncates, so both -555.0 and -555.9 become -555 and get null.
            if (!log.HasValue || (int)log.Value == -555)
            {
                GuiUtils.SetTextOrDisable(textBox, null);
                return;
            }
            GuiUtils.SetTextOrDisable(textBox, "{0:G}", log.Value);
        }

        private string FormatSpan(Interval span)
        {
            if (span == null || !span.IsValid)
                return null;
            // Start and End are each shown plus one, so a span with Start 0 and End 9 reads "From
            // 1 to 10". Length is printed unchanged.
            return string.Format("From {0:N0} to {1:N0} (length {2:N0})",
                span.Start + 1,
                span.End + 1,
                span.Length);
        }
    }
}
