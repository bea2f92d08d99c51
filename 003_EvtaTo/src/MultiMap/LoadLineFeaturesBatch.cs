namespace EvtaTo.MultiMap
{
    using Qualara.Db;
    using NorveRel.MultiMap;
    using EvtaTo.Rest;
    using ServiceStack;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Loads markers information for the given line. The markers which belong to the organism 
    /// are loaded, not to the specific track (current version).
    /// </summary>
    [Api("Loads markers or annotation for a collection of VarietyLines")]
    [Route("/multimap/line/features/batch")]
    [DataContract]
    public class LoadLineFeaturesBatch
    {
        /// <inheritdoc/>
        public LoadLineFeaturesBatch()
        {
            // Feature names are loaded unless a caller turns this off, so a client that omits the
            // field still receives them. This differs from the other flags on this request, which
            // stay false when not set. This only holds where the serializer runs this constructor
            // before filling in the sent members.
            this.LoadFeatureNames = true;
        }

        /// <summary>
        /// Gets or sets the variety line keys for which to load features.
        /// </summary>
        [DataMember(Order = 1)]
        public ICollection<VarietyLineKey> Lines { get; set; }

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

        /// <summary>
        /// Gets or sets a value indicating whether the feature names should also be loaded.
        /// </summary>
        [DataMember(Order = 8)]
        public bool LoadFeatureNames { get; set; }
    }

    /// <summary>
    /// Response to the <see cref="LoadLineFeaturesBatch"/>. Contains all features and connectors 
    /// as well as the requested data about lines on those connectors for each requested line.
    /// </summary>
    [DataContract]
    public class LoadLineFeaturesBatchResponse : IApiResponse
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
        public ICollection<LoadLineFeaturesResult> Results { get; set; }
    }
}
