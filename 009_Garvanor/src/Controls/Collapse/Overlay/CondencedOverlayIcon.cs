/*
 * Overlay button that switches its panel to stacked-condensed display when clicked. Only the base
 * background is drawn.
 */
using System;
using System.Drawing;
using NorveRel.CommonModels;
using Qualara.GUI;

namespace Garvanor.Controls.Collapse.Overlay
{
	public class CondencedOverlayIcon : OverlayIcon
	{
		#region Constructors

		public CondencedOverlayIcon( CollapsePanel panel, Int32 x )
		{
			parentPanel = panel;
			// The caller's x places this icon beside the others along the panel's top edge.
			localRect = new Rectangle( x, 0, 16, 16 );
			BackColor = Color.DarkBlue;
			Name = "Condenced";
		}
		#endregion

		#region Methods
		public override void Render( Graphics gr, Boolean isHighlighted, GdiFilter filter )
		{
			RenderBase( gr, isHighlighted, filter );
		}

		public override void MouseClicked()
		{
			parentPanel.DisplayMode = DisplayMode.STACKED_CONDENSED;
		}
		#endregion

	}
}
