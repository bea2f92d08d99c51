using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Qualara.IO.Compression
{
    /// <summary>
    /// Writes DNA text to a stream in the chunked format of DnaEncodingStream, encoded with
    /// DnaCodecV1, the DNA codec that the program has. The encoded data is written on Commit or
    /// Dispose; the output stream is closed afterwards unless leaveOpen.
    /// </summary>
    public sealed class DnaEncoder : IDisposable
    {
        private readonly Stream output;
        private readonly bool leaveOpen;
        private DnaEncodingStream encoding;

        public DnaEncoder(Stream output, bool leaveOpen = false, bool useV1 = true)
        {
            this.output = output ?? throw new ArgumentNullException(nameof(output));
            this.leaveOpen = leaveOpen;
            encoding = new DnaEncodingStream(output);
        }

        public void Write(string sequence)
        {
            Encoding().Write(sequence);
        }

        public void WriteAscii(byte[] sequence)
        {
            Encoding().Write(sequence, 0, sequence.Length);
        }

        private DnaEncodingStream Encoding()
        {
            return encoding ?? throw new ObjectDisposedException(nameof(DnaEncoder));
        }

        /// <summary>
        /// Writes the encoded data to the output stream.
        /// </summary>
        public void Commit()
        {
            encoding?.Dispose();
            encoding = null;
            output.Flush();
        }

        public void Dispose()
        {
            if (encoding != null)
            {
                Commit();
            }

            if (!leaveOpen)
            {
                output.Dispose();
            }
        }
    }

    /// <summary>
    /// Reads DNA text written by DnaEncoder (or DnaEncodingStream) from a seekable stream, any
    /// part of it without decoding the rest. The chunk index may be given from a file of its own.
    /// </summary>
    public sealed class DnaDecoder
    {
        private readonly Stream input;
        private readonly ushort chunkLength;
        private readonly long[] chunkOffsets;
        private readonly ushort[] chunkSizes;

        public DnaDecoder(Stream input, byte[] indices = null)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
            if (!DnaEncodingStream.ReadHeader(input, out _, out var sequenceLength, out chunkLength, out var chunksNum))
            {
                throw new InvalidDataException("Not an encoded DNA stream");
            }

            Length = sequenceLength;
            if (indices == null)
            {
                chunkSizes = DnaEncodingStream.ReadIndex(input, chunksNum);
            }
            else
            {
                chunkSizes = new ushort[Math.Min(chunksNum, indices.Length / 2)];
                for (var i = 0; i < chunkSizes.Length; i++)
                {
                    chunkSizes[i] = BitConverter.ToUInt16(indices, i * 2);
                }

                input.Seek((long) chunksNum * sizeof(ushort), SeekOrigin.Current);
            }

            chunkOffsets = new long[chunkSizes.Length];
            var offset = input.Position;
            for (var i = 0; i < chunkSizes.Length; i++)
            {
                chunkOffsets[i] = offset;
                offset += chunkSizes[i];
            }
        }

        /// <summary>
        /// The number of bases in the stream.
        /// </summary>
        public long Length { get; }

        /// <summary>
        /// The bases from offset, at most length of them, as ASCII bytes.
        /// </summary>
        public byte[] ReadAscii(long offset, int length)
        {
            if (offset < 0 || length < 0 || offset > Length)
            {
                throw new ArgumentOutOfRangeException(nameof(offset));
            }

            length = (int) Math.Min(length, Length - offset);
            var result = new byte[length];
            var chunk = new byte[chunkLength];
            var done = 0;
            while (done < length)
            {
                var position = offset + done;
                var chunkIndex = (int) (position / chunkLength);
                var encoded = new byte[chunkSizes[chunkIndex]];
                input.Seek(chunkOffsets[chunkIndex], SeekOrigin.Begin);
                input.ReadBuffer(encoded);
                var decoded = DnaCodecV1.Decode(encoded, 0, encoded.Length, chunk, 0);
                var inChunk = (int) (position - (long) chunkIndex * chunkLength);
                var n = Math.Min(length - done, decoded - inChunk);
                if (n <= 0)
                {
                    throw new InvalidDataException("Encoded DNA chunk is shorter than its place in the sequence");
                }

                Array.Copy(chunk, inChunk, result, done, n);
                done += n;
            }

            return result;
        }

        public string Read(long offset, int length)
        {
            return Encoding.ASCII.GetString(ReadAscii(offset, length));
        }
    }
}
