/*
 * Ties an export button, a file picker, a progress bar and a progress label together so that they
 * act as one export workflow. The button's text serves as the state: while it equals the text
 * captured at construction the export is idle, and any other text means an export is running.
 * Clicking while idle deletes any existing file at the chosen path, switches the button to
 * "Cancel", shows the progress display and raises ExportStarted. A second click resets the
 * controls and raises ExportCancelled. Callers report progress through ShowProgress and end the
 * run with ShowComplete.
 */
using System;
using System.IO;
using Qualara.Common;
using TorleNex;
using TorleNex.DevEx;
using System.Windows.Forms;
using TorleNex.ErrorMessageController;

namespace Garvanor.Controls.SyntenyMatrix
{
	public class ExportProgressBarController
	{
		public event EventHandler<ExportStartedEventArgs> ExportStarted;
		public event EventHandler ExportCancelled;

		private readonly IAnyProgressBar progressBar;
		private readonly Control exportButton;
		private readonly IAnyFileBrowserControl fileControl;
		private readonly Qualara.GUI.IAnyLabel progressLabel;
		private readonly IErrorMessageController error;

		private readonly string defaultButtonText;

		public string FilePath => fileControl.FilePath;
		private bool _enabled = true;

		public ExportProgressBarController(IAnyProgressBar progressBar, Control exportButton,
			IAnyFileBrowserControl fileControl, Qualara.GUI.IAnyLabel progressLabel, IErrorMessageController error)
		{
			this.progressBar = progressBar;
			this.exportButton = exportButton;
			this.fileControl = fileControl;
			this.progressLabel = progressLabel;
			this.error = error;

			// Captured once; every idle-versus-running check compares the current button text
			// against this value, so the button text must not be changed from outside.
			defaultButtonText = exportButton.Text;

			exportButton.Click += exportButton_Click;
			// The button stays disabled until the file control raises FilePathChanged with a ready
			// path.
			exportButton.Enabled = false;

			fileControl.FilePathChanged += fileControl_FilePathChanged;
			progressLabel.Visible = false;
		}

		public void ShowProgress(int value, int maximum, int rowCount)
		{
			ShowProgress(true, value, maximum, rowCount);
		}

		public void HideProgress()
		{
			ShowProgress(false, 0, 100, 0);
		}

		public void ShowComplete()
		{
			ResetExport();
		}

		public bool Enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled != value)
				{
					_enabled = value;

					// The picker is only re-enabled while idle. The button stays enabled during a
					// run even without a ready path, so the running export can still be cancelled.
					fileControl.Enabled = value && exportButton.Text == defaultButtonText;
					exportButton.Enabled = value && (fileControl.IsReady || exportButton.Text != defaultButtonText);
				}
			}
		}

		private void fileControl_FilePathChanged(object sender, EventArgs e)
		{
			exportButton.Enabled = fileControl.IsReady;
		}

		private void exportButton_Click(object sender, EventArgs e)
		{
			try
			{
				if (Equals(exportButton.Text, defaultButtonText))
				{
					var filePath = fileControl.FilePath;
					// Any existing file at the target path is removed before ExportStarted is
					// raised. If the delete throws, the button text has not changed yet, so the
					// controls remain idle.
					if (File.Exists(filePath)) { File.Delete(filePath); }

					exportButton.Text = "Cancel";
					fileControl.Enabled = false;
					ShowProgress(true, 0, 100, 0);
					ExportStarted?.Invoke(this, new ExportStartedEventArgs(filePath));
				}
				else
				{
					ResetExport();
					ExportCancelled?.Invoke(this, new EventArgs());
				}
			}
			catch (Exception exception)
			{
				// The exception is handed to the error controller and is not rethrown, so the
				// click handler returns normally.
				error.AddErrors(new IErrorMessage[] { new SimpleErrorMessage(exception.Message, exception.ToString(), ErrorSeverity.Error) });
			}
		}

		private void ResetExport()
		{
			exportButton.Text = defaultButtonText;
			HideProgress();
			// Restores the picker according to the Enabled property instead of always turning it
			// on.
			fileControl.Enabled = _enabled;
		}

		private void ShowProgress(bool visible, int value, int maximum, int rowCount)
		{
			var label = string.Empty;
			if (visible)
			{
				// Example: value 25, maximum 200, rowCount 1500 gives "1,500 rows, 12% done"
				// (25*100/200 is truncated by integer division). With rowCount 0 the label is ",
				// 12% done". A value or maximum of 0 gives "Exporting...".
				if (value > 0 && maximum > 0)
				{
					if (rowCount > 0)
					{
						label = $"{rowCount:N0} rows";
					}

					label += $", {value * 100 / maximum}% done";
				}
				else
				{
					label = "Exporting...";
				}
			}
			else
			{
				// Hiding resets the bar to 0 of 100, so the next time it is shown it does not
				// start from stale values.
				value = 0;
				maximum = 100;
			}

			// Each property is assigned only when it differs, which avoids redundant updates on
			// every progress call.
			if (progressLabel.Visible != visible) { progressLabel.Visible = visible; }
			if (progressLabel.Text != label) { progressLabel.Text = label; }
			if (progressBar.Visible != visible) { progressBar.Visible = visible; }
			if (progressBar.Maximum != maximum) { progressBar.Maximum = maximum; }
			if (progressBar.Position != value) { progressBar.Position = value; }
		}
	}

	/// <summary>
	/// Carries the path that was read from the picker at the moment of the click.
	/// </summary>
	public struct ExportStartedEventArgs
	{
		public readonly string ExportFileName;
		public ExportStartedEventArgs(string exportFileName)
		{
			ExportFileName = exportFileName;
		}
	}
}
