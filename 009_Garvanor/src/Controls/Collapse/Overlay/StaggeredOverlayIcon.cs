/*
 * A 16x16 dark blue button placed at (x, 0). It draws three short white strokes at alternating
 * heights, and clicking it sets the panel's display mode to STACKED_STAGGERED.
 */
using System.Drawing;
using Qualara.GUI;
using NorveRel.CommonModels;

namespace Garvanor.Controls.Collapse.Overlay {
	public class StaggeredOverlayIcon : OverlayIcon {
	    public StaggeredOverlayIcon(CollapsePanel panel, int x) {
	        parentPanel = panel;
	        localRect = new Rectangle(x, 0, WIDTH, WIDTH);
	        BackColor = Color.DarkBlue;
	        Name = "Staggered";
	    }

	    public override void Render(Graphics gr, bool isHighlighted, GdiFilter filter) {
	        RenderBase(gr, isHighlighted, filter);
	        var pen = filter.GetPen(Color.White, 2);
	        // The outer strokes sit at y+6 and the middle one at y+8, which makes the zig-zag.
	        gr.DrawLine(pen, localRect.X + 3, localRect.Y + 6, localRect.X + 7, localRect.Y + 6);
	        gr.DrawLine(pen, localRect.X + 8, localRect.Y + 8, localRect.X + 11, localRect.Y + 8);
	        gr.DrawLine(pen, localRect.X + 12, localRect.Y + 6, localRect.X + 14, localRect.Y + 6);
	    }

	    public override void MouseClicked() {
	        parentPanel.DisplayMode = DisplayMode.STACKED_STAGGERED;
	    }
	}
}
