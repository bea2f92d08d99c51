/*
 * Packs many track relation sets into one container made of two byte arrays: an encoded header
 * holding per-set info, and a blob holding the set data. Creation picks one of two layouts and
 * records the choice in the header. One layout concatenates a separately compressed block per set.
 * The other, used when most sets are small, stores GZip-compressed flat lists of feature id pairs
 * covering every set. Both creation paths sort sets by from-track id and then to-track id, so
 * header entry i always describes the i-th stretch of the blob. Extraction decodes the header
 * once, caches it with each block's byte offset, and uses it to rebuild only the requested sets,
 * while WriteBytes and ReadBytes frame the two arrays behind a four-byte marker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorveRel.Common;
using Qualara.Cache.Object;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using Qualara.IO.Block;
using NorveRel.MultiMap;
using log4net;
using StringListCompressor = NorveRel.Common.StringListCompressor;

namespace NorveRel.Orth
{
    public class OrthMultiRelationSetCompressedContainer : IStreamSerializable, ISizeAware
    {
        /// <summary>
        /// Sets with at most this many pairs count as small when CompressSetsIntoContainer chooses
        /// the layout.
        /// </summary>
        private const int NUM_OF_PAIRS_IN_SMALL_SET = 10;

        /// <summary>
        /// Stored as a single byte in the header and cast back from that byte on decode, so the
        /// member order must not change.
        /// </summary>
        private enum SetsEncodingFormat
        {
            CompositionOfCompressedSets,
            SmallSetsEncoding
        }

        /// <summary>
        /// Decoded header: the layout the blob uses, the version it was read with, and one info per
        /// set in blob order.
        /// </summary>
        private class Header
        {
            public int DecodedVersion { get; set; }
            public SetsEncodingFormat SetsEncodingFormat { get; set; }
            public SetInfo[] Infos { get; set; }
        }
        
        /// <summary>
        /// Per-set metadata. SetByteNum is the length of the set's block in the compressed layout
        /// and stays 0 in the small-set layout. SetBytesOffset is never serialized; it is
        /// recomputed from the running sum of SetByteNum whenever the header is decoded.
        /// </summary>
        private class SetInfo : ITrackRelationInfo
        {
            public Qualara.Db.NumId FromTrackId { get; set; }
            public Qualara.Db.NumId ToTrackId { get; set; }
            public int Count { get; set; }
            public int SetByteNum { get; set; }
            public string Analysis { get; set; }
            public int SetBytesOffset { get; set; }
        }
        
        /// <summary>
        /// Lazily decoded header cache filled by CreateHeaderFromBytes; only ReadBytes clears it.
        /// </summary>
        private Header decompressedHeader;

        private const int HEADER_VERSION_NO_ANALYSIS = 0;
        private const int HEADER_VERSION_ANALYSIS = 1;

        /// <summary>
        /// Version 1 is passed as the current version, and both header versions are registered in
        /// the static constructor below.
        /// </summary>
        private static readonly EncoderDecoderLight<Header> HEADER_ENCODER = new EncoderDecoderLight<Header>(HEADER_VERSION_ANALYSIS, "MOrH");

        /// <summary>
        /// Version 0 headers carry no analysis strings and version 1 headers do, so containers
        /// written in either form still decode.
        /// </summary>
        static OrthMultiRelationSetCompressedContainer()
        {
            HEADER_ENCODER.Register(0, (s, h, i) => EncodeHeader(s, h, i, false), (s, h, i) => DecodeHeader(s, h, i, false));
            HEADER_ENCODER.Register(1, (s, h, i) => EncodeHeader(s, h, i, true), (s, h, i) => DecodeHeader(s, h, i, true));
        }
        
        /// <summary>
        /// Writes the format byte and the set count, then each field as its own GZip-compressed
        /// column in info order; DecodeHeader must read them back in exactly this sequence.
        /// </summary>
        private static void EncodeHeader(Stream s, Header source, int version, bool haveAnalysis)
        {
            SerializationUtils.WriteByte(s, (byte)source.SetsEncodingFormat);
            s.WriteInt32(source.Infos.Length);
            ListCompressor.Compress(s, source.Infos.Select(x => x.FromTrackId.Value), CompressionFormat.GZip);
            ListCompressor.Compress(s, source.Infos.Select(x => x.ToTrackId.Value), CompressionFormat.GZip);
            ListCompressor.Compress(s, source.Infos.Select(x => x.Count), CompressionFormat.GZip);
            ListCompressor.Compress(s, source.Infos.Select(x => x.SetByteNum), CompressionFormat.GZip);
            if (haveAnalysis)
            {
                StringListCompressor.Compress(s, source.Infos.Select(x => x.Analysis), true);
            }
        }

        /// <summary>
        /// Reads the columns written by EncodeHeader and zips them by index into SetInfo objects.
        /// Empty analysis strings become null. If the analysis list length differs from the set
        /// count, the whole list is ignored, leaving every Analysis null rather than pairing
        /// strings with the wrong sets.
        /// </summary>
        private static void DecodeHeader(Stream s, Header result, int version, bool haveAnalysis)
        {
            var format = SerializationUtils.ReadByte(s);
            var infoNum = s.ReadInt32();
            var fromTrackIds = ListCompressor.Decompress<long>(s).Select(x => new NumId(x)).ToArray();
            var toTrackIds = ListCompressor.Decompress<long>(s).Select(x => new NumId(x)).ToArray();
            var counts = ListCompressor.Decompress<int>(s).ToArray();
            var setBytesNums = ListCompressor.Decompress<int>(s).ToArray();
            string[] analysis = null;
            if (haveAnalysis)
            {
                int numOfAnalysis;
                analysis = StringListCompressor.Decompress(s, out numOfAnalysis)?.Select(s2 => string.IsNullOrEmpty(s2) ? null : s2).ToArray();
                if (numOfAnalysis != infoNum)
                {
                    analysis = null;
                }
            }

            result.SetsEncodingFormat = (SetsEncodingFormat)Enum.ToObject(typeof(SetsEncodingFormat), format);
            result.DecodedVersion = version;
            result.Infos = new SetInfo[infoNum];
            for (int i = 0; i < infoNum; i++)
            {
                var info = new SetInfo
                {
                    FromTrackId = fromTrackIds[i],
                    ToTrackId = toTrackIds[i],
                    Count = counts[i],
                    SetByteNum = setBytesNums[i]
                };
                if (analysis != null) info.Analysis = analysis[i];
                result.Infos[i] = info;
            }
        }

        /// <summary>
        /// These two arrays are the container's whole persisted state; the decoded header is
        /// derived from HeaderBytes.
        /// </summary>
        public byte[] HeaderBytes { get; set; }
        public byte[] SetsBytes { get; set; }

        #region CREATION

        /// <summary>
        /// Call this method to create the container.
        /// </summary>
        public static OrthMultiRelationSetCompressedContainer CompressSetsIntoContainer(
            IEnumerable<ITrackRelationSet> sets)
        {
            // Materializes the input once, because it is counted, sorted and packed afterwards.
            var relationSets = sets.ToList();
            var smallSetCount = 0;
            long smallSetRelationCount = 0;
            long totalRelationCount = 0;
            foreach (var relationSet in relationSets)
            {
                if (relationSet.Count <= NUM_OF_PAIRS_IN_SMALL_SET)
                {
                    smallSetCount++;
                    smallSetRelationCount += relationSet.Count;
                }
                totalRelationCount += relationSet.Count;
            }

            // The small-set layout wins when small sets hold more than half of all pairs, or make
            // up more than 90% of the sets. Example: counts 8, 8 and 12 give 16 small pairs out of
            // 28, and 16 > 14, so the small layout is used. With ten sets, all ten must be small
            // to pass the 90% test, since 9 is not greater than 9.
            if (smallSetRelationCount > totalRelationCount * 0.5 ||
                smallSetCount > relationSets.Count * 0.9)
            {
                return PackSmallSetsIntoContainer(relationSets);
            }

            // Otherwise each set becomes its own compressed block, which lets single sets be read
            // later without decoding the others.
            var compressedSets = relationSets.Select(CompressedTrackRelationSet.Compress).ToList();
            
            return PackCompressedSetsIntoContainer(compressedSets);
        }
        
        /// <summary>
        /// Takes already compressed sets and always uses the composed-block layout, skipping the
        /// small-set test.
        /// </summary>
        public static OrthMultiRelationSetCompressedContainer PackSetsIntoContainer(
            IEnumerable<CompressedTrackRelationSet> sets)
        {
            return PackCompressedSetsIntoContainer(sets.ToList());
        }

        #endregion

        #region EXTRACTION

        /// <summary>
        /// Returns every set that has trackId on either side.
        /// </summary>
        public IEnumerable<TrackRelationSetResult> ExtractSets(NumId trackId)
        {
            return ExtractSets(new HashSet<NumId>
            {
                trackId
            });
        }        
        
        /// <summary>
        /// Goes through the pair overload, so a stored set matches in either orientation; returns
        /// the default value when no set matches.
        /// </summary>
        public TrackRelationSetResult ExtractSet(NumId trackId, NumId otherTrackId)
        {
            return ExtractSets(new HashSet<TrackRelationKey>
            {
                new TrackRelationKey(trackId, otherTrackId)
            }).FirstOrDefault();
        }

        /// <summary>
        /// Scans every header entry and keeps the indices of sets whose from or to track id is in
        /// trackIds; results come back in header order.
        /// </summary>
        public IEnumerable<TrackRelationSetResult> ExtractSets(ICollection<NumId> trackIds)
        {
            var header = CreateHeaderFromBytes();
            var targetInfoIndices = new List<int>();
            for (var i = 0; i < header.Infos.Length; i++)
            {
                var info = header.Infos[i];
                if (trackIds.Contains(info.FromTrackId) || 
                    trackIds.Contains(info.ToTrackId))
                {
                    targetInfoIndices.Add(i);
                }
            }

            return ExtractSetsByInfoIndices(header, targetInfoIndices);
        }

        /// <summary>
        /// Keeps entries whose from/to pair matches any requested key through EqualsOrSwapped, so
        /// the work grows with entries times keys.
        /// </summary>
        public IEnumerable<TrackRelationSetResult> ExtractSets(ICollection<TrackRelationKey> trackIdPairs)
        {
            var header = CreateHeaderFromBytes();
            var targetInfoIndices = new List<int>();
            for (var i = 0; i < header.Infos.Length; i++)
            {
                var info = header.Infos[i];
                var keyFromInfo = new TrackRelationKey(info.FromTrackId, info.ToTrackId);
                if (trackIdPairs.Any(x => x.EqualsOrSwapped(keyFromInfo)))
                {
                    targetInfoIndices.Add(i);
                }
            }

            return ExtractSetsByInfoIndices(header, targetInfoIndices);
        }
        
        /// <summary>
        /// As an iterator, this checks SetsBytes and decodes the header only when enumeration
        /// starts, not when the method is called.
        /// </summary>
        public IEnumerable<TrackRelationSetResult> ExtractAllSets()
        {
            if (SetsBytes == null)
            {
                throw new Exception("Cannot extract sets, SetsBytes is invalid");
            }
            var header = CreateHeaderFromBytes();
            switch (header.SetsEncodingFormat)
            {
                case SetsEncodingFormat.CompositionOfCompressedSets:
                {
                    var compressedSets = UnpackAllComposedCompressedSets(SetsBytes, header);
                    foreach (var compressedSet in compressedSets)
                    {
                        yield return new TrackRelationSetResult(compressedSet);
                    }
                }
                    break;
                case SetsEncodingFormat.SmallSetsEncoding:
                {
                    var sets = UnpackAllSmallSets(SetsBytes, header);
                    foreach (var set in sets)
                    {
                        yield return new TrackRelationSetResult(set);
                    }
                }
                    break;
                default:
                    throw new NotImplementedException("Looks like you forgot to implement some case of SetsEncodingFormat");
            }
        }
        
        /// <summary>
        /// These three checks answer from the header alone, without decoding any set data.
        /// </summary>
        public bool ContainsSetsWithTrackId(NumId trackId)
        {
            var header = CreateHeaderFromBytes();
            return header.Infos.Any(s => s.FromTrackId == trackId || s.ToTrackId == trackId);
        }

        public bool ContainsSetsWithFromTrackId(NumId fromTrackId)
        {
            var header = CreateHeaderFromBytes();
            return header.Infos.Any(s => s.FromTrackId == fromTrackId);
        }
        
        public bool ContainsSetsWithToTrackId(NumId toTrackId)
        {
            var header = CreateHeaderFromBytes();
            return header.Infos.Any(s => s.ToTrackId == toTrackId);
        }

        /// <summary>
        /// Copies header fields into public info objects, so SetByteNum and offsets stay internal.
        /// </summary>
        public IEnumerable<ITrackRelationInfo> GetSetsInfo()
        {
            var header = CreateHeaderFromBytes();
            foreach (var set in header.Infos)
            {
                yield return new TrackRelationInfo
                {
                    FromTrackId = set.FromTrackId,
                    ToTrackId = set.ToTrackId,
                    Count = set.Count,
                    Analysis = set.Analysis
                };
            }
        }

        #endregion

        /// <summary>
        /// Throws when HeaderBytes is null; otherwise decodes on the first call and caches the
        /// result. Offsets are the running sum of SetByteNum, so sizes 120, 80 and 200 give offsets
        /// 0, 120 and 200. In the small-set layout every SetByteNum is 0, so all offsets are 0 and
        /// go unused.
        /// </summary>
        private Header CreateHeaderFromBytes()
        {
            if (HeaderBytes == null)
            {
                throw new Exception("Cannot get header info, HeaderBytes is invalid");
            }

            if (decompressedHeader == null)
            {
                using (var inStream = new MemoryStream(HeaderBytes))
                {
                    var header = new Header();
                    HEADER_ENCODER.Decode(inStream, header, false);
                    var offset = 0;
                    foreach (var info in header.Infos)
                    {
                        info.SetBytesOffset = offset;
                        offset += info.SetByteNum;
                    }

                    decompressedHeader = header;
                }
            }
            return decompressedHeader;
        }

        /// <summary>
        /// Rebuilds the sets at the given header indices. An empty index list yields nothing, but
        /// only after the SetsBytes check has passed.
        /// </summary>
        private IEnumerable<TrackRelationSetResult> ExtractSetsByInfoIndices(Header header, 
            ICollection<int> infoIndices)
        {
            if (SetsBytes == null)
            {
                throw new Exception("Cannot extract sets, SetsBytes is invalid");
            }
            if (!infoIndices.Any()) yield break;
            switch (header.SetsEncodingFormat)
            {
                case SetsEncodingFormat.CompositionOfCompressedSets:
                {
                    // Each requested block is read by seeking to its own offset, so blocks that
                    // were not asked for are skipped.
                    var infos = infoIndices.Select(index => header.Infos[index]);
                    var compressedSets = UnpackComposedCompressedSets(SetsBytes, infos);
                    foreach (var compressedSet in compressedSets)
                    {
                        yield return new TrackRelationSetResult(compressedSet);
                    }
                }
                    break;
                case SetsEncodingFormat.SmallSetsEncoding:
                {
                    // The small layout keeps all pairs in two shared lists, so every set is
                    // rebuilt and the requested ones are picked by index, in the order of
                    // infoIndices.
                    var sets = UnpackAllSmallSets(SetsBytes, header);
                    foreach (var validIndex in infoIndices)
                    {
                        yield return new TrackRelationSetResult(sets[validIndex]);
                    }
                }
                    break;
                default:
                    throw new NotImplementedException("Looks like you forgot to implement some case of SetsEncodingFormat");
            }
        }
        
        #region Container Compression

        /// <summary>
        /// Encodes the header into its own byte array and pairs it with the already built set blob.
        /// </summary>
        private static OrthMultiRelationSetCompressedContainer CreateContainer(Header header, byte[] encodedSets)
        {
            using (var memoryOutputStream = new MemoryStream())
            {
                HEADER_ENCODER.Encode(memoryOutputStream, header);
                return new OrthMultiRelationSetCompressedContainer
                {
                    HeaderBytes = memoryOutputStream.ToArray(),
                    SetsBytes = encodedSets
                };
            }
        }
        
        /// <summary>
        /// Four-byte marker written before the two arrays and checked on read.
        /// </summary>
        private static readonly byte[] StreamMagicHeader = {
            (byte)'O', (byte)'M', (byte)'S', (byte)'\x00'
        };

        #endregion

        #region Small Sets Compression

        /// <summary>
        /// Sorts in place, builds one info per set, and appends every set's pairs to two flat id
        /// lists in set order. Each set's Count is what later splits the lists apart again.
        /// </summary>
        private static OrthMultiRelationSetCompressedContainer PackSmallSetsIntoContainer(
            IList<ITrackRelationSet> sets)
        {
            sets.Sort((set1, set2) =>
            {
                var compareTo = set1.FromTrackId.CompareTo(set2.FromTrackId);
                if (compareTo == 0) compareTo = set1.ToTrackId.CompareTo(set2.ToTrackId);
                return compareTo;
            });
            
            var size = sets.Count;
            var fromFeatureIds = new List<long>(size);
            var toFeatureIds = new List<long>(size);
            var setInfos = new SetInfo[size];
            
            for (var i = 0; i < size; i++)
            {
                var set = sets[i];
                setInfos[i] = new SetInfo
                {
                    FromTrackId = set.FromTrackId,
                    ToTrackId = set.ToTrackId,
                    Count = set.Count,
                    Analysis = set.Analysis
                };

                // The number of pairs yielded here must equal set.Count, because
                // UnpackAllSmallSets slices the flat lists by Count.
                foreach (var pair in set.GetConnectedPairs())
                {
                    fromFeatureIds.Add(pair.FromFeatureId.Value);
                    toFeatureIds.Add(pair.ToFeatureId.Value);
                }
            }

            using (var setBytes = new MemoryStream())
            {
                ListCompressor.Compress(setBytes, fromFeatureIds, CompressionFormat.GZip);
                ListCompressor.Compress(setBytes, toFeatureIds, CompressionFormat.GZip);
                return CreateContainer(new Header
                {
                    SetsEncodingFormat = SetsEncodingFormat.SmallSetsEncoding,
                    Infos = setInfos
                }, setBytes.ToArray());
            }
        }
        
        /// <summary>
        /// Walks the flat lists with a running offset: counts 3 and 2 take pairs 0 to 2 for the
        /// first set and pairs 3 to 4 for the second.
        /// </summary>
        private static IList<ITrackRelationSet> UnpackAllSmallSets(byte[] bytes, Header header)
        {
            var sets = new List<ITrackRelationSet>(header.Infos.Length);
            using (var stream = new MemoryStream(bytes))
            {
                var allFromFeatureIds = ListCompressor.Decompress<long>(stream).Select(v => new NumId(v)).ToList();
                var allToFeatureIds = ListCompressor.Decompress<long>(stream).Select(v => new NumId(v)).ToList();
                var offset = 0;
                foreach (var setInfo in header.Infos)
                {
                    var setCount = setInfo.Count;
                    var pairs = new RelatedFeaturePair[setCount];
                    for (int i = 0; i < setCount; i++)
                    {
                        pairs[i] = new RelatedFeaturePair(allFromFeatureIds[offset + i], allToFeatureIds[offset + i]);
                    }
                    var relationSet = new TrackRelationSet(setInfo.FromTrackId, setInfo.ToTrackId);
                    relationSet.Populate(pairs);
                    sets.Add(relationSet);
                    offset += setCount;
                }
            }
            
            return sets;
        }
        
        #endregion

        #region Compressed Sets Compression
        
        /// <summary>
        /// Sorts in place, records each block's length as SetByteNum, and concatenates the blocks
        /// in the same sorted order, so header offsets match blob positions.
        /// </summary>
        private static OrthMultiRelationSetCompressedContainer PackCompressedSetsIntoContainer(IList<CompressedTrackRelationSet> compressedSets)
        {
            compressedSets.Sort((set1, set2) =>
            {
                var compareTo = set1.FromTrackId.CompareTo(set2.FromTrackId);
                if (compareTo == 0) compareTo = set1.ToTrackId.CompareTo(set2.ToTrackId);
                return compareTo;
            });
            var allSetInfos = compressedSets.Select(set => new SetInfo
            {
                FromTrackId = set.FromTrackId,
                ToTrackId = set.ToTrackId,
                Count = set.Count,
                SetByteNum = set.CompressedBlock.Length,
                Analysis = set.Analysis
            }).ToArray();
            
            return CreateContainer(new Header
            {
                SetsEncodingFormat = SetsEncodingFormat.CompositionOfCompressedSets,
                Infos = allSetInfos
            }, ComposeCompressedSets(compressedSets));
        }
        
        private static byte[] ComposeCompressedSets(IEnumerable<CompressedTrackRelationSet> compressedSets)
        {
            using (var memoryOutputStream = new MemoryStream())
            {
                foreach (var compressedSet in compressedSets)
                {
                    memoryOutputStream.Write(compressedSet.CompressedBlock, 0, compressedSet.CompressedBlock.Length);
                }

                return memoryOutputStream.ToArray();
            }
        }

        /// <summary>
        /// Reads blocks back to back in header order, which works because ComposeCompressedSets
        /// wrote them in that order with no gaps.
        /// </summary>
        private static IEnumerable<CompressedTrackRelationSet> UnpackAllComposedCompressedSets(byte[] bytes, 
            Header header)
        {
            using (var inputStreamSets = new MemoryStream(bytes))
            {
                foreach (var info in header.Infos)
                {
                    var blockBytes = new byte[info.SetByteNum];
                    inputStreamSets.Read(blockBytes, 0, blockBytes.Length);
                    yield return new CompressedTrackRelationSet
                    {
                        CompressedBlock = blockBytes,
                        Count = info.Count,
                        FromTrackId = info.FromTrackId,
                        ToTrackId = info.ToTrackId,
                        Analysis = info.Analysis
                    };
                }
            }
        }

        /// <summary>
        /// Seeks to each info's precomputed offset, so infos can be any subset in any order.
        /// </summary>
        private static IEnumerable<CompressedTrackRelationSet> UnpackComposedCompressedSets(byte[] bytes, 
            IEnumerable<SetInfo> infos)
        {
            using (var inputStreamSets = new MemoryStream(bytes))
            {
                foreach (var info in infos)
                {
                    inputStreamSets.Seek(info.SetBytesOffset, SeekOrigin.Begin);
                    var blockBytes = new byte[info.SetByteNum];
                    inputStreamSets.Read(blockBytes, 0, blockBytes.Length);
                    yield return new CompressedTrackRelationSet
                    {
                        CompressedBlock = blockBytes,
                        Count = info.Count,
                        FromTrackId = info.FromTrackId,
                        ToTrackId = info.ToTrackId,
                        Analysis = info.Analysis
                    };
                }
            }
        }
        
        #endregion

        #region Serialization

        /// <summary>
        /// Counts the marker, the two arrays, and 4 bytes for each array's length prefix; a null
        /// array counts as empty.
        /// </summary>
        public int EstimatedSizeBytes
        {
            get
            {
                return StreamMagicHeader.Length + 
                       4 + (HeaderBytes?.Length ?? 0) + 
                       4 + (SetsBytes?.Length ?? 0);
            }
        }

        /// <summary>
        /// Writes the marker, then length-prefixed header bytes, then length-prefixed set bytes;
        /// ReadBytes expects the same order.
        /// </summary>
        public void WriteBytes(Stream outputStream)
        {
            outputStream.WriteBuffer(StreamMagicHeader);
            outputStream.WriteBytesWithLengthPrefix(HeaderBytes);
            outputStream.WriteBytesWithLengthPrefix(SetsBytes);
        }

        /// <summary>
        /// Rejects streams without the marker, then replaces both arrays and drops the cached
        /// header so it is decoded again from the new bytes.
        /// </summary>
        public void ReadBytes(Stream inputStream)
        {
            var magicHeader = new byte[StreamMagicHeader.Length];
            inputStream.ReadBuffer(magicHeader);
            if (!StreamMagicHeader.SequenceEqual(magicHeader))
            {
                throw new FormatException("Mismatched stream header when reading " + typeof(OrthMultiRelationSetCompressedContainer).Name);
            }
            HeaderBytes = inputStream.ReadBytesWithLengthPrefix();
            SetsBytes = inputStream.ReadBytesWithLengthPrefix();
            decompressedHeader = null;
        }
        
        #endregion
        
        #region Miscellaneous
        
        /// <summary>
        /// Copies both arrays so the clone shares no buffers; its header cache starts empty and is
        /// decoded on first use.
        /// </summary>
        public OrthMultiRelationSetCompressedContainer Clone()
        {
            return new OrthMultiRelationSetCompressedContainer
            {
                HeaderBytes = (byte[])HeaderBytes?.Clone(), 
                SetsBytes = (byte[])SetsBytes?.Clone()
            };
        }
        
        #endregion
    }
}
