/*
 * Draws a strip along the top of a CollapsePanel: a shape with a rounded right end that holds a
 * close icon, one icon per requested display mode, and the panel's label. The strip's width
 * depends on the label's measured pixel width, which needs a Graphics. So the width is computed on
 * the first Render, and until then LocalRect.Width stays 0. Hit tests check points against the
 * whole strip, the name plate, and each icon in turn.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using Qualara.GUI;
using System.Linq;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Garvanor.Controls.Collapse.Overlay {
	public class IconOverlay {
	    /// <summary>
	    /// The label is drawn at this x offset, so the strip's width is 80 plus the label's pixel
	    /// width.
	    /// </summary>
	    private const int NAME_OFFSET_X = 80;

	    private const int HEIGHT = 16;

	    private const int NAME_OFFSET_Y = 1;

	    private const int SHADOW_OFFSET = 4;

	    /// <summary>
	    /// Starts as 0x16 and gets its width on the first Render.
	    /// </summary>
	    public Rectangle LocalRect;

	    private readonly CollapsePanel hostPanel;

	    private readonly List<OverlayIcon> icons = new List<OverlayIcon>();

	    public bool IsOn;

	    /// <summary>
	    /// Zero means the label has not been measured yet; CalcWidth refuses to run in that state.
	    /// </summary>
	    private int labelPixLength;

	    public Rectangle DirtyRect {
	        get {
	            // Before the first Render the width is 0, so a 1000-pixel area is used instead.
	            var width = LocalRect.Width;
	            if (width == 0) {
	                width = 1000;
	            }

	            // The extra Height covers the arc that extends past Right, and the 8 pixels cover
	            // the shadow. A 200x16 strip at the origin gives 224x24.
	            return new Rectangle(LocalRect.X, LocalRect.Y, width + 8 + LocalRect.Height, LocalRect.Height + 8);
	        }
	    }

	    public Rectangle MinDisplayRect {
	        get {
	            var res = LocalRect;
	            // Adds the 4-pixel shadow on both axes, so 200x16 becomes 204x20.
	            return new Rectangle(res.X, res.Y, res.Width + SHADOW_OFFSET, res.Height + SHADOW_OFFSET);
	        }
	    }

	    public IconOverlay(CollapsePanel panel, IEnumerable<NorveRel.CommonModels.DisplayMode> modes) {
	        hostPanel = panel;
	        // The close icon is added first, so HighlightIcon checks it before the mode icons.
	        icons.Add(new CloseTrackOverlayIcon(panel));
	        var x = 18;
	        foreach (var mode in modes) {
	            switch (mode) {
	                case NorveRel.CommonModels.DisplayMode.STACKED:
	                    icons.Add(new StackedOverlayIcon(panel, x));
	                    break;
	                case NorveRel.CommonModels.DisplayMode.STACKED_STAGGERED:
	                    icons.Add(new StaggeredOverlayIcon(panel, x));
	                    break;
	                case NorveRel.CommonModels.DisplayMode.STACKED_CONDENSED:
	                    icons.Add(new CondencedOverlayIcon(panel, x));
	                    break;
	                case NorveRel.CommonModels.DisplayMode.FLAT:
	                    icons.Add(new FlatOverlayIcon(panel, x));
	                    break;
	            }

	            // x advances for every mode, including unmatched ones, which leave a gap. For
	            // example, modes STACKED and FLAT are placed at 18 and 36.
	            x += 18;
	        }

	        LocalRect = new Rectangle(0, 0, 0, HEIGHT);
	    }

	    public void Render(ColPanelPaintRequest e) {
	        var filterStruct = new FilterParameters();
	        filterStruct.Alpha = e.OverlayAlpha;
	        using (var filter = new GdiFilter(filterStruct)) {
	            // Measured only once, on the first paint, because measuring needs e.Graphics.
	            if (labelPixLength == 0) {
	                labelPixLength = (int) e.Graphics.MeasureString(hostPanel.LabelText, Globals.FontLabel).Width;
	                LocalRect.Width = CalcWidth();
	            }

	            var gr = e.Graphics;

	            // The outline is the top edge, then a half-circle of diameter Height centred on
	            // Right, then the bottom and left edges. The arc reaches Height/2 past Right.
	            var shape = new GraphicsPath();
	            shape.AddLine(LocalRect.X, LocalRect.Y, LocalRect.Right, LocalRect.Y);
	            shape.AddArc(LocalRect.Right - LocalRect.Height / 2, LocalRect.Y, LocalRect.Height, LocalRect.Height, 270f, 180f);
	            shape.AddLine(LocalRect.Right, LocalRect.Bottom, LocalRect.X, LocalRect.Bottom);
	            shape.AddLine(LocalRect.X, LocalRect.Bottom, LocalRect.X, LocalRect.Y);
	            shape.CloseFigure();

	            var border = filter.GetPen(Color.Gray, 1);
	            var rimBrush = filter.GetSolidBrush(Color.FromArgb(200, Color.LightGray));
	            gr.DrawFilledPathWithShadow(border, rimBrush, shape, 3);

	            using (var pen = new Pen(Color.FromArgb(100, Color.White), SHADOW_OFFSET)) {
	                gr.DrawLine(pen, LocalRect.X + 3, LocalRect.Y + 3, LocalRect.Right - 3, 3);
	            }

	            foreach (var icon in icons) {
	                // An icon is drawn highlighted only when it is the container's current
	                // HighlightedIcon.
	                icon.Render(gr, icon == hostPanel.ParentContainer.HighlightedIcon, filter);
	            }

	            var brush = filter.GetSolidBrush(Color.Black);
	            gr.DrawString(hostPanel.LabelText, Globals.FontLabel, brush, NAME_OFFSET_X, NAME_OFFSET_Y);
	        }
	    }

	    public bool IsHit(Point p) {
	        return LocalRect.Contains(p);
	    }

	    public bool IsNamePlateHit(Point p) {
	        // The name plate starts 10 pixels before the label's x offset, so with X at 0 any hit
	        // with X above 70 counts.
	        return IsHit(p) && p.X > LocalRect.X + NAME_OFFSET_X - 10;
	    }

	    private int CalcWidth() {
	        if (labelPixLength == 0) {
	            throw new Qualara.Exceptions.QualaraProgrammerException("labelPixLength is not calculated");
	        }

	        return NAME_OFFSET_X + labelPixLength;
	    }

	    /// <summary>
	    /// Returns the first icon that contains the point, or null when none does.
	    /// </summary>
	    [CanBeNull]
	    public OverlayIcon HighlightIcon(Point p) {
	        return icons.FirstOrDefault(i => i.IsHit(p));
	    }
	}
}
