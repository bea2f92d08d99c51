/*
 * Implements ITrackDao by forwarding every call, wrapped as a lambda over a single ITrackDao, to
 * the inherited ChainedDao.Execute together with the value 5. The DAOs passed to the constructor
 * are handed to the ChainedDao base, which decides how they are used. No method adds logic of its
 * own: each result is whatever Execute returns for the lambda.
 */
using System.Collections.Generic;
using Qualara.Collections.Generic;
using Qualara.Db;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.Tracks
{
    public class ChainedTrackDao : ChainedDao<ITrackDao>, ITrackDao
    {
        /// <summary>
        /// The params array goes unchanged to the base constructor, so the order of the DAOs given
        /// here is the order the base class holds them in.
        /// </summary>
        public ChainedTrackDao(params ITrackDao[] daos) : base(daos)
        {
        }

        public IList<TrackOptions> LoadTrackOptions()
        {
            return Execute(d => d.LoadTrackOptions(), 5);
        }

        public IList<SearchOptions> LoadSearchOptions()
        {
            return Execute(d => d.LoadSearchOptions(), 5);
        }

        public TrackMapInfo LoadTrackMapInfo(NumId trackId)
        {
            return Execute(d => d.LoadTrackMapInfo(trackId), 5);
        }

        public IList<string> GetMarkerQualifierValues(NumId trackId, string qualifier)
        {
            return Execute(d => d.GetMarkerQualifierValues(trackId, qualifier), 5);
        }

        public IList<string> GetMappingQualifierValues(NumId trackId, string qualifier)
        {
            return Execute(d => d.GetMappingQualifierValues(trackId, qualifier), 5);
        }

        public IList<NumId> QueryMarkers(NumId trackId, ICollection<string> markerNames, IEnumerable<string> markerTypes,
            IEnumerable<NumId> sourceOrganism, IEnumerable<KeyValuePair<string, List<string>>> qualifiers, IEnumerable<KeyValuePair<string, List<string>>> mappingQualifiers, IList<string> markerSources, bool isBp)
        {
            // All eight query arguments are captured by the lambda, so every DAO Execute invokes
            // receives the same filter objects.
            return Execute(d => d.QueryMarkers(trackId, markerNames, markerTypes, sourceOrganism, qualifiers, mappingQualifiers, markerSources, isBp), 5);
        }

        public IDictionary<TrackType, string> GetTrackTypeDescriptions()
        {
            return Execute(d => d.GetTrackTypeDescriptions(), 5);
        }
    }
}
