namespace EvtaTo.MultiMap
{
    using Qualara.Common;
    using static NorveRel.CommonModels.Maps;
    using NorveRel.MultiMap;
    using NorveRel.Orth;
    using EvtaTo.Rest;
    using ServiceStack;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Loads all lines related to the reference.
    /// </summary>
    [Api("Loads all lines related to the reference")]
    [Route("/multimap/lines/related")]
    [DataContract]
    public class LoadRelatedLines
    {
        /// <summary>
        /// Gets or sets the reference line.
        /// </summary>
        [DataMember(Order = 1)]
        public VarietyLineKey ReferenceLine { get; set; }
        
        /// <summary>
        /// Gets or sets the organism names.
        /// </summary>
        [DataMember(Order = 2)]
        public ICollection<string> OrganismNames { get; set; }

        /// <summary>
        /// Gets or sets the track names.
        /// </summary>
        [DataMember(Order = 3)]
        public ICollection<string> TrackNames { get; set; }

        /// <summary>
        /// Gets or sets the map range.
        /// </summary>
        [DataMember(Order = 4)]
        public IntervalD MapRange { get; set; }

        /// <summary>
        /// Gets or sets the distance unit of reference.
        /// </summary>
        [DataMember(Order = 5)]
        public DistanceUnitTypes ReferenceDistanceUnit { get; set; }
    }

    /// <summary>
    /// Response to load lines collection meta data.
    /// </summary>
    [DataContract]
    public class LoadRelatedLinesResponse : IApiResponse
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
        public ICollection<RelatedLineResult> Results { get; set; }
    }
}
