/*
 * Request for the metadata of the maps in one map set, with an optional cap on their number; the
 * response returns a MapItemList, as ChromosomeMaps does, and is the type embedded per map set in
 * GetMapSetTreeResponse.CachedMapLists.
 */
using System.Runtime.Serialization;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Tree;
using EvtaTo.Rest;
using ServiceStack;
using JetBrains.Annotations;

namespace EvtaTo.Tree
{
    /// <summary>
    ///     Downloads map metadata for all maps inside a single map set.
    /// </summary>
    [PublicAPI]
    [Api("Downloads map metadata for all maps inside a single map set.")]
    [Route("/tree/maps/{MapSetId}")]
    [Route("/tree/maps/{MapSetId}/{MaxMaps}")]
    [DataContract]
    public class ListMaps
    {
        [DataMember(Order = 1)]
        public NumId MapSetId { get; set; }

        /// <summary>
        /// An int, so leaving it out of the route, query and body gives 0.
        /// </summary>
        [DataMember(Order = 2, IsRequired = false)]
        public int MaxMaps { get; set; }
    }

    [DataContract]
    public class ListMapsResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ServiceStack.ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public MapItemList Results { get; set; }

        /// <summary>
        /// Matches the request field's name and type, and is likewise 0 when not set.
        /// </summary>
        [DataMember(Order = 3, IsRequired = false)]
        public int MaxMaps { get; set; }
    }
}
