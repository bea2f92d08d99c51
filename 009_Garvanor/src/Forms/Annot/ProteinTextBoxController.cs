/*
 * Shows a protein as a one-record FASTA text and keeps its selection in step with a
 * nucleotide-based position controller. Positions are converted between genome coordinates and
 * residue positions in the text through GeneCoords and its CDS span. SetText lays out the text and
 * records _headerLength and _sequenceAALength, which both conversions and GetSelectedNucsNumber
 * rely on. It also flags a first residue that is not methionine and any internal stop codon.
 * Conversions are gated by IsReadyForMetric on the widened CDS span that the GeneCoords setter
 * derives.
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
using Garvanor.Controls;

namespace Garvanor.Forms.Annot {
    public class ProteinTextBoxController : SequenceTextBoxController {

        private static readonly Color ERROR_FORE_COLOR = Color.Red;
        private static readonly Color ERROR_BACK_COLOR = Color.White;


        private int _headerLength;
        private int _sequenceAALength;
        
        private GeneCoords _geneCoords;
        public GeneCoords GeneCoords {
            get { return _geneCoords; }
            set {
                _geneCoords = value;
                if (_geneCoords != null && _geneCoords.CdsSpan != null) {
                    // Widens the CDS by one base on each side along the strand, floored at 0, so
                    // positions just outside the CDS have their own clamp targets. A forward span
                    // 100..400 gives 99..401; a reverse span with Start 400 and End 100 gives
                    // 401..99.
                    geneCdsSpanEnlarged = new Interval(Math.Max(0, _geneCoords.CdsSpan.Start + (_geneCoords.CdsSpan.IsDir ? -1 : 1)), Math.Max(0, _geneCoords.CdsSpan.End + (_geneCoords.CdsSpan.IsDir ? 1 : -1)));
                }
                else {
                    geneCdsSpanEnlarged = null;
                }
            }
        }

        private Interval geneCdsSpanEnlarged;

        public ProteinTextBoxController(HugeTextBoxCore textBox, IMetricsPositionController positionController) : base(textBox, positionController) {

        }

        public override int GetSelectedNucsNumber() {
            // Orders the two selection ends, then keeps only the part inside the residue text, so
            // header characters and the trailing newline count for nothing. With header 8, 100
            // residues and selection 14 to 10, this gives 10..14: 4 residues, 12 nucleotides.
            int selectionStart = Math.Min(_textBox.SelectionStart, _textBox.SelectionEnd);
            int selectionEnd = Math.Max(_textBox.SelectionStart, _textBox.SelectionEnd);
            IInterval<int> selectedSpan = new Interval<int>(selectionStart, selectionEnd).Intersect(new Interval<int>(_headerLength, _headerLength + _sequenceAALength));
            return selectedSpan != null ? (selectedSpan.End - selectedSpan.Start) * 3 : 0;
        }

        protected override bool IsReadyForMetric() {
            return geneCdsSpanEnlarged != null;
        }

        protected override int ConvertNucPositionToTextPosition(int nucPos) {
            // Positions outside the widened CDS are clamped onto its ends, which map to the caret
            // just before or just after the residues.
            int nucPosInGene = geneCdsSpanEnlarged.ClampValueByInterval(nucPos);
            if (nucPosInGene == geneCdsSpanEnlarged.Start) {
                return _headerLength - 1; //Just before the start of the AA sequence
            }
            if (nucPosInGene == geneCdsSpanEnlarged.End) {
                return _headerLength + _sequenceAALength; //Just after the end of the AA sequence
            }
            int transcriptBasedStart = _geneCoords.MapGenomeCoordinateToTranscript(nucPosInGene, GeneCoords.TranscriptPositionRoundMode.ROUND_TO_NEXT_EXON_START);
            int cdsBasedStart = _geneCoords.MapGenomeCoordinateToTranscript(_geneCoords.CdsSpan.Start, GeneCoords.TranscriptPositionRoundMode.NO_ROUND);
            // Counts bases along the transcript from the CDS start and divides by 3, truncating,
            // so all three bases of a codon land on one residue. For example, 7 bases past the CDS
            // start gives index 2, which is text position _headerLength + 2.
            return _headerLength + (transcriptBasedStart - cdsBasedStart) / 3;
        }

        protected override int ConvertTextPositionToNucPosition(int textPos) {
            int aaIndex = textPos - _headerLength;
            if (aaIndex < 0) {
                return geneCdsSpanEnlarged.Start;
            }
            else if (aaIndex >= _sequenceAALength) {
                return geneCdsSpanEnlarged.End;
            }
            else {
                // Returns the genome coordinate of the first base of the residue's codon: 3 bases
                // per residue along the transcript from the CDS start, then mapped back to the
                // genome.
                int transcriptOffset = aaIndex > 0 ? aaIndex * 3 : 0;
                int cdsBasedStart = _geneCoords.MapGenomeCoordinateToTranscript(_geneCoords.CdsSpan.Start, GeneCoords.TranscriptPositionRoundMode.NO_ROUND);
                return _geneCoords.MapTranscriptCoordinateToGenome(cdsBasedStart + transcriptOffset);
            }
        }


        public void SetText(string proteinSequence, string header) {

            // Error ranges hold residue indexes and are shifted by _headerLength only when
            // highlighted.
            List<Interval> errorRanges = new List<Interval>();

            //The first aa should always be methionine (i.e. _START_CHAR)
            if (!string.IsNullOrEmpty(proteinSequence) && char.ToUpper(proteinSequence[0]) != char.ToUpper(EvvoLia.Sequence.Protein.START_CHAR)) {
                errorRanges.Add(new Interval(0, 1));
            }
            //Stop codons in the middle are reported as errors but stop codos at the end are represented with star so are not errors
            IList<int> illegalIndexes = BioUtilities.FindStopCodonIndexes(proteinSequence);
            if (!string.IsNullOrEmpty(proteinSequence) && illegalIndexes != null && illegalIndexes.Count > 0) {
                // A stop at the last index is the normal terminal stop and is not an error.
                List<int> errorIndexes = illegalIndexes.Where(i => i != proteinSequence.Length - 1).ToList();
                if (errorIndexes.Count > 0) {
                    errorRanges.AddRange(errorIndexes.Select(illegalIndex => new Interval(illegalIndex, illegalIndex + 1)));
                }
            }
            _headerLength = string.Format(">{0}", header ?? string.Empty).Length + Environment.NewLine.Length;
            _sequenceAALength = proteinSequence.Length;
            string sequenceText = Seq.FormatFasta(header, proteinSequence, true, -1, false, 0, 0, 1) + Environment.NewLine;

            _textBox.ClearHighlightingRanges();
            _textBox.UnwrapLinesCount = 1;
            // The token keeps the SelectionChanged raised by replacing the text from reaching the
            // position controller. The controller's current selection is then applied to the new
            // text.
            using (new SelectionIgnoreToken(this)) {
                _textBox.SetText(sequenceText);
                _textBox.Canvas.Refresh();
            }
            UpdateSelectionFromPositionController();

            if (errorRanges.Count > 0) {
                // All text, header included, first gets the red foreground. Each error residue
                // then gets a bold range with the two colour constants in swapped slots, so it
                // shows white on red.
                _textBox.AddHighlightingRange(0, sequenceText.Length - 1, ERROR_FORE_COLOR, Color.Empty, FontStyle.Regular);
                foreach (Interval errorRange in errorRanges) {
                    _textBox.AddHighlightingRange(errorRange.Start + _headerLength, errorRange.End + _headerLength, ERROR_BACK_COLOR, ERROR_FORE_COLOR, FontStyle.Bold);
                }
            }
        }
    }
}
