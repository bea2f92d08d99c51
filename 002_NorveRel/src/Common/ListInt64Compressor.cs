using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using Qualara.Statistics;
using JetBrains.Annotations;
using Qualara.Compression;

namespace NorveRel.Common
{
    /// <summary>
    /// Layout: a maxBits byte, an optBits byte, then a bit stream. The first value takes a full 64
    /// bits. Each later value is stored as its difference from the previous one.
    /// </summary>
    public static class ListInt64Compressor
    {
        #region Fields

        private const int SHORT_RECORD_FLAG = 1;
        private const int LONG_RECORD_FLAG = 0;

        #endregion

        #region Static methods

        /// <summary>
        /// Compresses <paramref name="intList"/> and writes it to <paramref name="outStream"/>
        /// </summary>
        /// <param name="outStream"></param>
        /// <param name="intList"></param>
        public static int Compress<T>([NotNull] Stream outStream, [NotNull] IEnumerable<T> intList)
        {
            IEnumerable<long> nums;
            if (typeof(T) == typeof(int))
            {
                nums = ((IEnumerable<int>) intList).Select(i => (long) i);
            }
            else if (typeof(T) == typeof(long))
            {
                nums = (IEnumerable<long>) intList;
            }
            else if (typeof(T) == typeof(NumId))
            {
                nums = ((IEnumerable<NumId>) intList).Select(i => i.Value);
            }
            else
            {
                throw new ArgumentException("List element type should be int, long, or NumId; but was " + typeof(T).Name);
            }

            // вычисляем сколько каждый из бит входит в числа
            var bd = new DeltaBitDistribution(true, true);
            foreach (var i in nums)
            {
                bd.AddPoint(i);
            }

            // находим минимумальное кол-во бит, которые достаточны для записи чисел
            var maxBits = (byte) bd.GetMaximumBits();

            // находим минимумальное кол-вол бит, которые покроют 70% чисел
            var optBits = (byte) bd.GetOptimumBits(0.7);
            // A flag bit costs one bit. When the short form would save one bit or less, every
            // value uses maxBits with no flag.
            if (optBits + 1 >= maxBits)
            {
                optBits = maxBits; // если разница битов меньше единицы, то всегда пишем большие числа
            }

            var size = 0;
            outStream.WriteByte(maxBits);
            outStream.WriteByte(optBits);
            size += 2;
            // This is the largest magnitude that fits in optBits as a signed value. Differences up
            // to this size take the short form.
            var maxvalue = BitDistributionUtils.GetMaxValue(optBits, true);

            long prev_val = 0; // значение предыдущего элемента (т.е. записываем разность)
            using (var outBitStream = new QualaraOutBitStream(outStream, false))
            {
                bool first = true; // нужно предыдущего элемента для первого числа

                foreach (var current in nums)
                {
                    if (first) // первый элемент не пишеим как разность
                    {
                        first = false;
                        // The first value has no predecessor, so it is written whole.
                        size += outBitStream.WriteBits(current, 64);
                    }
                    else
                    {
                        // пишем сам элемент в нужном числе бит
                        var val = current - prev_val;
                        // If the short and long widths are equal, no flag bit is written. The
                        // reader checks the same equality to know this.
                        var usedBits = maxBits;
                        if (optBits < maxBits)
                        {
                            // если мы пишем число в сокращенном виде, поставим 1-битный флаг, что это не с оптимальным кол-вом бит
                            var bef = System.Math.Abs(val) <= maxvalue;
                            // A flag of 1 means optBits follow, and 0 means maxBits follow.
                            size += outBitStream.WriteBits(bef ? 1 : 0, 1);
                            usedBits = bef ? optBits : maxBits;
                        }

                        size += outBitStream.WriteBits(val, usedBits);
                    }

                    prev_val = current; //запомним предыдущий элемент
                }

                // A partially filled last byte still counts toward the size.
                if (outBitStream.IsNotFlushedBits())
                {
                    size++;
                }
            }

            outStream.Flush();
            return size;
        }

        /// <summary>
        /// Распаковывает поток <paramref name="inStream"/> с помощью <see cref="Compress{T}"/>
        /// </summary>
        /// <param name="inStream">битовый поток, откуда берем запакованные данные</param>
        /// <param name="count">кол-во элементов в потоке</param>
        public static IEnumerable<T> DecompressEnumerable<T>(Stream inStream, int count)
        {
            // Checks the type before any bytes are read. Because this is an iterator, even that
            // check only runs on the first enumeration.
            if (typeof(T) != typeof(int) && typeof(T) != typeof(long) && typeof(T) != typeof(NumId))
            {
                throw new ArgumentException("List element type should be int, long, or NumId; but was " + typeof(T).Name);
            }

            foreach (var val in DecompressElementsFromStream(inStream, count))
            {
                if (typeof(T) == typeof(NumId))
                {
                    yield return (T) (object) new NumId(val);
                }
                else
                {
                    yield return (T) Convert.ChangeType(val, typeof(T));
                }
            }
        }

        private static IEnumerable<long> DecompressElementsFromStream(Stream inStream, int elementsCount)
        {
            var maxBits = inStream.ReadByte();
            var optBits = inStream.ReadByte();

            long prevValue = 0;
            using (var inBitStream = new QualaraInBitStream(inStream, false))
            {
                for (int i = 0; i < elementsCount; ++i)
                {
                    int readingBits;
                    if (i == 0) // первый элемент пишется как есть
                    {
                        readingBits = 64;
                    }
                    else
                    {
                        // Matches the writer: equal widths mean no flag bit was written.
                        if (maxBits == optBits) // вырожденный случай, когда все числа имеют одинаковый вес
                        {
                            readingBits = maxBits;
                        }
                        else
                        {
                            // проверяем флаг-бит, имеем ли дело с признаком сокращенной записи
                            var isBitef = inBitStream.ReadBit() == 1;
                            readingBits = isBitef ? optBits : maxBits;
                        }
                    }

                    // пишем разность в зависимости от полученных значений битов
                    long current = prevValue;
                    // A width of 0 means every difference was zero, so the previous value repeats.
                    if (readingBits > 0)
                    {
                        var val = inBitStream.ReadBitsSignedLong(readingBits);
                        current = current + val;
                    }

                    prevValue = current; //запомним предыдущий элемент

                    // шлем наверх
                    yield return current;
                }
            }
        }

        /// <summary>
        /// An eager version of DecompressEnumerable. It reads the whole block before the element
        /// type is checked.
        /// </summary>
        public static IList<T> Decompress<T>(Stream inStream, int count)
        {
            var result = new List<long>();

            var maxBits = inStream.ReadByte();
            var optBits = inStream.ReadByte();

            using (var inBitStream = new QualaraInBitStream(inStream, false))
                {
                    long prevValue = 0;
                    for (int i = 0; i < count; ++i)
                    {
                        int readingBits;
                        if (i == 0) // первый элемент пишется как есть
                        {
                            readingBits = 64;
                        }
                        else
                        {
                            if (maxBits == optBits) // вырожденный случай, когда все числа имеют одинаковый вес
                            {
                                readingBits = maxBits;
                            }
                            else
                            {
                                // проверяем флаг-бит, имеем ли дело с признаком сокращенной записи
                                var isBitef = inBitStream.ReadBit() == 1;
                                readingBits = isBitef ? optBits : maxBits;
                            }
                        }

                        // пишем разность в зависимости от полученных значений битов
                        long current = prevValue;
                        if (readingBits > 0)
                        {
                            var val = inBitStream.ReadBitsSignedLong(readingBits);
                            current = current + val;
                        }

                        prevValue = current;

                        result.Add(current); //запомним предыдущий элемент
                    }
                }

            IList<T> retList;
            if (typeof(T) == typeof(int))
            {
                // The cast to int truncates without checking range.
                retList = (IList<T>) result.ConvertAll(i => (int) i);
            }
            else if (typeof(T) == typeof(long))
            {
                retList = (IList<T>) result;
            }
            else if (typeof(T) == typeof(NumId))
            {
                retList = (IList<T>) result.ConvertAll(i => new NumId(i));
            }
            else
            {
                throw new ArgumentException("List element type should be int, long, or NumId; but was " + typeof(T).Name);
            }

            return retList;
        }

        /// <summary>
        /// Compresses <paramref name="intList"/> to bytes array using <see cref="Compress{T}"/>
        /// </summary>
        /// <param name="intList"></param>
        /// <returns></returns>
        public static byte[] CompressBytes<T>(IEnumerable<T> intList)
        {
            using (var result = new MemoryStream())
            {
                Compress(result, intList);
                result.Flush();
                return result.ToArray();
            }
        }

        /// <summary>
        /// Распаковывает поток <paramref name="bytes"/> со сжатым потоком <paramref name="elementsCount"/> элементов
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="elementsCount"></param>
        public static IEnumerable<T> DecompressBytesEnumerable<T>(byte[] bytes, int elementsCount)
        {
            return DecompressEnumerable<T>(new MemoryStream(bytes), elementsCount);
        }
        #endregion
    }
}
