namespace EvtaTo.MultiMap
{
    using Qualara.Db;
    using NorveRel.Highlight;
    using EvtaTo.Rest;
    using ServiceStack;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Loads annotation group IDs for the given annotation IDs.
    /// </summary>
    [Api("Loads group IDs for annot IDs")]
    [Route("/multimap/feature/annot/group")]
    [DataContract]
    public class LoadGroupsForAnnots
    {
        /// <summary>
        /// Gets or sets the annotation IDs.
        /// </summary>
        [DataMember(Order = 1)]
        public IList<NumId> AnnotIds { get; set; }
    }

    /// <summary>
    /// Response to the <see cref="LoadGroupsForAnnots"/>. Contains a dictionary of
    /// annotation IDs as keys, with the information about the annotation group to which
    /// each annotation belongs as values.
    /// </summary>
    [DataContract]
    public class LoadGroupsForAnnotsResponse : IApiResponse
    {
        /// <summary>
        /// Gets or sets the response status.
        /// </summary>
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Gets or sets the results.
        /// </summary>
        [DataMember(Order = 2)]
        public IDictionary<NumId, AnnotGroupInfo> Results { get; set; }
    }
}
