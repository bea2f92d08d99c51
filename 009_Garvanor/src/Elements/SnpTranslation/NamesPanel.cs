/*
 * Paints a grey box with a bold "Base:" label followed by each entry of Names, starting 10 pixels
 * from the top and stepping 40 pixels per line. Double buffering is turned on in the constructor.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Qualara.GUI;

namespace Garvanor.Elements.SnpTranslation
{
	public class NamesPanel:Panel
	{
		public List<string> Names;
		public const int LEFT_PADDING = 10;
		private const int TOP_PADDING = 10;
		private const int PITCH = 40;

		[UsedImplicitly]
		public NamesPanel(List<string> names)
		{
			Names = names;
			Paint += NamesPanel_Paint;
			Font = Globals.FontLabelBold;
			DoubleBuffered = true;
		}

		private void NamesPanel_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			if (!e.ClipRectangle.IntersectsWith(Bounds))
				return;

			g.DrawFilledRectangle(Pens.Gray, Brushes.LightGray, Bounds);

			int y = TOP_PADDING;

			g.DrawString("Base:", Font, Brushes.Black, LEFT_PADDING, y);
			// With TOP_PADDING 10 and PITCH 40, the first name lands at y 50 and the second at 90.
			y += PITCH;

			foreach (string name in Names)
			{
				g.DrawString(name, Font, Brushes.Gray, LEFT_PADDING, y);
				y += PITCH;
			}

		}

	}
}
