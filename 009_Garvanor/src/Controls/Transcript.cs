/*
 * Represents one transcript for drawing in a track. At construction it works out the spliced exon
 * length and the coding length that falls inside exons. It also orders transcripts, compares their
 * coding parts, collects label positions at exon and CDS boundaries, and draws the exons, the CDS
 * bar, a quality marker, a selection arrow and the name. Nucleotide positions become pixels
 * through GeneRendering.ConvertNucPositionToPixel with the pseudo pixel intervals the caller
 * passes in. ExonYOffset has to be set before labels are collected or anything is drawn, because
 * every vertical position and the hit test read it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TorleNex.GraphicsDX;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Db;
using System.Runtime.CompilerServices;
using GraphicsDX = TorleNex.GraphicsDX.GraphicsDX;
using Garvanor.Annotations;

namespace Garvanor.Controls
{
    /// <summary>
    /// One label slot per nucleotide key in the dictionary that CollectLabels fills. ShiftedX
    /// starts equal to X, and IsUnited is not set by this class.
    /// </summary>
    public class LabelLocation
    {
        public int X;
        public int ShiftedX;
        public int Y;
        public bool IsMain;
        public bool IsUnited;
    }

    /// <summary>
    /// Contains info for rendering and interaction
    /// </summary>
    public class Transcript : GeneCoords
    {
        /// <summary>
        /// Height in pixels of the exon row. Drawing, the hit test in OnBalloonArea and the
        /// vertical centre of the selection arrow all use it.
        /// </summary>
        private const int  EXON_HEIGHT = 10;
        private const float CDS_HEIGHT_FACTOR_FROM_EXON = 0.3f;
        private static readonly Font NAME_FONT = new Font("Tahoma", 10, FontStyle.Regular, GraphicsUnit.Point, 0);

        public string GeneName;
        public Color? QualityColor;

        /// <summary>
        /// The transcript counts as the CDS parent when its own GeneNo equals this id, and a parent
        /// is always visible.
        /// </summary>
        public NumId ParentCdsId;
        public IList<NumId> CdsChildrenIds;

        /// <summary>
        /// Only an explicit true hides a transcript that is not the CDS parent; null and false both
        /// leave it visible.
        /// </summary>
        public bool? IsCollapsed;
        public bool IsSelected;

        public int ExonYOffset;
        public readonly int CdsLength;
        public readonly int SplicedLength;
        /// <summary>
        /// When there is no valid CDS span, this flag makes the whole spliced length count as
        /// coding and the whole span get drawn as the CDS bar.
        /// </summary>
        private readonly bool isCdsMethod;

        public int Length { get { return Span.Length; } }

        public bool IsDir { get { return span.IsDir; } }

        public bool IsCdsParent { get { return GeneNo.Equals(ParentCdsId); } }
        public bool IsVisible { get { return IsCdsParent || IsCollapsed != true; } }

        /// <summary>Creates <see cref="Transcript"/> from data object <paramref name="geneCoords"/> and a <paramref name="geneName"/>.</summary>
        public Transcript(GeneCoords geneCoords, string geneName, bool isCdsMethod)
                : this(QualaraUtil.CastCollection<Exon, Interval>(geneCoords.Exons), geneCoords.GeneNo, geneName, isCdsMethod, geneCoords.CdsSpan)
        {}

        public Transcript(ICollection<Interval> exonPile, NumId geneNo, string geneName, bool isCdsMethod, Interval cdsSpan = null) : base(exonPile, geneNo, NumId.INVALID_ID, null, cdsSpan)
        {
            this.GeneName = geneName;
            CdsChildrenIds = new List<NumId>();
            this.isCdsMethod = isCdsMethod;

            // The sum of the exon lengths, for example 100 + 50 = 150. With no exons it falls back
            // to the span length, or to 0 when Span is null.
            SplicedLength = exonPile.Count == 0 ? Span?.Length ?? 0 : exonPile.Sum(ex => ex.Length);
            CdsLength = 0;

            // Without a valid CDS, CdsLength stays 0 unless isCdsMethod is set, in which case it
            // equals SplicedLength.
            if (CdsSpan is null || !CdsSpan.IsValid) // no valid CDS
            {
                if (isCdsMethod)
                    CdsLength = SplicedLength;
                return;
            }

            var cdsInExon = false;

            // Exons are walked in stored order. The exon holding the CDS start begins the count,
            // later exons add their full length, and the exon holding the CDS end adds only up to
            // that end. If no exon holds the start, CdsLength stays 0. Example: exons [100,200]
            // and [300,400] with CDS 150..350 give 51 + 51 = 102.
            foreach (var ex in Exons)
            {
                if (ex.Contains(CdsSpan.Start)) // CDS START
                {
                    if (ex.Contains(CdsSpan.End)) // CDS END in the same exon
                    {
                        // Math.Abs makes the count the same whichever way Start and End are
                        // ordered; the +1 counts both ends.
                        CdsLength = Math.Abs(CdsSpan.End - CdsSpan.Start) + 1;
                        return;
                    }
                    // The inclusive distance from the CDS start to this exon's End, whichever of
                    // the two is larger.
                    CdsLength = Math.Max(ex.End, CdsSpan.Start) - Math.Min(ex.End, CdsSpan.Start)+1;
                    cdsInExon = true;
                }
                else if (cdsInExon)
                {
                    if (ex.Contains(CdsSpan.End)) // CDS END: add until it
                    {
                        CdsLength += Math.Max(ex.Start, CdsSpan.End) - Math.Min(ex.Start, CdsSpan.End) + 1;
                        return;
                    }
                    CdsLength += ex.Length; // add ex too
                }
            }
        }

        /// <summary>Defines a sorting order. Compares just the <see cref="Exons"/> and the length of their composition.
        /// <see cref="CdsLength"/> of either transcript need not be initialized.</summary>
        public int CompareTo(Transcript other)
        {
            // An empty exon list sorts before a non-empty one and equals another empty one.
            // Otherwise a transcript with IsDir true sorts after one with IsDir false.
            if (!Exons.Any())
                return other.Exons.Any() ? -1 : 0;
            if (IsDir != other.IsDir)
                return IsDir ? 1 : -1;
            for (int i = 0; i < Exons.Count; i++)
            {
                if (i >= other.Exons.Count)
                    return 1;

                // Exons are compared pair by pair, and a smaller Left or Right makes this
                // transcript sort after the other, so the order is descending. Example: Left 100
                // against Left 120 returns 1. If this list runs out first with every pair equal,
                // the result is 0.
                if (Exons[i].Left < other.Exons[i].Left)
                    return 1;
                if (Exons[i].Left > other.Exons[i].Left)
                    return -1;
                if (Exons[i].Right < other.Exons[i].Right)
                    return 1;
                if (Exons[i].Right > other.Exons[i].Right)
                    return -1;
            }
            return 0;
        }

        public bool CdsEquals(Transcript other)
        {
            // Different coding lengths differ at once; with no coding length, or no valid CDS span
            // on either side, the whole exon lists are compared instead.
            if (CdsLength != other.CdsLength)
                return false;
            if (CdsLength == 0 || CdsSpan is null || !CdsSpan.IsValid || other.CdsSpan is null || !other.CdsSpan.IsValid)
                return Exons.SequenceEqual(other.Exons);

            // Only the exon pieces clipped to the CDS are compared, so transcripts that differ
            // only outside the coding region count as equal.
            return CdsExons().SequenceEqual(other.CdsExons());
        }

        /// <summary>
        /// Yields each exon cut to the CDS span, from the exon that holds the CDS start to the exon
        /// that holds the CDS end. It needs a non-null CdsSpan. Example: exons [100,200] and
        /// [300,400] with CDS 150..350 yield [150,200] and [300,350].
        /// </summary>
        private IEnumerable<IntLightInterval> CdsExons()
        {
            var inCds = false;
            foreach (var ex in exons)
            {
                if (!inCds)
                {
                    if (ex.Contains(CdsSpan.Start))
                    {
                        if (ex.Contains(CdsSpan.End))
                        {
                            yield return new IntLightInterval(CdsSpan.Start, CdsSpan.End);
                            break;
                        }

                        yield return new IntLightInterval(CdsSpan.Start, ex.End);
                        inCds = true;
                    }
                }
                else
                {
                    if (ex.Contains(CdsSpan.End))
                    {
                        yield return new IntLightInterval(ex.Start, CdsSpan.End);
                        break;
                    }
                    yield return new IntLightInterval(ex.Start, ex.End);
                }
            }
        }

        /// <summary>
        /// With highlighted intervals, an exon end gets a label only when a highlighted interval
        /// starts or ends exactly on it, while a CDS end gets one when it lies inside such an
        /// interval. With no highlights, every exon end and both CDS ends get labels. A boundary
        /// matched by several intervals is accumulated again but still keeps one dictionary entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CollectLabels(IList<IntLightInterval> highlightedIntervals, IList<GeneRendering.ExonPixelInterval> pseudoPxIntervals,
                                  IDictionary<int, LabelLocation> nucLocationDict)
        {
            foreach (var exon in Exons)
            {
                if (highlightedIntervals.Count > 0)
                {
                    foreach (var highlightedInterval in highlightedIntervals)
                    {
                        if (highlightedInterval.Start == exon.Left || highlightedInterval.End == exon.Left)
                            AccumulateLabels(exon.Left, IsSelected, pseudoPxIntervals, nucLocationDict);
                        if (highlightedInterval.End == exon.Right || highlightedInterval.Start == exon.Right)
                            AccumulateLabels(exon.Right, IsSelected, pseudoPxIntervals, nucLocationDict);
                    }
                    continue;
                }
                AccumulateLabels(exon.Left, IsSelected, pseudoPxIntervals, nucLocationDict);
                AccumulateLabels(exon.Right, IsSelected, pseudoPxIntervals, nucLocationDict);
            }

            if (CdsSpan != null)
            {
                if (highlightedIntervals.Count > 0)
                {
                    foreach (var highlightedInterval in highlightedIntervals)
                    {
                        if (highlightedInterval.Contains(CdsSpan.Left))
                            AccumulateLabels(CdsSpan.Left, IsSelected, pseudoPxIntervals, nucLocationDict);
                        if (highlightedInterval.Contains(CdsSpan.Right))
                            AccumulateLabels(CdsSpan.Right, IsSelected, pseudoPxIntervals, nucLocationDict);
                    }
                }
                else
                {
                    AccumulateLabels(CdsSpan.Left, IsSelected, pseudoPxIntervals, nucLocationDict);
                    AccumulateLabels(CdsSpan.Right, IsSelected, pseudoPxIntervals, nucLocationDict);
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void AccumulateLabels(int nuc, bool main, IList<GeneRendering.ExonPixelInterval> pseudoPxIntervals,
                                  IDictionary<int, LabelLocation> nucLocationDict)
        {
            // The dictionary key is the position plus one, while the pixel uses the original
            // position. Example: exon Left 99 is stored under key 100 at the pixel for 99.
            nuc = nuc + 1;
            if (!nucLocationDict.TryGetValue(nuc, out var labelLoc))
            {
                var X = (int)GeneRendering.ConvertNucPositionToPixel(pseudoPxIntervals, nuc- 1);
                nucLocationDict[nuc] = new LabelLocation{
                    X = X, ShiftedX = X, Y = ExonYOffset, IsMain = main
                };
            }
            else
            {
                // A shared position is promoted to main once any selected transcript hits it and
                // is never demoted. Y takes the ExonYOffset of the transcript that touched it
                // last, and X is kept from the first.
                if (main)
                    labelLoc.IsMain = true;
                labelLoc.Y = ExonYOffset;
            }
        }

        /// <summary>
        /// Draws in this order: the arrow when selected, then exons, the CDS bar, the quality
        /// marker and the name, so later items are drawn over earlier ones. Antialiasing is off for
        /// shapes. A valid CdsSpan is drawn over the exons; otherwise, when isCdsMethod is set, the
        /// whole Span is drawn as CDS.
        /// </summary>
        public void Render(GraphicsDX gdx, int y, int width, int xPaddingLeft, int xPaddingRight, 
                           ICollection<Exon> exonNucIntervalsMain, IList<GeneRendering.ExonPixelInterval> exonPseudoPixelIntervals,
                           IPenDX pen, IBrushDX exonBrush, IBrushDX cdsBrush, IBrushDX highlightedExonBrush,
                           IBrushDX selectedBackBrush, IBrushDX geneNameBrush, IPenDX highlightedExonPen,
                           bool drawBackground, int mouseNucPos, TranscriptView.NameLocation nameLocation)
        {
            gdx.Antialiasing = false;
            if (IsSelected)
                DrawArrow(gdx, xPaddingLeft, ExonYOffset, pen, exonBrush);

            //render just Exons? here and CDS below;
            RenderExons(gdx, width, exonNucIntervalsMain, exonPseudoPixelIntervals, pen, exonBrush, highlightedExonBrush, 
                        selectedBackBrush, highlightedExonBrush, highlightedExonPen, drawBackground, mouseNucPos);

            if (CdsSpan != null && CdsSpan.IsValid)
                RenderCdsSpanOntoPixelExons(gdx, cdsBrush, CdsSpan, Exons, exonPseudoPixelIntervals);
            else if (isCdsMethod)
                RenderCdsSpanOntoPixelExons(gdx, cdsBrush, Span, Exons, exonPseudoPixelIntervals);
            
            RenderQuality(gdx, y, pen, exonPseudoPixelIntervals.ToList());

            RenderName(gdx, xPaddingLeft, y, width, geneNameBrush, nameLocation);    
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RenderExons(GraphicsDX gdx, int width, ICollection<Exon> exonNucIntervalsMain, IList<GeneRendering.ExonPixelInterval> exonPseudoPixelIntervals,
                                 IPenDX pen, IBrushDX exonBrush, IBrushDX highlightedBrush, IBrushDX selectedBackBrush,
                                 IBrushDX highlightedExonBrush, IPenDX highlightedExonPen, bool drawBackground, int mouseNucPos)
        {
            GeneRendering.RenderConnectedExons(gdx, ExonYOffset, width, EXON_HEIGHT, Exons, exonNucIntervalsMain,
                                               exonPseudoPixelIntervals,
                                               pen, exonBrush, highlightedBrush, selectedBackBrush, highlightedExonBrush, highlightedExonPen,
                                               Span.Ori, IsSelected, drawBackground, mouseNucPos);
        }

        /// <summary>
        /// The intervals passed in are in nucleotides (Render passes Exons) and are turned into
        /// pixels here. Each exon from the one holding the CDS start to the one holding the CDS end
        /// becomes a rectangle 3 pixels tall at ExonYOffset. The first rectangle is cut at the CDS
        /// start and the last at the CDS end. If no exon holds the start, nothing is drawn.
        /// </summary>
        private void RenderCdsSpanOntoPixelExons<T>(GraphicsDX gdx, IBrushDX brush, IInterval cdsSpan,
                                           ICollection<T> exonPixelIntervals, IList<GeneRendering.ExonPixelInterval> pseudoPxIntervals)
                                           where T: Interval
        {
            gdx.Brush = brush;
            var cdsPixels = new List<Rectangle>(exonPixelIntervals.Count);
            var cds_height = 3;
            var cdsStarted = false;
            foreach (var exonInterval in exonPixelIntervals)
            {
                var end = false;
                var cdsLeft = (int)GeneRendering.ConvertNucPositionToPixel(pseudoPxIntervals.ToList(), exonInterval.Start);
                var cdsRight = (int)GeneRendering.ConvertNucPositionToPixel(pseudoPxIntervals.ToList(), exonInterval.End);
                if (!cdsStarted && exonInterval.Contains(cdsSpan.Start)) 
                {
                    cdsStarted = true;
                    cdsLeft = (int)GeneRendering.ConvertNucPositionToPixel(pseudoPxIntervals.ToList(), cdsSpan.Start);
                }
                    
                if (cdsStarted)
                {
                    if (exonInterval.Contains(cdsSpan.End))
                    {
                        cdsRight = (int)GeneRendering.ConvertNucPositionToPixel(pseudoPxIntervals, cdsSpan.End);
                        end = true;
                    }

                    cdsPixels.Add(Rectangle.FromLTRB(cdsLeft, ExonYOffset, cdsRight, ExonYOffset + cds_height));
                    if (end)
                        break;
                }
            }
            if (cdsPixels.Any())
            {
                // Filled with the brush set on gdx above, then outlined with the current pen.
                gdx.FillRectangles(cdsPixels.ToArray());
                gdx.DrawRectangles(cdsPixels.ToArray());
            }
        }      
        
        private void RenderQuality(GraphicsDX gdx, int y, IPenDX pen, IList<GeneRendering.ExonPixelInterval> pseudo_pxIntervals)
        {
            if (QualityColor == null)
                return;

            // A 5 by 5 square centred on the span start pixel and on the top edge of the exon row.
            // Example: a start pixel of 40 and an ExonYOffset of 30 give a square from (38, 28) to
            // (43, 33).
            var rect = new Rectangle(
                        (int)GeneRendering.ConvertNucPositionToPixel(pseudo_pxIntervals, Span.Start) - 2,
                        ExonYOffset - 2, 5, 5);
            
            var qualityBrush = gdx.CreateBrush(QualityColor.Value);
            gdx.DrawFilledRectangle(pen, qualityBrush, rect);
        }

        private void DrawArrow(GraphicsDX gdx, int x, int y, IPenDX pen, IBrushDX brush)
        {
            // A right-pointing triangle, 4 pixels out from its centre, 20 pixels right of x and
            // centred on the exon row. Example: y = 30 gives points (x+20, 31), (x+24, 35) and
            // (x+20, 39).
            var left = x + 20;
            var center = y + (EXON_HEIGHT / 2);
            var points = new[]
            {
                new Point(left, center - 4),
                new Point(left + 4, center),
                new Point(left, center + 4),
            };
            gdx.DrawFilledPolygon(brush, pen, points);
        }

        private void RenderName(GraphicsDX gdx, int x, int y, int width, IBrushDX brush, TranscriptView.NameLocation nameLocation)
        {
            // Hide draws nothing. By default the name sits at (x+35, y+3); Middle centres it
            // across the full width and lifts it 2 pixels.
            if (nameLocation == TranscriptView.NameLocation.Hide)
                return;

            var row0H = 14;
            var geneName = GeneName.TrimWithEllipsisInTheMiddle(row0H);
            int text_y = y + 3, text_x = x + 35;
            if (nameLocation == TranscriptView.NameLocation.Middle)
            {
                var txtSize = gdx.MeasureString(geneName, NAME_FONT);
                text_x = (width / 2) - (int)(txtSize.Width / 2);
                text_y -= 2;
            }
            // Antialiasing is turned on only for the text and set back to off, the state the shape
            // drawing expects.
            gdx.Antialiasing = true;
            gdx.DrawString(geneName, NAME_FONT, brush, text_x, text_y);
            gdx.Antialiasing = false;
        }

        public bool IsClickableArea(int y, int nuc)
        {
            return OnBalloonArea(y, nuc);
        }

        public bool OnBalloonArea(int y, int nuc)
        {
            // Both bounds are inclusive, and Left and Right are used so the test does not depend
            // on strand. Example: with ExonYOffset 30, y from 30 to 40 inside the span is a hit.
            return ExonYOffset <= y && y <= ExonYOffset + EXON_HEIGHT && span.Left <= nuc && span.Right >= nuc;
        }
    }
}
