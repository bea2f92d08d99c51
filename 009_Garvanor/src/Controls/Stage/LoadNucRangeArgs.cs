/*
 * Carries a track model and the fragment intervals whose nucleotide ranges should be loaded for
 * it.
 */
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Garvanor.Tracks;

namespace Garvanor.Controls.Stage
{
	/// <summary>
	/// Arguments used to request nucleotide ranges for a track.
	/// </summary>
	internal struct LoadNucRangeArgs
	{
		public readonly TrackModel TrackModel;
		public readonly IList<Interval> Fragments;
		public readonly NumId MapId;
		public readonly NumId TrackId;

		public LoadNucRangeArgs( TrackModel trackModel,
								 IList<Interval> fragments )
		{
			TrackModel = trackModel;
			// A track model without a map model gets NumId.INVALID_ID instead of a map id, and a
			// null TrackId is replaced the same way.
			MapId = trackModel.MapModel == null ? NumId.INVALID_ID : trackModel.MapModel.MapId;
			TrackId = trackModel.TrackId == null ? NumId.INVALID_ID : trackModel.TrackId.Value;
			// The list reference is stored as given.
			Fragments = fragments;
		}
	}
}
