/*
 * Draws BLAST hits as vertical bars on a bird's-eye chromosome whose positions are in base pairs.
 * The constructor turns each hit into a span grown from its HSP genome spans and keeps that span
 * beside the hit. RenderContents maps each span and HSP onto screen Y through the parent control.
 * It highlights the hit and HSP that the shared alignment model reports as selected.
 */
using Qualara.Common;
using Qualara.GUI;
using NorveRel.CommonModels;
using NorveRel.Plate;
using Garvanor.Controls.BirdEye;
using Garvanor.Tracks;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.IO;

namespace Garvanor.Forms.BlastRun
{
    public class BlastHitChromosome : BirdEyeChromosome
    {
        public override string DistanceUnit
        {
            get
            {
                return "bp";
            }
        }
        public BlastHitChromosome(IMapItem map, BlastAlignmentModel model, IEnumerable<BlastHit> hits)
            : base(map)
        {
            this.Model = model;
            this.Hits = new List<BlastHitInterval>();
            // A null hit list leaves Hits empty, so nothing is drawn.
            if (hits != null)
                foreach (var hit in hits)
                {
                    // Each hit's span starts as a new Interval and grows by every HSP's genome
                    // span.
                    var span = new Interval();
                    foreach (var hsp in hit.Hsps)
                    {
                        span.GrowOri(new Interval(hsp.GenomeSpan.Left, hsp.GenomeSpan.Right));
                    }
                    this.Hits.Add(new BlastHitInterval(span, hit));
                }
        }

        private IList<BlastHitInterval> Hits { get; set; }
        public BlastAlignmentModel Model { get; private set; }

        protected override void RenderContents(System.Drawing.Graphics g, float xOffset)
        {
            // The parent control is needed to convert model positions into screen Y.
            if (this.Hits == null || this.ParentControl == null)
                return;
            var rect = TranslateScreenRect(this.ScreenRect);
            var x = (int)(rect.X + xOffset);
            foreach (var hitSpan in this.Hits)
            {
                var screenTop = this.ParentControl.ModelToScreenY(hitSpan.Span.Left);
                // The height adds 1 so the Right end is included: ends mapping to Y 100 and 140
                // give a bar 10 wide and 41 tall.
                var rc = new Rectangle(x, screenTop, 10, this.ParentControl.ModelToScreenY(hitSpan.Span.Right) - screenTop + 1);
                // Selection is read from the model on every paint, so a redraw is enough to show a
                // new selection.
                if (Object.Equals(hitSpan.Hit, this.Model.SelectedHit))
                {
                    g.FillRectangle(selectedHitBrush, rc);
                    // The marker triangle starts one pixel left of the bar, at the hit's vertical
                    // middle.
                    g.FillTriangle(BLACK_BRUSH, new Point(x - 1, (screenTop + rc.Bottom) / 2), 5, DockStyle.Right, null, null);
                }
                else
                    g.FillRectangle(hitBrush, rc);
                foreach (var span in hitSpan.Hit.Hsps)
                {
                    screenTop = this.ParentControl.ModelToScreenY(span.GenomeSpan.Left);
                    // HSP bars sit 2 pixels inside the hit bar and are at least 1 pixel tall, so
                    // very short HSPs still show.
                    var subrc = new Rectangle(x + 2, screenTop, Math.Max(1, 6), Math.Max(1, this.ParentControl.ModelToScreenY(span.GenomeSpan.Right) - screenTop));
                    g.FillRectangle(Object.Equals(span, this.Model.SelectedHsp) ? BLACK_BRUSH : GRAY_BRUSH, subrc);
                }
            }
        }
        public override IList<TrackModel> CreateTrackModels()
        {
            return null;
        }
        private class BlastHitInterval
        {
            public readonly Interval Span;
            public readonly BlastHit Hit;
            public BlastHitInterval(Interval span, BlastHit hit)
            {
                Span = span;
                Hit = hit;
            }
        }
        /// <summary>
        /// Alpha 192 of 255 keeps the hit bars partly transparent.
        /// </summary>
        static readonly Brush hitBrush = new SolidBrush(Color.FromArgb(192, Color.LightGray));
        static readonly Brush selectedHitBrush = new SolidBrush(Color.FromArgb(192, Color.Gold));
        public override IEnumerable<FileParseMessage> Validate()
        {
            return null;
        }
    }
}
