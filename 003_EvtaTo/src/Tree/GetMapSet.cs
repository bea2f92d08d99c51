/*
 * Request for one map set that can be addressed three ways: bare /mapset, /mapset/{MapSetId} or
 * /mapset/accession/{MapSetAccession}; both keys are optional, and the response wraps a single
 * MapSetItem.
 */
using System.Runtime.Serialization;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Tree;
using EvtaTo.Rest;

using ServiceStack;

namespace EvtaTo.Tree
{
    /// <summary>
    /// Loads a map set by ID or accession.
    /// </summary>
    [Api("Loads a map set by ID or accession.")]
    [Route("/mapset")]
    [Route("/mapset/{MapSetId}")]
    [Route("/mapset/accession/{MapSetAccession}")]
    [DataContract]
    public class GetMapSet
    {
        /// <summary>
        /// The accession route fills only this string key, while the id route fills only MapSetId.
        /// </summary>
        [DataMember(Order = 1, IsRequired = false)]
        public string MapSetAccession { get; set; }
        [DataMember(Order = 2, IsRequired = false)]
        public NumId MapSetId { get; set; }
    }

    [DataContract]
    public class GetMapSetResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ServiceStack.ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public MapSetItem Result { get; set; }
    }
}
