namespace EvtaTo.MultiMap
{
    using Qualara.Db;
    using NorveRel.MultiMap;
    using EvtaTo.Rest;
    using ServiceStack;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Loads metadata information for the given lines.
    /// </summary>
    [Api("Loads line metadata for all the given marker tracks")]
    [Route("/multimap/line/metadata")]
    [Route("/multimap/line/metadata/{TrackIds}")]
    [DataContract]
    public class LoadLineInfo
    {
        /// <summary>
        /// Gets or sets the track IDs.
        /// </summary>
        [DataMember(Order = 1)]
        public IList<NumId> TrackIds { get; set; }
    }

    /// <summary>
    /// Response to the <see cref="LoadLineInfo"/>. Contains a collection of the loaded information.
    /// </summary>
    [DataContract]
    public class LoadLineInfoResponse : IApiResponse
    {
        /// <summary>
        /// Gets or sets the response status.
        /// </summary>
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Gets or sets the metadata.
        /// </summary>
        [DataMember(Order = 2, IsRequired = false)]
        public IList<VarietyLine> Lines { get; set; }
    }
}
