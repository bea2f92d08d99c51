/*
 * Draws a vertical side-by-side view of BLAST hits: each hit's subject span is a coloured bar
 * along the left axis, its query span is a block on a narrow column at the right, and a shaded
 * polygon joins the two. SetVisibleRegion picks the hits of the first selected hit's subject that
 * touch the visible region and computes their combined subject span. It then calls the size
 * handler, which sets the scales and requests a repaint. Paint lays out each hit's rectangles and
 * polygon, stores them on its VisualBlastResult, and draws alignment lines for the selected hit.
 * MouseMove hit-tests those stored polygons under visibleLocker, and MouseClick moves the
 * selection and notifies the host form and MainForm.MapStage.
 */
using Qualara.Blast;
using Qualara.Common;
using Qualara.GUI;
using NorveRel.CommonModels;
using Garvanor.Elements;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Rectangle = System.Drawing.Rectangle;

namespace Garvanor.Controls
{
    /// <summary>
    /// Pairs a hit with its fill brush and outline pen and with the geometry from the last paint;
    /// the rectangles and polygon stay null until Paint assigns them.
    /// </summary>
    internal class VisualBlastResult
    {
        public Brush BackBrush;

        public Pen OuterPen;

        public BlastResult BlastRes;
        public HspRectangle HspQRect;
        public HspRectangle HspSRect;
        public GraphicsPath Polygon;

        public VisualBlastResult(BlastResult br)
        {
            BlastRes = br;
            // The brush depends on identity and on whether both strands are DIR; the outline is a
            // same-hue colour derived with factor 0.5.
            var brBack = BlastHspElement.GetBrushForHsp(br.Identity,
                                       br.BlastHsp.QStrand == ORI.DIR && br.BlastHsp.SStrand == ORI.DIR);
            BackBrush = brBack;
            OuterPen = new Pen(brBack.Color.SameHueColor(0.5f));
        }
    }

    /// <summary>
    /// StartY and EndY keep the oriented ends, while Rect holds the top and height only; IsDown is
    /// true when the start is drawn above the end, since screen y grows downward.
    /// </summary>
    internal class HspRectangle
    {
        public Rectangle Rect;
        public int StartY;
        public int EndY;
        public bool IsDown => StartY < EndY;
    }

    public partial class BlastDistributionControl : UserControl
    {
        private static readonly Brush brushSel = new SolidBrush(Color.FromArgb(150, Color.PeachPuff));
        private static readonly Pen axisPen = new Pen(Color.Black, 5);
        public BlastResult FirstSelectedBlastRes;
        private VisualBlastResult mouseOverVR;
        private double qScale;
        private const int RIGHT_PADDING = 30;
        private const int QUERY_WIDTH = 10;
        private const int BOTTOM_PADDING = 60;

        /// <summary>
        /// Set to Height / 10 in the size handler; Paint leaves this margin both above and below
        /// the query column.
        /// </summary>
        private int queryTop;

        /// <summary>
        ///     Вопрос перевернут
        /// </summary>
        private bool ToInvertQuery;

        /// <summary>
        ///     Субъект перевернут
        /// </summary>
        public bool ToInvertSubj;

        public BlastResult LastSelectedBlastRes;
        private Brush brushQuery = new SolidBrush(Color.FromArgb(200, Color.Cyan));
        private Pen penAlign = new Pen(Color.FromArgb(40, Color.Brown));
        private Pen penAlignStopCodon = new Pen(Color.FromArgb(100, Color.Red));
        private double sScale = 1;
        private Interval visibleRegion, visibleSubjectHit;
        private List<VisualBlastResult> visibleBlast;
        private object visibleLocker = new object();

        public BlastDistributionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Does nothing without FirstSelectedBlastRes. The query is inverted unless both strands
        /// are DIR, and ToInvertSubj flips that again: for example, both DIR with ToInvertSubj true
        /// gives an inverted query and the up arrow.
        /// </summary>
        public void SetVisibleRegion(Interval visibleReg)
        {
            if (FirstSelectedBlastRes == null)
                return;
            if (FirstSelectedBlastRes.BlastHsp.QStrand == ORI.DIR && FirstSelectedBlastRes.BlastHsp.SStrand == ORI.DIR)
                ToInvertQuery = false;
            else
                ToInvertQuery = true;
            if (ToInvertSubj)
                ToInvertQuery = !ToInvertQuery;

            if (ToInvertQuery)
                pictureBoxRight.Image = Properties.Resources.ArrowUp;
            else
                pictureBoxRight.Image = Properties.Resources.ArrowDown;

            // The region is stored before the length check, so a zero-length region keeps the old
            // visibleBlast and makes the size handler do nothing.
            visibleRegion = visibleReg;
            if (visibleRegion.Length == 0)
                return;

            // A hit is kept if either subject end lies inside the region, so a hit whose two ends
            // both fall outside it is dropped even if it covers the whole region.
            visibleBlast = FirstSelectedBlastRes.ParentList
                .Where(br =>
                    (visibleRegion.Contains(br.SubjectStart) || visibleRegion.Contains(br.SubjectEnd)) &&
                    br.SubjectName == FirstSelectedBlastRes.SubjectName).Select(br => new VisualBlastResult(br))
                .ToList();
            // With no match, only the first selected hit is shown and the scale spans the region
            // itself.
            if (visibleBlast.Count == 0)
            {
                visibleSubjectHit = visibleRegion;

                visibleBlast.Add(new VisualBlastResult(FirstSelectedBlastRes));
            }
            else
            {
                // The span runs from the leftmost to the rightmost hit: hits at 100–300 and
                // 250–500 give 100–500.
                var i1 = visibleBlast.Min(b => b.BlastRes.SubjectLeft);
                var i2 = visibleBlast.Max(b => b.BlastRes.SubjectRight);
                visibleSubjectHit = new Interval(i1, i2);
            }

            LastSelectedBlastRes = FirstSelectedBlastRes;
            // Called directly so that sScale and queryTop are recomputed and a repaint is
            // requested for the new list.
            BlastDistributionControl_SizeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Scales the query position and adds queryTop; when inverted, mirrors it within Height -
        /// BOTTOM_PADDING. With Height 405, qScale 0.5, queryTop 40 and y 100 the result is 90, or
        /// 255 when inverted.
        /// </summary>
        private int OrientQuery(int y)
        {
            var top = (int) (y * qScale) + queryTop;
            return ToInvertQuery
                ? Height - BOTTOM_PADDING - top
                : top;
        }

        /// <summary>
        /// Measures the offset from the span start, with no top margin. With span left 1000, sScale
        /// 0.1 and y 1500 the result is 50, or 295 at Height 405 when inverted.
        /// </summary>
        private int OrientSubj(int y)
        {
            var left = (int) ((y - visibleSubjectHit.Left) * sScale);
            return ToInvertSubj
                ? Height - BOTTOM_PADDING - left
                : left;
        }

        /// <summary>
        /// Walks the alignment one column at a time and draws a line between the current subject
        /// and query positions. Each side moves on only when its aligned character is not a gap.
        /// The step is rectangle height / sequence length × SStep or QStep, for example 200 / 100 ×
        /// 3 = 6 px. When a rectangle runs upward the step is negated and the walk starts at its
        /// bottom.
        /// </summary>
        private void DrawAlignmentLines(Graphics gr, VisualBlastResult selectedResult)
        {
            var hsp = selectedResult.BlastRes.BlastHsp;
            var downS = selectedResult.HspSRect.IsDown;
            var downQ = selectedResult.HspQRect.IsDown;
            var subjHeightStep =
                (float) selectedResult.HspSRect.Rect.Height / hsp.Subj.Length * hsp.SStep;
            var queryHeightStep =
                (float) selectedResult.HspQRect.Rect.Height / hsp.Query.Length * hsp.QStep;
            if (!downS)
                subjHeightStep = -subjHeightStep;
            if (!downQ)
                queryHeightStep = -queryHeightStep;
            var linePos = 0;
            var subjRect = selectedResult.HspSRect.Rect;
            var queryRect = selectedResult.HspQRect.Rect;
            float startSubjY = !downS ? subjRect.Bottom : subjRect.Top;
            float startQueryY = !downQ ? queryRect.Bottom : queryRect.Top;
            var alignmentLine = hsp.AlignmentLine;
            for (var i = 0; i < alignmentLine.Length; i++)
            {
                // A match mark is drawn in solid brown when the subject has '*' there, and
                // otherwise in the faint pen.
                if (alignmentLine[i] != ' ') //линия между субъектом и квери
                {
                    gr.DrawLine(hsp.SAlign[linePos] == '*' ? Pens.Brown : penAlign,
                        subjRect.Right,
                        startSubjY,
                        queryRect.Left,
                        startQueryY);
                }
                else if (hsp.SAlign[linePos] == '*') //рисуем стоп-кодон
                    gr.DrawLine(penAlignStopCodon,
                        subjRect.Right,
                        startSubjY,
                        queryRect.Left,
                        startQueryY);

                // Gaps hold their side still, so the lines fan out across insertions.
                if (hsp.SAlign[linePos] != '-')
                    startSubjY += subjHeightStep;

                if (hsp.QAlign[linePos] != '-')
                    startQueryY += queryHeightStep;
                linePos++;
            }
        }

        /// <summary>
        /// The axis is drawn before the null check, so it shows even when nothing is selected.
        /// </summary>
        private void BlastDistributionControl_Paint(object sender, PaintEventArgs e)
        {
            var gr = e.Graphics;
            var penSelected = Pens.Brown;
            gr.DrawLine(axisPen, 2, 0, 2, Height - BOTTOM_PADDING);
            gr.SmoothingMode = SmoothingMode.HighQuality;
            var queryLeft = Width - RIGHT_PADDING - QUERY_WIDTH;
            var queryHeight = Height - 2 * queryTop - BOTTOM_PADDING;
            if (FirstSelectedBlastRes == null || FirstSelectedBlastRes.BlastHsp == null)
                return;
            // Maps QuerySize - 1 onto queryHeight so that the last query position lands at the
            // bottom of the column.
            qScale = (double) queryHeight / (FirstSelectedBlastRes.BlastHsp.HspSet.ParentBlast.QuerySize - 1);
            gr.DrawFilledRectangle(Pens.DarkKhaki, Brushes.Khaki,
                new Rectangle(queryLeft, queryTop, QUERY_WIDTH, queryHeight));
            VisualBlastResult selectedResult = null;
            // The same lock as in MouseMove, because this loop rewrites the rectangles and
            // polygons that MouseMove reads.
            if (visibleBlast != null)
                lock (visibleLocker)
                {
                    foreach (var vrBlast in visibleBlast)
                    {
                        var blastRes = vrBlast.BlastRes;
                        // If several hits are flagged as selected, the last one in the list wins.
                        if (blastRes.IsSelected)
                            selectedResult = vrBlast;
                        var yStart = OrientSubj(blastRes.SubjectStart);
                        var yEnd = OrientSubj(blastRes.SubjectEnd);
                        // The bar starts at x = 1, and its width is twice the value returned for
                        // the identity percent.
                        var rect =
                            new Rectangle(1, Math.Min(yStart, yEnd),
                                (int) BlastHspElement.GetWidthForHsp(blastRes.BlastHsp.IdentityPct) * 2,
                                Math.Abs(yStart - yEnd));
                        vrBlast.HspSRect = new HspRectangle {Rect = rect, StartY = yStart, EndY = yEnd};
                        gr.DrawFilledRectangle(vrBlast.BlastRes.IsSelected ? penSelected : vrBlast.OuterPen,
                            vrBlast.BackBrush, rect);

                        // Hits from another query get only a subject bar, so their HspQRect and
                        // Polygon are not set here and they cannot be hovered or lined.
                        if (blastRes.BlastHsp.Query.Name != FirstSelectedBlastRes.BlastHsp.Query.Name)
                            continue;
                        var yStart2 = OrientQuery(blastRes.BlastHsp.Query.Start);
                        var yEnd2 = OrientQuery(blastRes.BlastHsp.Query.End);
                        var rect2 = new Rectangle(queryLeft - 2, Math.Min(yStart2, yEnd2), 14,
                            Math.Abs(yStart2 - yEnd2));
                        vrBlast.HspQRect = new HspRectangle {Rect = rect2, StartY = yStart2, EndY = yEnd2};
                        gr.DrawFilledRectangle(Pens.DarkCyan, brushQuery, rect2);
                        // The polygon joins the bar's right edge to the query block's left edge at
                        // the oriented ends; it is kept for hit-testing in MouseMove.
                        var gp = new GraphicsPath();
                        gp.Reset();
                        var polyPoints = new[]
                        {
                            new Point(vrBlast.HspSRect.Rect.Right, vrBlast.HspSRect.StartY),
                            new Point(vrBlast.HspQRect.Rect.Left, vrBlast.HspQRect.StartY),
                            new Point(vrBlast.HspQRect.Rect.Left, vrBlast.HspQRect.EndY),
                            new Point(vrBlast.HspSRect.Rect.Right, vrBlast.HspSRect.EndY)
                        };
                        gp.AddPolygon(polyPoints);
                        vrBlast.Polygon = gp;
                        gr.FillPolygon(brushSel, polyPoints);
                        //Hsp connection 
                        gr.DrawLine(Pens.Gray, rect.Right, yStart, rect2.Left, yStart2);
                        gr.DrawLine(Pens.Gray, rect.Right, yEnd, rect2.Left, yEnd2);
                    }
                }

            // Alignment lines need both rectangles, so a selected hit from another query is
            // skipped.
            if (selectedResult != null && selectedResult.HspQRect != null)
                DrawAlignmentLines(gr, selectedResult);
        }


        /// <summary>
        /// Acts only after a non-empty region has been set. It maps span length - 1 onto the
        /// drawable height: Height 405 and span length 501 give 345 / 500 = 0.69.
        /// </summary>
        private void BlastDistributionControl_SizeChanged(object sender, EventArgs e)
        {
            if (visibleRegion != null && visibleRegion.Length > 0)
            {
                if (visibleSubjectHit.Length > 0)
                    sScale = (double) (Height - BOTTOM_PADDING) / (visibleSubjectHit.Length - 1);
                queryTop = Height / 10;
                Invalidate();
            }
        }

        /// <summary>
        /// The cursor shows a hand over any polygon from the last paint.
        /// </summary>
        private void BlastDistributionControl_MouseMove(object sender, MouseEventArgs e)
        {
            mouseOverVR = null;
            //search for selected hsp
            lock (visibleLocker)
            {
                // When several polygons overlap, the last one wins, which is the one painted on
                // top.
                if (visibleBlast != null)
                    foreach (var vr in visibleBlast
                        .Where(vr => vr.Polygon != null && vr.Polygon.IsVisible(e.Location)))
                        mouseOverVR = vr;
            }

            if (mouseOverVR == null)
                Cursor = Cursors.Arrow;
            else
                Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Clicking a hovered hit moves the selection to it; clicking elsewhere clears the
        /// selection. In both cases the hit display and the map are refreshed.
        /// </summary>
        private void BlastDistributionControl_MouseClick(object sender, MouseEventArgs e)
        {
            if (mouseOverVR != null)
            {
                if (LastSelectedBlastRes != null)
                    LastSelectedBlastRes.IsSelected = false;
                LastSelectedBlastRes = mouseOverVR.BlastRes;
                mouseOverVR.BlastRes.IsSelected = true;
            }
            else if (LastSelectedBlastRes != null)
            {
                LastSelectedBlastRes.IsSelected = false;
                LastSelectedBlastRes = null;
                mouseOverVR = null;
            }

            // The hit info is updated only when the control sits in a BlastDistributionForm, and
            // it receives null after a clear.
            if (FindForm() is Forms.BlastDistributionForm form)
                form.SetHspInfo(LastSelectedBlastRes);

            Invalidate();
            MainForm.MapStage.Invalidate();
        }
    }
}
