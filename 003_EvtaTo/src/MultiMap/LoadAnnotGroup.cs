namespace EvtaTo.MultiMap
{
    using Qualara.Db;
    using NorveRel.MultiMap;
    using EvtaTo.Rest;
    using ServiceStack;
    using System.Runtime.Serialization;

    /// <summary>
    /// Loads annotation group metadata for a given annotation of a group.
    /// </summary>
    [Api("Loads annotation group metadata")]
    [Route("/multimap/feature/annot/group")]
    [Route("/multimap/feature/annot/group/{AnnotId}")]
    [DataContract]
    public class LoadAnnotGroup
    {
        /// <summary>
        /// Gets or sets the id of an annotation of a group.
        /// </summary>
        [DataMember(Order = 1)]
        public NumId AnnotId { get; set; }
    }

    /// <summary>
    /// Response to load annotations collection meta data.
    /// </summary>
    [DataContract]
    public class LoadAnnotGroupResponse : IApiResponse
    {
        /// <summary>
        /// Gets or sets the response status.
        /// </summary>
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Gets or sets the group item.
        /// </summary>
        [DataMember(Order = 2)]
        public AnnotGroupItem Result { get; set; }
    }
}
