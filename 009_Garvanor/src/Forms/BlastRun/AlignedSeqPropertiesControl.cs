/*
 * Builds a two-column grid in code, with a label and a read-only text box on each row, and fills
 * the boxes from whatever sequence is assigned to AlignedSeq. Each new assignment runs
 * ShowSequence, which sends every field through SetTextOrDisable. A null sequence or a missing
 * field therefore leaves its box empty and disabled. The constructor calls ShowSequence(null), so
 * the control starts in that empty state.
 */
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using NorveRel.Plate;

namespace Garvanor.Forms.BlastRun
{
	/// <summary>
	/// Shows an aligned (query) sequence's name, accession, length and description, each in a
	/// read-only box that is disabled when it has nothing to show.
	/// </summary>
	[Description("Displays the aligned sequence's name, accession, length and description.")]
	public class AlignedSeqPropertiesControl : XtraUserControl
	{
		private BlastAlignedSequence alignedSeq;
		private readonly TextEdit textBoxName;
		private readonly TextEdit textBoxAccession;
		private readonly TextEdit textBoxLength;
		private readonly TextEdit textBoxDescription;

		public AlignedSeqPropertiesControl()
		{
			var layoutMain = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
			layoutMain.ColumnStyles.Add(new ColumnStyle());
			layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			textBoxName = AddRow(layoutMain, "Name:");
			textBoxAccession = AddRow(layoutMain, "Accession:");
			textBoxLength = AddRow(layoutMain, "Length:");
			textBoxDescription = AddRow(layoutMain, "Description:");
			Controls.Add(layoutMain);
			ShowSequence(null);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public BlastAlignedSequence AlignedSeq
		{
			get { return alignedSeq; }
			set
			{
				// Assigning the same value again skips the refresh.
				if (alignedSeq == value) return;
				alignedSeq = value;
				ShowSequence(alignedSeq);
			}
		}

		private void ShowSequence(BlastAlignedSequence seq)
		{
			SetTextOrDisable(textBoxName, seq?.Name);
			SetTextOrDisable(textBoxAccession, seq?.Accession);
			// The ?. chain means a missing length disables the box like the other fields. "N0"
			// adds group separators and no decimals, so 12345 shows as "12,345" under an English
			// culture.
			SetTextOrDisable(textBoxLength, seq?.Length?.ToString("N0"));
			SetTextOrDisable(textBoxDescription, seq?.Description);
			// Only the name box gets a tooltip, and it is cleared when there is no sequence.
			textBoxName.ToolTip = seq == null ? "" : "SEQ_ID: " + seq.Id;
		}

		private static void SetTextOrDisable(TextEdit box, string text)
		{
			box.Text = text ?? string.Empty;
			// The test uses the raw text, so text made only of spaces still enables the box.
			box.Enabled = !string.IsNullOrEmpty(text);
		}

		private static TextEdit AddRow(TableLayoutPanel layout, string label)
		{
			// The post-increment returns the old count, so the four calls get rows 0 to 3 in call
			// order, and each label shares its row index with its box.
			var row = layout.RowCount++;
			layout.RowStyles.Add(new RowStyle());
			layout.Controls.Add(new LabelControl { Text = label, Anchor = AnchorStyles.Right }, 0, row);
			var box = new TextEdit { Dock = DockStyle.Fill };
			box.Properties.ReadOnly = true;
			layout.Controls.Add(box, 1, row);
			return box;
		}
	}
}
