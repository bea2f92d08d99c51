/*
 * Declares the track-level lookups: option lists, one track's map info, distinct qualifier values
 * on a track's markers or mappings, a marker search, and a label for each track type.
 */
using System.Collections.Generic;
using Qualara.Collections.Generic;
using Qualara.Db;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.Tracks
{
    /// <summary>
    /// The calls that ChainedTrackDao hands on along its chain.
    /// </summary>
    public interface ITrackDao : IDao
    {
        IList<TrackOptions> LoadTrackOptions();
        IList<SearchOptions> LoadSearchOptions();
        TrackMapInfo LoadTrackMapInfo(NumId trackId);
        IList<string> GetMarkerQualifierValues(NumId trackId, string qualifier);
        IList<string> GetMappingQualifierValues(NumId trackId, string qualifier);
        /// <summary>
        /// Returns marker ids; the marker and mapping qualifier filters are separate lists of
        /// string keys, each with a list of values, and isBp is passed on as given.
        /// </summary>
        IList<NumId> QueryMarkers(NumId trackId, ICollection<string> markerNames, IEnumerable<string> markerTypes, IEnumerable<NumId> sourceOrganism, IEnumerable<KeyValuePair<string, List<string>>> qualifiers, IEnumerable<KeyValuePair<string, List<string>>> mappingQualifiers, IList<string> markerSources, bool isBp);
        IDictionary<TrackType, string> GetTrackTypeDescriptions();
    }
}
