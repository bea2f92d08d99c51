namespace EvtaTo.MultiMap
{
    using Qualara.Common;
    using Qualara.Db;
    using NorveRel.Highlight;
    using EvtaTo.Rest;
    using ServiceStack;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Load collection of annotation feature ids (id could by id of annot group or annot it self) for a given features list
    /// or map range we're interseted in.
    /// </summary>
    [Api("Load collection of annotation feature ids (id of annot group or annotation itself) for a given features list or map range we're interseted in.")]
    [Route("/multimap/feature/annot/filter")]
    [DataContract]
    public class LoadFilteredAnnotFeatureIds
    {
        /// <summary>
        /// Gets or sets track id to which annotation belongs.
        /// </summary>
        [DataMember(Order = 1)]
        public NumId TrackId { get; set; }

        /// <summary>
        /// Gets or sets feature items we want to filter annotation on.
        /// </summary>
        [DataMember(Order = 2)]
        public IList<IItemHighlight> FeatureItems { get; set; }

        /// <summary>
        /// Gets or sets map range on which we want to search for annotation features.
        /// </summary>
        [DataMember(Order = 3)]
        public IntervalD MapRange { get; set; }
    }

    /// <summary>
    /// Response to <see cref="LoadFilteredAnnotFeatureIds"/>. Contains collection of annotation feature ids (id could by id of annot group or annot it self).
    /// </summary>
    [DataContract]
    public class LoadFilteredAnnotFeatureIdsResponse : IApiResponse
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
        public IList<NumId> Results { get; set; }
    }
}
