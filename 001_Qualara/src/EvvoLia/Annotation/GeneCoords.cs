/*
 * Holds one gene model's exon coordinates on a genomic contig, together with its span, strand and
 * optional coding span, and converts between genome, unspliced and spliced transcript coordinates.
 * AssignExons is the central step: it infers the strand from the exon intervals, rebuilds the
 * span, sorts the exons into transcript order and numbers them. The splicing, mapping,
 * translation, BED output and intron enumeration code all walk that ordered list and assume it is
 * current. Sequence flows from ReadGdnaFragWithUtrs or caller-supplied DNA through SpliceSequence
 * and GetSplicedCds to ToProtein and SplitProtein. SpliceSitesMatch, IsAltSplicing,
 * IsCompatibleWith and CompareSplicing classify how the splice boundaries of two models relate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using EvvoLia.Sequence;
using Qualara.Common;
using Qualara.Collections.Generic;
using Qualara.Db;
using NorveRel;
using Qualara.Exceptions;
using JetBrains.Annotations;

namespace EvvoLia.Annotation
{
    /// <summary>
    /// Exons are expected in transcript order, as AssignExons leaves them. AddExonOnly and direct
    /// edits through Exons do not restore that order, the span or the exon numbering.
    /// </summary>
    [PublicAPI]
    public class GeneCoords
    {
        /// <summary>
        /// Exons in transcript execution order (Span.Ori)
        /// </summary>
        protected List<Exon> exons;

        /// <summary>
        /// Begin and end of gene
        /// </summary>
        protected Interval span;

        /// <summary>
        /// Starts as BioConstants.UNKNOWN_ID. ReadGdnaFragWithUtrs asserts that it is valid, and
        /// FormatGeneName prints it.
        /// </summary>
        protected NumId geneNo;

        protected Gdna gdna;

        protected string method;

        /// <summary>
        /// Returns the live list, so additions made through it change the gene directly without
        /// updating the span or ExonNo. AssignExons replaces the list object, so a reference taken
        /// from here stops reflecting the gene after that call.
        /// </summary>
        public List<Exon> Exons => exons;

        /// <summary>
        /// Built anew on each enumeration from the exons at that moment. Each interval lies
        /// strictly between two consecutive exons, and a pair of abutting or overlapping exons
        /// yields no intron.
        /// </summary>
        public IEnumerable<Interval> Introns => new IntronsEnumerable(this, true);

        public IEnumerable<Interval> GetIntrons(bool lenient) => new IntronsEnumerable(this, lenient);

        public Interval Span => span;

        /// <summary>
        /// May be null. IsCdsStartValid, IsCdsEndValid, ToProtein, SplitProtein and ToBedLine check
        /// for null, while GetSplicedCds reads IsValid directly and so needs a non-null value.
        /// </summary>
        public Interval CdsSpan { get; set; }

        public bool IsCdsStartValid => CdsSpan != null && CdsSpan.IsStartValid;

        public bool IsCdsEndValid => CdsSpan != null && CdsSpan.IsEndValid;

        public string Method
        {
            get
            {
                return method;
            }
            set
            {
                method = value;
            }
        }

        public NumId GeneNo
        {
            get
            {
                return geneNo;
            }
            set
            {
                geneNo = value;
            }
        }

        public NumId GenomeDnaId { get; set; }

        public double Score { get; set; }

        /// <summary>
        /// Color.Empty converts to ARGB 0, which ToBedLine writes as the RGB triple 0,0,0.
        /// </summary>
        public Color Color { get; set; } = Color.Empty;

        /// <summary>
        /// ToProtein passes this to Dna.ToProtein as translationTableCode.
        /// </summary>
        public int TranslationCode { get; set; }

        /// <summary>
        /// A gene built here has an empty exon list and an empty span until AssignExons runs.
        /// </summary>
        public GeneCoords()
        {
            span = new Interval();
            exons = new QualaraList<Exon>();
            geneNo = BioConstants.UNKNOWN_ID;
        }

        public GeneCoords(NumId annotId, NumId genomeDnaId, string method) : this()
        {
            GenomeDnaId = genomeDnaId;
            GeneNo = annotId;
            Method = method;
        }
        
        /// <summary>
        /// The intervals go through AssignExons, so their order in exonPile does not matter and the
        /// span and strand are derived from them. The coding span is cloned, so later changes to
        /// the caller's interval do not reach this gene.
        /// </summary>
        public GeneCoords(ICollection<Interval> exonPile, NumId geneNo, NumId genomeDnaId, string method,
            Interval cdsSpan = null) : this()
        {
            GeneNo = geneNo;
            GenomeDnaId = genomeDnaId;
            Method = method;
            AssignExons(exonPile);

            if (cdsSpan != null)
            { 
                CdsSpan = (Interval) cdsSpan.Clone();
            }
        }

        /// <summary>
        /// The list is new but holds the same Exon objects, and span and CdsSpan are the same
        /// instances. A change to an exon or interval through one copy therefore shows in the
        /// other, while adding or removing exons does not.
        /// </summary>
        public GeneCoords([NotNull] GeneCoords geneCoords)
        {
            exons = geneCoords.exons.ToList();
            span = geneCoords.span;
            geneNo = geneCoords.geneNo;
            gdna = geneCoords.gdna;
            method = geneCoords.method;
            CdsSpan = geneCoords.CdsSpan;
            GenomeDnaId = geneCoords.GenomeDnaId;
            Color = geneCoords.Color;
            Score = geneCoords.Score;
        }

        /// <summary>
        /// Add an exon. Do not reset span.
        /// </summary>
        /// <param name="exon"></param>
        public void AddExonOnly(Exon exon)
        {
            // Appends at the end without reordering, renumbering or touching the span. Call
            // ReorderExons afterwards when transcript order, numbering or span must be right.
            Exons.Add(exon);
        }

        /// <summary>
        /// Assign exons. First reassign the span and the orientation. Include exon numbering.
        /// </summary>
        /// <param name="exonList"></param>
        public void AssignExons([NotNull] ICollection<Interval> exonList)
        {
            // An empty input returns at once and leaves the previous exons and span in place.
            if (exonList.Count == 0)
            {
                return;
            }

            // Sums Start minus End over all exons, so forward intervals (Start < End) push the sum
            // below zero. Example: (10,20) and (30,40) give -10 + -10 = -20, so the span becomes
            // (10,40). Reverse intervals (40,30) and (20,10) give +20, so the span becomes
            // (40,10). A sum of exactly zero, as when every exon is a single base, takes the
            // reverse branch.
            int dirScore = exonList.Sum(e => e.Start - e.End);
            if (dirScore < 0)
            {
                // transcription occurs from left to right 
                span = new Interval(exonList.Min(e => e.Start), exonList.Max(e => e.End));
            }
            else
            {
                // transcription occurs from right to left 
                span = new Interval(exonList.Max(e => e.Start), exonList.Min(e => e.End));
            }

            // A one-base span carries no direction of its own, so it is set to forward here,
            // before the exons inherit the span's orientation.
            if (span.Ori == ORI.NO && span.Length == 1)
            {
                span.Ori = ORI.DIR;
            }

            // Builds new Exon objects from Start and End only, so other values on the input exons,
            // such as Type, are not carried over. Forward genes sort by ascending Left and reverse
            // genes by descending Left, which puts the exons in transcript order.
            exons = exonList.Select(iv => new Exon(iv.Start, iv.End)).OrderBy(e => dirScore < 0 ? e.Left : -e.Left)
                .ToList();
            int exonNo = 0;
            foreach (Exon exon in Exons)
            {
                // Only exons left at ORI.NO take the span's orientation; any other exon keeps its
                // own.
                if (exon.Ori == ORI.NO)
                {
                    exon.Ori = Span.Ori;
                }

                // ExonNo counts from 0 in transcript order.
                exon.ExonNo = exonNo++;
            }
        }

        public void ReorderExons()
        {
            // Rebuilds from the current exons' Start and End, so exons appended by AddExonOnly are
            // sorted in and the span is refreshed. Because new Exon objects replace the old ones,
            // other exon values are reset.
            AssignExons(Exons.ToArray());
        }

        public void assignExonNo()
        {
            // Renumbers from 0 in the current list order without sorting. The result is correct
            // only when the list is already in transcript order.
            int exonNo = 0;
            foreach (Exon exon in Exons)
            {
                exon.ExonNo = exonNo++;
            }
        }

        /// <summary>
        /// Set first exon Type to Exon.INIT and last exon Type to Exon.TERM, or if single exon to Exon.SINGLE
        /// </summary>
        public void reassignExonTypes()
        {
            // Needs at least one exon: with an empty list the else branch indexes Exons[0] and
            // throws. Middle exons keep whatever Type they already had.
            if (Exons.Count == 1)
            {
                Exons[0].Type = Exon.EXON_TYPES.SINGLE;
               
            }
            else
            {
                Exons[0].Type = Exon.EXON_TYPES.INIT;
                Exons[Exons.Count - 1].Type = Exon.EXON_TYPES.TERM;
            }
        }

        /// <summary>
        /// Does not append the trailing "a" which is appended by the original Perl code
        /// </summary>
        /// <param name="db"></param>
        /// <param name="utr5"></param>
        /// <param name="utr3"></param>
        /// <returns></returns>
        public string ReadGdnaFragWithUtrs(QualaraDb db, ref int utr5, ref int utr3)
        {
            Trace.Assert(GeneNo.IsValid);
            Trace.Assert(Span.IsValid, "Span.IsValid");
            // utr5 and utr3 are clamped to the flank actually available on the contig and written
            // back, so callers learn how much flanking sequence they received. Forward example:
            // Left 10, Right 29, contig length 100 and requests of 50 each. utr5 becomes 10, utr3
            // stays 50 because 100 - 29 - 1 = 70, and the fetch starts at 0.
            if (GenomeDnaId.IsValid)
            {
                int gLength = GdnaDao.GetContigLength(db, GenomeDnaId, false);
                if (Span.IsDir)
                {
                    utr5 = Math.Min(utr5, Span.Left);
                    utr3 = Math.Min(utr3, gLength - Span.Right - 1);
                    return GdnaDao.LoadContigFragment(db, GenomeDnaId, Span.Left - utr5, Span.Length + utr3 + utr5).ToLower();
                }

                // On the reverse strand the transcript's 5' flank lies to the right of the span.
                // So utr5 is clamped against the right flank, utr3 against the left, and the fetch
                // starts utr3 bases before Left.
                utr3 = Math.Min(utr3, Span.Left);
                utr5 = Math.Min(utr5, gLength - Span.Right - 1);
                // The fragment passes through Dna.Complement before it is lowercased, like the
                // forward result.
                return Dna.Complement(GdnaDao.LoadContigFragment(db, GenomeDnaId, Span.Left - utr3, Span.Length + utr3 + utr5)).ToLower();
            }
            else
            {
                // Throws whenever GenomeDnaId was never set, whatever flanks were requested.
                throw new QualaraException("GdnaId is not set for annot");
            }
        }

        public string CapitalizeExons(string unsplicedSeq, int utr5)
        {
            // Pairs with ReadGdnaFragWithUtrs: pass the utr5 value that call clamped, because it
            // is the span's start offset inside the fetched fragment.
            return CapitalizeExons(unsplicedSeq, Exons, utr5, Span);
        }

        public static string CapitalizeExons<T>(string unsplicedSeq, ICollection<T> exons, int utr5, Interval span = null)
            where T : Interval
        {
            // A null sequence returns null without looking at the exons.
            if (unsplicedSeq != null)
            {
                char[] arr = unsplicedSeq.ToLowerInvariant().ToCharArray();
                // Without a usable span, one is grown from the exons with GrowOri, so the exons
                // themselves fix the start used for the offsets.
                if (span == null || !span.IsValid)
                {
                    span = new Interval();
                    foreach (T exon in exons)
                    {
                        span.GrowOri(exon);
                    }
                }

                foreach (T exon in exons)
                {
                    // The offset is the distance from the span start, taken as an absolute value
                    // so it counts in transcript direction on either strand, plus the 5' flank.
                    // Example: span start 100, utr5 5 and an exon starting at 120 with length 10
                    // uppercase indexes 25 to 34. Indexes outside the string are skipped rather
                    // than throwing.
                    int offset = utr5 + Math.Abs(exon.Start - span.Start);
                    for (int i = offset; i < offset + exon.Length; i++)
                    {
                        if (i >= 0 && i < arr.Length)
                        {
                            arr[i] = char.ToUpper(arr[i]);
                        }
                    }
                }

                return new string(arr);
            }

            return null;
        }

        public string FormatGeneName(string geneName = null)
        {
            // Span.Name takes precedence; the geneName argument is used only when the span is null
            // or has no name.
            return FormatGeneName(GeneNo, Span == null || String.IsNullOrEmpty(Span.Name) ? geneName : Span.Name);
        }

        public static string FormatGeneName(NumId annotId, [CanBeNull] string geneName)
        {
            // A null or empty name yields the id alone; otherwise the result is "name
            // (ANNOT_ID:id)".
            if (String.IsNullOrEmpty(geneName))
            {
                return annotId.ToString();
            }

            return String.Format("{0} (ANNOT_ID:{1})", geneName, annotId);
        }

        /// <summary>
        /// Returns true if another gene coords was considered confirming splicing
        /// </summary>
        /// <param name="gc">Another gene to compare to</param>
        /// <returns>Returns true if some other gene coords was considered as having the same splice pattern.</returns>
        public virtual bool IsAltSplicing(GeneCoords gc)
        {
            if (Span.Ori != gc.Span.Ori)
            {
                return false;
            }

            // Both spans must overlap by at least half of each one's length, using integer
            // division. Example: lengths 100 and 41 with a 25-base overlap fail because 25 < 50.
            int oLength = gc.Span.GetOverlap(Span);
            if (oLength < Span.Length / 2 || oLength < gc.Span.Length / 2)
            {
                return false;
            }

            // A single-exon gene here is never reported, whatever the other gene's exon count.
            if (Exons.Count == 1)
            {
                // two coding CDS with partial overlap
                return false;
            }

            // With UTR exclusion, any splice-site mismatch inside the shared region counts as
            // alternative splicing.
            return !this.SpliceSitesMatch(gc, true);
        }

        [PublicAPI]
        public bool SpliceSitesMatch(GeneCoords other, bool excludeUTR)
        {
            Interval intersection = null;
            // In UTR-exclusion mode the comparison is limited to the intersection of the two
            // spans, and non-overlapping spans give false. Without it, both genes must have the
            // same exon count and more than one exon.
            if (excludeUTR)
            {
                // exclude leading utr. need to find the first overlap
                intersection = Span.Intersection(other.Span);
                if (!intersection.IsValid)
                {
                    return false;
                }
            }
            else
            {
                if (Exons.Count != other.Exons.Count)
                {
                    return false;
                }

                if (Exons.Count == 1)
                {
                    return false;
                }
            }

            bool passedUTR, foundOverlap;
            // passedUTR marks the first pair to be compared, whose Start is exempt because it is
            // the transcript's outer boundary rather than a splice site. In UTR mode both flags
            // stay false until the first pair that touches the intersection.
            passedUTR = foundOverlap = !excludeUTR;

            var thisEn = exons.GetEnumerator();
            var otherEn = other.exons.GetEnumerator();

            if (!thisEn.MoveNext())
            {
                return false;
            }

            if (!otherEn.MoveNext())
            {
                return false;
            }

            Exon thisEx, otherEx;
            // Each pass holds one exon pair, advances both enumerators and then checks the held
            // pair. The first pair must agree on End, later pairs on both Start and End, and the
            // pair still held when the loop stops is checked on Start only, after the loop.
            // Example without UTR exclusion: 10-20, 30-40, 50-60 against 5-20, 30-40, 50-70 match,
            // since 20 = 20, the middle pair is equal and 50 = 50.
            while (true)
            {
                otherEx = otherEn.Current;
                thisEx = thisEn.Current;
                if (excludeUTR)
                {
                    var thisOverlap = intersection.Touches(thisEx);
                    var otherOverlap = intersection.Touches(otherEx);
                    var bothOverlap = thisOverlap & otherOverlap;
                    if (!foundOverlap)
                    {
                        if (bothOverlap)
                        {
                            // set start of intersaction
                            foundOverlap = true;
                            passedUTR = true;
                        }
                        else
                        {
                            // advance at least one enumerator
                            if (!thisOverlap && !thisEn.MoveNext())
                            {
                                return false;
                            }
                            if (otherOverlap || otherEn.MoveNext())
                            {
                                continue;
                            }
                            return false;
                        }
                    }
                    else if (!bothOverlap)
                    {
                        // looking for terminating UTR
                        break;
                    }
                }

                // When either list runs out, the pair just held is the last one and is left for
                // the Start check after the loop.
                if (!(thisEn.MoveNext() && otherEn.MoveNext()))
                {
                    break;
                }

                if (passedUTR)
                {
                    if (thisEx.End != otherEx.End)
                    {
                        return false;
                    }

                    passedUTR = false;
                }
                else if (thisEx.End != otherEx.End || thisEx.Start != otherEx.Start)
                {
                    return false;
                }
            }

            // looking for alt out of UTR exclusion
            return thisEx.Start == otherEx.Start;
        }

        public bool IsCompatibleWith(GeneCoords gc)
        {
            // Throws rather than returning false when orientations differ or the spans do not
            // touch, so callers must rule those cases out first. Contigs are not compared here.
            if (Span.Ori != gc.Span.Ori || !Span.Touches(gc.Span))
            {
                throw new QualaraException("Spans do not overlap");
            }

            // Returns false as soon as any exon of either gene overlaps an intron of the other.
            // Introns that differ without such an overlap still count as compatible.
            foreach (Interval intron in Introns)
            {
                foreach (Exon exon in gc.Exons)
                {
                    // Exons are in transcript order, so once the exon's CoordComparer ranks its
                    // Start after the intron's End, no later exon can reach this intron and the
                    // scan stops.
                    if (exon.CoordComparer.Compare(exon.Start, intron.End) > 0)
                    {
                        break;
                    }

                    if (exon.Touches(intron))
                    {
                        return false;  
                    }
                }
            }

            foreach (Interval intron in gc.Introns)
            {
                foreach (Exon exon in Exons)
                {
                    if (exon.CoordComparer.Compare(exon.Start, intron.End) > 0)
                    {
                        break;
                    }

                    if (exon.Touches(intron))
                    {
                        return false;  
                    }
                }
            }

            return true;
        }

        public bool Touches(GeneCoords gc)
        {
            // Requires the same contig and orientation before testing span overlap.
            if (this.GenomeDnaId != gc.GenomeDnaId)
            {
                return false;
            }
            if (Span.Ori != gc.Span.Ori)
            {
                return false;
            }

            return Span.Touches(gc.Span);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(this.GeneNo.ToString() + " " + this.Span.Ori.ToString());
            sb.AppendLine();
            foreach (Exon exon in Exons)
            {
                // Coordinates print 1-based by adding 1, and ExonNo is padded to two digits.
                sb.AppendFormat("\t {0,2:00} {1} {2}", exon.ExonNo, exon.Start + 1, exon.End + 1);
                sb.AppendLine();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Compares only the exon lists, pairwise in order, with Exon.Equals. Span, ids, method,
        /// score and coding span are ignored, and the same exons in a different list order compare
        /// unequal.
        /// </summary>
        public virtual bool Equals(GeneCoords c)
        {
            if (c == null)
            {
                return false;
            }

            if (c.Exons.Count != this.Exons.Count)
            {
                return false;
            }

            var thisEn = exons.GetEnumerator();
            var otherEn = c.exons.GetEnumerator();
            // The counts were checked equal above, so both enumerators end together.
            while (thisEn.MoveNext() && otherEn.MoveNext())
            {
                if (!thisEn.Current.Equals(otherEn.Current))
                {
                    return false;
                }
            }

            return true;
        }

        public override bool Equals(object o)
        {
            var c = o as GeneCoords;
            if (c == null)
            {
                return false;
            }

            return this.Equals(c);
        }

        public override int GetHashCode()
        {
            int hash = 0;
            foreach (Exon exon in Exons)
            {
                // Each step shifts the running value left 16 bits within a 32-bit int, so only the
                // last two exons affect the result. Equal exon lists still give equal hashes,
                // which keeps this consistent with Equals.
                hash = (hash << 16) ^ exon.GetHashCode();
            }
            return hash;
        }

        public enum SplicePattern
        {
            /// <summary>
            /// Spans do not overlap
            /// </summary>
            NO_OVERLAP,

            /// <summary>
            /// CompareSplicing returns this when exon counts match and no compared exon boundary
            /// differs.
            /// </summary>
            SAME_INTERNAL_PATTERN,

            /// <summary>
            /// Both coding CDS have just one exon
            /// </summary>
            ONE_EXON_BOTH,

            /// <summary>
            /// Returned when counts match and several boundaries differ in some way other than
            /// exactly one start plus one end.
            /// </summary>
            DIFF_INTERNAL_PATTERN,

            /// <summary>
            /// Overlap of introns is too small
            /// </summary>
            BAD_OVERLAP,

            /// <summary>
            /// Overlap of exons is too small
            /// </summary>
            POOR_OVERLAP,

            /// <summary>
            /// Difference appears to result from more than one alt splicing site
            /// </summary>
            MULTIPLE,

            /// <summary>
            /// Some gene in the previously examined rows introduced an inconsistent pattern
            /// </summary>
            INCONSISTENT,

            /// <summary>
            /// Pattern is consistent
            /// </summary>
            CONSISTENT,

            /// <summary>
            /// An exon in this gene corresponds to multiple exons in another gene.
            /// </summary>
            UNSPLICED_INTRON_THIS,

            /// <summary>
            /// An exon in the other gene corresponds to multiple exons in this gene.
            /// </summary>
            UNSPLICED_INTRON_OTHER,

            /// <summary>
            /// Intron in this gene is combined with two exons in the other gene.
            /// </summary>
            MISSED_EXON_THIS,

            /// <summary>
            /// Intron in the other gene is combined with two exons in this gene.
            /// </summary>
            MISSED_EXON_OTHER,

            /// <summary>
            /// Returned when one gene has exactly one more exon but neither the unspliced-intron
            /// test nor the missed-exon test finds a single explaining difference.
            /// </summary>
            DIFFERENT_SITES,
            /// <summary>
            /// Exactly one exon Start differs, among all exons but the first.
            /// </summary>
            ACCEPTOR_CHANGE,
            /// <summary>
            /// Exactly one exon End differs, among all exons but the last.
            /// </summary>
            DONOR_CHANGE,
            /// <summary>
            /// Exactly one Start and one End differ.
            /// </summary>
            EXON_BOUNDS_CHANGED,
            /// <summary>
            /// Exactly one intron pair differs at both ends. This is tested before the exon
            /// boundary counts.
            /// </summary>
            INTRON_BOUNDS_CHANGED
        }

        /// <summary>
        /// Maps an interval in spliced transcript coordinates, counted from the first base of the
        /// first exon, onto genome coordinates, or returns null when either end falls beyond the
        /// exons. Example on a forward gene with Span.Delta 1 and exons 100-109 and 200-219: start
        /// 12 passes the first exon leaving 2, which maps to 202. Length 5 moves the end to 2 + 4 =
        /// 6, giving (202,206).
        /// </summary>
        public Interval MapInterval(Interval o)
        {
            // do maps by coords
            int gcOpStart = -1, gcOpEnd = -1;
            int cLength;
            int i = 0;

            cLength = o.Start;
            for (; i < Exons.Count; i++)
            {
                Exon exon = Exons[i];
                // Uses >, so a position equal to an exon's length maps to the first base of the
                // next exon. This is a boundary case for changes here.
                if (exon.Length > cLength)
                {
                    gcOpStart = exon.Start + (cLength * Span.Delta);
                    break;
                }

                cLength -= exon.Length;
            }

            // The -1 left in place means the start lies past the last exon.
            if (gcOpStart < 0)
            {
                return null;
            }

            // The end search continues from the exon holding the start, with cLength still
            // relative to that exon, so the walk does not restart at the first exon.
            cLength += o.Length - 1;
            for (; i < Exons.Count; i++)
            {
                Exon exon = Exons[i];
                if (exon.Length > cLength)
                {
                    gcOpEnd = exon.Start + (cLength * Span.Delta);
                    break;
                }

                cLength -= exon.Length;
            }

            if (gcOpEnd < 0)
            {
                return null; // we fell off end
            }

            return new Interval(gcOpStart, gcOpEnd);
        }
        
        /// <summary>
        /// Compare splice pattern between two GeneCoords.
        /// Account for incongruence and ignore overlapping exons in a parent gene.
        /// </summary>
        /// <param name="other">Compare splicing to this GeneCoords object</param>
        /// <returns></returns>
        public SplicePattern CompareSplicing(GeneCoords other)
        {
            if (Span.Ori != other.Span.Ori)
            {
                return SplicePattern.NO_OVERLAP;
            }

            Interval spanIntersection = other.Span.Intersection(Span);
            if (!spanIntersection.IsValid)
            {
                return SplicePattern.NO_OVERLAP;
            }

            int oLength = spanIntersection.Length;
            // Uses the same half-of-each-span rule as IsAltSplicing, with integer division.
            if (oLength < Span.Length / 2 || oLength < other.Span.Length/2)
            {
                return SplicePattern.BAD_OVERLAP;
            }

            if (Exons.Count == 1 && other.Exons.Count == 1)
            {
                return SplicePattern.ONE_EXON_BOTH;
            }

            List<Exon> moreExons = null, fewerExons = null;

            QualaraList<Interval> intersectThis = new QualaraList<Interval>();
            QualaraList<Interval> intersectOther = new QualaraList<Interval>();

            // Only a difference of exactly one exon fills moreExons and fewerExons. Equal counts
            // leave both null; so does a difference of two or more, which ends in INCONSISTENT.
            if (Exons.Count == other.Exons.Count + 1)
            {
                moreExons = exons;
                fewerExons = other.exons;
            }
            else if (Exons.Count == other.Exons.Count - 1)
            {
                moreExons = other.exons;
                fewerExons = exons;
            }

            // loopEx1 is the gene with more exons when the counts differ by one, and this gene
            // otherwise; loopEx2 is the other gene. The intersectThis and intersectOther lists
            // follow that choice, not this and other.
            List<Exon> loopEx1 = moreExons ?? Exons;
            List<Exon> loopEx2 = fewerExons ?? other.Exons;

            // must perform some quick intersection tests to ensure no major differences
            foreach (Exon thisExon in loopEx1)
            {
                // Each exon is clipped to the shared span, so parts outside the overlap do not
                // affect the exact-match test further down.
                intersectThis.Add(thisExon.Intersection(spanIntersection));
            }
            foreach (Exon otherExon in loopEx2)
            {
                intersectOther.Add(otherExon.Intersection(spanIntersection));
            }

            // at this point, ensure that the listed exon coordinates are acceptable
            // we know that the number of exons is correct
            // the only case to check is that the acceptor and donor is within the overlap:
            if (loopEx1.Count > 1)
            {
                // For a multi-exon gene, every internal exon boundary must lie in the shared span:
                // the first exon's End, the last exon's Start and both ends of each middle exon.
                // The outer ends of the first and last exons may lie outside it.
                int last = loopEx1.Count - 1;
                for (int i = 0; i < loopEx1.Count; i++)
                {
                    Exon iEx = loopEx1[i];
                    // exon should not start and acceptor if check on end is performed
                    if (i == 0)
                    {
                        if (!spanIntersection.Contains(iEx.End))
                        {
                            return SplicePattern.POOR_OVERLAP;
                        }
                    }
                    else if (i == last)
                    {
                        if (!spanIntersection.Contains(iEx.Start))
                        {
                            return SplicePattern.POOR_OVERLAP;
                        }
                    }
                    else
                    {
                        if (!spanIntersection.Contains(iEx.End))
                        {
                            return SplicePattern.POOR_OVERLAP;
                        }
                        if (!spanIntersection.Contains(iEx.Start))
                        {
                            return SplicePattern.POOR_OVERLAP;
                        }
                    }
                }
            }

            if (loopEx2.Count > 1)
            {
                // Applies the same boundary rule to the second list.
                int last = loopEx2.Count - 1;
                for (int i = 0; i < loopEx2.Count; i++)
                {
                    Exon iEx = loopEx2[i];
                    // exon should not start and acceptor if check on end is performed
                    if (i == 0)
                    {
                        if (!spanIntersection.Contains(iEx.End))
                        {
                            return SplicePattern.POOR_OVERLAP;
                        }
                    }
                    else if (i == last)
                    {
                        if (!spanIntersection.Contains(iEx.Start))
                        {
                            return SplicePattern.POOR_OVERLAP;
                        }
                    }
                    else
                    {
                        if (!spanIntersection.Contains(iEx.End))
                        {
                            return SplicePattern.POOR_OVERLAP;
                        }
                        if (!spanIntersection.Contains(iEx.Start))
                        {
                            return SplicePattern.POOR_OVERLAP;
                        }
                    }
                }
            }
            
            // find introns
            List<Interval> thisIntrons = new List<Interval>();
            // These introns run from one exon's End to the next exon's Start, sharing their end
            // bases with the exons, unlike the Introns property, which steps one base inward. When
            // counts differ by one, thisIntrons comes from the gene with fewer exons and
            // otherIntrons from the one with more.
            List<Interval> otherIntrons = new List<Interval>();

            var exonList = fewerExons ?? Exons;
            int nextStart = -1;
            for (int i = 0; i < exonList.Count; i++)
            {
                Exon exon = exonList[i];
                if (i == 0)
                {
                    nextStart = exon.End;
                }
                else
                {
                    thisIntrons.Add(new Interval(nextStart, exon.Start));
                    nextStart = exon.End;
                }
            }

            exonList = moreExons ?? other.Exons;
            for (int i = 0; i < exonList.Count; i++)
            {
                Exon exon = exonList[i];
                if (i == 0)
                {
                    nextStart = exon.End;
                }
                else
                {
                    otherIntrons.Add(new Interval(nextStart, exon.Start));
                    nextStart = exon.End;
                }
            }

            // first find out if one of the exon lists is short one row. There could be an accumulation of alt splicing but,
            // for the purposes of this function we don't need to go that far. Note that this function is only accurate
            // if the two genes are compatible (do not introduce small pieces of exon out of another pattern). This function
            // (but not the return value) assumes that compatibility has already been established.
            if (moreExons != null)
            {
                // First test: every intron of the gene with more exons must either equal an intron
                // of the other exactly or lie inside one of its exons. Exactly one enclosed intron
                // means one gene keeps an intron unspliced. An intron matching neither sets -1 and
                // ends the test.
                int extraCompExons = 0;
                foreach (Interval moreIntron in otherIntrons)
                {
                    // find same intron exactly
                    Interval foundInterval = null;
                    foreach (Interval otherIntron in thisIntrons)
                    {
                        if (moreIntron.Equals(otherIntron))
                        {
                            foundInterval = otherIntron;
                            break;
                        }
                    }

                    if (foundInterval == null)
                    {
                        // may be a failure on its own (would show exon that spans two exons in the other)
                        // as the option that matches the "half" exon is probably more likely, test on that first
                        Exon foundExon = null;
                        foreach (Exon exon in fewerExons)
                        {
                            if (exon.Contains(moreIntron))
                            {
                                extraCompExons++;
                                foundExon = exon;
                                break;
                            }
                        }

                        if (foundExon == null)
                        {
                            // did not find a match to the intron or the exons of the gene with fewer exons
                            // the overlaping exons of the larger "more exons" gene are unimportant...
                            extraCompExons = -1;
                            break;
                        }
                    }
                }

                if (extraCompExons == 1)
                {
                    // fewerExons == Exons compares list references, which tells whether this gene
                    // is the one with fewer exons.
                    return fewerExons == Exons ? SplicePattern.UNSPLICED_INTRON_THIS : SplicePattern.UNSPLICED_INTRON_OTHER;
                }

                // Second test, on clipped exons: each exon of the gene with more exons must equal
                // a clipped exon of the other or lie inside one of its introns. Example: this
                // 100-200, 300-400 against other 100-200, 250-260, 300-400. The first test fails
                // on intron 200-250, but here 250-260 lies inside intron 200-300, giving
                // MISSED_EXON_THIS.
                extraCompExons = 0;
                foreach (Interval moreIntron in intersectThis)
                {
                    // find same intron exactly

                    Interval foundInterval = null;
                    foreach (Interval otherIntron in intersectOther)
                    {
                        if (moreIntron.Equals(otherIntron))
                        {
                            foundInterval = otherIntron;
                            break;
                        }
                    }

                    if (foundInterval == null)
                    {
                        // may be a failure on its own (would show exon that spans two exons in the other)
                        // as the option that matches the "half" exon is probably more likely, test on that first
                        Interval foundInterval2 = null;
                        foreach (Interval exon in thisIntrons)
                        {
                            if (exon.Contains(moreIntron))
                            {
                                extraCompExons++;
                                foundInterval2 = exon;
                                break;
                            }
                        }

                        if (foundInterval2 == null)
                        {
                            extraCompExons = -1;
                            break;
                        }
                    }
                }

                if (extraCompExons == 1)
                {
                    return fewerExons == Exons ? SplicePattern.MISSED_EXON_THIS : SplicePattern.MISSED_EXON_OTHER;
                }
                return SplicePattern.DIFFERENT_SITES; // don't want to move onto the next step as will give wrong result
            }

            // With equal counts, exons are paired by index. The first pair compares End only, the
            // last pair Start only and middle pairs both; diffint counts Start differences and
            // diftot counts End differences.
            if (loopEx1.Count == loopEx2.Count)
            {
                int last = Exons.Count - 1;
                IEnumerator<Exon> e1 = Exons.GetEnumerator();
                e1.MoveNext();
                IEnumerator<Exon> e2 = other.Exons.GetEnumerator();
                e2.MoveNext();

                int diffint = 0, diffext = 0, diftot = 0;
                // The loop stops once e1.Current comes back null after e1 has passed the last
                // exon.
                for (int i = 0; e1.Current != null; i++)
                {
                    if (i == 0)
                    {
                        if (e1.Current.End != e2.Current.End)
                        {
                            diftot++;
                        }
                    }
                    else if (i == last)
                    {
                        if (e1.Current.Start != e2.Current.Start)
                        {
                            diffint++;
                        }
                    }
                    else
                    {
                        if (e1.Current.Start != e2.Current.Start)
                        {
                            diffint++;
                        }
                        if (e1.Current.End != e2.Current.End)
                        {
                            diftot++;
                        }
                    }

                    e1.MoveNext();
                    e2.MoveNext();
                }

                diffext = 0;
                IEnumerator<Interval> iin1 = otherIntrons.GetEnumerator();
                iin1.MoveNext();
                IEnumerator<Interval> iin2 = thisIntrons.GetEnumerator();
                iin2.MoveNext();
                // An intron pair counts in diffext only when both its ends differ. A difference at
                // one end is already counted through the exon boundaries.
                while (iin1.Current != null && iin2.Current != null)
                {
                    if (iin1.Current.Start != iin2.Current.Start && iin1.Current.End != iin2.Current.End)
                    {
                        diffext++;
                    }

                    iin1.MoveNext();
                    iin2.MoveNext();
                }

                // Example: three exons each, with only the middle exon's Start differing (300
                // versus 310). diffint is 1 and diftot is 0; the second intron pair differs only
                // at its End, so diffext is 0 and the result is ACCEPTOR_CHANGE.
                if (diffext == 1)
                {
                    return SplicePattern.INTRON_BOUNDS_CHANGED;
                }

                int diffsum = diffint + diftot;
                switch (diffsum)
                {
                    case 0:
                        return SplicePattern.SAME_INTERNAL_PATTERN;
                    case 1: // a site changed
                        if (diffint == 1)
                        {
                            return SplicePattern.ACCEPTOR_CHANGE;
                        }
                        return SplicePattern.DONOR_CHANGE;
                    default:
                        if (diffint == 1 && diftot == 1) // multiple bounds changed
                        {
                            return SplicePattern.EXON_BOUNDS_CHANGED;
                        }
                        return SplicePattern.DIFF_INTERNAL_PATTERN;
                }
            }

            // not accounting for any cases here
            // e.g.   http://www.flybase.org/reports/FBgn0040252.html
            return SplicePattern.INCONSISTENT;
        }

        /// <summary>
        /// Splice the sequence according to the intron gaps & exons.
        /// </summary>
        /// <param name="sequence">Sequence containing the gene.</param>
        /// <returns>Concatenated exon sequences, but not start or end including start or stop codons.</returns>
        [NotNull]
        public string SpliceSequence([NotNull] string sequence)
        {
            // The sequence must begin at Span.Start and read in transcript direction. Forward
            // exons are found at exon.Start minus Span.Start, reverse exons at Span.Start minus
            // exon.Start. Example: a forward span from 100 with 10-base exons starting at 100 and
            // 150 takes sequence indexes 0-9 and 50-59. An exon running past the sequence makes
            // Substring throw.
            int offset = Span.Start;
            if (Span.IsDir)
            {
                StringBuilder sb = new StringBuilder();
                foreach (Exon exon in Exons)
                {
                    sb.Append(sequence.Substring(exon.Start - offset, exon.Length));
                }
                return sb.ToString();
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                foreach (Exon exon in Exons)
                {
                    sb.Append(sequence.Substring(offset - exon.Start, exon.Length));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Convert a coordinate in whole genome space to a coordinate in the transcribed space.
        /// </summary>
        /// <param name="globalPos"></param>
        /// <param name="roundMode"></param>
        /// <returns>0-based coordinate</returns>
        public int MapGenomeCoordinateToTranscript(int globalPos, TranscriptPositionRoundMode roundMode = TranscriptPositionRoundMode.NO_ROUND)
        {
            // Walks the exons in transcript order, measuring globalPos from each exon's Start in
            // transcript direction. A negative distance means the position lies ahead of this
            // exon, in an intron or before the first exon, and ends the walk with exceeded
            // cleared. Passing the last exon leaves exceeded set.
            int spanDelta = Span.IsDir ? 1 : -1;
            int transcriptPos = 0;
            bool exceeded = true;
            foreach (Exon exon in Exons)
            {
                int localPos = (globalPos - exon.Start) * spanDelta;
                if (localPos < 0)
                {
                    exceeded = false;
                    break;
                }
                if (localPos < exon.Length)
                {
                    return transcriptPos + localPos;
                }
                transcriptPos += exon.Length;
            }

            // Example with forward exons 100-109 and 200-209: 205 maps to 15. Position 150 lies in
            // the intron with transcriptPos 10, so it gives -1 without rounding, 9 with
            // ROUND_TO_PREV_EXON_END and 10 with ROUND_TO_NEXT_EXON_START. Before the first exon
            // transcriptPos is 0, so ROUND_TO_PREV_EXON_END falls through to -1.
            if (roundMode == TranscriptPositionRoundMode.ROUND_TO_PREV_EXON_END && transcriptPos > 0)
            {
                return transcriptPos - 1;
            }
            if (roundMode == TranscriptPositionRoundMode.ROUND_TO_NEXT_EXON_START)
            {
                if (!exceeded)
                {
                    return transcriptPos;
                }

                // Past the last exon, next-start rounding returns the transcript's last base
                // instead.
                return transcriptPos - 1;
            }
            
            return -1;
        }
        /// <summary>
        /// Convert a coordinate in transcribed space to a coordinate in whole genome space.
        /// </summary>
        /// <param name="transcriptCoordinate"></param>
        /// <returns>0-based coordinate</returns>
        public int MapTranscriptCoordinateToGenome(int transcriptCoordinate)
        {
            if (Exons.Count == 0)
            {
                return 0;
            }
            int transcriptPos = 0;
            // A negative coordinate keeps the first exon with transcriptPos 0 and extrapolates
            // before its Start. A coordinate past the end uses the last exon and extrapolates
            // beyond it. Example with forward exons 100-109 and 200-209: 15 maps to 205, 25 to 215
            // and -3 to 97.
            Exon ev = Exons.First();
            if (transcriptCoordinate >= 0)
            {
                bool found = false;
                foreach (Exon exon in Exons)
                {
                    ev = exon;
                    int localPos = transcriptCoordinate - transcriptPos;
                    if (localPos >= 0 && localPos < exon.Length)
                    {
                        found = true;
                        break;
                    }
                    transcriptPos += exon.Length;
                }

                if (!found)
                {
                    ev = Exons.Last();
                    transcriptPos -= ev.Length;
                }
            }

            // The direction comes from the chosen exon, not from the span.
            int spanDelta = ev.IsDir ? 1 : -1;

            return ev.Start + ((transcriptCoordinate - transcriptPos) * spanDelta);
        }

        public string GetSplicedCds([NotNull] string splicedTranscript)
        {
            // Needs a non-null CdsSpan. Returns "" for an invalid coding span, but null when
            // either end falls outside the exons or the ends map in reverse order.
            // splicedTranscript must be the SpliceSequence output for these exons, and both coding
            // ends are included.
            if (!CdsSpan.IsValid)
            {
                return "";
            }
            int cdsStart = MapGenomeCoordinateToTranscript(CdsSpan.Start, TranscriptPositionRoundMode.NO_ROUND);
            int cdsEnd = MapGenomeCoordinateToTranscript(CdsSpan.End, TranscriptPositionRoundMode.NO_ROUND);
            if (cdsStart < 0 || cdsEnd < 0)
            {
                return null;
            }

            if (cdsStart > cdsEnd)
            {
                return null;
            }

            return splicedTranscript.Substring(cdsStart, cdsEnd - cdsStart + 1);
        }

        /// <summary>
        /// Translate a protein if the coordinates are set and within a single contig. Otherwise, return null.
        /// </summary>
        /// <param name="unsplicedDna"></param>
        /// <param name="lenient"></param>
        /// <returns></returns>
        [CanBeNull]
        public string ToProtein(string unsplicedDna, bool lenient = false)
        {
            string transcript = SpliceSequence(unsplicedDna);
            // Without a usable coding span, the whole spliced transcript is translated.
            if (CdsSpan == null || !CdsSpan.IsValid)
            {
                return Dna.ToProtein(transcript, lenient, translationTableCode : TranslationCode);
            }
            string translateOnly = GetSplicedCds(transcript);
            // Both the null and the empty results of GetSplicedCds lead to null here.
            if (string.IsNullOrEmpty(translateOnly))
            {
                return null;
            }

            // lenient is passed as readAfterStop only in this branch.
            return Dna.ToProtein(translateOnly, readAfterStop: lenient, translationTableCode: TranslationCode);
        }

        public static string SpliceSequence(IList<Interval> exons, string sequence)
        {
            // Null or empty exon lists give null before the sequence is read.
            if (exons == null || exons.Count == 0)
            {
                return null;
            }

            // Offsets come from the intervals that ExonUtils.TranslateExonCoords returns and are
            // used directly as positions in sequence.
            var exonIntervals = ExonUtils.TranslateExonCoords(exons, null);

            StringBuilder sb = new StringBuilder();
            foreach (Interval exon in exonIntervals)
            {
                sb.Append(sequence.Substring(exon.Start, exon.Length));
            }
            return sb.ToString();
        }


        public IDictionary<int, string> SplitProtein(string sequence)
        {
            // Splits the translated protein into pieces keyed by each exon's index in Exons. The
            // argument is the unspliced DNA that ToProtein takes, and a null translation gives an
            // empty dictionary.
            Dictionary<int, string> result = new Dictionary<int, string>();
            var aa = ToProtein(sequence, false);
            if (aa == null)
            {
                return result;
            }
            // Without a valid coding span, the gene span bounds the coding region.
            var cdsStart = CdsSpan?.IsValid ?? false ? CdsSpan.Start : Span.Start;
            var cdsEnd = CdsSpan?.IsValid ?? false ? CdsSpan.End : Span.End;
            int aaOffset = 0;
            if (Span.IsDir)
            {
                for (int exonNo = 0; exonNo < Exons.Count; exonNo++)
                {
                    var exon = Exons[exonNo];
                    // Forward exons ending before the coding start are skipped, and the first exon
                    // beginning after the coding end stops the walk.
                    if (exon.End < cdsStart)
                    {
                        continue;
                    }
                    if (exon.Start > cdsEnd)
                    {
                        break;
                    }
                    // Each piece starts at the running offset and spans the exon's whole codons.
                    // Example: coding start 105 in exon 100-120 gives (120 - 105 + 1) / 3 = 5
                    // codons with 1 base left over, so the offset grows by 5 and then by 3 - 1 =
                    // 2.
                    int exonFrPos = aaOffset;
                    int exonFrLength = exon.Length / 3;
                    if(cdsStart > exon.Start)
                    {
                        // In the first coding exon, only bases from cdsStart onward count. End -
                        // cdsStart + 1 includes the End base itself.
                        exonFrLength = (exon.End - cdsStart + 1) / 3;
                    }
                    // The walk stops once the offset reaches the protein's end; SafeSubstring cuts
                    // the piece itself.
                    if (exonFrPos >= aa.Length)
                    {
                        break;
                    }

                    string peptide = aa.SafeSubstring(exonFrPos, exonFrLength);
                    result.Add(exonNo, peptide);
                    aaOffset += exonFrLength;
                    int frAdj = exon.Length % 3;
                    if (cdsStart > exon.Start)
                    {
                        frAdj = (exon.End - cdsStart + 1) % 3;
                    }
                    if (frAdj > 0)
                    {
                        aaOffset += (3 - frAdj);
                    }
                }
            }
            else
            {
                for (int exonNo = 0; exonNo < Exons.Count; exonNo++)
                {
                    var exon = Exons[exonNo];
                    // On the reverse strand coordinates fall along the transcript. Exons whose End
                    // is above the coding start lie before it and are skipped, and the first exon
                    // whose Start is below the coding end stops the walk.
                    if (exon.End > cdsStart)
                    {
                        continue;
                    }
                    if (exon.Start < cdsEnd)
                    {
                        break;
                    }
                    int exonFrPos = aaOffset;
                    int exonFrLength = exon.Length / 3;
                    if(cdsStart < exon.Start)
                    {
                        // In the first coding exon, this counts the bases from the coding start
                        // down to the exon's End, inclusive.
                        exonFrLength = (cdsStart - exon.End + 1) / 3;
                    }
                    if (exonFrPos >= aa.Length)
                    {
                        break;
                    }

                    string peptide = aa.SafeSubstring(exonFrPos, exonFrLength);
                    result.Add(exonNo, peptide);
                    aaOffset += exonFrLength;
                    int frAdj = exon.Length % 3;
                    if (cdsStart < exon.Start)
                    {
                        frAdj = (cdsStart - exon.End + 1) % 3;
                    }
                    if (frAdj > 0)
                    {
                        aaOffset += (3 - frAdj);
                    }
                }
            }
            return result;
        }

        public int ExonNoFromUnsplicedCoord(int unsplicedCoord)
        {
            // Returns -1 when there are no exons or no valid span.
            if (Exons == null || Exons.Count == 0 || Span == null || !Span.IsValid)
            {
                return -1;
            }
            // Unspliced coordinates count from the span's transcript start: Left plus the offset
            // on forward genes, Right minus it on reverse ones. Example: a reverse span 100..200
            // turns 5 into 195. The result is the ExonNo of the exon containing that position, or
            // -1 when it lies in an intron or outside.
            int globalCoord = Span.IsDir ? unsplicedCoord + this.span.Left : this.span.Right - unsplicedCoord;
            return Exons.FirstOrDefault(e => e.Contains(globalCoord))?.ExonNo ?? -1;
        }
        public int GlobalCoordFromUnsplicedCoord(int unsplicedCoord)
        {
            if (Span == null || !Span.IsValid)
            {
                throw new QualaraException("Gene span is undefined");
            }
            // Steps from Span.Start, adding on the forward strand and subtracting on the reverse
            // one.
            if(Span.IsDir)
            {
                return Span.Start + unsplicedCoord;
            }
            return Span.Start - unsplicedCoord;
        }

        /// <summary>
        /// https://genome.ucsc.edu/FAQ/FAQformat.html#format1
        /// <para>These files contain 12 columns of which the first 8 columns are required.</para>
        /// <example>chr22 1000 5000 cloneA 960 + 1000 5000 0 2 567,488, 0,3512</example>
        /// </summary>
        /// <param name="mapName">
        /// Chromosome name with up to 255 chars. 
        /// Spaces are allowed, but BED format has no specified provision for quotations. 
        /// Imported tabs are converted to spaces. 
        /// Colons are converted to underscores. 
        /// </param>
        /// <param name="geneName">
        /// Defines the name of the BED line. This label is displayed in the Genome Browser when the track's display mode is set to pack or full.
        /// </param>
        /// <returns></returns>
        public string ToBedLine(string mapName, string geneName)
        {
            // BED coordinates are 0-based and half-open, so chromStart is Left and chromEnd is
            // Right + 1.
            StringBuilder sb = new StringBuilder();
            sb.Append(mapName + "\t");
            sb.Append(Span.Left.ToString() + "\t");
            sb.Append((Span.Right + 1).ToString() + "\t");
            sb.Append(geneName + "\t");
            // The score is formatted with double.ToString under the current culture.
            sb.Append(Score.ToString() + "\t");
            sb.Append((Span.IsDir ? "+" : "-") + "\t");
            // A "." is written for both thick positions when CdsSpan is null.
            sb.Append((CdsSpan != null ? CdsSpan.Left.ToString() : ".") + "\t");
            sb.Append((CdsSpan != null ? (CdsSpan.Right + 1).ToString() : ".") + "\t");
            // Takes the red, green and blue bytes out of the ARGB value.
            UInt32 col = (UInt32)Color.ToArgb();
            sb.Append((col >> 16 & 0xff).ToString() + "," + (col >> 8 & 0xff).ToString() + "," + (col & 0xff).ToString() + "\t");
            sb.Append(Exons.Count.ToString() + "\t");
            // The sorted copy puts reverse genes, stored in descending order, into ascending
            // blocks and leaves Exons untouched. Block starts are relative to Span.Left.
            List<Interval> exonsCopy = new List<Interval> (Exons);
            exonsCopy.Sort((e1, e2) => e1.Left - e2.Left);
            sb.Append(string.Join(",", exonsCopy.Select(e => e.Length)) + "\t");
            sb.Append(string.Join(",", exonsCopy.Select(e => e.Left - Span.Left)));
            return sb.ToString();

        }

        /// <summary>
        /// Selects how MapGenomeCoordinateToTranscript treats a position outside the exons: -1, the
        /// last base of the previous exon, or the first base of the next exon.
        /// </summary>
        public enum TranscriptPositionRoundMode
        {
            NO_ROUND,
            ROUND_TO_PREV_EXON_END,
            ROUND_TO_NEXT_EXON_START
        }

        /// <summary>
        /// Both GetEnumerator forms return a new IntronsEnumerator over the gene, so every
        /// enumeration starts again from the first exon.
        /// </summary>
        internal class IntronsEnumerable : IEnumerable<Interval>
        {
            private readonly GeneCoords gc;
            private readonly bool lenient;
            public IntronsEnumerable(GeneCoords gc, bool lenient)
            {
                this.gc = gc;
                this.lenient = lenient;
            }
            IEnumerator<Interval> IEnumerable<Interval>.GetEnumerator()
            {
                return new IntronsEnumerator(gc, lenient);
            }

            public IEnumerator GetEnumerator()
            {
                return new IntronsEnumerator(gc, lenient);
            }
        }

        internal class IntronsEnumerator : IEnumerator<Interval>
        {
            /// <summary>
            /// Captured at construction: once AssignExons replaces the gene's list, an existing
            /// enumerator keeps walking the old one.
            /// </summary>
            private readonly IList<Exon> exons;
            private Interval current;
            private Exon prevExon;
            private IEnumerator<Exon> en;
            private readonly int offset;
            private readonly bool lenient;

            public IntronsEnumerator(GeneCoords gc, bool lenient)
            {
                this.exons = gc.Exons;
                // The step is -1 only for ORI.OPP; any other orientation, including NO, steps
                // forward.
                this.offset = ORI.OPP == gc.Span.Ori ? -1 : 1;
                this.lenient = lenient;
                // Reset creates the underlying exon enumerator, so MoveNext depends on this call.
                this.Reset();
            }

            Interval IEnumerator<Interval>.Current => current;

            public void Dispose()
            {
                this.en.Dispose();
            }

            public bool MoveNext()
            {
                int left, right, result;
                do
                {
                    // Only the first call loads the first exon; later calls reuse the exon that
                    // formed the right side of the previous intron.
                    if (prevExon == null && !en.MoveNext())
                    {
                        return false;
                    }

                    prevExon = en.Current;
                    if (!en.MoveNext())
                    {
                        return false;
                    }

                    // Intron bounds step one base inward from each neighbouring exon. Forward
                    // exons 100-109 and 200-209 give 110-199; reverse exons 209-200 and 109-100,
                    // with offset -1, give 199-110.
                    left = prevExon.End + offset;
                    right = en.Current.Start - offset;
                    // A gap whose sign runs against the orientation, as with abutting or
                    // overlapping exons, is skipped and the next pair is tried. A sign of 0 keeps
                    // a one-base intron.
                    result = Math.Sign(right - left);
                } while (result != offset && result != 0);

                // The intron takes the orientation of the exon before it.
                current = new Interval(left, right, prevExon.Ori);
                return true;
            }

            public void Reset()
            {
                current = null;
                prevExon = null;
                en = exons.GetEnumerator();
            }

            public object Current => current;
        }
    }
}
