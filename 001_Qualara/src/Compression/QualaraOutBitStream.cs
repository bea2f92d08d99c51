/*
 * Packs values most-significant-bit first into a byte stream, in the bit order QualaraInBitStream
 * reads. Bits collect at the low end of a one-byte buffer, and bitsLeft counts the free positions.
 * A byte is written only when a later write finds the buffer full, so a complete byte can wait in
 * the buffer. Each write returns how many bytes reached the stream. Dispose pads the last partial
 * byte with zero bits and writes it out.
 */
using System;
using System.IO;

using Qualara.IO;

namespace Qualara.Compression
{
	public class QualaraOutBitStream: IDisposable
	{
		public const int BYTE_BITS = sizeof(byte) * 8;
		public const int DOUBLE_BITS = sizeof(double) * 8;

		/// <summary>
		/// bitsLeft is 8 when buffer is empty and 0 when it is full. Filled bits are shifted upward
		/// as new ones arrive.
		/// </summary>
		private  int bitsLeft;
        private readonly Stream stream;
		private readonly bool disposeStream;
		private byte buffer;

		public QualaraOutBitStream(int size) : this(new MemoryStream(size))
		{
		}

		public QualaraOutBitStream(Stream stream, bool disposeStream = true)
		{
			this.stream = stream;
			this.disposeStream = disposeStream;
			bitsLeft = 8;
			buffer = 0;
		}

        public int WriteBit(byte b)
        {
            int written = 0;
            // A full buffer is written only when another bit needs room. b must be 0 or 1, because
            // it is ORed in without a mask.
            if (bitsLeft == 0)
            {
                stream.WriteByte(buffer);
                written++;
                buffer = b;
                bitsLeft = 7;
            }
            else
            {
                buffer <<= 1;
                buffer |= b;
                bitsLeft--;
            }
            return written;
        }
        
        public int WriteBits(int bits, int count)
        {
            return WriteBits((ulong) bits, count);
        }

        public int WriteBits(Byte bits, int count)
        {
            return WriteBits((ulong) bits, count);
        }
        
        public int WriteBits(long bits, int count)
        {
            return WriteBits((ulong) bits, count);
        }

        public int WriteBytes(byte[] bytes)
        {
			int written = 0;
			foreach (byte b in bytes)
			{
				written += WriteBits(b, BYTE_BITS);
			}
            return written;
        }

        public int WriteBits(ulong bits, int count)
		{
			int written = 0;
            // When the bits fit, only the low count bits of the value are shifted in; higher bits
            // of the value are ignored.
            if (count <= bitsLeft)
            {
                buffer <<= count;
                buffer |= (byte)((long) bits & (0xFF >> 8 - count));
                bitsLeft -= count;
                return written;
            }

			// Otherwise the top bitsLeft of the count bits complete the buffer first.
			if (bitsLeft > 0)
			{
				buffer <<= bitsLeft;
				buffer |= (byte) ((long) (bits >> (count - bitsLeft)) & (0xFF >> 8 - bitsLeft));
				count -= bitsLeft;
				bitsLeft = 0;
			}

			// Example: an empty buffer with value 0xABC and count 12. The buffer takes 0xAB and
			// count drops to 4. 0xAB is written, 0xC starts the next byte with 4 positions free,
			// and the call returns 1.
			while (count >= 8)
			{
				stream.WriteByte(buffer);
				written++;
				buffer = (byte) (bits >> (count - 8) & 0xFF);
				count -= 8;
			}

			if (count > 0)
			{
				stream.WriteByte(buffer);
				written++;
				// The low bits that are left over start a new partial byte, written by a later
				// call or by Dispose.
				buffer = (byte) ((long) bits & (0xFF >> 8 - count));
				bitsLeft = 8 - count;
			}

			return written;
		}

		public int WriteDouble(double value)
		{
			return WriteBytes(BitConverter.GetBytes(value));
		}

		/// <summary>
		/// This is also true when a full byte is waiting at bitsLeft 0.
		/// </summary>
		public bool IsNotFlushedBits()
		{
			return bitsLeft < 8;
		}

        public void Dispose()
        {
			if (bitsLeft < 8)
			{
				// Shifting left by bitsLeft moves the pending bits to the high end and pads with
				// zeros, which is the order the reader expects.
				stream.WriteByte((byte)(buffer << bitsLeft));
				bitsLeft = 0;
			}

            if (disposeStream)
            {
				stream.Flush();
                stream.Close();
                stream.Dispose();
            }
        }
	}
}
