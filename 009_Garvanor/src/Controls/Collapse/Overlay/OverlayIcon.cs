/*
 * Base class for 16-pixel icon buttons in the panel overlay. Each subclass constructor sets
 * parentPanel, localRect, BackColor and Name. Render draws a glyph over RenderBase's button, and
 * MouseClicked changes the panel.
 */
using System.Drawing;
using System;
using Qualara.GUI;

namespace Garvanor.Controls.Collapse.Overlay {
	public abstract class OverlayIcon {
	    public Color BackColor;

	    protected CollapsePanel parentPanel;

	    public const int WIDTH = 16;

	    protected Rectangle localRect;

	    public string Name;

	    public abstract void Render(Graphics gr, bool isHighlighted, GdiFilter filter);

	    public abstract void MouseClicked();

	    protected OverlayIcon() { }

	    /// <summary>
	    /// When highlighted, the colour's saturation is halved and its lightness is doubled, capped
	    /// at 1. A lightness of 0.3 becomes 0.6, and 0.7 becomes 1.0.
	    /// </summary>
	    public virtual void RenderBase(Graphics gr, bool isHighlighted, GdiFilter filter) {
	        var rect = new Rectangle(localRect.X, localRect.Y, localRect.Width, localRect.Height);

	        if (isHighlighted) {
	            double h, s, l;
	            BackColor.ToHSL(out h, out s, out l);
	            var hilightColor = GraphUtil.FromHSLA(h, s / 2, Math.Min(1.0, l * 2), 1);

	            gr.DrawShinyButton(rect, hilightColor, 3, "", filter);
	            return;
	        }

	        gr.DrawShinyButton(rect, BackColor, 3, "", filter);
	    }

	    public virtual bool IsHit(Point p) {
	        return localRect.Contains(p);
	    }
	}
}
