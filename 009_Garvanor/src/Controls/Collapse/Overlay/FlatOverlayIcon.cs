/*
 * Overlay button that switches its panel to flat display when clicked. It draws three short white
 * dashes across the middle of its 16×16 square.
 */
using System;
using System.Drawing;
using NorveRel.CommonModels;
using Qualara.GUI;

namespace Garvanor.Controls.Collapse.Overlay
{
	public class FlatOverlayIcon : OverlayIcon
	{
		#region Constuctors

		public FlatOverlayIcon( CollapsePanel panel, Int32 x )
		{
			parentPanel = panel;
			localRect = new Rectangle( x, 0, 16, 16 );
			BackColor = Color.DarkBlue;
			Name = "Flat";
		}

		#endregion

		#region Methods
		public override void Render( Graphics gr, Boolean isHighlighted, GdiFilter filter )
		{
			RenderBase( gr, isHighlighted, filter );
			var pen = filter.GetPen( Color.White, 2 );
			// Dashes sit at mid height (y + 8) and span x + 4 to 7, 9 to 11 and 12 to 14, which
			// leaves visible gaps between them.
			gr.DrawLine( pen, localRect.X + 4, localRect.Y + 8, localRect.X + 7, localRect.Y + 8 );
			gr.DrawLine( pen, localRect.X + 9, localRect.Y + 8, localRect.X + 11, localRect.Y + 8 );
			gr.DrawLine( pen, localRect.X + 12, localRect.Y + 8, localRect.X + 14, localRect.Y + 8 );
		}

		public override void MouseClicked()
		{
			parentPanel.DisplayMode = DisplayMode.FLAT;
		}
		#endregion

	}
}
