namespace EvtaTo.MultiMap
{
    using Qualara.Db;
    using static NorveRel.CommonModels.Maps;
    using NorveRel.MultiMap;
    using EvtaTo.Rest;
    using ServiceStack;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Counts the number of connectors of the given <see cref="TrackType"/>, between
    /// the <see cref="ReferenceTrackId"/> and each of the <see cref="SubTrackIds"/> separately.
    /// </summary>
    [Api("Loads the number of distinct connectors between the given reference line and all other lines")]
    [Route("/multimap/line/connectors/count")]
    [Route("/multimap/line/connectors/count/{ReferenceTrackId}")]
    [Route("/multimap/line/connectors/count/{ReferenceTrackId}/{SubTrackIds}")]
    [DataContract]
    public class CountConnectors
    {
        /// <summary>
        /// Gets or sets the reference track ID.
        /// </summary>
        [DataMember(Order = 1)]
        public NumId ReferenceTrackId { get; set; }

        /// <summary>
        /// Gets or sets the track IDs of interest.
        /// </summary>
        [DataMember(Order = 2)]
        public IList<NumId> SubTrackIds { get; set; }

        /// <summary>
        /// The type of the track in question (prediction / comparative / average)
        /// </summary>
        [DataMember(Order = 3)]
        public TrackType TrackType { get; set; }
    }

    /// <summary>
    /// Response to the <see cref="CountConnectors"/>. Contains a collection of track IDs
    /// with the adjacent integer value representing the number of connectors on that track related
    /// to the track on which the original <see cref="CountConnectors"/> was called.
    /// </summary>
    [DataContract]
    public class CountConnectorsResponse : IApiResponse
    {
        /// <summary>
        /// Gets or sets the response status.
        /// </summary>
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Gets or sets the connector counts for each of the requested tracks.
        /// </summary>
        [DataMember(Order = 2, IsRequired = false)]
        public IDictionary<NumId, int> ConnectorCounts { get; set; }
    }
}
