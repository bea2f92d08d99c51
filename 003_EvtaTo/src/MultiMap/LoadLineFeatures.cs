namespace EvtaTo.MultiMap
{
    using Qualara.Db;
    using NorveRel.MultiMap;
    using EvtaTo.Rest;
    using ServiceStack;
    using System.Runtime.Serialization;

    /// <summary>
    /// Loads markers information for the given line. The markers which belong to the organism 
    /// are loaded, not to the specific track (current version).
    /// </summary>
    [Api("Loads markers or annotation for one VarietyLine")]
    [Route("/multimap/line/features")]
    [DataContract]
    public class LoadLineFeatures
    {
        /// <summary>
        /// Gets or sets the track ID.
        /// </summary>
        [DataMember(Order = 1)]
        public VarietyLineKey Line { get; set; }

        /// <summary>
        /// Gets or sets the left end of the map range in cM or percentage, whichever unit the map is
        /// based on. If <see langword="null"/> it is automatically set to the beginning of the map
        /// </summary>
        [DataMember(Order = 3)]
        public double? MapRangeLeft { get; set; }

        /// <summary>
        /// Gets or sets the right end of the map range in cM. If <see langword="null"/> it is 
        /// automatically set to the end of the map
        /// </summary>
        [DataMember(Order = 4)]
        public double? MapRangeRight { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether legacy track handling is allowed.
        /// </summary>
        [DataMember(Order = 6)]
        public bool AllowLegacy { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the specified Track is a MultiMap track.
        /// </summary>
        [DataMember(Order = 7)]
        public bool IsMultiMap { get; set; }
    }

    /// <summary>
    /// Response to the <see cref="LoadLineFeatures"/>. Contains all markers and connectors 
    /// as well as the requested data about lines on those connectors.
    /// </summary>
    [DataContract]
    public class LoadLineFeaturesResponse : IApiResponse
    {
        /// <summary>
        /// Gets or sets the response status.
        /// </summary>
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Gets or sets the track metadata.
        /// </summary>
        [DataMember(Order = 2, IsRequired = false)]
        public LoadLineFeaturesResult Result { get; set; }
    }
}
