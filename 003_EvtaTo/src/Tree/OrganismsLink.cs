/*
 * Defines a ServiceStack request at /organism/link that takes no parameters, and its response. The
 * response pairs a ResponseStatus with the OrganismsLink string, which holds the format string
 * used for organism links.
 */
using NorveRel.Tree;
using EvtaTo.Rest;
using ServiceStack;
using System.Runtime.Serialization;

namespace EvtaTo.Tree
{
    [Route("/organism/link")]
    [Api("Retrieves the format string that should be used to format organism links")]
    [DataContract]
    public class OrganismsLink
    {
    }

    [DataContract]
    public class OrganismsLinkResponse : IApiResponse, IHasResponseStatus
    {
        [DataMember(Order = 1)]
        public ServiceStack.ResponseStatus ResponseStatus
        {
            get;
            set;
        }

        [DataMember(Order = 2)]
        public string OrganismsLink
        {
            get;
            set;
        }
    }
}
