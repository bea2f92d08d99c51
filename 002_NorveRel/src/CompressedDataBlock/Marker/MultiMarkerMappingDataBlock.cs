/*
 * Holds a set of marker mappings keyed by mapping id, plus a track id and a table of duplicate
 * counts, and converts them to and from a single byte array. Compress runs the registered encoder
 * and then clears both dictionaries. Decompress rebuilds them from the bytes and then drops the
 * bytes. Count and the enumerator decompress on demand. The encoding writes one flag byte naming
 * which optional parts follow, then each field as its own compressed list in sorted mapping-id
 * order, and decoding reads those lists back in exactly that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.Db;
using Qualara.IO;
using NorveRel.Common;
using NorveRel.Marker;

namespace NorveRel.CompressedDataBlock.Marker
{
    [CompressedDataBlockType(CompressedDataBlockType.MultiMarkerMapping)]
    public class MultiMarkerMappingDataBlock :
        CompressedDataBlockBase, IMarkerMappingCompressedDataBlock
    {
        /// <summary>
        /// Keys are mapping ids; decoding rebuilds the keys from each mapping's MappingId. Null
        /// after Compress has run.
        /// </summary>
        public IDictionary<NumId, MarkerMappingSimple> MarkerMappings { get; set; }

        /// <summary>
        /// Stored as the first byte of the stream; each set bit means the matching optional section
        /// is present, so encoder and decoder must test the same bits in the same order. All six
        /// values fit in the low six bits of that byte.
        /// </summary>
        [Flags]
        private enum CompressedFields
        {
            TrackId = 0x1,
            Length = 0x2,
            Name = 0x4,
            MappingQualifiers = 0x8,
            Score = 0x10,
            DuplicateMarkers = 0x20
        }

        /// <summary>
        /// The encoder skips the duplicate-marker section for versions of 0 or less, and the
        /// decoder does not read it for them.
        /// </summary>
        private const int CURRENT_VERSION = 2;
        private static readonly EncoderDecoderLight<MultiMarkerMappingDataBlock> EncoderDecoder;

        static MultiMarkerMappingDataBlock()
        {
            EncoderDecoder = new EncoderDecoderLight<MultiMarkerMappingDataBlock>(CURRENT_VERSION);
            EncoderDecoder.Register(CURRENT_VERSION, EncodeToStream, DecodeFromStream);
        }

        /// <summary>
        /// Returns with CompressedData untouched when there is nothing decompressed, so a second
        /// Compress call keeps the existing bytes.
        /// </summary>
        public override void Compress()
        {
            if (MarkerMappings == null) return;

            using (MemoryStream s = new MemoryStream())
            {
                EncoderDecoder.Encode(s, this, -1);
                s.Flush();
                CompressedData = s.ToArray();
            }

            // Clearing both dictionaries leaves the byte array as the only copy of the data until
            // Decompress runs.
            MarkerMappings = null;
            MarkersDuplicatedWithinTrack = null;
        }

        /// <summary>
        /// Does nothing when no bytes are held; otherwise fills TrackId, MarkerMappings and
        /// possibly MarkersDuplicatedWithinTrack, then discards the bytes.
        /// </summary>
        public override void Decompress()
        {
            if (CompressedData == null) return;

            using (MemoryStream s = new MemoryStream(CompressedData))
            {
                EncoderDecoder.Decode(s, this);
            }

            CompressedData = null;
        }

        protected override void ValidateHeaderFromStream(MemoryStream s)
        {
            EncoderDecoder.ValidateHeader(s);
        }

        /// <summary>
        /// Reading Count has the side effect of expanding a compressed block; it gives 0 when there
        /// are no mappings.
        /// </summary>
        public int Count
        {
            get
            {
                Decompress();
                return MarkerMappings?.Count ?? 0;
            }
        }

        /// <summary>
        /// As an iterator, the decompression happens on the first MoveNext, not when GetEnumerator
        /// is called.
        /// </summary>
        public IEnumerator<MarkerMappingSimple> GetEnumerator()
        {
            Decompress();

            if (MarkerMappings != null)
                foreach (KeyValuePair<NumId, MarkerMappingSimple> p in MarkerMappings) yield return p.Value;
        }

        private static void EncodeToStream(Stream s, MultiMarkerMappingDataBlock source, int version)
        {
            // Compress checks for null before calling this, so the exception is only reached
            // through other callers.
            if (source.MarkerMappings == null)
            {
                throw new Exception(typeof(MultiMarkerMappingDataBlock).Name + ": mappings collection is null");
            }

            CompressedFields cf = 0;
            // A zero track id is not written; decoding restores 0 when this bit is clear.
            if (source.TrackId.Value != 0) cf |= CompressedFields.TrackId;

            bool containsDuplicates = source.MarkersDuplicatedWithinTrack?.Any() == true;
            if (containsDuplicates) cf |= CompressedFields.DuplicateMarkers;

            // Sorting the keys gives every parallel list the same order and makes the output
            // independent of dictionary ordering.
            List<NumId> ids = source.MarkerMappings.Keys.ToList();
            ids.Sort();
            List<long> markerIds = new List<long>(ids.Count);
            List<double> startPoses = new List<double>(ids.Count);
            List<double> lengths = new List<double>(ids.Count);
            List<string> names = new List<string>(ids.Count);
            List<IDictionary<string, string>> qualifiers = new List<IDictionary<string, string>>(ids.Count);
            List<double?> scores = new List<double?>(ids.Count);

            foreach (NumId id in ids)
            {
                var m = source.MarkerMappings[id];
                markerIds.Add(m.MarkerId.Value);
                startPoses.Add(m.StartPos);
                lengths.Add(m.Length);
                // The lengths list is written only if at least one length is nonzero; if every
                // length is 0 the section is omitted and decoded lengths stay at their default.
                if (Math.Abs(m.Length) >= double.Epsilon)
                    cf |= CompressedFields.Length;

                names.Add(m.Name);
                if (!String.IsNullOrEmpty(m.Name))
                    cf |= CompressedFields.Name;

                qualifiers.Add(m.MappingQualifiers);
                if (m.MappingQualifiers?.Any() == true)
                    cf |= CompressedFields.MappingQualifiers;

                scores.Add(m.Score);
                if (m.Score != null) cf |= CompressedFields.Score;
            }

            // The flags are final only after the loop has scanned every mapping, which is why this
            // byte is written here and not earlier.
            s.WriteByte((byte) cf);
            if ((cf & CompressedFields.TrackId) > 0)
                SerializationUtils.WriteNumId(s, source.TrackId);

            // Fixed section order is ids, marker ids, start positions, then the optional lengths,
            // names, qualifiers, scores and duplicates; DecodeFromStream reads them in this same
            // order.
            ListCompressor.Compress(s, ids.Select(x => x.Value));
            ListCompressor.Compress(s, markerIds);
            ListCompressor.Compress(s, startPoses);
            if ((cf & CompressedFields.Length) > 0)
                ListCompressor.Compress(s, lengths);

            if ((cf & CompressedFields.Name) > 0)
                ListCompressor.Compress(s, names.Select(x => new ByteString(x)));

            // Qualifiers are flattened into a count per mapping plus one list of alternating keys
            // and values, e.g. {a:1}, null, {b:2,c:3} gives counts [1,0,2] and strings
            // [a,1,b,2,c,3].
            if ((cf & CompressedFields.MappingQualifiers) > 0)
            {
                List<int> qualifiersCounts = new List<int>(qualifiers.Count);
                List<ByteString> keyVals = new List<ByteString>();
                foreach (IDictionary<string, string> q in qualifiers)
                {
                    qualifiersCounts.Add(q?.Count ?? 0);
                    if (q == null) continue;
                    foreach (KeyValuePair<string, string> kv in q)
                    {
                        keyVals.Add(new ByteString(kv.Key));
                        keyVals.Add(new ByteString(kv.Value));
                    }
                }

                ListCompressor.Compress(s, qualifiersCounts);
                ListCompressor.Compress(s, keyVals);
            }

            // Scores become a presence list and a value list with 0.0 as filler, e.g. [2.5, null]
            // gives [1,0] and [2.5, 0.0], so a real 0.0 and a missing score stay distinguishable.
            if ((cf & CompressedFields.Score) > 0)
            {
                ListCompressor.Compress(s, scores.Select(x => x == null ? 0 : 1));
                ListCompressor.Compress(s, scores.Select(x => x ?? 0.0));
            }

            // Only entries with a count above 1 are written, so the two lists can be empty even
            // when the flag is set.
            if (version > 0 && (cf & CompressedFields.DuplicateMarkers) > 0)
            {
                List<NumId> dupIds = new List<NumId>(source.MarkersDuplicatedWithinTrack.Count);
                List<int> dupCounts = new List<int>(source.MarkersDuplicatedWithinTrack.Count);
                foreach (var kv in source.MarkersDuplicatedWithinTrack.Where(kv => kv.Value > 1))
                {
                    dupIds.Add(kv.Key);
                    dupCounts.Add(kv.Value);
                }
                ListCompressor.Compress(s, dupIds.Select(x => x.Value));
                ListCompressor.Compress(s, dupCounts);
            }
        }

        private static void DecodeFromStream(
            Stream s, MultiMarkerMappingDataBlock result, int version)
        {
            List<MarkerMappingSimple> mappings = new List<MarkerMappingSimple>();

            // The same bits chosen by EncodeToStream decide which of the sections below are read.
            CompressedFields cf = (CompressedFields) SerializationUtils.ReadByte(s);
            if ((cf & CompressedFields.TrackId) > 0)
                result.TrackId = SerializationUtils.ReadNumId(s);
            else
                result.TrackId = new NumId(0);

            List<NumId> ids = ListCompressor.Decompress<long>(s).Select(x => new NumId(x)).ToList();
            List<NumId> markerIds = ListCompressor.Decompress<long>(s).Select(x => new NumId(x)).ToList();
            List<double> startPoses = ListCompressor.Decompress<double>(s).ToList();
            IList<double> lengths = null;
            IList<string> names = null;
            IList<IDictionary<string, string>> qualifiers = null;
            IList<double?> scores = null;

            // Every column must have one entry per mapping id; a mismatch means the stream is
            // corrupt or was read out of order.
            if (ids.Count != markerIds.Count || ids.Count != startPoses.Count)
            {
                throw new Exception(typeof(MultiMarkerMappingDataBlock).Name +
                                    ": failed to decompress, number of mapping ids and marker ids or positions " +
                                    "are different");
            }

            if ((cf & CompressedFields.Length) > 0)
            {
                lengths = ListCompressor.Decompress<double>(s).ToList();
                if (ids.Count != lengths.Count)
                {
                    throw new Exception(typeof(MultiMarkerMappingDataBlock).Name +
                                        ": failed to decompress, number of mapping ids and lengths " +
                                        "are different");
                }
            }

            if ((cf & CompressedFields.Name) > 0)
            {
                names = ListCompressor.Decompress<ByteString>(s).Select(x => x.ToString()).ToList();
                if (ids.Count != names.Count)
                {
                    throw new Exception(typeof(MultiMarkerMappingDataBlock).Name +
                                        ": failed to decompress, number of mapping ids and names " +
                                        "are different");
                }
            }

            if ((cf & CompressedFields.MappingQualifiers) > 0)
            {
                qualifiers = new List<IDictionary<string, string>>();
                List<int> qualifiersCounts = ListCompressor.Decompress<int>(s).ToList();
                List<string> vStrings = ListCompressor.Decompress<ByteString>(s)
                    .Select(x => x.ToString()).ToList();
                // j walks the flat string list two at a time, so each mapping consumes 2 × count
                // strings. A count of 0 yields a null dictionary, so an empty qualifier dictionary
                // comes back as null.
                int j = 0;
                foreach (int count in qualifiersCounts)
                {
                    IDictionary<string, string> q = null;
                    if (count > 0)
                    {
                        q = new Dictionary<string, string>(count);
                        for (int i = 0; i < count; i++)
                        {
                            q.Add(vStrings[j], vStrings[j + 1]);
                            j += 2;
                        }
                    }

                    qualifiers.Add(q);
                }

                if (ids.Count != qualifiers.Count)
                {
                    throw new Exception(typeof(MultiMarkerMappingDataBlock).Name +
                                        ": failed to decompress, number of mapping ids and names " +
                                        "are different");
                }
            }

            if ((cf & CompressedFields.Score) > 0)
            {
                // Only the value list is checked against the id count; the flags are indexed in
                // step with the values below.
                List<bool> flags = ListCompressor.Decompress<int>(s).Select(x => x != 0).ToList();
                List<double> vs = ListCompressor.Decompress<double>(s).ToList();
                if (ids.Count != vs.Count)
                {
                    throw new Exception(typeof(MultiMarkerMappingDataBlock).Name +
                                        ": failed to decompress, number of mapping ids and scores " +
                                        "are different");
                }
                
                scores = new List<double?>(vs.Count);
                // A zero flag turns the 0.0 filler back into null.
                for (int i = 0; i < vs.Count; i++) scores.Add(flags[i] ? vs[i] : null);
            }

            for (int i = 0; i < ids.Count; i++)
            {
                MarkerMappingSimple m = new MarkerMappingSimple()
                {
                    MappingId = ids[i],
                    MarkerId = markerIds[i],
                    StartPos = startPoses[i],
                };

                // A field whose section is absent keeps the MarkerMappingSimple default.
                if (lengths != null) m.Length = lengths[i];
                if (names != null) m.Name = names[i];
                if (qualifiers != null) m.MappingQualifiers = qualifiers[i];
                if (scores != null) m.Score = scores[i];

                mappings.Add(m);
            }

            // ToDictionary would throw on a repeated mapping id; ids written from dictionary keys
            // are unique.
            result.MarkerMappings = mappings.ToDictionary(m => m.MappingId);

            // When this section is not read, MarkersDuplicatedWithinTrack keeps whatever value it
            // already had.
            if (version > 0 && (cf & CompressedFields.DuplicateMarkers) > 0)
            {
                List<NumId> dupIds = ListCompressor.Decompress<long>(s).Select(x => new NumId(x)).ToList();
                List<int> dupCounts = ListCompressor.Decompress<int>(s).ToList();
                result.MarkersDuplicatedWithinTrack = new Dictionary<NumId, int>(dupIds.Count);
                for (int i = 0; i < dupIds.Count; i++)
                    result.MarkersDuplicatedWithinTrack.Add(dupIds[i], dupCounts[i]);
            }
        }

        /// <summary>
        /// Compares the dictionaries as they are currently held; neither block is decompressed
        /// first.
        /// </summary>
        public override bool Equals(ICompressedDataBlock obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type match is required, so a derived type never compares equal.
            if (obj.GetType() != typeof(MultiMarkerMappingDataBlock)) return false;
            if (!EqualsMemberwise(obj as CompressedDataBlockBase)) return false;

            MultiMarkerMappingDataBlock o = (MultiMarkerMappingDataBlock) obj;
            return QualaraUtil.DisctionariesEqual(MarkerMappings, o.MarkerMappings) &&
                   QualaraUtil.DisctionariesEqual(MarkersDuplicatedWithinTrack, o.MarkersDuplicatedWithinTrack);
        }

        /// <summary>
        /// Combines the base hash with order-based hashes of both dictionaries using multiplier
        /// 397; unchecked lets the arithmetic wrap instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();
            unchecked
            {
                hashCode = (hashCode * 397) ^ (MarkerMappings?.GetOrderedHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (MarkersDuplicatedWithinTrack?.GetOrderedHashCode() ?? 0);
            }

            return hashCode;
        }

        /// <summary>
        /// Each mapping is cloned and re-keyed by its MappingId, and the duplicate counts are
        /// copied into a new dictionary, so changing the clone's collections does not touch this
        /// block's collections.
        /// </summary>
        public override object Clone()
        {
            MultiMarkerMappingDataBlock p = new MultiMarkerMappingDataBlock();
            CopyBasePropertiesTo(p);
            IDictionary<NumId, MarkerMappingSimple> ms = null;
            if (MarkerMappings != null)
                ms = MarkerMappings.Values.Select(v => (MarkerMappingSimple) v.Clone()).ToDictionary(v => v.MappingId);
            
            p.MarkerMappings = ms;
            p.MarkersDuplicatedWithinTrack = 
                MarkersDuplicatedWithinTrack != null ? 
                    new Dictionary<NumId, int>(MarkersDuplicatedWithinTrack) : 
                    null;
            
            return p;
        }

        /// <summary>
        /// Does not decompress; gives null while the block holds only its byte form.
        /// </summary>
        public IEnumerable<MarkerMappingSimple> GetDecompressedMappings()
        {
            return MarkerMappings?.Values;
        }

        /// <summary>
        /// Counts keyed by NumId; the encoder keeps only entries whose count is greater than 1.
        /// </summary>
        public IDictionary<NumId, int> MarkersDuplicatedWithinTrack { get; set; }
    }
}
