using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Garvanor
{
	/// <summary>
	/// A modal box that runs a background worker once it is shown, shows its progress (a moving bar
	/// until a percentage comes), and lets the user cancel it. It closes itself when the worker
	/// finishes, cancelled or not; callers may close it first.
	/// </summary>
	public class ThreadCancelForm : XtraForm
	{
		private readonly BackgroundWorker worker;
		private readonly object argument;
		private readonly ProgressBar progressBar;
		private readonly Button buttonCancel;

		/// <summary>Runs the given worker with the argument.</summary>
		public ThreadCancelForm(string title, BackgroundWorker worker, object argument)
		{
			this.worker = worker ?? throw new ArgumentNullException(nameof(worker));
			this.argument = argument;
			worker.WorkerSupportsCancellation = true;
			worker.RunWorkerCompleted += worker_RunWorkerCompleted;

			Text = title;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			ControlBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(320, 80);

			progressBar = new ProgressBar { Location = new Point(12, 12), Size = new Size(296, 20), Minimum = 0, Maximum = 100, Style = ProgressBarStyle.Marquee };
			buttonCancel = new Button { Text = "Cancel", Location = new Point(233, 44), Size = new Size(75, 24) };
			buttonCancel.Click += buttonCancel_Click;
			Controls.Add(progressBar);
			Controls.Add(buttonCancel);
			CancelButton = buttonCancel;
		}

		/// <summary>Makes a worker that runs these handlers and reports progress.</summary>
		public ThreadCancelForm(string title, DoWorkEventHandler doWork, ProgressChangedEventHandler progress,
			RunWorkerCompletedEventHandler completed, object argument)
			: this(title, CreateWorker(doWork, progress, completed), argument)
		{
		}

		private static BackgroundWorker CreateWorker(DoWorkEventHandler doWork, ProgressChangedEventHandler progress,
			RunWorkerCompletedEventHandler completed)
		{
			var worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
			if (doWork != null) worker.DoWork += doWork;
			if (progress != null) worker.ProgressChanged += progress;
			if (completed != null) worker.RunWorkerCompleted += completed;
			return worker;
		}

		/// <summary>Shows the percentage done.</summary>
		public void SetProgress(int percent)
		{
			progressBar.Style = ProgressBarStyle.Continuous;
			progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, percent));
		}

		/// <summary>Shows a bar that fills with the percentage, instead of the moving one shown until then.</summary>
		public void SetContinuousProgressBar()
		{
			progressBar.Style = ProgressBarStyle.Continuous;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			if (!worker.IsBusy)
			{
				worker.RunWorkerAsync(argument);
			}
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			buttonCancel.Enabled = false;
			buttonCancel.Text = "Cancelling";
			if (worker.IsBusy)
			{
				worker.CancelAsync();
			}
			else
			{
				Close();
			}
		}

		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			worker.RunWorkerCompleted -= worker_RunWorkerCompleted;
			if (!IsDisposed)
			{
				Close();
			}
		}
	}
}
