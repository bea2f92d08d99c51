using System.Runtime.Serialization;
using EvtaTo.Rest;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Blast
{
    /// <summary>
    /// Request mapping and response mapping classes for web GetHspAlignment service.
    /// </summary>
    [Route("/blast/alignment")]
    [Route("/blast/alignment/{HspId}")]
    [DataContract]
    [Api("Loads the alignment block for the given HSP")]
    public class GetHspAlignment
    {
        /// <summary>
        /// Filled either from the route segment or the message body; it is required in the data
        /// contract.
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        public NumId HspId { get; set; }
    }

    /// <summary>
    /// Request mapping and response mapping classes for web GetHspAlignment service.
    /// </summary>
    [DataContract]
    public class GetHspAlignmentResponse : IApiResponse
    {
        /// <summary>
        /// Represents result of operation (success/failed).
        /// </summary>
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Alignment text in compressed form; callers decompress it with
        /// QualaraUtil.DecompressText before use.
        /// </summary>
        [DataMember(Order = 2)]
        public byte[] CompressedAlignment { get; set; }
    }
}
