/*
 * Identifies an ortholog record by its ID, its from and to map-set track keys and an inclusive
 * track-ID range on each side, so that it can serve as a cache key. Equals compares every one of
 * these fields, but GetHashCode uses only the ID. Keys that share an ID but differ in tracks or
 * ranges therefore fall into the same hash bucket and are told apart by Equals. WriteBytes and
 * ReadBytes must stay in step, field for field.
 */
using System;
using System.Linq;
using NorveRel.CommonModels;
using Qualara.Common;
using NorveRel.Orth;
using static NorveRel.CommonModels.Maps;
using Qualara.Db;
using Qualara.Cache.Object;
using Qualara.DataStore;
using Qualara.IO;

namespace NorveRel.MultiMap
{
    /// <summary>
    /// UID for the <see cref="MultiMapOrthologRecordKey"/> associated with an ortholog record.
    /// This is required for caching purposes.
    /// </summary>
    public class MultiMapOrthologRecordKey : IItemKey, ICloneable, IStreamSerializable, ISizeAware, IEquatable<MultiMapOrthologRecordKey>
    {
        public NumId MultiMapOrthologId { get; set; }
        
        public MapSetTrackKey FromMapSetTrack { get; set; }
        
        public MapSetTrackKey ToMapSetTrack { get; set; }

        public NumId FromTrackIdMin { get; set; }

        public NumId FromTrackIdMax { get; set; }

        public NumId ToTrackIdMin { get; set; }

        public NumId ToTrackIdMax { get; set; }

        /// <summary>
        /// Both bounds are inclusive: with FromTrackIdMin 10 and FromTrackIdMax 20, IDs 10 and 20
        /// are in range and 21 is not.
        /// </summary>
        public bool IsTrackIdInFromRange(NumId trackId){ return trackId >= FromTrackIdMin && trackId <= FromTrackIdMax; }
        
        public bool IsTrackIdInToRange(NumId trackId){ return trackId >= ToTrackIdMin && trackId <= ToTrackIdMax; }

        public string ToKeyString()
        {
            // A null track key is interpolated as an empty string, so a missing side shows up as
            // "from=," or "to=," in the key.
            return $"MMORK:id={MultiMapOrthologId},from={FromMapSetTrack},to={ToMapSetTrack},fromtracks={FromTrackIdMin}-{FromTrackIdMax},totracks={ToTrackIdMin}-{ToTrackIdMax}";
        }

        public override string ToString(){ return ToKeyString(); }

        public object Clone()
        {
            var clone = (MultiMapOrthologRecordKey)MemberwiseClone();
            // The track keys are cloned so that changing them on the copy leaves the original
            // untouched; all other properties come from MemberwiseClone.
            clone.FromMapSetTrack = (MapSetTrackKey)FromMapSetTrack?.Clone();
            clone.ToMapSetTrack = (MapSetTrackKey)ToMapSetTrack?.Clone();
            return clone;
        }

        public override bool Equals(object obj)
        {
            var objTyped = obj as MultiMapOrthologRecordKey;
            return objTyped != null && Equals(objTyped);
        }

        public override int GetHashCode()
        {
            // Hashing only the ID is consistent with Equals, because two keys that are equal
            // always share the same ID.
            return MultiMapOrthologId.GetHashCode();
        }

        public bool Equals(MultiMapOrthologRecordKey key)
        {
            // The null-conditional with ?? treats two null track keys as equal, and a null key
            // against a non-null one as unequal.
            return key != null
                   && MultiMapOrthologId.Equals(key.MultiMapOrthologId)
                   && (FromMapSetTrack?.Equals(key.FromMapSetTrack) ?? key.FromMapSetTrack == null)
                   && (ToMapSetTrack?.Equals(key.ToMapSetTrack) ?? key.ToMapSetTrack == null)
                   && FromTrackIdMin.Equals(key.FromTrackIdMin)
                   && FromTrackIdMax.Equals(key.FromTrackIdMax)
                   && ToTrackIdMin.Equals(key.ToTrackIdMin)
                   && ToTrackIdMax.Equals(key.ToTrackIdMax);
        }

        /// <summary>
        /// The estimate is 1 byte, plus each present track key's own estimate, plus 40 bytes (8 ×
        /// 5) for the five NumId properties.
        /// </summary>
        public int EstimatedSizeBytes => 1 + (FromMapSetTrack?.EstimatedSizeBytes ?? 0) + (ToMapSetTrack?.EstimatedSizeBytes ?? 0) + 8 * 5;

        public void WriteBytes(System.IO.Stream stream)
        {
            SerializationUtils.WriteNumId(stream, MultiMapOrthologId);
            // A presence byte of 0 for null or 1 otherwise comes before each track key, so that
            // ReadBytes can restore nulls.
            stream.WriteByte(FromMapSetTrack == null ? (byte)0 : (byte)1);
            FromMapSetTrack?.WriteBytes(stream);
            stream.WriteByte(ToMapSetTrack == null ? (byte)0 : (byte)1);
            ToMapSetTrack?.WriteBytes(stream);
            SerializationUtils.WriteNumId(stream, FromTrackIdMin);
            SerializationUtils.WriteNumId(stream, FromTrackIdMax);
            SerializationUtils.WriteNumId(stream, ToTrackIdMin);
            SerializationUtils.WriteNumId(stream, ToTrackIdMax);
        }

        public void ReadBytes(System.IO.Stream stream)
        {
            MultiMapOrthologId = SerializationUtils.ReadNumId(stream);
            // Any nonzero flag means a key follows; an existing key instance is reused and
            // overwritten in place, and a new one is created only when the property is null.
            if (stream.ReadByte() != 0)
            {
                if (FromMapSetTrack == null) FromMapSetTrack = new MapSetTrackKey();
                FromMapSetTrack.ReadBytes(stream);
            }
            else
            {
                FromMapSetTrack = null;
            }
            if (stream.ReadByte() != 0)
            {
                if (ToMapSetTrack == null) ToMapSetTrack = new MapSetTrackKey();
                ToMapSetTrack.ReadBytes(stream);
            }
            else
            {
                ToMapSetTrack = null;
            }
            // The four range bounds are read in the same order in which WriteBytes wrote them.
            FromTrackIdMin = SerializationUtils.ReadNumId(stream);
            FromTrackIdMax = SerializationUtils.ReadNumId(stream);
            ToTrackIdMin = SerializationUtils.ReadNumId(stream);
            ToTrackIdMax = SerializationUtils.ReadNumId(stream);
        }
    }
}
