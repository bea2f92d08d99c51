namespace EvtaTo.MultiMap
{
    using Qualara.Db;
    using NorveRel.MultiMap;
    using EvtaTo.Rest;
    using ServiceStack;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Loads compressed connectors between the given mapset and the lines.
    /// </summary>
    [Api("Loads compressed lines related to the mapset and track, or only meta data about relation (skipping lines).")]
    [Route("/multimap/lines/mapsetrelated/")]
    [DataContract]
    public class LoadMapSetRelatedLines
    {
        /// <summary>
        /// Gets or sets arguments for peforming relation/connection search.
        /// </summary>
        [DataMember(Order = 1)]
        public MultiMapLoadRelationArguments Arguments { get; set; }
    }

    /// <summary>
    /// Loads compressed connectors related to the specific annot.
    /// </summary>
    [Api("Loads compressed lines related to the given annot")]
    [Route("/multimap/lines/mapsetrelatedannot/")]
    [DataContract]
    public class LoadMapSetRelatedLinesAnnot
    {
        /// <summary>
        /// Gets or sets the annotation id for performing annot to line relational search.
        /// </summary>
        [DataMember(Order = 1)]
        public NumId AnnotId { get; set; }
    }

    /// <summary>
    /// Loads compressed connectors between the given mapset and the lines.
    /// </summary>
    [DataContract]
    public class LoadMapSetRelatedLinesResponse : IApiResponse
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
        public ICollection<MultiMapRelationResult> Results { get; set; }
    }
}
