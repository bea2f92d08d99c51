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
    /// Loads all map set IDs connected to the given map set ID via the given track ID,
    /// together with the number of connectors for each of these IDs.
    /// </summary>
    [DataContract]
    public class CountAllTrackConnectors
    {
        /// <summary>
        /// Gets or sets the track ID of interest.
        /// </summary>
        [DataMember(Order = 1)]
        public NumId TrackId { get; set; }

        /// <summary>
        /// Gets or sets the type of track of interest (comparative, average, etc).
        /// </summary>
        [DataMember(Order = 2)]
        public TrackType TrackType { get; set; }

        /// <summary>
        /// Gets or sets the IDs of the map sets to observe.
        /// </summary>
        [DataMember(Order = 3)]
        public ICollection<NumId> MapSetIds { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether legacy track handling is allowed.
        /// </summary>
        [DataMember(Order = 4)]
        public bool AllowLegacy { get; set; }
    }

    /// <summary>
    /// Response to the <see cref="CountAllTrackConnectors"/> request. Contains a collection
    /// of all the loaded IDs and the connector counts.
    /// </summary>
    [DataContract]
    public class CountAllTrackConnectorsResponse : IApiResponse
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
        public ICollection<TrackConnectorCountInfo> Results { get; set; }
    }
}
