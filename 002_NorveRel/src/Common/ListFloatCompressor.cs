/*
 * Writes a sequence of float or double values to a stream in one of three encodings and reads it
 * back. Compress first scans every value for a shared decimal precision. If all values fit within
 * the allowed digits and the scaled magnitudes fit a long, it writes that digit count as a byte
 * and hands the scaled integers to ListInt64Compressor. Otherwise it writes a marker byte followed
 * by raw 4-byte floats, if float rounding stays within a relative tolerance, or else raw 8-byte
 * doubles. Decompress branches on that first byte and must be given the element count, since none
 * is stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.IO;
using JetBrains.Annotations;

namespace NorveRel.Common
{
    public static class ListFloatCompressor
    {
        /// <summary>
        /// The first byte holds either a digit count or one of these two markers. MAX_DIGITS keeps
        /// every digit count below both markers, so Decompress can tell the cases apart.
        /// </summary>
        internal const byte ALL_DOUBLES = byte.MaxValue;
        internal const byte ALL_FLOATS = byte.MaxValue - 1;

        internal const int MAX_DIGITS = 253;

        /// <summary>
        /// Finds how many digits are behind the decimal point.
        /// Examples:
        /// 1. Let number=5.00, the correct value is 0
        /// 2. If number=5.01, the correct value is 2
        ///
        /// If the process succeeds correct value is returned. Otherwise, it returns -1
        /// </summary>
        /// <param name="number"></param>
        /// <param name="maxDigitsAfterDecimal"></param>
        public static int FindFixedPoint(double number, int maxDigitsAfterDecimal = 10)
        {
            // Rejects values whose integer-digit count, or leading-zero count for tiny values,
            // exceeds 25, before the decimal cast. For example, 1e26 gives Floor(26) + 1 = 27, and
            // 1e-27 gives |-27 + 1| = 26, so both return -1. Zero skips this check because
            // Log10(0) is negative infinity.
            if (number != 0
                && Math.Abs(Math.Floor(Math.Log10(Math.Abs(number))) + 1) > 25) // doubles has 17 significant digits
            {
                return -1; // Number too big
            }

            // Bits 16 to 23 of the fourth element from decimal.GetBits hold the decimal scale,
            // which is the number of digits after the point. The 0x7FFF mask drops the sign bit
            // after the shift. For 5.01 the decimal is 501 with scale 2.
            var fixedPointExponent = (decimal.GetBits((decimal) number)[3] >> 16) & 0x7FFF;
            if (fixedPointExponent <= maxDigitsAfterDecimal)
            {
                return fixedPointExponent;
            }

            return -1;
        }

        public static int Compress<T>(
            [NotNull] Stream outStream,
            [NotNull] IEnumerable<T> numbers,
            int maxFixedPointDigitsAfterDecimal = 4,
            bool forceBuffer = true
        )
        {
            // The chosen digit count is later written as a single header byte, so it must stay at
            // or below MAX_DIGITS to avoid colliding with the two marker values.
            if (maxFixedPointDigitsAfterDecimal < 0 || maxFixedPointDigitsAfterDecimal > MAX_DIGITS)
            {
                throw new ArgumentException(
                    "Too many digits after the decimal; expected a value between 0 and " + MAX_DIGITS
                    + "but got " + maxFixedPointDigitsAfterDecimal, nameof(maxFixedPointDigitsAfterDecimal));
            }

            var written = 0;
            var allFloats = false;
            // T is checked at run time and only double and float are accepted. Each branch sets up
            // both a double view and a float view of the same input, either buffered into lists or
            // wrapped without copying.
            var typeParamType = typeof(T);
            ICollection<double> doublesCollection;
            ICollection<float> floatsCollection;

            if (typeParamType == typeof(double))
            {
                // An input that is already an ICollection<double> is used as it is. Otherwise
                // forceBuffer copies it to a list, or EnumerableCollection wraps it, which counts
                // it once and re-enumerates the source on every later pass.
                doublesCollection = (object) numbers as ICollection<double>
                                    ?? (forceBuffer
                                        ? ((IEnumerable<double>) (object) numbers).ToList()
                                        : new EnumerableCollection<double>((IEnumerable<double>) (object) numbers));
                floatsCollection = new SelectingCollection<float, double>(doublesCollection, d => (float) d);
            }
            else if (typeParamType == typeof(float))
            {
                // Float input can always be written as floats, so the tolerance check further down
                // is skipped for it.
                allFloats = true;
                if (forceBuffer)
                {
                    doublesCollection = numbers.Cast<float>().Select(f => (double) f).ToList();
                    floatsCollection = doublesCollection.Select(d => (float) d).ToList();
                }
                else if (!(numbers is ICollection<float> floats))
                {
                    doublesCollection = new EnumerableCollection<double>(numbers.Cast<float>().Select(f => (double) f));
                    floatsCollection = new SelectingCollection<float, double>(doublesCollection, d => (float) d);
                }
                else
                {
                    floatsCollection = floats;
                    doublesCollection = new SelectingCollection<double, float>(floats, f => f);
                }
            }
            else
            {
                throw new ArgumentException(
                    "Unexpected collection type: expected double or float, but got " + typeParamType, nameof(numbers));
            }

            // fp ends as the largest digit count over all values, or -1 if any value has no digit
            // count within the limit. For {1.5, 2.25, 3} the counts are 1, 2 and 0, so fp is 2.
            // Absolute values serve only for the range checks; the signs survive in the
            // conversions below. An empty input leaves fp at -1.
            var fp = -1;
            double min = double.MaxValue;
            double max = double.MinValue;
            foreach (double origNumber in doublesCollection)
            {
                var number = Math.Abs(origNumber);

                var fixedPoint = FindFixedPoint(number, maxFixedPointDigitsAfterDecimal);
                // -1 means the values are written as floats or doubles
                if (fixedPoint == -1)
                {
                    fp = -1;
                    break;
                }

                if (number > max)
                {
                    max = number;
                }

                if (number < min)
                {
                    min = number;
                }

                // here, values fixedPoint == 0 are of no special interest (are just one of the possible cases)
                if (fixedPoint > fp)
                {
                    fp = fixedPoint;
                }
            }

            long multiplier = 1L;
            if (fp >= 0)
            {
                // computing 10^fp
                for (int i = 0; i < fp; ++i)
                {
                    multiplier *= 10;
                }

                // multiplier is 10^fp, for example 100 when fp is 2. If the largest absolute value
                // times multiplier could reach long.MaxValue, the scaled integers would not fit,
                // so the fixed-point encoding is abandoned.
                if (max >= (double) long.MaxValue / multiplier)
                {
                    fp = -1; // software overflow when casting to long
                }
            }

            // The fixed-point layout is one byte holding fp, then the ListInt64Compressor output
            // of the scaled values. With fp = 2, the values 1.5 and -2.25 become 150 and -225.
            if (fp != -1)
            {
                // we have fp, and we can use long ints
                SerializationUtils.WriteByte(outStream, (byte) fp);
                ++written;

                ICollection<long> longs;
                if (fp == 0)
                {
                    longs = typeParamType != typeof(double)
                        ? new SelectingCollection<long, float>(floatsCollection, f => (long) f)
                        : new SelectingCollection<long, double>(doublesCollection, d => (long) d);
                }
                else if (!forceBuffer)
                {
                    longs = new SelectingCollection<long, double>(doublesCollection,
                        d => (long) Math.Round(d * multiplier));
                }
                else
                {
                    // Math.Round absorbs the binary error introduced by scaling. For example, 0.29
                    // * 100 evaluates to 28.999999999999996, which truncation alone would turn
                    // into 28 instead of 29.
                    longs = doublesCollection.Select(d => (long) Math.Round(d * multiplier)).ToList();
                }

                written += ListInt64Compressor.Compress(outStream, longs);
                return written;
            }

            // Double input is stored as floats only if every value differs from its float rounding
            // by less than a millionth of the smallest absolute value; with a smallest value of
            // 2.0 that limit is 2e-6. A zero in the input makes the limit zero, so the strict
            // comparison fails and doubles are written. An empty input passes and produces only
            // the ALL_FLOATS byte.
            if (!allFloats)
            {
                double limit = doublesCollection.Select(d => Math.Abs(d)).DefaultIfEmpty(0).Min() * 1.0E-6;
                allFloats = true;
                using (var enDouble = doublesCollection.GetEnumerator())
                using (var enFloat = floatsCollection.GetEnumerator())
                {
                    while (enDouble.MoveNext())
                    {
                        enFloat.MoveNext();
                        if (Math.Abs(enDouble.Current - enFloat.Current) < limit)
                        {
                            continue;
                        }

                        allFloats = false;
                        break;
                    }
                }
            }

            if (allFloats)
            {
                SerializationUtils.WriteByte(outStream, ALL_FLOATS);
                ++written;
                // leaveOpen is true, so disposing the writer flushes it but leaves outStream open
                // for the caller. After the marker byte, written grows by 4 bytes per float here
                // or 8 per double below.
                using (var bw = new BinaryWriter(outStream, System.Text.Encoding.ASCII, true))
                {
                    foreach (float num in floatsCollection)
                    {
                        bw.Write(num);
                        written += 4;
                    }
                }
            }
            else
            {
                SerializationUtils.WriteByte(outStream, ALL_DOUBLES);
                ++written;
                using (var bw = new BinaryWriter(outStream, System.Text.Encoding.ASCII, true))
                {
                    foreach (double num in doublesCollection)
                    {
                        bw.Write(num);
                        written += 8;
                    }
                }
            }

            return written;
        }

        /// <summary>
        /// Expects the layout written by Compress and the same element count, because the stream
        /// holds none. The first byte selects raw floats, raw doubles or fixed-point longs, and the
        /// values are then converted to T.
        /// </summary>
        public static IList<T> Decompress<T>([NotNull] Stream inStream, int count)
        {
            var fixedPoint = SerializationUtils.ReadByte(inStream);
            // zero means long
            var typeParamType = typeof(T);
            bool returnDoubles;
            if (typeParamType != typeof(double))
            {
                if (typeParamType != typeof(float))
                {
                    throw new ArgumentException(
                        "Unexpected collection type: expected double or float, but got " + typeParamType, nameof(inStream));
                }
                returnDoubles = false;
            }
            else
            {
                returnDoubles = true;
            }

            IEnumerable<double> doubles;
            IEnumerable<float> floats;
            IList<long> ints;
            switch (fixedPoint)
            {
                case ALL_FLOATS:
                    floats = ReadFloats(inStream, count);
                    if (!returnDoubles)
                    {
                        return (IList<T>) (object) floats.ToList();
                    }

                    return (IList<T>) (object) floats.Select(f => (double) f).ToList();
                case ALL_DOUBLES:
                    doubles = ReadDoubles(inStream, count);
                    if (!returnDoubles)
                    {
                        return (IList<T>) (object) doubles.Select(d => (float) d).ToList();
                    }

                    return (IList<T>) (object) doubles.ToList();
            }

            // Any other first byte is a digit count. When it is 0, the decoded longs are the
            // values themselves.
            ints = ListInt64Compressor.Decompress<long>(inStream, count);
            if (fixedPoint == 0)
            {
                if (!returnDoubles)
                {
                    return (IList<T>) (object) ints.Select(l => (float) l).ToList();
                }

                return (IList<T>) (object) ints.Select(l => (double) l).ToList();
            }

            // This is a long, like the one used in Compress. For example, fp = 2 gives 100, and
            // 1234 is read back as 12.34. Rounding to fp digits removes division noise.
            long multiplier = 1;
            for (int i = 0; i < fixedPoint; ++i)
            {
                multiplier *= 10;
            }

            // Math.Round accepts at most 15 fractional digits, so larger digit counts are capped
            // at 15 here.
            doubles = ints.Select(l => Math.Round((double) l / multiplier, Math.Min((int) fixedPoint, 15)));
            if (!returnDoubles)
            {
                return (IList<T>) (object) doubles.Select(d => (float) d).ToList();
            }

            return (IList<T>) (object) doubles.ToList();
        }

        /// <summary>
        /// This is a lazy iterator, so nothing is read until the caller enumerates it. The ToList
        /// calls in Decompress force all count reads before it returns, which leaves the stream
        /// positioned past the data. The reader leaves the stream open.
        /// </summary>
        private static IEnumerable<float> ReadFloats(Stream inStream, int count)
        {
            using (var reader = new BinaryReader(inStream, System.Text.Encoding.ASCII, true))
            {
                for (int i = 0; i < count; i++)
                {
                    yield return reader.ReadSingle();
                }
            }
        }

        private static IEnumerable<double> ReadDoubles(Stream inStream, int count)
        {
            using (var reader = new BinaryReader(inStream, System.Text.Encoding.ASCII, true))
            {
                for (int i = 0; i < count; i++)
                {
                    yield return reader.ReadDouble();
                }
            }
        }
    }
}
