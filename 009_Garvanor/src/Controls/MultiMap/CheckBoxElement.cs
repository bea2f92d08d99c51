/*
 * A fixed 12 by 12 checkbox whose screen position is its local offset plus its parent's offset.
 * Both Render overloads draw it through MultiMapUtils.RenderCheckbox with the stored highlight
 * flag. The caller supplies the checked state on every call.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Qualara.Common;
using TorleNex.GraphicsDX;

namespace Garvanor.Controls.MultiMap
{
	public class CheckBoxElement
	{
		bool isHighlighted;

		public Point LocalLocation;
		public Point ParentLocation;

		public const int WIDTH = 12;
		public const int HEIGHT = 12;

		public Rectangle ScreenRect
		{
			get
			{
				return new Rectangle(LocalLocation.X + ParentLocation.X, LocalLocation.Y + ParentLocation.Y, WIDTH, HEIGHT);
			}
		}

		public void Render(PaintEventArgs args, bool isChecked)
		{
			var rect = ScreenRect;
			MultiMapUtils.RenderCheckbox(args.Graphics, rect.X, rect.Y, isChecked, isHighlighted, false);
		}

		public void Render(GraphicsDX g, bool isChecked)
		{
			var rect = ScreenRect;
			MultiMapUtils.RenderCheckbox(g, rect.X, rect.Y, isChecked, isHighlighted, false);
		}

		public void Highlight()
		{
			isHighlighted = true;
		}

		public void UnHighlight()
		{
			isHighlighted = false;
		}

		/// <summary>
		/// This is only a hit test against ScreenRect. Nothing is toggled here, so the caller owns
		/// the checked value.
		/// </summary>
		public bool HandleClick(Point p)
		{
			return ScreenRect.Contains(p);
		}
	}
}
