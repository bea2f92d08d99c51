/*
 * Holds a gene's exons, overall span and optional coding span as value structs, all forced onto
 * one orientation. The constructor sorts the exons by Left and builds Span from the first exon's
 * Left to the last exon's Right. It takes the orientation of the longest exon and checks that the
 * coding span lies inside Span. It then rewrites any exon of the other orientation. CdsExons clips
 * each exon to the coding span on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoLia.Slim
{
    public class GeneCoordsSlim
    {
        private readonly List<IntervalStruct> exons;

        public IReadOnlyList<IntervalStruct> Exons { get { return exons; } }

        /// <summary> the whole span of the gene (locus) </summary>
        public IntervalStruct Span { get; }

        public IntervalStruct CdsSpan { get; }

        /// <summary>
        /// Leaves Span and CdsSpan at their default values and the exon list empty.
        /// </summary>
        public GeneCoordsSlim()
        {
            exons = new List<IntervalStruct>();
        }

        public GeneCoordsSlim(IEnumerable<IntervalStruct> exons) : this(exons, default)
        {
        }

        public GeneCoordsSlim(IEnumerable<IntervalStruct> exons1, IntervalStruct cdsSpan)
        {
            this.exons = exons1.ToList();
            this.exons.Sort((x, y) => x.Left - y.Left);
            // Needs at least one exon, because an empty input makes exons[0] throw
            // ArgumentOutOfRangeException.
            this.Span = new IntervalStruct(exons[0].Left, exons.Last().Right, IsDirect(exons));
            if (this.Span.IsValid == false)
            {
                throw new ArgumentException("All exons should be valid");
            }
            this.CdsSpan = cdsSpan;
            // A default CdsSpan is not valid, so the containment check is skipped and CdsExons
            // yields nothing.
            if (this.CdsSpan.IsValid)
            {
                this.CdsSpan = new IntervalStruct(this.CdsSpan.Start, this.CdsSpan.End, Span.IsDirect);
                if (!this.Span.Contains(this.CdsSpan))
                {
                    throw new ArgumentException($"CdsSpan ({this.CdsSpan}) is located outside Span ({this.Span})");
                }
            }
            // An exon of the other orientation is replaced with the same Start and End but in
            // Span's direction.
            for (var i = 0; i < exons.Count; i++)
            {
                var exon = exons[i];
                if (exon.IsDirect != this.Span.IsDirect)
                {
                    exons[i] = new IntervalStruct(exon.Start, exon.End, this.Span.IsDirect);
                }
            }
        }

        /// <summary> Get intersections of CDS with each Exon.
        /// 
        /// Returns empty sequence when CdsSpan is not valid.
        /// Sorted same way as Exons are sorted.
        /// </summary>
        public IEnumerable<IntervalStruct> CdsExons
        {
            get
            {
                if (this.CdsSpan.IsValid) // this.CdsSpan may be default with IsValid==false
                {
                    foreach (var exon in exons)
                    {
                        var cdsExon = exon.Intersect(CdsSpan);
                        if (cdsExon.IsValid)
                        {
                            yield return cdsExon;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get ORI based on the longest exon.
        /// </summary>
        private static bool IsDirect(List<IntervalStruct> exons)
        {
            var isDir = true;
            var maxLen = 0;
            // The strict > keeps the first of equally long exons. Example: lengths 100 OPP, 300
            // DIR and 300 OPP give DIR.
            foreach (var exon in exons)
            {
                if (exon.Length > maxLen)
                {
                    maxLen = exon.Length;
                    isDir = exon.IsDirect;
                }
            }
            return isDir;
        }
    }
}
