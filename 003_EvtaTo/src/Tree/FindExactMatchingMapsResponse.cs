/*
 * Response holding a ServiceStack ResponseStatus and an IList of MapGridViewItem results,
 * serialized in the member order each DataMember gives.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Common;
using NorveRel.Tree;
using EvtaTo.Rest;
using NorveRel.CommonModels;

namespace EvtaTo.Tree
{
    [DataContract]
    public class FindExactMatchingMapsResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ServiceStack.ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IList<MapGridViewItem> Results { get; set; }
    }
}
