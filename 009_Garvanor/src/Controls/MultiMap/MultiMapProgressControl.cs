using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NorveRel.MultiMap;

namespace Garvanor.Controls.MultiMap
{
	/// <summary>
	/// A thin strip showing how far a multi-map controller's tasks have got, in percent; empty
	/// while the controller is idle.
	/// </summary>
	public class MultiMapProgressControl : Control, IMultiMapView
	{
		private int position;

		public MultiMapProgressControl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
			BackColor = SystemColors.Control;
			ForeColor = Color.SteelBlue;
			Name = nameof(MultiMapProgressControl);
		}

		/// <summary>The percentage shown, 0 to 100.</summary>
		[DefaultValue(0)]
		public int Position
		{
			get => position;
			set
			{
				value = Math.Max(0, Math.Min(100, value));
				if (position == value) return;
				position = value;
				if (ForceRefresh) Refresh(); else Invalidate();
			}
		}

		/// <summary>Repaints at once on each change rather than when the window next paints.</summary>
		[DefaultValue(false)]
		public bool ForceRefresh { get; set; }

		#region IMultiMapView

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IMultiMapControllerBase ParentController { get; set; }

		public MultiMapUpdate SupportedUpdates => MultiMapUpdate.Progress | MultiMapUpdate.Busy;

		public void Update(MultiMapUpdate updates)
		{
			if ((updates & SupportedUpdates) == 0) return;
			var controller = ParentController;
			var progress = controller?.Progress;
			int percent = controller != null && controller.Busy && progress != null ? progress.ProgressPercentage : 0;
			if (InvokeRequired)
			{
				if (IsHandleCreated) BeginInvoke((Action)(() => Position = percent));
				return;
			}
			Position = percent;
		}

		#endregion

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			int width = ClientSize.Width * position / 100;
			if (width <= 0) return;
			using (var brush = new SolidBrush(ForeColor))
			{
				e.Graphics.FillRectangle(brush, 0, 0, width, ClientSize.Height);
			}
		}
	}
}
