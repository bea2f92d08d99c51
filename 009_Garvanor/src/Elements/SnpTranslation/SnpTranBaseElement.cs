/*
 * Base for items drawn inside a SnpTranslationForm rather than as controls. It holds their
 * rectangle and the hover, selection and name fields, and offers MouseEnter and MouseLeave events
 * that the owner raises after hit-testing a point with IsHit. ScreenRectangle equals RectInParent,
 * so setting Y moves both.
 */
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Annotations;
using Garvanor.Forms;

namespace Garvanor.Elements.SnpTranslation
{
	public abstract class SnpTranBaseElement
	{
		public const int OFFSET_TO_ANNOT_X = 150;

		protected SnpTranslationForm parent;

		public bool IsHighlighted;
		public bool IsSelected;
		public string Name;
		public Rectangle RectInParent;

		public Rectangle ScreenRectangle { get { return RectInParent; } }

		#region externally modified properties
		public int Y { get { return RectInParent.Y; } set { RectInParent.Y = value; } }
		#endregion

		#region mouse events
		public event MouseEventHandler MouseEnter;
		public event MouseEventHandler MouseLeave;
		#endregion
		public bool IsHit(Point p)
		{
			return ScreenRectangle.Contains(p);
		}

		/// <summary>
		/// Raises the event only when a handler is attached.
		/// </summary>
		public void RaiseMouseEnter(object sender, MouseEventArgs e)
		{
			if (MouseEnter != null)
				MouseEnter(sender, e);
		}

		public void RaiseMouseLeave(object sender, MouseEventArgs e)
		{
			if (MouseLeave != null)
				MouseLeave(sender, e);
		}

		public abstract void Render(PaintEventArgs e);
	}
}
