using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Common.ByteString;

namespace Qualara.IO.Block {
    /// <summary>
    /// Class for encoding/decoding an object of type <typeparamref name="TTile"/> with the given tag
    /// at the start of any encoded array.  A tag must not be the prefix of another tag.  It must be unique and
    /// easily distinguishable from any other data format that might be stored at the start of an encoded block.
    /// </summary>
    public class CodecSelector<TTile> : Qualara.IO.Block.Codec {

        // Offset of header after tag, i.e. tag length + compression format + 2-byte version number
        private readonly int headerOffset;

        /// <summary> All the encoders and decoders supported by this file format, keyed by version number. </summary>
        protected readonly IDictionary<short, Codec> Codecs;

        /// <summary> The codec to use if there is no block tag to indicate which encoding was used (i.e., default to the earliest version number) </summary>
        private short defaultCodecVersion;

        /// <summary> The <see cref="CompressionFormat"/> to use if there is no block tag to indicate which compression method was used </summary>
        private CompressionFormat defaultCompressionFormat;

        /// <summary>
        /// Helper variable used during RegisterCodec to cache a function for creating the 
        /// container object holding the tile's attributes separately from its content.
        /// </summary>
        private DecodeHeaderBytes createTile;


        /// <summary>
        /// Backing field, so the setter can rebuild Read and Write whenever the preferred format
        /// changes.
        /// </summary>
        private CompressionFormat _preferredCompressionFormat;
        /// <summary>
        /// The <see cref="CompressionFormat"/> to use if there is no block tag to indicate which compression method was used
        /// or the user has not provided an explicit compression format.
        /// </summary>
        public CompressionFormat PreferredCompressionFormat {
            get { return _preferredCompressionFormat; }
            set {
                _preferredCompressionFormat = value;
                // Read and Write are built only after the first codec is registered; before that
                // they stay null, and RegisterCodec builds them itself.
                if (Codecs.Count > 0) {
                    // Rebuild Read and Write to use the new value.
                    RebuildConvenienceFunctions();
                }
            }
        }

        /// <summary>
        /// A function for reading/deserializing an encoded object from an array of bytes,
        /// using the codec most appropriate to the version that created the bytes.
        /// This function will be null until <see cref="RegisterCodec(short, EncodeTileBytes, EasyDecodePayloadBytes, int, bool)"/> 
        /// or <see cref="RegisterCodec(short, EncodeTileBytes, DecodeHeaderBytes, DecodePayloadBytes, int, bool)"/> 
        /// has been called,
        /// after which time it will be initialized to use the highest version that was registered.
        /// </summary>
        public Func<byte[], TTile> Read { get; private set; }

        /// <summary>
        /// A function for writing/serializing an encoded object to an array of bytes. Also known as an Encoder.
        /// This function will be null until <see cref="RegisterCodec(short, EncodeTileBytes, EasyDecodePayloadBytes, int, bool)"/> 
        /// or <see cref="RegisterCodec(short, EncodeTileBytes, DecodeHeaderBytes, DecodePayloadBytes, int, bool)"/> 
        /// has been called,
        /// after which time it will be initialized to use the highest version that was registered.
        /// </summary>
        public Func<TTile, byte[]> Write { get; private set; }



        /// <summary>
        /// Constructor
        /// </summary>
        public CodecSelector(byte[] tag) : base(tag) {
            // Header layout is the tag bytes, then a 2-byte compression format, then a 2-byte
            // version; with a 3-byte tag the payload starts at offset 7.
            headerOffset = tag.Length + 4;
            Codecs = new Dictionary<short, Codec>();
            defaultCodecVersion = 0;
            defaultCompressionFormat = CompressionFormat.GZip;
            // Set through the property so that the Codecs.Count guard runs; Codecs must be
            // assigned before this line or the setter would fail.
            PreferredCompressionFormat = CompressionFormat.LZ4;
            createTile = null;
        }

        /// <summary>
        /// Constructor that encodes the provided string tag as UTF-8 bytes.
        /// </summary>
        public CodecSelector(string tag) : this(System.Text.Encoding.UTF8.GetBytes(tag)) {
        }

        /// <summary>
        /// Constructor that encodes the provided string tag as UTF-8 bytes.
        /// </summary>
        public CodecSelector(ByteString tag) : this(tag.GetBuffer().ToArray()) {
        }




        /// <summary>
        /// Register a new serializer (Encoder) for the given version.  Also optionally register its 
        /// deserializer (Decoder).
        /// Calling <see cref="Read"/> will subsequently make use of the highest version-number decoder
        /// that was registered.
        /// Calling <see cref="Write"/> will subsequently make use of the highest version-number encoder
        /// that was registered.<para/>
        /// Registering the same version more than once will combine the new functions with those that
        /// were already registered (by the assumption that one registration was pure serialization and the
        /// other was pure deserialization).<para/>
        /// This is the easiest way to register serialization/deserialization methods, where: <para/>
        /// The <paramref name="encodeTileBytes"/> function produces only the encoder's serialization of a tile without its enclosing
        /// header supplied by <see cref="TileCodec.EncodeHeader(int, Stream)"/>.<para/>
        /// The <paramref name="decodePayloadBytes"/> function must assume that the provided byte array ends with the encoded tile.  It
        /// will have this object's <see cref="TileCodec.NonContigTileProperties"/> which were previously decoded by
        /// <see cref="TileCodec.DecodeHeader(int, byte[], int)"/> at the appropriate offset.<para/>
        /// Otherwise, use the more complicated <see cref="RegisterCodec(short, EncodeTileBytes, DecodeHeaderBytes, DecodePayloadBytes, int, bool)"/>.
        /// </summary>
        /// <param name="versionNumber">The format/version number of the serializer to register</param>
        /// <param name="encodeTileBytes">
        /// A function for serializing a Tile, exclusive of information provided by the <see cref="TileCodec"/>.
        /// Provide null for this argument if pure deserialization is being registered.
        /// </param>
        /// <param name="decodePayloadBytes">
        /// A function for deserializing a Tile from an array of bytes written by the above encoder.
        /// Provide null for this argument if pure serialization is being registered.
        /// </param>
        /// <param name="headerLengthBytes"> The number of bytes that belong to the TTile's DecodeHeaderBytes content, if any.</param>
        /// <param name="hasTag"> If false, this version has no tag.</param>
        public void RegisterCodec(short versionNumber, EncodeTileBytes encodeTileBytes,
                                   EasyDecodePayloadBytes decodePayloadBytes, int headerLengthBytes = 0, bool hasTag = true) {

            // Create whatever we need in order to build the container that will store the 
            // result of our DecodeHeaderBytes.
            if (createTile == null) {
                // To figure out how to create our container object, do it ONCE, here:
                ConstructorInfo ctor = typeof(TTile).GetConstructor(System.Type.EmptyTypes);
                // Tiles are created through a parameterless constructor, so a TTile without one
                // fails at registration time rather than when the first block is decoded.
                if (ctor == null) {
                    throw new ArgumentException("Type " + typeof(TTile).Name + " does not have a default constructor");
                }
                var tileStartNucsParam = System.Linq.Expressions.Expression.Parameter(typeof(int), "tileStartNucs");
                var bytesParam = System.Linq.Expressions.Expression.Parameter(typeof(byte[]), "bytes");
                var offsetParam = System.Linq.Expressions.Expression.Parameter(typeof(int), "offset");

                // The compiled lambda ignores all three arguments and returns a new empty TTile,
                // so with this overload the header bytes are not read at all.
                createTile = System.Linq.Expressions.Expression.Lambda<DecodeHeaderBytes>(
                                                      System.Linq.Expressions.Expression.New(ctor), // lambda body
                                                      new[] { tileStartNucsParam, bytesParam, offsetParam }) // parameters
                                                      .Compile();
            }



            Codec codec;
            if (Codecs.TryGetValue(versionNumber, out codec)) {
                if (encodeTileBytes != null) {
                    if (codec.EncodeTileBytes != null) {
                        throw new ArgumentException("An encoder has already been registered for version " + versionNumber);
                    } else {
                        codec.EncodeTileBytes = encodeTileBytes;
                    }
                }
                // The header decoder created by this overload is shared, so registering a version
                // through this overload again keeps it; only a different header decoder throws.
                if (codec.DecodeHeaderBytes != null && codec.DecodeHeaderBytes != createTile) {
                    throw new ArgumentException("A header decoder has already been registered for version " + versionNumber);
                } else {
                    codec.DecodeHeaderBytes = createTile;
                }
                if (decodePayloadBytes != null) {
                    if (codec.DecodePayloadBytes != null) {
                        throw new ArgumentException("A payload decoder has already been registered for version " + versionNumber);
                    } else {
                        // Adapts the simple delegate to DecodePayloadBytes by dropping the tile
                        // start position.
                        codec.DecodePayloadBytes = (dummy, emptyTile, bytes, offset) => decodePayloadBytes(emptyTile, bytes, offset);
                    }
                }
            } else {
                // The payload adapter is installed only when decodePayloadBytes is given, so a
                // serializer-only registration leaves the payload decoder slot empty.
                codec = new Codec(versionNumber) {
                    EncodeTileBytes = encodeTileBytes,
                    DecodeHeaderBytes = createTile,
                    DecodePayloadBytes = decodePayloadBytes == null ? null : (dummy, emptyTile, bytes, offset) => decodePayloadBytes(emptyTile, bytes, offset),
                };
                Codecs[versionNumber] = codec;
            }
            // HasTag and HeaderLength are overwritten by every registration, so the last call for
            // a version decides its header layout for both encoding and decoding.
            codec.HasTag = hasTag;
            codec.HeaderLength = headerLengthBytes;

            RebuildConvenienceFunctions();
        }


        /// <summary>
        /// Register a new encoder for the given version, with optional decoders for reading
        /// the tile's attributes and deserializing its (non-header) content.
        /// Calling <see cref="Read"/> will subsequently make use of the highest version-number decoder
        /// that was registered.
        /// Calling <see cref="Write"/> will subsequently make use of the highest version-number encoder
        /// that was registered.<para/>
        /// Registering the same version more than once will combine the new functions with those that
        /// were already registered (by the assumption that one registration was pure serialization and the
        /// other was pure deserialization).
        /// </summary>
        /// <param name="headerLengthBytes"> The number of bytes that belong to the EasyDecodeHeaderBytes content, if any. </param>
        /// <param name="hasTag"> If false, this version has no tag. </param>
        public void RegisterCodec(short versionNumber, EncodeTileBytes encodeTileBytes,
                                   DecodeHeaderBytes decodeHeaderBytes,
                                   DecodePayloadBytes decodePayloadBytes, int headerLengthBytes = 0, bool hasTag = true) {
            // Registration merges into an existing entry: each non-null function fills an empty
            // slot, and filling a slot that is already set throws.
            Codec codec;
            if (Codecs.TryGetValue(versionNumber, out codec)) {
                if (encodeTileBytes != null) {
                    if (codec.EncodeTileBytes != null) {
                        throw new ArgumentException("An encoder has already been registered for version " + versionNumber);
                    } else {
                        codec.EncodeTileBytes = encodeTileBytes;
                    }
                }
                if (decodeHeaderBytes != null) {
                    if (codec.DecodeHeaderBytes != null) {
                        throw new ArgumentException("A header decoder has already been registered for version " + versionNumber);
                    } else {
                        codec.DecodeHeaderBytes = decodeHeaderBytes;
                    }
                }
                if (decodePayloadBytes != null) {
                    if (codec.DecodePayloadBytes != null) {
                        throw new ArgumentException("A payload decoder has already been registered for version " + versionNumber);
                    } else {
                        codec.DecodePayloadBytes = decodePayloadBytes;
                    }
                }
            } else {
                codec = new Codec(versionNumber) {
                    EncodeTileBytes = encodeTileBytes,
                    DecodeHeaderBytes = decodeHeaderBytes,
                    DecodePayloadBytes = decodePayloadBytes
                };
                Codecs[versionNumber] = codec;
            }
            codec.HasTag = hasTag;
            codec.HeaderLength = headerLengthBytes;
            RebuildConvenienceFunctions();
        }


        private void RebuildConvenienceFunctions() {
            // Rebuild convenience functions to use new Codec info.
            Read = bytes => {
                // Read detects version and compression from the tag on each call, falling back to
                // the defaults from SetDefaults, and always decodes the payload.
                return BuildDecompressor(true).Invoke(0, bytes);
            };
            Write = tile => {

                // The latest version and preferred format are read and the compressor is rebuilt
                // on every call, so changes take effect immediately at the cost of per-call
                // validation.
                return BuildCompressor(Codecs.Keys.Max(), PreferredCompressionFormat).Invoke(tile);
            };
        }


        /// <summary>
        /// Change the codec and/or compression format that will be assumed when blocks are written without a tag.
        /// The defaults (codec 0, GZip) are probably better for blocks that hang around for a long time (e.g. on server), while
        /// a non-default codec, such as 5 (LZ4 compressed blocks) may be more appropriate for client processing of data locally which will be transient.   
        /// Note that blocks will not use the codec for <see cref="Write(TTile)"/> unless explicitly set.
        /// </summary>
        /// <param name="defaultVersion"></param>
        /// <param name="defaultFormat"></param>
        public void SetDefaults(short defaultVersion = 0, CompressionFormat defaultFormat = CompressionFormat.GZip) {
            // These values apply only when reading data that has no tag; they never change what
            // Write produces.
            defaultCodecVersion = defaultVersion;
            defaultCompressionFormat = defaultFormat;
        }


        /// <summary>
        /// The latest version number defined for this codec.
        /// </summary>
        public short LatestVersion {
            // With no codecs registered this returns 0 instead of throwing.
            get { return Codecs.Keys.MaxOrDefault((short)0); }
        }


        /// <summary>
        /// The compressor of the given version in the preferred compression format.
        /// </summary>
        public Func<TTile, byte[]> BuildCompressor(short versionNo) {
            return BuildCompressor(versionNo, PreferredCompressionFormat);
        }

        /// <summary>
        /// Build a function that encodes a <typeparamref name="TTile"/> as a byte array, including its codec version number and
        /// compression format in the array.  The encodes include everything it needs to
        /// unencode the byte array without any additional information about the data.
        /// Encoders are created (overwriting any earlier distinct Encoder for the same version) by calling
        /// <see cref="RegisterCodec(short, EncodeTileBytes, EasyDecodePayloadBytes, int, bool)"/>.
        /// If <paramref name="versionNo"/> has changed attributes, or to customize how
        /// header info is encoded, use <see cref="RegisterCodec(short, EncodeTileBytes, DecodeHeaderBytes, DecodePayloadBytes, int, bool)"/>.
        /// </summary>
        /// <param name="versionNo">All compressors created for the selected version.
        /// Noting that for various reasons we may wish to write a block using an older codec, the user of this codec
        /// may wish to keep track of the version number and only provide us with the latest version number
        /// </param>
        /// <param name="format">Whether/how the byte array should be compressed</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">If version has no encoder registered, or the compression format is unknown</exception>
        public Func<TTile, byte[]> BuildCompressor(short versionNo, CompressionFormat format) {
            Codec codec;
            if (!Codecs.TryGetValue(versionNo, out codec)) {
                throw new ArgumentException("Unknown version number: " + versionNo, "versionNo");
            }
            if (codec.EncodeTileBytes == null) {
                throw new ArgumentException("No byte encoder registered for verison: " + versionNo);
            }
            // Compressed layout is the optional tag header, then HeaderLength bytes copied without
            // compression, then the compressed remainder; Compress receives the whole array and
            // the offset where compression begins.
            if (format != CompressionFormat.None) {
                Compressor compressor;
                if (!Compressors.TryGetValue(format, out compressor)) {
                    throw new ArgumentException("Unknown compression format: " + format.ToString(), "format");
                }
                if (compressor.Compress == null) {
                    throw new ArgumentException("No byte compressor registered for format: " + format.ToString());
                }
                if (codec.HeaderLength > 0) {
                    // Copy header attributes to the beginning of the returned array
                    return data => {
                        using (var outputStream = new MemoryStream()) {
                            // When HasTag is false nothing marks the version or format, so a
                            // reader can only decode such data through the defaults set by
                            // SetDefaults.
                            if (codec.HasTag) WriteHeader(outputStream, versionNo, format);
                            var bytes = codec.EncodeTileBytes(data);
                            outputStream.Write(bytes, 0,
                                               codec.HeaderLength); // write header without compression; offset should be 0 here
                            // The first HeaderLength bytes stay readable without decompression,
                            // which is what allows a header-only decompressor to skip
                            // decompression.
                            outputStream.WriteBuffer(compressor.Compress(bytes, codec.HeaderLength)); // compress the rest and append it
                            outputStream.Flush();
                            return outputStream.ToArray();
                        }
                    };
                }
                // Don't copy header attributes
                return data => {
                    using (var outputStream = new MemoryStream()) {
                        if (codec.HasTag) WriteHeader(outputStream, versionNo, format);
                        var bytes = codec.EncodeTileBytes(data);
                        outputStream.WriteBuffer(compressor.Compress(bytes, 0));
                        outputStream.Flush();
                        return outputStream.ToArray();
                    }
                };
            }
            // No compression
            return data => {
                using (var outputStream = new MemoryStream()) {
                    // The header written here records CompressionFormat.None, which is what makes
                    // ReadTag return a null compressor.
                    if (codec.HasTag) WriteHeader(outputStream, versionNo, format);
                    var bytes = codec.EncodeTileBytes(data);
                    outputStream.Write(bytes, 0, bytes.Length);
                    outputStream.Flush();
                    return outputStream.ToArray();
                }
            };
        }


        /// <summary>
        /// Build a function that encodes a subset of a previously-encoded <typeparamref name="TTile"/> as a byte array, including its codec version number and
        /// compression format in the array.  The encodes include everything it needs to
        /// unencode the byte array without any additional information about the data.
        /// Encoders are created (overwriting any earlier distinct Encoder for the same version) by calling
        /// <see cref="RegisterCodec(short, EncodeTileBytes, EasyDecodePayloadBytes, int, bool)"/>.
        /// If <paramref name="versionNo"/> has changed attributes, or to customize how
        /// header info is encoded, use <see cref="RegisterCodec(short, EncodeTileBytes, DecodeHeaderBytes, DecodePayloadBytes, int, bool)"/>.
        /// </summary>
        /// <param name="versionNo">All compressors created for the selected version.
        /// Noting that for various reasons we may wish to write a block using an older codec, the user of this codec
        /// may wish to keep track of the version number and only provide us with the latest version number
        /// </param>
        /// <param name="format">Whether/how the byte array should be compressed</param>
        /// <param name="encodedBytesIncludeTag">True to assume the new format is in the same codec as the original encoding.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">If version has no encoder registered, or the compression format is unknown</exception>
        public Func<byte[], byte[]> BuildPartialCompressor(short versionNo, CompressionFormat format, bool encodedBytesIncludeTag) {
            Codec codec;
            if (!Codecs.TryGetValue(versionNo, out codec)) {
                throw new ArgumentException("Unknown version number: " + versionNo, "versionNo");
            }
            // With no compression the input comes back unchanged: no new tag is written and any
            // existing tag is kept.
            if (format == CompressionFormat.None) {
                return bytes => bytes;
            } else {
                Compressor compressor;
                if (!Compressors.TryGetValue(format, out compressor)) {
                    throw new ArgumentException("Unknown compression format: " + format.ToString(), "format");
                }
                if (compressor.Compress == null) {
                    throw new ArgumentException("No byte compressor registered for format: " + format.ToString());
                }
                // The input already begins with a tag header, so headerOffset bytes are skipped
                // and a fresh header with the new format replaces them.
                if (encodedBytesIncludeTag && codec.HasTag) {
                    if (codec.HeaderLength > 0) {
                        // Copy header attributes to the beginning of the returned array
                        return bytes => {
                            using (var outputStream = new MemoryStream()) {
                                WriteHeader(outputStream, versionNo, format);
                                // Copy the previous bytes' header, without compression
                                outputStream.Write(bytes, headerOffset, codec.HeaderLength);
                                // compress the rest and append it
                                outputStream.WriteBuffer(compressor.Compress(bytes, codec.HeaderLength + headerOffset));
                                outputStream.Flush();
                                return outputStream.ToArray();
                            }
                        };
                    }
                    // Don't copy header attributes
                    return bytes => {
                        using (var outputStream = new MemoryStream()) {
                            WriteHeader(outputStream, versionNo, format);
                            outputStream.WriteBuffer(compressor.Compress(bytes, headerOffset));
                            outputStream.Flush();
                            return outputStream.ToArray();
                        }
                    };
                } else {
                    if (codec.HeaderLength > 0) {
                        // Copy header attributes to the beginning of the returned array
                        return bytes => {
                            using (var outputStream = new MemoryStream()) {
                                // The input has no tag to skip, so the header attributes start at
                                // byte 0.
                                if (codec.HasTag) WriteHeader(outputStream, versionNo, format);
                                // Copy the previous bytes' header, without compression (offset should be 0 here)
                                outputStream.Write(bytes, 0, codec.HeaderLength);
                                // compress the rest and append it
                                outputStream.WriteBuffer(compressor.Compress(bytes, codec.HeaderLength));
                                outputStream.Flush();
                                return outputStream.ToArray();
                            }
                        };
                    }
                    // Don't copy header attributes
                    return bytes => {
                        using (var outputStream = new MemoryStream()) {
                            if (codec.HasTag) WriteHeader(outputStream, versionNo, format);
                            outputStream.WriteBuffer(compressor.Compress(bytes, 0));
                            outputStream.Flush();
                            return outputStream.ToArray();
                        }
                    };
                }
            }
        }


        /// <summary>
        /// Build a function that decodes an object of type <typeparamref name="TTile"/> from a byte array, using the codec for the given version and preferred
        /// compression format.   If compressing the data with these settings would result in a de-compressible array, use this decompressor.<para/>  
        /// Decoders are created (overwriting any earlier distinct Decoder for the same version) by calling
        /// RegisterCodec().  If versionNo has changed attributes, or to customize how
        /// header info is decoded, use <see cref="RegisterCodec(short, EncodeTileBytes, DecodeHeaderBytes, DecodePayloadBytes, int, bool)"/>.
        /// </summary>
        /// <param name="versionNo"></param>
        /// <param name="format"></param>
        /// <param name="decodePayload">True to decode the tile's data and return a populated result, false to return
        /// only the tile's header information (much faster if the raw data isn't needed)</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">If version has no decoder or the compression format is unknown</exception>
        public Func<int, byte[], TTile> BuildDecompressor(short versionNo, CompressionFormat format, bool decodePayload) {
            Codec codec;
            if (!Codecs.TryGetValue(versionNo, out codec)) {
                throw new ArgumentException("Unknown version number: " + versionNo, "versionNo");
            }
            if (codec.DecodeHeaderBytes == null) {
                throw new ArgumentException("No header decoder registered for verison: " + versionNo);
            }
            // The tag's length is assumed from the codec and is not checked against the bytes, so
            // the caller must pass data with the matching layout.
            int offset = codec.HasTag ? headerOffset : 0;
            if (format != CompressionFormat.None) {
                Compressor compressor;
                if (!Compressors.TryGetValue(format, out compressor)) {
                    throw new ArgumentException("Unknown compression format: " + format.ToString(), "format");
                }
                if (compressor.Decompress == null) {
                    throw new ArgumentException("No byte decompressor registered for format: " + format.ToString());
                }
                if (decodePayload) {
                    return (tileStart, compressedBytes) => {
                        // Decode header to a new TTile
                        var result = codec.DecodeHeaderBytes(tileStart, compressedBytes, offset);
                        // Decompress the rest of the array
                        var decompressedBytes = compressor.Decompress(compressedBytes, offset + codec.HeaderLength);
                        // Populate the TTile with the unaltered content
                        result = codec.DecodePayloadBytes(tileStart, result, decompressedBytes, 0);
                        return result;
                    };
                }
                // Header contents only
                return (int tileStart, byte[] compressedBytes) => {
                    // The header is never decompressed, so this path works only when the header
                    // decoder reads the uncompressed bytes before offset plus HeaderLength.
                    return codec.DecodeHeaderBytes(tileStart, compressedBytes, offset);
                };
            }
            if (decodePayload) {
                // No decompression needed
                return (tileStart, bytes) => {
                    // Decode header to a new TTile
                    var result = codec.DecodeHeaderBytes(tileStart, bytes, offset);
                    // Populate the TTile with the unaltered content
                    result = codec.DecodePayloadBytes(tileStart, result, bytes, offset + codec.HeaderLength);
                    return result;
                };
            }
            // Header contents only
            return (int tileStart, byte[] bytes) => {
                return codec.DecodeHeaderBytes(tileStart, bytes, offset);
            };
        }


        /// <summary>
        /// Return a function that decodes an object of type <typeparamref name="TTile"/> from a byte array, using the first line of the bytes to decide which codec to use.
        /// If no format tag is found, default to compression format <see cref="defaultCompressionFormat"/> and codec <see cref="defaultCodecVersion"/>.
        /// </summary>
        /// <param name="decodePayload"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">If version has no decoder or the compression format is unknown</exception>
        public Func<int, byte[], TTile> BuildDecompressor(bool decodePayload = true)
            => (tileStart, compressedBytes) => {
                // Read the first bytes to establish which version of the codec was used to write this block and what compression format
                // (if any) was used.
                ReadTag(compressedBytes, out int offset, out Codec codec, out Compressor compressor);
                // Both decoders are required here even when decodePayload is false.
                if (codec.DecodeHeaderBytes == null) throw new ArgumentException($"No header decoder registered for verison: {codec.VersionNo}");
                if (codec.DecodePayloadBytes == null) throw new ArgumentException($"No payload decoder registered for verison: {codec.VersionNo}");

                var workingBytes = compressedBytes;
                // Decode header to a new TTile
                var result = codec.DecodeHeaderBytes(tileStart, compressedBytes, offset);
                // Compressed data begins after the uncompressed header; after decompression the
                // offset is reset to 0 because the new array holds only the payload.
                offset += codec.HeaderLength;
                if (compressor != null) {
                    // Decompress the rest of the array
                    if (compressor.Decompress == null) throw new ArgumentException("No byte decompressor registered for format: " + compressor.Format);
                    workingBytes = compressor.Decompress(workingBytes, offset);
                    offset = 0;
                }
                if (decodePayload) {
                    // Populate the TTile with the unaltered content
                    result = codec.DecodePayloadBytes(tileStart, result, workingBytes, offset);
                }
                return result;
            };


        /// <summary>
        /// The number of bytes occupied by the tag array + 4 bytes for compression format and version number.
        /// </summary>
        /// <returns></returns>
        public int GetTagLength() {
            // This is the tag length plus 4, whether or not any codec writes a tag.
            return headerOffset;
        }


        /// <summary>
        /// Return the number of bytes occupied by the given version's header content, plus optionally the tag
        /// (bytes that describe the codec and compression format, including codec version).
        /// </summary>
        /// <param name="versionNo"> The codec version whose header length is desired.</param>
        /// <param name="includeTag"> True to include the 4+<see cref="Tag"/> bytes at the beginning of the header.</param>
        public int GetHeaderLength(short versionNo, bool includeTag = true) {
            Codec codec;
            if (!Codecs.TryGetValue(versionNo, out codec)) {
                throw new ArgumentException("Unknown version number: " + versionNo, "versionNo");
            }
            // Codecs without a tag have no tag bytes in front of their header, so only
            // HeaderLength is returned for them even when includeTag is true.
            if (!includeTag || !codec.HasTag) {
                return codec.HeaderLength;
            }
            return codec.HeaderLength + headerOffset;
        }


        /// <summary>
        /// Build a function that encodes a <typeparamref name="TTile"/> as a byte array, using the highest-numbered codec version
        /// that has been registered so far and the currently-preferred compression format.  If other formats are required, use <see cref="BuildCompressor(short, CompressionFormat)"/>.
        /// </summary>
        /// <returns></returns>
        public Func<TTile, byte[]> BuildPreferredCompressor() {

            // If no codecs are registered, LatestVersion is 0 and BuildCompressor throws unless
            // version 0 exists.
            return BuildCompressor(LatestVersion, PreferredCompressionFormat);
        }


        /// <summary>
        /// Build a function that decodes an object of type <typeparamref name="TTile"/> from a byte array, using the highest-numbered codec version
        /// that has so far been registered and the preferred compression format.<para/>  If data might be available in other formats, use
        /// <see cref="BuildDecompressor(short, CompressionFormat, bool)"/>
        /// </summary>
        /// <param name="decodePayload"></param>
        /// <returns></returns>
        public Func<int, byte[], TTile> BuildPreferredDecompressor(bool decodePayload) {

            return BuildDecompressor(LatestVersion, PreferredCompressionFormat, decodePayload);
        }


        /// <summary>
        /// Select the right decompressor for data that might have been written in a variety of formats.
        /// Callers can be indifferent to the format and codec used in reading the data, so long as all formats and codecs are known to
        /// this selector.   If necessary, callers can access the codec that was chosen.
        /// </summary>
        /// <param name="rawBytes">Encoded/compressed/tagged data.  This method will attempt to read the header as though it has a tag according
        /// to <see cref="Tag"/>.  If so, it will use the appropriate tag-specified Codec and Compressor.  If not, it will use the Codec and Compressor
        /// specified by <see cref="defaultCodecVersion"/> and <see cref="defaultCompressionFormat"/> which you can control by calling
        /// <see cref="SetDefaults(short, CompressionFormat)"/>.</param>
        /// <param name="offset">Set to the index within <paramref name="rawBytes"/> of the first space after the tag.</param>
        /// <param name="codec">Set to the codec determined to have encoded this data per remarks above.</param>
        /// <param name="compressor">Set to the compressor determined to have encoded this data per remarks above.</param>
        private void ReadTag(byte[] rawBytes, out int offset, out Codec codec, out Compressor compressor) {
            short versionNo = defaultCodecVersion;
            CompressionFormat format = defaultCompressionFormat;
            offset = 0;
            // Data shorter than a full tag header, or not starting with the tag, is decoded with
            // the defaults from offset 0.
            if (rawBytes.Length >= headerOffset) {
                bool foundTag = true;
                for (var i = 0; i < Tag.Length; ++i) {
                    if (Tag[i] != rawBytes[i]) {
                        foundTag = false;
                        break;
                    }
                }
                if (foundTag) {
                    offset = Tag.Length;
                    // Format and version are read in the machine's byte order through
                    // BitConverter, matching how WriteHeader writes them.
                    format = (CompressionFormat) BitConverter.ToInt16(rawBytes, offset);
                    offset += 2;
                    versionNo = BitConverter.ToInt16(rawBytes, offset);
                    offset = headerOffset;
                }
            }
            if (!Codecs.TryGetValue(versionNo, out codec)) {
                throw new ArgumentException("Unknown version number: " + versionNo);
            }
            if (format != CompressionFormat.None) {
                if (!Compressors.TryGetValue(format, out compressor)) {
                    throw new ArgumentException("Unknown compression format: " + format.ToString());
                }
            } else {
                // A null compressor tells the caller the payload is stored without compression.
                compressor = null;
            }
        }


        /// <summary>
        /// Return true iff the given byte array contains this codec's tag at the given position.
        /// </summary>
        /// <param name="bytes">Data to check.</param>
        /// <param name="offset">Offset within <paramref name="bytes"/> to start checking.</param>
        /// <returns></returns>
        public bool CheckTag(byte[] bytes, int offset = 0) {
            // No bounds check is made: bytes must hold at least offset plus Tag.Length bytes, or
            // this throws IndexOutOfRangeException.
            for (var i = 0; i < Tag.Length; ++i) {
                if (Tag[i] != bytes[offset + i]) {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// A codec object containing the functions (if any) used to serialize and deserialize the object to and from an array of bytes.
        /// </summary>
        public class Codec {
            /// <summary> The codec's version </summary>
            public readonly short VersionNo;

            /// <summary> A function that converts a <typeparamref name="TTile"/> to a byte[] </summary>
            public EncodeTileBytes EncodeTileBytes;

            /// <summary> A function that converts a byte[] to a <typeparamref name="TTile"/> </summary>
            public DecodeHeaderBytes DecodeHeaderBytes;

            /// <summary> A function that decodes the returned <typeparamref name="TTile"/>, after decoding its tile properties, from a given binary version of the tile. </summary>
            public DecodePayloadBytes DecodePayloadBytes;

            /// <summary> True iff this codec uses a tag </summary>
            public bool HasTag;

            /// <summary> How many bytes this codec uses when encoding its own tile-specific attributes.  0 if it doesn't compress them away from the
            /// main payload. </summary>
            public int HeaderLength;

            /// <summary> Create a Codec object with the given name and serialization/deserialization functions. </summary>
            protected internal Codec(short versionNo) {
                VersionNo = versionNo;
                HeaderLength = 0;
                // New codecs default to having a tag and no separate uncompressed header.
                HasTag = true;
            }
        }


        /// <summary>
        /// A function that decodes a <typeparamref name="TTile"/> from a byte array into an empty TTile object. 
        /// </summary>
        /// <param name="tileStartNucs">... or -1 if unknown.</param>
        /// <param name="bytes">which might have a header but is guaranteed to have the codec's <see cref="Tag"/> if <see cref="CodecSelector{TTile}.Codec.HasTag"/> == true and to end with the tile's data.</param>
        /// <param name="offset">Starting offset of the content that contains the tile's header.</param>        
        public delegate TTile DecodeHeaderBytes(int tileStartNucs, byte[] bytes, int offset);

        /// <summary>
        /// A function that decodes an object of type <typeparamref name="TTile"/> from an empty tile object and a byte array. 
        /// </summary>
        /// <param name="tileStartNucs">... or -1 if unknown.</param>
        /// <param name="emptyTile">A <typeparamref name="TTile"/> object that has already been initialized from its binary header representation.</param>
        /// <param name="bytes">which might have a header but is guaranteed to have the codec's <see cref="Tag"/> if <see cref="CodecSelector{TTile}.Codec.HasTag"/> == true and to end with the tile's data.</param>
        /// <param name="offset">Starting offset of the content that contains the tile's data.</param>
        /// <returns></returns>
        public delegate TTile DecodePayloadBytes(int tileStartNucs, TTile emptyTile, byte[] bytes, int offset);

        /// <summary>
        /// A function that decodes the properties of a <typeparamref name="TTile"/> from a byte array. 
        /// </summary>
        public delegate TTile EasyDecodeHeaderBytes(byte[] bytes, int offset);

        /// <summary>
        /// A function that decodes an object of the selector's type, <typeparamref name="TTile"/>, from an initialized object and a byte array. 
        /// </summary>
        /// <param name="emptyTile">An object that has already been initialized per <see cref="EasyDecodeHeaderBytes"/>.</param>
        /// <param name="bytes">which has already had a header and tag (<see cref="Tag"/>) read out by a prior call to <see cref="EasyDecodeHeaderBytes"/>.</param>
        /// <param name="offset">Starting offset of the content that contains the tile's data.</param>
        /// <returns></returns>
        public delegate TTile EasyDecodePayloadBytes(TTile emptyTile, byte[] bytes, int offset);

        /// <summary>
        /// A function that encodes an object of the selector's type, <typeparamref name="TTile"/>, to a byte array. 
        /// </summary>
        public delegate byte[] EncodeTileBytes(TTile tile);

    }
}
