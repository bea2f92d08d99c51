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
    /// Loads the line features info.
    /// </summary>
    [Api("Loads line features by their global ID")]
    [Route("/multimap/feature")]
    [Route("/multimap/feature/{TrackType}")]
    [DataContract]
    public class LoadLineFeaturesByGlobalId
    {
        /// <summary>
        /// Gets or sets the feature types.
        /// </summary>
        [DataMember(Order = 1)]
        public TrackType TrackType { get; set; }

        /// <summary>
        /// Gets or sets the IDs.
        /// </summary>
        [DataMember(Order = 2)]
        public ICollection<NumId> Ids { get; set; }
    }

    /// <summary>
    /// Response to the <see cref="LoadLineFeaturesByGlobalId"/>. Contains a collection of feature info items.
    /// </summary>
    [DataContract]
    public class LoadLineFeaturesByGlobalIdResponse : IApiResponse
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
        public ICollection<ILineFeature> Results { get; set; }
    }
}
