using System.Runtime.Serialization;
using Qualara.Db;
using NorveRel.Plate;
using ServiceStack;
using EvtaTo.Rest;

namespace EvtaTo.Plate {
    /// <summary>
    /// Defines a request to retrieve Annotation-Annotation connectors between two maps.
    /// </summary>
    [Api("Retrieves a list of annotations that are linked between the two physical maps.")]
    [Route("/link/annot-annot")]
    [Route("/link/annot-annot/{FromTrackId}/{ToTrackId}")]
    [DataContract]
    public class GetLinkedAnnots  {
        /// <summary>
        /// The from PHYSICALMAP A map ID
        /// </summary>
        [DataMember(Order = 3, IsRequired = false)]
        public NumId FromTrackId { get; set; }

        /// <summary>
        /// The to PHYSICALMAP A map ID
        /// </summary>
        [DataMember(Order = 4, IsRequired = false)]
        public NumId ToTrackId { get; set; } 
    }

    /// <summary>
    /// Response for GetLinkedAnnots, holding all links in one result object.
    /// </summary>
    [DataContract]
    public class GetLinkedAnnotsResponse : IApiResponse {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Result is a public field, not a property, but it is serialized the same way through
        /// DataMember.
        /// </summary>
        [DataMember(Order = 2)]
        public AnnotAnnotLinkResult Result;
    }

    /// <summary>
    /// Checks whether any linked annots between the requested maps are available
    /// </summary>
    [Api("Checks to see if there are any linked annotations between the given two tracks.")]
    [Route("/link/annot-annot/test")]
    [Route("/link/annot-annot/test/{FromTrackId}/{ToTrackId}")]
    [DataContract]
    public class AnyLinkedAnnots {
        /// <summary>
        /// Both track IDs are required, so a test request without either is invalid.
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        public NumId FromTrackId { get; set; }

        [DataMember(Order = 2, IsRequired = true)]
        public NumId ToTrackId { get; set; }
    }

    /// <summary>
    /// Response for AnyLinkedAnnots, with only a yes or no and no link data.
    /// </summary>
    [DataContract]
    public class AnyLinkedAnnotsResponse : IApiResponse {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// True when at least one annotation link exists between the two tracks.
        /// </summary>
        [DataMember(Order = 2)]
        public bool Any { get; set; }
    }
}
