namespace EvtaTo.MultiMap
{
    using NorveRel.Orth;
    using EvtaTo.Rest;
    using ServiceStack;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Loads all connectors related to the list of lines.
    /// </summary>
    [Api("Loads compressed connectors between the given lines")]
    [Route("/multimap/line/connectors/block")]
    [DataContract]
    public class LoadCompressedLineConnectors
    {
        /// <summary>
        /// Gets or sets the lines pairs for which to load connectors.
        /// </summary>
        [DataMember(Order = 1)]
        public ICollection<VarietyLinePair> Lines { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether legacy track handling is allowed.
        /// </summary>
        [DataMember(Order = 2)]
        public bool AllowLegacy { get; set; }
    }

    /// <summary>
    /// Response to load connectors collection meta data.
    /// </summary>
    [DataContract]
    public class LoadCompressedLineConnectorsResponse : IApiResponse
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
        public ICollection<KeyValuePair<VarietyLinePair, CompressedTrackRelationSet>> Results { get; set; }
    }
}
