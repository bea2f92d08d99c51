/*
 * Request for the map set tree, with optional map type filters, an optional quality qualifier and
 * a flag to embed map lists. The response gives the tree nodes and, when asked, pairs each
 * MapSetId with a ListMapsResponse, the same type the ListMaps request returns, so a client can
 * skip those calls.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tree;
using EvtaTo.Rest;
using JetBrains.Annotations;
using ServiceStack;

namespace EvtaTo.Tree
{
    /// <summary>
    ///     Loads the map set tree, which will be displayed on the Maps tab.
    /// </summary>
    [PublicAPI]
    [Api("Loads the map set tree, which will be displayed on the Maps tab.")]
    [Route("/tree")]
    [DataContract]
    public class GetMapSetTree
    {
        /// <summary>
        /// Included and excluded map types are separate collections; MapType comes through the
        /// static import of Maps.
        /// </summary>
        [DataMember(Order = 1, IsRequired = false)]
        public ICollection<MapType> IncludedMapTypes { get; set; }

        [DataMember(Order = 2, IsRequired = false)]
        public ICollection<MapType> ExcludedMapTypes { get; set; }

        /// <summary>
        /// A bool, so omitting it yields false.
        /// </summary>
        [ApiMember(Description = 
                "If true, include cached maps lists for map set nodes; this allows the client" +
                "to load them right away, without issuing an additional ListMaps call.")]
        [DataMember(Order = 3, IsRequired = false)]
        public bool RetrieveCachedMapLists { get; set; }

        /// <summary>
        /// A free-form string; the /tree route has no placeholders, so it arrives with the other
        /// fields in the query string or body.
        /// </summary>
        [DataMember(Order = 4, IsRequired = false)]
        public string QualityQualifier { get; set; }
    }

    [DataContract]
    public class GetMapSetTreeResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ServiceStack.ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IList<MapSetTreeNode> TreeNodes { get; set; }

        /// <summary>
        /// Stored as a list of pairs rather than a dictionary, so the type itself does not keep
        /// MapSetId keys unique.
        /// </summary>
        [ApiMember(Description = "Contains a list of mappings from MapSetId to a list of cached maps. Will " +
                "be null if RetrieveCachedMapLists was false in the request.")]
        [DataMember(Order = 3, IsRequired = false)]
        public IList<KeyValuePair<NumId, ListMapsResponse>> CachedMapLists { get; set; }
    }
}
