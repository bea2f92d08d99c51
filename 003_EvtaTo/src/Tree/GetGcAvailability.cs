/*
 * An empty request, so the /genome-dna/gc-available route takes no input; the response reports a
 * single IsAvailable flag next to the usual ResponseStatus.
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
    /// Return whether GC content is available in Dao (database, files, etc.)
    /// </summary>
    [Api("Return whether GC content is available in Dao (database, files, etc.)")]
    [Route("/genome-dna/gc-available")]
    [DataContract]
    public class GetGcAvailability
    {
    }

    [DataContract]
    public class GetGcAvailabilityResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ServiceStack.ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// A bool defaults to false, so a response built without setting it reads as not available.
        /// </summary>
        [DataMember(Order = 2)]
        public bool IsAvailable { get; set; }
    }
}
