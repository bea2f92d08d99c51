/*
 * Builds a fixed-size dialog in code from one server record: a read-only text box filled from
 * whichever fields are present, above a bottom bar with Close and, only for a non-empty update
 * address, a link that opens that address.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using NorveRel.Version;

namespace Garvanor.Forms
{
	/// <summary>
	/// Shows the latest version that the server reports: its version number, the latest data
	/// load, and a link to the application update when the server gives one.
	/// </summary>
	public class VersionInfoForm : DevExpress.XtraEditors.XtraForm
	{
		public VersionInfoForm(VersionInfo versionInfo)
		{
			Text = "Latest version";
			StartPosition = FormStartPosition.CenterParent;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = false;
			ClientSize = new System.Drawing.Size(420, 180);

			var sb = new StringBuilder();
			// Each part is skipped when it is missing, so a null record gives an empty box rather
			// than an exception.
			if (versionInfo?.Version != null)
				sb.Append("Server version: ").Append(versionInfo.Version).Append(Environment.NewLine);
			if (versionInfo?.LatestProcessRun != null)
				sb.Append("Latest data loaded at: ").Append(versionInfo.LatestProcessRun.DateCreated.ToString("g"))
					.Append(Environment.NewLine).Append(versionInfo.LatestProcessRun.Description);
			var text = new TextBox { Multiline = true, ReadOnly = true, Text = sb.ToString(), Dock = DockStyle.Fill };

			var bottom = new Panel { Dock = DockStyle.Bottom, Height = 36 };
			var close = new Button { Text = "Close", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right | AnchorStyles.Top };
			// Placed using the panel's width before the panel is docked, so with the default sizes
			// x = 200 - 75 - 8 = 117; the Right anchor then moves the button as the docked panel
			// widens.
			close.Location = new System.Drawing.Point(bottom.Width - close.Width - 8, 6);
			bottom.Controls.Add(close);
			string url = versionInfo?.ApplicationUpdateUrl;
			if (!string.IsNullOrEmpty(url))
			{
				var link = new LinkLabel { Text = "Download the update", AutoSize = true, Location = new System.Drawing.Point(8, 10) };
				link.LinkClicked += (s, e) => Process.Start(url);
				bottom.Controls.Add(link);
			}
			// Added before the bottom panel: docking starts from the last added control, so the
			// panel takes the bottom strip and the text box fills the rest.
			Controls.Add(text);
			Controls.Add(bottom);
			AcceptButton = close;
		}
	}
}
