/*
 * Takes the path of a file to write, typed or chosen in a save dialog, and reports each change of
 * the text through FilePathChanged.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace TorleNex.DevEx
{
	/// <summary>
	/// A prompt, a box for a file path and a button that picks the file to write with a save dialog.
	/// The control is ready when the path names a file in a folder that exists.
	/// </summary>
	[Description("Picks the path of a file to write")]
	public class FileBrowserControlEx : XtraUserControl, IAnyFileBrowserControl
	{
		private readonly LabelControl labelPrompt;
		private readonly TextEdit textPath;
		private readonly SimpleButton buttonBrowse;

		public event EventHandler FilePathChanged;

		public FileBrowserControlEx()
		{
			labelPrompt = new LabelControl { Dock = DockStyle.Left, Padding = new Padding(0, 4, 4, 0) };
			textPath = new TextEdit { Dock = DockStyle.Fill };
			buttonBrowse = new SimpleButton { Dock = DockStyle.Right, Width = 30, Text = "..." };
			textPath.TextChanged += (s, e) => FilePathChanged?.Invoke(this, EventArgs.Empty);
			buttonBrowse.Click += buttonBrowse_Click;
			Controls.Add(textPath);
			Controls.Add(buttonBrowse);
			// The path box is added first, so the button and prompt dock to their edges before it
			// fills the rest.
			Controls.Add(labelPrompt);
		}

		[Description("The text before the path box.")]
		public string PromptText
		{
			get => labelPrompt.Text;
			set => labelPrompt.Text = value;
		}

		[Description("The filter of the save dialog, as in FileDialog.Filter.")]
		public string Filter { get; set; } = "All files (*.*)|*.*";

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string FilePath
		{
			get => textPath.Text.Trim();
			set => textPath.Text = value ?? "";
		}

		[Browsable(false)]
		public bool IsReady
		{
			get
			{
				var path = FilePath;
				if (path.Length == 0 || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
					return false;
				// GetFullPath resolves a relative path against the current directory, so "out.csv"
				// is ready when that directory exists; a path ending in a separator, such as
				// "C:\data\", has no file name and is not ready.
				var folder = Path.GetDirectoryName(Path.GetFullPath(path));
				return !string.IsNullOrEmpty(Path.GetFileName(path)) && Directory.Exists(folder);
			}
		}

		private void buttonBrowse_Click(object sender, EventArgs e)
		{
			// The dialog starts from the file name only; OK writes FilePath, which raises
			// FilePathChanged through the box's TextChanged, and Cancel changes nothing.
			using (var dialog = new SaveFileDialog { Filter = Filter, FileName = Path.GetFileName(FilePath) })
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
					FilePath = dialog.FileName;
			}
		}
	}
}
