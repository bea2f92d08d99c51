/*
 * Lays out a map set id box, a Flush button and a read-only result box at fixed positions. Flush
 * checks the id, then calls FlushCache on ManageCacheDao, which the caller must set before the
 * button is used. It then writes either a summary of the returned statistics or the error text
 * into the result box.
 */
using System;
using System.Text;
using System.Windows.Forms;
using EvtaTo.Admin;
using Qualara.Db;

namespace Garvanor.Forms
{
	/// <summary>
	/// Flushes the server's cache, for one map set when its id is given and whole otherwise, and
	/// shows the cache statistics that the server answers with.
	/// </summary>
	public class ManageCacheForm : DevExpress.XtraEditors.XtraForm
	{
		private readonly TextBox textMapSetId = new TextBox { Left = 110, Top = 10, Width = 120 };
		private readonly TextBox textResult = new TextBox { Left = 10, Top = 40, Width = 400, Height = 170, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };

		public WebManageCacheDao ManageCacheDao { get; set; }

		public ManageCacheForm()
		{
			Text = "Server cache";
			StartPosition = FormStartPosition.CenterParent;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = false;
			ClientSize = new System.Drawing.Size(420, 255);
			var label = new Label { Text = "Map set id:", Left = 10, Top = 13, Width = 95 };
			var flush = new Button { Text = "Flush", Left = 240, Top = 8, Width = 80 };
			var close = new Button { Text = "Close", Left = 330, Top = 220, Width = 80, DialogResult = DialogResult.OK };
			flush.Click += buttonFlush_Click;
			Controls.AddRange(new Control[] { label, textMapSetId, flush, textResult, close });
			AcceptButton = close;
		}

		private void buttonFlush_Click(object sender, EventArgs e)
		{
			// Without a DAO, nothing is sent and only the message is shown.
			if (ManageCacheDao == null)
			{
				textResult.Text = "The server cache cannot be reached.";
				return;
			}
			// An empty or blank box keeps NumId.INVALID_ID, and the summary line then reports a
			// flush of the whole cache.
			var id = NumId.INVALID_ID;
			if (textMapSetId.Text.Trim().Length > 0)
			{
				// Text such as "12a", or a number outside the int range, is rejected before any
				// call is made.
				if (!int.TryParse(textMapSetId.Text.Trim(), out int value))
				{
					textResult.Text = "The map set id must be a number; leave it empty to flush the whole cache.";
					return;
				}
				id = new NumId(value);
			}
			try
			{
				var response = ManageCacheDao.FlushCache(id);
				// IsValid decides between the two summaries, so a parsed id always gets the map
				// set wording.
				var sb = new StringBuilder(id.IsValid ? $"Flushed map set {id}." : "Flushed the whole cache.").AppendLine();
				// A null response leaves just the summary line.
				if (response != null)
				{
					sb.AppendLine($"Keys: {response.KeyCount}");
					// The byte counts are formatted with group separators and no decimals.
					sb.AppendLine($"Used memory: {response.UsedMemoryBytes:N0} bytes");
					sb.AppendLine($"Process memory: {response.ProcessMemoryUsageBytes:N0} bytes (peak {response.ProcessPeakMemoryUsageBytes:N0})");
				}
				textResult.Text = sb.ToString();
			}
			catch (Exception ex)
			{
				// Any failure is shown in the result box, and the form stays open so the flush can
				// be retried.
				textResult.Text = "Flushing failed: " + ex.Message;
			}
		}
	}
}
