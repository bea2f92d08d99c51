/*
 * Joins the items with newlines into a read-only multiline box that does not wrap. Below it, a
 * bottom strip holds a Close button, which both Enter and Escape trigger. A null list shows an
 * empty box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Garvanor.Forms
{
	/// <summary>
	/// Shows a list of names, one a line, in a read-only box that they can be copied from.
	/// </summary>
	public class ListForm : DevExpress.XtraEditors.XtraForm
	{
		public ListForm(IEnumerable<string> items)
		{
			Text = "List";
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new System.Drawing.Size(300, 400);
			var text = new TextBox
			{
				Multiline = true,
				ReadOnly = true,
				ScrollBars = ScrollBars.Both,
				WordWrap = false,
				Dock = DockStyle.Fill,
				Text = items == null ? string.Empty : string.Join(Environment.NewLine, items)
			};
			var bottom = new Panel { Dock = DockStyle.Bottom, Height = 36, Width = ClientSize.Width };
			var close = new Button { Text = "Close", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right | AnchorStyles.Top };
			// The button sits 8 pixels in from the right edge of the 300-pixel client area; with
			// the default button width of 75 that puts it at x = 217. Its right anchor keeps it
			// there when the form is resized.
			close.Location = new System.Drawing.Point(ClientSize.Width - close.Width - 8, 6);
			bottom.Controls.Add(close);
			// The fill box is added before the bottom panel, so docking gives the panel its strip
			// first and the box fills what is left.
			Controls.Add(text);
			Controls.Add(bottom);
			AcceptButton = close;
			CancelButton = close;
		}
	}
}
