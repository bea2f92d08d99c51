using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Db;
using NorveRel.Plate;
using ServiceStack;
using EvtaTo.Rest;

namespace EvtaTo.Plate {
    /// <summary>
    /// Defines a request for <see cref="GetLinkedMarkersResponse"/>
    /// </summary>
    [Api("Retrieves a list of markers that are linked to an annotation plate")]
    [Route("/link/annot-markers")]
    [Route("/link/annot-markers/{AnnotMapId}/{MarkerTrackId}")]
    [DataContract]
    public class GetLinkedMarkers {
        /// <summary>
        /// The annot ID.
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        public NumId AnnotMapId { get; set; }

        /// <summary>
        /// The marker track.
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        public NumId MarkerTrackId { get; set; }

        /// <summary>
        /// Optional annotation track to filter by
        /// </summary>
        [DataMember(Order = 3, IsRequired = false)]
        public NumId AnnotTrackId { get; set; }

        /// <summary>
        /// With TestOnly set, the reply should need only Any and no list of links.
        /// </summary>
        [ApiMember(Description="If true, will only test whether connectors exist, instead of loading all of the connectors")]
        [DataMember(Order = 4, IsRequired = false)]
        public bool TestOnly { get; set; }
    }

    /// <summary>
    /// Encapsulates a response to the <see cref="GetLinkedMarkers"/> request.
    /// </summary>
    [DataContract]
    public class GetLinkedMarkersResponse : IApiResponse {
        /// <summary>
        /// Order 1 is kept for the error status, as in the other responses.
        /// </summary>
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Backing field, so that setting the results can also set Any.
        /// </summary>
        private ICollection<MarkerAnnotLink> results;

        /// <summary>
        /// A list of connectors that relate markers and annots
        /// </summary>
        [DataMember(Order = 2, IsRequired = false)]
        public ICollection<MarkerAnnotLink> Results
        {
            // The setter only ever raises Any to true: an empty or null list never clears an Any
            // that was already true.
            get { return results; }
            // For example, setting 2 links gives true, and setting an empty list afterwards leaves
            // it true.
            set
            {
                results = value;
                if (value != null && value.Count > 0)
                    Any = true;
            }
        }

        /// <summary>
        /// Any is set directly when only a test was asked for and no links were loaded.
        /// </summary>
        [DataMember(Order=3, IsRequired=false)]
        public bool Any { get; set; }
    }
}
