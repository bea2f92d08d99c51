/*
 * Checks a loaded annotation for structural and sequence problems and records each one as an
 * AnnotError instead of stopping at the first. Validate runs its checks in a fixed order: exon
 * presence, poly-N runs in the unspliced DNA, gene-boundary agreement, zero-length exons, CDS
 * placement, overlapping exons, short introns, spliced CDS length and the translated protein. The
 * static helpers FindOverlappingExons and FindSmallIntrons produce the exon-level findings, and
 * FormatInterval renders coordinates for messages. Missing exons or a missing unspliced sequence
 * end validation early, and any exception is caught and becomes one more error.
 */
using EvvoLia;
using EvvoLia.Annotation;
using EvvoLia.Sequence;
using Qualara.Common;
using NorveRel.DataStore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Annot
{
    public class AnnotationValidator
    {
        public PropertyStore PropertyStore { get; set; }

        /// <summary>
        /// Returns true only when nothing was recorded, so warnings alone also make it return
        /// false. The errors list is always created, even on an early return. The numbering loop at
        /// the end is skipped by the early returns and by the catch block, which leaves OrderNumber
        /// at its constructor value of 0 for those errors.
        /// </summary>
        public bool Validate(AnnotProperties annotProperties, out IList<AnnotError> errors)
        {
            errors = new List<AnnotError>();
            try
            {
                Interval cdsSpan = null;
                // sanity
                if (annotProperties.Exons == null || annotProperties.Exons.Count == 0)
                {
                    errors.Add(new AnnotError(AnnotSegment.EXON, "There are no exons for this annotation.", ErrorSeverity.Error));
                    // Later steps index or iterate Exons (FindSmallIntrons reads exons[0] without
                    // a check), so validation has to stop here.
                    return false;
                }

                // check for poly-N
                if (!string.IsNullOrEmpty(annotProperties.UnsplicedSequence?.UnsplicedDna?.SeqBuf))
                {
                    var polyNs = Seq.GetPolyN(annotProperties.UnsplicedSequence.UnsplicedDna.SeqBuf, 11);
                    if (polyNs != null)
                    {
                        // A single poly-N run is a warning that carries its coordinates; two or
                        // more become one error without coordinates that lists every run.
                        switch (polyNs.Count)
                        {
                            case 0:
                                break;
                            case 1:
                                Interval polyN = polyNs[0];
                                errors.Add(new AnnotError(AnnotSegment.NONE, "Poly-N segment found in unspliced sequence at position " + FormatInterval(polyN), ErrorSeverity.Warning, polyN.Start, polyN.End));
                                break;
                            default:
                                var allPolyNs = QualaraUtil.JoinString(polyNs.Select(FormatInterval), ", ");
                                errors.Add(new AnnotError(AnnotSegment.NONE, "Multiple poly-N segments found in CDS, at positions " + allPolyNs + ".", ErrorSeverity.Error));
                                break;
                        }
                    }
                }

                // first exon start must match the gene start, last exon end must match the gene end
                if (!annotProperties.AnnotDetails.CdsStart.HasValue && !annotProperties.AnnotDetails.CdsEnd.HasValue)
                {
                    // This boundary check runs only when neither CDS coordinate is set; if either
                    // is present the exons are not compared with the gene ends. The message shows
                    // positions one-based by adding 1 to the stored coordinates.
                    var firstExon = annotProperties.Exons[0];
                    if (firstExon.Start != annotProperties.AnnotDetails.StartPos)
                    {
                        errors.Add(new AnnotError(AnnotSegment.EXON,
                            $"First exon start coordinate does not match the gene: gene starts at {annotProperties.AnnotDetails.StartPos + 1} but the exon starts at {firstExon.Start + 1}",
                            ErrorSeverity.Error));
                    }
                    var lastExon = annotProperties.Exons[annotProperties.Exons.Count - 1];

                    if (lastExon.End != annotProperties.AnnotDetails.EndPos)
                    {
                        errors.Add(new AnnotError(AnnotSegment.EXON,
                            $"Last exon end coordinate does not match the gene: gene ends at {annotProperties.AnnotDetails.EndPos + 1} but the exon ends at {lastExon.End + 1}",
                            ErrorSeverity.Error));
                    }
                }

                // zero length exons
                var zeroLengthExons = new List<int>();
                // Collects zero-based list indexes of exons whose Length is 0; the messages show
                // these indexes unchanged, while coordinates elsewhere are shifted by 1.
                for (int i = 0; i < annotProperties.Exons.Count; i++)
                {
                    if (annotProperties.Exons[i].Length == 0)
                    {
                        zeroLengthExons.Add(i);
                    }
                }
                switch (zeroLengthExons.Count)
                {
                    case 0:
                        break;
                    case 1:
                        errors.Add(new AnnotError(AnnotSegment.EXON, $"Exon #{zeroLengthExons[0]} has zero length", ErrorSeverity.Error));
                        break;
                    default:
                        var exonNumbers = QualaraUtil.JoinString(zeroLengthExons, ", ");
                        errors.Add(new AnnotError(AnnotSegment.EXON, "Exons # " + exonNumbers + " have zero length", ErrorSeverity.Error));
                        break;
                }

                // gene coords
                Interval geneSpan = new Interval(annotProperties.AnnotDetails.StartPos, annotProperties.AnnotDetails.EndPos);

                // cds
                Interval cds = (annotProperties.AnnotDetails.CdsStart.HasValue && annotProperties.AnnotDetails.CdsEnd.HasValue) ? new Interval(annotProperties.AnnotDetails.CdsStart.Value, annotProperties.AnnotDetails.CdsEnd.Value) : null;
                // A CDS interval exists only when both CdsStart and CdsEnd are set. If it is valid
                // and inside the gene span, its start and its end must each fall in some exon,
                // which need not be the same one; a CDS outside the gene clears cdsSpan. Without a
                // usable CDS, an annotation whose CdnaFlag is false takes the whole gene span as
                // cdsSpan.
                if (cds != null && cds.IsValid)
                {
                    cdsSpan = cds;
                    if (!geneSpan.Contains(cdsSpan))
                    {
                        errors.Add(new AnnotError(AnnotSegment.CDS, "CDS coordinates lie outside of the gene: the CDS was " + FormatInterval(cdsSpan) + ", but the gene is " + FormatInterval(geneSpan), ErrorSeverity.Error));
                        cdsSpan = null;
                    }
                    else
                    {
                        // CDS must be contained in the exons
                        Interval containsCdsStart = annotProperties.Exons.FirstOrDefault(e => e.Contains(cdsSpan.Start));
                        if (containsCdsStart == null)
                        {
                            errors.Add(new AnnotError(AnnotSegment.CDS, $"There are no exons that contain the Cds Start position of {cdsSpan.Start}", ErrorSeverity.Error));
                        }

                        Interval containsCdsEnd = annotProperties.Exons.FirstOrDefault(e => e.Contains(cdsSpan.End));
                        if (containsCdsEnd == null)
                        {
                            errors.Add(new AnnotError(AnnotSegment.CDS, $"There are no exons that contain the Cds End position of {cdsSpan.End}", ErrorSeverity.Error));
                        }
                    }
                }
                else if (!annotProperties.AnnotDetails.CdnaFlag)
                {
                    cdsSpan = geneSpan;
                }

                // overlapping exons
                if (FindOverlappingExons(annotProperties.Exons).Count > 0)
                {
                    // Only whether any overlap exists matters here; the returned list is not used
                    // further.
                    errors.Add(new AnnotError(AnnotSegment.EXON, "Annotation has overlapping exons.", ErrorSeverity.Error));
                    cdsSpan = null;
                }

                // Short introns
                var smallIntrons = FindSmallIntrons(annotProperties.Exons);
                // One short intron is reported with its coordinates shifted to one-based; several
                // produce a single warning that shows at most the first three.
                switch (smallIntrons.Count)
                {
                    case 0:
                        break;
                    case 1:
                        errors.Add(new AnnotError(AnnotSegment.EXON, $"The intron starting at {smallIntrons[0].Start + 1} and ending at {smallIntrons[0].End + 1} is shorter than {SMALLEST_INTRON}.", ErrorSeverity.Warning, smallIntrons[0].Start, smallIntrons[0].End));
                        break;
                    default:
                        var smallIntronDescriptions = QualaraUtil.JoinString(smallIntrons.Take(3).Select(si => si.ToString()), ", ");
                        errors.Add(new AnnotError(AnnotSegment.EXON, $"There are multiple introns shorter than {SMALLEST_INTRON} (e.g. {smallIntronDescriptions}).", ErrorSeverity.Warning));
                        break;
                }

                string splicedSeq = annotProperties.SplicedSeq?.SeqBuf;
                string unsplicedSeq = annotProperties.UnsplicedSequence?.UnsplicedDna?.SeqBuf;

                // This comes after the exon checks so their errors are kept when the unspliced
                // sequence is missing, since without it no spliced sequence can be derived.
                if (string.IsNullOrEmpty(unsplicedSeq))
                {
                    // couldn't even load unspliced sequence
                    errors.Add(new AnnotError(AnnotSegment.DETAILS, "Could not load unspliced sequence.", ErrorSeverity.Error));
                    return false;
                }
                // we can generate the spliced seq here if we need to
                if (string.IsNullOrEmpty(splicedSeq) && !string.IsNullOrEmpty(unsplicedSeq))
                {
                    // Derives a spliced sequence only for the emptiness check below: Extra3
                    // characters are cut from the end, then Extra5 from the start, and the rest is
                    // lower-cased and spliced by exon. For example 100 characters with Extra5 = 10
                    // and Extra3 = 5 become 95 after the first cut, then Substring(10, 85) keeps
                    // original positions 10 to 94.
                    string scaffoldSeq = unsplicedSeq;
                    if (annotProperties.UnsplicedSequence.Extra3 > 0)
                    {
                        scaffoldSeq = scaffoldSeq.Substring(0, scaffoldSeq.Length - annotProperties.UnsplicedSequence.Extra3);
                    }

                    if (annotProperties.UnsplicedSequence.Extra5 > 0)
                    {
                        scaffoldSeq = scaffoldSeq.Substring(annotProperties.UnsplicedSequence.Extra5, scaffoldSeq.Length - annotProperties.UnsplicedSequence.Extra5);
                    }

                    splicedSeq = GeneCoords.SpliceSequence(annotProperties.Exons, scaffoldSeq.ToLower());
                }

                if (string.IsNullOrEmpty(splicedSeq))
                {
                    // should have already had errors flagged
                    return errors.Count == 0;
                }


                // Is spliced sequence divisible by 3?
                if (annotProperties.SplicedSeq != null && annotProperties.SplicedSeq.IsSplicedCdsValid)
                {
                    // CDS bounds are inclusive, hence the + 1: start 0 and end 298 give 299, and
                    // 299 % 3 = 2 raises the error, while end 299 gives 300 and passes. This reads
                    // the stored SplicedSeq, not the sequence derived above.
                    var size = annotProperties.SplicedSeq.SplicedCdsEnd.Value - annotProperties.SplicedSeq.SplicedCdsStart.Value + 1;

                    if (size % 3 != 0)
                    {
                        errors.Add(new AnnotError(AnnotSegment.CDS, $"CDS length ({size}) is not divisible by 3.", ErrorSeverity.Error));
                    }
                }

                // A null protein skips every protein check, while an empty one is reported as an
                // error.
                string protein = annotProperties.Protein?.SeqBuf;
                
                if (protein != null)
                {

                    if (protein.Length == 0)
                    {
                        // proteins with just stop codon end up being zero length
                        errors.Add(new AnnotError(AnnotSegment.CDS, "Could not translate CDS to protein.", ErrorSeverity.Error));
                    }
                    else
                    {
                        // A short protein is only a warning; the start and stop checks below still
                        // run.
                        if (protein.Length < MIN_PROTEIN_LENGTH)
                        {
                            errors.Add(new AnnotError(AnnotSegment.CDS,
                                $"Protein is shorter than expected: expected at least {MIN_PROTEIN_LENGTH} amino acids, but got {protein.Length}",
                                ErrorSeverity.Warning));
                        }

                        if (protein[0] != START_CODON)
                        {
                            errors.Add(new AnnotError(AnnotSegment.CDS, $"Protein does not start with {START_CODON}", ErrorSeverity.Error, 1, 1));
                        }

                        // A stop index at the last position is dropped so a terminal stop is
                        // allowed, and the remaining ones are shown one-based. For example, with
                        // indexes 3 and 5 in a 6-residue protein only 3 is kept and shown as
                        // position 4. Several stops give one error listing at most the first
                        // three.
                        var intermediateStopCodons = EvvoLia.BioUtilities.FindStopCodonIndexes(protein).Where(c => c < protein.Length - 1).ToList();
                        switch (intermediateStopCodons.Count)
                        {
                            case 0:
                                break;
                            case 1:
                                errors.Add(new AnnotError(AnnotSegment.CDS, $"Stop codon found in CDS at position {intermediateStopCodons[0] + 1}", ErrorSeverity.Error, intermediateStopCodons[0] + 1, intermediateStopCodons[0] + 1));
                                break;
                            default:
                                var stopCodonPositions = QualaraUtil.JoinString(intermediateStopCodons.Take(3).Select(i => i + 1), ", ");
                                errors.Add(new AnnotError(AnnotSegment.CDS, "Multiple stop codons found in CDS (e.g. at " + stopCodonPositions + "), possibly due to a frame shift", ErrorSeverity.Error));
                                break;
                        }

                    }
                }

                // OrderNumber becomes the zero-based list index, which OrderNumberDisplay shows
                // one-based.
                for (int i = 0; i < errors.Count; i++)
                {
                    errors[i].OrderNumber = i;
                }
            } 
            catch(Exception ex)
            {
                // Any exception, including one from the library calls above, becomes a DETAILS
                // error with the full message, which also makes the method return false.
                errors.Add(new AnnotError(AnnotSegment.DETAILS, ex.FullMessage(), ErrorSeverity.Error));
            }

            return errors.Count == 0;
        }

        /// <summary>
        /// Turns an unspliced CDS coordinate into an offset within the concatenated exons, which
        /// must come in position order. It adds the full Length of each exon that ends before the
        /// coordinate, then the distance from Left inside the exon that reaches it. For example,
        /// exons 0-9 and 20-29 with value 25 give the first exon's Length plus 5; value 15, in the
        /// gap, adds Math.Max(0, 15 - 20) = 0; a value past every exon gives the sum of all
        /// lengths.
        /// </summary>
        private int? SplicedCdsFromUnsplicedCds(int? cds, IEnumerable<Interval> orderedExons)
        {
            if (!cds.HasValue)
            {
                return null;
            }
            int value = cds.Value;
            int length = 0;

            foreach (var exon in orderedExons)
            {
                if (value <= exon.Right)
                {
                    length += Math.Max(0, value - exon.Left);
                    break;
                }
                length += exon.Length;
            }
            return length;
        }

        /// <summary>
        /// Introns whose Length is below this are reported as warnings, not errors.
        /// </summary>
        private const int SMALLEST_INTRON = 20;
        private static readonly int MIN_PROTEIN_LENGTH = 30;
        /// <summary>
        /// Compared with the first character of the translated protein, so it is an amino-acid
        /// letter rather than a nucleotide triplet.
        /// </summary>
        private static readonly char START_CODON = 'M';

        /// <summary>
        /// Needs at least one exon because exons[0] is read before the loop, which Validate
        /// ensures. Each intron spans the gap between consecutive exons in list order, with its
        /// direction taken from the earlier exon: forward exons ending at 99 and starting at 110
        /// give an intron from 100 to 109, while the reverse case uses End - 1 and Start + 1.
        /// </summary>
        private static IList<Interval> FindSmallIntrons(IList<Interval> exons)
        {
            var smallIntrons = new List<Interval>();
            Interval previous = exons[0];
            for (int i = 1; i < exons.Count; i++)
            {
                Interval current = exons[i];
                Interval intron;
                if (previous.IsDir)
                {
                    intron = new Interval(previous.End + 1, current.Start - 1);
                }
                else
                {
                    intron = new Interval(previous.End - 1, current.Start + 1);
                }
                if (intron.Length < SMALLEST_INTRON)
                {
                    smallIntrons.Add(intron);
                }
                previous = current;
            }
            return smallIntrons;
        }

        /// <summary>
        /// Sorts exons by Left and sweeps them with a running union of the current cluster. On the
        /// first touch in a cluster, the union as it stood before merging is added; after that each
        /// touching exon is added and merged in, and an exon that does not touch starts a new
        /// cluster. For example 10-20, 15-30 and 40-50 yield 10-20 and 15-30. The result is empty
        /// when no exons touch.
        /// </summary>
        public static IList<Interval> FindOverlappingExons(IList<Interval> exons)
        {
            var intersections = new List<Interval>();
            var union = new Interval();
            bool first = true;
            foreach (var exon in exons.OrderBy(ex => ex.Left))
            {
                // The union starts as a default Interval; while it is not valid, the exon is
                // folded in with GrowOri and not compared.
                if (!union.IsValid)
                {
                    union.GrowOri(exon);
                    continue;
                }
                if (union.Touches(exon))
                {
                    if (first)
                    {
                        intersections.Add(union);
                        first = false;
                    }
                    union = union.Union(exon);
                    intersections.Add(exon);
                }
                else
                {
                    union = new Interval(exon.Start, exon.End, exon.Ori);
                    first = true;
                }
            }
            return intersections;
        }

        /// <summary>
        /// Prints the stored coordinates as they are, without the + 1 used in other messages, with
        /// an arrow for direction: a forward interval from 5 to 9 becomes "5 --&gt; 9".
        /// </summary>
        private static string FormatInterval(Interval interval)
        {
            string arrow = interval.IsDir ? "-->" : "<--";
            return string.Format("{0} {1} {2}", interval.Start, arrow, interval.End);
        }
    }
}
