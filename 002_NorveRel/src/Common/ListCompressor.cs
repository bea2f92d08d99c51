/*
 * Packs a list of simple values into a header plus payload and reads values back by index. The
 * writer gathers every value and a set of distinct ones, and at save time picks one of three
 * modes. It stores a single value when all are the same, a table of distinct values plus
 * fixed-width bit indexes when values repeat enough, or otherwise the raw list. GZip or LZ4 over
 * the payload is kept only when it shrinks the data 1.5 times. The reader parses the header and
 * decodes lazily on the first Count or GetValue.
 */
using Qualara.IO.Compression.LZ4;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.IO;
using Qualara.IO.Block;
using JetBrains.Annotations;
using Qualara.Compression;

namespace NorveRel.Common
{
    /// <summary>ListCompressor decompression tool.</summary>
    public class ListCompressorReader<T>
    {
        /// <summary>
        /// The distinct-value table in unique and single-value modes, the full list in raw mode;
        /// null until InitData runs.
        /// </summary>
        protected T[] ValuesArray;

        /// <summary>
        /// Packed indexes into ValuesArray, bitsPerRecord bits per element, the highest bit first.
        /// </summary>
        byte[] uniqueBitArray;
        byte bitsPerRecord;

        bool dataIsInited;
        protected ListCompressorHeader format;

        int _count = 0;
        public int Count
        {
            get
            {
                InitData();
                return _count;
            }
        }

        protected byte[] compressedData;

        /// <summary>
        /// Reads the header, then the payload into the bytes after it, and writes the header back
        /// into the front, so compressedData holds the whole record as the byte[] constructor
        /// expects.
        /// </summary>
        public ListCompressorReader(Stream inStream)
        {
            format = new ListCompressorHeader();
            if (!format.Read(inStream))
            {
                throw new Exception("ListCompressor data is corrupted.");
            }

            compressedData = new byte[ListCompressorHeader.Size + format.DataLength];
            inStream.ReadBuffer(compressedData, ListCompressorHeader.Size);
            using (MemoryStream ms = new MemoryStream(compressedData))
            {
                format.Write(ms);
            }
        }

        public ListCompressorReader(byte[] compressedData)
        {
            this.compressedData = compressedData;
        }

        /// <summary>
        /// Reads the index-th field of bitsPerRecord bits. For 3 bits and index 3, the bit offset
        /// is 9, so idx is 1 and bitsLeft is 7. Since 3 &lt; 7, the result is (byte1 &gt;&gt; 4)
        /// &amp; 0x07.
        /// </summary>
        int GetUnicumBitArrayIndexByAbsoluteIndex(int index)
        {
            if (bitsPerRecord == 8)
                return uniqueBitArray[index];

            int idx = bitsPerRecord * index / 8;
            byte bitsLeft = (byte) (8 - (bitsPerRecord * index) % 8);
            byte val = uniqueBitArray[idx++];
            byte cnt = bitsPerRecord;
            int res = 0;

            // The field spans bytes. The code takes the low bitsLeft bits of this byte, then whole
            // bytes, then the top cnt bits of the last byte. For 5 bits and index 1, it takes 3
            // low bits of byte 0 and then the top 2 bits of byte 1.
            if (cnt >= bitsLeft)
            {
                res = val & (0xff >> (8 - bitsLeft));
                cnt -= bitsLeft;
                if (cnt == 0)
                    return res;

                val = uniqueBitArray[idx++];

                while (cnt >= 8)
                {
                    res <<= 8;
                    res |= val;
                    cnt -= 8;
                    if (cnt == 0)
                        return res;

                    val = uniqueBitArray[idx++];
                }

                if (cnt > 0)
                {
                    res <<= cnt;
                    res |= (val >> (8 - cnt)) & (0xff >> (8 - cnt));
                }
            }
            else
            {
                res = (val >> (bitsLeft - cnt)) & (0xff >> (8 - cnt));
            }

            return res;
        }

        protected virtual T[] ReadArray(Stream inStream)
        {
            return ListCompressorHelper.ReadArray<T>(inStream);
        }

        /// <summary>
        /// Runs once until FreeUncompressedData resets the flag. If the header fails to read, the
        /// flag stays unset, so Count stays as it was and GetValue returns default. The read order
        /// (count, table, then width and length-prefixed bit array in unique mode) mirrors
        /// SaveBinaryData.
        /// </summary>
        void InitData()
        {
            if (dataIsInited)
                return;

            MemoryStream ms = new MemoryStream(compressedData);

            format = new ListCompressorHeader();
            if (!format.Read(ms))
            {
                ms.Dispose();
                return;
            }

            byte[] uncompressed;
            if (format.AdditionCompressionFormat == CompressionFormat.LZ4)
            {
                // LZ4 data is decompressed straight from compressedData past the header; the GZip
                // branch reads from ms, which the header read has already moved past.
                uncompressed = LZ4Utils.DecompressLZ4(compressedData, ListCompressorHeader.Size);

                ms.Dispose();
                ms = new MemoryStream(uncompressed);
            }
            else if (format.AdditionCompressionFormat == CompressionFormat.GZip)
            {
                using (Stream binaryStream = QualaraUtil.DecompressBinaryStream(ms))
                using (MemoryStream unpackedStream = new MemoryStream())
                {
                    QualaraUtil.CopyStream(unpackedStream, binaryStream, new byte[8192]);
                    uncompressed = unpackedStream.ToArray();
                }

                ms.Dispose();
                ms = new MemoryStream(uncompressed);
            }

            _count = ListCompressorHelper.Read<int>(ms);
            ValuesArray = ReadArray(ms);

            if (format.Mode == ListCompressionMode.UNIQUE_LIST)
            {
                bitsPerRecord = ListCompressorHelper.Read<byte>(ms);
                int bitsLength = ListCompressorHelper.Read<int>(ms);
                uniqueBitArray = new byte[bitsLength];
                ms.Read(uniqueBitArray, 0, uniqueBitArray.Length);
            }

            ms.Dispose();
            dataIsInited = true;
        }

        /// <summary>
        /// Keeps compressedData, so the next access decodes again.
        /// </summary>
        public virtual void FreeUncompressedData()
        {
            if (!dataIsInited)
                return;

            uniqueBitArray = null;
            ValuesArray = null;
            dataIsInited = false;
        }

        /// <summary>
        /// Returns default(T) for empty input or index &gt;= Count; otherwise the mode decides
        /// between the single value, a direct lookup or the bit-array lookup.
        /// </summary>
        public virtual T GetValue(int index)
        {
            if (compressedData == null || compressedData.Length == 0)
                return default(T);

            InitData();

            if (ValuesArray == null || ValuesArray.Length == 0 || index >= Count)
                return default(T);

            if (format.Mode == ListCompressionMode.ALL_VALUES_ARE_THE_SAME)
            {
                return ValuesArray[0];
            }
            if (format.Mode == ListCompressionMode.RAW_LIST)
            {
                return ValuesArray[index];
            }
            
            int unicumBitArrayIndex = GetUnicumBitArrayIndexByAbsoluteIndex(index);
            return ValuesArray[unicumBitArrayIndex];
        }
    }

    public class ListCompressorWriter<T>
    {
        /// <summary>
        /// Every value in arrival order; hashList holds the distinct ones and stops growing once
        /// unique mode is abandoned.
        /// </summary>
        private List<T> dataList;
        private HashSet<T> hashList;
        /// <summary>
        /// For a 1000-byte payload, the compressed form must be at most about 666 bytes to be kept.
        /// </summary>
        const double MIN_ADDITION_COMPRESSION_RATION = 1.5;

        /// <summary>
        /// Once false, this stays false for the writer's lifetime, so the raw list is saved.
        /// </summary>
        public bool UniqueFormatData = true;
        public float OptionUniqueCoef = 3f;
        public int OptionCheckUniqueCoefByCount = 4095;
        public CompressionFormat AdditionCompressionFormat = CompressionFormat.GZip;

        public ListCompressorWriter()
        {
            if (typeof(T) != typeof(byte) && typeof(T) != typeof(char) && typeof(T) != typeof(short) &&
                typeof(T) != typeof(ushort) &&
                typeof(T) != typeof(int) && typeof(T) != typeof(uint) && typeof(T) != typeof(long) &&
                typeof(T) != typeof(float) &&
                typeof(T) != typeof(double) && typeof(T) != typeof(ByteString) && typeof(T) != typeof(PosLenLink) && typeof(T) != typeof(bool))
            {
                throw new ArgumentException("List element type should be byte, short, int, long, float, double, ByteString or bool; but was " +
                    typeof(T).Name);
            }

            Clear();
        }

        public virtual void Clear()
        {
            hashList = new HashSet<T>();
            dataList = new List<T>();
        }

        /// <summary>
        /// For the first OptionCheckUniqueCoefByCount values the set simply grows. After that, each
        /// Add checks values per distinct value before adding the new one. With 4096 values and
        /// 2000 distinct, 2.05 &lt; 3 switches to raw mode.
        /// </summary>
        public virtual void Add(T value)
        {
            dataList.Add(value);

            if (UniqueFormatData)
            {
                if (dataList.Count > OptionCheckUniqueCoefByCount)
                {
                    if (dataList.Count / (float) hashList.Count < OptionUniqueCoef)
                    {
                        UniqueFormatData = false;
                    }
                    else
                    {
                        hashList.Add(value);
                    }
                }
                else
                {
                    hashList.Add(value);
                }
            }
        }

        public byte[] GetBinaryData()
        {
            using (var memoryStream = new MemoryStream())
            {
                SaveBinaryData(memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Counts the bits needed for indexes 0..uniqueCount-1 by halving uniqueCount-1. A count of
        /// 5 gives 4→2→1→0, so 3 bits; 256 gives 8 bits; 1 or fewer gives 0.
        /// </summary>
        protected static byte BitsPerRecord(int uniqueCount)
        {
            if (uniqueCount <= 1)
                return 0;

            byte bits = 0;
            uniqueCount--;

            while (uniqueCount > 0)
            {
                uniqueCount /= 2;
                bits++;
            }

            return bits;
        }

        protected virtual void WriteList(Stream outStream, IList<T> list)
        {
            ListCompressorHelper.WriteList(outStream, list);
        }


        public virtual int Count()
        {
            return dataList.Count;
        }

        protected virtual ListCompressorHeader GetCurrentFormat()
        {
            ListCompressionMode mode = ListCompressionMode.RAW_LIST;

            // Fewer than two distinct values, an empty list included, selects the single-value
            // mode.
            if (UniqueFormatData)
                mode = hashList.Count < 2 ? ListCompressionMode.ALL_VALUES_ARE_THE_SAME : ListCompressionMode.UNIQUE_LIST;

            return new ListCompressorHeader
            {
                Mode = mode,
                DataType = ListCompressorHelper.GetDataType<T>(),
                AdditionCompressionFormat = AdditionCompressionFormat,
            };
        }

        /// <summary>
        /// The ratio check is repeated here for short lists that never reached the Add threshold:
        /// 10 values with 5 distinct gives 2 &lt; 3, so raw. For an empty list 0/0 is NaN, the
        /// comparison is false, and unique-based modes stay.
        /// </summary>
        public void SaveBinaryData(Stream outStream)
        {
            if (UniqueFormatData && dataList.Count / (float) hashList.Count < OptionUniqueCoef)
            {
                UniqueFormatData = false;
            }

            ListCompressorHeader format = GetCurrentFormat();

            using (MemoryStream ms = new MemoryStream())
            {
                ListCompressorHelper.Write(ms, Count());

                byte[] buf;

                if (format.Mode != ListCompressionMode.RAW_LIST)
                {
                    // The table order is fixed once here, so the stored table and the bit indexes
                    // built from it agree.
                    var hashArr = hashList.ToList();

                    WriteList(ms, hashArr);

                    if (format.Mode == ListCompressionMode.UNIQUE_LIST)
                    {
                        byte bitsPerRecord = BitsPerRecord(hashList.Count);

                        ListCompressorHelper.Write(ms, bitsPerRecord);

                        int totalBits = dataList.Count * bitsPerRecord;
                        // Rounds up to whole bytes; 10 values at 3 bits is 30 bits, which is 4
                        // bytes.
                        int bitsBytesLength = totalBits / 8 + (totalBits % 8 == 0 ? 0 : 1);
                        byte[] bitsBytesLengthArray = BitConverter.GetBytes(bitsBytesLength);
                        ms.Write(bitsBytesLengthArray, 0, bitsBytesLengthArray.Length);

                        Dictionary<T, int> dic = new Dictionary<T, int>();

                        for (int i = 0; i < hashArr.Count; i++)
                        {
                            dic[hashArr[i]] = i;
                        }

                        using (QualaraOutBitStream bitStream = new QualaraOutBitStream(ms, false))
                        {
                            foreach (T t in dataList)
                            {
                                int ind = dic[t];
                                bitStream.WriteBits(ind, bitsPerRecord);
                            }
                        }
                    }
                }
                else
                {
                    WriteList(ms, dataList);
                }

                ms.Position = 0;
                buf = ms.ToArray();

                // If compression does not pay off, the header records None, so the reader takes
                // the plain path.
                if (format.AdditionCompressionFormat == CompressionFormat.LZ4)
                {
                    var tryLz4 = LZ4Utils.CompressLZ4(buf);

                    if (tryLz4.Length * MIN_ADDITION_COMPRESSION_RATION > buf.Length)
                        format.AdditionCompressionFormat = CompressionFormat.None;
                    else
                        buf = tryLz4;
                }
                else if (format.AdditionCompressionFormat == CompressionFormat.GZip)
                {
                    var tryGzip = Qualara.Common.QualaraUtil.Compress(buf);

                    if (tryGzip.Length * MIN_ADDITION_COMPRESSION_RATION > buf.Length)
                        format.AdditionCompressionFormat = CompressionFormat.None;
                    else
                        buf = tryGzip;
                }

                // DataLength is the size of the final, possibly compressed, payload; the reader's
                // stream constructor reads exactly this many bytes after the header.
                format.DataLength = buf.Length;
                format.Write(outStream);
                outStream.Write(buf, 0, buf.Length);
            }
        }
    }

    public static class ListCompressor
    {
        /// <summary>
        /// The writer's unique-mode decision is made as values are added, so the whole sequence is
        /// consumed here.
        /// </summary>
        private static ListCompressorWriter<T> ListToWriter<T>([NotNull] IEnumerable<T> list,
            CompressionFormat tryOverCompression = CompressionFormat.GZip)
        {
            ListCompressorWriter<T> writer = new ListCompressorWriter<T>();
            writer.AdditionCompressionFormat = tryOverCompression;

            foreach (T t in list)
            {
                writer.Add(t);
            }

            return writer;
        }

        public static byte[] Compress<T>([NotNull] IEnumerable<T> list,
            CompressionFormat tryOverCompression = CompressionFormat.GZip)
        {
            return ListToWriter(list, tryOverCompression).GetBinaryData();
        }

        public static void Compress<T>([NotNull] Stream outStream, [NotNull] IEnumerable<T> list,
            CompressionFormat tryOverCompression = CompressionFormat.GZip)
        {
            ListToWriter(list, tryOverCompression).SaveBinaryData(outStream);
        }

        /// <summary>
        /// Lazy: the header is read when enumeration starts. The first Count triggers decoding, and
        /// later reads reuse the decoded arrays.
        /// </summary>
        public static IEnumerable<T> Decompress<T>([NotNull] Stream inStream)
        {
            ListCompressorReader<T> reader = new ListCompressorReader<T>(inStream);

            for (int i = 0; i < reader.Count; i++)
            {
                yield return reader.GetValue(i);
            }
        }

        /// <summary>
        /// Expects the full header-plus-payload record as produced by GetBinaryData or
        /// SaveBinaryData.
        /// </summary>
        public static IEnumerable<T> Decompress<T>([NotNull] byte[] binaryData)
        {
            ListCompressorReader<T> reader = new ListCompressorReader<T>(binaryData);

            for (int i = 0; i < reader.Count; i++)
            {
                yield return reader.GetValue(i);
            }
        }
    }
}
