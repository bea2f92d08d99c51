/*
 * Holds the current balloon for a control. Swapping the balloon disposes the old one, resizes the
 * new one and repaints both areas. Painting asks the balloon to draw itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Qualara.GUI;

namespace LandaNor.Balloon.BalloonContainer
{
	public class BalloonHostHelper
	{
		public Control DrawingControl { get; set; }

		public bool IsVisible { get; set; }
		private Balloon balloon;

		public Balloon Balloon
		{
			get => balloon;
			set
			{
				// The old area is read before the swap, so the space the departing balloon covered
				// is repainted too.
				var oldDirty = Rectangle.Empty;
				if (balloon != null)
					oldDirty = balloon.DirtyRect;
				var oldBalloon = balloon;
				balloon = value;
				// Assigning the same instance again skips the dispose but still resizes and
				// repaints it.
				if (oldBalloon != null && !Object.Equals(balloon, oldBalloon))
					oldBalloon.Dispose();
				

				if (balloon != null)
				{
					IsVisible = true;
					balloon.UpdateBalloonSize(null);
				}
				else IsVisible = false;
				// repaint
				if (DrawingControl != null)
				{
					var newDirty = Rectangle.Empty;
					if (balloon != null)
						newDirty = balloon.DirtyRect;
					var dirty = GraphicsExtension.SafeUnion(oldDirty, newDirty);
					if (!dirty.IsEmpty)
						DrawingControl.Invalidate(dirty);
				}
			}
		}

		public void RenderBalloon(PaintEventArgs args)
		{
			if (balloon != null)
			{
				// A true result means the balloon wants another frame, so its area is invalidated
				// again.
				bool refresh = balloon.Render(args);
				if (refresh && DrawingControl != null)
				{
					var dirty = balloon.DirtyRect;
					DrawingControl.Invalidate(dirty);
				}
			}
		}
	}
}
