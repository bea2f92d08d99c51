/*
 * Holds the relation sets between two map sets under one record key, as a single compressed set, a
 * compressed multi-set container, or both, and answers queries by track or track pair. Each query
 * checks SingleSet first and then defers to MultiSetContainer, so results from both are combined.
 * The type also writes and reads itself on a stream behind a fixed header and two presence flags,
 * estimates its size for caching, and reports a fixed cache category.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Qualara.Cache.Object;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using NorveRel.CommonModels;
using NorveRel.Orth;
using NorveRel.Version;

namespace NorveRel.MultiMap {
    ///<summary>
    /// Container for storing the results of a relation query (ie between sets of tracks across multiple
    /// maps) between two mapsets, along with any extra data needed.
    ///
    /// The actual results are either:
    ///  * a single normal or compressed relation set, if there is only one,
    ///  * a compressed container of normal and/or compressed sets if there are multiple.
    ///
    ///</summary>
    public class MultiMapRelationResult : IStreamSerializable, ISizeAware, IHasCacheCategory {
        /// <summary>
        /// Four-byte marker written first and checked by ReadBytes; a mismatch throws
        /// FormatException.
        /// </summary>
        private static readonly byte[] StreamMagicHeader = { (byte)'M', (byte)'S', (byte)'R', 0x00 };
        /// <summary>
        /// Shared version descriptor; CacheCategory is derived from it, so every instance reports
        /// the same category.
        /// </summary>
        public static readonly DataVersion DATA_VERSION = new DataVersion
        {
            MapSetId = Qualara.Db.NumId.INVALID_ID,
            Category = DataVersionCategory.ORTHOLOG_BLOCK,
            Key = string.Empty
        };
        
        public MultiMapOrthologRecordKey Key { get; set; }
        public int Count { get; set; }
        public string Analysis { get; set; }
        
        public bool HasRelationInfoOnly { get; set; }
        
        public CompressedTrackRelationSet SingleSet { get; set; }
        
        public OrthMultiRelationSetCompressedContainer MultiSetContainer { get; set; }
        
        public MapSetItem FromMapSet { get; set; }
        public MapSetItem ToMapSet { get; set; }
        
        public IDictionary<NumId, IVarietyLine> TrackDetails { get; set; }

        /// <summary>
        /// True only when the single set is present and no container is.
        /// </summary>
        public bool IsSingleSetOnly => SingleSet != null && MultiSetContainer == null;

        /// <summary>
        /// MemberwiseClone shares Key, the map sets and scalar values; the two sets and each track
        /// detail value are replaced by their own Clone results.
        /// </summary>
        public MultiMapRelationResult Clone()
        {
            MultiMapRelationResult result = (MultiMapRelationResult)MemberwiseClone();

            result.SingleSet = SingleSet?.Clone();
            result.MultiSetContainer = MultiSetContainer?.Clone();
            result.TrackDetails = TrackDetails == null
                                      ? null
                                      : TrackDetails.ToDictionary(x => x.Key, x => (IVarietyLine)x.Value.Clone());

            return result;
        }

        /// <summary>
        /// Lazy: yields the single set's info first, then the container's set infos.
        /// </summary>
        public IEnumerable<ITrackRelationInfo> GetTrackRelationInfos()
        {
            if (SingleSet != null)
            {
                yield return new TrackRelationInfo
                {
                    FromTrackId = SingleSet.FromTrackId,
                    ToTrackId = SingleSet.ToTrackId,
                    Count = SingleSet.Count,
                    Analysis = SingleSet.Analysis
                };
            }

            if (MultiSetContainer != null)
            {
                foreach (ITrackRelationInfo info in MultiSetContainer.GetSetsInfo())
                {
                    yield return info;
                }
            }
        }

        /// <summary>
        /// Keeps infos with trackId at either end.
        /// </summary>
        public IEnumerable<ITrackRelationInfo> GetTrackRelationInfos(NumId trackId)
        {
            foreach (ITrackRelationInfo info in GetTrackRelationInfos())
            {
                if (info.FromTrackId == trackId || info.ToTrackId == trackId)
                {
                    yield return info;
                }
            }
        }

        /// <summary>
        /// Null or empty trackIdPairs yield nothing; otherwise an info is kept when any pair
        /// matches its key through EqualsOrSwapped.
        /// </summary>
        public IEnumerable<ITrackRelationInfo> GetTrackRelationInfos(ICollection<TrackRelationKey> trackIdPairs)
        {
            if (trackIdPairs != null)
            {
                if (!trackIdPairs.Any())
                {
                    yield break;
                }

                foreach (ITrackRelationInfo info in GetTrackRelationInfos())
                {
                    TrackRelationKey key = new TrackRelationKey(info.FromTrackId, info.ToTrackId);
                    if (trackIdPairs.Any(p => p.EqualsOrSwapped(key)))
                    {
                        yield return info;
                    }
                }
            }
        }

        /// <summary>
        /// Same order as GetTrackRelationInfos: the single set first, then the container's sets.
        /// </summary>
        public IEnumerable<TrackRelationSetResult> ExtractAllSets()
        {
            if (SingleSet != null)
            {
                yield return new TrackRelationSetResult(SingleSet);
            }

            if (MultiSetContainer != null)
            {
                foreach (var set in MultiSetContainer.ExtractAllSets())
                {
                    yield return set;
                }
            }
        }

        /// <summary>
        /// The single set is matched on either end; the container does its own filtering.
        /// </summary>
        public IEnumerable<TrackRelationSetResult> ExtractSets(NumId trackId)
        {
            if (SingleSet != null)
            {
                if (SingleSet.FromTrackId == trackId || SingleSet.ToTrackId == trackId)
                {
                    yield return new TrackRelationSetResult(SingleSet);
                }
            }

            if (MultiSetContainer != null)
            {
                foreach (var set in MultiSetContainer.ExtractSets(trackId))
                {
                    yield return set;
                }
            }
        }

        /// <summary>
        /// Checks the single set in both orientations, then asks the container; returns null when
        /// the single set does not match and there is no container.
        /// </summary>
        public TrackRelationSetResult ExtractSet(NumId trackId, NumId otherTrackId)
        {
            if (SingleSet != null)
            {
                if ( (SingleSet.FromTrackId == trackId && SingleSet.ToTrackId == otherTrackId) ||
                    (SingleSet.FromTrackId == otherTrackId && SingleSet.ToTrackId == trackId) )
                {
                    return new TrackRelationSetResult(SingleSet);
                }
            }

            return MultiSetContainer?.ExtractSet(trackId, otherTrackId);
        }

        /// <summary>
        /// Null or empty pairs yield nothing, as in GetTrackRelationInfos.
        /// </summary>
        public IEnumerable<TrackRelationSetResult> ExtractSets(ICollection<TrackRelationKey> trackIdPairs)
        {
            if (trackIdPairs != null)
            {
                if (!trackIdPairs.Any())
                {
                    yield break;
                }

                if (SingleSet != null)
                {
                    TrackRelationKey setKey = new TrackRelationKey(SingleSet.FromTrackId, SingleSet.ToTrackId);
                    if (trackIdPairs.Any(p => p.EqualsOrSwapped(setKey)))
                    {
                        yield return new TrackRelationSetResult(SingleSet);
                    }
                }

                if (MultiSetContainer != null)
                {
                    foreach (var set in MultiSetContainer.ExtractSets(trackIdPairs))
                    {
                        yield return set;
                    }
                }
            }
        }

        //
        // IStreamSerializable
        //

        public int EstimatedSizeBytes =>
            StreamMagicHeader.Length + 4 + (4 + (Analysis?.Length ?? 0)) + 2 +
            (SingleSet?.EstimatedSizeBytes ?? 0) + (MultiSetContainer?.EstimatedSizeBytes ?? 0);

        /// <summary>
        /// Layout: header, key, Count, Analysis, one presence byte per set (1 present, 0 absent),
        /// then the present sets in that order. HasRelationInfoOnly, the map sets and TrackDetails
        /// are not written.
        /// </summary>
        public void WriteBytes(Stream outputStream)
        {
            outputStream.WriteBuffer(StreamMagicHeader);
            Key.WriteBytes(outputStream);
            outputStream.WriteInt32(Count);
            outputStream.WriteString(Analysis);
            int hasSingle = SingleSet == null ? 0 : 1;
            int hasMulti = MultiSetContainer == null ? 0 : 1;
            outputStream.WriteByte((byte)hasSingle);
            outputStream.WriteByte((byte)hasMulti);
            SingleSet?.WriteBytes(outputStream);
            MultiSetContainer?.WriteBytes(outputStream);
        }

        /// <summary>
        /// Must read fields in exactly the order WriteBytes wrote them; an existing Key is reused
        /// and filled from the stream.
        /// </summary>
        public void ReadBytes(Stream inputStream)
        {
            var magicHeader = new byte[StreamMagicHeader.Length];
            inputStream.ReadBuffer(magicHeader);
            if (!StreamMagicHeader.SequenceEqual(magicHeader))
            {
                throw new FormatException(
                    $"Mismatched stream header when reading {typeof(OrthMultiRelationSetCompressedContainer).Name}");
            }

            if (Key == null)
            {
                Key = new MultiMapOrthologRecordKey();
            }

            Key.ReadBytes(inputStream);

            Count = inputStream.ReadInt32();
            Analysis = inputStream.ReadString();
            
            // A non-zero flag means that set follows; a set whose flag is zero keeps whatever
            // value the instance already had.
            byte hasSingle = (byte)inputStream.ReadByte();
            byte hasMulti = (byte)inputStream.ReadByte();
            
            if (hasSingle != 0)
            {
                SingleSet = new CompressedTrackRelationSet();
                SingleSet.ReadBytes(inputStream);
            }

            if (hasMulti != 0)
            {
                MultiSetContainer = new OrthMultiRelationSetCompressedContainer();
                MultiSetContainer.ReadBytes(inputStream);
            }
        }

        //
        // IHasCacheCategory
        //

        public string CacheCategory
        {
            get => DATA_VERSION.ToCacheCategoryString();
            // Setter ignored; the category always comes from DATA_VERSION.
            set { } //ignore
        }
    }
}
