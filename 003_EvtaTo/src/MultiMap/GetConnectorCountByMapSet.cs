namespace EvtaTo.MultiMap
{
    using Qualara.Db;
    using NorveRel.MultiMap;
    using EvtaTo.Rest;
    using ServiceStack;
    using System.Runtime.Serialization;

    /// <summary>
    /// Gets all MultiMap map sets that most similar to the similarity in comparative tracks of the map set.
    /// </summary>
    [DataContract]
    public class GetConnectorCountByMapSet
    {
        /// <summary>
        /// Gets or sets a value indicating the Track we are going to count the connectors for.
        /// </summary>
        [DataMember(Order = 1)]
        public NumId TrackId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether MultiMap is enabled on the client. 
        /// </summary>
        [DataMember(Order = 2)]
        public bool EnableMultiMap { get; set; }
    }

    /// <summary>
    /// Response to the <see cref="GetConnectorCountByMapSet"/> request.
    /// </summary>
    [DataContract]
    public class GetConnectorCountByMapSetResponse : IApiResponse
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
        public MultiConnectedTrackInfo Results { get; set; }
    }
}
