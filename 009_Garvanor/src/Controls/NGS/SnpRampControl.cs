using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Garvanor.Elements.SnpTranslation;
using Garvanor.Forms;

namespace Garvanor.Controls.NGS
{
    /// <summary>
    /// The ramps between the SNP view above, drawn to the genomic scale of the exons, and the
    /// translation below, drawn a letter a base: each exon of the selected annotation joins its
    /// genomic span to its letters, and each variant of the selected sample its position to its
    /// letter. The exon holding the highlighted position is filled darker.
    /// </summary>
    public class SnpRampControl : UserControl
    {
        private static readonly Brush EXON_BRUSH = new SolidBrush(Color.FromArgb(60, Color.Green));
        private static readonly Brush HIGHLIGHTED_EXON_BRUSH = new SolidBrush(Color.FromArgb(140, Color.Green));

        private SnpTranslationForm form;
        private readonly List<RampExonModel> exons = new List<RampExonModel>();
        private readonly List<RampSnpModel> snps = new List<RampSnpModel>();
        private int splitOffset;

        public SnpRampControl()
        {
            DoubleBuffered = true;
            Paint += SnpRampControl_Paint;
        }

        public void Init(SnpTranslationForm translationForm)
        {
            form = translationForm;
            form.Model.SnpsChanged += (s, e) => { BuildRamps(); Invalidate(); };
            form.Model.HighlightedNucChanged += (s, e) => { HighlightExons(); Invalidate(); };
        }

        private SnpTranslationModel Model => form?.Model;

        /// <summary>
        /// Links the exons and the variants to the letters of the selected sample and places
        /// their lower ends, the translation starting splitOffset pixels from the left.
        /// </summary>
        public void CalcXforTranslation(int offset)
        {
            splitOffset = offset;
            if (exons.Count == 0 && snps.Count == 0)
                BuildRamps();
            else
                RecalcX();
        }

        private void RecalcX()
        {
            foreach (var exon in exons.Where(x => x.LinkedTranscriptCooStart >= 0))
                exon.RecalcX(splitOffset);
            foreach (var snp in snps.Where(x => x.LinkedTranscriptCoo >= 0))
                snp.RecalcX(splitOffset);
        }

        private void BuildRamps()
        {
            exons.Clear();
            snps.Clear();
            var lane = Model?.SelectedLane;
            if (lane?.SeqArray == null || Model.SelectedAnnot == null)
                return;
            foreach (var exon in Model.SelectedAnnot.Exons)
            {
                var coords = lane.SeqArray.Select((n, i) => new { n.Pos, i }).Where(x => x.Pos > 0 && exon.Contains(x.Pos)).Select(x => x.i).ToList();
                if (coords.Count == 0)
                    continue;
                // Transcript coordinates run against the genome on the reverse strand, so the
                // exon's first base is then its last letter.
                exons.Add(new RampExonModel(exon.Start, exon.End, form)
                {
                    LinkedTranscriptCooStart = Model.AnnotIsDir ? coords.Min() : coords.Max(),
                    LinkedTranscriptCooEnd = Model.AnnotIsDir ? coords.Max() : coords.Min(),
                });
            }
            foreach (var variant in lane.Snps ?? Enumerable.Empty<NorveRel.SnpModels.TranslatedSnpModel>())
            {
                var ramp = new RampSnpModel(variant.Pos, form);
                ramp.RemapNucs(lane, Model.CdsOffset);
                snps.Add(ramp);
            }
            HighlightExons();
            RecalcX();
        }

        private void HighlightExons()
        {
            foreach (var exon in exons)
                exon.IsHighlighted = exon.NucStart <= Model.HighlitedPos && Model.HighlitedPos <= exon.NucEnd;
        }

        private void SnpRampControl_Paint(object sender, PaintEventArgs e)
        {
            if (Model?.PixIntervals == null || Model.PixIntervals.Count == 0)
                return;
            var g = e.Graphics;
            var bottom = Height - 1;
            foreach (var exon in exons.Where(x => x.StartXinTranslation >= 0))
            {
                var points = new[]
                {
                    new Point(Model.GetExonPixelPositionByNucPosition(exon.NucStart), 0),
                    new Point(Model.GetExonPixelPositionByNucPosition(exon.NucEnd), 0),
                    new Point(exon.EndXinTranslation, bottom),
                    new Point(exon.StartXinTranslation, bottom),
                };
                g.FillPolygon(exon.IsHighlighted ? HIGHLIGHTED_EXON_BRUSH : EXON_BRUSH, points);
            }
            foreach (var snp in snps.Where(x => x.XinTranslation >= 0))
                g.DrawLine(Pens.DarkRed, Model.GetExonPixelPositionByNucPosition(snp.NucPos), 0, snp.XinTranslation, bottom);
        }
    }
}
