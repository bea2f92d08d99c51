using System;
using System.Windows.Forms;
using Qualara.Common;

namespace Garvanor.Controls.Collapse
{
	/// <summary>
	/// Zooming the collapse view with the mouse: Alt and a left drag in the sequence area mark a
	/// region (ZoomNucRegion in nucleotides, ZoomPixRegion in pixels, drawn by the container while
	/// IsUserDragging), and releasing the button asks to zoom into it. Alt and a click without a
	/// drag asks to zoom out, with a region of a single position.
	/// </summary>
	public class CollapseZoomController
	{
		private const int DRAG_THRESHOLD = 3;
		private readonly CollapseContainerControl container;
		private bool pressed;
		private int anchorX;
		private int currentX;

		public event EventHandler<ZoomRegionEventArgs> ZoomRequested;
		public event EventHandler IsUserDraggingChanged;

		public CollapseZoomController(CollapseContainerControl container)
		{
			this.container = container;
			container.MouseDown += container_MouseDown;
			container.MouseMove += container_MouseMove;
			container.MouseUp += container_MouseUp;
		}

		/// <summary>True once the pressed mouse has moved past a few pixels.</summary>
		public bool IsUserDragging { get; private set; }

		/// <summary>The marked region in the container's pixels, left to right.</summary>
		public Interval ZoomPixRegion => new Interval(Math.Min(anchorX, currentX), Math.Max(anchorX, currentX));

		/// <summary>The marked region in nucleotides, left to right.</summary>
		public Interval ZoomNucRegion
		{
			get
			{
				int from = container.FromGlobalXtoModel(anchorX), to = container.FromGlobalXtoModel(currentX);
				return new Interval(Math.Min(from, to), Math.Max(from, to));
			}
		}

		private void container_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left || (Control.ModifierKeys & Keys.Alt) == 0 || e.X < CollapseContainerControl.SEQUENCE_AREA_X)
				return;
			pressed = true;
			anchorX = currentX = e.X;
		}

		private void container_MouseMove(object sender, MouseEventArgs e)
		{
			if (!pressed)
				return;
			currentX = Math.Max(e.X, CollapseContainerControl.SEQUENCE_AREA_X);
			if (!IsUserDragging && Math.Abs(currentX - anchorX) >= DRAG_THRESHOLD)
				SetDragging(true);
		}

		private void container_MouseUp(object sender, MouseEventArgs e)
		{
			if (!pressed)
				return;
			pressed = false;
			Interval region;
			if (IsUserDragging)
			{
				region = ZoomNucRegion;
				SetDragging(false);
			}
			else
			{
				var nuc = container.FromGlobalXtoModel(anchorX);
				region = new Interval(nuc, nuc);
			}
			ZoomRequested?.Invoke(this, new ZoomRegionEventArgs(region));
		}

		private void SetDragging(bool dragging)
		{
			IsUserDragging = dragging;
			IsUserDraggingChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
