/*
 * Dialog collecting a pixel width, height and PNG file path, read through ImgWidth, ImgHeight and
 * FullPath after OK. The incoming sizes are clamped into 1 to 20000. OK is refused while the path
 * is blank.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Garvanor.Controls.SyntenyMatrix
{
	/// <summary>
	/// Asks for the size of an image to export and the file to write it to.
	/// </summary>
	public class ExportImageForm : XtraForm
	{
		private readonly NumericUpDown numericWidth;
		private readonly NumericUpDown numericHeight;
		private readonly TextBox textPath;

		public ExportImageForm(int width, int height, string fullPath = null)
		{
			Text = "Export Image";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = false;
			ClientSize = new Size(380, 132);

			// NumericUpDown rejects a Value outside Minimum..Maximum, so the size is clamped:
			// width 0 becomes 1 and 30000 becomes 20000. Minimum and Maximum come before Value in
			// the initializer for the same reason.
			numericWidth = new NumericUpDown { Location = new Point(90, 12), Width = 80, Minimum = 1, Maximum = 20000, Value = Math.Max(1, Math.Min(20000, width)) };
			numericHeight = new NumericUpDown { Location = new Point(90, 40), Width = 80, Minimum = 1, Maximum = 20000, Value = Math.Max(1, Math.Min(20000, height)) };
			textPath = new TextBox { Location = new Point(90, 68), Width = 240, Text = fullPath ?? string.Empty };
			var buttonBrowse = new Button { Text = "...", Location = new Point(336, 67), Width = 32 };
			buttonBrowse.Click += (s, e) =>
			{
				using (var dialog = new SaveFileDialog { Filter = "PNG image (*.png)|*.png", FileName = textPath.Text })
				{
					// The save dialog starts from the current path text and replaces it only when
					// the user confirms.
					if (dialog.ShowDialog(this) == DialogResult.OK) textPath.Text = dialog.FileName;
				}
			};
			var buttonOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(212, 100) };
			var buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(293, 100) };
			buttonOk.Click += (s, e) =>
			{
				// Resetting DialogResult to None keeps the form open, so a blank or whitespace
				// path never returns OK.
				if (string.IsNullOrWhiteSpace(textPath.Text)) DialogResult = DialogResult.None;
			};

			Controls.AddRange(new Control[]
			{
				new Label { Text = "Width:", Location = new Point(12, 14), AutoSize = true }, numericWidth,
				new Label { Text = "Height:", Location = new Point(12, 42), AutoSize = true }, numericHeight,
				new Label { Text = "File:", Location = new Point(12, 71), AutoSize = true }, textPath, buttonBrowse,
				buttonOk, buttonCancel
			});
			AcceptButton = buttonOk;
			CancelButton = buttonCancel;
		}

		public int ImgWidth => (int)numericWidth.Value;

		public int ImgHeight => (int)numericHeight.Value;

		/// <summary>
		/// Resolved on every read: a relative entry is resolved against the current directory, and
		/// text that is not a valid path throws here.
		/// </summary>
		public string FullPath => Path.GetFullPath(textPath.Text);
	}
}
