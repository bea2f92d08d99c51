/*
 * A 16x16 dark blue button placed at (x, 0). It draws three white strokes that step right and
 * down, and clicking it sets the panel's display mode to STACKED.
 */
using System.Drawing;
using Qualara.GUI;
using NorveRel.CommonModels;

namespace Garvanor.Controls.Collapse.Overlay {
	public class StackedOverlayIcon : OverlayIcon {
	    public StackedOverlayIcon(CollapsePanel panel, int x) {
	        parentPanel = panel;
	        localRect = new Rectangle(x, 0, WIDTH, WIDTH);
	        BackColor = Color.DarkBlue;
	        Name = "Stacked";
	    }

	    public override void Render(Graphics gr, bool isHighlighted, GdiFilter filter) {
	        RenderBase(gr, isHighlighted, filter);
	        var pen = filter.GetPen(Color.White, 2);
	        // Each stroke is 3 pixels lower than the one before and starts 2 pixels further right.
	        gr.DrawLine(pen, localRect.X + 4, localRect.Y + 4, localRect.X + 10, localRect.Y + 4);
	        gr.DrawLine(pen, localRect.X + 6, localRect.Y + 7, localRect.X + 11, localRect.Y + 7);
	        gr.DrawLine(pen, localRect.X + 8, localRect.Y + 10, localRect.X + 13, localRect.Y + 10);
	    }

	    public override void MouseClicked() {
	        parentPanel.DisplayMode = DisplayMode.STACKED;
	    }
	}
}
