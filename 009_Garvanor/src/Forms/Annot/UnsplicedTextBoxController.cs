/*
 * Shows a gene's unspliced genomic DNA as a header row followed by the raw bases, with extra5 and
 * extra3 flanking bases, and links it to the shared nucleotide selection. Text positions map
 * linearly to genome positions from the gene span start, with the sign set by the strand. SetText
 * records the header length and flank sizes that the mappings use. It then adds colour ranges for
 * the flanks, gene body, exons, CDS, overlaps from the chosen tracks and poly-N runs, sets the
 * text and re-applies the selection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using EvvoLia;
using EvvoLia.Annotation;
using EvvoLia.Sequence;
using Qualara.Common;
using Qualara.GUI.HugeTextBox;
using NorveRel.Annot;
using Garvanor.Controls;

namespace Garvanor.Forms.Annot {
    public class UnsplicedTextBoxController : SequenceTextBoxController {

        private static readonly Color EXON_COUNT_TEXT_COLOR = Color.Red;
        private static readonly Color CDS_BACKGROUND_COLOR = Color.FromArgb(0xFF, 0xFF, 0xE0, 0xC0);
        private static readonly string DOUBLE_NEWLINE = Environment.NewLine + Environment.NewLine;


        private int _headerLength;
        private int _extra5;
        private int _extra3;

        public GeneCoords GeneCoords { get; set; }


        public UnsplicedTextBoxController(HugeTextBoxCore textBox, IMetricsPositionController positionController) : base(textBox, positionController) {

        }
        protected override bool IsReadyForMetric() {
            return GeneCoords != null;
        }

        protected override int ConvertNucPositionToTextPosition(int nucPos) {
            int textStartPos = _headerLength + _extra5;
            // For a forward gene starting at 1000, with header 10 and extra5 50, base 1005 gives
            // 65; on the reverse strand, base 995 also gives 65.
            return (nucPos - GeneCoords.Span.Start) * (GeneCoords.Span.IsDir ? 1 : -1) + textStartPos;
        }

        protected override int ConvertTextPositionToNucPosition(int textPos) {
            // Text before the sequence counts as the first flank base, and the result is capped at
            // gene length plus extra3. For example, text position 5 with header 10 and extra5 50
            // gives -50, the first base of the 5' flank.
            int geneBasedPos = Math.Min(Math.Max(textPos - _headerLength, 0) - _extra5, GeneCoords.Span.Length + _extra3);
            return GeneCoords.Span.Start + geneBasedPos * (GeneCoords.Span.IsDir ? 1 : -1);
        }

        public void SetText(AnnotProperties annotProperties, string header, int extra5, int extra3, ISet<string> selectedTrackNames, IList<Interval> polyN) {
            UnsplicedSeqDetails unsplicedSeq = annotProperties.UnsplicedSequence;
            if (unsplicedSeq == null || unsplicedSeq.UnsplicedDna == null) {
                // Without DNA, the previous text, flank sizes and header length stay as they were.
                return;
            }
            _extra5 = extra5;
            _extra3 = extra3;
            // Here the highlighting ranges are registered before the text is replaced.
            _textBox.ClearHighlightingRanges();
            string headerRow = ">" + header + Environment.NewLine;
            string seqBuf = headerRow + unsplicedSeq.UnsplicedDna.SeqBuf;
            if (!string.IsNullOrEmpty(headerRow)) {
                _textBox.AddHighlightingRange(0, headerRow.Length, _textBox.ForeColor, Color.Empty, FontStyle.Regular);
            }
            _headerLength = headerRow.Length;
            int fullSeqStart = _headerLength;
            // fullSeqStart and fullSeqEnd move inward past the flanks to bound the gene body.
            // fullSeqEnd is inclusive, hence the +1 on range ends.
            int fullSeqEnd = seqBuf.Length - 1;
            //Extra-5
            if (extra5 > 0) {
                _textBox.AddHighlightingRange(fullSeqStart, fullSeqStart + extra5, Color.Green, Color.Empty, FontStyle.Regular);
                fullSeqStart += extra5;
            }
            if (extra3 > 0) {
                _textBox.AddHighlightingRange(fullSeqEnd - extra3 + 1, fullSeqEnd + 1, Color.Green, Color.Empty, FontStyle.Regular);
                fullSeqEnd -= extra3;
            }
            //Whole gene
            _textBox.AddHighlightingRange(fullSeqStart, fullSeqEnd + 1, Color.Blue, Color.Empty, FontStyle.Regular);
            //CDS
            int? cdsStart = null;
            int? cdsEnd = null;
            bool isCdsDefined = false;
            if (unsplicedSeq.UnsplicedCds != null) {
                // CDS coordinates count from the gene start, after the 5' flank.
                cdsStart = unsplicedSeq.UnsplicedCds.Left + fullSeqStart;
                cdsEnd = unsplicedSeq.UnsplicedCds.Right + fullSeqStart;
                isCdsDefined = true;
            }
            // When IsCdsMethod is true, whole exons get the CDS background; otherwise only the
            // part inside the CDS does, through the second range below.
            bool isCdsMethod = annotProperties.IsCdsMethod ?? false;
            //Exon highlighting
            foreach (Interval exon in ExonUtils.TranslateExonCoords(annotProperties.Exons.ToList())) {
                int exonStart = exon.Start + fullSeqStart;
                int exonEnd = exonStart + exon.Length - 1;
                _textBox.AddHighlightingRange(exonStart, exonEnd + 1, EXON_COUNT_TEXT_COLOR, isCdsMethod ? CDS_BACKGROUND_COLOR : Color.Empty, FontStyle.Regular);  //+1 because right bound is not included                
                if (isCdsDefined) {
                    Interval commonPart = new Interval(exonStart, exonEnd).Intersection(new Interval(cdsStart.Value, cdsEnd.Value));
                    if (commonPart != null && commonPart.IsValid) {
                        _textBox.AddHighlightingRange(commonPart.Start, commonPart.End + 1, EXON_COUNT_TEXT_COLOR, CDS_BACKGROUND_COLOR, FontStyle.Regular);  //+1 because right bound is not included
                    }
                }
            }
            foreach (string exisingTrackName in selectedTrackNames) {
                IList<Interval> trackHits;
                // Only tracks named in selectedTrackNames that have hits are underlined. Their
                // coordinates count from the start of the unspliced DNA, 5' flank included, and
                // are clipped to its length.
                if (annotProperties.OverlappingGenes.AnnotOverlaps.TryGetValue(exisingTrackName, out trackHits) && trackHits != null) {
                    foreach (Interval overlap in trackHits) {
                        Interval increasedOverlap = new Interval(overlap.Left, overlap.Right);
                        increasedOverlap = increasedOverlap.Intersection(new Interval(0, unsplicedSeq.UnsplicedDna.Length - 1));
                        if (increasedOverlap.IsValid) {
                            _textBox.AddHighlightingRange(fullSeqStart - extra5 + increasedOverlap.Left, fullSeqStart - extra5 + increasedOverlap.Right + 1, Color.Empty, Color.Empty, FontStyle.Underline);
                        }
                    }
                }
            }
            if (polyN != null) {
                foreach (Interval polyNSpan in polyN) {
                    // Poly-N intervals count from the gene start, like exons.
                    _textBox.AddHighlightingRange(fullSeqStart + polyNSpan.Left, fullSeqStart + polyNSpan.Right + 1, Color.Black, Color.Cyan, FontStyle.Regular);
                }
            }
            //Append newlines so the user can see the lines where the user can select the sequence. Without it it's impossible to select the last line (without scrolling)
            if (!seqBuf.EndsWith(DOUBLE_NEWLINE)) {
                // Tops up the ending so the text finishes with at least two newlines, adding one
                // or two as needed.
                seqBuf += seqBuf.EndsWith(Environment.NewLine) ? Environment.NewLine : DOUBLE_NEWLINE;
            }

            using (new SelectionIgnoreToken(this)) {
                _textBox.SetText(seqBuf);
                _textBox.Canvas.Refresh();
            }
            UpdateSelectionFromPositionController();
        }
    }
}
