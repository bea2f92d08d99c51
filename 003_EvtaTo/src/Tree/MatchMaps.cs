/*
 * Defines a ServiceStack request at /matchmaps that carries a list of MapIdentifier values, and
 * its response. The response returns a ResponseStatus and a dictionary keyed by those identifiers,
 * with DataMember orders setting the serialized member order.
 */
using NorveRel.CommonModels;
using NorveRel.Tree;
using EvtaTo.Rest;
using ServiceStack;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace EvtaTo.Tree
{
    [DataContract]
    [Route("/matchmaps")]
    [Api("Matches up maps from an external file with contigs from the database.")]
    public class MatchMaps
    {
        [DataMember(Order = 1)]
        public IList<MapIdentifier> MapIdentifiers
        {
            get;
            set;
        }
    }


    [DataContract]
    public class MatchMapsResponse : IApiResponse, IHasResponseStatus
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus
        {
            get;
            set;
        }

        /// <summary>
        /// Each key is a MapIdentifier from the request, and each value is the MapGridViewItem
        /// found for it.
        /// </summary>
        [DataMember(Order = 2)]
        public IDictionary<MapIdentifier, MapGridViewItem> Results
        {
            get;
            set;
        }

    }
}
