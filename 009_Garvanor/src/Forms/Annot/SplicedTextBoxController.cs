/*
 * Shows a spliced transcript, whole or limited to its CDS, as FASTA text in 60-base rows,
 * optionally with a translation row after each sequence row. It links that text to the shared
 * nucleotide selection. Genome positions pass through GeneCoords into transcript positions and
 * then into row and column; text positions go the other way. splicedSeqStartOffset and
 * splicedSeqLength, set by SetText, define the shown stretch of the transcript and feed every
 * mapping. After the text is set, each exon is tinted over its rows in two alternating background
 * colours.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using EvvoLia.Annotation;
using EvvoLia.Sequence;
using Qualara.Common;
using Qualara.GUI.HugeTextBox;
using NorveRel.Annot;
using Garvanor.Controls;

namespace Garvanor.Forms.Annot {
    public class SplicedTextBoxController : SequenceTextBoxController {
        private static readonly Color ExonTextBgColor = Color.FromArgb(223, 230, 245);
        private static readonly Color ExonTextBgColor2 = Color.FromArgb(190, 206, 231);

        private bool _isTranslationLineIncluded;
        private int _headerLength;

        private GeneCoords _geneCoords;
        public GeneCoords GeneCoords {
            get { return _geneCoords; }
            set {
                _geneCoords = value;
                if (_geneCoords != null) {
                    // Only the end is pushed one base outward along the strand, floored at 0; the
                    // start stays the gene's own start.
                    geneSpanEnlarged = new Interval(_geneCoords.Span.Start, Math.Max(0, _geneCoords.Span.End + (_geneCoords.Span.IsDir ? 1 : -1)));
                }
                else {
                    geneSpanEnlarged = null;
                }
            }
        }

        private Interval geneSpanEnlarged;

        private int splicedSeqStartOffset;
        private int splicedSeqLength;

        public SplicedTextBoxController(HugeTextBoxCore textBox, IMetricsPositionController positionController) : base(textBox, positionController) {

        }

        protected override bool IsReadyForMetric() {
            return geneSpanEnlarged != null;
        }

        protected override int ConvertNucPositionToTextPosition(int nucPos) {
            int nucPosInGene = geneSpanEnlarged.ClampValueByInterval(nucPos);
            if (nucPosInGene == geneSpanEnlarged.Start) {
                // The widened start maps to the first character after the header.
                return _headerLength;
            }
            int transcriptPos = _geneCoords.MapGenomeCoordinateToTranscript(nucPosInGene, GeneCoords.TranscriptPositionRoundMode.ROUND_TO_NEXT_EXON_START);
            if (nucPosInGene == geneSpanEnlarged.End) {
                // At the widened end, the mapped transcript position is stepped one further before
                // being laid out.
                transcriptPos++;
            }
            return SplicedNucPosToSplicedTextPos(transcriptPos, false);
        }

        protected override int ConvertTextPositionToNucPosition(int textPos) {
            int transcriptPos = TextPositionToSplicedNucPos(textPos);
            return _geneCoords.MapTranscriptCoordinateToGenome(transcriptPos);
        }

        public void SetText(SplicedSeq splicedSequence, string header, bool includeTranslationLine, bool showCdsOnly) {
            _isTranslationLineIncluded = includeTranslationLine;
            _textBox.WrapCopiedLines = _isTranslationLineIncluded;
            _headerLength = string.Format(">{0}", header ?? string.Empty).Length + Environment.NewLine.Length;
            splicedSeqStartOffset = 0;
            splicedSeqLength = 0;
            if (splicedSequence != null) {
                if (showCdsOnly && splicedSequence.IsSplicedCdsValid) {
                    // The CDS end is inclusive, so a CDS at 10..309 gives offset 10 and length
                    // 300.
                    splicedSeqStartOffset = splicedSequence.SplicedCdsStart.Value;
                    splicedSeqLength = splicedSequence.SplicedCdsEnd.Value - splicedSequence.SplicedCdsStart.Value + 1;
                }
                else {
                    // When the whole sequence is asked for or no valid CDS exists, the offset
                    // stays 0 and the full length is shown. A null sequence leaves both values at
                    // 0.
                    splicedSeqLength = splicedSequence.Length;
                }
            }
            using (new SelectionIgnoreToken(this)) {
                _textBox.SetText(FormatSplicedSeq(splicedSequence, splicedSeqStartOffset, splicedSeqLength, header, _isTranslationLineIncluded));
                _textBox.Canvas.Refresh();
            }
            // The shared selection is re-applied only after the new text and offsets are in place,
            // since the mapping depends on them.
            UpdateSelectionFromPositionController();
            _textBox.ClearHighlightingRanges();
            if (_geneCoords != null) {
                int exonCounter = 0;
                foreach (Exon exon in _geneCoords.Exons) {
                    // Exon bounds are taken in transcript coordinates. The highlight end gets +1
                    // because the end passed to the box is exclusive.
                    int geneBasedStart = _geneCoords.MapGenomeCoordinateToTranscript(exon.Start, GeneCoords.TranscriptPositionRoundMode.NO_ROUND);
                    int geneBasedEnd = _geneCoords.MapGenomeCoordinateToTranscript(exon.End, GeneCoords.TranscriptPositionRoundMode.NO_ROUND);
                    foreach (Interval exonDisplayLine in GetSplicedTextboxIntervalsToCoverRange(geneBasedStart, geneBasedEnd)) {
                        // The parity of the counter alternates the colours, starting with
                        // ExonTextBgColor2 for the first exon.
                        _textBox.AddHighlightingRange(exonDisplayLine.Start, exonDisplayLine.End + 1, _textBox.ForeColor, (exonCounter & 1) == 1 ? ExonTextBgColor : ExonTextBgColor2, FontStyle.Regular);
                    }
                    exonCounter++;
                }
            }
        }

        /// <summary>The bases of the sequence that the box shows (all of it, or its CDS), without translation lines.</summary>
        public string ShownNucs(SplicedSeq splicedSequence) => splicedSequence.SeqBuf.Substring(splicedSeqStartOffset, splicedSeqLength);

        public Interval GetSelectedNucsInterval() {
            // Results include splicedSeqStartOffset, so they are transcript coordinates. Ends keep
            // the text box's order, so Start can exceed End.
            int selectionEnd = TextPositionToSplicedNucPos(_textBox.SelectionEnd);
            int selectionStart = TextPositionToSplicedNucPos(_textBox.SelectionStart);
            return new Interval(selectionStart, selectionEnd);
        }

        public override int GetSelectedNucsNumber() {
            Interval selectionInterval = GetSelectedNucsInterval();
            return Math.Abs(selectionInterval.Start - selectionInterval.End);
        }

        private static string FormatSplicedSeq(SplicedSeq splicedSequence, int splicedSeqStartOffset, int splicedSeqLength, string header, bool showTranslationLine) {
            if (splicedSequence == null) {
                return null;
            }
            // CDS bounds are shifted into the shown substring; a missing bound becomes 0 before
            // the shift.
            int adjustedCdsStart = splicedSequence.SplicedCdsStart.GetValueOrDefault() - splicedSeqStartOffset;
            int adjustedCdsEnd = splicedSequence.SplicedCdsEnd.GetValueOrDefault() - splicedSeqStartOffset;
            string seqBuf = splicedSequence.SeqBuf;
            //The sequence can be adjusted to CDS (if CDS is known) or cut to the actual length. We can't do this in the DB-calling SP, because we're using SeqBuf found elsewhere.
            if (splicedSeqStartOffset > 0 || seqBuf.Length > splicedSeqLength) {
                seqBuf = seqBuf.Substring(splicedSeqStartOffset, splicedSeqLength);
            }
            // The 60 here is the row width that every position mapping in this class assumes.
            return Seq.FormatFasta(header, seqBuf, true, 60, showTranslationLine, adjustedCdsStart, adjustedCdsEnd, splicedSequence.TranslationTableCode) + Environment.NewLine;
        }

        private IList<Interval> GetSplicedTextboxIntervalsToCoverRange(int geneBasedStart, int geneBasedEnd, bool mapToTranslationLine = false) {
            // Both ends are taken relative to the shown stretch and clamped into
            // 0..splicedSeqLength, so exon parts outside a CDS-only view collapse onto its first
            // or last base.
            geneBasedStart = Math.Min(Math.Max(geneBasedStart - splicedSeqStartOffset, 0), splicedSeqLength);   //Being in the splicedSeqStartOffset range is equivalent of not being found in this spliced sequence
            geneBasedEnd = Math.Min(Math.Max(geneBasedEnd - splicedSeqStartOffset, 0), splicedSeqLength);
            int startLineNum = geneBasedStart / 60;
            int startLinePos = geneBasedStart % 60;
            int endLineNum = geneBasedEnd / 60;
            int endLinePos = geneBasedEnd % 60;
            if (!_isTranslationLineIncluded) {
                // Every text row holds 60 bases plus a newline. With a two-character newline, base
                // 130 is row 2, column 10, which is text position _headerLength + 134. Without
                // translation rows, one interval spans all covered rows, newlines included.
                return new List<Interval> { new Interval(_headerLength + startLineNum * (60 + Environment.NewLine.Length) + startLinePos, _headerLength + endLineNum * (60 + Environment.NewLine.Length) + endLinePos) };
            }
            else {
                IList<Interval> intervals = new List<Interval>();
                // With translation rows, sequence rows are the even text rows, so each covered row
                // gets its own interval and the translation rows stay untinted.
                // mapToTranslationLine picks the odd row instead.
                for (int lineNum = startLineNum; lineNum <= endLineNum; lineNum++) {
                    int curLineStart = lineNum == startLineNum ? startLinePos : 0;
                    int curLineEnd = lineNum == endLineNum ? endLinePos : 60;
                    int actualLineNum = lineNum * 2;
                    if (mapToTranslationLine) {
                        actualLineNum++;
                    }
                    intervals.Add(new Interval(_headerLength + actualLineNum * (60 + Environment.NewLine.Length) + curLineStart, _headerLength + actualLineNum * (60 + Environment.NewLine.Length) + curLineEnd));
                }
                return intervals;
            }
        }

        private int TextPositionToSplicedNucPos(int textPos) {
            int nucPosInSplicedSeq = 0;
            int posInGeneTextBox = textPos - _headerLength;
            // Positions inside the header map to the first shown base.
            if (posInGeneTextBox >= 0) {
                int lineNum = posInGeneTextBox / (60 + Environment.NewLine.Length);
                int linePos = posInGeneTextBox % (60 + Environment.NewLine.Length);
                if (_isTranslationLineIncluded) {
                    // A position on a translation row counts as the end of the sequence row above
                    // it.
                    if ((lineNum & 1) == 1) {    //The right part goes after the sequence part
                        linePos = 60;
                    }
                    lineNum = lineNum / 2;
                }
                // The result is capped at splicedSeqLength. With two-character newlines and no
                // translation rows, _headerLength + 70 is row 1, column 8, which is base 68.
                nucPosInSplicedSeq = Math.Min(lineNum * 60 + linePos, splicedSeqLength);
            }
            return splicedSeqStartOffset + nucPosInSplicedSeq;
        }

        /// <summary>
        /// By default translates to the sequence line
        /// </summary>
        private int SplicedNucPosToSplicedTextPos(int splicedNucPos, bool mapToTranslationLine) {
            int textPos = 0;
            // Positions before the shown stretch map to the first character after the header.
            splicedNucPos -= splicedSeqStartOffset;
            if (splicedNucPos >= 0) {
                int lineNum = splicedNucPos / 60;
                int linePos = splicedNucPos % 60;
                if (_isTranslationLineIncluded) {
                    lineNum *= 2;
                    if (mapToTranslationLine) {
                        lineNum++;
                    }
                }
                textPos = lineNum * (60 + Environment.NewLine.Length) + linePos;
            }
            return _headerLength + textPos;
        }
    }
}
