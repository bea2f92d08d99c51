/*
 * Contracts for the version endpoint. The request has no fields, and the response returns the
 * server version as a string together with the standard ResponseStatus.
 */
using System.Runtime.Serialization;
using EvtaTo.Rest;
using ServiceStack;

namespace EvtaTo.Common
{
    [Api("Returns information about the currently running server, including its build version.")]
    [Route("/version")]
    [DataContract]
    public class GetServerVersion
    {
    }

    [DataContract]
    public class GetServerVersionResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public string Version { get; set; }
    }
}
