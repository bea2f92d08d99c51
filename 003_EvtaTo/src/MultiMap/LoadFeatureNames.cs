namespace EvtaTo.MultiMap
{
    using NorveRel.Highlight;
    using EvtaTo.Rest;
    using ServiceStack;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Loads display names for the given highlighted items.
    /// </summary>
    [Api("Loads feature names for highlighted items")]
    [Route("/multimap/feature/names")]
    [DataContract]
    public class LoadFeatureNames
    {
        /// <summary>
        /// Gets or sets the collection of highlighted items.
        /// </summary>
        [DataMember(Order = 1)]
        public IList<IItemHighlight> HighlightedItems { get; set; }
    }

    /// <summary>
    /// Response to a <see cref="LoadFeatureNames"/> request. Contains a dictionary of the 
    /// highlighted item and its feature name.
    /// </summary>
    [DataContract]
    public class LoadFeatureNamesResponse : IApiResponse
    {
        /// <summary>
        /// Gets or sets the response status.
        /// </summary>
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Gets or sets the dictionary of feature names.
        /// </summary>
        [DataMember(Order = 2)]
        public IDictionary<IItemHighlight, string> Results { get; set; }
    }
}
