/*
 * Reads multi-byte numbers stored most significant byte first: it reads their bytes, reverses them
 * and decodes them with BitConverter. Single bytes need no reversal and keep BinaryReader's own
 * reads. An extension method reads zero-terminated ASCII text.
 */
using System;
using System.IO;
using System.Text;

namespace Qualara.Common.ByteRange
{
    /// <summary>
    /// Reads numbers stored most significant byte first.
    /// </summary>
    public class BigEndianBinaryReader : BinaryReader
    {
        public BigEndianBinaryReader(Stream input) : base(input)
        {
        }

        /// <summary>
        /// Reversing gives the least-significant-first order that BitConverter reads on a
        /// little-endian machine.
        /// </summary>
        private byte[] ReadReversed(int count)
        {
            var bytes = ReadBytes(count);
            // ReadBytes returns fewer bytes at the end of the stream; throwing here keeps a short
            // read from being decoded as a number.
            if (bytes.Length < count)
                throw new EndOfStreamException();
            Array.Reverse(bytes);
            return bytes;
        }

        public override short ReadInt16() => BitConverter.ToInt16(ReadReversed(2), 0);
        public override ushort ReadUInt16() => BitConverter.ToUInt16(ReadReversed(2), 0);
        public override int ReadInt32() => BitConverter.ToInt32(ReadReversed(4), 0);
        public override uint ReadUInt32() => BitConverter.ToUInt32(ReadReversed(4), 0);
        public override long ReadInt64() => BitConverter.ToInt64(ReadReversed(8), 0);
        public override ulong ReadUInt64() => BitConverter.ToUInt64(ReadReversed(8), 0);
        public override float ReadSingle() => BitConverter.ToSingle(ReadReversed(4), 0);
        public override double ReadDouble() => BitConverter.ToDouble(ReadReversed(8), 0);
    }

    public static class BinaryReaderExtensions
    {
        /// <summary>
        /// Reads bytes up to and without a zero byte, as ASCII text.
        /// </summary>
        public static string ReadNullTerminatedString(this BinaryReader reader)
        {
            var bytes = new MemoryStream();
            byte b;
            // The zero byte is consumed but not kept. If the stream ends first, ReadByte throws
            // EndOfStreamException.
            while ((b = reader.ReadByte()) != 0)
                bytes.WriteByte(b);
            // ASCII decoding turns any byte above 127 into '?'.
            return Encoding.ASCII.GetString(bytes.ToArray());
        }
    }
}
