namespace EvtaTo.MultiMap
{
    using Qualara.Db;
    using EvtaTo.Rest;
    using ServiceStack;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Loads the real marker IDs for the given mapping IDs.
    /// </summary>
    [Api("Loads marker IDs for mapping IDs")]
    [Route("/multimap/feature/mapping/markers")]
    [DataContract]
    public class LoadMarkerIdsForMappings
    {
        /// <summary>
        /// Gets or sets the mapping IDs.
        /// </summary>
        [DataMember(Order = 1)]
        public IList<NumId> MappingIds { get; set; }
    }

    /// <summary>
    /// Response to the <see cref="LoadMarkerIdsForMappings"/>. Contains a dictionary of
    /// mapping IDs as keys, with the underlying marker IDs as values. 
    /// </summary>
    [DataContract]
    public class LoadMarkerIdsForMappingsResponse : IApiResponse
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
        public IDictionary<NumId, NumId> Results { get; set; }
    }
}
