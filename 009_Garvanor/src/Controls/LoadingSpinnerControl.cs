/*
 * Hosts a LoadingSpinnerOverlay on a transparent control. It forwards Mode and visibility to the
 * overlay and re-raises the overlay's events with this control as the sender.
 */
using System.Windows.Forms;
using Qualara.GUI;
using LandaNor.EngineLib;

namespace Garvanor.Controls
{
	public class LoadingSpinnerControl : TransparentControl
	{
		#region Private Variables

		private readonly LoadingSpinnerOverlay spinner;

		#endregion

		#region Properties and Events

		public LoadingSpinnerOverlay.SpinnerMode Mode
		{
			get { return this.spinner.Mode; }
			set { this.spinner.Mode = value; }
		}

		public LoadingSpinnerOverlay Spinner => this.spinner;

		public event System.EventHandler PlayButtonClicked;

		public event LoadingSpinnerOverlay.ModeChangedHandler ModeChanged;

		#endregion

		#region Public Methods

		public LoadingSpinnerControl()
		{
			// Double buffering is turned off on this control and turned on for the overlay, which
			// draws the spinner.
			this.SetStyle(ControlStyles.DoubleBuffer, false);
			this.spinner = new LoadingSpinnerOverlay(this) { AutoCenter = true, DoubleBuffered = true };

			// These lambdas route the overlay's events through the virtual On methods, so
			// subclasses can intercept them.
			this.spinner.PlayButtonClicked += (s, e) => this.OnPlayButtonClicked(e);
			this.spinner.ModeChanged += (s, e) => this.OnModeChanged(e);
		}

		#endregion

		#region Protected Methods

		protected virtual void OnPlayButtonClicked(System.EventArgs e)
		{
			this.PlayButtonClicked?.Invoke(this, e);
		}

		protected virtual void OnModeChanged(LoadingSpinnerOverlay.SpinnerMode newMode)
		{
			this.ModeChanged?.Invoke(this, newMode);
		}

		protected override void OnVisibleChanged(System.EventArgs e)
		{
			base.OnVisibleChanged(e);
			// Keeps the overlay's visibility matched to this control's.
			this.spinner.Visible = this.Visible;
		}

		#endregion

		#region Non-Public Properties

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams parms = base.CreateParams;
				parms.ExStyle |= 0x20; // Turn on WS_EX_TRANSPARENT
				return parms;
			}
		}

		#endregion
	}
}
