namespace EvtaTo.MultiMap
{
    using Qualara.Db;
    using NorveRel.Highlight;
    using EvtaTo.Rest;
    using ServiceStack;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Loads annotation IDs for the given annotation group IDs.
    /// </summary>
    [Api("Loads annot IDs for group IDs")]
    [Route("/multimap/feature/group/annots")]
    [DataContract]
    public class LoadAnnotsForGroups
    {
        /// <summary>
        /// Gets or sets the group IDs.
        /// </summary>
        [DataMember(Order = 1)]
        public IList<NumId> GroupIds { get; set; }
    }

    /// <summary>
    /// Response to the <see cref="LoadAnnotsForGroups"/>. Contains a dictionary of
    /// annotation group IDs as keys, with the underlying annotation IDs as values together with
    /// the interval to which the annotation belongs.
    /// </summary>
    [DataContract]
    public class LoadAnnotsForGroupsResponse : IApiResponse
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
        public IDictionary<NumId, AnnotInfo> Results { get; set; }
    }
}
