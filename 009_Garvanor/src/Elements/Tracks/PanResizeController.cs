/*
 * Decides whether a mouse drag on a control is a pan or a squeeze and raises the matching event on
 * every move. Movement along the axis chosen by isHorizontal means pan, and movement across it
 * means squeeze. Until the choice locks, each move is judged again from the total offset since the
 * press. A tie raises nothing, and releasing the button resets both the press point and the state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garvanor.Elements.Tracks
{
	public class PanResizeController
	{
		private enum State
		{
			NotDefined,
			Squeeze,
			Pan
		}

		private const int DECISION_SHIFT = 5;

		public event MouseEventHandler Pan;
		public event MouseEventHandler Squeeze;

		private bool isHorizontal;
		private int snapDistance;
		private Control control;
		private Point mouseDownPoint;

		public bool PanOnly;

		private State state;

		public PanResizeController(bool isHorizontal, int snapDistance, Control control)
		{
			this.isHorizontal = isHorizontal;
			this.snapDistance = snapDistance;
			this.control = control;

			control.MouseMove += control_MouseMove;
			control.MouseDown += control_MouseDown;
			control.MouseUp += control_MouseUp;
		}

		private void control_MouseDown(object sender, MouseEventArgs e)
		{
			// Point.Empty stands for "no button down", and that is what lets MouseMove ignore
			// hovering.
			mouseDownPoint = e.Location;
		}

		private void control_MouseUp(object sender, MouseEventArgs e)
		{
			mouseDownPoint = Point.Empty;
			state = State.NotDefined;
		}

		private void control_MouseMove(object sender, MouseEventArgs e)
		{
			if (!mouseDownPoint.IsEmpty)
			{
				Point p = e.Location;
				// p is the total offset from the press point, not the step since the last move.
				p.Offset(-mouseDownPoint.X, -mouseDownPoint.Y);

				if (state == State.Squeeze)
				{
					Squeeze(sender, e);
				}
				else if (state == State.Pan)
				{
					Pan(sender, e);
				}
				else
				{
					int compPoint = Math.Abs(isHorizontal ? p.X : p.Y);
					int other = Math.Abs(isHorizontal ? p.Y : p.X);

					// PanOnly forces pan. Pan locks once the cross-axis offset exceeds 5 px, and
					// squeeze locks once the main-axis offset does. For example, a horizontal drag
					// of (20, 3) pans without locking, while (20, 8) pans and locks.
					if (PanOnly || compPoint > other)
					{
						Pan(sender, e);
						if (other > DECISION_SHIFT)
						{
							state = State.Pan;
						}
					}
					else if (compPoint < other)
					{
						Squeeze(sender, e);
						if (compPoint > DECISION_SHIFT)
						{
							state = State.Squeeze;
						}
					}
				}
			}
		}
	}
}
