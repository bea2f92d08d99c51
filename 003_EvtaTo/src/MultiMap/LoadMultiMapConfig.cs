namespace EvtaTo.MultiMap
{
    using NorveRel.MultiMap;
    using EvtaTo.Rest;
    using ServiceStack;
    using System.Runtime.Serialization;

    /// <summary>
    /// Request to get multimap configuration from the database
    /// </summary>
    [Api("Loads track/organism names configured in the database")]
    [Route("/multimap/config")]
    [DataContract]
    public class LoadMultiMapConfig
    {
    }

    /// <summary>
    /// Response to <see cref="LoadMultiMapConfig"/>
    /// </summary>
    [DataContract]
    public class LoadMultiMapConfigResponse : IApiResponse
    {
        /// <summary>
        /// Gets or sets the response status.
        /// </summary>
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Gets or sets the configuration
        /// </summary>
        [DataMember(Order = 2)]
        public MultiMapConfig Config { get; set; }
    }
}
