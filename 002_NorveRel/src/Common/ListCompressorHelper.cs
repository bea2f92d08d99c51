/*
 * Reads and writes single values and whole lists of primitive types, ByteString and PosLenLink,
 * picking the encoding from the generic type argument at run time. Integer-like lists are widened
 * and handed to ListInt64Compressor, and floating-point lists go to ListFloatCompressor. Byte
 * strings are written as an int length followed by raw bytes. Every list starts with an int
 * element count, and each Read or ReadList call must use the same T as the matching write. Writers
 * return the byte counts they report, and two rounding helpers for doubles sit alongside.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Qualara.Common.ByteString;
using Qualara.IO;

namespace NorveRel.Common
{
    public static class ListCompressorHelper
    {
        public const string ERROR_MESSAGE_TYPE_IS_NOT_VALID =
            "List element type should be byte, short, int, long, float, double, ByteString or bool; but was ";

        /// <summary>
        /// Returns the number of bytes written. Byte-string types take the length-prefixed path
        /// first. Every other listed type uses a BinaryWriter opened with leaveOpen, so disposing
        /// it does not close outStream. Any type not listed throws ArgumentException.
        /// </summary>
        public static int Write<T>(Stream outStream, T value)
        {
            Type type = typeof(T);

            if (type == typeof(PosLenLink) || type == typeof(ByteString))
            {
                if (type == typeof(PosLenLink))
                {
                    // A PosLenLink is a window onto a buffer. Its Length is written as an int (4
                    // bytes), followed by only the Length bytes starting at Pos, so a window of
                    // length 5 costs 9 bytes.
                    PosLenLink pl = (value as PosLenLink?).Value;

                    int posLenLength = Write(outStream, pl.PosLen.Length);
                    // An empty window writes just the 4-byte length and never touches the buffer.
                    if (pl.PosLen.Length > 0)
                    {
                        byte[] data = pl.Data.GetBuffer();
                        outStream.Write(data, pl.PosLen.Pos, pl.PosLen.Length);
                    }
                    return posLenLength + pl.PosLen.Length;
                }

                if (type == typeof(ByteString))
                {
                    ByteString byteString = value as ByteString;
                    // A whole ByteString is written as a window covering all of it, so both types
                    // share one stream form that Read<ByteString> and Read<PosLenLink> can each
                    // parse.
                    return Write(outStream, new PosLenLink {Data = byteString, PosLen = new PosLen {Pos = 0, Length = byteString.Length}});
                }

                throw new ArgumentException(ERROR_MESSAGE_TYPE_IS_NOT_VALID + typeof(T).Name);
            }
            using (var binaryWriter = new BinaryWriter(outStream, Encoding.UTF8, leaveOpen: true))
            {
                if (type == typeof(byte))
                {
                    binaryWriter.Write((value as byte?).Value);
                    return sizeof(byte);
                }

                if (type == typeof(char))
                {
                    binaryWriter.Write((value as char?).Value);
                    return sizeof(char);
                }

                if (type == typeof(short))
                {
                    binaryWriter.Write((value as short?).Value);
                    return sizeof (short);
                }

                if (type == typeof(ushort))
                {
                    binaryWriter.Write((value as ushort?).Value);
                    return sizeof (ushort);
                }

                if (type == typeof(int))
                {
                    binaryWriter.Write((value as int?).Value);
                    return sizeof (int);
                }

                if (type == typeof(uint))
                {
                    binaryWriter.Write((value as uint?).Value);
                    return sizeof (uint);
                }

                if (type == typeof(long))
                {
                    binaryWriter.Write((value as long?).Value);
                    return sizeof (long);
                }

                if (type == typeof(float))
                {
                    binaryWriter.Write((value as float?).Value);
                    return sizeof (float);
                }

                if (type == typeof(double))
                {
                    binaryWriter.Write((value as double?).Value);
                    return sizeof (double);
                }

                if (type == typeof(bool))
                {
                    // A bool takes one byte, 1 or 0; Read<bool> maps any nonzero byte to true.
                    binaryWriter.Write((value as bool?).Value ? (byte) 1 : (byte) 0);
                    return sizeof(byte);
                }
            }

            throw new ArgumentException(ERROR_MESSAGE_TYPE_IS_NOT_VALID + typeof(T).Name);
        }

        /// <summary>
        /// Mirrors Write for each type, and Convert.ChangeType only hands the already-typed value
        /// back as T. Float and the byte-string types are read after the BinaryReader is disposed,
        /// directly from inStream.
        /// </summary>
        public static T Read<T>(Stream inStream)
        {
            Type type = typeof(T);
            using (var binaryReader = new BinaryReader(inStream, Encoding.UTF8, leaveOpen: true))
            {
                if (type == typeof(byte))
                {
                    return (T) Convert.ChangeType(binaryReader.ReadByte(), typeof(T));
                }

                if (type == typeof(char))
                {
                    return (T) Convert.ChangeType(binaryReader.ReadChar(), typeof(T));
                }

                if (type == typeof(short))
                {
                    return (T) Convert.ChangeType(binaryReader.ReadInt16(), typeof(T));
                }

                if (type == typeof(ushort))
                {
                    return (T) Convert.ChangeType(binaryReader.ReadUInt16(), typeof(T));
                }

                if (type == typeof(int))
                {
                    return (T) Convert.ChangeType(binaryReader.ReadInt32(), typeof(T));
                }

                if (type == typeof(uint))
                {
                    return (T) Convert.ChangeType(binaryReader.ReadUInt32(), typeof(T));
                }

                if (type == typeof(long))
                {
                    return (T) Convert.ChangeType(binaryReader.ReadInt64(), typeof(T));
                }

                if (type == typeof(double))
                {
                    return (T) Convert.ChangeType(binaryReader.ReadDouble(), typeof(T));
                }

                if(type == typeof(bool))
                {
                    return (T) Convert.ChangeType(binaryReader.ReadByte() != 0, typeof(T));
                }
            }

            if (type == typeof(float))
            {
                // A float is taken as four raw bytes and rebuilt with BitConverter.ToSingle rather
                // than through the BinaryReader.
                var bytes = new byte[4];
                inStream.ReadBuffer(bytes);
                return (T)Convert.ChangeType(BitConverter.ToSingle(bytes, 0), typeof(T));
            }

            if (type == typeof(ByteString))
            {
                // Both byte-string types read an int length and then that many bytes, the form
                // Write produces. A PosLenLink comes back owning a fresh buffer, with Pos 0 and
                // the full length.
                int dataLength = Read<int>(inStream);
                var bytes = new byte[dataLength];
                inStream.ReadBuffer(bytes);
                return (T) Convert.ChangeType(new ByteString(bytes), typeof(T));
            }

            if (type == typeof(PosLenLink))
            {
                int dataLength = Read<int>(inStream);
                var bytes = new byte[dataLength];
                inStream.ReadBuffer(bytes);
                return (T) Convert.ChangeType(new PosLenLink
                {
                    Data = new ByteString(bytes),
                    PosLen = new PosLen
                    {
                        Pos = 0,
                        Length = dataLength
                    }
                }, typeof(T));
            }

            throw new ArgumentException(ERROR_MESSAGE_TYPE_IS_NOT_VALID + typeof(T).Name);
        }

        /// <summary>
        /// Writes the element count as an int, then the elements in a type-specific compressed
        /// form. It returns the sum of the byte counts reported by each writer, and an empty list
        /// writes only the 4-byte count.
        /// </summary>
        public static int WriteList<T>(Stream outStream, IList<T> list)
        {
            var count = Write(outStream, list.Count);

            if (list.Count == 0)
            {
                return count;
            }

            Type type = typeof(T);

            if (type == typeof(int))
            {
                IList<int> l = (IList<int>)list;
                count += ListInt64Compressor.Compress(outStream, l);
            }
            else if (type == typeof(byte))
            {
                // Byte, short, char, ushort and bool values all fit in an int, so they are widened
                // (bool to 1 or 0) and stored through the int path of ListInt64Compressor.
                var intEnumerable = ((IList<byte>) list).Select(i => (int) i);
                count += ListInt64Compressor.Compress(outStream, intEnumerable);
            }
            else if (type == typeof(short))
            {
                var intEnumerable = ((IList<short>)list).Select(i => (int)i);
                count += ListInt64Compressor.Compress(outStream, intEnumerable);
            }
            else if (type == typeof(bool))
            {
                var intEnumerable = ((IList<bool>)list).Select(i => i ? 1 : 0);
                count += ListInt64Compressor.Compress(outStream, intEnumerable);
            }
            else if (type == typeof(char))
            {
                var intEnumerable = ((IList<char>)list).Select(i => (int)i);
                count += ListInt64Compressor.Compress(outStream, intEnumerable);
            }
            else if (type == typeof(ushort))
            {
                var intEnumerable = ((IList<ushort>)list).Select(i => (int)i);
                count += ListInt64Compressor.Compress(outStream, intEnumerable);
            }
            else if (type == typeof(uint))
            {
                // A uint is widened to long instead, since values above int.MaxValue would not fit
                // in an int.
                var longEnumerable = ((IList<uint>)list).Select(i => (long)i);
                count += ListInt64Compressor.Compress(outStream, longEnumerable);
            }
            else if (type == typeof(long))
            {
                IList<long> l = (IList<long>)list;
                count += ListInt64Compressor.Compress(outStream, l);
            }
            else if(type == typeof(float)
                    || type == typeof(double))
            {
                count += ListFloatCompressor.Compress(outStream, list, 4, true);
            }
            else if(type == typeof(ByteString))
            {
                // Each ByteString is written on its own with its own length prefix, and ReadList
                // reads them back one by one using the count.
                foreach(T i in list)
                {
                    count += Write(outStream, i);
                }
            }
            else if(type == typeof(PosLenLink))
            {
                IList<PosLenLink> l = (IList<PosLenLink>) list;
                count += WriteArrayPosLenLink(outStream, l);
            }
            else
            {
                throw new ArgumentException(ERROR_MESSAGE_TYPE_IS_NOT_VALID + typeof(T).Name);
            }

            return count;
        }

        /// <summary>
        /// Must be called with the same T that was used in WriteList, and a zero count returns a
        /// new empty list without reading further. For the narrower types the stored ints are
        /// decompressed and cast back element by element. The cast to List&lt;int&gt; requires that
        /// the decompressor's result is actually a List&lt;int&gt;.
        /// </summary>
        public static IList<T> ReadList<T>(Stream inStream)
        {
            var count = Read<int>(inStream);

            if(count == 0)
            {
                return new List<T>();
            }

            Type type = typeof(T);

            if (type == typeof(int) || type == typeof(long))
            {
                return ListInt64Compressor.Decompress<T>(inStream, count);
            }

            if (type == typeof(float) || type == typeof(double))
            {
                return ListFloatCompressor.Decompress<T>(inStream, count);
            }

            if (type == typeof(byte))
            {
                return (IList<T>)((List<int>)ListInt64Compressor.Decompress<int>(inStream, count)).ConvertAll(
                    i => (byte)i
                );
            }

            if (type == typeof(bool))
            {
                return (IList<T>)((List<int>)ListInt64Compressor.Decompress<int>(inStream, count)).ConvertAll(
                    i => (i != 0)
                );
            }
            
            if (type == typeof(char))
            {
                return (IList<T>)((List<int>)ListInt64Compressor.Decompress<int>(inStream, count)).ConvertAll(
                    i => (char)i
                );
            }
            if (type == typeof(short))
            {
                return (IList<T>)((List<int>)ListInt64Compressor.Decompress<int>(inStream, count)).ConvertAll(
                    i => (short)i
                );
            }
            if (type == typeof(ushort))
            {
                return (IList<T>)((List<int>)ListInt64Compressor.Decompress<int>(inStream, count)).ConvertAll(
                    i => (ushort)i
                );
            }
            if (type == typeof(uint))
            {
                return (IList<T>)((List<int>)ListInt64Compressor.Decompress<int>(inStream, count)).ConvertAll(
                    i => (uint)i
                );
            }
            if(type == typeof(PosLenLink))
            {
                // The count already read is not passed on, because ReadArrayPosLenLink takes its
                // element count from the length list that follows.
                return Array.ConvertAll(ReadArrayPosLenLink(inStream), i => (T) Convert.ChangeType(i, typeof(T)));
            }
            if(type == typeof(ByteString))
            {
                ByteString[] list = new ByteString[count];
                for (int i = 0; i < count; i++)
                {
                    list[i] = Read<ByteString>(inStream);
                }

                return Array.ConvertAll(list, i => (T)Convert.ChangeType(i, typeof(T)));
            }

            throw new ArgumentException(ERROR_MESSAGE_TYPE_IS_NOT_VALID + typeof(T).Name);
        }

        public static T[] ReadArray<T>(Stream inStream)
        {
            return ReadList<T>(inStream).ToArray();
        }

        /// <summary>
        /// Reads the layout written by WriteArrayPosLenLink: a leading int that is read but not
        /// used, the list of window lengths, then all bytes joined in one length-prefixed
        /// ByteString. Every returned link shares that one buffer, and each Pos is a running sum of
        /// the lengths. For example, lengths [3, 0, 2] give Pos 0, 3 and 3 over a 5-byte buffer.
        /// </summary>
        public static PosLenLink[] ReadArrayPosLenLink(Stream inStream)
        {
            var totalLength = Read<int>(inStream);

            IList<int> lengths = ReadList<int>(inStream);
            var count = lengths.Count;

            ByteString data = Read<ByteString>(inStream);

            PosLenLink[] result = new PosLenLink[count];
            var pos = 0;
            for(int i = 0; i < count; i++)
            {
                var link = new PosLenLink
                {
                    Data = data,
                    PosLen = new PosLen
                    {
                        Pos = pos,
                        Length = lengths[i]
                    }
                };
                pos += lengths[i];
                result[i] = link;
            }

            return result;
        }

        /// <summary>
        /// Copies each link's window, in list order, into one builder, so the output holds one
        /// shared block instead of one buffer per link. The leading int is always 0. The result is
        /// 4, plus the bytes of the length list, plus 4, plus the total window length.
        /// </summary>
        public static int WriteArrayPosLenLink(Stream outStream, IList<PosLenLink> list)
        {
            int totalLength = Write(outStream, 0);
            
            var count = list.Count;
            ByteStringBuilder builder = new ByteStringBuilder(65536);
            List<int> lengths = new List<int>(count);
            for(var i = 0; i < count; i++)
            {
                lengths.Add(list[i].PosLen.Length);
                builder.Append(list[i].Data, list[i].PosLen);
            }

            totalLength += WriteList(outStream, lengths);
            totalLength += Write<ByteString>(outStream, builder);

            return totalLength;
        }

        /// <summary>
        /// Maps T to a header data-type tag. PosLenLink and ByteString share TYPE_BYTESTRING, and
        /// any other type gives TYPE_UNKNOWN rather than an exception.
        /// </summary>
        public static ListCompressorDataType GetDataType<T>()
        {
            Type type = typeof(T);
            ListCompressorDataType dataType = ListCompressorDataType.TYPE_UNKNOWN;

            if (type == typeof(byte))
            {
                dataType = ListCompressorDataType.TYPE_BYTE;
            }
            else if (type == typeof(char))
            {
                dataType = ListCompressorDataType.TYPE_CHAR;
            }
            else if (type == typeof(short))
            {
                dataType = ListCompressorDataType.TYPE_SHORT;
            }
            else if (type == typeof(ushort))
            {
                dataType = ListCompressorDataType.TYPE_USHORT;
            }
            else if (typeof(T) == typeof(int))
            {
                dataType = ListCompressorDataType.TYPE_INT;
            }
            else if (type == typeof(uint))
            {
                dataType = ListCompressorDataType.TYPE_UINT;
            }
            else if (type == typeof(long))
            {
                dataType = ListCompressorDataType.TYPE_LONG;
            }
            else if (type == typeof(float))
            {
                dataType = ListCompressorDataType.TYPE_FLOAT;
            }
            else if (type == typeof(double))
            {
                dataType = ListCompressorDataType.TYPE_DOUBLE;
            }
            else if (type == typeof(PosLenLink) || type == typeof(ByteString))
            {
                dataType = ListCompressorDataType.TYPE_BYTESTRING;
            }
            else if(type == typeof(bool))
            {
                dataType = ListCompressorDataType.TYPE_BOOL;
            }

            return dataType;
        }

        /// <summary>
        /// Snaps a double to a nearby short decimal fraction when it lies within penalty of one,
        /// which removes tiny binary rounding residue.
        /// </summary>
        public static double CorrectDoublePenalty(double number, decimal penalty = 0.0005m)
        {
            if (number == 0)
            {
                return number;
            }
            // z counts the digits before the decimal point, or as a negative number the zeros
            // after it. d = 10^z scales the absolute value into c in [0.1, 1), so i is normally 0
            // and the mantissa holds all significant digits.
            var z = Math.Floor(Math.Log10(Math.Abs(number))) + 1;
            // Values needing more than 27 powers of ten are returned unchanged, which keeps d and
            // the conversion to decimal within decimal's roughly 28-digit range. Zero returns
            // earlier because its logarithm is negative infinity.
            if (Math.Abs(z) > 27)
            {
                return number;
            }
            decimal d = decimal.One;

            for (int j = 0; j < Math.Abs(z); j++)
            {
                if (z < 0)
                {
                    d /= 10m;
                }
                else
                {
                    d *= 10m;
                }
            }

            decimal c = Math.Abs((decimal)number / d), i;
            i = Math.Truncate(c);
            decimal mantissa = c - i;
            int precision = 10;
            bool success = false;

            // Tries 1 to 8 decimal places of the mantissa and stops at the first place where
            // mantissa times 10^k is within penalty of an integer, rounding down or up. For
            // example, 12.3449999 gives z = 2, d = 100 and mantissa 0.123449999; at 10^5 that is
            // 12344.9999, within 0.0005 of 12345, so the result is 0.12345 × 100 = 12.345.
            for (int j = 0; j < 8; j++)
            {
                decimal trunc = Math.Truncate(mantissa * precision);

                if (Math.Abs(trunc - (mantissa * precision)) < penalty)
                {
                    mantissa = trunc / precision;
                    success = true;
                    break;
                }

                if (Math.Abs(trunc + 1 - (mantissa * precision)) < penalty)
                {
                    mantissa = (trunc + 1m) / (precision);
                    success = true;
                    break;
                }

                precision *= 10;
            }

            // If no place count matches, the input is returned as it was; otherwise the original
            // sign is put back on the rebuilt magnitude.
            if (success)
            {
                number = (double)((i + mantissa) * d * (number < 0 ? -1m : 1m));
            }

            return number;
        }

        /// <summary>
        /// Truncates a double toward zero to mantissaLength significant digits, using the same
        /// scaling by powers of ten as CorrectDoublePenalty.
        /// </summary>
        public static double CutDoubleMantissa(double number, int mantissaLength)
        {
            if (number == 0)
            {
                return number;
            }
            var z = Math.Floor(Math.Log10(Math.Abs(number))) + 1;
            if (Math.Abs(z) > 27)
            {
                return number;
            }
            decimal d = decimal.One;
            
            for (int j = 0; j < Math.Abs(z); j++)
            {
                if (z < 0)
                {
                    d /= 10m;
                }
                else
                {
                    d *= 10m;
                }
            }

            decimal c = Math.Abs((decimal) number / d), i;
            i = Math.Truncate(c);
            decimal mantissa = c - i;

            // c is normally below 1, so this applies only when scaling leaves an integer part,
            // which then uses up one of the digits.
            if (i > decimal.Zero)
            {
                mantissaLength--;
            }

            // A mantissaLength of 0 or 1 keeps one digit. For example, 12.3456 with length 3 gives
            // d = 100, mantissa 0.123456 and precision 1000, floors to 0.123 and returns 12.3;
            // -12.3456 gives -12.3.
            int precision = 10;
            if (mantissaLength > 1)
            {
                precision = (int) Math.Pow(10, mantissaLength);
            }

            mantissa = Math.Floor(mantissa * precision) / precision;
            number = (double)((i + mantissa) * d * (number < 0 ? -1m : 1m));

            return number;
        }
    }
}
