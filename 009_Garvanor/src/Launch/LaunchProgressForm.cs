using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Qualara;
using Qualara.Common;

namespace Garvanor.Launch
{
	/// <summary>
	/// Shows a launch search while it runs (the arguments, and a button that cancels it), or why
	/// the launch could not search. It closes itself once the search has a result or is
	/// cancelled, and leaves its controller when closed.
	/// </summary>
	public class LaunchProgressForm : XtraForm, IGarvanorLaunchView
	{
		private readonly Label labelStatus;
		private readonly TextBox textDetails;
		private readonly Button buttonCancel;
		private bool searchSeen;

		public LaunchProgressForm()
		{
			Text = "Garvanor launch";
			Size = new Size(480, 260);
			StartPosition = FormStartPosition.CenterParent;
			labelStatus = new Label { Name = "labelStatus", Dock = DockStyle.Top, Height = 40, Text = "Searching..." };
			textDetails = new TextBox { Name = "textDetails", Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
			buttonCancel = new Button { Name = "buttonCancel", Dock = DockStyle.Bottom, Text = "Cancel" };
			buttonCancel.Click += (s, e) =>
			{
				if (searchSeen)
					ParentController?.CancelSearch();
				else
					Close();
			};
			Controls.Add(textDetails);
			Controls.Add(labelStatus);
			Controls.Add(buttonCancel);
		}

		public GarvanorLaunchController ParentController { get; set; }

		/// <summary>Shows why the launch could not search, with its arguments; the button closes the form.</summary>
		public void ShowError(string message, string title, string rawArguments, IList<KeyValuePair<string, string>> arguments)
		{
			Text = title;
			labelStatus.Text = message;
			ShowArguments(rawArguments, arguments, null);
			buttonCancel.Text = "Close";
		}

		/// <summary>
		/// The controller's search calls this on its worker thread, maybe before Show has made this
		/// form's handle; so it goes through the main window's thread, as ArgumentsHandler.Update does.
		/// </summary>
		public void Update(LaunchSearchStatus status)
		{
			MainForm.MainFormInstance.UIThread(() =>
			{
				if (IsDisposed)
					return;
				if (status.SearchRunning)
				{
					searchSeen = true;
					// the controller first hands a new form its last launch's failure, if any
					Text = "Garvanor launch";
					buttonCancel.Text = "Cancel";
					labelStatus.Text = "Searching...";
					ShowArguments(status.RawArguments, status.ParsedArguments, null);
				}
				else if (status.Error != null || status.ErrorDetails != null)
				{
					searchSeen = false;
					Text = "Search failed !";
					labelStatus.Text = "Error running the search";
					ShowArguments(status.RawArguments, status.ParsedArguments, status.Error?.FullMessage() ?? status.ErrorDetails.FullMessage);
					buttonCancel.Text = "Close";
				}
				else if (searchSeen)
				{
					// Done (the handler shows the result) or cancelled: closed after the controller
					// has updated all its views, since closing leaves the controller.
					searchSeen = false;
					if (IsHandleCreated)
						BeginInvoke(CloseWhenEnabled);
					else
						Dispose();
				}
			});
		}

		/// <summary>
		/// Mono ignores Close on a form that a modal dialog has disabled (the search form showing
		/// the hits): the form then closes once it is enabled again.
		/// </summary>
		private void CloseWhenEnabled()
		{
			if (Enabled)
				Close();
			else
				EnabledChanged += (s, e) => { if (Enabled) Close(); };
		}

		private void ShowArguments(string rawArguments, IEnumerable<KeyValuePair<string, string>> arguments, string error)
		{
			var lines = new List<string> { rawArguments ?? string.Empty };
			if (arguments != null)
				lines.AddRange(arguments.Select(kv => kv.Key + " = " + kv.Value));
			if (error != null)
				lines.Add(error);
			textDetails.Text = string.Join(Environment.NewLine, lines);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			var controller = ParentController;
			if (controller != null)
			{
				if (searchSeen)
				{
					searchSeen = false;
					controller.CancelSearch();
				}
				controller.DetachView(this);
			}
		}
	}
}
