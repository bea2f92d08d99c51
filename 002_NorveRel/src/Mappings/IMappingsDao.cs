/*
 * Adds lookups of mapping ids by marker, QTL, run or track ids to the mapping writer operations.
 * The run and track lookups take optional sets, which are null by default.
 */
using System.Collections.Generic;

using Qualara.Db;

using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.Mappings
{
    public interface IMappingsDao : IMappingsWriterDao, IDao
    {
        IList<NumId> SelectMappingIds(IList<NumId> markerIds);
        IList<NumId> SelectMappingIdsByQtlIds(IList<NumId> qtlIds);
        IList<NumId> SelectMappingIdsByRunId(NumId runId, ISet<NumId> foundMarkers = null, ISet<NumId> foundTracks = null);
        IList<NumId> SelectMappingIdsByTrackIds(IList<NumId> trackIds, ISet<NumId> foundMarkers = null);
    }
}
