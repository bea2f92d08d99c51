/*
 * Checks whether compressed markers can be loaded, and returns compressed data packs for one track
 * or for all tracks with a given name in a map set, taking a list of pack ids to exclude.
 */
using System.Collections.Generic;

using Qualara.Db;

using static NorveRel.CommonModels.Maps;
using NorveRel.CompressedDataBlock;

namespace NorveRel.Marker
{
    public interface IMarkerCompressedTrackDao : IDao
    {
        bool CanLoadCompressedMarkers();

        IList<CompressedDataBlocksPack> GetCompressedDataForTrack(NumId mapSetId, NumId trackId, IList<NumId> excludePackIds);

        IList<CompressedDataBlocksPack> GetCompressedDataForTracksWithName(NumId mapSetId, string trackName, IList<NumId> excludePackIds);
    }
}
