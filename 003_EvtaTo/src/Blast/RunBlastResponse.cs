using System.Runtime.Serialization;
using EvtaTo.Rest;
using ServiceStack;
using WwwShared.Dao;

namespace EvtaTo.Blast
{
    /// <summary>
    /// Request mapping and response mapping classes for web RunBlastResponse service.
    /// </summary>
    [DataContract]
    public class RunBlastResponse : IApiResponse
    {
        /// <summary>
        /// Represents result of operation (success/failed).
        /// </summary>
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Represents the server result to send back to the client.
        /// </summary>
        [DataMember(Order = 2)]
        public BlastRunResult Result { get; set; }
    }
}
