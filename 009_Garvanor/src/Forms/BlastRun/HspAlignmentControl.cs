/*
 * Shows the alignment text of the selected HSPs in a scrollable monospaced text control and
 * highlights one column on request. Each data change from the controller calls ShowAlignment. That
 * method loads the text and counts the leading whitespace of its second line into extraChars.
 * HighlightAlignmentColumn then adds this offset so that alignment positions land on text columns,
 * and it can scroll the column into view.
 */
using System;
using Qualara.Collections.Generic;
using Qualara.Common;
using NorveRel.Plate;
using DevExpress.XtraEditors;
using ServiceStack;
using System.ComponentModel;
using System.Collections.Generic;

namespace Garvanor.Forms.BlastRun {

	[Description("Displays the current HSP alignment as a block of text")]
	public partial class HspAlignmentControl : XtraUserControl, IBlastView {

		int extraChars; // extra chars (mainly white space at the start of the lines)

		public HspAlignmentControl() {
			InitializeComponent();

			this.textControlAlignment.LinesText = "(loading...)";
			this.extraChars = 0;
		}

		public void HandleDataChanged(BlastHitDetailsController.Items loadedItems, BlastHitDetailsController.Items selectedItems) {
			ShowAlignment();
		}

		void ShowAlignment() {
			if (Controller == null)
				return;

			// Only the first alignment returned by FirstNonDefault is shown, using its Value.
			string text = Controller.GetAlignmentsForSelectedHsps().FirstNonDefault().Value;
			if (string.IsNullOrEmpty(text)) {
				textControlAlignment.LinesText = "(alignment not available)";
			} else {
				textControlAlignment.LinesText = text;
			}

			// determine extraChars
			IEnumerator<string> linesEnum = textControlAlignment.Lines.GetEnumerator();
			if (!linesEnum.MoveNext())
				return;
			// Fewer than two lines, or an empty second line, leaves extraChars at its previous
			// value.
			if (!linesEnum.MoveNext())
				return;

			String middleAlignment = linesEnum.Current;
			if (string.IsNullOrEmpty(middleAlignment))
				return;

			// Example: a second line of "    ||| |" gives extraChars 4.
			extraChars = 0;
			while (extraChars < middleAlignment.Length) {
				if (!Char.IsWhiteSpace(middleAlignment[extraChars]))
					break;
				extraChars++;
			}
		}

		public void HighlightAlignmentColumn(int column, bool scrollIntoView = false) {

			// Negative columns are passed through without adding the offset.
			if (column < 0) {
				textControlAlignment.HighlightedColumn = column;
				return;
			}

			column += extraChars;

			if (textControlAlignment.HighlightedColumn != column) {
				textControlAlignment.HighlightedColumn = column;

				if (scrollIntoView) {
					// AutoScrollPosition reads back as negative coordinates, so it is negated here
					// to get the visible left edge in pixels; it is set with positive values.
					int viewLeft = -scrollPanel.AutoScrollPosition.X;
					int viewWidth = scrollPanel.Width;
					int columnOffset = (int)textControlAlignment.GetColumnOffset(column);
					int maxLeft = textControlAlignment.Padding.Left + textControlAlignment.Width - viewWidth;
					// Scrolls only when the column is outside the visible range, and then centres
					// it, clamped between 0 and maxLeft.
					if (!(columnOffset > viewLeft && columnOffset < Math.Min(maxLeft, viewLeft + viewWidth))) {
						scrollPanel.AutoScrollPosition = new System.Drawing.Point(
							Math.Max(0, Math.Min(maxLeft, columnOffset - viewWidth / 2)),
							-scrollPanel.AutoScrollPosition.Y);
					}
				}
			}
		}

		public void HandleBusyChanged(BlastHitDetailsController.Items busyItems) {
			// The control stays disabled while any item is busy.
			Enabled = busyItems == BlastHitDetailsController.Items.None;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public BlastHitDetailsController Controller { get; set; }
	}
}
