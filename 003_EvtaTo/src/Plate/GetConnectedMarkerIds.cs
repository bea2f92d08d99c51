using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Db;
using ServiceStack;
using EvtaTo.Rest;

namespace EvtaTo.Plate {
    /// <summary>
    /// Defines a request for <see cref="GetConnectedMarkerIdsResponse"/>
    /// </summary>
    [Api("Retrieves a list of marker IDs that are present on both tracks")]
    [Route("/link/markers-markers")]
    [Route("/link/markers-markers/{FromTrackId}/{ToTrackId}")]
    [DataContract]
    public class GetConnectedMarkerIds {
        /// <summary>
        /// The map A track
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        public NumId FromTrackId { get; set; }

        /// <summary>
        /// The map B track
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        public NumId ToTrackId { get; set; }

        /// <summary>
        /// If true, only test whether connected markers are available
        /// </summary>
        [ApiMember(Description = "If true, only test whether connected markers are available")]
        [DataMember(Order = 3, IsRequired = false)]
        public bool TestOnly { get; set; }
    }

    /// <summary>
    /// Encapsulates a response to a <see cref="GetConnectedMarkerIds"/> request
    /// </summary>
    [DataContract]
    public class GetConnectedMarkerIdsResponse : IApiResponse {
        /// <summary>
        /// Order 1 is kept for the error status, as in the other responses.
        /// </summary>
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Backing field, so that setting the list can also set Any.
        /// </summary>
        private ICollection<NumId> connectedMarkerIds;

        [DataMember(Order=2)]
        public ICollection<NumId> ConnectedMarkerIds
        {
            // Setting a null list leaves Any unchanged, so a TestOnly reply can carry Any without
            // a list.
            get { return connectedMarkerIds; }
            set
            {
                connectedMarkerIds = value;
                // Any follows the count, for example 3 IDs give true and an empty list gives
                // false.
                if (value != null)
                    Any = value.Count > 0;
            }
        }

        /// <summary>
        /// Any can be set on its own; when ConnectedMarkerIds is set afterwards, Any follows that
        /// list.
        /// </summary>
        [DataMember(Order=3)]
        public bool Any { get; set; }
    }
}
