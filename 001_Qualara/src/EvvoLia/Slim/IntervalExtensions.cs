/*
 * Converts annotation intervals and gene coordinates into the slim value types.
 */
using System;
using System.Linq;
using EvvoLia.Annotation;
using Qualara.Common;

namespace EvvoLia.Slim
{
    public static class IntervalExtensions
    {
        public static IntervalStruct ToStruct(this Interval interval)
        {
            // Null, invalid or unoriented intervals become default, which GeneCoordsSlim treats as
            // not valid.
            if (interval == null || !interval.IsValid || interval.Ori == ORI.NO)
            {
                return default;
            }

            return new IntervalStruct(interval.Start, interval.End, interval.Ori == ORI.DIR);
        }

        public static GeneCoordsSlim ToSlim(this GeneCoords coords)
        {
            return new GeneCoordsSlim(coords.Exons.Select(e => e.ToStruct()), coords.CdsSpan.ToStruct());
        }

        public static GeneCoordsSlim ToSlim(this GeneCoords coords, bool isCdsMethod)
        {
            // With isCdsMethod the whole gene Span serves as the coding span instead of CdsSpan.
            return new GeneCoordsSlim(coords.Exons.Select(e => e.ToStruct()), isCdsMethod ? coords.Span.ToStruct() : coords.CdsSpan.ToStruct());
        }
    }
}
