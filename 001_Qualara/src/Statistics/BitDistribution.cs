using System;

namespace Qualara.Statistics
{
    /// <summary>
    /// Counts how many bits the values added to it need, so that a compressor can choose a bit
    /// width: the largest width any value needs, or the narrowest width that most values fit in.
    /// A signed distribution counts a sign bit; an unsigned one counts the magnitude only. Widths
    /// are capped at 64 bits for long values and 32 bits otherwise. When zero is not a used value,
    /// zeros are not counted.
    /// </summary>
    public class FlatBitDistribution
    {
        private readonly long[] counts = new long[66];
        private long total;

        public bool IsSigned { get; }
        public bool IsLong { get; }
        public bool IsZeroUsed { get; }

        public FlatBitDistribution(bool isSigned = false, bool isLong = false, bool isZeroUsed = true)
        {
            IsSigned = isSigned;
            IsLong = isLong;
            IsZeroUsed = isZeroUsed;
        }

        public virtual void AddPoint(long value)
        {
            if (value == 0 && !IsZeroUsed)
                return;
            counts[BitDistributionUtils.GetBitCount(value, IsSigned)]++;
            total++;
        }

        /// <summary>The width that every value added fits in (0 when none was added).</summary>
        public int GetMaximumBits()
        {
            for (int bits = counts.Length - 1; bits >= 0; bits--)
            {
                if (counts[bits] > 0)
                    return Cap(bits);
            }
            return 0;
        }

        /// <summary>The narrowest width that at least the given share of the values fit in.</summary>
        public int GetOptimumBits(double ratio)
        {
            if (total == 0)
                return 0;
            long needed = (long) Math.Ceiling(ratio * total);
            long covered = 0;
            for (int bits = 0; bits < counts.Length; bits++)
            {
                covered += counts[bits];
                if (covered >= needed)
                    return Cap(bits);
            }
            return GetMaximumBits();
        }

        private int Cap(int bits)
        {
            return Math.Min(bits, IsLong ? 64 : 32);
        }
    }

    /// <summary>
    /// A bit distribution of the differences between consecutive values: each value added counts
    /// by its difference from the value added before it (the first, from 0).
    /// </summary>
    public class DeltaBitDistribution : FlatBitDistribution
    {
        private long previous;

        public DeltaBitDistribution(bool isSigned = false, bool isLong = false, bool isZeroUsed = true)
            : base(isSigned, isLong, isZeroUsed)
        {
        }

        public override void AddPoint(long value)
        {
            base.AddPoint(value - previous);
            previous = value;
        }
    }

    public static class BitDistributionUtils
    {
        /// <summary>
        /// The bits that a value needs: its magnitude's bit length, plus a sign bit when signed.
        /// Zero needs none, as the readers take a width of 0 for a repeated value.
        /// </summary>
        public static int GetBitCount(long value, bool isSigned)
        {
            ulong magnitude = value < 0 ? (ulong) (-(value + 1)) + 1 : (ulong) value;
            int bits = 0;
            while (magnitude != 0)
            {
                bits++;
                magnitude >>= 1;
            }
            return isSigned && bits > 0 ? bits + 1 : bits;
        }

        /// <summary>The largest magnitude that fits in the given width.</summary>
        public static long GetMaxValue(int bits, bool isSigned = false)
        {
            int magnitudeBits = isSigned ? bits - 1 : bits;
            if (magnitudeBits <= 0)
                return 0;
            if (magnitudeBits >= 63)
                return long.MaxValue;
            return (1L << magnitudeBits) - 1;
        }
    }
}
