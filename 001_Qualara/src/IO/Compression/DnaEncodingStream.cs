/*
 * Collects DNA text written to it, encodes it chunk by chunk with DnaCodecV1 into an in-memory
 * buffer, and writes the result to the output stream only on Dispose. Writes fill sequenceBuffer;
 * once it is full and more data arrives, EncodeAndWriteChunk encodes it, appends the bytes to
 * memoryStream and records their size in index. Dispose encodes the final partial chunk, then
 * writes an 18-byte header, the UInt16 index of chunk sizes and the encoded data, in that order.
 * ReadHeader and ReadIndex parse that layout back, and calling CancelEncoding before Dispose
 * discards everything.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Qualara.Exceptions;

namespace Qualara.IO.Compression
{
    public class DnaEncodingStream : Stream
    {
        public const string HEADER_MAGIC = "DEN";
        public const byte LATEST_VERSION = 0;
        public const int CHUNK_MIN_LENGTH = 8;
        public const int CHUNK_MAX_LENGTH = 65471;

        #region Private fields for saving and tracking of DNA

        private readonly Stream outputStream; // dna is encoded to output stream on Dispose
        private readonly Stream memoryStream; // temporarily holds encoded dna in binary
        private readonly IList<UInt16> index; // holds the size of each encoded sequence chunk

        private bool isDisposed;
        private bool canceledEncoding;

        private Int64 sequenceLength; // tracks current length of DNA sequence received so far
        private readonly UInt16 chunkLength; // defines the length of the chunks the sequence is encoded in
        private readonly byte[] sequenceBuffer; // value of chunkLength used as buffer size - allows to deal with blocks of at least up to chunkLength
        private int sequenceBufferOffset; // what index in buffer the next Write will start from
        private readonly byte[] binaryBuffer; // holds encoded sequence that is written to memory stream; double byte[] length allocated for sequence;

        #endregion

        /// <summary>
        /// binaryBuffer holds twice chunkLength bytes; DnaCodecV1.Encode throws ArgumentException
        /// if a chunk's encoding does not fit it.
        /// </summary>
        public DnaEncodingStream(Stream outputStream, UInt16 chunkLength = 32768)
        {
            if (chunkLength > CHUNK_MAX_LENGTH)
            {
                throw new ArgumentException("chunk length must be less or equal to " + CHUNK_MAX_LENGTH);
            }
            else if (chunkLength < CHUNK_MIN_LENGTH)
            {
                throw new ArgumentException("chunk length must be more or equal to " + CHUNK_MIN_LENGTH);
            }

            this.outputStream = outputStream ?? throw new ArgumentNullException(nameof(outputStream));

            this.chunkLength = chunkLength;
            memoryStream = new MemoryStream();
            index = new List<UInt16>();
            sequenceBuffer = new byte[chunkLength];
            binaryBuffer = new byte[chunkLength * 2];
        }

        /// <summary>
        /// Has effect only before Dispose, which then skips writing anything to the output stream.
        /// </summary>
        public void CancelEncoding()
        {
            this.canceledEncoding = true;
        }

        /// <summary>
        /// The isDisposed guard makes repeated calls do nothing, so the output is written at most
        /// once. The output stream is written to but not disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.isDisposed)
            {
                return;
            }

            this.isDisposed = true;

            if (!canceledEncoding)
            {
                SaveContentToOutputStream();
            }

            memoryStream.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Flushes only the internal buffer; nothing reaches the output stream until Dispose.
        /// </summary>
        public override void Flush()
        {
            memoryStream.Flush();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (buffer.Length < offset + count)
            {
                throw new OverflowException("buffer overflow, buffer length < (offset + count)");
            }

            EncodeSequence(buffer, offset, count);
        }

        /// <summary>
        /// Utility method to allow compression direclty from string. Uses Encoding.ASCII.GetBytes() - allocates new byte array.
        /// </summary>
        /// <param name="sequence"></param>
        public void Write(string sequence)
        {
            byte[] buffer = Encoding.ASCII.GetBytes(sequence);
            EncodeSequence(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Utility method to allow compression directly from string. Uses Encoding.ASCII.GetBytes() - mostly allocates new temporary byte array and copies between that and internal buffer.
        /// </summary>
        /// <param name="sequence"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        public void Write(string sequence, int offset, int count)
        {
            // Only the first added bytes, one per ASCII character, are encoded.
            byte[] buffer = new byte[count * 2];
            int added = Encoding.ASCII.GetBytes(sequence, offset, count, buffer, 0);
            EncodeSequence(buffer, 0, added);
        }

        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => throw new NotSupportedException();

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Needs the three magic bytes plus the version byte, and accepts any version up to
        /// LATEST_VERSION.
        /// </summary>
        public static bool IsHeaderRecognized(byte[] headerBuffer)
        {
            if (headerBuffer.Length < 4)
            {
                throw new ArgumentException("must have at least 4 bytes to recognize header");
            }

            string magic = Encoding.ASCII.GetString(headerBuffer, 0, 3);
            byte compressionVersion = headerBuffer[3];

            var isHeaderRecognized = object.Equals(magic, DnaEncodingStream.HEADER_MAGIC) && (compressionVersion <= DnaEncodingStream.LATEST_VERSION);

            return isHeaderRecognized;
        }

        /// <summary>
        /// Layout: bytes 0 to 2 hold the magic, byte 3 the version, bytes 4 to 11 an Int64 sequence
        /// length, bytes 12 to 13 a UInt16 chunk length and bytes 14 to 17 an Int32 chunk count,
        /// matching WriteHeaderToStream. A single Read returning fewer than 18 bytes, or an
        /// unrecognized magic or version, yields false with every output set to zero.
        /// </summary>
        public static bool ReadHeader(Stream encodedStream, out byte version, out Int64 sequenceLength, out UInt16 chunkLength, out Int32 chunksNum)
        {
            byte[] headerBuffer = new byte[18];
            if (encodedStream.Read(headerBuffer, 0, 18) < 18 ||
                !DnaEncodingStream.IsHeaderRecognized(headerBuffer))
            {
                version = 0;
                sequenceLength = 0;
                chunkLength = 0;
                chunksNum = 0;
                return false;
            }

            version = headerBuffer[3];
            sequenceLength = BitConverter.ToInt64(headerBuffer, 4);
            chunkLength = BitConverter.ToUInt16(headerBuffer, 12);
            chunksNum = BitConverter.ToInt32(headerBuffer, 14);
            return true;
        }

        private void WriteHeaderToStream()
        {
            byte[] magicBytes = Encoding.ASCII.GetBytes(DnaEncodingStream.HEADER_MAGIC);
            if (magicBytes.Length != 3)
            {
                throw new FormatException("magic must be 3 bytes long");
            }
            outputStream.Write(magicBytes, 0, 3);
            outputStream.WriteByte(DnaEncodingStream.LATEST_VERSION);
            SerializationUtils.WriteInt64(this.outputStream, this.sequenceLength);
            SerializationUtils.WriteUInt16(this.outputStream, this.chunkLength);
            SerializationUtils.WriteInt32(this.outputStream, this.index.Count);
        }

        /// <summary>
        /// When the stream can seek, chunksNum is checked against the bytes left, so a corrupt
        /// count fails before reading. The list is pre-sized only after that check.
        /// </summary>
        public static UInt16[] ReadIndex(Stream encodedStream, int chunksNum)
        {
            if (chunksNum < 0)
            {
                throw new InvalidDataException("Invalid compressed stream (negative chunk count)");
            }
            if (encodedStream.CanSeek &&
                chunksNum > (encodedStream.Length - encodedStream.Position) / sizeof(UInt16))
            {
                throw new InvalidDataException("Invalid compressed stream (truncated chunk index)");
            }

            List<UInt16> index = encodedStream.CanSeek ? new List<UInt16>(chunksNum) : new List<UInt16>();
            for (int i = 0; i < chunksNum; i++)
            {
                index.Add(SerializationUtils.ReadUInt16(encodedStream));
            }
            return index.ToArray();
        }

        private void WriteIndexToStream()
        {
            foreach (UInt16 size in index)
            {
                SerializationUtils.WriteUInt16(this.outputStream, size);
            }
        }

        /// <summary>
        /// Rewinds the buffer and copies its contents to the output in pieces of up to 64 KB.
        /// </summary>
        private void WriteEncodedSequenceToStream()
        {
            memoryStream.Flush();
            memoryStream.Seek(0, SeekOrigin.Begin);

            byte[] tempBuffer = new byte[65536];

            while (true)
            {
                int readLength = memoryStream.Read(tempBuffer, 0, tempBuffer.Length);
                if (readLength <= 0)
                {
                    break;
                }
                this.outputStream.Write(tempBuffer, 0, readLength);
            }
        }

        /// <summary>
        /// sequenceLength counts every byte received and becomes the header total. A full buffer is
        /// encoded only when more input arrives, so a buffer that fills exactly at the end of a
        /// write stays pending until a later write or Dispose.
        /// </summary>
        private void EncodeSequence(byte[] buffer, int start, int count)
        {
            sequenceLength += count;

            int endIndex = start + count;
            while (start < endIndex)
            {
                if (sequenceBufferOffset == chunkLength)
                {
                    EncodeAndWriteChunk();
                }
                int length = Math.Min(endIndex - start, chunkLength - sequenceBufferOffset);
                Array.Copy(buffer, start, sequenceBuffer, sequenceBufferOffset, length);
                sequenceBufferOffset += length;
                start += length;
            }
        }

        /// <summary>
        /// Each chunk is encoded independently, starting at offset zero. Its byte size must fit a
        /// UInt16 index entry, which is why larger results throw.
        /// </summary>
        private void EncodeAndWriteChunk()
        {
            int encodedSequenceLength = DnaCodecV1.Encode(this.sequenceBuffer, 0, this.sequenceBufferOffset, binaryBuffer, 0);
            if (encodedSequenceLength > UInt16.MaxValue)
            {
                throw new QualaraException("Encoded sequence chunk length is more than 64K");
            }
            memoryStream.Write(binaryBuffer, 0, encodedSequenceLength);
            index.Add((UInt16)encodedSequenceLength);
            sequenceBufferOffset = 0;
        }

        /// <summary>
        /// Encode rejects a zero length, so an empty buffer is skipped; with no input at all, the
        /// header records zero chunks. The header goes first but can be written only now, because
        /// the chunk count and total length are final at this point.
        /// </summary>
        private void SaveContentToOutputStream()
        {
            if (sequenceBufferOffset > 0)
            {
                EncodeAndWriteChunk();
            }
            WriteHeaderToStream();
            WriteIndexToStream();
            WriteEncodedSequenceToStream();
        }
    }
}
