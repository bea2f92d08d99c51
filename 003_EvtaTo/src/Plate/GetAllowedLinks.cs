using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Db;
using ServiceStack;
using EvtaTo.Rest;

namespace EvtaTo.Plate {
    /// <summary>
    /// Gets the set of map IDs which are allowed to be linked by the requested map set
    /// </summary>
    [Api("Retrieves the names of all tracks that are linked for the given two maps, either by annotation-to-annotation or marker-to-annotation links.")]
    [Route("/link/maps/")]
    [Route("/link/maps/{FromMapId}/{ToMapId}")]
    [DataContract]
    public class GetAllowedLinks {
        /// <summary>
        /// The from map ID. Can be either a map or a map set ID.
        /// </summary>
        [DataMember(Order = 1)]
        public NumId FromMapId { get; set; }

        /// <summary>
        /// The to map ID. Can be either a map or a map set ID.
        /// </summary>
        [DataMember(Order = 2)]
        public NumId ToMapId { get; set; }
    }

    /// <summary>
    /// Response for GetAllowedLinks, listing pairs of linked tracks rather than names.
    /// </summary>
    [DataContract]
    public class GetAllowedLinksResponse : IApiResponse {
        /// <summary>
        /// Order 1 is kept for the error status, as in the other responses.
        /// </summary>
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Takes a pair of numbers, where the first number is the from track ID, and the second number is the to track ID.
        /// </summary>
        [DataMember(Order = 2)]
        public ICollection<KeyValuePair<NumId, NumId>> LinkedTrackIds { get; set; }
        
    }
}
