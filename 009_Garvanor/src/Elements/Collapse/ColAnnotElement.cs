/*
 * Draws one annotated gene as a bar in a collapse panel and positions it on screen from its
 * nucleotide span and stack level. Render picks a style by zoom. When directions are shown, it
 * draws each exon filled with a texture, with an intron line and an optional ORF strip, and can
 * overlay an aligned OCDNA sequence. Otherwise it draws one plain bar. An optional quality marker
 * can be added in either case. Setting OcdnaInfo precomputes the sequence and the per-position
 * match classes that the overlay later reads.
 */
using System;
using System.Drawing;
using EvvoLia.Annotation;
using NorveRel.CommonModels;
using NorveRel.DataStore;
using Qualara.Blast;
using EvvoLia.Sequence;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI;
using Garvanor.Controls.Collapse;
using Garvanor.Elements;
using Garvanor.IoC;
using Garvanor.Tracks;
using IStackableElement = Garvanor.Elements.Collapse.IStackableElement;
using ColPanelPaintRequest = Garvanor.Controls.Collapse.ColPanelPaintRequest;

namespace Garvanor.Elements.Collapse
{
    public sealed class ColAnnotElement : ColBaseElement, ITrackFeature
    {
        public const int BARH = 11; // must be an odd number
        /// <summary>
        /// Caps the drawn height of exon boxes and sets the vertical centre used for the intron
        /// line and the texture anchor, even when the panel's element height is larger.
        /// </summary>
        public const int MAX_ELEMENT_H = 31;
        /// <summary>
        /// QUALITY_RECT_DX and QUALITY_RECT_DY push the square quality marker outward past the
        /// bar's corner by this many pixels.
        /// </summary>
        public const int QUALITY_RECT_DX = 2;
        public const int QUALITY_RECT_DY = 2;

        /// <summary>
        /// Fill used for exons in place of the texture brush whenever the OCDNA alignment overlay
        /// is active, so the aligned letters stay readable.
        /// </summary>
        private static readonly Brush brsuhPaleOcdna = new SolidBrush(Color.FromArgb(250, 220, 150));
       
        private bool showDirections; // has to refresh in every render
        NorveRel.CommonModels.OcdnaInfo _ocdnaInfo;

        private string _ocdnaSequence;
        private AlignType[] _ocdnaAlignment;

        public readonly GeneCoords GeneCoords;

        /// <summary>
        /// The setter rebuilds the cached sequence and alignment classes from the top and bottom
        /// alignment strings. Assigning null, or info that lacks either string, leaves both caches
        /// null, and the overlay then has nothing to draw.
        /// </summary>
        public NorveRel.CommonModels.OcdnaInfo OcdnaInfo
        {
            get { return _ocdnaInfo; }
            internal set
            {
                _ocdnaInfo = value;
                _ocdnaSequence = null;
                _ocdnaAlignment = null;
                if (_ocdnaInfo == null) return;

                var alignB = _ocdnaInfo.GetBottomAlign();
                var alignT = _ocdnaInfo.GetTopAlign();
                if (alignB == null || alignT == null) return;

                // The length comes from the top string, and the bottom string is read at the same
                // indices, so the bottom string must be at least as long.
                int n = alignT.Length;
                _ocdnaSequence = alignB;
                _ocdnaAlignment = new AlignType[n];
                for (int i = 0; i < n; i++)
                {
                    char c1 = alignB[i];
                    char c2 = alignT[i];

                    // A gap in the top string marks gap_B and a gap in the bottom string marks
                    // gap_T; the top gap is checked first. Otherwise the letters are compared
                    // case-insensitively, so 'a' against 'A' gives match.
                    if (c2 == '-') _ocdnaAlignment[i] = AlignType.gap_B;
                    else if (c1 == '-') _ocdnaAlignment[i] = AlignType.gap_T;
                    else
                    {
                        // 'z' - 'Z' is 32, the ASCII distance between the cases, so 'g' (103)
                        // becomes 'G' (71); any character above 'Z' is shifted this way.
                        if (c2 > 'Z') c2 = (char)(c2 - ('z' - 'Z')); // to upper case
                        if (c1 > 'Z') c1 = (char)(c1 - ('z' - 'Z')); // to upper case
                        _ocdnaAlignment[i] = c1 == c2 ? AlignType.match : AlignType.mismatch;
                    }
                }
                // For a reverse-strand gene, the stored sequence becomes the reverse complement of
                // the bottom string and the classes are reversed with it, so both arrays keep the
                // same order.
                if (!GeneCoords.Span.IsDir)
                {
                    var seq = new char[n];
                    for (int i = 0; i < n; i++) seq[i] = Dna.ComplementNuc(alignB[n - i - 1]);
                    _ocdnaSequence = new string(seq);
                    Array.Reverse(_ocdnaAlignment);
                }
            }
        }


        public Pen Pen { get; internal set; }

        public TextureBrush Brush { get; internal set; }
        public Brush SolidBrush { get; set; }

        public Brush OrfBrush { get; internal set; }

        /// <summary>
        /// Built straight from the gene span in nucleotides rather than from the unzoomed X and
        /// Width. Example: Left 1000, NucOffset 900, PixPerNuc 2, ScrollOffsetX 10 gives x = 210,
        /// and a length of 50 gives width 100.
        /// </summary>
        public override Rectangle ScreenRectUnSafe
        {
            get
            {
                //Get container properties
                CollapseContainerControl cont = Container;

                Rectangle sr = new Rectangle(
                    (int)Math.Round((GeneCoords.Span.Left - cont.NucOffset) * cont.PixPerNuc + cont.ScrollOffsetX),
                    Y,
                    (int)(GeneCoords.Span.Length * cont.PixPerNuc),
                    ParentPanel.ElementHeight - 1);
                return sr;
            }
        }

        /// <summary>
        /// Y comes only from Level2: even levels are whole shelves, and odd levels add half a
        /// shelf. Example: Level2 3, ShelfPitch 20, ShelfTopOffset 4 gives 1*20+4 = 24, plus 10 =
        /// 34. The value stored through the setter is not read back here.
        /// </summary>
        public override int Y
        {
            get
            {
                int y = Level2 / 2 * ParentPanel.ShelfPitch + ParentPanel.ShelfTopOffset;
                if (Level2 % 2 > 0) y += ParentPanel.ShelfPitch / 2;
                return y;
            }
            set
            {
                base.Y = value;
            }
        }



        public OcdnaAlignment OcdnaAlignment
        {
            get
            {
                return _ocdnaInfo == null ? null : _ocdnaInfo.OcdnaAlignment;
            }
        }


        /// <summary>
        /// used for regular leafnodes (no collapse) and not the same with the ocdna aligned elements
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="container"></param>
        /// <param name="geneCoords"></param>
        /// <param name="isSelected"></param>
        public ColAnnotElement(CollapsePanel parent, CollapseContainerControl container, GeneCoords geneCoords, bool isSelected)
        {
            // Panel, container and GeneCoords must be assigned first, because
            // AdjustPositionsFromModel reads NucSpan (the gene span) and the container's offsets.
            ParentPanel = parent;
            Container = container;
            GeneCoords = geneCoords;
            AdjustPositionsFromModel();
            Height = BARH;
            IsSelected = isSelected;
        }


        public override Interval NucSpan
        {
            get { return GeneCoords.Span; }
            // The span is fixed by GeneCoords, so assigning it is rejected.
            set { throw new System.NotSupportedException(); }

        }





        /// <summary>
        /// Uses the element's own Pen and Brush and draws no quality marker.
        /// </summary>
        public override void Render(ColPanelPaintRequest args)
        {
            Render(args, null, null, null);
        }

        public void Render(ColPanelPaintRequest args, Pen customPen, TextureBrush customBrush, AnnotElement.QualityColorAssets qualityColorAssets)
        {
            Graphics g = args.Graphics;
            Rectangle sr = ScreenRect.SafeRectH();
            // inits
            CollapseContainerControl container = Container;
            // Directions are shown when PixPerNuc exceeds 0.001. For example, 0.0005 gives 200000
            // and falls back to the plain bar. Externally loaded annotation tracks always show
            // them.
            showDirections = 100.0 / container.PixPerNuc < 100000;
            if (ParentPanel is CollapseAnnotPanel) showDirections |= ((CollapseAnnotPanel)ParentPanel).AnnotTrackModel.IsExternallyLoaded;

            bool dir = GeneCoords.Span.IsDir;
            // The OCDNA overlay needs either an alignment or a record, and at least one pixel per
            // nucleotide.
            bool isOcdnaQualityBlast = (OcdnaAlignment != null || (OcdnaInfo != null && OcdnaInfo.OCDNARecord != null)) && container.PixPerNuc >= 1d;
            //always render large swatch for selected element
            if (IsSelected)
            {
                // Drawn first and 3 px larger on each side, so the bar paints over its middle and
                // leaves a yellow frame.
                Rectangle outRect = sr;
                outRect.Inflate(3, 3);
                g.FillRectangle(Brushes.Yellow, outRect);
            }

            var cdsSpan = GeneCoords.CdsSpan;
            bool shouldRenderOrf = cdsSpan != null && (args.AlwaysShowOrf || IsHighlighted || IsStickyHighlighted);
            int orfLeft = -1, orfRight = -1;
            if (shouldRenderOrf)
            {
                orfLeft = (int)((cdsSpan.Left - container.NucOffset) * container.PixPerNuc + container.ScrollOffsetX);
                // Adding PixPerNuc - 1 stretches the right edge over the last nucleotide's full
                // width. At 5 px per nucleotide, that adds 4 px.
                orfRight = (int)((cdsSpan.Right - container.NucOffset) * container.PixPerNuc + container.ScrollOffsetX + Math.Max(container.PixPerNuc - 1, 0));

            }

            if (showDirections)
            {
                int midY = sr.Y + Math.Min(sr.Height, MAX_ELEMENT_H) / 2;
                // The intron connector only makes sense with more than one exon, and it is skipped
                // when the bar lies entirely left of the view.
                if (GeneCoords.Exons.Count > 1 && sr.Width > 1 && sr.Right > 0) RenderHighlightedLine(g, sr.X + 1, midY, sr.Right - 2, midY, customPen);
                foreach (Exon cds in GeneCoords.Exons)
                {
                    var span = (Interval)cds;
                    int l = (int)Math.Round(((span.Left - container.NucOffset) * container.PixPerNuc + container.ScrollOffsetX));


                    int midDir;
                    int w = Math.Max((int)Math.Round(span.Length * container.PixPerNuc), 1);
                    // Exons far off the left edge are clipped to start at -10, with the width cut
                    // by the same amount. midDir keeps l modulo 15 for the texture anchor.
                    // Example: l = -37 and w = 60 give midDir -7, w 33 and l -10.
                    if (l < -10)
                    {
                        midDir = l % 15;
                        w -= -10 - l;
                        l = -10;
                    }
                    else midDir = l;
                    // Clamping widths and heights to 1..8000 keeps the rectangles handed to GDI+
                    // within a bounded range.
                    if (w < 1) w = 1; else if (w > 8000) w = 8000;
                    int t = sr.Y;
                    // Odd heights drop by one and are capped at MAX_ELEMENT_H - 1 (30). For
                    // example, a height of 25 becomes 24.
                    int h = Math.Min((sr.Height - (sr.Height % 2 == 0 ? 0 : 1)), MAX_ELEMENT_H - 1);
                    if (h < 1) h = 1; else if (h > 8000) h = 8000;
                    if (l > -8000 && l < 8000 && t > -8000 && t < 8000) // new condition (weird unhandled exception was caught in the middle of the transform or something)
                    {

                        // Brush transforms accumulate, so the brush is reset for each exon before
                        // its own anchor translation is applied.
                        var tb = customBrush ?? Brush;
                        tb.ResetTransform();  // may throw unhandled exception
                        var rect = new Rectangle(l, t, w, h);

                        // On the forward strand, with a positive start, the texture is anchored at
                        // the exon's right end; otherwise it is anchored 2 px in from the left.
                        // Vertically it is centred within MAX_ELEMENT_H.
                        if (dir)
                        {
                            if (midDir > 0) midDir += w - 1; else midDir += 2;
                        }
                        else midDir += 2;
                        tb.TranslateTransform(15 + midDir, sr.Y + (MAX_ELEMENT_H + h) / 2);
                        g.FillRectangle(isOcdnaQualityBlast ? brsuhPaleOcdna : tb, rect);

                        // structure border
                        if (rect.Width <= 1) RenderHighlightedLine(g, rect.X, rect.Y, rect.X, rect.Y + h, customPen);
                        else RenderHighlightedBox(g, rect, customPen); 
                        if (shouldRenderOrf)
                        {
                            // The ORF strip is intersected with this exon; DrawOrfRectangle skips
                            // it when the two don't overlap.
                            DrawOrfRectangle(g, Math.Max(orfLeft, rect.X), Math.Min(orfRight, rect.X + w - 1), sr.Y);
                        }
                    }

                }

                if (isOcdnaQualityBlast) // render the aligned ocdna letters and prime ends
                {
                    // Letters are only legible above 6 px per nucleotide; below that, only the
                    // coloured alignment cells are drawn.
                    bool renderText = 6d < container.PixPerNuc;
                    
                    Rectangle rect = ScreenRectUnSafe;
                    GuiGraphicsExtensions.RenderAlignedSequence(g, new Rectangle(rect.X - 1, rect.Y + 1, rect.Width + 1, Math.Min(rect.Height, MAX_ELEMENT_H) - 1), _ocdnaSequence, _ocdnaAlignment, container.PixPerNuc, renderText ? Globals.FontSeq : null, new GuiGraphicsExtensions.SequenceRenderOptions { TextVerticalOffset = -4 });
                }
            }
            else
            {
                // In the plain mode, a bar narrower than one pixel becomes a vertical line so it
                // stays visible.
                if (sr.Width < 1) RenderHighlightedLine(g, sr.X, sr.Y, sr.X, sr.Y + sr.Height - 1, customPen);
                else
                {
                    g.FillRectangle(SolidBrush, sr);
                    RenderHighlightedBox(g, sr, customPen);
                }
                if (shouldRenderOrf) DrawOrfRectangle(g, orfLeft, Math.Min(orfRight, sr.Right - 1), sr.Y);

            }

            // The 6 px quality marker sits at the top-left on the forward strand and at the
            // bottom-right on the reverse strand. A one-pixel bar gets a line, a bar up to 6 px
            // wide gets a strip of its own width, and wider bars get a 6x6 square outside the
            // corner. Example: forward, X 100, Top 50 gives a square at (97, 48).
            if (qualityColorAssets != null)
            {
                const int lineLength = 6; //line length in pixels
                if (sr.Width <= 1)
                {
                    int ytemp = dir ? sr.Top : sr.Bottom - lineLength;
                    g.DrawLine(qualityColorAssets.Pen, sr.X, ytemp, sr.X, ytemp + lineLength - 1);
                }
                else
                {

                    int y = dir ? sr.Top - QUALITY_RECT_DY : sr.Bottom - lineLength + QUALITY_RECT_DY;
                    if (sr.Width <= lineLength)
                    {
                        var q = new Rectangle(sr.X, y, sr.Width, lineLength);
                        g.FillRectangle(qualityColorAssets.Brush, q);
                    }
                    else
                    {
                        int width = Math.Min(lineLength, sr.Width);
                        int x = dir ? sr.X - QUALITY_RECT_DX - 1 : sr.Right + QUALITY_RECT_DX - width;
                        var q = new Rectangle(x, y, width, lineLength);
                        g.DrawFilledRectangle(qualityColorAssets.DarkPen, qualityColorAssets.Brush, q);
                    }
                }
            }
        }

        /// <summary>
        /// When highlighted, draws the highlight pen one pixel up and left of the box and then a
        /// black outline on top. Otherwise it uses the custom pen, falling back to the element's
        /// Pen.
        /// </summary>
        void RenderHighlightedBox(Graphics gr, Rectangle rect, Pen customPen)
        {
            Rectangle copRec = rect;
            if (IsHighlighted || IsStickyHighlighted)
            {
                Rectangle highlightRect = new Rectangle(rect.X - 1, rect.Y - 1, rect.Width + 1, rect.Height + 1);

                gr.DrawRectangle(AnnotElement.HIGHLIGHT_PEN, highlightRect);
                gr.DrawRectangle(Pens.Black, copRec);
            }
            else gr.DrawRectangle(customPen ?? Pen, copRec);
        }

        void RenderHighlightedLine(Graphics gr, int x1, int y1, int x2, int y2, Pen customPen)
        {
            if (IsHighlighted || IsStickyHighlighted)
            {
                // The highlight frame surrounds the segment by one pixel at each end.
                Rectangle highlightRect = new Rectangle(x1 - 1, y1 - 1, x2 - x1 + 2, y2 - y1 + 2);
                gr.DrawRectangle(AnnotElement.HIGHLIGHT_PEN, highlightRect);
                gr.DrawLine(Pens.Black, x1, y1, x2, y2);
            }
            else gr.DrawLine(customPen ?? Pen, x1, y1, x2, y2);
        }

        /// <param name="g"></param>
        /// <param name="left">screen coordinates (x-axis)</param>
        /// <param name="right">screen coordinates (x-axis)</param>
        /// <param name="y">screen (y-axis)</param>
        void DrawOrfRectangle(Graphics g, int left, int right, int y)
        {
            // Nothing is drawn for an empty range or when no ORF brush is set. A one-pixel-wide
            // range gets a short black tick; wider ranges get a 3 px tall filled strip at the
            // bar's top.
            if (left > right || OrfBrush == null) return;
            int w = right - left + 1;
            if (w < 2) g.DrawLine(Pens.Black, left, y, left, y + 3);
            else g.DrawFilledRectangle(Pens.Black, OrfBrush, new Rectangle(left, y, w, 3));

        }

        /// <summary>
        /// Returns the cached gene label from the property store if present, an empty string otherwise.
        /// </summary>
        public string Label
        {
            get
            {
                var ps = Hades.Get<PropertyStore>();
                return ps != null ? ps.BuildCachedGeneLabel(GeneCoords) : "";
            }
        }
    }
}
