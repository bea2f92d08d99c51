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
    /// Loads all available lines for the given map set, and additionally limits the
    /// results to just the specifically requested track names if the <see cref="TrackNames"/> 
    /// property is set.
    /// </summary>
    [Api("Loads all available lines for the given map set, limited to only the tracks with the given names")]
    [Route("/multimap/mapset/lines")]
    [Route("/multimap/mapset/lines/{MapSetId}")]
    [Route("/multimap/mapset/lines/{MapSetId}/{TrackNames}")]
    [DataContract]
    public class LoadAvailableLines
    {
        /// <summary>
        /// Gets or sets the map set ID.
        /// </summary>
        [DataMember(Order = 1)]
        public NumId MapSetId { get; set; }

        /// <summary>
        /// Gets or sets the names of the tracks for which to check variety line availability.
        /// </summary>
        [DataMember(Order = 2, IsRequired = false)]
        public IList<string> TrackNames { get; set; }

        /// <summary>
        /// The type of the track in question (prediction / comparative / average)
        /// </summary>
        [DataMember(Order = 3)]
        public TrackType TrackType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether non multi map tracks are available.
        /// </summary>
        [DataMember(Order = 4, IsRequired = false)]
        public bool AllowNonMultiMap { get; set; }
    }

    /// <summary>
    /// Response to the <see cref="LoadAvailableLines"/>. Contains a collection of 
    /// <see cref="NorveRel.MultiMap.VarietyLine"/>, where each one represents a potential connector 
    /// line the ID of which can be used in a <see cref="LoadLineInfo"/> request.
    /// </summary>
    [DataContract]
    public class LoadAvailableLinesResponse : IApiResponse
    {
        /// <summary>
        /// Gets or sets the response status.
        /// </summary>
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Gets or sets the lines.
        /// </summary>
        [DataMember(Order = 2, IsRequired = false)]
        public IList<VarietyLine> Lines { get; set; }
    }
}
