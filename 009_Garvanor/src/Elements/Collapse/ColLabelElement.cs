/*
 * A labelled marker that draws either a bar (spans longer than one nucleotide) or a pin, plus a
 * vertical text label joined to the pin by a line. LabelScreenRect is assigned from outside; hit
 * tests, the dirty rectangle and drawing all read it. The static RenderLabel hides labels lying
 * outside a given view rectangle and, for labels to its right, ends the connecting line at the
 * view's right edge.
 */
using System.Drawing;
using System.Windows.Forms;
using Qualara.GUI;
using NorveRel.CommonModels;
using Qualara.Common;
using IStackableElement = Garvanor.Elements.Collapse.IStackableElement;
using JetBrains.Annotations;
using Garvanor.Controls.Collapse;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace Garvanor.Elements.Collapse
{
    public class ColLabelElement : ColGenericElement, ILabelElement
    {
        public const int MIN_BAR_WIDTH = 2;

        [CanBeNull]
        public string Label { get; set; }

        public override Rectangle ScreenRect
        {
            get
            {
                var sr = base.ScreenRect;
                int w = sr.Width;
                // Minimum widths keep tiny markers visible: at least 2 px for multi-nucleotide
                // intervals and 6 px for points or when there is no model.
                if (Model != null && Model.Length > 1) w = System.Math.Max(w, 2);
                else w = System.Math.Max(sr.Width, 6);
                return new Rectangle(sr.Left, sr.Top, w, sr.Height);
            }
        }

        public Rectangle LabelScreenRect { get; protected internal set; }

        public override Rectangle DirtyRectangle
        {
            get
            {
                var r = base.DirtyRectangle;
                // The dirty area grows to include the label, so repainting after a highlight
                // change also clears the label's frame.
                if (!string.IsNullOrEmpty(Label))
                {
                    Rectangle lr = LabelScreenRect;
                    lr.Inflate(2, 2);
                    r = Rectangle.Union(r, lr);
                }
                return r;
            }
        }

        public ColLabelElement(MarkerIntervalModel span, CollapsePanel panel, CollapseContainerControl container, Brush barBrush, Pen outlinePen, Brush highlightBrush)
            : base(span, panel, container)
        {
            this.barBrush = barBrush;
            this.outlinePen = outlinePen;
            this.highlightBrush = highlightBrush;
        }

        public override bool IsHit(Point p)
        {
            if (base.IsHit(p)) return true;
            // The label only counts as a hit while the panel is expanded, matching when it is
            // drawn.
            if (ParentPanel != null) return !ParentPanel.IsCollapsed && LabelScreenRect.Contains(p);
            return false;
        }

        public override void Render(ColPanelPaintRequest e)
        {
            Render(e, null, null, null);
        }

        public void Render(ColPanelPaintRequest e, Pen customPen, Brush customBrush, Brush labelBrush)
        {
            // label and dependency arrow
            if (HasLabel && !ParentPanel.IsCollapsed)
            {
                if (!LabelScreenRect.IsEmpty) this.RenderLabel(e, customPen, labelBrush);
            }

            Rectangle sr = ScreenRect.SafeRectH();
            // A custom brush replaces both the bar brush and the highlight brush. Bar drawing
            // starts one pixel below the top.
            if (Model.Length > 1) e.Graphics.RenderMarkerBar(new Rectangle(sr.Left, sr.Top + 1, sr.Width, sr.Height - 1), customBrush ?? barBrush, customPen ?? outlinePen, customBrush ?? highlightBrush, IsHighlighted || IsStickyHighlighted, false);
            else RenderPin(sr, e, customBrush);
        }

        protected void RenderPin(Rectangle sr, ColPanelPaintRequest e, Brush customBrush)
        {
            e.Graphics.RenderMarkerPin(sr, PinPosition, IsHighlighted || IsStickyHighlighted, customBrush);
        }

        /// <param name="e"></param>
        /// <param name="linePen"></param>
        /// <param name="labelBrush"></param>
        public void RenderLabel(PaintEventArgs e, Pen linePen = null, Brush labelBrush = null)
        {
            // The panel's own size is the view, so labels outside the panel area are not drawn.
            RenderLabel(e.Graphics, PinPosition, LabelScreenRect, Label, IsHighlighted || IsStickyHighlighted,
                false, new Rectangle(0, 0, ParentPanel.Width, ParentPanel.CurrentHeight), linePen, labelBrush);
        }

        public static void RenderLabel(Graphics g, Point pinPosition, Rectangle labelScreenRect, string label, bool isHighlighted, bool heightIsExact = false, Rectangle? ScreenRect = null, Pen customLinePen = null, Brush customLabelBrush = null)
        {
            Pen linePen = customLinePen ?? (isHighlighted ? Globals.MARKER_LINE_PEN_HIGHLIGHTED : Globals.MARKER_LINE_PEN);
            Brush labelBrush = customLabelBrush ?? (isHighlighted ? Globals.LABEL_BRUSH_HIGHLIGHTED : Globals.LABEL_BRUSH);

            if (isHighlighted)
            {
                var newRect = labelScreenRect;
                // Text is vertical, so the frame's height comes from the label's measured string
                // width unless the caller says the height is already exact.
                if (!heightIsExact) newRect.Height = (int)g.MeasureString(label, Globals.FontLabel).Width;
                newRect.Inflate(1, 1);
                g.DrawRectangle(Globals.LABEL_PEN_HIGHLIGHTED, newRect);
            }

            //line from pin to label
            var left = new Point((labelScreenRect.Left + labelScreenRect.Right) / 2, labelScreenRect.Top);
            bool stopLabel = false;
            if (ScreenRect != null)
            {
                // The overlap test is inclusive on all edges, so a label touching the view border
                // still counts as visible.
                if (labelScreenRect.Left <= ScreenRect.Value.Right && labelScreenRect.Right >= ScreenRect.Value.Left
                    && labelScreenRect.Bottom >= ScreenRect.Value.Top && labelScreenRect.Top <= ScreenRect.Value.Bottom)
                    stopLabel = false;
                else stopLabel = true;
                if (stopLabel)
                    if (labelScreenRect.Left > ScreenRect.Value.Right && left.X > pinPosition.X)//text is rigths of the screen view and its left point is to the RIGHT of the pin point
                    {
                        // The line is cut at the view's right edge using similar triangles.
                        // Example: pin (100,20), label top (500,200) and right edge 300 give y =
                        // 20 + 180*200/400 = 110.
                        left.Y = pinPosition.Y + (labelScreenRect.Top - pinPosition.Y) * (ScreenRect.Value.Right - pinPosition.X) / (left.X - pinPosition.X);
                        left.X = ScreenRect.Value.Right;
                    }
            }
            // A line whose end has the same Y as the pin is not drawn.
            if (pinPosition.Y != left.Y) g.DrawLine(linePen, pinPosition.X, pinPosition.Y, left.X, left.Y);

            if (!stopLabel) g.DrawVerticalString(label, Globals.FontLabel, labelBrush, labelScreenRect.Left, labelScreenRect.Top, true);

        }

        #region ILabelElement Members

        /// <summary>
        /// The label position is the left edge of the label rectangle, and setting it moves only X.
        /// </summary>
        public float LabelPosition
        {
            get
            {
                return LabelScreenRect.Left;
            }
            set
            {
                LabelScreenRect = new Rectangle((int)value, LabelScreenRect.Top, LabelScreenRect.Width, LabelScreenRect.Height);
            }
        }

        /// <summary>
        /// An empty string still counts as a label here, while DirtyRectangle treats empty as no
        /// label.
        /// </summary>
        public bool HasLabel
        {
            get
            {
                return Label != null;
            }
        }

        public void ResetLabel()
        { }

        #endregion

        public override string ToString()
        {
            return string.Format("[{0} at {1} nucs]", Model.Name, Model.Left);
        }

        /// <summary>
        /// Default drawing brushes and pen from the constructor, used whenever Render is given no
        /// custom ones.
        /// </summary>
        Brush barBrush;
        Brush highlightBrush;
        Pen outlinePen;
    }
}
