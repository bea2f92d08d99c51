using System;
using Qualara.Db;
using Qualara.DataStore;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.MultiMap
{
    /// <summary>
    /// Identifies a variety line (a track) for loading: its id, track type, distance unit and
    /// whether legacy connector data may be used. Two keys are equal when all four agree.
    /// </summary>
    public class VarietyLineKey : IEquatable<VarietyLineKey>, IItemKey
    {
        public NumId LineId { get; set; }
        public TrackType TrackType { get; set; }
        public DistanceUnitTypes DistanceUnit { get; set; } = DistanceUnitTypes.UNKNOWN_DU;
        public bool IsLegacy { get; set; }

        public VarietyLineKey()
        {
        }

        public VarietyLineKey(NumId lineId, TrackType trackType, DistanceUnitTypes distanceUnit, bool isLegacy = false)
        {
            LineId = lineId;
            TrackType = trackType;
            DistanceUnit = distanceUnit;
            IsLegacy = isLegacy;
        }

        public VarietyLineKey(IVarietyLine line) : this(line, line.IsLegacy)
        {
        }

        public VarietyLineKey(IVarietyLine line, bool isLegacy)
            : this(line.LineId, line.TrackType, line.DistanceUnit, isLegacy)
        {
        }

        /// <summary>
        /// A copy whose unknown track type and distance unit are replaced by the given defaults.
        /// </summary>
        public VarietyLineKey ApplyTrackType(TrackType defaultType, DistanceUnitTypes defaultDistanceUnit)
        {
            return new VarietyLineKey(LineId, TrackType == TrackType.Unknown ? defaultType : TrackType,
                DistanceUnit == DistanceUnitTypes.UNKNOWN_DU ? defaultDistanceUnit : DistanceUnit, IsLegacy);
        }

        public bool Equals(VarietyLineKey other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return LineId.Equals(other.LineId) && TrackType == other.TrackType
                   && DistanceUnit == other.DistanceUnit && IsLegacy == other.IsLegacy;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as VarietyLineKey);
        }

        public override int GetHashCode()
        {
            return ((LineId.GetHashCode() * 397 ^ (int) TrackType) * 397 ^ (int) DistanceUnit) * 397 ^ (IsLegacy ? 1 : 0);
        }

        public override string ToString()
        {
            return $"{LineId}:{TrackType}:{DistanceUnit}{(IsLegacy ? ":legacy" : "")}";
        }

        public string ToKeyString() => ToString();
    }

    /// <summary>
    /// A line found related to a reference line, with the count of features that the two share.
    /// </summary>
    public class RelatedLinePair
    {
        public IVarietyLine Line { get; set; }
        public int? RelatedFeatureCount { get; set; }
        public string Analysis { get; set; }
        public bool IsNewReference { get; set; }
    }
}
