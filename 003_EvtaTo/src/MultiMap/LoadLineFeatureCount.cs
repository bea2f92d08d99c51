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
    /// Loads feature count for the given lines, where a feature corresponds to a marker or
    /// a continuous region in case of region annotation.
    /// </summary>
    [Api("Loads feature counts for all the given lines")]
    [Route("/multimap/line/features/count")]
    [DataContract]
    public class LoadLineFeatureCount
    {
        /// <summary>
        /// Gets or sets the variety line keys for which the feature counts will be retrieved.
        /// </summary>
        [DataMember(Order = 1)]
        public IList<VarietyLineKey> Lines { get; set; }
    }

    /// <summary>
    /// Response to the <see cref="LoadLineFeatureCount"/>. Contains a collection of IDs
    /// with the adjacent integer value representing the number of features on that line.
    /// </summary>
    [DataContract]
    public class LoadLineFeatureCountResponse : IApiResponse
    {
        /// <summary>
        /// Gets or sets the response status.
        /// </summary>
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Gets or sets the feature count info.
        /// </summary>
        [DataMember(Order = 2, IsRequired = false)]
        public IDictionary<NumId, int> FeatureCounts { get; set; }
    }
}
