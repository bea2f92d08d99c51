/*
 * Draws one sample's lane in the SNP translation view and maps between nucleotide positions and
 * screen pixels for it. Render paints the parts in layers, each over the last: background,
 * selection arrow, exon overlays, name label, selected-SNP marker, SNP ticks, then busy ranges. It
 * reads the selection, mouse and annotation state from the parent SnpTranslationModel on every
 * paint. Pixel mapping is delegated to that same parent model, and NearestSnp lets callers turn a
 * clicked nucleotide into a SNP.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using NorveRel.SnpModels;
using Qualara;
using Qualara.GUI;
using EvvoLia.Annotation;

namespace Garvanor.Elements.SnpTranslation
{
    public class SnpTranSnpLaneElement : SnpTranBaseElement
    {
        public static int BarH => Globals.FontTrackH;
        const int TICK_H = 10;
        /// <summary>
        /// Default distance in nucleotides for NearestSnp; a SNP is returned only if it is strictly
        /// closer than this.
        /// </summary>
        const int SNP_POS_TOLERANCE = 10;
        const int ARROW_LENGTH = 12;
        /// <summary>
        /// Shared by all lanes; alpha 100 keeps the bar and ticks underneath visible through the
        /// exon overlay.
        /// </summary>
        static Brush brshExon = new SolidBrush(Color.FromArgb(100, Color.LightCyan));

        readonly TranslatedSnpLaneModel snpTranLaneModel;
        string FullName;
        public TranslatedSnpLaneModel SnpTranLaneModel => snpTranLaneModel;
        private string ViewableName => SnpTranLaneModel.Parent.ShowFullSampleNames ? FullName : Name;

        public Qualara.Db.NumId LaneId { get; private set; }

        public SnpTranSnpLaneElement(TranslatedSnpLaneModel snpTranLaneModel, Rectangle rip)
        {
            this.snpTranLaneModel = snpTranLaneModel;
            RectInParent = rip;

            LaneId = snpTranLaneModel.LaneId;
            Name = snpTranLaneModel.Name;
            FullName = snpTranLaneModel.FullName;

            MouseEnter += SnpTranSnpElement_MouseEnter;
            MouseLeave += SnpTranSnpElement_MouseLeave;
        }

        void SnpTranSnpElement_MouseLeave(object sender, MouseEventArgs e)
        {
            IsHighlighted = false;
            // Repaints only this lane's rectangle, not the whole parent control.
            parent.Invalidate(ScreenRectangle);
        }

        void SnpTranSnpElement_MouseEnter(object sender, MouseEventArgs e)
        {
            IsHighlighted = true;
            parent.Invalidate(ScreenRectangle);
        }

        public override void Render(PaintEventArgs e)
        {
            if (!e.ClipRectangle.IntersectsWith(ScreenRectangle))
                return;

            var parentModel = SnpTranLaneModel.Parent;
            if (!parentModel.IsValid)
                return;
            var g = e.Graphics;
            var sr = ScreenRectangle;
            // The highlight is worked out again from the parent model on each paint, so it
            // overrides what the mouse handlers set; a lane shows as highlighted only while it is
            // the parent's PanelUnderMouse.
            IsHighlighted = parentModel.PanelUnderMouse == this;
            g.FillRectangle(IsHighlighted ? Brushes.LightGray : Brushes.DarkGray, sr);
            IsSelected = parentModel.SelectedLaneId == SnpTranLaneModel.LaneId;
            if (IsSelected)
            {
                // The arrow ends just left of a fixed 150-pixel mark: with ARROW_LENGTH 12 it
                // starts at sr.X + 150 - 12 - 2 = sr.X + 136.
                g.DrawArrow(Pens.Brown, Brushes.Yellow,
                    sr.X + 150 - ARROW_LENGTH - 2, sr.Y + 1,
                    ARROW_LENGTH, 10, 2);
            }


            int barTop = sr.Y;
            g.DrawLine(Pens.LightGray, sr.X, barTop, sr.Right, barTop);
            foreach (var exon in parentModel.SelectedAnnot.Exons)
            {
                var exStart = FromModelToScreen(exon.Start);
                var exEnd = FromModelToScreen(exon.End);
                // Math.Abs keeps the width positive when the exon's end maps left of its start.
                g.FillRectangle(brshExon, exStart, barTop, Math.Abs(exEnd - exStart), BarH);
            }

            // The label is as wide as the measured name plus 2 pixels and 13 pixels tall; it is
            // drawn only when it touches the clip area.
            var snptranNameRect = new RectangleF(sr.X, barTop, (int)(g.MeasureString(ViewableName, Globals.FontTrack).Width + 2), 13);
            if (snptranNameRect.IntersectsWith(e.ClipRectangle))
            {
                g.FillRoundRectangle(Brushes.Gray, Pens.Gray, snptranNameRect, 5);
                g.DrawString(ViewableName, Globals.FontTrack, Brushes.White, sr.X + 1, barTop);
            }

            if (parentModel.SelectedSnpPos.HasValue && parentModel.PanelWithSelectedSnp == this)
            {
                var nucX = FromModelToScreen(parentModel.SelectedSnpPos.Value);
                // The marker is BarH wide and centred on the nucleotide: with BarH 12 it spans
                // nucX - 6 to nucX + 6.
                g.FillEllipse(Brushes.Yellow, nucX - BarH/2, sr.Y, (2 * BarH)/2, sr.Height);
            }
            // draw snps
            if (SnpTranLaneModel.Snps != null)
            {
                foreach (var snp in SnpTranLaneModel.Snps)
                {
                    var nucX = FromModelToScreen(snp.Pos);
                    // The tick is black when the SNP lies inside the selected annotation's span
                    // and gray outside it; it is TICK_H pixels tall from the top of the bar.
                    g.DrawLine(parentModel.SelectedAnnot.Span.Contains(snp.Pos) ? Pens.Black : Pens.Gray, nucX, barTop + 1, nucX, barTop + TICK_H);
                    if (!snp.IsSynonymous)
                    {
                        // A small red square beside the tick marks a SNP that changes the amino
                        // acid.
                        g.DrawFilledRectangle(Pens.DarkRed, Brushes.Red,
                            new Rectangle(nucX + 1, barTop + 1, 4, 4));
                    }
                }

            }
            // general busy ranges
            if (parentModel.BusyRanges != null)
                foreach (var busyRange in parentModel.BusyRanges)
                {
                    var left = FromModelToScreen(busyRange.Left);
                    // The +1 makes the right end inclusive, so a range whose ends map to the same
                    // pixel still draws 1 pixel wide.
                    g.FillConstructionRectangle(new Rectangle(left, sr.Top, FromModelToScreen(busyRange.Right) - left + 1, sr.Height));
                }
        }

        /// <summary>
        /// Sorts the lane's SNPs by distance to nuc and takes the closest one. If the lane has no
        /// SNPs, or the closest is posTolerance or more away, it returns SnpModel(-1) instead of
        /// null. Example: nuc 100, tolerance 10, SNPs at 95 and 112 gives 95; with only 112 present
        /// it gives SnpModel(-1).
        /// </summary>
        public SnpModel NearestSnp(int nuc, int posTolerance = SNP_POS_TOLERANCE)
        {
            if (SnpTranLaneModel.Snps == null)
                return new SnpModel(-1);
            var nearestSnpModels = SnpTranLaneModel.Snps.OrderBy(s => Math.Abs(nuc - s.Pos));
            if (nearestSnpModels.Any())
            {
                var nearestSnpModel = nearestSnpModels.First();
                if (Math.Abs(nearestSnpModel.Snp.Pos - nuc) < posTolerance)
                    return nearestSnpModel.Snp;
            }
            return new SnpModel(-1);
        }

        public int FromModelToScreen(int nuc)
        {
            // Adds the lane's X offset inside its parent to the pixel position the parent model
            // gives.
            return SnpTranLaneModel.Parent.GetExonPixelPositionByNucPosition(nuc) + RectInParent.X;
        }
        public int FromScreenToModel(int x)
        {
            // Hands x to the parent model as it is, with no RectInParent.X offset taken off.
            return SnpTranLaneModel.Parent.GetNucPositionByPixelPosition(x);
        }
    }

}
