/*
 * Builds and checks the spliced coding sequence of one annotated gene. A Gene wraps genome
 * coordinates (span, orientation and exons) together with free-form qualifiers. GetSplicedSeq
 * fetches the genomic span through a loader callback, or through the database overloads that wrap
 * one. It then joins the exon pieces and caches the result in splicedSeq. TestIfCorrectCds builds
 * that sequence, runs a fixed series of checks on it and reports the first failure as text.
 * ClassifyIntron separately labels an intron by the dinucleotides at its two ends, and
 * SpliceSiteStats holds counts for the same three labels.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using Common = Qualara.Common;
using EvvoLia.Sequence;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;

namespace EvvoLia
{
    public class Gene
    {
        public const int UNKNOWN_GDNA_ID = -1;

        public NumId GenomeDnaId => geneCoords.GenomeDnaId;

        // the genome-based coords of the gene (can be CDS or whole gene/locus)
        private Annotation.GeneCoords geneCoords;

        /// <summary>
        /// Replacing the coordinates does not clear splicedSeq, so a sequence already built keeps
        /// reflecting the old exons.
        /// </summary>
        public Annotation.GeneCoords GeneCoords
        {
            get { return geneCoords; }
            set { geneCoords = value; }
        }

        //sequence spliced
        private Dna splicedSeq;

        public Dna SplicedSeq => this.splicedSeq;

        public struct SpliceSiteStats
        {
            /// <summary>
            /// EMPTY puts -1 in every count, so its Canonical is -2 and its TotalSpliceSites is -3
            /// rather than zero.
            /// </summary>
            public static readonly SpliceSiteStats EMPTY = new SpliceSiteStats(-1, -1, -1);

            /// <summary>
            /// The fields are internal so code in the same assembly can set the counts directly,
            /// while outside code only sees the read-only properties.
            /// </summary>
            internal int gt_ag;
            internal int gc_ag;
            internal int other;

            public int GT_AG => gt_ag;
            public int GC_AG => gc_ag;
            public int Other => other;
            public int Canonical => gt_ag + gc_ag;
            public int TotalSpliceSites => gt_ag + gc_ag + other;

            internal SpliceSiteStats(int gt_ag, int gc_ag, int other)
            {
                this.gt_ag = gt_ag;
                this.gc_ag = gc_ag;
                this.other = other;
            }

            public override string ToString()
            {
                return $"GT-AG: {gt_ag}, GC-AG: {gc_ag}, Other: {other}";
            }
        }


        //qualifiers
        private NameValueCollection qualifiers;

        public NameValueCollection Qualifiers
        {
            get { return qualifiers; }
            set { qualifiers = value; }
        }

        //constructor takes transcr parameter
        public Gene(Annotation.GeneCoords gc)
        {
            this.geneCoords = gc;
            this.qualifiers = new NameValueCollection();
        }

        //populates qualifier collection
        public void AddQualifier(string name, string value)
        {
            // Repeated names are kept, because NameValueCollection stores both values under one
            // key.
            this.qualifiers.Add(name, value);
        }

        public bool TestIfCorrectCds(QualaraDb db, out string reason)
        {
            // Wraps the database fetch in a loader so the check runs the same way as with any
            // other sequence source.
            return TestIfCorrectCds((genomeDnaId, interval) =>
                NorveRel.GdnaDao.LoadOrientedGenomeDnaFragment(db, genomeDnaId, interval), out reason);
        }

        // tests if this gene is a proper CDS
        public bool TestIfCorrectCds(Func<NumId, Interval, string> sequenceLoader, out string reason)
        {
            // Also fills the cache, so if a sequence was already built the loader is not called
            // again.
            splicedSeq = GetSplicedSeq(sequenceLoader);

            //really run test
            if (!splicedSeq.SeqBuf.StartsWith("atg"))
            {
                reason = "No ATG at start";
                return false;
            }
            if (splicedSeq.Length % 3 != 0)
            {
                reason = "Length is not a multiple of 3";
                return false;
            }
            if (splicedSeq.Length < 90)
            {
                reason = "Length < 90";
                return false;
            }
            // Example: a 93-base sequence must have a stop codon at offset 90, its last three
            // bases.
            if (!splicedSeq.IsStop(splicedSeq.Length - 3))
            {
                reason = "No Stop at the end";
                return false;
            }
            // Any in-frame stop reported from frame 0 before offset Length-3 means the frame ends
            // early.
            if (splicedSeq.FindStopInFrame(0) < splicedSeq.Length - 3)
            {
                reason = "Premature stop";
                return false;
            }

            reason = "";
            return true;
        }

        public Dna GetSplicedSeq(QualaraDb db)
        {
            return GetSplicedSeq((genomeDnaId, interval) =>
                NorveRel.GdnaDao.LoadOrientedGenomeDnaFragment(db, genomeDnaId, interval));
        }

        public Dna GetSplicedSeq(Func<NumId, Interval, string> sequenceLoader)
        {
            //do nothing if seq_spliced_cds has submitted, simply return
            if (this.splicedSeq != null)
            {
                return this.splicedSeq;
            }

            //get original genomic sequence for this CDS
            var geneSpan = new Interval(this.geneCoords.Span.Left, this.geneCoords.Span.Right);
            var geneSeqStr = sequenceLoader(this.GenomeDnaId, geneSpan);

            //use exon coords to build spliced sequence
            StringBuilder sb = new StringBuilder();
            Dna spliced;
            if (this.geneCoords.Span.Ori == Common.ORI.DIR)
            {
                foreach (Annotation.Exon cur in this.GeneCoords.Exons)
                {
                    // Example: with a span starting at 1000, an exon at 1200 of length 50 takes
                    // characters 200 to 249. An exon running past the loaded text throws
                    // QualaraException.
                    int substrStart = cur.Start - this.GeneCoords.Span.Start;
                    if (substrStart >= geneSeqStr.Length || substrStart + cur.Length > geneSeqStr.Length)
                    {
                        throw new QualaraException("Failed to splice sequence: exon is out of sequence boundaries. Exon is " + cur);
                    }

                    sb.Append(geneSeqStr.Substring(substrStart, cur.Length));
                }
                spliced = new Dna(sb.ToString());
            }
            else if (this.geneCoords.Span.Ori == Common.ORI.OPP)
            {
                // Exons are appended last to first, each cut from its End offset relative to
                // Span.Left. MakeSelfComplement is then applied to the whole joined text.
                for (int i = this.GeneCoords.Exons.Count - 1; i >= 0; --i)
                {
                    var cur = this.GeneCoords.Exons[i];
                    sb.Append(geneSeqStr.Substring(cur.End - this.GeneCoords.Span.Left, cur.Length));
                }
                spliced = new Dna(sb.ToString());
                spliced.MakeSelfComplement();
            }
            else
            {
                // Orientations other than DIR and OPP are rejected before anything is cached.
                throw new QualaraException("Gene has no ori");
            }

            spliced.MakeLower();
            // The name is left empty when the gene number is not valid.
            spliced.Name = this.GeneCoords.GeneNo.IsValid ? this.GeneCoords.GeneNo.ToString() : "";
            this.splicedSeq = spliced;

            return this.splicedSeq;
        }

        public static IntronType ClassifyIntron(Interval intron, Gdna gdna)
        {
            // The 'ag' is looked up one position in from End: End-1 for a non-OPP intron, End+1
            // for an OPP one. Example: a direct intron 100..199 is checked for 'ag' at 198 and for
            // its donor at 100. Without 'ag' the result is OTHER whatever the donor is, and 'gt'
            // is tried before 'gc'.
            if (gdna.ContainsSeqAt(intron.End - (intron.Ori == ORI.OPP ? -1 : 1), "ag", intron.Ori))
            {
                if (gdna.ContainsSeqAt(intron.Start, "gt", intron.Ori))
                {
                    return IntronType.GT_AG;
                }
                if (gdna.ContainsSeqAt(intron.Start, "gc", intron.Ori))
                {
                    return IntronType.GC_AG;
                }
            }

            return IntronType.OTHER;
        }


        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(geneCoords.ToString());
            sb.Append(" (method: ");
            sb.Append(geneCoords.Method);
            sb.Append(')');

            return sb.ToString();
        }

        public enum IntronType
        {
            GT_AG,
            GC_AG,
            OTHER
        }
    }
}
