using System;

namespace TorleNex.MatrixChart
{
    /// <summary>
    /// Counts hits per slot in a reusable byte buffer; each count stops at MaxValue.
    /// </summary>
    public class ByteCounter
    {
        public readonly byte MaxValue;

        /// <summary>
        /// The counts; only the first Length entries are in use.
        /// </summary>
        public byte[] Buffer { get; private set; }

        public int Length { get; private set; }

        public ByteCounter(int length, int maxValue)
        {
            MaxValue = (byte) Math.Min(maxValue, byte.MaxValue);
            Buffer = new byte[Math.Max(length, 0)];
            Length = Buffer.Length;
        }

        /// <summary>
        /// Sets all counts to zero and the length to the given one, growing the buffer when needed.
        /// </summary>
        public void ClearAndResize(int length)
        {
            length = Math.Max(length, 0);
            if (Buffer.Length < length)
                Buffer = new byte[length];
            else
                Array.Clear(Buffer, 0, length);
            Length = length;
        }

        /// <summary>
        /// Adds one to the slot; slots outside 0..Length-1 are not counted.
        /// </summary>
        public void Increment(int index)
        {
            if (index < 0 || index >= Length)
                return;
            if (Buffer[index] < MaxValue)
                Buffer[index]++;
        }
    }
}
