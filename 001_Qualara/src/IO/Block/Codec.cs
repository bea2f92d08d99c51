using System;
using System.Collections.Generic;
using System.IO;

using Qualara.Common;

namespace Qualara.IO.Block {
    /// <summary>
    /// Manages the methods for encoding/decoding to/from a certain datatype to a compressed byte array.
    /// Subclass this if you need a CodecSelector that can serialize a set of objects of potentially 
    /// different types while managing compression format and codec version.
    /// </summary>
    public abstract class Codec {

        /// <summary> All the compressors supported by this file format, keyed by compression format. </summary>
        protected readonly IDictionary<CompressionFormat, Compressor> Compressors;

        /// <summary>
        /// All bytes that specify this format's "authority figure," so that we can distinguish which data to use
        /// in cases where a method might have to decide between multiple references/files/formats.   Tags must not be, themselves,
        /// the header of any known codec.   A 0-byte tag indicates that no cross-check can be done.
        /// </summary>
        public readonly byte[] Tag;

        /// <summary>
        /// Constructor.   Uses the given bytes as a tag to identify this object, and sets up the methods for 
        /// encoding to/from common serializations.
        /// </summary>
        protected Codec(byte[] tag) {
            Tag = tag;
            Compressors = new Dictionary<CompressionFormat, Compressor>();

            // GZip is the only built-in format with stream functions; its byte functions are
            // wrappers around those same stream functions.
            RegisterCompressor(CompressionFormat.GZip,
                StreamCompressorToByte(QualaraUtil.CompressBinaryStream),
                StreamDecompressorToByte(QualaraUtil.DecompressBinaryStream),
                QualaraUtil.CompressBinaryStream,
                QualaraUtil.DecompressBinaryStream);
            RegisterCompressor(CompressionFormat.LZ4, CompressLz4, DecompressLz4, null, null);
            RegisterCompressor(CompressionFormat.LZ4_HC, CompressLz4Hc, DecompressLz4Hc, null, null);
        }

        #region Compressor

        /// <summary>
        /// A pair of functions to compress and then decompress a byte array and/or a stream.
        /// </summary>
        public class Compressor {
            /// <summary> The format of this class's compression method </summary>
            public readonly CompressionFormat Format;

            /// <summary>
            /// A function that accepts a byte array containing encoded tile data following block+codec headers,
            /// and compresses a portion of it (after the byte offset specified by the second parameter <see cref="int"/>).
            /// </summary>
            public Func<byte[], int, byte[]> Compress;

            /// <summary>
            /// A function that accepts a byte array containing encoded tile data following block+codec headers,
            /// and inflates a compressed portion of it (after the byte offset specified by the second parameter <see cref="int"/>).
            /// </summary>
            public Func<byte[], int, byte[]> Decompress;

            /// <summary>
            /// A function that accepts a stream containing encoded tile data following block+codec headers,
            /// and produces a stream that encapsulates the byte compression algorithm and produces compressed data.  Null
            /// if this codec's compression algorithm doesn't support it.
            /// </summary>
            public Func<System.IO.Stream, System.IO.Stream> CompressStream;

            /// <summary>
            /// A function that accepts a stream containing encoded tile data following block+codec headers,
            /// and produces a compressed stream that encapsulates the byte compression algorithm and produces decompressed data.
            /// Null if this codec's compression algorithm doesn't support it.
            /// </summary>
            public Func<System.IO.Stream, System.IO.Stream> DecompressStream;

            /// <summary> Create a Compressor object that uses the given compression method. </summary>
            public Compressor(CompressionFormat format) {
                Format = format;
            }
        }
        #endregion
        #region Compressor/Decompressor pairs
        /// <summary>
        /// Add the given <see cref="Compressor"/> to the indexed <see cref="Compressors"/> structure.
        /// Enables the calling user to later call an appropriate compressor and decompressor, using a format
        /// <see cref="CodecSelector{TTile}.BuildCompressor(short, CompressionFormat)"/> or similar method.
        /// If the given format has already been registered, the new registration will add any non-null parameters 
        /// to the existing registration.  It is up to the registering user to request the correct method(s).
        /// </summary>
        /// <param name="format">A name for the compression algorithm.</param>
        /// <param name="compress">Essential: The compression algorithm corresponding to the given compression format, accepting
        /// 2 parameters: (1) the uncompressed byte array and (2) the offset within it to start compressing bytes;
        /// and returning another byte array that encodes the uncompressed parameter.</param>
        /// <param name="decompress">Essential: The de-compression algorithm corresponding to the given compression format, accepting
        /// 2 parameters: (1) the compressed byte array and (2) the offset within it to start decompressing bytes;
        /// and returning another byte array that represents the uncompressed data.</param>
        /// <param name="compressStream">Optional: a function accepting as a uncompressed input byte stream
        /// and returning a stream to write the compressed contents to.  This is important for huge binary objects
        /// where memory might otherwise be exhausted writing a large uncompressed version in advance of its compressed version.</param>
        /// <param name="decompressStream">Optional: a function accepting as a compressed input byte stream
        /// and returning a stream to read the decompressed contents from.</param>
        public void RegisterCompressor(CompressionFormat format,
                                       Func<byte[], int, byte[]> compress,
                                       Func<byte[], int, byte[]> decompress,
                                       Func<Stream, Stream> compressStream = null,
                                       Func<Stream, Stream> decompressStream = null) {

            Compressor compressor;
            // A repeated registration fills only empty slots and throws if it would replace an
            // existing function, so built-in compressors cannot be replaced.
            if (Compressors.TryGetValue(format, out compressor)) {
                if (compress != null) {
                    if (compressor.Compress != null) {
                        throw new ArgumentException("A compressor has already been registered for format " + format);
                    }
                    compressor.Compress = compress;
                }
                if (decompress != null) {
                    if (compressor.Decompress != null) {
                        throw new ArgumentException("A decompressor has already been registered for format " + format);
                    }
                    compressor.Decompress = decompress;
                }
                if (compressStream != null) {
                    if (compressor.CompressStream != null) {
                        throw new ArgumentException("A stream compressor has already been registered for format " + format);
                    }
                    compressor.CompressStream = compressStream;
                }
                if (decompressStream != null) {
                    if (compressor.DecompressStream != null) {
                        throw new ArgumentException("A stream decompressor has already been registered for format " + format);
                    }
                    compressor.DecompressStream = decompressStream;
                }
            } else {
                compressor = new Compressor(format) {
                    CompressStream = compressStream,
                    Compress = compress,
                    Decompress = decompress,
                    DecompressStream = decompressStream
                };
                Compressors[format] = compressor;
            }
        }
        #endregion

        #region utility functions

        /// <summary>
        /// Write the tag, version number, and compression format info.
        /// </summary>
        /// <param name="outputStream">a stream that will receive this header as binary data.</param>
        /// <param name="versionNo">the data 'tag' represented as 2-bytes</param>
        /// <param name="format">the <see cref="CompressionFormat"/> method used to compress the block</param>
        public void WriteHeader(Stream outputStream, short versionNo, CompressionFormat format) {
            var tagLen = Tag.Length;
            // This must stay equal to CodecSelector's headerOffset, tag length plus 4, or the
            // reader will look for the payload in the wrong place.
            var headerOffset = tagLen + 4;
            var tmpBytes = new byte[headerOffset];
            var offsetTmp = 0;
            Buffer.BlockCopy(Tag, 0, tmpBytes, offsetTmp, tagLen);
            offsetTmp += tagLen;
            // The format is written before the version; ReadTag reads them in this same order.
            Buffer.BlockCopy(BitConverter.GetBytes((short)format), 0, tmpBytes, offsetTmp, 2);
            offsetTmp += 2;
            Buffer.BlockCopy(BitConverter.GetBytes(versionNo), 0, tmpBytes, offsetTmp, 2);
            outputStream.Write(tmpBytes, 0, tmpBytes.Length);
        }
        #endregion

        #region utility compression functions
        /// <summary>
        /// Convert a function that accepts an input (source byte-stream) and returns an output for an output function, into a function 
        /// that accepts an input byte array and offset indicating the point at which to start working, and returns an output byte array.
        /// This method wraps byte I/O wrappers around a function that creates a <see cref="Stream"/> that juggls the binary I/O.
        /// </summary>
        /// <param name="compressBinaryStream">A function, e.g. <see cref="QualaraUtil.CompressBinaryStream(Stream)"/>, that accepts a binary input stream,
        /// creates a transient output stream that does something to the input bytes (compresses, encrypts, e.g.), and returns it so we can
        /// read <b>those</b> bytes instead of the bytes from the input.</param>
        /// <returns>null if <paramref name="compressBinaryStream"/> is null, and else a function with an arg. list that matches
        /// <see cref="Compressor.Compress"/></returns>
        protected static Func<byte[], int, byte[]>
            StreamCompressorToByte(Func<Stream, Stream> compressBinaryStream) {
            if (compressBinaryStream == null) {
                return null;
            }
            return (rawBytes, offset) => {
                using (var rawDataStream = new MemoryStream()) {
                    // The compressing stream must be disposed before ToArray so that it writes its
                    // final data into the MemoryStream.
                    using (var compressedStream = compressBinaryStream(rawDataStream)) {
                        compressedStream.Write(rawBytes, offset, rawBytes.Length - offset);
                    }
                    rawDataStream.Flush();
                    return rawDataStream.ToArray();
                }
            };
        }

        /// <summary>
        /// Convert a function that accepts an input (source compressed byte-stream) and returns an output for an output function, into a function 
        /// that accepts an input compressed byte array and offset indicating the point at which to start working, and returns an output byte array.
        /// This method wraps byte I/O wrappers around a function that creates a <see cref="Stream"/> that juggls the binary I/O.
        /// </summary>
        /// <param name="decompressBinaryStream">A function, e.g. <see cref="QualaraUtil.DecompressBinaryStream(Stream)"/>, that accepts a binary input stream,
        /// creates a transient stream that does something to the input bytes (decompresses, decrypts, e.g.), and returns it so we can
        /// read <b>those</b> bytes instead of the bytes from the input.</param>
        /// <returns>
        /// null if <paramref name="decompressBinaryStream"/> is null, or a function with an arg. list that matches
        /// <see cref="Compressor.Decompress"/></returns>
        protected static Func<byte[], int, byte[]> StreamDecompressorToByte(Func<Stream, Stream> decompressBinaryStream) {
            if (decompressBinaryStream == null) {
                return null;
            }
            return (rawBytes, offset) => {
                using (var rawDataStream = new MemoryStream()) {
                    // The MemoryStream wraps only the bytes from offset onward, so the
                    // decompressor never sees the tag or the uncompressed header.
                    using (MemoryStream compressedStream = new MemoryStream(rawBytes, offset, rawBytes.Length - offset)) {
                        using (var compressedResultStream = decompressBinaryStream(compressedStream)) {
                            QualaraUtil.CopyStream(rawDataStream, compressedResultStream);
                        }
                    }
                    rawDataStream.Flush();
                    return rawDataStream.ToArray();
                }
            };
        }


        /// <summary>
        /// Compress a provided byte array rangel using LZ4, encoding the result as uncompressed data length (Int32 4 bytes) followed by the
        /// compressed bytes.
        /// </summary>
        protected static byte[] CompressLz4(byte[] rawBytes, int offset) {
            // The 4-byte length prefix records the uncompressed size, because decoding must know
            // the size of the output buffer in advance.
            var rawLen = rawBytes.Length - offset;
            var uncompressed = LZ4ps.LZ4Codec.Encode32(rawBytes, offset, rawLen);
            // Decorate result with length
            var output = new byte[4 + uncompressed.Length];
            Buffer.BlockCopy(BitConverter.GetBytes(rawLen), 0, output, 0, 4);
            Buffer.BlockCopy(uncompressed, 0, output, 4, uncompressed.Length);
            return output;
        }

        /// <summary>Reacts to the format in <see cref="CompressLz4"/>: reads the first int to determine the length of the encoded data, then decodes that length of data from the remainder of the provided byte array.    </summary>
        protected static byte[] DecompressLz4(byte[] compressedBytes, int offset) {
            // Read length from bytes
            var uncompressedLength = ReadLz4Length(compressedBytes, offset);
            var rawBytes = new byte[uncompressedLength];
            // Decompress bytes
            LZ4ps.LZ4Codec.Decode32(compressedBytes, 4 + offset, compressedBytes.Length - 4 - offset, rawBytes, 0,
                                               uncompressedLength, true);
            return rawBytes;
        }
        /// <summary>
        /// Compress a provided byte array rangel using LZ4HC, encoding the result as uncompressed data length (Int32 4 bytes) followed by the
        /// compressed bytes.
        /// </summary>
        protected static byte[] CompressLz4Hc(byte[] rawBytes, int offset) {
            var uncompressed = LZ4ps.LZ4Codec.Encode32HC(rawBytes, offset, rawBytes.Length - offset);
            // Decorate result with length
            var output = new byte[4 + uncompressed.Length];
            // This uses the same prefix layout as CompressLz4, so either decompressor can read the
            // output of either compressor.
            Buffer.BlockCopy(BitConverter.GetBytes(rawBytes.Length - offset), 0, output, 0, 4);
            Buffer.BlockCopy(uncompressed, 0, output, 4, uncompressed.Length);
            return output;
        }

        /// <summary>
        /// Reacts to the format in <see cref="CompressLz4Hc"/>, but uses normal decompression.
        /// </summary>
        protected static byte[] DecompressLz4Hc(byte[] compressedBytes, int offset) {

            // Read length from bytes
            var uncompressedLength = ReadLz4Length(compressedBytes, offset);
            var rawBytes = new byte[uncompressedLength];
            LZ4ps.LZ4Codec.Decode32(compressedBytes, 4 + offset, compressedBytes.Length - 4 - offset, rawBytes, 0,
                                               uncompressedLength, true);
            return rawBytes;
        }

        /// <summary>
        /// Read the uncompressed length prefix written by <see cref="CompressLz4"/> or <see cref="CompressLz4Hc"/>, and check that
        /// it is non-negative and no larger than the LZ4 format can produce from the remaining compressed bytes
        /// (each compressed byte expands to at most 255 bytes).
        /// </summary>
        private static int ReadLz4Length(byte[] compressedBytes, int offset) {
            var uncompressedLength = BitConverter.ToInt32(compressedBytes, offset);
            long compressedLength = (long)compressedBytes.Length - 4 - offset;
            // Example: 10 compressed bytes after the prefix allow at most 2550 bytes of output; a
            // larger or negative prefix throws before any buffer is allocated.
            if (uncompressedLength < 0 || uncompressedLength > compressedLength * 255) {
                throw new ArgumentException("Invalid LZ4 uncompressed length: " + uncompressedLength);
            }
            return uncompressedLength;
        }



        #endregion
    }
}
