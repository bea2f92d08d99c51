/*
 * Converts exon intervals into coordinates relative to a span and maps a genomic position into
 * spliced coordinates; TranslateExonCoords calls GenerateSpan when no span is passed.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;

namespace EvvoLia.Annotation
{
    public static class ExonUtils
    {
        public static IList<Interval> TranslateExonCoords(IList<Interval> exons,
                                                          Interval span = null)
        {
            var newExons = new List<Interval>();
            if (exons == null || exons.Count == 0) return newExons;
            newExons.AddRange(exons.ToList());
            if (span == null) span = GenerateSpan(newExons);
            // Only a reverse span sorts the exons by Start; a forward span keeps the order they
            // were given in.
            if (!span.IsDir) newExons.Sort((x, y) => x.Start - y.Start);
            // The first exon alone decides the strand; reverse exons are measured back from
            // span.Right, so exons 10–20 and 30–40 in span 10–40 give 20–30 and 0–10, which are
            // then reversed.
            if (newExons[0].IsDir) 
                newExons = newExons.ConvertAll(
                    e => new Interval(e.Left - span.Left, 
                                      e.Right - span.Left));
            else
            {
                newExons = newExons.ConvertAll(
                    e => new Interval(span.Right - e.Right, 
                                      span.Right - e.Left));
                newExons.Reverse();
            }
            return newExons;
        }
        
        public static Interval GenerateSpan(IList<Interval> exons)
        {
            int start = int.MaxValue, end = int.MinValue;
            bool isdir = false;
            foreach (Interval iv in exons)
            {
                // The last exon sets the direction; empty input yields an interval built from
                // int.MinValue and int.MaxValue.
                isdir = iv.IsDir;
                if (iv.Left < start) start = iv.Left;
                if (iv.Right > end) end = iv.Right;
            }
            if (!isdir) return new Interval(end, start);
            return new Interval(start, end);
        }

        public static int? SplicedCdsFromUnsplicedCds(
            int? cds,
            IEnumerable<Interval> orderedExons)
        {
            if (!cds.HasValue) return null;
            int cdsUnspliced = cds.Value;
            int cdsSpliced = 0;
            foreach (Interval exon in orderedExons)
            {
                // Sums exon lengths up to the exon that contains cds, then adds the offset into
                // it; a cds in an intron adds zero, and a cds past every exon gives the total
                // length minus one.
                if (cdsUnspliced <= exon.Right)
                {
                    cdsSpliced += System.Math.Max(0, cdsUnspliced - exon.Left);
                    return cdsSpliced;
                }
                cdsSpliced += exon.Length;
            }
            return cdsSpliced - 1;
        }
    }
}
