using System.Collections;
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;

namespace NorveRel.Plate {
    /// <summary>
    /// A TrackData object which deals with buffering markers on a track (from loaded gene or two dimensional array data set)
    /// </summary>
    public interface IMarkerTrackData : ITrackData {
        /// <summary>
        /// The markers buffered for the track.
        /// </summary>
        IList<MarkerIntervalModel> Markers { get; }
        /// <summary>
        /// Ids of markers that appear more than once.
        /// </summary>
        ICollection<NumId> DuplicateMarkerIds { get; }
    }

}
