/*
 * Request for connector points between two maps, each side given by a map id plus a track name, a
 * track id and an optional track type, and a response listing System.Drawing PointF values. The
 * route has no placeholders, so every field arrives in the query string or body.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Common;
using Qualara.Db;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tree;
using EvtaTo.Rest;

using ServiceStack;
using System.Drawing;

namespace EvtaTo.Tree
{
    /// <summary>
    /// Return list of points for each connector between given maps and tracks.
    /// The tracks are identified by their names.
    /// </summary>
    [Api("Return list of points for each connector between given maps and tracks. The tracks are identified by their names. ")]
    [Route("/linkedcoords")]
    [DataContract]
    public class GetLinkedCoords
    {
        /// <summary>
        /// The X and Y members form parallel pairs, one per side, and each pair takes adjacent
        /// Order values, starting with MapIdX at 1 and MapIdY at 2.
        /// </summary>
        [DataMember(Order = 1)]
        public NumId MapIdX { get; set; }

        [DataMember(Order = 2)]
        public NumId MapIdY { get; set; }

        [DataMember(Order = 3)]
        public string TrackNameX { get; set; }

        [DataMember(Order = 4)]
        public string TrackNameY { get; set; }

        [DataMember(Order = 5)]
        public NumId TrackIdX { get; set; }

        [DataMember(Order = 6)]
        public NumId TrackIdY { get; set; }

        /// <summary>
        /// Nullable, so leaving the type out stays distinct from sending any TrackType value.
        /// </summary>
        [DataMember(Order = 7)]
        public TrackType? TrackTypeX { get; set; }

        [DataMember(Order = 8)]
        public TrackType? TrackTypeY { get; set; }
    }

    [DataContract]
    public class GetLinkedCoordsResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ServiceStack.ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IList<PointF> Results { get; set; }
    }
}
