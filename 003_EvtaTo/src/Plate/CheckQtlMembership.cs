using System.Collections.Generic;
using System.Runtime.Serialization;
using NorveRel.Plate;
using Qualara.Db;
using ServiceStack;
 using EvtaTo.Rest;

namespace EvtaTo.Plate {
    /// <summary>
    /// Checks whether the given track includes any of the given QTL trackss
    /// </summary>
    [Api("Checks if the given track contains any of the given QTLs.")]
    [Route("/qtl/member")]
    [Route("/qtl/member/{TrackId}")]
    [DataContract]
    public class CheckQtlMembership {
        /// <summary>
        /// The track which contains QTLs
        /// The given track must be either a PREDEFALLELE or PREDEFALLELESUNIT track
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        public NumId TrackId { get; set; }

        /// <summary>
        /// A collection of track IDs to check. The track IDs must either be PREDEFPOS track IDs or a PREDEFPOS map set.
        /// </summary>
        [DataMember(Order = 2, IsRequired = false)]
        public IList<NumId> QtlIds { get; set; }
    }
    /// <summary>
    /// Response for CheckQtlMembership; AnyMembers is true when the track holds at least one of the
    /// requested QTLs.
    /// </summary>
    [DataContract]
    public class CheckQtlMembershipResponse : IApiResponse {
        /// <summary>
        /// ResponseStatus keeps Order 1 as in every response here, so the error status has the same
        /// tag across all contracts.
        /// </summary>
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public bool AnyMembers { get; set; }
    }
}
