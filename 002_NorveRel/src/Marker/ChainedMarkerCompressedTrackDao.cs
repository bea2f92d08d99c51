/*
 * Marker compressed-track lookups implementing IMarkerCompressedTrackDao over a chain of other
 * such daos given to the constructor. Each method wraps its call in a lambda and passes it with
 * PrimaryOnly to the inherited Execute, so the base class decides which dao answers; arguments
 * pass through unchanged.
 */
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.CompressedDataBlock;

namespace NorveRel.Marker
{
	public class ChainedMarkerCompressedTrackDao : ChainedDao<IMarkerCompressedTrackDao>, IMarkerCompressedTrackDao
	{
		public ChainedMarkerCompressedTrackDao(params IMarkerCompressedTrackDao[] daos)
			: base(daos)
		{
		}

		public bool CanLoadCompressedMarkers()
		{
			return Execute(d => d.CanLoadCompressedMarkers(), PrimaryOnly);
		}

		public IList<CompressedDataBlocksPack> GetCompressedDataForTrack(NumId mapSetId, NumId trackId, IList<NumId> excludePackIds)
		{
			return Execute(d => d.GetCompressedDataForTrack(mapSetId, trackId, excludePackIds), PrimaryOnly);
		}

		public IList<CompressedDataBlocksPack> GetCompressedDataForTracksWithName(NumId mapSetId, string trackName, IList<NumId> excludePackIds)
		{
			return Execute(d => d.GetCompressedDataForTracksWithName(mapSetId, trackName, excludePackIds), PrimaryOnly);
		}

	}
}
