/*
 * Immutable pairing of a bin size with bin counts, compared by value. Two histograms are equal
 * when their bin sizes match and SetsEqual holds for their bins. The hash combines the bin size
 * with an order-independent hash of each key plus count.
 */
using System;
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Collections.Generic;

namespace NorveRel.Plate
{
    public class NucHistogram : IEquatable<NucHistogram>
    {
        public readonly int BinSize;
        public readonly IDictionary<int, int> Bins; 
        public NucHistogram(int binSize, IDictionary<int, int> bins)
        {
            BinSize = binSize;
            Bins = bins;
        }

        public bool Equals(NucHistogram other)
        {
            return Equals(BinSize, other.BinSize) && QualaraUtil.SetsEqual(Bins, other.Bins);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (obj.GetType() != GetType()) return false;
            return Equals((NucHistogram)obj);
        }

        public override int GetHashCode()
        {
            return BinSize * 397 ^ Bins.GetUnorderedHashCode(kvp => kvp.Key + kvp.Value);
        }
    }
}
