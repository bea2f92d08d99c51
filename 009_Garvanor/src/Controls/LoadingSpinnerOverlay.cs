using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Qualara.GUI;

namespace Garvanor.Controls
{
	/// <summary>
	/// A spinner overlay that can also stand still as a play button: in PlayButton mode it draws a
	/// round button with a triangle instead of the blades, and a click on it raises
	/// PlayButtonClicked.
	/// </summary>
	public class LoadingSpinnerOverlay : TransparentSpinnerOverlay
	{
		public enum SpinnerMode
		{
			Spinner,
			PlayButton
		}

		public delegate void ModeChangedHandler(object sender, SpinnerMode newMode);

		private SpinnerMode mode = SpinnerMode.Spinner;

		public event EventHandler PlayButtonClicked;

		public event ModeChangedHandler ModeChanged;

		public LoadingSpinnerOverlay(Control parentControl) : base(parentControl)
		{
		}

		public SpinnerMode Mode
		{
			get => mode;
			set
			{
				if (mode == value) return;
				mode = value;
				Invalidate();
				ModeChanged?.Invoke(this, value);
			}
		}

		protected override void AttachEvents(Control control)
		{
			control.MouseClick += parentControl_MouseClick;
			base.AttachEvents(control);
		}

		protected override void DetachEvents(Control control)
		{
			control.MouseClick -= parentControl_MouseClick;
			base.DetachEvents(control);
		}

		public override void Paint(Graphics g)
		{
			if (mode == SpinnerMode.Spinner)
			{
				base.Paint(g);
				return;
			}

			var rect = ScreenRect;
			var smoothing = g.SmoothingMode;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			using (var fill = new SolidBrush(Color.FromArgb(160, LastBladeColor)))
			using (var pen = new Pen(FirstBladeColor, 1.5f))
			{
				g.FillEllipse(fill, rect);
				g.DrawEllipse(pen, rect);
			}
			// The triangle points right, a third of the width from the centre.
			float r = rect.Width / 3f, cx = rect.X + rect.Width / 2f, cy = rect.Y + rect.Height / 2f;
			using (var glyph = new SolidBrush(FirstBladeColor))
			{
				g.FillPolygon(glyph, new[] { new PointF(cx - r / 2, cy - r), new PointF(cx + r, cy), new PointF(cx - r / 2, cy + r) });
			}
			g.SmoothingMode = smoothing;
		}

		private void parentControl_MouseClick(object sender, MouseEventArgs e)
		{
			if (mode == SpinnerMode.PlayButton && Visible && e.Button == MouseButtons.Left && ScreenRect.Contains(e.Location))
			{
				PlayButtonClicked?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
