namespace EvtaTo.MultiMap
{
    using Qualara.Db;
    using NorveRel.MultiMap;
    using EvtaTo.Rest;
    using ServiceStack;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Gets all map sets and/or maps and/or tracks and/or etc that are connected via
    /// visible connector tracks to the given set of map set IDs / map IDs / track IDs ...
    /// </summary>
    [DataContract]
    public class LoadConnectedTrackMetadata
    {
        /// <summary>
        /// Gets or sets the map set IDs for which to load the connections.
        /// </summary>
        [DataMember(Order = 1)]
        public ICollection<NumId> MapSetIds { get; set; }

        /// <summary>
        /// Gets or sets the map IDs for which to load the connections.
        /// </summary>
        [DataMember(Order = 2)]
        public ICollection<NumId> MapIds { get; set; }

        /// <summary>
        /// Gets or sets the track IDs for which to load the connections.
        /// </summary>
        [DataMember(Order = 3)]
        public ICollection<NumId> TrackIds { get; set; }
    }

    /// <summary>
    /// The response to the <see cref="LoadConnectedTrackMetadata"/> request.
    /// </summary>
    [DataContract]
    public class LoadConnectedTrackMetadataResponse : IApiResponse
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
        public MultiConnectedTrackNameInfo Results { get; set; }
    }
}
