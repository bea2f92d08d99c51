/*
 * Request and response contracts for fetching the middle data of one quant track as a raw byte
 * array. TrackId is the only input, and the second route can take it from the path.
 */
using System.Runtime.Serialization;
using EvtaTo.Rest;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Bed
{
    /// <summary>
    /// Request mapping and response mapping classes for web LoadQuantMiddleData service.
    /// </summary>
    [Route("/quant/middledata")]
    [Route("/quant/middledata/{TrackId}")]
    [DataContract]
    [Api("Loads a middle data for a QUANT_TRACK track.")]
    public class LoadQuantMiddleData
    {
        [DataMember(Order = 1, IsRequired = false)]
        [ApiMember(IsRequired = true, Description = "Quant trackId")]
        public NumId TrackId { get; set; }
    }

    [DataContract]
    public class LoadQuantMiddleDataResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// The bytes are carried as they are, and this contract applies no decoding to them.
        /// </summary>
        [DataMember(Order = 2)]
        public byte[] MiddleData { get; set; }
    }
}
