namespace EvtaTo.MultiMap
{
    using NorveRel.CommonModels;
    using static NorveRel.CommonModels.Maps;
    using EvtaTo.Rest;
    using ServiceStack;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Loads all <see cref="MapSetTreeNode"/>s that belong to the given organisms, and contain
    /// the given tracks.
    /// </summary>
    [Api("Loads all map set nodes that belong to the given organisms, and contain the given tracks")]
    [Route("/multimap/tree")]
    [DataContract]
    public class GetMultiMapTreeHierarchy
    {
        /// <summary>
        /// Gets or sets the included organism names.
        /// </summary>
        [DataMember(Order = 1, IsRequired = false)]
        public IList<string> IncludedOrganismNames { get; set; }

        /// <summary>
        /// Gets or sets the included track names.
        /// </summary>
        [DataMember(Order = 2, IsRequired = false)]
        public IList<string> IncludedTrackNames { get; set; }

        /// <summary>
        /// Gets or sets the chart track type bit mask.
        /// </summary>
        [DataMember(Order = 3, IsRequired = false)]
        public TrackType TrackType { get; set; }
    }

    /// <summary>
    /// The response to the <see cref="GetMultiMapTreeHierarchy"/>. Contains a collection of all the
    /// loaded <see cref="MapSetTreeNode"/>s.
    /// </summary>
    [DataContract]
    public class GetMultiMapTreeHierarchyResponse : IApiResponse
    {
        /// <summary>
        /// Gets or sets the response status.
        /// </summary>
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Gets or sets the node hierarchy.
        /// </summary>
        [DataMember(Order = 2)]
        public IList<MapSetTreeNode> Nodes { get; set; }
    }
}
