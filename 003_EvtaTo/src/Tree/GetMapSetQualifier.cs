/*
 * Request for one qualifier string of a map set, chosen by the name in Qualifier and answered as a
 * single string in Result.
 */
using System.Runtime.Serialization;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Tree;
using EvtaTo.Rest;

using ServiceStack;

namespace EvtaTo.Tree
{
    /// <summary>
    /// Loads map set qualifier.
    /// </summary>
    [Api("Loads map set qualifier.")]
    [Route("/mapset/qualifier")]
    [DataContract]
    public class GetMapSetQualifier
    {
        /// <summary>
        /// Both members are required in the data contract, and the /mapset/qualifier route has no
        /// placeholders, so both arrive in the query string or body.
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        public NumId MapSetId { get; set; }

        [DataMember(Order = 2, IsRequired = true)]
        public string Qualifier { get; set; }
    }

    [DataContract]
    public class GetMapSetQualifierResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ServiceStack.ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public string Result { get; set; }
    }
}
