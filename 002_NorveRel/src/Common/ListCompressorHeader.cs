/*
 * Describes a 12-byte block that goes before list data. It holds a 4-byte marker, a reserved zero
 * byte, one byte each for the mode, the extra compression format and the element type, and a
 * 4-byte data length. Write and Read must keep the same field order, which differs from the order
 * the properties are declared in.
 */
using System;
using System.IO;
using System.Text;
using Qualara.IO.Block;

namespace NorveRel.Common
{
    public class ListCompressorHeader
    {
        public ListCompressionMode Mode { get; set; }

        public ListCompressorDataType DataType { get; set; }

        public CompressionFormat AdditionCompressionFormat { get; set; }

        public int DataLength { get; set; }

        /// <summary>
        /// Fixed marker built from four constant bytes; Read rejects any block whose first four
        /// bytes do not match it.
        /// </summary>
        private readonly uint HEADER = BitConverter.ToUInt32(new byte[] {0x4C, 0x43, 0x30, 0x31}, 0);

        public ListCompressorHeader()
        {
        }

        public int Write(Stream outStream)
        {
            using(var writer = new BinaryWriter(outStream, Encoding.ASCII, leaveOpen: true))
            {
                writer.Write(HEADER);
                writer.Write((byte) 0);
                writer.Write((byte)Mode);
                writer.Write((byte)AdditionCompressionFormat);
                writer.Write((byte)DataType);
                writer.Write(DataLength);
            }

            //4+1+1+1+1+4
            return 12;
        }

        /// <summary>
        /// On a marker mismatch the four marker bytes have already been consumed, so the stream is
        /// left four bytes past where it started.
        /// </summary>
        public bool Read(Stream outStream)
        {
            using(var reader = new BinaryReader(outStream, Encoding.ASCII, leaveOpen: true))
            {
                var header = reader.ReadUInt32();
                if(header != HEADER)
                {
                    return false;
                }

                reader.ReadByte();
                Mode = (ListCompressionMode)reader.ReadByte();
                AdditionCompressionFormat = (CompressionFormat)reader.ReadByte();
                DataType = (ListCompressorDataType)reader.ReadByte();
                DataLength = reader.ReadInt32();
            }

            return true;
        }

        /// <summary>
        /// Computed on first use by writing a default header into a scratch stream and cached; a
        /// _size of -1 means it has not been computed yet.
        /// </summary>
        public static int Size
        {
            get
            {
                if(_size < 0)
                {
                    using(var memoryStream = new MemoryStream())
                    {
                        _size = new ListCompressorHeader().Write(memoryStream);
                    }
                }

                return _size;
            }
        }

        private static int _size = -1;
    }
}
