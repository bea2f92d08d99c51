/*
 * Reads values most-significant-bit first from a byte stream, at the level of single bits. A
 * one-byte buffer holds the unread bits of the current byte. ReadBit takes one bit at a time from
 * it. readNBits first drains the buffer, then pulls whole bytes, and keeps the unused part of the
 * last byte for later calls. Signed reads take a leading sign bit and sign-extend. Disposing
 * closes the underlying stream unless disposeStream is false.
 */
using System;
using System.IO;

using Qualara.IO;

namespace Qualara.Compression
{
	public class QualaraInBitStream: IDisposable
    {
        /// <summary>
        /// bitsLeft counts the unread bits in buffer. They sit at its high end, so the next bit is
        /// always bit 7.
        /// </summary>
        private  int bitsLeft;
        private readonly Stream stream;
		private readonly bool disposeStream;
		private byte buffer;

        public QualaraInBitStream(byte[] buf): this(new MemoryStream(buf))
        {
        }

        public QualaraInBitStream(Stream stream, bool disposeStream = true)
        {
            this.stream = stream;
			this.disposeStream = disposeStream;
			buffer = 0;
            bitsLeft = 0;
        }
		
		public int ReadBit()
        {
			// The buffer is refilled only when it is empty. Here end of stream returns -1, whereas
			// the multi-bit reads throw EndOfStreamException.
			if (bitsLeft <= 0)
			{
				int next = stream.ReadByte();
				if (next == -1) return -1;
				buffer = (byte) next;
				bitsLeft = 8;
			}
			var result = (byte) (buffer >> 7);
			bitsLeft--;
			buffer <<= 1;
			return result;
		}

        public UInt32 ReadBits(int nBits)
        {
            return (UInt32) readNBits(nBits);
        }
		
		public byte[] ReadBytes(int numBytes)
        {
			var result = new byte[numBytes];
            // With no bits pending, the stream is byte-aligned and bytes can be read directly.
            // Otherwise each output byte spans two source bytes and is assembled through
            // readNBits.
            if (bitsLeft == 0)
            {
				stream.ReadBuffer(result);
                return result;
            }

            for (int i = 0; i < numBytes; i++)
            {
                result[i] = (byte) readNBits(8);
            }
            return result;
        }

        public int ReadBitsSigned(int nBits)
        {
            return (int) ReadBitsSignedLong(nBits);
        }
		public UInt64 ReadBitsLong(int nBits )
        {
			return readNBits(nBits);
		}
        public long ReadBitsSignedLong(int nBits)
        {
            long r = 0;

            // One bit is the sign, so at least one value bit must follow it.
            if (nBits < 2)
                throw new ArgumentException();

            int bit = ReadBit();
            if (bit < 0)
                throw new EndOfStreamException();

            r = (long) readNBits(nBits - 1);
            
            if (r < 0)
                throw new EndOfStreamException();

            if (bit == 1)
            {
                // The sign bit is copied into every position from nBits-1 upward. Example: nBits 4
                // with bits 1 then 110 gives 6 | (-1 << 3) = -2.
                r = (-1L) << (nBits - 1) | r;
            }
            return r;
        }
        
        private ulong readNBits(int n)
        {
           ulong result = 0;

            if (bitsLeft > 0)
            {
                // A read larger than what is buffered first takes all the buffered bits as the
                // high part of the result.
                if (n > bitsLeft)
                {
                    result |= (uint)(buffer >> 8 - bitsLeft);
                    n -= bitsLeft;
                    bitsLeft = 0;
                    if (n == 0)
                        return result;
                }
            }

            if (bitsLeft <= 0)
            {
                int res = stream.ReadByte();

                if (res < 0)
                    throw new EndOfStreamException();

                // Example: 3 buffered bits 101, n 12. The buffered bits give 5 and leave n 9. Byte
                // 0xAB is appended whole, leaving n 1. The next byte becomes the buffer, and its
                // top bit completes the 12-bit result.
                while (n >= 8)
                {
                    result <<= 8;
                    result |= (uint)res;
                    n -= 8;
                    if (n == 0)
                        return result;

                    res = stream.ReadByte();
                    if (res < 0)
                        throw new EndOfStreamException();
                }
                
                // Only part of the last byte is needed, so the whole byte becomes the buffer and
                // the remaining n bits come from its top.
                buffer = (byte)res;
                bitsLeft = 8;
            }

            if (n > 0)
            {
                result <<= n;
                // Shifting right by 8-n and masking takes the top n bits. The buffer is then
                // shifted left so the next unread bit returns to bit 7.
                result |= (uint)(buffer >> 8 - n & (0xFF >> 8 - n));

                bitsLeft -= n;
                if (bitsLeft > 0)
                {
                    buffer <<= n;
                }
            }

            return result;
        }

		public double ReadDouble()
		{
			var d = new byte[sizeof(double)];
			// Bytes are read in the order WriteDouble wrote them from BitConverter.GetBytes, so
			// the writer and the reader need the same byte order.
			for (int i = 0; i < d.Length; i++)
			{
				d[i] = (byte) ReadBits(8);
			}
			return BitConverter.ToDouble(d, 0);
		}

        public void Dispose()
        {
			// Close is called before Dispose, and only when this object owns the stream.
			if (disposeStream)
            {
                stream.Close();
                stream.Dispose();
            }
        }

    }
}
