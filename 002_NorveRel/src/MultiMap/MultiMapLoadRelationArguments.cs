using System.Collections.Generic;
using System.Linq;
using Qualara.Cache;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Orth;
using NorveRel.CommonModels;
using Qualara.DataStore;
using JetBrains.Annotations;

namespace NorveRel.MultiMap
{
    /// <summary>
    /// Arguments class for loading among Multi-Map pairs.
    /// </summary>
    public class MultiMapLoadRelationArguments : IItemKey
    {
        /// <summary>
        /// MapSet Track configuration for pairing Tracks from.
        /// </summary>
        [NotNull] public MapSetTrackKey FromMapSetTrack { get; set; }

        /// <summary>
        /// When null, the arguments describe a from-side-only request, as HaveBothFromAndToParts
        /// shows.
        /// </summary>
        public MapSetTrackKey ToMapSetTrack { get; set; }

        public ICollection<TrackRelationKey> TrackPairs { get; set; }

        public NumId? FromTrackId { get; set; }

        public ICollection<NumId> ToTrackIds { get; set; }

        public ICollection<NumId> ToMapSetIds { get; set; }

        public ICollection<string> ToOrganisms { get; set; }

        public ICollection<string> ToTrackNames { get; set; }

        public ICollection<NumId> ExcludeMultiMapOrthologIds { get; set; }

        public bool SkipLoadingPairs { get; set; }

        public bool LoadTrackAndMapsetMetaData { get; set; }

        /// <summary>
        /// Hash of features to include on the from-side, or zero to include all.
        /// </summary>
        public long FromFeatureIdHash { get; set; }

        /// <summary>
        /// Hash of features to include on the to-side, or zero to include all.
        /// </summary>
        public long ToFeatureIdHash { get; set; }

        /// <summary>
        /// If true, only load LOBs which do not currently exist in cache.
        /// </summary>
        public bool OnlyNewLobs { get; set; }

        /// <summary>
        /// Copies this instance.
        /// </summary>
        public MultiMapLoadRelationArguments Clone()
        {
            // MemberwiseClone shares references, so the keys and every collection are replaced
            // with copies below. Edits to the clone then do not reach the original.
            var clone = (MultiMapLoadRelationArguments)MemberwiseClone();
            // FromMapSetTrack is cloned without a null check, so it must be set before Clone is
            // called.
            clone.FromMapSetTrack = (MapSetTrackKey)FromMapSetTrack.Clone();
            clone.ToMapSetTrack = (MapSetTrackKey)ToMapSetTrack?.Clone();
            // Collections are copied into HashSets, so duplicate entries are dropped and any order
            // is not kept.
            clone.TrackPairs = TrackPairs != null ? new HashSet<TrackRelationKey>(TrackPairs) : null;
            clone.ToTrackIds = ToTrackIds != null ? new HashSet<NumId>(ToTrackIds) : null;
            clone.ToMapSetIds = ToMapSetIds != null ? new HashSet<NumId>(ToMapSetIds) : null;
            clone.ToOrganisms = ToOrganisms != null ? new HashSet<string>(ToOrganisms) : null;
            clone.ToTrackNames = ToTrackNames != null ? new HashSet<string>(ToTrackNames) : null;
            clone.ExcludeMultiMapOrthologIds = ExcludeMultiMapOrthologIds != null ? new HashSet<NumId>(ExcludeMultiMapOrthologIds) : null;
            return clone;
        }

        public bool HaveBothFromAndToParts => ToMapSetTrack != null;

        /// <summary>
        /// Generalizes the request configuration key.
        /// </summary>
        [NotNull]
        public IItemKey GetGeneralRequestKey()
        {
            // The general key leaves out all filters and flags, so requests with the same track
            // configuration share it.
            if (HaveBothFromAndToParts) return new MapSetTrackToMapSetTrackKey(FromMapSetTrack, ToMapSetTrack);
            return FromMapSetTrack;
        }

        /// <summary>
        /// Returns whether filtering is applied by providing a track pair list (usually for single-track view) or ortholog ID list (AnyRelation),
        /// or protecting the display set (MaxRelation) view.
        /// </summary>
        public bool AnyExtraFilters()
        {
            // A track pair list counts as a filter only when the to-side is set.
            if (HaveBothFromAndToParts && TrackPairs?.Count > 0) return true;
            // ExcludeMultiMapOrthologIds, the flags and the feature hashes are not counted as
            // extra filters here.
            return FromTrackId.HasValue || ToTrackIds?.Count > 0 || ToMapSetIds?.Count > 0 || ToOrganisms?.Count > 0 || ToTrackNames?.Count > 0;
        }

        /// <summary>
        /// Methods for generating a unique key for a query configuration.
        /// </summary>
        public string ToKeyString()
        {
            return GetKeyString(true, true);
        }

        public string ToKeyStringIgnoringMetaFlag()
        {
            return GetKeyString(true, false);
        }

        /// <summary>
        /// Each field has a fixed label and a terminating ";", so an empty collection ("{}") and a
        /// null one produce the same text. The joined values follow enumeration order, so equal
        /// sets held in differently ordered collections may give different keys.
        /// </summary>
        private string GetKeyString(bool addSkipFlag, bool addMetaFlag)
        {
            var sb = new System.Text.StringBuilder();
            // This prefix keeps these keys apart from keys of other request types in a shared
            // cache.
            sb.Append("MMLoadRelationArgs!:");
            sb.Append("FromMapSetTrack:").Append(FromMapSetTrack.ToKeyString()).Append(";");
            sb.Append("ToMapSetTrack:");
            if (ToMapSetTrack != null) { sb.Append(ToMapSetTrack.ToKeyString()); }
            sb.Append(";");
            sb.Append("TrackPairs:{");
            if (TrackPairs != null)
            {
                sb.Append(string.Join(",", TrackPairs.Select(x => x.ToKeyString())));
            }
            sb.Append("};");
            sb.Append("FromTrackId:");
            if (FromTrackId.HasValue) { sb.Append(FromTrackId.Value); }
            sb.Append(";");
            sb.Append("ToTrackIds:{");
            if (ToTrackIds != null){ sb.Append(string.Join(",", ToTrackIds)); }
            sb.Append("};");
            sb.Append("ToMapSetIds:{");
            if (ToMapSetIds != null){ sb.Append(string.Join(",", ToMapSetIds)); }
            sb.Append("};");
            sb.Append("ToOrganisms:{");
            if (ToOrganisms != null){ sb.Append(string.Join(",", ToOrganisms)); }
            sb.Append("};");
            sb.Append("ToTrackNames:{");
            if (ToTrackNames != null){ sb.Append(string.Join(",", ToTrackNames)); }
            sb.Append("};");
            sb.Append("ExcludeMultiMapOrthologIds:{");
            if (ExcludeMultiMapOrthologIds != null){ sb.Append(string.Join(",", ExcludeMultiMapOrthologIds)); }
            sb.Append("};");
            if (addSkipFlag) { sb.Append("SkipLoadingPairs:").Append(SkipLoadingPairs).Append(";"); }
            // Leaving out the meta flag lets requests that differ only in metadata loading share
            // one key.
            if (addMetaFlag) { sb.Append("LoadTrackAndMapsetMetaData:").Append(LoadTrackAndMapsetMetaData).Append(";"); }
            // A hash of zero means no feature filter, so it is written as 0 like any other value.
            sb.Append("FromFeatureIdHash:").Append(FromFeatureIdHash).Append(";");
            sb.Append("ToFeatureIdHash:").Append(ToFeatureIdHash).Append(";");
            return sb.ToString();
        }
    }
}
