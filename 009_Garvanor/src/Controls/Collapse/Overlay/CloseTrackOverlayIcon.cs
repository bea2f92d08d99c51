/*
 * Overlay button drawn as a 16×16 dark red square crossed by a white X. Clicking it hides the
 * panel it was created for.
 */
using System;
using System.Drawing;
using NorveRel.CommonModels;
using Qualara.GUI;

namespace Garvanor.Controls.Collapse.Overlay
{
	public class CloseTrackOverlayIcon : OverlayIcon
	{
		public CloseTrackOverlayIcon( CollapsePanel panel )
		{
			parentPanel = panel;
			localRect = new Rectangle( 0, 0, 16, 16 );
			this.BackColor = Color.DarkRed;
			this.Name = "Close";
		}

		public override void Render( Graphics gr, Boolean isHighlighted, GdiFilter filter )
		{
			RenderBase( gr, isHighlighted, filter );
			using( var pen = new Pen( Color.White, 2.0f ) )
			{
				// Both diagonals are inset 4 pixels from the corners, for example from (4,12) to
				// (12,4) and from (4,4) to (12,12).
				gr.DrawLine( pen, localRect.X + 4, localRect.Bottom - 4,
					localRect.Right - 4, localRect.Y + 4 );

				gr.DrawLine( pen, localRect.X + 4, localRect.Y + 4,
					localRect.Right - 4, localRect.Bottom - 4 );
			}
		}

		public override void MouseClicked()
		{
			// A null panel makes the click do nothing.
			if( parentPanel != null )
				parentPanel.Hide();
		}
	}
}
