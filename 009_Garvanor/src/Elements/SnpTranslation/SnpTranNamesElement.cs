/*
 * Draws the same grey "Base:" and names block as NamesPanel, but as a plain element that its owner
 * paints. ScreenRectangle moves RectInParent down by ScrollY, and Render skips drawing when the
 * clip rectangle misses it. The labels start 10 pixels below the shifted top and step 40 pixels
 * per line, and Font is static, so it is shared by every instance.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Qualara.GUI;

namespace Garvanor.Elements.SnpTranslation
{
	public class SnpTranNamesElement
	{
		public Rectangle RectInParent;
		public List<string> Names;
		public const int LEFT_PADDING = 10;
		private const int TOP_PADDING = 10;
		private const int PITCH = 40;
		public static Font Font = Globals.FontLabelBold;


		#region externally modified properties
		public double ScrollY;
		/// <summary>
		/// The cast truncates toward zero, e.g. Y 20 with ScrollY -35.6 gives (int)(-15.6) = -15.
		/// </summary>
		public Rectangle ScreenRectangle { get { return new Rectangle(RectInParent.X,(int)(RectInParent.Y+ScrollY),RectInParent.Width,RectInParent.Height); } }
		#endregion

		[UsedImplicitly]
		public SnpTranNamesElement(Rectangle rectInParent, List<string> names)
		{
			RectInParent = rectInParent;
			Names = names;
		}

		public void Render(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			var rect = ScreenRectangle;
			if (!e.ClipRectangle.IntersectsWith(rect))
				return;

			g.DrawFilledRectangle(Pens.Gray, Brushes.LightGray, rect);

			int y = TOP_PADDING+rect.Y;

			g.DrawString("Base:", Font, Brushes.Black, LEFT_PADDING, y);
			y += PITCH;

			foreach (string name in Names)
			{
				g.DrawString(name, Font, Brushes.Gray, LEFT_PADDING, y);
				y += PITCH;
			}

		}

	}
}
