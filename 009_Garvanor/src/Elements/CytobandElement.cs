/*
 * Draws one chromosome band as a filled outline whose corners depend on ElementType, plus an
 * optional side label joined to the band by a marker line. The constructor builds a LabelElement
 * child only when a name is given. Highlight, unhighlight and sticky highlight are passed on to
 * that label, and highlighting also writes the band's name and stain to the main form's status
 * text. RenderCytoband clips to the parent's screen rectangle, lines up texture brushes with the
 * band, draws the shape for the current ElementType, and then draws the connector and label only
 * while the label is vertically inside the parent. The band's coordinates and text are also
 * exposed through ITrackFeature.
 */
#region

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Qualara.GUI;
using LandaNor.EngineLib;
using JetBrains.Annotations;
using CommonModels = NorveRel.CommonModels;
using GraphicsExtension = Qualara.GUI.GraphicsExtension;

#endregion

namespace Garvanor.Elements
{
    public sealed class CytobandElement : BaseElement, Garvanor.Tracks.ITrackFeature, IHighlightable, ILabelElement
    {
        #region Fields

        public enum CytobandElementType
        {
            Top,
            Middle,
            Bottom,
            Single,
            None
        }

        private readonly Pen pen;

        /// <summary>
        /// Corner radius used by RenderCytoband; only written through the Radius setter, so it
        /// never exceeds the screen width at the time it was set.
        /// </summary>
        private float radius;

        /// <summary>
        ///     right panel label
        /// </summary>
        public readonly LabelElement Label;

        #endregion

        #region Properties

        public string ToolTipText { get; private set; }

        [NotNull]
        public CommonModels.Cytoband Cytoband
        {
            get;
            private set;
        }

        public CytobandElementType ElementType
        {
            get;
            private set;
        }

        /// <summary>
        /// The setter clamps to the current ScreenRect.Width, so the value depends on the layout at
        /// the moment of the call: with a width of 4 and a request of 5, the radius becomes 4.
        /// </summary>
        public float Radius
        {
            get
            {
                return this.radius;
            }
            set
            {
                float barHeight = this.ScreenRect.Width;

                this.radius = barHeight < value
                    ? barHeight
                    : value;
            }
        }

        public bool HasLabel
        {
            get
            {
                return this.Label != null;
            }
        }

        /// <summary>
        /// The getter returns the band's vertical midpoint, scaled by ScaleY and ParentScaleY, plus
        /// the label's own Y. The setter goes the other way: it places the label so its centre sits
        /// at the given value. For example, value 200, ParentScaleY 2, Y 50 and a label height of
        /// 12 give Label.Y = 100 - 50 - 3 = 47. Both directions require HasLabel.
        /// </summary>
        public float LabelPosition
        {
            get
            {
                return (
                    (this.RectInParent.Y + (this.Height / 2))
                    * this.ScaleY
                    * this.ParentScaleY
                ) + this.Label.Y;
            }
            set
            {
                this.Label.Y = (value / this.ParentScaleY)
                               - this.Y
                               - (this.Label.Height / 2 / this.ParentScaleY);
            }
        }

        /// <summary>
        /// Keeps the label's sticky state equal to the band's, so a pinned band also keeps its
        /// label pinned.
        /// </summary>
        public override bool IsStickyHighlighted
        {
            get
            {
                return base.IsStickyHighlighted;
            }
            set
            {
                base.IsStickyHighlighted = value;

                if (this.Label != null)
                {
                    this.Label.IsStickyHighlighted = value;
                }
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Radius is assigned after RectInParent and Parent because its setter reads
        /// ScreenRect.Width for the clamp.
        /// </summary>
        public CytobandElement(RectangleF rect, String name, Pen pen, Brush brush, CommonModels.Cytoband cytoband,
            CytobandElementType elementType, bool showLabel, BaseElement parent, float radius = 5)
        {
            this.ShowLabel = true;
            this.ElementType = elementType;
            this.Cytoband = cytoband;
            // Produces text such as "p36.33 (gneg)", which Highlight shows in the status bar.
            this.ToolTipText = string.Format("{0} ({1})", this.Cytoband.Name, this.Cytoband.GieStain);
            this.ShowLabel = showLabel;
            this.RectInParent = rect;
            this.Name = name;
            this.BackBrush = brush;
            this.HighlightBrush = brush;
            this.Parent = parent;
            this.IsHighlightAllowed = true;
            this.Radius = radius;
            this.pen = pen;

            // A null name means no label at all; HasLabel then returns false, and both ResetLabel
            // and LabelPosition must not be used.
            if (this.Name != null)
            {
                this.Label = new LabelElement(this.Name, rect.Height / 2);
                // The label's constructor already sets X to SHIFT_FROM_MARKER_X (20); adding width
                // - 12 places it 8 pixels past the band's right edge. For a band 30 wide, that
                // gives X = 38.
                this.Label.X += rect.Width - 12;
                this.AddChild(this.Label, 1);
            }
        }

        #endregion

        #region Methods

        public bool ShowLabel;

        /// <summary>
        /// Hit testing uses the rectangle from GraphicsExtension.PixelWiderRectangle rather than
        /// the bare screen rectangle.
        /// </summary>
        public override bool ContainsPoint(Point p)
        {
            return GraphicsExtension.PixelWiderRectangle(this.ScreenRect).Contains(p);
        }

        /// <summary>
        /// The label is highlighted before the band, and the status text is set last.
        /// </summary>
        public override void Highlight()
        {
            if (this.Label != null)
            {
                this.Label.Highlight();
            }

            base.Highlight();
            MainForm.SetStatusText(this.ToolTipText);
        }

        /// <summary>
        /// Clears the status text that Highlight set.
        /// </summary>
        public override void UnHighlight()
        {
            if (this.Label != null)
            {
                this.Label.UnHighlight();
            }

            base.UnHighlight();
            MainForm.SetStatusText("");
        }

        /// <summary>
        ///     render background and label
        /// </summary>
        /// <returns> top</returns>
        public int RenderCytoband(PaintEventArgs args)
        {
            // Returns the band's screen top (rect.Y) whether or not the label was drawn.
            Graphics graphics = args.Graphics;
            Rectangle rect = this.ScreenRect;

            int x = rect.X;
            int y = rect.Y;
            int screenRectRight = rect.Right;
            int screenRectBottom = rect.Bottom;

            // corner1 is the inner point near the bottom-right corner and corner2 the one near the
            // top-left; d is the arc diameter. For rect (10,100,20,40) with radius 5, the values
            // are corner1 = (25,135), corner2 = (15,105), d = 10, topRightCirleX = 20 and
            // bottomRightCirleY = 130.
            float corner1X = screenRectRight - this.radius;
            float corner1Y = screenRectBottom - this.radius;
            float corner2X = rect.X + this.radius;
            float corner2Y = rect.Y + this.radius;
            float d = this.radius * 2;
            float topRightCirleX = screenRectRight - d;
            float bottomRightCirleY = screenRectBottom - d;

            // Everything below, including the label, is clipped to the parent's screen rectangle.
            using (graphics.TemporarilyClipTo(this.Parent.ScreenRect.SafeRectV()))
            {
                Brush br = this.IsStickyHighlighted
                    ? this.HighlightBrush
                    : this.CurrentBrush;

                // Resetting and then translating anchors the texture pattern at the band's
                // top-left corner, so it stays fixed to the band rather than to the control.
                if (br is TextureBrush textureBrush)
                {
                    textureBrush.ResetTransform();
                    textureBrush.TranslateTransform(x, y);
                }

                using (graphics.TemporarilySwitchTo(SmoothingMode.HighSpeed))
                {
                    switch (this.ElementType)
                    {
                        // Rounds only the two top corners; the path stays open along the bottom
                        // edge, so no border line is drawn there.
                        case CytobandElementType.Top:

                            var borderPath = new GraphicsPath();
                            borderPath.StartFigure();

                            // points clockwise from top-left corner
                            borderPath.AddLine(x, screenRectBottom, x, corner2Y);
                            borderPath.AddArc(x, y, d, d, 180, 90);
                            borderPath.AddLine(corner2X, y, corner1X, y);
                            borderPath.AddArc(topRightCirleX, y, d, d, 270, 90);
                            borderPath.AddLine(screenRectRight, corner2Y, screenRectRight, screenRectBottom);

                            graphics.FillPath(br, borderPath);
                            graphics.DrawPath(this.pen, borderPath);

                            break;

                        // A middle band has no top or bottom border; only the left and right edges
                        // are stroked, so stacked bands merge into one bar.
                        case CytobandElementType.Middle:

                            graphics.FillRectangle(br, rect);

                            graphics.DrawLine(this.pen, x, y, x, screenRectBottom);
                            graphics.DrawLine(this.pen, screenRectRight, y, screenRectRight, screenRectBottom);

                            break;

                        // Mirror of Top: it starts down the right edge and rounds only the bottom
                        // corners, leaving the top edge open.
                        case CytobandElementType.Bottom:

                            borderPath = new GraphicsPath();
                            borderPath.StartFigure();

                            // points clockwise from top-left corner
                            borderPath.AddLine(screenRectRight, y, screenRectRight, corner1Y);
                            borderPath.AddArc(topRightCirleX, bottomRightCirleY, d, d, 0, 90);
                            borderPath.AddLine(corner2X, screenRectBottom, corner1X, screenRectBottom);
                            borderPath.AddArc(x, bottomRightCirleY, d, d, 90, 90);
                            borderPath.AddLine(x, corner1Y, x, y);

                            graphics.FillPath(br, borderPath);
                            graphics.DrawPath(this.pen, borderPath);

                            break;

                        // Rounds all four corners and closes the figure, so the outline is
                        // complete.
                        case CytobandElementType.Single:

                            borderPath = new GraphicsPath();
                            borderPath.StartFigure();

                            borderPath.AddArc(x, bottomRightCirleY, d, d, 90, 90);
                            borderPath.AddLine(x, corner1Y, x, corner2Y);
                            borderPath.AddArc(x, y, d, d, 180, 90);
                            borderPath.AddLine(corner2X, y, corner1X, y);
                            borderPath.AddArc(topRightCirleX, y, d, d, 270, 90);
                            borderPath.AddLine(screenRectRight, corner2Y, screenRectRight, corner1Y);
                            borderPath.AddArc(topRightCirleX, bottomRightCirleY, d, d, 0, 90);
                            borderPath.AddLine(corner1X, screenRectBottom, corner2X, screenRectBottom);
                            borderPath.CloseFigure();

                            graphics.FillPath(br, borderPath);
                            graphics.DrawPath(this.pen, borderPath);

                            break;

                        // Reached for None. This fills the rectangle narrowed by the radius on
                        // both sides and draws no border.
                        default:

                            graphics.FillRectangle(br, rect.X + this.radius, y, rect.Width - (2 * this.radius), rect.Height);

                            break;
                    }
                }

                if ((this.Label != null) && this.ShowLabel)
                {
                    Rectangle labelScreenRect = this.Label.ScreenRect;
                    Rectangle screenRect = this.Parent.ScreenRect;

                    // draw label only if it's in visible area
                    if ((labelScreenRect.Y >= (screenRect.Top - 7)) && (labelScreenRect.Y < screenRect.Bottom))
                    {
                        // The pen is chosen in priority order: highlighted or sticky, then
                        // selected, then the normal pen. The line runs from the band's right edge
                        // at mid-height to the label's left edge, near the middle of the font
                        // height.
                        graphics.DrawLine(
                            this.IsHighlighted || this.IsStickyHighlighted
                                ? Globals.MARKER_LINE_PEN_HIGHLIGHTED
                                : this.IsSelected
                                    ? Globals.MARKER_LINE_PEN_SELECTED
                                    : Globals.MARKER_LINE_PEN,
                            rect.Right, (rect.Top + rect.Bottom) / 2, labelScreenRect.X,
                            (int) (labelScreenRect.Y + (LabelElement.FontHeight / 2) + 1));

                        // The label's selection is copied from the band just before Render draws
                        // the element.
                        this.Label.IsSelected = this.IsSelected;
                        this.Render(args);
                    }
                }

                return rect.Y;
            }
        }

        /// <summary>
        /// Swaps Top and Bottom when the band order is flipped; Middle, Single and None are
        /// symmetric and stay unchanged.
        /// </summary>
        public void Invert()
        {
            if (this.ElementType == CytobandElementType.Top)
            {
                this.ElementType = CytobandElementType.Bottom;
            }
            else if (this.ElementType == CytobandElementType.Bottom)
            {
                this.ElementType = CytobandElementType.Top;
            }
        }

        /// <summary>
        /// Requires HasLabel.
        /// </summary>
        public void ResetLabel()
        {
            this.Label.Y = 0;
        }

        public Qualara.Common.IntervalD Span
        {
            get
            {
                return new Qualara.Common.IntervalD(this.Cytoband.Start, this.Cytoband.End);
            }
        }

        /// <summary>
        /// This is the ITrackFeature label text, taken from the band model; it is separate from the
        /// LabelElement field of the same name.
        /// </summary>
        string Garvanor.Tracks.ITrackFeature.Label
        {
            get
            {
                return this.Cytoband.ToString();
            }
        }

        #endregion
    }
}
